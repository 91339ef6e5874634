/*
 * Drives the start-menu button animations, the language flag selector, the garage-loading page,
 * the race-loading map page and the garage vehicle picker, all built from pumpkin.swf movie clips
 * on the shared overlay stage. Each page's enter handler creates or fetches its clips, adds them
 * to the stage, fills text and stats, and hooks callbacks; its exit handler removes them again.
 * Animations are chained through addFrameScript callbacks that stop a clip on a label and then
 * unlock input, route to the next page or start the next animation. Fields such as stage,
 * mcOffgame, mcPopupOffgame, mcCarStats, btContinue, levelCanStart, loadingFromCheat and
 * minLoadingTime carry state between these handlers, so the clip fields must be assigned before
 * the helpers that read them run.
 */
using UnityEngine;
using System;
using pumpkin.swf;
using pumpkin.display;
using pumpkin.text;
using pumpkin.events;

public partial class RR_Interface : FiniteStateMachine
{
    private void OnFlagsClick(CEvent evt)
    {
        // Clicks are dropped while input is locked, for example during the menu enter and exit
        // animations.
        if (!inputEnabled) return;

        switch (langSelType)
        {
            // The mono flag switches between the localization's own language and English. With
            // mcLanguage "es" and English showing, it switches to Spanish and shows the EN flag. A
            // second click switches back to English and shows the ES flag. If mcLanguage is itself
            // "en", neither branch changes anything.
            case LangSelectorType.mono:
                // Clears the hover overlay so it does not stay lit after the flag frame changes.
                mcLangFlags.getChildByName<pumpkin.display.MovieClip>("mcFlagOver").visible = false;
                if (Localizations.Instance.currentLanguage != Localizations.Instance.mcLanguage)
                {
                    Localizations.Instance.changeLanguage(Localizations.Instance.mcLanguage);
                    mcLangFlags.gotoAndStop("EN");
                    // Tracking is one-shot and ordered: the EN-click event fires only at counter
                    // 1, which moves it to 2, and the return event fires only at 2. A return to
                    // the original language is therefore tracked only after a tracked English
                    // click.
                    if (languageEventsCounter == 2)
                    {
                        StartCoroutine(TrackEvent(track_return_to_original_language));
                        languageEventsCounter++;
                    }
                }
                else if (Localizations.Instance.currentLanguage != "en")
                {
                    Localizations.Instance.changeLanguage("en");
                    mcLangFlags.gotoAndStop(Localizations.Instance.mcLanguage.ToUpper());
                    if (languageEventsCounter == 1)
                    {
                        StartCoroutine(TrackEvent(track_click_en_flag));
                        languageEventsCounter++;
                    }
                }
                break;
            // The flag menu toggles. While it rests on "stop" (open), it plays on to "end" and
            // holds there. Otherwise it is made visible and played from frame 1 until it reaches
            // "stop".
            case LangSelectorType.menu:
                if(mcFlagMenuAnim.currentLabel == "stop")
                {
                    mcFlagMenuAnim.gotoAndPlay("stop");
                    mcFlagMenuAnim.addFrameScript("end", delegate (CEvent n)
                    {
                        mcFlagMenuAnim.gotoAndStop("end");
                    });
                }
                else
                {
                    mcFlagMenuAnim.visible = true;
                    mcFlagMenuAnim.gotoAndPlay(1);
                    mcFlagMenuAnim.addFrameScript("stop", delegate (CEvent n)
                    {
                        mcFlagMenuAnim.gotoAndStop("stop");
                    });                    
                }
                break;
            case LangSelectorType.popup:
                // Setting disableInputForLang keeps other input off while the language popup is
                // open.
                mcFlagPopup.visible = true;
                disableInputForLang = true;
                break;
        }
        
    }

    private void OnStartPageBtBackRelease(CEvent evt)
    {
        (evt.currentTarget as pumpkin.display.MovieClip).gotoAndStop("dn");

        // Hides the whole offgame overlay, not just the button that was released.
        mcOffgame.visible = false;
    }

