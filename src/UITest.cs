/*
 * Wires a developer panel whose buttons either start a test routine or send a named test command
 * through the main actor's test controller. Each command is a JsonTree holding "name" plus
 * parameters read from the panel's input fields at click time. Number fields go through
 * Convert.ToInt32, so text that is not a number throws inside the click handler. The delActor and
 * rebindActorUID commands pass a callback that sends the game back to the UserPlatformLogin state.
 * Showing the panel turns Unity's developer console on, and closing it turns the console off.
 */
using System;
using UnityEngine;

public class UITest : XUI
{
    protected override void OnStart()
    {
        base.OnStart(); 

        NGUIEx.SetListener(xButton("total_test"), delegate()
        {
            TotalTest();
        });

        // Hands the raw text of the "id" field to TestCombat; the test_combat button below passes
        // int.MaxValue instead.
        NGUIEx.SetListener(xButton("play_with"), delegate()
        {
            // play with @id
            GlobalManager.instance.StartCoroutine(GlobalManager.main_actor.GetTestController().TestCombat(xWidget<UIInput>("id").value));
        });

        NGUIEx.SetListener(xButton("test_combat"), delegate()
        {
            GlobalManager.instance.StartCoroutine(GlobalManager.main_actor.GetTestController().TestCombat(int.MaxValue));

        });

        // 激活所有英雄
        NGUIEx.SetListener(xButton("get_all_heros"), delegate()
        {
            GlobalManager.main_actor.GetTestController().ExecTestCmd(JsonTree.Create("name", "activateAllHeros"));
        });

        // 英雄满级
        NGUIEx.SetListener(xButton("hero_full_level"), delegate()
        {
            // Both this handler and hero_full_skill read the same "level" field. Empty or
            // non-numeric text throws a FormatException here, and then no command is sent.
            int level = Convert.ToInt32(xWidget<UIInput>("level").value);
            GlobalManager.main_actor.GetTestController().ExecTestCmd(JsonTree.Create("name", "setHeroLevel", "level", level));
        });

        // 英雄满品质
        NGUIEx.SetListener(xButton("hero_full_quality"), delegate()
        {
            int quality = Convert.ToInt32(xWidget<UIInput>("quality").value);
            int sub_quality = Convert.ToInt32(xWidget<UIInput>("sub_quality").value);
            GlobalManager.main_actor.GetTestController().ExecTestCmd(JsonTree.Create("name", "setHeroQuality", "quality", quality, "sub_quality", sub_quality));
        });

        // 装备满品质
        NGUIEx.SetListener(xButton("hero_full_equip"), delegate()
        {
            // Reads the "quality" field, the same one hero_full_quality uses, and sends its value
            // under the key "star_level".
            int star_level_limit = Convert.ToInt32(xWidget<UIInput>("quality").value);
            GlobalManager.main_actor.GetTestController().ExecTestCmd(JsonTree.Create("name", "activateAllSoulEquips", "star_level", star_level_limit));
        });

        // 技能满级
        NGUIEx.SetListener(xButton("hero_full_skill"), delegate()
        {
            int level = Convert.ToInt32(xWidget<UIInput>("level").value);
            GlobalManager.main_actor.GetTestController().ExecTestCmd(JsonTree.Create("name", "activateAllSkills", "level", level));
        });

        // 删除账号信息
        NGUIEx.SetListener(xButton("del_actor"), delegate()
        {
            // The callback runs with the command's result and moves the game to the login state.
            GlobalManager.main_actor.GetTestController().ExecTestCmd(JsonTree.Create("name", "delActor"), delegate(JsonTree res)
                {
                    GlobalManager.instance.GotoState("UserPlatformLogin");
                });
        });

        // 强制添加所有好友
        NGUIEx.SetListener(xButton("force_add_friends"), delegate()
        {
            GlobalManager.main_actor.GetTestController().ExecTestCmd(JsonTree.Create("name", "forceAddFriend"));
        });

        // 通关
        NGUIEx.SetListener(xButton("play_mainline"), delegate()
        {
            TestManager.instance.TestMainline();
        });

        // 添加道具
        NGUIEx.SetListener(xButton("add_item"), delegate()
            {
                string item_id = xWidget<UIInput>("item_id").value;
                int count = Convert.ToInt32(xWidget<UIInput>("item_count").value);
                GlobalManager.main_actor.GetTestController().ExecTestCmd(JsonTree.Create("name", "addItem", "id", item_id, "count", count));
            });

        // rebindUID
        NGUIEx.SetListener(xButton("rebind_actor"), delegate()
            {
                string name = xWidget<UIInput>("actor_name").value;
                // An empty actor name only shows a message, and no command is sent.
                if (String.IsNullOrEmpty(name))
                {
                    UIMgr.instance.ShowMessage("actor name is empty");
                    return;
                }
                // As with delActor, the result callback moves the game to the login state.
                GlobalManager.main_actor.GetTestController().ExecTestCmd(JsonTree.Create("name", "rebindActorUID", "actor_name", name), delegate(JsonTree res)
                {
                    GlobalManager.instance.GotoState("UserPlatformLogin");
                });
            });

        // 重置所有宝石等级
        NGUIEx.SetListener(xButton("resetTreasureLevel"), delegate()
            {
                GlobalManager.main_actor.GetTestController().ExecTestCmd(JsonTree.Create("name", "resetAllTreasureLevel"));
            });

        NGUIEx.SetListener(xButton("activateMainline"), delegate()
        {
            GlobalManager.main_actor.GetTestController().ExecTestCmd(JsonTree.Create("name", "activateAllMainline"));
        });

        NGUIEx.SetListener(xButton("ok"), delegate()
        {
            CloseUI();
        });
    }

    protected override void OnShow(XEvent ev)
    {
        // Exceptions are logged rather than passed on. If base.OnShow throws, the console flag is
        // not set.
        try
        {
            base.OnShow(ev);
            Debug.developerConsoleVisible = true;
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e); 
        }
    }

    protected override void OnClose(XEvent ev)
    {
        base.OnClose(ev);
        Debug.developerConsoleVisible = false;
    }

    void TotalTest()
    {
        // Closes the panel before the full test run starts.
        CloseUI();
        TestManager.instance.TotalTest();
    }

    public static void Show()
    {
        // Opens the panel by its registered name "TestUI".
        UIMgr.instance.ShowUI("TestUI");
    }
}
