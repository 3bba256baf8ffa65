using System.Linq;
using UnityEngine;
using Xunit;

// The parts of screens and popups that the host and the popup template give the prefabs, as the game's code uses them.
public class PrefabTests : GameTest
{
    public PrefabTests()
    {
        The.OnGameEnd(); // the level of an earlier test is over
        Session.Save = Session.sessionPlayer = null;
        Session.CurrentLevel = null;
        Session.GameType = GameType.None;
    }

    // The victory screen's stats button (WinScreenNew.ShowStats) after a campaign level in which Revo girls were built:
    // each panel's header says "none" until the panel shows a button per kind.
    [Fact]
    public void StatisticsOfAWonLevelHideTheHeaderOfEachPanelThatShowsAButtonPerKind()
    {
        PopupTests.UiRoot();
        Session.StartSingleplayerWithCampaign(Campaign.HumanCampaign);
        Session.SessionWin();
        Session.sessionPlayer.gameInfo.monstersBuilt[MonsterKind.RevoGirl] = 3;
        Session.sessionPlayer.gameInfo.MonsterLevelBuilt[MonsterKind.RevoGirl] = 1;

        GuiBase.ShowStatisticsPopup(null, null, "Stats from new screen win");
        PlayerLoop.RunFrames(30);
        var stats = PopupTests.Shown<StatisticsPopup>();
        Assert.False(stats.UnitsLostPanel.GetComponentInChildren<UILabel>().enabled);
        Assert.True(stats.BuildingsLostPanel.GetComponentInChildren<UILabel>().enabled);
        var girls = stats.UnitsLostPanel.GetComponentsInChildren<KindButton>().Single();
        Assert.Equal("3", girls.countLabel.text);
        Assert.True(UICamera.Click(girls.gameObject));
        PlayerLoop.RunFrames(30);
        Assert.NotNull(PopupTests.Shown<SmallUnitInfoPopup>());
        Session.Save = Session.sessionPlayer = null;
        Session.CurrentLevel = null;
        Session.GameType = GameType.None;
    }
}
