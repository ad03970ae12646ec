// Stand-in for Unity's Input and Gizmos (not the Unity engine): there is no keyboard, mouse or editor view here; the
// player's taps arrive as typed screen commands (NGUI's UICamera), so no key is ever down.
namespace UnityEngine
{
    public enum KeyCode { None, X, LeftShift, LeftArrow, RightArrow, UpArrow, DownArrow, Escape }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
