/*
 * Plays the intro poster as a chain of callbacks. First the title is stamped, then both text
 * blocks appear with the second one typed out, then the stamp, and finally the Next button.
 * Pressing Next closes the poster and starts the tutorial battle with a seed from the misc config.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

class UIWantedPoster : XUI
{
	GameObject m_title;
	GameObject m_content1;
	GameObject m_content2;
	GameObject m_stamp;
	GameObject m_Close;

	UIWantedPoster() : base()
	{ 
		uiType = UI_TYPE.FULL_SCREEN;
        // Full-screen and modal, so the poster blocks input to screens beneath it until Next is
        // pressed.
        modal = MODAL_TYPE.MODAL;
	}
	protected override void OnStart()
	{
		base.OnStart();	
		NGUIEx.SetListener (xButton ("Next"), delegate() {
            CloseUI();
            // The battle seed comes from the misc config, so the tutorial battle is set up the
            // same way on every run.
            int seed = ConfigManager.misc.GetInt("newbie_guide_combat_seed");
            // the newbie battle has been played: a later start without an actor may skip it
            PlayerPrefs.SetString("play_newbie_combat", "play");
			GlobalManager.instance.StartBattle("newbieGuideBattle", JsonTree.Create ("seed", seed));
		});
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow (e);
		// Init finds the parts again and hides all of them, so each show replays the whole
		// sequence from a blank poster.
		Init ();
		ShowTitle (delegate() {
			m_content1.SetActive(true);
            NGUIEx.SetTextKey(m_content1.GetComponent<UILabel>(), "s_wanted_poster_content1");
			m_content2.SetActive(true);
            NGUIEx.SetTextKey(m_content2.GetComponent<UILabel>(), "s_wanted_poster_content2");
			var content2 = m_content2.GetComponent<TypewriterEffect>();
			// Clearing onFinished before adding the callback stops repeated shows from stacking
			// extra stamp callbacks. ResetToBeginning restarts the typing.
			content2.onFinished.Clear();
			content2.ResetToBeginning(); // 重新打字
			content2.onFinished.Add(new EventDelegate(delegate() {
				ShowStampBtn(delegate() {
					ShowCloseBtn();
				});
			}));
		});
	}

	void ShowTitle(EventDelegate.Callback cb)
	{
		UIMgr.StampEffect (m_title, cb);
	}

	void Init()
	{
		m_title = base.gameObject.FindSubObjectRecursive ("title");
		m_content1 = base.gameObject.FindSubObjectRecursive ("content1");
		m_content2 = base.gameObject.FindSubObjectRecursive ("content2");
		m_stamp = base.gameObject.FindSubObjectRecursive ("stamp");
		// The "Next" object is the same button whose click handler in OnStart closes the poster
		// and starts the battle.
		m_Close = base.gameObject.FindSubObjectRecursive ("Next");

		m_title.SetActive (false);
		m_content1.SetActive (false);
		m_content2.SetActive (false);
		m_stamp.SetActive (false);
		m_Close.SetActive (false);
	}

	void ShowStampBtn(EventDelegate.Callback cb)
	{
		UIMgr.StampEffect (m_stamp, cb);
	}

	void ShowCloseBtn()
	{
		m_Close.SetActive (true);
	}

    // test
    [ContextMenu("Show")]
    void Test()
    {
        UIMgr.instance.ShowUI("WantedPosterUI", JsonTree.Empty);
    }
}
