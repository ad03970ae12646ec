/*
 * Keeps the player's hero data in step with the "hero" property subtree and answers queries about
 * it for other game code. OnStart loads the hero_grow experience table into a static map, caches
 * sibling controllers, and subscribes to changes of "hero" so the config-id cache is rebuilt
 * whenever that subtree changes. Heroes are reached two ways: by unique id straight from the
 * property tree, or by config id through the cache, and both lookups attach the matching "object"
 * config as prototype on first use. Static helpers derive combat power, level-up experience,
 * lineup rows, sort order and quality names from config tables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HeroController : XActorBehaviour, System.Collections.IEnumerable, System.Collections.Generic.IEnumerable<JsonTree>
{
    /// <summary>
    /// Live "hero" subtree from the property controller, keyed by hero unique id; when it is null,
    /// OnStart returns before registering the change listener.
    /// </summary>
    private JsonTree m_heros;
    /// <summary>
    /// Same heroes keyed by their config "id" field, rebuilt by UpdateOwnHeros and used for
    /// ownership checks by config id.
    /// </summary>
    private Dictionary<string, JsonTree> m_ownHeros = new Dictionary<string, JsonTree>();
    private ItemController m_itemCtrl;
    private EquipController m_equipCtrl;
    private PropController m_psCtrl;

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    // 需要消耗的经验表
    public static Dictionary<int, int> s_heroGrowList = new Dictionary<int, int>();

    /// <summary>
    /// Rebuilds the static level to need_exp map from hero_grow; clearing first lets a second start
    /// refill it, while two config rows with the same level would make Dictionary.Add throw.
    /// </summary>
    private void InitIndex()
    {
        s_heroGrowList.Clear();
        JsonTree heroGrowList = ConfigManager.GetConfig("hero_grow");
        foreach (var i in heroGrowList)
        {
            JsonTree item = i.Value as JsonTree; 
            s_heroGrowList.Add(item.GetInt("level"), item.GetInt("need_exp"));
        }
    }

    protected override void OnStart() 
    {
        base.OnStart();
        InitIndex();

        m_itemCtrl = this.gameObject.GetComponent<ItemController>();
        m_equipCtrl = this.gameObject.GetComponent<EquipController>();
        m_psCtrl = this.gameObject.GetPropController();
        m_heros = this.gameObject.GetPropController().GetSubJsonTree("hero");

        // Without a hero subtree the listener is never registered and m_ownHeros stays empty.
        if (m_heros == null) return;
        m_psCtrl.SetPropertyChangeEventListener("hero", this, UpdateOwnHeros);
        // Fills the cache now so ownership checks work before any change event arrives.
        UpdateOwnHeros(XEvent.Empty);
    }

    static IDictionary<int,string> s_talentIconMap = new Dictionary<int, string>
    {
        {1,"talent_physical"},
        {2,"talent_magical"},
        {3,"talent_live"},
    };

    /// <summary>
    /// Rebuilds the config-id cache from scratch on every "hero" change; two owned heroes sharing
    /// one config id would make Dictionary.Add throw.
    /// </summary>
    public void UpdateOwnHeros(XEvent e)
    {
        m_ownHeros.Clear();
        foreach (var kv in m_heros)
        {
            var jt = kv.Value as JsonTree;
            m_ownHeros.Add(jt.GetString("id"), jt);
        }
    }

    /// <summary>
    /// Yields each hero subtree, skipping entries whose value is not a JsonTree.
    /// </summary>
    public IEnumerator<JsonTree> GetEnumerator()
    {
        if (m_heros == null)
        {
            yield return null;
            yield break;
        }

        foreach (var i in m_heros)
        {
            if (i.Value is JsonTree == false)
                continue;
            yield return i.Value as JsonTree;
        }
    }

    /// <summary>
    /// 通过唯一的ID来获取英雄，所有的英雄字段都是从这个接口里获取得到的
    /// </summary>
    public JsonTree GetHeroByUID(string hero_uid)
    {
        // Logs and returns null for an unknown uid; otherwise sets the prototype from the "object"
        // config only when it is still unset, so later calls reuse it.
        JsonTree jt = m_heros.GetSubJsonTree(hero_uid);
        if (jt == null)
        {
            Debug.LogError("can not found hero, hero uid" + hero_uid);
            return null;
        }
        if (jt.prototype == null)
            jt.prototype = ConfigManager.GetConfig("object", jt.GetString("id"));
        return jt;
    }

    public JsonTree GetHeroByID(string heroID)
    {
        JsonTree jt;
        // Looks up by config id rather than uid; unlike GetHeroByUID, a miss returns null without
        // logging.
        if (m_ownHeros.TryGetValue(heroID, out jt))
        {
            if (jt.prototype == null)
                jt.prototype = ConfigManager.GetConfig("object", heroID);
            return jt;
        }
        return null;
    }

    public bool IsOwnHero(string heroID)
    {
        return m_ownHeros.ContainsKey(heroID);
    }

    public bool IsOwnHeroByUID(string heroUID)
    {
        return !(m_heros.GetSubJsonTree(heroUID) == null);
    }

    /// <summary>
    /// 获取英雄的站列类型
    /// </summary>
    public HERO_LINEUP_TYPE GetHeroLineUpType(JsonTree hero)
    {
        int formationRow = hero.GetInt("formation_row");
        return GetHeroLineUpType(formationRow);
    }

    public static HERO_LINEUP_TYPE GetHeroLineUpType(int formationRow)
    {
        // Rows below 4 are FRONT, 4 and 5 MIDDLE, 6 and above BACK; e.g. row 5 gives MIDDLE and
        // row 6 gives BACK.
        if (formationRow < 4)
            return HERO_LINEUP_TYPE.FRONT;
        else if (formationRow < 6)
            return HERO_LINEUP_TYPE.MIDDLE;
        else
            return HERO_LINEUP_TYPE.BACK;
    }

    /// <summary>
    /// 获取所有未激活的英雄（配置中，未获取的英雄）
    /// </summary>
    public List<JsonTree> GetNoActivateHeros(Predicate<JsonTree> pred)
    {
        List<JsonTree> heroList = new List<JsonTree>();
        JsonTree allHeroConfig = ConfigManager.GetConfig("object");
        foreach (var i in allHeroConfig)
        {
            JsonTree config = i.Value as JsonTree;

            // 只添加新手英雄，过滤其他的英雄
            if (!config.GetBool("main_actor") || config.GetString("type") != "hero" || !config.GetBool("open",true))
                continue;

            // 只添加未获取英雄
            if (IsOwnHero(config.GetString("id")))
                continue;

            if (pred(config))
                heroList.Add(config);
        }

        return heroList;
    }

    //获取所有英雄
    public static List<JsonTree> GetAllHeros(Predicate<JsonTree> pred)
    {
        List<JsonTree> heroList = new List<JsonTree>();
        JsonTree allHeroConfig = ConfigManager.GetConfig("object");
        foreach (var i in allHeroConfig)
        {
            JsonTree config = i.Value as JsonTree;

            // 只添加新手英雄，过滤其他的英雄
            if (config.GetString("type") != "hero" || !config.GetBool("main_actor") || !config.GetBool("open", true))
                continue;

            if (pred(config))
                heroList.Add(config);
        }
        return heroList;
    }


    /// <summary>
    /// Gets all heros, and descriptor, they all blongs to this player
    /// 获取玩家拥有的英雄
    /// </summary>
    public List<JsonTree> GetOwnHeros(Predicate<JsonTree> pred)
    {
        List<JsonTree> heroList = new List<JsonTree>();
        foreach (var i in m_heros)
        {
            JsonTree hero = GetHeroByUID(i.Key);
            // A null predicate adds nothing, so passing null returns an empty list rather than all
            // heroes.
            if (pred != null && pred(hero))
                heroList.Add(hero);
        }

        return heroList;
    }

    public int ownHerosCount
    {
        get
        {
            return m_heros.Count;
        }
    }

    /// <summary>
    /// Gets the hero's combat props, one of `buff' and `hero' tables.
    /// 获取该英雄的所有战斗属性，战斗属性需要全部从该接口里去获取，并且包含了buff和英雄本身带来的属性
    /// </summary>
    public JsonTree GetCombatProps(string hero_uid)
    {
        JsonTree hero = GetHeroByUID(hero_uid);
        return GetCombatProps(hero);
    }

    public JsonTree GetCombatProps(JsonTree hero)
    {
        // Creates and attaches an empty "cp" subtree when missing, so callers always get a
        // non-null tree that lives on the hero itself.
        JsonTree cp = hero.GetSubJsonTree("cp");
        if (cp == null) { cp = new JsonTree(); hero.SetSubJsonTree("cp", cp); }
        return cp;
    }

    public JsonTree GetheroEquip(string hero_hero_uid, string equip_hero_uid)
    {
        JsonTree jt = GetHeroByUID(hero_hero_uid);
        JsonTree equipinfo = jt.GetSubJsonTree("equip");
        // Returns null when the hero has nothing under that equip key; otherwise resolves the
        // entry's "uid" through ItemController.
        JsonTree herojt = equipinfo.GetSubJsonTree(equip_hero_uid);
        if (herojt == null)
        {
            return null;
        }
        return m_itemCtrl.GetItem(herojt.GetString("uid"));
    }

    public static int GetCombatPower(JsonTree hero)
    {
        // Reads "n_cp", not "cp"; a hero without it scores 0 and its skills are not counted
        // either.
        JsonTree jt = hero.GetSubJsonTree("n_cp");
        if (jt == null)
            return 0;
        float combatPower = 0;
        foreach (var i in jt)
        {
            string propertyName = i.Key;
            JsonTree propertyDesc = ConfigManager.GetConfig("property_desc", propertyName);
            if (propertyDesc == null)
                continue;

            // Properties with no property_desc entry or a zero unit are skipped, which also avoids
            // dividing by zero; e.g. a value of 200 with unit 10 and conversion 1.5 adds 30.
            float powerUnit = propertyDesc.GetFloat("combat_power_unit");
            float powerConversion = propertyDesc.GetFloat("combat_power_conversion");
            if (powerUnit == 0)
                continue;

            //战力计算为，属性/数值单位 * 加成系数
            combatPower += Convert.ToSingle(i.Value) * powerConversion / powerUnit;
        }
        JsonTree jt1 = hero.GetSubJsonTree("skill");
        float skillPower = 0;
        if (jt1 != null)
        {

            foreach (var i in jt1)
            {
                var skill = i.Value as JsonTree;
                // Only usable skills count; each adds the level2power of the skill_levelup row for
                // its level.
                if (skill.GetBool("usable") == false) continue;
                var cmb = ConfigManager.GetConfig("skill_levelup",skill.GetString("level"));
                var level2power  = cmb.GetFloat("level2power");
                skillPower += level2power;
                
            }
        }
        // Property and skill parts are summed as floats and rounded once to the nearest int.
        return Mathf.RoundToInt(combatPower + skillPower);
    }

    public static int GetTeamCombatPower(List<JsonTree> hero_list)
    {
        int power = 0;
        foreach (JsonTree hero in hero_list)
        {
            power += GetCombatPower(hero);
        }
        return power; 
    }

    public static string GetTalentSpriteName(JsonTree hero)
    {
        string result;
        // Talent 1 to 3 map to the static icon names; any other value gives an empty string.
        if(s_talentIconMap.TryGetValue(hero.GetInt("talent"),out result))
        {
            return result;
        }
        return string.Empty;
    }

    // 获得经验后可以抵达的最大等级
    public int GetAddExpHeroLevel(JsonTree hero, int val)
    {
        // s_heroGrowList[level] is the experience needed to leave that level, and the hero's
        // current "exp" counts toward it. E.g. level 3 with exp 30, val 200 and need 100: 230
        // covers 100, leaving 130 at level 4, then it stops once level 4 needs more than 130. The
        // loop also stops at maxHeroLevel with experience left over; a level missing from the
        // table throws KeyNotFoundException.
        int newLv = hero.GetInt("level");
        // 本级需经验
        int needExp = s_heroGrowList[newLv];
        int remainExp = val + hero.GetInt("exp", 0);//本等级已有经验；
        int maxLv = maxHeroLevel;
        while (remainExp >= needExp)
        {
            if (newLv >= maxLv) break;

            remainExp -= needExp;
            ++newLv;
            needExp = s_heroGrowList[newLv];
        }

        return newLv;
    }

    // 升级到下一级需要的经验
    public static int GetHeroLevelupNeedExp(JsonTree hero)
    {
        return s_heroGrowList[hero.GetInt("level")];
    }

    // 升级到下一级需要的经验
    public static int GetHeroLevelupNeedExp(int heroLevel)
    {
        return s_heroGrowList[heroLevel];
    }

    /// <summary>
    /// Activates the hero.
    /// 激活英雄
    /// </summary>
    public void ActivateHero(string hero_id)
    {
        // Shows the hero-obtained popup with the activated id once the server request returns.
        GlobalManager.requestMgr.Request("/hero/activate", JsonTree.Create("id", hero_id), (url, req, error, res) =>
        {
            UIGetHero.Show(JsonTree.Create("id", hero_id));

        });
    }

    //获取英雄可以增加的最大经验
    public int GetHeroCanAddMaxExp(JsonTree hero)
    {
        // Sums what remains at the current level plus the full need of every level above it up to
        // and including maxHeroLevel. E.g. level 3 with exp 30, max 5 and needs {3:100, 4:150,
        // 5:200}: 70 + 150 + 200 = 420.
        int heroLevel = hero.GetInt("level");
        int maxHeroLevel_ = maxHeroLevel;
        int returnValue = 0;
        foreach (var i in s_heroGrowList)
        {
            int level = i.Key;
            int exp = i.Value;
            if (level <= maxHeroLevel_ &&
                level > heroLevel)
            {
                returnValue += exp;
            }
            else if (level == heroLevel)
            {
                returnValue += exp - hero.GetInt("exp");
            }
        }

        return returnValue;
    }

    //获取最大英雄等级
    public int maxHeroLevel
    {
        get
        {
            // Read from the "max_hero_level" player property on every access rather than cached.
            return m_psCtrl.GetInt("max_hero_level");
        }
    }

    public override System.Collections.IEnumerator Test()
    {
        yield break;
    }

    /// <summary>
    /// Sorts the heros.
    /// </summary>
    public static void SortHeros(List<JsonTree> heros)
    {
        // Orders descending by level, then quality, then sub_quality; e.g. a level 10 hero
        // precedes a level 9 hero whatever their quality.
        heros.Sort((heroA, heroB) =>
        {
            int levelA = heroA.GetInt("level");
            int levelB = heroB.GetInt("level");

            if (levelA == levelB)
            {

                int qualityA = heroA.GetInt("quality");
                int qualityB = heroB.GetInt("quality");
                if (qualityA == qualityB)
                {
                    return heroB.GetInt("sub_quality") - heroA.GetInt("sub_quality");
                }
                else
                {
                    return qualityB - qualityA;
                }
            }
            else
            {
                return levelB - levelA;
            }
        });
    }

    // 品质转文字
    public static string QualityToName(int q)
    {
        // A quality outside 1 to 5 falls back to the quality 1 name.
        if (q >= 1 && q <= 5)
        {
            return Localization.Get("s_hero_quality_" + q);
        }
        else
        {
            return Localization.Get("s_hero_quality_1");
        }
    }

    // LV转品质
    public static JsonTree QualityLevelToQuality(int q_level)
    {
        // Unknown levels are logged as an exception and mapped to quality 1, sub_quality 0 instead
        // of returning null.
        JsonTree item = ConfigManager.GetConfig("level2quality", q_level);
        if (item != null)
        {
            return item;
        }
        else
        {
            GlobalManager.LogException(new Exception("hero quality level out of range, level:" + q_level));
            return JsonTree.Create("quality", 1, "sub_quality", 0);
        }
    }

}
