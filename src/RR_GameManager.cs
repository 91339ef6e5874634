/*
 * Runs a single race and keeps the player's championship progress between sessions. A nested
 * persistent-data object is built in Awake, restores levels, scores, skills and two parallel
 * rankings from PlayerPrefs, and writes them back in Save. Start can download an asset bundle
 * before it sets assetsLoaded. Garage and level start messages that arrive earlier are parked in
 * garageWaitToStart or levelWaitToStart and replayed by Update. Once a level runs, Update drives a
 * timed countdown, counts gameplay time, detects the finish from the player's track position and,
 * after ENDING_TIME seconds, broadcasts GoToOffgame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DALTETEC.Core;

//=== Class ==========================================================

public class RR_GameManager : MonoBehaviour
{

	//--- Constants -----------------------------------------

	protected const float ENDING_TIME = 3.0f;
	/// <summary>
	/// ENDING_TIME, above, is the length in seconds of the end sequence measured by levelEndTimer.
	/// Update copies the good-end value into fadeOutTime when the player finishes, which puts the
	/// fade-out threshold at 3.0 - 0.5 = 2.5 s.
	/// </summary>
	protected const float GOOD_END_FADE_OUT_TIME = 0.5f;
	protected const float BAD_END_FADE_OUT_TIME = 0.5f;
	
	
	//--- Enums ---------------------------------------------

    public class VehicleSetupInfo
    {
        /// <summary>
        /// Plain data holder with no logic; a record left untouched is not the player, has
        /// opponentConf -1 and skill 0.
        /// </summary>
        public bool isPlayer = false;
        public string vehicleStrId = "player_buggy";
        public int opponentConf = -1;
        public float skill = 0;
        public int vehicleId = 0;
    }

    /// <summary>
    /// Value-type pair of vehicle id and accumulated score; because it is a struct, changing a list
    /// entry means writing a whole new RankingData back, as AddRankScore does.
    /// </summary>
    public struct RankingData
    {
        public int vehicleId;
        public int score;

        public RankingData(int _vehicleId, int _score)
        {
            vehicleId = _vehicleId;
            score = _score;
        }
    }

    /// <summary>
    /// Holds normal championship progress and a parallel set for the special championship, each
    /// with its own level, total and best score, skill array and ranking list. Everything is read
    /// from PlayerPrefs in the constructor and goes back to PlayerPrefs only when Save is called.
    /// </summary>
    public class PlayerPersistentData
    {         
        /// <summary>
        /// Owner whose levelMax the NextLevel methods compare against.
        /// </summary>
        protected RR_GameManager gameManager;

        protected int level = 0;
        protected int vehicle = 0;

        protected bool specialChampionshipMode = false;
        protected bool specialChampionshipModeEnabled = false;
        protected bool enduranceLockAnimationPlayed = false;

        protected int totalScore = 0;
        protected int bestScore = 0;

        protected int levelSpecialChampionship = 0;
        protected int totalScoreSpecialChampionship = 0;
        protected int bestScoreSpecialChampionship = 0;

        protected bool tutorialShown = false;

        /// <summary>
        /// One skill multiplier per vehicle slot, indexed like ranking; RandomizeSkills replaces
        /// the array and Load overwrites it slot by slot.
        /// </summary>
        public float[] skills;
        /// <summary>
        /// Slot count used by every loop in this class, so it has to match the array and list sizes
        /// built in the constructor.
        /// </summary>
        public static int numVehicles = 9;
        public static string[] vehiclesStr = new string[] {"player_buggy", "player_rally", "player_truck", "player_buggy", "player_buggy", "player_rally", "player_truck", "player_buggy"};        
        /// <summary>
        /// Kept in vehicle-id order, with entry i holding vehicle i; AddRankScore and Save index it
        /// by position and rely on that layout.
        /// </summary>
        protected List<RankingData> ranking = null;

        public float[] skillsSpecialChampionship;
        static public int[] specialChampionshipVehicles = new int[]{3, 0, 1, 2, 0, 3, 2, 1};
        protected List<RankingData> rankingSpecialChampionship = null;

        /// <summary>
        /// The arrays and both ranking lists are built before Load is called, because Load writes
        /// skills[i], ranking[i] and their special counterparts by index and would throw on null or
        /// empty collections.
        /// </summary>
        public PlayerPersistentData(RR_GameManager _gameManager)
        {
            gameManager = _gameManager;

            skills = new float[numVehicles];

            ranking = new List<RankingData>(numVehicles);
            for (int i = 0; i < numVehicles; ++i)
            {
                ranking.Add(new RankingData(i, 0));
            }

            skillsSpecialChampionship = new float[numVehicles];

            rankingSpecialChampionship = new List<RankingData>(numVehicles);
            for (int i = 0; i < numVehicles; ++i)
            {
                rankingSpecialChampionship.Add(new RankingData(i, 0));
            }

            Load();
        }

        /// <summary>
        /// Draws a fresh skill per slot. Slots 0 to 3 each take one of four evenly spaced values
        /// from 0.8 to 1.125 without repeats, and every other slot, including the last, gets 1.0.
        /// The step is 0.325 / 3, so the pool is 0.8, about 0.908, about 1.017 and 1.125, handed
        /// out in random order.
        /// </summary>
        public void RandomizeSkills()
        {
            skills = new float[numVehicles];

            float minSkill = 0.8f;
            float maxSkill = 1.125f;
            List<float> preSetSkills = new List<float>(4);

            for (int i = 0; i < 4; ++i)
            {
                preSetSkills.Add(minSkill + (maxSkill - minSkill) * i / 3.0f);
            }

            for (int i = 0; i < numVehicles; ++i)
            {
                if (i == numVehicles-1)
                {
                    // The last vehicle, the player, doesn't have any special skill
                    skills[i] = 1.0f;
                }
                else if (i < 4)
                {
                    // Random.Range with int arguments excludes the upper bound, so index is always
                    // a valid position; removing the value keeps the four slots distinct.
                    int index = Random.Range(0, preSetSkills.Count);
                    skills[i] = preSetSkills[index];
                    preSetSkills.RemoveAt(index);
                }
                else
                {
                    skills[i] = 1.0f;
                }
            }
        }

        /// <summary>
        /// Comparison for List.Sort by ascending vehicleId; the difference is negative, zero or
        /// positive as Sort expects.
        /// </summary>
        protected int SortRankById(RankingData a, RankingData b)
        {
            return a.vehicleId - b.vehicleId;
        }

        /// <summary>
        /// Sorts the stored list in place and returns that same list, so a caller that modifies the
        /// result changes the ranking itself.
        /// </summary>
        public List<RankingData> GetRankSortedById()
        {
            ranking.Sort(SortRankById);
            return ranking;
        }

        /// <summary>
        /// Builds a new list ordered by descending score without touching ranking. An entry's
        /// position is the number of entries with a higher score plus the equal-score entries
        /// earlier in the list, so each position 0 to numVehicles-1 is filled exactly once. For
        /// scores 5, 7, 5 at positions 0, 1, 2 the entries land at 1, 0 and 2.
        /// </summary>
        public List<RankingData> GetRankSortedByScore()
        {
            List<RankingData> returnedList = new List<RankingData>(numVehicles);
            for (int i = 0; i < numVehicles; ++i)
            {
                // Placeholders, so that returnedList[index] can be assigned by index below.
                returnedList.Add(new RankingData());
            }

            for (int i = 0; i < numVehicles; ++i)
            {
                int index = 0;
                int i_score = ranking[i].score;

                for (int j = 0; j < numVehicles; ++j)
                {
                    if (i != j)
                    {
                        int j_score = ranking[j].score;

                        if (j_score > i_score)
                        {
                            index++;
                        }
                        else if (j_score == i_score)
                        {                            
                            // Ties go to the earlier list position, which keeps the computed
                            // positions distinct.
                            if (i > j)
                            {
                                index++;
                            }
                        }
                    }
                }

                RankingData rankData = new RankingData();
                rankData.vehicleId = ranking[i].vehicleId;
                rankData.score = i_score;

                returnedList[index] = rankData;
            }

            return returnedList;
        }

        /// <summary>
        /// Same draw as RandomizeSkills, stored in skillsSpecialChampionship so the two modes keep
        /// independent opponent skills.
        /// </summary>
        public void RandomizeSkillsSpecialChampionship()
        {
            skillsSpecialChampionship = new float[numVehicles];

            float minSkill = 0.8f;
            float maxSkill = 1.125f;
            List<float> preSetSkills = new List<float>(4);

            for (int i = 0; i < 4; ++i)
            {
                preSetSkills.Add(minSkill + (maxSkill - minSkill) * i / 3.0f);
            }

            for (int i = 0; i < numVehicles; ++i)
            {
                if (i == numVehicles - 1)
                {
                    // The last vehicle, the player, doesn't have any special skill
                    skillsSpecialChampionship[i] = 1.0f;
                }
                else if (i < 4)
                {
                    int index = Random.Range(0, preSetSkills.Count);
                    skillsSpecialChampionship[i] = preSetSkills[index];
                    preSetSkills.RemoveAt(index);
                }
                else
                {
                    skillsSpecialChampionship[i] = 1.0f;
                }
            }
        }

        /// <summary>
        /// In-place sort that returns the live special ranking, as GetRankSortedById does for the
        /// normal one.
        /// </summary>
        public List<RankingData> GetRankSortedByIdSpecialChampionship()
        {
            rankingSpecialChampionship.Sort(SortRankById);
            return rankingSpecialChampionship;
        }

        /// <summary>
        /// Same position counting as GetRankSortedByScore, applied to the special ranking. Here j
        /// also covers i itself, which adds nothing: the scores are equal there, but i &gt; j is
        /// false.
        /// </summary>
        public List<RankingData> GetRankSortedByScoreSpecialChampionship()
        {
            List<RankingData> returnedList = new List<RankingData>(numVehicles);
            for (int i = 0; i < numVehicles; ++i)
            {
                returnedList.Add(new RankingData());
            }

            for (int i = 0; i < numVehicles; ++i)
            {
                int index = 0;
                int i_score = rankingSpecialChampionship[i].score;

                for (int j = 0; j < numVehicles; ++j)
                {
                    int j_score = rankingSpecialChampionship[j].score;

                    if (j_score > i_score)
                    {
                        index++;
                    }
                    else if (j_score == i_score)
                    {
                        if (i > j)
                        {
                            index++;
                        }
                    }
                }

                RankingData rankData = new RankingData();
                rankData.vehicleId = rankingSpecialChampionship[i].vehicleId;
                rankData.score = i_score;

                returnedList[index] = rankData;
            }

            return returnedList;
        }

        public int Level 
        {
            get { return level; }
            set { level = value; }
        }

        public int LevelSpecialChampionship
        {
            get { return levelSpecialChampionship; }
            set { levelSpecialChampionship = value; }
        }

        public int Vehicle
        {
            get { return vehicle; }
            set { vehicle = value; }
        }

        /// <summary>
        /// Setting the total also raises bestScore whenever the total exceeds it, so bestScore is a
        /// running maximum. Reset writes the field directly and leaves bestScore alone.
        /// </summary>
        public int TotalScore
        {
            get { return totalScore; }
            set { 
                totalScore = value;
                if (bestScore < totalScore) {
                    bestScore = totalScore;
                }
            }
        }

        public int TotalScoreSpecialChampionship
        {
            get { return totalScoreSpecialChampionship; }
            set
            {
                totalScoreSpecialChampionship = value;
                if (bestScoreSpecialChampionship < totalScoreSpecialChampionship)
                {
                    bestScoreSpecialChampionship = totalScoreSpecialChampionship;
                }
            }
        }

        /// <summary>
        /// Direct setter with no check, so it can set bestScore below the current total.
        /// </summary>
        public int BestScore
        {
            get { return bestScore; }
            set
            {
                bestScore = value;
            }
        }

        public int BestScoreSpecialChampionship
        {
            get { return bestScoreSpecialChampionship; }
            set
            {
                bestScoreSpecialChampionship = value;
            }
        }

        public bool SpecialChampionshipMode
        {
            get { return specialChampionshipMode; }
            set { specialChampionshipMode = value; }
        }

        public bool SpecialChampionshipModeEnabled
        {
            get { return specialChampionshipModeEnabled; }
            set { specialChampionshipModeEnabled = value; }
        }

        public bool TutorialShown
        {
            get { return tutorialShown; }
            set { tutorialShown = value; }
        }

        public bool EnduranceLockAnimationPlayed
        {
            get { return enduranceLockAnimationPlayed; }
            set { enduranceLockAnimationPlayed = value; }
        }

        /// <summary>
        /// Advances level first and then compares it with levelMax, so it returns true on the call
        /// that moves level onto levelMax. With levelMax 8, a level of 7 becomes 8 and returns
        /// true. level is neither clamped nor wrapped here.
        /// </summary>
        public bool NextLevel()
        {
            return (gameManager.levelMax == ++level);
        }

        /// <summary>
        /// Same pre-increment test, applied to the special championship level.
        /// </summary>
        public bool NextLevelSpecialChampionship()
        {
            return (gameManager.levelMax == ++levelSpecialChampionship);
        }

        /// <summary>
        /// Zeroes the normal-mode level and total; bestScore, skills and ranking are untouched.
        /// </summary>
        public void Reset()
        {
            level = 0;
            totalScore = 0;
        }

        public void ResetSpecialChampionship()
        {
            levelSpecialChampionship = 0;
            totalScoreSpecialChampionship = 0;
        }

        /// <summary>
        /// Rolls new skills and replaces ranking with a fresh list of zero scores in vehicle-id
        /// order, keeping the index-equals-id layout that AddRankScore relies on.
        /// </summary>
        public void InitializeChampionship()
        {
            RandomizeSkills();

            ranking = new List<RankingData>(numVehicles);
            for (int i = 0; i < numVehicles; ++i)
            {
                RankingData data = new RankingData();
                data.vehicleId = i;
                data.score = 0;
                ranking.Add(data);
            }
        }

        public void InitializeSpecialChampionship()
        {
            RandomizeSkillsSpecialChampionship();

            rankingSpecialChampionship = new List<RankingData>(numVehicles);
            for (int i = 0; i < numVehicles; ++i)
            {
                RankingData data = new RankingData();
                data.vehicleId = i;
                data.score = 0;
                rankingSpecialChampionship.Add(data);
            }
        }

        /// <summary>
        /// Adds to one entry by list position, assuming entry vehicleId holds that vehicle; an id
        /// outside 0 to numVehicles-1 throws from the list indexer. The struct is rebuilt because a
        /// struct element of a list cannot be changed in place.
        /// </summary>
        public void AddSpecialChampionshipRankScore(int vehicleId, int score)
        {
            rankingSpecialChampionship[vehicleId] = new RankingData(vehicleId, rankingSpecialChampionship[vehicleId].score + score);
        }

        /// <summary>
        /// Normal-mode counterpart with the same position-equals-id assumption: entry 3 at score 40
        /// plus 25 becomes entry 3 at 65.
        /// </summary>
        public void AddRankScore(int vehicleId, int score)
        {
            ranking[vehicleId] = new RankingData(vehicleId, ranking[vehicleId].score + score);
        }

        /// <summary>
        /// Reads every persisted value with a default for missing keys: levels, vehicle and scores
        /// fall back to 0, flags to false, skills to 1.0 and each ranking score to 1. Flags are
        /// stored as ints, and only exactly 1 reads as true. Existing collections are overwritten
        /// by index rather than created, so the sizes set up in the constructor are required.
        /// </summary>
        public void Load() 
        {
            level = PlayerPrefs.GetInt("cl", 0);
            vehicle = PlayerPrefs.GetInt("cv", 0);
            totalScore = PlayerPrefs.GetInt("ts", 0);
            bestScore = PlayerPrefs.GetInt("bs", 0);
            enduranceLockAnimationPlayed = (PlayerPrefs.GetInt("enduranceLockAnimationPlayed", 0) == 1) ? true : false;
            tutorialShown = (PlayerPrefs.GetInt("tutorialShown", 0) == 1) ? true : false;
            specialChampionshipModeEnabled = PlayerPrefs.GetInt("specialChampionshipModeEnabled", 0) == 1;
            specialChampionshipMode = PlayerPrefs.GetInt("specialChampionshipMode", 0) == 1;

            for (int i = 0; i < numVehicles; ++i)
            {
                skills[i] = PlayerPrefs.GetFloat("skill_" + i, 1.0f);
                RankingData data = new RankingData();
                data.vehicleId = i;
                data.score = PlayerPrefs.GetInt("rank_" + i, 1);
                ranking[i] = data;
            }

            for (int i = 0; i < numVehicles; ++i)
            {
                skillsSpecialChampionship[i] = PlayerPrefs.GetFloat("skill_special_" + i, 1.0f);
                RankingData data = new RankingData();
                data.vehicleId = i;
                data.score = PlayerPrefs.GetInt("rank_special_" + i, 1);
                rankingSpecialChampionship[i] = data;
            }

            levelSpecialChampionship = PlayerPrefs.GetInt("cl_spec", 0);
            totalScoreSpecialChampionship = PlayerPrefs.GetInt("ts_spec", 0);
            bestScoreSpecialChampionship = PlayerPrefs.GetInt("bs_spec", 0);
        }

        /// <summary>
        /// Writes the same keys that Load reads, with booleans as 1 or 0, then calls
        /// PlayerPrefs.Save to write the modified preferences to disk.
        /// </summary>
        public void Save()
        {
            PlayerPrefs.SetInt("cl", level);
            PlayerPrefs.SetInt("cv", vehicle);
            PlayerPrefs.SetInt("ts", totalScore);
            PlayerPrefs.SetInt("bs", bestScore);
            PlayerPrefs.SetInt("enduranceLockAnimationPlayed", (enduranceLockAnimationPlayed == true) ? 1 : 0);
            PlayerPrefs.SetInt("tutorialShown", tutorialShown ? 1 : 0);
            PlayerPrefs.SetInt("specialChampionshipModeEnabled", specialChampionshipModeEnabled ? 1 : 0);
            PlayerPrefs.SetInt("specialChampionshipMode", specialChampionshipMode ? 1 : 0);
            
            for (int i = 0; i < numVehicles; ++i)
            {
                PlayerPrefs.SetFloat("skill_" + i, skills[i]);
                PlayerPrefs.SetInt("rank_" + i, ranking[i].score);
            }

            for (int i = 0; i < numVehicles; ++i)
            {
                PlayerPrefs.SetFloat("skill_special_" + i, skillsSpecialChampionship[i]);
                PlayerPrefs.SetInt("rank_special_" + i, rankingSpecialChampionship[i].score);
            }

            PlayerPrefs.SetInt("cl_spec", levelSpecialChampionship);
            PlayerPrefs.SetInt("ts_spec", totalScoreSpecialChampionship);
            PlayerPrefs.SetInt("bs_spec", bestScoreSpecialChampionship);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// States of a race. In this class NewSession sets Show, StartGameplay sets Race and Update
    /// sets EndGood on finishing, while OnReset, OnQuit and OnLevelStarted_Managers return to
    /// WaitStart. Update does no race work in WaitStart.
    /// </summary>
    public enum GameStates
    {
        WaitStart,
        Show,
        Race,
        EndGood,
        EndBad,
        Challenge,
        Intro
    }

    /// <summary>
    /// Why the race stopped. None means still running, and Update counts time, runs the countdown
    /// and checks the finish line only while it is None.
    /// </summary>
    public enum GameOverTypes
    {
        None,
        Finished,
        Quit
    }
    
    
    //--- Member variables ----------------------------------

    protected bool firstFrame = true;
    /// <summary>
    /// firstFrame and secondFrame stagger interface start-up. After a level start, Update clears
    /// firstFrame on one frame and sends StartInterface on the next.
    /// </summary>
    protected bool secondFrame = true;
    /// <summary>
    /// -1 marks a race clock that has not started; Update treats any value above zero as a running
    /// race.
    /// </summary>
    protected float startGameplayTime = -1.0f;
    /// <summary>
    /// -1 means no end sequence. Update sets it to 0 when an end state is entered, and it counts up
    /// to ENDING_TIME.
    /// </summary>
    protected float levelEndTimer = -1.0f;
    protected float startCountDownTime = -1.0f;
    /// <summary>
    /// Master-clock time at which the current restore began, or -1 when none is pending.
    /// </summary>
    protected float restoringPlayerTime = -1.0f;
    /// <summary>
    /// Length of the fade-out window before ENDING_TIME; Update sets it when the race ends.
    /// </summary>
    protected float fadeOutTime = GOOD_END_FADE_OUT_TIME;

    /// <summary>
    /// levelMax and levelNames are excluded from serialization, so the values written here are the
    /// ones used and cannot be replaced in the Inspector.
    /// </summary>
    [System.NonSerialized]
    public int levelMax = 8;
    [System.NonSerialized]
    public string[] levelNames = new string[8] { 
            "level_1",
            "level_2",
            "level_3",
            "level_4",
            "level_5",
            "level_6",
            "level_7",
            "level_8" };
    
    protected GameCamera gameCamera;
    protected RR_Interface interfaces;
    protected AssetBundle assetBundle;
    protected GameObject playerRef;
    protected VehicleTrackData playerTrackData;
    protected VehicleRaceData playerVehicleRaceData;
    protected VehiclePhysics vehiclePhysics;

    protected GameStates gameState;
    protected float gameplayTime;
    protected GameOverTypes gameOverType;

    /// <summary>
    /// Current race points; AddScore and AddToScore push each change to the interface.
    /// </summary>
    protected int score;
    protected int levelId;
    /// <summary>
    /// Track positions of the start and end markers, read in OnLevelStarted_Managers. trackLenght
    /// is their difference and is the divisor in GetPlayerTrackPerc.
    /// </summary>
    protected float startTrackPos;
    protected float endTrackPos;
    protected float trackLenght;
	
	protected RR_SoundsManager soundsManager;

    protected float lastCollisionScoreTime = -1.0f;


    /// <summary>
    /// Makes sure the end-of-race flyer and jingle are produced only once per end sequence.
    /// </summary>
    protected bool levelEndFeedbackShowed = false;
    protected bool isInInitialSequence = false;
    /// <summary>
    /// True while the tutorial popup opened by the countdown is up;
    /// initialSequenceIsShowingTutorialTime stamps when it opened.
    /// </summary>
    protected bool initialSequenceIsShowingTutorial = false;
    protected float initialSequenceIsShowingTutorialTime = 0f;
    protected bool restoringPlayerFadeInDone = false;
	
    /// <summary>
    /// Countdown steps already shown; InitialSequenceUpdate moves through them strictly in order.
    /// </summary>
    protected bool threeShowed = false;
	protected bool twoShowed = false;
	protected bool oneShowed = false;
	protected bool goShowed = false;

    /// <summary>
    /// Set at the end of Start once loading is over, whether or not a bundle was used or loaded
    /// successfully.
    /// </summary>
    public bool assetsLoaded;
    /// <summary>
    /// Start messages that arrived before assetsLoaded; Update replays them.
    /// </summary>
    protected bool levelWaitToStart;
    protected bool garageWaitToStart;

    /// <summary>
    /// canProcede gates all of Update. canUpdate gates everything after the start-up interface
    /// check and is set once a level or garage begins.
    /// </summary>
    public bool canProcede;
    public bool canUpdate;



    /// <summary>
    /// I set here a default value to assure that we r working with sd:
    /// OpponentTexturesRally
    /// OpponentTexturesTruck
    /// OpponentTexturesBuggy
    /// OpponentTexturesQuad
    /// 
    /// player_rally
    /// player_truck
    /// player_buggy
    /// player_quad
    /// </summary>
    public bool useAssetBundle = false;

    public GameObject OpponentTexturesRallyPrefab;
    public GameObject OpponentTexturesTruckPrefab;
    public GameObject OpponentTexturesBuggyPrefab;
    public GameObject OpponentTexturesQuadPrefab;

    public GameObject RallyPrefab;
    public GameObject TruckPrefab;
    public GameObject BuggyPrefab;
    public GameObject QuadPrefab;

    /// <summary>
    /// Created in Awake, whose construction also loads saved progress.
    /// </summary>
    public PlayerPersistentData persistentData;

    public GameObject explosiveBushPrefab;
    public GameObject explosiveTree1Prefab;
    public GameObject explosiveTree2Prefab;

    /// <summary>
    /// Game manager state
    /// </summary>
    public GameStates GameState
    {
        get { return gameState; }
    }

    /// <summary>
    /// The actual seconds of gameplay since the gameplay was started
    /// </summary>
    public float GameplayTime
    {
        get { return gameplayTime; }
    }

    /// <summary>
    /// Reason of game over
    /// </summary>
    public GameOverTypes GameOverType
    {
        get { return gameOverType; }
        set { gameOverType = value; }
    }

    /// <summary>
    /// Position in track of starting point of race
    /// </summary>
    public float StartTrackPos
    {
        get { return startTrackPos; }
    }

    /// <summary>
    /// Position in track of ending point of race
    /// </summary>
    public float EndTrackPos
    {
        get { return endTrackPos; }
    }

    public float TrackLenght
    {
        get { return trackLenght; }
    }

    /// <summary>
    /// Maps a numeric id onto four vehicle names by id % 4, so 0, 4 and 8 give rally and 6 gives
    /// buggy. In C# a negative id gives a negative remainder that matches no case, leaving the
    /// default "rally".
    /// </summary>
    public string GetVehicleStringId(int id)
    {        
        string vehicleStr = "rally";

        switch (id % 4)
        {
            case 0:
                vehicleStr = "rally";
                break;
            case 1:
                vehicleStr = "truck";
                break;
            case 2:
                vehicleStr = "buggy";
                break;
            case 3:
                vehicleStr = "quad";
                break;
        }

        return vehicleStr;
    }

    /// <summary>
    /// Returns a fixed strength for each of the four short names; any other string, including a
    /// full name such as "player_truck", gives 0.
    /// </summary>
    public float GetVehicleStrength(string id)
    {
        float returnedValue = 0;

        switch (id)
        {
            case "rally":
                returnedValue = 0.5f;
                break;
            case "truck":
                returnedValue = 1.0f;
                break;
            case "buggy":
                returnedValue = 0.4f;
                break;
            case "quad":
                returnedValue = 0.25f;
                break;
        }

        return returnedValue;
    }

    /// <summary>
    /// Inverse of GetVehicleStringId for the four short names; an unknown string returns 0, the
    /// same value as rally.
    /// </summary>
    public int GetVehicleIdFromString(string id)
    {
        int vehicleId = 0;

        switch (id)
        {
            case "rally":
                vehicleId = 0;
                break;
            case "truck":
                vehicleId = 1;
                break;
            case "buggy":
                vehicleId = 2;
                break;
            case "quad":
                vehicleId = 3;
                break;
        }

        return vehicleId;
    }

    /// <summary>
    /// Classifies a name by substring in the order quad, truck, buggy, so a name containing both
    /// "quad" and "truck" counts as quad, and no match gives rally. A null name throws from
    /// Contains.
    /// </summary>
    public string GetVehicleStringIdFromName(string name)
    {
        string newId = "rally";

        if (name.Contains("quad"))
        {
            newId = "quad";
        }
        else if (name.Contains("truck"))
        {
            newId = "truck";
        }
        else if (name.Contains("buggy"))
        {
            newId = "buggy";
        } 

        return newId;
    }

    /// <summary>
    /// Actual level id
    /// </summary>
    public int LevelId
    {
        get { return levelId; }
        set { levelId = value; }
    }

    /// <summary>
    /// Number of points of the main player
    /// </summary>
    public int Score
    {
        get { return score; }
        set { score = value; }
    }

    /// <summary>
    /// The absolute time in seconds gameplay was started
    /// </summary>
    public float StartGameplayTime
    {
        get { return startGameplayTime; }
    }

    /// <summary>
    /// Adds points, shows a "+N" points flyer and refreshes the score display; AddToScore below
    /// does the same without the flyer. The interface is reached through SendMessage by method
    /// name, so a renamed receiver shows up only at run time.
    /// </summary>
    public void AddScore(int scoreToAdd)
    {
        score += scoreToAdd;
        interfaces.SendMessage("CreateFlyier", new RR_Interface.FlyiersOptions(RR_Interface.FlyiersOptions.FlyierType.Points, "+" + scoreToAdd.ToString(), -40, 0));
        interfaces.SendMessage("UpdateScore", score);
    }

    public void AddToScore(int scoreToAdd)
    {
        score += scoreToAdd;
        interfaces.SendMessage("UpdateScore", score);
    }

    /// <summary>
    /// Marks the race as abandoned and clears gameplayTime; unlike OnReset, it leaves the camera,
    /// timers and end sequence as they are.
    /// </summary>
    void OnQuit()
    {        
        gameOverType = GameOverTypes.Quit;
        gameState = GameStates.WaitStart;
        gameplayTime = 0.0f;
    }

    /// <summary>
    /// Returns to the pre-race state. It stops music, sets the camera state to 0, sets every
    /// sentinel timer back to -1 and clears the end and restore flags, so the next start finds no
    /// stale end sequence or pending restore.
    /// </summary>
    void OnReset()
    {
        gameState = GameStates.WaitStart;
        gameOverType = GameOverTypes.None;
        SoundsManager.Instance.SendMessage("StopMusicSource");
        gameCamera.State = 0;
        startGameplayTime = -1.0f;
        gameplayTime = 0.0f;
        levelEndTimer = -1.0f;
        levelEndFeedbackShowed = false;
        restoringPlayerTime = -1.0f;
        restoringPlayerFadeInDone = false;
    }
    /// <summary>
    /// When a level root exists, initializes it and enables Update. If assets are ready, it
    /// broadcasts OnGarageStarted and starts the interface at once; otherwise it sets
    /// garageWaitToStart, and Update replays the broadcast later only when useAssetBundle is true.
    /// Without a LevelRoot instance nothing happens, including the sound manager lookup.
    /// </summary>
    void OnGarageStarted_Managers()
    {
        if (LevelRoot.Instance != null)
        {
            LevelRoot.Instance.Initialize();
            canUpdate = true;

            if (assetsLoaded == true)
            {
                LevelRoot.Instance.gameObject.BroadcastMessage("OnGarageStarted");
                interfaces.SendMessage("StartInterface");
                interfaces.ShowInterface();
            }
            else
            {
                garageWaitToStart = true;
            }

            soundsManager = GameObject.FindGameObjectWithTag("GameSoundManager").GetComponent<RR_SoundsManager>();
        }
    }

    /// <summary>
    /// Spawns the prefab at the placeholder's position, rotation and local scale, removes the
    /// clone's MeshRenderer, then inserts the clone between the placeholder and its old parent.
    /// DestroyImmediate removes the renderer within this call rather than at frame end. Setting
    /// transform.parent keeps world pose, so the placeholder stays put while now moving with the
    /// clone.
    /// </summary>
    private void InstantiateExplosiveObject(GameObject explosivePrefab, GameObject explosiveSrc)
    {
        GameObject explosiveObject = Instantiate(explosivePrefab, explosiveSrc.transform.position, explosiveSrc.transform.rotation) as GameObject;
        explosiveObject.transform.localScale = explosiveSrc.transform.localScale;
        DestroyImmediate(explosiveObject.GetComponent<MeshRenderer>());

        explosiveObject.transform.parent = explosiveSrc.transform.parent;
        explosiveSrc.transform.parent = explosiveObject.transform;
    }

    /// <summary>
    /// Applies that replacement for three placeholder tags, each with its matching prefab.
    /// FindGameObjectsWithTag returns only active objects, and a tag with none gives an empty
    /// array.
    /// </summary>
    private void InstantiateExplosiveObjects()
    {
        GameObject[] placeHolders = GameObject.FindGameObjectsWithTag("ExplosiveBushPlaceHolder");
        for (int i = 0; i < placeHolders.Length; ++i)
        {
            InstantiateExplosiveObject(explosiveBushPrefab, placeHolders[i]);
        }

        placeHolders = GameObject.FindGameObjectsWithTag("ExplosiveTree1PlaceHolder");
        for (int i = 0; i < placeHolders.Length; ++i)
        {
            InstantiateExplosiveObject(explosiveTree1Prefab, placeHolders[i]);
        }

        placeHolders = GameObject.FindGameObjectsWithTag("ExplosiveTree2PlaceHolder");
        for (int i = 0; i < placeHolders.Length; ++i)
        {
            InstantiateExplosiveObject(explosiveTree2Prefab, placeHolders[i]);
        }
    }

    /// <summary>
    /// Prepares a race. It resets state and timers, spawns explosive objects, initializes the level
    /// root, then caches the player chassis and its track and physics components. The start and end
    /// marker components get OnPostInit before their TrackPosition is read and are destroyed
    /// afterwards, keeping only the two numbers. With markers at 120 and 2120 the length is 2000.
    /// </summary>
    void OnLevelStarted_Managers(RR_Interface.StartLevelMessage message)
    {
        gameState = GameStates.WaitStart;
        gameOverType = GameOverTypes.None;
        isInInitialSequence = false;
        startGameplayTime = -1.0f;
        levelEndTimer = -1.0f;
        
        canUpdate = true;

		if (LevelRoot.Instance!=null)
		{
            InstantiateExplosiveObjects();
            
			LevelRoot.Instance.Initialize();

			// The player's child must be named veh_chassis_rb; otherwise Find returns null and the
			// next access throws.
			playerRef = GameObject.FindGameObjectWithTag("Player").transform.Find("veh_chassis_rb").gameObject;
			playerTrackData = playerRef.GetComponent<VehicleTrackData>();
			vehiclePhysics = playerRef.GetComponent<VehiclePhysics>();
			
			soundsManager = GameObject.FindGameObjectWithTag("GameSoundManager").GetComponent<RR_SoundsManager>();

			VehicleTrackData startTracktData = GameObject.Find("_startTrack").GetComponent<VehicleTrackData>();
			startTracktData.SendMessage("OnPostInit");
			startTrackPos = startTracktData.TrackPosition;  
            // Destroy removes only the VehicleTrackData component, not the marker object, and
            // takes effect at the end of the frame.
            GameObject.Destroy(startTracktData);
            VehicleTrackData endTrackData =  GameObject.Find("_endTrack").GetComponent<VehicleTrackData>();
			endTrackData.SendMessage("OnPostInit");
			endTrackPos =  endTrackData.TrackPosition;
            trackLenght = endTrackPos - startTrackPos;
            GameObject.Destroy(endTrackData);
			
			// Setting firstFrame makes Update start the interface two frames later.
			if (assetsLoaded == true)
            {
                LevelRoot.Instance.gameObject.BroadcastMessage("OnLevelStarted");
                firstFrame = true;
            }             
            else
            {
				levelWaitToStart = true; 
            }
		}
    }

    void OnLevelStarted()
    {
    }

    /// <summary>
    /// Stamps the race start on the master clock, tells listeners the race and lap 1 have begun and
    /// switches to Race. From then on, Update accumulates gameplayTime instead of running the
    /// countdown.
    /// </summary>
    void StartGameplay()
    {
        startGameplayTime = TimeManager.Instance.MasterSource.TotalTime;
        LevelRoot.Instance.BroadcastMessage("OnStartRace", SendMessageOptions.DontRequireReceiver);
        LevelRoot.Instance.BroadcastMessage("OnNextLap", 1, SendMessageOptions.DontRequireReceiver);
        gameState = GameStates.Race;
    }

    /// <summary>
    /// Clears the session clock and restore state and broadcasts OnInitRace; since that broadcast
    /// requires a receiver, a level without one logs an error.
    /// </summary>
    void InitializeSession()
    {
        gameplayTime = 0.0f;
        lastCollisionScoreTime = -1.0f;

        restoringPlayerTime = -1.0f;
        restoringPlayerFadeInDone = false;

        LevelRoot.Instance.BroadcastMessage("OnInitRace");
    }

    /// <summary>
    /// Fetches the camera singleton before writing its state; OnReset writes gameCamera.State and
    /// depends on this assignment having run.
    /// </summary>
    void NewSession()
    {
        InitializeSession();
        gameCamera = GameCamera.Instance;
        gameCamera.State = 0;
		
        gameState = GameStates.Show;
    }

    //=== Messages ===============================================
    //--- Awake ---------------------------------------------------

    void Awake()
    {		
        // The persistent-data constructor loads saved progress, so it is readable from the first
        // frame.
        persistentData = new PlayerPersistentData(this);
        interfaces = GameObject.FindGameObjectWithTag("Interface").GetComponent<RR_Interface>();

        // Loading flags start clear; Start sets assetsLoaded, and the start handlers set the wait
        // flags.
        assetsLoaded = false;
        levelWaitToStart = false;
        garageWaitToStart = false;
    }


    //--- Use this for initialization -----------------------------

    IEnumerator Start()
    {
        // When the platform check returns true, Update stays blocked until canProcede is set to
        // true from outside this method; otherwise the game proceeds at once.
        if (NorronorAPIManager.IsOnNorronor())
        {
            canProcede = false;
        }
        else
        {
            canProcede = true;
        }

        // The bundle is fetched through the download cache with a fixed version argument, and the
        // loop yields once per frame until the request finishes.
        if (useAssetBundle == true)
        {
            string url = CoreUtils.GetFullPath("game_assets/assets.unity3d");
            WWW www = WWW.LoadFromCacheOrDownload(url, 74);

            while (!www.isDone)
            {
                yield return new WaitForEndOfFrame();
            }

            // A failed download is only logged. assetsLoaded is still set below, and LoadAsset then
            // takes the scene's prefabs.
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log(www.error);
            }

            // assetBundle can be null after a failed download, and LoadAsset checks for that.
            assetBundle = www.assetBundle;

            yield return new WaitForEndOfFrame();
        }

        assetsLoaded = true;
    }

    /// <summary>
    /// Returns a new instance of the named asset at (0, -100, 0) with no rotation. Without a
    /// bundle, or if it failed to load, one of the eight Inspector prefabs is picked by exact name.
    /// An id outside those eight leaves prefab null, which Instantiate does not accept.
    /// </summary>
    public GameObject LoadAsset(string assetId)
    {        
        GameObject prefab = null;
        if (useAssetBundle == false || assetBundle == null)
        {
            switch (assetId)
            {
                case "OpponentTexturesRally": prefab = OpponentTexturesRallyPrefab; break;
                case "OpponentTexturesTruck": prefab = OpponentTexturesTruckPrefab; break;
                case "OpponentTexturesBuggy": prefab = OpponentTexturesBuggyPrefab; break;
                case "OpponentTexturesQuad": prefab = OpponentTexturesQuadPrefab; break;

                case "player_rally": prefab = RallyPrefab; break;
                case "player_truck": prefab = TruckPrefab; break;
                case "player_buggy": prefab = BuggyPrefab; break;
                case "player_quad": prefab = QuadPrefab; break;
            }
        }
        else
        {
            prefab = assetBundle.Load(assetId, typeof(GameObject)) as GameObject;            
        }

        return Instantiate(prefab, new Vector3(0, -100.0f, 0), Quaternion.identity) as GameObject;
    }

    /// <summary>
    /// Unload(false) frees the bundle's stored data but keeps objects already loaded from it alive.
    /// </summary>
    void OnApplicationQuit()
    {
        if (assetBundle != null) 
        {
            assetBundle.Unload(false);
        }
    }
    
    //--- Update --------------------------------------------------

    void Update()
    {
        // Nothing runs until canProcede is true, including the start-up interface.
        if (canProcede == false)
        {
            return;
        }

        // In the startup scene, the interface starts on the very first frame, before the canUpdate
        // gate.
        if (firstFrame == true && Application.loadedLevelName.Equals("startup"))
        {            
            GameObject.FindGameObjectWithTag("Interface").SendMessage("StartInterface");
            interfaces.ShowInterface();
            firstFrame = false;
        }

        if (!canUpdate)
        {
            return;
        }

        float now = TimeManager.Instance.MasterSource.TotalTime;

        // A deferred garage start is handled only when useAssetBundle is true; until assets are
        // loaded, every frame returns here and skips all race logic.
        if (garageWaitToStart == true && useAssetBundle == true)
        {
            if (assetsLoaded == true)
            {                
                garageWaitToStart = false;
                LevelRoot.Instance.gameObject.BroadcastMessage("OnGarageStarted");
                interfaces.ShowInterface();
            }

            return;
        }

        // A level that started while the bundle was loading starts once it is loaded.
        if (levelWaitToStart == true)
        {
            if (assetsLoaded == true)
            {
                levelWaitToStart = false;
                LevelRoot.Instance.gameObject.BroadcastMessage("OnLevelStarted");
                firstFrame = true;
            }

            return;
        }

        // After a level start, the interface is started one frame after firstFrame is cleared.
        if (firstFrame == true)
        {
            firstFrame = false;
            secondFrame = true;
        }
        else if (secondFrame == true)
        {
            GameObject.FindGameObjectWithTag("Interface").SendMessage("StartInterface");
            interfaces.ShowInterface();
            secondFrame = false;
        }
        
        if (gameState == GameStates.WaitStart)
        {
            return;
        }
        
        // Half a second after StartRestoringPlayer, fades back in over 0.4 s and tells the player
        // object to restore. restoringPlayerTime is compared with the master clock, so a restore
        // begun at 20.0 completes on the first frame at 20.5 or later.
        if (restoringPlayerTime > 0.0f && restoringPlayerFadeInDone == false)
        {
            if (now - restoringPlayerTime >= 0.5f)
            {
                restoringPlayerFadeInDone = true;
                interfaces.StartFadeIn(0.4f);
                restoringPlayerTime = -1;
                playerRef.BroadcastMessage("DoRestore");
            }
        }
        
        // While the race is unfinished, a started clock adds the master delta to gameplayTime.
        // Before that, the first frame starts the countdown and later frames advance it.
        if (gameOverType == GameOverTypes.None)
        {
            if (startGameplayTime > 0.0f)
            {
                gameplayTime += TimeManager.Instance.MasterSource.DeltaTime;
            }
            else
            {
                if (isInInitialSequence == false)
                {
                    InitialSequenceStart();
                }
                else
                {
                    InitialSequenceUpdate(now);
                }
            }
        }

        // Finishing is detected when track progress reaches 1.0, and only once, since gameOverType
        // then stops being None.
        if (gameOverType == GameOverTypes.None && PlayerPassedFinishLine())
        {
            gameOverType = GameOverTypes.Finished;
        }

        // Outside the end states, a finished race enters EndGood. The inner block runs only on the
        // frame an end state is first entered: it starts the end timer at 0, broadcasts OnLevelEnd
        // and stops the sounds.
        if (gameState != GameStates.EndBad && gameState != GameStates.EndGood)
        {
            if (gameOverType == GameOverTypes.Finished)
            {
                gameState = GameStates.EndGood;
                fadeOutTime = GOOD_END_FADE_OUT_TIME;
            }
            
            if (gameState == GameStates.EndBad || gameState == GameStates.EndGood)
            {
                levelEndTimer = 0.0f;
                levelEndFeedbackShowed = false;
				
                LevelRoot.Instance.gameObject.BroadcastMessage("OnLevelEnd");
				soundsManager.SendMessage("StopAllSources");
				soundsManager.SendMessage("StopAmbientSounds");
            }
        }

        // End sequence: each frame adds the master delta to levelEndTimer until the block sets it
        // back to -1.
        if (levelEndTimer != -1.0f) 
        {
            float previousTime = levelEndTimer;
            levelEndTimer += TimeManager.Instance.MasterSource.DeltaTime;

            // The result flyer is chosen on the first frame the timer is above 0. Position 1 gets
            // the fantastic text, other positions below 6 the great-job text and any other the
            // nice-try text, followed by the position jingle.
            if (levelEndFeedbackShowed == false && levelEndTimer > 0.0f)
            {
                if (gameOverType == GameOverTypes.Finished)
                {
                    int position = GameObject.FindGameObjectWithTag("Player").transform.Find("veh_chassis_rb").GetComponent<VehicleRaceData>().Position;

                    if (position == 1)
                    {
                        interfaces.SendMessage("CreateDynamicFlyer", new RR_Interface.FlyiersOptions(RR_Interface.FlyiersOptions.FlyierType.GoodEnd, "{ingame_fantastic}", (int) (Screen.width * 0.5f), -40));
                    }
                    else if (position < 6)
                    {
                        interfaces.SendMessage("CreateDynamicFlyer", new RR_Interface.FlyiersOptions(RR_Interface.FlyiersOptions.FlyierType.GoodEnd, "{ingame_greatjob}", (int)(Screen.width * 0.5f), -40));
                    }
                    else
                    {
                        interfaces.SendMessage("CreateDynamicFlyer", new RR_Interface.FlyiersOptions(RR_Interface.FlyiersOptions.FlyierType.GoodEnd, "{ingame_nicetry}", (int)(Screen.width * 0.5f), -40));
                    }

                    soundsManager.SendMessage("PlayPosJingle");
                }

                levelEndFeedbackShowed = true;
            }

            // On the frame the timer crosses ENDING_TIME minus fadeOutTime, 2.5 s with the current
            // constants, Update returns before the final check. Both checks compare the previous
            // and new values, so each fires on a single frame without needing an exact hit.
            if (previousTime <= ENDING_TIME - fadeOutTime &&
                levelEndTimer >= ENDING_TIME - fadeOutTime)
            {
                return;
            }
			
            // Once the timer passes ENDING_TIME, it is set back to -1, which ends this block, and
            // GoToOffgame is broadcast to the level root.
            if (previousTime <= ENDING_TIME && 
                levelEndTimer >= ENDING_TIME) 
            {
                levelEndTimer = -1.0f;
                LevelRoot.Instance.BroadcastMessage("GoToOffgame");
            }
        }
    }

    //--- Other functions -----------------------------------------

    private bool PlayerPassedFinishLine()
    {
        // Finished means progress of at least 1.0, that is, at or past the end marker.
        return GetPlayerTrackPerc() >= 1.0f;
    }

    /// <summary>
    /// Fraction of the track covered, (position - start) / length: with start 120 and length 2000,
    /// a position of 1120 gives 0.5. It is below 0 before the start marker and above 1 past the
    /// end, and a zero length makes the float division give infinity or NaN.
    /// </summary>
    public float GetPlayerTrackPerc()
    {
        float playerTrackPosition = playerTrackData.TrackPosition;
        return (playerTrackPosition - startTrackPos) / trackLenght;
    }

    /// <summary>
    /// Begins the countdown. It disables the player's AI, hides the in-game interface until the "3"
    /// step, opens the tutorial popup and stamps the countdown start on the master clock. Clearing
    /// the four step flags lets a repeated countdown replay every step.
    /// </summary>
    private void InitialSequenceStart()
    {
        isInInitialSequence = true;		

        playerRef.SendMessage("SetAIEnabled", false);
        
		interfaces.HideShowIngame(false);

        ShowTutorialPopupIfNeverSeen();

        startCountDownTime = TimeManager.Instance.MasterSource.TotalTime;
		
        threeShowed = false;
		twoShowed = false;
		oneShowed = false;
		goShowed = false;
    }

    /// <summary>
    /// Opens the tutorial popup and records when, so InitialSequenceUpdate can close it after 5
    /// seconds.
    /// </summary>
    private void ShowTutorialPopupIfNeverSeen()
    {
        interfaces.ShowPopup("tutorial");
        initialSequenceIsShowingTutorial = true;
        initialSequenceIsShowingTutorialTime = TimeManager.Instance.MasterSource.TotalTime;
    }

    /// <summary>
    /// Called each frame by Update before the race clock starts. Steps fire at 7.0 s for "3", 8.35
    /// s for "2", 9.7 s for "1" and 11.0 s for go, which calls StartGameplay. The else-if chain
    /// lets at most one step fire per frame, so after a long frame later steps follow one frame
    /// apart instead of being skipped.
    /// </summary>
    void InitialSequenceUpdate(float now)
    {
        if (isInInitialSequence == false)
        {
            return;
        }

        // The tutorial closes 5 s after it opened, two seconds before the first countdown step.
        if (initialSequenceIsShowingTutorial == true)
        {
            if (now - initialSequenceIsShowingTutorialTime > 5.0f)
            {
                HideTutorialPopupIfVisible();
            }
        }

        if (startCountDownTime > 0.0f)
        {
            if (threeShowed == false)
            {
                if (now - startCountDownTime >= 7.0f)
                {
                    interfaces.SendMessage("CreateDynamicFlyer", new RR_Interface.FlyiersOptions(RR_Interface.FlyiersOptions.FlyierType.ReadyGo, "{ingame3}", (int) (Screen.width * 0.5f), -80));
					soundsManager.SendMessage("PlayGeneralGameSound", RR_SoundsManager.GeneralGameSounds.Ready);
                    threeShowed = true;
                    // OnReady goes out with the "3" step, and the in-game interface is shown again
                    // here.
                    LevelRoot.Instance.BroadcastMessage("OnReady");
					interfaces.HideShowIngame(true);
                }
            }
            else if (twoShowed == false)
            {
                if (now - startCountDownTime >= 8.35f)
                {
                    interfaces.SendMessage("CreateDynamicFlyer", new RR_Interface.FlyiersOptions(RR_Interface.FlyiersOptions.FlyierType.ReadyGo, "{ingame2}", (int) (Screen.width * 0.5f), -80));
					soundsManager.SendMessage("PlayGeneralGameSound", RR_SoundsManager.GeneralGameSounds.Ready);
                    twoShowed = true;
                }
            }
            else if (oneShowed == false)
            {
                if (now - startCountDownTime >= 9.7f)
                {
                    interfaces.SendMessage("CreateDynamicFlyer", new RR_Interface.FlyiersOptions(RR_Interface.FlyiersOptions.FlyierType.ReadyGo, "{ingame1}", (int) (Screen.width * 0.5f), -80));
					soundsManager.SendMessage("PlayGeneralGameSound", RR_SoundsManager.GeneralGameSounds.Ready);
                    oneShowed = true;
                }
            }
            else if (goShowed == false)
            {
                if (now - startCountDownTime >= 11.0f)
                {
                    interfaces.SendMessage("CreateDynamicFlyer", new RR_Interface.FlyiersOptions(RR_Interface.FlyiersOptions.FlyierType.ReadyGo, "{ingame_go}", (int) (Screen.width * 0.5f), -80));
					soundsManager.SendMessage("PlayGeneralGameSound", RR_SoundsManager.GeneralGameSounds.Go);
                    goShowed = true;
                    StartGameplay();
                }
            }
        }
    }

    /// <summary>
    /// Fades out over 0.4 s and records the start time; while a restore is pending,
    /// restoringPlayerTime is not below zero, so further calls are ignored. Update finishes the
    /// restore 0.5 s later.
    /// </summary>
    public void StartRestoringPlayer(float time)
    {
        if (restoringPlayerTime < 0f)
        {
            interfaces.StartFadeOut(0.4f);
            restoringPlayerTime = time;
            restoringPlayerFadeInDone = false;
        }
    }

    /// <summary>
    /// Bonus pickups are worth twice as much in special championship mode: 300 instead of 150
    /// points.
    /// </summary>
    void OnBonusScore()
    {
        if (persistentData.SpecialChampionshipMode)
        {
            AddScore(300);
        }
        else
        {
            AddScore(150);
        }
    }

    /// <summary>
    /// Shows only a turbo flyer; the score does not change.
    /// </summary>
    void OnBonusTurbo()
    {
        interfaces.SendMessage("CreateDynamicFlyer", new RR_Interface.FlyiersOptions(RR_Interface.FlyiersOptions.FlyierType.ReadyGo, "{flyer_turbo_bonus}", (int)(Screen.width * 0.5f), -80));
    }

    /// <summary>
    /// Special bonus: 600 points in special championship mode, 300 otherwise.
    /// </summary>
    void OnBonusSpecial(int index)
    {
        if (persistentData.SpecialChampionshipMode)
        {
            AddScore(600);
        }
        else
        {
            AddScore(300);
        }
    }

    /// <summary>
    /// Leaves the countdown state, keeps the player's AI disabled as InitialSequenceStart does, and
    /// closes the tutorial if it is up.
    /// </summary>
    void InitialSequenceEnd()
    {
        isInInitialSequence = false;
        playerRef.SendMessage("SetAIEnabled", false);
        HideTutorialPopupIfVisible();
    }

    /// <summary>
    /// Only a visible popup is removed and sets TutorialShown, which reaches PlayerPrefs only
    /// through a later Save. The flag is cleared in every case, so a second call does nothing.
    /// </summary>
    private void HideTutorialPopupIfVisible()
    {
        if (initialSequenceIsShowingTutorial == true)
        {
            interfaces.RemovePopup();
            persistentData.TutorialShown = true;
        }
        initialSequenceIsShowingTutorial = false;
    }
}
