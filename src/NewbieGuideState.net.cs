/*
 * Runs the opening newbie sequence. Start loads the "zhucheng" scene, and OnSceneOver, passed as
 * the load-finished callback, runs the remaining steps as sequential coroutines on the owner. It
 * reads the start and end marker objects, switches the main camera to its "Newbie" state and shows
 * the mainland selection, polling until that selection's callback sets a flag. It then spawns the
 * envoy prefab, flies it along a curved path and opens ActorCreateUI. End destroys the spawned
 * envoy.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class NewbieGuideState : GameState
{
    private Vector3 m_envoyStartPos;
    private Vector3 m_envoyEndPos;
    private GameObject m_envoyEndPosObject;
    private GameObject m_envoy;
    private bool m_selectNationFinish;
    

    // construction
    public NewbieGuideState(string name, XSmartBehaviour owner)
    : base(name, owner)
    {
    }
	// interfaces
	public override void End()
    {
        base.End();

        UnityEngine.Object.DestroyObject(m_envoy);
    }

    // implements
    public override void Start(JsonTree cfg)
    {
        // The flag is reset before loading so that a re-entered state waits for a new selection.
        m_selectNationFinish = false;

        base.Start(cfg);

        LoadingMgr.instance.LoadScene("zhucheng", null, OnSceneOver);
    }

	private IEnumerator OnSceneOver(string name, JsonTree ps)
    {
        GameObject startPos = GameObject.Find("zhucheng_logic/guide_envoy_start_pos");
        m_envoyStartPos = startPos.GetPosition();

        m_envoyEndPosObject = GameObject.Find("zhucheng_logic/guide_envoy_end_pos");
        m_envoyEndPos = m_envoyEndPosObject.GetPosition();

        Camera.main.gameObject.CheckAddComponent<CameraController>().GotoState("Newbie", new JsonTree());

        UISelectMainland.Show(() =>
        {
            m_selectNationFinish = true; 
        });

        // Each yield waits for its inner coroutine to finish, which keeps the steps in strict
        // order.
        yield return m_owner.StartCoroutine(WaitForSelectNation());

        yield return m_owner.StartCoroutine<GameObject>(GuideEnvoyAppear(m_envoyStartPos, startPos.GetOrientation())).coroutine;

        yield return m_owner.StartCoroutine(EnvoyFlying());

        yield return m_owner.StartCoroutine(EnvoySay());
    }

    IEnumerator WaitForSelectNation()
    {
        while (!m_selectNationFinish)
        {
            yield return new WaitForSeconds(0.1f);
        }
    }

    IEnumerator GuideEnvoyAppear(Vector3 pos, Quaternion orient)
    {
        string resPath = ConfigManager.misc.GetString("guide_envoy_res_path");
        var w = m_owner.StartCoroutine<GameObject>(ObjectBuilder.instance.CreatePrefabAsync(GlobalManager.sceneRoot, resPath, pos, orient));
        yield return w.coroutine;
        // The prefab is read only after the creation coroutine completes, so EnvoyFlying always
        // sees the spawned envoy.
        m_envoy = w.Value;
        yield return w.Value;
    }

    IEnumerator EnvoyFlying()
    {
        Vector3 beginPos = m_envoy.GetPosition();
        // The midpoint is shifted 3 units along x so the path bends. For example, a start at
        // (0,0,0) and an end at (0,0,10) give a middle point of (3,0,5).
        Vector3 centerPos = (beginPos + m_envoyEndPos) / 2;
        centerPos.x += 3;
        // EnvoyFlying
        Vector3[] points = new Vector3[] { 
                                        beginPos,
                                        centerPos, 
                                        m_envoyEndPos
                                        };

        iTween.MoveTo(m_envoy, iTween.Hash("position", m_envoyEndPos, "path", points, "speed", 10f, "orienttopath", true, "easetype", iTween.EaseType.linear));
        bool flyOver = false;
        while (!flyOver)
        {
            // A squared distance below 0.05 means within about 0.22 units. Because it is checked
            // every 0.5 seconds, arrival can be noticed up to half a second late, and the loop
            // only ends once the envoy reaches the end.
            float dist = (m_envoy.GetPosition() - m_envoyEndPos).SqrMagnitude();
            if (dist < 0.05f)
            {
                flyOver = true;
            }
            yield return new WaitForSeconds(0.5f);
        }
        // Replaces the facing left by orienttopath with the end marker's orientation.
        m_envoy.SetOrientation(m_envoyEndPosObject.GetOrientation());
        yield return 0;
    }

    IEnumerator EnvoySay()
    {
        UIMgr.instance.ShowUI("ActorCreateUI");
        yield return 0;
    }
}
