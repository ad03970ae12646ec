/*
 * Gives GameObject extension methods that fetch the controller components an object carries, one
 * method per component type, plus a get-or-add helper. Each getter is a plain GetComponent lookup
 * on the object itself, not on its children, so it returns null when the component is absent; only
 * CheckAddComponent creates anything. Other files chain these calls directly, as in
 * hero.GetBehaviorController().GotoState or go.GetPropController().GetInt, and those chains need
 * the component to be present on the object.
 */
using UnityEngine;

// GameObject 上各控制器组件的取得
public static class GameObjectComponentEx
{
    /// <summary>
    /// Adds the component only when none is found, so repeated calls on one object, as in
    /// GlobalManager's Awake, return the same instance instead of stacking duplicates.
    /// </summary>
    public static T CheckAddComponent<T>(this GameObject go) where T : Component
    {
        T c = go.GetComponent<T>();
        if (c == null)
        {
            c = go.AddComponent<T>();
        }
        return c;
    }

    /// <summary>
    /// GlobalManager attaches its EventController through CheckAddComponent; this getter only finds
    /// one that is already present.
    /// </summary>
    public static EventController GetEventController(this GameObject go)
    {
        return go.GetComponent<EventController>();
    }

    /// <summary>
    /// Holds the unit values read by GameObjectEx: hp for IsDead, type for summons and towers, and
    /// camp for the side checks.
    /// </summary>
    public static PropController GetPropController(this GameObject go)
    {
        return go.GetComponent<PropController>();
    }

    /// <summary>
    /// GlobalManager reads serverTime from this component on main_actor.
    /// </summary>
    public static PropertyCDController GetPropertyCDController(this GameObject go)
    {
        return go.GetComponent<PropertyCDController>();
    }

    public static SyncController GetSyncController(this GameObject go)
    {
        return go.GetComponent<SyncController>();
    }

    /// <summary>
    /// FormationController uses it to play the Win clip and read that clip's length.
    /// </summary>
    public static AnimationController GetAnimationController(this GameObject go)
    {
        return go.GetComponent<AnimationController>();
    }

    public static BehaviorController GetBehaviorController(this GameObject go)
    {
        // FormationController switches each living hero's behaviour state through this component.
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

    public static HeroController GetHeroController(this GameObject go)
    {
        return go.GetComponent<HeroController>();
    }

    public static ItemController GetItemController(this GameObject go)
    {
        return go.GetComponent<ItemController>();
    }

    /// <summary>
    /// Returns null for objects without a MainActorController, like every getter here.
    /// </summary>
    public static MainActorController GetMainActorController(this GameObject go)
    {
        return go.GetComponent<MainActorController>();
    }

    public static GuideController GetGuideController(this GameObject go)
    {
        return go.GetComponent<GuideController>();
    }

    public static TestController GetTestController(this GameObject go)
    {
        return go.GetComponent<TestController>();
    }

    public static ArenaController GetArenaController(this GameObject go)
    {
        return go.GetComponent<ArenaController>();
    }

    public static MainlineController GetMainlineController(this GameObject go)
    {
        return go.GetComponent<MainlineController>();
    }

    public static TaskController GetTaskController(this GameObject go)
    {
        return go.GetComponent<TaskController>();
    }

    public static SoulEquipController GetSoulEquipController(this GameObject go)
    {
        return go.GetComponent<SoulEquipController>();
    }

    public static ExploreController GetExploreController(this GameObject go)
    {
        return go.GetComponent<ExploreController>();
    }

    public static NationController GetNationCotroller(this GameObject go)
    {
        return go.GetComponent<NationController>();
    }

    public static FriendController GetFriendController(this GameObject go)
    {
        return go.GetComponent<FriendController>();
    }

    public static SignInController GetSignInController(this GameObject go)
    {
        return go.GetComponent<SignInController>();
    }

    public static SkillController GetSkillController(this GameObject go)
    {
        return go.GetComponent<SkillController>();
    }

    public static MailController GetMailController(this GameObject go)
    {
        return go.GetComponent<MailController>();
    }

    public static ChatController GetChatController(this GameObject go)
    {
        return go.GetComponent<ChatController>();
    }

    public static PayController GetPayController(this GameObject go)
    {
        return go.GetComponent<PayController>();
    }

    public static CaveController GetCaveController(this GameObject go)
    {
        return go.GetComponent<CaveController>();
    }

    public static BloodBattleController GetBloodBattleController(this GameObject go)
    {
        return go.GetComponent<BloodBattleController>();
    }

    public static MemoryController GetMemoryController(this GameObject go)
    {
        return go.GetComponent<MemoryController>();
    }

    public static HandbookController GetHandbookController(this GameObject go)
    {
        return go.GetComponent<HandbookController>();
    }

    public static FeatureController GetFeatureController(this GameObject go)
    {
        return go.GetComponent<FeatureController>();
    }

    public static ActivityController GetActivityController(this GameObject go)
    {
        return go.GetComponent<ActivityController>();
    }
}
