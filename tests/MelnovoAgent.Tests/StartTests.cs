/*
 * Checks how the agent handles its command line, its INI settings and LSERVOPTS_MELNOVO before any
 * transfer. The tests cover the usage text for -H, unknown switches and combined switches, the
 * printed settings for -C, -T being refused in local copy mode, and each invalid setting being
 * reported. A wrong setting or a missing variable must end the run before anything is spooled, and
 * size-switch problems only give warnings.
 */
using System.IO;
using Xunit;

namespace MelnovoAgent.Tests
{
    public class StartTests
    {
        [Theory]
        [InlineData("-H")]
        [InlineData("-Q")]
        [InlineData("-C -T")]
        public void HelpAndWrongArgumentsPrintTheUsage(string args)
        {
            using (AgentRun agent = new AgentRun())
            {
                string output = agent.Run(args);
                Assert.Contains("Usage Options:", output);
                Assert.Contains(" -T : Test Connection", output);
                Assert.DoesNotContain("Log Agent started.", output);
            }
        }

        [Fact]
        public void PrintsTheSettings()
        {
            using (AgentRun agent = new AgentRun())
            {
                agent.Set("CustomerCode", "ACME42").Set("LocationCode", "17");
                string output = agent.Run("-C");
                Assert.Contains("Configuration settings read successfully.", output);
                Assert.Matches(@"Customer Code\s+: ACME42", output);
                Assert.Matches(@"Customer Location Code\s+: 17", output);
                // Mode 0 and the ServiceURL are the values in the unchanged copied INI.
                Assert.Matches(@"Usage Log transmission mode\s+: 0", output);
                Assert.Matches(@"ServiceURL Address\s+: http://localhost:54928/MELNOVOUsageLogWebService.asmx", output);
            }
        }

        [Fact]
        public void TestConnectionInLocalCopyModeSaysItDoesNotTest()
        {
            using (AgentRun agent = new AgentRun())
            {
                agent.Set("UsageTransferMode", "2");
                string output = agent.Run("-T");
                Assert.Contains("Localcopy mode does not allow testing connection.", output);
                Assert.DoesNotContain("Success", output);
            }
        }

        [Fact]
        public void AWrongSettingEndsTheRunBeforeAnySpooling()
        {
            using (AgentRun agent = new AgentRun())
            {
                // 12345 is above the 0 to 9999 range.
                agent.Set("LocationCode", "12345");
                string usageLog = agent.UsageLog("usage.log", 2);
                string output = agent.Run();
                Assert.Contains("Invalid LocationCode. Specify a value between 0 to 9999.", output);
                Assert.DoesNotContain("Spooling files...", output);
                // The usage log was not rotated and the spool stays empty.
                Assert.True(File.Exists(usageLog));
                Assert.Empty(agent.SpoolFiles());
            }
        }

        [Fact]
        public void AnUnsetOptionVariableEndsTheRun()
        {
            using (AgentRun agent = new AgentRun())
            {
                // With Options null, Run removes the variable from the agent's environment.
                agent.Options = null;
                string output = agent.Run();
                Assert.Contains("LSERVOPTS_MELNOVO environment variable is not set.", output);
                Assert.DoesNotContain("Spooling files...", output);
            }
        }

        /// <summary>
        /// Each row sets the mode first, because which keys are checked depends on it; mode 3
        /// itself is invalid, so that row reports UsageTransferMode. The long CustomerCode is 34
        /// characters, and 26214401 is 25 × 1024 × 1024 + 1.
        /// </summary>
        [Theory]
        [InlineData("0", "CustomerCode", "ACME:42", "CustomerCode cannot contain the following characters")]
        [InlineData("0", "CustomerCode", "ACME 42", "CustomerCode cannot contain the following characters")]
        [InlineData("0", "CustomerCode", "A123456789012345678901234567890123", "CustomerCode cannot contain more than 32 characters.")]
        [InlineData("0", "CustomerCode", "", "CustomerCode missing.")]
        [InlineData("0", "LocationCode", "-1", "Invalid LocationCode.")]
        [InlineData("0", "LocationCode", "12a", "Invalid LocationCode.")]
        [InlineData("0", "TimeOutInterval", "5", "Web service TimeOutInterval is invalid.")]
        [InlineData("0", "TimeOutInterval", "ten", "Web service TimeOutInterval is invalid.")]
        [InlineData("0", "MaxChunkSize", "26214401", "Web service MaxChunkSize is invalid.")]
        [InlineData("0", "ServiceURL", "", "ServiceURL missing.")]
        [InlineData("1", "MailTo", "logs.example.com", "Invalid MailTo. Specify correct value.")]
        [InlineData("1", "MailCC", "audit@", "Invalid MailCC. Specify correct value.")]
        [InlineData("1", "MailFrom", "agent", "Invalid MailFrom. Specify correct value.")]
        [InlineData("1", "SMTPServerPort", "70000", "SMTPServerPort invalid.")]
        [InlineData("1", "MailSSL", "yes", "MailSSL missing.")]
        [InlineData("3", "AllowMapFileTransmission", "true", "UsageTransferMode cannot be blank. Specify 0, 1 or 2.")]
        [InlineData("2", "AllowMapFileTransmission", "yes", "Invalid AllowMapFileTransmission.")]
        public void SettingsAreChecked(string mode, string key, string value, string error)
        {
            using (AgentRun agent = new AgentRun())
            {
                agent.Set("UsageTransferMode", mode).Set(key, value);
                string output = agent.Run("-C");
                Assert.Contains(error, output);
                Assert.DoesNotContain("Configuration settings read successfully.", output);
            }
        }

        [Fact]
        public void CustomerInformationIsNotNeededInLocalCopyMode()
        {
            using (AgentRun agent = new AgentRun())
            {
                // A LocationCode that fails in mode 0 is accepted in mode 2.
                agent.Set("UsageTransferMode", "2").Set("LocationCode", "12345");
                Assert.Contains("Configuration settings read successfully.", agent.Run("-C"));
            }
        }

        [Theory]
        [InlineData("-z 500k", null)]
        [InlineData("-z 4000", null)]
        [InlineData("-z 5q", "Invalid Usage Log file size configured in LSERVOPTS_MELNOVO.")]
        [InlineData("-z k", "Invalid Usage Log file size configured in LSERVOPTS_MELNOVO.")]
        [InlineData("", "Usage Log file size not configured in LSERVOPTS_MELNOVO")]
        public void TheSizeSwitchIsRead(string sizeSwitch, string warning)
        {
            using (AgentRun agent = new AgentRun())
            {
                agent.Options = "-l \"" + Path.Combine(agent.LogDir, "usage.log") + "\" " + sizeSwitch;
                string output = agent.Run("-C");
                Assert.Contains("Configuration settings read successfully.", output);
                if (warning == null)
                {
                    Assert.DoesNotContain("Warning:", output);
                }
                else
                {
                    Assert.Contains(warning, output);
                }
            }
        }
    }
}
