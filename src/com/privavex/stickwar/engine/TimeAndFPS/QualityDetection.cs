/*
 * Picks and maintains a graphics quality level for the running game. A starting level comes either
 * from PlayerPrefs or from a hardware score built from SystemInfo and the screen size. SetQuality
 * hands the level to Unity, and UpdateQualitySettings then reconfigures the scene to match it.
 * ManualStart creates the timers that ManualUpdate needs. ManualUpdate then counts frames over a
 * 5-second window to step down on low fps and over a 60-second window to step up on high fps, and
 * it also handles PageUp/PageDown. The light-swapping state belongs to one scene and is reset by
 * OnChangeScene.
 */
using System.Collections.Generic;
using UnityEngine;

public static class QualityDetection
{
    #region Constants
    /// <summary>
    /// Number of quality tiers. DetectQuality's pushLevels table has the same number of thresholds.
    /// </summary>
    public const int QualityCount = 7;

    /// <summary>
    /// Seconds of frames that timerLow measures before the low-fps check may lower the level.
    /// </summary>
    public const int DecreaseInterval = 5;

    /// <summary>
    /// Seconds of frames that timerHigh measures before a raise is considered.
    /// AutoChooseQualityLevel also uses it as the non-dev target frame rate.
    /// </summary>
    public const int IncreaseInterval = 60;

    #endregion

    #region Static fields

    /// <summary>
    /// Level applied by the last UpdateQualitySettings call. It is null before the first call and
    /// after OnChangeScene, which makes the next call at level 0–1 act as a fresh entry into the
    /// low levels.
    /// </summary>
    private static Quality? PrevQuality = null;

    /// <summary>
    /// Sum of the colours of the directional lights switched off for low quality, each scaled by
    /// its intensity clamped to 0–1. It is added onto the ambient light and reset to black when the
    /// lights come back or the scene changes.
    /// </summary>
    private static Color addLightning;

    /// <summary>
    /// Ambient light as it was before addLightning was added, restored when leaving levels 0–1.
    /// </summary>
    private static Color originalAmbientLightning;

    #endregion

    #region Static fields

    public static readonly Quality MinQualityLevel = Quality.TopMobile;

    /// <summary>
    /// Read once, when the class is first used, so later changes to the project config do not move
    /// this upper bound.
    /// </summary>
    public static readonly Quality MaxQualityLevel = GlobalSetup.ProjectConfig.MaxQuality;

    /// <summary>
    /// When false, ManualUpdate still measures fps but neither lowers nor raises the level
    /// automatically.
    /// </summary>
    public static bool AllowAutotuning = true;

    /// <summary>
    /// Lights deactivated for levels 0–1, kept so that the same objects can be reactivated later.
    /// </summary>
    private static HashSet<Light> DisabledLights = new HashSet<Light>();

    #endregion

    #region Timer fields

    /// <summary>
    /// Created by ResetTimer. While timerLow is null, ManualUpdate handles only the hotkeys.
    /// </summary>
    private static RealTimer timerLow;
    private static RealTimer timerHigh;

    private static float fpsLow;
    private static float fpsHigh;

    private static float lastLowTime;

    /// <summary>
    /// Number of consecutive long frames already passed to timerLow.Shift.
    /// </summary>
    private static int skipCount;

    #endregion

    #region Static fields

    private static float lastDecreaseTime = 0;

    private static float lastIncreaseTime = 0;

    /// <summary>
    /// Count of automatic raises. The raise branch in ManualUpdate runs only while this is 0.
    /// </summary>
    private static int increaseCount = 0;

    /// <summary>
    /// Per-level count of automatic raises to that level, emptied by ClearQualityTimers.
    /// </summary>
    private static Dictionary<Quality, int> Migrations = new Dictionary<Quality, int>();

    #endregion

    #region Static fields

    /// <summary>
    /// Time.frameCount at the start of the current low window. The frames counted since then,
    /// divided by the timer duration, give fpsLow.
    /// </summary>
    private static int lastFrameNumber = 0;

