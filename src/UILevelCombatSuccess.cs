/*
 * Builds the victory screen from the rewards and team passed in. OnShow stores them, hides both
 * parts, plays the title scale-in at once and queues the reward content on a TimeSequence half a
 * second later. ShowContent fills stars for mainline only, money, actor exp, one box per dropped
 * item, and one row per team hero found by uid, each showing the same hero_exp. Back closes the
 * screen and asks the current state to return to its last UI.
 */
using System.Collections.Generic;
using UnityEngine;

// 战斗胜利（LevelCombatSuccessUI）：主线、挖宝关卡打赢后显示
// 结果标题缩放出现，0.5 秒后显示奖励：星级、金币、主角经验、掉落物品，以及出战英雄和每人得到的经验
// Back 关闭并回到进战斗前的界面
//
// ps:
//   type     "mainline" 或 "cave"
//   rewards  /mainline/leave、/cave/leave 返回的 rewards：star_level（这次的星级，主线才有）、
//            money、actor_exp、hero_exp（每个出战英雄得到的经验）、drop_items {id: count}
//   team     出战队伍 {英雄 uid: {}}，可能为 null
public class UILevelCombatSuccess : XUI
{
    private GameObject m_result;
    private GameObject m_content;
    private string m_type;
    private JsonTree m_rewards;
    private JsonTree m_team;

    UILevelCombatSuccess()
    {
        modal = MODAL_TYPE.MODAL;
    }

    protected override void OnStart()
    {
        base.OnStart();

        xButton("Back").SetListener(() =>
        {
            CloseUI();
            GlobalManager.instance.currentState.ReturnToLastUI();
        });
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_type = e.ps.GetString("type");
        m_rewards = e.ps.GetSubJsonTree("rewards");
        // A missing rewards tree is replaced by an empty one, so ShowContent reads every field
        // without null checks.
        if (m_rewards == null)
        {
            m_rewards = new JsonTree();
        }
        // team may stay null; ShowContent then lists no heroes.
        m_team = e.ps.GetSubJsonTree("team");

        m_result = xSubObject("Result");
        m_content = xSubObject("Content");
        m_result.SetActive(false);
        m_content.SetActive(false);

        // UI开始动画
        TimeSequence ts = gameObject.CheckAddComponent<TimeSequence>();
        // CheckAddComponent reuses the component across shows, so it is cleared before new steps
        // are queued.
        ts.Clear();
        ShowResult();
        ts.AddDelayedAction(0.5f, null, (o, no) => { ShowContent(); });
        ts.Begin();
    }

    // 结果标题从 5 倍大小缩小到正常
    private void ShowResult()
    {
        m_result.SetActive(true);
        UITweenSequence tween = m_result.CheckAddComponent<UITweenSequence>();
        tween.Clear();
        // Scale is set before Begin so the tween starts from 5x.
        m_result.transform.localScale = Vector3.one * 5.0f;
        tween.AddTweener(JsonTree.Create("type", "scale", "duration", 0.3f, "scale", Vector3.one));
        tween.Begin();
    }

    private void ShowContent()
    {
        try
        {
            m_content.SetActive(true);

            // 星级：只有主线关卡有
            int stars = m_rewards.GetInt("star_level");
            XStarLevel starLevel = xWidget<XStarLevel>("StarLevel");
            // Cave results hide the stars; star_level is still read either way.
            starLevel.gameObject.SetActive(m_type == "mainline");
            if (m_type == "mainline")
            {
                starLevel.SetStarLevel(stars, "1");
            }

            xLabel("Money").text = m_rewards.GetInt("money").ToString();
            xLabel("ActorExp").text = m_rewards.GetInt("actor_exp").ToString();

            // 掉落物品：每种一个图标框，带数量
            List<ID_Count> items = JsonTree.ToID_CountArray(m_rewards.GetSubJsonTree("drop_items"));
            XList itemList = xWidget<XList>("ItemList");
            itemList.Resize(items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                XViewBox vb = itemList[i].GetComponentInChildren<XViewBox>();
                vb.showCount = true;
                vb.SetItem(items[i].id, items[i].count);
            }

            // 出战英雄和得到的经验
            List<JsonTree> heros = new List<JsonTree>();
            if (m_team != null)
            {
                HeroController heroCtrl = GlobalManager.main_actor.GetHeroController();
                foreach (KeyValuePair<string, object> kv in m_team)
                {
                    // Team uids with no hero in the main actor's HeroController are skipped, so
                    // the list can be shorter than the team.
                    JsonTree hero = heroCtrl.GetHeroByUID(kv.Key);
                    if (hero != null)
                    {
                        heros.Add(hero);
                    }
                }
            }

            // Every row shows this one string, since rewards gives a single hero_exp for all
            // heroes.
            string heroExp = "EXP +" + m_rewards.GetInt("hero_exp");
            XList heroList = xWidget<XList>("HeroList");
            heroList.Resize(heros.Count);
            for (int i = 0; i < heros.Count; i++)
            {
                heroList[i].GetWidget<XViewBox>("vb").SetHero(heros[i]);
                heroList[i].GetWidget<UILabel>("Exp").text = heroExp;
            }
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    public static void ShowCombatLevelSuccessUI(string type, JsonTree rewards, JsonTree team)
    {
        // The three arguments become the ps that OnShow reads.
        UIMgr.instance.ShowUI("LevelCombatSuccessUI", JsonTree.Create("type", type, "rewards", rewards, "team", team));
    }
}
