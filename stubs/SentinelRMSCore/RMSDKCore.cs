// Stand-in for the RMS licence server's SDK, which is not served and whose server does not
// run here. It keeps the connection settings, rotates the server's usage log in-process and
// recognises usage log files by the shape of their records.
using System;
using System.IO;
using System.Text.RegularExpressions;
using SentinelRMSCore.Structs;

namespace SentinelRMSCore
{
    public class RMSDKCore
    {
        /// <summary>
        /// Error code of a file that is not a usage log (or cannot be read)
        /// </summary>
        public const int InvalidUsageLogFile = 12;

        /// <summary>
        /// Error code of a rotation that failed
        /// </summary>
        public const int BackupCreationFailed = 6;

        // Two whole numbers, optional fields, the date-time text, the Unix time and more fields.
        private static readonly Regex usageRecord = new Regex(
            @"^\s*\d+\s+\d+\s+(\S+\s+)*?[A-Za-z]{3}\s+[A-Za-z]{3}\s+\d{1,2}\s+\d{1,2}:\d{2}:\d{2}\s+\d{4}\s+\d+\s+\S+");

        private int errorHandle;
        private string contactServer;
        private int serverPort;

        public void VLSinitialize()
        {
        }

        public void VLSerrorHandle(int handle)
        {
            errorHandle = handle;
        }

        public void VLSsetContactServer(string server)
        {
            contactServer = server;
        }

        public void VLSsetServerPort(int port)
        {
            serverPort = port;
        }

        public void VLScleanup()
        {
        }

        /// <summary>
        /// Moves the server's usage log (-l "path" in LSERVOPTS_MELNOVO) to a backup beside it
        /// whose name carries the time.
        /// </summary>
        public void VLScreateUsageLogBackupFile(string server, ref int status)
        {
            string options = Environment.GetEnvironmentVariable("LSERVOPTS_MELNOVO") ?? "";
            Match option = Regex.Match(options, "-l\\s+\"([^\"]+)\"");
            if (!option.Success)
            {
                throw new RMSException.RMSLicenseCoreException(BackupCreationFailed, "No usage log file set in LSERVOPTS_MELNOVO.");
            }

            string usageLogFile = option.Groups[1].Value.Trim();
            try
            {
                FileInfo usageLog = new FileInfo(usageLogFile);
                if (!usageLog.Exists || usageLog.Length == 0)
                {
                    status = (int)Constants.Constants.VLSbackupCreationStatus.Status_BackupCreationNoAction;
                    return;
                }

                string backupFile = Path.Combine(usageLog.DirectoryName, Path.GetFileNameWithoutExtension(usageLogFile)
                    + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + usageLog.Extension);
                usageLog.MoveTo(backupFile);
                status = (int)Constants.Constants.VLSbackupCreationStatus.Status_BackupCreationSuccess;
            }
            catch (Exception e)
            {
                throw new RMSException.RMSLicenseCoreException(BackupCreationFailed, e.Message);
            }
        }

        /// <summary>
        /// Returns when the file is a usage log: not empty, and every non-empty line a usage record
        /// </summary>
        public void VLSusageAuthenticate(string path, out VLSerrorLine[] errorLines)
        {
            errorLines = new VLSerrorLine[0];
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (Exception e)
            {
                throw new RMSException.RMSLicenseCoreException(InvalidUsageLogFile, e.Message);
            }

            bool hasRecord = false;
            foreach (string line in lines)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                if (!usageRecord.IsMatch(line))
                {
                    throw new RMSException.RMSLicenseCoreException(InvalidUsageLogFile, "Not a usage log file: " + path);
                }
                hasRecord = true;
            }

            if (!hasRecord)
            {
                throw new RMSException.RMSLicenseCoreException(InvalidUsageLogFile, "Empty usage log file: " + path);
            }
        }
    }
}

namespace SentinelRMSCore.Structs
{
    public struct VLSerrorLine
    {
    }
}

namespace SentinelRMSCore.RMSException
{
    public class RMSLicenseCoreException : Exception
    {
        private readonly int errorCode;

        public RMSLicenseCoreException(int errorCode, string message) : base(message)
        {
            this.errorCode = errorCode;
        }

        public int getErrorCode()
        {
            return errorCode;
        }

        public string getErrorMessage()
        {
            return Message;
        }
    }
}

namespace SentinelRMSCore.Constants
{
    public class Constants
    {
        public enum VLSbackupCreationStatus
        {
            Status_BackupCreationSuccess = 3,
            Status_BackupCreationNoAction = 4
        }
    }
}
