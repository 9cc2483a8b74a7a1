using System;
using System.IO;
using UnityEngine;

// Base of the tests that start the game as examples/Boot does and drive it by Boot's typed commands, each test in a
// new empty working folder.
public abstract class BootSession : IDisposable
{
    readonly string m_previousFolder = Directory.GetCurrentDirectory();
    readonly string m_folder = Path.Combine(Path.GetTempPath(), "roost-" + Guid.NewGuid().ToString("N"));

    protected BootSession()
    {
        Directory.CreateDirectory(m_folder);
        Directory.SetCurrentDirectory(m_folder);
        PlayerPrefs.DeleteAll();
    }

    public void Dispose()
    {
        EngineHost.Reset();
        GlobalSettings.GameSetup = ApplicationManager.GameSetup.Default;   // read once at start, as a static
        Directory.SetCurrentDirectory(m_previousFolder);
        Directory.Delete(m_folder, true);
    }

    // A RWBY.txt in the working folder, as the shipped one but for its GameSetup.
    protected static void UseGameSetup(string gameSetup)
    {
        string settings = File.ReadAllText(Path.Combine(BootData.FindDataFolder(), "RWBY.txt"));
        File.WriteAllText("RWBY.txt", settings.Replace("GameSetup=Default", "GameSetup=" + gameSetup));
    }

    protected static string Run(params string[] lines)
    {
        StringWriter output = new StringWriter();
        foreach (string line in lines)
        {
            Program.Execute(line, output);
        }
        return output.ToString() + Program.PrintScreen();
    }
}
