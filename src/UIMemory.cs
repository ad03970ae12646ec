/*
 * Shows a hero's current quality and the next memory to activate. OnShow keeps the hero tree and
 * calls UpdateUI, which asks MemoryController for the next memory; when there is none, only the
 * max-quality panel is shown. The activate button asks the controller again at click time and
 * passes UpdateUI as the completion callback, so the view is rebuilt after activation.
 */
using System.Collections.Generic;

// 英雄的品质（记忆）：英雄列表界面 Memory 页签打开，ps 为英雄
// 显示当前品质和下一个要激活的记忆：品质、要花的金币和物品（拥有/需要）；激活后英雄升到这个品质
public class UIMemory : XUI
{
    private JsonTree m_hero;

    private UIMemory()
    {
        animationMode = ANIMATION_MODE.ALPHA;
        mutexGroup = "Hero";
    }

    protected override void OnStart()
    {
        base.OnStart();

        xButton("activate").SetListener(() =>
        {
            JsonTree memory = MemoryController.GetNextMemoryNeedActivate(m_hero);
            GlobalManager.main_actor.GetMemoryController().ActivateMemory(m_hero, memory.GetString("id"), UpdateUI);
        });
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_hero = e.ps;
        UpdateUI();
    }

    private void UpdateUI()
    {
        xLabel("cur_quality").text = QualityName(m_hero.GetInt("quality"), m_hero.GetInt("sub_quality"));

        JsonTree memory = MemoryController.GetNextMemoryNeedActivate(m_hero);
        // The two panels are toggled as a pair, so exactly one of them is visible.
        xSubObject("next").SetActive(memory != null);
        xSubObject("max_quality").SetActive(memory == null);
        if (memory == null)
        {
            return;
        }

        xLabel("next_quality").text = QualityName(memory.GetInt("quality"), memory.GetInt("sub_quality"));
        xWidget<XMoneyNeed>("need_money").SetMoneyCount(memory.GetInt("need_money"));

        ItemController itemCtrl = GlobalManager.main_actor.GetItemController();
        List<ID_Count> needItems = JsonTree.ToID_CountArray(memory.GetStringList("need_item"));
        XList list = xWidget<XList>("need_items");
        list.Resize(needItems.Count);
        for (int i = 0; i < needItems.Count; ++i)
        {
            list[i].GetComponentInChildren<XViewBox>().SetItem(needItems[i].id);
            UILabel count = list[i].GetWidget<UILabel>("count");
            int have = itemCtrl.GetItemCount(needItems[i].id);
            count.text = have + "/" + needItems[i].count;
            // Each item's count is colored separately. For example, owning 3 of 5 shows "3/5" in
            // red, while owning 5 or more shows it in white.
            count.color = XColorTable.NameToColor(have >= needItems[i].count ? "white" : "red");
        }

        // The enabled state comes from the controller's IsMemoryCanActivate check, not from the
        // item counts computed above.
        xButton("activate").isEnabled = GlobalManager.main_actor.GetMemoryController().IsMemoryCanActivate(memory);
    }

    // 品质名，子品质大于 0 时加 " +子品质"
    private static string QualityName(int quality, int subQuality)
    {
        string name = HeroController.QualityToName(quality);
        return subQuality > 0 ? name + " +" + subQuality : name;
    }
}
