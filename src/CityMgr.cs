// 主城
public class CityMgr
{
    static CityMgr s_instance = new CityMgr();
    public static CityMgr instance
    {
        get { return s_instance; }
    }

    // 回到主城
    public void EnterCity()
    {
        GlobalManager.instance.GotoState("City");
    }
}
