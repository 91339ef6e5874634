/*
 * Drives the game's Flash-based menu and HUD layer. It handles the shared button life cycle, in
 * which the clip labels "up", "ov" and "dn" step through leave, enter, press and click, and a
 * click acts only if the press reached "dn". It also runs the race-position HUD, the two-page
 * offgame help overlay and its reversible arrow and back animations, the reward page arrows, and a
 * full-screen fade overlay. UpdateFade reads the fade fields that StartFadeIn and StartFadeOut
 * set, so the fade only advances while UpdateFade keeps being called. The file also defines small
 * message, option and flyer types used by the interface.
 */
using System;
using UnityEngine;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using pumpkin.swf;

public partial class RR_Interface : FiniteStateMachine
{
    #region Move to JSFL/SWF/as3/
    /// <summary>
    /// Shared click handler for interface buttons; it picks the action from the clicked clip's
    /// name. A button that was never pressed down (label not "dn") is ignored. A handled click
    /// returns the button to hover, plays the click sound through a SendMessage call and stamps
    /// lastClickPressTime from the master time source.
    /// </summary>
    private void OnBtnsClick(CEvent evt)
    {
        MovieClip target = evt.currentTarget as MovieClip;
        if(target.currentLabel != "dn")
        {
            return;
        }
        target.gotoAndStop("ov");
        offgameSoundsManager.SendMessage("PlayClick");
        lastClickPressTime = TimeManager.Instance.MasterSource.TotalTime;
        
        #region Maui Overlay BT

        switch(target.name)
        {
            // Either sound button flips one shared flag, and music is forced to follow it. Both
            // the main and the help overlay sound buttons are then re-synced so that only the one
            // matching the new state shows.
            case "btSoundOff":  
            case "btSoundOn":
                SoundsManager.Instance.SoundsActive = !SoundsManager.Instance.SoundsActive;
                SoundsManager.Instance.MusicActive = SoundsManager.Instance.SoundsActive;
                btSoundOff.visible = !SoundsManager.Instance.SoundsActive;
                btSoundOn.visible = SoundsManager.Instance.SoundsActive;
                
                btHelpSoundOff.visible = !SoundsManager.Instance.SoundsActive;
                btHelpSoundOn.visible = SoundsManager.Instance.SoundsActive;
                break;
            case "btHelp":
                if (State == IngamePage)
                {
                    ShowPopup("help");
                }
                else
                {
                    ShowOffgameHelp();
                }
                break;
            case "btYes":
                while (RemovePopup() != null);
                LevelRoot.Instance.BroadcastMessage("OnQuit");
                GoToOffgame();
                break;
            case "btNo":
                // The same button both closes an open quit popup and opens it from any other popup
                // label.
                if (mcPopupIngame.currentLabel == "quit")
                {
                    RemovePopup();
                }
                else
                {
                    ShowPopup("quit");
                }
                break;
            case "btX":
                ShowPopup("quit");
                break;
            case "btYesNewGamePopup":
                // Each branch wipes and reinitializes the persistent progress for its mode, zeroes
                // the score and saves before the exit animation starts. The button name passed to
                // StartExitAnimation picks the mode to enter.
                if (gameManager.persistentData.SpecialChampionshipMode)
                {
                    gameManager.persistentData.SpecialChampionshipMode = true;
                    gameManager.persistentData.ResetSpecialChampionship();
                    gameManager.persistentData.InitializeSpecialChampionship();
                    gameManager.Score = 0;
                    gameManager.persistentData.Save();
                    StartExitAnimation("btEndurance");
                }
                else
                {
                    mcPopupNewGame.visible = false;
                    gameManager.persistentData.SpecialChampionshipMode = false;
                    gameManager.persistentData.Reset();
                    // Vehicle is reset to 0 here and not in the special championship branch.
                    gameManager.persistentData.Vehicle = 0;
                    gameManager.persistentData.InitializeChampionship();
                    gameManager.Score = 0;
                    gameManager.persistentData.Save();
                    StartExitAnimation("btChampionship");
                }
                break;
            case "btNoNewGamePopup":
                mcPopupNewGame.visible = false;
                break;
            #endregion
            case "btPlayPopup":            
                RemovePopup();
                break;
            case "btPlay":
                RemoveAllPopupsExceptTutorial();
                break;
            case "btPause":    
                ShowPopup("paused");
                break;
            case "btQuit":    
                ShowPopup("quit");
                break;
            case "btHelpPopup":
                ShowPopup("help");
                break;
            case "btSounOnPopup":
            case "btSounOffPopup":
                SoundsManager.Instance.SoundsActive = !SoundsManager.Instance.SoundsActive;
                SoundsManager.Instance.MusicActive = SoundsManager.Instance.SoundsActive;
                // Only the button that matches the new state keeps its listeners. The other one
                // loses all events and is parked on its "invisible" frame, so it cannot be clicked
                // while hidden.
                if (SoundsManager.Instance.SoundsActive)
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
                break;
            case "btPlayHelpIngamePopup":
                RemovePopup();
                break;
        }
    }

