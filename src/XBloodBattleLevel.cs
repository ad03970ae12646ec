/*
 * Fills one blood-battle level entry from its config: the number label, the boss icon looked up in
 * the object config, and a pass marker taken from the main actor's blood-battle controller.
 * Separate setters enable the button and tint the icon.
 */
using UnityEngine;

// 血战关卡列表中的一关：关卡号、Boss 头像、通关标记；不能挑战时置灰
//
// 子节点:
//   No    UILabel   关卡号
//   Icon  UISprite  Boss 头像（object[boss_id].icon）
//   Pass            通关后显示
//   UIButton 在本节点上
public class XBloodBattleLevel : XUIBehaviour
{
    static readonly Color GRAY = new Color(0.35f, 0.35f, 0.35f);

    // prop: 关卡数据，以配置 blood_battle[id] 为原型
    public void SetLevel(JsonTree prop)
    {
        xLabel("No").text = prop.GetString("id");

        JsonTree boss = ConfigManager.GetConfig("object", prop.GetString("boss_id"));
        // A missing boss config falls back to an empty sprite name instead of failing.
        xWidget<UISprite>("Icon").SetSpriteName(boss != null ? boss.GetString("icon") : string.Empty);

        xSubObject("Pass").SetActive(GlobalManager.main_actor.GetBloodBattleController().IsLevelPass(prop));
    }

    public void SetEnable(bool b)
    {
        GetComponent<UIButton>().isEnabled = b;
    }

    public void SetGray(bool b)
    {
        // Only the icon is tinted; the number label and the pass marker keep their colors.
        xWidget<UISprite>("Icon").color = b ? GRAY : Color.white;
    }

    // 点击调用 cb(userdata)
    public void SetListener(JsonTree userdata, UIEventCallback cb)
    {
        GetComponent<UIButton>().SetListener(() =>
        {
            cb(userdata);
        });
    }
}