    /// <summary>
    /// Time.frameCount at the start of the current high window, used the same way for fpsHigh.
    /// </summary>
    private static int lastHighFrameNumber = 0;

    #endregion

    #region Static fields

    /// <summary>
    /// Set by UpdateQualitySettings: 3 at LegacyMobile, 2 at CommonMobile and 1 otherwise.
    /// </summary>
    public static int DelayScale = 1;

    /// <summary>
    /// Registered filters that UpdateQualitySettings rechecks. Destroyed entries are pruned there
    /// before the loop.
    /// </summary>
    public static List<QualityFilterLossless> QualityFilterLosslessList = new List<QualityFilterLossless>();
    #endregion

    #region Properties

    public static bool Use2DMonsters
    {
        get
        {
            return IsAtmost(Quality.CommonMobile);
        }
    }
    #endregion

    #region Public static methods

    /// <summary>
    /// Both comparisons use GetLevel, which clamps Unity's current level into the allowed range.
    /// </summary>
    public static bool IsAtmost(Quality q)
    {
        return GetLevel() <= (int)q;
    }

    public static bool IsAtleast(Quality q)
    {
        return GetLevel() >= (int)q;
    }

    public static void AutoChooseQualityLevel()
    {
        if (Session.GameType == GameType.Dev)
        {
            Application.targetFrameRate = 1000;
        }
        else
        {
            Application.targetFrameRate = IncreaseInterval;
        }

        // A value of -1 marks that no choice was saved, and only then are hardware detection and
        // the timer reset run. overrideQuality false keeps the chosen level out of PlayerPrefs, so
        // a detected level is detected again on the next start.
        int selectedQualityLevel = PlayerPrefs.GetInt("SelectedQualityLevel", -1);

        if (selectedQualityLevel == -1)
        {
            ClearQualityTimers();
            selectedQualityLevel = (int)DetectQuality();
        }

        SetQuality(selectedQualityLevel, overrideQuality: false);
    }

    public static int LoadQualityLevel()
    {
        // DetectQuality runs even when a saved level exists, because the default argument is
        // evaluated first. The saved or detected value is then clamped to Min..Max.
        return Mathf.Clamp(PlayerPrefs.GetInt("SelectedQualityLevel", (int)DetectQuality()), (int)MinQualityLevel, (int)MaxQualityLevel);
    }

    public static bool IsAutotuneQuality()
    {
        // Defaults to on when the key was never written.
        return PlayerPrefs.GetInt("AutotuneQuality", 1) != 0;
    }