    /// <summary>
    /// Press step of the button cycle: only a hovered button ("ov") can move to "dn", which is what
    /// OnBtnsClick later requires.
    /// </summary>
    private void OnBtnsDown(CEvent evt)
    {
        MovieClip target = evt.currentTarget as MovieClip;
        if(target.currentLabel != "ov")
        {
            return;
        }

        target.gotoAndStop("dn");
    }

    private void OnBtnsEnter(CEvent evt)
    {
        MovieClip target = evt.currentTarget as MovieClip;
        // While the mouse button is held, the clip is not switched to hover. This keeps a drag
        // onto the button from looking like a fresh hover.
        if (!Input.GetMouseButton(0))
        {
            target.gotoAndStop("ov");
        }
    }

    /// <summary>
    /// Leaving always drops the button back to "up", even mid-press, so releasing outside the
    /// button does not count as a click.
    /// </summary>
    private void OnBtnsLeave(CEvent evt)
    {
        MovieClip target = evt.currentTarget as MovieClip;
        target.gotoAndStop("up");
    }


    /// <summary>
    /// Fills the three-slot rankList, where slot 1 is the player and slots 0 and 2 hold the cars
    /// directly ahead and behind. Each neighbour's slot is 1 + (its position − player position).
    /// For example, with the player in 4th, the car in 3rd goes to slot 0 and the car in 5th goes
    /// to slot 2.
    /// </summary>
    private void UpdateRacePostionHUD()
    {
        RR_GameManager.VehicleSetupInfo targetVehicleSetupInfo;

        int playerCenterIndex = 1;
        int playerPosition = playerVehicleRaceData.Position;
   
        // During the show and intro phases the player is shown in 9th, and slots 0 and 2 are
        // filled from vehicles[7] and vehicles[6] instead of live positions.
        if(gameManager.GameState == RR_GameManager.GameStates.Show || gameManager.GameState == RR_GameManager.GameStates.Intro)
        {   
            playerPosition = 9;  
            
            vehiclesRaceData.TryGetValue(RacingManager.Instance.vehicles[7] , out targetVehicleSetupInfo);          
            rankList[playerCenterIndex - 1] = GetVehicleFrameLabel(targetVehicleSetupInfo);
            
            
            
            vehiclesRaceData.TryGetValue(RacingManager.Instance.vehicles[6] , out targetVehicleSetupInfo);          
            rankList[playerCenterIndex + 1] = GetVehicleFrameLabel(targetVehicleSetupInfo);

            
        }
        else
        {
            foreach (VehicleRaceData vehicle in RacingManager.Instance.vehicles)
            {      
                // Skips the player's own entry and any car more than one place away, so only slots
                // 0 and 2 are written. Slots with no matching car keep whatever label they held
                // before.
                if(vehicle.Position != playerPosition && Mathf.Abs(vehicle.Position - playerPosition) <= 1)
                { 
                    vehiclesRaceData.TryGetValue(vehicle , out targetVehicleSetupInfo);
                    rankList[playerCenterIndex + (vehicle.Position - playerPosition)] = GetVehicleFrameLabel(targetVehicleSetupInfo);
                }
            }
        }

        // No car-ahead portrait in 1st. No car-behind portrait at position 9, which the code
        // treats as last place.
        mcIngameRankOpponent1.visible = playerPosition > 1;
        if (mcIngameRankOpponent1.visible) {
            mcIngameRankOpponent1.gotoAndStop(rankList[0]);
        }

        mcIngameRankOpponent2.visible = playerPosition < 9;
        if (mcIngameRankOpponent2.visible) {
            mcIngameRankOpponent2.gotoAndStop(rankList[2]);
        }

        // Ordinal suffix key: 1→st, 2→nd, 3→rd, and every other position uses th.
        switch (playerPosition)
        {
            case 1:
                localizationUtils.AddTranslationText(tfPosLetters, "{hud_st}");
                break;
            case 2:
                localizationUtils.AddTranslationText(tfPosLetters, "{hud_nd}");
                break;
            case 3:
                localizationUtils.AddTranslationText(tfPosLetters, "{hud_rd}");
                break;
            default:
                localizationUtils.AddTranslationText(tfPosLetters, "{hud_th}");
                break;
        }
       tfIngamePlayerPlacement.text = playerPosition.ToString();
    }

