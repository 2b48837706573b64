/*
 * Each test gets fresh client entries under the local-machine key SAP Shared, because xUnit builds
 * a new instance per test and calls Dispose after it. The tests read them back through
 * InstalledClient.GetInstalledClients, keep only entries in the test folder, and compare sorted
 * "version folder" strings with the expected lists. Dispose deletes every subkey whose name starts
 * with "nwbc-test-".
 */
using System;
using System.Linq;
using com.sap.nw.nwbc.remoting.implementation;
using com.sap.nw.nwbc.urlhandler.Util;
using Microsoft.Win32;
using Xunit;

namespace com.sap.nw.nwbc.urlhandler.Tests
{
    public class InstalledClientTests : IDisposable
    {
        private const string SharedKey = @"Software\WOW6432Node\SAP\SAP Shared";
        private const string Folder = "/nwbc-test/";

        public InstalledClientTests()
        {
            Install("nwbc-test-4", "4.0.4", Folder + "4");
            // The version is padded with spaces, yet both tests expect "7.70", so the value must
            // come back trimmed.
            Install("nwbc-test-7", " 7.70 ", Folder + "7");
            // The entry without a version and the one without a folder appear in neither expected
            // list.
            Install("nwbc-test-no-version", null, Folder + "no-version");
            Install("nwbc-test-no-folder", "8.0", null);
        }

        public void Dispose()
        {
            using (RegistryKey shared = Registry.LocalMachine.CreateSubKey(SharedKey))
            {
                foreach (string name in shared.GetSubKeyNames().Where(n => n.StartsWith("nwbc-test-")))
                {
                    shared.DeleteSubKeyTree(name);
                }
            }
        }

        [Fact]
        public void UrlStartupListsEveryVersionShortcutStartupOnlyFiveAndAbove()
        {
            Assert.Equal(new[] { "4.0.4 /nwbc-test/4", "7.70 /nwbc-test/7" }, Found(StartupType.ExternalUrl));
            // With shortcut startup, 4.0.4 is expected to be left out and 7.70 kept.
            Assert.Equal(new[] { "7.70 /nwbc-test/7" }, Found(StartupType.SapShortcut));
        }

        [Fact]
        public void WorkspaceSettingAddsTheDevEntry()
        {
            // UserSetting writes Workspace under the current user's Software\NwbcUrlHandler, where
            // ConfigManager.ReadValue(ConfigEntry.Workspace) looks, and removes it on Dispose.
            // Ordinally "DEV" sorts after "7.70", since 'D' is above '7'.
            using (new UserSetting("Workspace", Folder + "workspace"))
            {
                Assert.Equal(new[] { "7.70 /nwbc-test/7", "DEV /nwbc-test/workspace" }, Found(StartupType.SapShortcut));
            }
        }

        private static string[] Found(StartupType type)
        {
            // Filtering on the test folder keeps clients really installed on the machine out of
            // the comparison, and ordinal ordering makes the expected arrays fixed.
            return InstalledClient.GetInstalledClients(type)
                .Where(c => c.InstallationFolder.StartsWith(Folder))
                .Select(c => c.Version + " " + c.InstallationFolder)
                .OrderBy(s => s, StringComparer.Ordinal)
                .ToArray();
        }

        private static void Install(string name, string version, string folder)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SharedKey + @"\" + name))
            {
                if (version != null) key.SetValue("nwbc_version", version);
                if (folder != null) key.SetValue("SAPDestDir", folder);
            }
        }
    }
}
