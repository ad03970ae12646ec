using UnityEngine;

// GameObject 上各控制器组件的取得
public static class GameObjectComponentEx
{
    public static T CheckAddComponent<T>(this GameObject go) where T : Component
    {
        T c = go.GetComponent<T>();
        if (c == null)
        {
            c = go.AddComponent<T>();
        }
        return c;
    }

    public static EventController GetEventController(this GameObject go)
    {
        return go.GetComponent<EventController>();
    }

    public static PropController GetPropController(this GameObject go)
    {
        return go.GetComponent<PropController>();
    }

    public static PropertyCDController GetPropertyCDController(this GameObject go)
    {
        return go.GetComponent<PropertyCDController>();
    }

    public static SyncController GetSyncController(this GameObject go)
    {
        return go.GetComponent<SyncController>();
    }

    public static AnimationController GetAnimationController(this GameObject go)
    {
        return go.GetComponent<AnimationController>();
    }

    public static BehaviorController GetBehaviorController(this GameObject go)
    {
        return go.GetComponent<BehaviorController>();
    }

    public static ActiveSkillController GetActiveSkillController(this GameObject go)
    {
        return go.GetComponent<ActiveSkillController>();
    }

    public static FormationController GetFormationController(this GameObject go)
    {
        return go.GetComponent<FormationController>();
    }

    public static CombatController GetCombatController(this GameObject go)
    {
        return go.GetComponent<CombatController>();
    }

    public static AvatarController GetAvatarController(this GameObject go)
    {
        return go.GetComponent<AvatarController>();
    }

    public static EffectController GetEffectController(this GameObject go)
    {
        return go.GetComponent<EffectController>();
    }
}