    #endregion

    #region Help
    /// <summary>
    /// Builds the offgame help overlay from the SWF, caches its child clips and wires its buttons.
    /// It adds the overlay to the stage hidden; ShowOffgameHelp makes it visible later.
    /// </summary>
    private void InitOffgameHelp()
    {
        mcOffgameHelp = new MovieClip(SWFPath + "mcOffgameClass");

        mcPopupOffgameHelp = mcOffgameHelp.getChildByName<MovieClip>("mcPopupOffgame");
        mcPopupOffgameHelp.gotoAndStop("help");
        mcPopupOffgameHelp.getChildByName<MovieClip>("mcGameLogo").mouseEnabled = false;

        btHelpSoundOff = mcOffgameHelp.getChildByName<MovieClip>("btSoundOff");
        btHelpSoundOn = mcOffgameHelp.getChildByName<MovieClip>("btSoundOn");
        btHelpMenu = mcOffgameHelp.getChildByName<MovieClip>("btMenu");
        btHelpHelp = mcOffgameHelp.getChildByName<MovieClip>("btHelp");
        
        mcHelpLeftAnim = mcPopupOffgameHelp.getChildByName<MovieClip>("mcHelpLeftAnim");
        btHelpLeft = mcHelpLeftAnim.getChildByName<MovieClip>("btHelpLeft");
        mcHelpRightAnim = mcPopupOffgameHelp.getChildByName<MovieClip>("mcHelpRightAnim");
        btHelpRight = mcHelpRightAnim.getChildByName<MovieClip>("btHelpRight");

        // Both arrow animations start retracted. HelpPageSetup("page1") below then plays the right
        // arrow in.
        mcHelpLeftAnim.gotoAndStop("start");
        mcHelpRightAnim.gotoAndStop("start");
        
        SetupButton(btHelpMenu);
        SetupButton(btHelpSoundOff);
        SetupButton(btHelpSoundOn);
        SetupButton(btHelpLeft, new EventDispatcher.EventCallback(OnHelpBtLeftRightRelease));
        SetupButton(btHelpRight, new EventDispatcher.EventCallback(OnHelpBtLeftRightRelease));

        btHelpLeft.visible = false;
        btHelpRight.visible = false;

        btHelpSoundOn.visible = SoundsManager.Instance.SoundsActive;
        btHelpSoundOff.visible = !SoundsManager.Instance.SoundsActive;


        HelpPageSetup("page1");

        mcBackAnim = mcPopupOffgameHelp.getChildByName<MovieClip>("mcBackAnim");
        mcBackAnim.gotoAndStop("start");
        btHelpBack = mcBackAnim.getChildByName<MovieClip>("btBack");
        // The back button is optional in the SWF and is wired only if it is found. Its handler
        // runs the reverse exit animation instead of hiding the overlay at once.
        if (btHelpBack != null)
        {
            SetupButton(btHelpBack, HelpExitAnimation);
        }


        btHelpHelp.visible = false;
        
        btHelpMenu.visible = false;
        
        stage.addChild(mcOffgameHelp);
        mcOffgameHelp.visible = false;

        HelpEnterAnimation();

        mcNorronorLogo = mcPopupOffgameHelp.getChildByName<MovieClip>("mcNorronor");
        // The hasEventListener check stops a repeated init from registering a second click handler
        // on the logo.
        if (! mcNorronorLogo.hasEventListener(MouseEvent.CLICK))
        {
            mcNorronorLogo.addEventListener(MouseEvent.CLICK, OnOffgameBtnsClick);
        }

    }

