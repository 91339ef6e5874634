using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Cameras, sound and effects in a race, driven from the start page's level buttons.
public class CameraSoundTests
{
    static Transform Player { get { return GameObject.FindGameObjectWithTag("Player").transform; } }
    static Transform Body { get { return Player.Find("veh_chassis_rb"); } }
    static VehiclePhysics Physics { get { return Body.GetComponent<VehiclePhysics>(); } }
    static Transform Cam { get { return GameObject.FindGameObjectWithTag("MainCamera").transform; } }
    static float Fov { get { return Cam.GetComponent<Camera>().fieldOfView; } }

    // From the grid: full throttle, a touch right then left onto the right shoulder (x 25), where
    // the mud, the ramp and the explosive bushes lie; a touch left again to run straight along it.
    static readonly string[] ToTheShoulder = { "press UpArrow", "frames 15", "press RightArrow", "frames 8", "release RightArrow",
        "press LeftArrow", "frames 3", "release LeftArrow", "frames 60", "press LeftArrow", "frames 1", "release LeftArrow" };

    static IEnumerable<AudioSource> Sources(string objectName)
    {
        return GameObject.Find(objectName).GetComponents<AudioSource>();
    }

    static bool Playing(string objectName, string clip)
    {
        return Sources(objectName).Any(s => s.isPlaying && s.clip != null && s.clip.name == clip);
    }

    // The particle systems under the object whose name starts so, playing or not.
    static IEnumerable<ParticleSystem> Particles(Transform under, string name)
    {
        return under.GetComponentsInChildren<ParticleSystem>().Where(p => p.name.StartsWith(name));
    }

    // Triangles of the skid marks of the wheels of that name laid within 3 m of the point.
    static int SkidTriangles(string wheel, Vector3 near)
    {
        return Object.FindObjectsOfType(typeof(MeshFilter)).Cast<MeshFilter>()
            .Where(m => m.name == wheel + "_pl" && m.sharedMesh.vertices.Any(v => (v - near).magnitude < 3f))
            .Sum(m => m.sharedMesh.triangles.Length / 3);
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
        float yaw = Cam.rotation.eulerAngles.y;
        return yaw > 180f ? 360f - yaw : yaw;
    }

    [Fact]
    public void FollowCameraSweepsInFromTheSideFollowsBehindTheCarAndShakesOnNitro()
    {
        Game.Start();
        Game.Run("gui Level 1", "frames 100");
        // Before the race the camera stands far to the left of the car and sweeps in behind it.
        Assert.True(Body.position.x - Cam.position.x > 20f);

        Game.RunUntil(() => Game.Manager.GameState == RR_GameManager.GameStates.Race, 400, "GO");
        Game.Run("press UpArrow", "frames 45");
        Vector3 behind = Body.position - Cam.position;
        Assert.InRange(behind.x, -0.5f, 0.5f);
        Assert.True(behind.z > 5f);
        Assert.True(CamYaw() < 0.01f);

        // Nitro widens the view at once and shakes the camera, within its cap.
        float fovBefore = Fov;
        Game.Run("press X", "frames 2");
        Assert.True(Fov > fovBefore + 0.8f);
        float shake = 0f;
        for (int i = 0; i < 20; i++)
        {
            Game.Run("frames 1");
            shake = Mathf.Max(shake, CamYaw());
        }
        Assert.InRange(shake, 0.02f, 5f);
        Assert.Equal((int)GameCamera.States.FollowVehicle, GameCamera.Instance.State);

        // A car leaning to the side carries the camera round with its roll.
        for (int i = 0; i < 10; i++)
        {
            Body.rotation = Quaternion.AngleAxis(20f, Vector3.forward);
            Game.Run("frames 1");
        }
        Assert.True((Cam.position - Body.position).x < -0.3f);
    }

