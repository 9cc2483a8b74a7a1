using System;
using System.Collections.Generic;
using System.IO;
using ExitGames.Client.Photon;
using Debug = Roost.Debug;

/// <summary>
/// Key/value settings files: the global settings (RWBY.txt) and files such as player.txt that fill a
/// Photon property table. One "key=value" per line; blank lines and lines starting with # or //
/// are skipped, and a line without '=' is skipped with a warning.
/// </summary>
public static class Config
{
    private const string kGlobalSettingsFile = "RWBY.txt";

    private static readonly Dictionary<string, string> s_globalSettings = new Dictionary<string, string>();

    public static void Initialize()
    {
        s_globalSettings.Clear();
        foreach (KeyValuePair<string, string> entry in Read(kGlobalSettingsFile))
        {
            s_globalSettings[entry.Key] = entry.Value;
        }
    }

    public static void ReadFile(string fileName, Hashtable table)
    {
        foreach (KeyValuePair<string, string> entry in Read(fileName))
        {
            table[entry.Key] = entry.Value;
        }
    }

    public static string Find(Hashtable table, string key, string defaultValue)
    {
        return table.ContainsKey(key) && table[key] != null ? table[key].ToString() : defaultValue;
    }

    public static void Set(Hashtable table, string key, string value)
    {
        table[key] = value;
    }

    /// <summary>
    /// The global setting's value, or null when RWBY.txt does not set it.
    /// </summary>
    public static string FindGlobal(string key)
    {
        string value;
        return s_globalSettings.TryGetValue(key, out value) ? value : null;
    }

    private static List<KeyValuePair<string, string>> Read(string fileName)
    {
        List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();
        string path = FindFile(fileName);
        if (path == null)
        {
            Debug.LogWarning(string.Format("Config: '{0}' not found; using defaults.", fileName));
            return entries;
        }

        string[] lines = File.ReadAllLines(path);
        for (int i = 0; i < lines.Length; ++i)
        {
            string line = lines[i].Trim();
            if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("//"))
            {
                continue;
            }

            int separator = line.IndexOf('=');
            if (separator <= 0)
            {
                Debug.LogWarning(string.Format("Config: {0} line {1} is not 'key=value', skipped: {2}", path, i + 1, line));
                continue;
            }
            entries.Add(new KeyValuePair<string, string>(line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim()));
        }
        return entries;
    }

    /// <summary>
    /// The working folder first, then the data folder.
    /// </summary>
    private static string FindFile(string fileName)
    {
        string local = Path.Combine(Directory.GetCurrentDirectory(), fileName);
        if (File.Exists(local))
        {
            return local;
        }
        string dataFolder = FindDataFolder();
        return dataFolder != null && File.Exists(Path.Combine(dataFolder, fileName)) ? Path.Combine(dataFolder, fileName) : null;
    }

    /// <summary>
    /// 001_Roost/data in the working folder or the program's folder or any folder above them; null when there is none.
    /// </summary>
    public static string FindDataFolder()
    {
        foreach (string start in new string[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
        {
            for (DirectoryInfo folder = new DirectoryInfo(start); folder != null; folder = folder.Parent)
            {
                string candidate = Path.Combine(folder.FullName, "001_Roost", "data");
                if (Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
        }
        return null;
    }
}