    /// <summary>
    /// Switches the help clip to the given page, fills that page's localized texts and animates the
    /// page arrows. Page 1 brings in the right arrow, which leads to page 2, and page 2 brings in
    /// the left arrow. Any arrow left out at "end" from the other page is played backwards to
    /// "start".
    /// </summary>
    private void HelpPageSetup(string labelName)
    {
        mcHelpOffgame = mcPopupOffgameHelp.getChildByName<MovieClip>("mcHelpOffgame");
        mcHelpOffgame.gotoAndStop(labelName);

        switch (labelName)
        {
            case "page1":
                localizationUtils.AddTranslationText(mcHelpOffgame.getChildByName<TextField>("tfHelp1"), "{help_drive}");
                localizationUtils.AddTranslationText(mcHelpOffgame.getChildByName<TextField>("tfHelp2"), "{help_nitro}");
                localizationUtils.AddTranslationText(mcHelpOffgame.getChildByName<TextField>("tfOr"), "{or}");
                localizationUtils.AddTranslationText(mcHelpOffgame.getChildByName<TextField>("tfHelp3"), "{help_finish_race}");
                // One-shot pattern: the "end" script stops the clip there and then registers an
                // empty script on the same label, so the stop happens on this pass only.
                mcHelpRightAnim.addFrameScript("end" , (CEvent n) => 
                {
                    mcHelpRightAnim.gotoAndStop("end");
                    mcHelpRightAnim.addFrameScript("end", (CEvent m) =>
                    {
                        return;
                    });
                });
                mcHelpRightAnim.gotoAndPlay("start");
                // The left arrow is retracted only when it is fully out. An arrow caught
                // mid-animation is left as it is.
                if (mcHelpLeftAnim.currentLabel.Equals("end"))
                {
                    mcHelpLeftAnim.gotoAndStop("end");
                    mcHelpLeftAnim.playBackwards();
                    mcHelpLeftAnim.addFrameScript("start", (CEvent n) =>
                    {
                        mcHelpLeftAnim.addFrameScript("start", (CEvent m) =>
                        {
                            return;
                        });
                        mcHelpLeftAnim.gotoAndStop("start");
                    });
                }
                
                break;
            case "page2":
                localizationUtils.AddTranslationText(mcHelpOffgame.getChildByName<TextField>("tfHelp4"), "{help_attention2}");
                localizationUtils.AddTranslationText(mcHelpOffgame.getChildByName<TextField>("tfHelp6"), "{help_collect}");
                localizationUtils.AddTranslationText(mcHelpOffgame.getChildByName<TextField>("tfHelp7"), "{help_special_bonus}");
                mcHelpLeftAnim.gotoAndPlay("start");
                mcHelpLeftAnim.addFrameScript("end", (CEvent n) =>
                {
                    mcHelpLeftAnim.gotoAndStop("end");
                    mcHelpLeftAnim.addFrameScript("end", (CEvent m) =>
                    {
                        return;
                    });
                });
                if (mcHelpRightAnim.currentLabel.Equals("end"))
                {
                    mcHelpRightAnim.gotoAndStop("end");
                    mcHelpRightAnim.playBackwards();
                    mcHelpRightAnim.addFrameScript("start", (CEvent n) =>
                    {
                        mcHelpRightAnim.addFrameScript("start", (CEvent m) =>
                        {
                            return;
                        });
                        mcHelpRightAnim.gotoAndStop("start");
                    });
                }
                break;
        }
    }