    private void StartEnterAnimation()
    {
        // Input stays locked until the menu buttons reach "end", so no menu button can be pressed
        // mid-animation.
        LockInput();

        MovieClip mcMenuButtons = mcStartpage.getChildByName<MovieClip>("mcMenuButtons");

        mcMenuButtons.gotoAndPlay("start");
        mcMenuButtons.addFrameScript("end", delegate (CEvent n)
        {
            mcMenuButtons.gotoAndStop("end");
            UnlockInput();

            // The endurance lock animation plays only once per save. The flag is persisted with
            // Save before the endurance button gets its label, so later sessions skip straight
            // past this block.
            if(gameManager.persistentData.SpecialChampionshipModeEnabled && !gameManager.persistentData.EnduranceLockAnimationPlayed)
            {
                btEnduranceLock.gotoAndPlay("start");
                btEnduranceLock.addFrameScript("end", delegate (CEvent m)
                {
                    btEnduranceLock.gotoAndStop("end");

                    gameManager.persistentData.EnduranceLockAnimationPlayed = true;
                    gameManager.persistentData.Save();

                    // The play-endurance button is labelled and set to its up state only after the
                    // lock animation has finished.
                    LocalizedButton localizedButton = localizationUtils.AddTranslationButton(btPlayEnduranceSP, "{play_endurance}",
                        LocalizedButton.ButtonType.big, LocalizedButton.Alignment.left, true);
                    localizedButton.SetButtonState(LocalizedButton.ButtonState.up);
                });
            }
        });
    }

    private void StartExitAnimation(string buttonName)
    {
        // Locked until the reverse animation reaches "start", where the stored callback unlocks
        // input and routes to the chosen page.
        LockInput();

        MovieClip mcMenuButtons = mcStartpage.getChildByName<MovieClip>("mcMenuButtons");

        // Jumping to "end" first makes the backwards play always cover the full animation down to
        // "start".
        mcMenuButtons.gotoAndStop("end");
        mcMenuButtons.playBackwards();
        mcMenuButtonsEventCallback = delegate (CEvent n)
        {
            mcMenuButtons.gotoAndStop("start");
            UnlockInput();

            // Button names not listed here only unlock input and stay on the menu.
            switch(buttonName)
            {
                case "btChampionship":
                case "btContinueChampionship":
                    LoadGarage();
                    break;
                case "btEndurance":
                    // Endurance skips the garage: the loading page is filled first, then the level
                    // is started at LevelSpecialChampionship.
                    InitializeLoadingPage();
                    int lvl = gameManager.persistentData.LevelSpecialChampionship;
                    gameObject.SendMessage("StartLevelFromChooseRace", new StartLevelMessage(lvl, false));
                    break;
                case "btContinueEndurance":
                    State = ChooseRace;
                    break;
            }

            // Replaces the "start" script with an empty one, so this routing runs once per exit
            // animation and not again when the clip next reaches "start".
            mcMenuButtons.addFrameScript("start", delegate (CEvent m)
            {
                return;
            });
        };

        mcMenuButtons.addFrameScript("start", mcMenuButtonsEventCallback);
    }

    /// <summary>
    /// Builds a fresh mcOffgame from the SWF library for each entry, shows the popup's
    /// "loadingGarage" frame with the current percentage, and hides the nav bar and menu button.
    /// </summary>
    private void OnLoadingGaragePageEnter(FSMObject self, float time)
    {
        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;

        mcOffgame = new MovieClip(SWFPath + "mcOffgameClass");
        stage.addChild(mcOffgame);

        InitNavBarButtons(mcOffgame);
        HideNavBarButtons(mcOffgame);

        btMenu = mcOffgame.getChildByName<MovieClip>("btMenu");
        btMenu.visible = false;

        mcPopupOffgame = mcOffgame.getChildByName<MovieClip>("mcPopupOffgame");
        mcPopupOffgame.gotoAndStop("loadingGarage");

        localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfLoading"), "{loading_garage}");

        tfLoading = mcPopupOffgame.getChildByName<TextField>("tfLoadingPerc");
        // The percentage field is null-checked because it may be missing from this popup frame.
        if (tfLoading != null)
        {
            tfLoading.text = currentLoadingPerc + "%";
        }

        mcLoadingBar = mcPopupOffgame.getChildByName<MovieClip>("mcLoading");
        mcLoadingBar.gotoAndStop(1);

        mcNorronorLogo = mcPopupOffgame.getChildByName<MovieClip>("mcNorronor");
        // The logo click handler is added only when none is registered, so repeated entries do not
        // stack handlers.
        if (!mcNorronorLogo.hasEventListener(MouseEvent.CLICK))
        {
            mcNorronorLogo.addEventListener(MouseEvent.CLICK, OnOffgameBtnsClick);
        }
    }

