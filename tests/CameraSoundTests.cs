using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Cameras, sound and effects in a race, driven from the start page's level buttons.
public class CameraSoundTests
{
    static Transform Player { get { return GameObject.FindGameObjectWithTag("Player").transform; } }
    static Transform Body { get { return Player.Find("veh_chassis_rb"); } }
    static Transform Cam { get { return GameObject.FindGameObjectWithTag("MainCamera").transform; } }
    static float Fov { get { return Cam.GetComponent<Camera>().fieldOfView; } }

    static IEnumerable<AudioSource> Sources(string objectName)
    {
        return GameObject.Find(objectName).GetComponents<AudioSource>();
    }

    static bool Playing(string objectName, string clip)
    {
        return Sources(objectName).Any(s => s.isPlaying && s.clip != null && s.clip.name == clip);
    }

    // Loads the level from the start page and runs to GO; returns the clips the race's sound
    // manager was heard playing on the way.
    static HashSet<string> RunToGo(int level)
    {
        HashSet<string> heard = new HashSet<string>();
        Game.Run("gui Level " + level);
        for (int i = 0; i < 200 && Game.Manager.GameState != RR_GameManager.GameStates.Race; i++)
        {
            Game.Run("frames 5");
            if (GameObject.Find("GameSoundManager") != null)
                heard.UnionWith(Sources("GameSoundManager").Where(s => s.isPlaying).Select(s => s.clip.name));
        }
        Assert.Equal(RR_GameManager.GameStates.Race, Game.Manager.GameState);
        return heard;
    }

    // The camera's yaw away from straight ahead, in degrees.
    static float CamYaw()
    {
        return Mathf.Abs(Mathf.DeltaAngle(0f, Cam.rotation.eulerAngles.y));
    }

    [Fact]
    public void FollowCameraSweepsInThenFollowsTheCarFartherAndWiderWithSpeedAndShakesOnNitro()
    {
        Game.Start();
        Game.Run("gui Level 1", "frames 100");
        // Before the race the camera stands far to the left of the car and sweeps in behind it.
        Assert.True(Body.position.x - Cam.position.x > 20f);

        RunToGo(1);
        Vector3 behind = Body.position - Cam.position;
        Assert.InRange(behind.x, -0.5f, 0.5f);
        Assert.InRange(behind.z, 4f, 7f);
        float restDistance = behind.magnitude;
        float restFov = Fov;

        Game.Run("press UpArrow", "frames 60");
        Vector3 atSpeed = Body.position - Cam.position;
        Assert.True(Body.GetComponent<VehiclePhysics>().Speed > 15f);
        Assert.InRange(atSpeed.x, -0.5f, 0.5f);
        Assert.True(atSpeed.magnitude > restDistance + 3f);
        Assert.True(Fov > restFov + 2f);
        Assert.True(CamYaw() < 0.01f);

        // Nitro widens the view at once and shakes the camera.
        float fovBefore = Fov;
        Game.Run("press X", "frames 1");
        Assert.True(Fov > fovBefore + 1f);
        float shake = 0f;
        for (int i = 0; i < 20; i++)
        {
            Game.Run("frames 1");
            shake = Mathf.Max(shake, CamYaw());
        }
        Assert.InRange(shake, 0.02f, 5f);
        Assert.Equal((int)GameCamera.States.FollowVehicle, GameCamera.Instance.State);
    }

    [Fact]
    public void FinishCameraOrbitsThePlayersCarAtTheLevelEnd()
    {
        Game.Start();
        RunToGo(1);
        Game.Run("press UpArrow");
        for (int i = 0; i < 100 && Game.Manager.GameState == RR_GameManager.GameStates.Race; i++)
            Game.Run("frames 10");
        Game.Run("release UpArrow", "frames 20");
        Assert.Equal(RR_GameManager.GameStates.EndGood, Game.Manager.GameState);
        Assert.Equal((int)GameCamera.States.FinishCam, GameCamera.Instance.State);
        Assert.Contains("FinishCamEnter", Game.Log.ToString());

        Vector3 from = Cam.position - Body.position;
        Game.Run("frames 60");
        Vector3 to = Cam.position - Body.position;
        float turned = Vector3.Angle(new Vector3(from.x, 0, from.z), new Vector3(to.x, 0, to.z));
        Assert.InRange(turned, 5f, 30f);
        Assert.InRange(to.magnitude, from.magnitude - 1f, from.magnitude + 1f);
    }

    [Fact]
    public void MenuMusicAndClicksPlayAndNothingPlaysOnceSoundIsOff()
    {
        Game.Start();
        Game.Run("frames 40");
        Assert.True(Playing("GameManagers", "interfaceMusic"));
        Game.Run("click btHighscore");
        Assert.True(Playing("GameManagers", "click"));

        Game.Run("frames 10", "click btSoundOn");
        Assert.False(SoundsManager.Instance.SoundsActive);
        Assert.False(Sources("GameManagers").Any(s => s.isPlaying));

        // A race with the sound off: no countdown, music, rain or engine is heard.
        HashSet<string> heard = RunToGo(4);
        Assert.Empty(heard);
        Game.Run("press UpArrow", "frames 30");
        Assert.False(Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>().Any(s => s.isPlaying));
    }

    [Fact]
    public void RaceSoundsTheCountdownTheRainTheMusicAndEachEngine()
    {
        Game.Start();
        HashSet<string> heard = RunToGo(4);
        Assert.Contains("ready", heard);
        Assert.True(Playing("GameSoundManager", "go"));
        Assert.True(Playing("GameSoundManager", "rainSnd"));
        Assert.True(Playing("GameManagers", "music"));

        // Each car's engine loop plays, its pitch following the revs.
        Game.Run("press UpArrow", "frames 45");
        foreach (RR_VehicleSounds car in Object.FindObjectsOfType(typeof(RR_VehicleSounds)).Cast<RR_VehicleSounds>())
        {
            AudioSource engine = car.GetComponents<AudioSource>().Single(s => s.clip.name == "engine");
            Assert.True(engine.isPlaying);
            Assert.Equal(car.GetComponent<VehiclePhysics>().Engine.RPM / 5000f + 0.18f, engine.pitch, 2);
        }
        Assert.True(Body.GetComponent<VehiclePhysics>().Engine.RPM > 4000f);
    }
}
