/*
 * Creates the main actor and moves the game into the city. EnterWorldAsync destroys any previous
 * main actor, resets the UI return record and builds a persistent actor from the server data. It
 * then adds the controllers in array order, waits one frame, fires main_player_create and enters
 * the City state. EnterCity and EnterCityAsync perform only that last step.
 */
using System;
using System.Collections;
using UnityEngine;

// 主城
public class CityMgr
{
    // 主角身上的各个控制器（按启动顺序）
    static readonly Type[] MAIN_ACTOR_CONTROLLERS =
    {
        typeof(PropertyCDController), typeof(SyncController), typeof(MainActorController), typeof(GuideController),
        typeof(HeroController), typeof(ItemController), typeof(EquipController), typeof(SkillController),
        typeof(SoulEquipController), typeof(MemoryController), typeof(NationController), typeof(ArenaController),
        typeof(ExploreController), typeof(MainlineController), typeof(CaveController), typeof(BloodBattleController),
        typeof(TaskController), typeof(FriendController), typeof(MailController), typeof(ChatController),
        typeof(SignInController), typeof(PayController), typeof(HandbookController), typeof(FeatureController),
        typeof(ActivityController), typeof(LotteryController), typeof(TestController),
    };

    static CityMgr s_instance = new CityMgr();
    public static CityMgr instance
    {
        get { return s_instance; }
    }

    // 用服务器的角色数据建立主角，然后进入主城
    public IEnumerator EnterWorldAsync(JsonTree actorData, JsonTree ps)
    {
        if (GlobalManager.main_actor)
        {
            // Object.Destroy takes effect at the end of the frame, so GlobalManager.main_actor
            // already points to the new actor before the old one is gone.
            UnityEngine.Object.Destroy(GlobalManager.main_actor);
        }

        // 界面返回记录从新角色的主界面重新开始
        UIOpenRecordMgr.instance.Init();

        GameObject actor = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DONT_DELETE, actorData);
        GlobalManager.main_actor = actor;
        foreach (Type t in MAIN_ACTOR_CONTROLLERS)
        {
            actor.AddComponent(t);
        }
        // 控制器在下一帧开始（OnStart），之后主角才能被读取
        yield return null;
        GlobalManager.instance.eventService.FireEvent("main_player_create", JsonTree.Empty);

        yield return GlobalManager.instance.StartCoroutine(EnterCityAsync(ps));
    }

    // 回到主城
    public void EnterCity()
    {
        // This is fire and forget: callers cannot wait for the state change.
        GlobalManager.instance.StartCoroutine(EnterCityAsync(new JsonTree()));
    }

    public IEnumerator EnterCityAsync(JsonTree ps)
    {
        // ps is passed on to the City state, where new_actor triggers the creation screen.
        yield return GlobalManager.instance.StartCoroutine(GlobalManager.instance.GotoStateAsync("City", ps));
    }
}
