/*
 * A game state that runs the base setup on entry and then opens HistoricalBackgroundUI; End adds
 * nothing beyond the base.
 */
using UnityEngine;

public class HistoricalBackgroundState : GameState
{
    public HistoricalBackgroundState(string name, XSmartBehaviour owner)
    : base(name, owner)
    {

    }

	public override void Start(JsonTree cfg)
    {
        base.Start(cfg);

        UIMgr.instance.ShowUI("HistoricalBackgroundUI");
    }

    public override void End()
    {
        base.End();
    }
}
