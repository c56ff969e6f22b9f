/*
 * Compresses and decompresses whole byte arrays with GZip in memory. Each method returns 0 on
 * success, or -1 with the exception message in msg and outputData left null. Both methods build
 * the result in a MemoryStream and copy it out with ToArray.
 */
using System;
using System.Linq;
using System.IO.Compression;
using System.IO;

namespace ValleLio
{
    public class GZip : Zip
    {
        public int compression(byte[] inputData, out byte[] outputData, out string msg)
        {
            outputData = null;
            msg = "";

            try
            {
                MemoryStream memoryStream = new MemoryStream();
                GZipStream zipStream = new GZipStream(memoryStream, CompressionMode.Compress);
                zipStream.Write(inputData, 0, inputData.Length);
                // The GZip footer is written only when the stream is disposed, so disposing must
                // come before ToArray or the output would be cut short.
                zipStream.Dispose();             
                outputData = memoryStream.ToArray();

            }
            catch(Exception e)
            {
                msg = e.Message;
                return -1;
            }
            return 0;
        }


        public int deCompression(byte[] inputData, out byte[] outputData, out string msg)
        {
            outputData = null;
            msg = "";

            MemoryStream outputMemoryStream = null;
            GZipStream decompressStream = null;

            try
            {
                outputMemoryStream = new MemoryStream();
                decompressStream = new GZipStream(new MemoryStream(inputData), CompressionMode.Decompress);
                // The read buffer is as large as the compressed input. An empty input therefore
                // gives a zero-length buffer, Read returns 0 at once, and the method ends in the
                // empty-output error below.
                byte[] decompressBuffer = new byte[inputData.Length];

                while (true)
                {
                    int readBytes = decompressStream.Read(decompressBuffer, 0, decompressBuffer.Length);
                    if (readBytes <= 0)
                    {
                        break;
                    }

                    outputMemoryStream.Write(decompressBuffer, 0, readBytes);
                }

                // An input that decompresses to nothing is reported as a failure (-1), not as an
                // empty success.
                if (outputMemoryStream.Length == 0)
                {
                    throw new Exception("Cannot read from GZipStream.");
                }

                outputData = outputMemoryStream.ToArray();
                return 0;
            }
            catch (Exception e)
            {
                msg = e.Message;
                return -1;
            }
            finally
            {
                if (decompressStream != null)
                {
                    decompressStream.Dispose();
                }
                
                if (outputMemoryStream != null)
                {
                    outputMemoryStream.Dispose();
                }
            }
        }
    }
}
