using System;
using System.IO;
using System.Windows;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using com.sap.nw.nwbc.urlhandler.UI;
using com.sap.nw.nwbc.urlhandler.Util;
using com.sap.nw.nwbc.util.trace;
using com.sap.nw.nwbc.util.info;
using com.sap.nw.nwbc.urlhandler.DesktopAgent;

namespace com.sap.nw.nwbc.urlhandler.Implementation
{
    /// <summary>
    /// This implementation is suitable for url handling as well as shortcut handling.
    /// It should be subclassed for each accessible service which is implemented by nwbc.
    /// Please refer to the comments of the subclasses for more details
    /// </summary>
    public class BaseHandler
    {
        /// <summary>
        /// Indicate which kind of nwbc service will be used.
        /// Either Url Handling (HandlerType.ExternalUrl) or Shortcut Handling (HandlerType.Shortcut) is supported.
        /// </summary>
        protected HandlerType Type;

        /// <summary>
        /// The handler to communicate with the desktop agent process
        /// </summary>
        protected DesktopAgentHandler DesktopAgent;

        /// <summary>
        /// Constructor of the base handler.
        /// Prepare the communication with a running desktop agent, if present.
        /// If no desktop agent is running, no communication is started.
        /// </summary>
        public BaseHandler()
        {
            // Connecting happens in the constructor, so subclasses can query the agent as soon as
            // Start runs.
            DesktopAgent = new DesktopAgentHandler();
            DesktopAgent.Start();
        }

        /// <summary>
        /// Virtual method start which should be overwritten by the subclasses
        /// </summary>
        public virtual void Start()
        {
            DesktopAgent.Close();
        }

        /// <summary>
        ///   If more than one NetWeaver Business Client is installed, the user has to decide which version to start
        /// </summary>
        /// <param name="argument">The parameters for the nwbc.exe</param>
        /// <param name="type">The type of call</param>
        protected static void OpenSelectionWindow(String argument, HandlerType type)
        {
            List<InstalledClient> installedClients = InstalledClient.GetInstalledClients(type);
            // The selection window is shown only when more than one client is installed; otherwise
            // the client next to this assembly is started.
            if (installedClients.Count > 1)
            {
                SelectClientWindow window = new SelectClientWindow(type);
                // Closing the window without a choice leaves InstallationFolder null, and then no
                // client is started.
                window.Closed += delegate
                                 {
                                     if (window.InstallationFolder != null)
                                     {
                                         BaseHandler.StartNewClient(argument, window.InstallationFolder);
                                     }
                                 };
                Application application = new Application();
                window.Show();
                // Run blocks until the window closes, so the Closed handler has already started
                // the client when this returns.
                application.Run(window); // will terminate when the selection window closes
            }
            else
            {
                String assemblyLocation = Assembly.GetExecutingAssembly().Location;
                String nwbcFolder = Directory.GetParent(assemblyLocation).FullName;
                BaseHandler.StartNewClient(argument, nwbcFolder);
            }
        }

        /// <summary>
        ///   Start a new client with a given argument at the given installation folder
        /// </summary>
        /// <param name="argument">The argument</param>
        /// <param name="folder">Installation folder</param>
        protected static void StartNewClient(String argument, String folder)
        {
            using (new Footprint(null, "argument=", argument, " folder=", folder))
            {
                String arguments = "";
                // The argument is passed through unchanged; callers quote it themselves.
                arguments += argument;

                String nwbcPath = Path.Combine(folder, "NWBC.exe");
                using (new Footprint("Starting process: ", nwbcPath, " ", arguments))
                {
                    ProcessStartInfo processStartInfo = new ProcessStartInfo(nwbcPath, arguments);
                    processStartInfo.WorkingDirectory = folder;
                    // UseShellExecute is false so NWBC.exe starts directly from the given folder
                    // with the raw argument string.
                    processStartInfo.UseShellExecute = false;
                    Process.Start(processStartInfo);
                }
            }
        }
    }
}