    /// <summary>
    /// Snaps the left arrow in and plays the back button animation forward once, stopping it at
    /// "end".
    /// </summary>
    private void HelpEnterAnimation()
    {
        mcHelpLeftAnim.gotoAndStop("start");
        mcBackAnim.gotoAndPlay("start");
        mcBackAnim.addFrameScript("end" , (CEvent n) => 
        {
            mcBackAnim.gotoAndStop("end");
            mcBackAnim.addFrameScript("end" , (CEvent m) => 
            {
                return;
            });
        });
    }

    /// <summary>
    /// Back-button handler. It needs the pressed "dn" label, like the other buttons, then plays
    /// backwards whichever arrows are fully out. The overlay is hidden only when the back button
    /// animation reaches "start", so the hide waits for the reverse animation to finish.
    /// </summary>
    private void HelpExitAnimation(CEvent evt)
    {
        MovieClip target = evt.currentTarget as MovieClip;
        if (target.currentLabel != "dn")
        {
            return;
        }

        if(mcHelpRightAnim.currentLabel == "end")
        {
            mcHelpRightAnim.gotoAndStop("end");
            mcHelpRightAnim.playBackwards();
            mcHelpRightAnim.addFrameScript("start", (CEvent n) =>
            {
                mcHelpRightAnim.gotoAndStop("start");
                mcHelpRightAnim.addFrameScript("start", (CEvent m) =>
                {
                    return;
                });
            });
        }

        if(mcHelpLeftAnim.currentLabel == "end")
        {
            mcHelpLeftAnim.gotoAndStop("end");
            mcHelpLeftAnim.playBackwards();
            mcHelpLeftAnim.addFrameScript("start", (CEvent n) =>
            {
                mcHelpLeftAnim.gotoAndStop("start");
                mcHelpLeftAnim.addFrameScript("start", (CEvent m) =>
                {
                    return;
                });
            });
        }

        mcBackAnim.gotoAndStop("end");
        mcBackAnim.playBackwards();
        mcBackAnim.addFrameScript("start" , (CEvent n) => 
        {
            mcBackAnim.gotoAndStop("start");
            mcBackAnim.addFrameScript("start" , (CEvent m) => 
            {
                return;
            });
            // Passing null is fine because OnOffameHelpBtBackRelease never reads its event
            // argument.
            OnOffameHelpBtBackRelease(null);
        });
    }
    #endregion

    #region Pagination

    /// <summary>
    /// Advances one reward page, hides the feedback clip and re-renders through SetupRewardPages.
    /// It then shows the menu, continue and garage buttons.
    /// </summary>
    private void OnBtRewardRight(CEvent evt)
    {
        MovieClip target = evt.currentTarget as MovieClip;
        target.gotoAndStop("dn");

        mcReward.getChildByName<MovieClip>("mcFeedback").visible = false;
        rewardPageId++;
        SetupRewardPages();

        btMenuReward.visible = true;
        btRewardContinue.visible = true;
        btRewardGarage.visible = true;
    }

    /// <summary>
    /// Steps back one reward page and re-renders. Unlike the right arrow, it leaves the feedback
    /// clip and buttons as they are.
    /// </summary>
    private void OnBtRewardLeft(CEvent evt)
    {
        MovieClip target = evt.currentTarget as MovieClip;
        target.gotoAndStop("dn");

        rewardPageId--;
        SetupRewardPages();
    }

