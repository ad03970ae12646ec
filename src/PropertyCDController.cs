/*
 * Tracks the property cooldown entries stored under property_cd in the object's props and asks the
 * server for a refresh when one falls due. CheckSync runs immediately and then every two seconds.
 * It requests a sync when the controller is not yet initialized, when a full_state entry's
 * property has dropped below max_value, or when a timed entry's restore_time plus cd has passed.
 * While a request is in flight, the SYNCING state blocks new ones for up to SYNC_INTERVAL seconds.
 * The reply sets the clock offset used by serverTime and fires property_cd.refresh.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PropertyCDController : XActorBehaviour {
	private STATE m_state;
	private float m_lastSyncTime;
	private float m_timeDelta;
	private bool m_init;
	private float SYNC_INTERVAL = 30.0f;
	
	enum STATE {
		IDLE,
		SYNCING,
	}

	protected override void OnStart ()
	{
        m_init = false;
		base.OnStart ();
		InvokeRepeating ("CheckSync", 0.0f, 2.0f);
	}

    public DateTime serverTime {
        get {
            // The local clock plus the offset from the last SyncServerTime; the offset is 0 until
            // a sync arrives.
            return System.DateTime.Now.AddMilliseconds(m_timeDelta);
        }
    }

    public int GetRemainingSeconds(string property) {
        JsonTree jSkillcdList = gameObject.GetPropController().GetSubJsonTree ("property_cd");
		if (jSkillcdList == null)
			return 0;

        JsonTree jSkillCdProp = jSkillcdList.GetSubJsonTree(property);
        if (jSkillCdProp == null) {
            return 0;
        }

        // Example: restore_time T with cd 60 gives an expiry of T+60s, so at server time T+15s the
        // result is 45.
        DateTime expireTime = jSkillCdProp.GetTime("restore_time").AddSeconds(jSkillCdProp.GetInt("cd"));
        // A property already at max_value counts as no wait, even if the timer has not run out.
        if (expireTime < serverTime || gameObject.GetPropController().GetInt(jSkillCdProp.GetString("property")) == jSkillCdProp.GetInt("max_value")) {
            return 0;
        }

        return Mathf.RoundToInt((float)(expireTime - serverTime).TotalSeconds);
    }

	private void CheckSync() {
        // No syncing happens while the game is in its Login state.
        if (GlobalManager.instance.currentState.name == "Login") {
            return;
        }

        PropController pc = gameObject.GetPropController();
		JsonTree jSkillcdList = gameObject.GetPropController().GetSubJsonTree ("property_cd");
		if (jSkillcdList == null)
			return;

		bool need_sync = false;

		float cur_time = Time.realtimeSinceStartup;

        string reason = string.Empty;
		if (m_state == STATE.SYNCING) {
			// If the reply has not come back within SYNC_INTERVAL, the SYNCING state is dropped so
			// a new request can go out.
			if (cur_time - m_lastSyncTime > SYNC_INTERVAL) {
				m_state = STATE.IDLE;
			}
			else {
				return;
			}
		}

		foreach (KeyValuePair<string, System.Object> pair in jSkillcdList) {
			JsonTree jSkillCdProp = pair.Value as JsonTree;
			{
				if (jSkillCdProp.GetBool("full_state")) {
					if (pc.GetInt(jSkillCdProp.GetString("property")) < jSkillCdProp.GetInt("max_value")) {
						need_sync = true;
                        reason = jSkillCdProp.GetString("property");
						break;
					}
				}
				else {
					DateTime restore_time = jSkillCdProp.GetTime("restore_time").AddSeconds(jSkillCdProp.GetInt("cd")); 
					if (serverTime > restore_time) {
						need_sync = true;
                        reason = jSkillCdProp.GetString("property") + " timing";
						break;
					}
				}
			}
		}

		if (need_sync || !m_init) {
            // Zero means no sync has been sent yet, so the first request skips the too-soon check.
            if (m_lastSyncTime != 0)
            {
                float d = cur_time - m_lastSyncTime;
                if (d < 5.0f) // 两次同步相隔不到 5 秒
                {
                    Debug.LogError("sync <5 " + reason);
                }
            }


			m_lastSyncTime = cur_time;

			m_state = STATE.SYNCING;
			GlobalManager.requestMgr.Request ("property_cd/sync", new JsonTree (), (string url, JsonTree req, string error, JsonTree res) => {
				// Clears SYNCING and marks the controller as initialized, so later checks sync
				// only when an entry calls for it.
				m_state = STATE.IDLE;
                m_init = true;
				DateTime server_time = res.GetTime("server_time");

                SyncServerTime(server_time);

                if (gameObject == null)
                {
                    return;
                }

				gameObject.GetEventController().FireEvent("property_cd.refresh", JsonTree.Empty);
			}, false, false);
		}
	}

    public void SyncServerTime(DateTime serverTime)
    {
        // Example: a server clock 2 seconds ahead of the local clock gives +2000 ms, which
        // serverTime adds back.
        m_timeDelta = (float)(serverTime - System.DateTime.Now).TotalMilliseconds;
    }
}
