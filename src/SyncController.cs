/*
 * Polls the server on two timers, both firing immediately on start: a quick sync every 30 seconds
 * and a slow sync every 300. Each reply's "sync" subtree is broadcast as a "quick_sync" or
 * "slow_sync" event to listeners registered through the two setters. The "first" flag stays true
 * only until the first reply of its kind arrives.
 */
using UnityEngine;

public class SyncController : XActorBehaviour
{
	const int SLOW_SYNC_INTERVAL = 300;
	const int QUICK_SYNC_INTERVAL = 30;
	bool m_firstQuickSync = true;
	bool m_firstSlowSync = true;

	protected override void OnStart()
	{
		base.OnStart();

		InvokeRepeating("SlowSync", 0, SLOW_SYNC_INTERVAL);
		InvokeRepeating("QuickSync", 0, QUICK_SYNC_INTERVAL);
	}

	public void SetSlowSyncListener(MonoBehaviour who, CsCallbackFunc cb)
	{
		gameObject.GetEventController().SetEventListener("slow_sync", who, cb);
	}

	public void SetQuickSyncListener(MonoBehaviour who, CsCallbackFunc cb)
	{
		gameObject.GetEventController().SetEventListener("quick_sync", who, cb);
	}

	void QuickSync()
	{
		// Skipped while the game is in the "editor" state; the timer keeps running, so requests
		// resume on a later tick once the state changes.
		if (GlobalManager.instance.currentState.name == "editor")
			return;

		GlobalManager.requestMgr.Request("/sync/quickSync", JsonTree.Create(
			"first", m_firstQuickSync),
			(url, req, error, res) =>
		{
			m_firstQuickSync = false;
			gameObject.GetEventController().FireEvent("quick_sync", res.GetSubJsonTree("sync"));
		}, false, false);
	}

	void SlowSync()
	{
		if (GlobalManager.instance.currentState.name == "editor")
			return;

		GlobalManager.requestMgr.Request("/sync/slowSync", JsonTree.Create(
			"first", m_firstSlowSync),
			(url, req, error, res) =>
		{
			m_firstSlowSync = false;
			gameObject.GetEventController().FireEvent("slow_sync", res.GetSubJsonTree("sync"));
		}, false, false);
	}
}
