/*
 * Plays whole races through the interface to check the race flow: loading and the countdown, the
 * HUD, positions, the finish, the reward and final pages, pause, the lost-race page, and how a
 * road point projects back onto the track. Games start from Game.RaceToGo, which holds the
 * throttle unless told not to, or from Game.Start with a level picked through the GUI.
 * RaceToReward drives a race through to the reward page. Results are read from RacingManager, the
 * game manager and interface, PlayerPrefs and the Show() text of the UI.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests
{
    static VehicleRaceData Player
    {
        // The player's race data hangs under the object tagged Player.
        get { return GameObject.FindGameObjectWithTag("Player").GetComponentInChildren<VehicleRaceData>(); }
    }

    static void RaceToReward(string level = "Level 1")
    {
        Game.RaceToGo(level);
        // With throttle held, a race reaches the reward page within 600 frames. The extra 30
        // frames let the page settle before tests read it.
        Game.RunUntil(() => Game.Interface.State == RR_Interface.RewardPage, 600, "the reward page");
        Game.Run("release UpArrow", "frames 30");
    }

    [Fact]
    public void LoadingPageLoadsTheLevelPutsNineCarsOnTheGridAndCountsDownToGo()
    {
        Game.Start();
        // Asset bundles on, and their download not over: the level waits for it.
        Game.Manager.useAssetBundle = true;
        Game.Manager.assetsLoaded = false;
        // With bundles on and the assets not yet loaded, choosing Level 1 leaves the interface on
        // the loading screen.
        Game.Run("frames 40", "gui Level 1", "frames 5");
        Assert.Equal(RR_Interface.ChooseRace, Game.Interface.State);
        Assert.Contains("tfModeTrackLoading \"Championship | Track 1/8 | Loading ", Game.Show());
        Game.Run("frames 200");
        Assert.NotEqual(RR_Interface.IngamePage, Game.Interface.State);

        // The download ends, failed (offline): the level starts with the scene's own cars.
        Game.Manager.assetsLoaded = true;
        Game.RunUntil(() => Game.Interface.State == RR_Interface.IngamePage, 200, "the HUD");
        Assert.Equal("level_1", Application.loadedLevelName);
        Assert.Equal(9, RacingManager.Instance.vehicles.Count);
        // The player is the last of the nine vehicles, index 8. This matches vehicle id 8 in the
        // championship ranking.
        Assert.Equal("Player", RacingManager.Instance.vehicles[8].transform.parent.tag);
        Assert.Equal(8, GameObject.FindGameObjectsWithTag("Opponent").Length);
        Assert.Contains("mcPopupTutorialIngame", Game.Show());

        // The tutorial popup is gone after 160 frames, and then the countdown flyers follow, each
        // within 60 frames.
        Game.Run("frames 160");
        Assert.DoesNotContain("mcPopupTutorialIngame", Game.Show());
        foreach (string count in new[] { "3", "2", "1" })
        {
            Game.RunUntil(() => Game.Show().Contains("tfText \"" + count + "\""), 60, "the flyer " + count);
            Assert.True(Game.Playing("ready"));
            // During the countdown the game stays in Show. It switches to Race only on Go.
            Assert.Equal(RR_GameManager.GameStates.Show, Game.Manager.GameState);
        }
        Game.RunUntil(() => Game.Show().Contains("tfText \"Go!\""), 60, "the flyer Go!");
        Assert.True(Game.Playing("go"));
        Assert.Equal(RR_GameManager.GameStates.Race, Game.Manager.GameState);
    }

    [Fact]
    public void HudShowsTimeScoreRaceNitroAndThePlayersPlaceWhileRacing()
    {
        Game.RaceToGo("Level 3");
        // Nitro is held for 45 frames before a score of 150 is added, so the +150 label and total
        // can be checked.
        Game.Run("press X", "frames 45");
        Game.Manager.AddScore(150);
        Game.Run("frames 1");

        string hud = Game.Show();
        Assert.Contains("tfTime \"" + DALTETEC.Core.StringUtils.MillisecondsToTime(Game.Manager.GameplayTime, true) + "\"", hud);
        Assert.True(Game.Manager.GameplayTime > 1.4f);
        Assert.Contains("tfRace \"3\"", hud);
        Assert.Contains("tfScore \"150\"", hud);
        Assert.Contains("tfLabel \"+150\"", hud);
        // Nitro has been used, so the nitro gauge is no longer at its full frame.
        Assert.DoesNotContain("mcNitroAnim [frame 100]", hud);
        // The place label can lag behind the position, so it gets up to 20 frames to match.
        Game.RunUntil(() => Game.Show().Contains("tfPlacement \"" + Player.Position + "\""), 20, "the player's place in the HUD");
        // The HUD shows one progress mark per car, nine in all.
        Assert.Equal(9, hud.Split('\n').Count(l => l.Contains("mcProgressCheckClass")));
    }

    [Fact]
    public void PositionsFollowTheProgressAlongTheTrackThenTheRaceTimes()
    {
        Game.RaceToGo();
        Game.Run("frames 60");

        var byPosition = RacingManager.Instance.vehicles.OrderBy(v => v.Position).ToList();
        // Positions are 1 to 9 with no gaps or repeats. Ordered by position, track progress must
        // be non-increasing.
        Assert.Equal(Enumerable.Range(1, 9), byPosition.Select(v => v.Position));
        var progress = byPosition.Select(v => v.GetComponent<VehicleTrackData>().TrackPosition).ToList();
        Assert.Equal(progress.OrderByDescending(p => p), progress);

        Game.RunUntil(() => Game.Interface.State == RR_Interface.RewardPage, 600, "the reward page");
        byPosition = RacingManager.Instance.vehicles.OrderBy(v => v.Position).ToList();
        Assert.All(byPosition, v => Assert.True(v.RaceEnded));
        var times = byPosition.Select(v => v.RaceTime).ToList();
        // Once every car has finished, positions follow race times in ascending order.
        Assert.Equal(times.OrderBy(t => t), times);
    }

    [Fact]
    public void FinishEndsEveryRaceNamesTheResultPlaysTheJingleAndOpensTheRewardPage()
    {
        Game.RaceToGo();
        Game.RunUntil(() => Game.Manager.GameState == RR_GameManager.GameStates.EndGood, 600, "the finish");
        Assert.True(Game.Manager.GetPlayerTrackPerc() >= 1f);

        Game.Run("frames 2");
        Assert.All(RacingManager.Instance.vehicles, v => Assert.True(v.RaceEnded));
        int place = Player.Position;
        // The message depends on place: 1st gives Fantastic, 2nd to 5th give Great job, 6th to 9th
        // give Nice try.
        Assert.Contains(place == 1 ? "tfText \"Fantastic!\"" : place < 6 ? "tfText \"Great job!\"" : "tfText \"Nice try!\"", Game.Show());
        Assert.True(Game.Playing("posJingle"));

        Game.Run("frames 80");
        // The reward page opens between 82 and 102 frames after the finish check.
        Assert.Equal(RR_Interface.IngamePage, Game.Interface.State);
        Game.Run("frames 20");
        Assert.Equal(RR_Interface.RewardPage, Game.Interface.State);
    }

    [Fact]
    public void APlayerWhoFinishesLastIsToldNiceTry()
    {
        Game.RaceToGo("Level 1", false);
        // The player starts 400 frames late, so all eight rivals finish first.
        Game.Run("frames 400", "press UpArrow");
        Game.RunUntil(() => Game.Manager.GameState == RR_GameManager.GameStates.EndGood, 900, "the finish");
        Game.Run("frames 2");
        Assert.Equal(9, Player.Position);
        Assert.Contains("tfText \"Nice try!\"", Game.Show());
    }

    [Fact]
    public void RewardPageScoresTheRaceRanksTheFieldAdvancesTheLevelAndSavesItWithTheChallenge()
    {
        RaceToReward();
        string page = Game.Show();
        Assert.Contains("tfTitlePanel \"Championship Track 1/8\"", page);
        int place = Player.Position;
        // The place has an ordinal suffix. 1st, 2nd and 3rd are special, and every other place
        // uses "th".
        Assert.Contains("tfPlacement \"" + place + (place == 1 ? "st" : place == 2 ? "nd" : place == 3 ? "rd" : "th") + "\"", page);
        // The placement score is 11000 - 1000 × place, so 1st earns 10000 and 9th earns 2000.
        Assert.Contains("tfPlacementScore \"" + (11000 - 1000 * place) + "\"", page);
        Assert.Contains("tfAverageSpeedScore", page);
        for (int line = 1; line <= 9; line++)
            Assert.Contains("mcRankLine" + line + " ", page);
        Assert.Contains("tfTitlePanel \"Championship ranking\"", page);
        Assert.Equal(1, Game.Manager.persistentData.Level);
        // After track 1 the next level, 1, is saved under "cl", and the race score under "ts".
        Assert.Equal(1, PlayerPrefs.GetInt("cl", 0));
        Assert.Equal(Game.Manager.Score, PlayerPrefs.GetInt("ts", 0));
        Assert.Contains("NEVER_COME_UNDER_TRAP Achievement COMPLETED!", Game.Log.ToString());
        // Reloading the prefs checks that the challenge flag was written to storage.
        PlayerPrefs.Reload();
        Assert.Equal(1, PlayerPrefs.GetInt("lev1_NEVER_COME_UNDER_TRAP", 0));

        // The first Continue shows the ranking panel with its Menu button. The second goes to the
        // loading screen for track 2 and loads level_2.
        Game.Run("click btRewardContinue", "frames 30");
        Assert.Contains("btMenu [up]", Game.Show());
        Game.Run("click btRewardContinue", "frames 5");
        Assert.Equal(RR_Interface.ChooseRace, Game.Interface.State);
        Assert.Contains("Track 2/8", Game.Show());
        Game.RunUntil(() => Application.loadedLevelName == "level_2", 300, "level_2");
    }

    [Theory]
    [InlineData("btGarage", "garage")]
    [InlineData("btMenu", "empty_scene")]
    public void RewardPageGarageAndMenuLeaveForTheirPages(string button, string scene)
    {
        int state = button == "btMenu" ? RR_Interface.StartPage : RR_Interface.Garage;
        RaceToReward();
        // Menu appears only on the ranking panel, so one Continue comes first. Garage is clicked
        // straight from the reward panel.
        if (button == "btMenu")
            Game.Run("click btRewardContinue", "frames 30");
        Game.Run("click " + button);
        Game.RunUntil(() => Game.Interface.State == state, 300, "the page");
        Assert.Equal(scene, Application.loadedLevelName);
    }

    [Fact]
    public void AfterTheEighthRaceTheFinalPageScoresTheChampionshipAndPlayAgainReturnsToTheStart()
    {
        RaceToReward("Level 8");
        Game.Run("click btRewardContinue", "frames 30", "click btRewardContinue", "frames 5");

        Assert.Equal(RR_Interface.FinalRewardPage, Game.Interface.State);
        string page = Game.Show();
        Assert.Contains("tfFeedback \"Championship completed!\"", page);
        // The player's championship place is the index of vehicle 8 in the score ranking, plus 1.
        int place = Game.Manager.persistentData.GetRankSortedByScore().FindIndex(r => r.vehicleId == 8) + 1;
        Assert.Contains("tfPlacementScore \"" + Game.Manager.persistentData.GetRankSortedByScore()[place - 1].score + "\"", page);
        // Only the top three places show a cup icon, framed by place.
        if (place < 4)
            Assert.Contains("mcRewCupIco [frame " + place + "]", page);
        Assert.Contains("tfTotalScore \"" + Game.Manager.Score + "\"", page);
        Assert.DoesNotContain("btPlayAgain", page);
        // Finishing the championship unlocks the special mode, resets the level to 0, and submits
        // the final score as the one saved highscore.
        Assert.True(Game.Manager.persistentData.SpecialChampionshipModeEnabled);
        Assert.Equal(0, Game.Manager.persistentData.Level);
        Assert.Equal(new[] { Game.Manager.Score }, Game.Manager.GetComponent<NorronorAPIManager>().savedHighscores);

        // Play Again appears after 62 frames, so the click waits for it.
        Game.Run("frames 62");
        Game.Run("click btPlayAgain");
        Game.RunUntil(() => Game.Interface.State == RR_Interface.StartPage, 300, "the start page");
    }

    [Fact]
    public void PauseStopsTheClockAndHidesThePauseButtonUntilPlayAndQuitThenYesReturnsToTheStart()
    {
        Game.RaceToGo();
        Game.Run("tap P", "frames 5");
        Assert.Contains("mcPopupIngame [paused]", Game.Show());
        Assert.DoesNotContain("btPause", Game.Show());
        float clock = TimeManager.Instance.MasterSource.TotalTime;
        float raceTime = Game.Manager.GameplayTime;
        Game.Run("frames 60");
        // While paused, neither the master clock nor the race time moves.
        Assert.Equal(clock, TimeManager.Instance.MasterSource.TotalTime);
        Assert.Equal(raceTime, Game.Manager.GameplayTime);

        Game.Run("click btHelpPopup", "frames 5");
        Assert.Contains("mcPopupIngame [help]", Game.Show());
        Assert.Contains("tfHelp2 \"Press X or J for nitro\"", Game.Show());
        Game.Run("click btPlayHelpIngamePopup", "frames 5");
        Assert.Contains("mcPopupIngame [paused]", Game.Show());
        Game.Run("click btPlayPopup", "frames 30");
        Assert.DoesNotContain("mcPopupIngame", Game.Show());
        Assert.Contains("btPause [up]", Game.Show());
        Assert.True(Game.Manager.GameplayTime > raceTime);

        // After resuming, pausing again and pressing No brings up the quit question, and Yes
        // returns to the start page.
        Game.Run("click btPause", "frames 5", "click btNo", "frames 5");
        Assert.Contains("mcPopupIngame [quit]", Game.Show());
        Game.Run("click btYes");
        Game.RunUntil(() => Game.Interface.State == RR_Interface.StartPage, 300, "the start page");
    }

    [Fact]
    public void LostRacePageOffersTryAgainAndMenuAfterTwoSecondsAndSpaceLoadsTheRaceAgain()
    {
        Game.RaceToGo();
        Game.Interface.GoToNegRewardCheat();
        Game.Run("frames 1");
        Assert.Equal(RR_Interface.NegRewardPage, Game.Interface.State);
        Assert.Contains("tfLevelLabel \"Race lost\"", Game.Show());
        // The page buttons stay hidden at first. After 62 frames they are shown and the reward
        // panel sound is playing.
        Assert.DoesNotContain("btTryAgain", Game.Show());

        Game.Run("frames 62");
        Assert.Contains(GameObject.FindGameObjectWithTag("GameManagers").GetComponents<AudioSource>(), s => s.clip != null && s.clip.name == "rewardPanel" && s.isPlaying);
        Assert.Contains("btTryAgain [up]", Game.Show());
        Assert.Contains("btMenu [up]", Game.Show());
        // Space acts as Try Again and opens loading for the same track, 1/8.
        Game.Run("tap Space", "frames 1");
        Assert.Equal(RR_Interface.ChooseRace, Game.Interface.State);
        Assert.Contains("Track 1/8", Game.Show());
    }

    [Fact]
    public void APointOfTheRoadProjectsBackToItsTrackPositionAndTrasversalOnTheStraightAndInTheBend()
    {
        Game.Start();
        Game.Run("frames 40", "gui Level 1");
        Game.RunUntil(() => Game.Interface.State == RR_Interface.IngamePage, 200, "the HUD");
        GameObject probe = new GameObject("probe");
        VehicleTrackData data = probe.AddComponent<VehicleTrackData>();

        // The positions cover the straight and the bend, each tested at both sides and the centre
        // of the road.
        foreach (float position in new[] { 20f, 200f, 335f, 365f, 395f, 440f })
        {
            foreach (float trasversal in new[] { -0.8f, 0f, 0.8f })
            {
                DALTETEC.Math.DALTETECVector3 point, tangent;
                // EvaluateAt turns a track position and trasversal into a world point. OnPostInit
                // on the probe then has VehicleTrackData project that point back.
                RacingManager.Instance.track.EvaluateAt(null, position, trasversal, 1, out point, out tangent);
                probe.transform.position = point;
                probe.SendMessage("OnPostInit");
                // The round trip must return the position to 0.1 and the trasversal to 0.01, and
                // must find a track token.
                Assert.Equal(position, data.TrackPosition, 1);
                Assert.Equal(trasversal, data.Trasversal, 2);
                Assert.NotNull(data.Token);
            }
        }
    }
}
