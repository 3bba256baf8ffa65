/*
 * Opens the game on a logo scene. It hooks screen resizing when a ScreenManager is present, then
 * reads a logo image from disk next to the build, or from the project in the editor, and shows it.
 * If reading the image fails, it starts loading the loader scene, once the bundle loader has it
 * ready or it is streamed in.
 */
using System.Collections;
using UnityEngine;

public class LogoScene : Script {

    public UITexture Logo;

    /// <summary>
    /// Both arguments are ignored; only the GUI scale factor is refreshed.
    /// </summary>
    public void ResizeScreen(Vector2 newScreenSize, bool isFullscreen) {
        GuiBase.UpdateResizeKoef(false);
    }

    /// <summary>
    /// Without a ScreenManager on this object, no resize hook or UI root setup happens.
    /// </summary>
    void LogoSceneManualStart() {
        var screenManager = GetComponent<ScreenManager>();
        if (screenManager != null) {
            screenManager.onScreenSizeChanged = ResizeScreen;
            GuiBase.CheckOrAddUIRoot();
            screenManager.ResizeScreen();
        }
    }

    void Start() {
        LogoSceneManualStart();

        string wwwUrl;		
		// Application.dataPath points inside the build: on macOS inside the app bundle's Contents
		// folder, so two levels up reaches the folder holding the app; on Windows the data folder,
		// so one level up reaches the folder holding the executable.
		string dataPath = Application.dataPath;
		if (Application.platform == RuntimePlatform.OSXPlayer) {
			dataPath += "/../../";
		} else if (Application.platform == RuntimePlatform.WindowsPlayer) {
			dataPath += "/../";
		}
		// The editor reads the logo from the project's GUI folder; builds read logo/logo.jpg
		// beside the build.
		if (Application.isEditor) {
			wwwUrl = @"file://" + dataPath + "/GUI/dalderio-logo.png";
		} else {
			wwwUrl = @"file://" + dataPath + "/logo/logo.jpg";
		}

        Debug.Log(wwwUrl);
        StartCoroutine(StartDownload(wwwUrl));
	}

    /// <summary>
    /// This coroutine calls StartLoader only when the read fails; on success it only sets the logo
    /// texture.
    /// </summary>
    IEnumerator StartDownload(string photo) {
        WWW www = new WWW(photo);
        yield return www;
        if (www.error != null) {
            Debug.Log(www.error);
            StartLoader();
        }
        else {
            Texture2D mTex = www.texture;
            if (mTex != null) {
                Logo.mainTexture = mTex;
            }
            // Disposed after the texture is taken.
            www.Dispose();
        }
    }

    public void StartLoader() {
        StartCoroutine(LoadLoader());
    }

    IEnumerator LoadLoader() {
        yield return StartCoroutine(WaitForLevel(new string[] { SceneManager.Loader }));
        // Works as a check: if the loader scene cannot be streamed, the coroutine ends without
        // loading.
        while (!Application.CanStreamedLevelBeLoaded(SceneManager.Loader)) {
            yield break;
        }
        yield return StartCoroutine(LoadSceneWithProgress(SceneManager.Loader));
    }

    IEnumerator LoadSceneWithProgress(string scene) {
        AsyncOperation async = Application.LoadLevelAsync(scene);
        while (async != null && !async.isDone) {
            yield return null;
        }
    }

    /// <summary>
    /// Waits until each level is ready. Levels owned by the asset bundle loader must report loaded;
    /// all others must be loadable as streamed levels. Checks repeat every frame until every level
    /// passes.
    /// </summary>
    IEnumerator WaitForLevel(params string[] levels) {
        while (!AssetBundleLoader.master) {
            yield return null;
        }
        
		while (true) {
			long downloadedBytes = 0;
            bool allOk = true;
            long totalSize = 0;
            foreach (var level in levels) {
                bool needLoad = AssetBundleLoader.Owns(level);
                totalSize += AssetBundleLoader.GetSceneSize(level);
                if (needLoad) {
                    allOk = allOk && AssetBundleLoader.IsLoaded(level);
                    downloadedBytes += (long)(AssetBundleLoader.GetProgress(level) * AssetBundleLoader.GetSceneSize(level));
                } else {
                    allOk = allOk && Application.CanStreamedLevelBeLoaded(level);
                    downloadedBytes += (long)(Application.GetStreamProgressForLevel(level) * AssetBundleLoader.GetSceneSize(level));
                }
            }
            if (allOk) {
				break;
			}
			yield return null;
		}
	}
}
