// Stand-in for the Unity engine (UnityEngine): Application (scene loading, browser calls printed), Screen, and the offline WWW / AssetBundle. Not the real engine.
using System;

namespace UnityEngine
{
    public static class Application
    {
        internal static string s_loadedLevelName = "";

        public static string loadedLevelName { get { return s_loadedLevelName; } }

        // Completes in the coming frame: the old scene goes, the registered scene is built.
        public static AsyncOperation LoadLevelAsync(string levelName) { return Runtime.QueueLoad(levelName); }

        public static bool CanStreamedLevelBeLoaded(string levelName) { return true; }
        public static float GetStreamProgressForLevel(string levelName) { return 1f; }

        // A browser would run the script; here it is printed.
        public static void ExternalEval(string script) { Console.WriteLine("ExternalEval: " + script); }
    }

    public static class Screen
    {
        public static int width { get { return 800; } }
        public static int height { get { return 600; } }
    }

    // There is no network: a request completes in the next frame with an error.
    public class WWW
    {
        readonly int m_frame;

        public WWW(string url)
        {
            m_frame = Time.frameCount;
        }

        public WWW(string url, byte[] postData) : this(url) { }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        public bool isDone { get { return Time.frameCount > m_frame; } }
        public string error { get { return isDone ? "offline" : null; } }
        public AssetBundle assetBundle { get { return null; } }
    }

    public class AssetBundle : Object
    {
        public Object Load(string name, Type type) { return null; }
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
