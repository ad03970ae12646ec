/*
 * Draws the mainland map. UpdateUI first scans the nation config, counting open nations per
 * mainland and keeping the open nation with the latest open_time. It then walks the mainland
 * config in order, binding the N-th entry to the scene object Mainland_N. Open mainlands show
 * their open-nation count, plus the newest nation's name if it belongs to them; clicking one opens
 * SelectNationUI with the mainland id and the callback received in OnShow, while a closed one only
 * shows a message. Clicks and presses on the "UI" object are forwarded to GlobalManager's 2D
 * raycast.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class UISelectMainland : XUI 
{
	/// <summary>
	/// Callback taken from the "cb" show parameter. It is never called here, only handed on to
	/// SelectNationUI.
	/// </summary>
	private EventDelegate.Callback m_cb;
	
	private UISelectMainland()
	{
		uiType = UI_TYPE.FULL_SCREEN;
		animationMode = ANIMATION_MODE.ALPHA;
	}

	protected override void OnStart ()
	{
		base.OnStart ();
		GameObject uiObj = gameObject.FindSubObjectRecursive ("UI");
		uiObj.SetListener (() => {
			GlobalManager.RayCast2DClick(UICamera.lastWorldPosition);
		});

		uiObj.SetPressListener ((go, isPress) => {
			GlobalManager.RayCast2DPress(UICamera.lastWorldPosition, isPress);
		});
	}

	protected override void OnShow (XEvent e)
	{
		base.OnShow (e);
		m_cb = e.ps.GetObject ("cb") as EventDelegate.Callback;
		UpdateUI ();
	}

	private void UpdateUI()
	{
		JsonTree nation_list = ConfigManager.GetConfig ("nation");
		//寻找开放的新国家
		JsonTree new_nation = null;
		//统计每个大陆已经开放的国家数量
		JsonTree mainland_nation_count_cfg = new JsonTree();
		foreach(KeyValuePair<string,object> i in nation_list)
		{
			JsonTree nation = i.Value as JsonTree;
			if(!nation.GetBool("is_open"))
				continue;
			// The first open nation seeds the search. A later one replaces it only if its
			// open_time is strictly later, so on a tie the earlier enumerated nation wins.
			if(new_nation == null)
				new_nation = nation;
			if(nation.GetTime("open_time") > new_nation.GetTime("open_time"))
				new_nation = nation;
			// Adds 1 under the nation's mainland id, so after the loop each key holds that
			// mainland's count of open nations.
			mainland_nation_count_cfg.AddInt(nation.GetString("mainland_id"),1);
		}

		
		JsonTree mainland_list = ConfigManager.GetConfig ("mainland");
		int orderIdx = 1;
		foreach(KeyValuePair<string,object> i in mainland_list)
		{
			JsonTree mainland = i.Value as JsonTree;
			bool isOpen = mainland.GetBool("is_open");
			string mainlandID = mainland.GetString("id");
			// Config order decides the map slot: the first mainland entry uses Mainland_1, the
			// second Mainland_2, and so on.
			GameObject goMainland = gameObject.FindSubObjectRecursive("Mainland_"+orderIdx);
			GameObject goMainlandHighlight = goMainland.FindSubObject("Highlight");
			goMainlandHighlight.SetActive(false);
			goMainland.GetWidget<UILabel>("MainlandName").SetTextKey(mainland.GetString("name"));
			// isOpen and mainlandID are fresh locals on each pass, so each button keeps its own
			// mainland's values.
			goMainland.GetComponent<UIButton>().SetListener(()=>{
				if(isOpen)
					UIMgr.instance.ShowUI("SelectNationUI",JsonTree.Create("mainland_id",mainlandID,"cb",m_cb));
				else
					UIMgr.instance.ShowMessage("s_mainland_not_open");
			});
			goMainland.SetPressListener((go,isPress)=>{
				goMainlandHighlight.SetActive(isPress);
			});

			GameObject objNationInfo = goMainland.FindSubObject("NationInfo");
			GameObject objNotActive = goMainland.FindSubObject("NotActivate");
			if(isOpen)
			{
				objNationInfo.SetActive(true);
				objNotActive.SetActive(false);
				objNationInfo.GetWidget<UILabel>("NationCount").text = mainland_nation_count_cfg.GetString(mainlandID);

				//如果大陆中新开放了的国度，则显示NewNationArea
				GameObject objNewNationArea = objNationInfo.FindSubObject("NewNationArea");
				if(new_nation != null && new_nation.GetString("mainland_id") == mainlandID)
				{
					objNewNationArea.SetActive(true);
					objNewNationArea.GetWidget<UILabel>("NewNationName").SetTextKey(new_nation.GetString("name"));
				}
				else
				{
					objNewNationArea.SetActive(false);
				}
			}
			else
			{
				objNationInfo.SetActive(false);
				objNotActive.SetActive(true);
			}

			orderIdx++;
		}
	}

	public static void Show(EventDelegate.Callback cb)
	{
		UIMgr.instance.ShowUI ("SelectMainlandUI", JsonTree.Create ("cb", cb));
	}

	[ContextMenu("Test")]
	private void Test()
	{
		UIMgr.instance.ShowUI("SelectMainlandUI");
	}
}
