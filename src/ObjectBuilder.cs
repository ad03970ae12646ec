/*
 * Static factory for game objects: actors that only hold properties, battle heroes with a model
 * and a fixed set of controllers, effects whose script is chosen by configured type, and pooled
 * treasure boxes. Heroes, effects and boxes go under GlobalManager.sceneRoot. DestroyFxEffect
 * returns effect visuals to ResourceObjectPool. The two instance coroutines are reached through
 * the shared instance: CreatePrefabAsync yields the new object, and Test checks an empty actor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

// 创建游戏对象：角色（玩家）、战斗中的英雄、特效
public class ObjectBuilder
{
    static ObjectBuilder s_instance = new ObjectBuilder();
    public static ObjectBuilder instance
    {
        get { return s_instance; }
    }

    // 特效类型（配置 fx.type）-> 特效脚本；表中没有的类型只有计时、声音和冻结，没有外观
    static Dictionary<string, Type> s_fxTypes = new Dictionary<string, Type>
    {
        { "scene", typeof(SceneFxEffect) },
        { "fly", typeof(FlyFxEffect) },
        { "fly_surround", typeof(FlySurroundFxEffect) },
        { "frost", typeof(FrostFxEffect) },
        { "screen_shake", typeof(ScreenShakeFxEffect) },
    };

    // 只有属性的角色（对手、战报中的玩家、一波怪）
    public static GameObject CreateEmptyActor(ACTOR_LIFE life, JsonTree actorData)
    {
        // The name comes from the uid, e.g. uid test gives actor_test.
        GameObject go = new GameObject("actor_" + actorData.GetString("uid"));
        go.AddComponent<EventController>();
        go.AddComponent<PropController>().SetJson(actorData);
        go.AddComponent<FormationController>();
        if (life == ACTOR_LIFE.DONT_DELETE)
        {
            // Kept across scene loads, so the caller owns destroying it, as the newbie battle does
            // in End.
            Object.DontDestroyOnLoad(go);
        }
        return go;
    }

    // 战斗中的英雄：属性 prop，模型为 res_path 的预制体
    public static GameObject CreateHero(JsonTree prop, Vector3 pos, Quaternion orient)
    {
        GameObject go = new GameObject("hero_" + prop.GetString("id"));
        go.tag = "XObject";
        go.SetParent(GlobalManager.sceneRoot, false);
        go.SetPosition(pos);
        go.SetOrientation(orient);
        go.SetScale(prop.GetFloat("scale", 1.0f));

        GameObject prefab = Resources.Load<GameObject>(prop.GetString("res_path"));
        if (prefab != null)
        {
            // The instance is renamed model and parented to the hero; without a prefab the hero is
            // still built, only without a model.
            GameObject model = Object.Instantiate(prefab);
            model.name = "model";
            model.SetParent(go, true);
        }
        else
        {
            Debug.LogError("fail to load model " + prop.GetString("res_path"));
        }

        // 按此顺序开始：属性、动作、战斗数据在前，行为最后
        go.AddComponent<EventController>();
        go.AddComponent<PropController>().SetJson(prop);
        go.AddComponent<AudioSource>();
        go.AddComponent<AnimationController>();
        go.AddComponent<CombatController>();
        go.AddComponent<AvatarController>();
        go.AddComponent<FlowTextController>();
        go.AddComponent<ActiveSkillController>();
        go.AddComponent<EffectController>();
        go.AddComponent<MoveController>();
        go.AddComponent<BehaviorController>();
        return go;
    }

    // 特效：prop 的 fx_id 指向配置 fx（作为原型），特效对象拥有 prop，销毁时回收
    public static GameObject CreateFxEffect(JsonTree prop)
    {
        string fxID = prop.GetString("fx_id");
        JsonTree cfg = ConfigManager.GetConfig("fx", fxID);
        if (cfg == null)
        {
            Debug.LogError("unknown fx id " + fxID);
            return null;
        }
        prop.prototype = cfg;

        Type type;
        // Types missing from s_fxTypes, e.g. a config type of sound, fall back to the plain
        // FxEffect script.
        if (!s_fxTypes.TryGetValue(cfg.GetString("type"), out type))
        {
            type = typeof(FxEffect);
        }

        GameObject go = new GameObject("fx_" + fxID);
        go.SetParent(GlobalManager.sceneRoot, false);
        object pos = prop.GetObject("src_pos");
        // src_pos is applied only when it is stored as a Vector3; any other value, or none at all,
        // leaves the position unset here.
        if (pos is Vector3)
        {
            go.SetPosition((Vector3)pos);
        }

        FxEffect fx = (FxEffect)go.AddComponent(type);
        fx.Init(prop);
        // Only the plain FxEffect receives LaterInit from this method; the subclasses in s_fxTypes
        // get Init only.
        if (type == typeof(FxEffect))
        {
            fx.LaterInit(prop);
        }
        return go;
    }

    // 特效的外观（res_path 的对象）还回对象池
    public static void DestroyFxEffect(FxEffect fx)
    {
        if (fx != null)
        {
            // The visual object is handed back to the pool before the effect object itself is
            // destroyed; a null fx does nothing.
            if (fx.fxObject != null)
            {
                ResourceObjectPool.instance.Free(fx.fxObject);
            }
            Object.Destroy(fx.gameObject);
        }
    }

    // 加载预制体并放在 parent 下，得到对象时 yield 出来
    public IEnumerator CreatePrefabAsync(GameObject parent, string res, Vector3 pos, Quaternion orient)
    {
        GameObject prefab = Resources.Load<GameObject>(res);
        // One frame passes between loading and instantiating.
        yield return null;

        if (prefab == null)
        {
            Debug.LogError("fail to load prefab " + res);
            // On failure the coroutine ends without yielding an object, so callers cannot assume a
            // GameObject arrives.
            yield break;
        }

        GameObject go = (GameObject)Object.Instantiate(prefab, pos, orient);
        go.name = prefab.name;
        go.SetParent(parent, false);
        // The last yielded value is the instance, read by callers from the enumerator's Current.
        yield return go;
    }

    //////////////////////////宝箱//////////////////////////

    // 战斗掉落的物品宝箱，到时自动打开
    public static GameObject CreateBox(Vector3 pos, Quaternion orient, string res, JsonTree item)
    {
        GameObject go = ResourceObjectPool.instance.Allocate(GlobalManager.sceneRoot, res, pos, orient);
        // Init runs on every allocation with the new item and no callback.
        go.CheckAddComponent<ItemBoxController>().Init(item, null);
        return go;
    }

    // 金币宝箱
    public static GameObject CreateMoneyBox(Vector3 pos, Quaternion orient, string res, int money, EventDelegate.Callback cb)
    {
        GameObject go = ResourceObjectPool.instance.Allocate(GlobalManager.sceneRoot, res, pos, orient);
        go.CheckAddComponent<MoneyBoxController>().Init(money, cb);
        return go;
    }

    // 探索宝箱：打开时回调，参数 box 为宝箱
    public static GameObject CreateExploreBox(Vector3 pos, Quaternion orient, string res, bool isAutoOpen, CsCallbackFunc cb)
    {
        GameObject go = ResourceObjectPool.instance.Allocate(GlobalManager.sceneRoot, res, pos, orient);
        go.CheckAddComponent<ExploreBoxController>().Init(isAutoOpen, cb);
        return go;
    }

    // 战斗中会生成的宝箱
    public static void GetPreLoadResource(Dictionary<string, bool> preloads)
    {
        // Setting entries by key means repeated calls leave the dictionary unchanged.
        preloads["chest"] = true;
        preloads["money/money_box"] = true;
    }

    // 自检：建一个空角色，属性正确
    public IEnumerator Test()
    {
        GameObject actor = CreateEmptyActor(ACTOR_LIFE.SCENE, JsonTree.Create("uid", "test"));
        // One frame is yielded so component start-up can run before the check.
        yield return null;
        GlobalManager.Assert(actor.GetPropController().GetString("uid") == "test");
        Object.Destroy(actor);
    }
}
