/*
 * Starts a camera shake and ends at once. Init passes the config's intensity and keep_time to the
 * Shake state of the main camera's CameraController, then disposes the effect, so the camera alone
 * carries out the shake.
 */
using SysObject = System.Object;
using SysConvert = System.Convert;
using SysString = System.String;
using SysInt = System.Int32;
using SysDouble = System.Double;
using SysFloat = System.Single;
using SysType = System.Type;
using SysDecimal = System.Decimal;
using System.IO;
using UnityEngine;
using SysArray = System.Array;
using SysMath = System.Math;
using SysConsole = System.Console;
using SysRandom = System.Random;
using static GlobalManager;
using static ObjectBuilder;
using static FxEffect;

public class ScreenShakeFxEffect : FxEffect {
    public ScreenShakeFxEffect()
    {
    }

    public override void Init(JsonTree ps)
    {
        base.Init(ps);
        GlobalManager.mainCamera.GetComponent<CameraController>()
            .GotoState("Shake", JsonTree.Create("intensity", ps.GetObject("intensity")
                , "keep_time", ps.GetFloat("keep_time")));

        // Disposing inside Init means this effect never reaches a frame update.
        Dispose();
    }
}
