/*
 * Sets up the upgrade and world map scene. Start registers prefabs, starts music and hooks screen
 * resizing. If Session has a player and an integration service, it registers itself as the
 * service's callback and creates the world map and unlock panel once; without either, it returns
 * to the MainMenu scene before any panel exists. Resource changes reported by the service flow
 * through OnRubiesChanged to the unlock panel and the world map star count.
 */
using UnityEngine;
using System.Collections.Generic;
using quateMex;


public class UpgradeScreen : Script, IntegrationCallback
{
    public List<PrefabConfig> prefabConfig;
    public Transform WorldMapPrefab;
    internal WorldMap worldMap;
    public WindowPanelUnlock WindowPanelUnlockPrefab;
    internal WindowPanelUnlock windowPanelUnlock;


    void Start()
    {
        PrefabLibrary.Add(prefabConfig);
        Music.Play(MusicTrackKind.UpgradeScreen);
        Utils.ResetTimeScale();

        ScreenManager screenManager = GetComponent<ScreenManager>();
        // ResizeScreen reaches the world map and unlock panel only when they exist, so it
        // tolerates calls made before they are created.
        screenManager.onScreenSizeChanged = ResizeScreen;

        GuiBase.CheckOrAddUIRoot();
        screenManager.ResizeScreen();
        if (Session.sessionPlayer == null)
        {
            Debug.LogError("Unlock screen sessionplayer = null");
            Session.LoadScene("MainMenu");
            return;
        }
        if (Session.IntegrationServiceExists())
        {
            Session.IntegrationService.Init(this);
        }
        else
        {
            Debug.LogError("Unlock screen IntegrationService = null");
            Session.LoadScene("MainMenu");
            return;
        }

        // The world map is created once under the non-resizing popup panel. Its friend list is
        // wired to this screen, the Multiplayer component and the map, and then the map is started
        // and faded out.
        if (worldMap == null)
        {
            worldMap = NGUITools.AddChild(GuiBase.PopupPanelNoResize, WorldMapPrefab.gameObject).GetComponent<WorldMap>();
            worldMap.upgradeScreen = this;
            worldMap.friendList.SetMultiplayer(GetComponent<Multiplayer>());
            worldMap.friendList.SetPreChat();
            worldMap.friendList.worldMap = worldMap;
            worldMap.friendList.upgradeScreen = this;
            worldMap.ManualStart();
            worldMap.FadeOut();
        }

        if (windowPanelUnlock == null)
        {
            windowPanelUnlock = NGUITools.AddChild(GuiBase.PanelTop, WindowPanelUnlockPrefab.gameObject).GetComponent<WindowPanelUnlock>();
        }
        // Rewired on every Start, including when the unlock panel already existed.
        windowPanelUnlock.upgradeScreen = this;
        windowPanelUnlock.UpdateUnlockUnitsScreenButtons();

        GuiBase.UpdateResourceListeners();
        // Must follow the unlock panel's creation, because UnlockScreenNotifyGoldChange uses it
        // without a null check.
        UnlockScreenNotifyGoldChange();

        
    }
    void Update()
    {
        Cheats();
    }


    /// <summary>
    /// Developer keys, active only when GlobalSetup.Cheats is set: F8 adds 10000 gold, F9 adds 10
    /// rubies through the service, F11 completes every campaign level at Insane, saves and shows
    /// the final comic, and F12 starts an endless level.
    /// </summary>
    private void Cheats()
    {
        if (!GlobalSetup.Cheats)
        {
            return;
        }


        if (Utils.GetKeyDown(KeyCode.F8))
        {
            Session.sessionPlayer.AddGold(10000);
            Session.sessionPlayer.NotifyGoldAndRubies();
        }
        if (Utils.GetKeyDown(KeyCode.F9))
        {
            int tempRuby = Session.IntegrationService.Get(WealthType.RUBIES);
            Session.IntegrationService.Set(WealthType.RUBIES, tempRuby + 10);
        }
        if (Utils.GetKeyDown(KeyCode.F11))
        {
            Session.sessionPlayer.DifficultyLevel = DifficultyLevel.Insane;
            foreach (LevelConfig level in Session.CurrentCampaignConfig.Levels)
            {
                Session.sessionPlayer.CompleteLevel(level);
            }
            Session.SaveToServer(false, true, true);
            Session.ShowFinalComix();
        }
        if (Utils.GetKeyDown(KeyCode.F12))
        {
            Session.ChooseEndlessLevel();
            Session.LoadCurrentGameLevelOrComix();
        }
    }
    public void ResizeScreen(Vector2 newScreenSize, bool isFullscreen)
    {
        {
            // The resize coefficient is updated before the panels resize.
            GuiBase.UpdateResizeKoef(false);
            if (worldMap != null)
            {
                worldMap.ResizeWorldMap();
            }
            if (windowPanelUnlock != null)
            {
                windowPanelUnlock.Resize();
            }
        }
    }
    public void UnlockScreenNotifyGoldChange()
    {
        windowPanelUnlock.NotifyResources();
        if (worldMap != null)
        {
            worldMap.UpdateStarsCount();
        }
    }

    public void OnLoginFailed(string message)
    {
    }

    public void OnConnectionFailed(string errorMessage)
    {
        Debug.LogWarning(errorMessage);
    }

    public void OnAuthorizationSuccessSaveReady()
    {
    }

    public void OnRubiesChanged()
    {
        GuiBase.UpdateResourceListeners();
        UnlockScreenNotifyGoldChange();
    }



    public void OnLoadFromBackup()
    {
    }

    public void OnFriendsReceived()
    {
    }


    /// <summary>
    /// Returns early with a warning if the map is not built yet; otherwise refreshes friend
    /// support.
    /// </summary>
    public void OnPaymentSystemInit()
    {
        if (worldMap == null)
        {
            Debug.LogWarning("World map is NULL!");
            return;
        }
        if (worldMap.friendList != null)
        {
            worldMap.friendList.UpdateFriendSupported();
        }
    }
}
