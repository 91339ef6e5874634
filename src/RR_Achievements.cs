/*
 * Tracks one optional achievement per level, loading each level's completed flag from PlayerPrefs
 * at start-up and writing the in-memory flags back only when SaveAchievements is called.
 * OnLevelStarted must run first: it looks up the managers and the player, and arms a check for
 * each achievement on the current level that is not yet done. Gameplay messages then update
 * counters or failure flags. OnLevelEnd records a time that Update uses, a little over one second
 * later, to give each pending achievement its final pass or fail. Results are broadcast from
 * LevelRoot as AchievementCompleted or AchievementFailed messages carrying the AchievementType.
 */
using UnityEngine;
using System.Collections.Generic;

public class RR_Achievements : MonoBehaviour {
    protected RR_GameManager gameManager;
    protected RR_SoundsManager soundsManager;

    protected bool started;
    protected GameObject playerRef;
    protected TurboBoost turboBoost;
    protected bool racing;
    /// <summary>
    /// Check flags are armed by OnLevelStarted only for achievements not already done, and are
    /// cleared once an achievement is decided, so later gameplay messages for it are ignored.
    /// </summary>
    protected bool collisionWithTurboCheck;    
    protected bool energyMinCheck;
    /// <summary>
    /// Failed flags record a mid-race failure, so the end-of-level pass in Update does not mark
    /// ENERGY_MIN or NEVER_COME_UNDER_TRAP as done.
    /// </summary>
    protected bool energyMinFailed;
    protected bool neverComeUnderTrapCheck;
    protected bool neverComeUnderTrapFailed;
    protected bool trapActivationCheck;
    /// <summary>
    /// Counters are zeroed by OnInitRace, not by OnLevelStarted, and are compared against
    /// AchievementInfo.value.
    /// </summary>
    protected int trapActivationCount;
    protected int collisionWithTurboCount;
    /// <summary>
    /// TotalTime at which the level ended; -1 means no end-of-level evaluation is pending, and
    /// Update resets it to -1 after evaluating so the results are broadcast once.
    /// </summary>
    protected float levelEndTime = -1;

    public enum AchievementType {
        TRAP_ACTIVATION = 1,
        NEVER_COME_UNDER_TRAP = 2,
        COLLISIONS_WITH_TURBO = 3,
        ENERGY_MIN = 4
    }

    /// <summary>
    /// Indexed by gameManager.LevelId, so entry 0 is level 1.
    /// </summary>
    protected List<Dictionary<AchievementType, AchievementInfo>> achievementsList;
    /// <summary>
    /// True when every achievement on the current level was already done at level start; it
    /// suppresses the end-of-level pass and makes HasCompletedLevelAchievements return false.
    /// </summary>
    protected bool achievementsAlreadyCompleted;

    /// <summary>
    /// Mutable per-level record: done is the completion flag shared by the race handlers and
    /// Update, and value is the target used by the matching handler, such as a count or an energy
    /// threshold.
    /// </summary>
    public class AchievementInfo {        
        public bool done;
        public float value;
        public AchievementInfo(bool _done, float _value = 0) {
            done = _done;
            value = _value;
        }
    }

