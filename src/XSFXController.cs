/*
 * Plays a configured SFX. It starts the SFX's animation through AnimationController and, at each
 * TimePoint's normalized time, builds a JsonTree of the fx id, the objects and the positions for
 * ObjectBuilder. A final event at 1.0 returns to Idle. Only the first configured SFX is reachable,
 * through the Play context menu.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TimePoint {
	public float time;
	public string fx_id;
	
	public ATTACH_POINT src_bone;
	public Vector3 src_pos;
	
	public Vector3 target_pos;
}

[System.Serializable]
public class SFX
{
	// for editor only
	public string name;
	public string anim_name;
	// take first animation name in SFX as primary name
	public List<TimePoint> tps = new List<TimePoint>();
}

public class XSFXController : XSmartBehaviour 
{
	Animation m_animation;
	
	[SerializeField] List<SFX> m_sfxs = new List<SFX>();

	void Start() {
		m_animation = GetComponentInChildren<Animation>();
	}

	[ContextMenu("Play 1")]
	public void Play()
	{
		if (m_sfxs.Count > 0) {
			__PlaySFX(gameObject, m_sfxs[0], gameObject);
		}
	}

	public void PlaySFX(string name)
	{
		
	}
	
	private void __PlaySFX(GameObject sender, SFX sfx, GameObject target)
	{
		AnimationController animCtrl = GetComponentInChildren<AnimationController>();
		// The events must be added after Play, because AddAnimationEvent attaches them to whatever
		// state is current.
		animCtrl.Play(sfx.anim_name);
		
		foreach (TimePoint tp in sfx.tps) {
			animCtrl.AddAnimationEvent(tp.time, delegate(XEvent ev) {
				JsonTree it = JsonTree.Create();
				it.SetString("fx_id", tp.fx_id);
				it.SetObject("sender", sender);
				it.SetObject("target_object", target);
				it.SetObject("src_object", gameObject);
				it.SetObject("src_bone", tp.src_bone);
				it.SetObject("src_pos", tp.src_pos);
				// The target position is read when the event fires, not when it is scheduled.
				it.SetObject("tgt_pos", target.GetPosition());
				it.SetObject("targets", null);
				ObjectBuilder.CreateFxEffect(it);
			}
			);
		}
		
		animCtrl.AddAnimationEvent(1.0f, delegate(XEvent ev) {
			animCtrl.Play("Idle");
		});
	}
}
