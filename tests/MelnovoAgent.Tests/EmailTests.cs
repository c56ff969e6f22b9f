/*
 * Runs the agent in e-mail mode (UsageTransferMode 1) against one local SMTP server shared by the
 * test class, then reads the stored mails back from a Maildir. Each test uses its own customer
 * code, so Mails returns only that test's mails from the shared folder. Subject fields are read
 * with regular expressions: FileName holds Base64 text, and the others are name:value pairs
 * separated by spaces. The tests cover the test-connection dummy file, the splitting of map files
 * by the -z size, mailing a map file whole, and files staying spooled when no server answers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace MelnovoAgent.Tests
{
    /// <summary>Debian's aiosmtpd, keeping every mail in a Maildir, on a free loopback port.</summary>
    public sealed class MailServerFixture : IDisposable
    {
        /// <summary>
        /// The port and folder are fixed when the fixture is built, before the server starts.
        /// </summary>
        public readonly int Port = AgentRun.FreePort();
        public readonly string Maildir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Process server;

        public MailServerFixture()
        {
            // The Mailbox handler writes into a Maildir, which needs its tmp, new and cur folders
            // to exist.
            foreach (string folder in new[] { "tmp", "new", "cur" })
            {
                Directory.CreateDirectory(Path.Combine(Maildir, folder));
            }
            // -n skips the setuid step, -l sets the listen address, and -c picks the handler
            // class, whose argument is the Maildir. StartServer returns only once the port accepts
            // connections.
            server = AgentRun.StartServer("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + Port
                + " -c aiosmtpd.handlers.Mailbox \"" + Maildir + "\"", Port);
        }

        /// <summary>The mails whose subject names that customer code.</summary>
        public string[] Mails(string customerCode)
        {
            // Only delivered mails in "new" are read. The match needs a space on both sides of
            // "CustomerCode:X", so a code that is a prefix of another, such as MAIL and MAILTEST,
            // does not pick up the other's mails.
            return Directory.GetFiles(Path.Combine(Maildir, "new")).Select(File.ReadAllText)
                .Where(mail => mail.Contains(" CustomerCode:" + customerCode + " ")).ToArray();
        }

        public void Dispose()
        {
            // The server is stopped and waited for before the folder is deleted, so nothing is
            // still writing into it.
            server.Kill();
            server.WaitForExit();
            Directory.Delete(Maildir, true);
        }
    }

    /// <summary>
    /// xUnit builds one MailServerFixture for all tests in this class and disposes it after the
    /// last one.
    /// </summary>
    public class EmailTests : IClassFixture<MailServerFixture>
    {
        private readonly MailServerFixture mailServer;

        public EmailTests(MailServerFixture mailServer)
        {
            this.mailServer = mailServer;
        }

        private AgentRun Agent(string customerCode, string size)
        {
            AgentRun agent = new AgentRun();
            // MailTo holds two addresses separated by ";"; together with MailCC, the tests expect
            // three recipients on every mail.
            agent.Set("UsageTransferMode", "1").Set("CustomerCode", customerCode)
                .Set("SMTPServerHost", "127.0.0.1").Set("SMTPServerPort", mailServer.Port.ToString())
                .Set("MailTo", "logs@example.com;archive@example.com").Set("MailCC", "audit@example.com");
            // Only the -z size changes between tests; the tests treat 5k as 5120 bytes.
            agent.Options = "-l \"" + Path.Combine(agent.LogDir, "usage.log") + "\" -z " + size;
            return agent;
        }

        private static string Field(string mail, string name)
        {
            // The lazy ".*? " finds the first " name:" after "Subject:", and the value runs to the
            // next space; a missing field gives "", because a failed match's group value is empty.
            return Regex.Match(mail, "Subject: .*? " + name + ":(\\S+)").Groups[1].Value;
        }

        private static string FileName(string mail)
        {
            // FileName is the first Subject field, and its Base64 text is decoded as ASCII.
            return Encoding.ASCII.GetString(Convert.FromBase64String(Regex.Match(mail, "Subject: FileName:(\\S+)").Groups[1].Value));
        }

        private static string Sha1(byte[] data)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                // Gives dashed upper-case hex pairs, the form the mails' fileHash fields are
                // compared in.
                return BitConverter.ToString(sha1.ComputeHash(data));
            }
        }

        [Fact]
        public void TestConnectionMailsTheEncryptedDummyFile()
        {
            using (AgentRun agent = Agent("MAILTEST", "5m"))
            {
                string output = agent.Run("-T");

                Assert.Contains("Email: Success.", output);
                string mail = Assert.Single(mailServer.Mails("MAILTEST"));
                // Expects "enc", four upper-case hex digits, "___" and the dummy file's name.
                Assert.Matches(@"^enc[0-9A-F]{4}___Dummy\.txt$", FileName(mail));
                Assert.Equal("1", Field(mail, "CustomerLocationCode"));
                Assert.Equal("0", Field(mail, "FileType"));
                Assert.Equal("1", Field(mail, "AlgoId"));
                Assert.Equal(256, Convert.FromBase64String(Field(mail, "Key")).Length);
                // fileHash1 must equal the SHA1 of three records joined by "\n" with no final
                // newline, so that is the dummy file's exact content.
                string dummy = string.Join("\n", Enumerable.Repeat(AgentRun.UsageRecord, 3));
                Assert.Equal(Sha1(Encoding.ASCII.GetBytes(dummy)), Field(mail, "fileHash1"));
                // The attachment body is taken from the blank line after its filename header up to
                // the next blank line, and fileHash2 must be the SHA1 of those decoded bytes.
                Match attachment = Regex.Match(mail, "filename=" + Regex.Escape(FileName(mail)) + "\\r?\\n\\r?\\n([A-Za-z0-9+/=\\r\\n]+?)\\r?\\n\\r?\\n", RegexOptions.IgnoreCase);
                Assert.True(attachment.Success);
                Assert.Equal(Field(mail, "fileHash2"), Sha1(Convert.FromBase64String(attachment.Groups[1].Value)));
            }
        }

        [Fact]
        public void APlainStartMailsEveryFileAndSplitsTheMappingFile()
        {
            using (AgentRun agent = Agent("MAILSPOOL", "5k"))
            {
                // With -z 5k, map1 of 198 records and map2 of 197 records are both meant to exceed
                // the 5120-byte attachment size; map1's size is kept for the part count.
                agent.UsageLog("usage.log", 2);
                agent.TimestampFile(1765600000, 12345);
                long mapSize = new FileInfo(agent.MapFile("map1.xml", 198)).Length;
                agent.MapFile("map2.xml", 197);

                string output = agent.Run();

                string[] mails = mailServer.Mails("MAILSPOOL");
                Assert.All(mails, mail => Assert.Matches("X-RcptTo: .*logs@example.com", mail));
                Assert.All(mails, mail => Assert.Matches("X-RcptTo: .*archive@example.com", mail));
                Assert.All(mails, mail => Assert.Matches("X-RcptTo: .*audit@example.com", mail));
                string[] names = mails.Select(FileName).ToArray();
                // A rotated usage log carries a 14-digit time before "usage_" and another inside
                // its name.
                Assert.Single(names, name => Regex.IsMatch(name, @"___\d{14}_usage_\d{14}\.log$"));
                Assert.Single(names, name => name.EndsWith("_RMSServerTimeStamp_1765600000_12345"));
                string[] parts = mails.Where(mail => Field(mail, "FileType") == "1").Select(FileName).ToArray();
                // Integer ceiling of size over 5120, e.g. 15000 bytes gives (15000 + 5119) / 5120
                // = 3, so at least 3 parts.
                Assert.True(parts.Count(name => name.EndsWith("_map1.xml")) >= (mapSize + 5119) / 5120);
                Assert.Contains(parts, name => name.EndsWith("_map2.xml"));
                // Each part name has a number and "." before the 14-digit time.
                Assert.All(parts, name => Assert.Matches(@"___\d+\.\d{14}_map[12]\.xml$", name));
                // Apart from the usage log and the timestamp file, every mail is a map part.
                Assert.Equal(parts.Length + 2, mails.Length);
                Assert.DoesNotContain("Failed", output);
                // Nothing stays spooled once every mail has been sent.
                Assert.Empty(agent.SpoolFiles());
            }
        }

        [Fact]
        public void AMappingFileWithinTheAttachmentSizeIsMailedWhole()
        {
            // A size without a suffix; a 200-record map fits within it and goes as one mail with
            // no part number.
            using (AgentRun agent = Agent("MAILWHOLE", "20000"))
            {
                agent.MapFile("map1.xml", 200);

                agent.Run();

                string mail = Assert.Single(mailServer.Mails("MAILWHOLE"));
                Assert.Matches(@"^enc[0-9A-F]{4}___\d{14}_map1\.xml$", FileName(mail));
            }
        }

        [Fact]
        public void WithNoServerTheFilesStayInTheSpool()
        {
            using (AgentRun agent = Agent("MAILDOWN", "5k"))
            {
                // A port with nothing listening, so every send fails.
                agent.Set("SMTPServerPort", AgentRun.FreePort().ToString());
                agent.UsageLog("usage.log", 2);
                agent.MapFile("map1.xml", 200);

                string output = agent.Run();

                Assert.Matches(@"\d{14}_usage_\d{14}\.log: Failed\. E-mail transmission failed", output);
                // Names starting with "enc" are left out, so only the spooled files themselves are
                // counted.
                string[] spooled = agent.SpoolFiles().Where(name => !name.StartsWith("enc")).ToArray();
                Assert.Single(spooled, name => name.EndsWith(".log"));
                string[] parts = spooled.Where(name => name.EndsWith("_map1.xml")).ToArray();
                Assert.True(parts.Length > 1);
                // Every part of the split map file is between 1 and 5120 bytes, within the 5k
                // size.
                Assert.All(parts, name => Assert.InRange(new FileInfo(Path.Combine(agent.Spool, name)).Length, 1, 5120));
            }
        }
    }
}
