/*
 * Shows the result of an enchant upgrade of a soul equip: the item before and after, the combat
 * power before and after, and one line per enchant-added property with its old and new value.
 * Everything comes from the show event's parameters plus two GetEnchantAddNcp calls on the soul
 * equip controller. Nothing is stored between shows, and the Content layout is cleared and rebuilt
 * each time.
 */
using System;


public class UIEnchantLevelUp : XUI
{
    private UIEnchantLevelUp()
    {
        this.modal = MODAL_TYPE.MODAL_WITH_DARK;
        this.m_clickThrough = true;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        var soulEquipCtrl = GlobalManager.main_actor.GetSoulEquipController();

        // Parameters are read before the try block, so a failure here is not caught by the handler
        // below.
        JsonTree soulEquip = e.ps.GetSubJsonTree("soulEquip");
        string lastCombatPower = e.ps.GetString("lastCombatPower");
        string curCombatPower = e.ps.GetString("curCombatPower");
        int lastEnchantLevel = e.ps.GetInt("lastEnchantLevel");

        try
        {
            // 战魂和等级
            {
                var lastItemViewBox = gameObject.GetWidget<XViewBox>("last_soul_equip");
                // Both boxes show the same equip, and the left one then has its displayed enchant
                // level set back to the level before the upgrade.
                lastItemViewBox.SetSoulEquip(soulEquip, false, -1);
                lastItemViewBox.SetSoulEquipEnchantLevel(lastEnchantLevel);

                var curItemViewBox = gameObject.GetWidget<XViewBox>("cur_soul_equip");
                curItemViewBox.SetSoulEquip(soulEquip, true, -1);
            }

            // 显示战力变化
            {
                var combatPower = gameObject.FindSubObjectRecursive("CombatPower");
                // The combat power values arrive as strings and are shown as they are.
                combatPower.GetWidget<UILabel>("lastValue").text = lastCombatPower;
                combatPower.GetWidget<UILabel>("curValue").text = curCombatPower;
            }

            // 显示属性变化
            {
                var xContent = this.xWidget<XLayout>("Content");
                xContent.Clear();
                xContent.auto_adjust_size = true;
                xContent.SetCSSTag("soul_equip_star_level_up");

                // Old values come from the pre-upgrade level and new ones from the call with -1.
                // Lines follow the keys of the new set, so a property present only before the
                // upgrade gets no line.
                var preProps = soulEquipCtrl.GetEnchantAddNcp(soulEquip, lastEnchantLevel);
                var curProps = soulEquipCtrl.GetEnchantAddNcp(soulEquip, -1);
                foreach (var kv in curProps)
                {
                    string propName = kv.Key;
                    float curValue = Convert.ToSingle(kv.Value);
                    float preValue = preProps.GetFloat(propName);

                    this.SetText(xContent, propName, preValue, curValue);
                }

                // Layout runs once, after all lines have been added.
                xContent.Layout();
            }
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

	/// <summary>
	/// Adds one line: the property name in green, the old value in white, an arrow, then the new
	/// value in yellow. Both values are prefixed "+ " and formatted per property, e.g. "+ 120" then
	/// "+ 150".
	/// </summary>
	void SetText(XLayout xlayout, string propName, float valueFrom, float valueTo)
	{
		var line = xlayout.AddHorizontal().SetCSSTag("soul_equip_star_level_up/min_line_width");
		{
			UILabel lable;
            var propNameItem = line.AddHorizontal();
            propNameItem.SetCSSTag("soul_equip_star_level_up/prop_name");
            propNameItem.AddTextKey(propName, out lable);
			lable.color = XColorTable.NameToColor("green");
		}
		{
			UILabel lable;
            var valueFromItem = line.AddHorizontal();
            valueFromItem.SetCSSTag("soul_equip_star_level_up/prop_value");
            valueFromItem.AddText("+ " + LocalizationMgr.FormatPropValue(propName, valueFrom), out lable);
			lable.color = XColorTable.NameToColor("white");
		}
		{
			UISprite sprite;
            var arrowRight = line.AddHorizontal();
            arrowRight.SetCSSTag("soul_equip_star_level_up/arrow_right");
            arrowRight.AddSprite("arrow_right", out sprite);
		}
		{
			UILabel lable;
            var valueToItem = line.AddHorizontal();
            valueToItem.SetCSSTag("soul_equip_star_level_up/prop_value");
            valueToItem.AddText("+ " + LocalizationMgr.FormatPropValue(propName, valueTo), out lable);
			lable.color = XColorTable.NameToColor("yellow");
		}
	}
}
