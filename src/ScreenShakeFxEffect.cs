/*
 * Starts a camera shake and ends at once. Init passes the config's intensity and keep_time to the
 * Shake state of the main camera's CameraController, then disposes the effect, so the camera alone
 * carries out the shake.
 */
using System.IO;
using UnityEngine;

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
