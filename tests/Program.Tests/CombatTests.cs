using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class CombatTests : Game
    {
        readonly List<XEvent> m_over = new List<XEvent>();

        // A mainline battle of the player's heroes (object "hero_1") against the wave of spawn "spawn_1" (two "monster_1").
        BattleState StartMainline(params string[] uids)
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

            GlobalManager.instance.StartBattle("mainline", JsonTree.Create("scene_name", "battle_1", "spawn_group_name", "spawn_1",
                "level_info", JsonTree.Create("level_id", "1"), "a_player", player, "seed", 7,
                "on_over", new XEventHandler(e => m_over.Add(e))));
            BattleState battle = GlobalManager.instance.currentBattleState;
            while (battle.battleState != BATTLE_STATE.START)
            {
                Type("wait 0.05");
            }
            return battle;
        }

        // The battle with both sides standing still, for the rules below.
        BattleState StartStillBattle()
        {
            BattleState battle = StartMainline("u1");
            battle.aPlayerFormation.GotoState("Idle", null);
            battle.bPlayerFormation.GotoState("Idle", null);
            return battle;
        }

        static DamageCalResult Hit(GameObject attacker, GameObject target, DAMAGE_TYPE type)
        {
            DamageContext ctx = new DamageContext();
            ctx.Init(attacker, type, attacker.GetCombatController().GetSkillProp("attack_1"));
            return CombatController.DoDamage(target, ctx, 1.0f);
        }

        [Fact]
        public void MainlineBattleRunsToTheEndAndReportsTheResult()
        {
            BattleState battle = StartMainline("u1", "u2");
            Assert.Equal(2, battle.aPlayerFormation.HeroCount);
            Assert.Equal(2, battle.bPlayerFormation.HeroCount);

            Type("wait 60");
            Assert.Equal(BATTLE_STATE.END, battle.battleState);
            Assert.True(battle.bPlayerFormation.IsAllDead());
            Assert.Single(m_over);
            Assert.Equal("success", m_over[0].ps.GetString("result"));
            Assert.Equal("1", m_over[0].ps.GetString("level_info.level_id"));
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
            Assert.InRange(physical.value, 120 * 110 / 210f * 0.9f, 120 * 110 / 210f * 1.1f);
            Assert.Equal(300 - (int)physical.value, monster.GetCombatController().GetHP());

            // no magical defense: attack 120 × [0.9, 1.2]
            DamageCalResult magical = Hit(hero, monster, DAMAGE_TYPE.MAGICAL_ATTACK);
            Assert.Equal(DAMAGE_TYPE.MAGICAL_ATTACK, magical.damageType);
            Assert.InRange(magical.value, 120 * 0.9f, 120 * 1.2f);
        }

        [Fact]
        public void CriticalHitDoublesTheDamageAndMissLeavesTheTargetWhole()
        {
            BattleState battle = StartStillBattle();
            GameObject hero = battle.aPlayerFormation.GetHeros()[0];
            GameObject monster = battle.bPlayerFormation.GetHeros()[0];
            monster.GetCombatController().GetNakedCp().SetFloat("physical_defense", 0);
            hero.GetCombatController().GetNakedCp().SetFloat("critical_attack", 1e7f);

            DamageCalResult critical = Hit(hero, monster, DAMAGE_TYPE.PHYSICAL_ATTACK);
            Assert.Equal(DMG_RESULT.CRITICAL, critical.type);
            Assert.InRange(critical.value, 2 * 120 * 0.9f, 2 * 120 * 1.1f);

            int hp = monster.GetCombatController().GetHP();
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
            monster.GetCombatController().GetNakedCp().SetFloat("attack", 1e6f);

            Hit(monster, hero, DAMAGE_TYPE.PHYSICAL_ATTACK);
            Assert.True(hero.IsDead());
            Assert.Equal(BATTLE_STATE.END, battle.battleState);
            Assert.Equal("Death", hero.GetBehaviorController().currentState.name);

            Type("wait 2");
            Assert.Single(m_over);
            Assert.Equal("fail", m_over[0].ps.GetString("result"));
            Assert.Equal(1, m_over[0].ps.GetInt("dead_count"));
        }
    }
}
