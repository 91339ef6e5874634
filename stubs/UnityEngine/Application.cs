// Stand-in for the Unity engine (UnityEngine): Application (scene loading, browser calls printed), Screen, and the offline WWW / AssetBundle. Not the real engine.
using System;

namespace UnityEngine
{
    public static class Application
    {
        internal static string s_loadedLevelName = "";

        public static string loadedLevelName { get { return s_loadedLevelName; } }

        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isWebPlayer { get { return false; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        // Completes in the coming frame: the old scene goes, the registered scene is built.
        public static AsyncOperation LoadLevelAsync(string levelName) { return Runtime.QueueLoad(levelName); }

        // The engine switches at the end of the frame; here it switches in the coming frame, as LoadLevelAsync.
        public static void LoadLevel(string levelName) { Runtime.QueueLoad(levelName); }

        public static bool CanStreamedLevelBeLoaded(string levelName) { return true; }
        public static float GetStreamProgressForLevel(string levelName) { return 1f; }

        // A browser would run these; here they are printed.
        public static void ExternalEval(string script) { Console.WriteLine("ExternalEval: " + script); }

        public static void ExternalCall(string functionName, params object[] args)
        {
            Console.WriteLine("ExternalCall: " + functionName + "(" + string.Join(", ", args ?? new object[0]) + ")");
        }

        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

        public static void Quit() { Console.WriteLine("Application.Quit"); }
    }

    public static class Screen
    {
        public static int width { get { return 800; } }
        public static int height { get { return 600; } }
        public static bool fullScreen { get; set; }
        public static bool showCursor { get; set; } = true;
        public static bool lockCursor { get; set; }
    }

    // There is no network: a request completes in the next frame with an error.
    public class WWW : IDisposable
    {
        readonly string m_url;
        readonly int m_frame;

        public WWW(string url)
        {
            m_url = url;
            m_frame = Time.frameCount;
        }

        public WWW(string url, byte[] postData) : this(url) { }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        public string url { get { return m_url; } }
        public bool isDone { get { return Time.frameCount > m_frame; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get { return isDone ? "offline" : null; } }
        public string text { get { return ""; } }
        public byte[] bytes { get { return new byte[0]; } }
        public AssetBundle assetBundle { get { return null; } }
        public Texture2D texture { get { return null; } }

        public void Dispose() { }
    }

    public class AssetBundle : Object
    {
        public Object mainAsset { get { return null; } }
        public Object Load(string name) { return null; }
        public Object Load(string name, Type type) { return null; }
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
