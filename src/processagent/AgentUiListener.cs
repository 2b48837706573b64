/*
 * Gives AgentClient a listener that ignores the desktop agent's callbacks. Only CommandReceived
 * does anything, logging the command name. TryExecStartupCmd always returns false, so this process
 * never runs a startup command handed to it.
 */
using com.sap.nw.nwbc.processagent.contract;
using com.sap.nw.nwbc.remoting.implementation;
using com.sap.nw.nwbc.model.runtime;
using com.sap.nw.nwbc.util.trace;

namespace com.sap.nw.nwbc.urlhandler.processagent
{
    /// <summary>
    /// IClientListener implementation which does not handle events from ProcessAgent
    /// </summary>
    public class AgentUiListener : IClientListener
    {
        public void CommandReceived(string cmdName)
        {
            Log.Verbose("Command received from desktop agent: " + cmdName);
        }

        public void RefreshJumpList()
        {
        }

        public void ConfigPropertyChanged(int propertyId, string sNewValue)
        {

        }


        public bool TryExecStartupCmd(string startupCmd, StartupType type)
        {
            return false;
        }

        public void SyncData(string serviceId, DataSource dataSource)
        {
        }
    }
}
