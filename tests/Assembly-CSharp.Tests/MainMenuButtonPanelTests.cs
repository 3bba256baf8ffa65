/*
 * Checks that MainMenuButtonPanel.HideLoading fades the loading sign's sprite over several frames,
 * leaving it active while partly faded, then deactivates it once its alpha reaches zero.
 */
using UnityEngine;
using Xunit;

public class MainMenuButtonPanelTests : GameTest
{
    [Fact]
    public void HideLoadingFadesTheLoadingSignOutThenHidesIt()
    {
        var panel = new GameObject("MainMenuButtonPanel").AddComponent<MainMenuButtonPanel>();
        panel.loading = new GameObject("loading");
        var sign = panel.loading.AddComponent<UISprite>();
        // One frame passes before HideLoading, so the fade starts from components that have
        // already lived through a frame.
        PlayerLoop.RunFrames(1);

        panel.HideLoading();
        PlayerLoop.RunFrames(10);
        Assert.True(panel.loading.activeSelf);
        Assert.InRange(sign.alpha, 0.01f, 0.99f);
        PlayerLoop.RunFrames(20);
        Assert.False(panel.loading.activeSelf);
        Assert.Equal(0f, sign.alpha, 4);
    }
}
