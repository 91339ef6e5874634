using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DrivingTests
{
    static void RunUntil(Func<bool> condition, int maxFrames, string what)
    {
        for (int i = 0; i < maxFrames && !condition(); i++)
            Game.Run("frames 1");
        Assert.True(condition(), what + " did not happen in " + maxFrames + " frames");
    }

    // Level 1 from the start page's debug button, with the player in the given car (0 rally .. 3 quad),
    // up to the countdown's end; the player holds the throttle from the countdown on unless told not to.
    static void RaceToGo(int vehicle = 0, bool throttle = true)
    {
        Game.Start();
        Game.Manager.persistentData.Vehicle = vehicle;
        Game.Run("frames 40", "gui Level 1", "frames 380");
        if (throttle)
            Game.Run("press UpArrow");
        RunUntil(() => Game.Manager.GameState == RR_GameManager.GameStates.Race, 100, "GO");
    }

    static GameObject PlayerBody
    {
        get { return GameObject.FindGameObjectWithTag("Player").transform.Find("veh_chassis_rb").gameObject; }
    }

    static List<GameObject> OpponentBodies
    {
        get { return GameObject.FindGameObjectsWithTag("Opponent").Select(o => o.transform.Find("veh_chassis_rb").gameObject).ToList(); }
    }

    static VehiclePhysics Physics(GameObject body) { return body.GetComponent<VehiclePhysics>(); }
    static VehicleTrackData Track(GameObject body) { return body.GetComponent<VehicleTrackData>(); }

    [Fact]
    public void UpAcceleratesAndShiftsUpAfterGoDownBrakesThenReversesLeftTurnsLeft()
    {
        RaceToGo();
        VehiclePhysics car = Physics(PlayerBody);
        Assert.Equal(0, car.GearBox.CurrentGear);
        float start = Track(PlayerBody).TrackPosition;

        Game.Run("frames 90");
        Assert.True(car.GearBox.CurrentGear >= 2, "gear " + car.GearBox.CurrentGear);
        Assert.True(car.Speed > 20f, "speed " + car.Speed);
        Assert.True(Track(PlayerBody).TrackPosition > start + 40f);

        float speed = car.Speed;
        Game.Run("release UpArrow", "press DownArrow", "frames 20");
        Assert.True(car.Speed < speed - 5f && car.GearBox.CurrentGear > 0, "braking at " + car.Speed);
        Game.Run("frames 90");
        Assert.True(car.Speed < -3f, "reversing at " + car.Speed);
        Assert.Equal(-1, car.GearBox.CurrentGear);

        Game.Run("release DownArrow", "press UpArrow", "frames 60", "press LeftArrow", "frames 20");
        Assert.True(PlayerBody.transform.forward.x < -0.3f, "heading " + PlayerBody.transform.forward);
        Assert.True(car.GearBox.CurrentGear > 0);
    }

    [Fact]
    public void SteeringFollowsTheAxisThroughThe055PowerCurve()
    {
        Game.Start();
        PlayerKeyboardInputs keyboard = Game.Manager.RallyPrefab.GetComponentInChildren<PlayerKeyboardInputs>();
        // The key axis moves 0.1 a frame toward the pressed side.
        Game.Run("press RightArrow");
        Assert.Equal(0.2818f, keyboard.Steering, 3);
        Game.Run("frames 1");
        Assert.Equal(0.4126f, keyboard.Steering, 3);
        Game.Run("frames 10");
        Assert.Equal(1f, keyboard.Steering, 3);
        Game.Run("release RightArrow", "press LeftArrow");
        Assert.Equal(-0.2818f, keyboard.Steering, 3);
    }

    [Fact]
    public void HoldingXSpendsTheNitroSpeedsTheCarUpAndShowsTheSpeedLinesThenTheBarRefills()
    {
        RaceToGo();
        VehiclePhysics car = Physics(PlayerBody);
        TurboBoost turbo = PlayerBody.GetComponent<TurboBoost>();
        ParticleSystem speedLines = GameObject.FindGameObjectWithTag("Player").transform.Find("veh_chassis").Find("FxSpeed").GetComponent<ParticleSystem>();
        Game.Run("frames 60");
        float before = car.Speed;
        Game.Run("frames 15");
        float gainWithout = car.Speed - before;
        Assert.Equal(0f, speedLines.emissionRate);

        Game.Run("press X");
        before = car.Speed;
        Game.Run("frames 15");
        Assert.True(car.Speed - before > gainWithout * 1.2f, "gain " + (car.Speed - before) + " against " + gainWithout);
        Assert.Equal(0.8f, car.EngineNitroPower);
        Assert.Equal(100f, speedLines.emissionRate);
        Game.Run("frames 44");
        Assert.Equal(98, (int)turbo.TurboValue);
        Assert.Contains("mcNitroAnim [frame 98]", Game.Show());

        Game.Run("release X", "frames 25");
        Assert.Equal(0f, car.EngineNitroPower);
        Assert.Equal(0f, speedLines.emissionRate);
        Assert.Equal(98, (int)turbo.TurboValue);
        Game.Run("frames 45");
        Assert.True(turbo.TurboValue > 98.4f, "refilled to " + turbo.TurboValue);
    }
}
