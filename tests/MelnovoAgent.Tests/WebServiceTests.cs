/*
 * Integration tests that run the built agent against a web service process, which the fixture
 * starts once per test class and tells to write uploads under a fresh temp folder. Each test sets
 * up an agent with its own customer code, runs it, and then checks both the console output and the
 * files that arrived in that code's subfolder. Because the codes are distinct, tests sharing one
 * server never see each other's uploads.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace MelnovoAgent.Tests
{
    /// <summary>The stand-in usage log web service, listening on a free loopback port.</summary>
    public sealed class WebServiceFixture : IDisposable
    {
        public readonly string Url;
        /// <summary>
        /// The folder name is random under the temp path, so separate fixture runs never collide;
        /// the fixture itself never creates it, which is why Dispose checks that it exists.
        /// </summary>
        public readonly string Received = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Process server;

        public WebServiceFixture()
        {
            // The same port goes into both Url and --urls, so the agent posts to the address the
            // server listens on.
            int port = AgentRun.FreePort();
            Url = "http://127.0.0.1:" + port + "/MELNOVOUsageLogWebService.asmx";
            server = AgentRun.StartServer("dotnet", "\"" + AgentRun.Built("WebServiceDll") + "\" --urls http://127.0.0.1:" + port
                + " --ReceivedFiles \"" + Received + "\" --Logging:LogLevel:Default=Warning", port);
        }

        public void Dispose()
        {
            // The server is stopped and awaited first, so it is no longer writing into the folder
            // when the folder is deleted.
            server.Kill();
            server.WaitForExit();
            if (Directory.Exists(Received))
            {
                Directory.Delete(Received, true);
            }
        }
    }

    public class WebServiceTests : IClassFixture<WebServiceFixture>
    {
        private readonly WebServiceFixture service;

        public WebServiceTests(WebServiceFixture service)
        {
            this.service = service;
        }

        private AgentRun Agent(string customerCode)
        {
            AgentRun agent = new AgentRun();
            agent.Set("ServiceURL", service.Url).Set("CustomerCode", customerCode).Set("LocationCode", "7");
            return agent;
        }

        private string[] Received(string customerCode)
        {
            // The subfolder is the customer code, an underscore, and the LocationCode "7" set in
            // Agent, so changing one means changing the other.
            string folder = Path.Combine(service.Received, customerCode + "_7");
            // Returns an empty array when nothing arrived, so the assertions report a count
            // mismatch instead of throwing.
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }

        [Fact]
        public void TestConnectionSendsTheDummyFile()
        {
            using (AgentRun agent = Agent("WSTEST"))
            {
                string output = agent.Run("-T");
                Assert.Contains("Web Service: Success.", output);
                string received = Assert.Single(Received("WSTEST"));
                Assert.Matches(@"^enc[0-9A-F]{4}___Dummy\.txt$", Path.GetFileName(received));
            }
        }

        [Fact]
        public void APlainStartSendsTheSpoolInChunks()
        {
            using (AgentRun agent = Agent("WSSPOOL"))
            {
                // A 64-byte chunk limit forces multi-chunk sends; the check that some received
                // file is larger than 64 bytes shows that the chunks were joined on arrival.
                agent.Set("MaxChunkSize", "64");
                agent.UsageLog("usage.log", 3);
                agent.MapFile("map1.xml", 40);
                agent.TimestampFile(1765600000, 12345);

                string output = agent.Run();

                Assert.Matches(@"\d{14}_usage_\d{14}\.log: Success", output);
                Assert.Matches(@"\d{14}_map1\.xml: Success", output);
                Assert.Matches(@"\d{14}_RMSServerTimeStamp_1765600000_12345: Success", output);
                string[] received = Received("WSSPOOL");
                Assert.Equal(3, received.Length);
                Assert.All(received, file => Assert.Matches(@"^enc[0-9A-F]{4}___\d{14}_", Path.GetFileName(file)));
                Assert.True(received.Max(file => new FileInfo(file).Length) > 64);
                Assert.Empty(agent.SpoolFiles());
            }
        }

        [Fact]
        public void WithNoServerTheFileStaysInTheSpool()
        {
            using (AgentRun agent = Agent("WSDOWN"))
            {
                // Points at a free port with nothing listening, so every send fails.
                agent.Set("ServiceURL", "http://127.0.0.1:" + AgentRun.FreePort() + "/MELNOVOUsageLogWebService.asmx");
                agent.UsageLog("usage.log", 2);

                string output = agent.Run();

                Assert.Matches(@"\d{14}_usage_\d{14}\.log: Failed\.", output);
                // Exactly one .log spool entry without the enc prefix must remain after the failed
                // send.
                Assert.Single(agent.SpoolFiles(), name => name.EndsWith(".log") && !name.StartsWith("enc"));
            }
        }
    }
}
