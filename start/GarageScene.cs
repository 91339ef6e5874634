using UnityEngine;

public static partial class Scenes
{
    // The garage: the level root and what the garage's code looks up there.
    static void Garage()
    {
        Obj("LevelRoot", null, null, typeof(LevelRoot));
    }
}
