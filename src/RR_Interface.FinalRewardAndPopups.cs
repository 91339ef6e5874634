/*
 * Builds and removes the end-of-championship reward screens and manages the stack of in-game
 * popups for the race interface. The reward-state callbacks add Flash-style clips to the UI stage.
 * They play panel sounds by watching animation frame numbers, and they keep the continue or
 * try-again buttons hidden until two seconds after the score is saved. Popup names live in a
 * linked list used as a stack. ShowPopup pushes a name or moves it to the end, and pauses the
 * master clock for popups that are not tutorials. RemovePopup pops the last name, resumes the
 * clock and shows whatever is now on top. The button helpers strip the four mouse listener types
 * before wiring new ones, so repeated setup leaves one handler per event.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using pumpkin.swf;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;

public partial class RR_Interface : FiniteStateMachine {

    #region EventListeners
	/// <summary>
	/// Plays the reward panel sound three times in step with the animation. rewardAnimSndId moves
	/// 0→1→2→-1 as the current frame passes 18, 38 and 44, and any negative value turns the
	/// sequence off. For example, at frame 19 with id 0 the sound plays and the id becomes 1, so
	/// the next sound waits until frame 39.
	/// </summary>
	private void OnNegRewardExec(FiniteStateMachine.FSMObject self, float time)
	{
		if (rewardAnimSndId >= 0)
		{
			if (rewardAnimSndId == 0)
			{
				// wait for negative frame to appear
				if (mcNegRewardAnim.currentFrame > 18)
				{
					offgameSoundsManager.SendMessage("PlayRewardPanel");
					rewardAnimSndId = 1;
				}
			}
			else if (rewardAnimSndId == 1)
			{
				// wait for '-' number to appear
				if (mcNegRewardAnim.currentFrame > 38)
				{
					offgameSoundsManager.SendMessage("PlayRewardPanel");
					rewardAnimSndId = 2;
				}
			}
			else if (rewardAnimSndId == 2)
			{
				// wait for '1' number to appear
				if (mcNegRewardAnim.currentFrame > 44)
				{
					offgameSoundsManager.SendMessage("PlayRewardPanel");
					rewardAnimSndId = -1;
				}				
			}
		}
		// To prevents exploit where player gets to 0 and exits the game with a high score
		if ((cheatTimer > 0) && ( TimeManager.Instance.MasterSource.TotalTime - cheatTimer >= 2))
		{
			// Once at least two seconds have passed since cheatTimer was stamped, the buttons
			// appear. Setting the timer to -1 makes this a one-shot reveal.
			cheatTimer = -1f;
			btTryAgain.visible = true;
			btMenu.visible = true; 
		}

		if (Input.GetKeyDown(KeyCode.Space))
		{
			// Space goes straight to ChooseRace even while the buttons are still hidden.
			State = ChooseRace;
		}

		// Same reveal with a strict comparison; after the block above sets cheatTimer to -1 this
		// test stays false.
		if ((cheatTimer > 0) && ( TimeManager.Instance.MasterSource.TotalTime - cheatTimer > 2))
		{
			// To prevents exploit where player gets to 0 and exits the game with a high score
			cheatTimer = -1f;
			btTryAgain.visible = true;
			btMenu.visible = true;
		}
	}
	
	/// <summary>
	/// Hides and detaches the off-game clip, then detaches the help clip and drops its reference.
	/// </summary>
	private void OnNegRewardExit(FiniteStateMachine.FSMObject self, float time)	
	{
		mcOffgame.visible = false;
		stage.removeChild(mcOffgame);

		stage.removeChild(mcOffgameHelp);
		mcOffgameHelp = null;
	}
	
	private void OnFinalRewardEnter(FiniteStateMachine.FSMObject self, float time)
	{
		// Use the UI stage for MCs
		pumpkin.display.MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		stage = pumpkin.display.MovieClipOverlayCameraBehaviour.instance.stage;


		offgameSoundsManager.SendMessage("StopMusic");
		offgameSoundsManager.SendMessage("PlayEndGame");
		
		mcReward = new MovieClip(SWFPath + "mcRewardClass");
		mcReward.x = 55f;
		mcReward.y = -829f;
		stage.addChild(mcReward);
		// Frame 2 is selected before InitNavBarButtons, so the nav buttons it looks up are the
		// ones on that frame.
		mcReward.gotoAndStop(2);
		InitNavBarButtons(mcReward);
		mcReward.getChildByName<MovieClip>("btMenu").visible = false;
		btHelp.visible = false;

		// Fisrt animation (also it's a popup)
		mcFeedbackAnim = mcReward.getChildByName<MovieClip>("mcFeedbackAnim");
		TextField tfFeedback = mcFeedbackAnim.getChildByName<MovieClip>("mcFeedback").getChildByName<TextField>("tfFeedback");
		localizationUtils.AddTranslationText(tfFeedback, "{reward_championship_completed}");
		mcFeedbackAnim.gotoAndPlay("start");
		// The frame script on "end" stops the clip on its end label, so the animation plays once
		// and then holds. The score, cup and continue clips below use the same pattern.
		mcFeedbackAnim.addFrameScript(
			"end",
			delegate(CEvent n) {
				mcFeedbackAnim.gotoAndStop("end");
		});
		
		// Score animation
		mcFinalRewAnim = mcReward.getChildByName<MovieClip>("mcFinalRewardAnim");
		MovieClip mcRewCupIcoAnim = mcFinalRewAnim.getChildByName<MovieClip>("mcRewCupIcoAnim");
		MovieClip mcModeScore = mcFinalRewAnim.getChildByName<MovieClip>("mcModeScore");
		mcModeScore.gotoAndPlay("start");
		mcModeScore.addFrameScript(
			"end",
			delegate(CEvent n) {
				mcModeScore.gotoAndStop("end");
		});
		// Datas
		MovieClip mcRewDatas = mcModeScore.getChildByName<MovieClip>("mcRewDatas");
		localizationUtils.AddTranslationText(mcRewDatas.getChildByName<TextField>("tfPlacementLabel"), "{reward_final_placement}");
		
		// Place player accordingly inside main loop
		int playerPlace = -1;
		string suffixStr = Localizations.Instance.getString("hud_th");
		int playerScore = 0;
		// The ranking source depends on whether special championship mode is active.
		List<RR_GameManager.RankingData> ranking = gameManager.persistentData.SpecialChampionshipMode ?
						gameManager.persistentData.GetRankSortedByScoreSpecialChampionship() :
						gameManager.persistentData.GetRankSortedByScore();
		// Scans the whole ranking. The player is the entry whose vehicleId equals numVehicles - 1,
		// and the place is its 1-based index. If no entry matches, playerPlace stays -1,
		// playerScore stays 0 and the suffix stays the default "hud_th".
		for (int i = 0; i < ranking.Count; i++)
		{
			RR_GameManager.RankingData rankData = ranking[i];
			RR_GameManager.VehicleSetupInfo setupInfo = new RR_GameManager.VehicleSetupInfo();
			setupInfo.isPlayer = rankData.vehicleId == (RR_GameManager.PlayerPersistentData.numVehicles - 1);
			if (setupInfo.isPlayer)
			{
				playerPlace = i + 1;
				// Only places 1 to 3 replace the default suffix. For example, the player at index
				// 1 gets place 2, the "hud_nd" suffix, and the text "2" plus that suffix.
				switch (playerPlace)
				{
					case 1:
						suffixStr = Localizations.Instance.getString("hud_st");
						break;
					case 2:
						suffixStr = Localizations.Instance.getString("hud_nd");
						break;
					case 3:
						suffixStr = Localizations.Instance.getString("hud_rd");
						break;
				}

				playerScore = rankData.score;
			}
		}
		// Adding string.Empty contributes nothing; the text is the place followed by the suffix.
		mcRewDatas.getChildByName<TextField>("tfPlacement").text = playerPlace.ToString() + string.Empty + suffixStr;
		mcRewDatas.getChildByName<TextField>("tfPlacementScore").text = playerScore.ToString();
		mcRewDatas.getChildByName<TextField>("tfPts").text = Localizations.Instance.replaceText("{reward_pts}");
				
		#region --- CUP WINNER CODE ---
		// Only placements 1 to 3 play the cup animation, and the cup icon frame equals the
		// placement. If the player is not in the ranking, playerPlace stays -1, also passes this test,
		// and is used as the frame.
		if (playerPlace < 4)
		{
			mcRewCupIcoAnim.gotoAndPlay("start");
			mcRewCupIcoAnim.addFrameScript(
					"end",
					delegate(CEvent n) {
						mcRewCupIcoAnim.gotoAndStop("end");
				});
			mcRewCupIcoAnim.getChildByName<MovieClip>("mcRewCupIco").gotoAndStop(playerPlace);
		}
		else
		{
			mcRewCupIcoAnim.gotoAndStop("start");
		}
		#endregion
		
		// Continue button animation
		mcRewardContinueAnim = mcReward.getChildByName<MovieClip>("mcRewardContinueAnim");
		btPlayAgain = mcRewardContinueAnim.getChildByName<MovieClip>("btRewardContinue");
		// Change name to use different setup funtion
		btPlayAgain.name = "btPlayAgain";
		// Called after the rename, so the button is set up under the name btPlayAgain.
		SetupOffgameButton(btPlayAgain, string.Empty);
		mcRewardContinueAnim.gotoAndPlay("start");
		mcRewardContinueAnim.addFrameScript(
			"end",
			delegate(CEvent n) {
				mcRewardContinueAnim.gotoAndStop("end");
		});

		// Totalscore
		MovieClip mcRewTotalScore = mcModeScore.getChildByName<MovieClip>("mcRewTotalScore");
		localizationUtils.AddTranslationText(mcRewTotalScore.getChildByName<TextField>("tfTotalScoreLabel"), "{reward_total_score}");
		mcRewTotalScore.getChildByName<TextField>("tfTotalScore").text = gameManager.Score.ToString();
		// Returns the panel-sound step counter to its first step.
		rewardAnimSndId = 0;
		
		#region --- CODE PROCESSED ONLY ONE TIME (SCORE CHANGES!!!) ---
		{
			// Turns special championship mode on, clears the progress of whichever mode is active,
			// then saves, so the cleared data is what gets persisted.
			gameManager.persistentData.SpecialChampionshipModeEnabled = true;
			
			if(gameManager.persistentData.SpecialChampionshipMode)
			{
				gameManager.persistentData.ResetSpecialChampionship();
			}
			else
			{
				gameManager.persistentData.Reset();
			}
			
			gameManager.persistentData.Save();
	
			int highScore = gameManager.Score;
			// The continue button stays hidden until OnFinalRewardExec sees two seconds pass from
			// the cheatTimer value set below.
			btPlayAgain.visible = false;
			// The high score is delivered by SendMessage to the object tagged GameManagers.
			GameObject.FindGameObjectWithTag("GameManagers").SendMessage("SaveHighscore", highScore);
		
			cheatTimer = TimeManager.Instance.MasterSource.TotalTime;
   		}
		#endregion
			
		// Norronor logo
		mcNorronorLogo = mcReward.getChildByName<MovieClip>("mcNorronor");

		// Logo animation (set the event listeners one time only)
		if(mcNorronorLogo.hasEventListener(MouseEvent.CLICK) == false)
		{
			// The hasEventListener guard stops a second click handler being added when this state
			// is entered again.
			mcNorronorLogo.addEventListener(MouseEvent.CLICK, OnOffgameBtnsClick);
		}
	}
	
	/// <summary>
	/// Space builds a fake CLICK event whose target is btPlayAgain and passes it to the off-game
	/// click handler. This works even while that button is hidden. The early return skips the timer
	/// check for that frame.
	/// </summary>
	private void OnFinalRewardExec(FiniteStateMachine.FSMObject self, float time)
	{
		if (Input.GetKeyDown(KeyCode.Space))
		{
			CEvent evtDummy = new CEvent(MouseEvent.CLICK);
			// Simulate click and save highscore...
			evtDummy.currentTarget = btPlayAgain;
			OnOffgameBtnsClick(evtDummy);
			return;
		}

		if ((cheatTimer > 0) && ( TimeManager.Instance.MasterSource.TotalTime - cheatTimer > 2))
		{
			// To prevents exploit where player gets to 0 and exits the game with a high score
			cheatTimer = -1f;
			// Reveals the continue and menu buttons once, two seconds after the score save stamped
			// cheatTimer.
			btPlayAgain.visible = true;
			btMenu.visible = true;
		}
	}
	
	private void OnFinalRewardExit(FiniteStateMachine.FSMObject self, float time)
	{
		// Hides and detaches the reward clip, detaches the help clip and drops its reference, then
		// clears lastReward.
		mcReward.visible = false;
		stage.removeChild(mcReward);

		stage.removeChild(mcOffgameHelp);
		mcOffgameHelp = null;

		lastReward = false;
	}
	
	#endregion
	
	public MovieClip InterfaceMc
	{
		get { return mcIngame; }
	}
	
	public int InterfaceHealth
	{
		get { return interfaceHealth; }
		set { interfaceHealth = value; }
	}
	public bool PercentEnergyBarNeeded
	{
		get { return percentEnergyBarNeeded; }
	}

	/// <summary>
	/// Looks up the nav buttons inside the given clip and stores them in the shared fields. Exactly
	/// one of the two sound buttons is shown, depending on SoundsActive.
	/// </summary>
	public void InitNavBarButtons(MovieClip mc)
	{
		btSoundOff = mc.getChildByName<MovieClip>("btSoundOff");
		btSoundOn = mc.getChildByName<MovieClip>("btSoundOn");
		btHelp = mc.getChildByName<MovieClip>("btHelp");
		SetupButton(btHelp);
		btHelpEnabled = true;
		SetupButton(btSoundOff);
		SetupButton(btSoundOn);

		// Shows the sound-on button when sounds are active and the sound-off button otherwise.
		btSoundOn.visible = SoundsManager.Instance.SoundsActive;
		btSoundOff.visible = !SoundsManager.Instance.SoundsActive;
	}
	
	void OnInitRace()
	{
		// Clears the opponent and kill counters at the start of each race.
		totalOpponents = 0;
		killed = 0;
	}

	public void HideNavBarButtons(MovieClip mc)
	{
		bool value;
		value = false;
		// Acts on the nav buttons stored by the last InitNavBarButtons call, not on the mc
		// argument.
		btHelp.visible = value;
		btSoundOn.visible = value;
		btSoundOff.visible = value;
	}

	// Init ingame popup clip
	public void InitIngamePopup()
	{
		// Each gotoAndStop below moves to a different popup frame, so the child lookups that
		// follow find that frame's buttons.
		mcPopupIngame = mcIngame.getChildByName<MovieClip>("mcPopupIngame");
		
		// First find Paused popup
		mcPopupIngame.gotoAndStop(1);
		btYes = mcPopupIngame.getChildByName<MovieClip>("btYes");
		btNo = mcPopupIngame.getChildByName<MovieClip>("btNo");
		SetupButton(btYes);
		SetupButton(btNo);
		
		// Search FirstTime popup
		mcPopupIngame.gotoAndStop(2);
		btPlayPopup = mcPopupIngame.getChildByName<MovieClip>("btPlayPopup");
		SetupButton(btPlayPopup);
		btHelpPopup = mcPopupIngame.getChildByName<MovieClip>("btHelp");
		// Renamed buttons no longer answer to their original names. For that reason ShowPopup
		// tries the original name first and then falls back to the new one.
		btHelpPopup.name = "btHelpPopup";
		SetupButton(btHelpPopup);
		btSounOnPopup = mcPopupIngame.getChildByName<MovieClip>("btSoundOn");
		btSounOnPopup.name = "btSounOnPopup";
		SetupButton(btSounOnPopup);
		btSounOffPopup = mcPopupIngame.getChildByName<MovieClip>("btSoundOff");
		btSounOffPopup.name = "btSounOffPopup";
		SetupButton(btSounOffPopup);
		// The close button is the "btNo" child found on frame 2.
		btX = mcPopupIngame.getChildByName<MovieClip>("btNo");
		SetupButton(btX);
		
		// Search Help ingame popup	
		mcPopupIngame.gotoAndStop(3);
		btPlayHelpIngamePopup = mcPopupIngame.getChildByName<MovieClip>("btPlayPopup");
		// RENAMING!!!
		btPlayHelpIngamePopup.name = "btPlayHelpIngamePopup";
		SetupButton(btPlayHelpIngamePopup);
		
		// The popup stays hidden until ShowPopup makes it visible.
		mcPopupIngame.visible = false;
	}
	
	// Popus Functions
	protected void ShowPopup(string name, bool firstTime)
	{
		// Read before the push, so this is true only when no popup was open. Only then does the
		// intro animation play.
		bool firstPopup = 0 == popups.Count;
		if (firstTime)
		{
			popups.AddLast(name);
			if(!IsAPopupTutorial(name))
			{
				// Only a new popup that is not a tutorial pauses the master clock. Re-showing a
				// popup never pauses it again.
				TimeManager.Instance.MasterSource.Pause();
			}
		}
		

		// Hide Ingame popups
		if(false == IsAPopupTutorial(name))
		{
			mcPopupIngame.visible = true;
			mcPopupTutorial.visible = false;
		}
		else
		{
			// Only the exact name "tutorial" shows the animated tutorial clip. Other names
			// containing "tutorial" hide both clips.
			if("tutorial" == name)
			{
				mcPopupIngame.gotoAndStop("help");
				mcPopupIngame.visible = false;
				mcPopupTutorial.visible = true;
				
				mcPopupTutorial.gotoAndPlay(1);
				
				mcPopupTutorial.addFrameScript("stop", delegate(CEvent n) {
					mcPopupTutorial.gotoAndStop("stop");
				});
			}
			// Other popup tutorial => Controls!!!
			else
			{
				mcPopupIngame.gotoAndStop("help");
				mcPopupIngame.visible = false;
				mcPopupTutorial.visible = false;
			}
		}
		#region --- POPUP TITLEXIT ANIMATIONS (PROCESSED ONLY THE FIRST TIME!!!) ---
		// The first popup plays its intro from frame 1 and holds at "stop". Later popups jump
		// straight to "stop".
		if(firstPopup)
		{
			mcPopupIngame.gotoAndPlay(1);
			mcPopupIngame.addFrameScript("stop", delegate(CEvent n) {
				mcPopupIngame.gotoAndStop("stop");
			});
		}
		else
		{
			mcPopupIngame.gotoAndStop("stop");
		}
		#endregion
		#region --- POPUP TITLES ---
		switch (name)
		{
		case "paused":
			mcPopupIngame.gotoAndStop("paused");
			btPlayPopup = mcPopupIngame.getChildByName<MovieClip>("btPlayPopup");
			SetupButton(btPlayPopup);
			btHelpPopup = mcPopupIngame.getChildByName<MovieClip>("btHelp");
			// Falls back to the renamed child when an earlier setup already renamed this button.
			if(btHelpPopup == null)
			{
				btHelpPopup = mcPopupIngame.getChildByName<MovieClip>("btHelpPopup");
			}
			btHelpPopup.name = "btHelpPopup";
			SetupButton(btHelpPopup);
			btSounOnPopup = mcPopupIngame.getChildByName<MovieClip>("btSoundOn");
			if(btSounOnPopup == null)
			{
				btSounOnPopup = mcPopupIngame.getChildByName<MovieClip>("btSounOnPopup");
			}
			btSounOnPopup.name = "btSounOnPopup";
			SetupButton(btSounOnPopup);
			btSounOffPopup = mcPopupIngame.getChildByName<MovieClip>("btSoundOff");
			if(btSounOffPopup == null)
			{
				btSounOffPopup = mcPopupIngame.getChildByName<MovieClip>("btSounOffPopup");
			}
			btSounOffPopup.name = "btSounOffPopup";
			SetupButton(btSounOffPopup);
			btX = mcPopupIngame.getChildByName<MovieClip>("btNo");
			SetupButton(btX);
			
			btPlayPopup.visible = true;
			
			// Only the button matching the current sound state keeps its listeners. The other
			// loses them and is sent to its "invisible" frame.
			if(SoundsManager.Instance.SoundsActive)
			{
				SetupButton(btSounOnPopup);
				
				RemoveAllEventFromButton(btSounOffPopup);
				btSounOffPopup.gotoAndStop("invisible");
				
			}
			else
			{
				SetupButton(btSounOffPopup);
				
				RemoveAllEventFromButton(btSounOnPopup);
				btSounOnPopup.gotoAndStop("invisible");
			}
			
			localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfPopup"), "{ingame_paused}");
			break;
		case "quit":
			mcPopupIngame.gotoAndStop("quit");
			btYes = mcPopupIngame.getChildByName<MovieClip>("btYes");
			btNo = mcPopupIngame.getChildByName<MovieClip>("btNo");
			SetupButton(btYes);
			SetupButton(btNo);

			// btPlayPopup still refers to the clip found by an earlier setup, and it is hidden for
			// the quit dialog.
			btPlayPopup.visible = false;
			
			localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfPopup"), "{ingame_quit}");
			
			break;
		case "help":
			mcPopupIngame.gotoAndStop("help");
			btPlayHelpIngamePopup = mcPopupIngame.getChildByName<MovieClip>("btPlayPopup");
			if(btPlayHelpIngamePopup == null)
			{
				btPlayHelpIngamePopup = mcPopupIngame.getChildByName<MovieClip>("btPlayHelpIngamePopup");
			}
			btPlayHelpIngamePopup.name = "btPlayHelpIngamePopup";
			SetupButton(btPlayHelpIngamePopup);
			

			localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfHelp1"), "{help_drive}");
			localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfHelp2"), "{help_nitro}");
			localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfOr"), "{or}");
			
			break;
		case "first_tutorial":
			mcPopupIngame.gotoAndStop("help");
			localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfHelp1"), "{help_drive}");
			localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfHelp2"), "{help_nitro}");
			localizationUtils.AddTranslationText(mcPopupIngame.getChildByName<TextField>("tfOr"), "{or}");
			break;
		// The tutorial texts go into the separate tutorial clip, not the shared popup clip.
		case "tutorial":
			// Isolate translation text for this type of popup
			localizationUtils.AddTranslationText(mcPopupTutorial.getChildByName<MovieClip>("mcPopupTutorialIngame").getChildByName<TextField>("tfHelp1"), "{help_drive}");
			localizationUtils.AddTranslationText(mcPopupTutorial.getChildByName<MovieClip>("mcPopupTutorialIngame").getChildByName<TextField>("tfHelp2"), "{help_nitro}");
			localizationUtils.AddTranslationText(mcPopupTutorial.getChildByName<MovieClip>("mcPopupTutorialIngame").getChildByName<TextField>("tfOr"), "{or}");
			
			localizationUtils.AddTranslationText(mcPopupTutorial.getChildByName<MovieClip>("mcPopupTutorialIngame").getChildByName<MovieClip>("mcTutorialTips").getChildByName<TextField>("tfTips"), "{help_finish_race}");
			break;
		}
		#endregion
	}
	
	// Show respective popup
	public void ShowPopup(string name)
	{
		// Check if in the pile
		LinkedListNode<string> item = popups.Find(name);
		// A popup that is already stacked moves to the top without pausing again. For example,
		// with [paused, help], showing paused gives [help, paused] and calls ShowPopup with
		// firstTime false.
		if (null != item)
		{
			// put it at the end
			popups.Remove(item);
			popups.AddLast(item);

			ShowPopup(name, false);
		}
		else
		{
			ShowPopup(name, true);
		}
	}
	
	// Remove top popup
	public string RemovePopup()
	{
		// An empty stack returns null and changes nothing.
		if (0 == popups.Count)
		{
			return null;
		}
		
		string name = popups.Last.Value;
		popups.RemoveLast();
			
		// The shared popup clip is hidden before the next popup, if any, is shown again below.
		mcPopupIngame.visible = false;
	// Hiden buttons pending for appear for the first time
		switch (name)
            {
            case "paused":
                btPlayPopup.visible = false;
                break;
            case "tutorial":
                mcPopupTutorial.visible = false;
                break;
            case "popup_tutorial":
                mcPopupTutorial.visible = false;
                break;
            }
		
		// Non-tutorial popups resume the clock that ShowPopup paused when it first pushed them.
		if (!IsAPopupTutorial(name))
		{
			TimeManager.Instance.MasterSource.Resume();
		}
		if (IsAPopupTutorial(name))
		{
			// Plasy disapear animation
			mcPopupTutorial.gotoAndPlay("stop");
			mcPopupTutorial.addFrameScript("end", delegate(CEvent n) {
				mcPopupTutorial.gotoAndStop(1);
				// ReAllow the pause
				EnableBtnHelp(true);
			});
			EnableBtnHelp(true);
		}

		// If there are still poups left -> show last
		if (popups.Count > 0)
		{
			// The new top popup is shown again with firstTime false, so it is neither pushed nor
			// re-paused. For example, removing quit from [paused, quit] resumes the clock and
			// shows paused again.
			ShowPopup(popups.Last.Value, false);
		}

		return name;
	}

	protected bool IsAPopupTutorial(string name)
	{
		// This is a substring test, so "first_tutorial" and "popup_tutorial" count as tutorials
		// too.
		return ((name.IndexOf("tutorial") > -1)?true:false);
	}

	protected bool IsAQuitPopup(string name)
	{
		return ((name.IndexOf("quit") > -1)?true:false);
	}
	
	public void RemoveAllEventFromButton(MovieClip m)
	{
		// Clears all four mouse event types that the SetupButton overloads attach.
		m.removeAllEventListeners(MouseEvent.MOUSE_UP);
		m.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
		m.removeAllEventListeners(MouseEvent.MOUSE_ENTER);
		m.removeAllEventListeners(MouseEvent.MOUSE_LEAVE);
	}
	//
    public void SetupButton(MovieClip mc)
    {
        // Stripping first means a repeated setup leaves one listener per event instead of adding
        // duplicates.
        RemoveAllEventFromButton(mc);
        mc.gotoAndStop("up");
        mc.addEventListener(MouseEvent.MOUSE_UP, OnBtnsClick);
        mc.addEventListener(MouseEvent.MOUSE_DOWN, OnBtnsDown);
        mc.addEventListener(MouseEvent.MOUSE_ENTER, OnBtnsEnter);
        mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnBtnsLeave);
        mc.mouseEnabled = true;
        // Mouse input on the button's child clips is turned off, leaving mouse handling to the
        // button clip itself.
        mc.mouseChildrenEnabled = false;
    }
	// Special function to allow proper management of popup button's callback
	public void SetupButton(MovieClip mc, EventDispatcher.EventCallback BtnUpCallback)
    {
        RemoveAllEventFromButton(mc);
        mc.gotoAndStop("up");
        // Same as the overload above, except the caller supplies the mouse-up handler in place of
        // OnBtnsClick.
        mc.addEventListener(MouseEvent.MOUSE_UP,BtnUpCallback);	// Extra callback passed as parameter!!!
        mc.addEventListener(MouseEvent.MOUSE_DOWN, OnBtnsDown);
        mc.addEventListener(MouseEvent.MOUSE_ENTER, OnBtnsEnter);
        mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnBtnsLeave);
        mc.mouseEnabled = true;
        mc.mouseChildrenEnabled = false;
    }
	//
	public void DisableButton(MovieClip mc)
    {
        // Removes the listeners, turns off mouse input and leaves the button on its "up" frame.
        RemoveAllEventFromButton(mc);
        mc.mouseEnabled = false;
        mc.gotoAndStop("up");
    }
    public void GhostButton(MovieClip mc)
    {
        mc.mouseEnabled = false;
        RemoveAllEventFromButton(mc);
        // Like DisableButton, but it shows the "gh" frame instead of "up".
        mc.gotoAndStop("gh");
    }
}
