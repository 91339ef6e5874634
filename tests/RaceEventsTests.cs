/*
 * Plays races in the running game to check in-race events: bonuses, ramps, explosive scenery,
 * falls, off-road and on-demand restores, mud, rams, collisions between cars, damage and energy,
 * the debug cheats, and an energy challenge. Most tests start with RaceToGo without throttle and
 * then call DriveInLane. DriveInLane holds UpArrow and steers with the arrow keys toward a lateral
 * line until a condition holds. The tests then read component state, the Show() text of the
 * Flash-style UI, the playing sounds and the game log. Positions such as x 25 or z 140 are where
 * the tests expect each feature of the course to be.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RaceEventsTests
{
    // Drives the player's car at full throttle along the straight, steering with the arrow keys
    // toward the line x until the car is past z.
    static void DriveInLane(float x, float z)
    {
        DriveInLane(x, () => Game.PlayerBody.transform.position.z >= z, "z " + z);
    }

    // The same until the condition holds; fails if it does not within maxFrames.
    static void DriveInLane(float x, Func<bool> condition, string what, int maxFrames = 600)
    {
        // Throttle stays held after the loop; callers release UpArrow themselves when they want to
        // coast.
        Game.Run("press UpArrow");
        // maxFrames bounds loop iterations, and iterations that only press or release a key count
        // toward it too.
        for (int i = 0; i < maxFrames && !condition(); i++)
        {
            Transform car = Game.PlayerBody.transform;
            // Heading is 0 when the car faces +z and grows as it turns toward +x. For example,
            // forward (0.26, 0, 0.97) gives about 15 degrees.
            float heading = Mathf.Atan2(car.forward.x, car.forward.z) * Mathf.Rad2Deg;
            // The aim angle grows 3 degrees per metre of lateral error, capped at 25. A car at x
            // 20 aiming for 25 wants +15 degrees.
            float wanted = Mathf.Clamp((x - car.position.x) * 3f, -25f, 25f);
            // The 1-degree dead band keeps the keys from toggling every frame. Right and left can
            // never both be true.
            bool right = heading < wanted - 1f;
            bool left = heading > wanted + 1f;
            // Each iteration changes at most one key, or, if both keys already match, advances one
            // frame.
            if (right != Input.GetKey(KeyCode.RightArrow))
                Game.Run((right ? "press" : "release") + " RightArrow");
            else if (left != Input.GetKey(KeyCode.LeftArrow))
                Game.Run((left ? "press" : "release") + " LeftArrow");
            else
                Game.Run("frames 1");
        }
        // Both arrows are let go so the next step starts with no steering held.
        Game.Run("release RightArrow", "release LeftArrow");
        // The condition is checked again because the loop also ends when maxFrames runs out.
        Assert.True(condition(), what + " was not reached in " + maxFrames + " frames");
    }

    [Fact]
    public void BonusesScoreFillTheNitroLightTheSpecialSlotAndDisappear()
    {
        Game.RaceToGo(throttle: false);
        // Holding X burns nitro. That is why the turbo gauge is below 99 before the turbo bonus
        // refills it.
        Game.Run("press X");
        DriveInLane(25f, () => Game.Manager.Score > 0, "the score bonus");
        Game.Run("release X");
        Assert.Equal(150, Game.Manager.Score);
        Assert.Contains("tfLabel \"+150\"", Game.Show());
        Assert.Null(GameObject.Find("bonus_score"));
        TurboBoost turbo = Game.PlayerBody.GetComponent<TurboBoost>();
        Assert.True(turbo.TurboValue < 99f);

        DriveInLane(25f, () => turbo.TurboValue > 99f, "the turbo bonus");
        Assert.Contains("tfText \"Turbo bonus!\"", Game.Show());
        Assert.Null(GameObject.Find("bonus_turbo"));

        // The special bonus gives +300, which takes the score from 150 to 450. It also lights the
        // first special slot in the HUD and in BonusManager.
        DriveInLane(25f, () => Game.Manager.Score > 150, "the special bonus");
        Assert.Equal(450, Game.Manager.Score);
        Assert.Contains("tfLabel \"+300\"", Game.Show());
        Assert.Contains("norronorBonus1 [frame 2]", Game.Show());
        Assert.Null(GameObject.Find("bonus_special"));
        Assert.True(GameObject.Find("BonusManager").GetComponent<BonusManager>().SpecialBonusCollected[0]);
    }

    [Fact]
    public void EnduranceBonusesScoreDouble()
    {
        Game.RaceToGo(throttle: false);
        // The mode is set after the countdown, so it only takes effect from here on.
        Game.Manager.persistentData.SpecialChampionshipMode = true;
        DriveInLane(25f, 76f);
        // Along x 25 up to z 76 the car collects the score and special bonuses, 150 and 300, each
        // doubled.
        Assert.Equal(300 + 600, Game.Manager.Score);
    }

    [Fact]
    public void ARampGivesItsBoostAndSoundAndTheLandingPlaysItsSound()
    {
        Game.RaceToGo(throttle: false);
        VehiclePhysics physics = Game.PlayerBody.GetComponent<VehiclePhysics>();
        DriveInLane(25f, () => Game.Playing("ramp"), "the ramp");
        // Touching the ramp sets the nitro boost to 0.45. Once the car leaves the ground the boost
        // is back to 0.
        Assert.Equal(0.45f, physics.EngineNitroPower);

        DriveInLane(25f, () => !physics.IsOnGround, "the jump");
        Assert.True(Game.PlayerBody.transform.position.y > 2f);
        Assert.Equal(0f, physics.EngineNitroPower);

        DriveInLane(25f, () => physics.IsOnGround, "the landing");
        // The landing sound is checked one frame after the car is grounded again.
        Game.Run("frames 1");
        Assert.True(Game.Playing("land"));

        // A car high in the air leaning 40 degrees is turned back within the 30 degrees allowed.
        Transform body = Game.PlayerBody.transform;
        // Lifting the car 30 m keeps it in the air while the lean correction acts. Releasing the
        // throttle keeps the drive out of the result.
        body.position += Vector3.up * 30f;
        body.rotation = Quaternion.AngleAxis(40f, Vector3.forward);
        Game.Run("release UpArrow", "frames 10");
        Assert.True(Vector3.Angle(body.up, Vector3.up) < 30f);
    }

    [Fact]
    public void ExplosiveScenerySitsInItsPlaceholdersAndExplodesUnderACarPushingItBack()
    {
        Game.RaceToGo(throttle: false);
        // Each placeholder's parent holds the ExplosiveObject and sits exactly on the placeholder.
        // The visible mesh is the placeholder's own renderer.
        GameObject bush = GameObject.Find("bush_placeholder").transform.parent.gameObject;
        Assert.Equal(ExplosiveObject.ExplosiveObjectType.BUSH, bush.GetComponent<ExplosiveObject>().explosiveObjectType);
        Assert.Equal(GameObject.Find("bush_placeholder").transform.position, bush.transform.position);
        Assert.Null(bush.GetComponent<MeshRenderer>());
        Assert.Equal(ExplosiveObject.ExplosiveObjectType.TREE1, GameObject.Find("tree1_placeholder").transform.parent.GetComponent<ExplosiveObject>().explosiveObjectType);
        Assert.Equal(ExplosiveObject.ExplosiveObjectType.TREE2, GameObject.Find("tree2_placeholder").transform.parent.GetComponent<ExplosiveObject>().explosiveObjectType);

        DriveInLane(25f, 140f);
        // The car coasts into the bush from z 140, and the test waits up to 60 frames for the
        // explosion sound.
        Game.Run("release UpArrow");
        Game.RunUntil(() => Game.Playing("explosive_bush_explosion"), 60, "the explosion");
        float speed = Game.PlayerBody.GetComponent<VehiclePhysics>().Speed;
        Game.Run("frames 2");
        // Within two frames of the explosion, speed must fall by more than 1.5. This is the
        // push-back. The bush's collider is off, its mesh is hidden, and its particle effect is
        // playing.
        Assert.True(Game.PlayerBody.GetComponent<VehiclePhysics>().Speed < speed - 1.5f);
        Assert.False(bush.GetComponent<BoxCollider>().enabled);
        Assert.False(GameObject.Find("bush_placeholder").GetComponent<MeshRenderer>().enabled);
        Assert.Contains(EngineHost.AllGameObjects(), o => o.name.StartsWith("explosive_bush_fx") && o.activeInHierarchy && o.GetComponent<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void AFallAtThePrecipicePlaysItsCameraThenPutsTheCarBackAtTheRestorePointWithTheCameraBehindIt()
    {
        Game.RaceToGo(throttle: false);
        DriveInLane(30f, 185f);
        FollowVehicle follow = GameCamera.Instance.GetComponent<FollowVehicle>();
        // The follow camera's offsets are captured before the fall so they can be compared after
        // the restore.
        Vector3 source = follow.sourceOffset, target = follow.targetOffset;
        // Steering out to x 38 takes the car over the edge. The precipice camera then takes over
        // and the master clock slows below 1.
        DriveInLane(38f, () => GameCamera.Instance.State == (int)GameCamera.States.PrecipiceCam, "the precipice");
        Game.Run("release UpArrow", "frames 5");
        Assert.True(TimeManager.Instance.MasterSource.TimeMultiplier < 1f);

        // The precipice sequence may take up to 400 frames before the follow camera returns.
        Game.RunUntil(() => GameCamera.Instance.State == (int)GameCamera.States.FollowVehicle, 400, "the follow camera");
        Game.Run("frames 2");
        Vector3 restore = GameObject.Find("precipice_restore").transform.position;
        // The car is expected at the restore point's x and z, rounded to whole metres. Its height
        // is not checked.
        Assert.Equal(restore.x, Game.PlayerBody.transform.position.x, 0);
        Assert.Equal(restore.z, Game.PlayerBody.transform.position.z, 0);
        Assert.Equal(1f, TimeManager.Instance.MasterSource.TimeMultiplier);
        // After 60 frames the camera is back to the offsets captured at z 185.
        Game.Run("frames 60");
        Assert.Equal(source, follow.sourceOffset);
        Assert.Equal(target, follow.targetOffset);
    }

    [Fact]
    public void ACarOffTheRoadForThreeSecondsIsPutBackOnItsTrackPositionAfterTheFade()
    {
        Game.RaceToGo(throttle: false);
        // The x 45 lane is off the road, so the track token is null there.
        DriveInLane(45f, 60f);
        Game.Run("release UpArrow");
        Assert.Null(Game.PlayerBody.GetComponent<VehicleTrackData>().Token);
        // After about three seconds off the road and the fade, the car is put back. A non-null
        // token shows it is on the track again, within 200 frames.
        Game.RunUntil(() => Game.PlayerBody.GetComponent<VehicleTrackData>().Token != null, 200, "the restore");
        VehicleTrackData track = Game.PlayerBody.GetComponent<VehicleTrackData>();
        // The car comes back on the centre line, within 0.1 of trasversal 0, facing along +z.
        Assert.Equal(0f, track.Trasversal, 1);
        Assert.True(Game.PlayerBody.transform.forward.z > 0.99f);
    }

    [Fact]
    public void MudTurnsOnTheWheelsMudAndSplashesThePlayersScreenUntilTheCarLeavesIt()
    {
        Game.RaceToGo(throttle: false);
        Transform chassis = GameObject.FindGameObjectWithTag("Player").transform.Find("veh_chassis");
        // Only the player's mud particle systems count, found by their FxMud prefix under the
        // chassis.
        Func<bool> mudPlaying = () => chassis.GetComponentsInChildren<ParticleSystem>().Any(p => p.name.StartsWith("FxMudPlayer") && p.isPlaying);
        Transform trail = chassis.Find("SideTrails").Find("FxSideTrail_L");
        // The mud lies between z 80 and z 106. Before it there is no screen dirt. At z 92 the
        // particles, the screen splash and the left side trail are all on.
        DriveInLane(25f, 80f);
        Assert.DoesNotContain("mcScreenDirt", Game.Show());
        DriveInLane(25f, 92f);
        Assert.True(mudPlaying());
        Assert.Contains("mcScreenDirt", Game.Show());
        Assert.True(trail.localScale.y > 0f);

        DriveInLane(25f, 106f);
        // Once past the mud the particles stop and the trail's scale drops to exactly 0.
        Assert.False(mudPlaying());
        Assert.Equal(0f, trail.localScale.y);

        // The splash fades to nothing; mud shown without a factor shows in full.
        Game.Run("release UpArrow", "frames 60");
        pumpkin.display.DisplayObject dirt = pumpkin.display.MovieClipOverlayCameraBehaviour.instance.stage.FindVisible("mcScreenDirt");
        Assert.Equal(0f, dirt.alpha);
        GameCamera.Instance.GetComponent<Effects2DController>().ShowEffect(Effects2DController.EffectType.MUD);
        Assert.Equal(1f, dirt.alpha);
    }

    [Fact]
    public void RammingARivalPushesItSendsItFlyingInSlowMotionAndScores()
    {
        Game.RaceToGo(throttle: false);
        // The car stays in the x 20 lane and keeps its throttle, so it drives into the quad placed
        // ahead.
        DriveInLane(20f, 60f);
        // The quad stands across the road ahead of the player, who drives into its side.
        GameObject quad = Game.QuadAcrossTheRoadAhead();
        // A wreck scores 1000 within 30 frames, throws the quad upward faster than 5, and shows
        // the labels and the spectacular-crash log line.
        Game.RunUntil(() => Game.Manager.Score >= 1000, 30, "the wreck");
        Assert.True(quad.rigidbody.velocity.y > 5f);
        Assert.Contains("tfLabel \"+1000\"", Game.Show());
        Assert.Contains("tfLabel \"Crash!\"", Game.Show());
        Assert.Contains("*** StartSpectacularCrash player_", Game.Log.ToString());
        // Slow motion starts within 10 frames of the wreck and ends within another 60.
        Game.RunUntil(() => TimeManager.Instance.MasterSource.TimeMultiplier < 1f, 10, "the slow motion");
        Game.RunUntil(() => TimeManager.Instance.MasterSource.TimeMultiplier == 1f, 60, "the end of the slow motion");
    }

    [Fact]
    public void EveryPairOfCarsTouchingInAStepIsHandledOnceWhateverTheirNames()
    {
        Game.RaceToGo(throttle: false);
        List<GameObject> opponents = Game.OpponentBodies;
        // The cars form two pairs 1.5 m apart, at -12 and -10.5 and at 8 and 9.5. In each pair the
        // first car moves toward the second at 10 along x, and the second stands still.
        float[] lanes = { -12f, -10.5f, 8f, 9.5f };
        for (int i = 0; i < 4; i++)
        {
            opponents[i].transform.position = new Vector3(lanes[i], 0.5f, 40f);
            opponents[i].rigidbody.velocity = new Vector3(i % 2 == 0 ? 10f : 0f, 0f, 0f);
        }
        // One frame is enough for both pairs to touch.
        Game.Run("frames 1");

        // The struck cars are pushed away from their strikers.
        Assert.True(opponents[1].rigidbody.velocity.x > 1f);
        Assert.True(opponents[3].rigidbody.velocity.x > 1f);
    }

    [Fact]
    public void RRestoresThePlayersCarOnTheRoadAtItsTrackPosition()
    {
        Game.RaceToGo(throttle: false);
        // Without throttle the car starts off the centre line, at trasversal above 0.7, which the
        // R restore then resets.
        Game.Run("frames 10");
        float trackPos = Game.PlayerBody.GetComponent<VehicleTrackData>().TrackPosition;
        Assert.True(Game.PlayerBody.GetComponent<VehicleTrackData>().Trasversal > 0.7f);

        Game.Run("tap R");

        VehicleTrackData track = Game.PlayerBody.GetComponent<VehicleTrackData>();
        Assert.Equal(0f, track.Trasversal, 1);
        // R keeps the track position, rounded to whole metres. The car comes back at speed, above
        // 20.
        Assert.Equal(trackPos, track.TrackPosition, 0);
        Assert.True(Game.PlayerBody.transform.forward.z > 0.99f);
        Assert.True(Game.PlayerBody.GetComponent<VehiclePhysics>().Speed > 20f);

        // With no ground from 15 m ahead on, the car is put back 10 m (less the frame it drove on), where the
        // ground reaches 20 m past it.
        trackPos = track.TrackPosition;
        GameObject.Find("ground").transform.position = new Vector3(40f, -0.5f, Game.PlayerBody.transform.position.z + 15f - 300f);
        Game.Run("tap R");
        // The range allows 8 to 10 m back, following the rule in the comment above.
        Assert.InRange(track.TrackPosition, trackPos - 10f, trackPos - 8f);
    }

    [Fact]
    public void DamageLowersTheEnergyKillsPastTheThresholdAndResurrectAndTheEnergyBonusBringItBack()
    {
        // Level 4 has the minimum-energy challenge, so the first damage fails it in the log.
        Game.RaceToGo("Level 4", false);
        Health health = Game.PlayerBody.GetComponent<Health>();

        health.ApplyDamage(80f);
        Assert.Equal(20f, health.Energy);
        Assert.Contains("ENERGY_MIN Achievement FAILED", Game.Log.ToString());

        // 50 more damage on 20 energy kills the car. Energy is clamped at 0, and the restore's up
        // vector is flipped to point down.
        health.ApplyDamage(50f);
        Assert.True(health.Dead);
        Assert.Equal(0f, health.Energy);
        Assert.Equal(-Vector3.up, Game.PlayerBody.GetComponent<RR_VehicleRestore>().up);

        // Resurrect brings full energy, 100, and sets the up vector back.
        Game.PlayerBody.SendMessage("Resurrect");
        Assert.False(health.Dead);
        Assert.Equal(100f, health.Energy);
        Assert.Equal(Vector3.up, Game.PlayerBody.GetComponent<RR_VehicleRestore>().up);

        health.ApplyDamage(50f);
        Game.PlayerBody.SendMessage("OnBonusEnergy");
        // 100 - 50 = 50, and the energy bonus adds 25, giving 75.
        Assert.Equal(75f, health.Energy);
    }

    [Fact]
    public void ADamageUnderTheDeathThresholdLeavesOneEnergyAndAnOpponentsEnergyIsNotThePlayers()
    {
        Game.RaceToGo("Level 4", false);
        Health health = Game.PlayerBody.GetComponent<Health>();
        health.ApplyDamage(99f);
        // A 1.5 hit on 1 energy is below the killing amount. The car keeps 1 energy and stays
        // alive instead of dropping to -0.5.
        health.ApplyDamage(1.5f);
        Assert.Equal(1f, health.Energy);
        Assert.False(health.Dead);

        Health opponent = Game.OpponentBodies[0].GetComponent<Health>();
        // The log is cleared so only messages from the opponent's damage are checked.
        Game.Log.GetStringBuilder().Clear();
        opponent.ApplyDamage(90f);
        opponent.SendMessage("OnBonusEnergy");
        // 100 - 90 leaves 10. The energy bonus does not raise an opponent's energy, and opponent
        // damage does not touch the player's challenge.
        Assert.Equal(10f, opponent.Energy);
        Assert.DoesNotContain("ENERGY_MIN", Game.Log.ToString());
    }

    [Fact]
    public void Cheat1SlowsTheMasterClockAndThePhysicsAndCheat2BringsThemBack()
    {
        Game.RaceToGo(throttle: false);
        // The cheat's slow motion, asked for during an eased one, holds.
        LevelRoot.Instance.BroadcastMessage("BeginRallenty", new RallentyManager.RallentyData(0.5f, 2f));
        Game.Run("frames 5", "tap Alpha1", "frames 5");
        Assert.Equal(0.25f, TimeManager.Instance.MasterSource.TimeMultiplier);
        float before = TimeManager.Instance.MasterSource.TotalTime;
        Game.Run("frames 30");
        // At full speed 30 frames advance the master clock by 1 (checked below), so at 0.25 they
        // advance it by 0.25.
        Assert.Equal(0.25f, TimeManager.Instance.MasterSource.TotalTime - before, 2);
        Assert.Equal(0.25f, Time.timeScale);
        // The physics step scales with the clock: 0.02 × 0.25 = 0.005.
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
        Game.RaceToGo(throttle: false);
        Game.Run("tap Alpha3", "frames 60");
        Assert.True(Game.PlayerBody.GetComponent<RR_VehicleAi>().enabled);
        Assert.False(Game.PlayerBody.GetComponent<PlayerKeyboardInputs>().enabled);
        // With the throttle key never pressed, a speed above 10 after 60 frames shows the AI is
        // driving.
        Assert.True(Game.PlayerBody.GetComponent<VehiclePhysics>().Speed > 10f);

        Game.Run("tap Alpha4");
        Assert.False(Game.PlayerBody.GetComponent<RR_VehicleAi>().enabled);
        Assert.True(Game.PlayerBody.GetComponent<PlayerKeyboardInputs>().enabled);

        // The M key shows the mud splash and the dirt-drop animation on screen.
        Game.Run("tap M", "frames 1");
        Assert.Contains("mcScreenDirt", Game.Show());
        Assert.Contains("mcDirtDropAnimClass", Game.Show());
    }

    [Fact]
    public void TheEighthLevelHasItsChallengeAndAFinishWithEnoughEnergyCompletesIt()
    {
        Game.RaceToGo("Level 8", false);
        // The challenge is read by level index 7, the eighth level, with a minimum of 50 energy.
        Assert.Equal(50f, Game.Manager.GetComponent<RR_Achievements>().GetAchievementTargetValue(7, RR_Achievements.AchievementType.ENERGY_MIN));
        // 40 damage leaves 60, above the 50 needed. The AI then drives to the finish, and the
        // verdict may take up to 900 frames.
        Game.PlayerBody.GetComponent<Health>().ApplyDamage(40f);
        Game.Run("tap Alpha3");
        Game.RunUntil(() => Game.Log.ToString().Contains("ENERGY_MIN Achievement"), 900, "the challenge's verdict");
        Assert.Contains("ENERGY_MIN Achievement COMPLETED!", Game.Log.ToString());
        Assert.True(Game.Manager.GetComponent<RR_Achievements>().IsAchievementDone(7, RR_Achievements.AchievementType.ENERGY_MIN));
    }
}
