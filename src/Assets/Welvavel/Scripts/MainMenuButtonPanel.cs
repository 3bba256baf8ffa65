/*
 * Fades the loading object to transparent over half a second, then deactivates it once the fade
 * finishes.
 */
using UnityEngine;

public class MainMenuButtonPanel : MonoBehaviour {
	public UIButton buttonPrefab;
	public UIButton bigButtonPrefab;

	public GameObject loading;
	
	internal void HideLoading(){
		TweenAlpha t = TweenAlpha.Begin(loading, 0.5f, 0f);
		EventDelegate.Set(t.onFinished, delegate() {
			NGUITools.SetActive(loading, false);
		});
	}

}
