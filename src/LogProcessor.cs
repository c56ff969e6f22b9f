/*
 * Builds the spool of files from the usage log directory. prepareSpool first asks the RMSHelper
 * singleton to rotate the usage log, treating a failed rotation or a missing instance as
 * non-fatal. Utility.generateListOfFiles then sorts the directory's files into the three lists of
 * a FileList. Each non-empty list goes to its own handler in a fixed order: usage logs, mapping
 * XML files, then timestamp files. The first handler that returns nonzero stops the run with -1,
 * so later categories are not spooled in that pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web;
using log4net;
using log4net.Config;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using ValleLio.Properties;
using Microsoft.Web.Services3;



namespace ValleLio
{
    class LogProcessor
    {
        /// <summary>
        /// Both are shared singleton instances taken in the constructor.
        /// </summary>
        private ConfigurationSettings _Config;
        private ErrorHandler _ErrorHandler;

        public LogProcessor()
        {
            _Config = ConfigurationSettings.instance;
            _ErrorHandler = ErrorHandler.instance;
        }

        /// <summary>
        /// Returns 0 when every non-empty category was spooled, and -1 on the first failure in
        /// listing or in any handler.
        /// </summary>
        public int prepareSpool()
        {
            Utility utility = new Utility();
            _ErrorHandler.traceDebugLog("Inside prepareSpool()");
            _ErrorHandler.traceInfoLog("Spooling files...");
            _ErrorHandler.traceDebugLog("Attempting to rotate Usage Log File at local server.");
            RMSHelper rmsHelperInstance = RMSHelper.getInstance;

            // The rotation outcome only changes what is logged; spooling continues either way.
            if (rmsHelperInstance != null)
            {
                if (rmsHelperInstance.rotateRMSUsageLog() == 0)
                {
                    _ErrorHandler.traceDebugLog("Usage Log File rotation was successful.");
                }
                else
                {
                    _ErrorHandler.traceDebugLog("Usage Log File rotation was not successful. Continuing with Log Agent Processing.");
                }

            }
            else
            {
                _ErrorHandler.traceDebugLog("Usage Log File rotation was not successful. Continuing with Log Agent Processing.");
                _ErrorHandler.traceDebugLog("rmsHelperInstance is NULL, cannot perform log file rotation");
            }
            // All three lists start empty because generateListOfFiles fills them through the ref
            // parameter and the Count() checks below would throw on a null list.
            FileList listOfFilesToSpool = new FileList();
            listOfFilesToSpool.listOfMappingXMLFiles = new List<String>();
            listOfFilesToSpool.listOfTimeStampFiles = new List<String>();
            listOfFilesToSpool.listOfUsageLogFiles = new List<String>();

            String usageLogDir = _Config.getUsageLogDirectory();


            // A nonzero return aborts before any handler runs.
            if (utility.generateListOfFiles(usageLogDir, ref listOfFilesToSpool,(int)Utility.FILEDIRECTION.USAGEARCHIVELOG) != 0)
            {
                _ErrorHandler.traceDebugLog("Exiting prepareSpool() - FAIL");
                return -1;
            }

            // An empty category is only logged and skipped, and does not count as a failure.
            if (listOfFilesToSpool.listOfUsageLogFiles.Count() != 0)
            {
                UsageLogHandler usageLogHandler = new UsageLogHandler();
                if (usageLogHandler.prepareUsageLogSpool(listOfFilesToSpool.listOfUsageLogFiles) != 0)
                {
                    _ErrorHandler.traceDebugLog("Exiting prepareSpool() - FAIL");
                    return -1;
                }

            }
            else
            {
                _ErrorHandler.traceDebugLog("No Usage Log Files to process");
            }

            if (listOfFilesToSpool.listOfMappingXMLFiles.Count() != 0)
            {
                MappingXMLHandler mappingXMLHandler = new MappingXMLHandler();
                if (mappingXMLHandler.prepareMappingXMLSpool(listOfFilesToSpool.listOfMappingXMLFiles) != 0)
                {
                    _ErrorHandler.traceDebugLog("Exiting prepareSpool() - FAIL");
                    return -1;
                }

            }
            else
            {
                _ErrorHandler.traceDebugLog("No Mapping XML Files to process");
            }

            if (listOfFilesToSpool.listOfTimeStampFiles.Count() != 0)
            {
                TimestampFileHandler timestampFileHandler = new TimestampFileHandler();
                if (timestampFileHandler.prepareTimestampFileSpool(listOfFilesToSpool.listOfTimeStampFiles) != 0)
                {
                    _ErrorHandler.traceErrorLog("Error in preparing spool.");
                    _ErrorHandler.traceDebugLog("Exiting prepareSpool() - Fail");
                    return -1;
                }
            }
            else
            {
                _ErrorHandler.traceDebugLog("No Timestamp Files to process");
            }

            _ErrorHandler.traceDebugLog("Exiting prepareSpool() - SUCCESS");
            return 0;
        }
    }
}
