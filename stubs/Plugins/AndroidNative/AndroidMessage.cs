// Stand-in for the Android Native plug-in's AndroidMessage (not the plug-in): a native message popup, here a log line.
using UnityEngine;

public static class AndroidMessage
{
    public static void Create(string title, string message) { Debug.Log("AndroidMessage (stand-in): " + title + ": " + message); }
}
