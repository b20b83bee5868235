using System;
using System.Collections.Generic;
using System.IO;

namespace MFGeoViewer
{
    /// <summary>
    /// Reads an ini file as Windows does: "[Section]" lines open a section, "Key=Value" lines fill
    /// it, and sections and keys are matched ignoring case; the first of two equal keys counts.
    /// Lines starting with ';' that hold a '=' stay in their section, keys and all, so callers can
    /// see commented-out entries. A missing file gives an empty parser.
    /// </summary>
    public class IniParser
    {
        private readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public IniParser(string path)
        {
            if (!File.Exists(path)) return;
            Dictionary<string, string> section = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!sections.TryGetValue(name, out section))
                        sections[name] = section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    continue;
                }
                int pos = line.IndexOf('=');
                if (section == null || pos <= 0) continue;
                string key = line.Substring(0, pos).Trim();
                if (!section.ContainsKey(key)) section[key] = line.Substring(pos + 1).Trim();
            }
        }

        /// <summary>The value of key in section, or null.</summary>
        public string GetValue(string section, string key)
        {
            Dictionary<string, string> entries;
            string value;
            if (sections.TryGetValue(section, out entries) && entries.TryGetValue(key, out value)) return value;
            return null;
        }

        /// <summary>The section's entries in file order, or null when there is no such section.</summary>
        public Dictionary<string, string> GetSection(string section)
        {
            Dictionary<string, string> entries;
            return sections.TryGetValue(section, out entries) ? entries : null;
        }
    }
}
