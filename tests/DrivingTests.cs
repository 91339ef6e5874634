/*
 * These xUnit tests drive whole races through the Game helper, with the player in a race or a car
 * standing on the grid. Each test starts a fresh game with a new save, reaches the grid or GO,
 * then feeds scripted input lines ("press", "release", "tap", "frames n"). It then reads the cars'
 * components to check speed, gear, track position, steering, nitro, grip and AI targets. Cars are
 * always reached through their simulated body object, so a test's Run calls are its timeline and
 * each assertion sees the state after the frames before it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DrivingTests
{
    /// <summary>
    /// Both helpers take the body object returned by Game.Body, PlayerBody or OpponentBodies, not
    /// the vehicle root, and look the component up again on each call.
    /// </summary>
    static VehiclePhysics Physics(GameObject body) { return body.GetComponent<VehiclePhysics>(); }
    static VehicleTrackData Track(GameObject body) { return body.GetComponent<VehicleTrackData>(); }

    [Fact]
    public void UpAcceleratesAndShiftsUpAfterGoDownBrakesThenReversesLeftTurnsLeft()
    {
        // With its defaults, RaceToGo starts Level 1 with the rally car and holds UpArrow from the
        // countdown on, so the car is already under throttle when GO arrives.
        Game.RaceToGo();
        VehiclePhysics car = Physics(Game.PlayerBody);
        Assert.Equal(0, car.GearBox.CurrentGear);
        float start = Track(Game.PlayerBody).TrackPosition;

        // Ninety frames of full throttle must take the gearbox to second or higher and carry the
        // car more than 40 m along the track from where it stood at GO.
        Game.Run("frames 90");
        Assert.True(car.GearBox.CurrentGear >= 2, "gear " + car.GearBox.CurrentGear);
        Assert.True(car.Speed > 20f, "speed " + car.Speed);
        Assert.True(Track(Game.PlayerBody).TrackPosition > start + 40f);

        float speed = car.Speed;
        // Swapping UpArrow for DownArrow brakes first: after 20 frames the speed has fallen by
        // more than 5 while a forward gear is still engaged.
        Game.Run("release UpArrow", "press DownArrow", "frames 20");
        Assert.True(car.Speed < speed - 5f && car.GearBox.CurrentGear > 0, "braking at " + car.Speed);
        // Held longer, DownArrow takes the car through zero into reverse, so the speed goes
        // negative and the gearbox reports gear -1.
        Game.Run("frames 90");
        Assert.True(car.Speed < -3f, "reversing at " + car.Speed);
        Assert.Equal(-1, car.GearBox.CurrentGear);

        // Sixty frames back on throttle regain forward motion, then 20 frames of LeftArrow must
        // swing the forward vector toward negative x.
        Game.Run("release DownArrow", "press UpArrow", "frames 60", "press LeftArrow", "frames 20");
        Assert.True(Game.PlayerBody.transform.forward.x < -0.3f, "heading " + Game.PlayerBody.transform.forward);
        Assert.True(car.GearBox.CurrentGear > 0);
    }

    [Fact]
    public void SteeringFollowsTheAxisThroughThe055PowerCurve()
    {
        // Only the startup scene is loaded here, and the keyboard inputs are read from the rally
        // prefab's body, so no race is needed.
        Game.Start();
        PlayerKeyboardInputs keyboard = Game.Body(Game.Manager.RallyPrefab).GetComponent<PlayerKeyboardInputs>();
        // The key axis moves 0.1 a frame toward the pressed side.
        Game.Run("press RightArrow");
        // Worked value: one frame pressed gives an axis of 0.1, and 0.1 raised to 0.55 is 0.2818;
        // two frames give 0.2^0.55 = 0.4126.
        Assert.Equal(0.2818f, keyboard.Steering, 3);
        Game.Run("frames 1");
        Assert.Equal(0.4126f, keyboard.Steering, 3);
        Game.Run("frames 10");
        // Ten more frames push the axis to its end at 1, and 1 to any power stays 1.
        Assert.Equal(1f, keyboard.Steering, 3);
        Game.Run("release RightArrow", "press LeftArrow");
        // The reading is -0.2818 rather than the value for 0.9, so on a change of side the axis
        // starts again from zero, and the curve keeps the sign.
        Assert.Equal(-0.2818f, keyboard.Steering, 3);
    }

    [Fact]
    public void HoldingXSpendsTheNitroSpeedsTheCarUpAndShowsTheSpeedLinesThenTheBarRefills()
    {
        Game.RaceToGo();
        VehiclePhysics car = Physics(Game.PlayerBody);
        TurboBoost turbo = Game.PlayerBody.GetComponent<TurboBoost>();
        ParticleSystem speedLines = GameObject.FindGameObjectWithTag("Player").transform.Find("veh_chassis").Find("FxSpeed").GetComponent<ParticleSystem>();
        // The first 60 frames get the car moving; the speed gained over the next 15 frames without
        // nitro is the baseline.
        Game.Run("frames 60");
        float before = car.Speed;
        Game.Run("frames 15");
        float gainWithout = car.Speed - before;
        Assert.Equal(0f, speedLines.emissionRate);

        Game.Run("press X");
        before = car.Speed;
        Game.Run("frames 15");
        // With X held, the same 15-frame window must gain over 20% more than the baseline, while
        // the engine's nitro power reads 0.8 and the speed lines emit at 100.
        Assert.True(car.Speed - before > gainWithout * 1.2f, "gain " + (car.Speed - before) + " against " + gainWithout);
        Assert.Equal(0.8f, car.EngineNitroPower);
        Assert.Equal(100f, speedLines.emissionRate);
        Game.Run("frames 44");
        // After 59 frames with X held, the bar reads 98 as an int, and the HUD's nitro animation
        // stands on the matching frame.
        Assert.Equal(98, (int)turbo.TurboValue);
        Assert.Contains("mcNitroAnim [frame 98]", Game.Show());

        // Within 25 frames of releasing X, nitro power and emission are back to 0, and the bar
        // still reads 98; only after 45 more frames has it refilled above 98.4.
        Game.Run("release X", "frames 25");
        Assert.Equal(0f, car.EngineNitroPower);
        Assert.Equal(0f, speedLines.emissionRate);
        Assert.Equal(98, (int)turbo.TurboValue);
        Game.Run("frames 45");
        Assert.True(turbo.TurboValue > 98.4f, "refilled to " + turbo.TurboValue);
    }

    [Fact]
    public void OpponentsRevOnTheGridThenDriveTheCourseRoundTheRocksAndFinishInTurn()
    {
        Game.ToGrid();
        List<GameObject> opponents = Game.OpponentBodies;
        // ToGrid stops during the countdown, so all 8 opponents stand in gear 0 with their AI
        // disabled, yet at least one is revving above 6000 rpm.
        Assert.Equal(8, opponents.Count);
        Assert.All(opponents, o => Assert.Equal(0, Physics(o).GearBox.CurrentGear));
        Assert.All(opponents, o => Assert.False(o.GetComponent<VehicleAIBase>().enabled));
        Assert.True(opponents.Max(o => Physics(o).Engine.RPM) > 6000f);
        Game.Go();

        // The player stays on the grid; the level's rocks cover the left half of the road from 70 m to 110 m.
        float widest = 0f;
        // nearestRock keeps the smallest Trasversal + 0.1 seen inside the rock zone, so any sample
        // at -0.1 or further left brings it to 0 or below; for example -0.05 leaves 0.05, while
        // -0.15 gives -0.05.
        float nearestRock = 1f;
        // Sampling stops once every opponent has finished or after 600 frames, whichever comes
        // first.
        for (int frame = 0; frame < 600 && !opponents.All(o => o.GetComponent<VehicleRaceData>().RaceEnded); frame++)
        {
            Game.Run("frames 1");
            foreach (GameObject o in opponents)
            {
                VehicleTrackData track = Track(o);
                widest = Mathf.Max(widest, Mathf.Abs(track.Trasversal));
                if (track.TrackPosition > 70f && track.TrackPosition < 110f)
                    nearestRock = Mathf.Min(nearestRock, track.Trasversal + 0.1f);
            }
        }
        // An absolute Trasversal under 1 on every sample means that no opponent left the road.
        Assert.True(widest < 1f, "off the road at " + widest);
        Assert.True(nearestRock > 0f, "into the rocks by " + nearestRock);
        Assert.All(opponents, o => Assert.True(o.GetComponent<VehicleRaceData>().RaceEnded));
        // Sorting the finishing positions must give exactly 1 to 8, so each place is taken once
        // and none is shared.
        Assert.Equal(Enumerable.Range(1, 8), opponents.Select(o => o.GetComponent<VehicleRaceData>().Position).OrderBy(p => p));
    }

    [Fact]
    public void OnLevel2sLongCourseTheBalancerSlowsTheOpponentsAheadSpeedsUpThoseBehindAndOneBoostsBeforeTheFinish()
    {
        Game.RaceToGo("Level 2");
        List<GameObject> opponents = Game.OpponentBodies;
        Game.Run("frames 300");

        // 10 s in, far from the finish: the balancer's limit (185 km/h times the car's skill, plus the
        // skill it adds) is lower for the leading opponent and higher for the last, who follow the player.
        float player = Track(Game.PlayerBody).TrackPosition;
        // Ordering by track position puts the hindmost opponent first and the leader last.
        List<GameObject> byPosition = opponents.OrderBy(o => Track(o).TrackPosition).ToList();
        GameObject last = byPosition.First(), leader = byPosition.Last();
        // These preconditions place the player between the two, with the leader more than 20 m
        // ahead.
        Assert.True(Track(last).TrackPosition < player && Track(leader).TrackPosition > player + 20f);
        Assert.True(Track(leader).TrackPosition < Game.Manager.EndTrackPos - 500f);
        foreach (GameObject o in new[] { leader, last })
        {
            AIBalancer balancer = o.GetComponent<AIBalancer>();
            // This is the limit without balancing: 185 km/h converted to m/s, times both skill
            // coefficients; the leader's limit must lie more than 1 below it and the last car's
            // more than 1 above.
            float unbalanced = 185f * VehicleUtils.ToMetersPerSecs * balancer.levelSkillCoeff * balancer.vehicleSkill;
            float limit = o.GetComponent<RR_VehicleAi>().limitSpeed;
            Assert.True(o == leader ? limit < unbalanced - 1f : limit > unbalanced + 1f, o.transform.parent.name + " limit " + limit + " against " + unbalanced);
        }

        // AiTurbo: an opponent the player leads boosts after its cooldown, before the finish, with 0.45
        // nitro and the driven axle's final drive down to 0.7.
        Game.RunUntil(() => opponents.Any(o => Physics(o).EngineNitroPower > 0f), 300, "a boost");
        GameObject boosting = opponents.First(o => Physics(o).EngineNitroPower > 0f);
        Assert.Equal(RR_GameManager.GameStates.Race, Game.Manager.GameState);
        Assert.False(boosting.GetComponent<VehicleRaceData>().RaceEnded);
        Assert.True(Track(Game.PlayerBody).TrackPosition > Track(boosting).TrackPosition + 5f);
        Assert.Equal(0.45f, Physics(boosting).EngineNitroPower);
        // The controller's final drive is compared with the physics final drive times 0.7, to 3
        // decimals.
        Assert.Equal(Physics(boosting).finalDrive * 0.7f, boosting.GetComponent<VehicleController>().GetFinalDrive(), 3);
    }

    [Fact]
    public void TheQuadGetsItsTorqueBoostsThroughItsRearDifferentialAndCarriesItsRider()
    {
        // Vehicle index 3 is the quad.
        Game.RaceToGo(vehicle: 3);
        GameObject body = Game.PlayerBody;
        VehiclePhysics quad = Physics(body);
        Assert.Equal("player_quad_8", body.transform.parent.name);
        // The player's quad keeps its engine coefficient and scales the XML one by 1.1; opponents keep theirs.
        Assert.Equal(quad.maxTorque * 1.1f, quad.Engine.MaxTorque, 2);
        VehiclePhysics opponentQuad = Physics(Game.Body(GameObject.Find("player_quad_3")));
        Assert.Equal(opponentQuad.maxTorque, opponentQuad.Engine.MaxTorque, 2);

        Transform rider = GameObject.FindGameObjectWithTag("Player").transform.Find("quad_playerRoot");
        // The rider's position is stored in the body's local space before driving, so it can be
        // mapped back after the body has moved.
        Vector3 seat = body.transform.InverseTransformPoint(rider.position);
        // Thirty frames under throttle, then 30 more frames with X held for nitro.
        Game.Run("frames 30", "press X", "frames 30");
        Assert.Equal(VehicleUtils.Traction.RearWheelDrive, quad.Traction);
        // Only differential 1 carries the 0.75 factor while differential 0 keeps the plain final
        // drive, which matches the rear-wheel-drive traction just checked.
        Assert.Equal(quad.finalDrive * 0.75f, quad.Differentials[1].FinalDrive, 3);
        Assert.Equal(quad.finalDrive, quad.Differentials[0].FinalDrive, 3);
        Assert.True(Track(body).TrackPosition > 30f);
        // The seat point, mapped through the moved body, must still lie within 0.5 m of the rider.
        Assert.True((body.transform.TransformPoint(seat) - rider.position).magnitude < 0.5f, "rider left behind at " + rider.position);
        // The rider sits pitched up by 8 degrees on the quad.
        Assert.Equal(8f, Vector3.Angle(body.transform.forward, rider.forward), 1);
        // A positive dot product with the body's up vector means the 8-degree tilt points the
        // rider's forward upward, not downward.
        Assert.True(Vector3.Dot(rider.forward, body.transform.up) > 0f);
    }

    [Fact]
    public void ACrashLowersTheGripForItsTimeAHitKeepsItLowAndARestoreGivesItBack()
    {
        Game.RaceToGo();
        Game.Run("frames 90");
        // A quad stands across the road ahead of the player, who drives into its side and sends it flying.
        GameObject quad = Game.QuadAcrossTheRoadAhead();
        Assert.Equal(1f, Physics(quad).Grip);
        // The grip must drop below 1 within 30 frames of contact, and it reads exactly 0.15 once
        // it has.
        Game.RunUntil(() => Physics(quad).Grip < 1f, 30, "the crash");
        Assert.Equal(0.15f, Physics(quad).Grip);
        // 1.5 s on the game's clock, which the crash's slow motion holds back.
        TimeSource clock = TimeManager.Instance.MasterSource;
        float crash = clock.TotalTime;
        Game.RunUntil(() => Physics(quad).Grip == 1f, 120, "the grip back");
        // Asserted to 1 decimal, so any span that rounds to 1.5 s passes.
        Assert.Equal(1.5f, clock.TotalTime - crash, 1);

        // The player's car sent flying (what the collision handler sends it), hit again, then restored with R.
        GameObject body = Game.PlayerBody;
        // SendMessage calls a method by that name on the body's components, which stands in for
        // the collision that sends the car flying.
        body.SendMessage("StartSpectacularCrash", body.transform.position + body.transform.right);
        Game.Run("frames 30");
        // This hit comes 30 frames into the crash, and 30 frames later the grip still reads 0.15.
        body.SendMessage("OnCollisionWithStrength", 1f);
        Game.Run("frames 30");
        Assert.Equal(0.15f, Physics(body).Grip);
        // One tap of R restores the grip to 1 at once and puts the car back on a track token
        // within the road's width.
        Game.Run("tap R");
        Assert.Equal(1f, Physics(body).Grip);
        Assert.True(Track(body).Token != null && Mathf.Abs(Track(body).Trasversal) < 1f, "restored off the road");
    }

    [Fact]
    public void AiAimsOutOfAnObstacleBandToTheMiddleOfTheFreeSideOrOfTheRampThere()
    {
        // The bands are replaced before GO, so the AI sees only this obstacle across the middle of
        // the first 200 m and this ramp on the right.
        Game.ToGrid();
        ObstaclesHandler bands = RacingManager.Instance.GetComponentInChildren<ObstaclesHandler>();
        bands.obstacles.Clear();
        bands.obstacles.Add(new ObstaclesHandler.ObstacleInfo { trackPosMin = 0f, trackPosMax = 200f, trasvMin = -0.2f, trasvMax = 0.2f });
        bands.ramps.Clear();
        bands.ramps.Add(new ObstaclesHandler.ObstacleInfo { trackPosMin = 0f, trackPosMax = 200f, trasvMin = 0.4f, trasvMax = 1f });
        Game.Go();
        Game.Run("frames 20");

        Dictionary<string, float> aim = new Dictionary<string, float>();
        foreach (GameObject o in Game.OpponentBodies)
        {
            DALTETEC.Racing.Token on, nearest;
            float along, across;
            // Projecting each AI target onto the track gives its across value, on the same -1 .. 1
            // scale as the bands.
            RacingManager.Instance.track.Project(o.GetComponent<VehicleAIBase>().targetPosition, out on, out nearest, out along, out across);
            aim[o.transform.parent.name] = across;
        }
        Assert.All(aim.Values, a => Assert.True(a <= -0.2f || a >= 0.2f, "aiming into the band at " + a));
        // Cars starting left of the band head for the middle of the free left side (-1 .. -0.2).
        Assert.Equal(-0.6f, aim["player_rally_0"], 2);
        Assert.Equal(-0.6f, aim["player_buggy_2"], 2);
        // On the right that middle (0.6) lies on the ramp (0.4 .. 1), so they head for the ramp's middle.
        Assert.Equal(0.7f, aim["player_buggy_6"], 2);
        Assert.Equal(0.7f, aim["player_quad_7"], 2);
    }

    [Fact]
    public void AnOpponentHeldInPlaceBacksOutWithTheSteeringTurnedThenDrivesOn()
    {
        // With throttle set to false, the player stays on the grid.
        Game.RaceToGo(throttle: false);
        GameObject held = Game.Body(GameObject.Find("player_rally_4"));
        VehicleAIBase ai = held.GetComponent<VehicleAIBase>();
        // Freezing X and Z holds the car in place on the ground plane while leaving vertical
        // movement and rotation free.
        held.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
        Game.Run("frames 55");
        Assert.True(ai.Throttle > 0f, "throttle " + ai.Throttle);
        float steering = ai.Steering;

        // Stuck for timeToStartStuck (2 s) under throttle: reverse, steering the other way.
        Game.Run("frames 12");
        // Twelve frames later the throttle is full reverse and the steering has changed sign, so
        // the product of the two readings is negative.
        Assert.Equal(-1f, ai.Throttle);
        Assert.True(steering * ai.Steering < 0f, "steering " + steering + " then " + ai.Steering);
        // Unfreezing lets the reverse throttle move the car, and a speed below -1 confirms that it
        // backs out.
        held.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        Game.Run("frames 20");
        Assert.Equal(-1f, ai.Throttle);
        Assert.True(Physics(held).Speed < -1f, "backing at " + Physics(held).Speed);

        // After 1.5 s of backing out it drives on.
        Game.Run("frames 30");
        // Thirty frames later the throttle is positive again.
        Assert.True(ai.Throttle > 0f, "throttle " + ai.Throttle);
    }
}
