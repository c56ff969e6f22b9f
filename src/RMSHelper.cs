/*
 * Wraps a single RMSDKCore connection to the RMS service on localhost, created lazily by
 * getInstance. If initialisation fails, the instance stays null, so getInstance can return null
 * and callers must check for it; the next access tries again. rotateRMSUsageLog asks the service
 * to rotate its usage log into a backup, with up to two attempts. checkLogFileValidityFromRMS asks
 * whether a given file authenticates as a usage log. The SDK handle is released only by the
 * finalizer.
 */
using System;
using System.Linq;
using SentinelRMSCore;
using SentinelRMSCore.Structs;
using System.Threading;
using System.IO;

namespace ValleLio
{
    class RMSHelper
    {
        #region Members

        /// <summary>
        /// Shared instance; it stays null after a failed initialisation.
        /// </summary>
        private static RMSHelper RMSHelperInstance;
        private RMSDKCore Obj_RMSDKCore;
        private ErrorHandler _ErrorHandler = ErrorHandler.instance;
        #endregion

        #region Singleton

        /* Purpose:  Since there could be multiple services running on a system, the port of the RMS service
         *          is taken from environment variable LSPORT_MELNOVO.
         *          Using this port number, connection can be made to correct service.
         *          If the variable is missing or invalid, the default port 5093 is used.
         */

        private const int defaultRMSPort = 5093;

        public static RMSHelper getInstance
        {
            get
            {
                if (RMSHelperInstance == null)
                {
                    int rmsPort = 0;

                    try
                    {
                        string rmsPortAsString = Environment.GetEnvironmentVariable("LSPORT_MELNOVO");

                        // Port selection examples: unset or empty uses 5093, and a positive
                        // integer such as 7000 is used as it is. Values of 0, negative numbers
                        // such as -1, or unparseable text such as abc fall back to 5093.
                        if (rmsPortAsString == null || rmsPortAsString.Length == 0)
                        {
                            ErrorHandler.instance.traceDebugLog("Error in RMS Init. Environment Variable not set: LSPORT_MELNOVO");
                            ErrorHandler.instance.traceDebugLog("Using defaut port: " + defaultRMSPort);
                            rmsPort = defaultRMSPort;
                        }
                        else
                        {
                            try
                            {
                                rmsPort = Int32.Parse(rmsPortAsString);

                                if (rmsPort <= 0)
                                {
                                    ErrorHandler.instance.traceDebugLog("Error in RMS Init. Invalid Port number in Env Var: " + rmsPort);
                                    ErrorHandler.instance.traceDebugLog("Using defaut port: " + defaultRMSPort);
                                    rmsPort = defaultRMSPort;
                                }
                            }
                            catch (Exception portException)
                            {
                                ErrorHandler.instance.traceDebugLog("Exception in RMS Init. Invalid Port number: " + rmsPort);
                                ErrorHandler.instance.traceDebugLog("Using defaut port: " + defaultRMSPort);
                                ErrorHandler.instance.traceExceptionLog(portException);
                                rmsPort = defaultRMSPort;
                            }
                        }

                        // The instance is assigned before the SDK calls so that they can set its
                        // field. If any of these calls throws, the catch blocks below set it back
                        // to null.
                        RMSHelperInstance = new RMSHelper();

                        RMSHelperInstance.Obj_RMSDKCore = new RMSDKCore();
                        RMSHelperInstance.Obj_RMSDKCore.VLSinitialize();
                        RMSHelperInstance.Obj_RMSDKCore.VLSerrorHandle(0);
                        RMSHelperInstance.Obj_RMSDKCore.VLSsetContactServer("localhost");
                        RMSHelperInstance.Obj_RMSDKCore.VLSsetServerPort(rmsPort);
                    }
                    catch (SentinelRMSCore.RMSException.RMSLicenseCoreException e)
                    {
                        ErrorHandler.instance.traceDebugLog("Error in RMS Init");
                        ErrorHandler.instance.traceDebugLog("RMS Error Code: " + e.getErrorCode().ToString());
                        ErrorHandler.instance.traceDebugLog("RMS Error Message: " + e.getErrorMessage());
                        RMSHelperInstance = null;
                    }
                    catch (Exception e)
                    {
                        RMSHelperInstance = null;
                        ErrorHandler.instance.traceDebugLog("Exception in RMS Init");
                        ErrorHandler.instance.traceExceptionLog(e);
                    }
                }
                return RMSHelperInstance;
            }
        }

