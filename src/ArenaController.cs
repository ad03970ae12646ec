/*
 * Reads the main player's arena data from the "arena" subtree of its properties and from the
 * nobility config, and sends each change as a server request: team edits, matching, buying
 * attempts and combat results. A challenge starts in StartCombat, which checks attempts and team
 * size and builds the opponent actor. The startCombat reply then starts the "arena" battle with
 * OnArenaOver as its end callback, and OnArenaOver posts the result and seed. m_matched is rebuilt
 * from "arena.match.opponents" at start, after each matching request and after each combat result.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using DG.Tweening;

public class ArenaController : XActorBehaviour
{
    private const string MP_SPAWN_POINT = "HeroSpawnPoint";
    private const string OPP_SPAWN_POINT = "OpponentSpawnPoint";
    FormationController m_formationCtrl;
    PropController m_psCtrl;
    HeroController m_heroCtrl;
    List<JsonTree> m_matched = new List<JsonTree>();
    GameObject m_opponentActor = null;
    protected override void OnStart()
    {
        base.OnStart();

        m_formationCtrl = this.gameObject.GetComponent<FormationController>();
        m_psCtrl = this.gameObject.GetPropController();
        m_heroCtrl = this.gameObject.GetHeroController();

        // 检查公社是否能升级
        m_psCtrl.SetPropertyChangeEventListener("arena.nobility", this, (ev1) => {
            this.DelayCall(1, (ev2) => {
                UINobilityLevelup.Show();
            });
        });

        // Fills m_matched from any opponents already stored, so GetMatchedActors has data before
        // the first matching request.
        this.UpdateMatchedOpponents();
    }

    public JsonTree team
    {
        // The keys of this subtree are hero uids, and AddHeroToTeam, RemoveHeroFromTeam and
        // IsInTeam rely on that; UpdateTeamConfig sends them with empty trees as values.
        get { return m_psCtrl.GetSubJsonTree("arena.team"); }
    }

    private void OnRequestLive(XEvent e)
    {
        var go = e.ps.GetObject("gameObject") as GameObject;
        // Main-player heroes respawn at the hero spawn point and all others at the opponent point;
        // the point is looked up by object name on every relive.
        if (go.IsMainPlayerHero())
        {
            this.Relive(go, MP_SPAWN_POINT);
        }
        else
        {
            this.Relive(go, OPP_SPAWN_POINT);
        }
    }

    private void Relive(GameObject go, string sp)
    {
        var spawn_point = GameObject.Find(sp);
        go.GetBehaviorController().GotoState("Relive", JsonTree.Create("relive_sp", spawn_point));
    }

    //公社 配置
    public JsonTree nobility
    {
        //取当前
        get
        {
            // The stored level is read as a string and used directly as the key into the nobility
            // config.
            return ConfigManager.GetConfig("nobility", m_psCtrl.GetString("arena.nobility"));
        }
    }

    //取下一个级别的
    public JsonTree next_nobility
    {
        get
        {
            // Returns null once the stored level reaches misc max_nobility; with a max of 5, level
            // 5 gives null and level 4 gives the config for level 5.
            int n_lv = m_psCtrl.GetInt("arena.nobility");
            int max_lv = ConfigManager.GetConfig("misc").GetInt("max_nobility");

            if (n_lv >= max_lv)
            {
                //最大级别了
                return null;
            }
            else
            {
                n_lv += 1;
                return ConfigManager.GetConfig("nobility", n_lv);
            }
        }
    }
    //挑战次数
    public int max_challenge_times
    {
        // Read from the current nobility config, so the cap changes when the level changes.
        get { return nobility.GetInt("max_challenge_times"); }
    }

    public int challenge_times
    {
        get { return m_psCtrl.GetInt("arena.challenge_times"); }
    }

    // 匹配次数 
    // 没对手的话，可以进行匹配
    public int max_match_times
    {
        get { return ConfigManager.misc.GetInt("max_match_times"); }
    }

    public int match_times
    {
        get { return m_psCtrl.GetInt("arena.match_times"); }
    }

    public int stars_weekly
    {
        get { return m_psCtrl.GetInt("arena.stars_weekly"); }
    }

    public string rank_desc
    {
        get
        {
            // A rank of -1 means unranked. Otherwise the shown number is 100*(size-rank)/size with
            // integer division, e.g. size 200 and rank 30 give 100*170/200 = 85.
            if (m_psCtrl.GetInt("arena.rank") != -1)
            {
                int size = m_psCtrl.GetInt("arena.rank_size");
                int rank = m_psCtrl.GetInt("arena.rank");
                int n_desc = (100 * (size - rank)) / size;

                return string.Format(Localization.Get("s_arena_rank_desc_have_rank"), n_desc);
            }
            else
            {
                return Localization.Get("s_arena_rank_desc_no_rank");
            }
        }
    }

    //开始挑战
    public void StartCombat(JsonTree opponent)
    {
        // Both checks run before anything is built, so a refused challenge leaves the previous
        // opponent actor in place.
        if (this.challenge_times <= 0)
        {
            UIMgr.instance.ShowMessage("s_arena_no_challenge_times");
            return;
        }

        if (this.team.Count < 1)
        {
            UIMgr.instance.ShowMessage("s_no_enough_team_hero");
            return;
        }

        // Only one opponent actor is kept. It is built with ACTOR_LIFE.DONT_DELETE because
        // OnStartCombatReturn and OnArenaOver both read it later.
        if (m_opponentActor)
            GameObject.Destroy(m_opponentActor);

        m_opponentActor = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DONT_DELETE, opponent);
        // The server gets the opponent's uid as read back from the newly built actor.
        var msg = JsonTree.Create("opponent_uid", m_opponentActor.GetPropController().GetString("uid"));

        GlobalManager.requestMgr.Request("arena/startCombat", msg, OnStartCombatReturn);
    }

    void OnStartCombatReturn(string url, JsonTree req, string error, JsonTree msg)
    {
        // Starts the battle with this player as side a, the stored opponent actor as side b, the
        // misc arena time limit, and OnArenaOver as the end callback.
        GlobalManager.instance.StartBattle("arena", JsonTree.Create("a_player", this.gameObject,
            "b_player", m_opponentActor, "max_battle_time", ConfigManager.misc.GetInt("arena_max_battle_time"), "on_over", new XEventHandler(OnArenaOver)));
    }

    // 更换team
    public void UpdateTeamConfig(List<string> hero_uids, EventDelegate.Callback cb)
    {
        // Always sends the full team as a tree keyed by hero uid; cb runs when the reply arrives,
        // whatever the reply holds.
        var team_cfg = new JsonTree();

        foreach (string uid in hero_uids)
        {
            team_cfg.SetSubJsonTree(uid, new JsonTree());
        }

        GlobalManager.requestMgr.Request("arena/updateTeam", JsonTree.Create("team", team_cfg),
            (url, req, error, res) =>
            {
                if (cb != null)
                    cb();
            });
    }

    public void AddHeroToTeam(JsonTree hero, EventDelegate.Callback cb)
    {
        // Returns without calling cb if the hero is already in the team or the team already holds
        // misc max_team_hero_count heroes.
        if (IsInTeam(hero))
            return;

        if (team.Count >= ConfigManager.GetConfig("misc").GetInt("max_team_hero_count"))
            return;

        var uids = team.Keys.ToList();
        uids.Add(hero.GetString("uid"));
        this.UpdateTeamConfig(uids, cb);
    }

    public void RemoveHeroFromTeam(JsonTree hero, EventDelegate.Callback cb)
    {
        // Returns without calling cb if the hero is not in the team; otherwise sends the team
        // minus this uid.
        if (!IsInTeam(hero))
            return;

        var uids = team.Keys.ToList();
        uids.Remove(hero.GetString("uid"));
        this.UpdateTeamConfig(uids, cb);
    }

    //挑战结束
    void OnArenaOver(XEvent ev)
    {
        var win_obj = ev.ps.GetObject("winner") as GameObject;
        // The result is "success" only when the winner passed by the battle is this player's own
        // object.
        var isWin = this.gameObject == win_obj ? "success" : "fail";
        // The battle's seed is sent along with the result and the opponent uid.
        var back_msg = JsonTree.Create("result", isWin, "seed", ev.ps.GetObject("seed"), "opponent_uid", m_opponentActor.GetPropController().GetString("uid"));

        GlobalManager.requestMgr.Request("arena/endCombat", back_msg, (url, req, err, res) =>
        {
            // A reply flagged repeat_request sends the player back to the city and skips the
            // opponent refresh and the reward UI.
            if (res.GetBool("repeat_request"))
            {
                CityMgr.instance.EnterCity();
                return;
            }

            this.UpdateMatchedOpponents();
            UIMgr.instance.ShowUI("ArenaRewardUI", res);
        });
    }

    //取团队有的hero
    public List<JsonTree> GetTeamHeros()
    {
        var heros = new List<JsonTree>();
        var team = m_psCtrl.GetSubJsonTree("arena.team");

        if (team == null)
        {
            return heros;
        }

        // Each team uid is looked up through the hero controller, then the list is sorted by
        // HERO_LINEUP_TYPE in the enum's ascending order; a missing team gives an empty list.
        var heroCtrl = this.gameObject.GetHeroController();

        foreach (var it in team)
        {
            heros.Add(heroCtrl.GetHeroByUID(it.Key));
        }

        heros.Sort((e1, e2) =>
        {
            HERO_LINEUP_TYPE lineupType1 = heroCtrl.GetHeroLineUpType(e1);
            HERO_LINEUP_TYPE lineupType2 = heroCtrl.GetHeroLineUpType(e2);
            return lineupType1.CompareTo(lineupType2);
        });

        return heros;
    }

    //匹配对手
    public void MatchOpponents(EventDelegate.Callback cb)
    {
        // The reply is not read here; UpdateMatchedOpponents rereads the stored opponents, then cb
        // runs.
        GlobalManager.requestMgr.Request("/arena/matchOpponents", JsonTree.Create(),
            (url, req, error, res) =>
            {
                this.UpdateMatchedOpponents();

                if (cb != null)
                    cb();
            });
    }

    //删除活着的opponent actors
    void UpdateMatchedOpponents()
    {
        // Clears first, so a repeated call replaces the list instead of appending to it; with no
        // stored opponents the list stays empty.
        this.DestroyMatchedActors();
        var opps = m_psCtrl.GetSubJsonTree("arena.match.opponents");

        if (opps == null)
            return;

        foreach (var it in opps)
        {
            var opp = it.Value as JsonTree;
            m_matched.Add(opp);
        }
    }

    //取活着的opponents
    public List<JsonTree> GetMatchedActors()
    {
        // Returns the same list object that UpdateMatchedOpponents clears and refills, so callers
        // see those changes.
        return m_matched;
    }

    //删除Actor
    void DestroyMatchedActors()
    {
        m_matched.Clear();
    }

    //取 Arena Info
    public JsonTree GetArenaInfo()
    {
        var tree = m_psCtrl.GetSubJsonTree("arena");

        // On every call, attaches the config for the tree's own nobility value as its prototype;
        // getConsecWinThreshold and GetHeroCD both read through this tree.
        tree.prototype = ConfigManager.GetConfig("nobility", tree.GetString("nobility"));
        return tree;
    }

    //多次strick奖励
    public void getConsecWinThreshold(int consec_win, out int threshold, out int reward_stars)
    {
        var arena_info = this.GetArenaInfo();
        var rewards = arena_info.GetIntList("reward_consec_wins_stars");

        threshold = 0;
        reward_stars = 0;

        // Reads the list as (wins, stars) pairs in ascending order of wins. It keeps the last pair
        // reached and stops at the first threshold not reached. With [3,1,5,2,10,4] and 6 wins,
        // the result is threshold 10 and stars 2; with 12 wins it is threshold 10 and stars 4. An
        // odd last entry is never read.
        for (var i = 0; i < rewards.Count - 1; i += 2)
        {
            if (consec_win < rewards[i])
            {
                threshold = rewards[i];
                break;
            }
            else
            {
                threshold = rewards[i];
                reward_stars = rewards[i + 1];
            }
        }
    }

    // 是不是挑战队伍有的hero
    public bool IsInTeam(JsonTree hero)
    {
        var hero_uids = m_psCtrl.GetSubJsonTree("arena.team");

        foreach (var it in hero_uids)
        {
            if (it.Key == hero.GetString("uid"))
                return true;
        }
        return false;
    }

    //team战斗力
    public int GetTeamCombatPower()
    {
        // Sums each team hero's combat power; an empty team gives 0.
        var heros = GetTeamHeros();
        int cp = 0;

        foreach (JsonTree hero in heros)
        {
            cp += HeroController.GetCombatPower(hero);
        }

        return cp;
    }

    // 没复活剩余时间
    public int GetHeroCD(JsonTree hero)
    {
        // Gives the seconds left until the hero's next_restore_time, truncated to an int, e.g. a
        // restore 30.7 s after the server time gives 30. Gives 0 when the hero has no hero_cd
        // entry or the time has passed.
        var arena_info = this.GetArenaInfo();
        var cds = arena_info.GetSubJsonTree("hero_cd");
        if (cds == null)
            return 0;
        var cd = cds.GetSubJsonTree(hero.GetString("uid"));

        if (cd == null)
            return 0;

        var next_restore_time = cd.GetTime("next_restore_time");
        var server_time = GlobalManager.serverTime;

        if (server_time > next_restore_time)
            return 0;
        else
        {
            var ts = next_restore_time - server_time;
            return (int)ts.TotalSeconds;
        }
    }

    // 购买挑战次数
    public void BuyChallengeTimes()
    {
        var mac = GlobalManager.main_actor.GetMainActorController();
        // Refuses once the purchase count reaches the cap. Otherwise the prompt is filled from the
        // price config for the current purchase count, only OK sends the request, and its reply
        // makes ArenaUI refresh.
        if (mac.buy_arena_times >= mac.max_buy_arena_times)
        {
            UIMgr.instance.ShowMessage("s_buy_times_used_up");
            return;
        }

        var cfg = mac.GetBuyResourceCfg(mac.buy_arena_times);
        var msg = string.Format(Localization.Get("s_buy_arena_prompt"), cfg.GetInt("buy_arena_times"),
            cfg.GetInt("buy_arena_times_count"), mac.buy_arena_times);

        UIMgr.instance.ShowOKCancelMessageBox(msg, () =>
            {
                GlobalManager.requestMgr.Request("/vip/buyArenaChallengeTimes", new JsonTree(), (url, req, error, res) =>
                {
                    // 界面需要刷新
                    UIMgr.instance.OnEvent("ArenaUI", "UpdateUI", null);
                });
            }, () =>
            {
                // cancle
            });
    }

    //检查配置文件是否正确
    [ContextMenu("Test")]
    void __Test()
    {
        StartCoroutine(Test());
    }

    public override IEnumerator Test()
    {
        yield return StartCoroutine(CheckScript());
        yield break;
    }

    IEnumerator CheckScript()
    {
        var nobility_cfg = ConfigManager.GetConfig("nobility");
        // For each nobility level, checks that both reward lists have an even length, which the
        // pair loop in getConsecWinThreshold depends on.
        foreach (var it in nobility_cfg)
        {
            var n_cfg = it.Value as JsonTree;

            GlobalManager.Assert(n_cfg.GetIntList("reward_consec_wins_stars").Count % 2 == 0);
            GlobalManager.Assert(n_cfg.GetStringList("reward_items").Count % 2 == 0);

            if (n_cfg.GetInt("nobility") != 1)
            {
                // 除了第1级的公社, 其他级别的公社, 都有邮件id
                GlobalManager.Assert(!string.IsNullOrEmpty(n_cfg.GetString("daily_mail_id")));
            }
        }

        yield break;
    }
}
