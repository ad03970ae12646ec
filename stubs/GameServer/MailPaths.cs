// Stand-in of the game server (not the real server): the mail paths. An actor's mails are {uid, id, time}, id naming
// the mail_template row that holds the title, text and rewards; the actor's mail_count is their number.
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class MailPaths
    {
        static readonly string[] s_welcomeMails = { "1", "2" };   // mail_template rows a new actor finds in its box
        static readonly string[] s_rewards = { "money", "diamond", "exp", "honor", "energy", "stamina", "e_medal", "max_skill_points" };

        public static void Register(Server server)
        {
            server.Add("mail/getMails", GetMails);
            server.Add("mail/takeMail", TakeMail);
        }

        public static void SendWelcomeMails(Actor actor)
        {
            foreach (string id in s_welcomeMails)
                if (GameConfig.Row("mail_template", id) != null) Send(actor, id, new JsonObject());
        }

        // a mail of that template into the actor's box; its change (mail_count) goes into changeSet
        public static void Send(Actor actor, string templateId, JsonObject changeSet)
        {
            actor.Mails.Add(new JsonObject { ["uid"] = (++actor.LastMailUid).ToString(), ["id"] = templateId, ["time"] = Server.Time(DateTime.Now) });
            actor.Set("mail_count", actor.Mails.Count, changeSet);
        }

        // {} → {mails: [{uid, id, time}]}
        static JsonObject GetMails(Call call)
        {
            JsonArray mails = new JsonArray();
            foreach (JsonObject mail in call.Account.Actor.Mails) mails.Add(mail.DeepClone());
            return new JsonObject { ["mails"] = mails };
        }

        // {mail_uid} → the template's rewards go to the actor (item_list [id, count, ...] to items.<id>) and the mail
        // leaves the box
        static JsonObject TakeMail(Call call)
        {
            Actor me = call.Account.Actor;
            JsonObject mail = me.Mails.Find(m => (string)m["uid"] == call.GetString("mail_uid"));
            if (mail == null) return call.Fail("s_error_mail_not_found");
            JsonObject template = GameConfig.Row("mail_template", (string)mail["id"]) ?? new JsonObject();
            JsonObject cs = new JsonObject();
            foreach (string key in s_rewards)
            {
                int n = GameConfig.Int(template[key]);
                if (n != 0) me.Set(key, me.GetInt(key) + n, cs);
            }
            JsonArray items = template["item_list"] as JsonArray ?? new JsonArray();
            for (int i = 0; i + 1 < items.Count; i += 2)
            {
                string id = items[i].ToString();
                me.Set("items." + id, new JsonObject { ["id"] = id, ["count"] = me.GetInt("items." + id + ".count") + GameConfig.Int(items[i + 1]) }, cs);
            }
            me.Mails.Remove(mail);
            me.Set("mail_count", me.Mails.Count, cs);
            return new JsonObject { ["change_set"] = cs };
        }
    }
}
