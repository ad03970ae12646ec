/*
 * Runs a chain of self-tests from the context menu or from code. TotalTest refuses while a run is
 * active; otherwise __TotalTest hooks Unity's log callback and runs the static JsonTree and XUtil
 * tests. It then waits in turn for each manager's Test coroutine and each XSmartBehaviour on the
 * main actor, and finally switches to the City state. HandleLog records logged errors, and the
 * result reads "ok" when none were seen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestManager : XSmartBehaviour
{
    // operations
    [ContextMenu("Total Test")]
    public void TotalTest()
    {
        if (m_testing)
        {
            UIMgr.instance.ShowMessage("testing");
            return;
        }

        StartCoroutine(__TotalTest());
    }

    public void TestMainline()
    {
        StartCoroutine(GlobalManager.main_actor.GetMainlineController().Test());
    }

    IEnumerator __TotalTest()
    {
        m_testing = true;
        m_testError = "ok";

        Debug.Log("begin total test");
        UIMgr.instance.ShowMessage("begin total test");

        // test and monitor error
        Application.RegisterLogCallback(HandleLog);

        // test tool
        JsonTree.Test();
        XUtil.Test();

        // test manager
        yield return StartCoroutine(ResourceManager.instance.Test());
        yield return StartCoroutine(ResourceObjectPool.instance.Test());
        yield return StartCoroutine(EmptyObjectPool.instance.Test());
        yield return StartCoroutine(ObjectBuilder.instance.Test());

        // test controller
        Debug.Log("begin actor controller test");
        XSmartBehaviour[] ctrls = GlobalManager.main_actor.GetComponents<XSmartBehaviour>();
        foreach (XSmartBehaviour ctrl in ctrls)
        {
            UIMgr.instance.ShowMessage("begin test " + ctrl.GetType().Name);
            yield return StartCoroutine(ctrl.Test());
            // Restores normal time scale after each controller test, since a test may change it
            // and the next test would otherwise run at that speed.
            Time.timeScale = 1;
        }
        
        yield return StartCoroutine(GlobalManager.instance.GotoStateAsync("City"));

        // total finish
        m_testing = false;
        // Unhooks the log callback so errors after the run are no longer recorded into the result.
        Application.RegisterLogCallback(null);
        Debug.Log("total test finish, result: " + m_testError);
        UIMgr.instance.ShowMessageBox("total test finish, result: " + m_testError);
    }

    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Exception ||
            type == LogType.Error ||
            type == LogType.Assert)
        {
            // Each new error overwrites the last, so only the latest message is reported.
            m_testError = logString;
        }
    }

    // attributes
    private bool m_testing;
    public bool isTesting
    {
        get { return m_testing; }
    }
    private string m_testError;

    // Singleton
    private static TestManager s_instance;
    private void Awake()
    {
        s_instance = this;
    }
    public static TestManager instance
    {
        get { return s_instance; }
    }

    // operations
    protected override void OnStart()
    {
        base.OnStart();
    }
}