    private void OnLoadingGaragePageExec(FSMObject self, float time)
    {
    }
    
    private void OnLoadingGaragePageExit(FSMObject self, float time)
    {
        // Only detaches the clip; mcOffgame still references it afterwards.
        stage.removeChild(mcOffgame);
    }

    /// <summary>
    /// Re-attaches the existing mcOffgame to the current overlay stage without rebuilding it;
    /// ClearStage is its counterpart.
    /// </summary>
    private void ReFillChooseRace()
    {
        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;

        // add stage
        stage.addChild(mcOffgame);
    }

    private void ClearStage()
    {
        stage.removeChild(mcOffgame);
    }

    /// <summary>
    /// Fills the map popup for the race being loaded: the mode tip, the car picture and stats, the
    /// current-track marker and the loading text. Passing jumpAnimation true shows the stats panel
    /// at its final frame instead of playing it in.
    /// </summary>
    private void InitializeLoadingPage(bool jumpAnimation = false)
    {
        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;

        // The stage is still refreshed when gameManager is missing; everything after this line
        // needs it.
        if (gameManager == null) return;

        // Endurance mode tracks its own level counter, separate from the championship's Level.
        int level = gameManager.persistentData.SpecialChampionshipMode ? gameManager.persistentData.LevelSpecialChampionship : gameManager.persistentData.Level;

        InitOffgame("map");
        HideNavBarButtons(mcOffgame);

        btMenu.visible = false;

        if (gameManager.persistentData.SpecialChampionshipMode)
        {
            localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfMapTips"), "{cant_choose_vehicle}");
        }
        else
        {
            localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfMapTips"), string.Empty);
        }

        int carFrame = 1;
        // In endurance the vehicle is fixed by the table entry for the endurance level, which is
        // why the tip reads "cant_choose_vehicle". Ids map to car frames 0→3, 1→4, 2→2 and 3→1;
        // any other id keeps frame 1.
        int vehicle = gameManager.persistentData.SpecialChampionshipMode ? RR_GameManager.PlayerPersistentData.specialChampionshipVehicles[(gameManager.persistentData.LevelSpecialChampionship)] : gameManager.persistentData.Vehicle;
        switch (vehicle)
        {
            case 0:
                carFrame = 3;
                break;
            case 1:
                carFrame = 4;
                break;
            case 2:
                carFrame = 2;
                break;
            case 3:
                carFrame = 1;
                break;
        }
        mcPopupOffgame.getChildByName<MovieClip>("mcCar").gotoAndStop(carFrame);

        mcCarStatsAnim = mcPopupOffgame.getChildByName<MovieClip>("mcCarStatsAnim");
        mcCarStats = mcCarStatsAnim.getChildByName<MovieClip>("mcCarStats");

        // Passing true sets the four bars straight to their stop labels. Only the outer
        // mcCarStatsAnim is then animated or jumped, according to jumpAnimation.
        SetupCarStats(vehicle, true);
        if (!jumpAnimation)
        {
            mcCarStatsAnim.gotoAndPlay("start");

            mcCarStatsAnim.addFrameScript("end", delegate (CEvent n)
            {
                mcCarStatsAnim.gotoAndStop("end");
            });
        }
        else
        {
            mcCarStatsAnim.gotoAndStop("end");
        }

        MovieClip tracks = mcPopupOffgame.getChildByName<MovieClip>("mcMapTrack");
        // Track clips are named from 1, so level 2 highlights mcTrack3 on frame 2 and leaves every
        // other track on frame 1.
        for (int i = 0; i < gameManager.levelMax; i++)
        {
            MovieClip mcTrack = tracks.getChildByName<MovieClip>("mcTrack" + (i + 1));

            if (i == level)
            {
                mcTrack.gotoAndStop(2);
            }
            else
            {
                mcTrack.gotoAndStop(1);
            }
        }

        mcMapCheckAnim = mcPopupOffgame.getChildByName<MovieClip>("mcMapTrack").getChildByName<MovieClip>("mcMapCheckAnim");

        tfLoading = mcPopupOffgame.getChildByName<TextField>("tfModeTrackLoading");

        string loadingTextPrefix = string.Empty;

        // With level 2 and levelMax 5 in championship mode, this reads "<play_championship> |
        // <track> 3/5 | <loading> " followed by currentLoadingFrame and "%".
        loadingTextPrefix += gameManager.persistentData.SpecialChampionshipMode ? Localizations.Instance.getString("play_endurance") : Localizations.Instance.getString("play_championship");
        loadingTextPrefix += " | ";
        loadingTextPrefix += Localizations.Instance.getString("track") + " " + (level + 1) + "/" + gameManager.levelMax;
        loadingTextPrefix += " | ";
        loadingTextPrefix += Localizations.Instance.getString("loading") + " ";
        tfLoading.text = loadingTextPrefix + currentLoadingFrame.ToString() + "%";

        mcNorronorLogo = mcPopupOffgame.getChildByName<MovieClip>("mcNorronor");
        if (!mcNorronorLogo.hasEventListener(MouseEvent.CLICK))
        {
            mcNorronorLogo.addEventListener(MouseEvent.CLICK, OnOffgameBtnsClick);
        }
    }

