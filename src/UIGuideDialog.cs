/*
 * Guide dialog that shows one localized text in a speech area and waits for a tap on it. OnShow
 * stores the config and callback and fills the text. Tapping the area, or the next frame while a
 * test is running, closes the window and then invokes the callback with an empty event.
 */
using UnityEngine;

public class UIGuideDialog : XUI {
	public GameObject btnTemplate;
	JsonTree m_cfg;
	CsCallbackFunc m_cb;
	GameObject m_sayArea;
	
	UIGuideDialog() {
		modal = MODAL_TYPE.MODAL;
	}
	
	GameObject sayArea {
		get {
			if (m_sayArea == null) {
				m_sayArea = gameObject.FindSubObjectRecursive ("SayArea");
			}
			return m_sayArea;
		}
	}
	
	protected override void OnShow (XEvent e) {
		base.OnShow (e);
		
		// init listener
		m_cfg = e.ps.GetSubJsonTree ("cfg");
		
		// listen for touch event
		m_cb = e.ps.GetObject ("cb") as CsCallbackFunc;
		
		// set content
		UpdateUI ();
		
		// when testing, avoid to handle
		if (TestManager.instance.isTesting) {
			GlobalManager.instance.NextFrame (delegate(XEvent xe) {
				BtnCallBack();
			});
		}
	}
	
	void UpdateUI() {
		// update words
		sayArea.SetActive(false);
		var words = m_cfg.GetString ("words");
		
		// save words
		Say (words);
	}
	
	void Say(string words) {
		sayArea.SetActive (true);
		sayArea.GetWidget<UILabel> ("Words").SetTextKey (words);
		// The whole speech area acts as the button, and every tap on it goes through BtnCallBack.
		sayArea.SetListener (delegate {
			BtnCallBack();
		});
	}

	void BtnCallBack() {
		// The window closes before the callback fires, so a follow-up dialog opened by the
		// callback is not closed along with this one.
		CloseUI ();
		// notify finish
		if (m_cb != null) {
			m_cb.Invoke(XEvent.Empty);
		}
	}
	
	public static void ShowGuideDialog(JsonTree cfg, CsCallbackFunc cb) {
		UIMgr.instance.ShowUI ("GuideDialogUI", JsonTree.Create("cfg", cfg, "cb", cb));
	}
	
	[ContextMenu("Test")]
	void Test() {
		UIGuideDialog.ShowGuideDialog (JsonTree.Create(
			"words", "xxxx"
		), (e) => {
			Debug.Log("finish");
		});
	}
}
