/*
 * Runs the loading screen: Start registers prefabs, hooks screen resizing, shows a random
 * localized tip and starts a coroutine for Session.SceneToLoad. The coroutine waits for the
 * scene's asset bundle download or its streamed data, may then wait for a key press, and then
 * loads the scene asynchronously. Ping gets 0 to 0.45 during the first phase and 0.45 to 0.9
 * during the scene load.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Loading : LoadingCommon {
	public List<PrefabConfig> prefabConfig;
    public UILabel tooltip;
    /// <summary>
    /// Bundle bytes already present when loading began; with 40 of 100 present and 70 now,
    /// SetDownloadProgress gets 30 of 60, or 0.5.
    /// </summary>
    private long initialProgress = 0;

	// Use this for initialization
	void Start () {
		PrefabLibrary.Add(prefabConfig);
        LoadingCommonManualStart();
        // A null scene only logs and returns; an empty one skips the load but still sets up the
        // tip.
        if(Session.SceneToLoad == null) {
            Debug.Log("No scene to load!");
            return;
        }
        if(!string.IsNullOrEmpty(Session.SceneToLoad)) {
            StartCoroutine(LoadLevelWithProgress(Session.SceneToLoad));
            Session.SceneToLoad = string.Empty;
        }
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

    public void LoadScene(string scene) {
        StopAllCoroutines();
        StartCoroutine(LoadLevelWithProgress(scene));
    }

    private void SetProgress(float progress) {
        if(Progress != null) {
            // While initialProgress is 0, as on the streamed path, this writes the raw progress to
            // the slider.
            Progress.value = (progress - initialProgress) / (1 - initialProgress);
        }
    }

    IEnumerator LoadLevelWithProgress(string levelToLoad) {
        bool showStreamProgress = true;
        var loadingTimer = new Timer(7);
        if(AssetBundleLoader.Owns(levelToLoad)) {
            showStreamProgress = false;
            NGUITools.SetActive(DownloadingLabel, true);
            NGUITools.SetActive(LoadingLabel, false);

            initialProgress = AssetBundleLoader.GetDownloadedProgressBytes(levelToLoad);
            long totalSize = AssetBundleLoader.GetTotalProgressBytes(levelToLoad);
            while(!AssetBundleLoader.IsLoaded(levelToLoad)) {
                long downloadedBytes = AssetBundleLoader.GetDownloadedProgressBytes(levelToLoad);
                SetDownloadProgress(downloadedBytes - initialProgress, totalSize - initialProgress);
                // 30 of 100 new bytes gives 0.3 * 0.5 * 0.9 = 0.135 on Ping's scale.
                Ping.SetLoadingProgress((float)(downloadedBytes - initialProgress) / (float)(totalSize - initialProgress) * 0.5f * 0.9f);
                yield return null;
            }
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
            } while (progress < 1f && !Application.CanStreamedLevelBeLoaded(levelToLoad) );
            if(!Application.CanStreamedLevelBeLoaded(levelToLoad)) {
                Session.LogError("Cannot load level " + levelToLoad);
                Session.LoadScene("MainMenu", false);
                yield break;
            }
        }
        if(Session.ShowHints && !showStreamProgress) {
            SetProgress(1f);
            NGUITools.SetActive(DownloadingLabel, true);
            NGUITools.SetActive(LoadingLabel, false);
            DownloadingLabel.GetComponent<UILabel>().text = Localization.Localize("pressAnyKey");
            TweenAlpha tweenAlpha = TweenAlpha.Begin(DownloadingLabel.gameObject, 0.5f, 0);
            tweenAlpha.style = UITweener.Style.PingPong;
            tweenAlpha.from = 1;
            while(Session.ShowHints && !loadingTimer.IsEnded() && !Input.anyKey) yield return null;
            NGUITools.SetActive(DownloadingLabel, false);
            NGUITools.SetActive(LoadingLabel, true);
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
        // Session errors are printed only while the active level is named Loading.
        if(Application.loadedLevelName == "Loading") {
            Session.PrintErrors();
        }
    }
}
