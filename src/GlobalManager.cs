/*
 * Sets itself up as the single global manager on the start object. Awake records the instance and
 * the persistent root, creates the pool and scene roots, attaches the other manager components and
 * registers every game state by name in a FSM of GameState. OnStart enters Update, and each frame
 * the component drives the state machine, whose current state also answers currentBattleState.
 * Static helpers cover random numbers, building hierarchy by path, prefab loading, hit testing UI
 * buttons by hand, and battlefield directions and target search, all measured from GridManager's
 * reference transform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 启动对象上的全局管理器：创建根节点，挂上其他管理器组件，管理游戏状态
public class GlobalManager : XSmartBehaviour
{
    /// <summary>
    /// Set in Awake; static accessors that read it, such as requestMgr, need Awake to have run
    /// first.
    /// </summary>
    private static GlobalManager s_instance;

    public static GlobalManager instance
    {
        get { return s_instance; }
    }

    // 主角
    public static GameObject main_actor;
    // 当前战斗中本机玩家一方（a 方）的角色
    public static GameObject main_combat_actor;

    // 战斗用的随机数（开战时按 seed 播种，回放得到同样的战斗）
    public static XRandom combatRandom = XRandom.NewXRandom();

    // 常驻根节点：管理器所在
    public static GameObject root;
    // 对象池节点
    public static GameObject pool_node;
    // 头顶信息等 HUD 的根节点
    public static GameObject hudRoot;
    // 当前场景的根节点（随场景加载重建）
    public static GameObject sceneRoot { get; set; }

    /// <summary>
    /// An unseeded generator kept apart from combatRandom, so drawing from it does not move the
    /// seeded combat sequence.
    /// </summary>
    public static System.Random random = new System.Random();

    // [a, b] 之间的随机整数（含 b）
    public static int GetRandomRangeInt(int a, int b)
    {
        // Next excludes its upper bound, hence b + 1: GetRandomRangeInt(1, 3) calls Next(1, 4) and
        // yields 1, 2 or 3.
        return random.Next(a, b + 1);
    }

    public static bool isQuitting
    {
        get { return PlayerLoop.isQuitting; }
    }

    // 场景的主摄像机
    public static Camera mainCamera
    {
        get { return Camera.main; }
    }

    // 服务器时间：主角的 PropertyCDController 与服务器同步的时间；还没有主角时用本机时间
    public static DateTime serverTime
    {
        // Unity's bool conversion treats a destroyed main_actor as absent too, so the local clock
        // is used then as well.
        get { return main_actor ? main_actor.GetPropertyCDController().serverTime : DateTime.Now; }
    }

    /// <summary>
    /// The GotoState overloads below are the only code here that switches it; StartBattle also asks
    /// it which state names exist.
    /// </summary>
    private FSM<GameState> m_stateMachine = new FSM<GameState>();

    public GameState currentState
    {
        get { return m_stateMachine.current; }
    }

    // UI 摄像机
    public static Camera uiCamera
    {
        get { return UIMgr.instance.uiCamera; }
    }

    // 当前的战斗状态（不在战斗中为 null）
    public BattleState currentBattleState
    {
        // The as-cast gives null whenever the current state is not a BattleState, and also before
        // any state has started.
        get { return currentState as BattleState; }
    }

    // 新手引导
    public GuideManager guideMgr
    {
        get;
        private set;
    }

    // 网络请求
    public static RequestManager requestMgr
    {
        // Reads through s_instance, so it only works once Awake has stored the instance.
        get { return s_instance.m_requestMgr; }
    }

    private RequestManager m_requestMgr;

    public XHttp http
    {
        get;
        private set;
    }

    // 会话等全局属性（session_id、node_id）
    public PropController globalProperties
    {
        get;
        private set;
    }

    // 平台登录的用户信息
    public JsonTree userInfo
    {
        get;
        set;
    }

    // 当前场景 {scene_name, loaded}
    public JsonTree currentScene
    {
        get;
        set;
    }

    // 全局事件
    public EventController eventService
    {
        get;
        private set;
    }

    void Awake()
    {
        // Stored first, because components added below get their Awake during AddComponent, and
        // anything they run then already sees the instance and root.
        s_instance = this;

        root = gameObject;
        // Keeps the root alive across scene loads, together with every manager component and the
        // pool node under it.
        DontDestroyOnLoad(root);
        pool_node = root.CheckCreateChildObject("pool_node");
        // Created as a top-level object, not under root, so DontDestroyOnLoad does not cover it.
        sceneRoot = CheckCreateGameObject("/SceneRoot");

        eventService = gameObject.CheckAddComponent<EventController>();
        gameObject.CheckAddComponent<ResourceManager>();
        gameObject.CheckAddComponent<AssetBundleManager>();
        gameObject.CheckAddComponent<EmptyObjectPool>();
        gameObject.CheckAddComponent<ResourceObjectPool>();
        gameObject.CheckAddComponent<XStyleMgr>();
        gameObject.CheckAddComponent<UIMgr>();
        // Placed after UIMgr is added, since it reads UIMgr.instance.uiRoot.
        hudRoot = UIMgr.instance.uiRoot.CheckCreateChildObject("HudRoot");
        hudRoot.CheckAddComponent<HudMgr>();
        globalProperties = gameObject.CheckAddComponent<PropController>();
        http = gameObject.CheckAddComponent<XHttp>();
        // Kept in a field for the static requestMgr accessor.
        m_requestMgr = gameObject.CheckAddComponent<RequestManager>();
        gameObject.CheckAddComponent<LoadingMgr>();
        gameObject.CheckAddComponent<TipManager>();
        gameObject.CheckAddComponent<AnalysisMgr>();
        gameObject.CheckAddComponent<TestManager>();
        guideMgr = gameObject.CheckAddComponent<GuideManager>();
        gameObject.CheckAddComponent<CombatFreezeController>();
        gameObject.CheckAddComponent<ScreenEffectManager>();

        // 语言在下载状态公告之前就要确定
        LocalizationMgr.instance.Start();

        // Each state is keyed by the name passed here, and one class can serve several names:
        // SpawnBattleState serves mainline and cave, and ArenaBattleState serves arena and
        // playback. StartBattle's type must be one of these names.
        m_stateMachine.AddState(new UpdateState("Update", this));
        m_stateMachine.AddState(new UserPlatformLoginState("UserPlatformLogin", this));
        m_stateMachine.AddState(new HistoricalBackgroundState("historical_background", this));
        m_stateMachine.AddState(new NewbieGuideState("newbieGuide", this));
        m_stateMachine.AddState(new CityState("City", this));
        m_stateMachine.AddState(new ExploreState("Explore", this));
        m_stateMachine.AddState(new SpawnBattleState("mainline", this));
        m_stateMachine.AddState(new SpawnBattleState("cave", this));
        m_stateMachine.AddState(new BloodBattleState("blood_battle", this));
        m_stateMachine.AddState(new NewbieGuideBattleState("newbieGuideBattle", this));
        m_stateMachine.AddState(new ArenaBattleState("arena", this));
        // 战报回放：竞技场的规则，战报的种子
        m_stateMachine.AddState(new ArenaBattleState("playback", this));
    }

    // 启动后先检查更新
    protected override void OnStart()
    {
        // The first switch: nothing is current yet, so no state is asked CanTransferTo or ended.
        GotoState("Update");
    }

    protected override void OnFrameUpdate()
    {
        // Update runs first and may switch states, so OnFrameUpdate reaches whichever state is
        // current afterwards, and only if that state is started.
        m_stateMachine.Update();
        m_stateMachine.OnFrameUpdate();
    }

    // 进入状态，等到新状态的场景加载完
    public IEnumerator GotoStateAsync(string name)
    {
        return GotoStateAsync(name, null);
    }

    public IEnumerator GotoStateAsync(string name, JsonTree ps)
    {
        GotoState(name, ps);
        // Gives the new state one frame before the loading flags are polled.
        yield return null;
        // 等到场景加载完，它的完成回调（如主城显示主界面）也做完
        while ((currentScene != null && !currentScene.GetBool("loaded")) || !LoadingMgr.instance.isLoadOver)
        {
            // Loops while the scene record says it is not loaded or LoadingMgr is still loading;
            // with a null currentScene only the LoadingMgr check remains.
            yield return null;
        }
    }

    // 配置加载之后的初始化
    public IEnumerator LateInit()
    {
        LocalizationMgr.instance.LateStart();
        SettingMgr.instance.Start();
        TipManager.instance.Init();
        yield break;
    }

    // 服务器当天的重置时间（6 点）
    public static DateTime todayResetTime
    {
        get { return XDateEx.GetSpecifiedHourTime(6, 0); }
    }

    // [a, b] 之间的随机数
    public static float GetRandomRange(float a, float b)
    {
        // Unity's float Range includes both ends.
        return UnityEngine.Random.Range(a, b);
    }

    // 继续播放暂停的背景音乐
    public void ResumeBackGroundMusic()
    {
        AudioSource bgm = root.GetComponent<AudioSource>();
        // Only a source that has a clip and is stopped is started, so a track that is playing is
        // not restarted from the beginning.
        if (bgm != null && bgm.clip != null && !bgm.isPlaying)
        {
            bgm.Play();
        }
    }

    public void GotoState(string name)
    {
        GotoState(name, null);
    }

    public void GotoState(string name, JsonTree ps)
    {
        // restartSame is true, so asking for the state that is already current restarts it with ps
        // instead of doing nothing; pauseCurrent is false, so the old state is ended, not paused.
        m_stateMachine.GotoState(name, true, false, ps);
    }

    public void Quit()
    {
        Application.Quit();
    }

    // 询问后退出游戏
    public void AskQuit(object param)
    {
        // Quit runs only when the player confirms in the OK/Cancel box.
        UIMgr.instance.ShowOKCancelMessageBox("s_ask_quit_game", Quit);
    }

    // 开战：type 为战斗状态名；ps 的 seed（没有时取当前时间）播种战斗随机数
    public void StartBattle(string type, JsonTree ps)
    {
        object seed = ps.GetObject("seed");
        // A seed in ps is read as a long and truncated to 32 bits, so -1 becomes 4294967295;
        // without a seed, combatRandom.InitSeed supplies a new one.
        uint combatSeed = seed != null ? unchecked((uint)Convert.ToInt64(seed)) : combatRandom.InitSeed();
        combatRandom.SetSeed(combatSeed);
        // Writes the seed actually used back into ps, so the state started below receives exactly
        // that value.
        ps.SetObject("seed", combatSeed);

        // Seeding happens before this check, so an unknown type still reseeds combatRandom and is
        // then only logged.
        if (!m_stateMachine.HaveState(type))
        {
            Debug.LogError("unknown battle type " + type);
            return;
        }
        GotoState(type, ps);
    }

    // 以 refPos 为准，沿进攻方向 near 到 far 格内的单位（targetCamp 相对于 attackerCamp），近的在前，最多 limit 个（0 为不限）
    public List<GameObject> FindXObjectsByLineMode(string attackerCamp, TARGET_CAMP targetCamp, Vector3 refPos,
        int near, int far, Predicate<GameObject> filter = null, int limit = 0)
    {
        List<GameObject> candidates = new List<GameObject>();
        BattleState battle = currentBattleState;
        if (targetCamp == TARGET_CAMP.CORPSE)
        {
            // Corpses are taken from the battle's corpse list as they are, without the living
            // filter that the formations get.
            candidates.AddRange(battle.GetCorpseList());
        }
        else
        {
            // A formation is included when both sides are targeted or when it is not the
            // attacker's own; an attacker in the a camp therefore searches only b's formation, and
            // a camp that matches neither side gets both.
            if (targetCamp == TARGET_CAMP.ENEMY_AND_SELF_TREAM || attackerCamp != battle.aPlayerCamp)
            {
                candidates.AddRange(battle.aPlayerFormation);
            }
            if (targetCamp == TARGET_CAMP.ENEMY_AND_SELF_TREAM || attackerCamp != battle.bPlayerCamp)
            {
                candidates.AddRange(battle.bPlayerFormation);
            }
            // Drops null and dead units; IsNullOrDead checks for null before it reads hp.
            candidates.RemoveAll(o => o.IsNullOrDead());
        }

        int refX, refZ;
        // Only refZ is used below; the row distance ignores x.
        GridManager.instance.GetGridXZ(refPos, out refX, out refZ);
        List<GameObject> found = candidates.FindAll(o =>
        {
            if (o == null)
            {
                return false;
            }
            int x, z;
            GridManager.instance.GetGridXZ(o, out x, out z);
            // Distance counts rows along the attack axis: with refZ 3, near 1 and far 2, units on
            // z 1, 2, 4 and 5 pass, and units on z 3 do not.
            int dist = Mathf.Abs(z - refZ);
            return dist >= near && dist <= far && (filter == null || filter(o));
        });
        // Orders by squared horizontal distance to refPos, which avoids square roots; List.Sort is
        // unstable, so units at equal distance have no fixed order.
        found.Sort((a, b) => GridManager.SqrDistanceXZ(a.GetPosition(), refPos).CompareTo(GridManager.SqrDistanceXZ(b.GetPosition(), refPos)));
        // Keeps only the first limit entries, which are the nearest; a limit of 0 or below keeps
        // all of them.
        if (limit > 0 && found.Count > limit)
        {
            found.RemoveRange(limit, found.Count - limit);
        }
        return found;
    }

    // 按路径查找根节点下的对象，没有则逐级创建
    public static GameObject CheckCreateGameObject(string path)
    {
        // A path starting with a slash makes GameObject.Find search from the scene roots, and it
        // only finds active objects.
        GameObject go = GameObject.Find(path);
        if (go != null)
        {
            return go;
        }

        GameObject parent = null;
        // The first segment is looked up as a root object and each later one as a direct child of
        // the previous one; missing segments are created, so "/A/B" with only A present adds B
        // under A.
        foreach (string name in path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
        {
            go = parent == null ? GameObject.Find("/" + name) : parent.FindSubObject(name);
            if (go == null)
            {
                go = new GameObject(name);
                if (parent != null)
                {
                    // A created root segment stays unparented; created children are placed at
                    // their parent's origin through SetParent with resetLocal.
                    go.SetParent(parent, true);
                }
            }
            parent = go;
        }
        return go;
    }

    public static GameObject CreateEmptyObject(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.SetParent(parent, true);
        return go;
    }

    // 加载预制体放在 parent 下
    public static GameObject CreatePrefab(GameObject parent, string path)
    {
        GameObject prefab = Resources.Load<GameObject>(path);
        if (prefab == null)
        {
            Debug.LogError("fail to load prefab " + path);
            return null;
        }

        GameObject go = UnityEngine.Object.Instantiate(prefab);
        // Instantiate names the copy with a (Clone) suffix; restoring the prefab's name keeps
        // name-based child lookups working.
        go.name = prefab.name;
        // A null parent leaves the instance at the scene root with its local position, rotation
        // and scale reset.
        go.SetParent(parent, true);
        return go;
    }

    public AudioClip LoadAudioClip(string path)
    {
        return Resources.Load<AudioClip>(path);
    }

    // UI 上点击处的按钮（按深度最上面的）
    static GameObject RayCast2D(Vector3 pos)
    {
        GameObject hit = null;
        // Starts below any real depth, so the first hit is taken until a widget with a higher
        // depth also covers the point.
        int depth = int.MinValue;
        foreach (UIButton btn in UIMgr.instance.uiRoot.GetComponentsInChildren<UIButton>())
        {
            BoxCollider box = btn.GetComponent<BoxCollider>();
            UIWidget w = btn.GetComponent<UIWidget>();
            // A button without an enabled BoxCollider or without a UIWidget cannot be hit.
            if (box == null || !box.enabled || w == null)
            {
                continue;
            }
            Vector3[] corners = w.worldCorners;
            // NGUI worldCorners run bottom-left, top-left, top-right, bottom-right, so corners 0
            // and 2 bound the rectangle; pos must be in the UI's world space, and at equal depth
            // the earlier button wins.
            if (pos.x >= corners[0].x && pos.x <= corners[2].x && pos.y >= corners[0].y && pos.y <= corners[2].y && w.depth > depth)
            {
                hit = btn.gameObject;
                depth = w.depth;
            }
        }
        return hit;
    }

    public static void RayCast2DClick(Vector3 pos)
    {
        GameObject go = RayCast2D(pos);
        if (go != null)
        {
            // With DontRequireReceiver, a hit object that has no OnClick handler raises no error.
            go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }
    }

    public static void RayCast2DPress(Vector3 pos, bool isPress)
    {
        GameObject go = RayCast2D(pos);
        if (go != null)
        {
            go.SendMessage("OnPress", isPress, SendMessageOptions.DontRequireReceiver);
        }
    }

    // 屏幕点击处（指定层）的物体
    public static GameObject RaycastByScreenPos(string layer)
    {
        RaycastHit hit;
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
        // The mask holds only the named layer's bit, and the ray has no length limit.
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer(layer)))
        {
            return hit.collider.gameObject;
        }
        return null;
    }

    //////////////////////////战场方位：以格子参考点为准//////////////////////////

    // a 方的进攻方向
    public static Vector3 GetAttackDirection()
    {
        // Comes from GridManager's reference transform, the frame that all the battlefield
        // direction helpers here share.
        return GridManager.instance.GetRefTransform().forward;
    }

    public Vector3 GetMidLineOrigin()
    {
        return GridManager.instance.GetRefTransform().position;
    }

    public Vector3 GetRightDirection()
    {
        return GridManager.instance.GetRefTransform().right;
    }

    public Vector3 GetUpDirection()
    {
        return GridManager.instance.GetRefTransform().up;
    }

    // 地面高度：战场是平的
    public static float GetHeight(float x, float z)
    {
        // x and z are ignored; every point gets the reference transform's height.
        return GridManager.instance.GetRefTransform().position.y;
    }

    public static void Assert(bool cond)
    {
        Assert(cond, "assert failed");
    }

    public static void Assert(bool cond, string desc)
    {
        // Logs the message with the current stack trace and carries on, without throwing.
        if (!cond)
        {
            Debug.LogError(desc + "\n" + Environment.StackTrace);
        }
    }

    public static void LogException(Exception e)
    {
        Debug.LogException(e);
    }
}
