#define GAME
#define CHALLENGE_LIVE_UPDATE
#define LEVEL_FLOW_DEMO
#define LEVEL_FLOW_GAME
#define TWEAKER_UI
#define BRIDGE_INTERFACE_KABOOM
#define HABILITIES_TUTORIALS_ONLY_WHEN_SHOWN
#define COLLISION_FLYERS
#define IS_VALLEY
#define FORCE_UPGRADE_DIALOG
#define ORANGE
using UnityEngine;
using System;
using System.IO.IsolatedStorage;
using System.Collections.Generic;

using pumpkin.swf;
using pumpkin.display;
using pumpkin.text;
using pumpkin.events;
using DALTETEC.Core;

public partial class RR_Interface : FiniteStateMachine {
    public void CreateFlyier(FlyiersOptions flyierOptions)
    {
        if (gameManager.GameplayTime <= 0)
            return;

        MovieClip mcFlyier = null;

        switch (flyierOptions.type)
        {
            default:
                mcFlyier = new MovieClip("Flash/diablo_valley_rally_bil.swf:svolYellowBandAnimClass");
                break;

            case RR_Interface.FlyiersOptions.FlyierType.ReadyGo:
                mcFlyier = new MovieClip("Flash/diablo_valley_rally_bil.swf:svolYellowBandAnimClass");
                break;

            case RR_Interface.FlyiersOptions.FlyierType.Bonus:
            case RR_Interface.FlyiersOptions.FlyierType.Text:
                mcFlyier = new MovieClip(SWFPath + "mcSvolazTopMedAnimClass");
                break;

            case RR_Interface.FlyiersOptions.FlyierType.Points:
                mcFlyier = new MovieClip("Flash/diablo_valley_rally_bil.swf:mcSvolazScoreLeftToRightClass");
                foreach (MovieClip flyier in flyiersList)
                {
                    MovieClip mcText = flyier.getChildByName<MovieClip>("mcText");
                    if (mcText != null)
                    {
                        TextField tfLabel = mcText.getChildByName<TextField>("tfLabel");
                        if (tfLabel != null && tfLabel.text.Contains("+"))
                            flyierOptions.y += 40;
                    }
                }
                break;

            case RR_Interface.FlyiersOptions.FlyierType.Turbo:
                mcFlyier = new MovieClip(SWFPath + "mcSvolazTurboAnimClass");
                break;

            case RR_Interface.FlyiersOptions.FlyierType.CollisionText:
                mcFlyier = new MovieClip("Flash/diablo_valley_rally_bil.swf:mcSvolazPlayerTextAnim");
                break;
        }

        mcFlyier.x = flyierOptions.x;
        mcFlyier.y = flyierOptions.y;

        MovieClip mcFlyierText = mcFlyier.getChildByName<MovieClip>("mcText");
        if (mcFlyierText != null)
            localizationUtils.AddTranslationText(mcFlyierText.getChildByName<TextField>("tfLabel"), flyierOptions.flyierText);
        if (mcFlyier.getChildByName<MovieClip>("mcTextFX") != null)
            localizationUtils.AddTranslationText(mcFlyier.getChildByName<MovieClip>("mcTextFX").getChildByName<TextField>("tfLabel"), flyierOptions.flyierText);

        mcIngame.addChildAt(mcFlyier, 8);

        mcFlyier.gotoAndPlay(1);

        flyiersList.Add(mcFlyier);

        mcFlyier.addFrameScript("end", StopFlyier);
    }

