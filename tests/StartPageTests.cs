using Xunit;

public class StartPageTests
{
    [Fact]
    public void LaunchShowsTheStartPageWithTranslatedButtons()
    {
        Game.Start();
        Game.Run("frames 40");

        Assert.Equal(RR_Interface.StartPage, Game.Interface.State);
        Assert.Contains("btChampionship [up]", Game.Show());
        Assert.Contains("tfLabel \"Championship\"", Game.Show());
        Assert.True(Game.Interface.InputEnabled);
    }
}
