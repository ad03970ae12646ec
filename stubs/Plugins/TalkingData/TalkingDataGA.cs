// Stand-in for the TalkingData analytics SDK's TalkingDataGA (not the SDK): the session start and end, written to the
// log only; nothing is sent anywhere.
using UnityEngine;

public static class TalkingDataGA
{
    public static void OnStart(string appId, string channelId) { Debug.Log("TalkingData (stand-in): OnStart " + appId + " " + channelId); }
    public static void OnEnd() { Debug.Log("TalkingData (stand-in): OnEnd"); }
}
