/*
 * Builds and animates the win screen. If no screen is set, the prefab is instantiated under the
 * central GUI panel. The menu button and stats window are first placed off-screen and the logo is
 * enlarged. The logo then fades in while shrinking, and when that ends the menu, logo and stats
 * slide into place. The stats label reports the completed campaign and, if enabled, that endless
 * mode was unlocked. Clicking the menu button loads the main menu scene.
 */
using UnityEngine;

public class FinalScreen : Script {

    public GameObject winScreenPrefab;

    internal Transform winScreen;

    void Start() {
        GuiBase.CheckOrAddUIRoot();
        // An already assigned winScreen is reused rather than instantiated again.
        if (winScreen == null) {
            winScreen = NGUITools.AddChild(GuiBase.PanelCenter, winScreenPrefab).transform;
        }

        winScreen.localPosition = new Vector3(0, 0, 0);
        winScreen.localRotation = Quaternion.Euler(0, 0, 0);

        // Start positions: the menu sits one screen width to the left and the stats window one
        // screen height below centre. The logo starts at 12 times its size.
        winScreen.FindChild("MainMenu").localPosition = new Vector3(-GuiBase.screenWidth, -290, 30);
        winScreen.FindChild("StatsWindow").localPosition = new Vector3(0, -GuiBase.screenHeight, 0);
        winScreen.FindChild("Logo").localPosition = new Vector3(0, 0, 0);
        winScreen.FindChild("Logo").localScale = new Vector3(12, 12, 12);

        float time = .5f;
        float logo2nd = 1;
        // Over 0.5 s the logo text fades from 0 to 1 while the logo scales from 12 down to 1 with
        // ease-in.
        var alpha = TweenAlpha.Begin(winScreen.FindChild("Logo").FindChild("Text").gameObject, time, 1);
        alpha.from = 0;
        var scale = TweenScale.Begin(winScreen.FindChild("Logo").gameObject, time, new Vector3(1, 1, 1));
        scale.method = UITweener.Method.EaseIn;
        // Fires when the scale tween ends, so the slide-ins follow the logo shrink.
        EventDelegate.Set(scale.onFinished, delegate() {
            TweenPosition position;
            position = TweenPosition.Begin(winScreen.FindChild("MainMenu").gameObject, logo2nd, new Vector3(0, -290, 30));
            position.method = UITweener.Method.EaseInOut;
            // UITweener.current is the scale tween that just finished, which sits on the Logo
            // object, so this moves the logo up to y 212.
            position = TweenPosition.Begin(UITweener.current.gameObject, logo2nd, new Vector3(0, 212, 0));
            position.method = UITweener.Method.EaseInOut;
            position = TweenPosition.Begin(winScreen.FindChild("StatsWindow").gameObject, logo2nd, new Vector3(0, -25, 0));
            position.method = UITweener.Method.EaseInOut;
        });
        var label = winScreen.FindChild("StatsWindow").FindChild("Label").GetComponent<UILabel>();
        if (Session.CurrentCampaignConfig != null) {
            // Replaces the label text only when a campaign config is present; otherwise the
            // prefab's text stays.
            label.text = Utils.LocalizeFormat("CampaignCompleted", Localization.Localize(Session.CurrentCampaignConfig.Campaign.ToString()));
        }
        // Appended after the campaign line, so both lines show when endless mode is enabled.
        if (Session.CurrentCampaignConfig != null && Session.CurrentCampaignConfig.IsEndlessEnabled()) {
            label.text += "\n" + Localization.Localize("EndlessModeUnlocked");
        }

        UIEventListener.Get(winScreen.FindChild("MainMenu").gameObject).onClick = delegate(GameObject go) {
            Session.LoadScene(SceneManager.MainMenu);
        };
    }
}
