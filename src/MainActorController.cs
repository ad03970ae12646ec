/*
 * Exposes the main actor's state, read from its prop controller and config tables, and runs
 * purchase prompts and queued actions. OnStart caches the controllers, loads the actor_grow row
 * for the current level as the prototype, and listens for level changes. On a change it refreshes
 * the prototype, reports to analytics and shows the level-up UI on the next frame. VIP limits come
 * from the "vip" config row for the current vip_level, and used counts come from "vip.*"
 * properties. Buy methods check the limit, price the purchase from buy_resource plus the nation
 * bonus, ask for confirmation and send a request with an empty body.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MainActorController : XActorBehaviour
{
    PropController m_psCtrl;
    EventController m_eventCtrl;
    NationController m_nationCtrl;
    /// <summary>
    /// Last level the level-up UI was shown for; it is updated only inside the next-frame callback,
    /// so the UI receives the old value as lastLevel.
    /// </summary>
    int m_curLevel;
    protected override void OnStart()
    {
        base.OnStart();
        m_psCtrl = gameObject.GetPropController();
        m_eventCtrl = gameObject.GetEventController();
        m_nationCtrl = gameObject.GetNationCotroller();
        m_curLevel = m_psCtrl.GetInt("level");
        // 等级相关的数据（need_exp、max_hero_level 等）来自 actor_grow，开始时就要有
        m_psCtrl.SetPrototype(ConfigManager.GetConfig("actor_grow", m_curLevel));
        // Runs on every level property change. The prototype is re-set even when the level is
        // unchanged, so need_exp and the other grow values track the current row.
        m_eventCtrl.SetEventListener("property_change.level", this, (e) =>
        {
            int level = m_psCtrl.GetInt("level");
            m_psCtrl.SetPrototype(ConfigManager.GetConfig("actor_grow", level));
            if (level != m_curLevel)
            {
                //刷新角色升级数据
                level = m_psCtrl.GetInt("level");
                AnalysisMgr.instance.OnLevelChange(level);

                // The UI, the guide check and the m_curLevel update are deferred one frame. Until
                // that callback runs, m_curLevel still holds the previous level.
                NextFrame((o) =>
                {
                    UIMgr.instance.ShowUI("LevelUpUI", JsonTree.Create(
                        "lastLevel", m_curLevel,
                        "curLevel", level));
                    // Requires a GuideController on the same object; new functions are checked
                    // only after the level has risen.
                    gameObject.GetComponent<GuideController>().CheckNewFunctionActivate();
                    m_curLevel = level;
                });

            }
        });
    }

    private void Update()
    {
		
    }

    public string uid
    {
        get
        {
            return m_psCtrl.GetString("uid");
        }
    }

    public string id
    {
        get
        {
            return m_psCtrl.GetString("id");
        }
    }

    public string actor_name
    {
        get
        {
            return m_psCtrl.GetString("name");
        }
    }

    public string nation_name
    {
        get
        {
            return gameObject.GetNationCotroller().nationName;
        }
    }

    public int level
    {
        get
        {
            return m_psCtrl.GetInt("level");
        }
    }

    public int honor
    {
        get
        {
            return m_psCtrl.GetInt("honor");
        }
    }

    public int vip_level
    {
        get
        {
            return  m_psCtrl.GetInt("vip_level");
        }
    }
    public int max_vip_level
    {
        get
        {
            // Counts the entries in the vip config; for example, 16 entries give a max vip level
            // of 15.
            return ConfigManager.GetConfig("vip").Count - 1;
        }
    }
    public int max_buy_money_times
    {
        get
        {
          // The limit follows the current vip_level, so raising VIP immediately raises the
          // allowance read here.
          JsonTree vipData = ConfigManager.GetConfig("vip", vip_level);     
          return vipData.GetInt("buy_money_times");
        }
    }
    public int buy_money_times
    {
        get
        {
            // Used count read from the actor's properties; the buy methods compare it with the
            // vip-row maximum.
            return m_psCtrl.GetInt("vip.buy_money_times");
        }
    }
    public int max_buy_energy_times
    {
        get
        {
            JsonTree vipData = ConfigManager.GetConfig("vip", vip_level);
            return vipData.GetInt("buy_energy_times");
        }
    }

    public int max_gift_sweep_item_count
    {
        get
        {
            JsonTree vipData = ConfigManager.GetConfig("vip", vip_level);
            return vipData.GetInt("sweep_item_count");
        }
    }


    public int buy_energy_times
    {
        get
        {
            return m_psCtrl.GetInt("vip.buy_energy_times");
        }
    }

    public int max_buy_stamina_times
    {
        get
        {
            JsonTree vipData = ConfigManager.GetConfig("vip", vip_level);
            return vipData.GetInt("buy_stamina_times");
        }
    }

    public int max_buy_sp_times
    {
        get
        {
            JsonTree vipData = ConfigManager.GetConfig("vip", vip_level);
            return vipData.GetInt("buy_sp_times");
        }
    }

    public int buy_sp_times
    {
        get
        {
            return m_psCtrl.GetInt("vip.buy_sp_times");
        }
    }

    public int max_buy_arena_times
    {
        get
        {
            JsonTree vipData = ConfigManager.GetConfig("vip", vip_level);
            return vipData.GetInt("buy_arena_times");
        }
    }

    public int buy_arena_times
    {
        get
        {
            return m_psCtrl.GetInt("vip.buy_arena_times");
        }
    }

    public int buy_stamina_times
    {
        get
        {
            return m_psCtrl.GetInt("vip.buy_stamina_times");
        }
    }

    public int buy_reset_blood_battle_times
    {
        get
        {
            return m_psCtrl.GetInt("vip.buy_reset_blood_battle_times");
        }
    }

    public int max_reset_mainline_boss_level_times
    {
        get
        {
            JsonTree vipData = ConfigManager.GetConfig("vip", vip_level);
            return vipData.GetInt("reset_mainline_boss_level_times");
        }
    }

    public int max_buy_reset_blood_battle_times
    {
        get
        {
            JsonTree vipData = ConfigManager.GetConfig("vip", vip_level);
            return vipData.GetInt("buy_reset_blood_battle_times");
        }
    }

    public JsonTree GetBuyResourceCfg(int times)
    {
        // Walks down from times to the nearest defined row. For example, with rows 0 to 9 defined,
        // times 12 returns row 9. It returns null if no row exists down to 0.
        JsonTree data = ConfigManager.GetConfig("buy_resource", times);
        while (data == null && times > 0)
        {
            --times;
            data = ConfigManager.GetConfig("buy_resource", times);
        }
        return data;
    }


    public int money
    {
        get
        {
            return m_psCtrl.GetInt("money");
        }
    }
    public int stamina
    {
        get
        {
            return m_psCtrl.GetInt("stamina");
        }
    }
    public int diamond
    {
        get
        {
            return m_psCtrl.GetInt("diamond");
        }
    }
    public int maxStamina
    {
        get
        {
            return actorGrowCfg.GetInt("max_stamina");
        }
    }

    public int energy
    {
        get
        {
            return m_psCtrl.GetInt("energy");
        }
    }

    public int maxEnergy
    {
        get
        {
            return actorGrowCfg.GetInt("max_energy");
        }
    }

    public int needExp
    {
        get
        {
            return actorGrowCfg.GetInt("need_exp");
        }
    }

    public JsonTree actorGrowCfg
    {
        get
        {
            // Looks the level up as a string on each access, so the value always reflects the
            // current level without caching.
            return ConfigManager.GetConfig("actor_grow", m_psCtrl.GetString("level"));
        }
    }

    public int maxFriendCount
    {
        get
        {
            return actorGrowCfg.GetInt("max_friend");
        }
    }

    public JsonTree nobiltiy
    {
        get
        {
            return gameObject.GetArenaController().nobility;
        }
    }

    public bool IsStaminaEnough(int needStamina)
    {
        return stamina >= needStamina;
    }

    public void BuyEnergy()
    {
        // Blocks the prompt once the used count reaches the vip limit.
        if (buy_energy_times >= max_buy_energy_times)
        {
            UIMgr.instance.ShowMessage("s_buy_times_used_up");
            return;
        }
        var btConfig = GetBuyResourceCfg(buy_energy_times);
        int fix_price = btConfig.GetInt("buy_energy_count");
        // Bonus is energyAddPercent times the base amount, rounded by Convert.ToInt32, which
        // rounds .5 to even. For example, 0.1 × 60 gives a bonus of 6 and a shown total of 66.
        int nation_add = System.Convert.ToInt32(this.m_nationCtrl.energyAddPercent * fix_price);
        // Format arguments are the buy_energy value, the total amount, the nation bonus and the
        // times already used, in that order.
        string tips = string.Format(Localization.Get("s_buy_energy_prompt"), btConfig.GetInt("buy_energy"), fix_price + nation_add, nation_add, buy_energy_times);
        UIMgr.instance.ShowOKCancelMessageBox(tips, () =>
            {
                // Only confirmation sends the request. Price and amount are decided by the server,
                // and the client values here serve only the prompt.
                GlobalManager.requestMgr.Request("/vip/buyEnergy", new JsonTree());
            });
		

    }

    public void BuyStamina()
    {
        if (buy_stamina_times >= max_buy_stamina_times)
        {
            UIMgr.instance.ShowMessage("s_buy_times_used_up");
            return;
        }
        var btConfig = GetBuyResourceCfg(buy_stamina_times);
        int fix_price = btConfig.GetInt("buy_stamina_count");
        int nation_add = System.Convert.ToInt32(this.m_nationCtrl.staminaAddPercent * fix_price);
        string tips = string.Format(Localization.Get("s_buy_stamina_prompt"), btConfig.GetInt("buy_stamina"), fix_price + nation_add, nation_add, buy_stamina_times);
        UIMgr.instance.ShowOKCancelMessageBox(tips, () =>
        {
            GlobalManager.requestMgr.Request("/vip/buyStamina", new JsonTree());
        });
    }

    public void ShowBuyStaminaMessageBox()
    {
        UIMgr.instance.ShowMessageBox("s_buy_stamina_tip", MessageBoxMode.OK_CANCEL, (e)=>{
            // Only btnIndex "1" continues, and BuyStamina checks the purchase limit again before
            // prompting.
            if (e.GetString("btnIndex") == "1")
            {
                BuyStamina();
            }
        });
    }

    public void BuyResetBloodBattleTimes(EventDelegate.Callback cb)
    {
         if (buy_reset_blood_battle_times >= max_buy_reset_blood_battle_times)
         {
             UIMgr.instance.ShowMessage("s_buy_times_used_up");
             return;
         }
         var btConfig = GetBuyResourceCfg(buy_reset_blood_battle_times);

         string tips = string.Format(Localization.Get("s_buy_reset_blood_battle_times_prompt"),
             btConfig.GetInt("buy_reset_blood_battle"), buy_reset_blood_battle_times);
         UIMgr.instance.ShowOKCancelMessageBox(tips, () =>{
             // The callback runs on any response, including one with an error; the error is not
             // checked.
             GlobalManager.requestMgr.Request("/vip/buyResetBloodBattleTimes", new JsonTree(), (url, req, error, msg)=>{
                 if (cb != null)
                 {
                     cb();
                 }
             });
         });
    }


    private int __CalulateBuyMoneyCount()
    {
        var formula = ConfigManager.formula;
        // Formula is factor1 × (1 + level / factor2) × (1 + times / factor3), using float
        // division. For example, factor1 1000, factor2 10, factor3 5, level 20 and times 2 give
        // 1000 × 3 × 1.4 = 4200.
        float convert = formula.GetFloat("buy_money_factor_1") * (1 + level / formula.GetFloat("buy_money_factor_2")) *
                        (1 + buy_money_times / formula.GetFloat("buy_money_factor_3"));
        return System.Convert.ToInt32(convert);
    }

    public int CalulateBuyMoneyCount()
    {
        int fix_money = __CalulateBuyMoneyCount();
        // The nation bonus is applied to the rounded base. With the example above and
        // moneyAddPercent 0.05, 4200 plus 210 gives 4410.
        int add_money = System.Convert.ToInt32(this.m_nationCtrl.moneyAddPercent * fix_money);
        return fix_money + add_money;
    }

    public int GetNationAddMoneyCount()
    {
        int fix_money = __CalulateBuyMoneyCount();
        int add_money = System.Convert.ToInt32(this.m_nationCtrl.moneyAddPercent * fix_money);
        // Same computation as CalulateBuyMoneyCount, but it returns only the bonus part, so a
        // prompt can show it separately.
        return add_money;
    }

    public void ExecuteAction(JsonTree action)
    {
        StartCoroutine(ExecuteActionAsync(action));
    }


    public IEnumerator ExecuteActionAsync(JsonTree action)
    {
        // open_ui takes priority; cmd is read only when open_ui is empty. An unknown cmd finishes
        // without doing anything.
        var open_ui = action.GetString("open_ui");
        if (!string.IsNullOrEmpty(open_ui))
        {
            yield return StartCoroutine(UIMgr.instance.ShowUIAsync(open_ui, action, false));
        }
        else
        {
            var cmd = action.GetString("cmd");
            if (!string.IsNullOrEmpty(cmd))
            { 
                switch (cmd)
                {
                    case "explore":
                        {
                            // Each branch yields on the nested coroutine, so ExecuteActionAsync
                            // ends only when that action's UI or flow has finished loading.
                            yield return StartCoroutine(GlobalManager.main_actor.GetExploreController().EnterExploreAsync());
                        }
                        break;
                    case "shop":
                        {
                            yield return StartCoroutine(UIShop.ShowShopAsync(action.GetString("param_1")));
                        }
                        break;
                    case "level":
                        {
                            yield return StartCoroutine(GlobalManager.main_actor.GetMainlineController().ShowLevelUIAsync(action.GetString("param_1"), false));
                        }
                        break;
                }
            }
           
            
        }
    }
}