    private void OnHelpBtLeftRightRelease(CEvent evt)
    {
        MovieClip target = evt.currentTarget as MovieClip;
        // Arrow clicks are ignored unless the arrow's parent animation clip sits on frame 15, and
        // then only if the button was pressed down.
        if ((target.parent as MovieClip).currentFrame != 15)
        {
            return;
        }
        if (target.currentLabel != "dn")
        {
            return;
        }

        offgameSoundsManager.SendMessage("PlayClick");
        target.gotoAndStop("ov");

        Debug.Log("*** OnHelpBtLeftRightRelease - mcHelpOffgame.currentLabel: " + mcHelpOffgame.currentLabel);
        // Toggles between the two pages based on the help clip's current label; any label other
        // than "page1" leads to page 1.
        HelpPageSetup(mcHelpOffgame.currentLabel == "page1" ? "page2" : "page1");
    }

    /// <summary>
    /// Pairs a display clip with the VehicleTrackData it shows.
    /// </summary>
    private class TrackCheckInfo
    {
        public MovieClip mc;
        public VehicleTrackData trackData;
    }
    #endregion

    #region Transition Popup

    /// <summary>
    /// Plays the click and hides the overlay. It is also called at the end of HelpExitAnimation
    /// with a null event.
    /// </summary>
    private void OnOffameHelpBtBackRelease(CEvent evt)
    {
        offgameSoundsManager.SendMessage("PlayClick");
        HideOffgameHelp();
    }

    /// <summary>
    /// Re-shows the overlay built by InitOffgameHelp, replays the back button entry and always
    /// resets to page 1.
    /// </summary>
    private void ShowOffgameHelp()
    {
        mcOffgameHelp.visible = true;
        HelpEnterAnimation();
        HelpPageSetup("page1");
    }

    private void HideOffgameHelp()
    {
        mcOffgameHelp.visible = false;
    }
    #endregion

    #region Overlay
    /// <summary>
    /// Advances the active fade. _fadeEndTime &gt; 0 means a fade is running, and -1 means idle.
    /// The alpha is a linear blend from start to end value by elapsed fraction; for example, start
    /// 0, end 1, 0.5 s into a 2 s fade gives alpha 0.25. It uses realtimeSinceStartup, so
    /// Time.timeScale changes such as pausing do not slow the fade.
    /// </summary>
    private void UpdateFade()
    {
        if (_fadeEndTime > 0)
        {
            if(_fadeEndTime > _fadeStartTime)
            {
                float now = Time.realtimeSinceStartup;
                float param = Mathf.Clamp01((now - _fadeStartTime) / (_fadeEndTime - _fadeStartTime));
                float iparam = 1.0f - param;
                mcFade.alpha = _fadeStartValue * iparam + _fadeEndValue * param;
                if (now > _fadeEndTime)
                {
                    mcFade.alpha = _fadeEndValue;
                    _fadeEndTime = -1.0f;
                }
            }
            else
            {
                mcFade.alpha = _fadeEndValue;
                _fadeEndTime = -1.0f;
            }
        }
    }
    
    /// <summary>
    /// Must run before StartFadeIn or StartFadeOut, which do nothing while mcFade is null. It also
    /// sets the shared stage that other interface code adds clips to.
    /// </summary>
    public void InitializeFade()
    {
        _fadeEndTime = -1.0f;
        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;
        mcFade = new MovieClip("Flash/Utils.swf:mcFadeClass");
        // Size and offset are computed from the screen size only here, once, when the clip is
        // created.
        mcFade.scaleX = Screen.width / 2.0f;
        mcFade.scaleY = Screen.height / 2.0f;
        mcFade.x = -Screen.width / 2.0f;
        mcFade.y = -Screen.height / 2.0f;
        mcFade.alpha = 0.0f;
        // Clicks pass through the overlay to the buttons underneath, even when it is opaque.
        mcFade.mouseEnabled = false;
        stage.addChild(mcFade);
    }
    
