/*
 * Runs the agent in local copy mode (UsageTransferMode 2) and checks what is spooled. The rotated
 * usage log, other usage logs, map files and timestamp files that keep the hash rule are spooled,
 * each with a 14-digit time prefix, and copied under the same names to the Handler folder. Files
 * that fail their checks stay in the log folder.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MelnovoAgent.Tests
{
    public class SpoolTests
    {
        /// <summary>
        /// Every spooled name starts with 14 digits and an underscore.
        /// </summary>
        const string TimePrefix = @"^\d{14}_";

        [Fact]
        public void LocalCopyModeSpoolsEveryKindAndCopiesToTheHandler()
        {
            using (AgentRun agent = new AgentRun())
            {
                string handler = Path.Combine(agent.Root, "handler");
                agent.Set("UsageTransferMode", "2").Set("Handler", handler);
                // usage.log is the live log named in Options; rotation moves it away, and its 3
                // records show up in the rotated copy.
                agent.UsageLog("usage.log", 3);
                agent.UsageLog("usage_20261101.log", 1);
                agent.MapFile("usage.xml", 2);
                string goodTimestamp = agent.TimestampFile(1765600000, 12345);
                string badTimestamp = agent.TimestampFile(1765600100, 54321, goodHash: false);
                // An unfinished XML file is not spooled; its error shows as "Exception: " rather
                // than "Failed".
                agent.Log("broken.xml", "<map");

                string output = agent.Run();

                Assert.Contains("Transmission Mode: Local Copy", output);
                Assert.False(File.Exists(Path.Combine(agent.LogDir, "usage.log")));
                Assert.True(File.Exists(badTimestamp));
                Assert.False(File.Exists(goodTimestamp));
                string[] spooled = agent.SpoolFiles();
                // The four are the rotated log, usage_20261101.log, usage.xml and the good
                // timestamp file.
                Assert.Equal(4, spooled.Length);
                Assert.All(spooled, name => Assert.Matches(TimePrefix, name));
                Assert.Single(spooled, name => name.EndsWith("_usage_20261101.log"));
                Assert.Single(spooled, name => name.EndsWith("_usage.xml"));
                Assert.Single(spooled, name => name.EndsWith("_RMSServerTimeStamp_1765600000_12345"));
                string rotated = spooled.Single(name => Regex.IsMatch(name, TimePrefix + @"usage_\d{14}\.log$"));
                Assert.Equal(3, File.ReadAllLines(Path.Combine(agent.Spool, rotated)).Length);
                // The Handler folder must hold exactly the spooled names.
                Assert.Equal(spooled.OrderBy(n => n), Directory.GetFiles(handler).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Contains("Spooling files...", output);
                Assert.Contains("Exception: ", output);
                Assert.DoesNotContain("Failed", output);
            }
        }

        [Fact]
        public void OnlyTimestampFilesThatKeepTheHashRuleAreSpooled()
        {
            using (AgentRun agent = new AgentRun())
            {
                agent.Set("UsageTransferMode", "2");
                // Each file breaks the rule in one way: algoId 2, a fourth field (appended next),
                // an extra "_4" in the name, a non-digit in the time, and "Timestamp" in the wrong
                // case. None is spooled, and all of them stay.
                string[] kept =
                {
                    agent.TimestampFile(1765600200, 111, algoId: "2"),
                    agent.TimestampFile(1765600300, 222),
                    agent.Log("RMSServerTimeStamp_1765600400_333_4", "1 1765600401 00000000"),
                    agent.Log("RMSServerTimeStamp_17656x0500_444", "1 1765600501 00000000"),
                    agent.Log("RMSServerTimestamp_1765600600_555", "1 1765600601 00000000"),
                };
                File.AppendAllText(kept[1], " 1");
                agent.TimestampFile(1765600700, 666);

                agent.Run();

                // Substring(15) drops the 14-digit time and the underscore after it.
                Assert.Equal(new[] { "RMSServerTimeStamp_1765600700_666" }, agent.SpoolFiles().Select(n => n.Substring(15)));
                Assert.All(kept, path => Assert.True(File.Exists(path)));
            }
        }
    }
}
