/*
 * Drives the whole game through a scripted harness to check the start page and what it leads to:
 * the launch lock, new and continued championships from saved preferences, the endurance unlock,
 * language and sound toggles, help, external links and level buttons. Each test starts a fresh
 * game with Game.Start, which can seed a language and preference keys, then advances frames and
 * simulates clicks with Game.Run and reads the display tree as text from Game.Show. The last three
 * tests check lower-level rules: state machine call order, ignored clicks, and how registered text
 * fields are retranslated.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using pumpkin.text;
using Xunit;

public class StartPageTests
{
    // The display trees of the next frames, one after the other.
    static string ShowFrames(int frames)
    {
        string shown = "";
        for (int i = 0; i < frames; i++)
        {
            // The frames run one at a time so that every intermediate tree is kept; a single
            // "frames 10" would leave only the last one, and brief texts such as the loading
            // percentage could be missed.
            Game.Run("frames 1");
            shown += Game.Show();
        }
        return shown;
    }

    [Fact]
    public void LaunchShowsTheStartPageWithTranslatedButtons()
    {
        Game.Start();
        Game.Run("frames 2");
        // Two frames in, input is still locked; by frame 42 it is enabled.
        Assert.False(Game.Interface.InputEnabled);

        Game.Run("frames 40");

        Assert.Equal(RR_Interface.StartPage, Game.Interface.State);
        Assert.Contains("btChampionship [up]", Game.Show());
        Assert.Contains("tfLabel \"Championship\"", Game.Show());
        // No saved level was seeded, so the continue button is absent.
        Assert.DoesNotContain("btContinueChampionship", Game.Show());
        // With the default language the flag toggle is not shown, unlike the Spanish start further
        // down.
        Assert.DoesNotContain("mcLangFlags", Game.Show());
        Assert.True(Game.Interface.InputEnabled);
    }

    [Fact]
    public void NewChampionshipAsksOverASavedRunThenResetsAndOpensTheGarage()
    {
        // A saved level of 3 and a score of 500 count as progress, so a new championship first
        // asks for confirmation.
        Game.Start("en", ("cl", 3), ("ts", 500));
        Game.Run("frames 40", "click btChampionship");
        Assert.Contains("tfPopup \"Are you sure? Your saved progress will be lost.\"", Game.Show());

        // Answering no only closes the popup; nothing is reset.
        Game.Run("click btNoNewGamePopup");
        Assert.DoesNotContain("mcPopupNewGame", Game.Show());

        Game.Run("click btChampionship", "click btYesNewGamePopup");
        string shown = ShowFrames(10);

        // The default of -1 separates a missing key from a reset to 0.
        Assert.Equal(0, PlayerPrefs.GetInt("cl", -1));
        Assert.Contains("tfLoading \"Loading garage\"", shown);
        Assert.Contains("tfLoadingPerc \"100%\"", shown);
        Assert.Equal("garage", Application.loadedLevelName);
        Assert.Equal(RR_Interface.Garage, Game.Interface.State);
        // After the garage scene loads, the managers object sits two levels under the level root.
        Assert.Equal(LevelRoot.Instance.transform, GameObject.FindGameObjectWithTag("GameManagers").transform.parent.parent);
    }

    [Fact]
    public void ContinueChampionshipKeepsTheSavedLevelAndScore()
    {
        Game.Start("en", ("cl", 3), ("ts", 500));
        Game.Run("frames 40", "click btContinueChampionship", "frames 12");

        Assert.Equal(RR_Interface.Garage, Game.Interface.State);
        // The level and score come straight from the seeded "cl" and "ts" keys.
        Assert.Equal(3, Game.Manager.persistentData.Level);
        Assert.Equal(500, Game.Manager.Score);
    }

    [Fact]
    public void EnduranceUnlocksOnceThenContinuesStraightToTheRaceLoadingWithTheTracksVehicle()
    {
        // Endurance keeps its own progress under the "_spec" keys, apart from the championship
        // keys.
        Game.Start("en", ("specialChampionshipModeEnabled", 1), ("cl_spec", 2), ("ts_spec", 300));
        // At frame 8 the button is still ghosted while the lock animation plays; after 30 more
        // frames it is up and the flag is stored, so the animation plays only once.
        Game.Run("frames 8");
        Assert.Contains("btEndurance [gh]", Game.Show());
        Assert.Contains("mcLock [start]", Game.Show());

        Game.Run("frames 30");
        Assert.Contains("btEndurance [up]", Game.Show());
        Assert.Equal(1, PlayerPrefs.GetInt("enduranceLockAnimationPlayed", 0));

        Game.Run("click btContinueEndurance", "frames 8");
        // In this case a stored "cl_spec" of 2 shows as Track 3/8 on the loading page and loads
        // level_3.
        Assert.Contains("tfModeTrackLoading \"Endurance | Track 3/8 | Loading", Game.Show());
        Assert.Contains("mcCar [frame 4]", Game.Show());
        Assert.Contains("tfCar \"Truck\"", Game.Show());
        Assert.Equal("level_3", Application.loadedLevelName);
        Assert.True(Game.Manager.persistentData.SpecialChampionshipMode);
        Assert.Equal(300, Game.Manager.Score);
    }

    [Fact]
    public void TheFlagSwitchesEveryTextBetweenTheSystemLanguageAndEnglish()
    {
        Game.Start("es");
        Game.Run("frames 40");
        Assert.Contains("tfLabel \"Campeonato\"", Game.Show());
        // The flag shows the language that a click switches to, not the current one.
        Assert.Contains("mcLangFlags [EN]", Game.Show());

        Game.Run("click mcLangFlags");
        Assert.Equal("en", Localizations.Instance.currentLanguage);
        Assert.Contains("tfLabel \"Championship\"", Game.Show());
        Assert.Contains("tfLabel \"More games\"", Game.Show());
        Assert.Contains("mcLangFlags [ES]", Game.Show());

        // A second click switches back to Spanish.
        Game.Run("click mcLangFlags");
        Assert.Contains("tfLabel \"Más juegos\"", Game.Show());
    }

    [Fact]
    public void TheSoundButtonsToggleSoundsAndTheMenuMusic()
    {
        Game.Start();
        Game.Run("frames 40");
        // The managers object carries several audio sources, so the menu music is picked out by
        // its clip name.
        AudioSource music = GameObject.FindGameObjectWithTag("GameManagers").GetComponents<AudioSource>()
            .First(s => s.clip != null && s.clip.name == "interfaceMusic");
        Assert.True(music.isPlaying);

        // One button turns off both sounds and music and is swapped for its "off" counterpart.
        Game.Run("click btSoundOn");
        Assert.False(SoundsManager.Instance.SoundsActive);
        Assert.False(SoundsManager.Instance.MusicActive);
        Assert.False(music.isPlaying);
        Assert.Contains("btSoundOff [up]", Game.Show());

        Game.Run("click btSoundOff");
        Assert.True(SoundsManager.Instance.SoundsActive);
        Assert.True(music.isPlaying);
        Assert.Contains("btSoundOn [up]", Game.Show());
    }

    [Fact]
    public void HelpOpensTheOverlayAndItsBackButtonClosesIt()
    {
        Game.Start();
        Game.Run("frames 40", "click btHelp", "frames 10");
        Assert.Contains("tfHelp1 \"Drive with the arrow keys\"", Game.Show());

        Game.Run("click btBack", "frames 10");
        Assert.DoesNotContain("mcHelpOffgame", Game.Show());
        Assert.Equal(RR_Interface.StartPage, Game.Interface.State);
    }

    [Fact]
    public void HighscoresGoToThePortalAndMoreGamesAndTheLogoOpenIt()
    {
        Game.Start();
        Game.Run("frames 40", "click btHighscore");
        // The high score button only makes a logged call; the page stays as it is.
        Assert.Contains("NorronorAPIManager: ShowHighscores", Game.Log.ToString());

        Game.Run("click btMoreGames", "click mcNorronor", "frames 3");
        string portal = "ExternalEval: window.open('http://www.norronor.com','_blank')";
        // Both the more-games button and the logo open the same window, so the line appears
        // exactly twice.
        Assert.Equal(2, Game.Log.ToString().Split('\n').Count(line => line.Contains(portal)));
        Assert.Equal(RR_Interface.StartPage, Game.Interface.State);
    }

    [Fact]
    public void TheLevelButtonsLoadThatLevelThroughItsLoadingPage()
    {
        Game.Start("en", ("specialChampionshipModeEnabled", 1), ("enduranceLockAnimationPlayed", 1));
        // The "gui" command presses a level button directly, without going through a championship.
        Game.Run("frames 40", "gui Level 5", "frames 3");

        Assert.Equal(RR_Interface.ChooseRace, Game.Interface.State);
        Assert.Contains("mcTrack5 [frame 2]", Game.Show());
        Assert.Contains("tfModeTrackLoading \"Championship | Track 5/8 | Loading", Game.Show());
        Assert.Equal("level_5", Application.loadedLevelName);
    }

    // Rules the jobs rest on.

    class OrderMachine : FiniteStateMachine
    {
        /// <summary>
        /// Records every callback in the order it runs.
        /// </summary>
        public List<string> calls = new List<string>();

        public void AddStates()
        {
            // Both states log their id, and their enter and exit callbacks also log the machine's
            // State at the moment they run.
            foreach (int id in new[] { 1, 2 })
                fsmObject.AddState(id, (s, t) => calls.Add("enter" + id + " in " + s.State),
                    (s, t) => calls.Add("exec" + id), (s, t) => calls.Add("exit" + id + " in " + s.State));
        }
    }

    [Fact]
    public void AStateChangeRunsTheOldExitThenTheNewEnterAndExecEveryFrame()
    {
        Game.Start();
        OrderMachine machine = new GameObject("machine").AddComponent<OrderMachine>();
        machine.AddStates();

        // Setting State runs the callbacks at once: exit1 still sees 1 and enter2 already sees 2;
        // exec runs only on frames, so state 1 never logs one.
        machine.State = 1;
        machine.State = 2;
        Game.Run("frames 2");

        Assert.Equal(new[] { "enter1 in 1", "exit1 in 1", "enter2 in 2", "exec2", "exec2" }, machine.calls);
    }

    [Fact]
    public void GhostedButtonsAndLockedInputIgnoreClicks()
    {
        Game.Start();
        // The click lands while input is still locked, so no popup opens and the page stays.
        Game.Run("frames 2", "click btChampionship", "frames 40");
        Assert.Equal(RR_Interface.StartPage, Game.Interface.State);
        Assert.Contains("btChampionship [up]", Game.Show());
        Assert.DoesNotContain("mcPopupNewGame", Game.Show());

        // A ghosted button ignores the click, so endurance mode stays off.
        Game.Run("click btEndurance", "frames 12");
        Assert.Equal(RR_Interface.StartPage, Game.Interface.State);
        Assert.False(Game.Manager.persistentData.SpecialChampionshipMode);
        Assert.Contains("btEndurance [gh]", Game.Show());
    }

    [Fact]
    public void ALanguageChangeRetranslatesKeptTextsButNotOverwrittenOnes()
    {
        Game.Start("es");
        Game.Run("frames 1");
        LocalizationUtils utils = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<LocalizationUtils>();
        TextField kept = new TextField();
        TextField overwritten = new TextField();
        // The "{loading}" token is translated, and the field stays registered with its template.
        utils.AddTranslationText(kept, "{loading} 5%");
        utils.AddTranslationText(overwritten, "{loading}");
        // Text overwritten after registration no longer matches the translation, so a language
        // change leaves it as it is.
        overwritten.text = "42";

        Localizations.Instance.changeLanguage("en");
        Assert.Equal("Loading 5%", kept.text);
        Assert.Equal("42", overwritten.text);

        // An unknown language code leaves the current language unchanged.
        Localizations.Instance.changeLanguage("xx");
        Assert.Equal("en", Localizations.Instance.currentLanguage);
    }
}