    private void OnChooseRaceEnter(FSMObject self, float time)
    {
        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;

        // A zero-length fade-out is applied by UpdateFade before the 0.5 fade-in starts, so the
        // page fades in from the faded state.
        InitializeFade();        

        StartFadeOut(0f);

        UpdateFade();

        StartFadeIn(0.5f);

        // A debug level button races its level as the current one, which the loading page, HUD,
        // reward and progression read.
        if (loadingFromCheat)
            gameManager.persistentData.Level = levelToLoadFromCheat;

        // A cheat level must already be stored in Level by this point so the popup shows that
        // track.
        InitializeLoadingPage();

        if(mcLoadingBar != null)
        {
            // In wondering mode the bar is hidden and levelCanStart stays false, so the exec
            // handler never starts a level by itself.
            mcLoadingBar.visible = !inWonderingMode;
        }

        levelCanStart = !inWonderingMode;
        // Restarts the minimum-loading countdown that drives fakeLoadingFrame.
        minLoadingTime = minLoadingTimeValue;
    }
    
    private void OnChooseRaceExec(FSMObject self, float time)
    {
        UpdateFade();

        if (levelCanStart)
        {
            // Cleared before sending, so StartLevelFromChooseRace is sent only once per entry.
            levelCanStart = false;
            if (loadingFromCheat)
            {
                gameObject.SendMessage("StartLevelFromChooseRace", new StartLevelMessage(levelToLoadFromCheat, false));
            }
            else
            {
                int level = gameManager.persistentData.SpecialChampionshipMode ? gameManager.persistentData.LevelSpecialChampionship : gameManager.persistentData.Level;
                gameObject.SendMessage("StartLevelFromChooseRace", new StartLevelMessage(level, false));
            }
        }        

        float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;
        // fakeLoadingFrame is the elapsed fraction of the minimum loading time, as a percentage.
        // With minLoadingTimeValue 2 and 0.5 left, it gives (1 - 0.25) * 100 = 75. A negative
        // minLoadingTime stops the countdown.
        if (minLoadingTime >= 0)
        {
            minLoadingTime -= deltaTime;
            fakeLoadingFrame = (int)((1 - minLoadingTime / minLoadingTimeValue) * 100);
        }
    }
    
