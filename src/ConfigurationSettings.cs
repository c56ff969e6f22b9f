/*
 * Loads the agent's settings from an INI file next to the executing assembly and from an
 * environment variable, checks them, and hands them out through getters. Getting the single
 * instance runs the constructor. The constructor reads only the Debug section, ends the process on
 * a bad debug value, and copies the results into static fields of Program before fetching the
 * ErrorHandler instance. A later call to readConfigurationSettings runs the section readers in a
 * fixed order. Each reader returns 0 or -1 and logs through that ErrorHandler, and the run stops
 * at the first failure. The StringBuilder fields are the buffers the Win32 INI reader fills, and
 * the getters return their current text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Diagnostics;
using System.IO;

namespace ValleLio
{
    /// <summary>
    /// Holds the parsed settings. The constructor is public and is also what the instance property
    /// uses, so building another object would run the Debug checks again and overwrite the Program
    /// static fields.
    /// </summary>
    class ConfigurationSettings
    {
        #region declaration of members
        /// <summary>
        /// Win32 INI reader. It copies at most size-1 characters of the value into retVal and
        /// returns how many it copied. With a null default, a missing key and an empty value both
        /// return 0, and the readers below treat 0 as missing.
        /// </summary>
        [DllImport("kernel32")]
        static extern uint GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// Backup directory. It stays empty when the Backup section has no Handler, and
        /// readBackupSettings replaces it with its full path once the path is checked.
        /// </summary>
        private StringBuilder _Handler = new StringBuilder(256);
        private StringBuilder _ServiceURL = new StringBuilder(256);
        /// <summary>
        /// Raw text of the optional web timeout and chunk size. When these stay empty, the integer
        /// defaults below remain in effect.
        /// </summary>
        private StringBuilder _TimeOutInterval = new StringBuilder(10);
        private StringBuilder _MaxChunkSize = new StringBuilder(10);
        /// <summary>
        /// Milliseconds. An INI value replaces it only if it lies between 600000 and 3600000, which
        /// is 10 to 60 minutes.
        /// </summary>
        private int _TimeOutIntervalInInt = 1800000; // 30 min
        /// <summary>
        /// 5242880 is 5 × 1024 × 1024. An INI value may range from 0 to 26214400, which is 25 ×
        /// 1024 × 1024.
        /// </summary>
        private int _MaxChunkSizeInInt = 5242880; // 5 MB
        private StringBuilder _CustomerCode = new StringBuilder(256);
        private StringBuilder _LocationCode = new StringBuilder(256);
        private StringBuilder _SMTPServerHost = new StringBuilder(256);
        private StringBuilder _SmtpPort = new StringBuilder(10);
        private StringBuilder _MailFrom = new StringBuilder(256);
        private StringBuilder _MailTo = new StringBuilder(256);
        private StringBuilder _MailCC = new StringBuilder(256);
        private StringBuilder _MailUserName = new StringBuilder(50);
        private StringBuilder _MailPassWord = new StringBuilder(50);
        private StringBuilder _MailSSL = new StringBuilder(10);
        private StringBuilder _AllowMapFileTransmission = new StringBuilder(10);

        /// <summary>
        /// Full path of the INI file. The constructor sets it first, and every
        /// GetPrivateProfileString call in this class reads from it.
        /// </summary>
        private string _ConfigFile;
        private int _SMTPServerPort;
        /// <summary>
        /// Both start as empty strings so the Length checks in readEnvVariableSettings work when no
        /// -l switch is found.
        /// </summary>
        private string _UsageLogDirectory = "";
        private string _UsageLogFile = "";
        /// <summary>
        /// Set only by readEnvVariableSettings, to the usage log directory plus LogAgentSpool. It
        /// is null until then.
        /// </summary>
        private string _SpoolDirectory;
        /// <summary>
        /// 0 means web service, 1 means email and 2 means local copy, as readConfigurationSettings
        /// logs them.
        /// </summary>
        private int _TransmissionMode;
        /// <summary>
        /// Size limit taken from the -z switch. -1 marks a value that could not be used, and
        /// 5000000 is stored when -z is absent.
        /// </summary>
        private long _MailAttachmentSizeInBytes = -1;
        private ErrorHandler _ErrorHandler;
        private static ConfigurationSettings _Instance;
        //single instance of class
        public static ConfigurationSettings instance
        {
            // The object is created on the first access and the same one is returned afterwards,
            // so the constructor runs once through this path.
            get
            {
                if (_Instance == null)
                {
                    _Instance = new ConfigurationSettings();
                }
                return _Instance;
            }
        }
        /// <summary>
        /// Separate from Program._RunningInVerbose. It changes only through setRunningInVerboseFlag
        /// and starts at 0.
        /// </summary>
        private int runningInVerbose;
        #endregion
        #region ctor_function

        /// <summary>
        /// Reads only the Debug section and publishes it to Program. A missing INI file, an
        /// unusable log path, a malformed size or any unexpected exception ends the process with
        /// exit code 0 instead of throwing to the caller.
        /// </summary>
        public ConfigurationSettings()
        {
            // These locals collect the Debug values so they can be copied to Program in one place
            // after the try block. Their starting values are what Program gets when a key is
            // absent.
            bool _RunningInVerbose = false;
            bool _IsTraceOn = false;
            StringBuilder _DebugLogFileName = new StringBuilder(300);
            string _DebugLogFileMaxSize = "";
            int _DebugLogFileMaxCount = 0;

            try
            {
                // The INI file name is fixed and is looked up in the executing assembly's folder,
                // not in the current directory.
                _ConfigFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\MelnovoAgent.ini";
                if (_ConfigFile.Length == 0 || !File.Exists(_ConfigFile))
                {
                    Console.WriteLine("Unable to read configuration file: " + _ConfigFile);
                    System.Environment.Exit(0);
                }

                // An empty result means no debug log file is set, which selects verbose mode in
                // the else branch below.
                GetPrivateProfileString("Debug", "DebugLogFile", null, _DebugLogFileName, 300, _ConfigFile);

                if (_DebugLogFileName.ToString().Length > 0)
                {
                    try
                    {
                        string fileName;
                        // A bare file name has no folder part, so it is placed next to the calling
                        // assembly. For example, debug.log becomes that folder plus \debug.log,
                        // while a value that includes a folder is used as given.
                        fileName = Path.GetDirectoryName(_DebugLogFileName.ToString());
                        if (fileName == null || fileName.Length == 0)
                        {
                            fileName = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
                            fileName = fileName + "\\" + _DebugLogFileName.ToString();
                        }
                        else
                        {
                            fileName = _DebugLogFileName.ToString();
                        }
                        // If the log file already exists, the probe uses tt.txt in the same
                        // folder, so the existing log is not overwritten and then deleted.
                        if (File.Exists(fileName))
                        {
                            fileName = Path.GetDirectoryName(fileName) + "\\tt.txt";
                        }
                        // Creating and deleting a file shows that the folder exists and accepts
                        // writes. Any failure goes to the catch below and ends the process.
                        FileStream _fs = File.Create(fileName);
                        _fs.Close();
                        File.Delete(fileName);

                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("DebugLogFile path is invalid. Specify correct value. Exception: " + e.Message);
                        System.Environment.Exit(0);
                    }

                    StringBuilder maxSizeValue = new StringBuilder(10);
                    GetPrivateProfileString("Debug", "DebugLogFileMaxSize", null, maxSizeValue, 10, _ConfigFile);
                    // A missing maximum size defaults to the text 10MB.
                    if (maxSizeValue.Length == 0)
                    {
                        _DebugLogFileMaxSize = "10MB";
                    }
                    else
                    {
                        // Accepts digits followed by KB, MB or GB in any case, for example 20mb or
                        // 512KB. The text is passed to Program exactly as written.
                        String sizePattern = @"^([0-9]*)+(KB|MB|GB)$";
                        Match sizeMatch = Regex.Match(maxSizeValue.ToString(), sizePattern, RegexOptions.IgnoreCase);
                        if (!sizeMatch.Success)
                        {
                            Console.WriteLine("DebugLogFileMaxSize is invalid. Specify correct value.");
                            System.Environment.Exit(0);
                        }
                        _DebugLogFileMaxSize = maxSizeValue.ToString();
                    }

                    StringBuilder maxCountValue = new StringBuilder(10);
                    GetPrivateProfileString("Debug", "DebugLogFileMaxCount", null, maxCountValue, 10, _ConfigFile);
                    // A missing, unparsable or negative count becomes 1, while 0 is kept as
                    // written.
                    if (maxCountValue.Length == 0)
                    {
                        _DebugLogFileMaxCount = 1;
                    }
                    else
                    {
                        try
                        {
                            _DebugLogFileMaxCount = int.Parse(maxCountValue.ToString());
                            if (_DebugLogFileMaxCount < 0)
                            {
                                _DebugLogFileMaxCount = 1;
                            }
                        }
                        catch (Exception)
                        {
                            _DebugLogFileMaxCount = 1;
                        }
                    }
                }
                else
                {
                    // With no DebugLogFile the agent runs verbose, and the size and count keep
                    // their starting values of empty text and 0.
                    _RunningInVerbose = true;
                }

                StringBuilder traceValue = new StringBuilder();
                // Only the exact text 1 turns tracing on. Anything else, including true, leaves it
                // off.
                GetPrivateProfileString("Debug", "Trace", null, traceValue, 10, _ConfigFile);
                if (traceValue.ToString().Length > 0)
                {
                    if (traceValue.ToString().Equals("1"))
                    {
                        _IsTraceOn = true;
                    }
                    else
                    {
                        _IsTraceOn = false;
                    }
                }
                else
                {
                    _IsTraceOn = false;
                }

            }
            catch (Exception e)
            {
                // Any other exception while reading the Debug section also ends the process.
                Console.WriteLine("Unable to read configuration file: " + _ConfigFile);
                Console.WriteLine("Exception: " + e.Message);
                System.Environment.Exit(0);
            }

            // These assignments run only if no step above called Exit, and the ErrorHandler
            // instance is fetched after them.
            Program._RunningInVerbose = _RunningInVerbose;
            Program._IsTraceOn = _IsTraceOn;
            Program._DebugLogFileName = _DebugLogFileName.ToString();
            Program._DebugLogFileMaxSize = _DebugLogFileMaxSize;
            Program._DebugLogFileMaxCount = _DebugLogFileMaxCount;

            _ErrorHandler = ErrorHandler.instance;
        }
        #endregion

        /// <summary>
        /// Parses LSERVOPTS_MELNOVO for the usage log path (-l "path") and size (-z value). It
        /// then makes sure the log directory exists and creates the spool folder. Returns 0 on
        /// success, -1 on failure.
        /// </summary>
        int readEnvVariableSettings()
        {
            try
            {
                string LSERVOPTS_MELNOVO = Environment.GetEnvironmentVariable("LSERVOPTS_MELNOVO");
                // The variable must be present and non-empty. The INI file gives no fallback for
                // the usage log location.
                if (LSERVOPTS_MELNOVO == null || LSERVOPTS_MELNOVO.Length == 0)
                {
                    _ErrorHandler.traceErrorLog("LSERVOPTS_MELNOVO environment variable is not set.");
                    _ErrorHandler.traceDebugLog("LSERVOPTS_MELNOVO was not present or was empty");
                    _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - Fail");
                    return -1;
                }

                _ErrorHandler.traceDebugLog("LSERVOPTS_MELNOVO = " + LSERVOPTS_MELNOVO);
                string logFileSizeSwitch = "";
                // A switch starts at a '-' outside quotes, so a quoted path may hold '-'.
                string[] switches = Regex.Split(LSERVOPTS_MELNOVO, "-(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                bool usageLogSwitchSet = false, sizeSwitchSet = false;
                for (int i = 0; i < switches.Length; i++)
                {
                    switches[i] = switches[i].Trim();
                    // Splitting the -l piece on quotes gives "l " (with its space), then the path,
                    // so the path is the next element. A path written without quotes is never
                    // matched by this test.
                    string[] splitString = switches[i].Split('"');
                    for (int j = 0; j < splitString.Length; j++)
                    {
                        if (splitString[j].Equals("l "))
                        {
                            _UsageLogFile = splitString[j + 1].Trim();
                            // For the example, the directory becomes C:\logs.
                            _UsageLogDirectory = Path.GetDirectoryName(_UsageLogFile);
                            usageLogSwitchSet = true;
                            break;
                        }
                    }
                    // A size switch must be exactly z, one space and a value, so z 5M gives 5M.
                    // Two spaces or extra words make the split longer than 2, and the switch is
                    // ignored.
                    splitString = switches[i].Split(' ');
                    if (splitString.Length == 2 && splitString[0].Equals("z"))
                    {
                        logFileSizeSwitch = splitString[1];
                        sizeSwitchSet = true;
                    }
                    // The scan stops once both switches have been seen. Before that, a later -l or
                    // -z replaces an earlier one.
                    if (usageLogSwitchSet)
                    {
                        if (sizeSwitchSet)
                        {
                            break;
                        }
                    }
                }

                // With no -z, the limit is 5000000 bytes.
                if (logFileSizeSwitch.Length == 0)
                {
                    _MailAttachmentSizeInBytes = 5000000; // Set to 4.76 MB
                    _ErrorHandler.traceWarningLog("Usage Log file size not configured in LSERVOPTS_MELNOVO environment variable. Using default value of Mail Attachment size of 4.76MB.");
                }
                else
                {
                    int lastCharacterAsInt = -1;
                    long size = 0;
                    try
                    {
                        // The last character selects the unit. 5M gives 5 × 1024 × 1024 = 5242880,
                        // 500K gives 500 × 1024 = 512000, and 7000 ends in a digit, so it is taken
                        // as 7000 bytes.
                        string lastCharacterAsString = logFileSizeSwitch[logFileSizeSwitch.Length - 1].ToString();

                        if (!Int32.TryParse(lastCharacterAsString, out lastCharacterAsInt))
                        {
                            logFileSizeSwitch = logFileSizeSwitch.Remove(logFileSizeSwitch.Length - 1, 1);
                            if (lastCharacterAsString.ToUpper().Equals("K"))
                            {
                                size = Int64.Parse(logFileSizeSwitch) * 1024;
                            }
                            else if (lastCharacterAsString.ToUpper().Equals("M"))
                            {
                                size = Int64.Parse(logFileSizeSwitch) * 1024 * 1024;
                            }
                            else
                            {
                                _ErrorHandler.traceDebugLog("logFileSizeSwitch = :" + logFileSizeSwitch);
                                _ErrorHandler.traceWarningLog("Invalid Usage Log file size configured in LSERVOPTS_MELNOVO. Using default value of Mail Attachment size of 4.76MB.");
                                size = -1;
                            }
                        }
                        else
                        {
                            size = Int64.Parse(logFileSizeSwitch);
                        }
                        _MailAttachmentSizeInBytes = size;
                    }
                    catch (Exception e)
                    {
                        // Parse failures also store -1. An example is a lone M, which leaves an
                        // empty number after the suffix is removed.
                        _ErrorHandler.traceDebugLog("logFileSizeSwitch = :" + logFileSizeSwitch);
                        _ErrorHandler.traceExceptionLog(e);
                        _ErrorHandler.traceWarningLog("Invalid Usage Log file size configured in LSERVOPTS_MELNOVO. Using default value of Mail Attachment size of 4.76MB.");
                        _MailAttachmentSizeInBytes = -1;
                    }

                }


                // A file name with no folder gives an empty directory and fails here.
                if (_UsageLogFile.Length == 0 || _UsageLogDirectory.Length == 0)
                {
                    _ErrorHandler.traceErrorLog("Error in reading Usage Log Directory location from LSERVOPTS_MELNOVO environment variable.");
                    _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                    return -1;
                }


                // The usage log directory must already exist. Only the spool folder below is
                // created when missing.
                if (!Directory.Exists(_UsageLogDirectory))
                {
                    _ErrorHandler.traceErrorLog("Usage Log Directory configured in LSERVOPTS_MELNOVO environment variable is not present. " + _UsageLogDirectory);
                    _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                    return -1;
                }

                // The spool folder is placed inside the usage log directory, for example
                // C:\logs\LogAgentSpool.
                _SpoolDirectory = _UsageLogDirectory + "\\LogAgentSpool";

                String errorMsg = "";
                Utility utilityObject = new Utility();
                // createDirectoryIfNotExist returns -1, with a message in errorMsg, when it cannot
                // provide the folder.
                if (utilityObject.createDirectoryIfNotExist(_SpoolDirectory, out errorMsg) == -1)
                {
                    _ErrorHandler.traceErrorLog("Error in creating spool directory: " + _SpoolDirectory + " " + errorMsg);
                    _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings - FAIL");
                    return -1;
                }
            }
            catch (Exception e)
            {
                _ErrorHandler.traceErrorLog("Error in reading from LSERVOPTS_MELNOVO environment variable.");
                _ErrorHandler.traceExceptionLog(e);
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Checks the customer code and the location code. readConfigurationSettings calls this
        /// only for transmission modes 0 and 1.
        /// </summary>
        int readCustomerInformationSection()
        {
            string pattern = "";

            UInt32 retVal = GetPrivateProfileString("Customer Information", "CustomerCode", null, _CustomerCode, 256, _ConfigFile);
            // The trimmed copy replaces the buffer, so getCustomerCode returns the code without
            // surrounding spaces. retVal still counts the untrimmed read.
            _CustomerCode = new StringBuilder(_CustomerCode.ToString().Trim());
            if (retVal == 0)
            {
                _ErrorHandler.traceErrorLog("CustomerCode missing. Specify correct value");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }

            // After trimming, the code must be 1 to 32 characters. Both an empty code and a longer
            // one reach the else branch.
            if (_CustomerCode.ToString().Length > 0 && _CustomerCode.ToString().Length <= 32)
            {
                // The first pattern rejects : | * ? < > / and double quotes. The second pattern
                // rejects backslashes and any whitespace inside the code.
                pattern = "[:|*?<>/\"]";
                Match match = Regex.Match(_CustomerCode.ToString(), pattern, RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    _ErrorHandler.traceErrorLog("Invalid CustomerCode. CustomerCode cannot contain the following characters \\ : | * ? \" < > / <space>.");
                    _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                    return -1;
                }

                pattern = @"[\\\s]";
                Match match1 = Regex.Match(_CustomerCode.ToString(), pattern, RegexOptions.IgnoreCase);
                if (match1.Success)
                {
                    _ErrorHandler.traceErrorLog("Invalid CustomerCode. CustomerCode cannot contain the following characters \\ : | * ? \" < > / <space>.");
                    _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                    return -1;
                }
            }
            else
            {
                _ErrorHandler.traceErrorLog("Invalid CustomerCode. CustomerCode cannot contain more than 32 characters.");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }


            retVal = GetPrivateProfileString("Customer Information", "LocationCode", null, _LocationCode, 256, _ConfigFile);
            if (retVal == 0)
            {
                _ErrorHandler.traceErrorLog("LocationCode missing. Specify correct value");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }
            try
            {
                // The base-10 parse accepts leading zeros, so 0042 passes as 42. The buffer still
                // holds the text 0042, which is what getLocationCode returns. Text that is not a
                // number throws and is caught below.
                int value = System.Convert.ToInt32(_LocationCode.ToString(), 10);
                if (value < 0 || value > 9999)
                {
                    _ErrorHandler.traceErrorLog("Invalid LocationCode. Specify a value between 0 to 9999.");
                    _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                    return -1;
                }
            }
            catch (Exception e)
            {
                _ErrorHandler.traceErrorLog("Invalid LocationCode. Specify a value between 0 to 9999.");
                _ErrorHandler.traceExceptionLog(e);
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// The Backup section is optional. Without a Handler this returns 0, _Handler stays empty,
        /// and the summary log reports it as not configured.
        /// </summary>
        int readBackupSettings()
        {
            UInt32 retVal = GetPrivateProfileString("Backup", "Handler", null, _Handler, 256, _ConfigFile);
            if (retVal == 0)
            {
                _ErrorHandler.traceDebugLog("Handler not confgure, back up usage logs will not be created.");
            }
            else
            {
                // A missing folder is created. A relative path is resolved against the current
                // directory, both by CreateDirectory and by GetFullPath.
                if (!Directory.Exists(_Handler.ToString()))
                {
                    try
                    {
                        Directory.CreateDirectory(_Handler.ToString());
                        // Storing the full path means checkPathConflicts compares an absolute
                        // path, not the text as typed.
                        _Handler = new StringBuilder(Path.GetFullPath(_Handler.ToString()));
                        _ErrorHandler.traceDebugLog("Handler Directory did not exist. Created as " + _Handler);
                    }
                    catch (Exception e)
                    {
                        _ErrorHandler.traceErrorLog("Unable to create Handler Directory. Specify correct path or check permissions.");
                        _ErrorHandler.traceExceptionLog(e);
                        _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                        return -1;
                    }
                }
                else
                {
                    _Handler = new StringBuilder(Path.GetFullPath(_Handler.ToString()));
                    //check write permission
                    try
                    {
                        // The write test creates and removes a file named tt. A folder that exists
                        // but rejects writes fails here.
                        FileStream fs = File.Create(_Handler.ToString() + "\\tt");
                        fs.Close();
                        File.Delete(_Handler.ToString() + "\\tt");
                    }
                    catch (Exception e)
                    {
                        _ErrorHandler.traceErrorLog("Unable to create file in specified Handler Directory. Specify another path or check permissions. : " + _Handler.ToString());
                        _ErrorHandler.traceExceptionLog(e);
                        _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                        return -1;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Must run before the mode-specific readers, because _TransmissionMode decides which of
        /// them readConfigurationSettings calls.
        /// </summary>
        int readTransmissionSettings()
        {
            string pattern = "";
            StringBuilder transferModeValue = new StringBuilder(5);
            // A buffer size of 5 allows at most 4 characters, and the length check below then
            // requires exactly one.
            UInt32 retVal = GetPrivateProfileString("Transmission", "UsageTransferMode", null, transferModeValue, 5, _ConfigFile);
            if (retVal == 0)
            {
                _ErrorHandler.traceErrorLog("UsageTransferMode cannot be blank. Specify 0, 1 or 2.");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }
            if (transferModeValue.ToString().Length == 1)
            {
                // The single character must be 0, 1 or 2.
                pattern = @"[0,1,2]";
                Match match = Regex.Match(transferModeValue.ToString().Trim(), pattern, RegexOptions.IgnoreCase);
                if (!match.Success)
                {
                    _ErrorHandler.traceErrorLog("UsageTransferMode cannot be blank. Specify 0, 1 or 2.");
                    _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                    return -1;
                }
            }
            else
            {
                _ErrorHandler.traceErrorLog("UsageTransferMode cannot be blank. Specify 0, 1 or 2.");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }
            try
            {
                // If the conversion fails, the mode falls back to 0, the web service.
                _TransmissionMode = System.Convert.ToInt32(transferModeValue.ToString(), 10);
            }
            catch (Exception e)
            {
                _ErrorHandler.traceDebugLog("Exception in setting _TransmissionMode, switching to default");
                _ErrorHandler.traceExceptionLog(e);
                _TransmissionMode = 0;
            }

            // Required key. It is accepted as true or false in any case, and
            // getAllowMapFileTransmission returns the raw text, not a bool.
            retVal = GetPrivateProfileString("Transmission", "AllowMapFileTransmission", null, _AllowMapFileTransmission, 10, _ConfigFile);
            if (retVal == 0)
            {
                _ErrorHandler.traceErrorLog("AllowMapFileTransmission missing. Specify correct value.");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - Fail");
                return -1;
            }
            if (_AllowMapFileTransmission.ToString().Length > 0 && _AllowMapFileTransmission.ToString().ToUpper().CompareTo("TRUE") != 0 && _AllowMapFileTransmission.ToString().ToUpper().CompareTo("FALSE") != 0)
            {
                _ErrorHandler.traceErrorLog("Invalid AllowMapFileTransmission. Specify 'true' or 'false'.");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - Fail");
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Read only when the mode is 0. ServiceURL is required, and the timeout and chunk size are
        /// optional.
        /// </summary>
        int readWebServiceSettings()
        {
            UInt32 retVal = GetPrivateProfileString("web", "ServiceURL", null, _ServiceURL, 256, _ConfigFile);
            if (retVal == 0)
            {
                _ErrorHandler.traceErrorLog("ServiceURL missing. Specify correct value.");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }
            if (_ServiceURL.Length == 0)
            {
                _ErrorHandler.traceErrorLog("ServiceURL missing. Specify correct value.");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                _ErrorHandler.traceDebugLog("ServiceURL empty");
                return -1;
            }

            // A missing optional value leaves the default from the field initializer in place.
            retVal = GetPrivateProfileString("web", "TimeOutInterval", null, _TimeOutInterval, 11, _ConfigFile);
            if (retVal == 0)
            {
                _ErrorHandler.traceDebugLog("No value in INI file. Using Default value of TimeOutInterval.");
            }

            retVal = GetPrivateProfileString("web", "MaxChunkSize", null, _MaxChunkSize, 11, _ConfigFile);
            if (retVal == 0)
            {
                _ErrorHandler.traceDebugLog("No value in INI file. Using Default value MaxChunkSize.");
            }


            try
            {
                // Timeout in milliseconds, limited to 600000 to 3600000. A value outside that
                // range, or text that is not a number, makes the whole read fail.
                if (_TimeOutInterval.ToString().Trim().Length != 0)
                {
                    _TimeOutIntervalInInt = System.Convert.ToInt32(_TimeOutInterval.ToString().Trim(), 10);
                    if (_TimeOutIntervalInInt > (3600000) || _TimeOutIntervalInInt < (600000))
                    {
                        _ErrorHandler.traceErrorLog("Web service TimeOutInterval is invalid. Specify a value between 600000 to 3600000.");
                        _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                        return -1;
                    }
                }
            }
            catch (Exception e)
            {
                _ErrorHandler.traceErrorLog("Web service TimeOutInterval is invalid. Specify a value between 600000 to 3600000.");
                _ErrorHandler.traceExceptionLog(e);
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }

            try
            {
                if (_MaxChunkSize.ToString().Trim().Length != 0)
                {
                    // The chunk size accepts 0 through 26214400. Text beyond the int range throws
                    // and is caught below.
                    _MaxChunkSizeInInt = System.Convert.ToInt32(_MaxChunkSize.ToString().Trim(), 10);
                    if (_MaxChunkSizeInInt > 26214400 || _MaxChunkSizeInInt < 0)
                    {
                        _ErrorHandler.traceErrorLog("Web service MaxChunkSize is invalid. Specify a value between 0 to 51200.");
                        _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                        return -1;
                    }
                }
            }
            catch (Exception e)
            {
                _ErrorHandler.traceErrorLog("Web service MaxChunkSize is invalid. Specify a value between 0 to 51200.");
                _ErrorHandler.traceExceptionLog(e);
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Read only when the mode is 1. Every key here is required except MailCC.
        /// </summary>
        int readEmailSettings()
        {
            string pattern = "";
            // The host is checked only for presence.
            UInt32 retVal = GetPrivateProfileString("SMTP", "SMTPServerHost", null, _SMTPServerHost, 256, _ConfigFile);
            if (retVal == 0)
            {
                _ErrorHandler.traceErrorLog("SMTPServerHost missing. Specify correct value.");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }



            retVal = GetPrivateProfileString("SMTP", "SMTPServerPort", null, _SmtpPort, 10, _ConfigFile);
            if (retVal == 0)
            {
                _ErrorHandler.traceErrorLog("SMTPServerPort missing. Specify correct value.");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }
            try
            {
                // The port must parse as base 10 and lie between 1 and 65535.
                _SMTPServerPort = System.Convert.ToInt32(_SmtpPort.ToString(), 10);
                if (_SMTPServerPort < 1 || _SMTPServerPort > 65535)
                {
                    _ErrorHandler.traceErrorLog("SMTPServerPort invalid. Specify a value between 1 and 65335 based upon the Mail Server Configuration.");
                    _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                    return -1;
                }
            }
            catch (Exception e)
            {
                _ErrorHandler.traceErrorLog("SMTPServerPort invalid. Specify a value between 1 and 65335 based upon the Mail Server Configuration.");
                _ErrorHandler.traceExceptionLog(e);
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }



            retVal = GetPrivateProfileString("SMTP", "MailFrom", null, _MailFrom, 256, _ConfigFile);
            if (retVal == 0)
            {
                _ErrorHandler.traceErrorLog("MailFrom missing. Specify correct value.");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }
            if (_MailFrom.ToString().Length > 0)
            {
                // The address needs a local part that starts with a letter, then @, then a domain
                // that starts with a letter and contains at least one dot. Case is ignored, and
                // surrounding spaces are trimmed before matching.
                pattern = "^[a-z][a-z|0-9|]*([-][a-z|0-9]+)*([_][a-z|0-9]+)*(([.][a-z|0-9]+)*([_][a-z|0-9]+)*)?@[a-z][a-z|0-9|-]*\\.([a-z][a-z|0-9]*(\\.[a-z][a-z|0-9]*)?)*$";
                Match match = Regex.Match(_MailFrom.ToString().Trim(), pattern, RegexOptions.IgnoreCase);
                if (!match.Success)
                {
                    _ErrorHandler.traceErrorLog("Invalid MailFrom. Specify correct value.");
                    _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                    return -1;
                }
            }

            retVal = GetPrivateProfileString("SMTP", "MailTo", null, _MailTo, 256, _ConfigFile);
            if (retVal == 0)
            {
                _ErrorHandler.traceErrorLog("MailTo missing. Specify correct value.");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }
            if (_MailTo.ToString().Length > 0)
            {
                string mailToString = _MailTo.ToString();
                // The list is split on semicolons, and the loop stops at the first empty entry. So
                // A;;B checks only A, and a trailing semicolon does no harm.
                string[] mailToArray = mailToString.Split(';');
                String mailTo = null;
                for (int i = 0; i < mailToArray.Length && !mailToArray[i].Equals(""); i++)
                {
                    pattern = "^[a-z][a-z|0-9|]*([-][a-z|0-9]+)*([_][a-z|0-9]+)*(([.][a-z|0-9]+)*([_][a-z|0-9]+)*)?@[a-z][a-z|0-9|-]*\\.([a-z][a-z|0-9]*(\\.[a-z][a-z|0-9]*)?)*$";
                    Match match = Regex.Match(mailToArray[i].Trim(), pattern, RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        // Each valid entry is placed in front of the list built so far. So A;B is
                        // stored as B;A; with a trailing separator, and entries keep any spaces
                        // they had.
                        mailTo = mailToArray[i] + ";" + mailTo;
                        _ErrorHandler.traceDebugLog("MailTo is valid:" + mailToArray[i]);
                    }
                    else
                    {
                        _ErrorHandler.traceErrorLog("Invalid MailTo. Specify correct value. " + mailToArray[i]);
                        _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                        return -1;
                    }
                }
                // If the first entry is empty, mailTo stays null and the new StringBuilder is
                // empty, which the next check rejects.
                _MailTo = new StringBuilder(mailTo);
            }
            if (_MailTo.ToString().Length == 0)
            {
                _ErrorHandler.traceErrorLog("No valid MailTo found. Specify correct value.");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }

            // MailCC is optional. A missing key is only logged at debug level and leaves the
            // buffer empty, so the block below is skipped.
            retVal = GetPrivateProfileString("SMTP", "MailCC", null, _MailCC, 256, _ConfigFile);
            if (retVal == 0)
            {
                _ErrorHandler.traceDebugLog("MailCC Missing. Specify correct value.");
            }
            if (_MailCC.ToString().Length > 0)
            {
                string mailCCString = _MailCC.ToString();
                string[] mailCCArray = mailCCString.Split(';');
                String mailCC = null;
                for (int i = 0; i < mailCCArray.Length && !mailCCArray[i].Equals(""); i++)
                {
                    pattern = "^[a-z][a-z|0-9|]*([-][a-z|0-9]+)*([_][a-z|0-9]+)*(([.][a-z|0-9]+)*([_][a-z|0-9]+)*)?@[a-z][a-z|0-9|-]*\\.([a-z][a-z|0-9]*(\\.[a-z][a-z|0-9]*)?)*$";
                    Match match = Regex.Match(mailCCArray[i].Trim(), pattern, RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        // Same reordering as MailTo, so A;B is stored as B;A;.
                        mailCC = mailCCArray[i] + ";" + mailCC;
                        _ErrorHandler.traceDebugLog("MailCC is valid:" + mailCCArray[i]);
                    }
                    else
                    {
                        _ErrorHandler.traceErrorLog("Invalid MailCC. Specify correct value. " + mailCCArray[i]);
                        _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                        return -1;
                    }
                }
                _MailCC = new StringBuilder(mailCC);
            }

            // Username and password are required. They are only checked for presence and are
            // stored as read.
            retVal = GetPrivateProfileString("SMTP", "MailUserName", null, _MailUserName, 50, _ConfigFile);
            if (retVal == 0)
            {
                _ErrorHandler.traceErrorLog("MailUserName missing. Specify correct value.");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }

            retVal = GetPrivateProfileString("SMTP", "MailPassWord", null, _MailPassWord, 50, _ConfigFile);
            if (retVal == 0)
            {
                _ErrorHandler.traceErrorLog("MailPassWord missing. Specify correct value.");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }



            //Mail SSL

            retVal = GetPrivateProfileString("SMTP", "MailSSL", null, _MailSSL, 10, _ConfigFile);
            if (retVal == 0)
            {
                _ErrorHandler.traceErrorLog("MailSSL missing. Specify correct value. This should be either 'true' or 'false'.");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }
            // Accepted as true or false in any case. getMailSSL returns the text as written.
            string inMailSsl = _MailSSL.ToString().ToUpper();
            if (!inMailSsl.Equals("TRUE") && !inMailSsl.Equals("FALSE"))
            {
                _ErrorHandler.traceErrorLog("MailSSL missing. Specify correct value. This should be either 'true' or 'false'.");
                _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                return -1;
            }

            return 0;
        }


        //reads configuration settings
        public int readConfigurationSettings()
        {
            // Returns 0 only when every reader the mode needs passes and the directories do not
            // clash. Otherwise it logs an end marker and returns -1.
            _ErrorHandler.traceDebugLog("Inside readConfigurationSettings()");

            _ErrorHandler.traceInfoLog(string.Format("{0} : {1}", DateTime.Now, "Log Agent started."));
            _ErrorHandler.traceInfoLog("");
            _ErrorHandler.traceInfoLog("Reading configuration settings.");

            // The && chain stops at the first reader that fails. So the environment variable is
            // not read when the Backup section fails, and the mode stays unset if either earlier
            // step fails.
            bool settingsValid = readBackupSettings() == 0 && readEnvVariableSettings() == 0 && readTransmissionSettings() == 0;

            if (settingsValid)
            {
                // Mode 2 has no case here, so neither web nor email settings are read for local
                // copy.
                switch (_TransmissionMode)
                {
                    case 0:
                        settingsValid = readWebServiceSettings() == 0;
                        break;
                    case 1:
                        settingsValid = readEmailSettings() == 0;
                        break;
                }
            }

            // Customer information is checked for the web and email modes only.
            if (settingsValid && _TransmissionMode != 2)
            {
                settingsValid = readCustomerInformationSection() == 0;
            }

            if (settingsValid)
            {
                // Success path: it logs a summary of the resolved locations and the mode before
                // the final path check.
                _ErrorHandler.traceInfoLog("Usage Log directory location: " + _UsageLogDirectory);
                if (_Handler.Length == 0)
                {
                    _ErrorHandler.traceInfoLog("Handler Not configured.");
                }
                else
                {
                    _ErrorHandler.traceInfoLog("Handler directory location: " + _Handler);
                }
                _ErrorHandler.traceInfoLog("Spool directory location: " + _SpoolDirectory);

                if (_TransmissionMode == 0)
                {
                    _ErrorHandler.traceInfoLog("Transmission Mode: Web Service");
                    _ErrorHandler.traceInfoLog("Web Service URL: " + _ServiceURL);
                }
                else if (_TransmissionMode == 1)
                {
                    _ErrorHandler.traceInfoLog("Transmission Mode: Email");
                }
                else if (_TransmissionMode == 2)
                {
                    _ErrorHandler.traceInfoLog("Transmission Mode: Local Copy");
                }


                // Runs last because it needs _Handler, _UsageLogDirectory and _SpoolDirectory all
                // set. A clash falls through to the failure markers below.
                if (checkPathConflicts() != 0)
                {
                    _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - FAIL");
                }
                else
                {
                    _ErrorHandler.traceInfoLog("Configuration settings read successfully.");
                    _ErrorHandler.traceInfoLog("");
                    _ErrorHandler.traceDebugLog("Exiting readConfigurationSettings() - SUCCESS");
                    return 0;
                }
            }

            // Every failure, including a path clash, reaches this end marker before -1 is
            // returned.
            _ErrorHandler.traceInfoLog("");

            _ErrorHandler.traceInfoLog(string.Format("{0} : {1}", DateTime.Now, "Log Agent ended."));
            return -1;
        }


        #region functions regarding access to parameters
        //returns Transmission mode
        public int getTransmissionMode()
        {
            // Valid only after readTransmissionSettings has succeeded. Before that it is 0.
            return _TransmissionMode;
        }
        //returns Usage log directory
        public string getUsageLogDirectory()
        {
            return _UsageLogDirectory;
        }
        //returns spool directory
        public string getSpoolDirectory()
        {
            return _SpoolDirectory;
        }
        public string getSMTPServerHost()
        {
            return _SMTPServerHost.ToString();
        }
        public int getSMTPServerPort()
        {
            return _SMTPServerPort;
        }
        public string getMailFrom()
        {
            return _MailFrom.ToString();
        }
        /// <summary>
        /// Returns the reordered list from readEmailSettings, for example B;A; with a trailing
        /// semicolon.
        /// </summary>
        public string getMailTo()
        {
            return _MailTo.ToString();
        }
        public string getMailCC()
        {
            return _MailCC.ToString();
        }
        public string getMailUserName()
        {
            return _MailUserName.ToString();
        }
        public string getMailPassWord()
        {
            return _MailPassWord.ToString();
        }
        public string getMailSSL()
        {
            return _MailSSL.ToString();
        }
        public string getAllowMapFileTransmission()
        {
            return _AllowMapFileTransmission.ToString();
        }
        /// <summary>
        /// -1 means the -z value could not be used, and 5000000 means no -z was given.
        /// </summary>
        public long getMailAttachmentSizeInBytes()
        {
            return _MailAttachmentSizeInBytes;
        }
        public string getUsageLogFile()
        {
            return _UsageLogFile;
        }
        public string getCustomerCode()
        {
            return _CustomerCode.ToString();
        }
        /// <summary>
        /// Returns the text as read, for example 0042, not the parsed number.
        /// </summary>
        public string getLocationCode()
        {
            return _LocationCode.ToString();
        }
        public string getHandler()
        {
            return _Handler.ToString();
        }
        public string getServerUrl()
        {
            return _ServiceURL.ToString();
        }
        /// <summary>
        /// Returns the 5242880 default unless readWebServiceSettings read a value.
        /// </summary>
        public int getMaxChunkSize()
        {
            return _MaxChunkSizeInInt;
        }
        /// <summary>
        /// Returns the 1800000 default unless readWebServiceSettings read a value.
        /// </summary>
        public int getTimeOutInterval()
        {
            return _TimeOutIntervalInInt;
        }
        public void setRunningInVerboseFlag(int value)
        {
            runningInVerbose = value;
        }
        public int getRunningInVerboseFlag()
        {
            return runningInVerbose;
        }

        #endregion

        /// <summary>
        /// Compares the backup directory with the usage log and spool directories as exact,
        /// case-sensitive strings, so only identical spellings count as the same place. An empty
        /// Handler matches neither once readEnvVariableSettings has succeeded.
        /// </summary>
        public int checkPathConflicts()
        {
            if (_Handler.ToString().Equals(_UsageLogDirectory.ToString()))
            {
                _ErrorHandler.traceErrorLog("Handler and UsageLogDirectory locations are same.Path must be different.");
                return -1;
            }

            if (_Handler.ToString().Equals(_SpoolDirectory.ToString()))
            {
                _ErrorHandler.traceErrorLog("Handler and Spool Directory locations are same.Configure handler to a different location.");
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Prints the values held at the time of the call, so sections never read show as empty. It
        /// blocks on console input before returning, and it logs the same end marker as a failed
        /// read.
        /// </summary>
        public void printConfigFile()
        {
            _ErrorHandler.traceDebugLog("Inside printConfigFile()");

            // An empty path only adds a prompt and a wait. The printing below still runs
            // afterwards.
            if (_ConfigFile.Length == 0)
            {
                Console.WriteLine("Error: Failed to find the configuration file.");
                Console.WriteLine("Enter \"Enter\" key for Exit.");
                Console.Read();
            }
            Console.WriteLine("");
            Console.WriteLine("Find below Configuration file information:-        ");
            Console.WriteLine("");
            Console.WriteLine("Customer information...............................");
            Console.WriteLine("Customer Code                           : " + _CustomerCode);
            Console.WriteLine("Customer Location Code                  : " + _LocationCode);
            Console.WriteLine("");

            Console.WriteLine("Web service information............................");

            Console.WriteLine("ServiceURL Address                      : " + _ServiceURL);
            Console.WriteLine("");

            Console.WriteLine("Backup setting information.........................");
            Console.WriteLine("Handler                                 : " + _Handler);
            Console.WriteLine("");

            Console.WriteLine("SMTP setting information...........................");

            Console.WriteLine("SMTP server name                        : " + _SMTPServerHost);
            Console.WriteLine("SMTP server port                        : " + _SmtpPort);
            Console.WriteLine("Mail Address of sender                  : " + _MailFrom);
            Console.WriteLine("Mail Address of receiver(s)             : " + _MailTo);
            Console.WriteLine("Mail Address of receiver(s) in CC       : " + _MailCC);
            Console.WriteLine("User Name                               : " + _MailUserName);
            Console.WriteLine("Password                                : " + _MailPassWord);
            Console.WriteLine("SMTP SSL Enabled                        : " + _MailSSL);
            Console.WriteLine("");

            Console.WriteLine("Usage log option information.......................");

            Console.WriteLine("Allow map file transmission             : " + _AllowMapFileTransmission);
            Console.WriteLine("Usage Log transmission mode             : " + _TransmissionMode);
            Console.WriteLine("");

            Console.WriteLine("Debug..............................................");
            // The debug values come from Program, where the constructor stored them.
            Console.WriteLine("DebugLogFile                            : " + Program._DebugLogFileName);
            Console.WriteLine("DebugLogFileMaxSize                     : " + Program._DebugLogFileMaxSize);


            _ErrorHandler.traceInfoLog("");
            _ErrorHandler.traceInfoLog(string.Format("{0} : {1}", DateTime.Now, "Log Agent ended."));
            Console.WriteLine("");
            Console.WriteLine("");
            Console.WriteLine("");
            Console.WriteLine("Enter \"Enter\" key to exit.");
            // Console.Read returns once a line is entered, so the console stays open until Enter
            // is pressed.
            Console.Read();

            _ErrorHandler.traceDebugLog("Exiting printConfigFile()");
        }
    }
}
