/*
 * Tracks, per hero, which entries of the "memory" config can be activated, and answers quality and
 * growth queries along a hero's memory path. OnStart rebuilds a static index that maps each hero
 * id to its memory ids. Every static query scans that index and re-reads each memory's config by
 * id. Changes to the actor's "items" or "money" properties re-run a check that sets guide handle
 * states for heroes whose next memory, or whose own activation, is affordable. ActivateMemory
 * sends the activation request and, when the hero's quality changed, shows a level-up window.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MemoryController : XActorBehaviour, IEnumerable<JsonTree>
{
    /// <summary>
    /// Shared by every instance. It maps a hero id to the ids of the memories that name that hero,
    /// in the config's iteration order. Until some OnStart has run it is empty, so the static
    /// queries find no memories.
    /// </summary>
    static Dictionary<string, List<string>> s_heroMemoryIndex = new Dictionary<string, List<string>>();
    
    PropController m_psCtrl;
    HeroController m_heroCtrl;
    GuideController m_guideCtrl;
    ItemController m_itemCtrl;
    MainActorController m_actorCtrl;

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    void InitIndex()
    {
        // Clearing first keeps a repeated start from appending each memory id to its hero's list a
        // second time.
        s_heroMemoryIndex.Clear();
        JsonTree memoryConfig = ConfigManager.GetConfig("memory");
        GlobalManager.Assert(memoryConfig != null);
        // Each config key is a memory id, and entries are grouped by their "hero_id" field. For
        // example, memories m1 and m2 that both name hero h1 give h1 -> [m1, m2].
        foreach (var kv in memoryConfig)
        {
            string memory_id = kv.Key;
            JsonTree child = kv.Value as JsonTree;
            string hero_id = child.GetString("hero_id");
            List<string> heroMemories;
            if (s_heroMemoryIndex.TryGetValue(hero_id, out heroMemories))
            {
                heroMemories.Add(memory_id);
            }
            else
            {
                heroMemories = new List<string>();
                heroMemories.Add(memory_id);
                s_heroMemoryIndex[hero_id] = heroMemories;
            }
        }
    }

    protected override void OnStart()
    {
        base.OnStart();

        // The index is built before the CheckIsMemoryNeedHandle call at the end, which depends on
        // it through GetNextMemoryNeedActivate.
        InitIndex();
        m_psCtrl = gameObject.GetPropController();
        m_heroCtrl = gameObject.GetHeroController();
        m_guideCtrl = gameObject.GetGuideController();
        m_itemCtrl = gameObject.GetItemController();
        m_actorCtrl = gameObject.GetMainActorController();
        // Item and money changes are what can make a memory or a hero activation affordable, so
        // both re-run the check.
        m_psCtrl.SetPropertyChangeEventListener("items", this, (e) => {
            CheckIsMemoryNeedHandle();
        });
        m_psCtrl.SetPropertyChangeEventListener("money", this, (e) => {
            CheckIsMemoryNeedHandle();
        });
        CheckIsMemoryNeedHandle();
    }

    /// <summary>
    /// Sets the guide handle "actor.hero.&lt;uid&gt;.memory" for each owned hero and
    /// "actor.hero.&lt;id&gt;.activate" for each hero not yet activated. Each is true when the
    /// requirement is met right now.
    /// </summary>
    void CheckIsMemoryNeedHandle()
    { 
        // check memory
        foreach(var heroInfo in m_heroCtrl){
            // A null entry ends the whole method, so the hero activation pass below is skipped as
            // well.
            if(heroInfo == null){
                return;
            }
            var hero = m_heroCtrl.GetHeroByUID(heroInfo.GetString("uid"));
            string hero_uid = hero.GetString("uid");
            var memory = GetNextMemoryNeedActivate(hero);
            m_guideCtrl.SetHandleState("actor.hero."+hero_uid+".memory", IsMemoryCanActivate(memory));
        }

        //check can activate hero

        {
            // The predicate accepts every hero, so all heroes not yet activated are checked.
            var heros = m_heroCtrl.GetNoActivateHeros((o)=>true);
            foreach(var hero in heros){
                string newHeroID = hero.GetString("id");
                int itemCount = m_itemCtrl.GetItemCount(hero.GetString("activate_item_id"));
                int needCount = hero.GetInt("activate_item_count");
                // Example: owning 30 of the activation item against an "activate_item_count" of 30
                // is enough; owning 29 is not.
                bool canActivate = itemCount >= needCount;
                m_guideCtrl.SetHandleState("actor.hero."+newHeroID+".activate", canActivate);
            }
        }
    }

    /// <summary>
    /// A memory is affordable when the actor's money reaches "need_money" and the item counts cover
    /// every id/count pair parsed from "need_item". A null memory gives false;
    /// GetNextMemoryNeedActivate returns null at the final step.
    /// </summary>
    public bool IsMemoryCanActivate(JsonTree memory)
    { 
        if(memory == null){
            return false;
        }
        if(m_actorCtrl.money < memory.GetInt("need_money")){
            return false;
        }
        var needItemList = memory.GetStringList("need_item");
        var items = JsonTree.ToID_CountArray(needItemList);
        for(int i = 0; i < items.Count; ++ i){
            int needCount;
            ID_Count v = items[i];
            needCount = v.count;
            if(m_itemCtrl.GetItemCount(items[i].id) < needCount){
                return false;
            }
        }
        return true;
    }
    
    public global::System.Collections.Generic.IEnumerator<JsonTree> GetEnumerator()
    {
        return null;
    }

    /////////////////////////static function////////////////////////
    public static JsonTree GetMemory(JsonTree hero, int quality, int sub_quality)
    {
        // Returns the first memory of this hero, in index order, whose quality and sub quality
        // both match exactly. Returns null when none matches or the hero has no indexed memories.
        List<string> heroMemories;
        if(s_heroMemoryIndex.TryGetValue(hero.GetString("id"), out heroMemories)){
            foreach(string mid in heroMemories){
                var memory = ConfigManager.GetConfig("memory", mid);
                if(memory != null
                   && memory.GetInt("quality") == quality
                   && memory.GetInt("sub_quality") == sub_quality){
                    return memory;
                }
            }
        }
        return null;
    }

    public static List<JsonTree> GetAllMemories(JsonTree hero, int quality)
    {
        // Collects every memory of the hero at the given quality, whatever its sub quality. The
        // list is empty, never null, when nothing matches.
        List<JsonTree> retv = new List<JsonTree>();
        List<string> heroMemories;
        if(s_heroMemoryIndex.TryGetValue(hero.GetString("id"), out heroMemories)){
            foreach(string mid in heroMemories){
                var memory = ConfigManager.GetConfig("memory", mid);
                if(memory != null
                   && memory.GetInt("quality") == quality){
                    retv.Add(memory);
                }
            }
        }
        return retv;
    }

    /// <summary>
    /// Starts from the hero's base "n_cp_grow" in its "object" config. The "n_cp_grow" of each
    /// memory up to and including the given step is accumulated into memoryGrow. EachAddNumber then
    /// adds 1 to each value, and mulNumberic applies the result to a new tree filled from the base
    /// by Replace.
    /// </summary>
    public static JsonTree GetQualityTotalGrow(JsonTree hero, int quality, int sub_quality)
    {
        var heroConf = ConfigManager.GetConfig("object", hero.GetString("id"));
        JsonTree ret = heroConf.GetSubJsonTree("n_cp_grow");
        JsonTree memoryGrow = new JsonTree();
        List<string> heroMemories;
        if(s_heroMemoryIndex.TryGetValue(hero.GetString("id"), out heroMemories)){
            foreach(string mid in heroMemories){
                var memory = ConfigManager.GetConfig("memory", mid);
                if(memory != null)
                {
                    int mq = memory.GetInt("quality");
                    int msq = memory.GetInt("sub_quality");
                    // A memory counts when it lies at or before the requested step. With quality 2
                    // and sub quality 1, memories of quality 0 or 1 are included, as are those of
                    // quality 2 with sub quality 0 or 1. Quality 2 sub 2 and any quality 3 are
                    // skipped.
                    if(mq > quality){
                        continue;
                    }
                    if(mq == quality
                       && msq > sub_quality){
                        continue;
                    }
                    var grow = memory.GetSubJsonTree("n_cp_grow");
                    memoryGrow.AddNumberic(grow);
                }
            }
        }
        JsonTree growRet = new JsonTree();
        growRet.Replace(ret);
        memoryGrow.EachAddNumber(1f);
        growRet.mulNumberic(memoryGrow);
        return growRet;
    }

    public static JsonTree GetNormalizedQualityTotalGrow(JsonTree hero, int quality, int sub_quality)
    {
        var ret = GetQualityTotalGrow(hero, quality, sub_quality);
        return NormalizeGrowValue(ret);
    }

    /// <summary>
    /// Uses the highest sub quality configured for that quality, so the total covers every memory
    /// through the end of that quality.
    /// </summary>
    public static JsonTree GetQualityTotalGrow(JsonTree hero, int quality)
    {
        int maxSubQuality = GetMaxSubQuality(hero, quality);
        return GetQualityTotalGrow(hero, quality, maxSubQuality);
    }
    
    /// <summary>
    /// Divides each property value by the "grow_max" of that property's "property_desc" entry. The
    /// divisor falls back to 1 when the entry or the field is absent. For example, 150 with a
    /// grow_max of 300 becomes 0.5.
    /// </summary>
    public static JsonTree NormalizeGrowValue(JsonTree grow)
    {
        JsonTree ret = new JsonTree();
        foreach(var kv in grow)
        {
            var gmDesc = ConfigManager.GetConfig("property_desc", kv.Key);
            if(gmDesc == null){
                gmDesc = JsonTree.Empty;
            }
            float v = grow.GetFloat(kv.Key) / gmDesc.GetFloat("grow_max", 1);
            ret.SetFloat(kv.Key, v);
        }
        return ret;
    }

    /// <summary>
    /// Returns the memory for the step after the hero's current quality and sub quality. Returns
    /// null at the final step, or when no memory is configured for the next step.
    /// </summary>
    public static JsonTree GetNextMemoryNeedActivate(JsonTree hero)
    {
        int quality, subQuality;
        if(GetNextQuality(hero, out quality, out subQuality)){
            return GetMemory(hero, quality, subQuality);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Suppose quality 1's highest configured sub quality is 3. Sub quality 2 gives 1/3, and sub
    /// quality 3 gives 2/0. At "max_hero_quality" with the last sub quality it returns false and
    /// leaves the outputs at the current values.
    /// </summary>
    public static bool GetNextQuality(JsonTree hero, out int quality, out int sub_quality)
    {
        int curQuality = hero.GetInt("quality");
        int maxSubQuality = GetMaxSubQuality(hero, curQuality);
        quality = curQuality;//copy
        sub_quality = hero.GetInt("sub_quality");
        if(hero.GetInt("sub_quality") == maxSubQuality)
        {
            // need quality
            if(curQuality >= ConfigManager.GetConfig("misc").GetInt("max_hero_quality")){
                return false; // has max 
            }
            quality++;
            sub_quality = 0;
        }
        else
        {
            sub_quality ++;
        }
        return true;
    }

    /// <summary>
    /// Gives a running number for a quality step: the count of the hero's memories at or before it.
    /// With memories 1/0, 1/1, 1/2, 2/0 and 2/1, the step 2/0 gives 4. A hero with no indexed
    /// memories gives 0.
    /// </summary>
    public static int GetQualitySN(string heroID, int quality, int sub_quality)
    {
        int qualitySN = 0;
        List<string> heroMemories;
        if(s_heroMemoryIndex.TryGetValue(heroID, out heroMemories)){
            foreach(string mid in heroMemories){
                var memory = ConfigManager.GetConfig("memory", mid);
                if(memory != null){
                    if(memory.GetInt("quality") < quality){
                        qualitySN++;
                    }else{
                        if(memory.GetInt("quality") == quality
                           && memory.GetInt("sub_quality") <= sub_quality) 
                        {
                            qualitySN++;
                        }
                    }
                }
            }
        }
        return qualitySN;
    }
    public static int GetQualitySN(JsonTree hero)
    {
        int quality = hero.GetInt("quality");
        int sub_quality = hero.GetInt("sub_quality");
        string heroId = hero.GetString("id");
        return GetQualitySN(heroId, quality, sub_quality);
    }

    /// <summary>
    /// Returns the highest "sub_quality" among the hero's memories of that quality. It is 0 when
    /// there are none, and negative values never win because the search starts at 0.
    /// </summary>
    public static int GetMaxSubQuality(JsonTree hero, int quality)
    {
        var mems = GetAllMemories(hero, quality);
        int maxSubQuality = 0;
        foreach(JsonTree mem in mems){
            if(mem.GetInt("sub_quality") > maxSubQuality){
                maxSubQuality = mem.GetInt("sub_quality");
            }
        }
        return maxSubQuality;
    }

    /// <summary>
    /// Sends "memory/activate" with the hero uid and the memory id. The response handler calls cb
    /// whether or not an error came back. It then re-reads the hero tree, and if quality or sub
    /// quality differ from the values captured before the request, it shows the level-up window 0.8
    /// seconds later with the old and new values.
    /// </summary>
    public void ActivateMemory(JsonTree hero, string memory_id, EventDelegate.Callback cb)
    {
        int old_quality = hero.GetInt("quality");
        int old_sub_quality = hero.GetInt("sub_quality");
        
        GlobalManager.requestMgr.Request("memory/activate"
        , JsonTree.Create(
            "hero_uid", hero.GetString("uid"),
            "memory_id", memory_id)
        , delegate(string url, JsonTree req, string error, JsonTree res) {
            if(cb != null){
                cb();
            }

            if(hero.GetInt("quality") != old_quality ||
               hero.GetInt("sub_quality") != old_sub_quality)
            {
                DelayCall(0.8f, (ev)=>{
                    UIHeroQualityLevelup.Show(hero, old_quality, old_sub_quality, hero.GetInt("quality"), hero.GetInt("sub_quality"));
                });
            }
        }, true);
    }
}
