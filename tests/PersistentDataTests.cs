/*
 * Checks that championship ranking, level and score survive a save and a fresh load through
 * PlayerPrefs. The constructor wipes the save first, and xUnit builds a new instance for each
 * test, so no test sees another's data. Parallel runs are turned off because the tests share one
 * game and one store.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PersistentDataTests
{
    public PersistentDataTests()
    {
        Game.FreshSave();
    }

    [Fact]
    public void RankingByScoreBreaksTiesByListOrderAndSurvivesSaveAndLoad()
    {
        var data = new RR_GameManager.PlayerPersistentData(null);
        data.InitializeChampionship();
        data.AddRankScore(2, 50);
        data.AddRankScore(5, 90);
        data.AddRankScore(7, 50);
        data.Level = 3;
        data.TotalScore = 190;
        data.Save();

        var loaded = new RR_GameManager.PlayerPersistentData(null);
        // A new instance with a null argument reads back what the first one saved.
        var ranked = loaded.GetRankSortedByScore();

        // Vehicle 5 leads with 90. Vehicles 2 and 7 tie at 50, and 2 comes first because it is
        // earlier in the list. The rest follow in id order.
        Assert.Equal(new[] { 5, 2, 7, 0, 1, 3, 4, 6, 8 }, ranked.ConvertAll(r => r.vehicleId).ToArray());
        Assert.Equal(90, ranked[0].score);
        Assert.Equal(3, loaded.Level);
        Assert.Equal(190, loaded.BestScore);
        Assert.Equal(50, PlayerPrefs.GetInt("rank_2", 0));
    }

    [Fact]
    public void NothingSavedLoadsRankScoresOfOne()
    {
        var data = new RR_GameManager.PlayerPersistentData(null);

        Assert.All(data.GetRankSortedById(), r => Assert.Equal(1, r.score));
        Assert.Equal(0, data.Level);
    }
}
