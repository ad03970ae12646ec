// Stand-in of the game server (not the real server): the hero paths. A hero is hero.<uid> {uid, id, level, exp,
// quality, sub_quality, n_cp, n_cp_grow, skill.<id> {level, usable, activate_skill_point}, soul_equips.<id>
// {star_level, enchant_level, slots.<n>: item id}} of the config row object[id]. Prices, needs and gains come from
// config hero_grow, memory, skill, skill_levelup, skill_quality, soul_equip, soul_equip_star, buy_resource and vip.
// A hero's n_cp keeps what the level, the quality and the soul equipment add, as the client shows them: its grow
// (object n_cp_grow, raised by the activated memories' n_cp_grow) once a level past the first, plus the cp of its
// activated soul equipment.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class HeroPaths
    {
        public static void Register(Server server)
        {
            server.Add("hero/activate", Activate);
            server.Add("item/useExpItem", UseExpItem);
            server.Add("memory/activate", ActivateMemory);
            server.Add("skill/upgrade", UpgradeSkill);
            server.Add("skill/addActivatePoint", AddActivatePoint);
            server.Add("vip/buySkillPoints", BuySkillPoints);
            server.Add("soul_equip/onEquip", OnEquip);
            server.Add("equip/upgrade_star_level", UpgradeStarLevel);
            server.Add("equip/upgrade_rank", UpgradeRank);
        }

        // {id} → the hero of that config id, for its activate_item_count of activate_item_id
        static JsonObject Activate(Call call)
        {
            Actor me = call.Account.Actor;
            string id = call.GetString("id");
            JsonObject row = GameConfig.Row("object", id);
            if (row == null || (string)row["type"] != "hero" || row["main_actor"]?.GetValue<bool>() != true) return call.Fail("s_error_no_such_hero");
            if (Heroes(me).Any(h => (string)h["id"] == id)) return call.Fail("s_error_hero_activated");
            string stone = (string)row["activate_item_id"];
            int count = GameConfig.Int(row["activate_item_count"]);
            if (ItemCount(me, stone) < count) return call.Fail("s_not_enough_items");

            JsonObject cs = new JsonObject();
            TakeItem(me, stone, count, cs);
            int n = 1;
            while (me.Props["hero"]?["h" + n] != null) ++n;
            string uid = "h" + n;
            JsonObject skills = new JsonObject();
            foreach (KeyValuePair<string, JsonNode> kv in row["skill"] as JsonObject ?? new JsonObject())
                skills[kv.Key] = new JsonObject { ["level"] = GameConfig.Int(kv.Value["level"], 1), ["usable"] = true };
            me.Set("hero." + uid, new JsonObject
            {
                ["uid"] = uid, ["id"] = id, ["level"] = 1, ["exp"] = 0, ["quality"] = GameConfig.Int(row["quality"], 1), ["sub_quality"] = 0,
                ["n_cp"] = row["n_cp"]?.DeepClone() ?? new JsonObject(), ["skill"] = skills, ["equip"] = new JsonObject(),
            }, cs);
            return new JsonObject { ["change_set"] = cs };
        }

        // {item_id, hero_use_info {<hero uid>: count}} → each hero gets count × the item's exp, levelling up by
        // hero_grow up to the actor's max_hero_level (actor_grow), whose need_exp it may fill
        static JsonObject UseExpItem(Call call)
        {
            Actor me = call.Account.Actor;
            string itemId = call.GetString("item_id");
            int exp = GameConfig.Int(GameConfig.Row("item", itemId)?["exp"]);
            JsonObject use = call.Req["hero_use_info"] as JsonObject ?? new JsonObject();
            int total = use.Sum(kv => GameConfig.Int(kv.Value));
            if (exp <= 0 || total <= 0) return call.Fail("s_error_item_use_up");
            if (ItemCount(me, itemId) < total) return call.Fail("s_not_enough_items");
            if (use.Any(kv => Hero(me, kv.Key) == null)) return call.Fail("s_error_no_such_hero");
            int maxLevel = GameConfig.Int(GameConfig.Row("actor_grow", Rewards.Int(me, "level").ToString())?["max_hero_level"]);
            if (use.Any(kv => IsExpFull(Hero(me, kv.Key), maxLevel))) return call.Fail("s_error_hero_exp_max");

            JsonObject cs = new JsonObject();
            TakeItem(me, itemId, total, cs);
            foreach (KeyValuePair<string, JsonNode> kv in use) AddExp(me, kv.Key, exp * GameConfig.Int(kv.Value), cs);
            return new JsonObject { ["change_set"] = cs };
        }

        // the hero's exp grows by exp, levelling up by hero_grow up to the actor's max_hero_level (actor_grow), whose
        // need_exp it may fill; the item paths and the fights' wins give hero exp so
        public static void AddExp(Actor me, string uid, int exp, JsonObject cs)
        {
            JsonObject hero = Hero(me, uid);
            int maxLevel = GameConfig.Int(GameConfig.Row("actor_grow", Rewards.Int(me, "level").ToString())?["max_hero_level"]);
            int level = GameConfig.Int(hero["level"]), heroExp = GameConfig.Int(hero["exp"]) + exp;
            while (level < maxLevel && heroExp >= NeedExp(level))
            {
                heroExp -= NeedExp(level);
                ++level;
            }
            if (level >= maxLevel) heroExp = Math.Min(heroExp, NeedExp(level));
            ChangeHero(me, uid, cs, () =>
            {
                me.Set("hero." + uid + ".level", level, cs);
                me.Set("hero." + uid + ".exp", heroExp, cs);
            });
        }

        // {hero_uid, memory_id} → the hero's quality and sub_quality become the memory's, for its need_money and
        // need_item; only the hero's next memory (by quality, then sub_quality) can be activated
        static JsonObject ActivateMemory(Call call)
        {
            Actor me = call.Account.Actor;
            string uid = call.GetString("hero_uid");
            JsonObject hero = Hero(me, uid);
            if (hero == null) return call.Fail("s_error_no_such_hero");
            JsonObject memory = Memories((string)hero["id"])
                .FirstOrDefault(m => Later(m, GameConfig.Int(hero["quality"]), GameConfig.Int(hero["sub_quality"])));
            if (memory == null || (string)memory["id"] != call.GetString("memory_id")) return call.Fail("s_error_memory_not_next");
            JsonArray needItem = memory["need_item"] as JsonArray ?? new JsonArray();
            if (Rewards.Int(me, "money") < GameConfig.Int(memory["need_money"])) return call.Fail("s_not_enough_money");
            for (int i = 0; i + 1 < needItem.Count; i += 2)
                if (ItemCount(me, needItem[i].ToString()) < GameConfig.Int(needItem[i + 1])) return call.Fail("s_not_enough_items");

            JsonObject cs = new JsonObject();
            Rewards.Add(me, "money", -GameConfig.Int(memory["need_money"]), cs);
            for (int i = 0; i + 1 < needItem.Count; i += 2) TakeItem(me, needItem[i].ToString(), GameConfig.Int(needItem[i + 1]), cs);
            ChangeHero(me, uid, cs, () =>
            {
                me.Set("hero." + uid + ".quality", GameConfig.Int(memory["quality"]), cs);
                me.Set("hero." + uid + ".sub_quality", GameConfig.Int(memory["sub_quality"]), cs);
            });
            return new JsonObject { ["change_set"] = cs };
        }

        // {hero_uid, skill_id} → the usable skill one level up, for skill_levelup[level]'s need_money and
        // need_skill_points; at the end level of its skill_quality band it goes on only into a next band, and only
        // once the soul equipment whose activate_skill names that band has the star level it names
        static JsonObject UpgradeSkill(Call call)
        {
            Actor me = call.Account.Actor;
            string uid = call.GetString("hero_uid"), skillId = call.GetString("skill_id");
            JsonObject hero = Hero(me, uid);
            JsonObject skill = hero?["skill"]?[skillId] as JsonObject;
            if (skill == null || skill["usable"]?.GetValue<bool>() != true) return call.Fail("s_error_skill_can_not_activate");
            int level = GameConfig.Int(skill["level"]);
            JsonObject cost = GameConfig.Row("skill_levelup", level.ToString());
            if (cost == null || !CanPassBand(hero, skillId, level)) return call.Fail("s_error_skill_max_level");
            if (Rewards.Int(me, "money") < GameConfig.Int(cost["need_money"])) return call.Fail("s_not_enough_money");
            if (Rewards.Int(me, "skill_points") < GameConfig.Int(cost["need_skill_points"])) return call.Fail("s_not_enough_skill_points");

            JsonObject cs = new JsonObject();
            Rewards.Add(me, "money", -GameConfig.Int(cost["need_money"]), cs);
            Rewards.Add(me, "skill_points", -GameConfig.Int(cost["need_skill_points"]), cs);
            me.Set("hero." + uid + ".skill." + skillId + ".level", level + 1, cs);
            return new JsonObject { ["change_set"] = cs };
        }

        // {hero_uid, skill_id, count} → count skill points (at most what activation still needs) go into the skill
        // that is not usable yet, once the hero has its activate_level and the skill before it is usable; with
        // activate_need_point of them the skill becomes usable at level 1
        static JsonObject AddActivatePoint(Call call)
        {
            Actor me = call.Account.Actor;
            string uid = call.GetString("hero_uid"), skillId = call.GetString("skill_id");
            JsonObject hero = Hero(me, uid);
            JsonObject skills = hero?["skill"] as JsonObject;
            JsonObject skill = skills?[skillId] as JsonObject;
            JsonObject row = GameConfig.Row("skill", skillId);
            if (skill == null || row == null || skill["usable"]?.GetValue<bool>() == true
                || GameConfig.Int(hero["level"]) < GameConfig.Int(row["activate_level"]))
                return call.Fail("s_error_skill_can_not_activate");
            JsonObject before = skills.TakeWhile(kv => kv.Key != skillId).Select(kv => kv.Value as JsonObject).LastOrDefault();
            if (before != null && before["usable"]?.GetValue<bool>() != true) return call.Fail("s_error_skill_can_not_activate");
            int points = GameConfig.Int(skill["activate_skill_point"]), need = GameConfig.Int(row["activate_need_point"]);
            int count = Math.Min(GameConfig.Int(call.Req["count"]), need - points);
            if (count < 1) return call.Fail("s_error_skill_can_not_activate");
            if (Rewards.Int(me, "skill_points") < count) return call.Fail("s_not_enough_skill_points");

            JsonObject cs = new JsonObject();
            string path = "hero." + uid + ".skill." + skillId;
            Rewards.Add(me, "skill_points", -count, cs);
            me.Set(path + ".activate_skill_point", points + count, cs);
            if (points + count >= need)
            {
                me.Set(path + ".level", 1, cs);
                me.Set(path + ".usable", true, cs);
            }
            return new JsonObject { ["change_set"] = cs };
        }

        // {} → buy_resource[times bought].buy_sp_count skill points for its buy_sp diamonds, while the times bought
        // today (vip.buy_sp_times) are below the VIP level's buy_sp_times
        static JsonObject BuySkillPoints(Call call)
        {
            Actor me = call.Account.Actor;
            int times = Rewards.Int(me, "vip.buy_sp_times");
            if (times >= GameConfig.Int(GameConfig.Row("vip", Rewards.Int(me, "vip_level").ToString())?["buy_sp_times"])) return call.Fail("s_buy_times_used_up");
            JsonObject price = null;
            for (int t = times; price == null && t >= 0; --t) price = GameConfig.Row("buy_resource", t.ToString());
            JsonObject cs = new JsonObject();
            if (price == null || !Rewards.Pay(me, "diamond", GameConfig.Int(price["buy_sp"]), cs)) return call.Fail(Rewards.NotEnough("diamond"));
            Rewards.Add(me, "skill_points", GameConfig.Int(price["buy_sp_count"]), cs);
            Rewards.Add(me, "vip.buy_sp_times", 1, cs);
            return new JsonObject { ["change_set"] = cs };
        }

        // {hero_uid, soul_equip_id, item_id, slot_id} → one of the item goes into the empty slot of the soul
        // equipment's next star level (soul_equip_star need_item[slot_id]), once the hero has the item's limit_level
        static JsonObject OnEquip(Call call)
        {
            Actor me = call.Account.Actor;
            string uid = call.GetString("hero_uid"), soulEquipId = call.GetString("soul_equip_id"), itemId = call.GetString("item_id");
            string slot = call.GetString("slot_id");
            JsonObject hero = Hero(me, uid);
            if (hero == null || (string)GameConfig.Row("soul_equip", soulEquipId)?["hero_id"] != (string)hero["id"]) return call.Fail("s_error_no_such_hero");
            JsonObject soulEquip = hero["soul_equips"]?[soulEquipId] as JsonObject ?? new JsonObject();
            JsonArray needItem = StarLevelRow(soulEquipId, GameConfig.Int(soulEquip["star_level"]) + 1)?["need_item"] as JsonArray ?? new JsonArray();
            if (!int.TryParse(slot, out int n) || n < 0 || n >= needItem.Count || needItem[n].ToString() != itemId || soulEquip["slots"]?[slot] != null)
                return call.Fail("s_error_soul_equip_slot");
            if (GameConfig.Int(hero["level"]) < GameConfig.Int(GameConfig.Row("item", itemId)?["limit_level"])) return call.Fail("s_error_hero_level_too_low");
            if (ItemCount(me, itemId) < 1) return call.Fail("s_not_enough_items");

            JsonObject cs = new JsonObject();
            TakeItem(me, itemId, 1, cs);
            ChangeHero(me, uid, cs, () => me.Set("hero." + uid + ".soul_equips." + soulEquipId + ".slots." + slot, itemId, cs));
            return new JsonObject { ["change_set"] = cs };
        }

        // {equip_uid: soul equipment id} → it rises a star once every slot of the next star level is filled; the
        // slots are empty again for the star after
        static JsonObject UpgradeStarLevel(Call call)
        {
            Actor me = call.Account.Actor;
            string soulEquipId = call.GetString("equip_uid");
            string uid = SoulEquipOwner(me, soulEquipId);
            if (uid == null) return call.Fail("s_error_no_such_hero");
            JsonObject soulEquip = me.Props["hero"][uid]["soul_equips"]?[soulEquipId] as JsonObject ?? new JsonObject();
            int star = GameConfig.Int(soulEquip["star_level"]);
            JsonArray needItem = StarLevelRow(soulEquipId, star + 1)?["need_item"] as JsonArray;
            if (needItem == null) return call.Fail("s_error_soul_equip_max_star");
            for (int i = 0; i < needItem.Count; ++i)
                if (soulEquip["slots"]?[i.ToString()] == null) return call.Fail("s_error_soul_equip_slots_not_full");

            JsonObject cs = new JsonObject();
            string path = "hero." + uid + ".soul_equips." + soulEquipId;
            ChangeHero(me, uid, cs, () =>
            {
                me.Set(path + ".star_level", star + 1, cs);
                me.Set(path + ".slots", new JsonObject(), cs);
            });
            return new JsonObject { ["change_set"] = cs };
        }

        // {equip_uid: soul equipment id, uid} → the activated soul equipment one enchant level up, for its
        // enchant_need_money
        static JsonObject UpgradeRank(Call call)
        {
            Actor me = call.Account.Actor;
            string soulEquipId = call.GetString("equip_uid");
            string uid = SoulEquipOwner(me, soulEquipId);
            JsonObject soulEquip = uid == null ? null : me.Props["hero"][uid]["soul_equips"]?[soulEquipId] as JsonObject;
            if (soulEquip == null || GameConfig.Int(soulEquip["star_level"]) < 1) return call.Fail("s_error_soul_equip_not_activated");
            JsonObject cs = new JsonObject();
            if (!Rewards.Pay(me, "money", GameConfig.Int(GameConfig.Row("soul_equip", soulEquipId)["enchant_need_money"]), cs)) return call.Fail(Rewards.NotEnough("money"));
            int enchant = GameConfig.Int(soulEquip["enchant_level"]);
            ChangeHero(me, uid, cs, () => me.Set("hero." + uid + ".soul_equips." + soulEquipId + ".enchant_level", enchant + 1, cs));
            return new JsonObject { ["change_set"] = cs };
        }

        static IEnumerable<JsonObject> Heroes(Actor me)
        {
            return (me.Props["hero"] as JsonObject ?? new JsonObject()).Select(kv => kv.Value as JsonObject).Where(h => h != null);
        }

        static JsonObject Hero(Actor me, string uid)
        {
            return me.Props["hero"]?[uid] as JsonObject;
        }

        // the uid of the actor's hero that the soul equipment belongs to (config soul_equip hero_id), null when none
        static string SoulEquipOwner(Actor me, string soulEquipId)
        {
            string heroId = (string)GameConfig.Row("soul_equip", soulEquipId)?["hero_id"];
            return (string)Heroes(me).FirstOrDefault(h => (string)h["id"] == heroId)?["uid"];
        }

        static int ItemCount(Actor me, string id)
        {
            return (me.Props["items"] as JsonObject ?? new JsonObject()).Where(kv => (string)kv.Value?["id"] == id).Sum(kv => GameConfig.Int(kv.Value["count"]));
        }

        // takes count of the item from its stacks; an empty stack goes
        static void TakeItem(Actor me, string id, int count, JsonObject changeSet)
        {
            foreach (KeyValuePair<string, JsonNode> kv in (me.Props["items"] as JsonObject).Where(kv => (string)kv.Value?["id"] == id).ToList())
            {
                int n = Math.Min(count, GameConfig.Int(kv.Value["count"]));
                int left = GameConfig.Int(kv.Value["count"]) - n;
                me.Set("items." + kv.Key + (left > 0 ? ".count" : ""), left > 0 ? (JsonNode)left : null, changeSet);
                if ((count -= n) == 0) return;
            }
        }

        static int NeedExp(int level)
        {
            return GameConfig.Int(GameConfig.Row("hero_grow", level.ToString())?["need_exp"]);
        }

        // at the level cap with its need_exp filled (the client's GetHeroCanAddMaxExp is then 0)
        static bool IsExpFull(JsonObject hero, int maxLevel)
        {
            return GameConfig.Int(hero["level"]) >= maxLevel && GameConfig.Int(hero["exp"]) >= NeedExp(GameConfig.Int(hero["level"]));
        }

        // the hero's memories by quality, then sub_quality
        static List<JsonObject> Memories(string heroId)
        {
            return GameConfig.Table("memory").Select(kv => kv.Value as JsonObject).Where(m => (string)m["hero_id"] == heroId)
                .OrderBy(m => GameConfig.Int(m["quality"])).ThenBy(m => GameConfig.Int(m["sub_quality"])).ToList();
        }

        static bool Later(JsonObject memory, int quality, int subQuality)
        {
            int q = GameConfig.Int(memory["quality"]);
            return q > quality || (q == quality && GameConfig.Int(memory["sub_quality"]) > subQuality);
        }

        static JsonObject StarLevelRow(string soulEquipId, int starLevel)
        {
            return GameConfig.Table("soul_equip_star").Select(kv => kv.Value as JsonObject)
                .FirstOrDefault(r => (string)r["soul_equip_id"] == soulEquipId && GameConfig.Int(r["star_level"]) == starLevel);
        }

        // below the end level of the skill's skill_quality band, or into the next band with the star level the
        // soul equipment asks for it
        static bool CanPassBand(JsonObject hero, string skillId, int level)
        {
            List<JsonObject> bands = GameConfig.Table("skill_quality").Select(kv => kv.Value as JsonObject).OrderBy(b => GameConfig.Int(b["start_level"])).ToList();
            int index = bands.FindLastIndex(b => level >= GameConfig.Int(b["start_level"]));
            if (index < 0 || level != GameConfig.Int(bands[index]["end_level"])) return true;
            if (index + 1 >= bands.Count) return false;
            int nextQuality = GameConfig.Int(bands[index + 1]["quality"]);
            foreach (JsonObject soulEquip in GameConfig.Table("soul_equip").Select(kv => kv.Value as JsonObject).Where(s => (string)s["hero_id"] == (string)hero["id"]))
            {
                JsonArray activate = soulEquip["activate_skill"] as JsonArray ?? new JsonArray();
                for (int i = 0; i + 2 < activate.Count; i += 3)
                    if (activate[i + 1].ToString() == skillId && GameConfig.Int(activate[i + 2]) == nextQuality)
                        return GameConfig.Int(hero["soul_equips"]?[(string)soulEquip["id"]]?["star_level"]) >= GameConfig.Int(activate[i]);
            }
            return true;
        }

        // runs the change to the hero, then moves its n_cp by what its grow and soul equipment add after the change
        // less what they added before (see the top)
        static void ChangeHero(Actor me, string uid, JsonObject changeSet, Action change)
        {
            Dictionary<string, double> before = Added(Hero(me, uid), out _);
            change();
            JsonObject hero = Hero(me, uid);
            Dictionary<string, double> after = Added(hero, out JsonObject grow);
            foreach (string p in before.Keys.Union(after.Keys).ToList())
            {
                double delta = after.GetValueOrDefault(p) - before.GetValueOrDefault(p);
                if (delta != 0) me.Set("hero." + uid + ".n_cp." + p, Math.Round(Number(hero["n_cp"]?[p]) + delta, 2), changeSet);
            }
            me.Set("hero." + uid + ".n_cp_grow", grow, changeSet);
        }

        // what the level (grow once a level past the first) and the activated soul equipment add to the hero's n_cp;
        // grow: object n_cp_grow, each raised by (1 + the activated memories' n_cp_grow of it)
        static Dictionary<string, double> Added(JsonObject hero, out JsonObject grow)
        {
            Dictionary<string, double> added = new Dictionary<string, double>();
            JsonObject baseGrow = GameConfig.Row("object", (string)hero["id"])?["n_cp_grow"] as JsonObject ?? new JsonObject();
            Dictionary<string, double> memoryGrow = new Dictionary<string, double>();
            foreach (JsonObject memory in Memories((string)hero["id"]).Where(m => !Later(m, GameConfig.Int(hero["quality"]), GameConfig.Int(hero["sub_quality"]))))
                Add(memoryGrow, memory["n_cp_grow"] as JsonObject, 1);
            grow = new JsonObject();
            int level = GameConfig.Int(hero["level"], 1);
            foreach (KeyValuePair<string, JsonNode> kv in baseGrow)
            {
                double g = Number(kv.Value) * (memoryGrow.TryGetValue(kv.Key, out double m) ? 1 + m : 1);
                grow[kv.Key] = Math.Round(g, 4);
                added[kv.Key] = g * (level - 1);
            }

            foreach (KeyValuePair<string, JsonNode> kv in hero["soul_equips"] as JsonObject ?? new JsonObject())
            {
                int star = GameConfig.Int(kv.Value["star_level"]);
                if (star < 1) continue;
                Add(added, StarLevelRow(kv.Key, star)?["n_cp"] as JsonObject, 1);
                foreach (KeyValuePair<string, JsonNode> slot in kv.Value["slots"] as JsonObject ?? new JsonObject())
                    Add(added, GameConfig.Row("item", slot.Value.ToString())?["n_cp"] as JsonObject, 1);
                Add(added, GameConfig.Row("soul_equip", kv.Key)?["enchant_n_cp"] as JsonObject, GameConfig.Int(kv.Value["enchant_level"]));
            }
            return added;
        }

        internal static double Number(JsonNode node)
        {
            return node != null && double.TryParse(node.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d) ? d : 0;
        }

        static void Add(Dictionary<string, double> sum, JsonObject values, double times)
        {
            foreach (KeyValuePair<string, JsonNode> kv in values ?? new JsonObject())
                sum[kv.Key] = sum.GetValueOrDefault(kv.Key) + Number(kv.Value) * times;
        }
    }
}
