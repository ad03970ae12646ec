/*
 * Tracks, for each handbook type listed in the hand_book config, whether any handbook of that type
 * has enough found items for its first reward, and mirrors the result into guide handle states.
 * The static constructor builds the type list once. OnStart caches the item and guide controllers,
 * runs the check immediately, and runs it again on every change to the items property.
 */
using UnityEngine;
using System.Collections.Generic;

public class HandbookController : XActorBehaviour {
	static List<string> handbookTypeList;
	
	static HandbookController()
	{
		handbookTypeList = new List<string>();
		JsonTree handbookDictionary = ConfigManager.GetConfig("hand_book");
		foreach(KeyValuePair<string, object> p in handbookDictionary)
		{
			JsonTree cfg = p.Value as JsonTree;
			handbookTypeList.Add(cfg.GetString("type"));
		}
	}
	
	

	ItemController m_itemController;
	GuideController m_guideCtrl;

	protected override void OnStart ()
	{
		base.OnStart ();
		
		m_itemController = GlobalManager.main_actor.GetItemController();
		m_guideCtrl = GlobalManager.main_actor.GetGuideController();
		
		
		gameObject.GetPropController().SetPropertyChangeEventListener("items", this, (e)=>{CheckIsHandbookNeedHandle();});
		CheckIsHandbookNeedHandle();
	}
	
	void CheckIsHandbookNeedHandle()
	{
		foreach(string handbookType in handbookTypeList)
		{
			// Each type maps to the guide id actor.handbook.box.<type>. It is set false when
			// nothing can be claimed, so a flag from an earlier check is cleared.
			string guide_id = "actor.handbook.box." + handbookType;
			if(IsCanTake(handbookType))
			{
				m_guideCtrl.SetHandleState(guide_id, true);
			}
			else
			{
				m_guideCtrl.SetHandleState(guide_id, false);
			}
		}
	}
	
	/// <summary>
	/// Returns the first claimable type in list order, or an empty string when none can be claimed.
	/// </summary>
	public string GetCanTakeHandbookType()
	{
		foreach(string handbookType in handbookTypeList)
		{
			if(IsCanTake(handbookType))
			{
				return handbookType;
			}
		}
		
		return string.Empty;
	}
	
	// 这一类图鉴中有一本（按它的 id）的第一个奖励可以领取
	bool IsCanTake(string handbookType)
	{
		foreach(JsonTree cfg in UIHandbook.GetHandbooksByType(handbookType))
		{
			int need = cfg.GetInt("box_1_need_kinds");
			List<JsonTree> itemIDList = m_itemController.GetFindingList(cfg.GetString("id"));
			// A handbook qualifies when its found items reach box_1_need_kinds; for example, 3
			// found with a need of 3 qualifies. A need of 0 is met even with nothing found.
			if(itemIDList.Count >= need)
			{
				return true;
			}
		}
		return false;
	}
}
