/*
 * Drives the off-game menu screens, the level-loading screen and the setup of every vehicle before
 * a race. Off-game buttons move through the frame labels "up", "ov" and "dn" through four mouse
 * handlers, and only a full press runs an action chosen by the button's name. Localized buttons
 * are routed to the OnTranslationBtns handlers instead. LoadLevel streams and loads the scene
 * while driving the loading text, the bar and the map animation, then clears the stage, loads the
 * vehicles and notifies the managers. CreateVehicleSetupInfo builds one record per vehicle slot,
 * and SetupVehicle uses each record to configure components, textures, race-data registries and
 * progress markers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;
using pumpkin.swf;
using UnityEngine;

public partial class RR_Interface : FiniteStateMachine
{
	/// <summary>
	/// The bar frame equals the value. isTurboFull latches, so the bonus animation starts only when
	/// the value crosses up to 100 and resets when it drops below 100. For example, 99 then 100
	/// plays the animation, 100 then 120 does nothing, and 120 then 80 returns the bonus clip to
	/// frame 1.
	/// </summary>
	private void UpdateTurboBar(int value)
	{
		this.mcTurboBar.gotoAndStop(value);
		if (this.isTurboFull)
		{
			if (value < 100)
			{
				this.isTurboFull = false;
				this.mcBonusNitro.gotoAndStop(1);
			}
		}
		else if (value >= 100)
		{
			this.mcBonusNitro.gotoAndStop(2);
			MovieClip mcNitroBonusAnim = this.mcBonusNitro.getChildByName<MovieClip>("mcNitroBonusAnim");
			mcNitroBonusAnim.gotoAndStop("start");
			// At the "end" frame this callback parks the clip on "end", replaces its own frame
			// script with an empty one so a later pass over "end" does nothing, and stops
			// playback.
			this.mcNitroBonusAnimEventCallback = delegate(CEvent n)
			{
				mcNitroBonusAnim.gotoAndStop("end");
				mcNitroBonusAnim.addFrameScript("end", delegate(CEvent m)
				{
				});
				mcNitroBonusAnim.stop();
			};
			// The end script is registered before play() so it is already in place when playback
			// reaches "end".
			mcNitroBonusAnim.addFrameScript("end", this.mcNitroBonusAnimEventCallback);
			mcNitroBonusAnim.play();
			this.isTurboFull = true;
		}
	}

	public void SetState(int state)
	{
		base.State = state;
	}

    // Pantallas
	public void InitOffgame(string offgameLabel)
	{
	    // The previous off-game clip is removed before a new one is built, so only one is on
	    // stage. The popup, nav bar and menu button are then looked up on the fresh clip, so they
	    // must be fetched after it is created.
	    stage.removeChild(mcOffgame);
	    mcOffgame = new MovieClip(SWFPath + "mcOffgameClass");
	    stage.addChild(mcOffgame);
	    mcPopupOffgame = mcOffgame.getChildByName<MovieClip>("mcPopupOffgame");
	    mcPopupOffgame.gotoAndStop(offgameLabel);
	    InitNavBarButtons(mcOffgame);
	    btMenu = mcOffgame.getChildByName<MovieClip>("btMenu");
	    SetupOffgameButton(btMenu);
	}

	public void SetupOffgameButton(MovieClip mc, string txt = "")
	{
		// Existing listeners are cleared first, so calling this again on the same clip does not
		// stack handlers. With child input disabled, the button itself, not its inner clips, takes
		// the pointer events, which the handlers read through currentTarget and its name.
		this.RemoveAllEventFromButton(mc);
		mc.mouseEnabled = true;
		mc.mouseChildrenEnabled = false;
		mc.gotoAndStop("up");
		mc.addEventListener(MouseEvent.MOUSE_DOWN, OnOffgameBtnsDown);
		mc.addEventListener(MouseEvent.MOUSE_UP, OnOffgameBtnsClick);
		mc.addEventListener(MouseEvent.MOUSE_ENTER, OnOffgameBtnsEnter);
		mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnOffgameBtnsLeave);
	}

	public void OnTranslationBtnsEnter(LocalizedButton bt)
	{
		// For championship and endurance, the hover label is shown and aligned to the stage x of
		// the button's left part. localToGlobal converts that point from button space to stage
		// space.
		switch (bt.mc.name)
		{
		case "btChampionship":
			this.mcLabelChampionship.visible = true;
			Vector2 championshipPos = this.btChampionship.localToGlobal(new Vector2(this.btChampionship.getChildByName<MovieClip>("mcButtonLeft").x, 0f));
			this.mcLabelChampionship.x = championshipPos.x;
			break;
		case "btEndurance":
			this.mcLabelEndurance.visible = true;
			Vector2 endurancePos = this.btPlayEnduranceSP.localToGlobal(new Vector2(this.btPlayEnduranceSP.getChildByName<MovieClip>("mcButtonLeft").x, 0f));
			this.mcLabelEndurance.x = endurancePos.x;
			break;
		case "btGarage":
			// The garage glow is set from whether an unlocked car has not yet been shown. The
			// leave handler does the same, so hovering never changes the glow.
			if (this.garage.UnlockedCarUnshowed())
			{
				this.btRewardGarage.getChildByName<MovieClip>("mcButtonFill").getChildByName<MovieClip>("mcGlow").visible = true;
				this.btRewardGarage.getChildByName<MovieClip>("mcButtonRight").getChildByName<MovieClip>("mcGlow").visible = true;
				this.btRewardGarage.getChildByName<MovieClip>("mcButtonLeft").getChildByName<MovieClip>("mcGlow").visible = true;
			}
			else
			{
				this.btRewardGarage.getChildByName<MovieClip>("mcButtonFill").getChildByName<MovieClip>("mcGlow").visible = false;
				this.btRewardGarage.getChildByName<MovieClip>("mcButtonRight").getChildByName<MovieClip>("mcGlow").visible = false;
				this.btRewardGarage.getChildByName<MovieClip>("mcButtonLeft").getChildByName<MovieClip>("mcGlow").visible = false;
			}
			break;
		}
	}

	public void OnTranslationBtnsLeave(LocalizedButton bt)
	{
		// Leave hides the hover labels and recomputes the garage glow the same way as enter.
		switch (bt.mc.name)
		{
		case "btChampionship":
			this.mcLabelChampionship.visible = false;
			break;
		case "btEndurance":
			this.mcLabelEndurance.visible = false;
			break;
		case "btGarage":
			if (this.garage.UnlockedCarUnshowed())
			{
				this.btRewardGarage.getChildByName<MovieClip>("mcButtonFill").getChildByName<MovieClip>("mcGlow").visible = true;
				this.btRewardGarage.getChildByName<MovieClip>("mcButtonRight").getChildByName<MovieClip>("mcGlow").visible = true;
				this.btRewardGarage.getChildByName<MovieClip>("mcButtonLeft").getChildByName<MovieClip>("mcGlow").visible = true;
			}
			else
			{
				this.btRewardGarage.getChildByName<MovieClip>("mcButtonFill").getChildByName<MovieClip>("mcGlow").visible = false;
				this.btRewardGarage.getChildByName<MovieClip>("mcButtonRight").getChildByName<MovieClip>("mcGlow").visible = false;
				this.btRewardGarage.getChildByName<MovieClip>("mcButtonLeft").getChildByName<MovieClip>("mcGlow").visible = false;
			}
			break;
		}
	}

	public void OnTranslationBtnsClick(LocalizedButton bt)
	{
		// Ghost buttons still get events, but a click on one is dropped before any sound or
		// action.
		if (bt.GetButtonState() == LocalizedButton.ButtonState.ghost_with_events)
		{
			return;
		}
		this.offgameSoundsManager.SendMessage("PlayClick");
		switch (bt.mc.name)
		{
		case "btGarage":
			this.LoadGarage();
			break;
		case "btContinue":
			if (this.lastReward)
			{
				base.State = FinalRewardPage;
			}
			else
			{
				base.State = ChooseRace;
			}
			break;
		case "btContinueChampionship":
			// Continuing restores the score from the saved championship total before the exit
			// animation starts.
			this.gameManager.Score = this.gameManager.persistentData.TotalScore;
			this.gameManager.persistentData.SpecialChampionshipMode = false;
			this.StartExitAnimation("btContinueChampionship");
			break;
		case "btCarUnlockedContinue":
			this.HideCarUnlockedPopup();
			break;
		case "btGoSee":
			if (this.unlockPopupType == RR_Interface.UnlockPopupType.Vehicle)
			{
				this.HideCarUnlockedPopup();
				this.LoadGarage();
			}
			else if (this.unlockPopupType == RR_Interface.UnlockPopupType.WonderingModeUnloked)
			{
				this.HideCarUnlockedPopup();
				this.inWonderingMode = true;
				base.State = ChooseRace;
			}
			break;
		case "btChampionship":
			// A visible continue button means a run is in progress, so a new-game confirmation
			// popup is shown instead of wiping data. The mode flag is set on both paths.
			if (this.btContinueChampionship.visible)
			{
				this.gameManager.persistentData.SpecialChampionshipMode = false;
				this.mcPopupNewGame.visible = true;
			}
			else
			{
				// For a fresh start the steps run in this order: reset, choose vehicle 0,
				// initialize, zero the score, and save before the exit animation begins.
				this.gameManager.persistentData.SpecialChampionshipMode = false;
				this.gameManager.persistentData.Reset();
				this.gameManager.persistentData.Vehicle = 0;
				this.gameManager.persistentData.InitializeChampionship();
				this.gameManager.Score = 0;
				this.gameManager.persistentData.Save();
				this.StartExitAnimation("btChampionship");
			}
			break;
		case "btEndurance":
			// This mirrors the championship case but with the special mode flag set to true and
			// the special championship data reset.
			if (this.btContinueEnduranceSP.visible)
			{
				this.gameManager.persistentData.SpecialChampionshipMode = true;
				this.mcPopupNewGame.visible = true;
			}
			else
			{
				this.gameManager.persistentData.SpecialChampionshipMode = true;
				this.gameManager.persistentData.ResetSpecialChampionship();
				this.gameManager.persistentData.InitializeSpecialChampionship();
				this.gameManager.Score = 0;
				this.gameManager.persistentData.Save();
				this.StartExitAnimation("btEndurance");
			}
			break;
		case "btContinueEndurance":
			// Continuing endurance restores the score from the special championship total.
			this.gameManager.Score = this.gameManager.persistentData.TotalScoreSpecialChampionship;
			this.gameManager.persistentData.SpecialChampionshipMode = true;
			this.StartExitAnimation("btContinueEndurance");
			break;
		case "btMoreGames":
			// Opens an external page in a new browser window through the host page's JavaScript,
			// then starts a tracking coroutine.
			Application.ExternalEval("window.open('http://www.norronor.com','_blank')");
			base.StartCoroutine(this.TrackEvent(track_moregames_button));
			break;
		}
	}

	public void OnOffgameBtnsClick(CEvent evt)
	{
		MovieClip button = evt.currentTarget as MovieClip;
		// A release counts only when the same button first got MOUSE_DOWN while in "ov"; a release
		// dragged in from elsewhere is ignored. A CLICK (the logo's only listener) is a whole press.
		if (evt.type != MouseEvent.CLICK && !button.currentLabel.Equals("dn"))
		{
			return;
		}
		// The button returns to "ov" because the pointer is still over it after the release.
		button.gotoAndStop("ov");
		this.offgameSoundsManager.SendMessage("PlayClick");
		switch (button.name)
		{
		case "btMenu":
		case "btMenuReward":
			base.StartCoroutine(this.ReturnToStartPage("empty_scene"));
			break;
		case "btBack":
			this.HideOffgameHelp();
			break;
		case "mcNorronorLogo":
		case "mcNorronor":
			// The logo does nothing while the in-game page is active.
			if (base.State != IngamePage)
			{
				base.StartCoroutine(this.TrackEvent(track_norronorlogo_button));
				Application.ExternalEval("window.open('http://www.norronor.com','_blank')");
			}
			break;
		case "btContinue":
			// btContinue acts here only in the Garage state. In any other state this handler
			// ignores it.
			if (base.State == Garage)
			{
				this.GarageExitAnimation();
			}
			break;
		case "btTryAgain":
		case "btRewardContinue":
			// Page 1 is the first reward page. Pressing here hides the feedback, moves to page 2,
			// and plays each rank animation, each parking on its "end" frame.
			if (this.rewardPageId == 1)
			{
				this.mcFeedbackAnim.getChildByName<MovieClip>("mcFeedback").visible = false;
				this.rewardPageId++;
				this.SetupRewardPages();
				MovieClip mcRaceRank = this.mcRewardAnim.getChildByName<MovieClip>("mcRaceRank");
				mcRaceRank.gotoAndPlay("start");
				mcRaceRank.addFrameScript("end", delegate(CEvent n)
				{
					mcRaceRank.gotoAndStop("end");
				});
				MovieClip mcModeRank = this.mcRewardAnim.getChildByName<MovieClip>("mcModeRank");
				mcModeRank.gotoAndPlay("start");
				mcModeRank.addFrameScript("end", delegate(CEvent n)
				{
					mcModeRank.gotoAndStop("end");
				});
				this.btMenuReward.visible = true;
				this.btRewardContinue.visible = true;
				// The garage animation plays only outside the special mode. When it ends, calling
				// enter and then leave on the garage button refreshes its glow.
				if (!this.gameManager.persistentData.SpecialChampionshipMode)
				{
					this.mcGarageAnim.gotoAndPlay("start");
					this.mcGarageAnim.addFrameScript("end", delegate(CEvent n)
					{
						this.mcGarageAnim.gotoAndStop("end");
						this.OnTranslationBtnsEnter(this.btRewardGarageTranslationButton);
						this.OnTranslationBtnsLeave(this.btRewardGarageTranslationButton);
					});
				}
			}
			else if (this.lastReward)
			{
				base.State = FinalRewardPage;
			}
			else
			{
				base.State = ChooseRace;
			}
			break;
		case "btNegRewardGarage":
		case "btRewardGarage":
			this.LoadGarage();
			break;
		case "btPlayAgain":
			base.StartCoroutine(this.ReturnToStartPage("empty_scene"));
			break;
		case "btHighscore":
			// Requests the highscore display with a zero score and an empty name.
			GameObject.FindGameObjectWithTag("GameManagers").SendMessage("ShowHighscores", new NorronorAPIManager.HighscoreData(0u, string.Empty));
			break;
		case "btGarage":
			this.LoadGarage();
			break;
		}
	}

	public void OnOffgameBtnsDown(CEvent evt)
	{
		MovieClip button = evt.currentTarget as MovieClip;
		// A press counts only if the button is already in "ov". Enter sets "ov" only while the
		// mouse button is up, so a press that starts elsewhere and is dragged in never reaches
		// "dn".
		if (!button.currentLabel.Equals("ov"))
		{
			return;
		}
		button.gotoAndStop("dn");
	}

    public void OnOffgameBtnsEnter(CEvent evt)
    {
        MovieClip button = evt.currentTarget as MovieClip;
        // Input.GetMouseButton(0) is true while the left mouse button is held.
        if (!Input.GetMouseButton(0))
        {
            button.gotoAndStop("ov");
        }
    }

    public void OnOffgameBtnsLeave(CEvent evt)
    {
        MovieClip button = evt.currentTarget as MovieClip;
        // Leaving resets the button to "up". If the pointer comes back still pressed, enter leaves
        // it on "up", so dragging out cancels the pending press.
        button.gotoAndStop("up");
    }

	public void SetSmallButtonChildrenState(MovieClip mc, string stateLabel)
	{
		// The clip and its three named part clips all move to the same label, and each of those
		// children must exist.
		mc.gotoAndStop(stateLabel);
		mc.getChildByName<MovieClip>("mcButtonSmallRightUp").gotoAndStop(stateLabel);
		mc.getChildByName<MovieClip>("mcButtonSmallLeftUp").gotoAndStop(stateLabel);
		mc.getChildByName<MovieClip>("mcButtonSmallFillUp").gotoAndStop(stateLabel);
	}

    // Fin pantallas

	private IEnumerator LoadLevel(string sceneName)
	{
		// The level index and the later texts come from the active mode. The prefix reads "mode |
		// track N/max | loading ", so level 2 shows track 3.
		int currentLevel = (!this.gameManager.persistentData.SpecialChampionshipMode) ? this.gameManager.persistentData.Level : this.gameManager.persistentData.LevelSpecialChampionship;
		string loadingTextPrefix = string.Empty;
		loadingTextPrefix += ((!this.gameManager.persistentData.SpecialChampionshipMode) ? Localizations.Instance.getString("play_championship") : Localizations.Instance.getString("play_endurance"));
		loadingTextPrefix += " | ";
		loadingTextPrefix = loadingTextPrefix + Localizations.Instance.getString("track") + " " + (currentLevel + 1) + "/" + this.gameManager.levelMax;
		loadingTextPrefix += " | ";
		loadingTextPrefix = loadingTextPrefix + Localizations.Instance.getString("loading") + " ";
		// The map animation segment for this level runs from label startTrack{level} to
		// startTrack{level+1}, and level 0 starts at frame 1. incrementPercent is frames per
		// percent. For example, start 40 and end 90 give 0.5, so 60% shows frame 70.
		int startFrame = 1;
		if (currentLevel > 0)
		{
			startFrame = this.mcMapCheckAnim.getFrameLabel("startTrack" + currentLevel);
		}
		int endFrame = this.mcMapCheckAnim.getFrameLabel("startTrack" + (currentLevel + 1));
		float incrementPercent = Mathf.Clamp(((float)endFrame - startFrame) / 100f, 0f, 100f);
		this.mcMapCheckAnim.gotoAndStop(startFrame);
		// Phase one covers streaming: progress 0..1 maps to 0..10%, capped by fakeLoadingFrame.
		while (!Application.CanStreamedLevelBeLoaded(sceneName))
		{
			float streamPerc = Application.GetStreamProgressForLevel(sceneName);
			this.currentLoadingFrame = Mathf.Min(Mathf.RoundToInt(streamPerc * 10f), this.fakeLoadingFrame);
			if (this.tfLoading != null)
			{
				this.tfLoading.text = loadingTextPrefix + this.currentLoadingFrame + "%";
			}
			if (this.mcLoadingBar != null)
			{
				this.mcLoadingBar.gotoAndStop(this.currentLoadingFrame);
			}
			if (this.mcMapCheckAnim != null)
			{
				this.mcMapCheckAnim.gotoAndStop(startFrame + (int)(this.currentLoadingFrame * incrementPercent));
			}
			yield return new WaitForEndOfFrame();
		}
		// The parent is notified before the async load begins.
		base.transform.parent.SendMessage("OnLoadNewLevel");
		AsyncOperation asyncOp = Application.LoadLevelAsync(sceneName);
		while (!asyncOp.isDone)
		{
			// Phase two maps async progress onto 10..100%, capped by fakeLoadingFrame. For
			// example, progress 0.5 gives 10 + 45 = 55.
			this.currentLoadingFrame = Mathf.Min(10 + Mathf.RoundToInt(asyncOp.progress * 90f), this.fakeLoadingFrame);
			if (this.tfLoading != null)
			{
				this.tfLoading.text = loadingTextPrefix + this.currentLoadingFrame + "%";
			}
			if (this.mcLoadingBar != null)
			{
				this.mcLoadingBar.gotoAndStop(this.currentLoadingFrame);
			}
			if (this.mcMapCheckAnim != null)
			{
				this.mcMapCheckAnim.gotoAndStop(startFrame + (int)(this.currentLoadingFrame * incrementPercent));
			}
			yield return new WaitForEndOfFrame();
		}
		// Phase three runs only while minLoadingTime is positive, and this loop changes neither
		// minLoadingTime nor fakeLoadingFrame beyond raising it to at least the frame reached, so
		// the display never moves backwards. The map offset is clamped to 1..100 frames past the
		// start.
		int frameReached = this.currentLoadingFrame;
		if (this.minLoadingTime > 0f)
		{
			while (this.minLoadingTime > 0f)
			{
				this.fakeLoadingFrame = Mathf.Max(frameReached, this.fakeLoadingFrame);
				if (this.tfLoading != null)
				{
					this.tfLoading.text = loadingTextPrefix + this.fakeLoadingFrame + "%";
				}
				if (this.mcLoadingBar != null)
				{
					this.mcLoadingBar.gotoAndStop(this.fakeLoadingFrame);
				}
				if (this.mcMapCheckAnim != null)
				{
					int nextFrame = Mathf.Clamp((int)(this.fakeLoadingFrame * incrementPercent), 1, 100);
					this.mcMapCheckAnim.gotoAndStop(startFrame + nextFrame);
				}
				yield return new WaitForEndOfFrame();
			}
		}
		// Once loading is done, the display is forced to 100% and the map animation jumps to this
		// track's end label.
		if (this.tfLoading != null)
		{
			this.tfLoading.text = loadingTextPrefix + "100%";
		}
		if (this.mcLoadingBar != null)
		{
			this.mcLoadingBar.gotoAndStop(100);
		}
		if (this.mcMapCheckAnim != null)
		{
			this.mcMapCheckAnim.gotoAndStop(endFrame);
		}
		// The stage is cleared and one frame passes before the vehicles load. The managers are
		// then notified, and the state returns to the start page if the message asks for it.
		this.ClearStage();
		yield return new WaitForEndOfFrame();
		this.LoadVehicles();
		GameObject.FindGameObjectWithTag("GameManagers").SendMessage("OnLevelStarted_Managers", this.startLevelMsg);
		if (this.startLevelMsg.goToStartPage)
		{
			base.State = StartPage;
		}
		yield break;
	}

	public void SetupVehicle(GameObject vehicleGo, RR_GameManager.VehicleSetupInfo vehicleSetupInfo)
	{
		GameObject chassis = null;
		GameObject chassisRb = null;
		// "veh_chassis_rb" is checked first because it also starts with "veh_chassis". The scan
		// stops as soon as both children are found.
		for (int i = 0; i < vehicleGo.transform.childCount; i++)
		{
			Transform child = vehicleGo.transform.GetChild(i);
			if (child.name.StartsWith("veh_chassis_rb"))
			{
				chassisRb = child.gameObject;
				if (chassis != null)
				{
					break;
				}
			}
			else if (child.name.StartsWith("veh_chassis"))
			{
				chassis = child.gameObject;
				if (chassisRb != null)
				{
					break;
				}
			}
		}
		// Opponents lose the player signalling and turbo components and gain AiTurbo. The player
		// instead gains camera events, the draft controller on FxSpeed and the effects manager.
		// Side trails are turned off in both branches.
		if (!vehicleGo.CompareTag("Player"))
		{
			UnityEngine.Object.DestroyImmediate(chassisRb.GetComponent<PlayerEventSignalerToWorld>());
			UnityEngine.Object.DestroyImmediate(chassisRb.GetComponent<TurboBoost>());
			chassisRb.AddComponent<AiTurbo>();
			chassisRb.transform.parent.transform.Find("veh_chassis").transform.Find("SideTrails").gameObject.SetActive(false);
		}
		else
		{
			chassisRb.transform.parent.transform.Find("veh_chassis").transform.Find("SideTrails").gameObject.SetActive(false);
			chassisRb.AddComponent<PrecipiceSpecialCamEvents>();
			chassis.transform.Find("FxSpeed").gameObject.AddComponent<DraftController>();
			chassis.transform.parent.gameObject.AddComponent<PlayerEffectsManger>();
		}
		AIBalancer aiBalancer = chassisRb.GetComponent<AIBalancer>();
		// The level coefficient is 0.9 only in scene "level_1" and 1 elsewhere. vehicleId is the
		// slot index, so slots 4 and up get the wider skill range from -0.25 to 0.35.
		aiBalancer.levelSkillCoeff = ((!Application.loadedLevelName.Equals("level_1")) ? 1f : 0.9f);
		aiBalancer.vehicleSkill = vehicleSetupInfo.skill;
		if (vehicleSetupInfo.vehicleId >= 4)
		{
			aiBalancer.minSkill = -0.25f;
			aiBalancer.maxSkill = 0.35f;
		}
		else
		{
			aiBalancer.minSkill = -0.05f;
			aiBalancer.maxSkill = 0.2f;
		}
		aiBalancer.nearDistance = 2f;
		aiBalancer.backDistance = 8f;
		aiBalancer.frontDistance = 30f;
		// The player's opponentConf is -1, so ChangeVehicleTexture returns at once for the player.
		this.ChangeVehicleTexture(vehicleGo, vehicleSetupInfo.vehicleStrId, vehicleSetupInfo.opponentConf);
		// One VehicleRaceData is added and registered both in the RacingManager list and in
		// vehiclesRaceData against its setup record. The player's instance is also kept
		// separately.
		chassisRb.AddComponent<VehicleRaceData>();
		RacingManager.Instance.vehicles.Add(chassisRb.GetComponent<VehicleRaceData>());
		this.vehiclesRaceData.Add(chassisRb.GetComponent<VehicleRaceData>(), vehicleSetupInfo);
		if (vehicleGo.CompareTag("Player"))
		{
			this.playerVehicleRaceData = chassisRb.GetComponent<VehicleRaceData>();
		}
		chassisRb.GetComponent<VehicleCollisionHandler>().strength = this.gameManager.GetVehicleStrength(vehicleSetupInfo.vehicleStrId);
		// Each vehicle gets a progress marker drawn with its colour label and bound to its track
		// data. The markers are appended in setup order.
		RR_Interface.TrackCheckInfo trackCheckInfo = new RR_Interface.TrackCheckInfo();
		trackCheckInfo.mc = new MovieClip(this.SWFPath + "mcProgressCheckClass");
		string vehicleFrameLabel = this.GetVehicleFrameLabel(vehicleSetupInfo);
		trackCheckInfo.mc.gotoAndStop(vehicleFrameLabel);
		trackCheckInfo.trackData = chassisRb.GetComponent<VehicleTrackData>();
		this.trackChecks.Add(trackCheckInfo);
	}

	/// <summary>
	/// Places 1 to 9 give 11000 minus 1000 per place, so place 3 gives 8000. Any other position
	/// gives 0.
	/// </summary>
	private int GetRewardPlacementScore(int position)
	{
		int result = 0;
		switch (position)
		{
		case 1:
			result = 10000;
			break;
		case 2:
			result = 9000;
			break;
		case 3:
			result = 8000;
			break;
		case 4:
			result = 7000;
			break;
		case 5:
			result = 6000;
			break;
		case 6:
			result = 5000;
			break;
		case 7:
			result = 4000;
			break;
		case 8:
			result = 3000;
			break;
		case 9:
			result = 2000;
			break;
		}
		return result;
	}

	/// <summary>
	/// Places 1 to 9 give 11 minus the place, so place 1 gives 10 and place 9 gives 2. Any other
	/// position gives 0.
	/// </summary>
	private int GetPlacementRankScore(int position)
	{
		int result = 0;
		switch (position)
		{
		case 1:
			result = 10;
			break;
		case 2:
			result = 9;
			break;
		case 3:
			result = 8;
			break;
		case 4:
			result = 7;
			break;
		case 5:
			result = 6;
			break;
		case 6:
			result = 5;
			break;
		case 7:
			result = 4;
			break;
		case 8:
			result = 3;
			break;
		case 9:
			result = 2;
			break;
		}
		return result;
	}

	private string GetPilotName(RR_GameManager.VehicleSetupInfo vehicleSetupInfo)
	{
		// Opponents use a key built from their colour label. For example, a rally with conf 0
		// gives "{white_player_name}".
		string result = Localizations.Instance.replaceText("{norronor_player_name}");
		if (!vehicleSetupInfo.isPlayer)
		{
			string vehicleFrameLabel = this.GetVehicleFrameLabel(vehicleSetupInfo);
			result = Localizations.Instance.replaceText("{" + vehicleFrameLabel + "_player_name}");
		}
		return result;
	}

	private string GetVehicleFrameLabel(RR_GameManager.VehicleSetupInfo vehicleSetupInfo)
	{
		// The player is always "orange". An opponent takes the first colour of its type when conf
		// is 0 and the second for any other conf. An unknown type keeps "orange".
		string result = "orange";
		if (!vehicleSetupInfo.isPlayer)
		{
			switch (vehicleSetupInfo.vehicleStrId)
			{
			case "rally":
				if (vehicleSetupInfo.opponentConf == 0)
				{
					result = "white";
				}
				else
				{
					result = "red";
				}
				break;
			case "truck":
				if (vehicleSetupInfo.opponentConf == 0)
				{
					result = "black";
				}
				else
				{
					result = "cyan";
				}
				break;
			case "buggy":
				if (vehicleSetupInfo.opponentConf == 0)
				{
					result = "blue";
				}
				else
				{
					result = "purple";
				}
				break;
			case "quad":
				if (vehicleSetupInfo.opponentConf == 0)
				{
					result = "green";
				}
				else
				{
					result = "yellow";
				}
				break;
			}
		}
		return result;
	}

	public void ChangeVehicleTexture(GameObject opponent, string opponentType, int opponentIdx)
	{
		// A negative index, which marks the player, leaves the textures untouched. Each type's
		// texture asset is loaded on first use and then kept in its field.
		if (opponentIdx < 0)
		{
			return;
		}
		GameObject chassis = opponent.transform.Find("veh_chassis").gameObject;
		Material material = chassis.GetComponent<Renderer>().material;
		OpponentTexturesList opponentTexturesList = null;
		switch (opponentType)
		{
		case "rally":
			if (this.rallyAssets == null)
			{
				this.rallyAssets = this.gameManager.LoadAsset("OpponentTexturesRally");
			}
			opponentTexturesList = this.rallyAssets.GetComponent<OpponentTexturesList>();
			// Rally also sets its window texture, and quad sets the pilot helmet and body textures
			// by index.
			GameObject shields = chassis.transform.Find("fiesta_shields").gameObject;
			shields.GetComponent<Renderer>().material.mainTexture = opponentTexturesList.GetTextureByName("rallyWindows0");
			break;
		case "truck":
			if (this.truckAssets == null)
			{
				this.truckAssets = this.gameManager.LoadAsset("OpponentTexturesTruck");
			}
			opponentTexturesList = this.truckAssets.GetComponent<OpponentTexturesList>();
			break;
		case "buggy":
			if (this.buggyAssets == null)
			{
				this.buggyAssets = this.gameManager.LoadAsset("OpponentTexturesBuggy");
			}
			opponentTexturesList = this.buggyAssets.GetComponent<OpponentTexturesList>();
			break;
		case "quad":
			if (this.quadAssets == null)
			{
				this.quadAssets = this.gameManager.LoadAsset("OpponentTexturesQuad");
			}
			opponentTexturesList = this.quadAssets.GetComponent<OpponentTexturesList>();
			GameObject quadPilot = chassis.transform.parent.transform.Find("quad_playerRoot").transform.Find("quad_pilot").gameObject;
			GameObject helmet = quadPilot.transform.Find("helmet").gameObject;
			GameObject pilotBody = quadPilot.transform.Find("quad_pilot 1").gameObject;
			helmet.GetComponent<Renderer>().material.mainTexture = opponentTexturesList.GetTextureByName("quadPilotHelmet" + opponentIdx);
			pilotBody.GetComponent<Renderer>().material.mainTexture = opponentTexturesList.GetTextureByName("quadPilot" + opponentIdx);
			break;
		}
		// The body texture name is type plus index, such as "truck1". An unknown type leaves the
		// material as it was, but the change message is still sent, and no receiver is required.
		if (opponentTexturesList != null)
		{
			material.mainTexture = opponentTexturesList.GetTextureByName(opponentType + opponentIdx);
		}
		opponent.SendMessage("OnCarMaterialChanged", SendMessageOptions.DontRequireReceiver);
	}

	public List<RR_GameManager.VehicleSetupInfo> CreateVehicleSetupInfo()
	{
		// One record is made per slot, and the last slot is the player. Skill comes from the
		// active mode's array at the slot index.
		List<RR_GameManager.VehicleSetupInfo> setupInfos = new List<RR_GameManager.VehicleSetupInfo>();
		int rallyCount = 0;
		int truckCount = 0;
		int buggyCount = 0;
		int quadCount = 0;
		for (int i = 0; i < RR_GameManager.PlayerPersistentData.numVehicles; i++)
		{
			RR_GameManager.VehicleSetupInfo vehicleSetupInfo = new RR_GameManager.VehicleSetupInfo();
			bool isPlayer = i == RR_GameManager.PlayerPersistentData.numVehicles - 1;
			vehicleSetupInfo.isPlayer = isPlayer;
			vehicleSetupInfo.skill = ((!this.gameManager.persistentData.SpecialChampionshipMode) ? this.gameManager.persistentData.skills[i] : this.gameManager.persistentData.skillsSpecialChampionship[i]);
			// An opponent's vehicle type follows its slot index. The player's comes from the saved
			// vehicle, or in the special mode from the special championship vehicle list at the
			// current special level.
			vehicleSetupInfo.vehicleStrId = ((!isPlayer) ? this.gameManager.GetVehicleStringId(i) : this.gameManager.GetVehicleStringId((!this.gameManager.persistentData.SpecialChampionshipMode) ? this.gameManager.persistentData.Vehicle : RR_GameManager.PlayerPersistentData.specialChampionshipVehicles[this.gameManager.persistentData.LevelSpecialChampionship]));
			vehicleSetupInfo.vehicleId = i;
			int opponentConf = -1;
			// opponentConf counts opponents of the same type in slot order, so slots of rally,
			// rally and truck get 0, 1 and 0. The player keeps -1.
			if (!isPlayer)
			{
				switch (vehicleSetupInfo.vehicleStrId)
				{
				case "rally":
					opponentConf = rallyCount;
					rallyCount++;
					break;
				case "truck":
					opponentConf = truckCount;
					truckCount++;
					break;
				case "buggy":
					opponentConf = buggyCount;
					buggyCount++;
					break;
				case "quad":
					opponentConf = quadCount;
					quadCount++;
					break;
				}
			}
			vehicleSetupInfo.opponentConf = opponentConf;
			setupInfos.Add(vehicleSetupInfo);
		}
		return setupInfos;
	}
}
