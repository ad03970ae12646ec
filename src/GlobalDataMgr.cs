/*
 * Keeps the global data tree that a coroutine fetches from the server, and hands out named
 * subtrees of it.
 */
using System.Collections;

// 全局数据（各国的国王、国力等），进入游戏时向服务器取一次
public class GlobalDataMgr
{
    static GlobalDataMgr s_instance = new GlobalDataMgr();
    public static GlobalDataMgr instance
    {
        get { return s_instance; }
    }

    private JsonTree m_data = new JsonTree();

    public IEnumerator GlobalDataStartUp()
    {
        var w = GlobalManager.instance.StartCoroutine<ReqResult>(GlobalManager.requestMgr.RequestAsync("/globalData/startUp", new JsonTree(), false));
        yield return w.coroutine;
        // On any error other than ok, the previous data stays in place, which is empty at first.
        if (w.Value.error == "ok")
        {
            m_data = w.Value.res;
        }
    }

    // name 下的数据，没有时为空
    public JsonTree GetData(string name)
    {
        JsonTree data = m_data.GetSubJsonTree(name);
        // A fresh empty tree stands in for missing data, so callers can read from it without null
        // checks.
        return data != null ? data : new JsonTree();
    }
}
