/*
 * Three chat screens share the "new_chat" event from the main actor's event controller, whose
 * payload maps channel names to lists of messages. UIChatMain shows one channel's history, picked
 * by a category toggle, and sends typed text to the world or private channel. Opening it with a
 * "private_chat" payload selects the private tab and fixes the whisper target. UIChatPortable
 * queues every incoming message and shows one in a small banner every five seconds. UIChatTarget
 * shows a sender's profile when a list row is clicked, and its button reopens UIChatMain with that
 * sender as the private target.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;

public class UIChatMain : XUI
{
	private UIChatMain() : base() {}

	private UIToggleEx m_categoryTab;
	/// <summary>
	/// Set on each OnShow from the "private_chat" show parameter; null means no target, so the
	/// private tab shows a prompt instead of a name and refuses to send.
	/// </summary>
	private JsonTree m_privateChatTarget;
	//当前聊天频道
	private string m_curChannel;

	protected override void OnStart()
	{
		base.OnStart();
		try
		{
			var chat_list = xWidget<XList>("chat_list");
			chat_list.autoScrollMode = XList.AUTO_SCROLL_MODE.LAST;
			m_categoryTab = xWidget<UIToggleEx>("category");
			// Tab object names double as channel keys for the chat controller, so they must match
			// strings such as "world" and "private".
			m_categoryTab.SetListener(() => {
					UpdateChatList(m_categoryTab.currentTab.name);
			});
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}

	protected override void OnShow(XEvent e)
	{
		try
		{
			base.OnShow(e);
			m_privateChatTarget = e.ps.GetSubJsonTree("private_chat");
			if (m_privateChatTarget != null)
			{
				// m_curChannel is only assigned inside UpdateChatList, so the tab chosen here
				// decides which channel the new_chat listener below compares against.
				m_categoryTab.SetTab("private");
			}
			else
			{
				m_categoryTab.SetTab("world");
			}

			// The list is redrawn only when the payload has messages for the shown channel;
			// private messages arriving while another channel is open light the private button's
			// indicator instead, and UpdateChatList turns it off once the private channel is
			// opened.
			GlobalManager.main_actor.GetEventController().SetEventListener("new_chat", this, new CsCallbackFunc( (ev) =>
			{
				List<JsonTree> msgs = ev.ps.GetSubJsonTreeList(m_curChannel);
				if(msgs != null && msgs.Count > 0)
				{
					UpdateChatList(m_curChannel);
				}

				if(m_curChannel != "private")
				{
					msgs = ev.ps.GetSubJsonTreeList("private");
					if(msgs != null && msgs.Count > 0)
					{
						xButton("private").gameObject.FindSubObject("indicator").SetActive(true);
					}
				}
			}));
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}


	private void UpdateUI()
	{
		
	}

	/// <summary>
	/// 更新聊天大厅里当前频道聊天记录列表的显示.
	/// </summary>
	/// <param name="channel">当前频道.</param>
	private void UpdateChatList(string channel)
	{
		try
		{
			m_curChannel = channel;
			if(m_curChannel == "private")
			{
				xButton("private").gameObject.FindSubObject("indicator").SetActive(false);
			}

			List<JsonTree> chatList = GlobalManager.main_actor.GetChatController().GetChatList(channel);
			var chat_list = xWidget<XList>("chat_list");
			// The list is sized to the message count, so row i always shows message i of the
			// channel history.
			chat_list.Resize(chatList.Count);
			for (int i = 0; i < chatList.Count; i++)
			{
				JsonTree msg = chatList[i];
				UIWidget item = chat_list[i];

				var nobility = item.GetWidget<UISprite>("icon_nobility");
				nobility.SetSpriteName(ConfigManager.GetConfig("nobility", msg.GetInt("nobility")).GetString("icon"));

				var nameWidget = item.GetWidget<UILabel>("name");
				nameWidget.text = msg.GetString("name");

				var wordsWidget = item.GetWidget<UILabel>("words");
				wordsWidget.text = msg.GetString("words");

				var levelWidget = item.GetWidget<UILabel>("level");
				levelWidget.text = "Lv " + msg.GetInt("level");

				// The closure captures this row's message; clicking opens the sender's profile
				// unless the sender's uid equals the player's own uid.
				SetClickListener(item.GetComponent<UIButton>(), () =>
				{
					if(msg.GetString("uid") != GlobalManager.main_actor.GetPropController().GetString("uid"))
					{
						UIChatTarget.Show(msg);
					}
				});
			}

			if (channel == "private")
			{
				if (m_privateChatTarget != null)
				{
					xLabel("private_target").text = m_privateChatTarget.GetString("name");
				}
				else
				{
					xLabel("private_target").text = Localization.Get("s_no_private_chat_target");
				}
			}
			else
			{
				xLabel("private_target").text = string.Empty;
			}

			var send = xButton("send");
			// The handler closes over this call's channel, so the button sends to whichever
			// channel was drawn last. Blank or whitespace-only text and a missing private target
			// both return before the input is cleared; other channels send nothing but still clear
			// it.
			SetClickListener(send, () =>
			{
				UILabel words = xWidget<UIWidget>("speak_area").GetWidget<UILabel>("words");
				string word = words.text;
				if (word.Trim().Length == 0)
				{
					UIMgr.instance.ShowMessage("s_input_is_empty");
					return;
				}

				if (channel == "private")
				{
					if (m_privateChatTarget == null)
					{
						UIMgr.instance.ShowMessage("s_no_private_chat_target");
						return;
					}
					GlobalManager.main_actor.GetChatController().SpeakPrivate(m_privateChatTarget.GetString("uid"), word);
				}
				else if (channel == "world")
				{
					GlobalManager.main_actor.GetChatController().SpeakWorld(word);
				}
				words.GetComponent<UIInput>().value = string.Empty;
			});
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}

	public static void StartPrivateChat(JsonTree target)
	{
		// Wrapping the target under "private_chat" is what makes OnShow pick the private tab and
		// show the target's name.
		UIMgr.instance.ShowUI("ChatMainUI", JsonTree.Create("private_chat", target));
	}
}

public class UIChatPortable : XUI
{
	GameObject m_message;
	/// <summary>
	/// Found once by a recursive search for the "Message" child, then cached.
	/// </summary>
	private GameObject message
	{
		get
		{
			if (m_message == null)
			{
				m_message = gameObject.FindSubObjectRecursive("Message");
			}
			return m_message;
		}
	}
    /// <summary>
    /// Messages waiting for the banner, oldest first; filled by the new_chat listener and drained
    /// one at a time by PlayChatMessage.
    /// </summary>
    private List<JsonTree> m_flowMsgList = new List<JsonTree>();
	private float m_lastFlowTime;

	private UIChatPortable() : base() {}

	protected override void OnStart()
	{
		base.OnStart();
		try
		{
			m_lastFlowTime = 0;
			StartSmartUpdate();
			var chat = xButton("chat");
			SetClickListener(chat, () =>
			{
				UIMgr.instance.ShowUI("ChatMainUI");
			});
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}

	protected override void OnShow(XEvent e)
	{
		try
		{
			base.OnShow(e);
			GlobalManager.main_actor.GetEventController().SetEventListener("new_chat", this, new CsCallbackFunc((ev) =>
			{
				JsonTree ps = ev.ps;
				if(ps == null)
				{
					return;
				}

				// Messages from every channel key are appended, so the banner mixes channels in
				// arrival order.
				foreach(var i in ps)
				{
					string key = i.Key;
					List<JsonTree> msgs = ps.GetSubJsonTreeList(key);
					m_flowMsgList.AddRange(msgs);
				}
			}));
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}


	protected override void SmartUpdate()
	{
		// Example: a message shown at 12.0 s means the next one plays on the first tick after 17.0
		// s; with m_lastFlowTime at 0 the first plays once Time.time passes 5.
		if(Time.time - m_lastFlowTime > 5.0f)	//5秒播放一次
		{
			m_lastFlowTime = Time.time;
			PlayChatMessage();
		}
	}


	private void PlayChatMessage()
	{
		try
		{
			if(m_flowMsgList.Count == 0)
			{
				// The banner is activated before the label lookup because Unity's
				// GetComponentInChildren skips inactive objects by default; it is then cleared and
				// hidden.
				if(!message.activeSelf)
				{
					message.SetActive(true);
				}
				message.GetComponentInChildren<UILabel>().text = string.Empty;
				message.SetActive(false);
				return;
			}

			message.SetActive(true);
			JsonTree msg = m_flowMsgList[0];
			m_flowMsgList.RemoveAt(0);
			message.GetComponentInChildren<UILabel>().text = string.Format(Localization.Get("s_chat_portable"), msg.GetString("name"), msg.GetString("words"));
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}

	public static void Show()
	{
		UIMgr.instance.ShowUI("PortableChatUI");
	}
}


public class UIChatTarget : XUI
{
    private JsonTree m_msg;

	private UIChatTarget() : base() {}

	protected override void OnStart()
	{
		base.OnStart();
		try
		{
			var privateChat = xButton("private_chat");
			SetClickListener(privateChat, () =>
			{
				CloseUI();
				// The shown message becomes the private target, so its "uid" and "name" are what
				// UIChatMain sends to and displays.
				UIChatMain.StartPrivateChat(m_msg);
			});
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}

	protected override void OnShow(XEvent e)
	{
		try
		{
			base.OnShow(e);
            m_msg = e.ps;
			UpdateUI();
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	private void UpdateUI()
	{
		try
		{
			var nobility = xWidget<UISprite>("icon_nobility");
			nobility.SetSpriteName(ConfigManager.GetConfig("nobility", m_msg.GetInt("nobility")).GetString("icon"));

			var name = xWidget<UILabel>("name");
			name.text = m_msg.GetString("name");

            var nobility_name = xWidget<UILabel>("nobility_name");
            nobility_name.SetTextKey(ConfigManager.GetConfig("nobility", m_msg.GetInt("nobility")).GetString("name"));

			var level = xWidget<UILabel>("level");
			level.text = "Lv " + m_msg.GetInt("level");

			var nation = xWidget<UILabel>("nation");
			nation.text = m_msg.GetString("nation");
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}

	public static void Show(JsonTree msg)
	{
		UIMgr.instance.ShowUI("ChatTargetUI", msg);
	}
}
