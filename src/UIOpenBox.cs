// 开箱（OpenBoxUI）：开宝箱时垫在奖励界面（BoxRewardUI、AreaStarBoxRewardUI）下面，
// 奖励界面关闭时一起关掉
public class UIOpenBox : XUI
{
    UIOpenBox()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    /// <summary>
    /// Closes the backdrop by its UI name, so callers need no reference to it.
    /// </summary>
    public static void CloseBox()
    {
        UIMgr.instance.CloseUI("OpenBoxUI");
    }
}
