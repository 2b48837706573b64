// Stand-in for the maker's settings and configuration libraries, which can't be had here: only the
// members that the URL handler calls. Both read the current user's registry key
// Software\NwbcUrlHandler.
using System;
using System.Threading.Tasks;
using Microsoft.Win32;
using com.sap.nw.nwbc.util.config;

namespace com.sap.nw.nwbc.settings
{
    /// <summary>
    /// Settings of the program.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The value <paramref name="name"/> of the settings key or of its sub key
        /// <paramref name="subKey"/>; <paramref name="defaultValue"/> where it is missing or does
        /// not convert.
        /// </summary>
        public static Task<T> FetchExternal<T>(string name, T defaultValue, string subKey)
        {
            return Task.FromResult(ConfigManager.Read(name, defaultValue, subKey));
        }
    }
}

namespace com.sap.nw.nwbc.util.config
{
    /// <summary>
    /// Entries of the configuration.
    /// </summary>
    public enum ConfigEntry
    {
        Workspace
    }

    /// <summary>
    /// Reads the configuration.
    /// </summary>
    public class ConfigManager
    {
        internal const string Key = @"Software\NwbcUrlHandler";

        public static ConfigManager Instance { get; } = new ConfigManager();

        /// <summary>
        /// The value named after <paramref name="entry"/>, or default(T).
        /// </summary>
        public T ReadValue<T>(ConfigEntry entry)
        {
            return Read(entry.ToString(), default(T), "");
        }

        internal static T Read<T>(string name, T defaultValue, string subKey)
        {
            using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subKey.IsSet() ? Key + @"\" + subKey : Key))
            {
                object value = key?.GetValue(name);
                if (value == null)
                {
                    return defaultValue;
                }
                try
                {
                    return typeof(T).IsEnum
                        ? (T)Enum.Parse(typeof(T), value.ToString(), true)
                        : (T)Convert.ChangeType(value, typeof(T));
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
        }
    }

    /// <summary>
    /// Reads keys below a registry root.
    /// </summary>
    public class Registry
    {
        private readonly RegistryKey _root;

        public Registry(RegistryKey root, bool readOnly, string prefix)
        {
            _root = root;
        }

        /// <summary>
        /// Names of the sub keys of <paramref name="path"/>; none when it is missing.
        /// </summary>
        public string[] GetSubfolderNames(string path)
        {
            using (RegistryKey key = _root.OpenSubKey(path))
            {
                return key?.GetSubKeyNames() ?? new string[0];
            }
        }

        /// <summary>
        /// The text <paramref name="name"/> of the key <paramref name="path"/>, or null.
        /// </summary>
        public string GetString(string path, string name)
        {
            using (RegistryKey key = _root.OpenSubKey(path))
            {
                return key?.GetValue(name) as string;
            }
        }
    }
}
