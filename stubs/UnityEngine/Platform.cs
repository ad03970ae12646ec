// Stand-ins for SystemInfo and AudioListener (not the Unity engine): this machine's figures, a volume that is kept.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static int systemMemorySize { get { return (int)(System.GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
