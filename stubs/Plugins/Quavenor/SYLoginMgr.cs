// Stand-in for the Quavenor SDK's SYLoginMgr (not the SDK): sign-in answers at once with the local user of this
// machine and profile (an id kept in PlayerPrefs) and a new token; pay always answers at once that it is not
// available, so nothing is ever paid; there is no account server, so registering only logs.
using System;
using System.Collections;
using UnityEngine;

public class SYLoginMgr
{
    const string UserIDKey = "sy_local_user_id";
    const string PayNotAvailable = "s_pay_not_available";

    static readonly SYLoginMgr s_instance = new SYLoginMgr();
    public static SYLoginMgr instance { get { return s_instance; } }

    public void StartLogin(ISyPlatformListener listener)
    {
        string userID = LocalUserID();
        Debug.Log("SYLoginMgr (stand-in): signed in as local user " + userID);
        listener.OnLoginReturn("ok", userID, Guid.NewGuid().ToString("N"));
    }

    public IEnumerator Logout()
    {
        Debug.Log("SYLoginMgr (stand-in): signed out");
        yield break;
    }

    // payInfo: the caller's order (not read: the purchase is never made)
    public void StartPay(object payInfo, ISyPlatformListener listener)
    {
        Debug.Log("SYLoginMgr (stand-in): pay not available, purchase not completed");
        listener.OnPayReturn(LocalUserID(), PayNotAvailable);
    }

    public void SYRequestRegister(string userName, string password, string channel)
    {
        Debug.Log("SYLoginMgr (stand-in): register \"" + userName + "\" (" + channel + "): no account server, nothing recorded");
    }

    static string LocalUserID()
    {
        string userID = PlayerPrefs.GetString(UserIDKey);
        if (string.IsNullOrEmpty(userID))
        {
            userID = "local_" + Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(UserIDKey, userID);
        }
        return userID;
    }
}
