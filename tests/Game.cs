using System;
using System.IO;
using UnityEngine;

// Starts the game as the start does, with its own saved progress, and drives it with the start's input lines.
static class Game
{
    public static StringWriter Log;

    public static void Start(string language = "en")
    {
        Environment.SetEnvironmentVariable("LANGUAGE", language);
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt"));
        PlayerPrefs.Reload();
        EngineHost.Reset();
        Log = new StringWriter();
        Console.SetOut(Log);
        Scenes.Register();
        EngineHost.LoadLevel("startup");
        EngineHost.Frame();
    }

    public static void Run(params string[] lines)
    {
        foreach (string line in lines)
            Program.Run(line);
    }

    public static string Show()
    {
        return pumpkin.display.MovieClipOverlayCameraBehaviour.instance.stage.Print();
    }

    public static RR_Interface Interface
    {
        get { return GameObject.FindGameObjectWithTag("Interface").GetComponent<RR_Interface>(); }
    }

    public static RR_GameManager Manager
    {
        get { return GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>(); }
    }
}
