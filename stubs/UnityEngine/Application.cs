// Stand-in for UnityEngine.Application (not the Unity engine): platform facts, the frame rate, the log callback,
// and scene loading, where a scene is the blank placeholder Resources/scene/<name>.prefab.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, OSXDashboardPlayer, WindowsWebPlayer, WindowsEditor,
        IPhonePlayer, Android, LinuxPlayer, WP8Player, WSAPlayerX86, WSAPlayerX64, WSAPlayerARM, WebGLPlayer
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static LogCallback s_logCallback;
        static string s_persistentDataPath;

        /// <summary>
        /// Always LinuxPlayer in this stub, whereas Unity reports the platform the player is
        /// actually running on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isMobilePlatform { get { return false; } }
        /// <summary>
        /// Starts at 30 in this stub; in Unity it starts at -1, which means the platform's default
        /// rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = 30;
        /// <summary>
        /// Always reports a local network in this stub, unlike Unity, which reports the device's
        /// current connection.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static string loadedLevelName { get; private set; } = string.Empty;

        // where PlayerPrefs and cached downloads live: PROGRAM_DATA, else a folder beside the program
        public static string persistentDataPath
        {
            get
            {
                if (s_persistentDataPath == null)
                {
                    s_persistentDataPath = Environment.GetEnvironmentVariable("PROGRAM_DATA");
                    if (string.IsNullOrEmpty(s_persistentDataPath)) s_persistentDataPath = Path.Combine(AppContext.BaseDirectory, "persistent");
                }
                Directory.CreateDirectory(s_persistentDataPath);
                return s_persistentDataPath;
            }
            set { s_persistentDataPath = value; }
        }

        public static void RegisterLogCallback(LogCallback handler) { s_logCallback = handler; }
        public static event LogCallback logMessageReceived;

        internal static void OnLog(string condition, string stackTrace, LogType type)
        {
            s_logCallback?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        public static void Quit() { PlayerLoop.Quit(); }

        // Destroys every root object not kept by DontDestroyOnLoad and instantiates the scene's placeholder.
        public static AsyncOperation LoadLevelAsync(string name)
        {
            AsyncOperation op = new AsyncOperation();
            PlayerLoop.AtFrameStart(() =>
            {
                foreach (GameObject go in GameObject.AllSceneObjects())
                    if (go.transform.parent == null && !go.m_dontDestroy) Object.DestroyImmediate(go);
                foreach (GameObject root in Resources.LoadRoots("scene/" + name)) Object.Instantiate(root).name = root.name;
                loadedLevelName = name;
                op.progress = 1f;
                op.isDone = true;
            });
            return op;
        }

        internal static void Reset()
        {
            s_logCallback = null;
            logMessageReceived = null;
            targetFrameRate = 30;
            loadedLevelName = string.Empty;
        }
    }
}
