/*
 * Builds the campaign world map inside a draggable panel and manages its level buttons, star
 * counter, mission text and scroll position. Awake adds either the nature or the human map prefab,
 * then caches that map's LevelButtons and Texture children, which the other methods use.
 * ManualStart resizes the map to the screen, shows the description for the highest unlocked level
 * and scrolls to its button. FadeOut dims the map and hides its level buttons, and FadeIn restores
 * them.
 */
using System;
using System.Linq;
using UnityEngine;

public class WorldMap : MonoBehaviour
{
    public FriendList friendList;
    public UIDraggablePanel draggablePanel;
    public UIDragPanelContents draggableCollider;

    /// <summary>
    /// Not serialized, so it must be assigned from outside before the previous button is clicked,
    /// because that button's handler dereferences it.
    /// </summary>
    [NonSerialized] internal UpgradeScreen upgradeScreen;

    public GameObject HumanMap;
    public GameObject NatureMap;

    public Transform MapOver;

    public UILabel starsCount;
    public UISprite starsProgress;

    public LanguageSelectorSmall LanguageSelectorPrefab;
    /// <summary>
    /// Stays null until Awake creates it, so SyncFullScreen does nothing before that point.
    /// </summary>
    private LanguageSelectorSmall LanguageSelector = null;

    public UIScrollBar uiScrollBar;

    public Transform AnchorTopRight;
    public Transform AnchorBottomRight;
    public Transform AnchorBottomLeft;

    public UILabel missionName;
    public UILabel missionDescr;

    public GameObject PrevButton;
    public GameObject NextButton;

    private UITexture currentMapTexture;
    private Transform levelButtons;
    private Transform currentMap;

    void SyncFullScreen()
    {
        if (LanguageSelector != null)
            LanguageSelector.SyncFullScreen();
    }

    void Awake()
    {
        // Any campaign other than the nature campaign gets the human map.
        if (Session.CurrentCampaignConfig.Campaign == Campaign.NatureCampaign)
            currentMap = NGUITools.AddChild(draggablePanel.gameObject, NatureMap).transform;
        else
            currentMap = NGUITools.AddChild(draggablePanel.gameObject, HumanMap).transform;
        
        // The looked-up children are found by name, so the map prefab must contain children named
        // exactly "LevelButtons" and "Texture".
        levelButtons = currentMap.FindChild("LevelButtons");
        currentMapTexture = currentMap.FindChild("Texture").GetComponent<UITexture>();

        UIEventListener.Get(NextButton).onClick = delegate { Session.LoadNextUnlockedLevel(); };
        UIEventListener.Get(PrevButton).onClick = delegate { upgradeScreen.windowPanelUnlock.UpdateHeroScreenButtons(); };

        LanguageSelector = NGUITools.AddChild(AnchorTopRight.gameObject, LanguageSelectorPrefab.gameObject).GetComponent<LanguageSelectorSmall>();
        LanguageSelector.transform.localPosition = new Vector2(-48,-48);
        LanguageSelector.DisableLanguages();

        SyncFullScreen();
    }

    internal void UpdateStarsCount()
    {
        int maxCount = Session.sessionPlayer.GetTotalStars(Session.sessionPlayer.CurrentCampaign);
        int value = Session.sessionPlayer.GetTotalStarsEarnedAndBought(Session.sessionPlayer.CurrentCampaign);
        starsCount.text = (value + "/" + maxCount);
        // The ratio of earned-or-bought stars to the total drives the fill; for example 12 of 60
        // shows "12/60" with a fill of 0.2.
        starsProgress.fillAmount = (float)value / (float)maxCount;
    }

    void OnEnable()
    {
        UpdateStarsCount();
    }

    public void ScrollToLevel(int levelIndex)
    {
        // When every level is done and endless mode is on, the map scrolls to the button with
        // index 25 instead of the requested one.
        if (Session.sessionPlayer.AllLevelsCompleted() && Session.CurrentCampaignConfig.IsEndlessEnabled())
            levelIndex = 25;

        foreach (LevelButtonNew lb in levelButtons.GetComponentsInChildren<LevelButtonNew>())
        {
            if (lb.levelIndex == levelIndex)
            {
                // The button's depth is normalised by 1536 and snapped near the ends: y = -1300
                // gives 0.85, which becomes 1; y = -768 gives 0.5, which is kept.
                float value = -lb.transform.localPosition.y / 1536f;
                if (value > 0.75f)
                    value = 1;

                if (value < 0.25f)
                    value = 0;

                draggablePanel.transform.localPosition = new Vector2(0, value * GuiBase.screenHeight);
                // The clip rectangle is centred half a screen below the panel's negated offset, so
                // it moves with the panel. With a screen height of 768 and a value of 0.5, the
                // panel sits at 384 and the clip centre at -768.
                draggablePanel.GetComponent<UIPanel>().clipRange = new Vector4(0, -draggablePanel.transform.localPosition.y - GuiBase.ScreenHeightDiv2, GuiBase.screenWidth, GuiBase.screenHeight);
                uiScrollBar.value = value;
                // Only the first matching button is used; if no button matches, nothing moves.
                break;
            }
        }
    }

