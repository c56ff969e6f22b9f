using System;
using System.Security.Cryptography;

namespace ValleLio
{
    ///<summary>
    ///Class <c>CompessAndEncryption</c> Wraps the operations performed on Compression and Encryption of files
    ///</summary>    
    class CompessAndEncryption { 

        /// <summary>
        /// Instance of the class Zip (zip compression algorithm implimentation)
        /// </summary>
        private Zip zip;

        /// <summary>
        /// Instance of the class AsymetricKeyAlgo (Assymetric key encryption algorithm implimentation)
        /// </summary>
        private AsymetricKeyAlgo AsymAlgo;

        /// <summary>
        /// Instance of the class SymetricKeyAlgo (symetric key encryption algorithm implimentation)
        /// </summary>
        private SymetricKeyAlgo SymAlgo;

        /// <summary>
        /// Instance of the class HashAlgo (Hash calculation algorithm implimentation)
        /// </summary>
        private HashAlgo hashAlgo;

        /// <summary>
        /// Representation of combination of compression and encryption algorithm
        /// </summary>
        public static int[][] algoIds = new [] { new [] { 0, 0, 0, 1 }, new [] { 1, 1, 1, 1 } };
      
        /// <summary>
        /// Retrieve the implimentaions of compression and encryption algorithm and store them in the local variable.
        /// </summary>
        /// <param name="algoId">number representation of the required algorithm</param>
        public CompessAndEncryption(int algoId)
        {
            // Each row of algoIds holds four flags in the order compression, asymmetric,
            // symmetric, hash. A flag of 1 creates that implementation, and any other value leaves
            // the field null. algoId must be 0 or 1, or the indexing throws
            // IndexOutOfRangeException. Row 0 creates only the hash.
            if (algoIds[algoId][0] == 1)
            {
                zip = new GZip();
            }
            if (algoIds[algoId][1] == 1)
            {
                AsymAlgo = new RSA2048AsymetricKeyAlgo();
            }
            if (algoIds[algoId][2] == 1)
            {
                SymAlgo = new AES128SymetricKeyAlgo();
            }
            if (algoIds[algoId][3] == 1)
            {
                hashAlgo = new SHA1Hash();
            }
        }

        /// <summary>
        /// Generate Random Key
        /// </summary>
        /// <param name="outKey">out parameter which will return the random key value</param>
        /// <param name="keyLength">Length of key to be generated</param>
        /// <param name="msg">message containg the reason of failure</param>
        /// <returns>-1 if failed, 0 for success</returns>
        public int generateRandomKey(out byte[] outKey, int keyLength, out string msg) {
            // msg is assigned first so it has a value on every return path, as an out parameter
            // requires.
            msg = string.Empty;
            // A zero or negative length is refused before allocating, so the array size is always
            // at least 1.
            if (keyLength <= 0) {
                msg = "Random key generation failed." + "length:" + keyLength;                
                outKey = null;
                return -1;
            }
            // A key meant for the AES wrapper must be 16, 24 or 32 bytes, the only sizes Aes
            // accepts.
            outKey = new byte[keyLength];       
            try
            { 
                using (RNGCryptoServiceProvider rnd = new RNGCryptoServiceProvider())
                {
                    rnd.GetBytes(outKey);
                }
            }
            catch (Exception ex)
            {
                msg = "Random key generation failed." + ex.Message;                
                // On any failure the caller gets null, never a partly filled buffer.
                outKey = null;
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Compresses and symetric key encrypt a file. Compression is done using zip, encryption is done using AES
        /// </summary>
        /// <param name="filePath">input file path to be encrypted</param>
        /// <param name="outFilePath">output path of the encypted file</param>
        /// <param name="key">key to be used for encryption</param>
        /// <param name="msg">message containg the reason of failure</param>
        /// <returns>-1 if failed, 0 for success</returns>
        public int compressAndSymetricEncryptFile(string filePath, byte[] key, string outFilePath, out string msg)
        {
            msg = string.Empty;
            byte[] rawFileContents = null;
            byte[] zippedFileContents = null;
            byte[] encryptedFileContents = null;

            //read the contents of the file
            try
            {
                using (System.IO.FileStream fs1 = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                                                        // read file contents
                {
                    // The whole file is held in memory, because compression and encryption below
                    // work on complete byte arrays.
                    rawFileContents = new byte[fs1.Length];
                    fs1.Read(rawFileContents, 0, (int)fs1.Length);
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return -1;
            }

            //compress the file
            if (0 != zip.compression(rawFileContents, out zippedFileContents, out msg))
            {
                // msg was already filled by the failing step, so it is passed on unchanged.
                return -1;
            }

            //encrypt the file
            if (0 != SymAlgo.encrypt(key, zippedFileContents, out encryptedFileContents, out msg))
            {
                return -1;
            }

            //Write encrypted Data To File
            try
            {
                // FileMode.Create replaces any existing file at outFilePath.
                using (System.IO.FileStream fs2 = new System.IO.FileStream(outFilePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                {
                    fs2.Write(encryptedFileContents, 0, encryptedFileContents.Length);
                    fs2.Dispose();
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return -1;
            }
            return 0;
        }
        
        /// <summary>
        /// Asymetric key encrypt key, eg: used to encrypt symetric key
        /// </summary>
        /// <param name="inputSymetricKey">input data to be encrypted</param>
        /// <param name="encryptedKey">encyrpted data</param>
        /// <param name="msg">message containg the reason of failure</param>
        /// <returns>-1 if failed, 0 for success</returns>
        public int asymetricEncryptKey(byte[] inputSymetricKey, out byte[] encryptedKey, out string msg)
        {
            encryptedKey = null;
            msg = string.Empty;
            // The values set above are overwritten by the call. The result and msg come entirely
            // from AsymAlgo.
            return AsymAlgo.encrypt(inputSymetricKey, out encryptedKey, out msg);
        }      

        /// <summary>
        /// Check whether valid implimentations are retrieved
        /// </summary>
        /// <returns>T if all valid, F if fail</returns>
        public bool isValidAlgo()
        {
            // Only the three parts used for compressing and encrypting are required. Row 0 of
            // algoIds gives false, and row 1 gives true.
            if (zip == null || SymAlgo == null || AsymAlgo == null)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Compute the hash of the file, eg: calculation file hash using SHA1
        /// </summary>
        /// <param name="filePath">file path to compute the hash of file content</param>
        /// <param name="msg">message containg the reason of failure</param>
        /// <returns>hash value as string</returns>
        public string computeHash(string filePath, out string msg)
        {
            // Needs hashAlgo, which is created only when the fourth flag of the row is 1.
            return hashAlgo.calculateFileHash(filePath, out msg);
        }
    }
}
