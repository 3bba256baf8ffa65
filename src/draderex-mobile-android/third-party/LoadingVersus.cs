/*
 * Runs the versus loading screen. Start registers prefabs, hooks resizing, hands StartLoading to
 * versusScreen as a callback and shows a random tip, and StartLoading then launches the coroutine
 * for Session.SceneToLoad. The coroutine waits for the bundle download or the streamed data, may
 * wait for a key press, then loads the scene asynchronously while reporting progress to Ping.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class LoadingVersus : LoadingCommon {
    public List<PrefabConfig> prefabConfig;
    public UILabel tooltip;
    public VersusScreen versusScreen;
    private long initialProgress = 0;

    // Use this for initialization
    void Start () {
        PrefabLibrary.Add(prefabConfig);
        LoadingCommonManualStart();
        if(Session.SceneToLoad == null) {
            Debug.Log("No scene to load!");
            // Without a requested scene the player is sent back to MainMenu instead of staying
            // here.
            Session.LoadScene("MainMenu", false);
            return;
        }
        // Start itself begins no load; the request is started by StartLoading, passed here as the
        // play callback.
        versusScreen.SetPlay(StartLoading);
        versusScreen.PrepareAnimation();
        if(Session.ShowHints) {
            string countString = Localization.Localize("tooltipCount");
            int count;
            if(int.TryParse(countString, out count)) {
                // Random.Range with ints excludes its upper bound, so a count of 5 picks one of
                // tooltip1 to tooltip5.
                string text = Localization.Localize("tipOfTheDay") + " " + Localization.Localize("tooltip" + UnityEngine.Random.Range(1, count+1));
                tooltip.text = text;
            } else {
                NGUITools.SetActive(tooltip.gameObject, false);
            }
        } else {
            NGUITools.SetActive(tooltip.gameObject, false);
        }
    }

    public void StartLoading() {
        if(!string.IsNullOrEmpty(Session.SceneToLoad)) {
            Debug.Log("Lets load " + Session.SceneToLoad);
            StartCoroutine(LoadLevelWithProgress(Session.SceneToLoad));
            // Clearing the request means a repeated StartLoading call logs and loads nothing.
            Session.SceneToLoad = string.Empty;
        } else {
            Debug.Log("Nothing to load. Go to main screen? " + Session.SceneToLoad);
        }
    }

    public void LoadScene(string scene) {
        // Stops any load already running before starting the new one; Session.SceneToLoad is left
        // untouched.
        StopAllCoroutines();
        StartCoroutine(LoadLevelWithProgress(scene));
    }

    private void SetProgress(float progress) {
        if(Progress != null) {
            Progress.value = (progress - initialProgress) / (1 - initialProgress);
        }
    }

    IEnumerator LoadLevelWithProgress(string levelToLoad) {
        bool showStreamProgress = true;
        var loadingTimer = new Timer(7);
        if(AssetBundleLoader.Owns(levelToLoad)) {
            Debug.Log("We own " + levelToLoad);
            showStreamProgress = false;
            NGUITools.SetActive(DownloadingLabel, true);
            NGUITools.SetActive(LoadingLabel, false);

            // Bundle bytes present now; with 40 of 100 present and 70 later, SetDownloadProgress
            // gets 30 of 60, or 0.5.
            initialProgress = AssetBundleLoader.GetDownloadedProgressBytes(levelToLoad);
            long totalSize = AssetBundleLoader.GetTotalProgressBytes(levelToLoad);
            while(!AssetBundleLoader.IsLoaded(levelToLoad)) {
                long downloadedBytes = AssetBundleLoader.GetDownloadedProgressBytes(levelToLoad);
                SetDownloadProgress(downloadedBytes - initialProgress, totalSize - initialProgress);
                // 30 of 100 new bytes gives 0.3 * 0.5 * 0.9 = 0.135 on Ping's scale.
                Ping.SetLoadingProgress((float)(downloadedBytes - initialProgress) / (float)(totalSize - initialProgress) * 0.5f * 0.9f);
                yield return null;
            }
            Session.Log("Loading cached scene " + levelToLoad);
        } else {
            showStreamProgress = false;
            if(DownloadingLabel != null) NGUITools.SetActive(DownloadingLabel, false);
            if(LoadingLabel != null) NGUITools.SetActive(LoadingLabel, true);
            float progress;
            do {
                progress = Application.GetStreamProgressForLevel(levelToLoad);
                SetProgress(progress);
                Ping.SetLoadingProgress(progress * 0.5f * 0.9f);
                yield return null;
            } while (progress + 0.0001f < 1f);
            if(!Application.CanStreamedLevelBeLoaded(levelToLoad)) {
                Session.LogError("Cannot load level " + levelToLoad);
                Session.LoadScene("MainMenu", false);
                yield break;
            }
        }
        if(Session.ShowHints && !showStreamProgress) {
            SetProgress(1f);
            DownloadingLabel.GetComponent<UILabel>().text = Localization.Localize("pressAnyKey");
            TweenAlpha tweenAlpha = TweenAlpha.Begin(DownloadingLabel.gameObject, 0.5f, 0);
            tweenAlpha.style = UITweener.Style.PingPong;
            tweenAlpha.from = 1;
            while(Session.ShowHints && !loadingTimer.IsEnded() && !Input.anyKey) yield return null;
        }
        AsyncOperation async = Application.LoadLevelAsync(levelToLoad);
        while(async != null && !async.isDone) {
            if(showStreamProgress) {
                SetProgress(showStreamProgress ? 0.5f + async.progress/2f : async.progress);
            }
            // Both branches above clear showStreamProgress, so Ping gets (0.5 + p * 0.5) * 0.9; at
            // p = 0.5 that is 0.675.
            Ping.SetLoadingProgress(showStreamProgress ? async.progress * 0.9f : (0.5f + async.progress * 0.5f) * 0.9f);
            yield return null;
        }
    }

    void OnGUI() {
        GuiBase.SetGuiMatrix();
        // Session errors are printed only while the active level is named LoadingVersus.
        if(Application.loadedLevelName == "LoadingVersus") {
            Session.PrintErrors();
        }
    }
}
