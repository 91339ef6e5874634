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

    // Runs one frame at a time until the condition holds; fails after maxFrames.
    public static void RunUntil(Func<bool> condition, int maxFrames, string what)
    {
        for (int i = 0; i < maxFrames && !condition(); i++)
            Run("frames 1");
        Xunit.Assert.True(condition(), what + " did not happen in " + maxFrames + " frames");
    }

    // A level from the start page's debug button, with the player in the given car (0 rally .. 3 quad), up to
    // the countdown's end; the player holds the throttle from the countdown on unless told not to.
    public static void RaceToGo(string level = "Level 1", bool throttle = true, int vehicle = 0)
    {
        Start();
        Manager.persistentData.Vehicle = vehicle;
        Run("frames 40", "gui " + level, "frames 380");
        if (throttle)
            Run("press UpArrow");
        RunUntil(() => Manager.GameState == RR_GameManager.GameStates.Race, 100, "GO");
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