    public static void SetAutotuneQuality(bool autodetectQuality)
    {
        PlayerPrefs.SetInt("AutotuneQuality", autodetectQuality ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static void SetQuality(int selectedQualityLevel, bool applyExpensiveChanges = false, bool overrideQuality = true)
    {
        // Only the level handed to Unity is clamped here. UpdateQualitySettings and the saved
        // preference receive selectedQualityLevel as passed.
        QualitySettings.SetQualityLevel(Mathf.Clamp(selectedQualityLevel, (int)MinQualityLevel, (int)MaxQualityLevel), applyExpensiveChanges);
        UpdateQualitySettings(selectedQualityLevel);
        // With overrideQuality, the level is reported as a statistics event and saved as the
        // player's choice, which AutoChooseQualityLevel then loads instead of detecting.
        if (overrideQuality)
        {
            StatisticCollector.GenericEvent("Quality " + (Quality)selectedQualityLevel);

            PlayerPrefs.SetInt("SelectedQualityLevel", selectedQualityLevel);
            PlayerPrefs.Save();
        }
    }

    private static void UpdateQualitySettings(int selectedQualityLevel)
    {
        switch ((Quality)selectedQualityLevel)
        {
            case Quality.LegacyMobile:
                DelayScale = 3;
                break;
            case Quality.CommonMobile:
                DelayScale = 2;
                break;
            default:
                DelayScale = 1;
                break;
        }

        // Entering levels 0–1 from a higher level, or with no previous level, deactivates the
        // GameObject of every active, enabled light and folds directional lights into the ambient
        // colour. Staying within 0–1 does nothing, so lights are not collected twice.
        if (selectedQualityLevel <= 1)
        {
            if (!PrevQuality.HasValue || (int)PrevQuality.Value > 1)
            {
                foreach (Light x in Object.FindObjectsOfType(typeof(Light)))
                {
                    if (x.gameObject.activeSelf && x.enabled)
                    {
                        x.gameObject.SetActive(false);
                        DisabledLights.Add(x);

                        if (x.type == LightType.Directional)
                        {
                            // Example: a white directional light at intensity 1.4 adds full white,
                            // because the intensity is clamped to 1. At intensity 0.5 it adds half
                            // white.
                            addLightning += x.color * Mathf.Clamp01(x.intensity);
                        }
                    }
                }

                // Captured before the addition, so restoring on the way up removes exactly the
                // added light.
                originalAmbientLightning = RenderSettings.ambientLight;
                RenderSettings.ambientLight += addLightning;
            }
        }

        if (selectedQualityLevel > 1)
        {
            // Only a move from 0–1 to a higher level reactivates lights. Lights destroyed in the
            // meantime compare equal to null and are skipped.
            if (PrevQuality.HasValue && (int)PrevQuality.Value <= 1)
            {
                foreach (var x in DisabledLights)
                {
                    if (x != null)
                    {
                        x.gameObject.SetActive(true);
                    }
                }

                RenderSettings.ambientLight = originalAmbientLightning;
                addLightning = Color.black;

                DisabledLights.Clear();
            }
        }

        PrevQuality = (Quality)selectedQualityLevel;

        if (The.ui != null)
        {
            The.ui.UpdateQualitySettings();
        }

        // After the level changes, every quality-dependent component in the scene rechecks itself:
        // filters, lossless filters, groups, creature renderers and bakers.
        foreach (QualityFilter x in Object.FindObjectsOfType(typeof(QualityFilter)))
        {
            x.CheckFilter();
        }

        QualityFilterLosslessList.RemoveAll(x => x == null);

        // Iterates over a copy, so the list may change during CheckFilter without breaking the
        // loop.
        foreach (var x in new List<QualityFilterLossless>(QualityFilterLosslessList))
        {
            x.CheckFilter();
        }

        foreach (QualityGroup x in Object.FindObjectsOfType(typeof(QualityGroup)))
        {
            x.CheckFilter();
        }

        foreach (QualityGroup2 x in Object.FindObjectsOfType(typeof(QualityGroup2)))
        {
            x.CheckFilter();
        }

        foreach (InversedQualityGroup x in Object.FindObjectsOfType(typeof(InversedQualityGroup)))
        {
            x.CheckFilter();
        }

        foreach (LivingCreature x in Object.FindObjectsOfType(typeof(LivingCreature)))
        {
            x.FixRenreders();
        }

        foreach (Baker x in Object.FindObjectsOfType(typeof(Baker)))
        {
            x.ManualStart();
        }
    }

    public static Quality DetectQuality()
    {
        float estimation = GetEstimation();

        // Threshold i is the lowest estimation for level i, and the loop keeps the last threshold
        // that is not above the estimation. Example: 99.2 passes 0, 25 and 75 but not 105, giving
        // level 2, while 273.5 gives level 5. The width-based starting value survives only a
        // negative estimation, because pushLevels[0] is 0.
        var pushLevels = new float[] { 0, 25, 75, 105, 150, 200, 400 };

        int lvl = (Screen.width > 1000 ? 0 : 1);

        for (int i = 0; i < pushLevels.Length; i++)
        {
            if (pushLevels[i] > estimation)
                break;

            lvl = i;
        }

        return (Quality)Mathf.Clamp(lvl, (int)MinQualityLevel, (int)MaxQualityLevel);
    }

    public static float GetEstimation()
    {
        int shaderLevel = SystemInfo.graphicsShaderLevel;
        int pixelFillrate = SystemInfo.graphicsPixelFillrate;
        int videoMemory = SystemInfo.graphicsMemorySize;
        int processorsCount = SystemInfo.processorCount;

        // A negative fillrate means unknown, so a guess is built from the shader level. It is then
        // doubled for 3 or more cores or tripled for 6 or more, and doubled for 512 MB or more of
        // video memory or halved at 128 MB or less. Example: shader level 30, 4 cores and 1024 MB
        // give 3000, then 6000, then 12000.
        if (pixelFillrate < 0)
        {
            if (shaderLevel < 10)
                pixelFillrate = 1000;
            else if (shaderLevel < 20)
                pixelFillrate = 1300;
            else if (shaderLevel < 30)
                pixelFillrate = 2000;
            else
                pixelFillrate = 3000;

            if (processorsCount >= 6)
                pixelFillrate *= 3;
            else if (processorsCount >= 3)
                pixelFillrate *= 2;

            if (videoMemory >= 512)
                pixelFillrate *= 2;
            else if (videoMemory <= 128)
                pixelFillrate /= 2;
        }

        int width = Screen.width;
        int height = Screen.height;

        // Pixels per frame plus a fixed overhead of 120000, scaled. Example: 1920x1080 gives
        // (2073600 + 120000) * 0.00003 = 65.808, and 12000 / 65.808 * 1.5 ≈ 273.5.
        float fps = (width * height + 120 * 1000) * 0.00003f;

        float estimation = pixelFillrate / fps;

        estimation *= 1.5f;

        return estimation;
    }

    private static void ClearQualityTimers()
    {
        // Moving both timestamps to now and forgetting the migrations starts the autotuning
        // bookkeeping afresh.
        lastDecreaseTime = Time.realtimeSinceStartup;
        lastIncreaseTime = Time.realtimeSinceStartup;

        Migrations.Clear();
    }

    public static void ManualStart()
    {
        // Creates the timers. Until this runs, ManualUpdate skips fps measuring.
        ResetTimer();

        switch (Application.platform)
        {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.OSXWebPlayer:
            case RuntimePlatform.OSXDashboardPlayer:
                // On macOS players and the editor, both fog distances are rewritten as 1 minus the
                // old value minus an offset. For example, a start distance of 0.2 becomes 0.65.
                RenderSettings.fogStartDistance = 1 - RenderSettings.fogStartDistance - 0.15f;
                RenderSettings.fogEndDistance = 1 - RenderSettings.fogEndDistance - 0.35f;
                break;

        }
    }

    private static void ResetTimer()
    {
        lastFrameNumber = Time.frameCount;
        lastHighFrameNumber = Time.frameCount;

        timerLow = new RealTimer(DecreaseInterval);
        timerHigh = new RealTimer(IncreaseInterval);

        lastLowTime = Time.realtimeSinceStartup;
    }

    public static void ManualUpdate()
    {
        int l = GetLevel();

        // PageDown and PageUp step one level within Min..Max and save the choice, even when
        // autotuning is off.
        if (l >= (int)MinQualityLevel + 1
            && Utils.GetKeyDown(KeyCode.PageDown))
        {
            SetQuality(l - 1, overrideQuality: true);
        }

        if (l < (int)MaxQualityLevel
            && Utils.GetKeyDown(KeyCode.PageUp))
        {
            SetQuality(l + 1, overrideQuality: true);
        }

        if (timerLow == null)
            return;

        float time = Time.realtimeSinceStartup;

        float realDiff = time - lastLowTime;

        // A frame gap over 0.25 s is passed to timerLow.Shift, at most 10 times in a row. The
        // eleventh long gap resets skipCount instead, so the long gaps after it are passed again.
        if (realDiff > 0.25f && skipCount < 10)
        {
            timerLow.Shift(realDiff);
            ++skipCount;
        }
        else
        {
            skipCount = 0;
        }

        lastLowTime = time;

        if (timerLow.IsEnded())
        {
            int frameDiff = Time.frameCount - lastFrameNumber;

            // Example: 100 frames in a 5-second window give 20 fps. That is below the limit of 30
            // with autotune on, and above the limit of 15 with it off.
            fpsLow = frameDiff / timerLow.duration;

            lastFrameNumber = Time.frameCount;
            timerLow = new RealTimer(DecreaseInterval);

            // The low-fps drop depends on AllowAutotuning, not on IsAutotuneQuality, which only
            // picks the limit.
            if (fpsLow < LowFpsLimit() && AllowAutotuning)
            {
                if (l >= (int)MinQualityLevel + 1)
                {
                    lastDecreaseTime = Time.realtimeSinceStartup;
                    --l;
                    SetQuality(l, overrideQuality: true);

                    string message = "Setting quality level to " + ((Quality)l) + " because of low fps " + fpsLow + " (Time: " + lastDecreaseTime + "/" + lastIncreaseTime +  ")";

                    // After lowering, vsync is set to at least every frame. At the minimum level
                    // with fps still low, vsync is switched off instead.
                    QualitySettings.vSyncCount = Mathf.Max(QualitySettings.vSyncCount, 1);

                    Debug.Log(message);
                }
                else
                {
                    QualitySettings.vSyncCount = 0;
                }
            }
        }

        // ResetTimer restarts both windows, so a finished high window also restarts the 5-second
        // low window.
        if (timerHigh.IsEnded() && AllowAutotuning)
        {
            int frameDiff = Time.frameCount - lastHighFrameNumber;

            fpsHigh = frameDiff / timerHigh.duration;

            ResetTimer();

            // A raise needs an average above 45 fps over the whole 60 s, autotune enabled, room
            // below MaxQualityLevel and no earlier automatic raise.
            if (IsAutotuneQuality() && fpsHigh > 45)
            {
                if (l < (int)MaxQualityLevel)
                {
                    if (increaseCount == 0)
                    {
                        int oldLevel = l;

                        ++l;

                        ++increaseCount;

                        lastIncreaseTime = Time.realtimeSinceStartup;
                        IncreaseMigration((Quality)l);
                        SetQuality(l, overrideQuality: true);

                        string message = "Setting quality level " + (Quality)oldLevel + " -> " + (Quality)l + " because of high fps " + fpsHigh;

                        QualitySettings.vSyncCount = Mathf.Max(QualitySettings.vSyncCount, 1);

                        Debug.Log(message);
                    }
                }
            }
        }
    }

    private static int LowFpsLimit()
    {
        // With autotune on, fps below 30 triggers a drop. Without it, fps must fall below 15.
        return IsAutotuneQuality() ? 30 : 15;
    }

    private static void IncreaseMigration(Quality qualityLevel)
    {
        if (!Migrations.ContainsKey(qualityLevel))
            Migrations.Add(qualityLevel, 0);
        ++Migrations[qualityLevel];
    }

    public static List<Quality> GetAllowedQualityLevels()
    {
        var qualities = new List<Quality>();

        // Steps the enum from Min to Max inclusive. The list is empty if Min is above Max.
        for (var q = MinQualityLevel; q <= MaxQualityLevel; ++q)
        {
            qualities.Add(q);
        }

        return qualities;
    }

    public static Quality GetQualityLevel()
    {
        return (Quality)GetLevel();
    }

    public static int GetLevel()
    {
        // Unity's level may lie outside the project's range, so every caller of GetLevel sees it
        // clamped.
        return Mathf.Clamp(QualitySettings.GetQualityLevel(), (int)MinQualityLevel, (int)MaxQualityLevel);
    }

    public static void OnChangeScene()
    {
        // Forgets the old scene's lights and the previous level, so the next UpdateQualitySettings
        // call at level 0–1 scans the new scene's lights.
        DisabledLights.Clear();
        addLightning = Color.black;

        PrevQuality = null;
    }

    #endregion

    #region Localization methods
    public static string Localize(Quality quality)
    {
        // The enum name serves as the localization key.
        return Localization.Localize(quality.ToString());
    }
    #endregion
}
