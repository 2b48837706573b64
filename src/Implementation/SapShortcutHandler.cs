using System;
using com.sap.nw.nwbc.remoting.implementation;
using com.sap.nw.nwbc.urlhandler.Util;
using com.sap.nw.nwbc.util.trace;

namespace com.sap.nw.nwbc.urlhandler.Implementation
{
    /// <summary>
    /// This class is used to handle an SAP shortcut file.
    /// It is passed to the nwbc as one parameter together with its settings as parsed from the sap logon or sap logon pad.
    /// </summary>
    public class SapShortcutHandler : BaseHandler
    {
        private readonly SapShortcut _sapShortcut;

        /// <summary>
        /// Constructor requires the SAP shortcut object containing the data fetched from the shortcut file.
        /// </summary>
        /// <param name="sapShortcut">The shortcut data</param>
        public SapShortcutHandler(SapShortcut sapShortcut)
        {
            _sapShortcut = sapShortcut;
            Type = HandlerType.Shortcut;
        }

        /// <summary>
        /// Handle the sap shortcut
        /// </summary>
        public override void Start()
        {
            using (new Footprint())
            {
                // Check, if there is a running NWBC process
                int nwbcInstanceCount = DesktopAgent.GetNwbcInstanceCount();
                Log.Verbose("Get instance count of running NWBCs => " + nwbcInstanceCount);
                Log.Verbose("Connection data for SAP Shortcut: System ID: " + _sapShortcut.SystemId 
                    + "; System Name: " + _sapShortcut.Description + "; ConnectionType: SAPGUI; Client: " + _sapShortcut.Client 
                    + "; User: " + _sapShortcut.User + "; Language: " + _sapShortcut.Language);

                IntPtr runningWndHandle = IntPtr.Zero;

                //No service id and no URL
                
                // We have SapShortcut content as parameters (sid, conntype additionally)
                // => if a running NWBC instance has a matching connection, then open the SAP Shortcut in a new tab of it
                // => else the SAP shorcut will be opened in a new NWBC instance
                if(nwbcInstanceCount > 0 && DesktopAgent.CheckSameConnection("", _sapShortcut.SystemId, _sapShortcut.Description, "",
                    "SAPGUI", _sapShortcut.Client, _sapShortcut.User, _sapShortcut.Language, ref runningWndHandle))
                {
                    Log.Verbose("The SAP shortcut will be opened in a new tab of NWBC with the window handle " + runningWndHandle.ToString());
                    // The running instance is given the shortcut file path, not its parsed
                    // contents.
                    DesktopAgent.HandleShortcut(runningWndHandle, _sapShortcut.Path, ArgumentType.Shortcut);
                }
                else
                {
                    Log.Verbose("No suitable NWBC process found (or desktop agent inactive). Open SAP shortcut in a new NWBC process");
                    // The path comes from CommandLine.SapShortcut, not _sapShortcut, and is
                    // wrapped in quotes without escaping.
                    OpenSelectionWindow("/shortcut=\"" + CommandLine.SapShortcut.Path + "\"", Type);
                }
                
                DesktopAgent.Close();
            }
        }
    }
}
