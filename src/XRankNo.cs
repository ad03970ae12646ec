// 排名：前三名显示奖牌图标 Rank_No1..3，其余显示名次数字
//
// 子节点:
//   Icon  UISprite  奖牌
//   No    UILabel   名次
public class XRankNo : XUIBehaviour
{
    public void SetNo(int no)
    {
        // Zero, negative numbers and ranks above three all count as not top and show the number.
        // Example: 2 shows sprite Rank_No2, and 7 shows the text 7.
        bool isTop = no >= 1 && no <= 3;

        UISprite icon = xWidget<UISprite>("Icon");
        icon.gameObject.SetActive(isTop);
        if (isTop)
        {
            icon.SetSpriteName("Rank_No" + no);
        }

        UILabel label = xLabel("No");
        label.gameObject.SetActive(!isTop);
        label.text = no.ToString();
    }
}
