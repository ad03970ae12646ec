/*
 * Countdown prompt: on show the "countDown" element returns to the "beginPos" position at full
 * scale and counts down the given seconds with a localized prefix. After 1.5 s it moves to the
 * world position of the flyToGo object while shrinking to 0.3 scale, both over 0.5 s, and the UI
 * closes when the tween ends. With no flyToGo the prompt does not move and is not closed by this
 * code.
 */
using UnityEngine;

public class UICountDownPrompt : XUI
{
	private UICountDownPrompt() : base() {}

	private int m_seconds;
	private GameObject m_flyToGo;

	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);
		m_seconds = e.ps.GetInt("seconds");
		m_flyToGo = e.ps.GetObject("flyToGo") as GameObject;
		Vector3 beginPos = gameObject.FindSubObjectRecursive("beginPos").transform.localPosition;

		GameObject countDown = gameObject.FindSubObjectRecursive("countDown");
		countDown.transform.localScale = Vector3.one;
		countDown.transform.localPosition = beginPos;
		XBattleTimeCountDown count = countDown.GetComponentInChildren<XBattleTimeCountDown>();
		count.StartCountdown(m_seconds, XCountdown.MODE.M_S);
		count.before_string = Localization.Get("s_battle_count_down_prompt");

		// CheckAddComponent reuses one TimeSequence on this UI across shows.
		TimeSequence ts = gameObject.CheckAddComponent<TimeSequence>();

		ts.AddDelayedAction(1.5f, null, (_ok, _no) => 
		{
			UpdateUI(e.ps);
		});

		ts.Begin();
	}

	private void UpdateUI(JsonTree cfg)
	{
		if (m_flyToGo == null)
		{
			return;
		}

		Vector3 last_pos = m_flyToGo.GetPosition();
		GameObject countDown = gameObject.FindSubObjectRecursive("countDown");
		var rts = countDown.CheckAddComponent<UITweenSequence>();
		rts.Clear();

		// Position and scale tweens are grouped so they run together.
		JsonTree endPos = JsonTree.Create("type", "group", "value", JsonTree.Create(
			"1", JsonTree.Create(
				"type", "position",
				"duration", 0.5f, 
				"position", last_pos,
				"world_space", true),
			"2", JsonTree.Create(
				"type", "scale",
				"duration", 0.5f,
				"scale", new Vector3(0.3f, 0.3f, 0.3f))));
		rts.AddTweener(endPos);

		rts.SetOnFinished(new EventDelegate.Callback(() => 
		{
			CloseUI();
		}));
		rts.Begin();


	}

	public static void Show(int seconds, GameObject flyToGo)
	{
		UIMgr.instance.ShowUI("CountDownPromptUI", JsonTree.Create("seconds", seconds, "flyToGo", flyToGo));
	}

	/// <summary>
	/// Editor context-menu entry that shows a 3-second prompt flying to the "endPos" child.
	/// </summary>
	[UnityEngine.ContextMenu("Show")]
	void Test() 
	{
		UICountDownPrompt.Show(3, gameObject.FindSubObjectRecursive("endPos"));
	}
}
