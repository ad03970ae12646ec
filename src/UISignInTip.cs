/*
 * Popup that describes one sign-in reward, either a hero or an item, for a given day. Callers use
 * the static ShowSignTip, which packs id, type and day into the context. OnShow stores that
 * context before UpdateUI reads it. Type "hero" fills the hero panel; any other type fills the
 * item panel, whose extra fields depend on the item type. A click anywhere closes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISignInTip : XUI
{
    SignInController m_signInCtrl;
    JsonTree m_context;

    UISignInTip()
    {
        modal = MODAL_TYPE.MODAL;
        animationMode = ANIMATION_MODE.SCALE;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        try
        {
            base.OnShow(e);

            m_signInCtrl = GlobalManager.main_actor.GetSignInController();

            m_context = e.ps;

            UpdateUI();
        }
        catch (Exception _e)
        {
            GlobalManager.LogException(_e);
        }
    }

    void UpdateUI()
    {
        ItemController itemCtrl = GlobalManager.main_actor.GetItemController();

        GameObject item = gameObject.FindSubObjectRecursive("item");
        GameObject hero = gameObject.FindSubObjectRecursive("hero");

        string id = m_context.GetString("id");
        string type = m_context.GetString("type");

        // Only the exact string "hero" selects the hero panel. Every other type, including "item",
        // shows the item panel.
        if(type == "hero")
        {
            hero.SetActive(true);
            item.SetActive(false);

            JsonTree heroConfig = ConfigManager.GetConfig("object", id);

            XViewBox xViewBox = hero.GetWidget<XViewBox>("vb");
            xViewBox.SetHero(heroConfig);

            GameObject cpArea = hero.gameObject.FindSubObjectRecursive("cp_area");

            // The context built by ShowSignTip carries no level, so the label shows the default of
            // 1. Combat power comes from the hero config alone.
            int level = m_context.GetInt("level", 1);
            int cp = HeroController.GetCombatPower(heroConfig);

            cpArea.SetActive(true);

            cpArea.GetWidget<UILabel>("cp").text = cp.ToString();

            UILabel nameLabel = hero.GetWidget<UILabel>("name");
            nameLabel.SetTextKey(heroConfig.GetString("name"));
            nameLabel.color = XColorTable.QualityToColor(heroConfig.GetInt("quality"));
            hero.GetWidget<UILabel>("level").text = "Lv " + level;

            hero.GetWidget<UILabel>("position_desc").SetTextKey(heroConfig.GetString("position_desc"));
            hero.GetWidget<UISprite>("icon_talent").SetSpriteName(HeroController.GetTalentSpriteName(heroConfig));
            hero.GetWidget<UILabel>("desc").SetTextKey(heroConfig.GetString("desc"));
            // day is the 1-based day number passed from the sign-in grid.
            hero.GetWidget<UILabel>("tip").text = string.Format(Localization.Get("s_signin_n_day_can_get"), m_context.GetInt("day"));
        }
        else
        {
            hero.SetActive(false);
            item.SetActive(true);

            JsonTree itemConfig = ConfigManager.GetConfig("item", id);

            XViewBox xViewBox = item.GetWidget<XViewBox>("vb");
            xViewBox.SetItem(itemConfig);

            item.GetWidget<UILabel>("name").SetTextKey(itemConfig.GetString("name"));

            // Shows how many of this item the player already owns, from the item controller.
            item.GetWidget<UILabel>("ItemCount").text =  string.Format(Localization.Get("s_has_item_count"), itemCtrl.GetItemCount(id));

            ITEM_TYPE itemType = itemConfig.GetEnum<ITEM_TYPE>("type");

            // FINDING items hide the level and price areas and show a type tag. All other types
            // clear the tag and show limit_level and the sale money, using "0" when no price is
            // configured.
            if(itemType == ITEM_TYPE.FINDING)
            {
                xSubObject("level_area").SetActive(false);
                xSubObject("price_area").SetActive(false);

                xLabel("type_tag").text = Localization.Get("s_finding");
            }
            else
            {
                xSubObject("price_area").SetActive(true);
                xSubObject("level_area").SetActive(true);

                xLabel("type_tag").text = string.Empty;

                item.GetWidget<UILabel>("level").text = itemConfig.GetString("limit_level");
                item.GetWidget<UILabel>("price").text = itemConfig.GetString("sale_get_money", "0");
            }

            XLayout descLayout = this.xWidget<XLayout>("desc");
            // The description layout resizes to its rows, so it is cleared before each fill to
            // drop the previous tip's text.
            descLayout.auto_adjust_size = true;

            descLayout.SetCSSTag("tip/item/desc");
            descLayout.Clear();

            // Equipment lists each n_cp entry as its localized key followed by " +" and the value,
            // so a value of 20 ends in " +20". Other items show their localized desc text.
            if(itemType == ITEM_TYPE.EQUIP)
            {
                JsonTree ncp = itemConfig.GetSubJsonTree("n_cp");

                if(ncp != null)
                {
                    foreach(KeyValuePair<string, object> kv in ncp)
                    {
                        string text = Localization.Get(kv.Key) + " +" +  kv.Value.ToString();

                        descLayout.AddVertical().SetCSSTag("tip/item/ncp").AddText(text);
                    }
                }
            }
            else
            {
                descLayout.AddText(Localization.Get(itemConfig.GetString("desc")));
            }

            descLayout.Layout();

            item.GetWidget<UILabel>("tip").text = string.Format(Localization.Get("s_signin_n_day_can_get"), m_context.GetInt("day"));
        }
    }

    protected override void OnClickScreen()
    {
        base.OnClickScreen();

        CloseUI();
    }

    /// <summary>
    /// Used by the sign-in grid. Any type other than "hero" is treated as an item, and day appears
    /// in the tip line.
    /// </summary>
    public static void ShowSignTip(string id, string type, int day)
    {
        UIMgr.instance.ShowUI("SignInTipUI", JsonTree.Create(
            "id", id,
            "type", type,
            "day", day));
    }
}
