/*
 * Loads the city scene, then waits until MainUI is shown before showing ActorCreateSuccessUI when
 * the state parameters carry new_actor.
 */
using System.Collections;

// 主城：加载主城场景，显示主界面；新建的角色先看创建成功的界面
public class CityState : GameState
{
    public CityState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
        LoadingMgr.instance.LoadScene("zhucheng", null, OnSceneOver);
    }

    private IEnumerator OnSceneOver(string name, JsonTree ps)
    {
        yield return m_owner.StartCoroutine(UIMgr.instance.ShowUIAsync("MainUI", null, false));
        if (state_ps != null && state_ps.GetBool("new_actor"))
        {
            UIMgr.instance.ShowUI("ActorCreateSuccessUI");
        }
    }
}
