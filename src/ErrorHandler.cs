/*
 * Provides one shared tracing object that writes messages either to the console or, through
 * log4net, to a file that rolls over by size. The first access to instance reads the verbose flag
 * and log file settings from Program, so those must be set before any class touches it; the
 * appender is configured only at that moment. Each public trace method adds its own prefix and
 * passes the message to writeTraceMsg. writeTraceMsg drops debug messages unless tracing is on and
 * sends everything else to the same output.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using log4net;
using log4net.Layout;
using log4net.Appender;
using log4net.Config;
using log4net.Repository.Hierarchy;
using log4net.Core;

namespace ValleLio
{
    class ErrorHandler
    {
        private static ErrorHandler _Instance;
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Trace type codes passed to writeTraceMsg; only TraceDebug is handled differently, and
        /// the other three are written the same way.
        /// </summary>
        private const int TraceInfo = 1;
        private const int TraceWarning = 2;
        private const int TraceError = 3;
        private const int TraceDebug = 4;
        
        public static ErrorHandler instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new ErrorHandler();

                    // In verbose mode no appender is set up here, because writeTraceMsg then
                    // writes to the console instead of log4net.
                    bool verbose = Program._RunningInVerbose;
                    string fileName = Program._DebugLogFileName;
                    string fileSize = Program._DebugLogFileMaxSize;
                    int fileCount = Program._DebugLogFileMaxCount;
                                        
                    if (verbose == false)
                    {
                        PatternLayout patternLayout = new PatternLayout();
                        patternLayout.ConversionPattern = "%message%newline";

                        RollingFileAppender roller = new RollingFileAppender();
                        roller.File = fileName;                        
                        roller.Layout = patternLayout;
                        patternLayout.ActivateOptions();

                        BasicConfigurator.Configure(roller);

                        // Size-based rolling keeps at most fileCount backups of up to fileSize
                        // each; the ActivateOptions call that follows applies these settings to
                        // the appender.
                        roller.RollingStyle = RollingFileAppender.RollingMode.Size;
                        roller.MaxSizeRollBackups = fileCount;
                        roller.MaximumFileSize = fileSize;
                        roller.ActivateOptions();
                    }
                }
                return _Instance;
            }
        }

        private void writeTraceMsg(int traceType, string msg)
        {
            bool isTraceOn, isRunningInVerbose;
            bool writeEntry = false;

            // Frame 2 skips writeTraceMsg and the public trace wrapper, so it names the wrapper's
            // caller. For traceExceptionLog calling traceDebugLog, that caller is
            // traceExceptionLog itself. The true argument requests file and line data, and the
            // line is reported as 0 when it is unavailable.
            StackFrame frame = new StackFrame(2, true);

	        string meta=""; 
            isTraceOn = Program._IsTraceOn;
            isRunningInVerbose = Program._RunningInVerbose;

            // Debug messages are written only when Program._IsTraceOn is set; info, warning and
            // error messages are always written.
            if (traceType == TraceDebug)
            {
                if (isTraceOn == true)
                    writeEntry = true;
            }
            else
            {
                writeEntry = true;
            }

            if (writeEntry == true)
            {
                // Only debug entries carry a timestamp, method name and line number; other types
                // get an empty prefix, so their line starts with the separating space and the
                // wrapper's own leading text.
                if (traceType == TraceDebug)
                {
                    int line = frame.GetFileLineNumber();
                    var method = frame.GetMethod().Name;

                    meta = string.Format("{0}, Method: {1}, LineNum: {2}", DateTime.Now, method, line);
                }
                else
                {
                    meta = "";
                }

                if (isRunningInVerbose == true)
                {
                    System.Console.Write(meta + " " + msg);
                    System.Console.WriteLine();
                }
                else
                {
                    // Every trace type is logged at log4net Info level, so level filtering cannot
                    // tell them apart; the wrapper prefixes are the only marker.
                    log.Info(meta + " " + msg);
                }
            }
        }
        
        public void traceWarningLog(string traceMsg)
        {            
            writeTraceMsg(TraceWarning, " Warning: " + traceMsg);
        }

        public void traceDebugLog(string traceMsg)
        {
            writeTraceMsg(TraceDebug, " Debug: " + traceMsg);
        }

        public void traceErrorLog(string traceMsg)
        {            
            writeTraceMsg(TraceError, " " + traceMsg);
        }

        public void traceInfoLog(string traceMsg)
        {            
            writeTraceMsg(TraceInfo, " " + traceMsg);
        }

        /// <summary>
        /// The exception message always goes out as an error entry, while the stack trace is a
        /// debug entry and appears only when tracing is on.
        /// </summary>
        public void traceExceptionLog(Exception e)
        {
            traceErrorLog("Exception: " + e.Message);
            traceDebugLog(e.StackTrace);
        }
    }
}
