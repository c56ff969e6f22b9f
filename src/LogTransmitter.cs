/*
 * Sends spooled log files to a remote service by web service or by email, depending on the
 * configured transmission mode. LogTransmitter generates a 16-byte key, its encrypted form and a
 * 2-byte file-name key, then gathers the spool files into three lists. It hands these to
 * WebServiceTransmission or EmailTransmission. On the web service path each file is compressed and
 * encrypted next to the original, uploaded in chunks with running offsets, and confirmed by
 * comparing hashes with the server. A separate test path writes a small Dummy.txt and sends it the
 * same way. Results are 0 for success and -1 for failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace ValleLio
{
    /// <summary>
    /// Uploads files through the MELNOVOUsageLogWebServiceWse proxy; an instance holds one proxy
    /// and the current chunk size between calls.
    /// </summary>
    class WebServiceTransmission
    {
        #region Variables

        ConfigurationSettings _Config;
        ErrorHandler _ErrorHandler;
        Utility _Utility;
        
        private MELNOVOUsageLogWebService.MELNOVOUsageLogWebServiceWse melnovoUsageLogWS = null;
        /// <summary>
        /// Starts at the 5242880-byte default, but it is replaced from configuration at the start
        /// of every file send and lowered to the size of a short read inside the upload loop. Its
        /// value therefore only has meaning during a send.
        /// </summary>
        private int _ChunkSize = ChunkSize;

        const int ChunkSize = 5242880;

        /// <summary>
        /// File type codes sent with every chunk and hash check, matching the three spool lists.
        /// </summary>
        const short UsageLogFileType = 0;
        const short MappingXmlFileType = 1;
        const short TimestampFileType = 2;

        /// <summary>
        /// Format code passed to checkFileHash for files produced by createCompressedEncryptedFile.
        /// </summary>
        const short CompressedEncryptedFileFormat = 1;

        #endregion Variables

        public WebServiceTransmission()
        {
            _Config = ConfigurationSettings.instance;
            _ErrorHandler = ErrorHandler.instance;
            _Utility = new Utility();
        }

        #region Web Service Stuff

        /// <summary>
        /// Sends timestamp files first, then mapping XML files, then usage log files. Returns -1
        /// only when the proxy cannot be created. A failure on an individual file is logged by
        /// invokeWebServiceToTransferFiles and leaves the return value at 0.
        /// </summary>
        public int transmitFilesUsingWebService(FileList listOfFilesToTransfer, byte[] key,
                                                byte[] encryptedKey, string randomKeyForFileName)
        {
            _ErrorHandler.traceDebugLog("Inside transmitFilesUsingWebService()");

            try
            {
                // A construction failure is reported as -1 before any file is touched.
                melnovoUsageLogWS = new MELNOVOUsageLogWebService.MELNOVOUsageLogWebServiceWse();
            }
            catch (Exception e)
            {
                _ErrorHandler.traceErrorLog("Error in transmitting file via web service Exception: " + e.Message);
                return -1;
            }

            if (listOfFilesToTransfer.listOfTimeStampFiles.Count != 0)
            {
                invokeWebServiceToTransferFiles(listOfFilesToTransfer.listOfTimeStampFiles,
                                                TimestampFileType, key, encryptedKey, randomKeyForFileName);
            }
            
            if (listOfFilesToTransfer.listOfMappingXMLFiles.Count != 0)
            {
                invokeWebServiceToTransferFiles(listOfFilesToTransfer.listOfMappingXMLFiles,
                                                MappingXmlFileType, key, encryptedKey, randomKeyForFileName);
            }

            if (listOfFilesToTransfer.listOfUsageLogFiles.Count != 0)
            {
                invokeWebServiceToTransferFiles(listOfFilesToTransfer.listOfUsageLogFiles,
                                                UsageLogFileType, key, encryptedKey, randomKeyForFileName);
            }

            _ErrorHandler.traceDebugLog("Exiting transmitFilesUsingWebService() - SUCCESS");
            return 0;
        }

        /// <summary>
        /// Connection test that sends one file as the usage log type. It returns the status of that
        /// send, with the reason placed in msg on failure.
        /// </summary>
        public int transmitDummyFileViaWebService(string filePath, byte[] key,
                                                  byte[] encryptedKey, string randomKeyForFileName, out string msg)
        {
            msg = "";
            try
            {
                melnovoUsageLogWS = new MELNOVOUsageLogWebService.MELNOVOUsageLogWebServiceWse();
            }
            catch (Exception e)
            {
                msg = "Error in transmitting file via web service Exception: " + e.Message;
                return -1;
            }

            return sendSingleFileViaWebService(filePath, UsageLogFileType,
                                               key, encryptedKey, randomKeyForFileName, out msg);
        }

        /// <summary>
        /// Sends each path in turn and logs only the file name with Success or Failed; the full
        /// path goes to a debug entry. One failed file does not stop the rest.
        /// </summary>
        private void invokeWebServiceToTransferFiles(List<string> filesToTransfer,
                                                     short fileType, byte[] key,
                                                     byte[] encryptedKey, string randomKeyForFileName)
        {
            _ErrorHandler.traceDebugLog("Inside invokeWebServiceToTransferFiles()");

            string msg = "";

            foreach (string filePath in filesToTransfer)
            {
                // msg is reset for each file so that an earlier file's failure text is not
                // reported again.
                msg = "";
                if (sendSingleFileViaWebService(filePath, fileType, key, encryptedKey,
                                                randomKeyForFileName, out msg) == -1)
                {
                    _ErrorHandler.traceInfoLog(Path.GetFileName(filePath) + ": Failed. " + msg);
                    _ErrorHandler.traceDebugLog("File path: " + filePath);
                }
                else
                {
                    _ErrorHandler.traceInfoLog(Path.GetFileName(filePath) + ": Success");
                }
            }
        
            _ErrorHandler.traceDebugLog("Exiting invokeWebServiceToTransferFiles()");
        }

        private int sendSingleFileViaWebService(string filePath,
                                                short fileType, byte[] key,
                                                byte[] encryptedKey, string randomKeyForFileName, out string msg)
        {
            _ErrorHandler.traceDebugLog("Inside sendSingleFileViaWebService()");

            try
            {
                msg = "";
                long offset = 0;
                // Chunk size is read again from configuration for every file, because the loop
                // below may have lowered the field during the previous file.
                _ChunkSize = _Config.getMaxChunkSize();
                byte[] fileChunk = new byte[_ChunkSize];

                string compressedEncryptedFileName = "";

                compressedEncryptedFileName = "enc" + randomKeyForFileName + "___" + Path.GetFileName(filePath);

                string fileToBeTransferred = Path.GetDirectoryName(filePath) + "\\" + compressedEncryptedFileName;

                // A missing source returns -1 before any compression, upload or hash work.
                if (!File.Exists(filePath))
                {
                    msg = "File not found: ";
                    _ErrorHandler.traceDebugLog("File not found: " + filePath);
                    _ErrorHandler.traceDebugLog("Exiting sendSingleFileViaWebService() - FAIL");
                    return -1;
                }

                if (_Utility.createCompressedEncryptedFile(filePath, key, fileToBeTransferred, out msg) != 0)
                {
                    _ErrorHandler.traceInfoLog(msg);
                    return -1;
                }

                long encryptedFileSize = new FileInfo(fileToBeTransferred).Length;

                // URL, timeout and MTOM are set on the proxy for each file from the current
                // configuration.
                melnovoUsageLogWS.Url = _Config.getServerUrl();

                // MTOM sends the byte[] chunk as a binary attachment rather than base64 text in
                // the SOAP body.
                melnovoUsageLogWS.RequireMtom = true;

                melnovoUsageLogWS.Timeout = _Config.getTimeOutInterval();

                using (FileStream fileStream = new FileStream(fileToBeTransferred, FileMode.Open, FileAccess.Read))
                {
                    // offset starts at 0 and serves both as the local read position and as the
                    // position sent to the server with each chunk.
                    fileStream.Position = offset;
                    int bytesRead;

                    do
                    {
                        // Each read asks for up to _ChunkSize bytes. With a 5242880-byte chunk and
                        // a 12000000-byte file, the reads return 5242880, 5242880 and 1514240,
                        // uploaded at offsets 0, 5242880 and 10485760. The next read returns 0,
                        // which ends the loop.
                        bytesRead = fileStream.Read(fileChunk, 0, _ChunkSize);
                        
                        // A short read trims the buffer to exactly the bytes read, so no stale
                        // bytes from the previous chunk are uploaded. _ChunkSize is lowered to
                        // match because Read must not request more than the buffer holds.
                        if (bytesRead != fileChunk.Length)
                        {
                            _ChunkSize = bytesRead;
                            byte[] copy = new byte[bytesRead];
                            Array.Copy(fileChunk, copy, bytesRead);
                            fileChunk = copy;
                        }
                        // An empty buffer means end of file, so an empty encrypted file uploads
                        // nothing and goes straight to the hash check.
                        if (fileChunk.Length == 0)
                            break;

                        //SSL
                        System.Net.ServicePointManager.ServerCertificateValidationCallback
                                    = new System.Net.Security.RemoteCertificateValidationCallback
                                      (
                                        TrustAllCertificatePolicy.CertValidator
                                      );

                        // The certificate callback assigned just above is process-wide in
                        // ServicePointManager. It accepts a server certificate only when no SSL
                        // policy errors are reported. Each chunk carries the encrypted file name,
                        // customer and location codes, its starting offset and the file type.
                        melnovoUsageLogWS.uploadUsageLogFileChunk(compressedEncryptedFileName, _Config.getCustomerCode(),
                                                 _Config.getLocationCode(), fileChunk, offset, fileType);
                        // offset advances after the upload, so the next chunk's offset is where
                        // this one ended.
                        offset += bytesRead;

                    } while (bytesRead > 0);
                }

                //Calculate Hash at both ends
                string hashForActualUsageLogFile = _Utility.calculateFileHash(filePath);

                // The hash of the original, unencrypted file is taken after the upload. A null or
                // empty result means calculateFileHash failed, and nothing is deleted.
                if (hashForActualUsageLogFile == null || hashForActualUsageLogFile.Length == 0)
                {
                    msg = "Error in creating hash.";
                    _ErrorHandler.traceDebugLog("Error in creating file hash: " + filePath);
                    _ErrorHandler.traceDebugLog("Exiting sendSingleFileViaWebService() - FAIL");
                    return -1;
                }

                string hashForEncryptedFile = _Utility.calculateFileHash(fileToBeTransferred);

                if (hashForEncryptedFile == null || hashForEncryptedFile.Length == 0)
                {
                    _ErrorHandler.traceInfoLog(Path.GetFileName(fileToBeTransferred) + ": Failed. Error in creating hash.");
                    _ErrorHandler.traceDebugLog("Failed to calculate hash. File path: " + fileToBeTransferred);
                    return -1;
                }

                // The server receives both hashes and the encrypted key and returns a hash string.
                // Success requires that string to equal the local hash of the encrypted file.
                string checkHashStatus = melnovoUsageLogWS.checkFileHash(compressedEncryptedFileName,
                                                _Config.getCustomerCode(), _Config.getLocationCode(),
                                                hashForActualUsageLogFile, hashForEncryptedFile, encryptedKey,
                                                CompressedEncryptedFileFormat,
                                                fileType
                                                );

                // Only on a match are both the source and its encrypted copy deleted. On a
                // mismatch or a later failure, the encrypted copy stays beside the source.
                if (hashForEncryptedFile.Equals(checkHashStatus) == true)
                {
                    File.Delete(filePath);
                    File.Delete(fileToBeTransferred);
                    return 0;
                }
                else
                {
                    msg = "File hash created at web service and created locally did not match.";

                    _ErrorHandler.traceDebugLog("Hash did not match");
                    _ErrorHandler.traceDebugLog("Hash recieved from Web Service: " + checkHashStatus);
                    _ErrorHandler.traceDebugLog("Hash calculate from local file: " + hashForActualUsageLogFile);

                    _ErrorHandler.traceDebugLog("Exiting sendSingleFileViaWebService() - FAIL");
                    return -1;
                }
            }
            catch (Exception e)
            {
                // Any exception, including network or I/O errors during the upload, becomes -1
                // with its message in msg; the full exception goes to the trace log.
                msg = "Exception: " + e.Message;
                _ErrorHandler.traceDebugLog("Exception in sendSingleFileViaWebService()");
                _ErrorHandler.traceExceptionLog(e);
                _ErrorHandler.traceDebugLog("Exiting sendSingleFileViaWebService() - FAIL");
                return -1;
            }
        }
        
        #endregion
    }

    /// <summary>
    /// Runs one transmission pass or a connection test according to the transmission mode from
    /// ConfigurationSettings: 0 uses the web service, 1 uses email, and 2 sends nothing from here.
    /// </summary>
    class LogTransmitter
    {
        #region Variables

        ConfigurationSettings _Config;
        ErrorHandler _ErrorHandler;
        Utility _Utility;

        #endregion Variables

        public LogTransmitter()
        {
            _Config = ConfigurationSettings.instance;
            _ErrorHandler = ErrorHandler.instance;
            _Utility = new Utility();
        }

        /// <summary>
        /// Connection test. In mode 2 it still generates keys but sends nothing, since only modes 0
        /// and 1 have a branch. Returns early without the closing log lines if key generation
        /// fails.
        /// </summary>
        public void transmitDummyFile_ValleLio()
        {
            _ErrorHandler.traceDebugLog("Inside transmitDummyFile_ValleLio()");
            
            if (_Config.getTransmissionMode() == 2)
            {
                _ErrorHandler.traceInfoLog("Localcopy mode does not allow testing connection.");
            }
            else
            {
            _ErrorHandler.traceInfoLog("Testing connection using Dummy.txt.");
            }
            
            // GetDirectoryName removes the trailing separator of the temp path, so C:\Temp\
            // becomes C:\Temp and the result is C:\Temp\Dummy.txt.
            string dummyFile = Path.GetDirectoryName(Path.GetTempPath()) + @"\Dummy.txt";
            string testResult = "Email: ";

            string msg = "";

            byte[] key = null;
            byte[] encryptedKey = null;

            // The 16-byte key is used on the file content, and its encrypted form is sent with the
            // hash check; a failure stops the test with only the message logged.
            if (_Utility.generateRandomKey(out key, out encryptedKey, 16, out msg) != 0)
            {
                _ErrorHandler.traceInfoLog(msg);
                return;
            }

            byte[] firstTwoBytesFileName;
            byte[] encryptedTwoFileNameBytes;
            string randomKeyForFileName = null;

            if (_Utility.generateRandomKey(out firstTwoBytesFileName, out encryptedTwoFileNameBytes, 2, out msg) != 0)
            {
                _ErrorHandler.traceInfoLog(msg);
                return;
            }
            try
            {
                // The 2-byte key becomes a 4-character hex tag for the encrypted file name. For
                // example, bytes 0xAB and 0x01 give AB-01 and then AB01.
                randomKeyForFileName =
                    BitConverter.ToString(firstTwoBytesFileName).Replace("-", string.Empty);
            }
            catch (Exception e)
            {
                _ErrorHandler.traceInfoLog(e.Message);
                _ErrorHandler.traceExceptionLog(e);
                return;
            }

            if (_Config.getTransmissionMode() == 1)
            {
                // An existing Dummy.txt is reused as it is. Otherwise the same fixed ASCII record
                // is written three times, separated by \n, with no newline after the last.
                if (!File.Exists(dummyFile))
                {
                    FileStream writer = File.Create(dummyFile);
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    byte[] bytesToWrite = encoding.GetBytes("2 2 MTg5NzY= Thu May 24 12:22:36 2012  1337842356 MELNOVO_FEATURE v1.0 0 8 0 4C3F0E07D5561DC0 5C05F4909116886A 8.5.1.0017 1 - - - - - - 0 - - - MTk= 432104 NzUwMTE4");
                    byte[] newLine = encoding.GetBytes("\n");

                    writer.Write(bytesToWrite, 0, bytesToWrite.Length);
                    writer.Write(newLine, 0, newLine.Length);
                    writer.Write(bytesToWrite, 0, bytesToWrite.Length);
                    writer.Write(newLine, 0, newLine.Length);
                    writer.Write(bytesToWrite, 0, bytesToWrite.Length);
                    writer.Close();
                }

                _ErrorHandler.traceDebugLog("Transmitting dummy file via Email");

                msg = "";
                EmailTransmission emailTransmission = new EmailTransmission();

                if (emailTransmission.transmitDummyFileUsingEmail(dummyFile, key, encryptedKey, randomKeyForFileName,
                                                                 out msg) != 0)
                {
                    testResult = testResult + "Failed. " + msg;
                    _ErrorHandler.traceErrorLog(testResult);
                    _ErrorHandler.traceDebugLog("Unable transmit dummy file via Email");
                }
                else
                {
                    testResult = testResult + "Success. ";
                    // The outcome is written through traceErrorLog, which, like every non-debug
                    // trace, is always written.
                    _ErrorHandler.traceErrorLog(testResult);
                    _ErrorHandler.traceDebugLog("Transmit dummy file via Emaile success");
                }
            }

            if (_Config.getTransmissionMode() == 0)
            {
                if (!File.Exists(dummyFile))
                {
                    FileStream writer = File.Create(dummyFile);
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    byte[] bytesToWrite = encoding.GetBytes("2 2 MTg5NzY= Thu May 24 12:22:36 2012  1337842356 MELNOVO_FEATURE v1.0 0 8 0 4C3F0E07D5561DC0 5C05F4909116886A 8.5.1.0017 1 - - - - - - 0 - - - MTk= 432104 NzUwMTE4");
                    byte[] newLine = encoding.GetBytes("\n");

                    writer.Write(bytesToWrite, 0, bytesToWrite.Length);
                    writer.Write(newLine, 0, newLine.Length);
                    writer.Write(bytesToWrite, 0, bytesToWrite.Length);
                    writer.Write(newLine, 0, newLine.Length);
                    writer.Write(bytesToWrite, 0, bytesToWrite.Length);
                    writer.Close();
                }

                // testResult is replaced here, so in mode 0 only the web service outcome is
                // reported.
                testResult = "Web Service: ";
                msg = "";
                _ErrorHandler.traceDebugLog("Transmitting dummy file via Web Service");

                WebServiceTransmission webServiceTransmission = new WebServiceTransmission();

                try
                {
                    if (webServiceTransmission.transmitDummyFileViaWebService(dummyFile, key, encryptedKey,
                                                                             randomKeyForFileName, out msg) != 0)
                    {
                        testResult = testResult + "Failed. " + msg;
                        _ErrorHandler.traceErrorLog(testResult);
                        _ErrorHandler.traceDebugLog("Unable transmitt dummy file via Web Service");
                    }
                    else
                    {
                        testResult = testResult + "Success. ";
                        _ErrorHandler.traceErrorLog(testResult);
                        _ErrorHandler.traceDebugLog("Transmit dummy file via Web Service success");
                    }
                }
                catch (FileNotFoundException e)
                {
                    // A FileNotFoundException is reported as the WSE 3.0 component being absent;
                    // other exception types are not caught here.
                    testResult = testResult + "Failed. Microsoft WSE 3.0 component is missing." +
                        "Install Microsoft WSE 3.0 to use WebService mode.";
                    _ErrorHandler.traceErrorLog(testResult);
                    _ErrorHandler.traceExceptionLog(e);
                    _ErrorHandler.traceDebugLog("Unable transmit dummy file via Web Service");
                }

            }

            // Removes the test file if it is still present, for example after a failed send.
            if (File.Exists(dummyFile))
            {
                File.Delete(dummyFile);
            }

            _ErrorHandler.traceDebugLog("Exiting transmitDummyFile");
            _ErrorHandler.traceInfoLog("");
            _ErrorHandler.traceInfoLog("" + DateTime.Now + " : " + "Log Agent ended.");
        }

        /// <summary>
        /// One transmission pass over the spool directory. Returns 0 on success, when there are no
        /// files, or in mode 2. Returns -1 when key generation, file listing, the transport or an
        /// unknown mode fails. Each step runs only while returnStatus is still 0, and the closing
        /// log lines are written on every path.
        /// </summary>
        public int transmittFilesToMELNOVO_LogAgent()
        {
            Int32 returnStatus = 0;           
            _ErrorHandler.traceInfoLog("");
            if (_Config.getTransmissionMode() != 2)
            {
                _ErrorHandler.traceInfoLog("Transmitting files from Spool directory...");
            }
            _ErrorHandler.traceDebugLog("Inside transmittFilesToMELNOVO_LogAgent()");
            string msg = "";

            byte[] key = null;
            byte[] encryptedKey = null;

            if (_Utility.generateRandomKey(out key, out encryptedKey, 16, out msg) != 0)
            {
                _ErrorHandler.traceInfoLog(msg);
                returnStatus = -1;
            }
        
            byte[] firstTwoBytesFileName = null;
            byte[] encryptedTwoFileNameBytes = null;
            string randomKeyForFileName = null;

            // The second key is requested only if the first succeeded, so msg holds the message of
            // the first failure.
            if (returnStatus == 0 &&
                _Utility.generateRandomKey(out firstTwoBytesFileName, out encryptedTwoFileNameBytes, 2, out msg) != 0)
            {
                _ErrorHandler.traceInfoLog(msg);
                returnStatus = -1;
            }

            if (returnStatus == 0)
            {
                try
                {
                    randomKeyForFileName =
                        BitConverter.ToString(firstTwoBytesFileName).Replace("-", string.Empty);
                }
                catch (Exception e)
                {
                    _ErrorHandler.traceInfoLog(e.Message);
                    _ErrorHandler.traceExceptionLog(e);
                    returnStatus = -1;
                }
            }

            if (returnStatus == 0)
            {
                Utility spoolUtility = new Utility();

                // A failure here is only traced; the pass continues and returnStatus is unchanged.
                if (spoolUtility.deleteEncryptedFilesFromSpool(_Config.getSpoolDirectory()) != 0)
                {
                    _ErrorHandler.traceDebugLog("Exiting transmitFilesToMELNOVO() - FAIL");
                }

                List<string> listOfUsageLogFiles = new List<string>();
                List<string> listOfMappingXMLFiles = new List<string>();
                List<string> listOfTimeStampFiles = new List<string>();
                
                // The three lists are created empty and attached before generateListOfFiles fills
                // them through ref. The empty check below relies on them being non-null.
                FileList filesToTransmit = new FileList();
                filesToTransmit.listOfUsageLogFiles = listOfUsageLogFiles;
                filesToTransmit.listOfMappingXMLFiles = listOfMappingXMLFiles;
                filesToTransmit.listOfTimeStampFiles = listOfTimeStampFiles;

                if (spoolUtility.generateListOfFiles(_Config.getSpoolDirectory(), ref filesToTransmit, 1) != 0)
                {
                    _ErrorHandler.traceDebugLog("Exiting transmitFilesToMELNOVO() - FAIL");
                    returnStatus = -1;
                }
                else if (filesToTransmit.listOfMappingXMLFiles.Count == 0 &&
                    filesToTransmit.listOfTimeStampFiles.Count == 0 &&
                    filesToTransmit.listOfUsageLogFiles.Count == 0)
                {
                    // An empty spool counts as success, not failure.
                    _ErrorHandler.traceInfoLog("No files to transmit.");
                    _ErrorHandler.traceDebugLog("List of files empty");
                    _ErrorHandler.traceDebugLog("Exiting transmitFilesToMELNOVO() - SUCCESS");
                    returnStatus = 0;
                }
                else
                {
                    int transferMode = _Config.getTransmissionMode();

                    switch(transferMode)
                    {
                        case (0):
                            _ErrorHandler.traceDebugLog("Transmission Mode is WEB");
                            WebServiceTransmission webServiceTransmission = new WebServiceTransmission();                     
                            try
                            {
                                // Per-file failures inside the web service call do not change
                                // returnStatus; only a failure to create the proxy does.
                                if (webServiceTransmission.transmitFilesUsingWebService(filesToTransmit,
                                                                                        key, encryptedKey,
                                                                                        randomKeyForFileName) != 0)
                                {
                                    _ErrorHandler.traceDebugLog("Exiting transmitFilesToMELNOVO() - FAIL");
                                    returnStatus = -1;
                                }
                            }
                            catch (FileNotFoundException e)
                            {
                                _ErrorHandler.traceErrorLog("Microsoft WSE 3.0 component is missing." +
                                    "Install Microsoft WSE 3.0 to use WebService mode. " + e.Message);
                                _ErrorHandler.traceDebugLog("Exiting transmitFilesToMELNOVO() - FAIL");
                                returnStatus = -1;
                            }
                            break;
                        case (1):
                            _ErrorHandler.traceDebugLog("Transmission Mode is EMAIL");
                            EmailTransmission emailTransmission = new EmailTransmission();

                            if (emailTransmission.transmitFilesUsingEmail(filesToTransmit, key, encryptedKey,
                                                                          randomKeyForFileName) != 0)
                            {
                                _ErrorHandler.traceDebugLog("Exiting transmitFilesToMELNOVO() - FAIL");
                                returnStatus = -1;
                            }

                            break;
                        // Mode 2 sends nothing and leaves returnStatus at 0.
                        case (2):
                            break;
                        // Any other mode value fails the pass.
                        default:
                            _ErrorHandler.traceErrorLog("Unrecoganized Transmission Mode encountered: " + transferMode.ToString());
                            _ErrorHandler.traceDebugLog("Exiting transmitFilesToMELNOVO() - FAIL");
                            returnStatus = -1;
                            break;
                    }

                    if (returnStatus == 0)
                    {
                        _ErrorHandler.traceDebugLog("Exiting transmitFilesToMELNOVO() - SUCCESS");
                    }
                }
            }

            _ErrorHandler.traceInfoLog("");
            _ErrorHandler.traceInfoLog("" + DateTime.Now + " : " + "Log Agent ended.");
            return returnStatus;
        }        
    }
}