    [Fact]
    public void FinishCameraOrbitsThePlayersCarAtTheLevelEnd()
    {
        Game.RaceToGo();
        Game.RunUntil(() => Game.Manager.GameState != RR_GameManager.GameStates.Race, 1000, "the finish");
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
    public void MenuMusicAndClicksPlayNothingPlaysOnceSoundIsOffAndTheRaceLoopsPlayOnceItIsOnAgain()
    {
        Game.Start();
        Game.Run("frames 40");
        Assert.True(Playing("GameManagers", "interfaceMusic"));
        Game.Run("click btHighscore");
        Assert.True(Playing("GameManagers", "click"));

        Game.Run("frames 10", "click btSoundOn");
        Assert.False(SoundsManager.Instance.SoundsActive);
        Assert.DoesNotContain(Sources("GameManagers"), s => s.isPlaying);

        // A race with the sound off: no countdown, music, rain or engine is heard.
        HashSet<string> heard = RunToGo(4);
        Assert.Empty(heard);
        Game.Run("press UpArrow", "frames 30");
        Assert.DoesNotContain(Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>(), s => s.isPlaying);

        // Sound on from the pause popup: the rain, the engines and the wheels play again.
        Game.Run("tap P", "frames 5", "click btSounOffPopup", "click btPlayPopup", "frames 10");
        Assert.True(Playing("GameSoundManager", "rainSnd"));
        foreach (RR_VehicleSounds car in Object.FindObjectsOfType(typeof(RR_VehicleSounds)).Cast<RR_VehicleSounds>())
            Assert.Contains(car.GetComponents<AudioSource>(), s => s.isPlaying && s.clip != null && s.clip.name == "engine");
        Assert.All(Player.Find("veh_chassis").GetComponentsInChildren<RR_WheelGraphics>(),
            wheel => Assert.True(wheel.GetComponent<AudioSource>().isPlaying));
    }

    [Fact]
    public void RaceSoundsTheCountdownTheRainTheMusicEachEngineTheRampTheLandingAndTheJingle()
    {
        Game.Start();
        HashSet<string> heard = RunToGo(4);
        Assert.Contains("ready", heard);
        Assert.True(Playing("GameSoundManager", "go"));
        Assert.True(Playing("GameSoundManager", "rainSnd"));
        Assert.True(Playing("GameManagers", "music"));

        // The wheels spinning at the launch screech.
        Game.Run(ToTheShoulder.Take(2).ToArray());
        Assert.All(Player.Find("veh_chassis").GetComponentsInChildren<RR_WheelGraphics>(),
            wheel => Assert.True(wheel.GetComponent<AudioSource>().volume > 0.3f));
        Game.Run(ToTheShoulder.Skip(2).ToArray());
        foreach (RR_VehicleSounds car in Object.FindObjectsOfType(typeof(RR_VehicleSounds)).Cast<RR_VehicleSounds>())
            Assert.Contains(car.GetComponents<AudioSource>(), s => s.isPlaying && s.clip != null && s.clip.name == "engine");

        // Up the ramp, down onto the road, through the bushes.
        HashSet<string> carSounds = new HashSet<string>();
        for (int i = 0; i < 60; i++)
        {
            Game.Run("frames 3");
            carSounds.UnionWith(Body.GetComponents<AudioSource>().Where(s => s.isPlaying && s.volume > 0f).Select(s => s.clip.name));
            carSounds.UnionWith(Object.FindObjectsOfType(typeof(ExplosiveObject)).Cast<ExplosiveObject>()
                .SelectMany(o => o.GetComponents<AudioSource>()).Where(s => s.isPlaying).Select(s => s.clip.name));
        }
        Assert.Contains("ramp", carSounds);
        Assert.Contains("land", carSounds);
        Assert.Contains("explosive_bush_explosion", carSounds);

        // Past the finish the race sounds stop and the jingle plays.
        Game.RunUntil(() => Game.Manager.GameState != RR_GameManager.GameStates.Race, 500, "the finish");
        Game.Run("frames 2");
        Assert.True(Playing("GameSoundManager", "posJingle"));
        Assert.False(Playing("GameSoundManager", "rainSnd"));
        Assert.False(Playing("GameManagers", "music"));
    }

    [Fact]
    public void WheelsSkidSmokeMudSparksFlamesAndDamageSmokeFollowTheCar()
    {
        Game.Start();
        Game.Run("gui Level 1", "frames 300");
        // On the grid the exhaust smokes and the wheels stand where the physics puts them.
        Transform chassis = Player.Find("veh_chassis");
        Assert.True(Particles(chassis, "FxGasSmoke").Single().isPlaying);
        Assert.True((Player.Find("veh_chassis/wheel_FL").position - (Vector3)Physics.GetWheelPositionPrecomputed(0)).magnitude < 0.01f);
        Assert.True(Player.Find("veh_chassis/dumper_FL").forward.y < -0.9f);

        Game.RunUntil(() => Game.Manager.GameState == RR_GameManager.GameStates.Race, 400, "GO");
        Vector3 grid = Body.position;
        Assert.False(Particles(chassis, "FxGasSmoke").Single().isPlaying);
        Game.Run(ToTheShoulder.Take(2).ToArray());
        Assert.True(Particles(chassis, "FxBoost").All(p => p.isPlaying));

        // The driven wheels spun at the launch and left their marks; through the mud: mud from the
        // wheels and the mud trails; down from the ramp: sparks.
        Game.Run(ToTheShoulder.Skip(2).ToArray());
        Assert.True(SkidTriangles("wheel_RL", grid) > 0 && SkidTriangles("wheel_RR", grid) > 0);
        bool mud = false, trails = false;
        for (int i = 0; i < 30 && !(mud && trails); i++)
        {
            Game.Run("frames 3");
            mud |= Particles(chassis, "FxMudPlayer").Any(p => p.isPlaying);
            trails |= chassis.Find("SideTrails/FxSideTrail_L").localScale.y > 0.5f;
        }
        Assert.True(mud && trails);
        Game.RunUntil(() => Particles(Body, "FxSparkles").Any(), 120, "the sparks");

        Game.Run("press X", "frames 3");
        Assert.True(Particles(chassis, "FxNitro").Single().isPlaying);

        // A badly damaged car smokes (nothing in the race deals damage yet: it is dealt here).
        Assert.False(Particles(Body, "FxDamagedSmoke").Single().isPlaying);
        Body.GetComponent<Health>().ApplyDamage(70f);
        Game.Run("frames 1");
        Assert.True(Particles(Body, "FxDamagedSmoke").Single().isPlaying);
    }

    [Fact]
    public void QuadRiderLandsAfterTheRampAndTheCameraFollowsTheQuad()
    {
        Game.RaceToGo(throttle: false, vehicle: 3);
        Game.Run(ToTheShoulder);
        QuadPlayerAnimations rider = Player.GetComponentInChildren<QuadPlayerAnimations>();
        List<QuadPlayerAnimations.State> states = new List<QuadPlayerAnimations.State>();
        for (int i = 0; i < 60; i++)
        {
            Game.Run("frames 3");
            if (states.Count == 0 || states[states.Count - 1] != rider.FSMState)
                states.Add(rider.FSMState);
        }
        Assert.Equal(new[] { QuadPlayerAnimations.State.SxDx, QuadPlayerAnimations.State.Land, QuadPlayerAnimations.State.SxDx }, states);
        Assert.True((rider.transform.position - Body.position).magnitude < 1f);
        Assert.InRange((Body.position - Cam.position).z, 5f, 20f);

        // The rider's animation events turn its colliders off and on again.
        AnimEvents events = rider.GetComponentInChildren<AnimEvents>();
        events.colliders = new Collider[] { events.gameObject.AddComponent<BoxCollider>() };
        events.DisableCollider("quad_pilot");
        Assert.False(events.colliders[0].enabled);
        events.EnableCollider("quad_pilot");
        Assert.True(events.colliders[0].enabled);
    }

    [Fact]
    public void SceneEffectsRainSkyBillboardReflectionShadowOverlaysAndOpponentTexturesWithTheirReflections()
    {
        Game.RaceToGo("Level 4", false);
        GameObject rain = GameObject.FindGameObjectWithTag("Rain");
        Assert.True(rain.GetComponent<ParticleSystem>().isPlaying);

        Game.Run(ToTheShoulder);
        string overlays = "";
        bool blurred = false;
        for (int i = 0; i < 40; i++)
        {
            Game.Run("frames 3");
            overlays += Game.Show();
            blurred |= Cam.GetComponent<DepthOfField>().enabled && Cam.GetComponent<DepthOfField>().strength > 0f;
        }
        // Mud on the screen after the mud, depth of field pulses at the bushes.
        Assert.Contains("mcScreenDirt", overlays);
        Assert.Contains("mcDirtDropAnimClass", overlays);
        Assert.True(blurred);
        // Broken glass on the screen, by the debug key.
        Assert.DoesNotContain("mcScreenGlassClass", Game.Show());
        Game.Run("tap G");
        Assert.Contains("mcScreenGlassClass", Game.Show());

        Transform sky = GameObject.Find("Sky").transform;
        Assert.True((new Vector3(Cam.position.x, 60f, Cam.position.z) - sky.position).magnitude < 0.01f);
        Transform billboard = GameObject.Find("Billboard").transform;
        Vector3 toCamera = Cam.position - billboard.position;
        Assert.True(Vector3.Dot(billboard.forward, new Vector3(toCamera.x, 0, toCamera.z).normalized) > 0.99f);
        Matrix4x4 cube = Player.Find("veh_chassis").GetComponent<MeshRenderer>().sharedMaterial.GetMatrix("_CubeMatrix");
        Assert.NotEqual(Matrix4x4.identity, cube);
        Transform shadow = Player.Find("veh_chassis/shadow");
        Assert.InRange(shadow.position.y, 0f, 0.2f);
        Assert.True(new Vector2(shadow.position.x - Body.position.x, shadow.position.z - Body.position.z).magnitude < 1f);

        Assert.Equal("rally0", GameObject.Find("player_rally_0").transform.Find("veh_chassis").GetComponent<Renderer>().material.mainTexture.name);
        Assert.Equal("quad1", GameObject.Find("player_quad_7").transform.Find("veh_chassis").GetComponent<Renderer>().material.mainTexture.name);
        Assert.NotEqual(Matrix4x4.identity, GameObject.Find("player_quad_7").transform.Find("veh_chassis").GetComponent<Renderer>().sharedMaterial.GetMatrix("_CubeMatrix"));
    }

    [Theory]
    [InlineData(1, false)]
    [InlineData(5, true)]
    [InlineData(8, true)]
    public void RainFallsAndSoundsOnlyOnLevelsFourFiveAndEight(int level, bool rain)
    {
        Game.Start();
        Game.Run("gui Level " + level, "frames 150");
        Assert.Equal(RR_GameManager.GameStates.Show, Game.Manager.GameState);
        Assert.Equal(rain, GameObject.FindGameObjectWithTag("Rain") != null);
        Assert.Equal(rain, Playing("GameSoundManager", "rainSnd"));
    }

    [Fact]
    public void FollowCameraPullsBackAndWidensAsTheCarGainsSpeed()
    {
        Game.RaceToGo(throttle: false);
        float lastSpeed = 0f, lastDistance = 0f, lastFov = 0f;
        Game.Run("press UpArrow");
        for (int i = 0; i < 6; i++)
        {
            Game.Run("frames 15");
            float speed = Physics.Speed, distance = (Body.position - Cam.position).magnitude;
            Assert.True(speed > lastSpeed + 2f);
            Assert.True(distance > lastDistance + 0.5f);
            Assert.True(Fov > lastFov + 0.1f);
            lastSpeed = speed;
            lastDistance = distance;
            lastFov = Fov;
        }
        Assert.InRange(lastFov, 60f, 95f);
    }

    [Fact]
    public void EnginePitchFollowsTheRevsAndDropsAtAnUpshift()
    {
        Game.RaceToGo(throttle: false);
        Game.Run("press UpArrow");
        AudioSource engine = Body.GetComponents<AudioSource>().Single(s => s.clip != null && s.clip.name == "engine");
        int gear = Physics.GearBox.CurrentGear;
        bool droppedAtShift = false;
        float lastPitch = engine.pitch;
        for (int i = 0; i < 120; i++)
        {
            Game.Run("frames 1");
            Assert.Equal(Physics.Engine.RPM / 5000f + 0.18f, engine.pitch, 3);
            if (Physics.GearBox.CurrentGear > gear && gear > 0)
                droppedAtShift = engine.pitch < lastPitch - 0.2f;
            gear = Physics.GearBox.CurrentGear;
            lastPitch = engine.pitch;
        }
        Assert.True(droppedAtShift);
    }

    [Fact]
    public void SkidMarksAreLaidOnlyWhileTheWheelsSlide()
    {
        Game.RaceToGo(throttle: false);
        Game.Run("press UpArrow", "frames 75");
        // Running straight at speed no wheel slides, so no mark is laid.
        Vector3 cruising = Body.position;
        Game.Run("frames 10");
        foreach (string wheel in new[] { "wheel_FL", "wheel_FR", "wheel_RL", "wheel_RR" })
            Assert.Equal(0, SkidTriangles(wheel, cruising + Vector3.forward * 3f));

        // Braking hard, all four wheels slide and mark the road.
        Game.Run("release UpArrow", "press DownArrow", "frames 10");
        Vector3 braking = Body.position;
        foreach (string wheel in new[] { "wheel_FL", "wheel_FR", "wheel_RL", "wheel_RR" })
            Assert.True(SkidTriangles(wheel, braking) > 0);
    }
}
