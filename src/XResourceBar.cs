/*
 * Shows four main-actor properties in optional labels and wires optional buy buttons. UpdateUI
 * re-registers the property listeners and button handlers whenever the main actor object differs
 * from the one last listened to, then rewrites each present label from the property controller.
 * Each change to a listened property calls UpdateUI again.
 */
using UnityEngine;

// 资源栏：显示主角的金币、钻石、体力、精力，变化时刷新；加号按钮购买金币、体力、精力
//
// 子节点（都可以没有）:
//   money        UILabel
//   diamond      UILabel
//   stamina      UILabel
//   energy       UILabel
//   add_money    UIButton  买金币（BuyMoneyUI）
//   add_stamina  UIButton  买体力
//   add_energy   UIButton  买精力
public class XResourceBar : XUIBehaviour
{
    static readonly string[] s_props = { "money", "diamond", "stamina", "energy" };

    // 监听的主角：换了主角（重新登录）后，下次刷新时改听新的主角
    private GameObject m_actor;

    private void ListenToMainActor()
    {
        m_actor = GlobalManager.main_actor;
        PropController propCtrl = m_actor.GetPropController();
        foreach (string prop in s_props)
        {
            // Each listener redraws all four labels, not only the property that changed.
            propCtrl.SetPropertyChangeEventListener(prop, this, (e) => UpdateUI());
        }

        MainActorController actorCtrl = m_actor.GetMainActorController();
        // Money opens a purchase UI, while stamina and energy call the actor controller directly.
        __SetBuyListener("add_money", () => UIBuyMoney.Show());
        __SetBuyListener("add_stamina", actorCtrl.BuyStamina);
        __SetBuyListener("add_energy", actorCtrl.BuyEnergy);
    }

    private void __SetBuyListener(string name, EventDelegate.Callback cb)
    {
        UIButton btn = xButton(name);
        if (btn != null)
        {
            btn.SetListener(cb);
        }
    }

    // 显示资源栏的界面每次显示时调用
    public void UpdateUI()
    {
        // m_actor starts null, so the first UpdateUI call registers the listeners and button
        // handlers.
        if (m_actor != GlobalManager.main_actor)
        {
            ListenToMainActor();
        }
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
