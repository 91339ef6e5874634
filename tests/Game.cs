using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

// Starts the game as the start does, with its own saved progress, and drives it with the start's input lines.
static class Game
{
    public static StringWriter Log;

    // The saved ints stand for progress an earlier session saved.
    public static void Start(string language = "en", params (string key, int value)[] saved)
    {
        Environment.SetEnvironmentVariable("LANGUAGE", language);
        FreshSave();
        foreach ((string key, int value) in saved)
            PlayerPrefs.SetInt(key, value);
        EngineHost.Reset();
        Log = new StringWriter();
        Console.SetOut(Log);
        Scenes.Register();
        EngineHost.LoadLevel("startup");
        EngineHost.Frame();
    }

    // A new, empty save file.
    public static void FreshSave()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt"));
        PlayerPrefs.Reload();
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
        ToGrid(level, vehicle);
        if (throttle)
            Run("press UpArrow");
        Go();
    }

    // The same, up to the cars standing on the grid during the countdown.
    public static void ToGrid(string level = "Level 1", int vehicle = 0)
    {
        Start();
        Manager.persistentData.Vehicle = vehicle;
        Run("frames 40", "gui " + level, "frames 380");
    }

    // The rest of the countdown, up to GO.
    public static void Go()
    {
        RunUntil(() => Manager.GameState == RR_GameManager.GameStates.Race, 100, "GO");
    }

    // Whether the clip is heard: playing, with some volume, on any object.
    public static bool Playing(string clip)
    {
        return EngineHost.AllGameObjects().SelectMany(o => o.GetComponents<AudioSource>())
            .Any(s => s.clip != null && s.clip.name == clip && s.isPlaying && s.volume > 0f);
    }

    // A car's simulated body.
    public static GameObject Body(GameObject vehicle)
    {
        return vehicle.transform.Find("veh_chassis_rb").gameObject;
    }

    public static GameObject PlayerBody
    {
        get { return Body(GameObject.FindGameObjectWithTag("Player")); }
    }

    public static List<GameObject> OpponentBodies
    {
        get { return GameObject.FindGameObjectsWithTag("Opponent").Select(Body).ToList(); }
    }

    // Stands the quad opponent across the road 12 m ahead of the player, still; returns its body.
    public static GameObject QuadAcrossTheRoadAhead()
    {
        GameObject quad = Body(GameObject.Find("player_quad_7"));
        quad.transform.position = PlayerBody.transform.position + new Vector3(0f, 0f, 12f);
        quad.transform.rotation = Quaternion.AngleAxis(-90f, Vector3.up);
        quad.rigidbody.velocity = Vector3.zero;
        return quad;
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
