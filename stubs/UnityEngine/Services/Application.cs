// Stand-in for Unity's UnityEngine.Application, RuntimePlatform and NetworkReachability (engine stand-in): paths from StandInSettings, level loads through StandInEngine, log callbacks.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        OSXDashboardPlayer = 4,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public sealed class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static LogCallback s_LogCallback;
        static LogCallback s_LogCallbackThreaded;
        static NetworkReachability s_Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        static volatile bool s_QuitRequested;

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isWebPlayer { get { return false; } }
        public static bool isLoadingLevel { get { return false; } }
        /// <summary>
        /// Fixed to WindowsPlayer here, while Unity reports the platform the player actually runs
        /// on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
        public static string unityVersion { get { return "4.6.0f1"; } }
        public static bool genuine { get { return true; } }
        public static bool genuineCheckAvailable { get { return false; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Unity reports the device's real network state; here it stays at the local-area value
        /// unless StandInSetInternetReachability changes it.
        /// </summary>
        public static NetworkReachability internetReachability { get { return s_Reachability; } }

        public static string persistentDataPath { get { return Slashes(StandInSettings.PersistentDataPath); } }
        public static string dataPath { get { return Slashes(StandInSettings.DataPath); } }
        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
        public static string temporaryCachePath { get { return Slashes(Path.Combine(Path.GetTempPath(), "game-standin-cache")); } }
        public static string absoluteURL { get { return "file://" + dataPath; } }

        public static string loadedLevelName { get { return StandInEngine.loadedLevelName; } }
        public static int loadedLevel { get { return StandInEngine.loadedLevel; } }

        public static void LoadLevel(string name) { StandInEngine.LoadLevelNow(name); }
        public static void LoadLevel(int index) { StandInEngine.LoadLevelNow(index.ToString()); }
        // Scenes are not written, so an additive load adds nothing.
        public static void LoadLevelAdditive(string name) { }
        public static void LoadLevelAdditive(int index) { }
        /// <summary>
        /// Unlike Unity, whose async load runs across later frames, the level is loaded before this
        /// returns and the operation object is only a placeholder.
        /// </summary>
        public static AsyncOperation LoadLevelAsync(string name) { LoadLevel(name); return new AsyncOperation(); }
        public static AsyncOperation LoadLevelAsync(int index) { LoadLevel(index); return new AsyncOperation(); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return new AsyncOperation(); }

        // Quit only records the request; the host reads StandInQuitRequested and stops its loop.
        public static void Quit() { s_QuitRequested = true; Console.Out.WriteLine("[Application] Quit"); }
        public static bool StandInQuitRequested { get { return s_QuitRequested; } set { s_QuitRequested = value; } }

        /// <summary>
        /// Only writes the URL to the console; Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) { Console.Out.WriteLine("[Application] OpenURL " + url); }
        public static void ExternalCall(string functionName, params object[] args)
        {
            Console.Out.WriteLine("[Application] ExternalCall " + functionName + "(" + (args == null ? "" : string.Join(", ", Array.ConvertAll(args, a => a == null ? "null" : a.ToString()))) + ")");
        }
        public static void ExternalEval(string script) { Console.Out.WriteLine("[Application] ExternalEval " + script); }

        public static void RegisterLogCallback(LogCallback handler) { s_LogCallback = handler; }
        public static void RegisterLogCallbackThreaded(LogCallback handler) { s_LogCallbackThreaded = handler; }

        public static void StandInSetInternetReachability(NetworkReachability reachability) { s_Reachability = reachability; }

        internal static void StandInDispatchLog(string condition, string stackTrace, LogType type)
        {
            Debug.CallHandler(s_LogCallback, condition, stackTrace, type);
            Debug.CallHandler(s_LogCallbackThreaded, condition, stackTrace, type);
        }

        static string Slashes(string path) { return path.Replace('\\', '/').TrimEnd('/'); }
    }
}