    private void OnChooseRaceExit(FSMObject self, float time)
    {
        // -1 halts the fake progress countdown until the next entry resets it.
        minLoadingTime = -1;

        mcOffgame.visible = false;
        stage.removeChild(mcOffgame);
        stage.removeChild(mcOffgameHelp);
        // Nulled so a later InitOffgameHelp builds a new help clip.
        mcOffgameHelp = null;

        ResetFade();

        levelCanStart = false;
        // The cheat flags are cleared here, so the next entry loads the normal or endurance level
        // again.
        loadingFromCheat = false;
        levelToLoadFromCheat = 0;
    }

    private void OnBtArenaRelease(CEvent evt)
    {
        MovieClip mcLevelBtn = evt.currentTarget as MovieClip;

        // Null entries are skipped, and ghosted ("gh") buttons keep their look. Every other button
        // returns to "up" before the clicked one is set to "dn".
        for (int i = 0; i < btArenas.Length; ++i)
        {
            if (btArenas[i] != null)
            {
                if(!btArenas[i].currentLabel.Equals("gh"))
                {
                    btArenas[i].gotoAndStop("up");
                }                
            }
        }

        mcLevelBtn.gotoAndStop("dn");

        // The button's array index picks the photo frame and the text keys, numbered from 1. For
        // index 2 that is photo frame 3, "{ingame_mission3}" and "{level3_name}".
        int ind = Array.IndexOf(btArenas, mcLevelBtn);

        mcArenaPhotos.gotoAndStop(ind + 1);

        selectedLevelInWonderingMode = ind;

        localizationUtils.AddTranslationText(tfMissionTitle, "{ingame_mission" + (ind + 1).ToString() + "}");
        localizationUtils.AddTranslationText(tfLevelName, "{level" + (ind + 1).ToString() + "_name}");
    }

    private void OnBtArenaEnter(CEvent evt)
    {
        MovieClip mcLevelBtn = evt.currentTarget as MovieClip;
        // Hover does not touch the selected ("dn") button, so it stays marked as selected.
        if (mcLevelBtn.currentLabel.Equals("dn"))//cur. selected level btn
        {
            return;
        }

        mcLevelBtn.gotoAndStop("ov");
    }

    private void OnBtArenaLeave(CEvent evt)
    {
        MovieClip mcLevelBtn = evt.currentTarget as MovieClip;
        if (mcLevelBtn.currentLabel.Equals("dn"))//cur. selected level btn
        {
            return;
        }

        mcLevelBtn.gotoAndStop("up");
    }

    /// <summary>
    /// Clicking the background shows every level clip again except those labelled "ghost", and
    /// closes the arena description.
    /// </summary>
    private void OnMouseBGRelease(CEvent evt)
    {
        for (int i = 0; i < mcLevels.Count; ++i)
        {
            mcLevels[i].visible = true;
            if (mcLevels[i].currentLabel.Equals("ghost"))
            {
                mcLevels[i].visible = false;
            }
        }
        mcArenaDescription.visible = false;
    }

    private void OnLevelSelectedEnter(CEvent evt)
    {
        MovieClip mcLevelBtn = evt.currentTarget as MovieClip;
        mcLevelBtn.getChildByName("mcLevelIconRollover").visible = true;
    }

    private void OnLevelSelectedLeave(CEvent evt)
    {
        MovieClip mcLevelBtn = evt.currentTarget as MovieClip;
        mcLevelBtn.getChildByName("mcLevelIconRollover").visible = false;
    }

