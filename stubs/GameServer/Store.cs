// Stand-in of the game server (not the real server): the accounts and actors it keeps, in memory only. An account
// is a sign-in (login platform + user id) with its current session; its actor is a property tree made from the seed
// actor file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class Account
    {
        public string PlatformId;
        public string UserId;
        public string SessionId;
        public Actor Actor; // null until newRole
    }

    public class Actor
    {
        public JsonObject Props;
        // the changes other actors' requests made to this one, sent with its next quick sync (dropped at enterWorld)
        public JsonObject Pending = new JsonObject();
        // its mails {uid, id, time}, the last mail uid given and the sn of the last chat message it was sent
        public List<JsonObject> Mails = new List<JsonObject>();
        public int LastMailUid;
        public int ChatSeen;

        public string Uid { get { return (string)Props["uid"]; } }
        public string Name { get { return (string)Props["name"]; } }

        // Sets the property at a dotted path (null removes it) and records the change in changeSet under the same
        // path, the form the client's PropController.UpdatePropertySet applies.
        public void Set(string path, JsonNode value, JsonObject changeSet)
        {
            string[] keys = path.Split('.');
            JsonObject node = Props;
            for (int i = 0; i < keys.Length - 1; ++i)
            {
                if (!(node[keys[i]] is JsonObject child)) node[keys[i]] = child = new JsonObject();
                node = child;
            }
            if (value == null) node.Remove(keys[keys.Length - 1]);
            else node[keys[keys.Length - 1]] = value.DeepClone();
            // a later change of a path replaces the pending ones at or under it
            foreach (JsonObject set in new[] { changeSet, Pending })
                foreach (string key in set.Select(kv => kv.Key).ToList())
                    if (key == path || key.StartsWith(path + ".")) set.Remove(key);
            changeSet[path] = value == null ? null : value.DeepClone();
        }

        public int GetInt(string path)
        {
            JsonNode node = Props;
            foreach (string key in path.Split('.')) node = node is JsonObject o ? o[key] : null;
            return GameConfig.Int(node);
        }
    }

    public class Store
    {
        readonly string m_seedFile;
        readonly Dictionary<string, Account> m_accounts = new Dictionary<string, Account>();
        int m_nextUid = 10001;

        public Store(string seedFile)
        {
            m_seedFile = seedFile;
        }

        public IEnumerable<Account> Accounts { get { return m_accounts.Values; } }

        // the orders the billing service reported paid, c_order_id → recharge id (its stand-in never pays)
        public readonly Dictionary<string, string> PaidOrders = new Dictionary<string, string>();

        // the account of that sign-in (made on first sign-in) with a new session
        public Account Login(string platformId, string userId)
        {
            string key = platformId + "/" + userId;
            if (!m_accounts.TryGetValue(key, out Account account))
                m_accounts[key] = account = new Account { PlatformId = platformId, UserId = userId };
            account.SessionId = Guid.NewGuid().ToString("N");
            return account;
        }

        public Account BySession(string sessionId)
        {
            if (string.IsNullOrEmpty(sessionId)) return null;
            foreach (Account a in m_accounts.Values)
                if (a.SessionId == sessionId) return a;
            return null;
        }

        public List<JsonObject> Chats = new List<JsonObject>(); // every chat message spoken, oldest first

        // the arena: its actors without an account (made from the seed file), the fights started and not yet ended
        // (actor uid → opponent uid) and the reports of the fights it was told of, oldest first
        public readonly List<Actor> ArenaBots = new List<Actor>();
        public readonly Dictionary<string, string> ArenaFights = new Dictionary<string, string>();
        public readonly List<JsonObject> ArenaReports = new List<JsonObject>();
        public string SeedFile { get { return m_seedFile; } }

        // the names whose new actors are testers (is_tester: the game's test panel and the test paths)
        public readonly HashSet<string> TesterNames = new HashSet<string>();

        public Actor ActorByUid(string uid)
        {
            foreach (Account a in m_accounts.Values)
                if (a.Actor != null && a.Actor.Uid == uid) return a.Actor;
            return null;
        }

        public Actor ActorByName(string name)
        {
            foreach (Account a in m_accounts.Values)
                if (a.Actor != null && a.Actor.Name == name) return a.Actor;
            return null;
        }

        // a new actor from the seed file, with a new uid and the given fields
        public Actor NewActor(Account account, string name, string mainlandId, string nationId)
        {
            JsonObject props = JsonNode.Parse(File.ReadAllText(m_seedFile)).AsObject();
            props["uid"] = (m_nextUid++).ToString();
            props["id"] = props["uid"].ToString(); // the id the player sees
            props["name"] = name;
            props["mainland_id"] = mainlandId;
            props["nation_id"] = nationId;
            props["is_tester"] = TesterNames.Contains(name);
            account.Actor = new Actor { Props = props };
            MailPaths.SendWelcomeMails(account.Actor);
            return account.Actor;
        }
    }
}
