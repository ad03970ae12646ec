/*
 * Shows the lost-battle screen: a result banner that scales in, then after a delay the content for
 * the battle type, plus buttons to go back, retry, or jump to the lottery, hero list, memory or
 * skill screens. Listeners are wired once in OnStart, while each OnShow caches widgets and
 * controllers, reads the battle type and starts the animation sequence. The type string drives
 * both the content shown and what Retry re-enters, and ShowCombatLevelFail is the entry point that
 * supplies it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class UILevelCombatFail: XUI
{
#region INNER
    private PropController m_psCtrl;
    private HeroController m_heroCtrl;
    private GameObject m_result;
    private GameObject m_content;
    /// <summary>
    /// One of mainline, cave or blood_battle; set from the show parameters and read by UpdateUI and
    /// OnRetry.
    /// </summary>
    private string m_type;
    #endregion //INNER

	#region CONSTRUCTOR
    UILevelCombatFail()
    {
        modal = XUI.MODAL_TYPE.MODAL;
    }
	#endregion //CONSTRUCTOR

    protected override void OnStart()
    {
        base.OnStart();

        // event register
        {
            NGUIEx.SetListener(xButton("Back"), new EventDelegate.Callback(ReturnCity));
            NGUIEx.SetListener(xButton("Retry"), new EventDelegate.Callback(OnRetry));
            // Shortcut coroutines are started on GlobalManager.instance, so they run on that
            // object rather than on this screen.
            NGUIEx.SetListener(xButton("GoToLottery"), 
                               delegate(){GlobalManager.instance.StartCoroutine(GoToLottery());});
            NGUIEx.SetListener(xButton("GoToHeroList"),
                               delegate(){GlobalManager.instance.StartCoroutine(GoToHeroList());}); 
            NGUIEx.SetListener(xButton("GoToMemory"), 
                               delegate(){GlobalManager.instance.StartCoroutine(GoToMemory());});
            
            NGUIEx.SetListener(xButton("GoToSkill"), 
                               delegate(){GlobalManager.instance.StartCoroutine(GoToSkill());});
        }
    }

    IEnumerator GoToLottery()
    {
        // Each shortcut yields until city entry finishes and only then opens its screen.
        yield return GlobalManager.instance.StartCoroutine(CityMgr.instance.EnterCityAsync(new JsonTree()));
        yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync ("LotteryUI", JsonTree.Empty));
    }

    IEnumerator GoToHeroList()
    {
        yield return GlobalManager.instance.StartCoroutine(CityMgr.instance.EnterCityAsync(new JsonTree()));
        yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync ("HeroListUI", JsonTree.Empty));
    }

    IEnumerator GoToMemory()
    {
        yield return GlobalManager.instance.StartCoroutine(CityMgr.instance.EnterCityAsync(new JsonTree()));
        // The memory and skill shortcuts open the same hero list and differ only in the param_1
        // value.
        yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync ("HeroListUI", 
                                                                JsonTree.Create("param_1", "Memory")));
    }

    IEnumerator GoToSkill()
    {
        yield return GlobalManager.instance.StartCoroutine(CityMgr.instance.EnterCityAsync(new JsonTree()));
        yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync ("HeroListUI", 
                                                                JsonTree.Create("param_1", "Skill")));
    }

    protected override void OnShow(XEvent e) {
        base.OnShow(e);

        m_result = GameObjectEx.FindSubObjectRecursive(gameObject, "Result");
        m_content = GameObjectEx.FindSubObjectRecursive(gameObject, "Content");
        m_psCtrl = GlobalManager.main_actor.GetPropController ();
        m_heroCtrl = GlobalManager.main_actor.GetHeroController();

        // Hidden here so ShowResult can enable it and start its scale-in from a known state.
        m_result.SetActive(false);

        m_type = e.ps.GetString("type");

        // UI开始动画
        StartAnimation();
    }

    private void UpdateUI()
    {
        try
        {
            var combatPowerWin = GameObjectEx.FindSubObjectRecursive(gameObject, "CombatPower");
            // Any type other than the three below leaves the combat power panel and the Retry
            // button as they were.
            if (m_type == "mainline")
            {
                combatPowerWin.SetActive(true);
                int combatPower = GlobalManager.main_actor.GetMainlineController().GetTeamCombatPower();
                NGUIEx.GetWidget<UILabel>(combatPowerWin, "Value").text = combatPower.ToString();
                GameObjectEx.FindSubObjectRecursive(gameObject, "Retry").SetActive(true);
            }
            else if (m_type == "cave")
            {
                combatPowerWin.SetActive(true);
                int combatPower = GlobalManager.main_actor.GetCaveController().GetTeamCombatPower();
                NGUIEx.GetWidget<UILabel>(combatPowerWin, "Value").text = combatPower.ToString();
                // 挖宝战斗失败重试操作画面会被缓存，导致进入时初始化异常，
                // 需要更改挖宝战斗的逻辑，每次生成新的画面
                GameObjectEx.FindSubObjectRecursive(gameObject, "Retry").SetActive(false);
            }
            else if (m_type == "blood_battle")
            {
                combatPowerWin.SetActive(false);
                GameObjectEx.FindSubObjectRecursive(gameObject, "Retry").SetActive(false);
            }
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    void ReturnCity()
    {
        // Goes back through the current state's ReturnToLastUI rather than entering the city.
        GlobalManager.instance.currentState.ReturnToLastUI();
    }

    private void StartAnimation()
    {
        // Reuses a TimeSequence already on the object, or adds one.
        var xts = GameObjectComponentEx.CheckAddComponent<TimeSequence>(gameObject);
        ShowResult();
        // Content is filled 0.5 seconds after the banner starts, after its 0.3 second scale tween
        // has finished.
        xts.AddDelayedAction(0.5f, null, (o, s) => {ShowContent();});
        xts.Begin();
    }

    private void ShowResult()
    {
        m_result.SetActive(true);
        var tween = m_result.CheckAddComponent<UITweenSequence>();
        tween.Clear();
        // Starts at five times its size so the tween shrinks it to normal over 0.3 seconds.
        m_result.transform.localScale = Vector3.one * 5.0f;
        tween.AddTweener(JsonTree.Create("type", "scale", "duration", 0.3f, "scale", Vector3.one));
        tween.Begin();
    }

    private void ShowContent()
    {
        // The combat power value and Retry visibility are set only here, after the delay.
        UpdateUI();
    }

#region EVENT HANDLERS
    private void OnRetry()
    {
        // Retry re-enters the level stored in the matching controller's levelInfo; blood_battle
        // and any other type do nothing, and blood_battle also has the button hidden.
        if (m_type == "mainline")
        {
            var mainlineCtrl = GlobalManager.main_actor.GetMainlineController();
            mainlineCtrl.EnterMainlineLevel(mainlineCtrl.levelInfo, null);
        }
        else if (m_type == "cave")
        {
            var caveCtrl = GlobalManager.main_actor.GetCaveController();
            caveCtrl.EnterCaveLevel(caveCtrl.levelInfo, null);
        }
    }
#endregion //EVENT HANDLERS

#region PUBLIC METHODS
    public static void ShowCombatLevelFail(string type)
    {
        UIMgr.instance.ShowUI("LevelCombatFailUI", JsonTree.Create("type", type));
    }
#endregion //PUBLIC METHODS
}
