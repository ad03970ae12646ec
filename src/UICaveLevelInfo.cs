/*
 * Level picker for one dungeon, which arrives in the show parameters as "cave". Each level slot
 * shows its icon and, if unlocked, its stamina and entry-scroll costs, each in red when the player
 * lacks enough. A locked slot is greyed out and shows the level needed to unlock it. A click
 * tries, in order, to cover stamina, then scrolls, then opens team adjustment, whose confirm
 * enters the level with the chosen team.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UICaveLevelInfo : XUI
{
    JsonTree m_cave;
    JsonTree m_caveLevel;
    CaveController m_caveCtrl;
    ItemController m_itemCtrl;
    PropController m_propCtrl;
    MainActorController m_actorCtrl;

    /// <summary>
    /// Full-screen, fades in by alpha, with a blurred modal background.
    /// </summary>
    private UICaveLevelInfo ()
    {
        uiType = XUI.UI_TYPE.FULL_SCREEN;
        animationMode = XUI.ANIMATION_MODE.ALPHA;
        modal = XUI.MODAL_TYPE.MODAL_WITH_BLUR;
    }

    protected override void OnStart ()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        UIMgr.instance.ShowUI("SystemBar");

        try
        {
            m_itemCtrl = GameObjectComponentEx.GetItemController(GlobalManager.main_actor);
            m_caveCtrl = GameObjectComponentEx.GetCaveController(GlobalManager.main_actor);
            m_propCtrl = GameObjectComponentEx.GetPropController(GlobalManager.main_actor);
            m_actorCtrl = GameObjectComponentEx.GetMainActorController(GlobalManager.main_actor);

            m_cave = e.ps.GetSubJsonTree("cave");
            UpdateUI();
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    void UpdateUI()
    {
        List<JsonTree> caveLevelList = m_caveCtrl.GetCaveLevelList(m_cave);

        xWidget<UILabel>("Title").SetTextKey(m_cave.GetString("name"));

        XList xl = xWidget<XList>("StageLevelList");
        xl.Resize(caveLevelList.Count);
        int i = 0;
        foreach (JsonTree cave_level in caveLevelList)
        {
            UpdateCaveLevel(cave_level, xl, i);
            ++i;
        }

    }

    /// <summary>
    /// Fills slot i from caveLevelProp. The icon sprite name is built from the slot index, so slot
    /// 0 uses "StageLevel0" and slot 2 uses "StageLevel2".
    /// </summary>
    void UpdateCaveLevel(JsonTree caveLevelProp, XList xl, int i)
    {
        UIWidget widget = xl[i];

        XTextureWithMask xIcon = widget.GetWidget<XTextureWithMask>("Icon");
        xIcon.SetTextureBySpriteName("StageLevel" + i);

        GameObject lockIcon = widget.gameObject.FindSubObject("Lock");
        GameObject tip = widget.gameObject.FindSubObject("Tip");

        GameObject info = widget.gameObject.FindSubObject("Info");

        // These three checks run once per refresh and are captured by the click delegate below.
        // The click acts on the state at the last UpdateUI call, not at the moment of the click.
        bool isCaveLevelActivate = m_caveCtrl.IsCaveLevelActivated(caveLevelProp);
        var need_stamina = caveLevelProp.GetInt("need_stamina");
        bool isStaminaEnough = m_actorCtrl.IsStaminaEnough(need_stamina);

        var needScrollNum = caveLevelProp.GetInt("need_cave_scrolls");
        // The scroll type comes from the dungeon, not the level; each level only sets how many
        // scrolls it needs.
        bool isScrollNumEnough = m_itemCtrl.IsItemEnough(m_cave.GetString("cave_scroll_id"), needScrollNum);

        if (isCaveLevelActivate)
        {
            xIcon.SetGray(false);
            tip.SetActive(false);

            lockIcon.SetActive(false);
            info.SetActive(true);
            UILabel strength = info.GetWidget<UILabel>("Stamina");
            strength.text = "X" + need_stamina.ToString();
            // White when the player has enough, red when they do not; the scroll count below
            // follows the same rule.
            if (isStaminaEnough)
            {
                strength.color = XColorTable.NameToColor("white");
            }
            else
            {
                strength.color = XColorTable.NameToColor("red");
            }

            UILabel scrollNeeded = info.GetWidget<UILabel>("ScrollNeedNum");
            scrollNeeded.text = "X" + needScrollNum.ToString();
            if (isScrollNumEnough)
            {
                scrollNeeded.color = XColorTable.NameToColor("white");
            }
            else
            {
                scrollNeeded.color = XColorTable.NameToColor("red");
            }

            info.GetWidget<XViewBox>("ScrollVb").SetItem(m_cave.GetString("cave_scroll_id"));
            

        }
        else
        {
            xIcon.SetGray(true);
            info.SetActive(false);
            lockIcon.SetActive(true);
            tip.SetActive(true);
            
            // The tip fills in the unlock level of this particular level.
            tip.GetComponentInChildren<UILabel>().text = string.Format(Localization.Get("s_cave_level_tips"), m_caveCtrl.GetCaveLevelActivateLevel(caveLevelProp));
        }

        widget.GetComponent<UIButton>().SetListener(delegate ()
        {
            if (isCaveLevelActivate)
            {
                // Stamina is checked before scrolls. A player short of both is offered more
                // stamina first and hears about scrolls only on a later click.
                if (!isStaminaEnough)
                {
                    m_actorCtrl.ShowBuyStaminaMessageBox();
                }
                else if (!isScrollNumEnough)
                {
                    UIMgr.instance.ShowMessage("s_cave_scrolls_not_enough");
                }
                else
                {
                    // Entering happens only from the team screen's confirm callback. The request
                    // carries the dungeon id, the level id and the team taken from UIAdjustTeam at
                    // that moment.
                    UIAdjustTeam.ShowAdjustTeamUI(m_caveCtrl.team, null, delegate ()
                    {
                        m_caveCtrl.EnterCaveLevel(JsonTree.Create(
                            "cave_id", m_cave.GetString("id"),
                            "cave_level_id", caveLevelProp.GetString("id")), UIAdjustTeam.GetTeam());
                    });
                }
            }
            else
            {
                // A locked slot repeats the same unlock-level text as a message.
                UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_cave_level_tips"), m_caveCtrl.GetCaveLevelActivateLevel(caveLevelProp)));
            }
        });
    }
}
