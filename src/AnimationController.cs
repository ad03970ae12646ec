/*
 * Wraps the child Animation in a state machine that holds one XAnimationState per clip and starts
 * in Idle. SmartUpdate and OnFrameUpdate pass on to that machine, so timed events added through
 * AddAnimationEvent fire during the current state's frame updates. A CombatFreezeController
 * listener pauses or resumes the current clip when the BehaviorController allows it. The class
 * also finds, caches and creates the named attach points. OnStart must run before Play or
 * InitAttachPoints, because it fills the state machine and the property controller.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Object/AnimationController")]
public class AnimationController : XObjectBehaviour {
	public const string ATTACH_HIT_POINT_NAME = "Attach_HitPoint";
	public const string ATTACH_TOP_NAME = "Attach_Top";
	public const string ATTACH_BOTTOM_NAME = "Attach_Bottom";
	public const string ATTACH_CENTER_NAME = "Attach_Center";
	public Animation animation;

	private EventController m_eventCtrl;
	private PropController m_propCtrl;
	private BehaviorController m_behaviorCtrl;
	/// <summary>
	/// Maps an attach name to its object and may hold null after a failed lookup, which
	/// CheckFindAttach then retries.
	/// </summary>
	private Dictionary<string, GameObject> m_attachs = new Dictionary<string, GameObject>();
	private FSM<XAnimationState> m_fsm = new FSM<XAnimationState>();

	public GameObject attach_hitpoint {
		get {
			return CheckFindAttach(ATTACH_HIT_POINT_NAME);
		}
	}
	
	public GameObject attach_top {
		get {
			return CheckFindAttach(ATTACH_TOP_NAME);
		}
	}
	
	public GameObject attach_bottom {
		get {
			return CheckFindAttach(ATTACH_BOTTOM_NAME);
		}
	}

	protected override void OnStart()
	{
		// Any exception is logged and swallowed, so every step after the failing one is skipped.
		try {
			base.OnStart();
			animation = GetComponentInChildren<Animation>();
			animation.cullingType = AnimationCullingType.BasedOnRenderers;
			// Every clip gets a state; XAnimationState's constructor then reassigns wrap modes by
			// clip name, so the clip's own mode does not matter here.
			foreach (AnimationState ast in animation) {
				if (ast.wrapMode != WrapMode.Loop) {
					m_fsm.AddState(new XAnimationState(ast.name, this));
				}
				else {
					m_fsm.AddState(new XAnimationState(ast.name, this));
				}
			}

			m_fsm.SetDefaultState("Idle");
			m_fsm.GotoState("Idle");

			m_propCtrl = gameObject.CheckAddComponent<PropController>();
			m_eventCtrl = gameObject.CheckAddComponent<EventController>();
			m_behaviorCtrl = gameObject.CheckAddComponent<BehaviorController>();
			// On each freeze event, the listener checks again whether this object should be frozen
			// and acts only if pausing is currently allowed.
			CombatFreezeController.instance.SetListener (this, delegate(XEvent e) {
				if (CombatFreezeController.IsShouldBeFreeze(gameObject, null))
				{
					if (m_behaviorCtrl.IsCanPauseAnimation())
						PauseCurrentAnimation();
				}
				else
				{
					if (m_behaviorCtrl.IsCanPauseAnimation())
						ResumeCurrentAnimation();
				}
			});

			InitAttachPoints();
			StartSmartUpdate();
		}
		catch (System.Exception ex) { GlobalManager.LogException(ex); }
	}

	protected override void SmartUpdate()
	{
		base.SmartUpdate();
		m_fsm.Update();
	}

	protected override void OnFrameUpdate()
	{
		m_fsm.OnFrameUpdate();
	}

	public void Play(string name, bool restart, JsonTree cfg)
	{
		// If the switch succeeds while the controller is paused, the new clip is paused at once,
		// so a freeze lasts across state changes.
		if (m_fsm.GotoState(name, restart, false, cfg)) {
			if (IsPaused()) {
				PauseCurrentAnimation();
			}
		}
	}

	public void Play(string name)
	{
		Play(name, null);
	}

	public void Play(string name, JsonTree cfg)
	{
		Play(name, false, cfg);
	}

	public bool IsPlaying(string name)
	{
		return m_fsm.IsCurrentState(name);
	}

	public bool IsCurrentStateEnable()
	{
		return m_fsm.current != null && m_fsm.current.IsEnable();
	}

	public void PauseCurrentAnimation()
	{
		Pause();
		m_fsm.PauseCurrentState();
	}

	public void ResumeCurrentAnimation()
	{
		Resume();
		m_fsm.ResumeCurrentState();
	}

	/// <summary>
	/// The time is in the current state's normalized units, where 1.0 means one clip length. The
	/// method returns true even when there is no state and the event is dropped.
	/// </summary>
	public bool AddAnimationEvent(float time, CsCallbackFunc csfunc)
	{
		if (m_fsm.current != null) {
			m_fsm.current.AddAnimationEvent(time, csfunc);
		}
		return true;
	}

	public float GetNormalizedTime()
	{
		if (m_fsm.current != null) {
			return m_fsm.current.normalizedTime;
		}
		return 0f;
	}

	public void ClearAnimationEvent()
	{
		if (m_fsm.current != null) {
			m_fsm.current.ClearAnimationEvent();
		}
	}

	/// <summary>
	/// Returns 0 for a clip name the Animation does not contain.
	/// </summary>
	public float GetAnimationLength(string name)
	{
		if (animation[name] != null) {
			return animation[name].length;
		}
		return 0;
	}

	public bool IsLoopAnimation(string name)
	{
		return animation[name].wrapMode == WrapMode.Loop;
	}

	public bool HaveState(string name)
	{
		return m_fsm.HaveState(name);
	}

	public void GetPreLoadResource(Dictionary<string, bool> preloads) {
		
	}

	/// <summary>
	/// Uses the enum member's name as the object name, so lookup succeeds only if a child carries
	/// exactly that name.
	/// </summary>
	public GameObject CheckFindAttach(ATTACH_POINT ap)
	{
		return CheckFindAttach(Enum.GetName(typeof(ATTACH_POINT), ap));
	}
	
	public GameObject CheckFindAttach(string name)
	{
		GameObject attach;
		// A null cached entry, from a failed lookup or a destroyed object, falls through to a
		// fresh recursive search.
		if (m_attachs.TryGetValue(name, out attach) && attach != null) {
			return attach;
		}
		
		attach = gameObject.FindSubObjectRecursive(name);
		if (attach == null) {
			Debug.LogError("fail to find attach " + name);
		}
		// Caches even a null result, which the check above treats as a miss on the next call.
		m_attachs[name] = attach;
		return attach;
	}
	
	public void ClearAttachCache()
	{
		m_attachs.Clear();
	}
	
	public void InitAttachPoints()
	{
		// Scale 2 gives a height of 3.6. Top then sits 3.6 above the root, the hit point 2.4 above
		// it and the center 1.8 above it, while the bottom is always 0.1 above the root.
		float height = 1.8f * m_propCtrl.GetFloat("scale", 1.0f);
		
		if (gameObject.FindSubObjectRecursive(ATTACH_TOP_NAME) == null) {
			GameObject top = GlobalManager.CreateEmptyObject(gameObject, ATTACH_TOP_NAME);
			
			Vector3 pos = gameObject.transform.position;
			pos.y += height;
			top.SetPosition(pos);
		}
		
		if (gameObject.FindSubObjectRecursive(ATTACH_HIT_POINT_NAME) == null) {
			GameObject hitPoint = GlobalManager.CreateEmptyObject(gameObject, ATTACH_HIT_POINT_NAME);
			
			Vector3 pos = gameObject.transform.position;
			pos.y += height * 2.0f / 3.0f;
			hitPoint.SetPosition(pos);
		}
		
		// 脚下
		if (gameObject.FindSubObjectRecursive(ATTACH_BOTTOM_NAME) == null) {
			GameObject bottom = GlobalManager.CreateEmptyObject(gameObject, ATTACH_BOTTOM_NAME);
			Vector3 pos = gameObject.transform.position;
			pos.y = pos.y + 0.1f;
			bottom.SetPosition(pos);
		}
		
		if (gameObject.FindSubObjectRecursive(ATTACH_CENTER_NAME) == null) {
			GameObject center = GlobalManager.CreateEmptyObject(gameObject, ATTACH_CENTER_NAME);
			Vector3 pos = gameObject.transform.position;
			pos.y = pos.y + height / 2.0f;
			center.SetPosition(pos);
		}
	}

	/// <summary>
	/// The test coroutines drive Animation directly and bypass the state machine, so state sounds
	/// and timed events do not run.
	/// </summary>
	[ContextMenu("Test Stun")]
	void TestStun()
	{
		StartCoroutine(__TestStun());
	}

	IEnumerator __TestStun()
	{
		animation.Play("Idle");
		yield return new WaitForSeconds(2);
		animation.CrossFade("Attack1");
		yield return new WaitForSeconds(animation["Attack1"].length);
		animation.Play("Idle");
	}

	[ContextMenu("Test Animations")]
	void TestAnimations()
	{
		StartCoroutine(__TestAnimations());
	}

	IEnumerator __TestAnimations()
	{
		// Cross-fades into each clip in turn and waits for its full length, then returns to Idle.
		foreach (AnimationState animState in animation) {
			animation.CrossFade(animState.name);
			yield return new WaitForSeconds(animState.length);
		}
		animation.CrossFade("Idle");
	}
}
