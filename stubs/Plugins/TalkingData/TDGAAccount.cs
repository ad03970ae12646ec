// Stand-in for the TalkingData analytics SDK's TDGAAccount (not the SDK): the player's account, server and level,
// written to the log only; nothing is sent anywhere.
using UnityEngine;

public class TDGAAccount
{
    readonly string m_accountId;

    TDGAAccount(string accountId) { m_accountId = accountId; }

    public static TDGAAccount SetAccount(string accountId)
    {
        Debug.Log("TalkingData (stand-in): SetAccount " + accountId);
        return new TDGAAccount(accountId);
    }

    public void SetGameServer(string gameServer) { Debug.Log("TalkingData (stand-in): " + m_accountId + " SetGameServer " + gameServer); }
    public void SetLevel(int level) { Debug.Log("TalkingData (stand-in): " + m_accountId + " SetLevel " + level); }
}
