// Stand-in of the game server (not the real server): chat. Every message spoken is kept in the store with its sn; an
// actor's quick sync brings the world messages and the private ones to it that it was not sent yet, newest first.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class ChatPaths
    {
        public static void Register(Server server)
        {
            server.Add("chat/speak", Speak);
        }

        // {channel: world | private, words[, target_uid]} → {msg: {sn, channel, uid, name, words, level, nobility, nation
        // (its name, as the chat card shows it)[, target_uid]}}
        static JsonObject Speak(Call call)
        {
            Actor me = call.Account.Actor;
            string channel = call.GetString("channel"), words = call.GetString("words");
            if (words.Trim().Length == 0) return call.Fail("s_input_is_empty");
            if (channel != "world" && channel != "private") return call.Fail("s_error_unknown_request");
            if (channel == "private" && call.Store.ActorByUid(call.GetString("target_uid")) == null) return call.Fail("s_no_private_chat_target");

            JsonObject msg = new JsonObject
            {
                ["sn"] = call.Store.Chats.Count + 1, ["channel"] = channel, ["uid"] = me.Uid, ["name"] = me.Name, ["words"] = words,
                ["level"] = me.GetInt("level"), ["nobility"] = me.GetInt("arena.nobility"), ["nation"] = NationName((string)me.Props["nation_id"]),
            };
            if (channel == "private") msg["target_uid"] = call.GetString("target_uid");
            call.Store.Chats.Add(msg);
            return new JsonObject { ["msg"] = msg.DeepClone() };
        }

        // the name of config nation <id> in the game's texts (Localization.txt, copied beside config/)
        static string NationName(string id)
        {
            string key = (string)GameConfig.Row("nation", id)?["name"] + ",";
            string file = Path.Combine(GameConfig.Folder, "..", "Localization.txt");
            string line = File.Exists(file) ? File.ReadLines(file).FirstOrDefault(l => l.StartsWith(key)) : null;
            return line == null ? id : line.Substring(key.Length).Trim('"');
        }

        // {world, nation, private} for the quick sync of the actor: the messages after the last it was sent (at the
        // first sync of a session the last misc max_client_chat_show_count of each channel), others' only after that
        public static JsonObject Sync(Store store, Actor me, bool first)
        {
            int max = GameConfig.Int(GameConfig.Table("misc")["max_client_chat_show_count"], 20);
            JsonObject chat = new JsonObject();
            foreach (string channel in new[] { "world", "nation", "private" })
            {
                var msgs = store.Chats.Where(m => (string)m["channel"] == channel && (first || GameConfig.Int(m["sn"]) > me.ChatSeen)
                    && (first || (string)m["uid"] != me.Uid)
                    && (channel != "private" || (string)m["target_uid"] == me.Uid || (string)m["uid"] == me.Uid)).ToList();
                chat[channel] = new JsonArray(msgs.Skip(Math.Max(0, msgs.Count - max)).Reverse().Select(m => m.DeepClone()).ToArray());
            }
            me.ChatSeen = store.Chats.Count;
            return chat;
        }
    }
}
