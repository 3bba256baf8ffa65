/*
 * Fills a new GameInfo with random end-of-game statistics for the session player's race, or for
 * Human when there is no session player. Gold, star, hero and win-reward values are drawn
 * directly. Then each monster kind of the race and each building role is randomly included, and
 * one level is shared by its built, lost and killed entries.
 */
using System;

public static class GuiTestUtils
{
    public static GameInfo GenerateGameInfo()
    {
        GameInfo gameInfo = new GameInfo();
        Race race = Race.Human;
        if (Session.sessionPlayer != null)
        {
            race = Session.sessionPlayer.Race;
        }

        // The integer form of Random.Range excludes its upper bound, so gold here runs from 0 to
        // 4999 and the stars below run from 0 to 3.
        gameInfo.CollectedGold = UnityEngine.Random.Range(0, 5000);
        gameInfo.SpentGold = UnityEngine.Random.Range(0, 5000);
        gameInfo.RewardStars = UnityEngine.Random.Range(0, 4);
        gameInfo.RewardStarsOld = UnityEngine.Random.Range(0, 4);
        gameInfo.heroKilled = UnityEngine.Random.Range(0, 5);
        gameInfo.heroLost = UnityEngine.Random.Range(0, 5);
        gameInfo.lastWinGoldOnce = UnityEngine.Random.Range(0, 1000);
        gameInfo.lastWinExpOnce = UnityEngine.Random.Range(0, 1000);
        gameInfo.lastWinGoldEveryWin = UnityEngine.Random.Range(0, 500);

        foreach (MonsterKind monsterKind in TiersSetup.GetMonstersRaw(race))
        {
            // Each monster kind is left out one time in three, when the roll of 0, 1 or 2 comes up
            // 0.
            if (UnityEngine.Random.Range(0, 3) == 0)
            {
                continue;
            }
            int level = UnityEngine.Random.Range(1, 5);
            gameInfo.monstersBuilt[monsterKind] = UnityEngine.Random.Range(1, 30);
            gameInfo.MonsterLevelBuilt[monsterKind] = level;
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                // The upper bound is built + 1 because it is exclusive, so losses run from 1 up to
                // the built count: 12 built gives 1 to 12.
                gameInfo.monstersLost[monsterKind] = UnityEngine.Random.Range(1, gameInfo.monstersBuilt[monsterKind] + 1);
                gameInfo.MonsterLevelLost[monsterKind] = level;
            }
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                gameInfo.monstersKilled[monsterKind] = UnityEngine.Random.Range(1, 30);
                gameInfo.MonsterLevelKilled[monsterKind] = level;
            }
        }

        foreach (BuildingRole role in Enum.GetValues(typeof(BuildingRole)))
        {
            if (role == BuildingRole.None)
            {
                continue;
            }
            BuildingKind buildingKind = BuildingsSetup.GetBuildingKind(race, role);
            // Roles that have no building for this race are skipped, and the remaining roles are
            // skipped half the time.
            if (buildingKind == BuildingKind.None || UnityEngine.Random.Range(0, 2) == 0)
            {
                continue;
            }
            int level = UnityEngine.Random.Range(1, 4);
            gameInfo.buildingsBuilt[buildingKind] = UnityEngine.Random.Range(1, 4);
            gameInfo.BuildingsLevelBuilt[buildingKind] = level;
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                // A lost building is always counted once, while the killed count runs from 1 to 3.
                gameInfo.buildingsLost[buildingKind] = 1;
                gameInfo.BuildingsLevelLost[buildingKind] = level;
            }
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                gameInfo.buildingsKilled[buildingKind] = UnityEngine.Random.Range(1, 4);
                gameInfo.BuildingsLevelKilled[buildingKind] = level;
            }
        }
        return gameInfo;
    }
}