    /// <summary>
    /// INIT:
    /// --TRAP_ACTIVATION (_activations) -> ACTIVACIONS DE TRAPS NECESSÀRIES
    /// --NEVER_COME_UNDER_TRAP () -> COMPLETAR SENSE QUE ET CAIGUIN CAP TRAP
    /// --COLLISIONS_WITH_TURBO (_collisions) -> COLISIONS AMB TURBO NECESSÀRIES
    /// --ENERGY_MIN (_energy) -> ENERGIA MÍNIMA A COMPLETAR
    /// </summary>
    private void Awake() {
        // Entries must be added in level order, because the list position is the level index and
        // SaveAchievements derives the lev1 to lev8 key prefixes from it as index + 1.
        achievementsList = new List<Dictionary<AchievementType, AchievementInfo>>();
        //LEVEL 1
        Dictionary<AchievementType, AchievementInfo> levelAchievements_1 = new Dictionary<AchievementType, AchievementInfo>();
        // A stored 1 means the achievement was finished in an earlier session; a missing key
        // defaults to 0, so the achievement starts as not done.
        levelAchievements_1.Add(AchievementType.NEVER_COME_UNDER_TRAP, new AchievementInfo(PlayerPrefs.GetInt("lev1_NEVER_COME_UNDER_TRAP", 0) == 1));
        achievementsList.Add(levelAchievements_1);

        //LEVEL 2
        Dictionary<AchievementType, AchievementInfo> levelAchievements_2 = new Dictionary<AchievementType, AchievementInfo>();
        // The second argument is the target: here the player must trigger 7 traps, counted by
        // OnTrapActivationByPlayer.
        levelAchievements_2.Add(AchievementType.TRAP_ACTIVATION, new AchievementInfo(PlayerPrefs.GetInt("lev2_TRAP_ACTIVATION", 0) == 1, 7));
        achievementsList.Add(levelAchievements_2);

        //LEVEL 3
        Dictionary<AchievementType, AchievementInfo> levelAchievements_3 = new Dictionary<AchievementType, AchievementInfo>();
        levelAchievements_3.Add(AchievementType.COLLISIONS_WITH_TURBO, new AchievementInfo(PlayerPrefs.GetInt("lev3_COLLISIONS_WITH_TURBO", 0) == 1, 5));
        achievementsList.Add(levelAchievements_3);

        //LEVEL 4
        Dictionary<AchievementType, AchievementInfo> levelAchievements_4 = new Dictionary<AchievementType, AchievementInfo>();
        // For ENERGY_MIN the value is a floor: PlayerDamageChanged fails the achievement as soon
        // as reported energy drops below 30.
        levelAchievements_4.Add(AchievementType.ENERGY_MIN, new AchievementInfo(PlayerPrefs.GetInt("lev4_ENERGY_MIN", 0) == 1, 30));
        achievementsList.Add(levelAchievements_4);
        
        //LEVEL 5
        Dictionary<AchievementType, AchievementInfo> levelAchievements_5 = new Dictionary<AchievementType, AchievementInfo>();
        levelAchievements_5.Add(AchievementType.NEVER_COME_UNDER_TRAP, new AchievementInfo(PlayerPrefs.GetInt("lev5_NEVER_COME_UNDER_TRAP", 0) == 1));
        achievementsList.Add(levelAchievements_5);

        //LEVEL 6
        Dictionary<AchievementType, AchievementInfo> levelAchievements_6 = new Dictionary<AchievementType, AchievementInfo>();
        levelAchievements_6.Add(AchievementType.TRAP_ACTIVATION, new AchievementInfo(PlayerPrefs.GetInt("lev6_TRAP_ACTIVATION", 0) == 1, 10));
        achievementsList.Add(levelAchievements_6);

        //LEVEL 7
        Dictionary<AchievementType, AchievementInfo> levelAchievements_7 = new Dictionary<AchievementType, AchievementInfo>();
        levelAchievements_7.Add(AchievementType.COLLISIONS_WITH_TURBO, new AchievementInfo(PlayerPrefs.GetInt("lev7_COLLISIONS_WITH_TURBO", 0) == 1, 10));
        achievementsList.Add(levelAchievements_7);

        //LEVEL 8
        Dictionary<AchievementType, AchievementInfo> levelAchievements_8 = new Dictionary<AchievementType, AchievementInfo>();
        levelAchievements_8.Add(AchievementType.ENERGY_MIN, new AchievementInfo(PlayerPrefs.GetInt("lev8_ENERGY_MIN", 0) == 1, 50));
        achievementsList.Add(levelAchievements_8);
    }