    internal void ResizeWorldMap()
    {
        if (friendList != null)
            friendList.Resize();
        
        SyncFullScreen();

        // Resets the scroll to the top. Level buttons scale against a 1024-wide reference, and the
        // texture is made 1.5 times as tall as the screen is wide; at a width of 2048 that gives a
        // scale of 2 and a 2048x3072 texture.
        transform.localPosition = new Vector3(0, 0, 150);
        draggablePanel.transform.localPosition = new Vector2(0, 0);
        draggablePanel.GetComponent<UIPanel>().clipRange = new Vector4(0, -GuiBase.ScreenHeightDiv2, GuiBase.screenWidth, GuiBase.screenHeight);

        uiScrollBar.value = 0;

        draggableCollider.transform.localPosition = new Vector3(0, -GuiBase.ScreenHeightDiv2, 10);
        draggableCollider.transform.localScale = new Vector2(GuiBase.screenWidth, GuiBase.screenHeight);
        draggablePanel.GetComponent<UIPanel>().clipRange = new Vector4(0, -GuiBase.ScreenHeightDiv2, GuiBase.screenWidth, GuiBase.screenHeight);

        levelButtons.localScale = new Vector2(GuiBase.screenWidth * 1.0f / 1024f, GuiBase.screenWidth * 1.0f / 1024f);
        currentMapTexture.width = (int)GuiBase.screenWidth;
        currentMapTexture.height = (int)(GuiBase.screenWidth * 1.5f);

        AnchorBottomRight.localScale = new Vector3(GuiBase.resizeKoef, GuiBase.resizeKoef, 1);
        AnchorBottomLeft.localScale = new Vector3(GuiBase.resizeKoef, GuiBase.resizeKoef, 1);
    }

    /// <summary> If levelIndex == 0 that show current level </summary>
    internal void SetWorldMapDescription(int levelIndex = 0)
    {
        // An index of 0 means the next unlocked level, while a positive index always shows that
        // level, even after all levels are completed.
        if (Session.sessionPlayer.AllLevelsCompleted() == false || levelIndex > 0)
        {
            LevelConfig level = levelIndex == 0 ? Session.sessionPlayer.DetectNextUnlockedLevel() : Session.CurrentCampaignConfig.GetLevelByIndex(levelIndex);

            string levelName = Session.CurrentCampaignConfig.GetLevelName(level.Index);
            Utils.Localize(missionName, levelName + "Name");
            Utils.Localize(missionDescr, levelName + "Descr");
        }
        else if (Session.CurrentCampaignConfig.IsEndlessEnabled())
        {
            missionName.text = string.Format(Localization.Localize("EndlessLevelIndex"), Session.sessionPlayer.GetNextEndlessLevel());
            Utils.Localize(missionDescr, "EndlessDescription");
        }
        else
        {
            missionName.text = "No next level";
            missionDescr.text = "Lets play multilayer!";
        }
    }

    public void FadeOut()
    {
        NGUITools.SetActive(MapOver.gameObject, false);
        NGUITools.SetActive(levelButtons.gameObject, false);

        // Every texture on the map is tinted to 35 percent grey, and FadeIn sets them back to
        // white.
        foreach (UITexture t in currentMap.GetComponentsInChildren<UITexture>())
            t.color = new Color(0.35f, 0.35f, 0.35f, 1.0f);

        friendList.Minimize(true);
    }

    public void FadeIn()
    {
        NGUITools.SetActive(MapOver.gameObject, true);
        NGUITools.SetActive(levelButtons.gameObject, true);

        foreach (UITexture t in currentMap.GetComponentsInChildren<UITexture>())
            t.color = new Color(1, 1, 1, 1);

        friendList.Minimize(true);
    }

    public void ManualStart()
    {
        // The current level is filled in only when none is set yet.
        if (Session.CurrentLevel == null)
            Session.CurrentLevel = Session.sessionPlayer.DetectNextUnlockedLevel();

        //since we can pass levels in random order now,
        //there must be a freedom of choice
        int maxUnlockedLevel = Session.sessionPlayer.GetMaxUnlockedLevel();
        // Resizing resets the panel to the top, so the scroll has to come after it or the scroll
        // would be undone.
        ResizeWorldMap();
        SetWorldMapDescription(maxUnlockedLevel);
        ScrollToLevel(maxUnlockedLevel);
    }
}
