using System;
using com.sap.nw.nwbc.processagent;
using com.sap.nw.nwbc.processagent.contract;
using com.sap.nw.nwbc.processagent.utils;
using com.sap.nw.nwbc.remoting.implementation;
using com.sap.nw.nwbc.util.trace;

namespace com.sap.nw.nwbc.urlhandler.processagent
{
    /// <summary>
    /// This class is a wrapper for <see cref="AgentClient"/>. It is used by the URLHandler to communicate with the ProcessAgent.        
    /// </summary>
    public class ProcAgentWrapper
    {
        #region events

        /// <summary>
        /// Event that is triggered if the communication channel to the desktop agent is ready.
        /// </summary>
        public Action DeskAgentReady;

        /// <summary>
        /// Event that is triggered if no desktop agent is installed or a running instance of the desktop agent cannot be found.
        /// </summary>
        public Action DeskAgentFailed;

        #endregion

        #region constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public ProcAgentWrapper()
        {
            _isOpen = false;
            _agentClient = new AgentClient(new AgentUiListener());
            // Closed and Faulted both map to the same handler, so either one ends in
            // DeskAgentFailed.
            _agentClient.CommunicationChannelReady += CommunicationChannelReady;
            _agentClient.CommunicationChannelClosed += CommunicationChannelError;
            _agentClient.CommunicationChannelFaulted += CommunicationChannelError;
        }
        #endregion
        #region methods

        /// <summary>
        /// Releases the connection to the desktop agent
        /// </summary>
        public void Dispose()
        {
            _isOpen = false;
            _agentClient.CommunicationChannelReady -= CommunicationChannelReady;
            _agentClient.CommunicationChannelClosed -= CommunicationChannelError;
            _agentClient.CommunicationChannelFaulted -= CommunicationChannelError;
            _agentClient.CloseChannel();
            // After this, _agentClient is null, so no other member may be called.
            _agentClient = null;
        }

        /// <summary>
        /// Open the connection to the desktop agent
        /// </summary>
        /// <returns>True, if the connection to the desktop agent has been started.</returns>
        public bool OpenConnection()
        {
            using (new Footprint())
            {
                int processId = AgentUtil.CheckIfAProcAgentIsRunning();

                // Only a positive process id is treated as a running agent.
                if (processId > 0)
                {
                    Log.Verbose("Found running desktop agent with process name=NwbcProcessAgent and Process Id=" + processId + ". Try to connect to service endpoint");
                    try
                    {
                        // _isOpen is not set here. It becomes true only in
                        // CommunicationChannelReady.
                        if (_agentClient.OpenChannel(processId))
                        {
                            return true;
                        }
                    }

                    catch (Exception e)
                    {
                        Log.LogException(e, "Connection to ProcessAgent could not be established" + e.Message);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Close the connection to the desktop agent
        /// </summary>
        public void CloseConnection()
        {
            if (_isOpen)
            {
                _agentClient.CloseChannel();
                _isOpen = false;
            }
        }

        /// <summary>
        /// Inform the process agent that this urlhandler is connected
        /// </summary>
        private void CommunicationChannelReady()
        {
            using (new Footprint())
            {
                // Set before DeskAgentReady is raised, because the handler dispatches at once and
                // needs the channel marked open.
                _isOpen = true;
                _agentClient.UrlHandlerConnected();
                DeskAgentReady?.Invoke();
            }
        }

        private void CommunicationChannelError()
        {
            Log.Verbose("Communication channel closed or faulted. Desktop Agent cannot be used.");
            // Cleared before the event is raised, so any dispatch from here on returns false.
            _isOpen = false;
            DeskAgentFailed?.Invoke();
        }

        /// <summary>
        /// Asks the desktop agent to run the startup command in a running process.
        /// </summary>
        /// <param name="startupCmd">Url or shortcut path</param>
        /// <param name="type">Startup type</param>
        /// <returns>True, if a running process took over the startup command.</returns>
        public bool DispatchExtStartup(string startupCmd, StartupType type)
        {
            using (new Footprint())
            {
                try
                {
                    if (_isOpen)
                    {
                        return _agentClient.DispatchExtStartup(startupCmd, type);
                    }
                }
                catch (TimeoutException)
                {
                    Log.Warn("Channel to ProcessAgent has thrown a timeout exception, hence we assume that we cannot start the startupCmd in any BC process.");
                    // A timeout counts as no process taking the command, so the caller starts a
                    // new client.
                    return false;
                }
                catch (Exception e)
                {
                    Log.LogException(e, "Call DispatchExtStartup");
                }
                // This is reached when the channel is not open or the call threw. Both cases count
                // as not dispatched.
                return false;
            }
        }

        #endregion
        #region fields

        private AgentClient _agentClient;
        private bool _isOpen;


        #endregion
    }
}
