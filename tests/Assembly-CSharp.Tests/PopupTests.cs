/*
 * Drives the game's popup GUI through emulated player-loop frames. Each test builds the UI root
 * with UiRoot, opens a screen through a GuiBase call, and runs frames so the popup can appear. It
 * then finds the popup with Shown and acts on it through UICamera.Click or PressEscape. Tests that
 * set Session statics reset them at their end so later tests start without a level or profile. The
 * class implements IntegrationCallback with empty handlers only so it can be handed to
 * IntegrationService.StartSystem.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class PopupTests : GameTest, IntegrationCallback
{
    // The GUI base prefabs as the host's scenes put them: a "UI Root" holding UIRoot and GuiBasePrefabs.
    internal static void UiRoot()
    {
        // The components are added while the root is inactive, so FillSerializedFields fills their
        // serialized fields before activation runs Unity's Awake on them; the one frame afterwards
        // lets their Start run.
        var root = new GameObject("UI Root");
        root.SetActive(false);
        PlayerLoop.FillSerializedFields(root.AddComponent<UIRoot>());
        PlayerLoop.FillSerializedFields(root.AddComponent<GuiBasePrefabs>());
        root.SetActive(true);
        PlayerLoop.RunFrames(1);
    }

    internal static T Shown<T>() where T : Component
    {
        // Hidden copies are skipped because only an object active in its hierarchy counts; if none
        // is shown the result is null, and the caller's next member access fails the test.
        return Object.FindObjectsOfType(typeof(T)).Cast<T>().FirstOrDefault(p => p.gameObject.activeInHierarchy);
    }

    static void PressEscape()
    {
        // The key is held for exactly one frame, so a single press is seen; the 30 frames after
        // release let the closing finish before the caller asserts.
        Input.SetKey(KeyCode.Escape, true);
        PlayerLoop.RunFrames(1);
        Input.SetKey(KeyCode.Escape, false);
        PlayerLoop.RunFrames(30);
    }

    [Fact]
    public void ConfirmPopupOpensAndItsConfirmButtonClosesItAndRunsTheAction()
    {
        UiRoot();
        int confirmed = 0;
        GuiBase.ConfirmPopup("Reset profile?", "Reset", () => confirmed++);
        PlayerLoop.RunFrames(30);
        var popup = Shown<ConfirmPopup>();
        Assert.Equal("Reset profile?", popup.Header.text);
        Assert.True(IngamePopup.PopupsShown());

        // The assertion needs Click to report true, which it does here because the button is on
        // top and nothing covers it.
        Assert.True(UICamera.Click(popup.confirmButton.gameObject));
        PlayerLoop.RunFrames(30);
        // Unity's equality operator reports a destroyed object as null, so this shows the confirm
        // popup is destroyed, not just hidden.
        Assert.True(popup == null);
        Assert.Equal(1, confirmed);
        Assert.False(IngamePopup.PopupsShown());
    }

    [Fact]
    public void EscapeClosesOnlyTheTopPopupAndAReopenedPersistentOneIsDrawnAbove()
    {
        UiRoot();
        GuiBase.OpenPopupUnblockPopup("browser");
        PlayerLoop.RunFrames(30);
        var blocked = Shown<PopupBlockedPopup>();
        PressEscape();
        // Escape only deactivates the popup-blocked popup and keeps the object, which is why the
        // same instance can be shown again below.
        Assert.True(blocked != null && !blocked.gameObject.activeSelf);

        int confirmed = 0;
        GuiBase.ConfirmPopup("Sure?", "Yes", () => confirmed++);
        PlayerLoop.RunFrames(30);
        var confirm = Shown<ConfirmPopup>();
        GuiBase.OpenPopupUnblockPopup("browser");
        PlayerLoop.RunFrames(30);
        Assert.True(blocked.gameObject.activeSelf);
        // Reopened after the confirm popup, the persistent popup must get a higher panel depth so
        // it draws above it.
        Assert.True(blocked.GetComponent<UIPanel>().depth > confirm.GetComponent<UIPanel>().depth);

        // Each Escape closes only the top popup: the first hides the blocked popup and leaves the
        // confirm popup shown; the second destroys the confirm popup without running its action.
        PressEscape();
        Assert.True(blocked != null && !blocked.gameObject.activeSelf);
        Assert.True(confirm != null && confirm.gameObject.activeInHierarchy);
        PressEscape();
        Assert.True(confirm == null);
        Assert.Equal(0, confirmed);
    }

    [Fact]
    public void StatisticsCrossOpensItsHiddenBeforeClosePopupWhoseCrossClosesItAndFreesTheButtonsBelow()
    {
        UiRoot();
        int restarted = 0;
        // The second action counts restarts, so the test can check that a click on ButtonRestart
        // gets through only once the menu above it is closed.
        GuiBase.ShowStatisticsPopup(() => { }, () => restarted++, "lost");
        PlayerLoop.RunFrames(30);
        var stats = Shown<StatisticsPopup>();
        var menu = stats.BeforeClosePopup;
        Assert.False(menu.gameObject.activeInHierarchy);

        Assert.True(UICamera.Click(stats.crossButton.gameObject));
        PlayerLoop.RunFrames(30);
        Assert.True(menu.gameObject.activeInHierarchy);
        Assert.True(menu.GetComponent<UIPanel>().depth > stats.GetComponent<UIPanel>().depth);
        // While the before-close menu is on top, the Restart button below it must not take the
        // click.
        Assert.False(UICamera.Click(stats.ButtonRestart.gameObject));

        Assert.True(UICamera.Click(menu.CloseCross.gameObject));
        PlayerLoop.RunFrames(30);
        // CloseCross deactivates the menu without destroying it, so the statistics popup stays and
        // its Restart button works again, running its action exactly once.
        Assert.True(menu != null && !menu.gameObject.activeSelf && stats.gameObject.activeInHierarchy);
        Assert.True(UICamera.Click(stats.ButtonRestart.gameObject));
        Assert.Equal(1, restarted);
    }

    [Fact]
    public void Level01ComixPlaysItsPagesStepByStepThenLoadsTheLevel()
    {
        UiRoot();
        string loaded = null;
        // The loader records the scene name instead of loading it, so the test can see which scene
        // the comix asks for at its end.
        PlayerLoop.SceneNames = new List<string> { SceneManager.Loading };
        PlayerLoop.SceneLoader = scene => loaded = scene;
        Session.CurrentLevel = new LevelConfig { Name = "Level01", Scene = "Level01" };
        var prefab = (Level01Comixx)Resources.Load("Comix/Level01Comix", typeof(Level01Comixx));
        // The prefab's lists are refilled with empty children: 3 pages, and 10 frames and 10
        // bubbles, one of each per loop pass.
        prefab.pages.Clear(); prefab.frames.Clear(); prefab.bubbles.Clear();
        for (int i = 0; i < 10; i++)
        {
            if (i < 3) prefab.pages.Add(NGUITools.AddChild(prefab.gameObject, null).AddComponent<ComixPage>());
            prefab.frames.Add(NGUITools.AddChild(prefab.gameObject, null).transform);
            prefab.bubbles.Add(NGUITools.AddChild(prefab.gameObject, null));
        }
        var runner = new GameObject("Level01Comix").AddComponent<ComixRunner>();
        runner.comixPrefab = prefab;
        runner.NextButton = new GameObject("NextButton");

        // 100 frames give the runner time to instantiate the comix and show the first page and
        // frame.
        PlayerLoop.RunFrames(100);
        var comix = Shown<Level01Comixx>();
        Assert.True(comix.pages[0].gameObject.activeSelf && comix.frames[0].gameObject.activeSelf);
        Assert.False(comix.pages[1].gameObject.activeSelf);
        // Next is clicked at most 100 times, with 5 frames per step, until the loader is called;
        // every page must be shown by then.
        for (int k = 0; k < 100 && loaded == null; k++)
        {
            Assert.True(UICamera.Click(runner.NextButton));
            PlayerLoop.RunFrames(5);
        }
        Assert.True(comix.pages.All(p => p.gameObject.activeSelf));
        Assert.Equal(SceneManager.Loading, loaded);
        // The loading scene is loaded first, and the level scene's name is left in SceneToLoad.
        Assert.Equal("Level01", Session.SceneToLoad);
        // Resetting the session statics keeps this level from leaking into later tests.
        Session.CurrentLevel = null;
        Session.GameType = GameType.None;
    }

    // The ruby shop as the main menu opens it, signed in through the partner's payment service (the server stand-in):
    // one button per ruby pack, each going to the payment service, which opens the server's (unpaid) payment link.
    [Fact]
    public void EachRubyPackButtonOfThePaymentWindowGoesToThePaymentServiceWhichLeavesItUnpaid()
    {
        string page = Application.srcValue;
        // A fresh uid per run signs in a new user with no earlier purchases; the previous srcValue
        // is put back after sign-in.
        Application.srcValue = "http://127.0.0.1/steamdefense.unity3d?uid=shopper-" + System.Guid.NewGuid().ToString("N");
        var service = new GameObject("IntegrationService").AddComponent<IntegrationService>();
        service.StartSystem(this);
        // Polls for up to 3000 frames, sleeping 1 ms each so work outside the frame loop can
        // progress, until rubies are known and the payment service exists.
        for (int i = 0; i < 3000 && (service.Get(WealthType.RUBIES) == 0 || !Session.PaymentServiceExists()); i++) { PlayerLoop.RunFrames(1); Thread.Sleep(1); }
        Application.srcValue = page;
        int rubies = service.Get(WealthType.RUBIES);
        Assert.True(rubies > 0 && Session.PaymentServiceExists());
        UiRoot();

        ItemType[] packs = service.paymentService.ListAvailableRubiesPacks();
        Assert.NotEmpty(packs);
        int links = 0;
        // Each log line containing "/payment/" is counted as one payment link opened.
        System.Action<string, LogType> logged = (text, type) => { if (text.Contains("/payment/")) links++; };
        Debug.Logged += logged;
        // For pack k, the shop must list one button per pack, and clicking the k-th must raise the
        // link count to exactly k + 1, so each click opens exactly one link.
        for (int k = 0; k < packs.Length; k++)
        {
            GuiBase.OpenPaymentWindow();
            PlayerLoop.RunFrames(60);
            var shop = Shown<BuyScreenNew>();
            Assert.Equal(packs.Length, shop.buyRubyButtonList.Count);
            Assert.True(UICamera.Click(shop.buyRubyButtonList[k].gameObject));
            for (int i = 0; i < 3000 && links <= k; i++) { PlayerLoop.RunFrames(1); Thread.Sleep(1); }
            Assert.Equal(k + 1, links);
            shop.Close();
            PlayerLoop.RunFrames(30);
        }
        Debug.Logged -= logged;
        // The ruby balance is unchanged after every pack was clicked, so no purchase was paid.
        Assert.Equal(rubies, service.Get(WealthType.RUBIES));
        Session.Save = Session.sessionPlayer = null;
    }

    /// <summary>
    /// The handlers stay empty because this class waits on balances and on PaymentServiceExists,
    /// not on callbacks.
    /// </summary>
    void IntegrationCallback.OnLoginFailed(string message) { }
    void IntegrationCallback.OnConnectionFailed(string errorMessage) { }
    void IntegrationCallback.OnAuthorizationSuccessSaveReady() { }
    void IntegrationCallback.OnRubiesChanged() { }
    void IntegrationCallback.OnLoadFromBackup() { }
    void IntegrationCallback.OnFriendsReceived() { }
    void IntegrationCallback.OnPaymentSystemInit() { }
}
