using System;
using com.sap.nw.nwbc.desktopagent.pipe;
using com.sap.nw.nwbc.desktopagent;
using com.sap.nw.nwbc.pipelib.NamedPipes;
using com.sap.nw.nwbc.util.trace;
using com.sap.nw.nwbc.desktopagent.Commands;
using com.sap.nw.nwbc.desktopagent.utils;
using com.sap.nw.nwbc.remoting.implementation;

namespace com.sap.nw.nwbc.urlhandler.DesktopAgent
{
    /// <summary>
    /// This class implements the part of the communication with the desktop agent process, which is required
    /// to support the url handling and the shortcut handling with an already running nwbc instance.
    /// There are four required features:
    /// 1. query the number of open nwbc sessions => UrlHandlerGetInstanceCount command
    /// 2. query one configured connection belonging to an url from a running nwbc client => UrlHandlerGetConnectionForUrl command
    /// 3. query if there is an existing connection with identical attributes in an open tab present => UrlHandlerCheckSameConnection command
    /// 4. forward a shortcut argument from the url handling to the desktop agent, which then passes it to the running nwbc instance => UrlHandlerHandleShortcut command 
    /// </summary>
    public class DesktopAgentHandler
    {
        /// <summary>
        /// Answers come back over this pipe; it is opened only when a desktop agent process is
        /// running.
        /// </summary>
        protected readonly NdaPipeClient PipeClient;
        protected bool FeatureOff;
        protected bool IsInitialized;

        public DesktopAgentHandler()
        {
            // Sets the XML namespace used for pipe messages; this runs before the pipe client is
            // created.
            Config.SetGlobalXML_NS("NwbcDA");
            IsInitialized = false;
            PipeClient = new NdaPipeClient();
        }

        /// <summary>
        ///     Check existence of a process with the name of the nwbc desktop agent ("NwbcDesktopAgent")
        ///     If this exists, get the process id and compute the pipe path.
        ///     Allow the communication through that pipe in general using the pipe path.
        ///     Prominent pipe commands of the communication are
        ///     UrlHandlerGetInstanceCount
        ///     UrlHandlerGetConnectionForUrl
        ///     UrlHandlerCheckSameConnection
        ///     UrlHandlerHandleShortcut
        /// </summary>
        public virtual void Start()
        {
            // Without a running agent the pipe stays closed, IsInitialized stays false and every
            // query returns its default.
            using (new Footprint())
            {
                if (ProcessTools.CheckIfAProcessIsRunning("NwbcDesktopAgent"))
                {
                    ConnectToDesktopAgent();
                }
                else
                {
                    Log.Verbose("No running desktop agent found. No instance of NWBC found");
                }
            }
        }

        /// <summary>
        /// Close the connection to the desktop agent
        /// </summary>
        public void Close()
        {
            using (new Footprint())
            {
                PipeClient.ClosePipe();
            }
        }