    /// <summary>
    /// Expects mcPopupOffgame from InitializeLoadingPage and a startLevelMsg already set. It hides
    /// the nav buttons, stores the level id, resets the text to 0% and starts loading the level
    /// named by that index.
    /// </summary>
    private void LoadingInChooseRaceState()
    {
        btHelp.visible = false;
        btSoundOn.visible = false;
        btSoundOff.visible = false;
        btMenu.visible = false;

        gameManager.LevelId = startLevelMsg.levelIndex;

        tfLoading = mcPopupOffgame.getChildByName<TextField>("tfModeTrackLoading");
        if(tfLoading != null)
        {
            tfLoading.text = "0%";
        }

        StartCoroutine(LoadLevel(gameManager.levelNames[startLevelMsg.levelIndex]));
    }

    private void PlayUnlock()
    {
        // The unlock text is set at once, so it shows while the lock animation plays. At "end" the
        // locked overlay is hidden and Continue is set up again.
        MovieClip unlockAnim = mcCarLocked.getChildByName<MovieClip>("mcLock");

        unlockAnim.gotoAndPlay("start");
        unlockAnim.addFrameScript("end", delegate (CEvent n)
        {
            unlockAnim.gotoAndStop("end");
            
            mcCarLocked.visible = false;

            SetupOffgameButton(btContinue, string.Empty);
        });

        mcCarLocked.getChildByName<TextField>("tfCarLocked").text = Localizations.Instance.getString("new_vehicle_unlocked") + " " + Localizations.Instance.getString("unlocked");
    }

    /// <summary>
    /// Refreshes the garage for the vehicle currently shown. The locked overlay is hidden only once
    /// a vehicle is unlocked and its unlock has been shown. Otherwise the overlay slides in with
    /// the lock at frame 1.
    /// </summary>
    public void UpdateVehicle()
    {
        Garage.VehicleConfiguration vehicle = garage.GetVisualizedVehicleConfiguration();

        if (vehicle.unlocked && vehicle.unlockedShowed)
        {
            mcCarLocked.visible = false;
        }
        else
        {
            mcCarLocked.getChildByName<MovieClip>("mcLock").gotoAndStop(1);

            // Id 1 gets the truck unlock hint; every other locked id gets the quad hint.
            if (vehicle.id == 1)
            {
                mcCarLocked.getChildByName<TextField>("tfCarLocked").text = Localizations.Instance.getString("reach_to_unlock_truck");
            }
            else
            {
                mcCarLocked.getChildByName<TextField>("tfCarLocked").text = Localizations.Instance.getString("reach_to_unlock_quad");
            }

            mcCarLockedAnim.gotoAndPlay("start");
            mcCarLockedAnim.addFrameScript("end", delegate (CEvent n)
            {
                mcCarLockedAnim.gotoAndStop("end");

                // Vehicle unlocking state
                bool vehicleNewUnlocked = vehicle.unlocked && !vehicle.unlockedShowed;
                // A vehicle that is unlocked but not yet shown triggers fireworks, the unlock
                // sound and the lock animation once, and is then marked as shown.
                if (vehicleNewUnlocked)
                {
                    LevelRoot.Instance.BroadcastMessage("StartFireworks");
                    vehicle.unlockedShowed = true;
                    offgameSoundsManager.SendMessage("PlayUnlock");
                    PlayUnlock();
                }
            });
            mcCarLocked.visible = true;
        }

        // Only an unlocked vehicle becomes CurrentVehicleId and enables Continue; a locked one
        // ghosts Continue and leaves the previous choice in place.
        if (vehicle.unlocked)
        {
            SetupOffgameButton(btContinue, string.Empty);
            garage.CurrentVehicleId = vehicle.id;
        }
        else
        {
            GhostButton(btContinue);
        }

        SetupCarStats(vehicle.id);
    }

