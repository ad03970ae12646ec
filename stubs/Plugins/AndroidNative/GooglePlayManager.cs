// Stand-in for the Android Native plug-in's GooglePlayManager (not the plug-in): the signed-in player, here the local
// player of this machine and profile, whose id is kept in PlayerPrefs.
using System;
using UnityEngine;

public class GooglePlayPlayer
{
    public GooglePlayPlayer(string playerId) { this.playerId = playerId; }

    public string playerId { get; private set; }
}

public class GooglePlayManager
{
    const string PlayerIDKey = "gp_local_player_id";

    GooglePlayPlayer m_player;

    public GooglePlayPlayer player
    {
        get
        {
            if (m_player == null)
            {
                string playerId = PlayerPrefs.GetString(PlayerIDKey);
                if (string.IsNullOrEmpty(playerId))
                {
                    playerId = "local_" + Guid.NewGuid().ToString("N");
                    PlayerPrefs.SetString(PlayerIDKey, playerId);
                }
                m_player = new GooglePlayPlayer(playerId);
            }
            return m_player;
        }
    }
}
