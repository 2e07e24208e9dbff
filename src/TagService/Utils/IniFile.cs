using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TagService.Utils
{
    /// <summary>
    /// INI-файл настроек. Section and key names compare case-insensitively, as in Windows INI
    /// files; everything not written is kept as it was.
    /// </summary>
    public class IniFile
    {
        private readonly string _path;

        public IniFile(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Returns the key's value in the section, or defaultValue when either is missing.
        /// </summary>
        public string Read(string key, string section, string defaultValue)
        {
            var lines = ReadLines();
            var index = FindKey(lines, key, section);
            return index < 0 ? defaultValue : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Sets the key in the section, adding the file, section or key when missing.
        /// </summary>
        public void Write(string key, string value, string section)
        {
            var lines = ReadLines();
            var index = FindKey(lines, key, section);
            if (index >= 0)
            {
                lines[index] = key + "=" + value;
            }
            else
            {
                var sectionIndex = lines.FindIndex(l => IsSection(l, section));
                if (sectionIndex < 0)
                {
                    lines.Add("[" + section + "]");
                    lines.Add(key + "=" + value);
                }
                else
                {
                    lines.Insert(SectionEnd(lines, sectionIndex), key + "=" + value);
                }
            }
            File.WriteAllLines(_path, lines, Encoding.UTF8);
        }

        private List<string> ReadLines()
        {
            return File.Exists(_path) ? new List<string>(File.ReadAllLines(_path, Encoding.UTF8)) : new List<string>();
        }

        private static bool IsSection(string line, string section)
        {
            return string.Equals(line.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Index of the line after the section's last line.
        /// </summary>
        private static int SectionEnd(List<string> lines, int sectionIndex)
        {
            var end = sectionIndex + 1;
            while (end < lines.Count && !lines[end].TrimStart().StartsWith("["))
                end++;
            return end;
        }

        private static int FindKey(List<string> lines, string key, string section)
        {
            var sectionIndex = lines.FindIndex(l => IsSection(l, section));
            if (sectionIndex < 0)
                return -1;

            var end = SectionEnd(lines, sectionIndex);
            for (var i = sectionIndex + 1; i < end; i++)
            {
                var eq = lines[i].IndexOf('=');
                if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