        /// <summary>
        /// Releases the SDK only if it was created; this runs at garbage collection, not at a
        /// defined point in the program.
        /// </summary>
        ~RMSHelper()
        {
            if (Obj_RMSDKCore != null)
            {
                Obj_RMSDKCore.VLScleanup();
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Returns 0 once the service reports the backup as created or as needing no action, and -1
        /// otherwise.
        /// </summary>
        public int rotateRMSUsageLog()
        {
            _ErrorHandler.traceDebugLog("Indside rotateRMSUsageLog");

            int returnCode = -1;

            /* Rotation is tried twice, with a wait of 5 sec after the first trial
             * and 30 sec after the second one.
             * Failures while connecting to the service are caught so that the next trial can run.
             */
            for (int trials = 0; trials < 2; trials++)
            {
                try
                {
                    /* - Backup rotated or recently rotated.. Returning success
                            errno is 0 (success) and VLSbackupCreationStatus is 3 or 4 */

                    Int32 stat = -1;
                    // stat is filled with a backup creation status code and then cast to the SDK
                    // enum.
                    Obj_RMSDKCore.VLScreateUsageLogBackupFile("localhost", ref stat);

                    SentinelRMSCore.Constants.Constants.VLSbackupCreationStatus status = (SentinelRMSCore.Constants.Constants.VLSbackupCreationStatus)stat;

                    if (status == SentinelRMSCore.Constants.Constants.VLSbackupCreationStatus.Status_BackupCreationSuccess || status == SentinelRMSCore.Constants.Constants.VLSbackupCreationStatus.Status_BackupCreationNoAction)
                    {
                        _ErrorHandler.traceDebugLog("Status = " + status.ToString());
                        _ErrorHandler.traceDebugLog("Backup rotated or recently rotated.. Returning success");
                        returnCode = 0;
                        break;
                    }
                    else
                    {
                        _ErrorHandler.traceDebugLog("Status = " + status.ToString());
                        _ErrorHandler.traceDebugLog("Backup NOT rotated.. Trying Again");
                        // Any other status waits 5 seconds after the first attempt and 30 after
                        // the second. A run where both attempts report such a status therefore
                        // spends 35 seconds before returning -1.
                        if (trials == 0)
                        {                            
                            Thread.Sleep(5000);
                        }
                        else
                        {
                            Thread.Sleep(30000);
                        }
                    }
                }
                catch (SentinelRMSCore.RMSException.RMSLicenseCoreException e)
                {
                    _ErrorHandler.traceDebugLog("VLScreateUsageLogBackupFile failed.");
                    _ErrorHandler.traceDebugLog("RMS Error code: " + e.getErrorCode().ToString());
                    _ErrorHandler.traceDebugLog("RMS Error message: " + e.getErrorMessage());

                    /* - Backup NOT rotated as server busy or not running.. Trying Again
                            errno is 5 */
                    if (e.getErrorCode() == 5)
                    {
                        _ErrorHandler.traceDebugLog("Backup NOT rotated as server busy or not running.. Trying Again");
                    }
                    else
                    {
                        // Any other RMS error code stops retrying immediately.
                        _ErrorHandler.traceDebugLog("Error in VLScreateUsageLogBackupFile, returning fail");
                        returnCode = -1;
                        break;
                    }
                }
                catch (Exception e)
                {
                    _ErrorHandler.traceDebugLog("Exception while calling VLScreateUsageLogBackupFile, returning fail");
                    _ErrorHandler.traceExceptionLog(e);
                    returnCode = -1;
                    break;
                }
            }

            if (returnCode == 0) _ErrorHandler.traceDebugLog("Exiting rotateRMSUsageLog - SUCCESS");
            else _ErrorHandler.traceDebugLog("Exiting rotateRMSUsageLog - FAIL");

            return returnCode;
        }

        /// <summary>
        /// Returns true when VLSusageAuthenticate accepts the file, and also when it rejects it
        /// with error 223. Error 147, other RMS errors and any other exception give false. The
        /// errorLines output is not examined.
        /// </summary>
        public bool checkLogFileValidityFromRMS(string filePath)
        {
            _ErrorHandler.traceDebugLog("Inside checkLogFileValidityFromRMS");

            bool fileStatus = false;

            try
            {

                VLSerrorLine[] errorLines = new VLSerrorLine[1];

                Obj_RMSDKCore.VLSusageAuthenticate(filePath, out errorLines);

                fileStatus = true;

            }
            catch (SentinelRMSCore.RMSException.RMSLicenseCoreException e)
            {
                _ErrorHandler.traceDebugLog("RMS Error Code: " + e.getErrorCode().ToString());
                _ErrorHandler.traceDebugLog("RMS Error Message: " + e.getErrorMessage());

                if (e.getErrorCode() == 223)
                {
                    _ErrorHandler.traceDebugLog("File is valid usage log file, but it is tampered");
                    fileStatus = true;
                }
                else if (e.getErrorCode() == 147)
                {
                    _ErrorHandler.traceDebugLog("File is valid usage log file, but it has an invalid RMS Id");
                }
            }
            catch (Exception e)
            {
                _ErrorHandler.traceDebugLog("Exception in checkLogFileValidityFromRMS");
                _ErrorHandler.traceExceptionLog(e);
            }

            _ErrorHandler.traceDebugLog("Exiting checkLogFileValidityFromRMS");

            return fileStatus;
        }

        #endregion
    }
}
