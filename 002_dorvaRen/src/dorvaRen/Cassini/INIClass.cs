using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace dorvaRen.Cassini
{
    /// <summary>
    /// Reads and writes a plain .ini file ("[section]" lines, then "key=value" lines) in managed code.
    /// Section and key names are matched without regard to case, as the Windows profile functions do,
    /// and written exactly as given, spaces included. A missing file, section or key reads as "".
    /// </summary>
    class INIClass
    {
        private readonly string path;

        public INIClass(string INIPath)
        {
            // Callers build the path with '\'; on systems whose separator is '/' it is turned into one.
            path = Path.DirectorySeparatorChar == '\\' ? INIPath : INIPath.Replace('\\', Path.DirectorySeparatorChar);
        }

        public void IniWriteValue(string Section, string Key, string Value)
        {
            List<string> lines = ReadLines();
            int start = FindSection(lines, Section);
            if (start < 0)
            {
                lines.Add("[" + Section + "]");
                lines.Add(Key + "=" + Value);
            }
            else
            {
                int end = start + 1;
                int at = -1;
                for (; end < lines.Count && !IsSection(lines[end]); end++)
                {
                    if (at < 0 && KeyOf(lines[end]) != null && string.Equals(KeyOf(lines[end]), Key.Trim(), StringComparison.OrdinalIgnoreCase))
                        at = end;
                }
                if (at >= 0)
                    lines[at] = Key + "=" + Value;
                else
                {
                    // New keys go after the section's last non-blank line.
                    while (end > start + 1 && lines[end - 1].Trim().Length == 0) end--;
                    lines.Insert(end, Key + "=" + Value);
                }
            }
            File.WriteAllLines(path, lines.ToArray(), new UTF8Encoding(false));
        }

        public string IniReadValue(string Section, string Key)
        {
            List<string> lines = ReadLines();
            int start = FindSection(lines, Section);
            if (start < 0) return string.Empty;
            for (int i = start + 1; i < lines.Count && !IsSection(lines[i]); i++)
            {
                string k = KeyOf(lines[i]);
                if (k != null && string.Equals(k, Key.Trim(), StringComparison.OrdinalIgnoreCase))
                    return lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
            }
            return string.Empty;
        }

        private List<string> ReadLines()
        {
            return File.Exists(path) ? new List<string>(File.ReadAllLines(path, Encoding.UTF8)) : new List<string>();
        }

        private static bool IsSection(string line)
        {
            string t = line.Trim();
            return t.StartsWith("[") && t.EndsWith("]");
        }

        private static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string t = lines[i].Trim();
                if (IsSection(t) && string.Equals(t.Substring(1, t.Length - 2).Trim(), section.Trim(), StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        // The key of a "key=value" line, or null for blank lines and ';' comments.
        private static string KeyOf(string line)
        {
            string t = line.TrimStart();
            if (t.StartsWith(";") || t.StartsWith("#")) return null;
            int eq = line.IndexOf('=');
            return eq < 0 ? null : line.Substring(0, eq).Trim();
        }
    }
}
