/*
 * Holds one shared parse of the command line: the sap-nwbc: URL and the /shortcut= path. The
 * single instance parses Environment.GetCommandLineArgs in its constructor. Init can be called
 * again with another array, and each run overwrites the fields it matches. The static SapNwbcUrl
 * and SapShortcut properties return null when nothing usable was found, and UrlHandler.Start
 * relies on this to pick the startup type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.sap.nw.nwbc.remoting.implementation;
using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.trace;

namespace com.sap.nw.nwbc.urlhandler.Util
{
    /// <summary>
    /// This class reads the arguments from command line.
    /// </summary>
    public class CommandLine
    {
        #region constants

        // see also clsStartupServices_320::sShortcutArgPrefix
        internal const string SAPSHORTCUT_ARG = "/shortcut=";

        // see also clsSapExtStartupApplication_320::sSapNwbcArgPrefix
        private const string SAPNWBC_ARG = "sap-nwbc:";

        internal const string ATTACH_OPTION = "/attach";

        #endregion


        #region singleton
        
        internal static readonly CommandLine INSTANCE = new CommandLine();

        #endregion

        #region constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        private CommandLine()
        {
            string[] args = Environment.GetCommandLineArgs();

            using (new Footprint(null, "args=", args))
            {
                Init(args);
            }
        }

        #endregion
        #region internal methods

        /// <summary>
        /// Each argument is tested against both prefixes without regard to case. If parsing one
        /// argument throws, the exception is logged and the loop goes on with the next.
        /// </summary>
        internal void Init(string[] args)
        {
            foreach (string arg in args)
            {
                string complete_arg;

                try
                {
                    complete_arg = arg.ToLowerInvariant();

                    if (complete_arg.StartsWith(SAPNWBC_ARG))
                    {
                        _sapNwbcUrl = new SapNwbcUrl(arg); // do NOT toLowerCase, this it is an URL
                    }

                    if (ParseArgument(arg, SAPSHORTCUT_ARG, ref _shortcutPath) && _shortcutPath.IsSet())
                    {
                        if (ParseShortcut(args, arg, SAPSHORTCUT_ARG, ref _shortcutPath))
                        {
                            _sapShortcut = new SapShortcut(_shortcutPath);
                            // The loop stops once a shortcut is built, so a sap-nwbc: argument
                            // that comes after it is never read.
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.LogException(ex, "Failed to parse command-line argument: " + arg);
                }
            }
        }

        /// <summary>
        /// Combining the shortcut argument again. This is needed because we got a non quoted spaced path.
        /// </summary>
        /// <param name="args">Command-Line so spaces are include</param>
        /// <param name="arg">A single argument id</param>
        /// <param name="sapshortcutArg">The shortcut prefix</param>
        /// <param name="sapshortcut">The to-be calculated quoted shorcut path</param>
        private static bool ParseShortcut(IEnumerable<string> args, string arg, string sapshortcutArg, ref string sapshortcut)
        {
            // Rejoins a path that was split at spaces by appending every argument after the
            // matching one, each with a single space. For the args /shortcut=C:\My and Files\a.sap
            // the result is C:\My Files\a.sap. Returns true whenever arg is found in args.
            var findPath = false;

            foreach (string sargs in args)
            {
                if (findPath)
                {
                    sapshortcut = sapshortcut + " " + sargs;
                }

                if (sargs == arg && sargs.ToLowerInvariant().StartsWith(sapshortcutArg))
                {
                    sapshortcut = arg.Substring(sapshortcutArg.Length);
                    findPath = true;
                }
            }

            return findPath;
        }

        private static bool ParseArgument(string arg, string identifier, ref string value)
        {
            if (arg.ToLowerInvariant().StartsWith(identifier))
            {
                // The prefix test ignores case, but the value is cut from the original arg, so the
                // path keeps its letter case.
                value = arg.Substring(identifier.Length);
                Log.Verbose("CommandLine: arg = " + arg + "; identifier = " + identifier + "; value = " + value);

                return true;
            }
            return false;
        }
        #endregion

        #region internal properties

        /// <summary>
        /// Yields null unless IsSet accepts the parsed shortcut path.
        /// </summary>
        internal static SapShortcut SapShortcut => (INSTANCE._shortcutPath.IsSet() ? INSTANCE._sapShortcut : null);

        #endregion

        #region public properties

        /// <summary>
        /// Get the SAP NWBC Url
        /// </summary>
        public static SapNwbcUrl SapNwbcUrl
        {
            get
            {
                // A URL whose CompleteUrl is not set counts as absent, so the getter returns null.
                SapNwbcUrl result = INSTANCE._sapNwbcUrl;
                bool isValidProtocol = result.CompleteUrl.IsSet();

                return isValidProtocol ? result : null;
            }
            set
            {
                INSTANCE._sapNwbcUrl = value;
            }
        }
        #endregion
        #region private fields

        private string _shortcutPath;

        /// <summary>
        /// Field initializers run before the constructor calls Init, so when no argument matched
        /// the getters find an empty SapNwbcUrl and SapShortcut rather than null.
        /// </summary>
        private SapNwbcUrl _sapNwbcUrl = new SapNwbcUrl();
        private SapShortcut _sapShortcut = new SapShortcut();

        #endregion
    }

}
