/*
 * Reads and writes key=value lines under [section] headers of an ini file in the system's default
 * ANSI code page, matching section and key names case-insensitively. Both public methods locate
 * the section with FindSection, then use FindKey to search only the lines up to the next header. A
 * write rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SynAndDBTransfer.Common
{
    /// <summary>
    /// 读写ini文件：[节名]下的 键=值 行
    /// </summary>
    public class IniFiles
    {
        /// <summary>
        /// 读取值，文件、节或键不存在时返回defaultValue
        /// </summary>
        public static string INIGetStringValue(string file, string section, string key, string defaultValue)
        {
            if (!File.Exists(file))
            {
                return defaultValue;
            }
            string[] lines = File.ReadAllLines(file, Encoding.Default);
            int index = FindKey(lines, FindSection(lines, section), key);
            if (index < 0)
            {
                return defaultValue;
            }
            // Everything after the first '=' is the value, trimmed: "Port = 9090" yields "9090",
            // and a value may itself contain '='.
            return lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// 写入值，节或键不存在时添加
        /// </summary>
        public static void INIWriteValue(string file, string section, string key, string value)
        {
            List<string> lines = new List<string>();
            if (File.Exists(file))
            {
                lines.AddRange(File.ReadAllLines(file, Encoding.Default));
            }
            int start = FindSection(lines.ToArray(), section);
            if (start < 0)
            {
                // An unknown section is appended at the end of the file together with the key.
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                int index = FindKey(lines.ToArray(), start, key);
                if (index >= 0)
                {
                    // The whole line is replaced, so any spacing around '=' in the old line is not
                    // kept.
                    lines[index] = key + "=" + value;
                }
                else
                {
                    // Scans to the next header or the end of the file, so the new key lands as the
                    // last line of its section.
                    int end = start + 1;
                    while (end < lines.Count && !lines[end].Trim().StartsWith("["))
                    {
                        end++;
                    }
                    lines.Insert(end, key + "=" + value);
                }
            }
            File.WriteAllLines(file, lines.ToArray(), Encoding.Default);
        }

        private static int FindSection(string[] lines, string section)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                if (string.Equals(lines[i].Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        private static int FindKey(string[] lines, int start, string key)
        {
            if (start < 0)
            {
                return -1;
            }
            for (int i = start + 1; i < lines.Length && !lines[i].Trim().StartsWith("["); i++)
            {
                int eq = lines[i].IndexOf('=');
                // The check eq > 0 skips lines without '=' and lines starting with '='; the first
                // matching key in the section wins.
                if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
