/*
 * Runs the battle flow shared by all battle types. Start stores the two player objects, the
 * on_over callback, the time limit and the seed. The loading manager then calls StartLoad, which
 * builds side a and then side b through the overridable InitAPlayerParty and InitBPlayerParty.
 * When the scene is ready, LateStart switches to START, turns on automatic skill use and shows the
 * combat UI. Update ends the battle on timeout, and OnBattleOver is the hook subclasses extend.
 * The formations hang off the player objects, so queries such as FindEnemy and GetHero walk them
 * live.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 战斗状态的基类：a、b 两方玩家（阵营 "1"、"2"）及其阵型，场景加载时建立两方英雄，之后开战
// 战斗类型即状态名（GlobalManager.StartBattle），参数见 Start
public class BattleState : GameState, ILoadLevelCallback
{
    // 两方前排之间的格数
    protected const int PARTY_DIST = 8;

    protected GameObject m_aPlayer;
    protected GameObject m_bPlayer;
    protected string m_bgm;
    protected float m_progress;
    protected BATTLE_STATE m_battleState = BATTLE_STATE.END;
    protected XEventHandler m_onOverCb;

    private float m_startTime;
    private bool m_teamAutoUseActiveSkill;
    private List<GameObject> m_corpses = new List<GameObject>();

    public BattleState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

    // ps: a_player, b_player, on_over（XEventHandler）, max_battle_time（秒，0 为不限）, seed
    public override void Start(JsonTree ps)
    {
        base.Start(ps);
        m_aPlayer = ps.GetObject("a_player") as GameObject;
        m_bPlayer = ps.GetObject("b_player") as GameObject;
        m_onOverCb = ps.GetObject("on_over") as XEventHandler;
        maxBattleTime = ps.GetInt("max_battle_time");
        object seed = ps.GetObject("seed");
        // Only a boxed uint is accepted; a boxed int or a missing value gives seed 0.
        combatSeed = seed is uint ? (uint)seed : 0;
        // The state stays END until LateStart, so the time limit and active skills stay off during
        // loading.
        m_battleState = BATTLE_STATE.END;
        m_progress = 0;
        m_corpses.Clear();
        GlobalManager.main_combat_actor = m_aPlayer;
    }

    public override void End()
    {
        m_battleState = BATTLE_STATE.END;
        GlobalManager.main_combat_actor = null;
        base.End();
    }

    // 加载战斗场景：场景加载时建立两方（StartLoad），场景与资源都就绪后开战（LateStart）
    protected void LoadScene(string sceneName)
    {
        LoadingMgr.instance.LoadScene(sceneName, this, OnSceneReady);
    }

    IEnumerator OnSceneReady(string eventName, JsonTree ps)
    {
        LateStart();
        yield break;
    }

    public virtual IEnumerator StartLoad(string eventName, JsonTree ps)
    {
        m_progress = 0;
        // The sides are built one after the other, and progress reads 0, then 0.5 after side a,
        // then 1.
        yield return m_owner.StartCoroutine(InitAPlayerParty());
        m_progress = 0.5f;
        yield return m_owner.StartCoroutine(InitBPlayerParty());
        m_progress = 1;
    }

    public float GetLoadProgress()
    {
        return m_progress;
    }

    // a 方的队伍站在参考点，向进攻方向
    protected virtual IEnumerator InitAPlayerParty()
    {
        InitParty(m_aPlayer, aPlayerCamp, GetTeamHeros(m_aPlayer), GridManager.instance.ComposeGridID(
            GridManager.instance.GetRefPosGX(), GridManager.instance.GetRefPosGZ()));
        yield break;
    }

    // b 方的队伍站在对面，相向
    protected virtual IEnumerator InitBPlayerParty()
    {
        InitParty(m_bPlayer, bPlayerCamp, GetTeamHeros(m_bPlayer), GridManager.instance.ComposeGridID(
            GridManager.instance.GetRefPosGX(), GridManager.instance.GetRefPosGZ() + PARTY_DIST));
        yield break;
    }

    // 玩家上阵的英雄（属性 <战斗类型>.team 的英雄 uid）
    protected virtual List<JsonTree> GetTeamHeros(GameObject player)
    {
        List<JsonTree> heros = new List<JsonTree>();
        PropController propCtrl = player.GetPropController();
        // The team list is read from "<state name>.team", and only the keys of that tree are used,
        // each looked up with GetHero.
        JsonTree team = propCtrl.GetSubJsonTree(name + ".team");
        if (team != null)
        {
            foreach (var kv in team)
            {
                heros.Add(propCtrl.GetHero(kv.Key));
            }
        }
        return heros;
    }

    // 按排（formation_row）布阵：队首格子 headGrid 为第一排中间，后排向后，每排 3 个位置
    protected void InitParty(GameObject player, string camp, List<JsonTree> heros, int headGrid)
    {
        FormationController formation = player.GetFormationController();
        formation.ClearHeros();
        // Heroes are sorted before placement, so the index-based column below follows the sorted
        // order.
        FormationController.SortHeros(heros);

        int hx, hz;
        GridManager.instance.GetGridXZ(headGrid, out hx, out hz);
        // Rows run back from the head grid, toward smaller z for side a and larger z for side b,
        // since the two head rows sit PARTY_DIST apart facing each other.
        int back = camp == aPlayerCamp ? -1 : 1;
        for (int i = 0; i < heros.Count; ++i)
        {
            // A missing formation_row counts as 1, and values are clamped into
            // 1..FORMATION_LENGTH.
            int row = Mathf.Clamp(heros[i].GetInt("formation_row", 1), 1, FormationController.FORMATION_LENGTH);
            // The column is i % 3 - 1, which gives -1, 0 or 1; for example, head (10, 5) on side a
            // with i = 4 and row 2 gives grid (10, 4).
            int gridID = GridManager.instance.ComposeGridID(hx + i % 3 - 1, hz + back * (row - 1));
            CreateHero(formation, heros[i], camp, null, gridID);
        }
    }

    // 建立一个英雄：属性以英雄数据为原型，裸属性乘以 factor（怪的系数），满血
    protected GameObject CreateHero(FormationController formation, JsonTree hero, string camp, JsonTree factor, int gridID)
    {
        JsonTree nakedCp = new JsonTree();
        // The naked properties inherit from the hero data through prototype and are then scaled by
        // factor, which InitParty passes as null.
        nakedCp.prototype = hero.GetSubJsonTree("n_cp");
        nakedCp.mulNumberic(factor);

        JsonTree prop = new JsonTree();
        prop.prototype = hero;
        prop.SetSubJsonTree("n_cp", nakedCp);
        // Both bonus trees start empty, so a fresh hero has no percent or flat bonuses.
        prop.SetSubJsonTree("e_cp", new JsonTree());
        prop.SetSubJsonTree("e_cp_p", new JsonTree());
        prop.SetString("camp", camp);
        // A uid already in the hero data is kept; a generated one is used only when it is empty.
        if (string.IsNullOrEmpty(prop.GetString("uid")))
        {
            prop.SetString("uid", LocalUIDGenerator.NextUID());
        }
        // The hero starts at full health, taken from naked max_hp, and with zero rage.
        prop.SetInt("hp", (int)nakedCp.GetFloat("max_hp"));
        prop.SetInt("rage", 0);

        // Side a faces the attack direction and side b faces the opposite way.
        Vector3 forward = camp == aPlayerCamp ? GlobalManager.GetAttackDirection() : -GlobalManager.GetAttackDirection();
        GameObject go = ObjectBuilder.CreateHero(prop, GridManager.instance.GetGridCenter(gridID), Quaternion.LookRotation(forward));
        formation.AddHero(go);
        return go;
    }

    // 场景与两方都就绪：开战
    public virtual void LateStart()
    {
        m_battleState = BATTLE_STATE.START;
        // The start time for the time limit uses the same GetTime as Update.
        m_startTime = GetTime();
        GlobalManager.instance.eventService.FireEvent("battle_start", JsonTree.Empty);

        // Side b always uses skills automatically, while side a follows the team toggle that
        // SwitchTeamAutoUseActiveSkill changes.
        foreach (GameObject hero in bPlayerFormation)
        {
            hero.GetBehaviorController().SetAutoUseSkill(true);
        }
        foreach (GameObject hero in aPlayerFormation)
        {
            hero.GetBehaviorController().SetAutoUseSkill(m_teamAutoUseActiveSkill);
        }
        // Both formations enter Alert only after the auto-skill flags are set.
        aPlayerFormation.GotoState("Alert", null);
        bPlayerFormation.GotoState("Alert", null);

        UIMgr.instance.ShowUI("CombatMainUI", m_statePs);
    }

    public override void Update()
    {
        base.Update();

        // 超过战斗时限：a 方输
        if (m_battleState == BATTLE_STATE.START && maxBattleTime > 0 && GetTime() - m_startTime > maxBattleTime)
        {
            // For example, a 90 s limit started at 10 s fires just after 100 s; the base
            // OnBattleOver sets END, which stops this check from repeating.
            OnBattleOver(m_bPlayer, m_aPlayer);
        }
    }

    public virtual void OnBattleOver(GameObject winner, GameObject loser)
    {
        m_battleState = BATTLE_STATE.END;
    }

    // 战斗之后的界面（结算界面的返回）：回到主城
    // 回到主城，打开战斗之前的界面
    public override void ReturnToLastUI()
    {
        // Runs on the owner's coroutine runner: it enters the city first, then restores the UI
        // recorded before the battle.
        m_owner.StartCoroutine(ReturnToLastUIAsync());
    }

    private IEnumerator ReturnToLastUIAsync()
    {
        yield return m_owner.StartCoroutine(CityMgr.instance.EnterCityAsync(new JsonTree()));
        UIOpenRecordMgr.instance.BackToLastUI();
    }

    // 中途退出：算作 a 方输
    public void ForceLeaveBattlefield()
    {
        OnBattleOver(m_bPlayer, m_aPlayer);
    }

    public override void Pause()
    {
        base.Pause();
        GlobalManager.instance.eventService.FireEvent("battle_pause", JsonTree.Empty);
    }

    public override void Resume()
    {
        base.Resume();
        GlobalManager.instance.eventService.FireEvent("battle_resume", JsonTree.Empty);
    }

    //////////////////////////两方//////////////////////////

    public BATTLE_STATE battleState
    {
        get { return m_battleState; }
    }

    // 战斗时限（秒）
    public int maxBattleTime
    {
        get;
        private set;
    }

    // 战斗随机数的种子（回放用）
    public uint combatSeed
    {
        get;
        private set;
    }

    public string aPlayerCamp
    {
        get { return "1"; }
    }

    public string bPlayerCamp
    {
        get { return "2"; }
    }

    public GameObject GetAPlayer()
    {
        return m_aPlayer;
    }

    public GameObject GetBPlayer()
    {
        return m_bPlayer;
    }

    public FormationController aPlayerFormation
    {
        get { return m_aPlayer.GetFormationController(); }
    }

    public FormationController bPlayerFormation
    {
        get { return m_bPlayer.GetFormationController(); }
    }

    public GameObject GetHero(string heroID, string camp)
    {
        // The search matches the config id rather than the uid, so with duplicates the first hero
        // in the formation wins; any camp other than "1" searches side b.
        foreach (GameObject hero in camp == aPlayerCamp ? aPlayerFormation : bPlayerFormation)
        {
            if (hero != null && hero.GetPropController().GetString("id") == heroID)
            {
                return hero;
            }
        }
        return null;
    }

    // 视野（viewDist）内最近的活着的敌人
    public GameObject FindEnemy(GameObject self, float viewDist)
    {
        FormationController enemies = self.GetCombatController().camp == aPlayerCamp ? bPlayerFormation : aPlayerFormation;
        GameObject nearest = null;
        // Distances are compared squared on the XZ plane; float.MaxValue squared becomes infinity,
        // so that range accepts any enemy.
        float nearestDist = viewDist * viewDist;
        foreach (GameObject hero in enemies)
        {
            if (hero.IsNullOrDead())
            {
                continue;
            }
            float dist = GridManager.SqrDistanceXZ(hero.GetPosition(), self.GetPosition());
            // Because the test is <=, a later hero at an equal distance replaces an earlier one.
            if (dist <= nearestDist)
            {
                nearest = hero;
                nearestDist = dist;
            }
        }
        return nearest;
    }

    //////////////////////////尸体//////////////////////////

    public void CreateCorpse(Vector3 pos)
    {
        // Each corpse is an empty object under the scene root at the given position, kept in
        // m_corpses until DestroyCorpse removes it.
        GameObject corpse = GlobalManager.CreateEmptyObject(GlobalManager.sceneRoot, "corpse");
        corpse.SetPosition(pos);
        m_corpses.Add(corpse);
    }

    public void DestroyCorpse(GameObject corpse)
    {
        m_corpses.Remove(corpse);
        Object.Destroy(corpse);
    }

    public List<GameObject> GetCorpseList()
    {
        return m_corpses;
    }

    //////////////////////////自动放主动技能//////////////////////////

    public bool IsTeamAutoUseActiveSkill()
    {
        return m_teamAutoUseActiveSkill;
    }

    // 切换 a 方是否自动放主动技能，返回切换后的值
    public bool SwitchTeamAutoUseActiveSkill()
    {
        m_teamAutoUseActiveSkill = !m_teamAutoUseActiveSkill;
        foreach (GameObject hero in aPlayerFormation)
        {
            // Dead or missing heroes are skipped here; LateStart applies the current value to
            // every hero at the start.
            if (!hero.IsNullOrDead())
            {
                hero.GetBehaviorController().SetAutoUseSkill(m_teamAutoUseActiveSkill);
            }
        }
        return m_teamAutoUseActiveSkill;
    }
}
