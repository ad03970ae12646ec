// Stand-in of the game server (not the real server): the friend paths. Each actor keeps its side in its own "friend"
// subtree: friends.<uid> and requests.<uid> / my_requests.<uid> (received / sent) hold the other's card {uid, name,
// level, nobility, combat_power}, a friend's card also the stamina it gave; suggest_friend {friends, refresh_time};
// give_stamina_list.<uid>.give_stamina_time; brokerage. The other actor's side changes in its Pending set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class FriendPaths
    {
        const int GiftStamina = 1;    // the stamina one gift gives
        const int SuggestCount = 5;   // the actors one refresh suggests

        public static void Register(Server server)
        {
            server.Add("friend/requestAddFriend", RequestAddFriend);
            server.Add("friend/cancelRequestAddFriend", CancelRequestAddFriend);
            server.Add("friend/agreeAddFriend", AgreeAddFriend);
            server.Add("friend/refuseAddFriend", RefuseAddFriend);
            server.Add("friend/clearAllAddFriendRequest", ClearAllAddFriendRequest);
            server.Add("friend/delFriend", DelFriend);
            server.Add("friend/giveStamina", GiveStamina);
            server.Add("friend/takeStamina", TakeStamina);
            server.Add("friend/searchFriend", SearchFriend);
            server.Add("friend/refreshSuggestFriends", RefreshSuggestFriends);
            server.Add("friend/takeBrokerage", TakeBrokerage);
        }

        // the card of an actor as the other sides show it
        static JsonObject Card(Actor a)
        {
            return new JsonObject
            {
                ["uid"] = a.Uid, ["name"] = a.Name, ["level"] = a.GetInt("level"), ["nobility"] = a.GetInt("arena.nobility"),
                ["combat_power"] = CombatPower(a),
            };
        }

        // the actor's mainline team power as the client counts it: per hero, each n_cp × combat_power_conversion /
        // combat_power_unit (property_desc) and each usable skill's level2power (skill_levelup), rounded
        static int CombatPower(Actor a)
        {
            int power = 0;
            foreach (KeyValuePair<string, JsonNode> member in Sub(a, "mainline.team"))
            {
                double cp = 0;
                foreach (KeyValuePair<string, JsonNode> p in Sub(a, "hero." + member.Key + ".n_cp"))
                {
                    JsonObject desc = GameConfig.Row("property_desc", p.Key);
                    double unit = HeroPaths.Number(desc?["combat_power_unit"]);
                    if (unit != 0) cp += HeroPaths.Number(p.Value) * HeroPaths.Number(desc["combat_power_conversion"]) / unit;
                }
                foreach (KeyValuePair<string, JsonNode> skill in Sub(a, "hero." + member.Key + ".skill"))
                {
                    if (skill.Value?["usable"]?.GetValue<bool>() == true)
                        cp += HeroPaths.Number(GameConfig.Row("skill_levelup", skill.Value["level"]?.ToString())?["level2power"]);
                }
                power += (int)Math.Round(cp);
            }
            return power;
        }

        internal static JsonObject Friend(Actor a)
        {
            JsonObject card = Card(a);
            card["stamina"] = 0;
            return card;
        }

        static JsonObject Sub(Actor a, string path)
        {
            JsonNode node = a.Props;
            foreach (string key in path.Split('.')) node = node is JsonObject o ? o[key] : null;
            return node as JsonObject ?? new JsonObject();
        }

        static bool IsFriendCountMax(Actor a)
        {
            return Sub(a, "friend.friends").Count >= GameConfig.Int(GameConfig.Row("actor_grow", a.GetInt("level").ToString())?["max_friend"]);
        }

        // the other actor the request names, or null after failing the call
        static Actor Other(Call call)
        {
            Actor other = call.Store.ActorByUid(call.GetString("uid"));
            if (other == null) call.Fail("s_error_no_such_actor");
            return other;
        }

        // {uid} → me: my_requests.<uid>; the other: requests.<my uid>
        static JsonObject RequestAddFriend(Call call)
        {
            Actor me = call.Account.Actor, other = Other(call);
            if (other == null) return new JsonObject();
            if (other == me) return call.Fail("s_error_can_not_add_yourself_as_friend");
            if (Sub(me, "friend.friends")[other.Uid] != null) return call.Fail("s_error_is_your_friend");
            if (IsFriendCountMax(me)) return call.Fail("s_error_friend_count_is_max");
            JsonObject cs = new JsonObject();
            me.Set("friend.my_requests." + other.Uid, Card(other), cs);
            other.Set("friend.requests." + me.Uid, Card(me), other.Pending);
            return new JsonObject { ["change_set"] = cs };
        }

        // {uid} → my request to uid is gone on both sides
        static JsonObject CancelRequestAddFriend(Call call)
        {
            Actor me = call.Account.Actor, other = Other(call);
            if (other == null) return new JsonObject();
            JsonObject cs = new JsonObject();
            me.Set("friend.my_requests." + other.Uid, null, cs);
            other.Set("friend.requests." + me.Uid, null, other.Pending);
            return new JsonObject { ["change_set"] = cs };
        }

        // {uid} → uid's request to me is gone on both sides and each is the other's friend
        static JsonObject AgreeAddFriend(Call call)
        {
            Actor me = call.Account.Actor, other = Other(call);
            if (other == null) return new JsonObject();
            if (Sub(me, "friend.requests")[other.Uid] == null) return call.Fail("s_error_no_such_friend_request");
            if (IsFriendCountMax(me) || IsFriendCountMax(other)) return call.Fail("s_error_friend_count_is_max");
            JsonObject cs = new JsonObject();
            me.Set("friend.requests." + other.Uid, null, cs);
            me.Set("friend.my_requests." + other.Uid, null, cs);
            me.Set("friend.friends." + other.Uid, Friend(other), cs);
            other.Set("friend.my_requests." + me.Uid, null, other.Pending);
            other.Set("friend.requests." + me.Uid, null, other.Pending);
            other.Set("friend.friends." + me.Uid, Friend(me), other.Pending);
            return new JsonObject { ["change_set"] = cs };
        }

        static void Refuse(Actor me, Actor other, JsonObject cs)
        {
            me.Set("friend.requests." + other.Uid, null, cs);
            other.Set("friend.my_requests." + me.Uid, null, other.Pending);
        }

        // {uid} → uid's request to me is gone on both sides
        static JsonObject RefuseAddFriend(Call call)
        {
            Actor me = call.Account.Actor, other = Other(call);
            if (other == null) return new JsonObject();
            JsonObject cs = new JsonObject();
            Refuse(me, other, cs);
            return new JsonObject { ["change_set"] = cs };
        }

        // {} → every request to me is refused
        static JsonObject ClearAllAddFriendRequest(Call call)
        {
            Actor me = call.Account.Actor;
            JsonObject cs = new JsonObject();
            foreach (string uid in Sub(me, "friend.requests").Select(kv => kv.Key).ToList())
            {
                Actor other = call.Store.ActorByUid(uid);
                if (other != null) Refuse(me, other, cs);
                else me.Set("friend.requests." + uid, null, cs);
            }
            return new JsonObject { ["change_set"] = cs };
        }

        // {uid} → neither is the other's friend
        static JsonObject DelFriend(Call call)
        {
            Actor me = call.Account.Actor, other = Other(call);
            if (other == null) return new JsonObject();
            JsonObject cs = new JsonObject();
            me.Set("friend.friends." + other.Uid, null, cs);
            other.Set("friend.friends." + me.Uid, null, other.Pending);
            return new JsonObject { ["change_set"] = cs };
        }

        // {uid} → a friend gets my gift (once a day, the day starting at misc friend_give_stamina_reset_time):
        // give_stamina_list.<uid>.give_stamina_time is now, and my card in its friend list carries the stamina
        static JsonObject GiveStamina(Call call)
        {
            Actor me = call.Account.Actor, other = Other(call);
            if (other == null) return new JsonObject();
            if (Sub(me, "friend.friends")[other.Uid] == null || Sub(other, "friend.friends")[me.Uid] == null) return call.Fail("s_error_not_your_friend");
            string path = "friend.give_stamina_list." + other.Uid + ".give_stamina_time";
            JsonArray reset = GameConfig.Table("misc")["friend_give_stamina_reset_time"].AsArray();
            DateTime dayStart = DateTime.Today.AddHours(GameConfig.Int(reset[0])).AddMinutes(GameConfig.Int(reset[1]));
            if (dayStart > DateTime.Now) dayStart = dayStart.AddDays(-1);
            if (DateTime.TryParse((string)Sub(me, "friend.give_stamina_list." + other.Uid)["give_stamina_time"], out DateTime last) && last >= dayStart)
                return call.Fail("s_error_give_stamina_tomorrow");
            JsonObject cs = new JsonObject();
            me.Set(path, Server.Time(DateTime.Now), cs);
            other.Set("friend.friends." + me.Uid + ".stamina", GiftStamina, other.Pending);
            return new JsonObject { ["change_set"] = cs };
        }

        // {uid} → the stamina that friend gave goes to my stamina
        static JsonObject TakeStamina(Call call)
        {
            Actor me = call.Account.Actor;
            string uid = call.GetString("uid");
            JsonObject friend = Sub(me, "friend.friends")[uid] as JsonObject;
            int stamina = friend == null ? 0 : GameConfig.Int(friend["stamina"]);
            if (stamina <= 0) return call.Fail("s_error_stamina_had_get");
            JsonObject cs = new JsonObject();
            me.Set("friend.friends." + uid + ".stamina", 0, cs);
            me.Set("stamina", me.GetInt("stamina") + stamina, cs);
            return new JsonObject { ["change_set"] = cs };
        }

        // {name} → {info: the card of the actor of that name}, no info when there is none
        static JsonObject SearchFriend(Call call)
        {
            Actor other = call.Store.ActorByName(call.GetString("name").Trim());
            return other == null ? new JsonObject() : new JsonObject { ["info"] = Card(other) };
        }

        // {} → suggest_friend.friends: up to SuggestCount other actors that are neither friends nor asked, in turn
        // after the last suggested; refresh_time now (not before misc friend_suggest_refresh_min_second)
        static JsonObject RefreshSuggestFriends(Call call)
        {
            Actor me = call.Account.Actor;
            JsonObject suggest = Sub(me, "friend.suggest_friend");
            int minSecond = GameConfig.Int(GameConfig.Table("misc")["friend_suggest_refresh_min_second"]);
            if (DateTime.TryParse((string)suggest["refresh_time"], out DateTime last) && (DateTime.Now - last).TotalSeconds <= minSecond)
                return call.Fail("s_error_refresh_later");

            List<string> old = (suggest["friends"] as JsonObject ?? new JsonObject()).Select(kv => kv.Key).ToList();
            List<Actor> others = call.Store.Accounts.Select(a => a.Actor).Where(a => a != null && a != me
                && Sub(me, "friend.friends")[a.Uid] == null && Sub(me, "friend.requests")[a.Uid] == null && Sub(me, "friend.my_requests")[a.Uid] == null).ToList();
            int start = others.FindLastIndex(a => old.Contains(a.Uid)) + 1;
            List<Actor> picked = others.Skip(start).Concat(others.Take(start)).Take(SuggestCount).ToList();

            JsonObject cs = new JsonObject();
            foreach (string uid in old)
                if (!picked.Any(a => a.Uid == uid)) me.Set("friend.suggest_friend.friends." + uid, null, cs);
            foreach (Actor a in picked) me.Set("friend.suggest_friend.friends." + a.Uid, Card(a), cs);
            me.Set("friend.suggest_friend.refresh_time", Server.Time(DateTime.Now), cs);
            return new JsonObject { ["change_set"] = cs };
        }

        // {} → the brokerage goes to my money
        static JsonObject TakeBrokerage(Call call)
        {
            Actor me = call.Account.Actor;
            int brokerage = me.GetInt("friend.brokerage");
            if (brokerage <= 0) return call.Fail("s_error_no_brokerage");
            JsonObject cs = new JsonObject();
            me.Set("friend.brokerage", 0, cs);
            me.Set("money", me.GetInt("money") + brokerage, cs);
            return new JsonObject { ["change_set"] = cs };
        }
    }
}
