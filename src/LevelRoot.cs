using UnityEngine;

/// <summary>
/// The root object of a scene: every object of the level hangs under it, so one broadcast from it
/// reaches the whole level. The game's managers (the object tagged "GameManagers" and the objects
/// beside it, the interface among them) are built once, in the first scene, and are kept through
/// the scene loads; the interface unparents them before each load, and the new scene's level root
/// takes them back under itself.
/// </summary>
public class LevelRoot : MonoBehaviour
{
    private static LevelRoot instance = null;

    /// <summary>
    /// The level root of the loaded scene, or null between scenes.
    /// </summary>
    public static LevelRoot Instance
    {
        get { return instance; }
    }

    public Transform Root
    {
        get { return transform; }
    }

    /// <summary>
    /// Called by the managers when a level or the garage starts: puts the managers back under this
    /// level root, so its broadcasts reach them, and keeps them for the next load.
    /// </summary>
    public void Initialize()
    {
        AdoptManagers();
    }

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // The first scene holds the managers from the start; they must already be kept when the
        // interface starts the first load.
        AdoptManagers();
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    private void AdoptManagers()
    {
        GameObject managers = GameObject.FindGameObjectWithTag("GameManagers");
        if (managers == null)
        {
            return;
        }

        // The managers' top object is the parent of the tagged object: the one the interface
        // unparents before a load. It is kept for the next load and put under this root.
        Transform managersRoot = managers.transform;
        if (managersRoot.parent != null && managersRoot.parent != transform)
        {
            managersRoot = managersRoot.parent;
        }
        // Marked while it stands alone, so the keep mark is its own and not its holder's.
        managersRoot.parent = null;
        DontDestroyOnLoad(managersRoot.gameObject);
        managersRoot.parent = transform;
    }
}
