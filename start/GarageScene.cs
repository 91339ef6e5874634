using UnityEngine;

public static partial class Scenes
{
    // The garage: the level root with the four vehicle placeholders (rally, truck, buggy, quad) in a ring
    // around the camera, each turned toward it; the main camera with the camera states GameCamera fetches;
    // the game sound manager; the fireworks for a newly unlocked vehicle.
    static void Garage()
    {
        GameObject root = Obj("LevelRoot", null, null, typeof(LevelRoot));
        for (int i = 0; i < 4; i++)
        {
            GameObject placeholder = Obj("vehiclePlaceholder" + i, root);
            placeholder.transform.position = Quaternion.Euler(0, 90 * i, 0) * new Vector3(0, 0, 6);
            placeholder.transform.rotation = Quaternion.Euler(0, 90 * i + 180, 0);
        }

        GameObject camera = Obj("Main Camera", root, "MainCamera", typeof(Camera), typeof(GameCamera),
            typeof(FollowVehicle), typeof(PrecipiceCam), typeof(GarageCam), typeof(FinishCam));
        camera.transform.position = new Vector3(0, 1.5f, 0);
        // The race camera is off in the garage: its Start would open the race's loading page.
        camera.GetComponent<FollowVehicle>().enabled = false;

        Obj("GameSoundManager", root, "GameSoundManager", typeof(RR_SoundsManager));

        GameObject fireworks = Obj("fireworks", root, null, typeof(Fireworks));
        for (int i = 0; i < 3; i++)
        {
            ParticleSystem burst = Obj("firework" + i, fireworks, null, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            burst.playOnAwake = false;
            burst.loop = false;
            burst.duration = 2f;
            burst.startLifetime = 1f;
        }
    }
}
