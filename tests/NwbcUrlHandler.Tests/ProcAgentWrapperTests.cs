using com.sap.nw.nwbc.remoting.implementation;
using com.sap.nw.nwbc.urlhandler.processagent;
using Xunit;

namespace com.sap.nw.nwbc.urlhandler.Tests
{
    public class ProcAgentWrapperTests
    {
        [Fact]
        public void DispatchIsFalseWhenTheRunningClientDoesNotTakeTheCommand()
        {
            using (new StandInAgent("sap-nwbc:taken"))
            {
                var wrapper = new ProcAgentWrapper();
                Assert.True(wrapper.OpenConnection());
                // "sap-nwbc:other" does not start with "sap-nwbc:taken", so the agent answers
                // false.
                Assert.False(wrapper.DispatchExtStartup("sap-nwbc:other", StartupType.ExternalUrl));
                wrapper.Dispose();
            }
        }

        [Fact]
        public void OpenConnectionIsFalseWithoutAnAgent()
        {
            Assert.False(new ProcAgentWrapper().OpenConnection());
        }
    }
}
