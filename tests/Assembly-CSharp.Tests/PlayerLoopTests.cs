/*
 * Gives an AutoDestroy with a 1 s delay 40 frames, expecting its object to survive, then 12 more,
 * by which it must be destroyed.
 */
using UnityEngine;
using Xunit;

public class PlayerLoopTests : GameTest
{
    [Fact]
    public void AutoDestroyRemovesItsObjectAfterTheDelay()
    {
        var effect = new GameObject("effect");
        effect.AddComponent<AutoDestroy>().delay = 1f;
        PlayerLoop.RunFrames(40);
        Assert.True(effect != null);
        PlayerLoop.RunFrames(12);
        Assert.True(effect == null);
    }
}
