using UnityEngine;

public static partial class Scenes
{
    // The level's scene effects: the sky that follows the camera and a floating sign facing it.
    static void AddEffectsExtras(GameObject root)
    {
        GameObject sky = Obj("Sky", root, null);
        sky.transform.position = new Vector3(0, 60, 0);
        RR_CameraSky cameraSky = sky.AddComponent<RR_CameraSky>();
        cameraSky.sky = sky.transform;

        GameObject billboard = Obj("Billboard", root, null, typeof(BillboardObject));
        billboard.transform.position = new Vector3(14, 3, 80);

        // A thin rise of the road where the cars come down from the ramp on the right shoulder: a
        // body touching it sends up sparks.
        GameObject rise = Obj("ground_Rise", root, null, typeof(BoxCollider));
        rise.transform.position = new Vector3(25, -0.04f, 145);
        rise.GetComponent<BoxCollider>().size = new Vector3(6, 0.12f, 30);
    }

    // The vehicle prefabs' effects, and the opponents' textures: the body of each colour, the rally's
    // windows, the quad rider's suit and helmet.
    static void AddVehicleEffects(RR_GameManager gm)
    {
        AddVehicleEffects(gm.RallyPrefab, "rally");
        AddVehicleEffects(gm.TruckPrefab, "truck");
        AddVehicleEffects(gm.BuggyPrefab, "buggy");
        AddVehicleEffects(gm.QuadPrefab, "quad");
        AddTextures(gm.OpponentTexturesRallyPrefab, "rally0", "rally1", "rallyWindows0");
        AddTextures(gm.OpponentTexturesTruckPrefab, "truck0", "truck1");
        AddTextures(gm.OpponentTexturesBuggyPrefab, "buggy0", "buggy1");
        AddTextures(gm.OpponentTexturesQuadPrefab, "quad0", "quad1", "quadPilot0", "quadPilot1", "quadPilotHelmet0", "quadPilotHelmet1");
    }

    static void AddTextures(GameObject prefab, params string[] ids)
    {
        OpponentTexturesList list = prefab.GetComponent<OpponentTexturesList>();
        foreach (string id in ids)
        {
            Texture2D texture = new Texture2D(256, 256);
            texture.name = id;
            list.texturesList.Add(new OpponentTexturesList.TextureDescr { id = id, texture = texture });
        }
    }

    // A car's effects: wheels with their skid marks and dust, dampers, the shadow placed on the
    // ground, the player's mud trails, exhaust smoke and backfire, nitro flames, ground sparks,
    // damage smoke, the body's reflection, and for the quad the rider's animations and its
    // dampers. The particle prefabs are kept beside the vehicle prefabs.
    static void AddVehicleEffects(GameObject vehicle, string id)
    {
        GameObject holder = vehicle.transform.parent.gameObject;
        Transform chassis = vehicle.transform.Find("veh_chassis");
        GameObject body = vehicle.transform.Find("veh_chassis_rb").gameObject;
        VehiclePhysics physics = body.GetComponent<VehiclePhysics>();

        chassis.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Reflective/Bumped Specular RC"));
        vehicle.AddComponent<EnvShiftController>();
        vehicle.AddComponent<VehicleInputSignalerToVehicle>();

        // Wheels in the physics' order: front left, front right, rear left, rear right.
        string[] wheelNames = { "wheel_FL", "wheel_FR", "wheel_RL", "wheel_RR" };
        Vector3[] wheelPlaces = { new Vector3(-0.8f, -0.2f, 1.3f), new Vector3(0.8f, -0.2f, 1.3f), new Vector3(-0.8f, -0.2f, -1.3f), new Vector3(0.8f, -0.2f, -1.3f) };
        GameObject[] wheelParticles = { EffectPrefab(holder, "FxBoost"), EffectPrefab(holder, "FxSlide"), EffectPrefab(holder, "FxMud"), EffectPrefab(holder, "FxMudPlayer") };
        Transform[] wheels = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            GameObject wheel = Obj(wheelNames[i], chassis.gameObject, null);
            wheel.transform.localPosition = wheelPlaces[i];
            RR_WheelGraphics graphics = wheel.AddComponent<RR_WheelGraphics>();
            graphics.vehiclePhysics = physics;
            graphics.index = (VehicleUtils.WheelPos)i;
            graphics.particleSystems = wheelParticles;
            graphics.polylineMaterial = new Material(Shader.Find("Particles/Multiply"));
            wheels[i] = wheel.transform;
        }

