using System;
using UnityEngine;
using pumpkin.display;

// The placeholder scenes: only the objects, names, tags and components the game's code looks up,
// with the field values a scene would have set. The art is missing: nothing is drawn.
public static partial class Scenes
{
    public static void Register()
    {
        EngineHost.RegisterScene("startup", Startup);
        EngineHost.RegisterScene("garage", Garage);
        for (int i = 1; i <= 8; i++)
        {
            int level = i;
            EngineHost.RegisterScene("level_" + level, () => Level(level));
        }
        EngineHost.RegisterScene("empty_scene", () => Obj("LevelRoot", null).AddComponent<LevelRoot>());
    }

    // A new object under the parent, with its tag and components.
    static GameObject Obj(string name, GameObject parent, string tag = null, params Type[] components)
    {
        GameObject go = new GameObject(name, components);
        if (parent != null)
            go.transform.parent = parent.transform;
        if (tag != null)
            go.tag = tag;
        return go;
    }

    // Level root > managers (kept through the loads) > the game managers, the interface and the UI camera.
    static void Startup()
    {
        GameObject root = Obj("LevelRoot", null, null, typeof(LevelRoot));
        GameObject managers = Obj("Managers", root, null, typeof(Managers), typeof(TimeManager), typeof(SoundsManager), typeof(Localizations));
        GameObject gameManagers = Obj("GameManagers", managers, "GameManagers", typeof(RR_GameManager), typeof(Garage),
            typeof(LocalizationUtils), typeof(RR_Achievements), typeof(CheatsManager), typeof(NorronorAPIManager));
        SetPrefabs(gameManagers.GetComponent<RR_GameManager>());
        RR_OffgameSoundsManager sounds = gameManagers.AddComponent<RR_OffgameSoundsManager>();
        sounds.click = new AudioClip("click", 0.2f);
        sounds.music = new AudioClip("music", 90f);
        sounds.interfaceMusic = new AudioClip("interfaceMusic", 90f);
        sounds.endGame = new AudioClip("endGame", 3f);
        sounds.unlock = new AudioClip("unlock", 1f);
        sounds.unlockPopup = new AudioClip("unlockPopup", 1f);
        sounds.rewardPanel = new AudioClip("rewardPanel", 1f);
        Obj("Interface", managers, "Interface", typeof(RR_Interface));
        Obj("UICamera", managers, null, typeof(Camera), typeof(MovieClipOverlayCameraBehaviour));
    }
}
