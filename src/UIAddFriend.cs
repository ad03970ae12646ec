/*
 * Friend search screen with two lists: friend requests the player has sent, each of which can be
 * cancelled, and suggested players, each of which can be added. Each action, whether search,
 * refresh, add or cancel, goes through the friend controller and redraws both lists in its
 * callback. The screen uses the "Friend" mutex group and an alpha animation. The friend controller
 * is set in OnShow, and the button listeners set up in OnStart use it only when clicked.
 */
using UnityEngine;
using System;

public class UIAddFriend : XUI 
{
	private FriendController m_friendCtrl;
	
	private UIAddFriend(){
		animationMode = ANIMATION_MODE.ALPHA;
		mutexGroup = "Friend";
	}
	
	protected override void OnStart()
	{
		base.OnStart();
		NGUIEx.SetListener(xButton("Search"),delegate(){
			string friend_name = xWidget<UIInput>("FriendName").value;
			// An empty search name shows a message, and the search is skipped.
			if(string.IsNullOrEmpty(friend_name))
			{
				UIMgr.instance.ShowMessage("s_pls_input_friend_name");
				return ;
			}

			m_friendCtrl.SearchFriendAndFriend(friend_name,new EventDelegate.Callback(()=>{
				UpdateUI();
			}));
		});
		
		// 刷新
		NGUIEx.SetListener(xButton("Refresh"),delegate(){
			m_friendCtrl.RefreshSuggestedFriend(new EventDelegate.Callback(()=>{
				UpdateUI();
			}));
		});
	}
	
	protected override void OnShow (XEvent e)
	{
		base.OnShow (e);
		m_friendCtrl = GlobalManager.main_actor.GetFriendController();
		UpdateUI();
	}
	
	private void UpdateUI(){
		UpdateFriendRequestList();
		UpdateSuggestFriendList();
		// The grid is repositioned after both lists are rebuilt, because the request section can
		// hide or show and change the height of the content.
		xWidget<UIGridEx>("Content").Reposition();
	}
	
	private void UpdateFriendRequestList()
	{
		JsonTree friend_request = m_friendCtrl.GetMyFriendRequestList();

		UnityEngine.GameObject obj_tips = gameObject.FindSubObjectRecursive("RequestFriendTips");
		UnityEngine.GameObject obj_list = gameObject.FindSubObjectRecursive("RequsetFriendList");
		// With no requests, the tip is shown in place of the list.
		if(friend_request.Count == 0)
		{
			obj_tips.SetActive(true);
			obj_list.SetActive(false);
		}
		else
		{
			obj_tips.SetActive(false);
			obj_list.SetActive(true);
			XList FriendList = obj_list.GetComponentInChildren<XList>();
			FriendList.Resize(friend_request.Count);
			int i = 0;
			// Entries are keyed by user id, with the data as the value; i follows the loop to pick
			// the matching list row.
			foreach(var item in friend_request)
			{
				JsonTree request = item.Value as JsonTree;
				string uid = item.Key;
				UIWidget instance = FriendList[i];
				// The nobility value is a config id that is turned into the icon name through the
				// "nobility" config.
				instance.GetWidget<UISprite>("Nobility").SetSpriteName(ConfigManager.GetConfig("nobility", request.GetString("nobility")).GetString("icon"));
				// Shown as the name with the level added, for example "Name(Lv.12)".
				instance.GetWidget<UILabel>("ActorName").text = request.GetString("name")+"(Lv."+request.GetString("level")+")";
				instance.GetWidget<UILabel>("CombatPower").text = request.GetString("combat_power");
				
				UnityEngine.GameObject AddFuncBtns = instance.gameObject.FindSubObject("CancelFuncBtns");
				AddFuncBtns.SetActive(true);
				NGUIEx.SetListener(AddFuncBtns.GetWidget<UIButton>("CancelRequset"),delegate(){
					UIMgr.instance.ShowMessageBox(string.Format(Localization.Get("s_make_sure_cancel_friend_request"),request.GetString("name")), MessageBoxMode.OK_CANCEL, (JsonTree sel)=>{
						// Only button index 1 of the OK/CANCEL box cancels the request.
						if(sel.GetInt("btnIndex") == 1)
						{
							m_friendCtrl.CancelRequestAddFriend(uid,new EventDelegate.Callback(()=>{
								UpdateUI();
							}));
						}
					});
				});
				++i;
			}
		}
	}
	
	
	private void UpdateSuggestFriendList ()
	{
		JsonTree suggested_list = m_friendCtrl.GetSuggestedFriendList();
		XList FriendList = xWidget<XList>("SuggestFriendList");
		FriendList.Resize(suggested_list.Count);
		int i = 0;
		// Same row layout as the request list, but each row shows the add button and sends a
		// friend request for its user id.
		foreach(var item in suggested_list)
		{
			JsonTree suggested = item.Value as JsonTree;
			string uid = item.Key;
			UIWidget instance = FriendList[i];
			instance.GetWidget<UISprite>("Nobility").SetSpriteName(ConfigManager.GetConfig("nobility", suggested.GetString("nobility")).GetString("icon"));
			instance.GetWidget<UILabel>("ActorName").text = suggested.GetString("name")+"(Lv."+suggested.GetString("level")+")";
			instance.GetWidget<UILabel>("CombatPower").text = suggested.GetString("combat_power");

			UnityEngine.GameObject AddFuncBtns = instance.gameObject.FindSubObject("AddFuncBtns");
			AddFuncBtns.SetActive(true);
			NGUIEx.SetListener(AddFuncBtns.GetWidget<UIButton>("AddFriend"),delegate(){
				m_friendCtrl.RequestAddFriend(uid,new EventDelegate.Callback(()=>{
					UpdateUI();
				}));
			});
			++i;
		}
	}
}
