using UnityEngine;

public static partial class Scenes
{
    // Driving: the bands of the course the opponents steer round and aim at, and the driving parts
    // and per-type tuning of the car prefabs.
    static void AddDrivingExtras(GameObject root, int level)
    {
        ObstaclesHandler handler = root.GetComponentInChildren<ObstaclesHandler>();
        // Rocks over the left half of the road.
        handler.obstacles.Add(Band(70f, 110f, -1f, -0.1f));
        // The ramp of the race events, on the right edge of the road.
        handler.ramps.Add(Band(113f, 127f, 0.88f, 1f));

        RR_GameManager gm = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
        AddDrivingParts(gm.RallyPrefab, VehicleUtils.Traction.AllWheelDrive, 400f, 3.9f);
        AddDrivingParts(gm.TruckPrefab, VehicleUtils.Traction.RearWheelDrive, 480f, 4.3f);
        AddDrivingParts(gm.BuggyPrefab, VehicleUtils.Traction.RearWheelDrive, 360f, 3.7f);
        AddDrivingParts(gm.QuadPrefab, VehicleUtils.Traction.RearWheelDrive, 330f, 4.1f);
    }

    static ObstaclesHandler.ObstacleInfo Band(float trackPosMin, float trackPosMax, float trasvMin, float trasvMax)
    {
        ObstaclesHandler.ObstacleInfo band = new ObstaclesHandler.ObstacleInfo();
        band.trackPosMin = trackPosMin;
        band.trackPosMax = trackPosMax;
        band.trasvMin = trasvMin;
        band.trasvMax = trasvMax;
        return band;
    }

    // The grid revs and the grip loss of a car, and its drive layout, engine torque and final drive
    // (added once to each car prefab).
    static void AddDrivingParts(GameObject prefab, VehicleUtils.Traction traction, float maxTorque, float finalDrive)
    {
        GameObject body = prefab.transform.Find("veh_chassis_rb").gameObject;
        if (body.GetComponent<AiGasWaitForStart>() == null)
            body.AddComponent<AiGasWaitForStart>();
        if (body.GetComponent<LessGrip>() == null)
            body.AddComponent<LessGrip>();
        VehiclePhysics physics = body.GetComponent<VehiclePhysics>();
        physics.traction = traction;
        physics.maxTorque = maxTorque;
        physics.finalDrive = finalDrive;
    }
}
