using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace _FileUtils12d
{
    /// <summary>
    /// Reads and writes "key=value" lines under "[section]" headings. Section and key names are
    /// compared without regard to case. The file is kept in the system's ANSI code page.
    /// </summary>
    public static class IniFile
    {
        public static string GetIniFileString(string file, string section, string key, string default_value)
        {
            if (!File.Exists(file))
                return default_value;
            string[] lines = File.ReadAllLines(file, Encoding.Default);
            int end;
            int index = find_key(lines, section, key, out end);
            if (index < 0)
                return default_value;
            return lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Sets the key in its section, adding the section or key when missing. Every other line
        /// stays as it was, and the file is created when missing.
        /// </summary>
        public static bool PutIniFileString(string file, string section, string key, string value)
        {
            List<string> lines = new List<string>(File.Exists(file) ? File.ReadAllLines(file, Encoding.Default) : new string[0]);
            int end;
            int index = find_key(lines, section, key, out end);
            string line = key + "=" + value;
            if (index >= 0)
                lines[index] = line;
            else if (end >= 0)
                lines.Insert(end, line);
            else
            {
                lines.Add("[" + section + "]");
                lines.Add(line);
            }
            File.WriteAllLines(file, lines, Encoding.Default);
            return true;
        }

        /// <summary>
        /// Returns the line of the key in the section, or -1. end is the index just after the
        /// section's last line that is not blank, or -1 when the section is missing.
        /// </summary>
        private static int find_key(IList<string> lines, string section, string key, out int end)
        {
            end = -1;
            bool in_section = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    if (in_section)
                        break;
                    in_section = String.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (in_section)
                        end = i + 1;
                }
                else if (in_section && line.Length > 0)
                {
                    end = i + 1;
                    int equals = line.IndexOf('=');
                    if (equals > 0 && String.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        return i;
                }
            }
            return -1;
        }
    }
}
