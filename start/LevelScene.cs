using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Racing;

public static partial class Scenes
{
    // Track of every level: a 320 m straight along +z, then a bend of three 30 m tokens turning
    // 20 degrees each to the right, then 60 m more. The road is 50 m wide, so the grid of nine
    // fits on it. The race runs from _startTrack (10 m) to _endTrack (260 m); the road goes on past
    // the end for the cars that slow down after the finish. Level 2's straight and finish are
    // LongStraightExtra further on, so its race lasts long enough for the opponents' balancer
    // (no skill in the last 500 m) and turbo (first boost 11 s or more after GO).
    const float StraightLength = 320f;
    const float StartTrackPos = 10f;
    const float EndTrackPos = 260f;
    const float LongStraightExtra = 1200f;

    // A race level: the level root and what the race's code looks up there.
    static void Level(int level)
    {
        GameObject root = Obj("LevelRoot", null, null, typeof(LevelRoot));
        float extra = level == 2 ? LongStraightExtra : 0f;

        // The course: tokens in driving order under a stretch holding its obstacle bands.
        GameObject racing = Obj("RacingManager", root, null);
        GameObject stretch = Obj("Track", racing, null, typeof(ObstaclesHandler));
        for (float z = 0; z < StraightLength + extra; z += 40f)
            Token(stretch, new Vector3(0, 0, z), 0f);
        Vector3 p = new Vector3(0, 0, StraightLength + extra);
        for (int i = 1; i <= 3; i++)
        {
            Token(stretch, p, 20f * i);
            p += Quaternion.AngleAxis(20f * i, Vector3.up) * Vector3.forward * 30f;
        }
        Token(stretch, p, 60f).GetComponent<Token>().length = 60f;
        racing.AddComponent<RacingManager>();

        // Ground under the whole course.
        GameObject ground = Obj("ground", root, null, typeof(BoxCollider));
        ground.transform.position = new Vector3(40, -0.5f, 200 + extra / 2);
        ground.GetComponent<BoxCollider>().size = new Vector3(500, 1, 600 + extra);

        // Race markers: the grid, the start and the finish.
        GameObject grid = Obj("StartTrack", root, "StartTrack");
        grid.transform.position = new Vector3(0, 0.5f, StartTrackPos + 4f);
        Obj("_startTrack", root, null, typeof(VehicleTrackData)).transform.position = new Vector3(0, 0, StartTrackPos);
        Obj("_endTrack", root, null, typeof(VehicleTrackData)).transform.position = new Vector3(0, 0, EndTrackPos + extra);

        GameCameraObject(root);
        SoundManager(root);

        Obj("SpecificGameManagers", root, "SpecificGameManagers",
            typeof(VehicleCollisionsManager), typeof(RallentyManager), typeof(RainController));
        Obj("BonusManager", root, null, typeof(BonusManager));

        // Rain: the rain controller turns it on for levels 4, 5 and 8 and off on the others.
        Obj("Rain", root, "Rain", typeof(ParticleSystem));
        AddDrivingExtras(root);
        AddRaceEvents(root);
        AddEffectsExtras(root);
    }

    static GameObject Token(GameObject stretch, Vector3 position, float heading)
    {
        GameObject go = Obj("token", stretch, null, typeof(Token));
        go.transform.position = position;
        go.transform.rotation = Quaternion.AngleAxis(heading, Vector3.up);
        go.GetComponent<Token>().width = 50f;
        return go;
    }

    // The race camera and the components of its states.
    static void GameCameraObject(GameObject root)
    {
        GameObject cam = Obj("GameCamera", root, "MainCamera", typeof(Camera), typeof(GameCamera), typeof(FollowVehicle),
            typeof(PrecipiceCam), typeof(GarageCam), typeof(FinishCam), typeof(DepthOfField), typeof(DepthOfFieldController));
        Effects2DController effects = cam.AddComponent<Effects2DController>();
        effects.effectList = new List<Effects2DController.EffectData>
        {
            new Effects2DController.EffectData { active = true, effectType = Effects2DController.EffectType.MUD, movieclipName = "mcScreenDirt" },
            new Effects2DController.EffectData { active = true, effectType = Effects2DController.EffectType.GLASS, movieclipName = "mcScreenGlassClass" },
        };
        GameCamera gameCamera = cam.GetComponent<GameCamera>();
        gameCamera.vehicleCamSetupList = new List<GameCamera.CamSetup>();
        foreach (string id in new[] { "rally", "truck", "buggy", "quad" })
            gameCamera.vehicleCamSetupList.Add(new GameCamera.CamSetup { vehicleID = id, sourceOffset = new Vector3(0, 2.5f, -6f), targetOffset = new Vector3(0, 1f, 4f), fovBase = 60f, fovSpeedMult = 0.2f });
        gameCamera.backCamSetup = new GameCamera.CamSetup { vehicleID = "back", sourceOffset = new Vector3(0, 2.5f, 6f), targetOffset = new Vector3(0, 1f, -4f), fovBase = 60f, fovSpeedMult = 0f };
    }

