/*
 * Base for the loading screens, holding their slider and label references:
 * LoadingCommonManualStart hooks a ScreenManager's size changes to ResizeScreen and triggers one
 * resize, and SetDownloadProgress fills the slider and the megabyte label.
 */
using UnityEngine;

public class LoadingCommon : Script {
	public UISlider Progress;
	public GameObject Loading;
	public GameObject LoadingLabel;
	public GameObject DownloadingLabel;
    public LanguageSelectorSmall SmallMenu;

    public void ResizeScreen(Vector2 newScreenSize, bool isFullscreen){
		GuiBase.UpdateResizeKoef(false);
        SyncFullScreen();
	}

	protected void LoadingCommonManualStart(){
		var screenManager = GetComponent<ScreenManager>();
		if (screenManager != null) {
			screenManager.onScreenSizeChanged = ResizeScreen;
		    GuiBase.CheckOrAddUIRoot();
            screenManager.ResizeScreen();
		}
	}

    internal void SyncFullScreen() {
        if(SmallMenu) SmallMenu.SyncFullScreen();
    }

    protected void SetDownloadProgress(long downloaded, long total) {
        Progress.value = (float) downloaded / (float) total;

        string downloadedMb = Utils.ToMb(downloaded);
        string totalMb = Utils.ToMb(total);
        // The localized DownloadedMb template receives downloaded then total megabytes as its two
        // format arguments.
        DownloadingLabel.GetComponent<UILabel>().text = string.Format(Localization.Localize("DownloadedMb"), downloadedMb, totalMb);
    }
}
