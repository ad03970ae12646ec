/*
 * Blocks skills by attribute on its master for as long as it runs. On start it interrupts a skill
 * being prepared or executed when that skill's attribute is listed, then forbids each listed
 * attribute in the combat controller. Stop lifts the same list before the base stop.
 */
using System.Collections.Generic;

public class ForbidSkillEffect : XObjectEffect
{
    List<int> m_skillAttrs = null;

    public ForbidSkillEffect(JsonTree prop) : base(prop)
    {
        m_skillAttrs = prop.GetIntList("skill_attr");
    }

    public override bool Start()
    {
        base.Start();

        string skillID = string.Empty;
        XBehaviorState curState = m_master.GetBehaviorController().currentState;
        // The state name picks which state class holds the skill id; any other state leaves
        // skillID empty and skips the interrupt.
        if (curState.name == "SkillExecute")
        {
            skillID = (curState as XSkillExecuteState).skillID;
        }
        else if (curState.name == "SkillPrepare")
        {
            skillID = (curState as XSkillPrepareState).skillID;
        }
        
        if (!string.IsNullOrEmpty(skillID))
        {
            JsonTree skillProp = ConfigManager.GetConfig("skill", skillID);
            SKILL_ATTRIBUTE skillAttr = skillProp.GetEnum<SKILL_ATTRIBUTE>("skill_attr");

            foreach (int skillAttr2 in m_skillAttrs)
            {
                SKILL_ATTRIBUTE d = (SKILL_ATTRIBUTE)skillAttr2;
                if (skillAttr == d)
                {
                    m_master.GetBehaviorController().LeanBack();
                }
            }
        }

        // Start and Stop walk the same list, so each forbid is paired with an unforbid.
        foreach (int skillAttr2 in m_skillAttrs)
        {
            //数据层，警用技能
            m_master.GetCombatController().ForbidSkill((SKILL_ATTRIBUTE)skillAttr2);
        }

        return true;
    }

    public override void Stop()
    {
        foreach (int skillAttr2 in m_skillAttrs)
        {
            //数据层，解除警用技能
            m_master.GetCombatController().UnForbidSkill((SKILL_ATTRIBUTE)skillAttr2);
        }

        base.Stop();
    }
}
