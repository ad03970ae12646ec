/*
 * The actor's nation (the main screen's Nation button): its name, level and power, and the bonuses its
 * level gives (config nation_grow), as NationController reads them.
 */
using UnityEngine;

public class UINationDetail : XUI
{
    private UINationDetail()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        animationMode = ANIMATION_MODE.ALPHA;
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        try
        {
            NationController nation = GlobalManager.main_actor.GetNationCotroller();
            xLabel("Name").text = nation.nationName;
            xLabel("Level").text = "Lv." + nation.nationLevel;
            xLabel("Power").text = nation.nationPower.ToString();
            xLabel("StaminaAdd").text = Percent(nation.staminaAddPercent);
            xLabel("EnergyAdd").text = Percent(nation.energyAddPercent);
            xLabel("MoneyAdd").text = Percent(nation.moneyAddPercent);
            xLabel("NobilityHonorAdd").text = Percent(nation.nobilityHonorAddPercent);
            xLabel("NobilityMoneyAdd").text = Percent(nation.nobilityMoneyAddPercent);
        }
        catch (System.Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    static string Percent(float add)
    {
        return "+" + Mathf.RoundToInt(add * 100) + "%";
    }
}
