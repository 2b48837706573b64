/*
 * Loads the trace level, starts logging, then looks for the first argument that begins with
 * sap-nwbc: in any letter case. From that argument it takes a logon password and a proxy password
 * and stores each on Log as a secure string. It then hands the full argument array to the
 * UrlHandler singleton, which parses the command line again on its own.
 */
using System;
using NWBC_UH = com.sap.nw.nwbc.urlhandler.UrlHandler;
using System.Diagnostics;
using System.Threading.Tasks;
using com.sap.nw.nwbc.settings;
using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.trace;


namespace com.sap.nw.nwbc.urlhandler
{
    static class Program
    {
        #region methods

        /// <summary>
        /// Main method of the <see cref="UrlHandler"/> application
        /// </summary>
        [STAThread]
        static async Task Main()
        {
            // load trace level from settings
            LogInfrastructure.TraceLevel = await Settings.FetchExternal<TraceLevel>("LastSelectedTraceLevel", TraceLevel.Off, "");

            Log.StartLogging();

            string[] args = Environment.GetCommandLineArgs();

            // The prefixes are lower case and each arg is lower-cased or compared ignoring case,
            // so matching ignores case while values are still read from the original arg.
            string sapnwbcStart = "sap-nwbc:";
            string sapPassword = "sap-password="; // external startup using SAP NWBC URL
            string proxyAuthentication = "proxy-authentication=";
            foreach (string arg in args)
            {
                string line = "";

                //handling sapnwbc protocol with user:password@host:port
                if (arg.ToLowerInvariant().StartsWith(sapnwbcStart))
                {
                    bool passwordStarts = false;
                    // Starts just after the prefix. Characters before the first ':' are skipped,
                    // later ':' characters are dropped, and the rest is collected until ';' or
                    // '@', so sap-nwbc:user:pw@host:8000 yields pw. A break inside the switch only
                    // leaves the switch and the break after it ends the loop; continue moves on to
                    // the next character.
                    for (int i = sapnwbcStart.Length; i < arg.Length; i++)
                    {
                        char currentChar = arg[i];
                        switch (currentChar)
                        {
                            case ':':
                                passwordStarts = true;
                                continue;          // read the password character by character until a closing character
                            case ';':              // closing character
                                break;
                            case '@':              // closing character
                                break;
                            default:
                                if (passwordStarts)
                                {
                                    line += currentChar;
                                    continue;
                                }
                                continue;
                        }
                        break;
                    }

                    // this is added as an alternative if for some reason the sap-nwcbc:user:password@host:port authentication is not working 
                    if (!line.IsSet())
                    {
                        // This fallback takes the text after sap-password= up to the next '&' or
                        // the end, so ...?sap-password=abc&x=1 yields abc. The > 0 test ignores a
                        // match at position 0.
                        int lastIndex = arg.ToLowerInvariant().IndexOf(sapPassword); 
                        if (lastIndex > 0)
                        {
                            for (int i = (lastIndex + sapPassword.Length); i < (arg.Length); i++)
                            {
                                if (arg[i] == '&')
                                {
                                    break;
                                }
                                line += arg[i];
                            }
                        }
                    }

                    if (line.IsSet())
                    {
                        Log.CmdLinePassword = line.AsSecureString();     // save the password for later obfuscation
                    }

                    // The same colon rule applies after proxy-authentication=, so
                    // proxy-authentication=puser:ppw;rest yields ppw. Line is cleared first so the
                    // logon password does not carry over.
                    int index = arg.IndexOf(proxyAuthentication, StringComparison.InvariantCultureIgnoreCase);
                    if (index > 0)
                    {
                        line = "";
                        bool passwordBegins = false;
                        for (int i = (index + proxyAuthentication.Length); i < (arg.Length); i++)
                        {
                            char currentChar = arg[i];
                            switch (currentChar)
                            {
                                case ':':
                                    passwordBegins = true;
                                    continue;
                                case ';':
                                    break;
                                case '@':
                                    break;
                                default:
                                    if (passwordBegins)
                                    {
                                        line += currentChar;
                                        continue;
                                    }
                                    continue;
                            }
                            break;
                        }
                        if (line.IsSet())
                        {
                            Log.CmdLineProxyPassword = line.AsSecureString();
                        }
                    }
                    // Only the first sap-nwbc: argument is examined.
                    break;
                }
            }

            // The bool that Start returns is not used. Start parses args again through CommandLine
            // and decides between dispatching to a running desktop agent and starting a new NWBC
            // process.
            NWBC_UH.Instance.Start(args); // Start NWBC
        }

        #endregion
    }
}
