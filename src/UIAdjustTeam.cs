/*
 * Builds a battle team of up to five heroes from owned heroes and, when a hire limit is given,
 * from friends' heroes. The static ShowAdjustTeamUI entry points pack the team, hero states, hired
 * friends, limit and callbacks into the show event. OnShow unpacks them into fields and the static
 * s_team, which the static GetTeam, GetMyTeam and GetFriendHeros read afterwards. Clicking a hero
 * in the filtered list or on the formation adds it to s_team or removes it. Every change reruns
 * UpdateUI, which rebuilds the hero list, the combat power and the formation grid with model
 * previews.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIAdjustTeam : XUI
{
    /// <summary>
    /// Keyed by hero uid. It is static so callers can read the result through the static getters,
    /// and it is replaced by the tree passed in on each OnShow.
    /// </summary>
    static private JsonTree s_team; // 当前已选择的英雄。

    private UIAdjustTeam()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    private GameObject m_okBtn;
    /// <summary>
    /// Found on first access and cached; the GoNext button and the team area use the same pattern
    /// below.
    /// </summary>
    private GameObject okBtn
    {
        get
        {
            if (m_okBtn == null)
            {
                m_okBtn = gameObject.FindSubObjectRecursive("OK");
            }
            return m_okBtn;
        }
    }

    private GameObject m_goNextBtn;
    private GameObject goNextBtn
    {
        get
        {
            if (m_goNextBtn == null)
            {
                m_goNextBtn = gameObject.FindSubObjectRecursive("GoNext");
            }
            return m_goNextBtn;
        }
    }

    private GameObject m_xMyteam;
    private GameObject xMyteam
    {
        get
        {
            if (m_xMyteam == null)
            {
                m_xMyteam = gameObject.FindSubObjectRecursive("my_team");
            }
            return m_xMyteam;
        }
    }

    private JsonTree m_friendList;      //好友的主角一览
    private JsonTree m_hiredFriends;    //已雇佣的好友英雄（已保存的数据，不包括当前队伍里的）
    /// <summary>
    /// Most friend heroes allowed, counting saved hires; 0 hides the Friend tab in OnShow.
    /// </summary>
    private int m_hireHeroLimit;
    /// <summary>
    /// Both callbacks come from the show event; when one is null its button is hidden.
    /// </summary>
    private EventDelegate.Callback m_okCB;
    private EventDelegate.Callback m_goNextCB;

    private HeroController m_heroCtrl;
    private FriendController m_friendCtrl;
    private PropController m_propCtrl;

    /// <summary>
    /// Maps uid to a state tree; a death flag there greys the hero out and blocks picking it. Null
    /// means every hero counts as alive.
    /// </summary>
    private JsonTree m_heroListState; // new data.没用NeedSave，因为该UI会重载
    /// <summary>
    /// Formation grid indexed [row, slot], with FORMATION_LENGTH rows and 3 slots; UpdateMyTeam
    /// clears and refills it on each change.
    /// </summary>
    private FormationPos[,] m_layout;
    /// <summary>
    /// Set by UpdateMyHeroList from the tab name and read by its filter lambda, together with
    /// m_selectAll.
    /// </summary>
    private HERO_LINEUP_TYPE m_lineupType;
    private bool m_selectAll;
    private UIToggleEx m_heroFilterTab; // 过滤后的英雄显示

    /// <summary>
    /// One grid cell. It holds a list because several heroes can land in the same cell before
    /// UpdateMyTeam spreads them to later rows. The list is created on the first AddHero, so
    /// readers check it for null.
    /// </summary>
    class FormationPos
    {
        public List<JsonTree> heroList;

        public FormationPos()
        {
        }

        public void AddHero(JsonTree hero)
        {
            if (heroList == null)
            {
                heroList = new List<JsonTree>();
            }
            heroList.Add(hero);
        }

        public void Clear()
        {
            if (heroList != null)
            {
                heroList.Clear();
            }
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
        m_heroFilterTab = xWidget<UIToggleEx>("HeroFilterTab");
        m_heroFilterTab.SetListener(() =>
        {
            UpdateHeroList();
        });

        {
            goNextBtn.SetActive(true);
            okBtn.SetActive(true);
        }

        NGUIEx.SetListener(okBtn.GetComponentInChildren<UIButton>(), () =>
        {
            if (m_okCB != null)
            {
                m_okCB();
            }
        });
        NGUIEx.SetListener(goNextBtn.GetComponentInChildren<UIButton>(), () =>
        {
            if (m_goNextCB != null)
            {
                // GoNext needs at least one hero; OK has no such check.
                if (s_team.Count == 0)
                {
                    UIMgr.instance.ShowMessage("s_at_last_select_a_hero");
                    return;
                }
                m_goNextCB();
            }
        });

        // The grid is allocated once here; later calls only clear and refill its cells.
        int row = FormationController.FORMATION_LENGTH;
        m_layout = new FormationPos[row, 3];
        for (int i = 0; i < row; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                m_layout[i, j] = new FormationPos();
            }
        }
    }

    protected override void OnShow(XEvent xevent)
    {
        // Exceptions during setup are logged instead of thrown, and the screen is left as far as
        // it got.
        try
        {
            base.OnShow(xevent);

            m_heroCtrl = GlobalManager.main_actor.GetHeroController();
            m_friendCtrl = GlobalManager.main_actor.GetFriendController();
            m_propCtrl = GlobalManager.main_actor.GetPropController();

            JsonTree friendList = m_friendCtrl.GetFriendList();
            m_hiredFriends = xevent.ps.GetSubJsonTree("hiredFriends"); // 按道理可以直接从好友JsonTree中得到英雄数据，但是传的时候也可以，这样更安全
            // Null when no hires are passed, as from ShowAdjustTeamUI, so later Count checks and
            // lookups get an empty tree instead.
            if (m_hiredFriends == null)
            {
                m_hiredFriends = new JsonTree();
            }
            m_hireHeroLimit = xevent.ps.GetInt("hireHeroLimit");

            // The friend list and the saved hires are merged into one tree, so the Friend tab also
            // lists heroes hired earlier.
            m_friendList = new JsonTree();
            foreach (var pair in friendList)
            {
                m_friendList.SetSubJsonTree(pair.Key, pair.Value as JsonTree);
            }
            foreach (var pair in m_hiredFriends)
            {
                m_friendList.SetSubJsonTree(pair.Key, pair.Value as JsonTree);
            }

            // May be null; GetHeroState then treats every hero as alive.
            m_heroListState = xevent.ps.GetSubJsonTree("herosState");

            s_team = xevent.ps.GetSubJsonTree("team");

            m_okCB = xevent.ps.GetObject("okCB") as EventDelegate.Callback;
            m_goNextCB = xevent.ps.GetObject("goNextCB") as EventDelegate.Callback;
            
            bool showOkBtn = m_okCB != null;
            bool showGoNextBtn = m_goNextCB != null;

            goNextBtn.SetActive(showGoNextBtn);
            okBtn.SetActive(showOkBtn);

            UpdateMyTeam();

            {
                GameObject friendObj = gameObject.FindSubObjectRecursive("Friend");
                // Without a hire limit no friend can be added, so the Friend tab is hidden. The
                // filter is then reset to All.
                if (m_hireHeroLimit == 0)
                {
                    friendObj.SetActive(false);
                }
                else
                {
                    friendObj.SetActive(true);
                }
                m_heroFilterTab.SetTab("All");
            }
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    /// <summary>
    /// Runs after every team change, so tick marks, combat power and formation stay in step with
    /// s_team.
    /// </summary>
    private void UpdateUI()
    {
        try
        {
            UpdateHeroList();

            UpdateMyTeam();
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    private void UpdateHeroList()
    {
        // The Friend tab shows friends' heroes; any other tab shows owned heroes filtered by
        // line-up.
        string tabName = m_heroFilterTab.currentTab.name;
        if (tabName == "Friend")
        {
            UpdateFriendHeroList();
        }
        else
        {
            UpdateMyHeroList();
        }

        // Combat power is the plain sum of HeroController.GetCombatPower over s_team.
        xWidget<UILabel>("my_total_combat_power").text = GetTeamCombatPower().ToString();
    }

    private void UpdateMyHeroList()
    {
        try
        {
            GameObject friendHero = gameObject.FindSubObjectRecursive("FriendHero");
            friendHero.SetActive(false);
            GameObject tip = gameObject.FindSubObjectRecursive("Tip");
            tip.SetActive(false);
            string name = m_heroFilterTab.currentTab.name;
            m_selectAll = false;
            // Front, Middle and Back filter by HeroController.GetHeroLineUpType; any other tab
            // name, such as All, lists every owned hero.
            if (name == "Front")
            {
                m_lineupType = HERO_LINEUP_TYPE.FRONT;
            }
            else if (name == "Middle")
            {
                m_lineupType = HERO_LINEUP_TYPE.MIDDLE;
            }
            else if (name == "Back")
            {
                m_lineupType = HERO_LINEUP_TYPE.BACK;
            }
            else
            {
                m_selectAll = true;
            }
            List<JsonTree> heros = m_heroCtrl.GetOwnHeros((JsonTree o) =>
            {
                if (m_selectAll || m_lineupType == m_heroCtrl.GetHeroLineUpType(o))
                {
                    return true;
                }
                return false;
            });
            // 排序
            heros.Sort((JsonTree e1, JsonTree e2) =>
            {
                // Living heroes come before dead ones, then higher level first. For example, a
                // dead level 50 sorts after a living level 10.
                if (IsDeath(e1) ^ IsDeath(e2))
                {
                    return IsDeath(e1) ? 1 : -1;
                }
                int level1 = e1.GetInt("level");
                int level2 = e2.GetInt("level");
                return -level1.CompareTo(level2);
            });

            GameObject myHeroList = gameObject.FindSubObjectRecursive("MyHeroList");
            myHeroList.SetActive(true);
            XList myList = myHeroList.GetComponent<XList>();
            myList.Resize(heros.Count);
            for (int i = 0; i < heros.Count; i++)
            {
                var hero = heros[i];
                XViewBox xViewBox = myList[i].GetComponentInChildren<XViewBox>();
                xViewBox.showTip = false;
                xViewBox.SetHero(hero);
                if (IsDeath(hero))
                {
                    xViewBox.SetGray(true);
                    xViewBox.SetMidText(Localization.Get("s_hero_death"));
                    xViewBox.SetTick(false);
                }
                else
                {
                    xViewBox.SetMidText(string.Empty);
                    xViewBox.SetGray(false);
                    xViewBox.SetTick(IsInTeam(hero));
                }
                // Clicking toggles membership. IsCanFight gives an empty error for dead heroes, so
                // such clicks are ignored without a message.
                xViewBox.SetListener(null, (o) =>
                {
                    if (IsInTeam(hero))
                    {
                        RemoveHeroFromTeam(hero);
                    }
                    else
                    {
                        string error;
                        if (!IsCanFight(hero, out error))
                        {
                            if (!string.IsNullOrEmpty(error))
                            {
                                UIMgr.instance.ShowMessage(error);
                            }
                            return;
                        }
                        AddHeroToTeam(hero);
                    }
                });
            }

            UIScrollView scrollView = xWidget<UIScrollView>("heros_panel");
            // The list contents changed, so the scroll view is reset to its start.
            scrollView.ResetPosition();
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    private void UpdateFriendHeroList()
    {
        try
        {
            GameObject myHeroList = gameObject.FindSubObjectRecursive("MyHeroList");
            myHeroList.SetActive(false);

            GameObject friendHero = gameObject.FindSubObjectRecursive("FriendHero");
            GameObject tip = gameObject.FindSubObjectRecursive("Tip");
            // With no friends at all, a tip replaces the list.
            if (m_friendList.Count == 0)
            {
                tip.SetActive(true);
                friendHero.SetActive(false);
            }
            else
            {
                tip.SetActive(false);
                friendHero.SetActive(true);
                XList list = friendHero.GetWidget<XList>("FriendHeroList");
                list.Resize(m_friendList.Count);
                int i = 0;
                foreach (var kv in m_friendList)
                {
                    JsonTree friendData = kv.Value as JsonTree;
                    var panel = list[i];
                    // The shown and added hero is the one FriendController.GetFriendHero derives
                    // from the friend's data; that data itself only supplies the name label.
                    var hero = m_friendCtrl.GetFriendHero(friendData);
                    var xViewBox = panel.GetComponentInChildren<XViewBox>();
                    xViewBox.SetHero(hero);
                    xViewBox.showTip = false;

                    if (IsDeath(hero))
                    {
                        xViewBox.SetGray(true);
                        xViewBox.SetMidText(Localization.Get("s_hero_death"));
                        xViewBox.SetTick(false);
                    }
                    else
                    {
                        xViewBox.SetMidText(string.Empty);
                        xViewBox.SetGray(false);
                        xViewBox.SetTick(IsInTeam(hero));
                    }
                    xViewBox.SetListener(null, (e) =>
                    {
                        if (IsInTeam(hero))
                        {
                            RemoveHeroFromTeam(hero);
                        }
                        else
                        {
                            string error;
                            // IsCanHire runs the hire limit check first, then the same checks as
                            // for own heroes.
                            if (!IsCanHire(hero, out error))
                            {
                                if (!string.IsNullOrEmpty(error))
                                {
                                    UIMgr.instance.ShowMessage(error);
                                }
                                return;
                            }
                            AddHeroToTeam(hero);
                        }
                    });

                    panel.GetWidget<UILabel>("ActorName").text = friendData.GetString("name");
                    ++i;
                }
            }
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    private void UpdateMyTeam()
    {
        try
        {
            // GetTeamHeros returns s_team in FormationController.SortHeros order, and that order
            // decides which slot each hero gets.
            var heros = GetTeamHeros();
            FormationPos[,] layout = m_layout;
            for (int i = 0, depth1 = layout.GetLength(0); i < depth1; i++)
            {
                for (int j = 0, depth2 = layout.GetLength(1); j < depth2; j++)
                {
                    FormationPos pos = layout[i, j];
                    pos.Clear();
                }
            }

            int rowCount = FormationController.FORMATION_LENGTH;
            // slot counts over all heroes, not per row, so slots cycle 0, 1, 2, 0 and so on across
            // the whole team.
            int rowIndex = 0, slot = 0;
            for (int i = 0; i < heros.Count; i++)
            {
                JsonTree hero = heros[i];
                // formation_row is 1-based. Values above the row count are clamped to the last
                // row, and the result is then turned into a 0-based index.
                rowIndex = hero.GetInt("formation_row");
                if (rowIndex > rowCount)
                {
                    rowIndex = rowCount;
                }
                rowIndex--;
                FormationPos pos = m_layout[rowIndex, slot++ % 3];
                pos.AddHero(hero);
            }

            // 整理阵型，防止前面行空出的问题
            for (rowIndex = 0; rowIndex < rowCount - 1; rowIndex++)
            {
                for (slot = 0; slot < 3; slot++)
                {
                    FormationPos pos = m_layout[rowIndex, slot];
                    // A crowded cell keeps its last-added hero and pushes the earlier ones into
                    // the same slot of the next row. For example, four heroes all in row 1 fill
                    // slots 0, 1, 2, 0, so the first hero moves to row 2 slot 0. Rows are walked
                    // in order, so a cell crowded by a push is spread on the next pass; the last
                    // row is spread back by the pass below, and only heroList[0] of each cell is
                    // displayed.
                    while (pos.heroList != null && pos.heroList.Count > 1) // 格子里有多个英雄进入了后面行
                    {
                        var hero = pos.heroList[0];
                        pos.heroList.RemoveAt(0);

                        FormationPos newPos = m_layout[rowIndex + 1, slot];
                        newPos.AddHero(hero);
                    }
                }
            }

            // Cells still crowded, walking from the last row back, send earlier heroes to the same
            // slot of the row before.
            for (rowIndex = rowCount - 1; rowIndex > 0; rowIndex--)
            {
                for (slot = 0; slot < 3; slot++)
                {
                    FormationPos pos = m_layout[rowIndex, slot];
                    while (pos.heroList != null && pos.heroList.Count > 1)
                    {
                        var hero = pos.heroList[0];
                        pos.heroList.RemoveAt(0);
                        m_layout[rowIndex - 1, slot].AddHero(hero);
                    }
                }
            }

            for (rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                for (slot = 0; slot < 3; slot++)
                {
                    // Slot objects are named by flat index, e.g. row 1 slot 2 is the child named
                    // "5".
                    int index = rowIndex * 3 + slot;
                    GameObject xHero = xMyteam.FindSubObject(index.ToString());

                    FormationPos pos = m_layout[rowIndex, slot];
                    if (pos.heroList == null || pos.heroList.Count == 0)
                    {
                        if (xHero.activeSelf)
                        {
                            var previewer = xHero.GetComponentInChildren<XModelPreviewer>();
                            if (previewer != null)
                            {
                                // Freeing the render-texture number before hiding lets
                                // GetNotUseRttNo give it to another slot.
                                previewer.rttNo = 0;
                            }
                            xHero.SetActive(false);
                        }
                        continue;
                    }

                    xHero.SetActive(true);
                    var hero = pos.heroList[0];
                    string heroID = hero.GetString("id");
                    // Clicking a hero on the formation removes it from the team.
                    xHero.SetListener(() =>
                    {
                        OnClickMyTeamHero(hero);
                    });

                    GameObject previewerObj = GetPreviewerObj(xHero);
                    XModelPreviewer previewer_ = previewerObj.GetComponentInChildren<XModelPreviewer>();
                    // 之前做过修改来防止出现多个英雄使用同一个previewer
                    {
                        previewer_.rttNo = GetNotUseRttNo(xHero);
                    }
                    previewer_.isCanRotate = false;
                    previewer_.PreviewModel("preview_formation", hero.GetString("res_path"), hero.GetFloat("scale"));
                }
            }
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    /// <summary>
    /// Uses the slot's first child as the previewer holder, and creates it from the
    /// myteam_model_previewer style when the slot has no child yet.
    /// </summary>
    private GameObject GetPreviewerObj(GameObject xHero)
    {
        GameObject previewerObj = null;

        int childCount = xHero.transform.childCount;

        if (childCount == 0)
        {
            previewerObj = XStyleMgr.instance.AddWidget(xHero, "myteam_model_previewer");
            // 为了防止从士兵大厅跳转到编辑队伍时，加到-1层面导致看不到时装
            UIMgr.AdjustDepthRecursive(xHero, true);
        }
        else
        {
            previewerObj = xHero.transform.GetChild(0).gameObject;
        }

        return previewerObj;
    }

    /// <summary>
    /// Keeps a slot's existing nonzero number. Otherwise it returns the lowest of 1 to 7 not held
    /// by any visible slot's previewer, e.g. with 1 and 3 in use it returns 2. If all are taken it
    /// asserts and returns 0.
    /// </summary>
    private int GetNotUseRttNo(GameObject go)
    {
        XModelPreviewer previewer = go.GetComponentInChildren<XModelPreviewer>();
        if (previewer != null && previewer.rttNo != 0)
        {
            return previewer.rttNo;
        }

        int row = FormationController.FORMATION_LENGTH;

        //MODEL_PREVIEW_MAX_COUNT = 7
        for (int i = 1; i < 1 + 7; ++i)
        {
            bool use = true;
            for (int j = 0, depth = row * 3; j < depth; j++)
            {
                GameObject xHero = xMyteam.FindSubObject(j.ToString());
                if (xHero.activeSelf)
                {
                    previewer = xHero.GetComponentInChildren<XModelPreviewer>();
                    if (previewer != null && i == previewer.rttNo)
                    {
                        use = false;
                        break;
                    }
                }
            }
            if (use)
            {
                return i;
            }
        }

        GlobalManager.Assert(false);
        return 0;
    }

    private void OnClickMyTeamHero(JsonTree hero)
    {
        RemoveHeroFromTeam(hero);
    }

    private void AddHeroToTeam(JsonTree hero)
    {
        // Team size is capped at five heroes.
        if (s_team.Count >= 5)
        {
            ShowTeamMaxTip();
            return;
        }
        // Stored by uid, so re-adding the same hero replaces its entry instead of adding a second
        // one.
        s_team.SetSubJsonTree(hero.GetString("uid"), hero);
        UpdateUI();
    }

    private void RemoveHeroFromTeam(JsonTree hero)
    {
        s_team.Remove(hero.GetString("uid"));
        UpdateUI();
    }

    private bool IsInTeam(JsonTree hero)
    {
        return s_team.GetSubJsonTree(hero.GetString("uid")) != null;
    }

    private bool IsDeath(JsonTree hero)
    {
        return GetHeroState(hero) == "death";
    }

    private bool IsCanFight(JsonTree hero)
    {
        string error;
        return IsCanFight(hero, out error);
    }

    private bool IsCanFight(JsonTree hero, out string error)
    {
        error = string.Empty;
        string heroID = hero.GetString("id");
        // Compares by hero id, not uid, so two copies of the same hero, such as an owned one and a
        // friend's, can't both join.
        foreach (var kv in s_team)
        {
            JsonTree hero_ = kv.Value as JsonTree;
            if (hero_.GetString("id") == heroID)
            {
                error = "s_error_can_not_use_same_hero";
                return false;
            }
        }
        string state = GetHeroState(hero);
        // Only the state decides from here. A dead hero returns false with an empty error, so the
        // caller shows nothing.
        return state == "ok";
    }

    private bool IsCanHire(JsonTree friendHero, out string error)
    {
        string heroUID = friendHero.GetString("uid");
        error = string.Empty;
        // Counts friend heroes picked in this session, meaning team entries that are neither owned
        // nor among the saved hires.
        int teamHeroCount = 0;
        foreach (var kv in s_team)
        {
            if (!m_heroCtrl.IsOwnHeroByUID(kv.Key) && !IsInHire(kv.Key))
            {
                teamHeroCount++;
            }
        }
        // A hero that is already a saved hire skips the limit. Otherwise, e.g. with limit 2, one
        // saved hire and one new friend in the team, 1 + 1 >= 2 refuses another.
        if (!IsInHire(heroUID) && m_hiredFriends.Count + teamHeroCount >= m_hireHeroLimit)
        {
            error = string.Format(Localization.Get("s_error_hire_limit"), m_hireHeroLimit);
            return false;
        }

        // This overwrites error, so once the limit check passes only IsCanFight's result is
        // reported.
        return IsCanFight(friendHero, out error);
    }

    private void ShowTeamMaxTip()
    {
        UIMgr.instance.ShowMessage("s_team_max_tip");
    }

    private string GetHeroState(JsonTree hero)
    {
        // 即创建了该UI又加载了该UI的时候
        if (m_heroListState == null)
            return "ok";

        JsonTree state1 = m_heroListState.GetSubJsonTree(hero.GetString("uid"));
        if (state1 == null)
        {
            return "ok";
        }
        if (state1.GetBool("death"))
        {
            return "death";
        }
        return "ok";
    }

    private bool IsInHire(string uid)
    {
        return FriendController.GetHiredFriendHero(m_hiredFriends, uid) != null;
    }

    private int GetTeamCombatPower()
    {
        int cp = 0;
        foreach (var kv in s_team)
        {
            JsonTree hero = kv.Value as JsonTree;
            cp += HeroController.GetCombatPower(hero);
        }
        return cp;
    }

    /// <summary>
    /// Returns an empty list when no team has been shown yet.
    /// </summary>
    public List<JsonTree> GetTeamHeros()
    {
        List<JsonTree> list = new List<JsonTree>();
        if (s_team == null)
        {
            return list;
        }
        foreach (var kv in s_team)
        {
            list.Add(kv.Value as JsonTree);
        }
        FormationController.SortHeros(list);
        return list;
    }

    /// <summary>
    /// Keeps only the uid keys of s_team, each with an empty tree as its value.
    /// </summary>
    public static JsonTree GetTeam()
    {
        JsonTree result = new JsonTree();
        foreach (var kv in s_team)
        {
            result.SetSubJsonTree(kv.Key, new JsonTree());
        }
        return result;
    }

    /// <summary>
    /// Splits s_team by each hero's friend_hero flag, and GetFriendHeros below returns the other
    /// part. Results are keyed by the hero's own uid field.
    /// </summary>
    public static JsonTree GetMyTeam()
    {
        JsonTree result = new JsonTree();
        foreach (var kv in s_team)
        {
            JsonTree hero = kv.Value as JsonTree;
            if (!hero.GetBool("friend_hero"))
            {
                result.SetSubJsonTree(hero.GetString("uid"), hero);
            }
        }
        return result;
    }

    public static JsonTree GetFriendHeros()
    {
        JsonTree result = new JsonTree();
        foreach (var kv in s_team)
        {
            JsonTree hero = kv.Value as JsonTree;
            if (hero.GetBool("friend_hero"))
            {
                result.SetSubJsonTree(hero.GetString("uid"), hero);
            }
        }
        return result;
    }

    // 点GoNext执行的回调
    public static void ShowAdjustTeamUI(JsonTree team, EventDelegate.Callback okCB, EventDelegate.Callback goNextCB)
    {
        ShowAdjustTeamUI(team, null, okCB, goNextCB);
    }

    /// <summary>
    /// Resolves each uid in team to the owned hero's data. No hires and a limit of 0 are passed on,
    /// so the Friend tab stays hidden.
    /// </summary>
    public static void ShowAdjustTeamUI(JsonTree team, JsonTree herosState, EventDelegate.Callback okCB, EventDelegate.Callback goNextCB)
    {
        JsonTree heroList = new JsonTree();
        HeroController heroCtrl = GlobalManager.main_actor.GetHeroController();
        foreach (var kv in team)
        {
            JsonTree hero = heroCtrl.GetHeroByUID(kv.Key);
            heroList.SetSubJsonTree(kv.Key, hero);
        }

        ShowAdjustTeamUIByHeroList(heroList, herosState, null, 0, okCB, goNextCB);
    }

    /// <summary>
    /// Every value travels in the event tree, and OnShow reads it back under the same key.
    /// </summary>
    public static void ShowAdjustTeamUIByHeroList(JsonTree heroList, JsonTree herosState, JsonTree hiredFriends, int hireHeroLimit, EventDelegate.Callback okCB, EventDelegate.Callback goNextCB)
    {
        UIMgr.instance.ShowUI("AdjustTeamUI",
            JsonTree.Create(
            "team", heroList,
            "herosState", herosState,
            "hireHeroLimit", hireHeroLimit,
            "hiredFriends", hiredFriends,
            "okCB", okCB,
            "goNextCB", goNextCB));
    }
}
