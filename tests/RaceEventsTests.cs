using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class RaceEventsTests
{
    // Runs one frame at a time until the condition holds; fails after maxFrames.
    static void RunUntil(Func<bool> condition, int maxFrames, string what)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (condition())
                return;
            Game.Run("frames 1");
        }
        Assert.True(condition(), what + " did not happen in " + maxFrames + " frames");
    }

    // From the start page's debug button to GO.
    static void RaceToGo(string level = "Level 1")
    {
        Game.Start();
        Game.Run("frames 40", "gui " + level, "frames 380");
        RunUntil(() => Game.Manager.GameState == RR_GameManager.GameStates.Race, 100, "GO");
    }

    static GameObject Body(GameObject vehicle)
    {
        return vehicle.transform.Find("veh_chassis_rb").gameObject;
    }

    static GameObject Player
    {
        get { return Body(GameObject.FindGameObjectWithTag("Player")); }
    }

    static bool Playing(string clip)
    {
        return EngineHost.AllGameObjects().SelectMany(o => o.GetComponents<AudioSource>())
            .Any(s => s.clip != null && s.clip.name == clip && s.isPlaying);
    }

    [Fact]
    public void RRestoresThePlayersCarOnTheRoadAtItsTrackPosition()
    {
        RaceToGo();
        Game.Run("frames 10");
        float trackPos = Player.GetComponent<VehicleTrackData>().TrackPosition;
        Assert.True(Player.GetComponent<VehicleTrackData>().Trasversal > 0.7f);

        Game.Run("tap R");

        VehicleTrackData track = Player.GetComponent<VehicleTrackData>();
        Assert.Equal(0f, track.Trasversal, 1);
        Assert.Equal(trackPos, track.TrackPosition, 0);
        Assert.Equal(1f, Player.transform.position.y, 1);
        Assert.True(Player.transform.forward.z > 0.99f);
        Assert.True(Player.GetComponent<VehiclePhysics>().Speed > 20f);
    }

    [Fact]
    public void DamageLowersTheEnergyKillsPastTheThresholdAndResurrectAndTheEnergyBonusBringItBack()
    {
        RaceToGo("Level 4");
        Health health = Player.GetComponent<Health>();

        health.ApplyDamage(80f);
        Assert.Equal(20f, health.Energy);
        Assert.Contains("ENERGY_MIN Achievement FAILED", Game.Log.ToString());

        health.ApplyDamage(50f);
        Assert.True(health.Dead);
        Assert.Equal(0f, health.Energy);
        Assert.Equal(-Vector3.up, Player.GetComponent<RR_VehicleRestore>().up);

        Player.SendMessage("Resurrect");
        Assert.False(health.Dead);
        Assert.Equal(100f, health.Energy);
        Assert.Equal(Vector3.up, Player.GetComponent<RR_VehicleRestore>().up);

        health.ApplyDamage(50f);
        Player.SendMessage("OnBonusEnergy");
        Assert.Equal(75f, health.Energy);
    }

    [Fact]
    public void ADamageUnderTheDeathThresholdLeavesOneEnergyAndAnOpponentsEnergyIsNotThePlayers()
    {
        RaceToGo("Level 4");
        Health health = Player.GetComponent<Health>();
        health.ApplyDamage(99f);
        health.ApplyDamage(1.5f);
        Assert.Equal(1f, health.Energy);
        Assert.False(health.Dead);

        Health opponent = Body(GameObject.FindGameObjectsWithTag("Opponent")[0]).GetComponent<Health>();
        Game.Log.GetStringBuilder().Clear();
        opponent.ApplyDamage(90f);
        opponent.SendMessage("OnBonusEnergy");
        Assert.Equal(10f, opponent.Energy);
        Assert.DoesNotContain("ENERGY_MIN", Game.Log.ToString());
    }

    [Fact]
    public void Cheat1SlowsTheMasterClockAndThePhysicsAndCheat2BringsThemBack()
    {
        RaceToGo();
        Game.Run("tap Alpha1");
        float before = TimeManager.Instance.MasterSource.TotalTime;
        Game.Run("frames 30");
        Assert.Equal(0.25f, TimeManager.Instance.MasterSource.TotalTime - before, 2);
        Assert.Equal(0.25f, Time.timeScale);
        Assert.Equal(0.005f, Time.fixedDeltaTime, 4);

        Game.Run("tap Alpha2");
        before = TimeManager.Instance.MasterSource.TotalTime;
        Game.Run("frames 30");
        Assert.Equal(1f, TimeManager.Instance.MasterSource.TotalTime - before, 2);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0.02f, Time.fixedDeltaTime, 4);
    }

    [Fact]
    public void Cheat3HandsThePlayersCarToTheAiAndCheat4GivesItBack()
    {
        RaceToGo();
        Game.Run("tap Alpha3", "frames 60");
        Assert.True(Player.GetComponent<RR_VehicleAi>().enabled);
        Assert.False(Player.GetComponent<PlayerKeyboardInputs>().enabled);
        Assert.True(Player.GetComponent<VehiclePhysics>().Speed > 10f);

        Game.Run("tap Alpha4");
        Assert.False(Player.GetComponent<RR_VehicleAi>().enabled);
        Assert.True(Player.GetComponent<PlayerKeyboardInputs>().enabled);

        Game.Run("tap M", "frames 1");
        Assert.Contains("mcScreenDirt", Game.Show());
        Assert.Contains("mcDirtDropAnimClass", Game.Show());
    }

    [Fact]
    public void TheEighthLevelHasItsChallengeAndAFinishWithEnoughEnergyCompletesIt()
    {
        RaceToGo("Level 8");
        Assert.Equal(50f, Game.Manager.GetComponent<RR_Achievements>().GetAchievementTargetValue(7, RR_Achievements.AchievementType.ENERGY_MIN));
        Player.GetComponent<Health>().ApplyDamage(40f);
        Game.Run("tap Alpha3");
        RunUntil(() => Game.Log.ToString().Contains("ENERGY_MIN Achievement"), 900, "the challenge's verdict");
        Assert.Contains("ENERGY_MIN Achievement COMPLETED!", Game.Log.ToString());
        Assert.True(Game.Manager.GetComponent<RR_Achievements>().IsAchievementDone(7, RR_Achievements.AchievementType.ENERGY_MIN));
    }
}
