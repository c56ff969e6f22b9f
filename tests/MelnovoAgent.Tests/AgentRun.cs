/*
 * Gives each test its own folder under the temp path, named by a new GUID, holding a copy of the
 * built agent, a usage log folder and the agent's temp folder. Helpers write usage logs, map files
 * and timestamp files into LogDir and edit the copied INI, and Run starts the agent in that copy
 * and returns its output. All setup must be done before Run, because the agent reads only what is
 * on disk and in Options when it starts. FreePort and StartServer give loopback servers to test
 * classes, and Dispose deletes the whole Root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace MelnovoAgent.Tests
{
    /// <summary>
    /// A copy of the built agent with its own INI, usage log folder and temp folder, started as
    /// `mono MelnovoAgent.exe` the way the README starts it.
    /// </summary>
    sealed class AgentRun : IDisposable
    {
        /// <summary>
        /// One record in the shape the usage log check accepts: two whole numbers, one field, the
        /// date-time text, the Unix time and more fields. EmailTests joins three of these with "\n"
        /// to rebuild the hash of the agent's dummy file.
        /// </summary>
        public const string UsageRecord = "2 2 MTg5NzY= Thu May 24 12:22:36 2012  1337842356 MELNOVO_FEATURE v1.0 0 8 0 4C3F0E07D5561DC0 5C05F4909116886A 8.5.1.0017 1 - - - - - - 0 - - - MTk= 432104 NzUwMTE4";

        public readonly string Root;
        public readonly string AgentDir;
        public readonly string LogDir;
        /// <summary>
        /// The folder the agent is expected to spool into; SpoolFiles reads it.
        /// </summary>
        public readonly string Spool;
        /// <summary>LSERVOPTS_MELNOVO for the run; null leaves it unset.</summary>
        public string Options;

        public AgentRun()
        {
            // The GUID in "N" form has no dashes, and a new one per run keeps parallel tests from
            // sharing files.
            Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            AgentDir = Path.Combine(Root, "agent");
            // The name holds '-', which the quoted usage log path in LSERVOPTS_MELNOVO keeps.
            LogDir = Path.Combine(Root, "usage-logs");
            Spool = Path.Combine(LogDir, "LogAgentSpool");
            Directory.CreateDirectory(AgentDir);
            Directory.CreateDirectory(LogDir);
            // Built reads the build output folder from assembly metadata. Every file in it is
            // copied, so Set edits only this run's INI; AgentDir is new, so the copy never needs
            // to overwrite.
            foreach (string file in Directory.GetFiles(Built("AgentDir")))
            {
                File.Copy(file, Path.Combine(AgentDir, Path.GetFileName(file)));
            }
            // By default the usage log is usage.log in LogDir and the size switch is -z 5m;
            // EmailTests replaces the size part.
            Options = "-l \"" + Path.Combine(LogDir, "usage.log") + "\" -z 5m";
        }

        /// <summary>Sets a key of the agent's MelnovoAgent.ini; every key name there is unique.</summary>
        public AgentRun Set(string key, string value)
        {
            string ini = Path.Combine(AgentDir, "MelnovoAgent.ini");
            string text = File.ReadAllText(ini);
            // The key is put into the pattern unescaped, so it must be a plain name; (?m) lets ^
            // and $ match at each line of the INI.
            if (!Regex.IsMatch(text, "(?m)^" + key + "="))
            {
                // Throws before writing, so a mistyped key fails the test instead of leaving the
                // INI as it was.
                throw new ArgumentException("No such key: " + key);
            }
            // The whole line from "key=" to its end is replaced, e.g. Set("LocationCode", "17")
            // turns that line into "LocationCode=17". Returning this lets calls chain.
            File.WriteAllText(ini, Regex.Replace(text, "(?m)^" + key + "=.*$", key + "=" + value));
            return this;
        }

        public string Log(string name, string text)
        {
            string path = Path.Combine(LogDir, name);
            // Overwrites any file of that name; the full path is returned so tests can later check
            // whether the agent moved it.
            File.WriteAllText(path, text);
            return path;
        }

        public string UsageLog(string name, int records)
        {
            // Each record ends with "\n", so 2 records give two lines, and 0 gives an empty file.
            return Log(name, string.Concat(Enumerable.Repeat(UsageRecord + "\n", records)));
        }

        public string MapFile(string name, int records)
        {
            StringBuilder map = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<map Product=\"Sentinel RMS License Manager 9.7\">\n");
            for (int i = 0; i < records; i++)
            {
                // A fresh GUID in each record makes the file grow with the record count; tests use
                // this to push map files past the attachment size.
                map.Append("  <mapRecord Original=\"user" + i + "@host" + i + "\" Anonymous=\"" + Guid.NewGuid().ToString("N") + "\"/>\n");
            }
            return Log(name, map.Append("</map>\n").ToString());
        }

        /// <summary>
        /// A timestamp file RMSServerTimeStamp_unixTime_digits holding "algoId time hash", where
        /// the hash is the first 8 hex digits of SHA1(unixTime + digits + time).
        /// </summary>
        public string TimestampFile(long unixTime, int digits, string algoId = "1", bool goodHash = true)
        {
            // The stored time is unixTime + 1, e.g. 1765600000 gives "1765600001", and the hashed
            // text becomes "1765600000" + "12345" + "1765600001".
            string time = (unixTime + 1).ToString();
            string hash;
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] bytes = sha1.ComputeHash(Encoding.UTF8.GetBytes(unixTime.ToString() + digits + time));
                // BitConverter gives dashed upper-case pairs; removing the dashes and lowering
                // gives 40 hex digits, and the first 8 are kept.
                hash = BitConverter.ToString(bytes).Replace("-", "").ToLower().Substring(0, 8);
            }
            // With goodHash false, a fixed eight-digit hex text is written instead of the computed
            // hash, so the hash rule fails.
            return Log("RMSServerTimeStamp_" + unixTime + "_" + digits, algoId + " " + time + " " + (goodHash ? hash : "0badbeef"));
        }

        public string[] SpoolFiles()
        {
            // Returns bare file names, and an empty array if the agent never created the spool
            // folder.
            return Directory.Exists(Spool) ? Directory.GetFiles(Spool).Select(Path.GetFileName).ToArray() : new string[0];
        }

        /// <summary>A loopback port that nothing listens on now.</summary>
        public static int FreePort()
        {
            // Port 0 makes the system pick a free port. After Stop the port is only free at that
            // moment, and another process could take it before the caller binds it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Starts a stand-in server and waits until it takes connections on the port.</summary>
        public static Process StartServer(string program, string arguments, int port)
        {
            Process server = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false });
            // Polls up to 600 times with 100 ms sleeps, about a minute plus connect time, and
            // returns on the first connection that succeeds.
            for (int wait = 0; wait < 600; wait++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return server;
                    }
                }
                catch (SocketException)
                {
                    // A server that has already exited will never listen, so the wait ends early
                    // and falls through to the exception.
                    if (server.HasExited)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("The server did not start: " + program + " " + arguments);
        }

        public static string Built(string key)
        {
            // First throws if the assembly has no metadata with that key.
            return typeof(AgentRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == key).Value;
        }

        /// <summary>Runs the agent with an empty standard input and returns what it printed.</summary>
        public string Run(params string[] args)
        {
            // The arguments are joined with spaces, so one argument such as "-C -T" reaches the
            // agent as two switches. The working directory is AgentDir, the folder holding the
            // copied INI.
            ProcessStartInfo start = new ProcessStartInfo("mono", "MelnovoAgent.exe " + string.Join(" ", args))
            {
                WorkingDirectory = AgentDir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // MONO_IOMAP=all makes Mono map Windows-style paths, including case and separators.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // TMPDIR points at Root, so the agent's temp files are deleted along with the run.
            start.EnvironmentVariables["TMPDIR"] = Root;
            // The variable is removed first so a value from the test runner's environment never
            // leaks in; a null Options then means unset.
            start.EnvironmentVariables.Remove("LSERVOPTS_MELNOVO");
            if (Options != null)
            {
                start.EnvironmentVariables["LSERVOPTS_MELNOVO"] = Options;
            }
            using (Process agent = Process.Start(start))
            {
                // Closing standard input makes any read by the agent get end-of-file at once
                // instead of waiting.
                agent.StandardInput.Close();
                // Both pipes are read asynchronously before waiting, so the agent cannot block on
                // a full pipe that nobody reads.
                var output = agent.StandardOutput.ReadToEndAsync();
                var errors = agent.StandardError.ReadToEndAsync();
                // After 120 seconds the agent is killed, and the exception carries what it printed
                // so far.
                if (!agent.WaitForExit(120000))
                {
                    agent.Kill();
                    throw new TimeoutException("The agent did not end: " + output.Result);
                }
                // Standard output comes first and standard error after it, not interleaved; tests
                // only search the text.
                return output.Result + errors.Result;
            }
        }

        public void Dispose()
        {
            try
            {
                // Deletes the agent copy, the logs, the spool and the temp files together. An
                // IOException, such as from a file still held open, is ignored so cleanup never
                // fails a test.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