    public void CreateDynamicFlyer(FlyiersOptions flyierOptions)
    {
        bool bForceFlyier = flyierOptions.type == RR_Interface.FlyiersOptions.FlyierType.Default || flyierOptions.type != RR_Interface.FlyiersOptions.FlyierType.BadEnd;

        if (gameManager.GameplayTime <= 0 && !bForceFlyier)
            return;

        MovieClip mcFlyier = null;

        switch (flyierOptions.type)
        {
            case RR_Interface.FlyiersOptions.FlyierType.ReadyGo:
            default:
                mcFlyier = new MovieClip("Flash/diablo_valley_rally_bil.swf:svolYellowBandAnimClass");
                break;

            case RR_Interface.FlyiersOptions.FlyierType.GoodEnd:
                mcFlyier = new MovieClip("Flash/diablo_valley_rally_bil.swf:svolFinishAnimClass");
                break;

            case RR_Interface.FlyiersOptions.FlyierType.BadEnd:
                mcFlyier = new MovieClip("Flash/diablo_valley_rally_bil.swf:svolYellowBandAnimClass");
                break;

            case RR_Interface.FlyiersOptions.FlyierType.MoreTime:
                mcFlyier = new MovieClip("Flash/diablo_valley_rally_bil.swf:svolYellowBandAnimClass");
                break;

            case RR_Interface.FlyiersOptions.FlyierType.HurryUp:
                mcFlyier = new MovieClip("Flash/diablo_valley_rally_bil.swf:mcSvolazFastBlinkClass");
                mcFlyier.scaleX = 0.7f;
                mcFlyier.scaleY = 0.7f;
                break;

            case RR_Interface.FlyiersOptions.FlyierType.Bonus:
            case RR_Interface.FlyiersOptions.FlyierType.Text:
                mcFlyier = new MovieClip("Flash/diablo_valley_rally_bil.swf:svolYellowBandAnimClass");
                break;
        }
        mcFlyier.gotoAndStop(1);
        mcFlyier.x = flyierOptions.x;
        mcFlyier.y = flyierOptions.y;

        MovieClip mcText = mcFlyier.getChildByName<MovieClip>("mcText");
        TextField tfText = mcText.getChildByName<TextField>("tfText");
        localizationUtils.AddTranslationText(tfText, flyierOptions.flyierText);

        string sText = tfText.text;
        int padding = 6;

        float spacing = tfText.textFormat.letterSpacing;
        float textSize = 0;
        for (int i = 0; i < sText.Length; i++)
            textSize += tfText.getGlyph(sText[i]).charWidth + spacing;

        int width = Mathf.RoundToInt(textSize + padding);
        if (width % 2 != 0)
            width++;

        mcIngame.addChildAt(mcFlyier, 8);

        mcFlyier.gotoAndPlay(1);

        flyiersList.Add(mcFlyier);

        mcFlyier.addFrameScript("end", StopFlyier);
    }

    public void CreateCollisionFlyer(FlyiersOptions flyierOptions)
    {
        if (gameManager.GameplayTime <= 0)
            return;

        foreach (CollisionFlyer cf in collisionsFlyersList)
        {
            if (cf.type == flyierOptions.type)
                return;
        }

        MovieClip mcFlyier = null;

        mcFlyier = new MovieClip("Flash/diablo_valley_rally_bil.swf:svolYellowBandAnimClass");

        mcFlyier.x = flyierOptions.x;
        mcFlyier.y = flyierOptions.y;

        MovieClip mcText = mcFlyier.getChildByName<MovieClip>("mcText");
        TextField tfText = mcText.getChildByName<TextField>("tfText");
        localizationUtils.AddTranslationText(tfText, flyierOptions.flyierText);

        string sText = tfText.text;
        int padding = 6;

        float spacing = tfText.textFormat.letterSpacing;
        float textSize = 0;
        for (int i = 0; i < sText.Length; i++)
            textSize += tfText.getGlyph(sText[i]).charWidth + spacing;

        int width = (int)(textSize + padding);

        CollisionFlyer colFlyier = new CollisionFlyer(mcFlyier, flyierOptions.type);

        mcFlyier.gotoAndStop(1);

        collisionsFlyersList.Add(colFlyier);

        mcFlyier.addFrameScript("end", StopCollisionFlyier);
    }

    public void StopFlyier(CEvent evt)
    {
        MovieClip mc = evt.currentTarget as MovieClip;
        mc.gotoAndStop("end");

        mc.visible = false;
        flyiersList.Remove(mc);
        mc.parent.removeChild(mc);
    }

    public void StopCollisionFlyier(CEvent evt)
    {

#if COLLISION_FLYERS

        MovieClip mc = evt.currentTarget as MovieClip;
        mc.gotoAndStop("end");

        mc.visible = false;

        CollisionFlyer flyier = null;
        for (int i = 0; i < collisionsFlyersList.Count; i++)
        {
            if (mc == collisionsFlyersList[i].collisionMc)
                flyier = collisionsFlyersList[i];
        }
        if (flyier != null)
        {
            mc.parent.removeChild(mc);
            collisionsFlyersList.Remove(flyier);
        }

        collisionFlyerPlaying = false;

#endif
    }

