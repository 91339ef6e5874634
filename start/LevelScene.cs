using UnityEngine;

public static partial class Scenes
{
    // A race level: the level root and what the race's code looks up there.
    static void Level(int level)
    {
        Obj("LevelRoot", null, null, typeof(LevelRoot));
    }
}
