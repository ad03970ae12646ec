/*
 * Runs a scripted tutorial as a coroutine. StartGuide stores a guide type config, caller
 * parameters and a finish callback, then __StartGuide walks the numbered step entries of the
 * guide_list config, starting at the type's first_id. Each step's command string goes to a helper.
 * Some helpers act at once on the battle, camera or UI. Others are coroutines the loop yields on
 * until a UI appears or closes, a dialog is dismissed, heroes die or the camera arrives. The
 * shared m_state field gates starting; setting it to CANCEL makes the loop exit before the next
 * step and skips the finish callback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Only one guide runs at a time per instance, and every wait runs as a coroutine on this
/// component.
/// </summary>
public class GuideManager : XSmartBehaviour
{
	/// <summary>
	/// IDLE lets StartGuide proceed, IN_GUIDE is set when the step loop begins, and CANCEL is
	/// polled by the loop and by the dialog waits until cleanup returns the state to IDLE.
	/// </summary>
	enum STATE
	{
		IDLE,
		IN_GUIDE,
		CANCEL
	}

	STATE m_state;
	Coroutine m_coroutine;
	/// <summary>
	/// Guide type config that supplies first_id and is_force; StopGuide compares its id to decide
	/// whether a stop request applies.
	/// </summary>
	JsonTree m_guideTypeCfg;
	/// <summary>
	/// Invoked at most once, when the step loop ends without cancellation.
	/// </summary>
	EventDelegate.Callback m_onOver;
	/// <summary>
	/// Caller parameters used to fill placeholders in widget paths, such as hero_id, slot_id,
	/// skill_idx and handbook_type.
	/// </summary>
	JsonTree m_ps;


	void Awake()
	{
		m_state = STATE.IDLE;
	}


	/// <summary>
	/// Ignored unless idle. StartCoroutine runs the body synchronously up to its first yield, so
	/// m_state is already IN_GUIDE when this call returns.
	/// </summary>
	public void StartGuide(JsonTree guideTypeCfg, JsonTree ps, EventDelegate.Callback on_over)
	{
		if(m_state != STATE.IDLE) return;
		m_guideTypeCfg = guideTypeCfg;
		m_ps = ps;
		m_onOver = on_over;
		// Started by name so that __Test_Stop can stop it with the same string.
		StartCoroutine("__StartGuide");
	}

	/// <summary>
	/// Cancels only a running guide whose type id matches. The loop notices at its next step, so a
	/// step wait that does not poll CANCEL still runs to its end.
	/// </summary>
	public void StopGuide(string guideTypeID)
	{
		if(m_state != STATE.IN_GUIDE) return;
		if(guideTypeID != m_guideTypeCfg.GetString("id")) return;
		m_state = STATE.CANCEL;
	}

	IEnumerator __StartGuide()
	{
		if(m_state != STATE.IDLE) yield return null;
		JsonTree ps = m_ps;
		JsonTree guideCfgList = ConfigManager.GetConfig("guide_list");
		int firstGuideID = m_guideTypeCfg.GetInt("first_id");
		bool isForce = m_guideTypeCfg.GetBool("is_force");
		m_state = STATE.IN_GUIDE;

		// With first_id 1000 the loop tries ids 1000 through 1099 and stops early at the first
		// missing key or on cancellation.
		for(int id = firstGuideID;id < firstGuideID + 100;id ++) // 一次引导最多100步
		{
			if(m_state == STATE.CANCEL)
				break;
			
			// A missing id ends the guide normally, so the finish callback still runs.
			JsonTree guide = guideCfgList.GetSubJsonTree(id.ToString());
			if(guide == null)
				break;

			JsonTree cfg = guide;

			// 检查是否暂停战斗
			if(GlobalManager.instance.currentBattleState != null)
			{
				// In battle, every step first applies its own is_pause_battle flag, so a step
				// without it resumes a battle the previous step paused; the dialog and click cases
				// then pause again regardless.
				if (cfg.GetBool("is_pause_battle"))
				{
					PauseBattle();
				}
				else
				{
					ResumeBattle();
				}
			}

			string command = guide.GetString("command");
			// Every handled case ends with continue, so only an unmatched command reaches the
			// exception log below; that step is logged and skipped, and the guide goes on.
			switch(command)
			{
			case "guide_ui_click":
				PauseBattle();
				// isForce and ps come from the guide type and from StartGuide, not from this
				// step's entry.
				yield return StartCoroutine(ShowClickGuideUI(cfg, isForce, ps));
				continue;
				
			case "guide_ui_say":
				PauseBattle();
				yield return StartCoroutine(ShowGuideDialog(cfg));
				continue;
				
			case "guide_ui_hero_dialog":
				PauseBattle();
				yield return StartCoroutine(ShowHeroDialog(cfg));
				continue;
			
			case "show_get_hero_ui":
				yield return StartCoroutine(ShowGetHeroUI(cfg));
				continue;
				
			case "scroll_ui_widget_on_view":
				// Uses ps because the widget path may contain a placeholder taken from the caller
				// parameters.
				yield return StartCoroutine(ScrollUIWidgetOnView(cfg, ps));
				continue;
				
			case "wait_for_ui_show":
				yield return StartCoroutine(WaitForUIShow(cfg, ps));
				continue;
				
			case "show_ui":
				// Waits only for the show call to finish, not for the UI to close, and passes
				// empty parameters.
				yield return StartCoroutine(UIMgr.instance.ShowUIAsync(cfg.GetString("ui"), JsonTree.Empty, false));
				continue;
			
			case "show_ui_and_wait_for_close":
				yield return StartCoroutine(ShowUIAndWaitForClose(cfg));
				continue;

			case "check_and_goto":
				int gotoID = cfg.GetInt("goto_id");
				// When the condition holds, execution jumps. With goto_id 1050, id becomes 1049
				// and the loop's increment lands on 1050; otherwise the next consecutive step
				// runs. A goto_id at or beyond first_id + 100 ends the guide.
				bool isGo = CheckAndGoto(cfg, ps);
				if (isGo)
				{
					id = gotoID - 1; // the loop's id++ makes goto_id the next step
				}
				continue;

			case "wait":
				yield return new WaitForSeconds(cfg.GetFloat("second"));
				continue;
			
			case "pause_battle":
				PauseBattle();
				continue;
				
			case "resume_battle":
				ResumeBattle();
				continue;
			
			case "leave_battlefield":
				LeaveBattlefield(cfg);
				continue;
			
			case "use_skill":
				UseSkill(cfg);
				continue;
				
			case "set_team_use_skill":
				SetTeamAutoUseSkill(cfg);
				continue;
				
			case "set_team_use_normal_skill":
				SetTeamAutoUseNormalSkill(cfg);
				continue;
				
			case "fill_hp":
				FillHp(cfg);
				continue;
				
			case "set_active_skill_can_use":
				SetActiveSkillCanUse(cfg);
				continue;
				
			case "set_team_attack":
				SetTeamAutoAttackAndMove(cfg);
				continue;
			
			case "change_combat_prop":
				ChangeNcpProp(cfg);
				continue;
			
			case "play_anim":
				yield return StartCoroutine(PlayAnim(cfg));
				continue;
			
			case "wait_for_team_die":
				yield return StartCoroutine(WaitForTeamDie(cfg));
				continue;
				
			case "wait_for_heros_die":
				yield return StartCoroutine(WaitForHerosDie(cfg));
				continue;
				
			case "wait_see_a_wave_of_monsters":
				yield return StartCoroutine(WaitSeeAWaveOfMonsters(cfg));
				continue;
				
			case "wait_for_see_monster":
				yield return StartCoroutine(WaitForSeeMonster(cfg));
				continue;
			
			case "wait_pan_cam_to_hero":
				// The pan and closeup commands share WaitMoveCamToGameObject and differ only in
				// the camera state name.
				yield return StartCoroutine(WaitMoveCamToGameObject("FollowObject", cfg));
				continue;
				
			case "wait_pan_cam_to_mubi":
				yield return StartCoroutine(WaitPanCameraToMubi(cfg));
				continue;
				
			case "closeup_cam_to_hero":
				yield return StartCoroutine(WaitMoveCamToGameObject("Closeup", cfg));
				continue;
				
			case "move_cam_to_formation":
				MoveCamToFormation(cfg);
				continue;
			}

			GlobalManager.LogException(new Exception("unknown guide command:" + command));
		}

		// Cancellation suppresses the callback, but the cleanup below runs either way, resuming
		// battle and returning to IDLE so a new guide can start.
		if(m_onOver != null && m_state != STATE.CANCEL)
			m_onOver();

		ResumeBattle();
		m_state = STATE.IDLE;
		yield break;
	}

	/// <summary>
	/// Unlike StopGuide, this cancels whichever guide is running without checking its id; the click
	/// guide also calls it when its result carries cancel.
	/// </summary>
	public void CancelGuide()
	{
		if(m_state == STATE.IN_GUIDE)
		{
			m_state = STATE.CANCEL;
		}
	}
	/// <summary>
	/// Pause and resume do nothing outside battle, so steps on plain UI screens can call them
	/// freely.
	/// </summary>
	void PauseBattle()
	{
		if(GlobalManager.instance.currentBattleState != null)
			GlobalManager.instance.currentBattleState.Pause();
	}
	
	void ResumeBattle()
	{
		if(GlobalManager.instance.currentBattleState != null)
			GlobalManager.instance.currentBattleState.Resume();
	}

	void LeaveBattlefield(JsonTree cfg)
	{
		// Ends the battle by passing the B player first and the A player second to OnBattleOver.
		BattleState bs = GlobalManager.instance.currentBattleState;
		GameObject pb = bs.GetBPlayer();
		GameObject pa = bs.GetAPlayer();
		
		bs.OnBattleOver(pb, pa);
	}

	/// <summary>
	/// Camp "1" selects the A formation, and any other value, including empty, selects the B
	/// formation. When is_attack is true, living heroes go to Alert with movement allowed; when it
	/// is false, they go to Idle with movement blocked.
	/// </summary>
	void SetTeamAutoAttackAndMove(JsonTree cfg)
	{
		FormationController fc;
		string camp = cfg.GetString("camp");
		if (camp == "1")
		{
			fc = GlobalManager.instance.currentBattleState.aPlayerFormation;
		}
		else
		{
			fc = GlobalManager.instance.currentBattleState.bPlayerFormation;
		}
		
		bool is_attack = cfg.GetBool("is_attack");
		foreach(GameObject hero in fc)
		{
			if(hero != null && !hero.IsDead())
			{
				BehaviorController bc = hero.GetBehaviorController();
				if(is_attack)
				{
					bc.GotoState("Alert", null);
				}
				else
				{
					bc.GotoState("Idle", null);
				}

				bc.SetNoMove(!is_attack);
			}
		}
	}


	/// <summary>
	/// Uses the same camp selection as SetTeamAutoAttackAndMove; here is_attack only toggles
	/// automatic skill use for living heroes.
	/// </summary>
	void SetTeamAutoUseSkill(JsonTree cfg)
	{
		FormationController fc;
		string camp = cfg.GetString("camp");
		if (camp == "1")
		{
			fc = GlobalManager.instance.currentBattleState.aPlayerFormation;
		}
		else
		{
			fc = GlobalManager.instance.currentBattleState.bPlayerFormation;
		}
		
		bool is_attack = cfg.GetBool("is_attack");
		foreach(GameObject hero in fc)
		{
			if(hero != null && !hero.IsDead())
			{
				hero.GetBehaviorController().SetAutoUseSkill(is_attack);
			}
		}
	}

	/// <summary>
	/// If a ui name is given, this polls every 0.1 s until that UI has started, then waits the
	/// optional delay before showing the hero dialog. It ends when the dialog callback fires or the
	/// guide is cancelled, checking every 0.2 s.
	/// </summary>
	IEnumerator ShowHeroDialog(JsonTree cfg)
	{
		bool over = false;
		string uiname = cfg.GetString("ui");
		float second = cfg.GetFloat("second");
		UIMgr uiMgr = UIMgr.instance;
		if(!string.IsNullOrEmpty(uiname))
		{
			
			GameObject ui = uiMgr.FindUI(uiname);
			while(!uiMgr.IsUIStarted(ui)) // 等待界面出来
			{
				yield return new WaitForSeconds(0.1f);
				ui = uiMgr.FindUI(uiname);
			}
		}

		if(second > 0)
			yield return new WaitForSeconds(second); // 等待若干秒

		UIGuideHeroDialog.Say(cfg, (e)=>{over = true;});
		while(!over && m_state != STATE.CANCEL) // 取消（如退出登录）时不再等
		{
			yield return new WaitForSeconds(0.2f);
		}
		
		yield return null;
	}

	/// <summary>
	/// Follows the same waiting pattern as ShowHeroDialog, except that the close callback also
	/// resumes the battle the dispatcher paused before this step.
	/// </summary>
	IEnumerator ShowGuideDialog(JsonTree cfg)
	{
		bool over = false;
		string uiname = cfg.GetString("ui");
		float second = cfg.GetFloat("second");
		UIMgr uiMgr = UIMgr.instance;
		if(!string.IsNullOrEmpty(uiname))
		{
			
			GameObject ui = uiMgr.FindUI(uiname);
			while(!uiMgr.IsUIStarted(ui)) // 等待界面出来
			{
				yield return new WaitForSeconds(0.1f);
				ui = uiMgr.FindUI(uiname);
			}
		}

		if(second > 0)
			yield return new WaitForSeconds(second); // 等待若干秒

		UIGuideDialog.ShowGuideDialog(cfg, (e)=>{over = true; ResumeBattle();});
		while(!over && m_state != STATE.CANCEL)
		{
			yield return new WaitForSeconds(0.2f);
		}
		
		yield return null;
	}

	/// <summary>
	/// Holds the step until the named UI has started; an empty name passes straight through.
	/// </summary>
	IEnumerator WaitForUIShow(JsonTree cfg, JsonTree ps)
	{
		string uiname = cfg.GetString("ui");
		UIMgr uiMgr = UIMgr.instance;
		GameObject ui = uiMgr.FindUI(uiname);
		if(!string.IsNullOrEmpty(uiname))
		{
			while(!uiMgr.IsUIStarted(ui)) // 等待界面出来
			{
				yield return new WaitForSeconds(0.1f);
				ui = uiMgr.FindUI(uiname);
			}
		}
	}

	/// <summary>
	/// Waits only for the click overlay's callback, not for the CANCEL state. The callback resumes
	/// battle and, when its result carries cancel, cancels the whole guide so the loop stops at its
	/// next step.
	/// </summary>
	IEnumerator ShowClickGuideUI(JsonTree cfg, bool isForce, JsonTree ps)
	{
		bool over = false;
		string uiname = cfg.GetString("ui");
		string words = cfg.GetString("words");
		UIMgr uiMgr = UIMgr.instance;
		GameObject ui = uiMgr.FindUI(uiname);
		if(!string.IsNullOrEmpty(uiname))
		{
			while(!uiMgr.IsUIStarted(ui)) // 等待界面出来
			{
				yield return new WaitForSeconds(0.1f);
				ui = uiMgr.FindUI(uiname);
			}
		}

		float second = cfg.GetFloat("second");
		if(second > 0)
			yield return new WaitForSeconds(second); // 等待若干秒
		
		string path = GetWidgetpath(cfg, ps);
		// Parameters for the click overlay: the target UI, the resolved widget path, whether the
		// click is forced, and the text shown.
		JsonTree uiPs = JsonTree.Create("ui", uiname, "widget_path", path, "is_force", isForce, "words", words);
		
		UIGuideClick.ShowGuideUI(uiPs, (jt)=>{over = true; ResumeBattle(); if(jt.GetBool("cancel")){CancelGuide();}});
		while(!over)
		{
			yield return new WaitForSeconds(0.2f);
		}
		
		yield return null;
	}

	/// <summary>
	/// Opens GetHeroUI with the step's hero_id as its id parameter and waits until it closes.
	/// </summary>
	IEnumerator ShowGetHeroUI(JsonTree cfg)
	{
		yield return StartCoroutine(ShowUIAndWaitForClose(JsonTree.Create("ui", "GetHeroUI", "id", cfg.GetString("hero_id"))));
	}

	/// <summary>
	/// Shows the UI with cfg as its parameters, then polls every 0.2 s until the UI's GameObject
	/// becomes inactive, which counts as closed.
	/// </summary>
	IEnumerator ShowUIAndWaitForClose(JsonTree cfg)
	{
		string uiName = cfg.GetString("ui");
		yield return StartCoroutine(UIMgr.instance.ShowUIAsync(uiName, cfg, false));
		GameObject ui = UIMgr.instance.FindUI(uiName);
		while(ui.activeSelf)
		{
			yield return new WaitForSeconds(0.2f);
		}
	}

	/// <summary>
	/// widget_path is a format string whose {0} is filled according to widget_path_condition. For
	/// example, path Hero_{0} with condition hero_id and ps hero_id 12 gives Hero_12. An empty or
	/// unrecognised condition returns the path unchanged.
	/// </summary>
	string GetWidgetpath(JsonTree cfg, JsonTree ps)
	{
		string widget_path_condition = cfg.GetString("widget_path_condition");
		string widget_path = cfg.GetString("widget_path");
		if(!string.IsNullOrEmpty(widget_path_condition))
		{
			if(widget_path_condition == "hero_id")
			{
				widget_path = string.Format(widget_path, ps.GetString("hero_id"));
			}
			else if(widget_path_condition == "slot_id")
			{
				widget_path = string.Format(widget_path, ps.GetString("slot_id"));
			}
			else if(widget_path_condition == "skill_idx")
			{
				widget_path = string.Format(widget_path, ps.GetString("skill_idx"));
			}
			else if(widget_path_condition == "on_daily_task_cave_scroll")
			{
				// Filled from the weekday of the daily reset time instead of from ps.
				widget_path = string.Format(widget_path, GlobalManager.todayResetTime.GetWeekDay());
			}

			else if(widget_path_condition == "handbook_type")
			{
				widget_path = string.Format(widget_path, ps.GetString("handbook_type"));
			}

		}

		return widget_path;
	}
	
	/// <summary>
	/// Waits until the named UI is active, then asks the enclosing scroll view to bring the
	/// resolved widget into view; a missing widget or scroll view is skipped. Both branches below
	/// then wait, either the configured seconds or 0.1 s, before the next step begins.
	/// </summary>
	IEnumerator ScrollUIWidgetOnView(JsonTree cfg, JsonTree ps)
	{
		string uiname = cfg.GetString("ui");
		string widget_path = GetWidgetpath(cfg, ps);
	
		if(!string.IsNullOrEmpty(uiname))
		{
			UIMgr uiMgr = UIMgr.instance;
			GameObject ui = uiMgr.FindUI(uiname);
			
			// 等待界面出来
			while(ui == null || !ui.activeSelf)
			{
				yield return new WaitForSeconds(0.1f);
				ui = uiMgr.FindUI(uiname);
			}
			
			GameObject widget = ui.FindSubObjectRecursiveByPath(widget_path);
			if(widget != null)
			{
				UIScrollView sc = widget.GetComponentInParent<UIScrollView>();
				if(sc != null)
				{
					sc.SetGameObjectOnView(widget, true);
				}
			}
		}
		
		float second = cfg.GetFloat("second");
		if(second > 0)
			yield return new WaitForSeconds(second); // 等待若干秒
		else
			yield return new WaitForSeconds(0.1f);
		
		yield return null;
	}
	/// <summary>
	/// Decides whether a check_and_goto step jumps, passing the resolved widget path to
	/// IsCanTakeReward. The cave-scroll condition jumps when the reward cannot be taken, the
	/// skill-upgrade condition jumps when it can, and any other condition does not jump.
	/// </summary>
	bool CheckAndGoto(JsonTree cfg, JsonTree ps)
	{
		TaskController tc = GlobalManager.main_actor.GetTaskController();
		
		string goto_condition = cfg.GetString("goto_condition");

		if(goto_condition == "daily_task_cave_scroll_had_get")
		{
			string widget_path = GetWidgetpath(cfg, ps);
			bool isCanTake = tc.IsCanTakeReward(widget_path);
			return !isCanTake;
		}
		else if(goto_condition == "daily_task_upgrade_skill_can_take")
		{
			string widget_path = GetWidgetpath(cfg, ps);
			bool isCanTake = tc.IsCanTakeReward(widget_path);
			return isCanTake;
		}
		
		return false;
	}
	
	/// <summary>
	/// Forces the hero to cast skill_id; a missing or dead hero is skipped, as in the other
	/// single-hero steps.
	/// </summary>
	void UseSkill(JsonTree cfg)
	{
		string hid = cfg.GetString("hero_id");
		string camp = cfg.GetString("camp");
		GameObject hero = GlobalManager.instance.currentBattleState.GetHero(hid, camp);
		if(hero == null || hero.IsDead())
			return;
		
		hero.GetCombatController().ForceUseSkill(cfg.GetString("skill_id"));
	}

	void FillHp(JsonTree cfg)
	{
		string hid = cfg.GetString("hero_id");
		string camp = cfg.GetString("camp");
		GameObject hero = GlobalManager.instance.currentBattleState.GetHero(hid, camp);
		if(hero == null || hero.IsDead())
			return;

		hero.GetCombatController().FillHp(true);
	}
	
	/// <summary>
	/// Fills rage so the active skill is ready. If the hero's current behaviour state forbids
	/// activating it, a forced switch to Alert follows.
	/// </summary>
	void SetActiveSkillCanUse(JsonTree cfg)
	{
		string hid = cfg.GetString("hero_id");
		string camp = cfg.GetString("camp");
		GameObject hero = GlobalManager.instance.currentBattleState.GetHero(hid, camp);
		if(hero == null || hero.IsDead())
			return;
		
		hero.GetCombatController().FillRage(true);
		
		BehaviorController hbc = hero.GetBehaviorController();
		if(!hbc.currentState.IsCanUseActivateSkill())
		{
			hbc.GotoState("Alert", false, false, JsonTree.Create("force", true));
		}
	}
	
	/// <summary>
	/// Plays the action and holds the guide for that animation's length; a missing or dead hero
	/// ends the step at once.
	/// </summary>
	IEnumerator PlayAnim(JsonTree cfg)
	{
		string heroID = cfg.GetString("hero_id");
		string camp = cfg.GetString("camp");
		GameObject hero = GlobalManager.instance.currentBattleState.GetHero(heroID, camp);
		if(hero == null || hero.IsDead())
			yield break;
		
		string actionID = cfg.GetString("action_id");
		hero.GetAnimationController().Play(actionID);
		yield return new WaitForSeconds(hero.GetAnimationController().GetAnimationLength(actionID));
	}

	/// <summary>
	/// count holds how many listed heroes were alive when their die listeners were attached. Each
	/// die event lowers it, and the step ends at zero, so a list containing only dead or missing
	/// heroes finishes at once.
	/// </summary>
	IEnumerator WaitForHerosDie(JsonTree cfg)
	{
		List<string> heroIDs = cfg.GetStringList("wait_for_heros_die");
		string camp = cfg.GetString("camp");
		int count = 0;
		for(int i = 0;i < heroIDs.Count; i ++)
		{
			GameObject hero = GlobalManager.instance.currentBattleState.GetHero(heroIDs[i], camp);
			if(hero == null || hero.IsDead())
				continue;
			
			hero.GetEventController().SetEventListener("die", this, (e)=>{
				count --;
			});
			
			count ++;
		}
		
		while(count > 0)
		{
			yield return new WaitForSeconds(0.2f);
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Polls every 0.2 s until the chosen formation reports that all its members are dead; camp
	/// works as in the other team steps.
	/// </summary>
	IEnumerator WaitForTeamDie(JsonTree cfg)
	{
		FormationController fc;
		if(cfg.GetString("camp") == "1")
			fc = GlobalManager.instance.currentBattleState.aPlayerFormation;
		else
			fc = GlobalManager.instance.currentBattleState.bPlayerFormation;

		while(!fc.IsAllDead(false))
		{
			yield return new WaitForSeconds(0.2f);
		}
		
		yield return null;
	}
	
	IEnumerator WaitSeeAWaveOfMonsters(JsonTree cfg)
	{
		bool over = false;
		string spawnName = cfg.GetString("spawn");
		int waveIndex = cfg.GetInt("wave");
		// Waves are numbered from 1 in config and from 0 for SpawnMgr; a missing spawn name or a
		// wave below 1 ends the step.
		if(string.IsNullOrEmpty(spawnName) || waveIndex < 1)
			yield break;

		int waveDistGridZ = SpawnMgr.instance.GetWaveDistHeadGridZ(spawnName, waveIndex - 1);
		// -1 means the wave's head row is unknown, so nothing is awaited.
		if(waveDistGridZ == -1)
			yield break;

		int gridZ = -1;
		int refZ = GridManager.instance.GetRefPosGZ();
		int refX = GridManager.instance.GetRefPosGX();
		int formationLength = FormationController.FORMATION_LENGTH;
		int leftOffsetFactor = 4;


		if(waveIndex == 1)
		{
			// For wave head 40, reference row 10 and formation length 6, the trigger row is (40 +
			// 10 + 6) / 2 - 4 = 24. Later waves use the previous wave's head in place of the
			// reference row.
			gridZ = (waveDistGridZ + refZ + formationLength)/2 - leftOffsetFactor;
		}
		else
		{
			int lastWaveDistGridZ = SpawnMgr.instance.GetWaveDistHeadGridZ(spawnName, waveIndex - 2);
			gridZ = (waveDistGridZ + lastWaveDistGridZ + formationLength)/2 - leftOffsetFactor;
		}

		while(!over)
		{
			GameObject pa = GlobalManager.instance.currentBattleState.GetAPlayer();
			GameObject hero = pa.GetFormationController().GetFrontHero();

			// With no front hero left, the wait ends instead of blocking the guide.
			if(hero == null)
			{
				over = true;
				break;
			}

			int x, z;
			GridManager.instance.GetGridXZ(hero.GetPosition(), out x, out z);
			// Triggers once the front hero's grid z passes the computed row, checked every 0.1 s.
			if(z > gridZ)
			{
				over = true;
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		yield return null;
	}

	/// <summary>
	/// Finds the monster by hero_id in camp "2" and waits until the A side's front hero is within
	/// see_monster_dict grid rows of it. For example, with a limit of 5, hero z 20 and monster z 24
	/// end the wait. It also ends on cancellation or when there is no battle, no A player or no
	/// front hero.
	/// </summary>
	IEnumerator WaitForSeeMonster(JsonTree cfg)
	{
		bool over = false;
		int seeMonsterDict = ConfigManager.misc.GetInt("see_monster_dict");

		BattleState currentBattle = GlobalManager.instance.currentBattleState;
		string monsterID = cfg.GetString("hero_id");
		GameObject monster = currentBattle.GetHero(monsterID, "2");
		if(monster == null)
			yield break;

		while(!over)
		{
			if(currentBattle == null || m_state == STATE.CANCEL)
			{
				yield break;
			}

			GameObject pa = currentBattle.GetAPlayer();
			if (pa == null)
			{
				yield break;
			}

			GameObject hero = pa.GetFormationController().GetFrontHero();

			if(hero == null || monster == null)
			{
				over = true;
				break;
			}

			int x, hero_z;
			GridManager.instance.GetGridXZ(hero.GetPosition(), out x, out hero_z);
			int monster_z;
			GridManager.instance.GetGridXZ(monster.GetPosition(), out x, out monster_z);
			if(Mathf.Abs(hero_z - monster_z) <= seeMonsterDict)
			{
				over = true;
			}

			yield return new WaitForSeconds(0.1f);
		}
	}

	void ChangeNcpProp(JsonTree cfg)
	{
		string hid = cfg.GetString("hero_id");
		string camp = cfg.GetString("camp");
		GameObject hero = GlobalManager.instance.currentBattleState.GetHero(hid, camp);
		if(hero == null || hero.IsDead())
			return;

		// Overwrites the float property named by prop_key with prop_value on the object returned
		// by GetNakedCp.
		hero.GetCombatController().GetNakedCp().SetFloat(cfg.GetString("prop_key"), cfg.GetFloat("prop_value"));
	}

	/// <summary>
	/// Toggles automatic use of auto skills, from auto_use_auto_skill, for every living hero on the
	/// chosen side.
	/// </summary>
	void SetTeamAutoUseNormalSkill(JsonTree cfg)
	{
		FormationController fc;
		if(cfg.GetString("camp") == "1")
			fc = GlobalManager.instance.currentBattleState.aPlayerFormation;
		else
			fc = GlobalManager.instance.currentBattleState.bPlayerFormation;

		
		foreach(GameObject hero in fc)
		{
			if(hero != null && !hero.IsDead())
			{
				hero.GetBehaviorController().SetAutoUseAutoSkill(cfg.GetBool("auto_use_auto_skill"));
			}
		}
	}
	/// <summary>
	/// Switches the main camera to follow go and returns after one frame, without waiting for it to
	/// arrive.
	/// </summary>
	public IEnumerator PanCameraToGameObject(GameObject go, JsonTree cfg)
	{
		JsonTree ps = JsonTree.Create("target", go);
		GlobalManager.mainCamera.GetComponent<CameraController>().GotoState("FollowObject", ps);
		yield return null;
	}
	
	
	/// <summary>
	/// Pans to go using the scene_camera entry named by cam_to (default back), keeps the current
	/// look-at, and polls every 0.2 s until the camera fires on_complete.
	/// </summary>
	public IEnumerator WaitPanCameraToGameObject(GameObject go, JsonTree cfg)
	{
		bool over = false;
		JsonTree ps = JsonTree.Create("target", go, "not_reset_look_at", true, "to", ConfigManager.GetConfig("scene_camera", cfg.GetString("cam_to", "back")));

		ps.SetEventCallback("on_complete", (e)=>{over = true;});
		GlobalManager.mainCamera.GetComponent<CameraController>().GotoState("FollowObject", true, false, ps);
		while(!over)
		{
			yield return new WaitForSeconds(0.2f);
		}
		
		yield return null;
	}
	
	public IEnumerator WaitPanCameraToMubi(JsonTree cfg)
	{
		CameraController cam_ctrl = Camera.main.gameObject.GetComponent<CameraController>();
		List<GameObject> corpses = GlobalManager.instance.currentBattleState.GetCorpseList();

		if(corpses.Count == 0)
			yield break;

		// Picks the middle corpse; with 5 corpses, index 5 / 2 = 2 is chosen.
		GameObject corpse = corpses[corpses.Count/2];

		yield return StartCoroutine(WaitPanCameraToGameObject(corpse, cfg));
	}
	
	/// <summary>
	/// Works like WaitPanCameraToGameObject but targets a hero by id and camp, uses the given
	/// camera state and defaults cam_to to side; a missing or dead hero skips the step.
	/// </summary>
	IEnumerator WaitMoveCamToGameObject(string cameraStateName, JsonTree cfg)
	{
		bool over = false;
		string heroID = cfg.GetString("hero_id");
		string camp = cfg.GetString("camp");
		GameObject hero = GlobalManager.instance.currentBattleState.GetHero(heroID, camp);
		if(hero == null || hero.IsDead())
			yield break;
		
		JsonTree ps = JsonTree.Create("target", hero, "not_reset_look_at", true, "to", ConfigManager.GetConfig("scene_camera", cfg.GetString("cam_to", "side")));
		ps.SetEventCallback("on_complete", (e)=>{over = true;});
		
		GlobalManager.mainCamera.GetComponent<CameraController>().GotoState(cameraStateName, true, false, ps);
		
		while(!over)
		{
			yield return new WaitForSeconds(0.2f);
		}

		yield return null;
	}

	/// <summary>
	/// Returns at once, so the next step may start while the camera is still moving.
	/// </summary>
	void MoveCamToFormation(JsonTree cfg)
	{
		var cam = Camera.main.gameObject.CheckAddComponent<CameraController>();
		cam.GotoState("FormationFollow", 
			JsonTree.Create("not_reset_look_at", true, // not reset look at & position
				"to", ConfigManager.GetConfig("scene_camera", cfg.GetString("cam_to", "side")) // back/side/front
			)
		);
	}

	/// <summary>
	/// Editor menu entry that starts the newbie combat guide with empty parameters and no callback.
	/// </summary>
	[ContextMenu("Test")]
	void Test()
	{
		JsonTree guideTypeCfg = ConfigManager.GetConfig("newbie_guide_type", "newbie_combat_guide");
		StartGuide(guideTypeCfg, JsonTree.Empty, null);
	}

	/// <summary>
	/// Editor menu entry that stops the step coroutine by the name StartGuide started it with.
	/// </summary>
	[ContextMenu("Stop")]
	void __Test_Stop()
	{
		StopCoroutine("__StartGuide");
	}
}