    /// <summary>
    /// Needs mcCarStats assigned first. vehId indexes the name table, so any id outside 0..3 throws
    /// on the next lookup.
    /// </summary>
    private void SetupCarStats(int vehId, bool avoidAnimation = false)
    {
        string[] vehicleNames = new string[]
        {
            "rally_car_name",
            "truck_name",
            "buggy_name",
            "quad_name",
        };

        string[] statsNames = new string[]
        {
            "acceleration_stats",
            "max_speed_stats",
            "strength_stats",
            "nitro"
        };

        mcCarStats.getChildByName<TextField>("tfCar").text = Localizations.Instance.getString(vehicleNames[vehId]);

        string[] stopFrames = new string[]
        {
            "start",
            "start",
            "start",
            "start",
        };

        // Each vehicle's four bars (acceleration, max speed, strength, nitro) stop on a "statsN"
        // label. The quad, id 3, stops on stats8, stats7, stats4 and stats2.
        switch (vehId)
        {
            case 3:
                stopFrames[0] = "stats8";
                stopFrames[1] = "stats7";
                stopFrames[2] = "stats4";
                stopFrames[3] = "stats2";
                break;
            case 2:
                stopFrames[0] = "stats6";
                stopFrames[1] = "stats7";
                stopFrames[2] = "stats4";
                stopFrames[3] = "stats6";
                break;
            case 0:
                stopFrames[0] = "stats5";
                stopFrames[1] = "stats8";
                stopFrames[2] = "stats5";
                stopFrames[3] = "stats6";
                break;
            case 1:
                stopFrames[0] = "stats3";
                stopFrames[1] = "stats5";
                stopFrames[2] = "stats8";
                stopFrames[3] = "stats8";
                break;
        }

        for (int i = 0; i < 4; i++)
        {
            MovieClip currStatsBar = mcCarStats.getChildByName<MovieClip>("mcStatsBar" + (i + 1));
            // currStatsBarAnim is declared inside the loop, so each frame-script closure stops its
            // own bar.
            MovieClip currStatsBarAnim = currStatsBar.getChildByName<MovieClip>("mcStatsAnim");
            currStatsBar.getChildByName<TextField>("tfCarStatsName").text = Localizations.Instance.getString(statsNames[i]);
            
            if(!avoidAnimation)
            {
                // Played from frame 1, the bar fills until its stop label. There it halts and
                // swaps in an empty script, so reaching that label later does not stop it again.
                currStatsBarAnim.gotoAndPlay(1);

                if (i == 0)
                {
                    currStatsBarAnim.addFrameScript( stopFrames[i],
                    (CEvent n) => {
                        currStatsBarAnim.gotoAndStop(stopFrames[0]);
                        currStatsBarAnim.addFrameScript(stopFrames[0],
                        (CEvent m) => {
                        });
                    });
                }
                else if (i == 1)
                {
                    currStatsBarAnim.addFrameScript(stopFrames[i],
                    (CEvent n) => {
                        currStatsBarAnim.gotoAndStop(stopFrames[1]);
                        currStatsBarAnim.addFrameScript(stopFrames[1],
                        (CEvent m) => {
                        });
                    });
                }
                else if (i == 2)
                {
                    currStatsBarAnim.addFrameScript(stopFrames[i],
                    (CEvent n) => {
                        currStatsBarAnim.gotoAndStop(stopFrames[2]);
                        currStatsBarAnim.addFrameScript(stopFrames[2],
                        (CEvent m) => {
                        });
                    });
                }
                else if (i == 3)
                {
                    currStatsBarAnim.addFrameScript(stopFrames[i],
                    (CEvent n) => {
                        currStatsBarAnim.gotoAndStop(stopFrames[3]);
                        currStatsBarAnim.addFrameScript(stopFrames[3],
                        (CEvent m) => {
                        });
                    });
                }
            }
            else
            {
                // Without animation the bar jumps straight to its final value.
                currStatsBarAnim.gotoAndStop(stopFrames[i]);
            }
        }
    }

