using System;

namespace ValleLio
{
    /// <summary>
    /// Interface <c>Zip</c> for compression algorithms
    /// </summary>
    public interface Zip
    {
        int compression(byte[] inputData, out byte[] outputData, out string msg);
    }
}
