/*
 * Static front end for an NGUI interface. It finds the scene's GuiBasePrefabs and exposes its
 * anchor panels and UI roots, and scales those panels to the screen. It keeps a list of resource
 * listeners and creates popups. Most Show/Open methods follow one path: PrefabLibrary.GetPopup
 * supplies the prefab, NGUITools.AddChild instantiates it under PopupPanel or PopupPanelNoResize,
 * and setters configure it before StartAnimation. Some popups are held in static fields and reused
 * while their instance survives. The duel buttons share static uid state with the duel popups, and
 * a small action queue starts queued popups one at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using OfferKind = OfferSetup.OfferKind;

public class GuiBase {
  /// <summary>
  /// Listeners are notified by UpdateResourceListeners. The list is public and static, so it
  /// outlives scenes unless listeners remove themselves.
  /// </summary>
  public static List<IResourcesListener> ResourceListeners = new List<IResourcesListener> ();

  private static Camera guiCamera;

  /// <summary>
  /// Uniform scale applied to the anchored panels and to the OnGUI matrix. It stays 1 until
  /// UpdateResizeKoef runs and is the smaller of width/1024 and height/768 in clamped units.
  /// </summary>
  public static float resizeKoef = 1f;
  internal static float mainCameraHeight = 1f;
  /// <summary>
  /// Both start as raw pixel sizes from static initialization. UpdateResizeKoef replaces them with
  /// the height clamped to the 2D UIRoot range and the width scaled by the same ratio.
  /// </summary>
  internal static float screenWidth = Screen.width;
  internal static float screenHeight = Screen.height;
  internal static float screenCenterX;
  internal static float screenCenterY;

  /// <summary>
  /// When no camera is stored and a prefab holder exists, this calls the holder's ManualAwake and
  /// then returns whatever is stored. That can still be null if nothing assigned the setter.
  /// </summary>
  public static Camera GuiCamera {
    get {
      if (guiCamera == null && GuiPrefabs != null) {
        GuiPrefabs.ManualAwake ();
      }

      return guiCamera;
    }
    set { guiCamera = value; }
  }
  /// <summary>
  /// Unlike GuiCamera, this is a plain field with no lazy lookup, so it is null until someone
  /// assigns it.
  /// </summary>
  public static Camera GuiCamera3D;

  /// <summary>
  /// All panel and root properties below forward to GuiPrefabs. If no GuiBasePrefabs exists in the
  /// scene, GuiPrefabs is null and reading any of them throws NullReferenceException.
  /// </summary>
  protected internal static GameObject PanelCenter {
    get {
      return GuiPrefabs.PanelCenter;
    }
  }

  protected internal static GameObject PanelCenterNoResize {
    get {
      return GuiPrefabs.PanelCenterNoResize;
    }
  }

  protected internal static GameObject PanelCenter3D {
    get {
      return GuiPrefabs.PanelCenter3D;
    }
  }

  protected internal static GameObject PopupPanel {
    get {
      return GuiPrefabs.PopupPanel;
    }
  }

  protected internal static GameObject PopupPanelNoResize {
    get {
      return GuiPrefabs.PopupPanelNoResize;
    }
  }

  protected internal static GameObject PanelBottomLeft {
    get {
      return GuiPrefabs.PanelBottomLeft;
    }
  }

  protected internal static GameObject PanelBottomRight {
    get {
      return GuiPrefabs.PanelBottomRight;
    }
  }

  protected internal static GameObject PanelBottom {
    get {
      return GuiPrefabs.PanelBottom;
    }
  }

  protected internal static GameObject AnchorBottom {
    get {
      return GuiPrefabs.AnchorBottom;
    }
  }

  protected internal static GameObject PanelTopLeft {
    get {
      return GuiPrefabs.PanelTopLeft;
    }
  }

  protected internal static GameObject PanelTopRight {
    get {
      return GuiPrefabs.PanelTopRight;
    }
  }

  protected internal static GameObject PanelTop {
    get {
      return GuiPrefabs.PanelTop;
    }
  }

  /// <summary>
  /// Its minimumHeight and maximumHeight bound the virtual screen height that UpdateResizeKoef
  /// computes.
  /// </summary>
  protected internal static UIRoot UIRoot2D {
    get {
      return GuiPrefabs.uiRoot2D;
    }
  }

  protected internal static UIRoot UIRoot3D {
    get {
      return GuiPrefabs.uiRoot3D;
    }
  }

  internal bool pauseOnNGui = true;

  /// <summary>
  /// Persisted in PlayerPrefs under "ShowShortcuts". The default is 1, so shortcuts show when the
  /// key has never been written.
  /// </summary>
  internal static bool ShowShortcuts {
    get {
      bool showShortcuts = (PlayerPrefs.GetInt("ShowShortcuts", 1) != 0);

      return showShortcuts;
    }

    set {
      // Saved at once so the choice survives a crash. Every ShortCutObject under the 2D root,
      // including inactive ones because of the true argument, is then synced so hidden shortcuts
      // pick up the new value too.
      PlayerPrefs.SetInt("ShowShortcuts", value ? 1 : 0);
      PlayerPrefs.Save();

      // Find all objects
      foreach (ShortCutObject aShortCutObject in UIRoot2D.GetComponentsInChildren<ShortCutObject>(true)) {
        aShortCutObject.Sync();
      }
    }
  }

  /// <summary>
  /// Half the live pixel width, rounded up, for example 1025 gives 512.5 and then 513. This uses
  /// Screen.width, not the clamped screenWidth.
  /// </summary>
  internal static int ScreenWidthDiv2 {
    get {
      return (int)Mathf.Ceil (Screen.width * 1f / 2f);
    }
  }

  internal static int ScreenHeightDiv2 {
    get {
      return (int)Mathf.Ceil (Screen.height * 1f / 2f);
    }
  }

  public static void UpdateLanguage () {
    GuiPrefabs.UpdateLanguage ();
  }

  /// <summary>
  /// FindObjectsOfType returns only active loaded objects, so an inactive UIRoot does not count.
  /// When none is found, the "ui/UIRoot" resource is instantiated at the scene root and renamed
  /// "!UIRoot". The list is used only for its count.
  /// </summary>
  public static void CheckOrAddUIRoot() {
    List<UIRoot> uiRootList = new List<UIRoot>();
    // Gets all UIRoots.
    foreach (UIRoot aRoot in UnityEngine.Object.FindObjectsOfType(typeof(UIRoot))) {
      uiRootList.Add(aRoot);
    }

    if (uiRootList.Count == 0) {
      Transform aTransform = NGUITools.AddChild(null, Resources.Load("ui/UIRoot") as GameObject).transform;
      aTransform.name = "!UIRoot";
    }
  }

  /// <summary>
  /// Looked up lazily. The loop assigns every match, so with several GuiBasePrefabs the last one
  /// returned wins. Unity's null check treats a destroyed holder as null, so a new scene triggers a
  /// fresh search on the next access, and if none exists each access searches again.
  /// </summary>
  internal static GuiBasePrefabs GuiPrefabs {
    get {
      if (guiPrefabs == null) {
        foreach (GuiBasePrefabs res in UnityEngine.Object.FindObjectsOfType(typeof(GuiBasePrefabs))) {
          GuiPrefabs = res;
        }
      }

      return guiPrefabs;
    }
    set { guiPrefabs = value; }
  }

  private static GuiBasePrefabs guiPrefabs;

  /// <summary>
  /// Cached popup instances reused across calls. Once Unity destroys one, the null checks below
  /// fail and a fresh instance is created.
  /// </summary>
  private static WaitingForSharePopup waitingForSharePopup;
  private static PopupBlockedPopup popupBlockedPopup;
  private static WaitingRubyPopup waitingRubyPopup;

  public static ScreenManager screenManager;

  private static WaitingDuelPopup waitingDuelPopup;
  private static DuelRequestPopup duelRequestPopup;
  private static DuelPickRacePopup duelPickRacePopup;
  /// <summary>
  /// Scene buttons for an outgoing duel (waiting) and an incoming one (invitation). The uid fields
  /// keep their values even when no button is registered, so a button set later picks up the
  /// current state.
  /// </summary>
  private static Transform duelWaitingButton;
  private static Transform duelInvitationWaitingButton;
  private static string duelFriendUid;
  private static string duelInvitationFriendUid;

  /// <summary>
  /// onClick is assigned, not added, so a new registration replaces any earlier handler. The
  /// handler reads duelFriendUid when clicked, not when registered. Re-applying the stored uid sets
  /// the new button's visibility straight away.
  /// </summary>
  public static void SetDuelWaitingButton(Transform newDuelWaitingButton) {
    duelWaitingButton = newDuelWaitingButton;
    if (duelWaitingButton != null) {
      UIEventListener.Get (duelWaitingButton.gameObject).onClick = delegate(GameObject obj) {
        WaitingDuelPopup (duelFriendUid);
      };
      SetDuelFriendUid (duelFriendUid);
    }
  }

  /// <summary>
  /// Mirrors SetDuelWaitingButton for the incoming invitation. Re-applying the same uid does not
  /// reopen the request popup, because SetDuelInvitationFriendUid opens it only when the uid
  /// changes.
  /// </summary>
  public static void SetDuelInvitationButton(Transform newDuelInvitationWaitingButton) {
    duelInvitationWaitingButton = newDuelInvitationWaitingButton;
    if (duelInvitationWaitingButton != null) {
      UIEventListener.Get (duelInvitationWaitingButton.gameObject).onClick = delegate(GameObject obj) {
        DuelRequestPopup (duelInvitationFriendUid);
      };
      SetDuelInvitationFriendUid (duelInvitationFriendUid);
    }
  }

  /// <summary>
  /// A non-empty uid shows the waiting button and hides the invitation button, so an outgoing duel
  /// takes the slot. A null or empty uid hides only the waiting button and leaves the invitation
  /// button as it was.
  /// </summary>
  public static void SetDuelFriendUid(string friendUid) {
    duelFriendUid = friendUid;
    if (duelWaitingButton != null) {
      if (string.IsNullOrEmpty (duelFriendUid) == false) {
        NGUITools.SetActive(duelWaitingButton.gameObject, true);

        // Set inbox button off
        if (duelInvitationWaitingButton != null) {
          NGUITools.SetActive(duelInvitationWaitingButton.gameObject, false);
        }
      }
      else {
        NGUITools.SetActive(duelWaitingButton.gameObject, false);
      }
    }
  }

  /// <summary>
  /// The request popup opens only when the uid changes to a non-null value, so repeating the
  /// current uid never reopens it. Button visibility is then applied every call: a non-empty uid
  /// shows the invitation button and hides the waiting one.
  /// </summary>
  public static void SetDuelInvitationFriendUid(string friendUid) {
    if (duelInvitationFriendUid != friendUid) {
      duelInvitationFriendUid = friendUid;
      if (duelInvitationFriendUid != null) {
        DuelRequestPopup (duelInvitationFriendUid);
      }
    }
    if (duelInvitationWaitingButton != null) {
      if (string.IsNullOrEmpty (duelInvitationFriendUid) == false) {
        NGUITools.SetActive (duelInvitationWaitingButton.gameObject, true);

        // Set waiting button off
        if (duelWaitingButton != null) {
          NGUITools.SetActive(duelWaitingButton.gameObject, false);
        }
      }
      else {
        NGUITools.SetActive (duelInvitationWaitingButton.gameObject, false);
      }
    }
  }

  void Awake () {
    ResizeScreen ();
  }

  /// <summary>
  /// A registered ScreenManager takes over the whole resize; otherwise the panels are scaled here
  /// with default arguments.
  /// </summary>
  public static void ResizeScreen () {
    if (screenManager != null) {
      screenManager.ResizeScreen ();
    } else {
      UpdateResizeKoef();
    }
  }

  /// <summary>
  /// Example with minimumHeight 768 and maximumHeight 1536 on a 1136x640 screen: height clamps to
  /// 768, width becomes 1136*768/640 = 1363.2, and resizeKoef = min(1.331, 1) = 1. On 2048x1536 it
  /// is min(2, 2) = 2.
  /// </summary>
  internal static void UpdateResizeKoef (bool hasBottomPanel = false) {
    screenHeight = Math.Min (Math.Max (Screen.height, UIRoot2D.minimumHeight), UIRoot2D.maximumHeight);
    // Width is scaled by the same ratio as the clamped height, so the aspect ratio of the real
    // screen is kept in virtual units.
    screenWidth = Screen.width * (screenHeight * 1f / (Screen.height * 1f));

    screenCenterX = screenWidth / 2f;
    screenCenterY = screenHeight / 2f;

    resizeKoef = Math.Min (screenWidth / 1024f, screenHeight / 768f);

    // Seven anchored panels get the scale. PanelBottom, PanelCenterNoResize, PanelCenter3D and
    // both popup panels are not scaled here.
    PanelTopLeft.transform.localScale = new Vector3 (resizeKoef, resizeKoef, 1f);
    PanelTopRight.transform.localScale = new Vector3 (resizeKoef, resizeKoef, 1f);
    PanelTop.transform.localScale = new Vector3 (resizeKoef, resizeKoef, 1f);

    PanelBottomLeft.transform.localScale = new Vector3 (resizeKoef, resizeKoef, 1f);
    PanelBottomRight.transform.localScale = new Vector3 (resizeKoef, resizeKoef, 1f);
    AnchorBottom.transform.localScale = new Vector3 (resizeKoef, resizeKoef, 1f);

    PanelCenter.transform.localScale = new Vector3 (resizeKoef, resizeKoef, 1f);

    // Only the first active FriendList found is resized, and only if one exists in the scene.
    FriendList list = UnityEngine.Object.FindObjectOfType(typeof(FriendList)) as FriendList;
    if (list != null) {
      list.Resize();
    }
  }

  public static void AddResourceListener (IResourcesListener resourcesListener) {
    ResourceListeners.Add (resourcesListener);
  }

  public static void RemoveResourceListener (IResourcesListener resourcesListener) {
    ResourceListeners.Remove (resourcesListener);
  }

  /// <summary>
  /// Iterates over a copy so a listener may add or remove listeners inside UpdateResources without
  /// breaking the enumeration.
  /// </summary>
  public static void UpdateResourceListeners () {
    List<IResourcesListener> tempListeners = new List<IResourcesListener> (ResourceListeners);
    foreach (IResourcesListener aListener in tempListeners) {
      aListener.UpdateResources ();
    }
  }

  /// <summary>
  /// When gifts can't be sent now, the timer popup appears if gifting is allowed in general, and
  /// the invite popup appears otherwise. The caller's action becomes onClose in every branch.
  /// </summary>
  public static void SendMassGift (Action action = null) {
    if (Session.IntegrationService.LoginData.CanGiftsBeSentNow) {
      IngamePopup popup = PrefabLibrary.GetPopup (typeof(SendMassGiftPopup));
      SendMassGiftPopup dialog =
        NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<SendMassGiftPopup> ();
      dialog.ReloadFriends();
      dialog.onClose = action;
      dialog.StartAnimation ();
    } else {
      ShowDefaultIngamePopup(action, Session.IntegrationService.LoginData.CanGiftsBeSentInGeneral ? typeof(GiftNotSentTimerPopup) : typeof(GiftNotSentInvitePopup));
    }
  }

  /// <summary>
  /// Typical popup path: GetPopup supplies the prefab, AddChild instantiates it under PopupPanel,
  /// the data and onClose are set, and StartAnimation shows it. Each call creates a new instance.
  /// </summary>
  public static void ShowDailyPopup (BonusResponse bonusResponse, Action updateDailyBonus) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(DailyBonusPopup));
    DailyBonusPopup dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<DailyBonusPopup> ();
    dialog.SetBonus (bonusResponse);
    dialog.onClose = updateDailyBonus;

    dialog.StartAnimation ();
  }

  public static void ShowBonusRubyPopup (BonusResponse bonusResponse, Action updateDailyBonus) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(BonusPopupRuby));
    BonusPopupRuby dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<BonusPopupRuby> ();
    dialog.SetBonus (bonusResponse);
    dialog.onClose = updateDailyBonus;

    dialog.StartAnimation ();
  }

  public static void ShowBonusGoldPopup (BonusResponse bonusResponse, Action updateDailyBonus) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(BonusPopupGold));
    BonusPopupGold dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<BonusPopupGold> ();
    dialog.SetBonus (bonusResponse);
    dialog.onClose = updateDailyBonus;
    dialog.StartAnimation ();
  }

  public static void ShowBonusStarsPopup (BonusResponse bonusResponse, Action updateDailyBonus) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(BonusPopupStars));
    BonusPopupStars dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<BonusPopupStars> ();
    dialog.SetBonus (bonusResponse);
    dialog.onClose = updateDailyBonus;
    dialog.StartAnimation ();
  }

  public static void ShowBonusArtifactPopup (BonusResponse bonusResponse, Action updateDailyBonus) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(BonusPopupArtifact));
    BonusPopupArtifact dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<BonusPopupArtifact> ();
    dialog.SetBonus (bonusResponse);
    dialog.onClose = updateDailyBonus;
    dialog.StartAnimation ();
  }

  public static void ShowBonusLifePopup (BonusResponse bonusResponse, Action updateDailyBonus) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(BonusPopupLife));
    BonusPopupLife dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<BonusPopupLife> ();
    dialog.SetBonus (bonusResponse);
    dialog.onClose = updateDailyBonus;
    dialog.StartAnimation ();
  }

  public static void ShowReceivedGiftPopup (GiftResponse giftResponse, Action updateDailyBonus) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(ReceivedGiftPopup));
    ReceivedGiftPopup dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<ReceivedGiftPopup> ();
    dialog.SetGift (giftResponse);
    dialog.onClose = updateDailyBonus;
    dialog.StartAnimation ();
  }

  /// <summary>
  /// Generic path for popup types that need no setup. GetComponent&lt;IngamePopup&gt; finds any
  /// component derived from IngamePopup on the instance.
  /// </summary>
  public static void ShowDefaultIngamePopup (Action close, Type type) {
    IngamePopup popup = PrefabLibrary.GetPopup (type);
    IngamePopup dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<IngamePopup> ();
    dialog.onClose = close;
    dialog.StartAnimation ();
  }

  public static void SendGiftPopup (Action onClose, FriendInfo friendInfo) {
    if (Session.IntegrationService.LoginData.CanGiftsBeSentNow) {
      IngamePopup popup = PrefabLibrary.GetPopup (typeof(SendGiftPopup));
      SendGiftPopup dialog =
        NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<SendGiftPopup> ();
      dialog.SetFriendInfo (friendInfo);
      dialog.onClose = onClose;
      dialog.StartAnimation ();
    }
    else {
      ShowDefaultIngamePopup(onClose, Session.IntegrationService.LoginData.CanGiftsBeSentInGeneral ? typeof(GiftNotSentTimerPopup) : typeof(GiftNotSentInvitePopup));
    }
  }

  public static void FriendProfilePopup (FriendInfo friendInfo, Action onClose = null) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(FriendProfilePopup));
    FriendProfilePopup dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<FriendProfilePopup> ();
    dialog.SetFriendInfo (friendInfo);
    dialog.onClose = onClose;
    dialog.StartAnimation ();
  }

  public static void ShowProfilePanelPopup (Action close = null) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(ProfilePanel));
    ProfilePanel dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<ProfilePanel> ();
    dialog.UpdateData();
    dialog.onClose = close;
    dialog.StartAnimation ();
  }

  /// <summary>
  /// gold defaults to 1 and descrKey to null. Both are passed through unchanged to the dialog's
  /// setters.
  /// </summary>
  public static void OpenGoldPaymentWindow (int gold = 1, string descrKey = null, Action onClose = null, Action onConvert = null) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(BuyGoldScreenNew));
    BuyGoldScreenNew dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<BuyGoldScreenNew> ();
    dialog.onConvert = onConvert;
    dialog.SetGold (gold);
    dialog.SetDescrKey (descrKey);
    dialog.StartAnimation ();
    dialog.onClose = onClose;
  }

  public static void OpenGoldBigPaymentWindow (Action onClose = null, Action onConvert = null) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(BuyGoldBigScreenNew));
    BuyGoldBigScreenNew dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<BuyGoldBigScreenNew> ();
    dialog.StartAnimation ();
    dialog.onClose = onClose;
    dialog.onConvert = onConvert;
  }

  public static void OpenBuyStarsPopup (Action onClose = null, Action onConvert = null) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(BuyStarsScreenPopup));
    BuyStarsScreenPopup dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<BuyStarsScreenPopup> ();
    dialog.StartAnimation ();
    dialog.onClose = onClose;
    dialog.onConvert = onConvert;
  }

  /// <summary>
  /// Holds the BuyScreenNew from the latest OpenPaymentWindow call. Each call creates a new
  /// instance and overwrites this reference.
  /// </summary>
  internal static BuyScreenNew paymentWindow = null;

  public static void OpenPaymentWindow (Action onClose = null) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(BuyScreenNew));
    paymentWindow =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<BuyScreenNew> ();
    paymentWindow.StartAnimation ();
    paymentWindow.onClose = onClose;
  }

  /// <summary>
  /// Missing lives means the current count is below RubySetup.MaxLives. For example, with a maximum
  /// of 5 and 3 lives the LifePopup opens, and with 5 lives the VipPopup opens.
  /// </summary>
  public static void ShowLifeAndVipPopup (Action onClose = null) {
    // Open life popup if you have lives missing. Else open vip popup
    if (RubySetup.MaxLives > Session.IntegrationService.Get (WealthType.LIVES)) {
      IngamePopup popup = PrefabLibrary.GetPopup (typeof(LifePopup));
      LifePopup dialog =
        NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<LifePopup> ();
      dialog.SetMissingLives ();
      dialog.onClose = onClose;
      dialog.StartAnimation ();
    } else {
      IngamePopup popup = PrefabLibrary.GetPopup (typeof(VipPopup));
      VipPopup dialog =
        NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<VipPopup> ();
      dialog.onClose = onClose;
      dialog.SetText ();
      dialog.StartAnimation ();
    }
  }

  private static DifficultySelector difficultySelector;

  /// <summary>
  /// The level's campaign overrides the session's campaign, and Campaign.None is used when neither
  /// is given. The retry delegates below call back with loadUnlockScreen left false, so a retry
  /// never loads the upgrade screen.
  /// </summary>
  public static void ShowDifficultySelector (LevelConfig currentLevelConfig, bool loadUnlockScreen = false) {
    Campaign campaign = Campaign.None;

    if (Session.CurrentCampaignConfig != null) {
      campaign = Session.CurrentCampaignConfig.Campaign;
    }

    if (currentLevelConfig != null) {
      campaign = currentLevelConfig.Campaign;
    }

    // A locked campaign opens the unlock popup. On close, the selector is retried only if the
    // campaign became available, so dismissing the popup ends the flow.
    if (Session.sessionPlayer.IsCampaignAvailable(campaign)) {
      if (loadUnlockScreen && Session.sessionPlayer.CanShowUpgradeScreen()) {
        Session.LoadScene("UpgradeScreen");
      } else if (Session.IntegrationService.IsLivesOk ()) {
        // A DefaultDifficulty of 0 means the player chooses in the reused selector. Any other
        // value is stored on the player, progress is saved, and the level loads directly.
        if (currentLevelConfig.DefaultDifficulty == 0) {
          if (difficultySelector == null) {
            IngamePopup popup = PrefabLibrary.GetPopup (typeof(DifficultySelector));
            difficultySelector = NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<DifficultySelector> ();
          }
          difficultySelector.localPlayer = Session.sessionPlayer;
          difficultySelector.SetLevel (currentLevelConfig);
          difficultySelector.StartAnimation ();
        } else {
          Session.sessionPlayer.DifficultyLevel = currentLevelConfig.DefaultDifficulty;
          Session.SaveProgressToServerIfNeeded();
          Session.LoadLevel (currentLevelConfig);
        }
      } else {
        // Without enough lives the life/VIP popup opens. Its close handler retries only if lives
        // are now sufficient, so closing without buying stops here.
        ShowLifeAndVipPopup (delegate {
          if(Session.IntegrationService.IsLivesOk ()) {
            ShowDifficultySelector (currentLevelConfig);
          }
        });
      }
    } else {
      ShowCampaignUnlockPopup (campaign, delegate {
        if(Session.sessionPlayer.IsCampaignAvailable(campaign)) {
          ShowDifficultySelector(currentLevelConfig);
        }
      });
    }
  }

  public static void ShowCampaignUnlockPopup (Campaign campaign, Action action = null) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(CampaignUnlockPopup));
    CampaignUnlockPopup dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<CampaignUnlockPopup> ();
    dialog.SetCampaign(campaign);
    dialog.onClose = action;
    dialog.StartAnimation ();
  }

  public static void ShowArtifactPopup (Artifact artifact, Action close, ArtifactPopup.PopupType popupType, string header, string descr, string iconName, bool showRepair = false, bool showShare = false, Action onRepairSuccess = null) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(ArtifactPopup));
    ArtifactPopup dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<ArtifactPopup> ();
    dialog.StartAnimation ();
    dialog.SetArtifact (artifact);
    dialog.onClose = close;
    dialog.onRepairSuccess = onRepairSuccess;
    dialog.SetText (popupType, header, descr, iconName, showRepair, showShare);
  }

  /// <summary>
  /// Shown only when at least one list has entries. Otherwise a log line is written and the close
  /// callback is never invoked, so callers should not rely on it running.
  /// </summary>
  public static void ShowWinScreenNewItemsAvailable(WinScreenNewItemsAvailable.EventType eventType, List<BuildingKind> buildingList = null, List<SpellKind> spellList = null, List<MonsterKind> unitList = null, Action close = null) {
    if ((buildingList != null && buildingList.Count > 0) ||
        (spellList != null && spellList.Count > 0) ||
        (unitList != null && unitList.Count > 0)) {
      IngamePopup popup = PrefabLibrary.GetPopup(typeof(WinScreenNewItemsAvailable));
      WinScreenNewItemsAvailable dialog =
        NGUITools.AddChild(PopupPanel, popup.gameObject).GetComponent<WinScreenNewItemsAvailable>();

      dialog.SetType(eventType);
      dialog.buildingList = buildingList;
      dialog.spellList = spellList;
      dialog.unitList = unitList;
      dialog.StartAnimation();
      dialog.onClose = close;
    }

    else {
      Debug.Log("Trying to open popup without data for type: " + eventType);
    }
  }

  /// <summary>
  /// Same rule as above with dictionaries plus the artifact list; any single non-empty collection
  /// is enough to show the popup.
  /// </summary>
  public static void ShowWinScreenNewBuildingsAvailable(WinScreenNewBuildings.EventType eventType, Dictionary<BuildingKind, int> newBuildings, Dictionary<SpellKind, int> newSpells, Dictionary<MonsterKind, int> newUnits, List<Artifact> artifactList, Action close = null) {
    if ((newBuildings != null && newBuildings.Count > 0) ||
        (newSpells != null && newSpells.Count > 0) ||
        (newUnits != null && newUnits.Count > 0) || 
        (artifactList != null && artifactList.Count > 0)) {
      IngamePopup popup = PrefabLibrary.GetPopup(typeof(WinScreenNewBuildings));
      WinScreenNewBuildings dialog =
        NGUITools.AddChild(PopupPanel, popup.gameObject).GetComponent<WinScreenNewBuildings>();

      dialog.buildingList = newBuildings;
      dialog.spellList = newSpells;
      dialog.unitList = newUnits;
      dialog.artifactList = artifactList;
      dialog.SetType(eventType);
      dialog.StartAnimation();
      dialog.onClose = close;
    }

    else {
      Debug.Log("Trying to open popup without data for type: " + eventType);
    }
  }

  private static ArtifactMenuPopup artifactMenuPopup;

  /// <summary>
  /// A single menu instance is reused. GetPopup is still called each time, but its result is used
  /// only when the instance has to be created.
  /// </summary>
  public static void ShowArtifactMenuPopup (Artifact art) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(ArtifactMenuPopup));
    if (artifactMenuPopup == null) {
      artifactMenuPopup = NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<ArtifactMenuPopup> ();
    }
    artifactMenuPopup.SetArtifact(art);
    artifactMenuPopup.StartAnimation();
  }

  /// <summary>
  /// The small info popups are parented under PopupPanelNoResize, which UpdateResizeKoef does not
  /// scale.
  /// </summary>
  public static void ShowSmallUnitPopup (MonsterKind monsterKind, SessionPlayer player, Action action = null) { 
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(SmallUnitPopup));
    SmallUnitPopup dialog =
      NGUITools.AddChild (PopupPanelNoResize, popup.gameObject).GetComponent<SmallUnitPopup> ();
    dialog.SetPlayer(player);
    dialog.SetMonsterKind (monsterKind);
    dialog.onClose = action;
    dialog.StartAnimation ();
  }

  public static void ShowSmallUnitInfoPopup (MonsterKind monsterKind, SessionPlayer player, int currentLevel, Action onCloseAction = null) { 
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(SmallUnitInfoPopup));
    SmallUnitInfoPopup dialog =
      NGUITools.AddChild (PopupPanelNoResize, popup.gameObject).GetComponent<SmallUnitInfoPopup> ();
    dialog.SetPlayer(player);
    dialog.SetLevel (currentLevel);
    dialog.SetMonsterKind (monsterKind);
    dialog.onClose = onCloseAction;
    dialog.StartAnimation ();
  }

  public static void ShowSmallBuildingInfoPopup (BuildingKind buildingKind, SessionPlayer player, int currentLevel, Action onCloseAction = null) { 
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(SmallBuildingInfoPopup));
    SmallBuildingInfoPopup dialog =
      NGUITools.AddChild (PopupPanelNoResize, popup.gameObject).GetComponent<SmallBuildingInfoPopup> ();
    dialog.SetPlayer(player);
    dialog.SetLevel (currentLevel);
    dialog.SetBuildingKind (buildingKind);
    dialog.onClose = onCloseAction;
    dialog.StartAnimation ();
  }

  public static void ShowSmallBuildingPopup (BuildingKind buildingKind, SessionPlayer player, Action action = null) { 
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(SmallBuildingPopup));
    SmallBuildingPopup dialog =
      NGUITools.AddChild (PopupPanelNoResize, popup.gameObject).GetComponent<SmallBuildingPopup> ();
    dialog.SetPlayer(player);
    dialog.SetBuildingKind (buildingKind);
    dialog.onClose = action;
    dialog.StartAnimation ();
  }

  public static void ShowSmallSpellPopup (SpellKind spellKind, SessionPlayer player, Action action = null) { 
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(SmallSpellPopup));
    SmallSpellPopup dialog =
      NGUITools.AddChild (PopupPanelNoResize, popup.gameObject).GetComponent<SmallSpellPopup> ();
    dialog.SetPlayer(player);
    dialog.SetSpellKind (spellKind);
    dialog.onClose = action;
    dialog.StartAnimation ();
  }

  public static void ShowSmallItemPopup (string spriteName, string text, Action action = null) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(SmallItemPopup));
    SmallItemPopup dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<SmallItemPopup> ();
    dialog.SetItem (spriteName, text);
    dialog.onClose = action;

    dialog.StartAnimation ();
  }

  /// <summary>
  /// Only the two actions reach the dialog. No onClose is set, so closing triggers no caller
  /// callback from here.
  /// </summary>
  public static void ShowStatisticsPopup (Action onPrepare, Action onRestart, string comment) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(StatisticsPopup));
    StatisticsPopup dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<StatisticsPopup> ();
    dialog.SetActions (onPrepare, onRestart);
    dialog.StartAnimation ();
  }

  /// <summary>
  /// Only one instance exists at a time. While it lives, further calls just log, and their onClose
  /// is discarded.
  /// </summary>
  public static void ShowWaitingRubyPopup (Action onClose = null) {
    if (waitingRubyPopup == null) {
      Debug.Log ("ShowWaitingRubyPopup - instantiating");
      IngamePopup popup = PrefabLibrary.GetPopup (typeof(WaitingRubyPopup));
      waitingRubyPopup = NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<WaitingRubyPopup> ();
      waitingRubyPopup.SetRubies (Session.IntegrationService.Get (WealthType.RUBIES));
      waitingRubyPopup.onClose = onClose;
      waitingRubyPopup.StartAnimation ();
    } else {
      Debug.Log ("ShowWaitingRubyPopup - already exists");
    }
  }

  public static void ShowCollectArtifactPopup (Artifact artifact) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(CollectArtifactPopup));
    CollectArtifactPopup dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<CollectArtifactPopup> ();
    dialog.SetArtifact(artifact);
    dialog.StartAnimation ();
  }

  public static void ShowEquipmentScreenPopup () {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(EquipmentScreenPopup));
    EquipmentScreenPopup dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<EquipmentScreenPopup> ();
    dialog.StartAnimation ();
  }
  
  /// <summary>
  /// Below max level with durability left, the sharpen popup opens. With durability at 0 or below,
  /// a repair offer opens whose onRepairSuccess re-enters this method, so a successful repair
  /// resumes sharpening. At max level, an informational popup gets onClose.
  /// </summary>
  public static void ShowSharpenPopup(Artifact item, Action onClose) {
    if (item.Level < item.Config.MaxArtifactLevel) {
      if (item.Durability > 0f) {
        IngamePopup popup = PrefabLibrary.GetPopup (typeof(SharpenPopup));
        StandartItemSlot.UpdateCursor(true);
        SharpenPopup dialog =
          NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<SharpenPopup> ();
        dialog.SetArtifact(item);
        dialog.onClose = onClose;
        dialog.StartAnimation ();
      } else {
        GuiBase.ShowArtifactPopup(item, null, ArtifactPopup.PopupType.ArtifactSharpenRepair, Localization.Localize("SharpenRepair"), Localization.Localize("SharpenRepairDescr"), "sharpen-blue", true, false, () => GuiBase.ShowSharpenPopup(item, onClose));
      }
    } else {
      GuiBase.ShowArtifactPopup(item, onClose, ArtifactPopup.PopupType.ArtifactSharpenMaxLevel, Localization.Localize("SharpenMax"), Localization.Localize("SharpenMaxDescr"), "sharpen-orange", false, false, null);
    }
  }
  
  /// <summary>
  /// A null item returns without invoking either callback. The wrapper runs the caller's close
  /// action first and then UpdateCursor(false), undoing the UpdateCursor(true) done when the repair
  /// popup opens.
  /// </summary>
  public static void OpenRepairPopup(Artifact item, Action onCloseAction = null, Action onRepairSuccess = null) {
    if (item == null) {
      return;
    }

    Action action = () => {
      if (onCloseAction != null) {
        onCloseAction();
      }
      StandartItemSlot.UpdateCursor(false);
    };

    // Durability above 0.9999 counts as full to absorb float rounding. For example, 0.99995 shows
    // the fully-repaired notice, while 0.9999 opens the repair popup.
    if (item.Durability > 0.9999f) {
      GuiBase.ShowArtifactPopup(item, action, ArtifactPopup.PopupType.ArtifactFullyRepaired, Localization.Localize("RepairMax"), Localization.Localize("RepairMaxDescr"), "repair-orange");
    } else {
      IngamePopup popup = PrefabLibrary.GetPopup(typeof(RepairPopup));
      Debug.Log("Removing cursor");
      StandartItemSlot.UpdateCursor(true);
      RepairPopup dialog = NGUITools.AddChild(PopupPanel, popup.gameObject).GetComponent<RepairPopup>();
      dialog.SetArtifact(item);
      dialog.onRepairSuccess = onRepairSuccess;
      dialog.onClose = action;
      dialog.StartAnimation();
    }
  }

  /// <summary>
  /// A null item returns without invoking the action. UpdateCursor(true) runs before either branch,
  /// and items that can't be sold show an artifact popup with the CannotSell texts instead of the
  /// sell dialog.
  /// </summary>
  public static void OpenSellPopup (Artifact item, System.Action action) {
    if (item == null) {
      return;
    }

    StandartItemSlot.UpdateCursor(true);

    if (! item.CanSell(Session.sessionPlayer)) {
      GuiBase.ShowArtifactPopup(item, action, ArtifactPopup.PopupType.ArtifactFullyRepaired, Localization.Localize("CannotSell"), Localization.Localize("CannotSellDescr"), "gold-icon");
    }

    else {
      IngamePopup popup = PrefabLibrary.GetPopup (typeof(SellPopup));
      SellPopup dialog = NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<SellPopup>();
      dialog.SetArtifact(item);
      dialog.onClose = action;
      dialog.StartAnimation();
    }
  }

  public static void OpenSkillInfoPopup (SessionPlayer sessionPlayer, System.Action action = null) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(SkillInfoPopup));
    SkillInfoPopup dialog = NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<SkillInfoPopup>();
    dialog.onClose = action;
    dialog.SetSessionPlayer(sessionPlayer);
    dialog.StartAnimation();
  }

  /// <summary>
  /// Reuses one blocked-popup instance and closes the share-waiting popup, so the two are not left
  /// open together. browserName is used only in the log.
  /// </summary>
  public static void OpenPopupUnblockPopup(string browserName) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(PopupBlockedPopup));
    if (popupBlockedPopup == null) {
      popupBlockedPopup = NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<PopupBlockedPopup> ();
    }

    Debug.Log("Blocked popup at:" + browserName);
    if (waitingForSharePopup != null) {
      waitingForSharePopup.Close();
    }
    popupBlockedPopup.StartAnimation();
  }

  /// <summary>
  /// Mirror of OpenPopupUnblockPopup: it reuses the waiting instance and closes the blocked popup
  /// before showing.
  /// </summary>
  public static void OpenShareInfoPopup() {
    if (waitingForSharePopup == null) {
      IngamePopup popup = PrefabLibrary.GetPopup (typeof(WaitingForSharePopup));
      waitingForSharePopup = NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<WaitingForSharePopup> ();
    }

    Debug.Log("OpenShareInfoPopup popup");
    if (popupBlockedPopup != null) {
      popupBlockedPopup.Close();
    }
    waitingForSharePopup.StartAnimation();
  }

  public static void CloseShareInfoPopup() {
    if (waitingForSharePopup != null) {
      waitingForSharePopup.Close();
    }
    if (popupBlockedPopup != null) {
      popupBlockedPopup.Close();
    }
  }

  /// <summary>
  /// If the confirmation prefab can't be found, the building is destroyed immediately without
  /// asking, after logging an error.
  /// </summary>
  public static void DestroyConfirmPopup (Building building)
  {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(DestroyConfirmPopup));
    if (popup != null) {
      DestroyConfirmPopup dialog = NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<DestroyConfirmPopup> ();
      dialog.SetBuilding (building);
      dialog.StartAnimation ();
    } else {
      Debug.LogError("Destroy popup not found!");
      Debug.Log("Destroy building:"+building.buildingKind);
      building.DestroyOwnBuilding ();
    }
  }

  public static void ShowSpecialOfferPopupArtifact (Artifact artifact)
  {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(SpecialOfferPopup));
    SpecialOfferPopup dialog = NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<SpecialOfferPopup> ();
    
    dialog.SetArtifact(artifact);
    dialog.StartAnimation ();
  }

  /// <summary>
  /// A null offer or one of kind None only logs and returns, so no popup appears.
  /// </summary>
  public static void ShowSpecialOfferPopup (OfferSetup.Offer getOffer)
  {
    if (getOffer == null || getOffer.OfferKind == OfferKind.None) {
      Debug.Log ("Offer is empty!" + getOffer);
      return;
    }

    IngamePopup popup = PrefabLibrary.GetPopup (typeof(SpecialOfferPopup));
    SpecialOfferPopup dialog = NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<SpecialOfferPopup> ();

    dialog.SetOffer(getOffer);
    dialog.StartAnimation ();
  }

  public static void ConfirmPopup (string headerText, string buttonText, System.Action confirmAction)
  {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(ConfirmPopup));
    ConfirmPopup dialog = NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<ConfirmPopup> ();

    dialog.Init(headerText, buttonText, confirmAction);
    dialog.StartAnimation ();
  }

  /// <summary>
  /// Reused instance. Besides direct callers, this opens from the invitation button's click handler
  /// and when SetDuelInvitationFriendUid receives a new non-null uid.
  /// </summary>
  public static void DuelRequestPopup (string friendUid)
  {
    if (duelRequestPopup == null) {
      IngamePopup popup = PrefabLibrary.GetPopup (typeof(DuelRequestPopup));
      duelRequestPopup = NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<DuelRequestPopup> ();
    }

    duelRequestPopup.SetFriendUid (friendUid);
    duelRequestPopup.StartAnimation ();
  }

  /// <summary>
  /// Reused instance. Host flag, game id and opponent uid are set before StartAnimation on every
  /// call, replacing the previous duel's values.
  /// </summary>
  public static void DuelPickRacePopup (string friendUid, string gameId, bool isHost)
  {
    if (duelPickRacePopup == null) {
      IngamePopup popup = PrefabLibrary.GetPopup (typeof(DuelPickRacePopup));
      duelPickRacePopup = NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<DuelPickRacePopup> ();
    }

    duelPickRacePopup.SetHost (isHost);
    duelPickRacePopup.SetGameId (gameId);
    duelPickRacePopup.SetEnemyFriendUid (friendUid);
    duelPickRacePopup.StartAnimation ();
  }

  /// <summary>
  /// StartDuel runs on the fresh dialog before onClose is assigned and before the popup animates
  /// in.
  /// </summary>
  public static void CreateDuelPopup (FriendInfo friendInfo, Action onClose = null) {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(CreateDuelPopup));
    CreateDuelPopup dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<CreateDuelPopup> ();
    dialog.SetFriendInfo (friendInfo);
    dialog.StartDuel ();
    dialog.onClose = onClose;
    dialog.StartAnimation ();
  }

  /// <summary>
  /// Reused instance whose onClose is overwritten on each call. When opened from the waiting
  /// button, onClose becomes null.
  /// </summary>
  public static void WaitingDuelPopup (string friendUid, Action onClose = null) {
    if (waitingDuelPopup == null) {
      IngamePopup popup = PrefabLibrary.GetPopup (typeof(WaitingDuelPopup));
      waitingDuelPopup = NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<WaitingDuelPopup> ();
    }
    
    waitingDuelPopup.SetFriendUid (friendUid);
    waitingDuelPopup.onClose = onClose;
    waitingDuelPopup.StartAnimation ();
    
  }

  public static void ShowPaymentErrorPopup() {
    IngamePopup popup = PrefabLibrary.GetPopup (typeof(PaymentErrorPopup));
    PaymentErrorPopup dialog =
      NGUITools.AddChild (PopupPanel, popup.gameObject).GetComponent<PaymentErrorPopup> ();
    dialog.StartAnimation ();
  }

  /// <summary>
  /// An action is removed only after it returns. Trace: A added to an empty list gives count 1, so
  /// A runs and is then removed. If A enqueues B while running, count is 2 and B waits until
  /// something calls RunPopupQueue. An action added to an empty list runs at once.
  /// </summary>
  private static List<Action> PopupQueue = new List<Action>();
  public static void AddPopupQueue(Action showPopupAction) {
    if (showPopupAction != null) {
      PopupQueue.Add(showPopupAction);
    }

    // A null action is not stored, but if exactly one entry is waiting, the call still starts it.
    if (PopupQueue != null && PopupQueue.Count == 1) {
      RunPopupQueue();
    }
  }

  public static void RunPopupQueue() {
    if (PopupQueue != null && PopupQueue.Count > 0) {
      PopupQueue[0].Invoke();
      PopupQueue.RemoveAt(0);
    }
  }

  /// <summary>
  /// Applies the same factor to immediate-mode GUI drawing, scaling from the top-left origin, so
  /// OnGUI code matches the NGUI panel scale.
  /// </summary>
  public static void SetGuiMatrix() {
    GUI.matrix = Matrix4x4.TRS (Vector3.zero, Quaternion.identity, new Vector3 (resizeKoef, resizeKoef, 1));
  }
}
