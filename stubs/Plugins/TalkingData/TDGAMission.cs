// Stand-in for the TalkingData analytics SDK's TDGAMission (not the SDK): missions begun, completed and failed,
// written to the log only; nothing is sent anywhere.
using UnityEngine;

public static class TDGAMission
{
    public static void OnBegin(string missionId) { Debug.Log("TalkingData (stand-in): OnBegin " + missionId); }
    public static void OnCompleted(string missionId) { Debug.Log("TalkingData (stand-in): OnCompleted " + missionId); }
    public static void OnFailed(string missionId, string cause) { Debug.Log("TalkingData (stand-in): OnFailed " + missionId + " " + cause); }
}
