/*
 * Holds the one login adapter and the one pay adapter the game uses, chosen from the "server"
 * config. Init must run before either adapter is read. It reads "login_platform" and
 * "pay_platform" and either builds the matching adapter or takes that platform's shared instance.
 * Logout and quitting go through whichever login adapter is current and run as coroutines on
 * GlobalManager. The adapter properties have public setters, so other code can replace the adapter
 * chosen here.
 */
using System.Collections;

public class UserPlatformMgr
{
    ILoginAdapter m_loginAdapter;
    IPayAdapter m_payAdapter;

    static UserPlatformMgr s_inst = new UserPlatformMgr();
    public static UserPlatformMgr instance { get { return s_inst; } }

    void Awake()
    {
    }

    public IEnumerator Init()
    {
        SelectLoginPlatformAdapter();
        SelectPayPlatformAdapter();
        yield return "ok";
    }

    public string curPayChannelID { get { return ConfigManager.GetConfig("server").GetString("pay_platform"); } }
    public string curRechargeShopID
    {
        get
        {
            string rechargeShopID = ConfigManager.GetConfig("server").GetString("recharge_shop_id");
            // When "recharge_shop_id" is null or empty, the pay channel ID is used instead.
            if (string.IsNullOrEmpty(rechargeShopID)) rechargeShopID = curPayChannelID;
            return rechargeShopID;
        }
    }
    public string curLoginChannelID { get { return ConfigManager.GetConfig("server").GetString("login_platform"); } }

    void SelectLoginPlatformAdapter()
    {
        string s = ConfigManager.GetConfig("server").GetString("login_platform");
        // A name that matches no case leaves the adapter unchanged, so it is still null after a
        // first Init and the error below is logged. With "quavenor" in both settings, login and pay
        // each get their own new SYPlatformAdapter and share no state.
        switch (s)
        {
            case "quavenor":
                currentLoginAdapter = new SYPlatformAdapter();
                break;
			case "google-play":
				currentLoginAdapter = new GooglePlayLoginAdapter();
				break;
			case "lj":
                currentLoginAdapter = LJSDK.Instance;
                break;
        }
        if (currentLoginAdapter == null)
        {
            UnityEngine.Debug.LogError("bad login adapter config!");
        }
    }

    void SelectPayPlatformAdapter()
    {
        string s = ConfigManager.GetConfig("server").GetString("pay_platform");
        switch (s)
        {
            case "quavenor":
                currentPayAdapter = new SYPlatformAdapter();
                break;
			case "google-play":
				currentPayAdapter = GooglePlayPayAdapter.instance;
				break;
			case "lj":
                currentPayAdapter = LJSDK.Instance;
                break;
        }
        // A missing pay adapter only logs a warning, while a missing login adapter logs an error.
        if (currentPayAdapter == null)
        {
            UnityEngine.Debug.LogWarning("no pay adapter config!");
        }
    }

    public ILoginAdapter currentLoginAdapter
    {
        get { return m_loginAdapter; }
        set { m_loginAdapter = value; }
    }

    public IPayAdapter currentPayAdapter
    {
        get { return m_payAdapter; }
        set { m_payAdapter = value; }
    }

    public IEnumerator StartLogout()
    {
        // This reads the singleton's adapter, not this object's field; here the two are the same
        // object.
        ILoginAdapter loginAdapter = UserPlatformMgr.instance.currentLoginAdapter;
        if (loginAdapter != null)
        {
            // The adapter's coroutine runs on GlobalManager, and this coroutine waits for it to
            // finish. With no adapter, it just yields once.
            yield return GlobalManager.instance.StartCoroutine(loginAdapter.StartLogout());
        }
        yield return null;
    }

    public IEnumerator StartExitGame()
    {
        ILoginAdapter loginAdapter = UserPlatformMgr.instance.currentLoginAdapter;
        if (loginAdapter != null)
        {
            yield return GlobalManager.instance.StartCoroutine(loginAdapter.StartExitGame());
        }
        yield return null;
    }
}