    private void Update() {
        // Nothing is evaluated before OnLevelStarted has set racing and the player reference, or
        // after GoToOffgame.
        if(!racing) return;
        if(playerRef == null) return;

        // Waits until more than one second of master time has passed since OnLevelEnd; for
        // example, a level that ended at 120.0 is evaluated on the first frame where TotalTime
        // exceeds 121.0.
        if(levelEndTime > 0 && TimeManager.Instance.MasterSource.TotalTime - levelEndTime > 1) {
            levelEndTime = -1;

            int levelId = gameManager.LevelId;
            Dictionary<AchievementType, AchievementInfo> levelAchievements = achievementsList[levelId];
            AchievementInfo _achievementInfo;
            //ENERGY_MIN CHECK
            if(levelAchievements.TryGetValue(AchievementType.ENERGY_MIN, out _achievementInfo) && !achievementsAlreadyCompleted) {                
                // ENERGY_MIN is only granted here, at the end: the race must have finished, and
                // PlayerDamageChanged must never have seen energy below the target.
                if(gameManager.GameOverType == RR_GameManager.GameOverTypes.Finished && !energyMinFailed) {
                    _achievementInfo.done = true;
                }
                if(_achievementInfo.done) {
                    LevelRoot.Instance.BroadcastMessage("AchievementCompleted", AchievementType.ENERGY_MIN, SendMessageOptions.DontRequireReceiver);
                    Debug.Log("ENERGY_MIN Achievement COMPLETED!");
                } else {
                    LevelRoot.Instance.BroadcastMessage("AchievementFailed", AchievementType.ENERGY_MIN, SendMessageOptions.DontRequireReceiver);
                    Debug.Log("ENERGY_MIN Achievement FAILED!");
                }
            }

            //COLLISIONS_WITH_TURBO CHECK
            if(levelAchievements.TryGetValue(AchievementType.COLLISIONS_WITH_TURBO, out _achievementInfo) && !achievementsAlreadyCompleted) {                
                // COLLISIONS_WITH_TURBO and TRAP_ACTIVATION are granted during the race by their
                // counters, so this pass only announces failure, revoking a done flag earned
                // mid-race when the race did not end as Finished.
                if(gameManager.GameOverType != RR_GameManager.GameOverTypes.Finished || !_achievementInfo.done) {
                    LevelRoot.Instance.BroadcastMessage("AchievementFailed", AchievementType.COLLISIONS_WITH_TURBO, SendMessageOptions.DontRequireReceiver);
                    Debug.Log("COLLISIONS_WITH_TURBO Achievement FAILED!");
                    _achievementInfo.done = false;
                }
            }

            //TRAP_ACTIVATION CHECK
            if(levelAchievements.TryGetValue(AchievementType.TRAP_ACTIVATION, out _achievementInfo) && !achievementsAlreadyCompleted) {                
                if(gameManager.GameOverType != RR_GameManager.GameOverTypes.Finished || !_achievementInfo.done) {
                    LevelRoot.Instance.BroadcastMessage("AchievementFailed", AchievementType.TRAP_ACTIVATION, SendMessageOptions.DontRequireReceiver);
                    Debug.Log("TRAP_ACTIVATION Achievement FAILED!");
                    _achievementInfo.done = false;
                }
            }

            //NEVER_COME_UNDER_TRAP CHECK
            if(levelAchievements.TryGetValue(AchievementType.NEVER_COME_UNDER_TRAP, out _achievementInfo) && !achievementsAlreadyCompleted) {                
                // Follows the ENERGY_MIN logic: a finished race with no trap damage recorded by
                // OnPlayerTrapDamage marks the achievement done.
                if(gameManager.GameOverType == RR_GameManager.GameOverTypes.Finished && !neverComeUnderTrapFailed) {
                    _achievementInfo.done = true;
                }
                if(_achievementInfo.done) {
                    LevelRoot.Instance.BroadcastMessage("AchievementCompleted", AchievementType.NEVER_COME_UNDER_TRAP, SendMessageOptions.DontRequireReceiver);
                    Debug.Log("NEVER_COME_UNDER_TRAP Achievement COMPLETED!");
                } else {
                    LevelRoot.Instance.BroadcastMessage("AchievementFailed", AchievementType.NEVER_COME_UNDER_TRAP, SendMessageOptions.DontRequireReceiver);
                    Debug.Log("NEVER_COME_UNDER_TRAP Achievement FAILED!");
                }
            }            
        }
    }

