/*
 * Recognises server timestamp files by name and content, and moves recognised files into the spool
 * under time-prefixed names, with an optional backup copy in the handler directory. A valid name
 * is RMSServerTimeStamp, a Unix-seconds number and an integer joined by underscores, with one
 * extra leading token once the spool prefix has been added. The content is an algorithm id, a
 * timestamp and a shortened SHA-1 checked against values from the name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace ValleLio
{    
    class TimestampFileHandler
    {
        private ConfigurationSettings _Config;
        private ErrorHandler _ErrorHandler;
        private Utility _Utility;

        public TimestampFileHandler()
        {
            _Config = ConfigurationSettings.instance;
            _ErrorHandler = ErrorHandler.instance;
            _Utility = new Utility();
        }

        /// <summary>
        /// type 0 (USAGEARCHIVELOG) expects the three-token name. Any other value expects four
        /// tokens, the first being the prefix that preFixTimeStampToFileName adds. Because the last
        /// token must parse as an int, a name with an extension such as .txt is rejected.
        /// </summary>
        public bool isValidTimestampFile(string filePath, int type)
        {            
            _ErrorHandler.traceDebugLog("Validating file for Timestamp file: " + filePath);

            try
            {

                int nameTokenLength = 0;
                int idIndex = 0;
                int timestampIndex = 0;
                int randomDigitsIndex = 0;

                /* TYPE == 0 IS SERVER TIMESTAMPFILE */
                if (type == (int)Utility.FILEDIRECTION.USAGEARCHIVELOG)
                {
                    nameTokenLength = 3;
                    idIndex = 0;
                    timestampIndex = 1;
                    randomDigitsIndex = 2;
                }
                else
                {
                    nameTokenLength = 4;
                    idIndex = 1;
                    timestampIndex = 2;
                    randomDigitsIndex = 3;
                }

                /* GETTING FILENAME */
                string fileName = Path.GetFileName(filePath);
                string[] nameTokens = fileName.Split('_');

                /* CHECKING IF NAME HAS 3 or 4 TOKENS OUT OF 3 OR 4 SEPARATED BY _ */
                if (nameTokens.Length != nameTokenLength)
                {
                    _ErrorHandler.traceDebugLog("File name Split retuned more tokens: " + nameTokens.Length + " than expected: " + nameTokenLength);
                    _ErrorHandler.traceDebugLog("NOT a Valid Timestamp File");
                    return false;
                }

               /* CHECKING IF NAME'S ID TOKEN IS RMSSERVERTIMESTAMP */
                if (!nameTokens[idIndex].Equals("RMSServerTimeStamp"))
                {
                    _ErrorHandler.traceDebugLog("Timestamp file name initial identifier missing");
                    _ErrorHandler.traceDebugLog("NOT a Valid Timestamp File");
                    return false;
                }

                /* CHECKING IF NAME'S TIMESTAMP TOKEN IS A LONG NUMBER REPRESENTING TIME */
                long fileNameTimestamp = long.Parse(nameTokens[timestampIndex]);

                DateTime timestampFromName = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                timestampFromName = timestampFromName.AddSeconds(fileNameTimestamp);

                
                // Leading zeros are lost in the signed message, since a token 007 becomes 7
                // through randomDigits.ToString().
                int randomDigits = Int32.Parse(nameTokens[randomDigitsIndex]);

                 /* CHECKING IF FILE CONTENT IS IN CORRECT FORMAT */
                string fileContent = File.ReadAllText(filePath);

                // The content is split on single spaces and must give exactly three tokens. An
                // extra space changes the count, and a trailing newline ends up in the hash token
                // and fails the match.
                string[] contentTokens = fileContent.Split(' ');

                // The variable is reused here as the expected content token count.
                nameTokenLength = 3;

                if (contentTokens.Length != nameTokenLength)
                {
                    _ErrorHandler.traceDebugLog("File Text Split retuned more tokens: " + contentTokens.Length + " than expected: " + nameTokenLength);
                    _ErrorHandler.traceDebugLog("NOT a Valid Timestamp File");
                    return false;
                }

                string algoId = contentTokens[0];
                string timestamp = contentTokens[1];
                string fileHash = contentTokens[2];


                /* CHECKING IF FILE CONTENT'S HASH MATCHES THE ONE COMPUTED AGAIN AFTER READING. */

                /* BUILDING A STRING FOR SIGNING AGAIN, REMEMBER ID IS NOT PART OF CONTENT, SERVER ADDS IT IN THE END */
                if (algoId == "1")
                {
                    /* SHOULD CREATE A STRING WHICH HAS TO BE SIGNED */
                    String messageToBeSigned = fileNameTimestamp.ToString() + randomDigits.ToString() + timestamp;
                    // The signed message is the name's timestamp, the random number and the
                    // content timestamp joined with no separator. For example, 100, 42 and 555
                    // give 10042555, which is then encoded as UTF-8.
                    var dataToHash = System.Text.Encoding.UTF8.GetBytes(messageToBeSigned);

                    System.Security.Cryptography.SHA1 sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                    byte[] hashedByteArray = sha1.ComputeHash(dataToHash);
                    // BitConverter gives uppercase pairs separated by dashes; removing the dashes
                    // and lowering the case gives the 40-character lowercase hex form.
                    string hashAsString = BitConverter.ToString(hashedByteArray);
                    hashAsString = hashAsString.Replace("-", "");
                    String computedHash = hashAsString.ToLower();

                    /* ONLY THE FIRST 8 CHARACTERS OF THE HASH ARE COMPARED */
                    computedHash = computedHash.Remove(8, computedHash.Length - 8);
                    // The comparison is ordinal, so the file's hash token must be exactly these
                    // eight lowercase hex characters.
                    if (!computedHash.Equals(fileHash))
                    {
                        _ErrorHandler.traceDebugLog("Hash match failed. NOT a Valid Timestamp File");
                        return false;
                    }
                }
                else
                {
                    _ErrorHandler.traceDebugLog("Unknown Algo Id: " + algoId);
                    _ErrorHandler.traceDebugLog("NOT a Valid Timestamp File");
                    return false;
                }
            }
            catch (IOException e)
            {
                _ErrorHandler.traceDebugLog("IOException while validating file for Timestamp file" + filePath);
                _ErrorHandler.traceExceptionLog(e);
                _ErrorHandler.traceDebugLog("This seems to be current time stamp file");
                _ErrorHandler.traceDebugLog("This file will not be processed as Timestamp file");
                return false;
            }

            catch (Exception ex)
            {
                _ErrorHandler.traceDebugLog("Exception while validating file for Timestamp file" + filePath);
                _ErrorHandler.traceExceptionLog(ex);
                _ErrorHandler.traceDebugLog("This file will not be processed as Timestamp file");
                return false;
            }
                /* IF NONE RETURNED FALSE SO THIS IS A VALID FILE */
            _ErrorHandler.traceDebugLog("Valid Time Stamp File");
            return true;           
        }
        



        /// <summary>
        /// Unlike the mapping handler, this moves files rather than copying them, so a spooled file
        /// leaves its source directory. Returns -1 only when a directory cannot be created.
        /// Per-file failures are logged and skipped, and a file whose backup copy fails is not
        /// moved.
        /// </summary>
        public int prepareTimestampFileSpool(List<string> listOfTimestampFiles)
        {
            _ErrorHandler.traceDebugLog("Inside prepareTimestampFileSpool");

            string spoolDir = _Config.getSpoolDirectory();
            string handlerDir = _Config.getHandler();  // use to backup files of for debugging

            string msg = "";
            if (_Utility.createDirectoryIfNotExist(spoolDir, out msg) == -1)
            {
                _ErrorHandler.traceErrorLog("Error in creating spool directory: " + spoolDir + " " + msg);
                _ErrorHandler.traceDebugLog("Exiting prepareTimestampFileSpool - FAIL");
                return -1;
            }

            if (handlerDir.Length != 0)
            {
                if (_Utility.createDirectoryIfNotExist(handlerDir, out msg) == -1)
                {
                    _ErrorHandler.traceErrorLog("Error in creating handler directory: " + handlerDir + " " + msg);
                    _ErrorHandler.traceDebugLog("Exiting prepareTimestampFileSpool - FAIL");
                    return -1;
                }
            }

            foreach (string filePath in listOfTimestampFiles)
            {
                string oldFileName = Path.GetFileName(filePath);
                string newFileName = Utility.preFixTimeStampToFileName(oldFileName);
                string txt = oldFileName + " as " + newFileName;
                if (handlerDir.Length != 0)
                {
                    try
                    {
                        File.Copy(filePath,handlerDir + "\\" + newFileName);
                    }
                    catch (Exception e)
                    {
                        _ErrorHandler.traceInfoLog(txt + ": Failed. Unable to copying to Hander." + "Exception: " + e.Message);
                        _ErrorHandler.traceDebugLog(e.StackTrace);
                        continue;
                    }
                }
                try
                {
                    // File.Move fails if the target already exists, for example when two files
                    // with the same name are handled within one second, since the prefix has
                    // one-second resolution. The source then stays in place, and its backup copy
                    // remains in the handler directory.
                    File.Move(filePath, spoolDir + "\\" + newFileName);
                    _ErrorHandler.traceInfoLog(txt + ": Success");
                }
                catch (Exception e)
                {
                    _ErrorHandler.traceInfoLog(txt + ": Failed. Unable to move to Spool." + "Exception: " + e.Message);
                    _ErrorHandler.traceDebugLog(e.StackTrace);
                    continue;
                }
            }

            _ErrorHandler.traceDebugLog("Exiting prepareTimestampFileSpool - SUCCESS");
            return 0;
        }
    }
}
