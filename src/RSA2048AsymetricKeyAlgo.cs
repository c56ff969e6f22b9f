using System;
using System.Security.Cryptography;

namespace ValleLio
{    
    /* Most of below long base64 encoded strings are keys */
    class RSA2048AsymetricKeyAlgo : AsymetricKeyAlgo
    {
        /// <summary>
        /// Encrypts with PKCS#1 v1.5 padding (false means no OAEP). With a 2048-bit key the input
        /// may be at most 256 - 11 = 245 bytes. Returns -1 on CryptographicException; other
        /// exception types propagate.
        /// </summary>
        public int encrypt(byte[] inputSymetricKey, out byte[] outputEncryptedSymetricKey, out string msg)
        {
            outputEncryptedSymetricKey = null;
            msg = "";
            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    // Import the RSA Key information.
                    // Only the public key is needed for 
                    // encryption.

                    /* NEW KEY ---------- -----------  DO NOT MODIFY -------------*/
                    rsa.ImportCspBlob(Convert.FromBase64String("BgIAAACkAABSU0ExAAgAAAEAAQDZ1++vLSPST++VJuitqPwFI9MdBa5zzpzvnSGUGT/UvG7/JpWu0qVrdQPf1bFh/w6n+vHEegqqwp1mQLjXKVzCp2QBtu0WvaI+VlEJRXBl5ltIcgUsrG+SpivqeQevuYkOVIPR/cYlcVkKDoMm9LDqUC9GtsXZgclP8vKaqCJJTC0ql1A/cZB1tmyAqX6ivzZOLg1N9RTR5ScbWvyFuWnE0KRSqgOAQTB9HvpqTLDxrigkjCB/pt13bpQ3opWyPvtchvDtpPNAQ1j4wdEGU5NajBF6WfAO3cMVHXroVu1X1sAUUdUnlJ2xnwAkadVCMFvHjrlPGBKPSNBY6rYdQmen"));


                    // Re-importing only the exported public parameters leaves just the public half
                    // in the provider, whatever the blob held.
                    rsa.ImportParameters(rsa.ExportParameters(false));

                    // Encrypt the passed byte array without OAEP padding.
                    outputEncryptedSymetricKey = rsa.Encrypt(inputSymetricKey, false); // no for padding, for some reason does not work with true
                }

            }
            catch (CryptographicException e)
            {
                msg = e.Message;
                return -1;
            }
            return 0;
        }


        /// <summary>
        /// Must use the same padding as encrypt, and needs the private half matching the encrypting
        /// key. Returns -1 with the message on CryptographicException.
        /// </summary>
        public int decrypt(byte[] inputSymetricKey, out byte[] outputDecryptedSymetricKey, out string msg)
        {
            outputDecryptedSymetricKey = null;
            msg = "";
            try
            {
                // The 2048 passed here is replaced by the size of the imported key.
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
                {
                    // Import the RSA Key information.

                    /* NEW KEY ---------- -----------  DO NOT MODIFY -------------*/
                    rsa.ImportCspBlob(Convert.FromBase64String("<PRIVATE_KEY_BLOB_PLACEHOLDER>"));


                    // Exporting with true keeps the private parameters, which Decrypt needs.
                    rsa.ImportParameters(rsa.ExportParameters(true));

                    // Decrypt the passed byte array without OAEP padding.
                    outputDecryptedSymetricKey = rsa.Decrypt(inputSymetricKey, false); // no for padding, for some reason does not work with true
                    rsa.Clear();

                }
            }
            catch (CryptographicException e)
            {
                msg = e.Message;
                return -1;
            }
            return 0;
        }
    }
}
