/*
 * Unit tests of JsonTree with no game running: dotted-path reads and writes through nested objects
 * and list indices, prototype fallback and pooling, parse and print round trips that keep numeric
 * types, rejection of bad text, numeric map arithmetic used by stat code, and time fields stored
 * as text or Unix seconds.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Program.Tests
{
    public class JsonTreeTests
    {
        [Fact]
        public void DottedPathsReachIntoSubTreesAndListItems()
        {
            JsonTree t = new JsonTree();
            // SetJsonString reports whether the text parsed.
            Assert.True(t.SetJsonString("{\"body\":{\"rewards\":[{\"event\":\"box\"},7]}}"));

            Assert.Equal("box", t.GetString("body.rewards.0.event"));
            // A numeric path segment indexes into a list.
            Assert.Equal(7, t.GetInt("body.rewards.1"));
            // An index past the end of the list gives null.
            Assert.Null(t.GetSubJsonTree("body.rewards.2"));
            // Missing paths, even with deeper segments under them, give an empty string rather
            // than an error.
            Assert.Equal("", t.GetString("body.none.deeper"));
            Assert.Equal("d", t.GetString("body.rewards.0.none", "d"));
            // A missing list reads as empty, not null.
            Assert.Empty(t.GetStringList("body.none"));

            t.SetString("body.rewards.0.event", "gold");
            // Writing a path creates any missing objects along it, here hero and h1.
            t.SetInt("hero.h1.level", 3);
            Assert.Equal("gold", t.GetSubJsonTreeList("body.rewards")[0].GetString("event"));
            Assert.Equal(3, t.GetSubJsonTree("hero").GetSubJsonTree("h1").GetInt("level"));
        }

        [Fact]
        public void PrototypeAnswersMissingPathsAndIsNeverWritten()
        {
            JsonTree grand = JsonTree.Create("max_stamina", 120);
            JsonTree proto = JsonTree.Create("name", "knight", "cp", JsonTree.Create("attack", 10));
            proto.prototype = grand;
            JsonTree hero = JsonTree.Create("level", 2);
            hero.prototype = proto;

            // Lookups fall back along the prototype chain: name from proto, max_stamina from
            // grand, two steps up.
            Assert.Equal("knight", hero.GetString("name"));
            Assert.Equal(10, hero.GetInt("cp.attack"));
            Assert.Equal(120, hero.GetInt("max_stamina"));
            // Only own keys count; values from the prototype are not copied in.
            Assert.Single(hero);

            // The write creates hero's own cp, and the prototype's value of 10 stays as it was.
            hero.SetInt("cp.attack", 12);
            Assert.Equal(12, hero.GetInt("cp.attack"));
            Assert.Equal(10, proto.GetInt("cp.attack"));

            // A freed tree comes back from the pool emptied and with no prototype, so name no
            // longer resolves.
            JsonTree.FreeJsonTree(hero);
            JsonTree reused = JsonTree.AllocateJsonTree();
            Assert.Same(hero, reused);
            Assert.Empty(reused);
            Assert.Equal("", reused.GetString("name"));
        }

        [Fact]
        public void ParsePrintParseKeepsValuesAndTypesAndBadTextIsRejected()
        {
            string json = "{\"i\":4,\"l\":12345678901,\"d\":2.0,\"e\":1.5e3,\"s\":\"a\\\"b\\\\c\\n\\u4e2d\","
                + "\"b\":true,\"n\":null,\"a\":[1,[],{}],\"o\":{\"k\":-3}}";
            JsonTree t = new JsonTree();
            Assert.True(t.SetJsonString(json));
            Assert.IsType<int>(t["i"]);
            // Integers that fit in an int stay int; 12345678901 does not fit, so it becomes long.
            // 2.0 stays double despite having no fraction.
            Assert.IsType<long>(t["l"]);
            Assert.IsType<double>(t["d"]);
            Assert.Equal("a\"b\\c\n中", t.GetString("s"));

            JsonTree again = new JsonTree();
            Assert.True(again.SetJsonString(t.ToString()));
            // Printing a parsed tree and parsing it again gives the same text.
            Assert.Equal(t.ToString(), again.ToString());
            Assert.IsType<double>(again["d"]);
            Assert.Equal(1500.0, again["e"]);
            // A null value keeps its key.
            Assert.True(again.ContainsKey("n"));

            t.SetFloat("f", 0.1f);
            t.SetObject("u", (uint)7);
            Assert.True(again.SetJsonString(t.ToString()));
            Assert.Equal(0.1f, again.GetFloat("f"));
            Assert.Equal(7, again.GetInt("u"));

            // The inputs are empty text, unclosed brace, missing value, trailing comma, top-level
            // array, trailing text and unknown escape. Each is rejected and leaves the tree empty.
            foreach (string bad in new[] { "", "{", "{\"a\":}", "{\"a\":1,}", "[1]", "{\"a\":1} x", "{\"a\":\"\\q\"}" })
            {
                Assert.False(again.SetJsonString(bad));
                Assert.Empty(again);
            }
            // The two-argument form parses the text into the given path, where an array is
            // accepted.
            Assert.False(again.SetJsonString("x", "{\"a\""));
            Assert.True(again.SetJsonString("x.y", "[1,2]"));
            Assert.Equal(new List<int> { 1, 2 }, again.GetIntList("x.y"));
        }

        [Fact]
        public void NumericMapsAddAndScaleThroughThePrototype()
        {
            // DamagData: s_cp over naked cp, then percent, then flat additions
            JsonTree naked = JsonTree.Create("attack", 100, "miss", 0.5);
            JsonTree ratio = new JsonTree();
            // Adding numeric maps sums by key: 0.1 + 0.1 = 0.2 for attack, and a null map adds
            // nothing.
            ratio.AddNumberic(JsonTree.Create("attack", 0.1f));
            ratio.AddNumberic(JsonTree.Create("attack", 0.1f));
            ratio.AddNumberic(null);
            JsonTree cp = new JsonTree();
            cp.prototype = naked;
            // Percent applies to the prototype's value: 100 × (1 + 0.2) = 120, then the flat 5
            // makes 125.
            cp.AddByPercent(ratio);
            cp.AddNumberic(JsonTree.Create("attack", 5, "crit", 2, "miss", 0.25));

            Assert.Equal(125f, cp.GetFloat("attack"), 3);
            // A key new to the map keeps its int type.
            Assert.IsType<int>(cp["crit"]);
            // miss has no percent entry, so it simply adds: 0.5 + 0.25 = 0.75.
            Assert.Equal(0.75f, cp.GetFloat("miss"));
            // The prototype itself is never written by this arithmetic.
            Assert.Equal(100, naked.GetInt("attack"));

            // MemoryController: grow = copy(base) * (1 + sum of memories)
            JsonTree config = JsonTree.Create("hp", 10, "atk", 4);
            JsonTree memoryGrow = new JsonTree();
            memoryGrow.AddNumberic(JsonTree.Create("hp", 0.5));
            // Turns each factor into 1 + sum, so hp becomes 1.5.
            memoryGrow.EachAddNumber(1f);
            JsonTree grow = new JsonTree();
            grow.Replace(config);
            // Multiplying the copy gives hp 10 × 1.5 = 15; atk has no factor and stays 4. The
            // config is not changed because Replace copied it first.
            grow.mulNumberic(memoryGrow);
            Assert.Equal(15f, grow.GetFloat("hp"));
            Assert.Equal(4, grow.GetInt("atk"));
            Assert.Equal(10, config.GetInt("hp"));

            JsonTree counts = new JsonTree();
            counts.AddInt("item_1", 2);
            // AddInt adds to the count already stored: 2 + 3 = 5.
            counts.AddInt("item_1", 3);
            Assert.Equal(5, counts.GetInt("item_1"));
            // The flat list is read in pairs of id and then count.
            List<ID_Count> pairs = JsonTree.ToID_CountArray(new List<string> { "a", "2", "b", "3" });
            Assert.Equal("b", pairs[1].id);
            Assert.Equal(3, pairs[1].count);
            Assert.Equal(5, counts.ToID_CountArray()[0].count);
        }

        [Fact]
        public void TimesReadTextOrUnixSecondsAndFallBackToTheDefault()
        {
            JsonTree t = JsonTree.Create("text", "2014-05-06 07:08:09", "unix", 1400000000, "bad", "soon");

            Assert.Equal(new DateTime(2014, 5, 6, 7, 8, 9), t.GetTime("text"));
            // Unix seconds are read as UTC and returned as local time.
            Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(1400000000).ToLocalTime(), t.GetTime("unix"));
            // Unreadable text gives DateTime.MinValue when no default is passed.
            Assert.Equal(DateTime.MinValue, t.GetTime("bad"));
            DateTime def = new DateTime(2000, 1, 1);
            Assert.Equal(def, t.GetTime("none", def));

            DateTime now = new DateTime(2015, 12, 31, 23, 59, 58);
            t.SetTime("p.restore_time", now);
            // SetTime stores text in the same format GetTime reads, creating p on the way.
            Assert.Equal("2015-12-31 23:59:58", t.GetString("p.restore_time"));
            Assert.Equal(now, t.GetTime("p.restore_time"));
        }
    }
}