    /// <summary>
    /// Stops any running fade and takes the overlay off the stage.
    /// </summary>
    private void ResetFade()
    {
        _fadeEndTime = -1.0f;
        if (mcFade == null)
        {
            return;
        }
        stage.removeChild(mcFade);
    }
    
    public void StartFadeOut(float duration)
    {
        if (mcFade == null)
        {
            return;
        }
        _fadeStartTime = Time.realtimeSinceStartup;
        _fadeStartValue = mcFade.alpha;
        _fadeEndValue = 1.0f;
        // Duration is scaled by the distance still to cover. Starting from alpha 0.25 with
        // duration 2, the fade ends 1.5 s later; from alpha 1 it finishes at once.
        _fadeEndTime = _fadeStartTime + duration * (_fadeEndValue - _fadeStartValue);
    }
    
    public void StartFadeIn(float duration)
    {
        if (mcFade == null)
        {
            return;
        }
        _fadeStartTime = Time.realtimeSinceStartup;
        _fadeStartValue = mcFade.alpha;
        _fadeEndValue = 0.0f;
        // Same scaling as StartFadeOut, toward 0. An overlay at alpha 0.5 with duration 2 clears
        // in 1 s.
        _fadeEndTime = _fadeStartTime + duration * (_fadeStartValue - _fadeEndValue);
    }
    #endregion
    #region UnlockPopup    
    #endregion
    #region Refactor generic states
    /// <summary>
    /// Does nothing on the start page. Elsewhere it shows the menu button, plus play-again on the
    /// final reward page or try-again on the negative reward page.
    /// </summary>
    public void ShowContinueButtons()
    {
        if (State == StartPage)
        {
            return;
        }
        
        btMenu.visible = true;
        if (State == FinalRewardPage)
        {
            btPlayAgain.visible = true;
        }
        else if (State == NegRewardPage)
        {
            btTryAgain.visible = true;
        }
    }
    #endregion
    #region MessagesClass
    public class StartLevelMessage
    {
        public int levelIndex;
        /// <summary>
        /// The default is always overwritten by the constructor argument.
        /// </summary>
        public bool goToStartPage = true;
        public StartLevelMessage(int _levelIndex, bool _goToStartPage)
        {
            levelIndex = _levelIndex;
            goToStartPage = _goToStartPage;
        }
    }
    #endregion
    #region Flags
    public void LockInput()
    {
        inputEnabled = false;
    }
    
    public void UnlockInput()
    {
        inputEnabled = true;
    }
    #endregion        
    #region Flyiers   

    public enum LangSelectorType
    {
        eng,
        mono,
        menu,
        popup
    }

    /// <summary>
    /// Links a flyer clip to its type. Both timers start at -1, and the constructor leaves them
    /// there.
    /// </summary>
    public class CollisionFlyer
    {
        public MovieClip collisionMc;
        public FlyiersOptions.FlyierType type;
        public float delayTime = -1;
        public float elapsedTime = -1;
        public CollisionFlyer(MovieClip mc, FlyiersOptions.FlyierType t)
        {
            collisionMc = mc;
            type = t;
        }
    }

    public enum UnlockPopupType
    {
        None,
        CarUnlocked,
        /// <summary>
        /// Vehicle is an alias with the same value as CarUnlocked, so the two cannot be told apart
        /// at runtime.
        /// </summary>
        Vehicle = CarUnlocked,
        WonderingModeUnloked
    }

    public class FlyiersOptions
    {
        public FlyierType type;
        public int x;
        public int y;

        public string flyierText;

        public enum FlyierType
        {
            GoodEnd, BadEnd, Bonus, Malus, MoreTime, HurryUp, Text, ReadyGo, Points, SpeedGood, SpeedBad, Turbo, CheckFlag, CollisionText, Default
        }

        public FlyiersOptions(FlyierType _type, string _text, int _x, int _y)
        {
            type = _type;
            flyierText = _text;
            x = _x;
            y = _y;
        }

    }
    #endregion


} // End of RR_Interface.
