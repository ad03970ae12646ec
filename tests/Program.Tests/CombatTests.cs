/*
 * Each test builds its actors directly and starts a battle through GlobalManager.StartBattle. An
 * on_over handler collects every over event into m_over, and Start polls until the battle reaches
 * START. StartMainline boots to login and sets up player "p1" with hero_1 heroes on scene battle_1
 * against spawn_1, with seed 7; extra parameters from the caller are kept. StartStillBattle puts
 * both formations in Idle so that Hit, DoHeal and AddEffect can be checked against exact numbers
 * without the AI attacking. The remaining tests drive the battle UI, the arena and its playback,
 * and the newbie battle with typed commands.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class CombatTests : Game
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test starts with an
        /// empty list.
        /// </summary>
        readonly List<XEvent> m_over = new List<XEvent>();

        // A player actor whose heroes (one per object id) make up its team at teamPath.
        static GameObject Player(string uid, string teamPath, params string[] ids)
        {
            // Hero uids are the player uid followed by an index. Player("a", "arena.team",
            // "hero_1", "hero_3"), for example, gives a0 (hero_1) and a1 (hero_3), each listed
            // with an empty object under arena.team.
            JsonTree actor = JsonTree.Create("uid", uid, "name", uid);
            for (int i = 0; i < ids.Length; ++i)
            {
                actor.SetSubJsonTree("hero." + uid + i, JsonTree.Create("id", ids[i], "uid", uid + i, "level", 1));
                actor.SetSubJsonTree(teamPath + "." + uid + i, new JsonTree());
            }
            return ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DONT_DELETE, actor);
        }

        BattleState Start(string type, JsonTree ps)
        {
            // The handler is set before StartBattle, so no over event can be missed.
            ps.SetObject("on_over", new XEventHandler(e => m_over.Add(e)));
            GlobalManager.instance.StartBattle(type, ps);
            BattleState battle = GlobalManager.instance.currentBattleState;
            // The loop polls in 0.05-second steps, with no limit, until the battle reaches START.
            while (battle.battleState != BATTLE_STATE.START)
            {
                Type("wait 0.05");
            }
            return battle;
        }

        // A mainline battle of the player's heroes (object "hero_1") against the wave of spawn "spawn_1" (two "monster_1").
        BattleState StartMainline(params string[] uids)
        {
            return StartMainline(new JsonTree(), uids);
        }

        BattleState StartMainline(JsonTree ps, params string[] uids)
        {
            BootToLogin();
            JsonTree team = new JsonTree();
            JsonTree heros = new JsonTree();
            foreach (string uid in uids)
            {
                team.SetSubJsonTree(uid, new JsonTree());
                heros.SetSubJsonTree(uid, JsonTree.Create("id", "hero_1", "uid", uid, "level", 1));
            }
            GameObject player = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DONT_DELETE,
                JsonTree.Create("uid", "p1", "mainline", JsonTree.Create("team", team), "hero", heros));

            // These settings overwrite any keys with the same names in ps. Other keys from the
            // caller, such as max_battle_time or drop_info, are passed on as given.
            ps.SetString("scene_name", "battle_1");
            ps.SetString("spawn_group_name", "spawn_1");
            // This level_id is echoed back in the over event's level_info.
            ps.SetSubJsonTree("level_info", JsonTree.Create("level_id", "1"));
            ps.SetObject("a_player", player);
            ps.SetInt("seed", 7);
            return Start("mainline", ps);
        }

        // The battle with both sides standing still, for the rules below.
        BattleState StartStillBattle()
        {
            BattleState battle = StartMainline("u1");
            // With both sides idle, no one attacks, so the numbers seen come only from the test's
            // own calls.
            battle.aPlayerFormation.GotoState("Idle", null);
            battle.bPlayerFormation.GotoState("Idle", null);
            return battle;
        }

        static DamageCalResult Hit(GameObject attacker, GameObject target, DAMAGE_TYPE type)
        {
            DamageContext ctx = new DamageContext();
            // The damage uses the attacker's attack_1 skill props, and the final argument is a
            // factor of 1.0.
            ctx.Init(attacker, type, attacker.GetCombatController().GetSkillProp("attack_1"));
            return CombatController.DoDamage(target, ctx, 1.0f);
        }

        [Fact]
        public void MainlineBattleRunsToTheEndAndReportsTheResult()
        {
            BattleState battle = StartMainline("u1", "u2");
            Assert.Equal(2, battle.aPlayerFormation.HeroCount);
            // spawn_1 puts two monster_1 units on the other side.
            Assert.Equal(2, battle.bPlayerFormation.HeroCount);

            Type("wait 60");
            Assert.Equal(BATTLE_STATE.END, battle.battleState);
            Assert.True(battle.bPlayerFormation.IsAllDead());
            Assert.Single(m_over);
            Assert.Equal("success", m_over[0].ps.GetString("result"));
            Assert.Equal("1", m_over[0].ps.GetString("level_info.level_id"));
            // A dead_count of 0 means none of the player's heroes died.
            Assert.Equal(0, m_over[0].ps.GetInt("dead_count"));
        }

        [Fact]
        public void PhysicalAndMagicalDamageEachGoThroughTheirOwnDefense()
        {
            BattleState battle = StartStillBattle();
            GameObject hero = battle.aPlayerFormation.GetHeros()[0];
            GameObject monster = battle.bPlayerFormation.GetHeros()[0];
            monster.GetCombatController().GetNakedCp().SetFloat("physical_defense", 100);
            monster.GetCombatController().GetNakedCp().SetFloat("magical_defense", 0);

            // attack 120 × (1 - 100 / (100 + 100 + level 1 × 10)) × [0.9, 1.1]
            DamageCalResult physical = Hit(hero, monster, DAMAGE_TYPE.PHYSICAL_ATTACK);
            Assert.Equal(DMG_RESULT.NORMAL, physical.type);
            // 110 / 210 ≈ 0.524, so 120 × 0.524 ≈ 62.9. The allowed range is therefore about 56.6
            // to 69.1.
            Assert.InRange(physical.value, 120 * 110 / 210f * 0.9f, 120 * 110 / 210f * 1.1f);
            // The monster starts with 300 HP and loses the truncated damage. A hit of 62.9, for
            // example, leaves 238.
            Assert.Equal(300 - (int)physical.value, monster.GetCombatController().GetHP());

            // no magical defense: attack 120 × [0.9, 1.2]
            DamageCalResult magical = Hit(hero, monster, DAMAGE_TYPE.MAGICAL_ATTACK);
            Assert.Equal(DAMAGE_TYPE.MAGICAL_ATTACK, magical.damageType);
            // The magical range is 108 to 144, which reaches higher than the physical spread.
            Assert.InRange(magical.value, 120 * 0.9f, 120 * 1.2f);
        }

        [Fact]
        public void CriticalHitDoublesTheDamageAndMissLeavesTheTargetWhole()
        {
            BattleState battle = StartStillBattle();
            GameObject hero = battle.aPlayerFormation.GetHeros()[0];
            GameObject monster = battle.bPlayerFormation.GetHeros()[0];
            monster.GetCombatController().GetNakedCp().SetFloat("physical_defense", 0);
            // A critical_attack this large makes the hit critical, so the range doubles to 216 to
            // 264.
            hero.GetCombatController().GetNakedCp().SetFloat("critical_attack", 1e7f);

            DamageCalResult critical = Hit(hero, monster, DAMAGE_TYPE.PHYSICAL_ATTACK);
            Assert.Equal(DMG_RESULT.CRITICAL, critical.type);
            Assert.InRange(critical.value, 2 * 120 * 0.9f, 2 * 120 * 1.1f);

            int hp = monster.GetCombatController().GetHP();
            // The monster's HP is recorded first, so the missed hit can be shown to leave it
            // unchanged.
            hero.GetCombatController().GetNakedCp().SetFloat("miss", 1e7f);
            DamageCalResult miss = Hit(hero, monster, DAMAGE_TYPE.PHYSICAL_ATTACK);
            Assert.Equal(DMG_RESULT.MISS, miss.type);
            Assert.Equal(hp, monster.GetCombatController().GetHP());
        }

        [Fact]
        public void HealAddsTheHealersAttackUpToMaxHp()
        {
            BattleState battle = StartStillBattle();
            GameObject hero = battle.aPlayerFormation.GetHeros()[0];
            HealContext ctx = new HealContext();
            ctx.Init(hero, hero.GetCombatController().GetSkillProp("attack_1"));

            // no heal_output: attack 120 × [0.9, 1.1]
            hero.GetPropController().SetInt("hp", 100, true);
            CombatController.DoHeal(hero, ctx, 1.0f);
            Assert.InRange(hero.GetCombatController().GetHP(), 100 + 108, 100 + 132);

            // 990 plus at least 108 is more than 1000, so the HP stops at the 1000 maximum.
            hero.GetPropController().SetInt("hp", 990, true);
            CombatController.DoHeal(hero, ctx, 1.0f);
            Assert.Equal(1000, hero.GetCombatController().GetHP());
        }

        [Fact]
        public void NumericEffectAddsToTheStatWhileItLasts()
        {
            BattleState battle = StartStillBattle();
            GameObject hero = battle.aPlayerFormation.GetHeros()[0];
            CombatController combat = hero.GetCombatController();
            // AddEffect returns the new effect's uid. attack_up_1 raises attack by 50, from 120 to
            // 170, and the raise is gone within a further 2 seconds, when no effect remains.
            string uid = hero.GetEffectController().AddEffect(hero, combat.GetSkillProp("attack_1"), "attack_up_1");
            Assert.NotEmpty(uid);

            Type("wait 0.3");
            Assert.Equal(170, combat.GetCombatProps().GetFloat("attack"));
            Type("wait 2");
            Assert.Equal(120, combat.GetCombatProps().GetFloat("attack"));
            Assert.Equal(0, hero.GetEffectController().GetEffectCount());
        }

        [Fact]
        public void DeathOfTheWholeTeamEndsTheBattleAsLost()
        {
            BattleState battle = StartStillBattle();
            GameObject hero = battle.aPlayerFormation.GetHeros()[0];
            GameObject monster = battle.bPlayerFormation.GetHeros()[0];
            // An attack this large kills the single hero in one hit.
            monster.GetCombatController().GetNakedCp().SetFloat("attack", 1e6f);

            Hit(monster, hero, DAMAGE_TYPE.PHYSICAL_ATTACK);
            Assert.True(hero.IsDead());
            // The battle already reads END when DoDamage returns. The over event comes later, and
            // m_over is checked only after the 2-second wait.
            Assert.Equal(BATTLE_STATE.END, battle.battleState);
            Assert.Equal("Death", hero.GetBehaviorController().currentState.name);

            Type("wait 2");
            Assert.Single(m_over);
            Assert.Equal("fail", m_over[0].ps.GetString("result"));
            Assert.Equal(1, m_over[0].ps.GetInt("dead_count"));
        }

        [Fact]
        public void LifeStealHealsTheAttackerByItsShareOfTheDamage()
        {
            BattleState battle = StartStillBattle();
            GameObject hero = battle.aPlayerFormation.GetHeros()[0];
            GameObject monster = battle.bPlayerFormation.GetHeros()[0];
            // 110 / (110 + 100 + level 1 × 10) = half the damage
            hero.GetCombatController().GetNakedCp().SetFloat("blood_absorb", 110);
            // Starting the hero low at 100 HP keeps the life-steal heal from being capped by
            // maximum HP.
            hero.GetPropController().SetInt("hp", 100, true);

            DamageCalResult result = Hit(hero, monster, DAMAGE_TYPE.PHYSICAL_ATTACK);
            Assert.Equal(100 + (int)(result.value / 2), hero.GetCombatController().GetHP());
        }

        [Fact]
        public void TheTimeLimitEndsTheBattleAsLost()
        {
            // With a 2-second limit and both sides idle, nobody dies, so the 5-second wait reaches
            // the limit and the battle ends as a fail.
            BattleState battle = StartMainline(JsonTree.Create("max_battle_time", 2), "u1");
            battle.aPlayerFormation.GotoState("Idle", null);
            battle.bPlayerFormation.GotoState("Idle", null);

            Type("wait 5");
            Assert.Equal(BATTLE_STATE.END, battle.battleState);
            Assert.Equal("fail", Assert.Single(m_over).ps.GetString("result"));
        }

        [Fact]
        public void AMonsterDeathCountsDownTheMonstersAndBringsItsDropMoney()
        {
            // The drop_info entry "1" carries 50 money, which appears on screen once the second
            // monster (index 1) has been killed.
            BattleState battle = StartMainline(JsonTree.Create("drop_info", JsonTree.Create("1", JsonTree.Create("money", 50))), "u1");
            battle.aPlayerFormation.GotoState("Idle", null);
            battle.bPlayerFormation.GotoState("Idle", null);
            GameObject hero = battle.aPlayerFormation.GetHeros()[0];
            hero.GetCombatController().GetNakedCp().SetFloat("attack", 1e6f);

            Hit(hero, battle.bPlayerFormation.GetHeros()[1], DAMAGE_TYPE.PHYSICAL_ATTACK);
            Type("wait 5");
            string ui = Type("ui");
            Assert.Contains("CombatMainUI/UI/MonsterNum \"1/2\"", ui);
            Assert.Contains("CombatMainUI/UI/Money \"50\"", ui);
        }

        [Fact]
        public void TheSkillButtonShowsHpAndRageAndUsesTheActiveSkillOnlyWithFullRage()
        {
            BattleState battle = StartStillBattle();
            GameObject hero = battle.aPlayerFormation.GetHeros()[0];
            GameObject monster = battle.bPlayerFormation.GetHeros()[0];
            // At 500 of 1000 HP, the slider reads 0.5.
            hero.GetPropController().SetInt("hp", 500, true);
            hero.GetBehaviorController().GotoState("Alert", null);
            Type("wait 1");
            Assert.Contains("CombatMainUI/UI/SkillBtnList/hero_1/Hp slider 0.5", Type("ui"));
            // Without full rage, the skill button refuses the click.
            Assert.Contains("is disabled", Type("click CombatMainUI/UI/SkillBtnList/hero_1"));

            hero.GetCombatController().FillRage(true);
            Type("wait 1");
            string ui = Type("ui");
            Assert.Contains("CombatMainUI/UI/SkillBtnList/hero_1/Rage slider 1", ui);
            Assert.Contains("CombatMainUI/UI/SkillBtnList/hero_1 button enabled", ui);
            int hp = monster.GetCombatController().GetHP();
            Type("click CombatMainUI/UI/SkillBtnList/hero_1");
            // Using the skill spends all the rage and puts the hero into its active skill state.
            Assert.Equal(0, hero.GetCombatController().GetRage());
            Assert.True(hero.GetActiveSkillController().IsActiveSkillState());

            // the fireball hurts the monster only when it arrives
            Type("wait 0.8");
            // At 0.8 seconds the fireball is still in flight as a scene object.
            Assert.NotNull(GameObject.Find("fx_fireball_fly"));
            Assert.Equal(hp, monster.GetCombatController().GetHP());
            Type("wait 2");
            Assert.True(monster.GetCombatController().GetHP() < hp);
        }

        [Fact]
        public void PauseStopsTheBattleClockUntilContinueAndExitLeavesForTheCity()
        {
            BattleState battle = StartMainline(JsonTree.Create("max_battle_time", 90), "u1");
            Type("click CombatMainUI/UI/PauseBtn");
            Type("wait 0.5");
            string paused = Type("ui");
            Assert.Contains("BattlePauseUI/UI/ContinueBtn button enabled", paused);
            Type("wait 3");
            // During the 3-second wait the screen is unchanged, so the battle clock was stopped.
            Assert.Equal(paused, Type("ui"));

            Type("click BattlePauseUI/UI/ContinueBtn");
            Type("wait 2");
            Assert.DoesNotContain("BattlePauseUI", Type("ui"));
            // "01:27" is 87 of the 90 seconds left. If the 3.5 seconds of pause had counted, the
            // clock would read lower.
            Assert.Contains("CombatMainUI/UI/Time/MaxTime \"01:27\"", Type("ui"));

            Type("click CombatMainUI/UI/PauseBtn");
            Type("click BattlePauseUI/UI/ExitBtn");
            // Exit ends the battle at once, and the client is in City a second later.
            Assert.Equal(BATTLE_STATE.END, battle.battleState);
            Type("wait 1");
            Assert.Equal("City", GlobalManager.instance.currentState.name);
        }

        [Fact]
        public void ArenaTeamsStartAtTheirSpawnPointsAndThePlaybackOfItsSeedEndsTheSame()
        {
            BootToLogin();
            GameObject a = Player("a", "arena.team", "hero_1", "hero_3");
            // Player b's team is stored under arena.defense_team, the key the arena reads for its
            // defender.
            GameObject b = Player("b", "arena.defense_team", "monster_1", "hero_2");
            BattleState battle = Start("arena", JsonTree.Create("a_player", a, "b_player", b));
            int x, z, spawnZ;
            // Only the z grid rows of the opponent spawn point and of the monster are compared;
            // the x value is overwritten and not used.
            GridManager.instance.GetGridXZ(GameObject.Find("jingjichang_logic/OpponentSpawnPoint").GetPosition(), out x, out spawnZ);
            GridManager.instance.GetGridXZ(battle.GetHero("monster_1", "2"), out x, out z);
            Assert.Equal(spawnZ, z);
            Assert.Equal(2, battle.aPlayerFormation.HeroCount);

            Type("wait 60");
            // Player a won, and the over event reports the very same object as the winner.
            Assert.Same(a, Assert.Single(m_over).ps.GetObject("winner"));
            List<int> hps = battle.aPlayerFormation.GetHeros().ConvertAll(h => h.GetCombatController().GetHP());

            // The playback is built from both players' prop trees and the first fight's
            // combatSeed. It runs until END, and the attacker's HPs must then match the first
            // fight hero by hero.
            PlaybackMgr.instance.StartPlayback(JsonTree.Create("a_player", a.GetPropController().__GetJsonTree(),
                "b_player", b.GetPropController().__GetJsonTree(), "seed", (int)battle.combatSeed));
            Type("wait 1");
            battle = GlobalManager.instance.currentBattleState;
            Assert.Equal("playback", battle.name);
            while (battle.battleState != BATTLE_STATE.END)
            {
                Type("wait 0.1");
            }
            Assert.Equal(hps, battle.aPlayerFormation.GetHeros().ConvertAll(h => h.GetCombatController().GetHP()));
            Type("wait 3");
            // After the playback ends, the client returns to the city.
            Assert.Equal("City", GlobalManager.instance.currentState.name);
        }

        [Fact]
        public void TheNewbieBattleFightsWithTheNewbieHeroesAndGoesOnToTheNewbieGuide()
        {
            BootToLogin();
            GlobalManager.instance.StartBattle("newbieGuideBattle", JsonTree.Create("seed", ConfigManager.misc.GetInt("newbie_guide_combat_seed")));
            Type("wait 1");
            BattleState battle = GlobalManager.instance.currentBattleState;
            List<string> ids = battle.aPlayerFormation.GetHeros().ConvertAll(h => h.GetPropController().GetString("id"));
            // The ids are sorted before comparing, and Assert.Equal compares lists in order. The
            // misc newbie_guide_heros list must therefore itself be in sorted order for the test
            // to pass.
            ids.Sort();
            Assert.Equal(ConfigManager.misc.GetStringList("newbie_guide_heros"), ids);

            Type("wait 30");
            // Thirty seconds are enough for the newbie battle to end and hand over to the
            // newbieGuide state.
            Assert.Equal("newbieGuide", GlobalManager.instance.currentState.name);
        }
    }
}
