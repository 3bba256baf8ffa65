/*
 * Drives the loader scene. It records the scenes needed at start, applies the project config and
 * starts shared loading logic. If a comic prefab is set, it plays the comic and wires the skip and
 * skip-step buttons. Otherwise it shows the loading view and loads the main menu at once. Main
 * menu loading first waits until every start scene has been downloaded through the asset bundle
 * loader, with progress shown in bytes, and then loads the scene asynchronously. OnGUI prints a
 * downloaded-megabytes counter while the skip button is hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unified loading screen.
/// </summary>
public class LoaderUI : LoadingCommon {

    public ProjectConfig ProjectConfig;

    /// <summary>
    /// Prefab of comix scene.
    /// </summary>
    public Comix comixPrefab;

    /// <summary>
    /// Parent PanelCenter object for comix animation.
    /// </summary>
    public GameObject PanelCenter;

    /// <summary>
    /// Skip button for comix animation.
    /// </summary>
    public GameObject SkipButton;

    /// <summary>
    /// Skip step button for initial comix animation.
    /// </summary>
    public GameObject SkipStepButton;

    Comix comix;

    /// <summary>
    /// Filled in Start with the instant scenes, the main menu and the loading scene. Together these
    /// are what must be downloaded before the main menu loads.
    /// </summary>
    List<string> startScenes = new List<string>();

    void Start() {
        foreach (var scene in BuildSetup.InstantScenes) {
            startScenes.Add(scene.Key);
        }
        startScenes.Add(SceneManager.MainMenu);
        startScenes.Add(SceneManager.Loading);

        // The project config is applied before the shared loading start runs.
        GlobalSetup.SetProjectConfig(ProjectConfig);

        LoadingCommonManualStart();
        StatisticCollector.GameStart();

        // The comic or the direct load only happens when the active scene is the loader scene.
        if (Application.loadedLevelName == SceneManager.Loader) {
            if (comixPrefab != null) {
                ShowComix();
                // The skip button stays hidden until the main menu bundle is loaded.
                StartCoroutine(ShowSkipButtonCoroutine());
            }
            else {
                NGUITools.SetActive(Loading.gameObject, true);
                StartCoroutine(LoadMainMenu());
            }
        }
        SyncFullScreen();
    }

    IEnumerator ShowSkipButtonCoroutine() {
        while (!AssetBundleLoader.IsLoaded(SceneManager.MainMenu)) {
            yield return null;
        }
        NGUITools.SetActive(SkipButton.gameObject, true);
    }

    IEnumerator LoadMainMenu() {
        StartLoading();
        // Blocks until every start scene reports loaded.
        yield return StartCoroutine(WaitForLevel(startScenes));
        // Works as a check: if the main menu still cannot be streamed, the coroutine ends without
        // loading it.
        while (!Application.CanStreamedLevelBeLoaded(SceneManager.MainMenu)) {
            yield break;
        }
        yield return StartCoroutine(LoadSceneWithProgress(SceneManager.MainMenu));
    }

    /// <summary>
    /// Hides both skip buttons, shows the loading view and ends the comic if one is running.
    /// </summary>
    void StartLoading() {
        NGUITools.SetActive(SkipStepButton.gameObject, false);
        NGUITools.SetActive(SkipButton.gameObject, false);
        NGUITools.SetActive(Loading.gameObject, true);
        if (comix != null) {
            comix.Finish();
        }
    }

    void ShowComix() {
        // Instantiated under the GuiBase central panel.
        comix = NGUITools.AddChild(GuiBase.PanelCenter, comixPrefab.gameObject).GetComponent<Comix>();
        var paged = comix as InitialComixPaged;
        if (paged != null) {
            // Must be set before StartComix so page loading can toggle the button from the start.
            paged.SkipStepButton = SkipStepButton;
        }
        // When the comic ends, the main menu load starts.
        comix.StartComix(() => StartCoroutine(LoadMainMenu()));

        // Skipping the whole comic goes through the same loading path as the comic ending.
        UIEventListener.Get(SkipButton).onClick = delegate(GameObject go) {
            StartLoading();
            StartCoroutine(LoadMainMenu());
        };

        if (SkipStepButton != null) {
            if (paged != null) {
                // Sets the step button's first visibility from the loaded-page state.
                paged.CheckSkipButton();
            }
            UIEventListener.Get(SkipStepButton).onClick = delegate(GameObject go) {
                comix.SkipComixStep();
            };
        }
    }

    IEnumerator LoadSceneWithProgress(string scene) {
        NGUITools.SetActive(DownloadingLabel, false);
        NGUITools.SetActive(LoadingLabel, true);
        AsyncOperation async = Application.LoadLevelAsync(scene);
        while (async != null && !async.isDone) {
            // Progress bar follows the async load progress each frame.
            Progress.value = async.progress;
            yield return null;
        }
    }

    IEnumerator WaitForLevel(List<string> levels) {
        // Waits until AssetBundleLoader.master evaluates true before querying any sizes.
        while (!AssetBundleLoader.master) {
            yield return null;
        }
        NGUITools.SetActive(DownloadingLabel, true);
        NGUITools.SetActive(LoadingLabel, false);
        while (true) {
            bool allOk;
            long totalSize;
            long downloadedBytes = GetDownloadProgress(levels, out allOk, out totalSize);
            SetDownloadProgress(downloadedBytes, totalSize);
            if (allOk) {
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Sums sizes and weighted progress over all levels, and allOk is true only if every level is
    /// loaded. Example: sizes 100 and 300 with progress 0.5 and 1 give 350 downloaded out of 400.
    /// Each product is truncated to a whole byte.
    /// </summary>
    private static long GetDownloadProgress(List<string> levels, out bool allOk, out long totalSize) {
        long downloadedBytes = 0;
        allOk = true;
        totalSize = 0;
        foreach (var level in levels) {
            totalSize += AssetBundleLoader.GetSceneSize(level);
            allOk = allOk && AssetBundleLoader.IsLoaded(level);
            downloadedBytes += (long)(AssetBundleLoader.GetProgress(level) * AssetBundleLoader.GetSceneSize(level));
        }
        return downloadedBytes;
    }

    void OnGUI() {
        GuiBase.SetGuiMatrix();
        if (Application.loadedLevelName == SceneManager.Loader) {
            // The download counter is drawn only while SkipButton is inactive.
            if (!SkipButton.gameObject.activeSelf) {
                bool allOk;
                long totalSize;
                long downloadedBytes = GetDownloadProgress(startScenes, out allOk, out totalSize);
                GUILayout.Label(Utils.LocalizeFormat("DownloadedMb",
                    Utils.ToMb(downloadedBytes), Utils.ToMb(totalSize)));
            }
            Session.PrintErrors();
        }
    }
}
