/*
 * Keeps chat history per channel for world, nation and private. Messages arrive two ways: as
 * quick-sync pushes that carry a chat subtree, and as replies to the player's own speak requests,
 * which are reshaped into the same channel-to-list form. Both paths go through RefreshChatList,
 * which skips messages whose sn is already stored, trims the oldest entries to stay within the
 * configured limit, and fires new_chat on the main actor.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ChatController : XActorBehaviour {
	private Dictionary<string,List<JsonTree>> m_chats = new Dictionary<string,List<JsonTree>>();

	private ChatController ()
	{

	}

	protected override void OnStart ()
	{
        base.OnStart();

		// Only these three keys exist, and the dictionary is indexed directly, so any other
		// channel name throws KeyNotFoundException.
		m_chats["world"] = new List<JsonTree>();
		m_chats["nation"] = new List<JsonTree>();
		m_chats["private"] = new List<JsonTree>();

        gameObject.GetSyncController().SetQuickSyncListener(this, (e) => {
            JsonTree chats = e.ps.GetSubJsonTree("chat");
			if (chats == null)
				return;

			RefreshChatList (chats);
		});
	}

	

	public List<JsonTree> GetChatList (string channel)
	{
		return m_chats [channel];
	}

	public static int max_channel_show_count {
		get {
			return ConfigManager.misc.GetInt ("max_client_chat_show_count");
		}
	}


    public void SpeakPrivate(string target_uid, string words)
    {
        var msg = JsonTree.Create(
                "channel", "private",
                "words", words,
                "target_uid", target_uid);

        __SendWords(msg);
    }

    private void __SendWords(JsonTree msg)
    {
        // The reply's msg is wrapped as a one-item list under the sent channel name, so it merges
        // exactly like synced chat.
        GlobalManager.requestMgr.Request ("/chat/speak", msg, (url, req, error, res) => {
			List<JsonTree> chat_msgs = new List<JsonTree> ();
			chat_msgs.Add (res.GetSubJsonTree ("msg"));

			JsonTree chats = JsonTree.Create (
				msg.GetString ("channel"), chat_msgs
			);

            RefreshChatList(chats);
		}, true, false);
    }



	public void SpeakWorld (string words)
	{
        var msg = JsonTree.Create(
                "channel", "world",
                "words", words);
        __SendWords(msg);
    }



	private void RefreshChatList (JsonTree chats)
	{
		try {
            bool has_newchat = false;
			foreach (KeyValuePair<string,System.Object> e in chats) {
				
				string channel = e.Key;
				List<JsonTree> add_list = chats.GetSubJsonTreeList (channel);
				if (add_list.Count == 0)
                {
                    continue;
                }

                has_newchat = true;
                List<JsonTree> new_chat = m_chats[channel];
                // Only incoming messages whose sn is not yet stored are counted, so trimming makes
                // room just for the genuinely new ones.
                int add_count = add_list.FindAll((JsonTree chat) => {
                    return !new_chat.Exists((JsonTree msg) => {
                        return msg.GetInt("sn") == chat.GetInt("sn");
                    });
                }).Count;

                if (new_chat.Count + add_count > max_channel_show_count)
                {
                    // Example: with a limit of 50, 48 stored and 5 new, the 3 oldest are removed
                    // from the front; the removal is capped at the stored count.
                    int remove_count = new_chat.Count + add_count - max_channel_show_count;

                    if (remove_count > new_chat.Count)
                    {
                        remove_count = new_chat.Count;
                    }

                    if (remove_count > 0)
                    {
                        new_chat.RemoveRange(0, remove_count);
                    }
                }

				// Because the list is reversed in place, the incoming list's last entry is
				// appended first; already stored sn values are skipped again here.
				add_list.Reverse ();
				for (int i = 0; i<add_list.Count; i++) {
					JsonTree chat = add_list [i];

					if (! new_chat.Exists ((JsonTree msg) => {
						return msg.GetInt ("sn") == chat.GetInt ("sn");
					})) {
						new_chat.Add (chat);
					}
				}
			}

            // The event fires whenever any channel had a non-empty list, even if every message in
            // it was already stored.
            if (has_newchat)
            {
                GlobalManager.main_actor.GetEventController ().FireEvent ("new_chat", chats);
            }
		} catch (Exception e) {
			GlobalManager.LogException (e);
		}
	}
}
