/*
 * Drives the game's page flow as a finite state machine, where each page ID is a state key with
 * enter, exec and exit handlers. StartInterface runs once: it finds the managers on the object
 * tagged "GameManagers", sets up localization listeners and the UI stage, and registers every page
 * state. ShowInterface must come after it, because it picks the first page from the loaded scene
 * name, choosing among the states that StartInterface registered, and only then sets
 * interfaceReady. The remaining methods are entry points that store a message or check game-over
 * data before switching State. The popup stack, tfScore and the flyer pause calls are shared by
 * the pause and tutorial handlers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;
using pumpkin.swf;
using pumpkin.text;

public partial class RR_Interface : FiniteStateMachine 
{
	private const string track_en_version_only = "http://ads.publisher.example/RealMedia/ads/adstream_sx.ads/publisher.example/diablovalleyrally_en_version_only/184856@x01";
	private const string track_non_en = "http://ads.publisher.example/RealMedia/ads/adstream_sx.ads/publisher.example/diablovalleyrally_non_en/184856@x01";
	private const string track_click_en_flag = "http://ads.publisher.example/RealMedia/ads/adstream_sx.ads/publisher.example/diablovalleyrally_click_en_flag/184856@x01";
	private const string track_return_to_original_language = "http://ads.publisher.example/RealMedia/ads/adstream_sx.ads/publisher.example/diablovalleyrally_return_to_original_language/184856@x01";
	private const string track_cs_version_only = "http://ads.publisher.example/RealMedia/ads/adstream_sx.ads/publisher.example/diablovalleyrally_cs_version_only/184856@x01";
	private const string track_jp_version_only = "http://ads.publisher.example/RealMedia/ads/adstream_sx.ads/publisher.example/diablovalleyrally_jp_version_only/184856@x01";
	private const string track_in_version_only = "http://ads.publisher.example/RealMedia/ads/adstream_sx.ads/publisher.example/diablovalleyrally_in_version_only/184856@x01";
	private const string track_kr_version_only = "http://ads.publisher.example/RealMedia/ads/adstream_sx.ads/publisher.example/diablovalleyrally_kr_version_only/184856@x01";
	private const string track_moregames_button = "http://ads.publisher.example/RealMedia/ads/adstream_sx.ads/publisher.example/diablovalleyrally_moregames_button/184856@x01";
	private const string track_norronorlogo_button = "http://ads.publisher.example/RealMedia/ads/adstream_sx.ads/publisher.example/diablovalleyrally_norronorlogo_button/184856@x01";

	// IDs
	public static int Void = -2;
	public static int Loading = -1;
	public static int StartPage = 0;
	public static int IngamePage = 1;
	public static int RewardPage = 2;
	public static int NegRewardPage = 3;
	public static int FinalRewardPage = 4;
	public static int EmptyPage = 5;
	public static int ChooseRace = 6;
	public static int Garage = 7;
	public static int LoadingGaragePage = 8;

	// FX
	protected string SWFPath = "Flash/diablo_valley_rally.swf:";

	// system variables
	protected Stage stage;
	/// <summary>
	/// Stays false until ShowInterface has chosen the first page, so OnGUI draws nothing before
	/// that.
	/// </summary>
	protected bool interfaceReady = false;
	protected RR_GameManager gameManager;
	protected Garage garage;
	protected RR_SoundsManager soundsManager;
	protected RR_OffgameSoundsManager offgameSoundsManager;
	protected int turboValue = 0;
	protected TurboBoost turboBoost;
	protected LocalizationUtils localizationUtils;
	protected bool wrongWayActive = false;
	/// <summary>
	/// Set together with levelToLoadFromCheat by the OnGUI level buttons just before State becomes
	/// ChooseRace.
	/// </summary>
	protected bool loadingFromCheat = false;
	/// <summary>
	/// Zero-based: the "Level 1" button stores 0 and "Level 8" stores 7.
	/// </summary>
	protected int levelToLoadFromCheat = 0;
	protected float lastClickPressTime = -1;
	protected bool inputEnabled = true;
	
	// progress check
	protected float progressCutHeight;
	private List<TrackCheckInfo> trackChecks;
	protected bool isAchievTrapsActive = false;
	protected bool isAchievDestroyActive = false;	

	// ranking
	protected float updateRankEvery = 0.5f;
	protected float updateRankTime;
	protected Dictionary<VehicleRaceData, RR_GameManager.VehicleSetupInfo> vehiclesRaceData;
	/// <summary>
	/// StartInterface fills this with maxEntriesInRank empty strings, so three slots exist before
	/// any ranking is computed. Its early-return guard stops a second call from growing the list to
	/// six.
	/// </summary>
	protected List<string> rankList = new List<string>();
	/// <summary>
	/// Read only when StartInterface fills rankList, so changing it later does not resize the list.
	/// </summary>
	protected int maxEntriesInRank = 3;
	protected float fillBarBlinkFrequency = 0.3f;
	protected float blinkFillBarTimer = -1;
	protected int blinkFillBarFrame = 1;
	protected VehicleRaceData playerVehicleRaceData;
	protected bool energyLowShown;
	protected bool energyFinishedShown;
	protected MovieClipPlayer.FrameCallback mcNitroBonusAnimEventCallback;
	
	// offgame elements
	protected MovieClip mcOffgame;
	protected MovieClip mcPopupOffgame;
	protected MovieClip mcPopupCarUnlocked;

	// reward
	protected MovieClip mcPopup;
	protected TextField tfLevelLabel;
	protected TextField tfTotalScoreLabel;
	protected TextField tfTotalScore;
	protected TextField tfPlacementLabel;
	protected TextField tfPlacementScore;
	protected TextField tfPlacement;
	protected TextField tfBonusNorronorLabel;
	protected TextField tfBonusNorronorScore;
	protected TextField tfTimeScore;
	protected TextField tfTimeValue;
	protected TextField tfCurrentScoreLabel;
	protected TextField tfCurrentScore;
	protected TextField tfAchievLabel;

	// buttons
	protected MovieClip btMenuReward;
	protected MovieClip btMenu;
	protected MovieClip btBack;
	protected MovieClip btTryAgain;
	protected MovieClip btPlayAgain;

	// Misc UI
	protected MovieClip mcNorronorLogo;

	// consts
	protected int playButtonWidth = 80;
	protected int continueButtonWidth = 130;
	protected int playAgainButtonWidth = 160;
	protected int buttonsWidth = 160;
	protected int tryAgainButtonWidth = 140;

	// states
	protected string currentStateLabel;
	
	// Misc
	protected int totalGameScore;
	protected int timeSavedScore;
	private StartLevelMessage startLevelMsg;
	private MovieClip mcMapCheckAnim;
	private TextField tfLoading;
	private TextField tfLoadingText;
	private int currentLoadingPerc = 0;
	protected int currentLoadingFrame = 1;
	protected int fakeLoadingFrame = 1;
	protected float minLoadingTimeValue = 3;
	protected float minLoadingTime = -1.0f;
	
	private UnityEngine.GameObject rallyAssets;
	private UnityEngine.GameObject truckAssets;
	private UnityEngine.GameObject buggyAssets;
	private UnityEngine.GameObject quadAssets;

	public LangSelectorType langSelType = LangSelectorType.mono;

	public bool firstTimeInStartPage = true;
			
	// MENU PAGE
	protected MovieClip mcStartpage;
	protected MovieClip mcPopupNewGame;
	protected MovieClip mcBriefPage;
	protected MovieClip btChampionship;
	protected MovieClip mcLabelChampionship;
	protected MovieClip mcLabelEndurance;
	protected MovieClip btContinueChampionship;
	protected MovieClip btPlayEnduranceSP;
	protected MovieClip btContinueEnduranceSP;
	protected MovieClip btEnduranceLock;
	protected MovieClip btMoreGames;
	protected MovieClip btHighscore;
	protected MovieClip mcBlackFade;
	protected MovieClip btPrev;
	protected MovieClip btNext;

	// Languages selector
	protected MovieClip mcLangFlags;

	protected MovieClip mcLanguageSelectorModule;
	protected MovieClip mcFlagMenuAnim;
	protected MovieClip mcFlagMenu;
	protected MovieClip mcFlagPopup;
	public bool disableInputForLang = false;
		
	/// <summary>
	/// Fixed at 13 slots, so valid indices run from 0 to 12.
	/// </summary>
	protected MovieClip[] mcLang = new MovieClip[13];

	public int languageEventsCounter = 0;
	private int languageChangeCount = -1;
	
	private MovieClipPlayer.FrameCallback mcMenuButtonsEventCallback;	
	
	// CHOOSE RACE PAGE	
	// Loadingbar
	protected MovieClip mcLoadingBar;
	// Garage btn
	protected MovieClip btGarage;
	// Canvas	
	protected MovieClip mcArenaDescription;
	protected List<MovieClip> mcLevels;
	protected MovieClip mcArenaPhotos;
	protected MovieClip mcRoad;	
	protected MovieClip mcCursorGlow;
	protected MovieClip mcMouseBG;
	protected MovieClip[] btArenas;
	protected MovieClip mcLevelName;
	protected TextField tfLevelName;
	protected TextField tfChooseRaceLabel;
	protected TextField tfMissionLabel;
	protected TextField tfMissionDescription;
	protected TextField tfMissionTitle;
	protected bool levelCanStart = false;
	protected bool inWonderingMode = false;
	protected bool levelInfoWasVisible = false;
	protected int selectedLevelInWonderingMode = -1;
	// ChooseCar
	protected MovieClip mcChooseCar;
	protected MovieClip btChooseRightAnim;
	protected MovieClip btChooseLeftAnim;
	protected MovieClip btChooseRight;
	protected MovieClip btChooseLeft;
	protected bool arrowsEnabled = false;
	protected MovieClip mcCarLockedAnim;
	protected MovieClip mcCarLocked;
	protected MovieClip mcCarStatsAnim;
	protected MovieClip mcCarStats;
	protected TextField tfCost;
	protected TextField tfCredit;		
	protected TextField tfFeedbackLabel;

	// REWARD PAGE
	protected bool lastReward = false;
	protected UnlockPopupType unlockPopupType = UnlockPopupType.None;
	protected float showUnlockPopupTime = 0.0f;
	protected MovieClip mcReward;
	protected MovieClip mcContinueAnim;
	protected MovieClip btContinue;
	protected int rewardAnimSndId = 0;
	protected int rewardPageId = 0;

	// Reward Main
	protected MovieClip btRewardContinue;
	protected MovieClip btRewardGarage;

	// Reward for level
	protected MovieClip mcRewardAnim;
	protected MovieClip mcRewardLevel;
	protected TextField tfBonusScoreLabel;
	protected TextField tfBonus;
	protected TextField tfBonusScore;
	protected TextField tfAverageSpeedLabel;
	protected TextField tfAverageSpeed;
	protected TextField tfAverageSpeedScore;	
	protected TextField tfAchiev1;
	protected TextField tfAchiev2;
	protected TextField tfAchiev3;
	protected TextField tfNewLook;
	protected MovieClip mcFeedbackAnim;
	protected MovieClip[] mcAchievIcons;
	protected MovieClip[] mcStars;
	protected MovieClip mcMissionText;
	protected MovieClip mcUnlockedItemText;
	protected TextField tfMissionName;
	protected TextField tfMissionDesc;
	protected TextField tfUnlockedItem;
	protected TextField tfFreeModeUnlockedLabel;

	protected MovieClip mcRewardContinueAnim;

	protected MovieClip mcGarageAnim;

	// other
	protected float rewardPage1_x = 291.0f;
	protected float rewardPage2_x = -359.0f;
	protected float rewardPageX;
	protected float rewardPageXTo;
	protected LocalizedButton btRewardGarageTranslationButton;
	// others if you lost

	protected TextField tfTryAgainLabel;
	protected MovieClip btNegRewardGarage;
	protected MovieClip mcNegRewardAnim;	

	// Final Reward
	protected MovieClip mcFinalRewAnim;	

	// HUD variables
	protected MovieClip mcIngame;
    protected MovieClip mcHudTime;
    protected MovieClip mcHudRace;
    protected MovieClip mcHudScore;
    protected MovieClip mcHudNitro;
    protected MovieClip mc3Dhud;
    protected MovieClip mcTimeScoreUI;
	protected MovieClip mcTurboBar;
	protected bool isTurboFull = false;
	protected MovieClip mcBonusNitro;	
	protected MovieClip mcBonusSpecial1;
	protected MovieClip mcBonusSpecial2;
	protected MovieClip mcBonusSpecial3;	
	protected bool[] bonusSpecial;
	protected MovieClip mcProgressRank;
	
	// Rank progress
	protected MovieClip mcPhotoPlayerAnim;
	
	protected MovieClip mcHudOpponentAnim;
	protected MovieClip mcHudOpponent;
	
	// Rank
	protected TextField tfIngamePlayerPlacement;
	protected TextField tfPosLetters;
	
	protected MovieClip mcIngameRankOpponent1;
	protected MovieClip mcIngameRankOpponent2;
	
	protected float ingameRankY;
	protected float ingameRankYTo;
	
	// Buttons
	protected MovieClip btAudio;
	protected MovieClip btSoundOff;
	protected MovieClip btSoundOn;
	protected MovieClip btHelp;
	protected MovieClip btPlay;
	protected MovieClip btPause;
	protected MovieClip btQuit;
	
	// Objects
	protected MovieClip mcAchiev;
	protected MovieClip mcCountdown;
	
	protected List<MovieClip> flyiersList =new List<MovieClip>();

	protected List<CollisionFlyer> collisionsFlyersList = new List<CollisionFlyer>();

	// Labels/text
	protected TextField tfScoreLabel;	
	protected TextField tfScore;
	protected TextField tfTimeLabel;
	protected TextField tfTime;
	
	// Popups
	protected LinkedList<string> popups = new LinkedList<string>();

	//Ingame popups
	protected MovieClip mcPopupIngame;
	protected MovieClip mcPopupTutorial;

	// Popup components
	protected MovieClip btYes;
	protected MovieClip btNo;
	protected MovieClip btX;
	protected MovieClip btPlayPopup;
	protected MovieClip btHelpPopup;
	protected MovieClip btSounOnPopup;
	protected MovieClip btSounOffPopup;
	protected MovieClip btPlayHelpIngamePopup;
	
	// Svolaz
	protected MovieClip mcSvolaz;
	protected MovieClip mcSvolazCombo;
	protected bool collisionFlyerPlaying = false;
	protected bool dropActive = false;
	
	protected float achievPopupTimer = -1;
	protected float achievePopupInterval = 5.0f;

	protected float popupTutorialTimer = -1;
	protected float popupTutorialInterval = 5.0f;

	protected bool targetAcquiredMessageSent = false;
	
	protected string comboString;
	protected int trackPerc;
	protected VehiclePhysics playerPhysics;
	protected bool[] achievAlreadyWon;
	protected bool[] achievFailed;
	protected int interfacePlayerPos;		
	protected VehicleRaceData playerRaceData;
	protected VehicleTrackData playerTrackData;
	protected int killed;
	protected int interfaceActivationTrapTime;
	protected int totalOpponents;	
	
	// debug
	protected int speed;
	
	protected int bonusCompletedNum;
	protected float interfaceTime;
	protected int interfaceHealth;
	protected bool percentEnergyBarNeeded;
	protected bool levelStarted;	
	
	protected float _kmh;
	protected int _kmhInt;

	// intro mask
	protected MovieClip mcIntroMask;
	protected bool introMaskStopped = false;

	// score
	private int scoreToAdd;
	
	protected bool attackingPopup = false;

	// help ingame
	protected MovieClip mcOffgameHelp;
	protected MovieClip mcPopupOffgameHelp;
	protected MovieClip mcHelpOffgame;
	protected MovieClip mcBackAnim;
	protected MovieClip btHelpBack;
	protected MovieClip btHelpSoundOn;
	protected MovieClip btHelpSoundOff;
	protected MovieClip btHelpMenu;
	protected MovieClip btHelpHelp;

	protected MovieClip mcHelpLeftAnim;
	protected MovieClip mcHelpRightAnim;
	protected MovieClip btHelpLeft;
	protected MovieClip btHelpRight;

	protected float cheatTimer = -1;

	protected bool btHelpEnabled = true;
	protected bool btQuitEnabled = true;

	// black fade
	protected MovieClip mcFade;
	protected float _fadeEndTime;
	protected float _fadeStartTime;
	protected float _fadeStartValue;
	protected float _fadeEndValue;

	protected List<GraphicsDrawOP> drawOps = new List<GraphicsDrawOP>();

	/// <summary>
	/// Empty because setup happens in StartInterface, which finds its collaborators in the scene.
	/// </summary>
	public RR_Interface ()
	{
	}

	public MovieClip Ingame
	{
		get { return mcIngame; }
	}

	public float LastClickPressTime
	{
		get { return lastClickPressTime; }
	}

	public bool InputEnabled
	{
		get { return inputEnabled; }
	}

	/// <summary>
	/// Shown only on the start page after ShowInterface has run. Unity can call OnGUI several times
	/// per frame, but GUILayout.Button returns true only on the click event, so each click sets the
	/// flag, the level index and the state once. For example, "Level 3" stores index 2 and moves to
	/// ChooseRace.
	/// </summary>
	void OnGUI () 
	{
		if (interfaceReady && StartPage == State) 
		{        
			UnityEngine.GUILayout.BeginVertical ();
			if (UnityEngine.GUILayout.Button ("Level 1")) 
			{
				loadingFromCheat = true;
				levelToLoadFromCheat = 0;
				State = RR_Interface.ChooseRace;
			}
			if (UnityEngine.GUILayout.Button ("Level 2")) 
			{
				loadingFromCheat = true;
				levelToLoadFromCheat = 1;
				State = RR_Interface.ChooseRace;
			}
			if (UnityEngine.GUILayout.Button ("Level 3")) 
			{
				loadingFromCheat = true;
				levelToLoadFromCheat = 2;
				State = RR_Interface.ChooseRace;
			}
			if (UnityEngine.GUILayout.Button ("Level 4")) 
			{
				loadingFromCheat = true;
				levelToLoadFromCheat = 3;
				State = RR_Interface.ChooseRace;
			}
			if (UnityEngine.GUILayout.Button ("Level 5")) 
			{
				loadingFromCheat = true;
				levelToLoadFromCheat = 4;
				State = RR_Interface.ChooseRace;
			}
			if (UnityEngine.GUILayout.Button ("Level 6")) 
			{
				loadingFromCheat = true;
				levelToLoadFromCheat = 5;
				State = RR_Interface.ChooseRace;
			}
			if (UnityEngine.GUILayout.Button ("Level 7")) 
			{
				loadingFromCheat = true;
				levelToLoadFromCheat = 6;
				State = RR_Interface.ChooseRace;
			}
			if (UnityEngine.GUILayout.Button ("Level 8")) 
			{
				loadingFromCheat = true;
				levelToLoadFromCheat = 7;
				State = RR_Interface.ChooseRace;
			}
			
			UnityEngine.GUILayout.EndVertical ();
		}
	}

	/// <summary>
	/// Waits until the end of the current frame, then removes the top popup only if that popup is
	/// still a tutorial. If another popup was pushed in the meantime, nothing is removed. The Count
	/// check keeps Last from being read on an empty stack.
	/// </summary>
	private IEnumerator DeferTutorialDone ()
	{
		yield return new WaitForEndOfFrame();
		if (popups.Count > 0 && IsAPopupTutorial(popups.Last.Value))
		{
			RemovePopup();
		}
	}

	/// <summary>
	/// The removal is deferred through a coroutine, so code running later in the same frame still
	/// sees the tutorial popup on the stack.
	/// </summary>
	void TutorialDone()
	{
		StartCoroutine (DeferTutorialDone ());
	}

	/// <summary>
	/// Guarded by gameManager, so later calls return at once and neither register the states again
	/// nor refill rankList. gameManager is assigned first, so if a later lookup throws, future
	/// calls still return early. All four components must sit on the single object tagged
	/// "GameManagers". If no such object exists, FindGameObjectWithTag returns null and the
	/// GetComponent call throws.
	/// </summary>
	private void StartInterface()
	{
		if (gameManager != null)
			return;

		gameManager = UnityEngine.GameObject.FindGameObjectWithTag ("GameManagers").GetComponent<RR_GameManager>();		
		garage = UnityEngine.GameObject.FindGameObjectWithTag ("GameManagers").GetComponent<Garage>();		
		offgameSoundsManager = UnityEngine.GameObject.FindGameObjectWithTag ("GameManagers").GetComponent<RR_OffgameSoundsManager>();
		localizationUtils = UnityEngine.GameObject.FindGameObjectWithTag ("GameManagers").GetComponent<LocalizationUtils>();

		vehiclesRaceData = new Dictionary<VehicleRaceData, RR_GameManager.VehicleSetupInfo>();		    
        for (int i = 0; i < maxEntriesInRank; i++)
        {
            rankList.Add(string.Empty);
        }

        // localizationUtils must already be non-null here, because its gameObject is added as a
        // listener beside this one.
        Localizations.Instance.initialize();
        Localizations.Instance.listeners.Add(gameObject);
		Localizations.Instance.listeners.Add(localizationUtils.gameObject);

		// init states
		MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
		stage = MovieClipOverlayCameraBehaviour.instance.stage;
		
		// A single no-op lambda serves as the enter, exec and exit handler for Void.
		FSMObject.Function voidFunction = (FSMObject self, float time) => {};
		fsmObject.AddState(Void, voidFunction, voidFunction, voidFunction);
		
		// Each page ID is paired with its own enter, exec and exit handlers. ShowInterface,
		// StartLevel and the GoTo methods can only switch to IDs registered here.
		fsmObject.AddState(EmptyPage, OnEmptyPageEnter, OnEmptyPageExec, OnEmptyPageExit);
		fsmObject.AddState(LoadingGaragePage, OnLoadingGaragePageEnter, OnLoadingGaragePageExec, OnLoadingGaragePageExit);
		fsmObject.AddState (Loading, OnLoadingEnter, OnLoadingExec, OnLoadingExit);
		fsmObject.AddState (StartPage, OnStartEnter, OnStartExec, OnStartExit );
		fsmObject.AddState(IngamePage, 	OnIngameEnter,	OnIngameExec,	OnIngameExit);
		fsmObject.AddState(RewardPage, 	OnRewardEnter,	OnRewardExec,	OnRewardExit);
		fsmObject.AddState(NegRewardPage, 	OnNegRewardEnter,	OnNegRewardExec,	OnNegRewardExit);
		fsmObject.AddState(FinalRewardPage, 	OnFinalRewardEnter,	OnFinalRewardExec,	OnFinalRewardExit);
		fsmObject.AddState(ChooseRace, 	OnChooseRaceEnter,	OnChooseRaceExec,	OnChooseRaceExit);
		fsmObject.AddState(Garage, 	OnGarageEnter,	OnGarageExec,	OnGarageExit);

	}

	/// <summary>
	/// Any scene other than "startup" or "garage" counts as a race and opens the in-game HUD; for
	/// example, a track scene gives IngamePage. interfaceReady is set only after State is assigned,
	/// which enables the OnGUI buttons. StartInterface must have registered the states before this
	/// runs.
	/// </summary>
	public void ShowInterface()
	{
		if ("startup" == UnityEngine.Application.loadedLevelName)
		{
			State = StartPage;
		}
		else if ("garage" == UnityEngine.Application.loadedLevelName)
		{
			State = Garage;		
		}
		else
		{
			State = IngamePage;
		}	

		interfaceReady = true;
	}

	/// <summary>
	/// Keeps the message in startLevelMsg and switches to the Loading page.
	/// </summary>
	private void StartLevel (StartLevelMessage msg)
	{
		startLevelMsg = msg;

		State = Loading;
	}

	/// <summary>
	/// Stores the message in the same field as StartLevel but does not change State. Loading is
	/// handled inside the current page through LoadingInChooseRaceState.
	/// </summary>
	private void StartLevelFromChooseRace (StartLevelMessage msg)
	{
		startLevelMsg = msg;

		LoadingInChooseRaceState ();
	}

	/// <summary>
	/// Only a Finished game over leads to RewardPage. Every other GameOverType runs the
	/// ReturnToStartPage coroutine with "empty_scene", so NegRewardPage is never reached from here.
	/// gameManager must be set by StartInterface before this is called.
	/// </summary>
	private void GoToReward()
	{
		if ( gameManager.GameOverType == RR_GameManager.GameOverTypes.Finished )
		{
			State = RewardPage;
		}
		else
		{
			StartCoroutine( ReturnToStartPage("empty_scene") );
		}
	}

	private void GoToGarage()
	{
		State = Garage;
	}

	/// <summary>
	/// Jumps straight to RewardPage without checking GameOverType, unlike GoToReward.
	/// </summary>
	public void GoToRewardCheat()
	{
		State = RewardPage;
	}

	/// <summary>
	/// Goes to the negative reward page directly; GoToReward never selects this page.
	/// </summary>
	public void GoToNegRewardCheat()
	{
		State = NegRewardPage;
	}

	public void GoToFinalRewardCheat()
	{
		State = FinalRewardPage;
	}

	/// <summary>
	/// Hides the pause button if it exists and pauses the flyers on every page. The "paused" popup
	/// is shown only in game, and only when the stack is empty or its top is a tutorial. So pausing
	/// over a tutorial stacks "paused" above it, while pausing again with "paused" already on top
	/// adds nothing.
	/// </summary>
	private void OnPause()
	{
		if (btPause != null)
			btPause.visible = false;

		PauseFlyiers();
			
		if (State == IngamePage)
		{
		  if (popups.Count == 0 || IsAPopupTutorial(popups.Last.Value))
		  {
            ShowPopup("paused");
          }
		}
	}

	/// <summary>
	/// Restores the pause button and the flyers, but leaves the "paused" popup on the stack.
	/// </summary>
	private void OnResume()
	{
		if (btPause != null)
			btPause.visible = true;

		UnpauseFlyiers();
	}

	/// <summary>
	/// Does nothing until tfScore is assigned; otherwise the score is shown as a plain integer, for
	/// example 1250 becomes "1250".
	/// </summary>
	private void UpdateScore(int score)
	{
		if (tfScore != null)
		{
			tfScore.text = score.ToString();
		}
	}
}
