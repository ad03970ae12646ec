/*
 * Keeps the list of hero objects that one side has in battle and answers questions about it: how
 * many are alive, whether all are dead, and which living hero stands furthest forward. It also
 * sends actions to every living hero, either a behaviour state switch or the win animation, which
 * is followed by one delayed callback. Enumerating the component walks the same list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 玩家（战斗一方）的阵型：上阵的英雄
public class FormationController : XSmartBehaviour, IEnumerable<GameObject>
{
    // 阵型的排数（formation_row 从 1 起，1 为前排），每排 3 个位置
    public static int FORMATION_LENGTH = 6;

    /// <summary>
    /// Entries may be null or dead; the counting, lookup and broadcast methods skip them through
    /// IsNullOrDead, but HeroCount and enumeration include them.
    /// </summary>
    private List<GameObject> m_heros = new List<GameObject>();

    // 按排（formation_row）从前往后排序
    public static void SortHeros(List<JsonTree> heros)
    {
        // List.Sort is not stable, so heroes sharing a row may change their relative order.
        heros.Sort((a, b) => a.GetInt("formation_row").CompareTo(b.GetInt("formation_row")));
    }

    public List<GameObject> GetHeros()
    {
        // Returns the live list, not a copy, so changes made by the caller change this formation.
        return m_heros;
    }

    public void AddHero(GameObject hero)
    {
        m_heros.Add(hero);
    }

    public void ClearHeros()
    {
        m_heros.Clear();
    }

    public int HeroCount
    {
        get { return m_heros.Count; }
    }

    public IEnumerator<GameObject> GetEnumerator()
    {
        return m_heros.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public int GetCurLivingHeroCount()
    {
        int count = 0;
        foreach (GameObject hero in m_heros)
        {
            if (!hero.IsNullOrDead())
            {
                ++count;
            }
        }
        return count;
    }

    public bool IsAllDead()
    {
        return IsAllDead(true);
    }

    // isIgnoreSummonMonster: 召唤出来的怪不算
    public bool IsAllDead(bool isIgnoreSummonMonster)
    {
        foreach (GameObject hero in m_heros)
        {
            // A living unit makes the result false unless it is a summon and summons are being
            // ignored.
            if (!hero.IsNullOrDead() && !(isIgnoreSummonMonster && hero.IsSummonMonster()))
            {
                return false;
            }
        }
        return true;
    }

    // 最靠前（离敌人最近）的活着的英雄
    public GameObject GetFrontHero()
    {
        GameObject front = null;
        // Starts at float.MinValue so that the first living hero is always taken.
        float frontDist = float.MinValue;
        foreach (GameObject hero in m_heros)
        {
            if (hero.IsNullOrDead())
            {
                continue;
            }
            // Projects the position onto the hero's own forward direction: facing +z, a hero at z
            // 5 scores 5 and beats one at z 3.
            float dist = Vector3.Dot(hero.GetPosition(), GridManager.instance.GetForwardDirection(hero));
            if (dist > frontDist)
            {
                front = hero;
                frontDist = dist;
            }
        }
        return front;
    }

    // 活着的英雄都进入该行为状态
    public void GotoState(string name, JsonTree cfg)
    {
        foreach (GameObject hero in m_heros)
        {
            if (!hero.IsNullOrDead())
            {
                hero.GetBehaviorController().GotoState(name, cfg);
            }
        }
    }

    // 活着的英雄停下播胜利动作，播完后回调
    public void PlayWinAnimation(CsCallbackFunc cb)
    {
        float length = 0;
        foreach (GameObject hero in m_heros)
        {
            if (hero.IsNullOrDead())
            {
                continue;
            }
            hero.GetBehaviorController().GotoState("CombatOver", null);
            AnimationController animCtrl = hero.GetAnimationController();
            animCtrl.Play("Win");
            // The wait becomes the longest Win clip among the living heroes; with nobody alive it
            // stays 0.
            length = Mathf.Max(length, animCtrl.GetAnimationLength("Win"));
        }
        // The callback is scheduled once after that wait, not once per hero.
        DelayCall(length, cb);
    }
}
