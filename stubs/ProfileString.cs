// Stand-in for the Win32 kernel32 functions GetPrivateProfileString and WritePrivateProfileString,
// which do not exist off Windows. Same signatures as the DllImport declarations they replace, and
// a real INI reader/writer with the Win32 rules: sections and keys match case-insensitively, names
// and values are trimmed, a missing file, section or key reads as the default, a value is cut to
// size - 1 characters, and a write creates the file, the section or the key as needed, and fails
// (returns 0) where the file cannot be written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

public partial class IniFile
{
    private static readonly object profileLock = new object();

    private static long WritePrivateProfileString(string section, string key, string val, string filePath)
    {
        lock (profileLock)
        {
            List<string> lines = File.Exists(filePath) ? new List<string>(File.ReadAllLines(filePath)) : new List<string>();
            int start = FindSection(lines, section);
            if (start < 0)
            {
                lines.Add("[" + section + "]");
                start = lines.Count - 1;
            }
            int end = start + 1;
            while (end < lines.Count && !lines[end].TrimStart().StartsWith("[")) end++;
            string entry = key.Trim() + "=" + val;
            int found = FindKey(lines, start + 1, end, key);
            if (found >= 0) lines[found] = entry;
            else
            {
                int insert = end;
                while (insert > start + 1 && lines[insert - 1].Trim().Length == 0) insert--;
                lines.Insert(insert, entry);
            }
            try
            {
                File.WriteAllLines(filePath, lines.ToArray());
            }
            catch (IOException)
            {
                return 0;   // as Win32 reports a folder it cannot write to (ERROR_PATH_NOT_FOUND)
            }
            catch (UnauthorizedAccessException)
            {
                return 0;
            }
            return 1;
        }
    }

    private static int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath)
    {
        string value = def ?? "";
        lock (profileLock)
        {
            if (File.Exists(filePath))
            {
                string[] all = File.ReadAllLines(filePath);
                List<string> lines = new List<string>(all);
                int start = FindSection(lines, section);
                if (start >= 0)
                {
                    int end = start + 1;
                    while (end < lines.Count && !lines[end].TrimStart().StartsWith("[")) end++;
                    int found = FindKey(lines, start + 1, end, key);
                    if (found >= 0) value = lines[found].Substring(lines[found].IndexOf('=') + 1).Trim();
                }
            }
        }
        if (value.Length > size - 1) value = value.Substring(0, size - 1);
        retVal.Length = 0;
        retVal.Append(value);
        return value.Length;
    }

    private static int FindSection(List<string> lines, string section)
    {
        for (int i = 0; i < lines.Count; i++)
        {
            string line = lines[i].Trim();
            if (line.StartsWith("[") && line.EndsWith("]")
                && string.Equals(line.Substring(1, line.Length - 2).Trim(), section.Trim(), StringComparison.OrdinalIgnoreCase))
                return i;
        }
        return -1;
    }

    private static int FindKey(List<string> lines, int from, int to, string key)
    {
        for (int i = from; i < to; i++)
        {
            int eq = lines[i].IndexOf('=');
            if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key.Trim(), StringComparison.OrdinalIgnoreCase))
                return i;
        }
        return -1;
    }
}
