using System.IO;
using System.Linq;
using Xunit;

namespace com.sap.nw.nwbc.urlhandler.Tests
{
    /// <summary>
    /// The URL handler run as a process, with the stand-in agent of a running client.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Secret1 and Secret2 appear only here, so the trace test can prove that neither reaches
        /// the trace.
        /// </summary>
        private const string Url = "sap-nwbc:user@myhost:8000/nwbc?sap-client=001&sap-password=Secret1&proxy-authentication=proxyuser:Secret2;";

        [Fact]
        public void RunningClientTakesTheUrl()
        {
            // The upper-case prefix still matches the URL because the agent compares with
            // OrdinalIgnoreCase.
            using (var agent = new StandInAgent("SAP-NWBC:user@myhost"))
            {
                Assert.Equal(0, StandInAgent.RunHandler(StandInAgent.Quote(new[] { Url })).ExitCode);
                Assert.True(agent.WaitFor("DispatchExtStartup\ttrue"));
                // Lines[0] is the agent's "Serving" line, so the next two lines must be the
                // connect message and then the dispatch, with its command, startup type and URL
                // split by tabs.
                Assert.Equal(new[] { "UrlHandlerConnected", "DispatchExtStartup\tExternalUrl\t" + Url }, agent.Lines.Skip(1).Take(2));
            }
        }

        [Fact]
        public void RunningClientTakesTheUnquotedShortcutPathWithASpace()
        {
            string folder = Path.Combine(Path.GetTempPath(), "nwbc-shortcut-test");
            string file = Path.Combine(folder, "my shortcut.sap");
            Directory.CreateDirectory(folder);
            File.WriteAllText(file, "[System]\nName=ABC\nClient=001\n[User]\nName=TESTER\nLanguage=EN\n");
            using (var agent = new StandInAgent(folder))
            {
                // The path is passed without quotes, so its space splits it into two arguments,
                // yet the dispatch is expected to carry the whole path.
                Assert.Equal(0, StandInAgent.RunHandler("/shortcut=" + file).ExitCode);
                Assert.True(agent.WaitFor("DispatchExtStartup\tSapShortcut\t" + file));
            }
        }

        [Fact]
        public void VerboseTraceShowsTheStepsAndNoPassword()
        {
            using (new UserSetting("LastSelectedTraceLevel", "Verbose"))
            using (new StandInAgent("sap-nwbc:"))
            {
                string trace = StandInAgent.RunHandler(StandInAgent.Quote(new[] { Url })).Trace;
                Assert.Contains("Found running desktop agent", trace);
                Assert.Contains("Connection data for SAP NWBC URL: user@myhost:8000/nwbc; 001", trace);
                // Masking swaps each character for an asterisk, so the password's value leaves
                // "sap-password=*" behind.
                Assert.Contains("sap-password=*", trace);
                Assert.DoesNotContain("Secret1", trace);
                Assert.DoesNotContain("Secret2", trace);
            }
        }

        [Fact]
        public void WithoutArgumentNothingIsStarted()
        {
            using (var agent = new StandInAgent("sap-nwbc:"))
            {
                Assert.Equal(0, StandInAgent.RunHandler("").ExitCode);
                // Without arguments the agent logs only its "Serving" line, so the handler never
                // connected.
                Assert.Single(agent.Lines);
            }
        }
    }
}
