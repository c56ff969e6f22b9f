/*
 * Runs the agent once. It exits if another process with the same executable name is running and
 * checks the single allowed argument. It then loads configuration and handles the -C and -T
 * one-off actions; otherwise it prepares the spool and then transmits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Configuration;
using Microsoft.Web.Services3;

using System.Reflection;
using System.Linq;


namespace ValleLio
{
    class Program
    {
        public static bool _RunningInVerbose = false; //For testing purpose to run in console
        public static bool _IsTraceOn = false;

        public static string _DebugLogFileName = "LogAgentDebug.log";
        public static string _DebugLogFileMaxSize = "10MB";
        public static int _DebugLogFileMaxCount = 0;

        static void Main(string[] args)
        {
            // Determine if another process of the application we are running is already running.  If there is, display a message and exit.
            if (System.Diagnostics.Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location)).Length > 1)
            {
                Console.WriteLine("Another instance of this application is already running.");
                // The process count includes this one, so more than one means a copy is already
                // running, and killing the current process ends this new instance.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }

            // Arguments are checked before configuration is read, so help works even when
            // configuration cannot be loaded.
            readCommandLineArguments(args);

            ConfigurationSettings _Config = ConfigurationSettings.instance;
            // A configuration failure ends the program with exit code 0.
            if (_Config.readConfigurationSettings() != 0)
            {
                System.Environment.Exit(0);
            }

            // Returns only when neither -C nor -T was given.
            performStartUpChecksAndOperations(args, ref _Config);


            LogProcessor _LogProcessor = new LogProcessor();
            _LogProcessor.prepareSpool();


            LogTransmitter _LogTransmitter = new LogTransmitter();
            _LogTransmitter.transmittFilesToMELNOVO_LogAgent();
        }


        // -C Config setting print  -T Test connection  -H Help
        static void readCommandLineArguments(string[] args)
        {

            // Only zero or one argument is supported; more prints help and exits.
            if (args.Length > 1)
            {
                displayHelp();
                System.Environment.Exit(0);
            }

            if (args.Length == 0)
            {
                return;
            }

            List<string> arguments = new List<string>();

            foreach (string singleArgument in args)
            {
                arguments.Add(singleArgument.ToUpper());
            }

            // A single argument other than -C, -T or -H, in any case, prints help and exits. -C
            // and -T pass through to performStartUpChecksAndOperations.
            if (!(arguments.Contains("-C")) && !(arguments.Contains("-T")) && !(arguments.Contains("-H")))
            {
                displayHelp();
                System.Environment.Exit(0);
            }

            if (arguments.Contains("-H"))
            {
                displayHelp();
                System.Environment.Exit(0);
            }

        }

        static void displayHelp()
        {
            Console.WriteLine("Usage Options:");
            Console.WriteLine(" -C : Print Config File");
            Console.WriteLine(" -T : Test Connection");
            Console.WriteLine(" -H : Displays this menu");
        }

        static void performStartUpChecksAndOperations(string[] args, ref ConfigurationSettings configSettings)
        {
            // The raw arguments are checked here, not the upper-cased copy, so both cases are
            // tested explicitly.
            if (args.Contains("-C") || args.Contains("-c"))
            {
                configSettings.printConfigFile();
                Environment.Exit(0);
            }

            if (args.Contains("-T") || args.Contains("-t"))
            {
                LogTransmitter _LogTransmitter = new LogTransmitter();
                _LogTransmitter.transmitDummyFile_ValleLio();
                Environment.Exit(0);
            }
        }
    }
}
