#if NOT_UI_SCRIPT
using System.Collections.Generic;
using UnityEngine;

public class UIBloodBattleSuccess : XUI
{
    UIBloodBattleSuccess()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        animationMode = ANIMATION_MODE.SCALE;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        JsonTree rewards = e.ps.GetSubJsonTree("rewards");
        int useTime = e.ps.GetInt("use_time");
        int minUseTime = e.ps.GetInt("min_use_time");

        int base_score = rewards.GetInt("base_b_score");
        int add_score = rewards.GetInt("b_score");

        var xUseTime = this.xWidget<XTitleLable>("curUseTime");
        xUseTime.SetText(useTime.ToString());
        this.xWidget<XTitleLable>("minUseTime").SetText(minUseTime.ToString());

        if (minUseTime > useTime)
        {
            xUseTime.SetValueColor(XColorTable.NameToColor("yellow"));
        }
        else
        {
            xUseTime.SetValueColor(XColorTable.NameToColor("white"));
        }
    
        this.xWidget<UILabel>("money").text = rewards.GetString("money");
        this.xWidget<UILabel>("b_score").text = base_score.ToString() + " + " + XColorTable.ColorToBBCode(Color.green) + add_score.ToString();

        JsonTree drop_items = rewards.GetSubJsonTree("drop_items");
        List<ID_Count> idCount = drop_items.ToID_CountArray();

        int drop_count = 0;
        foreach(ID_Count id_count in idCount)
        {
            drop_count += id_count.count;
        }

        XList xItemList = this.xWidget<XList>("items");
        xItemList.Resize(drop_count);
        int k=0;
        foreach(ID_Count id_count in idCount)
        {
            ID_Count idc= id_count;
            for(int i = 0; i < idc.count; i++)
            {
                UIWidget xItem = xItemList[k];
                xItem.GetComponentInChildren<XViewBox>().SetItem(idc.id, 1);
                k++;
            }
        }
    }

    protected override void OnClose(XEvent e)
    {
        base.OnClose(e);
        GlobalManager.instance.currentState.ReturnToLastUI();
    }
}

#endif //NOT_UI_SCRIPT
