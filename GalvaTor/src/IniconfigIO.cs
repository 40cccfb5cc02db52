/*
 * Reads and writes single key=value entries of an INI-style text file by scanning its lines. Read
 * follows the latest [section] header and returns the trimmed text after the first '=' of the
 * first matching key line, while Write updates that key in place or inserts it and then rewrites
 * the whole file. Both match keys through IsKey, exactly and case-sensitively, on the trimmed text
 * before the first '='.
 */
using System.Collections.Generic;
using System.IO;

namespace GalvaTor
{
    /// <summary>
    /// INI配置文件读写（[section] 与 key=value）
    /// </summary>
    public class IniconfigIO
    {
        public static string Read(string section, string key, string file)
        {
            try
            {
                string current = null;
                foreach (string line in File.ReadAllLines(file))
                {
                    string text = line.Trim();
                    if (text.StartsWith("[") && text.EndsWith("]"))
                    {
                        current = text.Substring(1, text.Length - 2).Trim();
                    }
                    else if (current == section && IsKey(text, key))
                    {
                        return text.Substring(text.IndexOf('=') + 1).Trim();
                    }
                }
            }
            catch { }
            // A missing file, section or key and any read error all end here, so an empty value
            // cannot be told from an absent one.
            return "";
        }

        public static bool Write(string section, string key, string value, string file)
        {
            try
            {
                List<string> lines = File.Exists(file) ? new List<string>(File.ReadAllLines(file)) : new List<string>();
                int at = lines.FindIndex(line => line.Trim() == "[" + section + "]");
                if (at < 0)
                {
                    lines.Add("[" + section + "]");
                    lines.Add(key + "=" + value);
                }
                else
                {
                    int i = at + 1;
                    // Stops at the next line starting with '[', so a new key lands at the end of
                    // its section: for lines [a], x=1, [b] and key y, i stops at 2 and y is
                    // inserted before [b].
                    while (i < lines.Count && !lines[i].Trim().StartsWith("[") && !IsKey(lines[i].Trim(), key))
                        i++;
                    if (i < lines.Count && IsKey(lines[i].Trim(), key))
                        lines[i] = key + "=" + value;
                    else
                        lines.Insert(i, key + "=" + value);
                }
                File.WriteAllLines(file, lines);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool IsKey(string line, string key)
        {
            int eq = line.IndexOf('=');
            return eq > 0 && line.Substring(0, eq).Trim() == key;
        }
    }
}