    static void SoundManager(GameObject root)
    {
        RR_SoundsManager sounds = Obj("GameSoundManager", root, "GameSoundManager").AddComponent<RR_SoundsManager>();
        sounds.hurryUp = new AudioClip("hurryUp", 2f);
        sounds.posJingle = new AudioClip("posJingle", 3f);
        sounds.negJingle = new AudioClip("negJingle", 3f);
        sounds.bonusMoney = new AudioClip("bonusMoney", 0.5f);
        sounds.bonusTurbo = new AudioClip("bonusTurbo", 0.5f);
        sounds.bonusSpecial = new AudioClip("bonusSpecial", 0.5f);
        sounds.ready = new AudioClip("ready", 0.5f);
        sounds.go = new AudioClip("go", 0.5f);
        sounds.rainSnd = new AudioClip("rainSnd", 10f);
    }

    // The vehicle prefabs the game manager instantiates, under an inactive holder kept across loads.
    static void SetPrefabs(RR_GameManager gm)
    {
        GameObject holder = Obj("VehiclePrefabs", null);
        holder.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(holder);
        gm.RallyPrefab = Vehicle(holder, "rally");
        gm.TruckPrefab = Vehicle(holder, "truck");
        gm.BuggyPrefab = Vehicle(holder, "buggy");
        gm.QuadPrefab = Vehicle(holder, "quad");
        gm.OpponentTexturesRallyPrefab = Obj("OpponentTexturesRally", holder, null, typeof(OpponentTexturesList));
        gm.OpponentTexturesTruckPrefab = Obj("OpponentTexturesTruck", holder, null, typeof(OpponentTexturesList));
        gm.OpponentTexturesBuggyPrefab = Obj("OpponentTexturesBuggy", holder, null, typeof(OpponentTexturesList));
        gm.OpponentTexturesQuadPrefab = Obj("OpponentTexturesQuad", holder, null, typeof(OpponentTexturesList));
        foreach (GameObject textures in new[] { gm.OpponentTexturesRallyPrefab, gm.OpponentTexturesTruckPrefab, gm.OpponentTexturesBuggyPrefab, gm.OpponentTexturesQuadPrefab })
            textures.GetComponent<OpponentTexturesList>().texturesList = new List<OpponentTexturesList.TextureDescr>();
        AddVehicleEffects(gm);
        AddDrivingParts(gm);
        AddRaceEventParts(gm);
    }

    // A car: the body graphics (veh_chassis) and the simulated body (veh_chassis_rb) with the race scripts.
    static GameObject Vehicle(GameObject holder, string id)
    {
        GameObject vehicle = Obj("player_" + id, holder);
        GameObject chassis = Obj("veh_chassis", vehicle, null, typeof(MeshRenderer));
        chassis.transform.localPosition = new Vector3(0, 0.5f, 0);
        GameObject trails = Obj("SideTrails", chassis);
        Obj("FxSideTrail_L", trails, null, typeof(ParticleSystem));
        Obj("FxSideTrail_R", trails, null, typeof(ParticleSystem));
        Obj("FxSpeed", chassis, null, typeof(ParticleSystem));
        if (id == "rally")
            Obj("fiesta_shields", chassis, null, typeof(MeshRenderer));

        GameObject body = Obj("veh_chassis_rb", vehicle);
        body.transform.localPosition = new Vector3(0, 0.5f, 0);
        Rigidbody rb = body.AddComponent<Rigidbody>();
        rb.mass = 1200f;
        body.AddComponent<BoxCollider>().size = new Vector3(1.8f, 1.2f, 4f);
        body.AddComponent<VehiclePhysics>();
        body.AddComponent<VehicleAIBase>();
        body.AddComponent<PlayerKeyboardInputs>();
        body.AddComponent<VehicleTrackData>();
        body.AddComponent<RR_VehicleAi>();
        body.AddComponent<AIBalancer>();
        body.AddComponent<VehicleController>();
        body.AddComponent<VehicleCollisionHandler>();
        body.AddComponent<PlayerEventSignalerToWorld>();
        body.AddComponent<TurboBoost>();
        body.AddComponent<Health>();
        body.AddComponent<RR_VehicleRestore>();
        RR_VehicleSounds sounds = body.AddComponent<RR_VehicleSounds>();
        sounds.engineClip = new AudioClip("engine", 2f);
        sounds.outOfTrackClip = new AudioClip("outOfTrack", 2f);
        sounds.slideClips = new[] { new AudioClip("slide", 2f) };
        sounds.impactClips = new[] { new AudioClip("impact", 0.5f) };
        sounds.glassBrokeClips = new[] { new AudioClip("glassBroke", 0.5f) };
        sounds.nitroStartClip = new AudioClip("nitroStart", 0.5f);
        sounds.nitroLoopClip = new AudioClip("nitroLoop", 2f);
        sounds.wheelsClip = new AudioClip("wheels", 2f);
        GameObject debris = Obj("FxDebris", vehicle, null, typeof(ParticleSystem));
        debris.SetActive(false);
        body.GetComponent<VehicleCollisionHandler>().debrisSrc = debris.GetComponent<ParticleSystem>();

        if (id == "quad")
        {
            GameObject rider = Obj("quad_playerRoot", vehicle);
            rider.AddComponent<QuadPlayerController>().quadRef = body.transform;
            GameObject pilot = Obj("quad_pilot", rider);
            Obj("helmet", pilot, null, typeof(MeshRenderer));
            Obj("quad_pilot 1", pilot, null, typeof(MeshRenderer));
        }
        return vehicle;
    }
}
