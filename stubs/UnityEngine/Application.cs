// Stand-in for the Unity engine: Application, level loading, the platform, the data folders and the log callback.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static string sPersistentDataPath = "";
        internal static string sLoadedLevelName = "";

        public static event LogCallback logMessageReceived;

        // The game runs as the player on the device does (a handheld player, not an editor or desktop).
        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.IPhonePlayer; }
        }

        public static bool isPlaying
        {
            // Fixed at true here, whereas in Unity this is false in the editor outside play mode.
            get { return true; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get { return sPersistentDataPath; }
        }

        public static string loadedLevelName
        {
            get { return sLoadedLevelName; }
        }

        public static int loadedLevel
        {
            get { return Array.IndexOf(EngineLoop.sceneNames, sLoadedLevelName); }
        }

        public static int levelCount
        {
            get { return EngineLoop.sceneNames.Length; }
        }

        public static void LoadLevel(string name)
        {
            EngineLoop.RequestLevel(name);
        }

        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            return EngineLoop.RequestLevel(levelName);
        }

        public static void OpenURL(string url)
        {
            // This stub only logs the URL, where Unity hands it to the system to open.
            Debug.Log("OpenURL: " + url);
        }

        internal static void Report(string condition, string stackTrace, LogType type)
        {
            LogCallback callback = logMessageReceived;
            if (callback != null)
            {
                callback(condition, stackTrace, type);
            }
        }
    }
}
