/*
 * Decides whether an external startup URL goes to an already running client or to a new process.
 * Start asks the desktop agent for the number of running instances, then for a configured
 * connection that matches the complete URL, then whether an open connection has the same
 * attributes. Only when all three succeed is the URL forwarded to that window handle; otherwise
 * the URL is quoted and passed to OpenSelectionWindow. The agent pipe is closed afterwards in both
 * cases.
 */
using System;
using System.Text;
using com.sap.nw.nwbc.remoting.implementation;
using com.sap.nw.nwbc.util.trace;

namespace com.sap.nw.nwbc.urlhandler.Implementation
{
    public class ExternalUrlHandler : BaseHandler
    {
        private readonly SapNwbcUrl _sapNwbcUrl;

        public ExternalUrlHandler(SapNwbcUrl sapNwbcUrl)
        {
            _sapNwbcUrl = sapNwbcUrl;
            Type = HandlerType.ExternalUrl;
        }

        public override void Start()
        {
            using (new Footprint())
            {
                // Check, if there is a running NWBC process
                int nwbcInstanceCount = DesktopAgent.GetNwbcInstanceCount();
                Log.Verbose("Get instance count of running NWBCs => " + nwbcInstanceCount);

                // Stays true unless a matching running window is found, so every failed or skipped
                // check ends in a new process.
                bool startNewInstance = true;

                Log.Verbose("Connection data for SAP NWBC URL: " + _sapNwbcUrl.LoginUrl + "; " + _sapNwbcUrl.AbapClient + "; " + _sapNwbcUrl.User + "; " + _sapNwbcUrl.Language);

                IntPtr runningWndHandle = IntPtr.Zero;

                if (nwbcInstanceCount > 0)
                {
                    string serviceId = null, systemId = null, name = null;
                    // Returns false with the ids left null when the agent is inactive or its
                    // answer cannot be parsed.
                    bool existsConfiguredConnection = DesktopAgent.GetConnectionByUrl(_sapNwbcUrl.CompleteUrl, ref serviceId, ref systemId, ref name);

                    // The && skips the second pipe round trip when no configured connection
                    // matched.
                    if (existsConfiguredConnection && DesktopAgent.CheckSameConnection(serviceId, systemId, name, 
                        _sapNwbcUrl.LoginUrl, _sapNwbcUrl.ConnectionType.ToString(), _sapNwbcUrl.AbapClient, 
                        _sapNwbcUrl.User, _sapNwbcUrl.Language, ref runningWndHandle))
                    {
                        startNewInstance = false;
                        Log.Verbose("The external startup URL will be opened in a new tab of NWBC with the window handle " + runningWndHandle.ToString());
                        DesktopAgent.HandleShortcut(runningWndHandle, _sapNwbcUrl.CompleteUrl, ArgumentType.Url);
                    }
                }

                if (startNewInstance)
                {
                    Log.Verbose("No suitable NWBC process found (or desktop agent inactive). Open external startup URL in a new NWBC process");
                    OpenSelectionWindow(QuoteArgument(_sapNwbcUrl.CompleteUrl), Type);
                }
                DesktopAgent.Close();
            }
        }

        /// <summary>
        /// Wraps the value in double quotes for Windows command-line parsing. Backslashes are only
        /// counted until the next character is known: before a quote they are doubled plus one so
        /// the quote stays literal, and before any other character they are kept as is. For
        /// example, a\"b becomes "a\\\"b". A null value gives "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? String.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled so they cannot escape the closing quote; C:\dir\
            // becomes "C:\dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
