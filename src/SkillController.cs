/*
 * Tracks skill upgrade state for the heroes of the owning actor and sends skill requests to the
 * server. OnStart caches the prop, hero and guide controllers and re-runs CheckIsSkillNeedHandle
 * whenever hero, money or skill_points change. That check sets a per-hero handle state when some
 * skill can be upgraded or can take an activation point. The can-upgrade checks combine the skill
 * level, quality bands from skill_quality, soul equip star requirements and skill_levelup costs,
 * while the request methods only refresh the UI or run a callback in their responses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// 主角的英雄技能：技能列表、升级、激活点数、购买技能点
// 英雄的技能记录在 hero.<uid>.skill.<技能id> {level, usable, activate_skill_point}，原型为配置 skill
// 技能品质段（配置 skill_quality）：每段 {quality, start_level, end_level}，升到下一段可能要求灵装星级（灵装的 activate_skill）
public class SkillController : XActorBehaviour
{
    private PropController m_psCtrl;
    private HeroController m_heroCtrl;
    private GuideController m_guideCtrl;

    // 按 start_level 从低到高的品质段
    static List<JsonTree> s_qualityList;

    protected override void OnStart()
    {
        base.OnStart();

        // The shared quality cache is dropped on each start so that it is rebuilt from the current
        // skill_quality config.
        s_qualityList = null;
        m_psCtrl = gameObject.GetPropController();
        m_heroCtrl = gameObject.GetHeroController();
        m_guideCtrl = gameObject.GetGuideController();

        m_psCtrl.SetPropertyChangeEventListener("hero", this, (e) => {
            CheckIsSkillNeedHandle();
        });
        m_psCtrl.SetPropertyChangeEventListener("money", this, (e) => {
            CheckIsSkillNeedHandle();
        });
        m_psCtrl.SetPropertyChangeEventListener("skill_points", this, (e) => {
            CheckIsSkillNeedHandle();
        });
        CheckIsSkillNeedHandle();
    }

    // 英雄界面技能按钮的提示点：有技能可以升级或加激活点
    void CheckIsSkillNeedHandle()
    {
        foreach (var heroInfo in m_heroCtrl)
        {
            if (heroInfo == null)
            {
                // A null entry ends the whole check, so heroes after it keep their previous handle
                // state.
                return;
            }
            var hero = m_heroCtrl.GetHeroByUID(heroInfo.GetString("uid"));
            bool needHandle = false;
            foreach (JsonTree skill in GetSkillList(hero))
            {
                // Activation is flagged only when at least one skill point is held, since each
                // activation point costs one.
                if (IsSkillCanAddPoint(hero, skill)
                    || (IsSkillCanAddActivatePoint(hero, skill) && m_psCtrl.GetInt("skill_points") > 0))
                {
                    needHandle = true;
                    break;
                }
            }
            // Guide key example: hero uid h1 gives actor.hero.h1.skill.
            m_guideCtrl.SetHandleState("actor.hero." + hero.GetString("uid") + ".skill", needHandle);
        }
    }

    // 英雄的技能（顺序同 hero.skill），每个技能的原型为配置 skill
    public List<JsonTree> GetSkillList(JsonTree hero)
    {
        List<JsonTree> skillList = new List<JsonTree>();
        JsonTree skills = hero.GetSubJsonTree("skill");
        if (skills == null)
        {
            return skillList;
        }

        foreach (var kv in skills)
        {
            // Non-object entries under skill are skipped.
            JsonTree skill = kv.Value as JsonTree;
            if (skill == null)
            {
                continue;
            }
            // The skill config is attached once as prototype, keyed by the entry name, which is
            // the skill id.
            if (skill.prototype == null)
            {
                skill.prototype = ConfigManager.GetConfig("skill", kv.Key);
            }
            skillList.Add(skill);
        }
        return skillList;
    }

    // 已激活的技能能否升一级：当前等级有升级配置，没到最高段，到段末时灵装星级够，钱和技能点够
    public bool IsSkillCanAddPoint(JsonTree hero, JsonTree skill)
    {
        if (!skill.GetBool("usable"))
        {
            return false;
        }

        int level = skill.GetInt("level");
        // At the end of the current band (level equals end_level), going further needs a next band
        // and possibly a soul equip star level.
        if (level == GetSkillQualityConfig(skill).GetInt("end_level"))
        {
            if (GetSkillNextQualityCfg(skill) == null)
            {
                return false;
            }

            JsonTree soulEquipInfo = GetUpgradeNeededSoulEquipInfo(hero, skill);
            string soulEquipID = soulEquipInfo.GetString("soul_equip_id");
            // Example: activate_skill requires star 3 and the equip is at star 2, so the upgrade
            // is refused.
            if (!string.IsNullOrEmpty(soulEquipID)
                && SoulEquipController.GetSoulEquipStarLevel(SoulEquipController.GetSoulEquip(hero, soulEquipID)) < soulEquipInfo.GetInt("star_level"))
            {
                return false;
            }
        }

        // Costs are looked up by the current level, e.g. level 5 reads skill_levelup entry 5.
        JsonTree skillLevelUpCfg = ConfigManager.GetConfig("skill_levelup", level);
        if (skillLevelUpCfg == null)
        {
            return false;
        }

        // Both money and skill_points must cover the cost; equal amounts are enough.
        return m_psCtrl.GetInt("money") >= skillLevelUpCfg.GetInt("need_money")
            && m_psCtrl.GetInt("skill_points") >= skillLevelUpCfg.GetInt("need_skill_points");
    }

    // 未激活的技能能否加激活点：英雄等级达到 activate_level，并且前一个技能已激活
    public bool IsSkillCanAddActivatePoint(JsonTree hero, JsonTree skill)
    {
        if (skill.GetBool("usable"))
        {
            return false;
        }

        // Example: hero level 9 with activate_level 10 cannot add points yet.
        if (hero.GetInt("level") < skill.GetInt("activate_level"))
        {
            return false;
        }

        JsonTree lastSkill = null;
        // Walks the list in stored order to find the skill just before this one; the first skill
        // has none and passes.
        foreach (JsonTree s in GetSkillList(hero))
        {
            if (s.GetString("id") == skill.GetString("id"))
            {
                break;
            }
            lastSkill = s;
        }
        return lastSkill == null || lastSkill.GetBool("usable");
    }

    // 技能升到下一品质段需要的灵装及其星级 {soul_equip_id, star_level}；不需要时 soul_equip_id 为空
    // 灵装配置 activate_skill 为 [星级, 技能id, 技能品质, ...]：灵装到该星级，技能才能到该品质
    public JsonTree GetUpgradeNeededSoulEquipInfo(JsonTree hero, JsonTree skill)
    {
        JsonTree info = new JsonTree();
        JsonTree nextQualityCfg = GetSkillNextQualityCfg(skill);
        if (nextQualityCfg == null)
        {
            return info;
        }

        string skillID = skill.GetString("id");
        int nextQuality = nextQualityCfg.GetInt("quality");
        foreach (JsonTree soulEquip in SoulEquipController.GetSoulEquipList(hero))
        {
            List<string> activateSkillList = soulEquip.GetStringList("activate_skill");
            // Reads triples, e.g. [3, s1, 2] means star 3 lets skill s1 reach quality 2; the i + 2
            // bound ignores a trailing incomplete group.
            for (int i = 0; i + 2 < activateSkillList.Count; i += 3)
            {
                if (activateSkillList[i + 1] == skillID && Convert.ToInt32(activateSkillList[i + 2]) == nextQuality)
                {
                    info.SetString("soul_equip_id", soulEquip.GetString("id"));
                    info.SetInt("star_level", Convert.ToInt32(activateSkillList[i]));
                    // The first matching soul equip wins and later ones are not checked.
                    return info;
                }
            }
        }
        return info;
    }

    // 购买技能点：次数用完时提示；价格（钻石 buy_sp）与数量（buy_sp_count）见配置 buy_resource[已买次数]
    public void BuySkillPoints()
    {
        var mac = gameObject.GetMainActorController();
        // Example: with 3 purchases made and a maximum of 3, only the used-up message is shown.
        if (mac.buy_sp_times >= mac.max_buy_sp_times)
        {
            UIMgr.instance.ShowMessage("s_buy_times_used_up");
            return;
        }

        var cfg = mac.GetBuyResourceCfg(mac.buy_sp_times);
        // The prompt is formatted with the diamond price, the amount and the count already bought,
        // in that order.
        string tips = string.Format(Localization.Get("s_buy_skill_points_prompt"), cfg.GetInt("buy_sp"), cfg.GetInt("buy_sp_count"), mac.buy_sp_times);
        UIMgr.instance.ShowOKCancelMessageBox(tips, () =>
        {
            // The error argument is not checked before refreshing the skill UI.
            GlobalManager.requestMgr.Request("/vip/buySkillPoints", new JsonTree(), (url, req, error, res) =>
            {
                // 界面需要刷新
                UIMgr.instance.OnEvent("SkillUI", "UpdateUI", null);
            });
        });
    }

    // 技能升一级（花 skill_levelup[level] 的 need_money、need_skill_points）
    public void UpgradeSkill(string heroUid, string skillId, EventDelegate.Callback cb)
    {
        GlobalManager.requestMgr.Request("/skill/upgrade"
        , JsonTree.Create(
            "hero_uid", heroUid,
            "skill_id", skillId)
        , (url, req, error, res) => {
            // cb is optional and runs after the response without checking error.
            if (cb != null)
            {
                cb();
            }
        });
    }

    // 给未激活的技能加 count 个激活点（每点花一个技能点），加满 activate_need_point 时技能激活
    public void AddActivateSkillPoint(JsonTree hero, JsonTree skill, int count)
    {
        GlobalManager.requestMgr.Request("/skill/addActivatePoint"
        , JsonTree.Create(
            "hero_uid", hero.GetString("uid"),
            "skill_id", skill.GetString("id"),
            "count", count)
        , (url, req, error, res) => {
            // 界面需要刷新
            UIMgr.instance.OnEvent("SkillUI", "UpdateUI", null);
        });
    }

    /////////////////////////static function////////////////////////

    static List<JsonTree> GetQualityList()
    {
        if (s_qualityList == null)
        {
            // Built lazily once from all skill_quality entries, then sorted by start_level so band
            // order does not depend on config order.
            s_qualityList = new List<JsonTree>();
            foreach (var kv in ConfigManager.GetConfig("skill_quality"))
            {
                s_qualityList.Add(kv.Value as JsonTree);
            }
            s_qualityList.Sort((a, b) => a.GetInt("start_level").CompareTo(b.GetInt("start_level")));
        }
        return s_qualityList;
    }

    // 技能等级所在的品质段；低于第一段（未激活）时为第一段
    public static JsonTree GetSkillQualityConfig(JsonTree skill)
    {
        List<JsonTree> qualityList = GetQualityList();
        int level = skill.GetInt("level");
        // Starts at the lowest band so levels below every start_level, e.g. level 0, still get a
        // band.
        JsonTree ret = qualityList[0];
        foreach (JsonTree quality in qualityList)
        {
            // Later bands overwrite earlier ones, so the highest band whose start_level is reached
            // wins; e.g. starts 1, 11 and 21 with level 15 give the second band.
            if (level >= quality.GetInt("start_level"))
            {
                ret = quality;
            }
        }
        return ret;
    }

    // 下一品质段，已是最高段时为 null
    public static JsonTree GetSkillNextQualityCfg(JsonTree skill)
    {
        List<JsonTree> qualityList = GetQualityList();
        int index = qualityList.IndexOf(GetSkillQualityConfig(skill));
        // Example: three bands and a skill in the third gives index 2, so null is returned.
        return index + 1 < qualityList.Count ? qualityList[index + 1] : null;
    }

    // 技能描述中 {dmg_<特效id>} 的值：该特效（配置 effect）在技能当前等级的数值
    public static float GetSkillEffectValue(JsonTree skill, string effectID)
    {
        JsonTree effect = ConfigManager.GetConfig("effect", effectID);
        if (effect == null)
        {
            Debug.LogError("skill effect not found: " + effectID);
            return 0;
        }
        // The value is computed from the effect config at the skill's current level.
        return SkillNumericEffect.GetSkillEffectValue(effect, skill.GetInt("level"));
    }
}
