/*
 * Reads the main actor's "friend" property subtree and sends friend-related server requests.
 * OnStart caches that subtree and the main actor's property controller, listens for "friend"
 * changes and recomputes two guide handle flags. Query methods read paths inside the cached
 * subtree. Action methods first check local limits and show a message key if a check fails;
 * otherwise they post to a "/friend/..." endpoint and call the callback when the response arrives.
 * Most callbacks ignore the error code; DelFriend checks for "ok" and applies the returned
 * change_set, and SearchFriend requires an "info" subtree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class FriendController : XActorBehaviour
{
    protected override void OnStart()
    {
        base.OnStart();

        // The property controller comes from the global main actor, but the listener below is
        // registered on this GameObject's own controller.
        m_propCtrl = GlobalManager.main_actor.GetPropController();
        // Every query method reads from this cached subtree, so OnStart must run before any of
        // them.
        m_friend = m_propCtrl.GetSubJsonTree("friend");

        // Each change to the "friend" property recomputes the guide flags, so they follow later
        // server updates.
        gameObject.GetPropController().SetPropertyChangeEventListener("friend", this, (e) =>
        {
            CheckIsFriendEventNeedHandle();
        });
        // Runs once right away so the flags match data that was loaded before any change event
        // fires.
        CheckIsFriendEventNeedHandle();
    }

    /// <summary>
    /// Sets two guide flags. "actor.friend.requset" is true when the requests subtree is not empty.
    /// "actor.friend.friendList" is true when at least one friend has stamina above zero. For
    /// example, with friends A (stamina 0) and B (stamina 2), the loop reaches B, sets the flag and
    /// breaks.
    /// </summary>
    private void CheckIsFriendEventNeedHandle()
    {
        GuideController ctrl = gameObject.GetComponent<GuideController>();
        ctrl.SetHandleState("actor.friend.requset", GetFriendRequestList().Count > 0);

        JsonTree friendList = GetFriendList();
        bool friendStamina = false;
        foreach (var kvp in friendList)
        {
            JsonTree friend = kvp.Value as JsonTree;
            if (friend.GetFloat("stamina") > 0)
            {
                friendStamina = true;
                break;
            }
        }
        ctrl.SetHandleState("actor.friend.friendList", friendStamina);
    }


    /// <summary>
    /// The server call is made only when the friend count is below maxFriendCount. The callback
    /// runs on any response, whatever its error code.
    /// </summary>
    public void RequestAddFriend(string uid, EventDelegate.Callback cb)
    {
        if (isFriendCountMax)
        {
            UIMgr.instance.ShowMessage("s_error_friend_count_is_max");
            return;
        }

        JsonTree request = new JsonTree();
        request.SetString("uid", uid);

        GlobalManager.requestMgr.Request("/friend/requestAddFriend", request, (url, req, e, data) =>
        {
            if (cb != null)
            {
                cb();
            }
        }, true, false);
    }

    public void CancelRequestAddFriend(string uid, EventDelegate.Callback cb)
    {
        JsonTree request = new JsonTree();
        request.SetString("uid", uid);

        GlobalManager.requestMgr.Request("/friend/cancelRequestAddFriend", request, (url, req, e, data) =>
        {
            if (cb != null)
            {
                cb();
            }
        }, true, false);
    }

    /// <summary>
    /// Unlike the other actions, this one shows the localized error and skips the callback when the
    /// result is not "ok". On success it merges the returned change_set into this object's
    /// properties before calling back.
    /// </summary>
    public void DelFriend(string uid, EventDelegate.Callback cb)
    {
        JsonTree request = new JsonTree();
        request.SetString("uid", uid);
        GlobalManager.requestMgr.Request("/friend/delFriend", request, (url, req, e, data) =>
        {
            if (e != "ok")
            {
                UIMgr.instance.ShowMessage(Localization.Get(e));
                return;
            }

            JsonTree change_set = data.GetSubJsonTree("change_set");
            gameObject.GetPropController().UpdatePropertySet(change_set);

            if (cb != null)
            {
                cb();
            }
        }, true, false);
    }

    public void AgreeAddFriend(string uid, EventDelegate.Callback cb)
    {
        JsonTree request = new JsonTree();
        request.SetString("uid", uid);
        GlobalManager.requestMgr.Request("/friend/agreeAddFriend", request, (url, req, e, data) =>
        {
            if (cb != null)
            {
                cb();
            }
        }, true, false);
    }

    public void RefuseAddFriend(string uid, EventDelegate.Callback cb)
    {
        JsonTree request = new JsonTree();
        request.SetString("uid", uid);
        GlobalManager.requestMgr.Request("/friend/refuseAddFriend", request, (url, req, e, data) =>
        {
            if (cb != null)
            {
                cb();
            }
        }, true, false);
    }

    /// <summary>
    /// When there are no incoming requests, the callback runs at once and no request is sent, so
    /// callers get the callback in both cases.
    /// </summary>
    public void ClearAllRequest(EventDelegate.Callback cb)
    {
        if (GetFriendRequestList().Count == 0)
        {
            if (cb != null)
            {
                cb();
            }
            return;
        }

        JsonTree request = new JsonTree();
        GlobalManager.requestMgr.Request("/friend/clearAllAddFriendRequest", request, (url, req, e, data) =>
        {
            if (cb != null)
            {
                cb();
            }
        }, true, false);
    }

    public void GiveStamina(string uid, EventDelegate.Callback cb)
    {
        // The friend is looked up by uid in the local friend list before the give-time check.
        JsonTree friend = GetFriend(uid);
        if (!IsCanGiveStamina(friend))
        {
            UIMgr.instance.ShowMessage("s_error_give_stamina_tomorrow");
            return;
        }

        JsonTree request = new JsonTree();
        request.SetString("uid", uid);

        GlobalManager.requestMgr.Request("/friend/giveStamina", request, (url, req, e, data) =>
        {
            if (cb != null)
            {
                cb();
            }
        }, true, false);
    }

    public void TakeStamina(string uid, EventDelegate.Callback cb)
    {
        JsonTree friend = GetFriend(uid);
        // The local gate requires the friend's integer "stamina" to be above zero.
        if (!IsCanTakeStamina(friend))
        {
            UIMgr.instance.ShowMessage("s_error_stamina_had_get");
            return;
        }

        JsonTree request = new JsonTree();
        request.SetString("uid", uid);

        GlobalManager.requestMgr.Request("/friend/takeStamina", request, (url, req, e, data) =>
        {
            if (cb != null)
            {
                cb();
            }
        }, true, false);
    }

    /// <summary>
    /// 查找用户，可以查找任意用户，搜索后直接询问是否添加为好友
    /// </summary>
    /// <param name="name"></param>
    /// <param name="cb"></param>
    public void SearchFriendAndFriend(string name, EventDelegate.Callback cb)
    {
        // Checks run in this order: outgoing requests plus friends at the cap, the player's own
        // name, then a name already in the friend list. The server search comes next, followed by
        // a confirmation box and RequestAddFriend, which repeats its own friend-count check.
        if (isRequestFriendCountMax)
        {
            UIMgr.instance.ShowMessage("s_error_request_friend_count_is_max");
            return;
        }
        if (name == m_propCtrl.GetString("name"))
        {
            UIMgr.instance.ShowMessage("s_error_can_not_add_yourself_as_friend");
            return;
        }
        if (GetFriendByName(name) != null)
        {
            UIMgr.instance.ShowMessage("s_error_is_your_friend");
            return;
        }

        SearchFriend(name, (info) =>
        {
            UIMgr.instance.ShowMessageBox(
                string.Format(Localization.Get("s_make_sure_request_add_friend"), name),
                MessageBoxMode.OK_CANCEL,
                (sel) =>
                {
                    // Only button index 1 sends the add request. Any other choice does nothing,
                    // and cb is never called.
                    if (sel.GetInt("btnIndex") == 1)
                    {
                        RequestAddFriend(info.GetString("uid"), cb);
                    }
                });
        });
    }

    /// <summary>
    /// 查找用户，可以查找任意用户
    /// </summary>
    /// <param name="name"></param>
    /// <param name="cb"></param>
    public void SearchFriend(string name, UIEventCallback cb)
    {
        JsonTree request = new JsonTree();
        request.SetString("name", name);

        // cb gets the "info" subtree only when the response contains one. Otherwise the not-found
        // message is shown with the searched name filled in, and cb is not called.
        GlobalManager.requestMgr.Request("/friend/searchFriend", request, (url, req, e, data) =>
        {
            JsonTree info = data.GetSubJsonTree("info");
            if (info == null)
            {
                UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_can_not_found_user"), name));
                return;
            }

            if (cb != null)
            {
                cb(info);
            }
        }, true, false);
    }

    public void RefreshSuggestedFriend(EventDelegate.Callback cb)
    {
        // Refresh is rate-limited on the client by IsCanRefresh before any request is sent.
        if (!IsCanRefresh())
        {
            UIMgr.instance.ShowMessage("s_error_refresh_later");
            return;
        }

        GlobalManager.requestMgr.Request("/friend/refreshSuggestFriends", JsonTree.Create(), (url, req, e, data) =>
        {
            if (cb != null)
            {
                cb();
            }
        }, true, false);
    }

    public void TakeBrokerage(EventDelegate.Callback cb)
    {
        // No local check is made before asking the server to pay out brokerage.
        GlobalManager.requestMgr.Request("/friend/takeBrokerage", JsonTree.Create(), (url, req, e, data) =>
        {
            if (cb != null)
            {
                cb();
            }
        }, true, false);
    }

    public bool IsCanTakeStamina(JsonTree friend)
    {
        return friend.GetInt("stamina") > 0;
    }

    /// <summary>
    /// Finds the most recent reset boundary at or before server time and allows a gift only if the
    /// last gift to this uid came before it. For example, if giveStaminaResetTime is 05:00 today
    /// and the server time is 03:00, the boundary moves back to 05:00 yesterday. A gift at 06:00
    /// yesterday then blocks giving, while one at 04:00 yesterday allows it.
    /// </summary>
    public bool IsCanGiveStamina(JsonTree friend)
    {
        // Reads the path "give_stamina_list.<uid>.give_stamina_time". A missing entry gives
        // DateTime.MinValue, so a friend who has never received a gift always passes.
        DateTime giveTime = m_friend.GetTime("give_stamina_list." + friend.GetString("uid") + ".give_stamina_time", DateTime.MinValue);
        DateTime now = GlobalManager.serverTime;
        DateTime resetTime = giveStaminaResetTime;
        if (resetTime > now)
        {
            resetTime = resetTime.AddDays(-1);
        }
        return giveTime < resetTime;
    }

    public JsonTree GetFriendRequestList()
    {
        return m_friend.GetSubJsonTree("requests");
    }

    public JsonTree GetMyFriendRequestList()
    {
        // The "my_requests" count feeds requestFriendCount, which counts toward the search cap.
        return m_friend.GetSubJsonTree("my_requests");
    }

    /// <summary>
    /// 获取某个好友，注意非好友时返回null
    /// </summary>
    /// <param name="uid"></param>
    /// <returns></returns>
    public JsonTree GetFriend(string uid)
    {
        return GetFriendList().GetSubJsonTree(uid);
    }

    /// <summary>
    /// Sets the hero's prototype from the "object" config on every call. The uid overload below
    /// sets it only when it is still null.
    /// </summary>
    public JsonTree GetFriendHero(JsonTree friend)
    {
        JsonTree hero = friend.GetSubJsonTree("hero");
        if (hero != null)
            hero.prototype = ConfigManager.GetConfig("object", hero.GetString("id"));
        return hero;
    }

    /// <summary>
    /// Scans the friend list for the first friend whose "hero.uid" matches. It sets the hero's
    /// prototype once and returns the hero, or null when nothing matches.
    /// </summary>
    public JsonTree GetFriendHero(string heroUID)
    {
        JsonTree friendList = GetFriendList();
        foreach (var kvp in friendList)
        {
            JsonTree friend = kvp.Value as JsonTree;
            if (friend.GetString("hero.uid") == heroUID)
            {
                JsonTree hero = friend.GetSubJsonTree("hero");
                if (hero.prototype == null)
                {
                    hero.prototype = ConfigManager.GetConfig("object", hero.GetString("id"));
                }
                return hero;
            }
        }
        return null;
    }

    /// <summary>
    /// 查找好友，注意非好友时返回null.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public JsonTree GetFriendByName(string name)
    {
        JsonTree friends = GetFriendList();
        foreach (var kvp in friends)
        {
            JsonTree friend = kvp.Value as JsonTree;
            // The match is an exact string equality on "name", and the first match in iteration
            // order wins.
            if (friend.GetString("name") == name)
            {
                return friend;
            }
        }

        return null;
    }

    public JsonTree GetFriendList()
    {
        return m_friend.GetSubJsonTree("friends");
    }

    public JsonTree GetSuggestedFriendList()
    {
        // The dotted path reads the nested "friends" subtree under "suggest_friend".
        return m_friend.GetSubJsonTree("suggest_friend.friends");
    }

    /// <summary>
    /// Works on whatever hired-friends tree is passed in, not on the cached friend data, and
    /// matches on "hero.uid".
    /// </summary>
    public static JsonTree GetHiredFriend(JsonTree hiredFriends, string heroUID)
    {
        foreach (var kvp in hiredFriends)
        {
            JsonTree friend = kvp.Value as JsonTree;
            if (friend.GetString("hero.uid") == heroUID)
            {
                return friend;
            }
        }
        return null;
    }

    /// <summary>
    /// Uses GetHiredFriend and returns the matched friend's hero, filling its prototype from config
    /// only when it is not set yet.
    /// </summary>
    public static JsonTree GetHiredFriendHero(JsonTree hiredFriends, string heroUID)
    {
        JsonTree friend = GetHiredFriend(hiredFriends, heroUID);
        if (friend != null)
        {
            JsonTree hero = friend.GetSubJsonTree("hero");
            if (hero.prototype == null)
            {
                hero.prototype = ConfigManager.GetConfig("object", hero.GetString("id"));
            }
            return hero;
        }
        return null;
    }

    public bool IsCanRefresh()
    {
        int refreshMinSecond = ConfigManager.GetConfig("misc").GetInt("friend_suggest_refresh_min_second");
        // The comparison is strictly greater, so reaching exactly the configured number of seconds
        // still refuses. A missing refresh_time defaults to DateTime.MinValue, so the first
        // refresh passes.
        return m_friend.GetTime("suggest_friend.refresh_time", DateTime.MinValue).GetSecondsBetween(DateTime.Now) > refreshMinSecond;
    }

    public int maxFriendCount
    {
        // Read live from the main actor controller on each access, so it follows changes to the
        // cap.
        get { return gameObject.GetMainActorController().maxFriendCount; }
    }

    public int requestFriendCount
    {
        get { return GetMyFriendRequestList().Count; }
    }

    public int friendsCount
    {
        get { return GetFriendList().Count(); }
    }

    public DateTime giveStaminaResetTime
    {
        get
        {
            // The config list must hold at least two integers. They are passed in order to
            // XDateEx.GetSpecifiedHourTime, and the config is read again on every access.
            List<int> l = ConfigManager.GetConfig("misc").GetIntList("friend_give_stamina_reset_time");
            return XDateEx.GetSpecifiedHourTime(l[0], l[1]);
        }
    }

    public bool isRequestFriendCountMax
    {
        // Counts outgoing requests as well as friends. With a cap of 50, 45 friends and 5 outgoing
        // requests, this is true and search is blocked, while isFriendCountMax stays false.
        get { return requestFriendCount + friendsCount >= maxFriendCount; }
    }

    public bool isFriendCountMax
    {
        get { return friendsCount >= maxFriendCount; }
    }

    public int brokerage
    {
        get { return m_friend.GetInt("brokerage"); }
    }

    /// <summary>
    /// Set only in OnStart; it stays null until then.
    /// </summary>
    private JsonTree m_friend;
    private PropController m_propCtrl;
}
