using UnityEngine;

// 资源栏：显示主角的金币、钻石、体力
//
// 子节点:
//   money    UILabel
//   diamond  UILabel
//   stamina  UILabel
public class XResourceBar : XUIBehaviour
{
    static readonly string[] s_props = { "money", "diamond", "stamina" };

    public void UpdateUI()
    {
        PropController propCtrl = GlobalManager.main_actor.GetPropController();
        foreach (string prop in s_props)
        {
            UILabel label = xLabel(prop);
            if (label != null)
            {
                label.text = propCtrl.GetInt(prop).ToString();
            }
        }
    }
}