    private void UpdateCollisionFlyers()
    {
#if COLLISION_FLYERS

        if (collisionsFlyersList.Count == 0)
            return;

        if (!collisionFlyerPlaying)
        {
            stage.addChildAt(collisionsFlyersList[collisionsFlyersList.Count - 1].collisionMc, 8);
            collisionsFlyersList[collisionsFlyersList.Count - 1].collisionMc.addFrameScript("end", StopCollisionFlyier);
            collisionsFlyersList[collisionsFlyersList.Count - 1].collisionMc.gotoAndPlay(1);

            collisionFlyerPlaying = true;
        }
#endif //COLLISION_FLYERS
    }

    private void CreateWrongWayFlyier()
    {
        MovieClip mWrongWayFlier = new MovieClip(SWFPath + "mcSvolazWrongWayClass");
        localizationUtils.AddTranslationText(mWrongWayFlier.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfLabel"), "{wrong_way}");

        mWrongWayFlier.name = "wrongWayFlyier";
        mWrongWayFlier.x = Screen.width * 0.5f;
        mWrongWayFlier.y = Screen.height * 0.3f;

        flyiersList.Add(mWrongWayFlier);
        stage.addChild(mWrongWayFlier);
    }

    private void StopWrongWayFlyier()
    {
        stage.getChildByName<MovieClip>("wrongWayFlyier").visible = false;
        flyiersList.Remove(stage.getChildByName<MovieClip>("wrongWayFlyier"));
        stage.removeChild(stage.getChildByName<MovieClip>("wrongWayFlyier"));
    }

    private void PauseFlyiers()
    {
        if (flyiersList.Count > 0)
        {
            foreach (MovieClip flyier in flyiersList)
            {
                flyier.stop();
                flyier.visible = false;
            }
        }
    }

    private void UnpauseFlyiers()
    {
        if (flyiersList.Count > 0)
        {
            foreach (MovieClip flyier in flyiersList)
            {
                flyier.visible = true;
                flyier.play();
            }
        }
    }

    private void FixUVs(Sprite mc)
    {
        if (mc == null)
            return;

        for (int i = 0; i < mc.graphics.drawOPs.Count; i++)
        {
            GraphicsDrawOP dop = mc.graphics.drawOPs[i];
            if (drawOps.IndexOf(dop) < 0)
            {
                Vector2 drawOffset = dop.material.mainTexture.texelSize * 0.5f;

                Rect rect = dop.drawSrcRect;
                rect.xMin += drawOffset.x;
                rect.xMax -= drawOffset.x;
                rect.yMin += drawOffset.y;
                rect.yMax -= drawOffset.y;
                dop.drawSrcRect = rect;

                drawOps.Add(dop);
            }
        }

        for (int j = 0; j < mc.numChildren; j++)
        {
            FixUVs(mc.getChildAt<Sprite>(j));
        }
    }


    public void HideShowIngame(bool _visible)
    {
    }

#region helpers
    private void RemoveAllPopupsExceptTutorial()
    {
        string bufferPopup = null;
        string tutorial = null;
        bufferPopup = RemovePopup();
        while (bufferPopup != null)
        {
            if (IsAPopupTutorial(bufferPopup))
                tutorial = bufferPopup;
            bufferPopup = RemovePopup();
        }
        if (tutorial != null)
            ShowPopup(tutorial);
    }
#endregion
    public void SetIngameInterfaceVisibility(bool visible = true)
    {
        tfScoreLabel.visible = visible;
        tfScore.visible = visible;
        tfTimeLabel.visible = visible;
        tfTime.visible = visible;
    }
    private void EnableBtnHelp(bool _enable)
    {
        if (btHelpEnabled != _enable)
        {
            if (_enable)
                SetupButton(btHelp);
            else
                DisableButton(btHelp);

            btHelpEnabled = _enable;
        }
    }
    private void EnableBtnQuit(bool _enable)
    {
        if (btQuitEnabled != _enable)
        {
            if (_enable)
                SetupButton(btQuit);
            else
                DisableButton(btQuit);

            btQuitEnabled = _enable;
        }
    }

#region ATTACK_STUFF
    public void OnAttackDone(VehicleRaceData vehicleRaceData)
    {
        if (!attackingPopup)
        {
            RR_GameManager.VehicleSetupInfo vehicleData;
            vehiclesRaceData.TryGetValue(vehicleRaceData, out vehicleData);

            mcHudOpponent.getChildByName<MovieClip>("mcPhotoPlayer1").gotoAndStop(GetVehicleFrameLabel(vehicleData));
            mcHudOpponent.getChildByName<MovieClip>("mcPhotoPlayer2").gotoAndStop(1);

            mcHudOpponentAnim.visible = true;
            attackingPopup = true;

            mcHudOpponentAnim.gotoAndStop(1);
            mcHudOpponentAnim.addFrameScript("end", (CEvent evt) => {
                mcHudOpponentAnim.gotoAndStop("end");
                mcHudOpponentAnim.addFrameScript("end", (CEvent evt2) => {
                    return;
                });
                attackingPopup = false;
                return;
            });
            mcHudOpponentAnim.play();
        }
    }
#endregion ATTACK_STUFF

    private void OnIngameEnter(FSMObject self, float time)
    {
        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        stage = MovieClipOverlayCameraBehaviour.instance.stage;

        bonusSpecial = new bool[3];
        bonusSpecial[0] = false;
        bonusSpecial[1] = false;
        bonusSpecial[2] = false;

        attackingPopup = false;
        interfacePlayerPos = 9;

        interfaceTime = 0;

        soundsManager = GameObject.FindGameObjectWithTag("GameSoundManager").GetComponent<RR_SoundsManager>();
        offgameSoundsManager.SendMessage("PlayIngameMusic");

        soundsManager.SendMessage("PlayBackgroundSounds");

        GameObject player = GameObject.FindGameObjectWithTag("Player");
        playerPhysics = player.GetComponentInChildren<VehiclePhysics>();
        playerRaceData = player.GetComponentInChildren<VehicleRaceData>();
        turboValue = 0;
        turboBoost = player.GetComponentInChildren<TurboBoost>();

        mcIngame = new MovieClip(SWFPath + "mcIngameClass");

        MovieClip mcNavBar = mcIngame.getChildByName<MovieClip>("mcNavBarIngame");

        GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Effects2DController>().SendMessage("Initialize");

        InitializeFade();
        StartFadeOut(0);
        UpdateFade();

        StartFadeIn(2);

        flyiersList = new List<MovieClip>();

        mcPopupTutorial = mcIngame.getChildByName<MovieClip>("mcPopupTutorial");
        mcPopupTutorial.gotoAndStop(1);
        mcPopupTutorial.visible = false;

        mcPopupTutorial.getChildByName<MovieClip>("mcPopupTutorialIngame").getChildByName<MovieClip>("btPlayPopup").visible = false;

        mcHudTime = mcIngame.getChildByName<MovieClip>("mcHudTime");
        mcHudTime.gotoAndStop(1);
        tfTime = mcHudTime.getChildByName<TextField>("tfTime");
        tfTime.text = StringUtils.MillisecondsToTime(0, true);
        tfTimeLabel = mcHudTime.getChildByName<MovieClip>("mcTimeLabel").getChildByName<TextField>("tfTimeLabel");
        localizationUtils.AddTranslationText(tfTimeLabel, "{hud_time}");

        mcHudRace = mcIngame.getChildByName<MovieClip>("mcHudRace");
        mcHudRace.gotoAndStop(1);

        localizationUtils.AddTranslationText(mcHudRace.getChildByName<MovieClip>("mcRaceLabel").getChildByName<TextField>("tfRaceLabel"), "{hud_race}");
        mcHudRace.getChildByName<TextField>("tfRace").text =
            gameManager.persistentData.SpecialChampionshipMode
                ? (gameManager.persistentData.LevelSpecialChampionship + 1).ToString()
                : (gameManager.persistentData.Level + 1).ToString();

        mcHudScore = mcIngame.getChildByName<MovieClip>("mcHudScore");
        mcHudScore.gotoAndStop(1);

        localizationUtils.AddTranslationText(mcHudScore.getChildByName<MovieClip>("mcScoreLabel").getChildByName<TextField>("tfScoreLabel"), "{hud_score}");
        tfScore = mcHudScore.getChildByName<TextField>("tfScore");
        tfScore.text = gameManager.Score.ToString();

        mcHudNitro = mcIngame.getChildByName<MovieClip>("mcHudNitro");
        mcHudNitro.gotoAndStop(1);

        localizationUtils.AddTranslationText(mcHudNitro.getChildByName<MovieClip>("mcNitroLabel").getChildByName<TextField>("tfNitroLabel"), "{nitro}");

        int mcHudNitroId = 1;
        switch (gameManager.GetVehicleStringIdFromName(player.name))
        {
            case "rally": mcHudNitroId = 2; break;
            case "truck": mcHudNitroId = 1; break;
            case "buggy": mcHudNitroId = 3; break;
            case "quad": mcHudNitroId = 4; break;
        }

        mcHudNitro.gotoAndStop(mcHudNitroId);

        mcTurboBar = mcHudNitro.getChildByName<MovieClip>("mcNitroAnim");
        mcTurboBar.gotoAndStop((int)turboBoost.TurboValue);

        mcBonusNitro = mcIngame.getChildByName<MovieClip>("mcBonusNitro");
        mcBonusNitro.gotoAndStop(1);

        isTurboFull = (int)turboBoost.TurboValue >= 100;
        if (isTurboFull)
        {
            mcBonusNitro.gotoAndStop(2);
            MovieClip mcBonusNitroAnim = mcBonusNitro.getChildByName<MovieClip>("mcNitroBonusAnim");
            mcBonusNitroAnim.gotoAndStop("end");
        }

        MovieClip mcHudNorronorBonus = mcIngame.getChildByName<MovieClip>("mcHudNorronorBonus");
        mcBonusSpecial1 = mcHudNorronorBonus.getChildByName<MovieClip>("norronorBonus1");
        mcBonusSpecial2 = mcHudNorronorBonus.getChildByName<MovieClip>("norronorBonus2");
        mcBonusSpecial3 = mcHudNorronorBonus.getChildByName<MovieClip>("norronorBonus3");
        mcBonusSpecial1.gotoAndStop(1);
        mcBonusSpecial2.gotoAndStop(1);
        mcBonusSpecial3.gotoAndStop(1);

        MovieClip mcProgress = mcIngame.getChildByName<MovieClip>("mcProgress");
        progressCutHeight = mcProgress.height;

        for (int j = 0; j < trackChecks.Count; j++)
            mcProgress.addChild(trackChecks[j].mc);

        mcProgressRank = mcIngame.getChildByName<MovieClip>("mcProgressRank");
        mcProgressRank.gotoAndStop(1);
        mcProgressRank.y = 352;

        MovieClip mcProgressRankSprite = mcProgressRank.getChildByName<MovieClip>("mcProgressRankSprite");
        mcIngameRankOpponent1 = mcProgressRankSprite.getChildByName<MovieClip>("mcPhotoOpponentNext");

        mcPhotoPlayerAnim = mcProgressRankSprite.getChildByName<MovieClip>("mcPhotoPlayerAnim");
        mcPhotoPlayerAnim.gotoAndStop(1);
        mcPhotoPlayerAnim.addFrameScript("end", (CEvent evt) => {
            mcPhotoPlayerAnim.gotoAndStop(1);
            return;
        });

        MovieClip mcPhotoPlayer = mcPhotoPlayerAnim.getChildByName<MovieClip>("mcPhotoPlayer");
#if ORANGE
        mcPhotoPlayer.gotoAndStop("orange");
#endif //ORANGE

        tfIngamePlayerPlacement = mcProgressRankSprite.getChildByName<TextField>("tfPlacement");
        tfPosLetters = mcProgressRankSprite.getChildByName<TextField>("tfPlacementLabel");

        mcIngameRankOpponent2 = mcProgressRankSprite.getChildByName<MovieClip>("mcPhotoOpponentPrev");

        ingameRankY = mcProgressRank.y;
        ingameRankYTo = ingameRankY;

        mcHudOpponentAnim = mcIngame.getChildByName<MovieClip>("mcHudOpponentAnim");
        mcHudOpponentAnim.gotoAndStop(1);
        mcHudOpponent = mcHudOpponentAnim.getChildByName<MovieClip>("mcHudOpponent");
        mcHudOpponentAnim.visible = false;

        stage.addChild(mcIngame);

        InitIngamePopup();

        btPause = mcIngame.getChildByName<MovieClip>("btPause");
        SetupButton(btPause);
        btQuitEnabled = true;

        targetAcquiredMessageSent = false;

        gameManager.SendMessage("NewSession");

        updateRankTime = -1;
    }

    private void OnIngameExec(FSMObject self, float time)
    {
        UpdateFade();

        UpdateCollisionFlyers();

#if TWEAKER_UI
        if (Input.GetKeyDown(KeyCode.P))
        {
            if (TimeManager.Instance.MasterSource.IsPaused) { 
                RemoveAllPopupsExceptTutorial();
            }
            else
            {
                ShowPopup("paused");
            }
        }
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (mcPopupTutorial.visible && !mcPopupIngame.visible)
            {
                RemovePopup();
            }
        }
#endif

#region timers
        float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;
#endregion

        if (turboValue != (int)turboBoost.TurboValue)
        {
            turboValue = (int)turboBoost.TurboValue;
            UpdateTurboBar(turboValue);
        }

        if (interfaceTime != gameManager.GameplayTime)
        {
            tfTime.text = "" + StringUtils.MillisecondsToTime(gameManager.GameplayTime, true);
            interfaceTime = gameManager.GameplayTime;
        }

        for (int i = 0; i < trackChecks.Count; i++)
        {
            TrackCheckInfo tciInfo = trackChecks[i];
            float dist = tciInfo.trackData.TrackPosition;
            float pct = Mathf.Clamp01((dist - gameManager.StartTrackPos) / gameManager.TrackLenght);
            trackChecks[i].mc.x = 20 + (int)(7 * (Mathf.Clamp(tciInfo.trackData.Trasversal, -1, 1)));
            trackChecks[i].mc.y = progressCutHeight * (1 - pct) - 6;
        }

        updateRankTime -= deltaTime;
        if (updateRankTime < 0)
        {
            updateRankTime = updateRankEvery;
            UpdateRacePostionHUD();
        }

        int place = playerVehicleRaceData.Position;
        if (gameManager.GameState == RR_GameManager.GameStates.Show || gameManager.GameState == RR_GameManager.GameStates.Challenge)
            place = 9;

        float minPlayerY=40;
        float maxPlayerY = 312;

        ingameRankYTo = trackChecks[8].mc.y;
        if (place == 1)
        {
            ingameRankYTo -= 40;
            minPlayerY -= 40;
        }
        else if (place == 9)
            maxPlayerY += 40;

        ingameRankYTo = Mathf.Clamp(ingameRankYTo, minPlayerY, maxPlayerY);
        ingameRankY = Mathf.MoveTowards(ingameRankY, ingameRankYTo, TimeManager.Instance.MasterSource.DeltaTime * 35);
        mcProgressRank.y = ingameRankY;

        if (interfacePlayerPos != place)
        {
            interfacePlayerPos = place;
            mcPhotoPlayerAnim.play();
        }
    }