        private void ConnectToDesktopAgent()
        {
            using (new Footprint())
            {
                int desktopAgentProcessId = ProcessTools.GetProcessId("NwbcDesktopAgent");
                // The pipe name includes the agent's process id, e.g. process 4321 gives
                // \\.\pipe\nwbc-desktop-agent-4321.
                string pipePath = String.Format(@"\\.\pipe\{0}-{1}", "nwbc-desktop-agent", desktopAgentProcessId);
                Log.Verbose("Found running desktop agent with process name=NwbcDesktopAgent"
                    + " and Process Id=" + desktopAgentProcessId + ". Try to connect to pipe: " + pipePath);

                // A failed open is only logged, which leaves the handler disabled and makes the
                // caller start a new client.
                try
                {
                    PipeClient.OpenPipe(pipePath);
                    // IsInitialized must be set before SetTraceLevel, because SetTraceLevel sends
                    // nothing while the handler is disabled.
                    IsInitialized = true;
                    SetTraceLevel();
                }
                catch (System.Exception ex)
                {
                    Log.Warn("NdaHandler could not be initialized: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns true if the desktop agent has been found and started already, otherwise false
        /// </summary>
        protected virtual bool IsEnabled
        {
            get
            {
                return IsInitialized;
            }
        }

        /// <summary>
        /// Returns the number of running instances of NWBC or zero if the desktop agent is not available
        /// </summary>
        /// <returns>Number of running instances of NWBC</returns>
        public int GetNwbcInstanceCount()
        {
            using (new Footprint())
            {
                if (IsEnabled)
                {
                    UrlHandlerGetInstanceCount cmd = new UrlHandlerGetInstanceCount();
                    PipeAnswer cmdAnswer = SendPipeMessage("UrlHandlerGetInstanceCount", cmd);

                    // Runs only when enabled; with no agent the method returns zero and callers
                    // treat that as no running instance.
                    return NdaObjectConverter.PipeMessageToInt32(cmdAnswer);
                }
            }

            return 0;
        }

        /// <summary>
        /// Queries a NWBC instance inside the desktop agent, if one of the known NWBCs currently running has a configuration
        /// with the specified url. If such a match is found, all relevant configuration properties are returned.
        /// If no matching configuration is found, the method will return false and the output parameters with null-values
        /// </summary>
        /// <param name="url">Url which will be searched in the known NWBC instances (provided by remoting)</param>
        /// <param name="serviceId">Out: The service id from the matching configuration or null</param>
        /// <param name="systemId">Out: The system id from the matching configuration or null</param>
        /// <param name="name">Out: The name of the matching configuration or null</param>
        /// <returns>True if there is a matching configuration</returns>
        public bool GetConnectionByUrl(string url, ref string serviceId, ref string systemId, ref string name)
        {
            using (new Footprint())
            {
                if (IsEnabled)
                {
                    UrlHandlerGetConnectionForUrl cmd = new UrlHandlerGetConnectionForUrl(url);
                    PipeAnswer cmdAnswer = SendPipeMessage("UrlHandlerGetConnectionForUrl", cmd);

                    if (cmdAnswer != null)
                    {
                        try
                        {
                            cmdAnswer.Parse();
                            bool connectionFound;
                            cmdAnswer.GetParameterValue("foundConnection", out connectionFound);
                            // The output values are assigned only when a match is found; otherwise
                            // the caller's values stay as they were.
                            if (connectionFound)
                            {
                                cmdAnswer.GetParameterValue("serviceId", out serviceId);
                                cmdAnswer.GetParameterValue("systemId", out systemId);
                                cmdAnswer.GetParameterValue("name", out name);
                            }

                            // A parse or read failure falls through to the catch and the method
                            // returns false.
                            return connectionFound;
                        }
                        catch (Exception ex)
                        {
                            Log.LogException(ex, "NwbcUrlHandle.NdaHandler.GetConnectionByUrl");
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Check whether a matching connection (and the corresponding window handle) exists in the desktop agent
        /// </summary>
        public bool CheckSameConnection(string serviceId, string systemId, string connectionName, string url,
            string connectionType, string client, string user, string language, ref IntPtr wndHandle)
        {
            using (new Footprint())
            {
                if (IsEnabled)
                {
                    UrlHandlerCheckSameConnection cmd = new UrlHandlerCheckSameConnection(serviceId, systemId, 
                        connectionName, url, connectionType, client, user, language);
                    PipeAnswer cmdAnswer = SendPipeMessage("UrlHandlerCheckSameConnection", cmd);

                    if (cmdAnswer != null)
                    {
                        try
                        {
                            cmdAnswer.Parse();
                            bool reuseConnection;
                            cmdAnswer.GetParameterValue("reuseConnection", out reuseConnection);
                            // The window handle is read even when reuse is false; callers use it
                            // only when reuse is true.
                            cmdAnswer.GetParameterValue("wndHandle", out wndHandle);
                            return reuseConnection;
                        }
                        catch (Exception ex)
                        {
                            Log.LogException(ex, "NwbcUrlHandle.NdaHandler.CheckSameConnection");
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Send an argument (url or shortcut name) to the running NWBC instance identified by its window handle
        /// </summary>
        /// <param name="wndHandle">Window Handle of the running NWBC instance</param>
        /// <param name="argument">Url or Shortcut name</param>
        /// <param name="type">Distinguish between url and shortcut handling for url handling</param>
        public void HandleShortcut(IntPtr wndHandle, string argument, ArgumentType type)
        {
            using (new Footprint())
            {
                if (IsEnabled)
                {
                    UrlHandlerHandleShortcut cmd = new UrlHandlerHandleShortcut(wndHandle, argument, type);
                    // Fire-and-forget: the answer is ignored and nothing is sent when the handler
                    // is disabled.
                    SendPipeMessage("UrlHandlerHandleShortcut", cmd);
                }
            }
        }

        /// <summary>
        /// Set trace level
        /// </summary>
        public void SetTraceLevel()
        {
            using (new Footprint())
            {
                if (IsEnabled)
                {
                    UrlHandlerGetTraceLevel cmd = new UrlHandlerGetTraceLevel();
                    PipeAnswer cmdAnswer = SendPipeMessage("GetTraceLevel", cmd);

                    if (cmdAnswer != null)
                    {
                        try
                        {
                            cmdAnswer.Parse();
                            String traceLevel;
                            cmdAnswer.GetParameterValue("traceLevel", out traceLevel);
                            System.Diagnostics.TraceLevel parsedTraceLevel;
                            // Null, empty or unknown level names keep the current trace level
                            // unchanged.
                            if (!String.IsNullOrEmpty(traceLevel) && Enum.TryParse(traceLevel, out parsedTraceLevel))
                            {
                                LogInfrastructure.TraceLevel = parsedTraceLevel;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.LogException(ex, "SetTraceLevel");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Send one pipe message from the url handler to the desktop agent.
        /// If the desktop agent is not available, no message is sent and null is returned.
        /// </summary>
        /// <param name="msgName">The name of the message</param>
        /// <param name="msg">The filled message with all its parameter values</param>
        /// <returns>The answer received from the desktop agent</returns>
        protected virtual PipeAnswer SendPipeMessage(string msgName, PipeMessage msg)
        {
            // Every command goes through this method, so the IsEnabled check here is the single
            // gate for the pipe.
            using (new Footprint(null, "Try to send ShellWndCommand => ", msgName))
            {
                if (IsEnabled)
                {
                    PipeAnswer answer = new PipeAnswer();
                    // The answer is filled by the pipe client; the caller still has to call Parse
                    // before reading parameters.
                    PipeClient.SendMsg(msg, ref answer);
                    
                    return answer;
                }

                Log.Verbose("Feature not allowed or not yet initialized");

                return null;
            }
        }
    }

}
