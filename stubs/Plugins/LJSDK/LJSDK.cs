// Stand-in for the LJ SDK's LJSDK (not the SDK): the login and pay adapter of the "lj" platform. It implements the
// game's ILoginAdapter and IPayAdapter, so it is compiled into the game's project (Program.csproj) and has no project
// of its own. Sign-in answers at once with the local user of this machine and profile (an id kept in PlayerPrefs) and
// a new token; pay always answers that it is not available, so nothing is ever paid.
using System;
using System.Collections;
using UnityEngine;

public class LJSDK : ILoginAdapter, IPayAdapter
{
    const string UserIDKey = "lj_local_user_id";
    const string PayNotAvailable = "s_pay_not_available";

    static readonly LJSDK s_instance = new LJSDK();
    public static LJSDK Instance { get { return s_instance; } }

    public IEnumerator StartLogin(JsonTree ps)
    {
        string userID = PlayerPrefs.GetString(UserIDKey);
        if (string.IsNullOrEmpty(userID))
        {
            userID = "local_" + Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(UserIDKey, userID);
        }
        Debug.Log("LJSDK (stand-in): signed in as local user " + userID);
        yield return JsonTree.Create("error", "ok", "userID", userID, "token", Guid.NewGuid().ToString("N"));
    }

    // signed out: back to the platform login, as the game's other login adapters do
    public IEnumerator StartLogout()
    {
        Debug.Log("LJSDK (stand-in): signed out");
        GlobalManager.instance.GotoState("UserPlatformLogin");
        yield break;
    }

    public IEnumerator StartExitGame()
    {
        GlobalManager.instance.AskQuit(null);
        yield return null;
    }

    public IEnumerator StartPay(JsonTree req)
    {
        Debug.Log("LJSDK (stand-in): pay not available, purchase not completed");
        req.SetString("error", PayNotAvailable);
        yield return req;
    }
}
