using System;

namespace ValleLio
{
    /// <summary>
    /// Interface <c>AsymetricKeyAlgo</c> for Asymetric Key Encryption
    /// </summary>
    interface AsymetricKeyAlgo
    {
        int encrypt(byte[] inputSymetricKey, out byte[] outputEncryptedSymetricKey, out string msg);
    }
}
