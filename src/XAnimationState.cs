/*
 * Acts as one state-machine state per animation clip. Start plays or cross-fades the clip, loads
 * the optional sound named in cfg, plays it and records the start time. On each frame update, the
 * elapsed time divided by the clip length is compared with the pending FrameEvents. Those already
 * reached are called, removed and returned to a shared pool. Pause and Resume disable or enable
 * the clip and pause or replay the sound.
 */
using System.Collections.Generic;
using UnityEngine;

public class XAnimationState : IState {
	protected Animation m_animation;
	protected AnimationController m_animController;
	protected AnimationState m_animState;
	protected float m_startTime;
	private AudioClip m_audioClip;
	private AudioSource m_audio;

	protected List<FrameEvent> m_eventTable = new List<FrameEvent>();

	/// <summary>
	/// Static, so every state of every controller draws events from the same pool.
	/// </summary>
	private static SimplePool<FrameEvent> s_fePool = new SimplePool<FrameEvent>();
	
	public XAnimationState(string name, AnimationController animCtrl)
	{
		this.name = name;
		m_animation = animCtrl.animation;
		m_animController = animCtrl;
		m_audio = animCtrl.GetComponent<AudioSource>();
		m_animState = m_animation[name];
		m_startTime = 0f;
		
		if (m_animState != null) {
			// Run, Idle and Stun loop, Death holds its last frame, and every other clip plays
			// once.
			switch (name) {
				case "Run":
				case "Idle":
				case "Stun": {
					m_animState.wrapMode = WrapMode.Loop;
				}
				break;
				case "Death": {
					m_animState.wrapMode = WrapMode.ClampForever;
				}
				break;
				default: {
					m_animState.wrapMode = WrapMode.Once;
				}
				break;
			}
		}
	}

	public float normalizedTime {
		get {
			return m_animState.normalizedTime;
		}
	}

	public override void Start(JsonTree cfg)
	{
		base.Start(cfg);
		
		// These clips snap in with Play and restart without blending; all others cross-fade from
		// the current pose.
		if (name == "Damage" || name == "Idle2Stun" || name == "Attack1" || name == "Win") {
			m_animation.Play(name);
		}
		else {
			m_animation.CrossFade(name);
		}

			string sound = cfg.GetString("sound");
			if (!string.IsNullOrEmpty(sound)) {
				m_audioClip = GlobalManager.instance.LoadAudioClip(sound);
			}
			
			PlaySound();

		m_startTime = GetTime();
	}

	private void PlaySound()
	{
		if (m_audioClip!=null && m_audio!=null) {
			m_audio.clip = m_audioClip;
			// The sound loops only when the clip loops.
			m_audio.loop = IsLoop();
			m_audio.Play();
		}
	}

	private void StopSound()
	{
		if (m_audioClip != null && m_audio != null) {
			m_audio.clip = null;
			m_audio.Stop();
		}
	}

	private void PauseSound()
	{
		if (m_audioClip != null && m_audio != null) {
			m_audio.Pause();
		}
	}

	public bool IsLoop()
	{
		return m_animState.wrapMode == WrapMode.Loop;
	}

	public override void End()
	{
		base.End();
		// Only looping sounds are stopped here; one-shot sounds finish on their own.
		if (IsLoop()) {
			StopSound();
		}
		// Events that have not fired yet are dropped when the state ends.
		m_eventTable.Clear();
	}

	public override void Pause()
	{
		base.Pause();
		m_animation[name].enabled = false;
		PauseSound();
	}

	public override void Resume()
	{
		base.Resume();
		m_animation[name].enabled = true;
		PlaySound();
	}

	public bool IsEnable()
	{
		return m_animation[name].enabled;
	}

	float GetNormalizationTime()
	{
		// At 0.5 seconds into a 2-second clip this gives 0.25, which FrameEvent compares against
		// its set time.
		float seconds = GetTime() - m_startTime;
		return seconds / m_animState.length;
	}
	
	public override void OnFrameUpdate()
	{
		base.OnFrameUpdate();

		var events = m_eventTable;
		bool removeEvents = false;
		float t = GetNormalizationTime();
		// The first pass fires every event that is due, and the second pass removes them.
		for (int i=0; i < events.Count; i++) {
			var e = events[i];
			if (e.IsInRange(t)) {
				e.OnCall(XEvent.Empty);
				e.triggered = true;
				removeEvents = true;
			}
		}

		if (removeEvents) {
			// Runs backwards so that RemoveAt does not shift entries that have not been checked
			// yet.
			for (int i=events.Count - 1; i>=0; i--) {
				var e = events[i];
				if (e.triggered) {
					events.RemoveAt(i);
					s_fePool.Free(e);
				}
			}
		}
	}

	public bool AddAnimationEvent(float time, CsCallbackFunc csFunc)
	{
		m_eventTable.Add(s_fePool.Allocate().Init(time, csFunc));
		return true;
	}

	public void ClearAnimationEvent()
	{
		m_eventTable.Clear();
	}
}
