/*
 * Sends equipment star-level and rank upgrade requests to the server through the global request
 * manager, each keyed by the equipment uid. OnStart caches this actor's controllers, and the rank
 * request also adds the player uid read from the prop controller.
 */
using UnityEngine;

public class EquipController : XActorBehaviour
{
    ItemController m_itemCtrl;
    PropController m_psCtrl;
    HeroController m_heroCtrl;

    protected override void OnStart()
    {
        base.OnStart();

        m_psCtrl = gameObject.GetPropController();
        m_itemCtrl = gameObject.GetItemController();
        m_heroCtrl = gameObject.GetHeroController();
    }

    public void UpgradeStarLevel( string equip_uid )
    {
        JsonTree msgBody = new JsonTree();
        msgBody.Add("equip_uid", equip_uid);
        GlobalManager.requestMgr.Request("/equip/upgrade_star_level", msgBody, (url, body, error, retmsg) =>
        {
        }, true);
    }

    public void UpgradeRank(string equip_uid)
    {
        JsonTree msgBody = new JsonTree();
        msgBody.Add("equip_uid", equip_uid);
        // m_psCtrl is only set in OnStart, so this call needs OnStart to have run first.
        msgBody.Add("uid", m_psCtrl.GetString("uid"));
        GlobalManager.requestMgr.Request("/equip/upgrade_rank", msgBody, (url, body, error, jstree) =>
        {
        }, true);
    }
}
