using com.sap.nw.nwbc.processagent.contract;
using com.sap.nw.nwbc.remoting.implementation;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using com.sap.nw.nwbc.urlhandler.processagent;
using com.sap.nw.nwbc.urlhandler.Util;
using System.Windows;
using com.sap.nw.nwbc.uiutil.api;
using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.info;
using com.sap.nw.nwbc.util.trace;

namespace com.sap.nw.nwbc.urlhandler
{
    /// <summary>
    /// Singleton StartType class of the NWBC Url Handler application.
    /// </summary>
    public class UrlHandler
    {
        #region singleton

        private static volatile UrlHandler _instance;

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static UrlHandler Instance
        {
            get
            {
                return _instance ?? (_instance = new UrlHandler());
            }
        }
        #endregion
        #region fields

        private readonly ProcAgentWrapper _agentWrapper;

        #endregion


        private UrlHandler()
        {
            // The events are wired before any OpenConnection call, so a ready or failed signal
            // cannot be missed.
            _agentWrapper = new ProcAgentWrapper();
            _agentWrapper.DeskAgentReady += DeskAgentReady;
            _agentWrapper.DeskAgentFailed += DeskAgentFailed;
        }

        #region properties

        /// <summary>
        /// Url given by the command line for external startup.
        /// </summary>
        public SapNwbcUrl ExternalUrl { get; set; }

        /// <summary>
        /// SapShortCut which is given by the command line
        /// </summary>
        public SapShortcut Shortcut { get; set; }

        #endregion
        #region methods

        private StartupType _type;
        private bool _newProcessAlreadyStarted;
        /// <summary>
        /// Init the UrlHandler with given arguments
        /// </summary>
        /// <param name="args">Command-Line</param>
        /// <returns>If type is external url it returns a new process</returns>
        public bool Start(string[] args)
        {
            var cmdLine = CommandLine.INSTANCE;
            cmdLine.Init(args);

            var startProcess = false;

            if (CommandLine.SapNwbcUrl != null)
            {
                ExternalUrl = CommandLine.SapNwbcUrl;
                _type = StartupType.ExternalUrl;
                startProcess = true;
            }

            // This check runs after the URL check. If both are given, the shortcut wins and
            // overwrites _type.
            if (CommandLine.SapShortcut != null)
            {
                Shortcut = CommandLine.SapShortcut;
                _type = StartupType.SapShortcut;
                startProcess = true;
            }

            // With neither a URL nor a shortcut, this returns false without trying to connect, and
            // nothing is started. True only means a channel open was started; the dispatch happens
            // later in DeskAgentReady.
            return startProcess && TryConnectToDeskAgent();
        }

        /// <summary>
        /// Try to connect to the process agent
        /// First step: search for a running processagent and get his process id 
        /// Second step: try to open a channel to the process agent
        /// </summary>
        /// <returns>True if the process agent is running and the channel can be opened. <br/>False if the processagent is not running or the channel can not be opened.</returns>
        public bool TryConnectToDeskAgent()
        {
            if (!_agentWrapper.OpenConnection())
            {
                // Raised here by hand so a missing or unreachable agent still leads to a new
                // process.
                DeskAgentFailed();
                return false;
            }
            return true;
        }

        private void DeskAgentReady()
        {
            bool success = TryToDispatchShortcut();

            if (!success)
            {
                // No running process took the URL or shortcut, so a fresh client is started
                // instead.
                NewProcess();
            }
        }

        private void DeskAgentFailed()
        {
            NewProcess();
        }

