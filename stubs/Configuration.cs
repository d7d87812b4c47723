// Stand-in for the host platform's configuration: it reads host.ini beside the running program.
using System;
using System.Collections.Generic;
using System.IO;

namespace PowerMeasurement.Configuration
{
    /// <summary>
    /// Reads the connection settings of each storage identifier from its section of host.ini.
    /// </summary>
    public class Configurator
    {
        private readonly Dictionary<string, Dictionary<string, string>> _sections = HostIni.Read();

        public string GetConnectionString(string storageIdentifier)
        {
            return HostIni.Get(_sections, storageIdentifier, "ConnectionString");
        }

        public int GetTimeoutSeconds(string storageIdentifier)
        {
            return int.Parse(HostIni.Get(_sections, storageIdentifier, "TimeoutSeconds"));
        }
    }

    /// <summary>
    /// Reads host.ini: [section] lines, then key=value lines.
    /// </summary>
    internal static class HostIni
    {
        internal static Dictionary<string, Dictionary<string, string>> Read()
        {
            var sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            var section = new Dictionary<string, string>();
            foreach (var rawLine in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "host.ini")))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    sections[line.Substring(1, line.Length - 2)] = section;
                }
                else if (line.Contains('=') && !line.StartsWith(";"))
                {
                    var separator = line.IndexOf('=');
                    section[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }

            return sections;
        }

        /// <summary>
        /// Returns the value, or null when the section or the key is missing.
        /// </summary>
        internal static string Get(Dictionary<string, Dictionary<string, string>> sections, string section, string key)
        {
            return sections.TryGetValue(section, out var values) && values.TryGetValue(key, out var value) ? value : null;
        }
    }
}