    /// <summary>
    /// Builds the vehicle picker. The locked overlay, Continue button and stats clips are fetched
    /// before UpdateVehicle, which writes to all of them.
    /// </summary>
    private void OnGarageEnter(FSMObject self, float time)
    {
        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;

        InitializeFade();

        StartFadeOut(0f);

        UpdateFade();

        StartFadeIn(0.5f);

        mcChooseCar = new MovieClip(SWFPath + "mcChooseCarClass");

        stage.addChild(mcChooseCar);

        mcCarLockedAnim = mcChooseCar.getChildByName<MovieClip>("mcCarLockedAnim");
        mcCarLocked = mcCarLockedAnim.getChildByName<MovieClip>("mcCarLocked");
        // The overlay starts hidden and rewound; UpdateVehicle decides whether it slides in.
        mcCarLocked.visible = false;
        mcCarLockedAnim.gotoAndStop("start");

        InitOffgameHelp();
        // Init nav bar
        InitNavBarButtons(mcChooseCar);

        btMenu = mcChooseCar.getChildByName<MovieClip>("btMenu");
        SetupOffgameButton(btMenu, string.Empty);
        
        mcContinueAnim = mcChooseCar.getChildByName<MovieClip>("mcContinueAnim");
        btContinue = mcContinueAnim.getChildByName<MovieClip>("btContinue");
        SetupOffgameButton(btContinue, string.Empty);

        localizationUtils.AddTranslationText(mcChooseCar.getChildByName<TextField>("tfChooseCar"), "{garage_choose_car}");

        btChooseRightAnim = mcChooseCar.getChildByName<MovieClip>("mcChooseRightAnim");
        btChooseRight = btChooseRightAnim.getChildByName<MovieClip>("btChooseRight");

        btChooseLeftAnim = mcChooseCar.getChildByName<MovieClip>("mcChooseLeftAnim");
        btChooseLeft = btChooseLeftAnim.getChildByName<MovieClip>("btChooseLeft");

        // Lets the exec handler turn the arrow keys into arrow button presses.
        arrowsEnabled = true;

        SetupButton(btChooseRight, OnGarageBtChooseRightLeft);
        SetupButton(btChooseLeft, OnGarageBtChooseRightLeft);

        mcCarStatsAnim = mcChooseCar.getChildByName<MovieClip>("mcCarStatsAnim");
        mcCarStats = mcCarStatsAnim.getChildByName<MovieClip>("mcCarStats");
        
        UpdateVehicle();

        GarageEnterAnimation();

        mcNorronorLogo = mcChooseCar.getChildByName<MovieClip>("mcNorronor");
        // Added only when missing, so re-entering the garage does not add a second logo handler.
        if (!mcNorronorLogo.hasEventListener(MouseEvent.CLICK))
        {
            mcNorronorLogo.addEventListener(MouseEvent.CLICK, OnOffgameBtnsClick);
        }
    }
    
    private void OnGarageExec(FSMObject self, float time)
    {
        UpdateFade();

        // Space acts like Continue, but only while the Continue button is visible. The last reward
        // routes to the final reward page and any other case to race loading.
        if (Input.GetKeyDown(KeyCode.Space) && btContinue.visible)
        {
            if (lastReward)
            {
                State = FinalRewardPage;
            }
            else
            {
                State = ChooseRace;
            }
        }

        if(arrowsEnabled)
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                // Arrow keys press the arrow button ("dn") and build a fake MOUSE_DOWN event aimed
                // at it, so they share the click handler.
                CEvent evtData = new CEvent(pumpkin.events.MouseEvent.MOUSE_DOWN);
                evtData.currentTarget = btChooseLeft;
                btChooseLeft.gotoAndStop("dn");
                OnGarageBtChooseRightLeft(evtData);
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                CEvent evtData = new CEvent(pumpkin.events.MouseEvent.MOUSE_DOWN);
                evtData.currentTarget = btChooseRight;
                btChooseRight.gotoAndStop("dn");
                OnGarageBtChooseRightLeft(evtData);
            }
        }
    }
    
    private void OnGarageExit(FSMObject self, float time)
    {
        if(mcOffgame != null)
        {
            // mcOffgame may not have been created when the garage is reached, hence the null
            // check.
            mcOffgame.visible = false;
        }
        stage.removeChild(mcChooseCar);
        stage.removeChild(mcOffgameHelp);
        mcOffgameHelp = null;

        ResetFade();

        // Listeners under LevelRoot are told that the garage has closed.
        LevelRoot.Instance.BroadcastMessage("OnGarageEnd");
    }
}
