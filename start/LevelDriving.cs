using UnityEngine;

public static partial class Scenes
{
    // Driving: the bands of the course the opponents steer round and aim at.
    static void AddDrivingExtras(GameObject root)
    {
        ObstaclesHandler handler = root.GetComponentInChildren<ObstaclesHandler>();
        // Rocks over the left half of the road.
        handler.obstacles.Add(Band(70f, 110f, -1f, -0.1f));
        // The ramp of the race events, on the right edge of the road.
        handler.ramps.Add(Band(113f, 127f, 0.88f, 1f));
    }

    // The driving parts and per-type tuning of the car prefabs.
    static void AddDrivingParts(RR_GameManager gm)
    {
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

    // The grid revs and the grip loss of a car, and its drive layout, engine torque and final drive.
    static void AddDrivingParts(GameObject prefab, VehicleUtils.Traction traction, float maxTorque, float finalDrive)
    {
        GameObject body = prefab.transform.Find("veh_chassis_rb").gameObject;
        body.AddComponent<AiGasWaitForStart>();
        body.AddComponent<LessGrip>();
        VehiclePhysics physics = body.GetComponent<VehiclePhysics>();
        physics.traction = traction;
        physics.maxTorque = maxTorque;
        physics.finalDrive = finalDrive;
    }
}
