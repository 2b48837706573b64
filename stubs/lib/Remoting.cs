// Stand-in for the maker's remoting library, which can't be had here: only the members that the URL
// handler calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace com.sap.nw.nwbc.remoting.implementation
{
    /// <summary>
    /// How the client is started.
    /// </summary>
    public enum StartupType
    {
        ExternalUrl,
        SapShortcut
    }

    /// <summary>
    /// A startup URL: the prefix "sap-nwbc:", then the address and its query.
    /// </summary>
    public class SapNwbcUrl
    {
        private const string Prefix = "sap-nwbc:";

        public SapNwbcUrl()
        {
        }

        public SapNwbcUrl(string url)
        {
            CompleteUrl = url;
            string[] parts = url.Substring(Prefix.Length).Split(new[] { '?' }, 2);
            LoginUrl = parts[0];
            foreach (string parameter in (parts.Length > 1 ? parts[1] : "").Split('&'))
            {
                string[] pair = parameter.Split(new[] { '=' }, 2);
                string value = pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "";
                switch (pair[0].ToLowerInvariant())
                {
                    case "sap-client":
                        AbapClient = value;
                        break;
                    case "sap-user":
                        User = value;
                        break;
                    case "sap-language":
                        Language = value;
                        break;
                }
            }
        }

        public string CompleteUrl { get; }
        public string LoginUrl { get; }
        public string AbapClient { get; }
        public string User { get; }
        public string Language { get; }
    }

    /// <summary>
    /// A shortcut file: INI text with the sections [System] and [User].
    /// </summary>
    public class SapShortcut
    {
        public SapShortcut()
        {
        }

        /// <summary>
        /// Reads the file; throws when it can't be read.
        /// </summary>
        public SapShortcut(string path)
        {
            Path = path;
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string section = "";
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (line.Contains("="))
                {
                    string[] pair = line.Split(new[] { '=' }, 2);
                    values[section + "/" + pair[0].Trim()] = pair[1].Trim();
                }
            }
            values.TryGetValue("System/Name", out string systemId);
            values.TryGetValue("System/Description", out string description);
            values.TryGetValue("System/Client", out string client);
            values.TryGetValue("User/Name", out string user);
            values.TryGetValue("User/Language", out string language);
            SystemId = systemId;
            Description = description;
            Client = client;
            User = user;
            Language = language;
        }

        public string Path { get; }
        public string SystemId { get; }
        public string Description { get; }
        public string Client { get; }
        public string User { get; }
        public string Language { get; }
    }
}

namespace com.sap.nw.nwbc.model.runtime
{
    /// <summary>
    /// A data source of the client; only its type is used here.
    /// </summary>
    public class DataSource
    {
    }
}
