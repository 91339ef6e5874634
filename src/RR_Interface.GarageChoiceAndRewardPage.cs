/*
 * Runs the garage's vehicle-choice screen and the post-race reward screens of RR_Interface. The
 * garage arrows send ChangeVehicle with +1 or -1 to LevelRoot. OnChangeVehicleEnter and
 * OnChangeVehicleExit turn the arrows off and back on around each change. The garage enter and
 * exit animations lock input until mcContinueAnim reaches its end or start frame, and the exit
 * then picks the next state from lastReward. OnRewardEnter builds the reward clip, computes the
 * score breakdown, fills the race and championship ranking tables, adds rank points, advances the
 * level and saves. OnRewardExec slides the page and maps Space to Continue; the lost-race screen
 * restores the saved total and submits the race score as a highscore.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using pumpkin.events;
using pumpkin.display;

using Text = pumpkin.text.TextField;
using TextFormat = pumpkin.text.TextFormat;
using MovieClip = pumpkin.display.MovieClip;

public partial class RR_Interface : FiniteStateMachine {

    /// <summary>
    /// Shared click handler for both garage arrows. It acts only when the clicked clip is on its
    /// "dn" label; with any other label it returns before the click sound and the vehicle change.
    /// </summary>
    private void OnGarageBtChooseRightLeft(CEvent evt) {
        var sender = evt.currentTarget as MovieClip;
        if (!((sender)).currentLabel.Equals("dn")) {
            return;
        }
        // sfx
        offgameSoundsManager.SendMessage("PlayClick");
        // The button is moved to "ov" before the broadcast, so a second click on the same clip
        // fails the "dn" check until the clip is back on that label.
        sender.gotoAndStop("ov");
        // Direction is chosen by reference: btChooseRight sends +1, and any other sender (the left
        // arrow) sends -1.
        if (sender == btChooseRight) {
            LevelRoot.Instance.BroadcastMessage("ChangeVehicle", 1);
        } else {
            LevelRoot.Instance.BroadcastMessage("ChangeVehicle", -1);
        }
    }

    /// <summary>
    /// Runs when a vehicle change starts. Both arrows are disabled so that no further click can
    /// start a second change in the middle. Only btChooseRight is null-checked, so btChooseLeft is
    /// assumed to exist whenever the right arrow does.
    /// </summary>
    public void OnChangeVehicleEnter() {
        if (btChooseRight != null) {
            DisableButton(btChooseRight);
            DisableButton(btChooseLeft);
            arrowsEnabled = false;
        }
    }

    /// <summary>
    /// Re-wires both arrows to the same handler and refreshes the shown vehicle with UpdateVehicle.
    /// arrowsEnabled is set back to true only after that refresh.
    /// </summary>
    public void OnChangeVehicleExit() {
        if (btChooseRight != null) {
            SetupButton(btChooseRight, OnGarageBtChooseRightLeft);
            SetupButton(btChooseLeft, OnGarageBtChooseRightLeft);
            UpdateVehicle();
            arrowsEnabled = true;
        }
    }

    /// <summary>
    /// Each of the four clips plays from "start" and stops itself at "end" through its own frame
    /// script. Only mcContinueAnim's end script calls UnlockInput, so input stays locked until that
    /// clip finishes, however the other three are timed.
    /// </summary>
    private void GarageEnterAnimation() {
        LockInput();
        mcCarStatsAnim.gotoAndPlay("start");
        mcCarStatsAnim.addFrameScript("end", (n) => {
            mcCarStatsAnim.gotoAndStop("end");
        });
        btChooseRightAnim.gotoAndPlay("start");
        btChooseRightAnim.addFrameScript("end", (n) => {
            btChooseRightAnim.gotoAndStop("end");
        });
        btChooseLeftAnim.gotoAndPlay("start");
        btChooseLeftAnim.addFrameScript("end", (n) => {
            btChooseLeftAnim.gotoAndStop("end");
        });
        mcContinueAnim.gotoAndPlay("start");
        mcContinueAnim.addFrameScript("end", (n) => {
            mcContinueAnim.gotoAndStop("end");
			UnlockInput();
        });
    }

    /// <summary>
    /// Plays the same four clips backwards from "end". Only mcContinueAnim gets a "start" script,
    /// and that script does the unlock and the state switch.
    /// </summary>
    private void GarageExitAnimation() {
        LockInput();
        mcCarStatsAnim.gotoAndStop("end");
        mcCarStatsAnim.playBackwards();
        btChooseRightAnim.gotoAndStop("end");
        btChooseRightAnim.playBackwards();
        btChooseLeftAnim.gotoAndStop("end");
        btChooseLeftAnim.playBackwards();
        mcContinueAnim.gotoAndStop("end");
        mcContinueAnim.playBackwards();
        mcContinueAnim.addFrameScript("start", (n) => {
            mcContinueAnim.gotoAndStop("start");
            UnlockInput();
            // lastReward is set in OnRewardEnter from the level-advance result. When it is true,
            // leaving the garage goes to FinalRewardPage instead of ChooseRace.
            if (lastReward) {
                State = FinalRewardPage;
            } else {
                State = ChooseRace;
            }
            // Replaces the "start" script with an empty one from inside the callback. The unlock
            // and state switch therefore happen once per exit animation, not each time the clip
            // later reaches that frame.
            mcContinueAnim.addFrameScript("start", (m) =>{ });
        });
    }

    /// <summary>
    /// unlockPopupType records which popup is open, for whatever handles its buttons. The popup
    /// text and both buttons are localized each time it is shown.
    /// </summary>
    private void ShowPopupCarUnlocked() {
        unlockPopupType = UnlockPopupType.CarUnlocked;
        mcPopupCarUnlocked.visible = true;
        localizationUtils.AddTranslationText(mcPopupCarUnlocked.getChildByName<Text>("tfPopup"), "{new_car_unlocked}");
        var btGo = mcPopupCarUnlocked.getChildByName<MovieClip>("btGoSee");
        var btBack = mcPopupCarUnlocked.getChildByName<MovieClip>("btCarUnlockedContinue");
        localizationUtils.AddTranslationButton(btGo, "{go_and_see}", LocalizedButton.ButtonType.small, LocalizedButton.Alignment.center, false);
        localizationUtils.AddTranslationButton(btBack, "{sp_continue}", LocalizedButton.ButtonType.small, LocalizedButton.Alignment.center, true);
    }

    private void HideCarUnlockedPopup() {
        mcPopupCarUnlocked.visible = false;
    }

    private void ShowWonderingModeUnlokedPopup() {
    }

    /// <summary>
    /// Picks the slide target for the reward page. Page id 1 maps to rewardPage1_x and any other id
    /// maps to rewardPage2_x. OnRewardExec then moves rewardPageX toward this target each frame.
    /// </summary>
    private void SetupRewardPages() {
        if (rewardPageId == 1) {
            rewardPageXTo = rewardPage1_x;
        } else {
            rewardPageXTo = rewardPage2_x;
        }
    }

    private void OnRewardEnter(FiniteStateMachine.FSMObject self, float time) {
        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;
        // The page state starts on page 1 with the current x and the target x equal, so
        // OnRewardExec does no slide on entry.
        rewardPageId = 1;
        rewardPageX = rewardPage1_x;
        rewardPageXTo = rewardPage1_x;
        rewardAnimSndId = 0;
        // A new reward clip is created on every entry, and OnRewardExit removes it from the stage.
        mcReward = new MovieClip(SWFPath + "mcRewardClass");
        mcReward.x = 55;
        mcReward.y = -829;
        stage.addChild(mcReward);
        mcReward.gotoAndStop(1);
        // Reads the level for the active mode before NextLevel or NextLevelSpecialChampionship
        // runs further down, so the title and the special vehicle lookup refer to the race just
        // finished.
        int currentLevel = gameManager.persistentData.SpecialChampionshipMode ? gameManager.persistentData.LevelSpecialChampionship : gameManager.persistentData.Level;
        bool unlockedCar = garage.IsNewCarUnlocked(currentLevel);
        mcRewardAnim = mcReward.getChildByName<MovieClip>("mcRewardAnim");
        mcRewardAnim.x = rewardPageX;
        mcRewardAnim.gotoAndPlay("start");
        // The first page stops at "end_page1". The second page's position is set by the slide, not
        // by this script.
        mcRewardAnim.addFrameScript("end_page1", (n) => {
            mcRewardAnim.gotoAndStop("end_page1");
        });
        mcFeedbackAnim = mcReward.getChildByName<MovieClip>("mcFeedbackAnim");
        Text tfFeedback = mcFeedbackAnim.getChildByName<MovieClip>("mcFeedback").getChildByName<Text>("tfFeedback");
        localizationUtils.AddTranslationText(tfFeedback, "{ingame_and_reward_race_completed}");
        mcFeedbackAnim.gotoAndPlay("start");
        mcFeedbackAnim.addFrameScript("end", (n) => {
            mcFeedbackAnim.gotoAndStop("end");
        });
        MovieClip mcRaceScore = mcRewardAnim.getChildByName<MovieClip>("mcRaceScore");
        mcRaceScore.gotoAndPlay("start");
        mcRaceScore.addFrameScript("end", (n) => {
            mcRaceScore.gotoAndStop("end");
        });
        MovieClip mcRewardScore = mcRewardAnim.getChildByName<MovieClip>("mcRewardScore");
        Text tfTitlePanel = mcRaceScore.getChildByName<Text>("tfTitlePanel");
        MovieClip mcRewDatas = mcRaceScore.getChildByName<MovieClip>("mcRewDatas");
        MovieClip mcRewTotalScore = mcRaceScore.getChildByName<MovieClip>("mcRewTotalScore");
        tfCurrentScore = mcRewDatas.getChildByName<Text>("tfCurrentScore");
        tfCurrentScoreLabel = mcRewDatas.getChildByName<Text>("tfCurrentScoreLabel");
        tfPlacementLabel = mcRewDatas.getChildByName<Text>("tfPlacementLabel");
        tfPlacement = mcRewDatas.getChildByName<Text>("tfPlacement");
        tfPlacementScore = mcRewDatas.getChildByName<Text>("tfPlacementScore");
        Text tfNegativeBonus = mcRewDatas.getChildByName<Text>("tfBonuNegative");
        tfBonusNorronorLabel = mcRewDatas.getChildByName<Text>("tfBonusNorronorLabel");
        tfBonusNorronorScore = mcRewDatas.getChildByName<Text>("tfBonusNorronorScore");
        tfAverageSpeedLabel = mcRewDatas.getChildByName<Text>("tfAverageSpeedLabel");
        tfAverageSpeed = mcRewDatas.getChildByName<Text>("tfAverageSpeed");
        tfAverageSpeedScore = mcRewDatas.getChildByName<Text>("tfAverageSpeedScore");
        tfTotalScoreLabel = mcRewTotalScore.getChildByName<Text>("tfTotalScoreLabel");
        tfTotalScore = mcRewTotalScore.getChildByName<Text>("tfTotalScore");
        // The track number is shown 1-based: with currentLevel 2 and levelMax 10, the title ends
        // in "3/10".
        tfTitlePanel.text = Localizations.Instance.replaceText(gameManager.persistentData.SpecialChampionshipMode ? "{play_endurance}" : "{play_championship}") + " " + Localizations.Instance.replaceText("{track}") + " " + (currentLevel + 1).ToString() + "/" + gameManager.levelMax;
        localizationUtils.AddTranslationText(tfCurrentScoreLabel, "{reward_current_score}");
        localizationUtils.AddTranslationText(tfPlacementLabel, "{reward_placement_bonus}");
        localizationUtils.AddTranslationText(tfBonusNorronorLabel, "{reward_specialbonus}");
        localizationUtils.AddTranslationText(tfAverageSpeedLabel, "{reward_avgspeed}");
        localizationUtils.AddTranslationText(tfTotalScoreLabel, "{reward_total_score}");
        localizationUtils.AddTranslationText(tfNegativeBonus, "{reward_special_bonus}");
        // Exactly one of the two bonus fields is shown. The score field appears only when all
        // three bonusSpecial flags are set; otherwise tfNegativeBonus shows.
        tfBonusNorronorScore.visible = bonusSpecial[0] && bonusSpecial[1] && bonusSpecial[2];
        tfNegativeBonus.visible = !tfBonusNorronorScore.visible;
        offgameSoundsManager.SendMessage("PlayMusic");
        SetupRewardPages();
        InitNavBarButtons(mcReward);
        btMenuReward = mcReward.getChildByName<MovieClip>("btMenu");
        SetupOffgameButton(btMenuReward, string.Empty);
        // The help button is hidden on the reward screen.
        btHelp.visible = false;
        mcRewardContinueAnim = mcReward.getChildByName<MovieClip>("mcRewardContinueAnim");
        btRewardContinue = mcRewardContinueAnim.getChildByName<MovieClip>("btRewardContinue");
        SetupOffgameButton(btRewardContinue, string.Empty);
        mcRewardContinueAnim.gotoAndPlay("start");
        mcRewardContinueAnim.addFrameScript("end", (n) => {
            mcRewardContinueAnim.gotoAndStop("end");
        });
        mcGarageAnim = mcReward.getChildByName<MovieClip>("mcGarageAnim");
        mcGarageAnim.gotoAndStop("start");
        btRewardGarage = mcGarageAnim.getChildByName<MovieClip>("btGarage");
        // The glow on all three parts of the Garage button shows only while the garage reports an
        // unlocked car that has not yet been shown.
        if (garage.UnlockedCarUnshowed()) {
            btRewardGarage.getChildByName<MovieClip>("mcButtonFill").getChildByName<MovieClip>("mcGlow").visible = true;
            btRewardGarage.getChildByName<MovieClip>("mcButtonRight").getChildByName<MovieClip>("mcGlow").visible = true;
            btRewardGarage.getChildByName<MovieClip>("mcButtonLeft").getChildByName<MovieClip>("mcGlow").visible = true;
        } else {
            btRewardGarage.getChildByName<MovieClip>("mcButtonFill").getChildByName<MovieClip>("mcGlow").visible = false;
            btRewardGarage.getChildByName<MovieClip>("mcButtonRight").getChildByName<MovieClip>("mcGlow").visible = false;
            btRewardGarage.getChildByName<MovieClip>("mcButtonLeft").getChildByName<MovieClip>("mcGlow").visible = false;
        }
        btRewardGarageTranslationButton = localizationUtils.AddTranslationButton(btRewardGarage, "{garage}", LocalizedButton.ButtonType.small, LocalizedButton.Alignment.left, true);
        // Continue shows on entry (it moves on to the second page); Menu waits for that page.
        btRewardContinue.visible = true;
        btRewardGarage.visible = true;
        btMenuReward.visible = false;
        MovieClip mcNorronorBonus = mcRewDatas.getChildByName<MovieClip>("mcNorronorBonus");
        MovieClip norronorBonus1 = mcNorronorBonus.getChildByName<MovieClip>("norronorBonus1");
        MovieClip norronorBonus2 = mcNorronorBonus.getChildByName<MovieClip>("norronorBonus2");
        MovieClip norronorBonus3 = mcNorronorBonus.getChildByName<MovieClip>("norronorBonus3");
        // All three bonus icons are reset to frame 1 first, and only those whose flag is set move
        // to frame 2 with their animation parked at "end". Each icon therefore reflects only this
        // race.
        norronorBonus1.gotoAndStop(1);
        norronorBonus2.gotoAndStop(1);
        norronorBonus3.gotoAndStop(1);
        if (bonusSpecial[0]) {
            norronorBonus1.gotoAndStop(2);
            MovieClip mcNorronorBonusAnim = norronorBonus1.getChildByName<MovieClip>("mcNorronorBonusAnim");
            mcNorronorBonusAnim.gotoAndStop("end");
        }
        if (bonusSpecial[1]) {
            norronorBonus2.gotoAndStop(2);
            MovieClip mcNorronorBonusAnim = norronorBonus2.getChildByName<MovieClip>("mcNorronorBonusAnim");
            mcNorronorBonusAnim.gotoAndStop("end");
        }
        if (bonusSpecial[2]) {
            norronorBonus3.gotoAndStop(2);
            MovieClip mcNorronorBonusAnim = norronorBonus3.getChildByName<MovieClip>("mcNorronorBonusAnim");
            mcNorronorBonusAnim.gotoAndStop("end");
        }
        int score = gameManager.Score;
        int playerPosition = playerRaceData.Position;
        // Placement points come from the player's finishing position and are doubled in special
        // championship mode.
        int placementScore = GetRewardPlacementScore(playerRaceData.Position);
        if (gameManager.persistentData.SpecialChampionshipMode) {
            placementScore *= 2;
        }
        // The 2000 bonus is given only when all three special bonuses were collected. This matches
        // the visibility rule for tfBonusNorronorScore set above.
        int bonusScore = bonusSpecial[0] && bonusSpecial[1] && bonusSpecial[2] ? 2000 : 0;
        // Average speed is track length times 3.6, divided by gameplay time, truncated to an int.
        // For example, 3000 and 120 give 90, which is shown with the {kmh} suffix. Any negative
        // result is clamped to 0.
        int avrgSpeed = (int)(gameManager.TrackLenght * 3.6f / gameManager.GameplayTime);
        if (avrgSpeed < 0) {
            avrgSpeed = 0;
        }
        // Speed points are ten per speed unit, so 90 gives 900.
        int speedScore = Mathf.FloorToInt(avrgSpeed * 10.0f);
        // Worked total: a score of 5000, placement 1000, the full 2000 bonus and speed 900 add up
        // to 8900.
        int totalScore = score + placementScore + bonusScore + speedScore;
        tfAverageSpeed.text = avrgSpeed.ToString() + " " + Localizations.Instance.replaceText("{kmh}");
        string complement = Localizations.Instance.getString("hud_th");
        // Suffix choice: positions 1, 2 and 3 get hud_st, hud_nd and hud_rd, and every other
        // position keeps hud_th.
        if (playerPosition == 1) {
            complement = Localizations.Instance.getString("hud_st");
        } else if (playerPosition == 2) {
            complement = Localizations.Instance.getString("hud_nd");
        } else if (playerPosition == 3) {
            complement = Localizations.Instance.getString("hud_rd");
        }
        tfPlacement.text = playerPosition.ToString() + complement;
        tfCurrentScore.text = score.ToString();
        tfAverageSpeedScore.text = speedScore.ToString();
        tfPlacementScore.text = placementScore.ToString();
        tfBonusNorronorScore.text = bonusScore.ToString();
        tfTotalScore.text = totalScore.ToString();
        //v2.4 - Race rank
        MovieClip mcRaceRank = mcRewardAnim.getChildByName<MovieClip>("mcRaceRank");
        mcRaceRank.gotoAndStop("start");
        MovieClip mcRaceRankPanel = mcRaceRank.getChildByName<MovieClip>("mcRaceRankPanel");
        Text raceRankPanelTitle = mcRaceRankPanel.getChildByName<Text>("tfTitlePanel");
        localizationUtils.AddTranslationText(raceRankPanelTitle, "{reward_race_ranking}");
        Text timeLabel = mcRaceRank.getChildByName<Text>("tfTimeLabel");
        localizationUtils.AddTranslationText(timeLabel, "{hud_time}");
        Text ptsLabel = mcRaceRank.getChildByName<Text>("tfPtsLabel");
        localizationUtils.AddTranslationText(ptsLabel, "{reward_pts}");
        // Nine rows are tracked, matching mcRankLine1 to mcRankLine9. A vehicle Position outside 1
        // to 9 would index past these arrays.
        int[] linePositions = new int[9];
        string[] linePilotNames = new string[] { "", "", "", "", "", "", "", "", "" };
        // Each vehicle's rank points are added to the persistent totals inside this loop. The
        // championship ranking read below therefore already includes this race.
        foreach (VehicleRaceData vehicle in RacingManager.Instance.vehicles) {
            int linePosition = vehicle.Position;
            // Two vehicles can report the same Position. The second one drawn shifts down one row,
            // so it takes the next rank line instead of overwriting the first. linePositions
            // marks which rows are already taken; a zero means the row is still free.
            if (linePositions[linePosition - 1] != 0) { linePosition++; }
            MovieClip mcLine = mcRaceRank.getChildByName<MovieClip>("mcRankLine" + linePosition);
            // The highlight marks the line whose vehicle's parent object is tagged "Player".
            mcLine.getChildByName<MovieClip>("mcPlayerEvid").visible = vehicle.gameObject.transform.parent.gameObject.CompareTag("Player");
            mcLine.getChildByName<Text>("tfPosition").text = linePosition.ToString();
            RR_GameManager.VehicleSetupInfo setupInfo; vehiclesRaceData.TryGetValue(vehicle, out setupInfo);
            mcLine.getChildByName<Text>("tfPilotName").text = GetPilotName(setupInfo);
            mcLine.getChildByName<MovieClip>("mcColor").gotoAndStop(GetVehicleFrameLabel(setupInfo));
            mcLine.getChildByName<Text>("tfTime").text = DALTETEC.Core.StringUtils.MillisecondsToTime(vehicle.RaceTime, true);
            // Rank points are looked up from the row actually used (linePosition after any shift),
            // not from the raw vehicle.Position.
            int scoreRank = GetPlacementRankScore(linePosition);
            mcLine.getChildByName<Text>("tfPts").text = scoreRank.ToString();
            if (gameManager.persistentData.SpecialChampionshipMode) {
                gameManager.persistentData.AddSpecialChampionshipRankScore(setupInfo.vehicleId, scoreRank);
            } else {
                gameManager.persistentData.AddRankScore(setupInfo.vehicleId, scoreRank);
            }
            // If the row this vehicle ended on was already claimed, its points and line are still
            // written, but the row bookkeeping is left as it was.
            if (linePositions[linePosition - 1] != 0) { continue; }
            linePositions[linePosition - 1] = vehicle.Position;
            linePilotNames[linePosition - 1] = GetPilotName(setupInfo);
        }
        // The ranking list is sorted after this race's points were added, for whichever mode is
        // active.
        List<RR_GameManager.RankingData> rankSortedByScore = gameManager.persistentData.SpecialChampionshipMode ? gameManager.persistentData.GetRankSortedByScoreSpecialChampionship() : gameManager.persistentData.GetRankSortedByScore();
        //v2.4 Mode rank
        MovieClip mcModeRank = mcRewardAnim.getChildByName<MovieClip>("mcModeRank");
        Text tfPtsLabel = mcModeRank.getChildByName<Text>("tfPtsLabel");
        localizationUtils.AddTranslationText(tfPtsLabel, "{reward_pts}");
        mcModeRank.gotoAndStop("start");
        MovieClip mcRaceRankPanelMode = mcModeRank.getChildByName<MovieClip>("mcRaceRankPanel");
        Text modeRankPanelTitle = mcRaceRankPanelMode.getChildByName<Text>("tfTitlePanel");
        localizationUtils.AddTranslationText(modeRankPanelTitle, "{reward_championship_ranking}");
        for (int rankIndex = 0; rankIndex < rankSortedByScore.Count; rankIndex++) {
            RR_GameManager.RankingData rankData = rankSortedByScore[rankIndex];
            // setup info
            RR_GameManager.VehicleSetupInfo setupInfo = new RR_GameManager.VehicleSetupInfo();
            // In these ranking entries the player is the vehicle whose id is numVehicles - 1.
            setupInfo.isPlayer = rankData.vehicleId == RR_GameManager.PlayerPersistentData.numVehicles - 1;
            // The player's vehicle string comes from the current mode's vehicle choice: the
            // special championship table indexed by the not-yet-advanced level, or
            // persistentData.Vehicle. Opponents use their own vehicle id.
            setupInfo.vehicleStrId = setupInfo.isPlayer ? gameManager.GetVehicleStringId(gameManager.persistentData.SpecialChampionshipMode ? RR_GameManager.PlayerPersistentData.specialChampionshipVehicles[gameManager.persistentData.LevelSpecialChampionship] : gameManager.persistentData.Vehicle) : gameManager.GetVehicleStringId(rankData.vehicleId);
            setupInfo.vehicleId = rankData.vehicleId;
            // Vehicle ids below 4 get opponentConf 0, and all others get 1.
            setupInfo.opponentConf = rankData.vehicleId < 4 ? 0 : 1;
            // lines
            MovieClip mcLine = mcModeRank.getChildByName<MovieClip>("mcRankLine" + (rankIndex + 1));
            mcLine.getChildByName<Text>("tfPosition").text = (rankIndex + 1).ToString();
            mcLine.getChildByName<MovieClip>("mcColor").gotoAndStop(GetVehicleFrameLabel(setupInfo));
            mcLine.getChildByName<Text>("tfPts").text = rankData.score.ToString();
            mcLine.getChildByName<MovieClip>("mcPlayerEvid").visible = setupInfo.isPlayer;
            mcLine.getChildByName<Text>("tfPilotName").text = GetPilotName(setupInfo);
        }
        // The level advance for the active mode returns a flag that becomes lastReward.
        // GarageExitAnimation reads it to choose between FinalRewardPage and ChooseRace.
        bool levelComplete = false;
        if (gameManager.persistentData.SpecialChampionshipMode) {
            levelComplete = gameManager.persistentData.NextLevelSpecialChampionship();
        } else {
            levelComplete = gameManager.persistentData.NextLevel();
        }
        lastReward = levelComplete;
        // This race's total (score plus all bonuses) is stored as the mode's total score before
        // the save below.
        if (gameManager.persistentData.SpecialChampionshipMode) {
            gameManager.persistentData.TotalScoreSpecialChampionship = totalScore;
        } else {
            gameManager.persistentData.TotalScore = totalScore;
        }
        // The save comes after the level advance and the total score write, so that both persist
        // together, with the race's challenges.
        gameManager.GetComponent<RR_Achievements>().SaveAchievements();
        gameManager.persistentData.Save();
        // After the save, the running score is set to the stored total for the active mode.
        if (gameManager.persistentData.SpecialChampionshipMode) {
            gameManager.Score = gameManager.persistentData.TotalScoreSpecialChampionship;
        } else {
            gameManager.Score = gameManager.persistentData.TotalScore;
        }
        mcNorronorLogo = mcReward.getChildByName<MovieClip>("mcNorronor");
        // The click handler is added only if the logo has no CLICK listener yet, so it is not
        // registered twice on the same clip.
        if (!mcNorronorLogo.hasEventListener(MouseEvent.CLICK)) {
            mcNorronorLogo.addEventListener(MouseEvent.CLICK, OnOffgameBtnsClick);
        }
    }

    /// <summary>
    /// Slides the reward page at 1950 units per second of master-clock time; at a frame delta near
    /// 0.0167 that is about 32.5 units a frame. The position snaps to the target once within 1
    /// unit, and the clip x is written only while a slide is under way.
    /// </summary>
    private void OnRewardExec(FiniteStateMachine.FSMObject self, float time) {
        if (rewardPageXTo != rewardPageX) {
            rewardPageX = Mathf.MoveTowards(rewardPageX, rewardPageXTo, TimeManager.Instance.MasterSource.DeltaTime * 1950);
            if (Mathf.Abs(rewardPageX - rewardPageXTo) <= 1) {
                rewardPageX = rewardPageXTo;
            }
            mcRewardAnim.x = rewardPageX;
        }
		// Space builds a CLICK event aimed at btRewardContinue and passes it to the normal button
		// handler, so the keyboard takes the same path as a mouse click on Continue.
		if (Input.GetKeyDown(KeyCode.Space)) {
			CEvent evt = new CEvent(MouseEvent.CLICK);
			evt.currentTarget = btRewardContinue;
			OnOffgameBtnsClick(evt);
		}
    }

    /// <summary>
    /// Removes the clip created in OnRewardEnter; the next entry builds a fresh one.
    /// </summary>
    private void OnRewardExit(FiniteStateMachine.FSMObject self, float time) {
        stage.removeChild(mcReward);
    }

    /// <summary>
    /// Builds the lost-race screen inside the shared offgame popup and wires the Try Again and
    /// Garage buttons.
    /// </summary>
    private void OnNegRewardEnter(FiniteStateMachine.FSMObject self, float time) {
        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;
        rewardAnimSndId = 0;
        offgameSoundsManager.SendMessage("PlayMusic");
        InitOffgame("negreward");
        InitOffgameHelp();
        mcNegRewardAnim = mcPopupOffgame.getChildByName<MovieClip>("mcNegRewardAnim");
        tfLevelLabel = mcNegRewardAnim.getChildByName<MovieClip>("mcLevelName").getChildByName<Text>("tfLevelLabel");
        tfTotalScoreLabel = mcNegRewardAnim.getChildByName<MovieClip>("mcTotalScore").getChildByName<Text>("tfTotalScoreLabel");
        tfTotalScore = mcNegRewardAnim.getChildByName<MovieClip>("mcTotalScore").getChildByName<Text>("tfTotalScore");
        btTryAgain = mcPopupOffgame.getChildByName<MovieClip>("btTryAgain");
        SetupOffgameButton(btTryAgain, string.Empty);
        btNegRewardGarage = mcPopupOffgame.getChildByName<MovieClip>("btNegRewardGarage");
        SetupOffgameButton(btNegRewardGarage, string.Empty);
        localizationUtils.AddTranslationText(tfLevelLabel, "{reward_neg_lost}");
        localizationUtils.AddTranslationText(tfTotalScoreLabel, "{reward_total_score}");
        // Shows the race's score before gameManager.Score is replaced by the saved total just
        // below.
        tfTotalScore.text = gameManager.Score.ToString();
        // The race score is kept in prevScore because gameManager.Score is overwritten with the
        // persisted total of the active mode. The lost race's score is still what SaveHighscore
        // receives.
        int prevScore = gameManager.Score;
        if (gameManager.persistentData.SpecialChampionshipMode) {
            gameManager.Score = gameManager.persistentData.TotalScoreSpecialChampionship;
        } else {
            gameManager.Score = gameManager.persistentData.TotalScore;
        }
        // cheatTimer ends up holding the master clock's total time at the moment this screen was
        // entered.
        cheatTimer = -1;
        // Try Again and the menu button start hidden on this screen.
        btTryAgain.visible = false;
        btMenu.visible = false;
        // Highscore saving
        GameObject.FindGameObjectWithTag("GameManagers").SendMessage("SaveHighscore", prevScore);
        cheatTimer = TimeManager.Instance.MasterSource.TotalTime;
    }
}