        if (id == "quad")
        {
            QuadFrontDumperController front = Obj("dumper_front", chassis.gameObject, null).AddComponent<QuadFrontDumperController>();
            front.transform.localPosition = new Vector3(0, 0.3f, 1.3f);
            front.chassisRef = chassis;
            front.wheelRef = wheels[0];
            QuadBackDumperController back = Obj("dumper_back", chassis.gameObject, null).AddComponent<QuadBackDumperController>();
            back.transform.localPosition = new Vector3(0, 0.3f, -1.1f);
            back.wheelRefRight = wheels[3];
            back.wheelRefLeft = wheels[2];

            Transform rider = vehicle.transform.Find("quad_playerRoot");
            Transform pilot = rider.Find("quad_pilot");
            pilot.gameObject.AddComponent<Animation>();
            AnimEvents events = pilot.gameObject.AddComponent<AnimEvents>();
            events.emitters = new ParticleSystem[0];
            events.colliders = new Collider[0];
            rider.gameObject.AddComponent<QuadPlayerAnimations>().vehiclePhysics = physics;
        }
        else
        {
            for (int i = 0; i < 4; i++)
            {
                DumperController dumper = Obj("dumper" + wheelNames[i].Substring(5), chassis.gameObject, null).AddComponent<DumperController>();
                dumper.transform.localPosition = wheelPlaces[i] + new Vector3(0, 0.5f, 0);
                dumper.wheelRef = wheels[i];
                dumper.withScale = true;
            }
        }

        Obj("shadow", chassis.gameObject, null, typeof(PlacerOnGround));
        chassis.gameObject.AddComponent<SideTrailsController>();

        GameObject exhaust = Obj("exhaust", chassis.gameObject, null);
        exhaust.transform.localPosition = new Vector3(0.5f, -0.2f, -2f);
        GasSmokeController smoke = chassis.gameObject.AddComponent<GasSmokeController>();
        smoke.effectPrefab = EffectPrefab(holder, "FxGasSmoke");
        smoke.effectPositions = new[] { exhaust.transform };
        MufflerPuffController puff = chassis.gameObject.AddComponent<MufflerPuffController>();
        puff.effectPrefab = EffectPrefab(holder, "FxMufflerPuff");
        puff.effectPositions = new[] { exhaust.transform };
        TurboParticlesController turbo = chassis.gameObject.AddComponent<TurboParticlesController>();
        turbo.nitroPrefab = EffectPrefab(holder, "FxNitro");
        turbo.nitroPositions = new[] { exhaust.transform };

        body.AddComponent<VehicleSparklesOnGround>().effectSource = EffectPrefab(holder, "FxSparkles");
        DamagedSmokeController damaged = body.AddComponent<DamagedSmokeController>();
        damaged.damagedSmokeSource = EffectPrefab(holder, "FxDamagedSmoke");
        damaged.energyThreshold = 40;
        damaged.offsetPos = new Vector3(0, 0.5f, 1.5f);
        damaged.rotX = -90f;
    }

    // A particle prefab beside the vehicle prefabs, made once.
    static GameObject EffectPrefab(GameObject holder, string name)
    {
        Transform found = holder.transform.Find(name);
        if (found != null)
            return found.gameObject;
        GameObject prefab = Obj(name, holder, null, typeof(ParticleSystem));
        // Only the sparks play as soon as they are made; the owners start the others.
        prefab.GetComponent<ParticleSystem>().playOnAwake = name == "FxSparkles";
        return prefab;
    }
}
