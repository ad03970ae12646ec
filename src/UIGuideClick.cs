/*
 * Guide step that makes the player tap one specific button. A click catcher is placed over a
 * widget inside another UI, or over a 3D object in the scene, and an optional speech bubble is
 * shown next to it. A forced step darkens the screen and highlights only the target. Tapping the
 * catcher closes the guide and then forwards "OnClick" to the real target. On close, the caller's
 * callback receives whether the step was cancelled.
 */
using System;
using UnityEngine;

public class UIGuideClick : XUI {
	/// <summary>
	/// Reported as "cancel" on close. It stays true unless the step ends through the target tap or
	/// the test shortcut.
	/// </summary>
	bool m_cancel = true;
	JsonTree m_cfg;
	UIEventCallback m_cb;
	GameObject m_sayArea;
	GameObject m_btn;

	UIGuideClick() {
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

	GameObject clickBtn {
		get {
			if (m_btn == null) {
				m_btn = gameObject.FindSubObjectRecursive ("Btn");
			}
			return m_btn;
		}
	}


	protected override void OnShow (XEvent e) {
		// init listener
		m_cfg = e.ps.GetSubJsonTree ("cfg");
		
		// listen for touch event
		m_cb = e.ps.GetObject ("cb") as UIEventCallback;
		
		// update modal type
		var is_force = m_cfg.GetBool ("is_force");
		if (is_force) {
			modal = MODAL_TYPE.MODAL_WITH_DARK;
		} else {
			modal = MODAL_TYPE.NONE;
		}

		// update click type
		m_cancel = true;
		
		// show widget
		base.OnShow (e);
		
		// set content
		UpdateUI ();
		
		// when testing, avoid to handle
		if (TestManager.instance.isTesting) {
			GlobalManager.instance.NextFrame (delegate(XEvent xe) {
				m_cancel = false;
				CloseUI ();
			});
		}
	}

	void UpdateUI() {
		// "ui" names the window holding the target. If no window by that name is found,
		// "widget_path" is treated as the name of a scene object instead.
		var parent_ui = m_cfg.GetString ("ui");
		var widget_path = m_cfg.GetString ("widget_path");
		var words = m_cfg.GetString ("words");

		var ui = UIMgr.instance.FindUI (parent_ui);

		// adjust pos
		AdjustBtn (ui, widget_path);

		// save words
		if (!string.IsNullOrEmpty (words)) {
			Say (words);
		} else {
			sayArea.SetActive (false);
		}
	}

	void AdjustBtn(GameObject ui, string widgetPath) {
		GameObject widget;
		// find target and record world pos
		if (ui != null) {
			// target is a widget
			widget = ui.FindSubObjectRecursiveByPath (widgetPath);
			if (widget == null) {
				CloseUI ();
				return;
			}
			var button = widget.GetComponentInChildren<UIButton> ();
			if (button == null) {
				CloseUI ();
				return;
			}
			// The target is narrowed to the first UIButton under the path, and that button's
			// object is the one that later receives the forwarded OnClick.
			widget = button.gameObject;
			var widgetSize = widget.GetComponent<UIWidget> ();
			var corners = widgetSize.worldCorners;
			// Midpoint of the two opposite corners 0 and 2 of the button's world rectangle.
			var bPos = (corners [2] + corners [0]) / 2; // bottom middle
			clickBtn.SetPosition (bPos);
		} else {
			// target is a 3d object
			widget = GameObject.Find (widgetPath);
			if (widget == null) {
				CloseUI ();
				return;
			}
			// 3D targets are mapped from world space into UI world space before the catcher is
			// placed over them.
			clickBtn.SetPosition (UIMgr.WorldPosToUIWorldPos (widget.GetPosition ()));
		}
		// The guide closes before the click is forwarded, so whatever the target's OnClick opens
		// is not covered by this window.
		clickBtn.SetListener (delegate {
			m_cancel = false;
			CloseUI ();
			widget.SendMessage ("OnClick", null, SendMessageOptions.DontRequireReceiver);
		});

		// set area highlight
		XScreenModalShade shade = gameObject.GetComponentInChildren<XScreenModalShade> ();
		if (modal == MODAL_TYPE.MODAL_WITH_DARK) {
			Vector3[] corners = clickBtn.GetComponent<UIWidget> ().worldCorners;
			Vector3 tmpPos1 = GlobalManager.uiCamera.WorldToScreenPoint (corners [0]);
			Vector3 tmpPos2 = GlobalManager.uiCamera.WorldToScreenPoint (corners [2]);
			// Half the catcher's on-screen width in pixels, measured by projecting corners 0 and 2
			// through the UI camera, becomes the size of the highlight around its position.
			var width = (tmpPos2.x - tmpPos1.x) / 2;
			shade.SetAreaHighlight (clickBtn.GetPosition (), System.Convert.ToInt32(width));
		}
	}
	
	protected override void OnClose (XEvent e) {
		base.OnClose (e);
		// notify finish
		if (m_cb != null) {
			m_cb.Invoke(JsonTree.Create("cancel", m_cancel));
		}
	}

	void Say(string words) {
		sayArea.SetActive (true);
		// The bubble is placed next to the catcher, so AdjustBtn has to position the catcher
		// before Say is called.
		UIMgr.SetWidgetPosNearRef (sayArea.GetComponent<UIWidget> (), clickBtn.GetComponent<UIWidget> ());
		sayArea.GetWidget<UILabel> ("Words").SetTextKey (words);
	}

	public static void ShowGuideUI(JsonTree cfg, UIEventCallback cb) {
		UIMgr.instance.ShowUI ("GuideClickUI", JsonTree.Create("cfg", cfg, "cb", cb));
	}
	
	[ContextMenu("Test")]
	void Test() {
		UIGuideClick.ShowGuideUI (JsonTree.Create(
			"widget_path", "zhucheng_logic/fuben",
			"words", "xxxx",
			"hero_res_path", "bahamute"
		), (e) => {
			Debug.Log("finish");
		});
	}
}
