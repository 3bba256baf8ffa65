using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest
{
    // A campaign level as the game plays it: the scenario spawns the hero, the waves and the computer's AI send units
    // that walk the line and kill the idle hero; the player declines to resurrect and the level is lost.
    [Fact]
    public void CampaignLevelRunsUntilTheIdleHeroDiesAndTheLevelIsLost()
    {
        Scenes.Register();
        Session.GameType = GameType.Campaign;
        Session.Save = Session.sessionPlayer = SessionPlayer.CreateDefaultSave(Campaign.HumanCampaign);
        Session.LoadLevel(CampaignSetup.Campaigns[Campaign.HumanCampaign].Levels[16]);
        for (int i = 0; i < 100 && Application.loadedLevelName != "level17"; i++)
            PlayerLoop.RunFrames(10);

        var logic = (GameLogic)Object.FindObjectOfType(typeof(GameLogic));
        PreloseScreen resurrect = null;
        Monster hero = null;
        int furthestEnemy = 50;
        for (int i = 0; i < 300 && resurrect == null; i++)
        {
            PlayerLoop.RunFrames(10);
            hero = hero ?? The.Players.Human.Hero;
            foreach (var unit in The.Cells.GetAllUnitsForPlayer(The.Players.Computer).Where(u => u.monster != null))
                furthestEnemy = Mathf.Min(furthestEnemy, (int)unit.Position.x);
            resurrect = (PreloseScreen)Object.FindObjectOfType(typeof(PreloseScreen));
        }

        Assert.True(logic.GameStarted);
        Assert.NotNull(hero);
        Assert.False(Monster.IsAlive(hero));
        Assert.True(furthestEnemy < 30, "the computer's units walk from their castle (x=50) towards the human's");
        Assert.NotNull(resurrect);
        Assert.False(logic.GameEnded);

        UICamera.Click(resurrect.buttonDontResurrect);
        PlayerLoop.RunFrames(10);
        Assert.True(logic.GameEnded);
        Assert.Equal(FinishState.Lose, logic.finishState);
    }
}
