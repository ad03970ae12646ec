/*
 * Two MonoBehaviour timers that run queued callbacks from Update once Time.time passes each mark.
 * DynamicTimeSequence stores absolute times, accepts new marks at any point and drops each mark as
 * it fires. TimeSequence stores delays counted from the moment Begin is called, fires them in
 * ascending delay order and keeps them flagged as triggered until all have run. Both depend on
 * Unity calling Update, push their schedule forward by the paused span when Resume runs, and empty
 * themselves in OnDisable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DynamicTimeSequence : MonoBehaviour
{
	/// <summary>
	/// A scheduled entry; time is an absolute Time.time value, not a delay.
	/// </summary>
	public class TimeMark
	{
		public System.Object userdata;
		public float time;
		public bool triggered;
		public DynamicTimeSequenceCallBack cb;
	}

	List<TimeMark> m_sequence = new List<TimeMark>();
	
	private float m_pauseKeepTime;
	private float m_pauseTime;
	private bool  m_pause = false;
	
	private void OnDisable()
	{
		Clear();
	}

	public void AddTimedAction(float time, System.Object userdata, DynamicTimeSequenceCallBack cb)
	{
		TimeMark mark = new TimeMark();

		mark.userdata = userdata;
		mark.time = time;
		mark.triggered = false;
		mark.cb = cb;

		m_sequence.Add(mark);
	}

	public void Update()
	{
		if (m_pause) return;

		float curTime = Time.time;
		// Walks backwards so RemoveAt does not shift entries not yet visited; every due mark fires
		// in the same frame, latest-added first, and marks added by a callback land past index i
		// and wait for a later frame.
		for (int i=m_sequence.Count-1; i>=0; --i)
		{
			TimeMark mark = m_sequence[i];

			// Strict comparison, so a mark set to the current Time.time fires on a later frame.
			if (curTime > mark.time)
			{
				m_sequence.RemoveAt(i);

				if (mark.cb != null)
				{
					mark.cb(mark.userdata);
				}
			}
		}
	}

	public void Clear()
	{
		m_sequence.Clear();

		m_pause = false;
		m_pauseKeepTime = 0;
	}

	public int count
	{
		get
		{
			return m_sequence.Count;
		}
	}

	/// <summary>
	/// An out-of-range index returns null instead of throwing.
	/// </summary>
	public TimeMark this[int index]
	{
		get
		{
			if (index < 0 || index >= count) return null;
			return m_sequence[index];
		}
	}

	public void Pause()
	{
		m_pause = true;
		m_pauseTime = Time.time;
	}

	public void Resume()
	{
		m_pause = false;
		// Shifts every pending mark by the span since the last Pause: paused at 10 and resumed at
		// 14, a mark at 12 moves to 16.
		m_pauseKeepTime = Time.time - m_pauseTime;
		
		for (int i=m_sequence.Count-1; i>=0; --i)
		{
			TimeMark mark = m_sequence[i];
			mark.time += m_pauseKeepTime;
		}
	}
}

public class TimeSequence : MonoBehaviour
{
	private class TimeMark
	{
		public System.Object userdata;
		public float delay;
		public bool triggered;
		public TimeSequenceCallBack cb;
	}

	List<TimeMark> m_sequence = new List<TimeMark>();

	private float m_startTime;
	private float m_pauseTime;

	private STATE m_state = STATE.IDLE;

	private enum STATE 
	{
		IDLE,
		RUN,
		PAUSE,
		OVER,
	}


	private void OnDisable()
	{
		Clear();
	}

	public void AddDelayedAction(float delay, System.Object userdata, TimeSequenceCallBack cb)
	{
		TimeMark mark = new TimeMark();

		mark.userdata = userdata;
		mark.delay = delay;
		mark.triggered = false;
		mark.cb = cb;

		m_sequence.Add(mark);
	}

	public void Begin()
	{
		m_state = STATE.RUN;

		m_startTime = Time.time;
		
		// Sorting by delay lets Update stop at the first mark that is not due, so Begin has to
		// follow the AddDelayedAction calls.
		m_sequence.Sort(
			(TimeMark o1, TimeMark o2) => {
				return o1.delay.CompareTo(o2.delay);
			});
	}

	public void Update()
	{
		if (m_state != STATE.RUN) return;

		float curTime = Time.time;
		// Set whenever an untriggered mark exists in this pass, including one that fires now, so
		// the state becomes OVER only on the pass after the last callback. Example: delays 1 and 3
		// begun at 10 fire on the first frames after 11 and 13, and OVER follows a frame later.
		bool bMoreSequence = false;

		for (int i=0; i<m_sequence.Count; ++i)
		{
			TimeMark mark = m_sequence[i];

			if (!mark.triggered)
			{
				bMoreSequence = true;

				if (curTime > mark.delay + m_startTime)
				{
					mark.triggered = true;
				
					if (mark.cb != null)
					{
						// The callback receives the mark's position in the sorted list, not its
						// insertion order.
						mark.cb(mark.userdata, i);
					}
				}
				else
				{
					// Later marks have equal or larger delays, so none of them can be due yet.
					break;
				}
			}
		}

		if (!bMoreSequence)
		{
			m_state = STATE.OVER;
		}
	}

	public void Clear()
	{
		m_sequence.Clear();
		m_state = STATE.IDLE;
	}

	public void Pause()
	{
		if (m_state == STATE.RUN)
		{
			m_pauseTime = Time.time;
			m_state = STATE.PAUSE;
		}
	}

	public void Resume()
	{
		if (m_state == STATE.PAUSE)
		{
			// Moving the start forward by the paused span delays every remaining mark equally.
			m_startTime += (Time.time - m_pauseTime);
			m_state = STATE.RUN;
		}
	}
}
