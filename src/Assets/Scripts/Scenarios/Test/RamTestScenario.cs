/*
 * Scenario whose start only disables fog of war for the local player.
 */
using UnityEngine;

public class RamTestScenario : NativeScenario
{
    protected override void StartScenario()
    {
        The.Players.Local.Vision.DisableFog();
    }
}
