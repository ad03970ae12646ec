/*
 * Runs an arena battle between side a and side b. Start loads the arena scene, and StartLoad sets
 * up both parties during loading, a fully before b. OnSceneReady then calls LateStart and returns
 * to the city if it throws. OnDie picks a winner once one formation is all dead, and OnBattleOver
 * plays the end states and reports the winner through the on-over callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class ArenaBattleState : BattleState, ILoadLevelCallback
{
    private const string MP_SPAWN_POINT = "jingjichang_logic/HeroSpawnPoint";
    private const string OPP_SPAWN_POINT = "jingjichang_logic/OpponentSpawnPoint";

    public ArenaBattleState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

    public override void Start(JsonTree ps)
    {
        base.Start(ps);
        m_bgm = ConfigManager.misc.GetString("bgm_arena");
        LoadingMgr.instance.LoadScene("jingjichang", this, OnSceneReady);
    }

    public override IEnumerator StartLoad(string eventName, JsonTree ps)
    {
        m_progress = 0;
        yield return m_owner.StartCoroutine(this.InitAPlayerParty());
        yield return m_owner.StartCoroutine(this.InitBPlayerParty());
        yield break;
    }

    IEnumerator OnSceneReady(string eventName, JsonTree ps)
    {
        try {
            this.LateStart();
        } catch (System.Exception) {
            CityMgr.instance.EnterCity();
        }

        yield break;
    }

    //战斗
    void OnDie(XEvent e)
    {
        if (this.m_battleState == BATTLE_STATE.END)
            return;

        GameObject win = null;
        GameObject lose = null;

        // Side a is checked first, so if both formations are all dead at the same moment, side b
        // wins.
        if (m_aPlayer.GetFormationController().IsAllDead())
        {
            win = m_bPlayer;
            lose = m_aPlayer;
        }
        else if (m_bPlayer.GetFormationController().IsAllDead())
        {
            win = m_aPlayer;
            lose = m_bPlayer;
        }

        //防止重进
        if (win == null)
            return;

        this.OnBattleOver(win, lose);
    }

    public override void OnBattleOver(GameObject winner, GameObject loser)
    {
        base.OnBattleOver(winner, loser);

        // The loser enters CombatOver at once; the battle_over event with the winner goes to the
        // callback only after the win animation finishes.
        loser.GetFormationController().GotoState("CombatOver", new JsonTree());
        winner.GetFormationController().PlayWinAnimation(ev =>
        {
            if (m_onOverCb != null)
                m_onOverCb.OnCall(XEvent.Create("battle_over", "winner", winner, "seed", combatSeed));
        });
    }
}
