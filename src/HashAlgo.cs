using System;

namespace ValleLio
{
    /// <summary>
    /// Interface <c>HashAlgo</c> for file hash calculation
    /// </summary>
    interface HashAlgo
    {
        String calculateFileHash(string filePath, out string msg);
    }
}
