/*
 * Scenario whose start does nothing but turn off fog of war for the local player.
 */
using UnityEngine;

public class EmptyScenario : NativeScenario
{
    protected override void StartScenario()
    {
        The.Players.Local.Vision.DisableFog();              
    }
}
