/*
 * Drives one hero's skill button during combat. Once SetGray marks the hero dead, SetCanUseSkill
 * returns early, so rage updates cannot enable the button again until SetSkill resets the state.
 * Clicks pass the userdata stored by SetListener to its callback.
 */
using UnityEngine;

// 战斗中英雄的主动技能按钮：英雄头像、血条、怒气条；怒气满能放技能时显示 Ready 并可点击，
// 英雄死亡后变灰不能再点
//
// 子节点:
//   Icon   UISprite        英雄头像
//   Hp     XSmoothSlideBar 血条
//   Rage   XSmoothSlideBar 怒气条（UICombatMain 在它上面播放放技能的特效）
//   Ready  可以放技能时显示
//   UIButton 在本节点上
public class XActiveSkillButton : XUIBehaviour
{
    static readonly Color GRAY = new Color(0.35f, 0.35f, 0.35f);

    private GameObject m_heroObj;
    private bool m_isDead;

    private JsonTree m_userdata;
    private UIEventCallback m_cb;

    // skill: 英雄的属性（头像 icon 从英雄配置中取）
    public void SetSkill(JsonTree skill)
    {
        // Clearing the dead flag first lets the following SetCanUseSkill(false) run, which hides
        // Ready and disables the button.
        m_isDead = false;

        UISprite icon = xWidget<UISprite>("Icon");
        icon.SetSpriteName(skill.GetString("icon"));
        // White undoes the gray tint left by an earlier SetGray.
        icon.color = Color.white;

        SetCanUseSkill(false);
    }

    public void SetHeroObj(GameObject hero)
    {
        m_heroObj = hero;
    }

    public object GetHeroObj()
    {
        return m_heroObj;
    }

    // 怒气满、能放技能时可点击
    public void SetCanUseSkill(bool b)
    {
        if (m_isDead)
        {
            return;
        }
        __SetActive("Ready", b);
        SetEnable(b);
    }

    // 英雄死亡
    public void SetGray()
    {
        m_isDead = true;
        xWidget<UISprite>("Icon").color = GRAY;
        __SetActive("Ready", false);
        SetEnable(false);
    }

    public void SetHpBar(float value)
    {
        SetHpBar(value, true);
    }

    public void SetHpBar(float value, bool animate)
    {
        xWidget<XSmoothSlideBar>("Hp").SetTargetValue(value, animate);
    }

    public void SetRageBar(float value)
    {
        SetRageBar(value, true);
    }

    public void SetRageBar(float value, bool animate)
    {
        xWidget<XSmoothSlideBar>("Rage").SetTargetValue(value, animate);
    }

    // 点击调用 cb(userdata)
    public void SetListener(JsonTree userdata, UIEventCallback cb)
    {
        m_userdata = userdata;
        m_cb = cb;
        GetComponent<UIButton>().SetListener(() =>
        {
            // The closure reads the fields at click time, so a later SetListener call changes what
            // the click sends.
            if (m_cb != null)
            {
                m_cb(m_userdata);
            }
        });
    }

    public void SetEnable(bool b)
    {
        GetComponent<UIButton>().isEnabled = b;
    }

    private void __SetActive(string partName, bool b)
    {
        // A missing part is ignored, so a button without a Ready child still works.
        GameObject part = xSubObject(partName);
        if (part != null)
        {
            part.SetActive(b);
        }
    }
}
