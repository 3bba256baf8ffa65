using System.Linq;
using UnityEngine;
using Xunit;

public class SkirmishTests : GameTest
{
    // A skirmish as the main menu's StartPlay starts it with the menu's defaults (the first map, random races, normal
    // difficulty): the map loads with the NetworkScenario, the computer's skirmish AI builds on its slots and sends units
    // and its hero along the line; the idle human's castle falls and the game ends in a loss on the statistics screen.
    [Fact]
    public void SkirmishLoadsTheMapAndTheComputerBuildsAttacksAndWins()
    {
        Scenes.Register();
        Session.CurrentLevel = new LevelConfig { Scene = MultiplayerSetup.ScenesSets[MultiplayerKind.Skirmish][0] };
        Session.SelectedDifficultyLevel = DifficultyLevel.Normal;
        Session.serverRace = MultiplayerSetup.GetRandomRace();
        Session.clientRace = MultiplayerSetup.GetRandomRace();
        Session.GameType = GameType.Skirmish;
        try { Play(); }
        finally { Session.GameType = GameType.None; Session.CurrentLevel = null; Session.sessionPlayer = null; }
    }

    void Play()
    {
        Session.LoadScene(Session.CurrentLevel.Scene);
        for (int i = 0; i < 100 && Application.loadedLevelName != "AllYouNeed"; i++)
            PlayerLoop.RunFrames(10);
        Assert.Equal("AllYouNeed", Application.loadedLevelName);
        Assert.NotNull(Object.FindObjectOfType(typeof(NetworkScenario)));

        var logic = (GameLogic)Object.FindObjectOfType(typeof(GameLogic));
        var computer = The.Players.Computer;
        bool built = false, attacked = false;
        for (int i = 0; i < 3000 && !logic.GameEnded; i++)
        {
            PlayerLoop.RunFrames(10);
            built |= logic.buildingSpawns.Any(s => s.building != null && s.building.attackable.player == computer && s.InitialBuilding != BuildingRole.Main);
            attacked |= The.Cells.GetAllUnitsForPlayer(computer).Any(u => u.monster != null && u.Position.x < 0);
        }
        Assert.True(built, "the computer builds nothing on its slots");
        Assert.True(attacked, "the computer's units do not cross to the human's half");
        Assert.True(logic.GameEnded, "the human's castle stands");
        Assert.Equal(FinishState.Defeat, logic.finishState);
        Assert.NotNull(Object.FindObjectOfType(typeof(StatisticsPopup)));
    }
}