        /// <summary>
        /// Ask DeskAgent if any sub-process is running with a connection that could be used to create the external URL
        /// </summary>
        private bool TryToDispatchShortcut()
        {
            using (new Footprint())
            {
                Log.Verbose("Ask desktop agent if any NWBC process has an active connection which fits to the given external URL or SAP shortcut");
                bool success;

                // _type selects which of ExternalUrl and Shortcut is read. The other one may be
                // null.
                if (_type == StartupType.ExternalUrl)
                {
                    Log.Verbose("Connection data for SAP NWBC URL: " + ExternalUrl.LoginUrl + "; " +
                                ExternalUrl.AbapClient + "; " + ExternalUrl.User + "; " + ExternalUrl.Language);

                    success = _agentWrapper.DispatchExtStartup(ExternalUrl.CompleteUrl, StartupType.ExternalUrl);
                }
                else
                {
                    Log.Verbose("Connection data for SAP Shortcut: System ID: " + Shortcut.SystemId +
                                "; System Name: " + Shortcut.Description + "; ConnectionType: SAPGUI; Client: " + Shortcut.Client +
                                "; User: " + Shortcut.User + "; Language: " + Shortcut.Language);

                    success = _agentWrapper.DispatchExtStartup(Shortcut.Path, StartupType.SapShortcut);
                }
                return success;
            }
        }

        /// <summary>
        /// Start a new NWBC process if no other process (eg. the desktop agent) is running
        /// </summary>
        public void NewProcess()
        {
            // Several paths can reach this method: the open failing, the channel closing or
            // faulting, or a dispatch failing. The flag is set before the work is queued, and any
            // later call that sees it set does nothing.
            if (!_newProcessAlreadyStarted)
            {
                _newProcessAlreadyStarted = true;
                UrlHandlerThread.Thread.Run((state, parameters) =>
                {
                    // A shortcut is passed quoted so spaces survive. For example, C:\My
                    // Files\a.sap becomes /shortcut="C:\My Files\a.sap".
                    string argument = _type == StartupType.ExternalUrl
                        ? ExternalUrl?.CompleteUrl
                        : "/shortcut=\"" + Shortcut?.Path + "\"";

                    OpenSelectionWindow(argument, _type);
                });
            }
        }

        /// <summary>
        /// Creates the selection window and opens a new process with the given data
        /// </summary>
        /// <param name="argument">Command-line string for new process</param>
        /// <param name="type">Startup type</param>
        public void OpenSelectionWindow(string argument, StartupType type)
        {
            List<InstalledClient> installedClients = InstalledClient.GetInstalledClients(type);

            // This runs the same registry query as the window. With more than one client the user
            // picks one, and closing without a pick starts nothing.
            if (installedClients.Count > 1)
            {
                var selectClientWindow = new SelectClientWindow(type);

                selectClientWindow.Closed += (sender, args) =>
                {
                    if (selectClientWindow.InstallationFolder != null)
                    {
                        StartNwbcProcess(argument, selectClientWindow.InstallationFolder);
                    }
                };

                // WPF allows only one Application per AppDomain, so this path may run at most
                // once. Run blocks this thread until the window closes.
                var application = new Application();
                selectClientWindow.Show();
                application.Run(selectClientWindow);
            }
            else
            {
                /*
                 * The new process will be the instance of NwbcClient which is located in the same folder like NwbcUrlHandler
                 */
                string exePathUrlHandler = Assembly.GetExecutingAssembly().Location;
                // The client is expected next to this executable. GetParent returns null only for
                // a root path, and Path.Combine then throws.
                string folder = Directory.GetParent(exePathUrlHandler)?.FullName;
                StartNwbcProcess(argument, folder);
            }
        }

        /// <summary>
        /// Start the NWBC process
        /// </summary>
        /// <param name="argument">Url or short cut path</param>
        /// <param name="folder">The versions instalation folder from registry</param>
        protected void StartNwbcProcess(string argument, string folder)
        {
            using (new Footprint(null, "argument=", argument, " folder=", folder))
            {
                string arguments = "";

                arguments += argument;

                // The executable name is fixed, so the folder must contain NWBC.exe.
                string location = Path.Combine(folder, "NWBC.exe");

                using (new Footprint("Starting process: ", location, " ", arguments))
                {
                    var processInfo = new ProcessStartInfo(location, arguments);
                    processInfo.WorkingDirectory = folder;
                    // The file is started directly, not through the shell, with the installation
                    // folder as its working directory.
                    processInfo.UseShellExecute = false;
                    Process.Start(processInfo);
                }
            }
        }
        #endregion
    }
}
