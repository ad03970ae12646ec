/*
 * Switches to another level as a coroutine behind the "SceneLoadingUI" screen. The steps run in
 * order: show the screen, unload unused resources, load the level, set up the scene root, run the
 * progress callback, then preload and pool the resources the scene needs. After that it closes the
 * screen and runs the completion callback. Progress is split into weighted stages. m_progressBase
 * adds up the weights of the finished stages, and the progress getter adds the current stage's
 * fraction times its weight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class WaitForLoadLevel : IWaitForLoad
{
	ILoadLevelCallback m_onProgressCB;
	
	LoadCallback m_onOverCB;
	WaitForLoadAssetBundle m_bundleAsync;
	WaitForLoadAssets<UnityEngine.Object> m_preLoadAsync;
	
	/// <summary>
	/// The four stage weights are 0.001, 0.4, 0.3 and 0.3.
	/// </summary>
	float m_perLoadBundle = 0.001f;
	float m_perLoadLevel = 0.4f;
	float m_perInitScene = 0.3f;
	float m_perPreLoad = 0.3f;
	bool m_initingScene = false;
	float m_progressBase = 0;
	string m_levelName;
	AsyncOperation m_asyncLoadLevel;
	
	public WaitForLoadLevel(string level_name, ILoadLevelCallback on_progress, LoadCallback on_over)
	{
		m_levelName = level_name;
		m_onProgressCB = on_progress;
		m_onOverCB = on_over;
		m_state = STATE.UNLOADED;
	}
	
	public override IEnumerator StartLoad()
	{
		ResourceManager.SetWatchLoadTime(float.MaxValue);
		
		int oldFrameRate = Application.targetFrameRate;
		// The frame rate is raised for the whole load. It is put back before the completion
		// callback runs.
		Application.targetFrameRate = 300;
		
		m_progressBase = 0;
		GlobalManager.Assert(m_state == STATE.UNLOADED);
		m_state = STATE.LOADING;

		{
			// reset information
			JsonTree currentScene = new JsonTree();
			currentScene.SetString("scene_name", m_levelName);
			currentScene.SetBool("loaded", false);

			GlobalManager.instance.currentScene = currentScene;
		}


		// Waiting for ShowUIAsync means the loading screen is already up before any resources are
		// unloaded.
		yield return ResourceManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync("SceneLoadingUI", JsonTree.Create("load_state", this), false));

		ResourceManager.UnloadUnusedResources();

		// m_bundleAsync is never set, so the bundle stage only adds its fixed weight of 0.001.
		m_bundleAsync = null;
		m_progressBase += m_perLoadBundle;
	
		m_asyncLoadLevel = Application.LoadLevelAsync(m_levelName);
		
		// Wait for the Application.LoadLevelAsync to complete
		yield return m_asyncLoadLevel;

		// Clearing this makes the progress getter move on to the next stage's branch. The base is
		// now 0.401.
		m_asyncLoadLevel = null;
		m_progressBase += m_perLoadLevel;

		// This runs after the new level is loaded, so the scene root belongs to the new level.
		GlobalManager.sceneRoot = GlobalManager.CheckCreateGameObject("/SceneRoot");
		GlobalManager.sceneRoot.CheckAddComponent<EventController>();
		
		GlobalManager.instance.currentScene.SetBool("loaded", true);
		GridManager.instance.Reset();

		{
			if (m_onProgressCB != null)
			{
				// While this flag is set, the progress getter asks the callback for its own
				// progress. For example, 0.5 gives 0.401 + 0.15 = 0.551.
				m_initingScene = true;
				yield return ResourceManager.instance.StartCoroutine(m_onProgressCB.StartLoad("scene_load_ok", JsonTree.Empty));
				m_initingScene = false;
			}
			
		}
		m_progressBase += m_perInitScene;
		
		yield return ResourceManager.instance.StartCoroutine(__PreLoadResource());
		m_progressBase += m_perPreLoad;
		
		// m_preLoadAsync is set inside __PreLoadResource. Its asset loaders are disposed as soon
		// as the preload is done.
		m_preLoadAsync.Dispose();

		// The loading screen must still be open at this point.
		GlobalManager.Assert(UIMgr.instance.IsUIActive("SceneLoadingUI"));
		UIMgr.instance.CloseUI("SceneLoadingUI");
		
		Application.targetFrameRate = oldFrameRate;
		
		if (m_onOverCB != null)
		{
			yield return ResourceManager.instance.StartCoroutine(m_onOverCB("scene_all_ready", JsonTree.Empty));
		}
		
		// Progress reaches 1 only after the completion callback has finished.
		m_progressBase = 1.0f;
		m_state = STATE.LOADED;
	}
	
	IEnumerator __PreLoadResource()
	{
		Dictionary<string, bool> preloads = new Dictionary<string, bool>();

		// Only objects tagged "XObject" that have started give their skill effect and animation
		// resources. The dictionary keys keep each name once.
		GameObject[] xos = GameObject.FindGameObjectsWithTag("XObject");
		
		foreach (GameObject xo in xos)
		{
			if (xo.IsStarted() == false)
				continue;

			xo.GetCombatController().GetPreLoadSkillFxResource(preloads);
			xo.GetAnimationController().GetPreLoadResource(preloads);
		}

		AvatarController.GetPreLoadResource(preloads);
		HudMgr.GetPreLoadResource(preloads);
		
		ObjectBuilder.GetPreLoadResource(preloads);
		
		List<string> resList = preloads.Select(o=>o.Key).ToList();
		
		m_preLoadAsync = new WaitForLoadAssets<UnityEngine.Object>(resList);
		ResourceManager.ScheduleWaitForRequest(m_preLoadAsync);
		
		// Passes on each value the preload loader yields, until it finishes.
		foreach (object v in m_preLoadAsync)
		{
			yield return v;
		}

		for (int k = 0; k < resList.Count; k++)
		{
			// One instance of each preloaded resource is set aside in the object pool.
			ResourceObjectPool.instance.PreAllocate(resList[k], 1);
		}
	}
	
	public override float progress
	{
		get
		{
			float v = 0;
			switch (m_state)
			{
			case STATE.UNLOADED:
				v = 0;
				break;
			case STATE.LOADING:
				// The branches are checked in order, and the first active stage decides the value.
				if (m_bundleAsync != null)
				{
					v = m_progressBase + m_perLoadBundle * m_bundleAsync.progress;
				}
				else if (m_asyncLoadLevel != null)
				{
					v = m_progressBase + m_asyncLoadLevel.progress * m_perLoadLevel;
				}
				else if (m_initingScene)
				{
					v = m_progressBase + m_onProgressCB.GetLoadProgress() * m_perInitScene;
				}
				else if (m_preLoadAsync != null)
				{
					v = m_progressBase + m_preLoadAsync.progress * m_perPreLoad;
				}
				else
				{
					v = m_progressBase;
				}
				break;
			case STATE.LOADED:
				v = 1;
				break;
			}
			
			return v;
		}
	}
}
