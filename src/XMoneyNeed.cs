using UnityEngine;

// 花费标签：显示需要的数量，主角拥有的不够时显示红色，否则白色
// 标签为子节点中的第一个 UILabel（也用在 XLayout 的 money_need_style 样式上）
public class XMoneyNeed : XUIBehaviour
{
    // 需要的金币
    public void SetMoneyCount(int count)
    {
        SetMoneyCount("money", count);
    }

    // resourceType: 主角的属性名，如 money, diamond, skill_points
    public void SetMoneyCount(string resourceType, int count)
    {
        UILabel label = GetComponentInChildren<UILabel>();
        label.text = count.ToString();

        int have = GlobalManager.main_actor.GetPropController().GetInt(resourceType);
        label.color = have >= count ? Color.white : Color.red;
    }
}
