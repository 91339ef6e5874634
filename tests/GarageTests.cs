/*
 * These xUnit tests cover the garage page. Each starts a fresh game with a new save, opens a
 * championship from the start page, then clicks buttons, taps arrows or drags the mouse through
 * Game.Run. Results are read from three places: the overlay text from Game.Show, the Garage
 * component on the game manager, and the garage camera's orbit and aim. Aim scores how squarely
 * the camera faces the numbered vehicle placeholder, and this shows which vehicle the camera has
 * swung to. Unlock progress is set per test by writing persistentData.Level, saving it where a
 * page reload must see it.
 */
using UnityEngine;
using Xunit;

public class GarageTests
{
    // New championship from the start page, then the garage loads.
    static void StartInGarage()
    {
        Game.Start();
        // Forty frames let the start page come up, and 60 frames after the click let the garage
        // load.
        Game.Run("frames 40", "click btChampionship", "frames 60");
    }

    static Garage Garage
    {
        get { return Game.Manager.GetComponent<Garage>(); }
    }

    static CameraOrbit Orbit
    {
        get { return GameCamera.Instance.GetComponent<CameraOrbit>(); }
    }

    // How straight the garage camera looks at the placeholder: 1 when dead on.
    static float Aim(int placeholder)
    {
        Transform camera = GameCamera.Instance.transform;
        Vector3 toTarget = GameObject.Find("vehiclePlaceholder" + placeholder).transform.position - camera.position;
        // This is the cosine of the angle between the camera's forward and the direction to the
        // placeholder, so 0.95 allows roughly 18 degrees.
        return Vector3.Dot(camera.forward, toTarget.normalized);
    }

    [Fact]
    public void OpeningTheGarageShowsTheChosenVehicleWithItsStatsAndAimsTheCameraAtIt()
    {
        StartInGarage();

        string page = Game.Show();
        Assert.Equal(RR_Interface.Garage, Game.Interface.State);
        Assert.Contains("tfCar \"Rally car\"", page);
        Assert.Contains("tfCarStatsName \"Top speed\"", page);
        Assert.Contains("mcStatsAnim [stats8]", page);
        Assert.Contains("btContinue [up]", page);
        Assert.Contains("btMenu [up]", page);
        Assert.Contains("btChooseRight [up]", page);
        Assert.Contains("btChooseLeft [up]", page);
        Assert.Equal((int)GameCamera.States.GarageCam, GameCamera.Instance.State);
        // Placeholder 0 holds vehicle 0, the rally car shown by default.
        Assert.True(Aim(0) > 0.95f);
    }

    [Fact]
    public void DraggingInTheDragAreaTurnsTheCameraWithinItsLimitsAndItEasesToAStop()
    {
        StartInGarage();
        float before = Orbit.Beta;

        Game.Run("mouse 400 300", "press Mouse0", "mouse 450 300", "mouse 500 300", "release Mouse0");
        float released = Orbit.Beta;
        Game.Run("frames 5");
        // step1 and step2 are the turns over two successive 5-frame windows after release; a
        // smaller but still positive second step shows the camera easing to a stop.
        float step1 = Orbit.Beta - released;
        Game.Run("frames 5");
        float step2 = Orbit.Beta - released - step1;

        Assert.True(released > before);
        Assert.True(step1 > step2 && step2 > 0);

        // Dragging from x 100 to 790 turns the camera far beyond its limit.
        Game.Run("mouse 100 300", "press Mouse0", "mouse 790 300", "release Mouse0", "frames 10");
        // The spin left after the drag pushes past the limit; the camera stands at the clamped angles.
        Assert.True(Vector3.Angle(Orbit.sourceOffset, Quaternion.Euler(Orbit.Alpha, Orbit.Beta, 0f) * Vector3.forward) < 0.1f);
        Game.Run("frames 50");
        // Fifty frames later Beta rests at the limit of 30.
        Assert.Equal(30f, Orbit.Beta, 3);
        Assert.True(Aim(0) > 0.9f);
    }

    [Fact]
    public void TheArrowsStepThroughTheVehiclesSwingTheCameraAndLockDuringTheChange()
    {
        StartInGarage();

        Game.Run("click btChooseRight");
        var stage = pumpkin.display.MovieClipOverlayCameraBehaviour.instance.stage;
        // The right arrow is disabled during the change, so the second click is ignored; after 15
        // frames the id is 1, not 2.
        Assert.False(stage.FindVisible("btChooseRight").mouseEnabled);
        Game.Run("click btChooseRight", "frames 15");

        Assert.Equal(1, Garage.GetVisualizedVehicleConfiguration().id);
        Assert.Contains("tfCar \"Truck\"", Game.Show());
        Assert.True(stage.FindVisible("btChooseRight").mouseEnabled);
        Assert.True(Aim(1) > 0.95f);

        // Two left taps from the truck (1) go to 0 and then wrap round to the quad (3).
        Game.Run("tap LeftArrow", "frames 15", "tap LeftArrow", "frames 15");
        Assert.Contains("tfCar \"Quad\"", Game.Show());
        Assert.True(Aim(3) > 0.95f);
    }

