/*
 * Game state for exploration, run by the global state machine; Start begins the scene load, and
 * the camera and UI steps wait for the load's completion callback.
 */
using System.Collections;

// 探索：加载探索场景，镜头进入探索状态，显示探索界面
public class ExploreState : GameState
{
    public ExploreState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
        LoadingMgr.instance.LoadScene("tansuo", null, OnSceneOver);
    }

    private IEnumerator OnSceneOver(string name, JsonTree ps)
    {
        GlobalManager.mainCamera.gameObject.CheckAddComponent<CameraController>().GotoState("Explore", new JsonTree());
        // The callback finishes only after the explore UI has been shown, because it yields on a
        // coroutine started through the owner.
        yield return m_owner.StartCoroutine(UIMgr.instance.ShowUIAsync("ExploreUI", null, false));
    }

    // 探索界面返回主城
    public override void ReturnToLastUI()
    {
        CityMgr.instance.EnterCity();
    }
}
