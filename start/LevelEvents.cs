using UnityEngine;

public static partial class Scenes
{
    // Where the race events lie: along the road's right shoulder, clear of the racing line, so a car
    // meets them only when it steers there; the precipice lies past the shoulder, off the road.
    const float EventsLaneX = 25f;
    const float PrecipiceX = 37f;

    // Layer 2 ("Ignore Raycast"): the trigger volumes stay out of the rays that look for the ground.
    const int EventsLayer = 2;

    // The race events of a level: a bonus of each kind, a patch of mud, a ramp, the explosive bush
    // and tree placeholders, a precipice with its restore point.
    static void AddRaceEvents(GameObject root)
    {
        GameObject events = Obj("RaceEvents", root);
        EventBonus(events, "bonus_score", Bonus.BonusType.MONEY, 40f, null);
        EventBonus(events, "bonus_turbo", Bonus.BonusType.TURBO, 55f, null);
        EventBonus(events, "bonus_special", Bonus.BonusType.SPECIAL, 70f, "SpecialBonus");

        EventTrigger(events, "mud", new Vector3(EventsLaneX, 0.5f, 92f), new Vector3(6f, 1f, 14f)).AddComponent<MudTriggerHandler>();

        // The ramp: its trigger on the way up, then steps of road that climb 2 m and end in a drop.
        EventTrigger(events, "ramp_trigger", new Vector3(EventsLaneX, 1f, 115f), new Vector3(6f, 2f, 4f)).AddComponent<RampTrigger>().withTurbo = true;
        for (int i = 1; i <= 8; i++)
        {
            GameObject step = Obj("ramp_ground_" + i, events, null, typeof(BoxCollider));
            step.transform.position = new Vector3(EventsLaneX, 0.25f * i * 0.5f, 115f + 1.5f * i);
            step.GetComponent<BoxCollider>().size = new Vector3(6f, 0.25f * i, 1.5f);
        }

        EventExplosivePlaceholder(events, "bush_placeholder", "ExplosiveBushPlaceHolder", 150f);
        EventExplosivePlaceholder(events, "tree1_placeholder", "ExplosiveTree1PlaceHolder", 165f);
        EventExplosivePlaceholder(events, "tree2_placeholder", "ExplosiveTree2PlaceHolder", 180f);

        // The precipice: a car falling there is put back on the road at the restore point ahead.
        GameObject restore = Obj("precipice_restore", events, null, typeof(VehicleTrackData));
        restore.transform.position = new Vector3(EventsLaneX - 10f, 0.5f, 225f);
        EventTrigger(events, "precipice", new Vector3(PrecipiceX, 0f, 205f), new Vector3(10f, 4f, 30f)).AddComponent<PrecipiceTrigger>().restorePoint = restore;
    }

    static GameObject EventTrigger(GameObject parent, string name, Vector3 position, Vector3 size)
    {
        GameObject go = Obj(name, parent, null, typeof(BoxCollider));
        go.layer = EventsLayer;
        go.transform.position = position;
        BoxCollider box = go.GetComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = true;
        return go;
    }

    static void EventBonus(GameObject parent, string name, Bonus.BonusType type, float z, string tag)
    {
        GameObject go = EventTrigger(parent, name, new Vector3(EventsLaneX, 1f, z), new Vector3(3f, 2f, 3f));
        if (tag != null)
        {
            go.tag = tag;
            go.AddComponent<VehicleTrackData>();
        }
        Bonus bonus = go.AddComponent<Bonus>();
        bonus.bonusType = type;
        bonus.rotationSpeed = 90f;
    }

    static void EventExplosivePlaceholder(GameObject parent, string name, string tag, float z)
    {
        GameObject go = Obj(name, parent, tag, typeof(MeshRenderer));
        go.transform.position = new Vector3(EventsLaneX, 0f, z);
    }

    // The explosive objects the game manager puts in the placeholders' place, under an inactive
    // holder kept across the loads, and the cars' parts that answer the race events.
    static void AddRaceEventParts(RR_GameManager gm)
    {
        foreach (GameObject prefab in new[] { gm.RallyPrefab, gm.TruckPrefab, gm.BuggyPrefab, gm.QuadPrefab })
            AddVehicleEventParts(prefab.transform.Find("veh_chassis_rb").gameObject);
        GameObject holder = Obj("ExplosivePrefabs", null);
        holder.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(holder);
        gm.explosiveBushPrefab = ExplosivePrefab(holder, "explosive_bush", ExplosiveObject.ExplosiveObjectType.BUSH);
        gm.explosiveTree1Prefab = ExplosivePrefab(holder, "explosive_tree1", ExplosiveObject.ExplosiveObjectType.TREE1);
        gm.explosiveTree2Prefab = ExplosivePrefab(holder, "explosive_tree2", ExplosiveObject.ExplosiveObjectType.TREE2);
    }

    static GameObject ExplosivePrefab(GameObject holder, string name, ExplosiveObject.ExplosiveObjectType type)
    {
        GameObject go = Obj(name, holder, null, typeof(MeshRenderer), typeof(BoxCollider));
        go.layer = EventsLayer;
        BoxCollider box = go.GetComponent<BoxCollider>();
        box.isTrigger = true;
        box.center = new Vector3(0f, 1.5f, 0f);
        box.size = new Vector3(3f, 3f, 3f);
        ExplosiveObject explosive = go.AddComponent<ExplosiveObject>();
        explosive.explosiveObjectType = type;
        explosive.audioClip = new AudioClip(name + "_explosion", 1.5f);
        GameObject fx = Obj(name + "_fx", holder, null, typeof(ParticleSystem), typeof(ParticleSystemRenderer));
        fx.GetComponent<ParticleSystem>().loop = false;
        explosive.particleSystems = new[] { fx };
        return go;
    }

    // The parts of a car's body that answer the race events.
    static void AddVehicleEventParts(GameObject body)
    {
        body.AddComponent<RestorerOnTrackController>();
        body.AddComponent<PrecipiceEvents>();
        body.AddComponent<RampEvents>().rampClip = new AudioClip("ramp", 1f);
        body.AddComponent<LandController>().landClip = new AudioClip("land", 0.5f);
    }
}
