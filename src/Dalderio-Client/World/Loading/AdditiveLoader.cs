/*
 * Loads a scene additively from a coroutine. If the asset bundle loader owns the scene, it waits
 * for that bundle to load. Otherwise it waits for the streamed level to be fully downloaded and
 * logs an error if it still cannot be loaded.
 */
using UnityEngine;
using System.Collections;

public class AdditiveLoader : MonoBehaviour {
    public void LoadScene(string scene) {
        StartCoroutine(LoadLevelWithProgress(scene));
    }

	IEnumerator LoadLevelWithProgress(string levelToLoad) {
        // Scenes that come from a bundle skip the streaming checks and load once the bundle
        // reports loaded.
        if (AssetBundleLoader.Owns(levelToLoad)) {
            while (!AssetBundleLoader.IsLoaded(levelToLoad)) {
                yield return null;
            }
            Application.LoadLevelAdditive(levelToLoad);
            yield break;
        }
        float progress;
        // Polls stream progress each frame until it reaches 1.
        do {
            progress = Application.GetStreamProgressForLevel(levelToLoad);
            yield return null;
        } while (progress < 1);
        // A level that is fully streamed yet not loadable is logged and not loaded.
        if (!Application.CanStreamedLevelBeLoaded(levelToLoad)) {
            Session.LogError("Cannot load level " + levelToLoad);
            yield break;
        }
        Application.LoadLevelAdditive(levelToLoad);
	}
}
