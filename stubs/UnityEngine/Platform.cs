// Stand-ins for SystemInfo and AudioListener (not the Unity engine): this machine's figures, a volume that is kept.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static int systemMemorySize { get { return (int)(System.GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static string deviceUniqueIdentifier { get { return System.Environment.MachineName; } }
        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return System.Environment.MachineName; } }
        public static string operatingSystem { get { return System.Environment.OSVersion.ToString(); } }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
