/*
 * Shows a star rating by activating the first N direct children and hiding the rest, optionally
 * popping the visible stars in one by one with scale tweens spaced by m_popInterval.
 */
using System.Collections;
using UnityEngine;

// 星级：直接子节点是各颗星，按顺序显示前 N 颗，其余隐藏
public class XStarLevel : XUIBehaviour
{
    // 逐颗弹出时每颗星的动画时间和间隔
    public float m_popTime = 0.2f;
    public float m_popInterval = 0.15f;

    public void SetStarLevel(int level)
    {
        SetStarLevel(level, null);
    }

    // anim: 动画类型，为空时直接显示；"1" 等非空值：星星逐颗弹出
    public void SetStarLevel(int level, string anim)
    {
        // Stopping an earlier pop first, and resetting every scale to one below, keeps an old
        // animation from leaving stars shrunk at the new level.
        StopCoroutine("__PopStars");

        for (int i = 0; i < transform.childCount; ++i)
        {
            GameObject star = transform.GetChild(i).gameObject;
            star.SetActive(i < level);
            star.transform.localScale = Vector3.one;
        }

        // A coroutine cannot start on an inactive object, so while hidden the stars just appear at
        // full size.
        if (!string.IsNullOrEmpty(anim) && gameObject.activeInHierarchy)
        {
            StartCoroutine("__PopStars", level);
        }
    }

    private IEnumerator __PopStars(int level)
    {
        // Level may exceed the number of stars; e.g. level 5 with 3 children pops only 3.
        int count = Mathf.Min(level, transform.childCount);
        for (int i = 0; i < count; ++i)
        {
            transform.GetChild(i).localScale = Vector3.zero;
        }

        for (int i = 0; i < count; ++i)
        {
            TweenScale.Begin(transform.GetChild(i).gameObject, m_popTime, Vector3.one);
            yield return new WaitForSeconds(m_popInterval);
        }
    }
}
