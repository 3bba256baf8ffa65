/*
 * Startup script for a comic-strip screen. It wires screen resizing, spawns the comic under the
 * center GUI panel, and lets Next step through it. The current game level loads when the comic
 * finishes or Skip is pressed, and Skip is revealed only after the level scene's asset bundle is
 * loaded.
 */
using System.Collections;
using UnityEngine;

public class ComixRunner : Script
{
	
	public Comix comixPrefab;
	public GameObject SkipButton;
	public GameObject NextButton;
	
	private Comix comix;

	/// <summary>
	/// Ignores the new size and fullscreen flag and only recomputes the GUI scale.
	/// </summary>
	public void ResizeScreen(Vector2 newScreenSize, bool isFullscreen)
	{
		GuiBase.UpdateResizeKoef(false);
	}
	
	void Start()
	{
		var so = GetComponent<ScreenManager>();
		if(so != null)
		{
			so.onScreenSizeChanged = ResizeScreen;

			GuiBase.CheckOrAddUIRoot();

			// Runs the resize once so the scale is set before the comic appears.
			so.ResizeScreen(); // init
		}
		
		ShowComix();
	}
	
	private void ShowComix()
	{
		comix = NGUITools.AddChild(GuiBase.PanelCenter, comixPrefab.gameObject).GetComponent<Comix>();
		if(SkipButton != null)
		{
			UIEventListener.Get(SkipButton).onClick = delegate (GameObject go)
			{
				LoadNextLevel();
			};
		}
		if (NextButton != null)
		{
			NGUITools.SetActive(NextButton.gameObject, true);
			UIEventListener.Get(NextButton).onClick = delegate(GameObject go)
		    {
				comix.SkipComixStep();
		    };
		}

		// LoadNextLevel is passed as the completion callback, so finishing the comic and pressing
		// Skip lead to the same level load.
		comix.StartComix(LoadNextLevel);
		StartCoroutine(ShowSkipButtonCoroutine());
	}

	private void LoadNextLevel()
	{
		Session.LoadCurrentGameLevel();
	}

	private IEnumerator ShowSkipButtonCoroutine()
	{
		// With no current level there is nothing to wait for, so Skip shows at once.
		if (Session.CurrentLevel != null)
		{
			while (!AssetBundleLoader.IsLoaded(Session.CurrentLevel.Scene))
			{
				yield return null; // wait for AssetLoader
			}
		}
		
		if(SkipButton != null)
		{
			NGUITools.SetActive(SkipButton.gameObject, true);
		}
	}
	
	/// <summary>
	/// Applies the GUI matrix and prints session errors on every GUI pass.
	/// </summary>
	private void OnGUI()
	{
		GuiBase.SetGuiMatrix();
		Session.PrintErrors();
	}
}
