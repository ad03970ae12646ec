/*
 * Main builds the boot object carrying GlobalManager through Start, then hands control to the
 * player loop and passes it standard input.
 */
using System;
using UnityEngine;

// 程序入口：只做 Unity 播放器那一份——建立挂着 GlobalManager 的启动对象，然后运行播放器循环
public static class Boot
{
    public static GameObject Start()
    {
        GameObject boot = new GameObject("GlobalManager");
        boot.AddComponent<GlobalManager>();
        return boot;
    }

    public static void Main(string[] args)
    {
        Start();
        PlayerLoop.Run(Console.In);
    }
}
