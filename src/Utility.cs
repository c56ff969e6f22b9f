using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace ValleLio
{
    class Utility
    {
        /// <summary>
        /// Kind of folder a file list is built from: 0 is the usage log folder, where timestamp
        /// files carry the server's own name. The spool (1) adds a time prefix to the names.
        /// </summary>
        public enum FILEDIRECTION
        {
            /// <summary>
            /// Only 0 is defined; any other int passed as type selects the spool name format in
            /// isValidTimestampFile.
            /// </summary>
            USAGEARCHIVELOG = 0
        }

        /// <summary>
        /// Type of a transmitted file, the same numbers as the web service's file types
        /// </summary>
        public enum FILETYPE
        {
            FILETYPEUSAGE = 0,
            FILETYPEMAPPING = 1,
            FILETYPEDATA = 2
        }

        /// <summary>
        /// Compression and encryption format of a transmitted file (CompessAndEncryption(1))
        /// </summary>
        public enum ALGOID
        {
            AES256 = 1
        }

        private ConfigurationSettings _Config;
        private ErrorHandler _ErrorHandler;

        public Utility()
        {
            _Config = ConfigurationSettings.instance;
            _ErrorHandler = ErrorHandler.instance;
        }

        /***************************************************************************/
        /************ This method builds list of file to transfer*******************/
        /***************************************************************************/

        //  This method build a list of file to transfer.
        //  If you have file(s) in the working directory other than the prefixed file(s) Account, they will go in the list but they will not be processed ie. transmitted.
        //  To prevent file(s) from getting scanned this folder should not contain un necessary files
        public int generateListOfFiles(string workingDirectory, ref FileList fileList, int type)
        {
            // Each file goes to the first list it matches, in order: usage log, mapping XML,
            // timestamp. Files matching none are ignored. Subdirectories are not scanned.
            try
            {

                _ErrorHandler.traceDebugLog("Inside generateListOfFiles()");

                // Checking if Working Directory exits on the disk.
                if (!(System.IO.Directory.Exists(workingDirectory)))
                {
                    _ErrorHandler.traceErrorLog("Error in generating list of files to transfer Directory missing: " + workingDirectory);
                    _ErrorHandler.traceDebugLog("Working directory missing: " + workingDirectory);
                    _ErrorHandler.traceDebugLog("Exiting generateListOfFiles - FAIL");
                    return -1;
                }

                // Compared with the full paths from Directory.GetFiles using case-sensitive
                // Equals, so the skip applies only if the configured value is spelled exactly like
                // that path.
                string usageLogFileName = _Config.getUsageLogFile();  

                // Lowered once, so "True" or "TRUE" also enables map files.
                string mapFileTransmissionAllowed = _Config.getAllowMapFileTransmission().ToLower();

                // Getting list of files which are not directories
                string[] files = Directory.GetFiles(workingDirectory);

                foreach (string filePath in files)
                {
                    // Handling special file like Usage Log
                    if (filePath.Equals(usageLogFileName))
                    {
                        continue;
                    }

                    // Check if to add in usage log file
                    UsageLogHandler usageLogHandler = new UsageLogHandler();
                    if (usageLogHandler.isValidUsageLog(filePath))
                    {
                        fileList.listOfUsageLogFiles.Add(filePath);
                        continue;
                    }

                    // Check if to add in mapping XML file or not
                    if (mapFileTransmissionAllowed.Equals("true"))
                    {
                        MappingXMLHandler mappingXMLHandler = new MappingXMLHandler();
                        if (mappingXMLHandler.isValidMappingXML(filePath))
                        {
                            fileList.listOfMappingXMLFiles.Add(filePath);  
                            continue;
                        }
                    }

                    // Check if to add in timestamp file
                    TimestampFileHandler timestampFileHandler = new TimestampFileHandler();
                    if (timestampFileHandler.isValidTimestampFile(filePath, type))
                    {
                        fileList.listOfTimeStampFiles.Add(filePath);
                        continue;
                    }
                }
            }

            catch (Exception ex)
            {
                // Files added before the exception stay in fileList although -1 is returned.
                _ErrorHandler.traceErrorLog("Error in generating list of files to transfer Exception: " + ex.Message);
                _ErrorHandler.traceDebugLog("Exception in generateListOfFiles()");
                _ErrorHandler.traceDebugLog(ex.StackTrace);
                _ErrorHandler.traceDebugLog("Exiting generateListOfFiles - FAIL");
                return -1;
            }

            _ErrorHandler.traceDebugLog("Exiting generateListOfFiles - SUCCESS");
            return 0;
        }


         /***************************************************************************/
        /******** This method prefixes date to the files to be transmitted. ********/
        /***************************************************************************/

        /* Date format is YYYYMMDDHHmmSS */
        public static string preFixTimeStampToFileName(string fileName)
        {
            // Local time with invariant digits: "a.xml" becomes "<yyyyMMddHHmmss>_a.xml", 14
            // digits plus an underscore.
            System.DateTime currentTime = DateTime.Now;
            string timeStampString = currentTime.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
            return timeStampString + "_" + fileName;
        }


         /***************************************************************************/
        /******** This method computes the hash of a given file ********************/
        /***************************************************************************/

        public string calculateFileHash(string filePath)
        {
            // Returns null for an invalid algorithm or any exception; the message from computeHash
            // is discarded.
            try
            {
                string msg = "";
             
                CompessAndEncryption compessAndEncryption = new CompessAndEncryption(1);
                if (!compessAndEncryption.isValidAlgo())
                {
                    return null;
                }
                return compessAndEncryption.computeHash(filePath, out msg);
            }
            catch(Exception exception)
            {
                _ErrorHandler.traceExceptionLog(exception);
                return null;
            }
        }


         /***************************************************************************/
        /******** This method creates specified directory (directory tree) **********/
        /***************************************************************************/

        public int createDirectoryIfNotExist(string dirToCreate, out string msg)
        {
            // Returns 0 if the directory exists or was created. If a file already has that path,
            // Exists is false and CreateDirectory throws, giving -1.
            msg = "";
            //Check if spool directory exists
            if (!(System.IO.Directory.Exists(dirToCreate)))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(dirToCreate);
                }
                catch (Exception e)
                {
                    //Directory cannot be created.
                    _ErrorHandler.traceDebugLog("Exception in creating directory at: " + dirToCreate);
                    _ErrorHandler.traceDebugLog(e.StackTrace);
                    msg = "Exception: " + e.Message; 
                    return -1;
                }
            }

            return 0;
        }


         /***************************************************************************/
        /***** This method compress, encrypts and saves the file on disk **********/
        /***************************************************************************/

        public int createCompressedEncryptedFile(string filePath, byte[] key, string outFilePath, out string msg)
        {
            // Nothing here is inside a try, so exceptions from CompessAndEncryption reach the
            // caller.
            msg = "";

                CompessAndEncryption compessAndEncryption = new CompessAndEncryption(1);
                if (!compessAndEncryption.isValidAlgo())
                {                
                    return -1;
                }
                if (compessAndEncryption.compressAndSymetricEncryptFile(filePath, key, outFilePath, out msg) != 0)
                {
                    return -1;
                }
            return 0;
        }


         /***************************************************************************/
        /******* This method Generates random key for symetirc encryption **********/
        /***************************************************************************/

        public int generateRandomKey(out byte[] key, out byte [] encryptedKey, int keyLength, out string msg)
        {
            // On failure msg comes from the failing step, and stays "" when the algorithm check
            // fails. key may already be set when only the key encryption failed.
            msg = "";
            encryptedKey = null;
            key = null;
                CompessAndEncryption compessAndEncryption = new CompessAndEncryption(1);
                if (!compessAndEncryption.isValidAlgo())
                {        
                    return -1;
                }
                if (compessAndEncryption.generateRandomKey(out key, keyLength, out msg) != 0)
                {       
                    return -1;
                }
                if (compessAndEncryption.asymetricEncryptKey(key, out encryptedKey, out msg) != 0)
                {
                    return -1;
                }                                
            return 0;
        }


         /***************************************************************************/
        /* This method encodes the string in 64bits (this is not a encryption function) */
        /***************************************************************************/

        public string EncodeTo64(string toEncode, out string msg)
        {
            // Base64 of the UTF-8 bytes: "ab" gives "YWI=". Null input throws inside the try and
            // returns null with msg set.
            msg = "";
            try
            {
                byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(toEncode);
                string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
                return returnValue;
            }
            catch (Exception e)
            {
                _ErrorHandler.traceDebugLog("Exception in EncodeTo64.");
                _ErrorHandler.traceDebugLog(e.StackTrace);
                msg = "Exception: " + e.Message; 
                return null;
            }
        }

         /***************************************************************************/
        /*** This method deletes encrypted and compressed files from the spool ********/
        /***************************************************************************/

        public int deleteEncryptedFilesFromSpool(string spoolPath)
        {
            try
            {
                string[] files = Directory.GetFiles(spoolPath);
                foreach (string file in files)
                {
                    // Case-sensitive prefix test; any file whose name starts with "enc" is
                    // deleted. The first failed delete stops the loop and returns -1.
                    if (Path.GetFileName(file).StartsWith("enc"))
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception e)
            {
                _ErrorHandler.traceDebugLog("Exception in spoolPath.");
                _ErrorHandler.traceDebugLog(e.StackTrace);
                _ErrorHandler.traceWarningLog(e.Message);
                return -1;
            }
            return 0;
        }
    }
}
