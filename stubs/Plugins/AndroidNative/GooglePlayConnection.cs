// Stand-in for the Android Native plug-in's Google Play connection (not the plug-in): connect() signs in the local
// player at once, reports a successful result and dispatches "player_connected"; disconnect() dispatches
// "player_disconnected".
using System;
using UnityEngine;
using UnionAssets.FLE;

public enum GPConnectionState { STATE_DISCONNECTED, STATE_CONNECTED }

public class GooglePlayConnectionResult
{
    public GooglePlayConnectionResult(bool isSuccess, int code)
    {
        IsSuccess = isSuccess;
        this.code = code;
    }

    public bool IsSuccess { get; private set; }
    public int code { get; private set; }  // 0: success
}

public class GooglePlayConnection : EventDispatcher
{
    public static GPConnectionState state { get; private set; }
    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

    public void connect()
    {
        state = GPConnectionState.STATE_CONNECTED;
        Debug.Log("GooglePlayConnection (stand-in): connected as local player " + SA_Singleton<GooglePlayManager>.instance.player.playerId);
        if (ActionConnectionResultReceived != null) ActionConnectionResultReceived(new GooglePlayConnectionResult(true, 0));
        dispatch("player_connected", null);
    }

    public void disconnect()
    {
        state = GPConnectionState.STATE_DISCONNECTED;
        Debug.Log("GooglePlayConnection (stand-in): disconnected");
        dispatch("player_disconnected", null);
    }
}
