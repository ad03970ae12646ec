// Stand-in of the game server (not the real server): the global data every player sees (the nations' kings and
// power), made from the actors it keeps.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class GlobalDataPaths
    {
        public static void Register(Server server)
        {
            // asked for right after userMgr/enterWorld; needs no session
            server.Add("globalData/startUp", StartUp, false);
        }

        // {} → {nation: {<nation_id>: {nation_id, king_name, nation_power, level}}}: each nation that has actors, its
        // power the sum of their levels, its level the highest nation_grow row whose need_power that power reaches,
        // its king the actor of the highest level; a nation without actors is left out (the client then shows its
        // config row)
        static JsonObject StartUp(Call call)
        {
            Dictionary<string, Actor> kings = new Dictionary<string, Actor>();
            Dictionary<string, int> power = new Dictionary<string, int>();
            foreach (Account a in call.Store.Accounts)
            {
                if (a.Actor == null) continue;
                string nation = (string)a.Actor.Props["nation_id"] ?? "";
                if (nation == "") continue;
                int level = (int)a.Actor.Props["level"];
                power[nation] = (power.TryGetValue(nation, out int p) ? p : 0) + level;
                if (!kings.TryGetValue(nation, out Actor king) || (int)king.Props["level"] < level) kings[nation] = a.Actor;
            }

            JsonObject nations = new JsonObject();
            foreach (var pair in power)
            {
                nations[pair.Key] = new JsonObject
                {
                    ["nation_id"] = pair.Key,
                    ["king_name"] = kings[pair.Key].Name,
                    ["nation_power"] = pair.Value,
                    ["level"] = GameConfig.Table("nation_grow").Where(kv => pair.Value >= GameConfig.Int(kv.Value["need_power"]))
                        .Select(kv => GameConfig.Int(kv.Value["id"])).DefaultIfEmpty(1).Max(),
                };
            }
            return new JsonObject { ["nation"] = nations };
        }
    }
}
