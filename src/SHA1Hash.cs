/*
 * Computes a file's SHA-1 digest as uppercase hex byte pairs joined by dashes. On any read or hash
 * error it returns null, with the exception message in msg.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace ValleLio
{
    class SHA1Hash : HashAlgo
    {
        public String calculateFileHash(string filePath, out string msg)
        {
            var sha1 = System.Security.Cryptography.SHA1.Create();

            msg = "";

            try
            {

                byte[] hash;
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096))
                {
                    hash = sha1.ComputeHash(fileStream);
                }
                // The 20-byte digest becomes 40 hex digits plus 19 dashes, 59 characters in all.
                return BitConverter.ToString(hash);
            }
            catch (Exception e)
            {
                msg = e.Message;
                return null;
            }
            finally
            {
                // The hasher is disposed on both the success and the failure path.
                sha1.Dispose();
            }
        }
    }
}