    [Fact]
    public void AVehicleUnlockedAtTheLevelReachedPlaysItsUnlockOnceAndBecomesThePlayersVehicle()
    {
        StartInGarage();
        // Track 4 reached, as the reward page saves it; back on the start page the run continues.
        Game.Manager.persistentData.Level = 3;
        Game.Manager.persistentData.Save();
        Game.Run("click btMenu", "frames 60", "click btContinueChampionship", "frames 12");

        Assert.Contains("tfCarLocked \"New vehicle unlocked!\"", Game.Show());
        Assert.True(GameObject.Find("firework0").GetComponent<ParticleSystem>().isPlaying);
        Assert.Contains(GameObject.FindGameObjectWithTag("GameManagers").GetComponents<AudioSource>(),
            source => source.clip != null && source.clip.name == "unlock" && source.isPlaying);
        // Ten frames later the unlock notice is gone, and the truck is both the current vehicle
        // and saved under "cv".
        Game.Run("frames 10");
        Assert.DoesNotContain("mcCarLocked [", Game.Show());
        Assert.Contains("tfCar \"Truck\"", Game.Show());
        Assert.Equal(1, Garage.CurrentVehicleId);
        Assert.Equal(1, PlayerPrefs.GetInt("cv", 0));
        Assert.False(Garage.UnlockedCarUnshowed());

        // On a second visit the unlock does not play again: no locked clip is shown and the
        // fireworks stay stopped.
        Game.Run("click btMenu", "frames 60", "click btContinueChampionship", "frames 50");
        Assert.Contains("tfCar \"Truck\"", Game.Show());
        Assert.DoesNotContain("mcCarLocked [", Game.Show());
        Assert.False(GameObject.Find("firework0").GetComponent<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void ContinueGoesToTheRaceLoadingPageAndMenuBackToTheStartPage()
    {
        StartInGarage();
        Game.Run("click btMenu", "frames 60");
        Assert.Equal(RR_Interface.StartPage, Game.Interface.State);

        // Continue on the default, unlocked rally car leads to the race choice page with the map
        // popup.
        Game.Run("click btChampionship", "frames 60", "click btContinue", "frames 20");
        Assert.Equal(RR_Interface.ChooseRace, Game.Interface.State);
        Assert.Contains("mcPopupOffgame [map]", Game.Show());
    }

    [Fact]
    public void ALockedVehicleGhostsContinueAndItsClickDoesNothing()
    {
        StartInGarage();
        // At Level 0 the truck is locked, so Continue is ghosted and clicking it leaves both the
        // page and the current vehicle unchanged.
        Game.Run("tap RightArrow", "frames 15");

        Assert.Contains("tfCarLocked \"Reach track 4 to unlock the truck\"", Game.Show());
        Assert.Contains("btContinue [gh]", Game.Show());
        Game.Run("click btContinue", "frames 20");
        Assert.Equal(RR_Interface.Garage, Game.Interface.State);
        Assert.Equal(0, Garage.CurrentVehicleId);
    }

    [Fact]
    public void TheTruckUnlocksAtTrack4AndTheQuadAtTrack6OfTheChampionship()
    {
        Game.Start();
        RR_GameManager.PlayerPersistentData progress = Game.Manager.persistentData;

        // Whether these calls return true depends on the argument and on the saved Level, which is
        // read at each call, so changing progress.Level without saving changes their answers.
        Assert.True(Garage.IsNewCarUnlocked(2));
        Assert.True(Garage.IsNewCarUnlocked(4));
        Assert.False(Garage.IsNewCarUnlocked(3));
        Assert.False(Garage.IsNewCarUnlocked(0));

        progress.Level = 3;
        Assert.False(Garage.IsNewCarUnlocked(2));
        Assert.True(Garage.UnlockedCarUnshowed());
        progress.Level = 5;
        Assert.False(Garage.IsNewCarUnlocked(4));

        progress.Level = 0;
        Assert.False(Garage.UnlockedCarUnshowed());
        Assert.True(Garage.IsNewCarUnlocked(2));
    }
}
