/*
 * Shared helpers for game objects: a string id generator, DateTime helpers, a pausable clock, a
 * seedable random generator, and the XSmartBehaviour base class with two subclasses. XPauseable
 * and XSmartBehaviour keep the same clock: Pause records Time.time, Resume adds the paused span to
 * m_pauseKeepTime, and GetTime subtracts that total so paused time is skipped. XSmartBehaviour
 * wraps Unity's Start and Update so subclass hooks run inside try/catch, can drive a slower
 * SmartUpdate coroutine, and offers callbacks after a delay, on the next frame or at frame end.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


///////////////////////////////////////工具/////////////////////////////////
public class LocalUIDGenerator
{
	/// <summary>
	/// Fixed reference point; ids count whole seconds elapsed since it on the local clock.
	/// </summary>
	private static System.DateTime s_start_time;
	private static int s_second_sn;
	private static int s_last_second;
	
	static LocalUIDGenerator()
	{
		s_start_time = new System.DateTime(2014, 1, 1, 0, 0, 0);
		
		System.TimeSpan duration = new System.TimeSpan(System.DateTime.Now.Ticks - s_start_time.Ticks);
		// Seeding the last second here means a first call within the same second gets counter 1
		// rather than 0.
		s_last_second = (int)duration.TotalSeconds;
	}
	
	public static string NextUID()
	{
		System.TimeSpan duration = new System.TimeSpan(System.DateTime.Now.Ticks - s_start_time.Ticks);
		
		int elapse_sec = (int)duration.TotalSeconds;
		
		// The counter restarts on each new second and grows within it: three calls in second 5000
		// give c-5000-0, c-5000-1 and c-5000-2.
		if (elapse_sec != s_last_second)
		{
			s_second_sn = 0;
			s_last_second = elapse_sec;
		}
		else
		{
			s_second_sn++;
		}
		
		return string.Format("c-{0}-{1}", s_last_second, s_second_sn);
	}
}


public static class XDateEx
{
	public static bool IsToday(this DateTime dt)
	{
		return dt.Date == DateTime.Today;
	}
	
	public static int GetWeekDay(this DateTime dt)
	{
		// DayOfWeek numbers Sunday as 0; remapping gives Monday 1 through Sunday 7.
		int week = (int)dt.DayOfWeek;

		if (week == 0)
		{
			week = 7;
		}
		
		return week;
	}

	// 得到服务器当天的指定时间，hour:时， min:分
	public static DateTime GetSpecifiedHourTime(int hour, int min)
	{
		// Only the date part of the server time is kept; hour must be 0-23 and min 0-59 or the
		// DateTime constructor throws.
		DateTime now = GlobalManager.serverTime;		
		
		return new DateTime(now.Year, now.Month, now.Day, hour, min, 0);
	}
	public static int GetHoursBetween(this DateTime d1, DateTime d2)
	{
		// The absolute value makes argument order irrelevant, and the span is rounded to the
		// nearest whole hour, so 90 minutes apart gives 1.5, rounded to 2.
		return Mathf.Abs(Mathf.RoundToInt((float)(d2-d1).TotalHours));
	}

	
	public static int GetMinutesBetween(DateTime d1, DateTime d2)
	{
		return Mathf.Abs(Mathf.RoundToInt((float)(d2-d1).TotalMinutes));
	}
	
	public static int GetDaysBetween(DateTime d1, DateTime d2)
	{
		return Mathf.Abs(Mathf.RoundToInt((float)(d2-d1).TotalDays));
	}
	
	public static int GetSecondsBetween(this DateTime d1, DateTime d2)
	{
		return Mathf.Abs(Mathf.RoundToInt((float)(d2-d1).TotalSeconds));
	}
}

///////////
public class XPauseable
{
	protected float m_lastPauseTime;
	protected float m_pauseKeepTime;
	
	private bool m_paused;
	
	/// <summary>
	/// Time.time minus all paused spans; AddSeconds lowers that offset so this clock can run ahead.
	/// </summary>
	protected float GetTime() { return Time.time - m_pauseKeepTime; }
	
	public void Init()
	{
		m_lastPauseTime = 0.0f;
		m_pauseKeepTime = 0.0f;
		m_paused = false;
	}
	
	public virtual void Pause()
	{
        if (m_paused)
            return;
            
        m_lastPauseTime = Time.time;
        m_paused = true;
	}
	
	public virtual void Resume()
	{          
		if (m_paused == false)
            return;
            
        // Requires that Pause stored a positive Time.time.
        GlobalManager.Assert(m_lastPauseTime > 0);
        m_pauseKeepTime += Time.time - m_lastPauseTime;
        
        m_paused = false;
	}
	
	public virtual bool IsPause()
	{
		return m_paused;
	}
	
	public virtual void AddSeconds(float sec)
	{
		// Subtracting from the accumulated pause moves GetTime forward by sec; a negative sec acts
		// like extra paused time.
		m_pauseKeepTime += (-sec);		
	}	
	
	public void ClearToNormalTime()
	{
		m_pauseKeepTime = 0;
	}
	
	public float GetTimeDelay()
	{
		// Net shift of GetTime relative to Time.time: 5 after AddSeconds(5) with no pauses,
		// negative after pauses alone.
		return -m_pauseKeepTime;
	}
};

// fucking U3d rand order!!! so make one!!
public class XRandom
{
	/// <summary>
	/// Two 16-bit multiply-with-carry states; each step multiplies the low 16 bits by a constant
	/// and adds the high 16 bits as carry.
	/// </summary>
	private uint m_seed1;
	private uint m_seed2;
	
	public float value
	{
		get
		{
			m_seed1 = ( 36969 * (m_seed1 & 65535) + (m_seed1 >> 16));
			m_seed2 = ( 18000 * (m_seed2 & 65535) + (m_seed2 >> 16));
			
			// Unsigned arithmetic wraps, so the combined value spans the full 32-bit range.
			uint rand = (m_seed1 << 16) + m_seed2;
			
			// Adding 1 keeps a zero draw from mapping to 0, then the 32-bit value is scaled to
			// roughly the 0..1 range.
			return (float)((rand + 1.0) * 2.328306435454494e-10 );
		}
	}
	
	public uint InitSeed()
	{
		// Only the low 32 bits of the tick count survive the cast; returning the seed lets a
		// caller replay the same sequence through SetSeed.
		uint seed = (uint)DateTime.Now.Ticks;
		SetSeed(seed);
		
		return seed;
	}
	
	public void SetSeed(uint _seed)
	{
		// The offsets keep both states non-zero; a zero state stays zero since both terms of the
		// step vanish, so an XRandom made with new and never seeded returns the same value every
		// time.
		m_seed1 = ((_seed >> 16) + 7759);
		m_seed2 = ((_seed & 65535) + 9283);
	}
	
	public static XRandom NewXRandom()
	{
		XRandom r = new XRandom();
		r.SetSeed((uint)DateTime.Now.Ticks);
		return r;
	}

	public float Range(float a, float b)
	{
		return a + (b - a) * value;
	}

	public int GetRangedInt(int a, int b)
	{
		// Rounding gives the end points half the weight of inner values: Range(0, 2) yields 0
		// below 0.5, 1 up to 1.5 and 2 above.
		return Mathf.RoundToInt(Range(a, b));
	}
}

///////////////////////////////////////
public class XSmartBehaviour : MonoBehaviour
{
	/// <summary>
	/// Clock that skips paused spans, the same scheme as XPauseable.
	/// </summary>
	protected float GetTime() { return Time.time - m_pauseKeepTime; }

	//	smart time
	enum COROUTINE_STATE
	{
		IDLE = 0,
		RUNNING = 1,
		STOPPED = 2,
		DISABLED = 3,
	}
	
	/// <summary>
	/// Lets OnEnable restart only a coroutine that OnDisable stopped, not one stopped through
	/// StopSmartUpdate.
	/// </summary>
	COROUTINE_STATE	m_coroutine_state; 
	
	protected bool		m_paused;
	protected float		m_lastPauseTime;
	protected float		m_pauseKeepTime;
	
	bool m_useSmartUpdate;
	/// <summary>
	/// Set on the first Update, not in Start, so isStarted stays false until a frame has run.
	/// </summary>
	protected bool m_startMethodCalled;
	
	bool m_isInitTime;

	/// <summary>
	/// Seconds between SmartUpdate calls; read on each loop, so a change applies from the next
	/// wait.
	/// </summary>
	protected float m_waitInterval = 0.1f;

	// Use this for initialization
	public void Start()
	{
		try
		{
			// TimeInit runs before OnStart and does nothing if it already ran unforced, so pause
			// state set earlier survives.
			TimeInit();
			OnStart();
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}
	
	protected virtual void OnStart() { }

	public bool isStarted { get { return m_startMethodCalled; } }
		
	protected void StartSmartUpdate()
	{
		m_useSmartUpdate = true;
		m_coroutine_state = COROUTINE_STATE.RUNNING;
		
		// Started by name so StopCoroutine can stop it by the same name.
		StartCoroutine("__SmartUpdate");
	}
	
	protected void StopSmartUpdate()
	{
		if (m_useSmartUpdate && m_coroutine_state == COROUTINE_STATE.RUNNING)
		{
			m_coroutine_state = COROUTINE_STATE.STOPPED;
			StopCoroutine("__SmartUpdate");
		}
	}
	
	IEnumerator __SmartUpdate()
	{
		while (true)
		{
			try
			{
				if (!m_paused)
				{	
					SmartUpdate();
				}
			}
			catch (Exception e)
			{
				// Disabling fires OnDisable, which stops this coroutine and marks it DISABLED, so
				// enabling the component again restarts it.
				enabled = false;
				GlobalManager.LogException(e);
			}
			
			// WaitForSeconds follows game time, so Pause does not stretch the interval; it only
			// skips SmartUpdate calls.
			yield return new WaitForSeconds(m_waitInterval);
		}
	}
	
	protected virtual void SmartUpdate() { }

	void Update()
	{
		try
		{
			if (!m_startMethodCalled)
			{
				m_startMethodCalled = true;
			}
			
			if (!m_paused)
			{
				OnFrameUpdate();
			}
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
			// One exception in OnFrameUpdate disables the component until something enables it
			// again.
			enabled = false;
		}
	}
	
	protected virtual void OnFrameUpdate() { }
	
	protected void OnEnable()
	{
		if (m_useSmartUpdate && m_coroutine_state == COROUTINE_STATE.DISABLED)
		{
			StartSmartUpdate();
		}
	}
	
	protected void OnDisable()
	{
		if (m_useSmartUpdate && m_coroutine_state == COROUTINE_STATE.RUNNING)
		{
			StopSmartUpdate();
			// Replaces the STOPPED set by StopSmartUpdate with DISABLED so OnEnable knows to
			// restart.
			m_coroutine_state = COROUTINE_STATE.DISABLED;
		}
	}
	
	public virtual void TimeInit()
	{
		TimeInit(false);
	}
	
	/// <summary>
	/// Resets the pause clock only on the first call unless isForce is set.
	/// </summary>
	public virtual void TimeInit(bool isForce)
	{	
		if (m_isInitTime && !isForce)
			return;
		
		m_paused = false;
        m_pauseKeepTime = 0.0f;
        m_lastPauseTime = 0.0f;
        
        m_isInitTime = true;
	}
	
	public virtual void Pause()
	{
        if (m_paused)
            return;
            
        m_lastPauseTime = Time.time;
        // Pausing while Time.time is 0 trips this assert, since Resume relies on a positive pause
        // time.
        GlobalManager.Assert(m_lastPauseTime > 0);
        
        m_paused = true;
	}
	
	public virtual void Resume()
	{
		if (m_paused == false)
            return;
            
        GlobalManager.Assert(m_lastPauseTime > 0);
        m_pauseKeepTime += Time.time - m_lastPauseTime;
        
        m_paused = false;
	}

	public bool IsPaused()
	{
		return m_paused;
	}
	
	protected void DelayCall(float delay, CsCallbackFunc f)
	{
		StartCoroutine(__CallDelayCoroutine(delay, f));
	}
	
	IEnumerator __CallDelayCoroutine(float delay, CsCallbackFunc f)
	{
		// This delay ignores Pause, so the callback still fires while the behaviour is paused.
		yield return new WaitForSeconds(delay);

		try
		{
			f(XEvent.Empty);
		}
		catch(Exception e)
		{
			GlobalManager.LogException(e);
		}
	}
	
	public void NextFrame(CsCallbackFunc f)
	{
		StartCoroutine(__CallNextFrameCoroutine(f));
	}
	
	public void CallOnTheFrameEnd(CsCallbackFunc f)
	{
		StartCoroutine(__CallOnTheFrameEndCoroutine(f));
	}
	
	IEnumerator __CallNextFrameCoroutine(CsCallbackFunc f)
	{
		// Waits until the frame count changes, then for the end of that next frame, so f runs
		// after the following frame has rendered.
		int frameNo = Time.frameCount;
		
		while (true)
		{
			int cur_frame = Time.frameCount;
		
			if (cur_frame == frameNo)
			{
				yield return 0;
			}
			else
			{
				yield return new WaitForEndOfFrame();
	
				f(XEvent.Empty);
				
				yield break;
			}	
		}
	}
	
	IEnumerator __CallOnTheFrameEndCoroutine(CsCallbackFunc f)
	{
		// Runs f once all rendering of the current frame is done.
		yield return new WaitForEndOfFrame();
		f(XEvent.Empty);
	}
	
	public virtual IEnumerator Test() { yield break; }
	
///////////////////////////////////////////
	protected static void Assert(bool cond, string desc)
	{
		GlobalManager.Assert(cond, desc);
	}
	
	protected static void Assert(bool cond)
	{
		GlobalManager.Assert(cond);
	}
///////////////////////////////////////////
}

// 用于单mesh的类
public class XActorBehaviour : XSmartBehaviour
{

    protected override void OnStart() { }
}

public class XObjectBehaviour : XSmartBehaviour
{
	/// <summary>
	/// Hides the base Start: TimeInit is not called here, and a failing OnStart destroys the whole
	/// GameObject rather than only being logged.
	/// </summary>
	public new void Start()
	{
		try
		{
			OnStart();
		}
		catch (Exception e)
		{
            GlobalManager.LogException(e);
            UnityEngine.Object.Destroy(gameObject);
		}
	}
	
	protected override void OnStart() { }
}
