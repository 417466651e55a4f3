/*
 * Reads and writes a [section]/key=value file, rereading the whole file on every call and
 * rewriting it whole on each write, so nothing is cached between calls. ReadValue and Write both
 * locate a key through FindKey, which tracks the current section while scanning. Write replaces
 * the found line, inserts under an existing header, or appends a new section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RalbeNia
{
    /// <summary>
    /// Reads and writes [section] / key=value files. Names are compared without regard to case.
    /// </summary>
    public class IniHelper
    {
        private readonly string _path;

        public IniHelper(string path)
        {
            _path = path;
        }

        /// <summary>
        /// The value of key in section, or "" when the file, the section or the key is absent.
        /// </summary>
        public string ReadValue(string section, string key)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, section, key);
            // Takes everything after the first '=', trimmed: "Port = COM3" gives "COM3", "a=b=c"
            // gives "b=c".
            return index < 0 ? "" : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Sets key in section, adding the section or the key when absent.
        /// </summary>
        public void Write(string section, string key, string value)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, section, key);
            if (index >= 0)
            {
                // The rewritten line drops any original indentation and spacing around '='.
                lines[index] = key + "=" + value;
            }
            else
            {
                int sectionAt = lines.FindIndex(l => IsSection(l, section));
                if (sectionAt < 0)
                {
                    lines.Add("[" + section + "]");
                    lines.Add(key + "=" + value);
                }
                else
                {
                    // A new key goes directly under the header, ahead of the section's existing
                    // keys.
                    lines.Insert(sectionAt + 1, key + "=" + value);
                }
            }
            File.WriteAllLines(_path, lines);
        }

        private List<string> ReadLines()
        {
            return File.Exists(_path) ? File.ReadAllLines(_path).ToList() : new List<string>();
        }

        private static bool IsSection(string line, string section)
        {
            return string.Equals(line.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase);
        }

        private static int FindKey(List<string> lines, string section, string key)
        {
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                // Any line starting with '[' switches sections; keys before the first header never
                // match.
                if (line.StartsWith("["))
                {
                    inSection = IsSection(line, section);
                }
                else if (inSection && line.Contains("=")
                    && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    // Only the first matching key counts; later duplicates are ignored.
                    return i;
                }
            }
            return -1;
        }
    }
}
