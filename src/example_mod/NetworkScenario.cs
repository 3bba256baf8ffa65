/*
 * Starts network and skirmish matches. It shows a start message, gives players their race's
 * default attack, and launches per-player hero respawn and lose checks. A network game handles
 * only the local player, while skirmish handles both the human and the computer.
 * UpgradeBuildingTutorial runs in either mode and highlights one wood generator's upgrade icon for
 * the local player until some building gets upgraded.
 */
using System.Collections;
using UnityEngine;

internal class NetworkScenario : NativeScenario
{
    protected override void StartScenario()
    {
        The.ui.messages.Add(Localization.Localize("GameStarted"), MessageKind.Centred,
                            string.Empty, 3f, null);
        The.Players.Local.ResearchDefaultAttack(MultiplayerSetup.InitialSpells[The.Players.Local.Race]);
        if (Session.GameType == GameType.Network)
        {
            StartCoroutine(CheckLose(The.Players.Local));
            StartCoroutine(RespawnHero(The.Players.Local, 0f, 15f));
        }
        else if (Session.GameType == GameType.Skirmish)
        {
            The.Players.Computer.ResearchDefaultAttack(MultiplayerSetup.InitialSpells[The.Players.Computer.Race]);
            StartCoroutine(RespawnHero(The.Players.Human, 0f, 15f));
            StartCoroutine(RespawnHero(The.Players.Computer, 0f, 15f));
            StartCoroutine(CheckLose(The.Players.Human));
            StartCoroutine(CheckLose(The.Players.Computer));
        }
        // Spell buttons are refreshed after the default attack research above, so the panel
        // reflects it.
        The.gameLogic.gui.bottomPanel.UpdateSpellButtons();
        StartCoroutine(UpgradeBuildingTutorial());
    }

    private IEnumerator CheckLose(PlayerClass player)
    {
        // Waits frame by frame until the player has a Main building, so it is not judged dead
        // before it exists.
        while (player.Main == null)
        {
            yield return null;
        }
        // Runs for the life of the scenario, checking the Main building once a second.
        for (; ; )
        {
            if (!Building.IsAlive(player.Main))
            {
                Lose(player);
            }
            yield return new WaitForSeconds(1f);
        }
    }

    protected IEnumerator UpgradeBuildingTutorial()
    {
        yield return new WaitForSeconds(5f);
        // Polls once a second after a 5 s delay; any building already upgraded or upgrading ends
        // the hint for good.
        for (;;)
        {
            yield return new WaitForSeconds(1f);
            if (IsAnyUpgraded())
            {
                break;
            }
            foreach (Slot slot in The.gameLogic.Slots)
            {
                Building building = slot.buildingSpawn.building;
                // The target is the first local, level 1 wood generator that may upgrade and isn't
                // upgrading; only one icon is ever animated, and the coroutine ends after it.
                if (!(building == null) && building.buildingRole == BuildingRole.WoodGenerator &&
                    building.attackable.player == The.Players.Local && building.IsAllowedToUpgrade() &&
                    building.level == 1 && !building.IsUpgrading())
                {
                    The.gameLogic.gui.AnimateUpgradeIcon(slot.buildingSpawn, true, false);
                    // The icon animates until that building is gone, starts upgrading, or another
                    // building counts as upgraded.
                    while (Building.IsAlive(building) && !building.IsUpgrading() && !IsAnyUpgraded())
                    {
                        yield return new WaitForFixedUpdate();
                    }
                    The.gameLogic.gui.AnimateUpgradeIcon(slot.buildingSpawn, false, false);
                    yield break;
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Counts any local non-Main building at a level above 1 or mid-upgrade, so a building still in
    /// progress already ends the hint.
    /// </summary>
    private static bool IsAnyUpgraded()
    {
        foreach (Slot slot in The.gameLogic.Slots)
        {
            Building building = slot.buildingSpawn.building;
            if (!(building == null) && building.buildingRole != BuildingRole.Main &&
                building.attackable.player == The.Players.Local && (building.level > 1 || building.IsUpgrading()))
            {
                return true;
            }
        }
        return false;
    }
}