    public bool HasCompletedLevelAchievements() {
        // Returns false when nothing on the level was pending at start; otherwise it returns true
        // as soon as any of the four types is found done for the current level.
        if(achievementsAlreadyCompleted) return false;

        AchievementInfo _achievementInfo;
        int levelId = gameManager.LevelId;
        Dictionary<AchievementType, AchievementInfo> levelAchievements = achievementsList[levelId];
        if(levelAchievements.TryGetValue(AchievementType.NEVER_COME_UNDER_TRAP, out _achievementInfo)) {
            if(_achievementInfo.done)
                return true;
        }
        if(levelAchievements.TryGetValue(AchievementType.COLLISIONS_WITH_TURBO, out _achievementInfo)) {
            if(_achievementInfo.done)
                return true;
        }
        if(levelAchievements.TryGetValue(AchievementType.ENERGY_MIN, out _achievementInfo)) {
            if(_achievementInfo.done)
                return true;
        }
        if(levelAchievements.TryGetValue(AchievementType.TRAP_ACTIVATION, out _achievementInfo)) {
            if(_achievementInfo.done)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Looks up any level by zero-based index, so levelId must be in the range 0 to 7 or the list
    /// indexer throws; a type not defined for that level counts as not done.
    /// </summary>
    public bool IsAchievementDone(int levelId, AchievementType achievementType) {
        Dictionary<AchievementType, AchievementInfo> levelAchievements = achievementsList[levelId];
        AchievementInfo _achievementInfo;
        if(levelAchievements.TryGetValue(achievementType, out _achievementInfo))
            return _achievementInfo.done;
        else return false;
    }

    /// <summary>
    /// Returns the target stored for the type, or 0 when the level has no such achievement; for
    /// example, level index 0 with TRAP_ACTIVATION gives 0.
    /// </summary>
    public float GetAchievementTargetValue(int levelId, AchievementType achievementType) {
        Dictionary<AchievementType, AchievementInfo> levelAchievements = achievementsList[levelId];
        AchievementInfo _achievementInfo;
        if(levelAchievements.TryGetValue(achievementType, out _achievementInfo))
            return _achievementInfo.value;
        else return 0;
    }

    /// <summary>
    /// Returns the live dictionary, so callers that change its AchievementInfo objects change the
    /// state that Update and SaveAchievements use.
    /// </summary>
    public Dictionary<AchievementType, AchievementInfo> GetLevelAchievements(int levelId) {
        return achievementsList[levelId];
    }

    /// <summary>
    /// Writes every level's done flag as 1 or 0 under the same keys Awake reads; for example,
    /// COLLISIONS_WITH_TURBO at index 2 goes to lev3_COLLISIONS_WITH_TURBO.
    /// </summary>
    public void SaveAchievements() {
        AchievementInfo _achievementInfo;
        for(int levelId = 0; levelId < achievementsList.Count; levelId++) {
            Dictionary<AchievementType, AchievementInfo> levelAchievements = achievementsList[levelId];
            if(levelAchievements.TryGetValue(AchievementType.COLLISIONS_WITH_TURBO, out _achievementInfo)) {
                PlayerPrefs.SetInt("lev" + (levelId+1) + "_COLLISIONS_WITH_TURBO", _achievementInfo.done ? 1 : 0);
            }
            if(levelAchievements.TryGetValue(AchievementType.ENERGY_MIN, out _achievementInfo)) {
                PlayerPrefs.SetInt("lev" + (levelId + 1) + "_ENERGY_MIN", _achievementInfo.done ? 1 : 0);
            }
            if(levelAchievements.TryGetValue(AchievementType.NEVER_COME_UNDER_TRAP, out _achievementInfo)) {
                PlayerPrefs.SetInt("lev" + (levelId + 1) + "_NEVER_COME_UNDER_TRAP", _achievementInfo.done ? 1 : 0);
            }
            if(levelAchievements.TryGetValue(AchievementType.TRAP_ACTIVATION, out _achievementInfo)) {
                PlayerPrefs.SetInt("lev" + (levelId + 1) + "_TRAP_ACTIVATION", _achievementInfo.done ? 1 : 0);
            }
        }
    }

    // METHODS CALLED FROM GAME MANAGER
    void GoToOffgame() {
        racing = false;
    }

    /// <summary>
    /// Only records the time; the evaluation itself happens in Update once the delay has passed,
    /// provided racing is still true.
    /// </summary>
    void OnLevelEnd() {
        levelEndTime = TimeManager.Instance.MasterSource.TotalTime;
    }

    void OnLevelStarted() {
        // Manager and player references are fetched here rather than in Awake, so every handler
        // and Update relies on this method having run for the current level.
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
        soundsManager = GameObject.FindGameObjectWithTag("GameSoundManager").GetComponent<RR_SoundsManager>();
        started = true;
        playerRef = GameObject.FindGameObjectWithTag("Player").transform.Find("veh_chassis_rb").gameObject;
        turboBoost = playerRef.GetComponent<TurboBoost>();

        racing = true;
        levelEndTime = -1;
        // Starts as true and is cleared by any achievement on this level that is still not done,
        // which also arms that achievement's check.
        achievementsAlreadyCompleted = true;
        collisionWithTurboCheck = false;
        energyMinCheck = false;
        neverComeUnderTrapCheck = false;
        trapActivationCheck = false;
        int levelId = gameManager.LevelId;
        Dictionary<AchievementType, AchievementInfo> levelAchievements = achievementsList[levelId]; 
        AchievementInfo _achievementInfo;
        if(levelAchievements.TryGetValue(AchievementType.COLLISIONS_WITH_TURBO, out _achievementInfo) && !_achievementInfo.done) {
            collisionWithTurboCheck = true;
            achievementsAlreadyCompleted = false;
        }
        if(levelAchievements.TryGetValue(AchievementType.ENERGY_MIN, out _achievementInfo) && !_achievementInfo.done) {
            energyMinCheck = true;
            // Failed flags are reset only when the check is re-armed, so a failure from an earlier
            // race stays set while the achievement is already done.
            energyMinFailed = false;
            achievementsAlreadyCompleted = false;
        }
        if(levelAchievements.TryGetValue(AchievementType.NEVER_COME_UNDER_TRAP, out _achievementInfo) && !_achievementInfo.done) {
            neverComeUnderTrapCheck = true;
            neverComeUnderTrapFailed = false;
            achievementsAlreadyCompleted = false;
        }
        if(levelAchievements.TryGetValue(AchievementType.TRAP_ACTIVATION, out _achievementInfo) && !_achievementInfo.done) {
            trapActivationCheck = true;
            achievementsAlreadyCompleted = false;
        }
    }

    public void OnInitRace() {
        // Resets the per-race counters; OnLevelStarted does not touch them.
        trapActivationCount = 0;
        collisionWithTurboCount = 0;
    }

    void OnTrapActivationByPlayer() {
        if(!trapActivationCheck) return;
        trapActivationCount++;

        int levelId = gameManager.LevelId;
        Dictionary<AchievementType, AchievementInfo> levelAchievements = achievementsList[levelId];
        AchievementInfo _achievementInfo;
        // The int count is compared against the float target; on level 6 (index 5), the tenth
        // activation completes the achievement and disarms further counting.
        if(levelAchievements.TryGetValue(AchievementType.TRAP_ACTIVATION, out _achievementInfo) && trapActivationCount >= _achievementInfo.value) {
            _achievementInfo.done = true;
            trapActivationCheck = false;
            LevelRoot.Instance.BroadcastMessage("AchievementCompleted", AchievementType.TRAP_ACTIVATION, SendMessageOptions.DontRequireReceiver);
            Debug.Log("TRAP_ACTIVATION Achievement DONE!");
        }
    }

    void OnOpponentDie() {
        Debug.Log("I KILL SOMEONE***************** "+ turboBoost.TurboOn);        
        if(!collisionWithTurboCheck) return;
        // A kill only counts while the player's turbo is active at the moment the message arrives.
        if(!turboBoost.TurboOn) {
            Debug.Log("!turboBoost.TurboOn");
            return;
        }
        collisionWithTurboCount++;
        Debug.Log("collisionWithTurboCount "+collisionWithTurboCount);
        int levelId = gameManager.LevelId;
        Dictionary<AchievementType, AchievementInfo> levelAchievements = achievementsList[levelId];
        AchievementInfo _achievementInfo;
        // Completion is immediate when the count reaches the target, for example the fifth turbo
        // kill on level 3; Update still revokes it if the race does not end as Finished.
        if(levelAchievements.TryGetValue(AchievementType.COLLISIONS_WITH_TURBO, out _achievementInfo) && collisionWithTurboCount >= _achievementInfo.value) {
            _achievementInfo.done = true;
            collisionWithTurboCheck = false;
            LevelRoot.Instance.BroadcastMessage("AchievementCompleted", AchievementType.COLLISIONS_WITH_TURBO, SendMessageOptions.DontRequireReceiver);
            Debug.Log("COLLISIONS_WITH_TURBO Achievement DONE!");
        }
    }

    void PlayerDamageChanged(float energy) {
        if(!energyMinCheck) return;

        int levelId = gameManager.LevelId;
        Dictionary<AchievementType, AchievementInfo> levelAchievements = achievementsList[levelId];
        AchievementInfo _achievementInfo;
        if(levelAchievements.TryGetValue(AchievementType.ENERGY_MIN, out _achievementInfo)) {
            // Only a drop strictly below the target fails it; energy exactly equal to the target,
            // say 50 on level 8, still passes.
            if(energy < _achievementInfo.value) {
                energyMinCheck = false;
                energyMinFailed = true;
                LevelRoot.Instance.BroadcastMessage("AchievementFailed", AchievementType.ENERGY_MIN, SendMessageOptions.DontRequireReceiver);
                Debug.Log("ENERGY_MIN Achievement FAILED");
            }
        }
    }

    void OnPlayerTrapDamage() {
        if(!neverComeUnderTrapCheck) return;

        int levelId = gameManager.LevelId;
        Dictionary<AchievementType, AchievementInfo> levelAchievements = achievementsList[levelId];
        AchievementInfo _achievementInfo;
        if(levelAchievements.TryGetValue(AchievementType.NEVER_COME_UNDER_TRAP, out _achievementInfo) ) {
            // A single trap damage event fails the achievement, and the check is disarmed so later
            // hits send no further messages.
            _achievementInfo.done = false;
            neverComeUnderTrapCheck = false;
            neverComeUnderTrapFailed = true;
            LevelRoot.Instance.BroadcastMessage("AchievementFailed", AchievementType.NEVER_COME_UNDER_TRAP, SendMessageOptions.DontRequireReceiver);
            Debug.Log("NEVER_COME_UNDER_TRAP Achievement FAILED!");
        }
    }

}
