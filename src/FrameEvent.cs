/// <summary>
/// Pooled callback set to a normalized time: IsInRange is true once that time is reached, and Reset
/// clears the callback so the pool can reuse it.
/// </summary>
public class FrameEvent : IResetable {
	public bool triggered {get; set;}
	private float ntime;
	public CsCallbackFunc handler;

	public FrameEvent Init(float ntime, CsCallbackFunc handler) {
		this.ntime = ntime;
		this.handler = handler;
		this.triggered = false;
		return this;
	}

	public bool IsInRange(float now) {
		return now >= ntime;
	}

	public void Reset() {
		this.ntime = 0;
		this.handler = null;
		this.triggered = false;
	}

	public void OnCall(XEvent e) {
		if (this.handler != null) {
			this.handler(e);
		}
	}
}
