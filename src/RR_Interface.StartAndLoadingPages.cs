/*
 * Spawns or re-links the race vehicles, loads scenes with a progress readout, and drives the
 * empty, loading and start pages of the interface state machine. Vehicle setup reads a list from
 * CreateVehicleSetupInfo and pairs entry i with vehicle i, so the list order decides grid slots
 * and which object gets which setup. Scene loads first wait for the web player to stream the
 * scene, then detach the GameManagers' parent and load asynchronously. The start page builds its
 * Flash clips on enter and tears them down on exit. The language flag handlers share the mcLang
 * array, the mcFlagOver hover overlays and disableInputForLang.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using pumpkin.display;
using pumpkin.swf;
using pumpkin.events;
using pumpkin.text;

public partial class RR_Interface : FiniteStateMachine
{
	/// <summary>
	/// Needs a "StartTrack"-tagged object and at least numVehicles setup entries. Each vehicle is
	/// loaded, named, tagged, configured and placed. After that the four asset holders are
	/// destroyed and the level is told it is ready.
	/// </summary>
	public void LoadVehicles()
	{  
		// Load the vehicles
		trackChecks = new List<TrackCheckInfo>();
		
		List<RR_GameManager.VehicleSetupInfo> vsinfoList = CreateVehicleSetupInfo();
			
		GameObject track = GameObject.FindGameObjectWithTag("StartTrack");
		Vector3 trackPosition = track.transform.position;
		Vector3 trackForward = track.transform.forward;
		Vector3 trackRight	= track.transform.right;

		// Centres the row on the track. With numVehicles = 4, posOffset = 1.5, so (-posOffset + i)
		// * 5 gives lateral offsets -7.5, -2.5, 2.5 and 7.5. Each car also starts 2 units behind
		// the track origin plus 0.5 per index, so car 3 sits 3.5 units back.
		float posOffset = -0.5f + (RR_GameManager.PlayerPersistentData.numVehicles/2.0f); 
		
		for (int i = 0; i < RR_GameManager.PlayerPersistentData.numVehicles; ++i)
		{
			RR_GameManager.VehicleSetupInfo vsinfo = vsinfoList[i];
			
			// The index suffix keeps names unique when two entries share a vehicleStrId.
			// SetupVehiclesInWorld later finds opponents by whether their name contains that id.
			string assetName = "player_"  + vsinfoList[i].vehicleStrId;
			GameObject vehicle = gameManager.LoadAsset(assetName);
			vehicle.name = assetName + "_" + i;
			
			// SetupVehiclesInWorld looks vehicles up by these "Player" and "Opponent" tags, so
			// they must match.
			if (vsinfo.isPlayer)
				vehicle.tag = "Player";
			else
				vehicle.tag = "Opponent";
			
			SetupVehicle(vehicle, vsinfo);
			
			//position
			Vector3 position = trackPosition - trackForward * 2.0f + trackRight* (-posOffset + i) * 5.0f - i * trackForward * 0.5f;
			// The world position is assigned after parenting, so the computed spot holds whatever
			// LevelRoot's own transform is.
			vehicle.transform.parent = LevelRoot.Instance.transform;
			vehicle.transform.position = position;
		}
		
		// Destroy the bundles
		if( rallyAssets != null )
			GameObject.Destroy( rallyAssets );
		
		// Each holder is checked on its own, so any subset of them may be absent.
		if( truckAssets != null )
			GameObject.Destroy( truckAssets );
		
		if( buggyAssets != null )
			GameObject.Destroy( buggyAssets );
		
		if( quadAssets != null )
			GameObject.Destroy( quadAssets );

		// DontRequireReceiver lets the broadcast pass even when no child under LevelRoot handles
		// OnLevelSetupped.
		LevelRoot.Instance.BroadcastMessage("OnLevelSetupped", SendMessageOptions.DontRequireReceiver);
	}
	
	
	
	/// <summary>
	/// Re-links vehicles already present in the scene instead of loading them. The first
	/// numVehicles-1 setup entries are matched to opponents, and the player object is appended
	/// last. The player is therefore paired with vsinfoList[numVehicles-1].
	/// </summary>
	public void SetupVehiclesInWorld()
	{  
		// Load the vehicles
		trackChecks = new List<TrackCheckInfo>();
		
		List<RR_GameManager.VehicleSetupInfo> vsinfoList = CreateVehicleSetupInfo();

		GameObject[] taggedOpponents = GameObject.FindGameObjectsWithTag("Opponent");
		List<GameObject> opponents = new List<GameObject>();

		for(int i = 0; i < taggedOpponents.Length; ++i)
		{
			opponents.Add(taggedOpponents[i]);
		}

		List<GameObject> orderedVehicles = new List<GameObject>();

		for(int i = 0; i < RR_GameManager.PlayerPersistentData.numVehicles - 1; ++i)
		{
			for(int j = 0; j < opponents.Count; ++j)
			{
				// The first opponent whose name contains the id wins. Removing it lets a second
				// entry with the same id bind to a different object. The break is needed because
				// the list was just shortened.
				if(opponents[j].name.Contains(vsinfoList[i].vehicleStrId))
				{
					orderedVehicles.Add(opponents[j]);
					opponents.RemoveAt(j);
					break;
				}
			}
		}

		orderedVehicles.Add(GameObject.FindGameObjectWithTag("Player"));

		for (int i = 0; i < RR_GameManager.PlayerPersistentData.numVehicles; ++i)
		{
			RR_GameManager.VehicleSetupInfo vsinfo = vsinfoList[i];

			SetupVehicle(orderedVehicles[i], vsinfo);
		}
	}

	/// <summary>
	/// Forwards to GoToReward and adds nothing else.
	/// </summary>
	void GoToOffgame()
	{
		GoToReward();
	}
	
	/// <summary>
	/// State is set to Void first, so no page handlers run while the scene loads. The GameManagers
	/// object's parent is made a root object before LoadLevelAsync. StartPage is entered only one
	/// frame after the load reports done, with the fade reset first.
	/// </summary>
	IEnumerator ReturnToStartPage(string sceneName)
	{
		State = Void;
		
		// Waits until the web player has streamed the scene.
		while (!Application.CanStreamedLevelBeLoaded(sceneName))
		{
			yield return new WaitForEndOfFrame();
		}
		
		GameObject.FindGameObjectWithTag("GameManagers").transform.parent.parent = null;
		AsyncOperation asyncOp = Application.LoadLevelAsync(sceneName);
		
		while(!asyncOp.isDone)
		{
			yield return new WaitForEndOfFrame();
		}
		
		yield return new WaitForEndOfFrame();
		ResetFade();
		State = StartPage;
	}
	
	/// <summary>
	/// Zeroes the percentage before the coroutine starts, so the first readout cannot show a
	/// previous load's value.
	/// </summary>
	public void LoadGarage()
	{
		currentLoadingPerc = 0;
		StartCoroutine(LoadingGarage());
	}
	
	/// <summary>
	/// Progress is split into two bands. Stream progress 0..1 maps to 0..10, so 0.46 gives 5. Load
	/// progress maps to 10..100, so 0.5 gives 10 + 45 = 55. The same number is used as the loading
	/// bar's frame.
	/// </summary>
	IEnumerator LoadingGarage()
	{
		State = LoadingGaragePage;
	
		string sceneName = "garage";
		
		while (!Application.CanStreamedLevelBeLoaded(sceneName))
		{
			float streamPerc = Application.GetStreamProgressForLevel( sceneName );
			currentLoadingPerc = Mathf.RoundToInt(streamPerc*10);
			
			if(tfLoading != null)
				tfLoading.text = currentLoadingPerc.ToString() + "%";

			if(mcLoadingBar != null)
				mcLoadingBar.gotoAndStop(currentLoadingPerc);
			
			yield return new WaitForEndOfFrame();
		}
		
		GameObject.FindGameObjectWithTag("GameManagers").transform.parent.parent = null;
		AsyncOperation asyncOp = Application.LoadLevelAsync(sceneName);
		
		while(!asyncOp.isDone)
		{
			currentLoadingPerc = Mathf.RoundToInt(10 + Mathf.RoundToInt(asyncOp.progress*90));
			
			if(tfLoading != null)
				tfLoading.text = currentLoadingPerc.ToString() + "%";

			if (mcLoadingBar != null)
				mcLoadingBar.gotoAndStop(currentLoadingPerc);
			
			yield return new WaitForEndOfFrame();
		}

		// The label and bar are fetched again after the load, under the names "tfLoadingPerc" and
		// "mcLoading". The label name differs from "tfLoading", which OnLoadingEnter uses.
		tfLoading = mcPopupOffgame.getChildByName<TextField>("tfLoadingPerc");

		if (tfLoading != null)
			tfLoading.text = "100%";
		
		mcLoadingBar = mcPopupOffgame.getChildByName<MovieClip>("mcLoading");
		mcLoadingBar.gotoAndStop(100);

		yield return new WaitForEndOfFrame();
		
		// Uses SendMessage's default options, so unlike the broadcast in LoadVehicles it expects a
		// receiver on GameManagers. startLevelMsg is passed through unchanged.
		GameObject.FindGameObjectWithTag("GameManagers").SendMessage("OnGarageStarted_Managers", startLevelMsg);
	}
	
	/// <summary>
	/// Sets the shared stage field and adds a fade clip with its origin at minus half the screen.
	/// On a 1024x768 screen that is scale 512x384 at (-512, -384). OnEmptyPageExit removes this
	/// same mcFade, so enter and exit must pair.
	/// </summary>
	void OnEmptyPageEnter(FSMObject self, float time)
	{
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		stage = MovieClipOverlayCameraBehaviour.instance.stage;			

		mcFade = new MovieClip("Flash/Utils.swf:mcFadeClass");
		mcFade.scaleX = Screen.width / 2f;
		mcFade.scaleY = Screen.height / 2f;
		mcFade.x = -Screen.width / 2f;
		mcFade.y = -Screen.height / 2f;
		mcFade.alpha = 100f;
		
		stage.addChild(mcFade);
	}
	
	void OnEmptyPageExec(FSMObject self, float time)
	{
		
	}
	
	void OnEmptyPageExit(FSMObject self, float time)
	{
		stage.removeChild(mcFade);
	}
	
	
	// Loading
	void OnLoadingEnter(FSMObject self, float time)
	{
		// Reuses the offgame popup for the loading page, relabels it and hides navigation, then
		// starts the scene load.
		InitOffgame("chooseLevel");
	
		localizationUtils.AddTranslationText(mcPopupOffgame.getChildByName<TextField>("tfLoadingLabel"), "{loading}");
		HideNavBarButtons(mcOffgame);

		btMenu.visible = false;
		
		// The text and bar are looked up by name each time, and both are null-checked because the
		// popup may lack them.
		tfLoading = mcPopupOffgame.getChildByName<TextField>("tfLoading");

		if (tfLoading != null)
			tfLoading.text = "0%";

		mcLoadingBar = mcPopupOffgame.getChildByName<MovieClip>("mcLoading");

		if (mcLoadingBar != null)
			mcLoadingBar.gotoAndStop(currentLoadingFrame);
	
		// A negative levelIndex loads "empty_scene" with LevelId 0. For example, -1 gives LevelId
		// 0, while 2 gives LevelId 2 and levelNames[2].
		if (startLevelMsg.levelIndex < 0) 
		{
			gameManager.LevelId = 0;
			StartCoroutine(LoadLevel("empty_scene"));
		}
		else
		{
			gameManager.LevelId = startLevelMsg.levelIndex;
			StartCoroutine(LoadLevel(gameManager.levelNames[startLevelMsg.levelIndex]));	
		}
	}
	
	void OnLoadingExec(FSMObject self, float time)
	{
		
	}
	
	void OnLoadingExit(FSMObject self, float time)
	{
	}
	
	
	// MovieClips
	void InitFade()
	{
		// The popup and buttons are set up only when the overlay camera supplies a stage.
		// Otherwise InitFade does nothing beyond setting the camera name.
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		stage = MovieClipOverlayCameraBehaviour.instance.stage;
		
		if(stage != null)
		{			
			InitOffgame("loading");
		
			btBack = mcPopupOffgame.getChildByName<MovieClip>("btBack");
			
			HideNavBarButtons(mcOffgame);
			
			btMenu.visible = false;
			btBack.visible = false;
		}
	}
	
	/// <summary>
	/// Jumps to labelToPlay, plays, and registers StopFade at labelToStop. That handler stops the
	/// clip and also removes it from the stage.
	/// </summary>
	void PlayFade(string labelToPlay, string labelToStop)
	{
		mcBlackFade.gotoAndStop(labelToPlay);
		mcBlackFade.play();
		
		mcBlackFade.addFrameScript(labelToStop, StopFade);
	}
	
	void StopFade(CEvent evt)
	{
		MovieClip mc = evt.currentTarget as MovieClip;
		mc.stop();
		stage.removeChild(mc);
	}
	
	// Startpage
	void OnStartEnter(FSMObject self, float time)
	{	
		// Builds the start page from scratch on each entry. Several steps depend on save data and
		// on firstTimeInStartPage, which is cleared at the end.
		inWonderingMode = false;

		offgameSoundsManager.SendMessage("PlayMusic");

		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		stage = MovieClipOverlayCameraBehaviour.instance.stage;	

		mcStartpage = new MovieClip(SWFPath + "mcStartpageUIanimClass");
		
		mcStartpage.gotoAndStop("start");
		stage.addChild(mcStartpage);

		mcPopupNewGame = mcStartpage.getChildByName<MovieClip>("mcPopupNewGame");	
		mcPopupNewGame.gotoAndStop("quit");
		localizationUtils.AddTranslationText(mcPopupNewGame.getChildByName<TextField>("tfPopup"), "{are_you_sure}");
		
		MovieClip btPopupYes = mcPopupNewGame.getChildByName<MovieClip>("btYes");
		btPopupYes.name = "btYesNewGamePopup";
		MovieClip btPopupNo = mcPopupNewGame.getChildByName<MovieClip>("btNo");
		btPopupNo.name =  "btNoNewGamePopup";
	
		SetupButton(btPopupYes);
		SetupButton(btPopupNo);
		
		mcPopupNewGame.visible = false;
		
		MovieClip mcSPUIelements = mcStartpage.getChildByName<MovieClip>("mcSPUIelements");
		MovieClip mcMenuButtons = mcStartpage.getChildByName<MovieClip>("mcMenuButtons");
		
		mcMenuButtons.gotoAndStop("start");

		btHighscore = mcStartpage.getChildByName<MovieClip>("btHighscore");
		btChampionship = mcMenuButtons.getChildByName<MovieClip>("btChampionship");
		btContinueChampionship = mcMenuButtons.getChildByName<MovieClip>("btContinueChampionship");
		btPlayEnduranceSP = mcMenuButtons.getChildByName<MovieClip>("btEndurance");
		btContinueEnduranceSP = mcMenuButtons.getChildByName<MovieClip>("btContinueEndurance");
		btEnduranceLock = mcMenuButtons.getChildByName<MovieClip>("mcLock");
		btEnduranceLock.mouseEnabled = false;
		
		LocalizedButton locButtonEndurance = localizationUtils.AddTranslationButton(btPlayEnduranceSP, "{play_endurance}", LocalizedButton.ButtonType.big, LocalizedButton.Alignment.left, true);
		
		// Endurance stays ghosted, still receiving events, unless the special mode is enabled and
		// its lock animation has already played.
		if (!gameManager.persistentData.SpecialChampionshipModeEnabled || !gameManager.persistentData.EnduranceLockAnimationPlayed)
			locButtonEndurance.SetButtonState(LocalizedButton.ButtonState.ghost_with_events);
		
		StartEnterAnimation();
		
		btEnduranceLock.gotoAndStop(1);
		
		btMoreGames = mcMenuButtons.getChildByName<MovieClip>("btMoreGames");
		btMoreGames.mouseChildrenEnabled = true;
		
		btHighscore.visible = true;

		mcLabelChampionship = mcMenuButtons.getChildByName<MovieClip>("mcLabelChampionship");
		mcLabelChampionship.mouseEnabled = false;
		mcLabelChampionship.mouseChildrenEnabled = false;
		mcLabelChampionship.visible = false;
		
		mcLabelEndurance = mcMenuButtons.getChildByName<MovieClip>("mcLabelEndurance");
		mcLabelEndurance.mouseEnabled = false;
		mcLabelEndurance.mouseChildrenEnabled = false;
		mcLabelEndurance.visible = false;

		SetupOffgameButton(btHighscore, string.Empty);

		mcNorronorLogo = mcSPUIelements.getChildByName<MovieClip>("mcNorronor");

		if (!mcNorronorLogo.hasEventListener(MouseEvent.CLICK))
			mcNorronorLogo.addEventListener(MouseEvent.CLICK, OnOffgameBtnsClick);

		localizationUtils.AddTranslationButton(btChampionship, "{play_championship}", LocalizedButton.ButtonType.big, LocalizedButton.Alignment.left, true);
		localizationUtils.AddTranslationText(mcLabelChampionship.getChildByName<TextField>("tfLabelButtonStartpage"), "{championship_description}");
		// The endurance label shows its description once the special mode is enabled and an unlock
		// hint before that.
		localizationUtils.AddTranslationText(mcLabelEndurance.getChildByName<TextField>("tfLabelButtonStartpage"), gameManager.persistentData.SpecialChampionshipModeEnabled ? "{endurance_description}" : "{unlock_championship}");

		localizationUtils.AddTranslationButton(btMoreGames, "{moregames}", LocalizedButton.ButtonType.small, LocalizedButton.Alignment.left, true);
		
		// A saved level must lie in [1, levelNames.Length). With 5 levels, 0 and 5 hide the button
		// and 3 shows it. A hidden button also jumps to "invisible" and gets no translated label.
		btContinueEnduranceSP.visible = gameManager.persistentData.SpecialChampionshipModeEnabled &&
			gameManager.persistentData.LevelSpecialChampionship >= 1 && gameManager.persistentData.LevelSpecialChampionship < gameManager.levelNames.Length;
		
		if (!btContinueEnduranceSP.visible)
		{
			btContinueEnduranceSP.gotoAndStop("invisible");
		}
		else
			localizationUtils.AddTranslationButton(btContinueEnduranceSP, "{sp_continue}", LocalizedButton.ButtonType.small, LocalizedButton.Alignment.left, true);
		
		// Same range rule as endurance, applied to the normal championship save level.
		btContinueChampionship.visible = gameManager.persistentData.Level >= 1 && gameManager.persistentData.Level < gameManager.levelNames.Length;
		
		if (!btContinueChampionship.visible)
		{
			btContinueChampionship.gotoAndStop("invisible");
		}
		else
			localizationUtils.AddTranslationButton(btContinueChampionship, "{sp_continue}", LocalizedButton.ButtonType.small, LocalizedButton.Alignment.left, true);
		
		InitOffgameHelp();
		
		InitNavBarButtons(mcStartpage);
		
		mcLanguageSelectorModule = mcSPUIelements.getChildByName<MovieClip>("mcLanguageSelectorModule");
		mcLangFlags = mcLanguageSelectorModule.getChildByName<MovieClip>("mcLangFlags");
		
		// The selector type's enum value is the module's frame, and the flag clip shows the
		// current language by its uppercase label.
		mcLanguageSelectorModule.gotoAndStop((int)langSelType);
		mcLangFlags.gotoAndStop(Localizations.Instance.currentLanguage.ToUpper());
		
		mcLangFlags.getChildByName<MovieClip>("mcFlagOver").visible = false;
		
		mcLangFlags.addEventListener(MouseEvent.CLICK, OnFlagsClick);
		mcLangFlags.addEventListener(MouseEvent.MOUSE_ENTER, OnLangEnter);
		mcLangFlags.addEventListener(MouseEvent.MOUSE_LEAVE, OnLangLeave);
		
		// True when CheckValidLanguage maps the mc language to something other than "en".
		bool available = !Localizations.Instance.CheckValidLanguage(Localizations.Instance.mcLanguage).Equals("en");
		
		switch (langSelType) 
		{			
			// A single flag toggles between English and the mc language. It shows mcLanguage while
			// another language is current and "EN" once mcLanguage is already current.
			case LangSelectorType.mono:
				mcLanguageSelectorModule.visible = Localizations.Instance.mcLanguage != "en" && available;
				
				if (Localizations.Instance.currentLanguage != Localizations.Instance.mcLanguage)
				{
					mcLangFlags.gotoAndStop(Localizations.Instance.mcLanguage.ToUpper());
				}
				else
				{
					mcLangFlags.gotoAndStop("EN");
				}
				
				mcLangFlags.getChildByName<MovieClip>("mcFlagOver").visible = false;
				
				// Only the first visit sends a tracking request. The jp, cs, in and kr branches
				// are reached only when that language is not available, since an available one
				// takes the first branch.
				if (firstTimeInStartPage)
				{
					if (Localizations.Instance.mcLanguage != "en" && available) 
					{
						StartCoroutine(TrackEvent(track_non_en));
						languageEventsCounter++;
					}
					else if (Localizations.Instance.mcLanguage == "jp") 
					{
						StartCoroutine(TrackEvent(track_jp_version_only));
					}
					else if (Localizations.Instance.mcLanguage == "cs") 
					{
						StartCoroutine(TrackEvent(track_cs_version_only));
					}
					else if (Localizations.Instance.mcLanguage == "in") 
					{
						StartCoroutine(TrackEvent(track_in_version_only));
					}
					else if (Localizations.Instance.mcLanguage == "kr") 
					{
						StartCoroutine(TrackEvent(track_kr_version_only));
					}
					else
					{
						StartCoroutine(TrackEvent(track_en_version_only));
					}
				}
				
				break;
			
			// Fills mcLang from children named mcLang1, mcLang2 and so on, each parked on frame i
			// + 1. Each gets click and hover handlers, and the menu starts hidden.
			case LangSelectorType.menu:				
				mcFlagMenuAnim = mcLanguageSelectorModule.getChildByName<MovieClip>("mcFlagMenuAnim");

				mcFlagMenuAnim.gotoAndStop(1);

				mcFlagMenu = mcFlagMenuAnim.getChildByName<MovieClip>("mcFlagMenu");
				
				for (int i = 0; i < mcLang.Length; i++) 
				{
					mcLang[i] = mcFlagMenu.getChildByName<MovieClip>("mcLang" + (i + 1));
					mcLang[i].gotoAndStop(i + 1);
					
					mcLang[i].addEventListener(MouseEvent.CLICK, OnLangClick);
					mcLang[i].addEventListener(MouseEvent.MOUSE_ENTER, OnLangEnter);
					mcLang[i].addEventListener(MouseEvent.MOUSE_LEAVE, OnLangLeave);
					
					mcLang[i].getChildByName<MovieClip>("mcFlagOver").visible = false;
				}

				mcFlagMenuAnim.visible = false;

				break;
			// The popup opens only on the first visit, and disableInputForLang mirrors its
			// visibility. The close button clears both.
			case LangSelectorType.popup:				
				mcFlagPopup = mcLanguageSelectorModule.getChildByName<MovieClip>("mcFlagPopup");
				
				for (int i = 0; i < mcLang.Length; i++) 
				{
					mcLang[i] = mcFlagPopup.getChildByName<MovieClip>("mcLang" + (i + 1));
					mcLang[i].gotoAndStop(i + 1);
					
					mcLang[i].addEventListener(MouseEvent.CLICK, OnLangClick);
					mcLang[i].addEventListener(MouseEvent.MOUSE_ENTER, OnLangEnter);
					mcLang[i].addEventListener(MouseEvent.MOUSE_LEAVE, OnLangLeave);
					
					mcLang[i].getChildByName<MovieClip>("mcFlagOver").visible = false;
				}
				
				mcFlagPopup.visible = firstTimeInStartPage;
				disableInputForLang = mcFlagPopup.visible;
				
				mcFlagPopup.getChildByName<MovieClip>("mcClosePopup").addEventListener(MouseEvent.CLICK, (CEvent evt) => 
				{
					mcFlagPopup.visible = false;
					
					disableInputForLang = false;
				});
								
				break;
			// Forces English and hides the flag, removing its listeners so it can no longer be
			// used.
			case LangSelectorType.eng:
				mcLangFlags.gotoAndStop("en");
				mcLangFlags.visible = false;
				Localizations.Instance.currentLanguage = "en";
				mcLangFlags.getChildByName<MovieClip>("mcFlagOver").visible = false;
				mcLangFlags.removeAllEventListeners(MouseEvent.CLICK);
				mcLangFlags.removeAllEventListeners(MouseEvent.MOUSE_ENTER);
				mcLangFlags.removeAllEventListeners(MouseEvent.MOUSE_LEAVE);
				break;
		}

		// Cleared after the switch so the first-visit popup and tracking run once per instance.
		firstTimeInStartPage = false;
	}

	void OnStartExec(FSMObject self, float time)
	{
		// In menu mode, a click that lands on neither a menu flag nor the main flag closes the
		// menu. Hover state is read from the mcFlagOver overlays, which the enter and leave
		// handlers toggle.
		if(Input.GetMouseButtonDown(0) && langSelType == LangSelectorType.menu)
		{
			if(!IsLangFlagHovered())
			{
				if(!mcLangFlags.getChildByName<MovieClip>("mcFlagOver").visible)
				{
					mcFlagMenuAnim.gotoAndStop("end");
					mcFlagMenuAnim.visible = false;
				}
			}
		}

		// The lock is forced visible while the special mode is off. It is hidden only once the
		// mode is on and the animation has played, and left untouched in between.
		if (gameManager.persistentData.SpecialChampionshipModeEnabled)
		{
			if (gameManager.persistentData.EnduranceLockAnimationPlayed)
				btEnduranceLock.visible = false;
		}
		else
			btEnduranceLock.visible = true;
	}

	/// <summary>
	/// Listeners are removed before the clips leave the stage. disableInputForLang is cleared so
	/// popup blocking does not carry into the next page.
	/// </summary>
	void OnStartExit(FSMObject self, float time)
	{
		RemoveAllEventFromButton(btChampionship);
		RemoveAllEventFromButton(btContinueChampionship);
		RemoveAllEventFromButton(btPlayEnduranceSP);
		RemoveAllEventFromButton(btContinueEnduranceSP);
		RemoveAllEventFromButton(btMoreGames);

		stage.removeChild(mcStartpage);
		stage.removeChild(mcOffgame);

		mcStartpage = null;

		stage.removeChild(mcOffgameHelp);
		
		disableInputForLang = false;
	}
	
	//for flags SWF
	bool IsLangFlagHovered()
	{
		bool flagHovered = false;
		
		// The hover overlay's visibility serves as the hover flag. mcLang is filled only by the
		// menu and popup branches.
		for (int i = 0; i < mcLang.Length; i++) 
		{
			if (mcLang[i].getChildByName<MovieClip>("mcFlagOver").visible)
				flagHovered = true;
		}
		
		return flagHovered;
	}
	
	void OnLangClick(CEvent evt)
	{	
		if (!inputEnabled)
			return;
	
		// The flag is found by identity in mcLang. Its current frame label, lowercased, becomes
		// the language code, and the main flag shows it uppercased.
		MovieClip swfFlag = evt.currentTarget as MovieClip;
		int flagIndex = Array.IndexOf<MovieClip>(mcLang, swfFlag);
		
		Localizations.Instance.currentLanguage = mcLang[flagIndex].currentLabel.ToLower();
		
		mcLangFlags.gotoAndStop(mcLang[flagIndex].currentLabel.ToUpper());

		if (langSelType == LangSelectorType.menu)
		{
			mcFlagMenuAnim.gotoAndPlay("stop");
			
			// The menu plays its closing animation, and a frame script at "end" parks and hides
			// it.
			mcFlagMenuAnim.addFrameScript("end", (CEvent n) => 
			{
				mcFlagMenuAnim.gotoAndStop("end");
				mcFlagMenuAnim.visible = false;
			});
		}
		
		if (langSelType == LangSelectorType.popup)
		{
			mcFlagPopup.visible = false;
			
			disableInputForLang = false;
		}
		
		Localizations.Instance.changeLanguage(mcLang[flagIndex].currentLabel.ToLower());
		
		mcLangFlags.getChildByName<MovieClip>("mcFlagOver").visible = false;
	}
	
	void OnLangEnter(CEvent evt)
	{
		if (!inputEnabled)
			return;
	
		MovieClip flag = evt.currentTarget as MovieClip;
		
		// While the popup blocks input, only the main flag ignores hover, so the popup's own flags
		// still highlight.
		if (flag.name.Equals("mcLangFlags") && disableInputForLang)
			return;
		
		flag.getChildByName<MovieClip>("mcFlagOver").visible = true;
	}
	
	void OnLangLeave(CEvent evt)
	{
		if (!inputEnabled)
			return;
	
		MovieClip flag = evt.currentTarget as MovieClip;			
		flag.getChildByName<MovieClip>("mcFlagOver").visible = false;
	}
	
	IEnumerator TrackEvent(string url)
	{
		// A non-null body, here one byte, makes WWW send a POST. The coroutine only waits for
		// completion and ignores the response.
		WWW request = new WWW(url, new byte[1]);
		
		yield return request;
	}
}
