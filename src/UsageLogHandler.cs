using System;
using System.Collections.Generic;
using System.IO;

namespace ValleLio
{
    ///<summary>
    ///Class <c>UsageLogHandler</c> Wraps the operations performed on processing usage log eligible files
    ///</summary>    
    class UsageLogHandler
    {
        /// <summary>
        /// Configurations for the agent
        /// </summary>
        private ConfigurationSettings _Config;
        /// <summary>
        /// Handler for logging errors
        /// </summary>
        private ErrorHandler _ErrorHandler;
        /// <summary>
        /// utility object
        /// </summary>
        private Utility _Utility;


        /// <summary>
        /// Configuration and error handling are shared singletons; Utility is per instance.
        /// </summary>
        public UsageLogHandler()
        {
            _Config = ConfigurationSettings.instance;
            _ErrorHandler = ErrorHandler.instance;            
            _Utility = new Utility();            
        }

        /// <summary>
        /// Check whether the file is a valid usage log file related to RMS
        /// </summary>
        /// <param name="filePath">filepath to validate</param> 
        /// <returns>true if valid else false</returns>  
        ///      
        public bool isValidUsageLog(string filePath)
        {            
            _ErrorHandler.traceDebugLog("Validating file for Usage Log: " + filePath);
            RMSHelper objRMSHelper = RMSHelper.getInstance;
            // Without an RMSHelper instance the file is treated as not a usage log, rather than
            // throwing.
            if (objRMSHelper == null)
            {
                _ErrorHandler.traceDebugLog("File Path" + filePath);
                _ErrorHandler.traceDebugLog("This file will not be processed as usage log");
                return false;
            }

            // Usage log parser
            if (objRMSHelper.checkLogFileValidityFromRMS(filePath))
            {
                _ErrorHandler.traceDebugLog("Valid Usage Log File");
                return true;
            }
            _ErrorHandler.traceDebugLog("NOT a Valid Usage Log File");
            return false;
        }
        
        /// <summary>
        /// Create usage log spool directory, copy the files to handler and move to spool with sec prefix
        /// </summary>
        /// <param name="listOfUsageLogFiles">list of file paths of usage log files</param>        
        /// <returns>-1 if fail, 0 if success</returns>
        public int prepareUsageLogSpool(List<string> listOfUsageLogFiles)
        {
            _ErrorHandler.traceDebugLog("Inside prepareUsageLogSpool");
            string stSpoolDirectory =  _Config.getSpoolDirectory();
            string stHandlerDirectory = _Config.getHandler();

            string stMessageContent = "";
            // The spool directory is mandatory. Failing to create it aborts before any file is
            // touched.
            if (_Utility.createDirectoryIfNotExist(stSpoolDirectory, out stMessageContent) == -1)
            {
                _ErrorHandler.traceErrorLog("Error in creating spool directory: " + stSpoolDirectory + " " + stMessageContent);
                _ErrorHandler.traceDebugLog("Exiting prepareUsageLogSpool - Fail");
                return -1;
            }

            // An empty handler path means no handler copy is made, and files go straight to the
            // spool.
            if (stHandlerDirectory.Length > 0)
            {
                if (_Utility.createDirectoryIfNotExist(stHandlerDirectory, out stMessageContent) == -1)
                {
                    _ErrorHandler.traceErrorLog("Error in creating handler directory: " + stHandlerDirectory + " " + stMessageContent);
                    _ErrorHandler.traceDebugLog("Exiting prepareUsageLogSpool - Fail");
                    return -1;
                }
            }

            foreach (String rmsLogFile in listOfUsageLogFiles)
            {
                string fileName = "";
                //extract the file name from the path
                try
                {
                    fileName = System.IO.Path.GetFileName(rmsLogFile);
                }
                catch(Exception ex)
                {
                    _ErrorHandler.traceInfoLog(rmsLogFile + ": Failed. Exception: " + ex.Message);
                }
                
                // The same prefixed name is used for the handler copy and the spool file, so the
                // two can be matched.
                string stFinalFileName = Utility.preFixTimeStampToFileName(fileName);
                stMessageContent = fileName + " as " + stFinalFileName;
                if (stHandlerDirectory.Length > 0)
                {
                    try
                    {
                        // File.Copy without overwrite throws if that name already exists in the
                        // handler directory. This is handled like any other copy failure.
                        File.Copy(rmsLogFile, stHandlerDirectory + "\\" + stFinalFileName);
                    }
                    catch (Exception exFileCopy)
                    {
                        _ErrorHandler.traceInfoLog(stMessageContent + ": Failed. Unable to copying to Hander." + "Exception: " + exFileCopy.Message);
                        _ErrorHandler.traceDebugLog(exFileCopy.StackTrace);

                        //if the copy to handler fails, the file is not moved to spool
                        continue;
                    }
                }

                try
                {
                    // The move runs after the copy because it removes the source. If the move
                    // fails, the source stays in place and any handler copy remains.
                    File.Move(rmsLogFile, stSpoolDirectory + "\\" + stFinalFileName);
                    _ErrorHandler.traceInfoLog(stMessageContent + ": Success");
                }
                catch (Exception exMoveFile)
                {
                    //we will catch the exception to log it in the agent logs about the info that the file was not moved to spool. we will not break for any moves that don't occur
                    _ErrorHandler.traceInfoLog(stMessageContent + ": Failed. Unable to move to Spool." + "Exception: " + exMoveFile.Message);
                    _ErrorHandler.traceDebugLog(exMoveFile.StackTrace);
                }
            }
            _ErrorHandler.traceDebugLog("Exiting prepareUsageLogSpool - SUCCESS");
            // Returns 0 even when individual files failed; the per-file outcome exists only in the
            // info log.
            return 0;
        }
    }
}
