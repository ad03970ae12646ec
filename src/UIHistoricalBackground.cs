/*
 * Story intro screen that hides the text and the Next button on show, fades a dark shade in over
 * 0.8 seconds, and then types out the background text with a looping typewriter sound. When typing
 * finishes the sound stops and Next appears. Next closes this screen and opens WantedPosterUI.
 */
using UnityEngine;

class UIHistoricalBackground : XUI {
	private UIHistoricalBackground() {
		uiType = XUI.UI_TYPE.FULL_SCREEN;
		modal = XUI.MODAL_TYPE.MODAL;
	}

	protected override void OnStart() {
		base.OnStart();
		xButton("Next").SetListener( () => {
			CloseUI();
			UIMgr.instance.ShowUI("WantedPosterUI");
		});
	}

	protected override void OnShow(XEvent e) {
		base.OnShow(e);
		m_closeBtn = gameObject.FindSubObjectRecursive("Next");
		m_closeBtn.SetActive(false);
		m_lbl = gameObject.FindSubObjectRecursive("words");
		m_lbl.SetActive(false);
		GameObject darkShadeBg = gameObject.FindSubObjectRecursive("dark_shade");
		darkShadeBg.GetComponent<UIWidget>().alpha = 0.0f;

		UITweenSequence uiTweener = darkShadeBg.CheckAddComponent<UITweenSequence>();
		// Earlier tweens and finish handlers are cleared before new ones are added, so showing the
		// screen again does not stack them.
		uiTweener.Clear();
		uiTweener.AddTweener(JsonTree.Create(
			"type", "alpha",
			"duration", 0.8f,
			"alpha", 1.0f));
		uiTweener.SetOnFinished(ShowHistoryBackground);
		uiTweener.Begin();
	}

	private void ShowHistoryBackground() {
		m_lbl.SetActive(true);
		m_lbl.GetComponent<UILabel>().SetTextKey("s_historical_background");

		AudioSource audioClip = UIMgr.instance.PlaySound("sound/ui_typewriter");
		audioClip.loop = true;

		TypewriterEffect te = m_lbl.gameObject.CheckAddComponent<TypewriterEffect>();
		te.ResetToBeginning();
		te.onFinished.Clear();
		te.onFinished.Add(new EventDelegate( () => {
			audioClip.Stop();
			m_closeBtn.SetActive(true);
		} ) );
	}

	/// <summary>
	/// Editor context menu entry that opens this screen with an empty parameter tree.
	/// </summary>
	[ContextMenu("Show")]
	private void Test() {
		UIMgr.instance.ShowUI("HistoricalBackgroundUI", JsonTree.Empty);
	}

	private GameObject m_closeBtn;
	private GameObject m_lbl;
}
