using System;
using System.Collections.Generic;
using com.sap.nw.nwbc.remoting.implementation;
using com.sap.nw.nwbc.translation.api;
using com.sap.nw.nwbc.util;
using com.sap.nw.nwbc.util.config;
using com.sap.nw.nwbc.util.info;
using com.sap.nw.nwbc.util.trace;

namespace com.sap.nw.nwbc.urlhandler.Util
{
    /// <summary>
    /// Installed NWBC client.
    /// </summary>
    public class InstalledClient
    {
        #region public fields


        /// <summary>
        /// Version of client like 4.0.4
        /// </summary>
        public readonly string Version;

        /// <summary>
        /// Installation folder of client.
        /// </summary>
        public readonly string InstallationFolder;

        #endregion


        #region constructor


        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="version">Version of client</param>
        /// <param name="installationFolder">Installation folder of client</param>
        public InstalledClient(string version, string installationFolder)
        {
            Version = version;
            InstallationFolder = installationFolder;
        }

        #endregion


        #region properties


        /// <summary>
        /// Version number (eg. "4.0.4" get 4)
        /// </summary>
        public int VersionNumber
        {
            get
            {
                int result = 0;
                // Takes the digits before the first dot: "4.0.4" gives 4. A version with no dot,
                // such as "DEV", or with a leading dot gives 0. Non-numeric text is logged and
                // also gives 0.
                int index = Version.IndexOf(".", StringComparison.Ordinal);
                if (index > 0)
                {
                    try
                    {
                        string value = Version.Substring(0, index);
                        result = Convert.ToInt32(value);
                    }
                    catch (Exception e)
                    {
                        Log.LogException(e, "Something is wrong with this installed version nummber => " + Version);
                    }
                }
                return result;
            }
        }


        #endregion


        #region methods

        /// <summary>
        /// Read all installed clients from registry
        /// </summary>
        /// <returns>List of installed clients</returns>
        public static List<InstalledClient> GetInstalledClients(StartupType type)
        {
            var result = new List<InstalledClient>();

            // On 64 bit systems 32 bit applications are stored in subtree 'WOW6432Node'.
            var registry = new Registry(Microsoft.Win32.Registry.LocalMachine, true, null);

            // Each subkey is one installation. It is kept only if both nwbc_version and SAPDestDir
            // are non-empty.
            string[] keys = registry.GetSubfolderNames(@"Software\WOW6432Node\SAP\SAP Shared");

            foreach (string key in keys)
            {
                // ignore *:VERSION_NWBC as the requested string is nwbc_version
                string version = registry.GetString(System.IO.Path.Combine(@"Software\WOW6432Node\SAP\SAP Shared", key), "nwbc_version");
                string path = registry.GetString(System.IO.Path.Combine(@"Software\WOW6432Node\SAP\SAP Shared", key), "SAPDestDir");

                if (!string.IsNullOrEmpty(version) && !string.IsNullOrEmpty(path))
                {
                    var client = new InstalledClient(version.Trim(), path.Trim());

                    // only for url startup
                    if (type == StartupType.ExternalUrl)
                    {
                        // URL startup accepts every version.
                        result.Add(client);
                    }

                    // only for shortcut startup
                    if (type == StartupType.SapShortcut && client.VersionNumber >= 5) // shortcut only supported for version 5 and higher
                    {
                        // Shortcut startup accepts only major version 5 and above.
                        result.Add(client);
                    }
                }
            }

            // Consider NWBC workspace
            string nwbcWorkspace = ConfigManager.Instance.ReadValue<string>(ConfigEntry.Workspace);
            if (nwbcWorkspace.IsSet())
            {
                // The workspace entry is added for both startup types and counts toward the "more
                // than one" check. Its version "DEV" gives 0, so it shows under the older product
                // name.
                result.Add(new InstalledClient(@"DEV", nwbcWorkspace));
            }

            return result;
        }


        #endregion
    }
}
