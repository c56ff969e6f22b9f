using System;
using System.Security.Cryptography;
using System.IO;

namespace ValleLio
{
    /// <summary>
    /// Class <c>SymetricKeyAlgo</c> base class for Symetric Key Encryption
    /// </summary>
    abstract class SymetricKeyAlgo
    {        
        /// <summary>
        /// Implementations return 0 with outputData set, or -1 with msg set and outputData null.
        /// </summary>
        abstract public int encrypt(byte[] inputSymetricKey, byte[] inputData, out byte[] outputData, out string msg);        
        abstract public int decrypt(byte[] inputSymetricKey, byte[] inputData, out byte[] outputData, out string msg);
    }

    /// <summary>
    /// Class <c>AES128SymetricKeyAlgo</c> Wraps the operations of AES128 Symetric Key Encryption Algorithm
    /// </summary>
    class AES128SymetricKeyAlgo : SymetricKeyAlgo
    {  
        /// <summary>
        /// encrypt the input source with AES128 algorithm
        /// </summary>
        /// <param name="inputSymetricKey">input symetrick key to be used for encryption</param>
        /// <param name="inputData">input data to be encrypted</param>
        /// <param name="outputData">encrypted data</param>
        /// <param name="msg">message containg the reason of failure</param>
        /// <returns>-1 if failed, 0 for success</returns>
        public override int encrypt(byte[] inputSymetricKey, byte[] inputData, out byte[] outputData, out string msg) {
            outputData = null;
            msg = string.Empty;
            try
            {
                // A null or empty key or input is rejected before Aes is touched. Empty input
                // therefore gives -1 rather than a lone padding block.
                if (inputSymetricKey == null || inputSymetricKey.Length <= 0)
                {
                    msg = "Asymetric key is invalid.";
                    return -1;
                }

                if (inputData == null || inputData.Length <= 0)
                {
                    msg = "Input data is invalid.";
                    return -1;
                }

                // The key length selects the AES variant: 16 bytes gives AES-128. Lengths other
                // than 16, 24 or 32 throw CryptographicException, which is turned into -1 below.
                using (Aes myAes = Aes.Create())
                {
                    // This is just a simple implementation. IV and symatric key will be exchanged with outer world
                    myAes.Key = inputSymetricKey;

                    myAes.IV = new byte[] { 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32 };

                    var encryptor = myAes.CreateEncryptor(myAes.Key, myAes.IV);
                    var outputStream = new MemoryStream();
                    var cryptoStream = new CryptoStream(outputStream, encryptor, CryptoStreamMode.Write);
                    cryptoStream.Write(inputData, 0, inputData.Length);
                    // FlushFinalBlock writes the last padded block; without it the output is
                    // short. With the default PKCS7 padding, 100 input bytes become 112, and 16
                    // bytes become 32.
                    cryptoStream.FlushFinalBlock();
                    cryptoStream.Dispose();
                    // Disposing the CryptoStream also closes outputStream, but
                    // MemoryStream.ToArray still works on a closed stream.
                    outputData = outputStream.ToArray();
                }
            }
            catch (CryptographicException ex)
            {
                // Every exception, cryptographic or not, ends as -1 with its message, so nothing
                // propagates to the caller.
                msg = ex.Message;
                return -1;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return -1;
            }
            return 0;
        }
    
        /// <summary>
        /// decrypt the input source with AES128 algorithm
        /// </summary>
        /// <param name="inputSymetricKey">input symetrick key to be used for encryption</param>
        /// <param name="inputData">input data to be decrypted</param>
        /// <param name="outputData">decrypted data</param>
        /// <param name="msg">message containg the reason of failure</param>
        /// <returns>-1 if failed, 0 for success</returns>
        public override int decrypt(byte[] inputSymetricKey, byte[] inputData, out byte[] outputData, out string msg) {
            outputData = null;
            msg = string.Empty;
            try
            {
                if (inputSymetricKey == null || inputSymetricKey.Length <= 0)
                {
                    msg = "Asymetric key is invalid.";
                    return -1;
                }

                if (inputData == null || inputData.Length <= 0)
                {
                    msg = "Input data is invalid.";
                    return -1;
                }

                using (Aes myAes = Aes.Create())
                {
                    // This is just a simple implementation. IV and symatric key will be exchanged with outer world
                    myAes.Key = inputSymetricKey;

                    // Must match the IV used in encrypt byte for byte. In the default CBC mode a
                    // different IV garbles the first block.
                    myAes.IV = new byte[] { 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32 };

                    var decryptor = myAes.CreateDecryptor(myAes.Key, myAes.IV);
                    var outputStream = new MemoryStream();
                    var cryptoStream = new CryptoStream(outputStream, decryptor, CryptoStreamMode.Write);
                    cryptoStream.Write(inputData, 0, inputData.Length);
                    // Here FlushFinalBlock checks and strips the padding. A wrong key usually
                    // makes it throw a padding CryptographicException, reported as -1.
                    cryptoStream.FlushFinalBlock();
                    cryptoStream.Dispose();
                    outputData = outputStream.ToArray();
                }
            }
            catch (CryptographicException ex)
            {
                msg = ex.Message;
                return -1;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return -1;
            }
            return 0;
        }
    }    
}