    private void OnIngameExit(FSMObject self, float time)
    {
        if (flyiersList.Count > 0)
        {
            foreach (MovieClip flyier in flyiersList)
            {
                flyier.visible = false;
                stage.removeChild(flyier);
            }
        }
        flyiersList.Clear();

        stage.removeChild(mcIngame);
    }

    private void OnBonusSpecial(int specialBonusIndex)
    {
        MovieClip mcBonusSpecial = mcBonusSpecial1;

        if (specialBonusIndex == 1)
        {
            mcBonusSpecial = mcBonusSpecial2;
        }
        else if (specialBonusIndex == 2)
        {
            mcBonusSpecial = mcBonusSpecial3;
        }

        mcBonusSpecial.gotoAndStop(2);

        MovieClip mcNorronorBonusAnim = mcBonusSpecial.getChildByName<MovieClip>("mcNorronorBonusAnim");
        mcNorronorBonusAnim.gotoAndStop("start");
        mcNorronorBonusAnim.addFrameScript("end", (CEvent evt) => {

            mcNorronorBonusAnim.gotoAndStop("end");
            mcNorronorBonusAnim.addFrameScript("end", (CEvent evt2) => {
                return;
            });

            mcNorronorBonusAnim.stop();
            return;
        });
        mcNorronorBonusAnim.play();

        bonusSpecial[specialBonusIndex] = true;
    }
}
