/*
 * Popup that tries to raise an artifact by one level for gold or rubies. It shows the current and
 * next level, their stats, both prices and the success chance. SetArtifact loads the artifact and
 * works out the target level, then UpdateWindow fills the labels, and ManualStart wires the two
 * buttons to Sharpen. Sharpen checks that the player can pay and plays a progress animation. Only
 * when the slider tween ends does it ask the session player to attempt the upgrade. Success plays
 * effects and shows a result popup; failure unequips the artifact, plays an explosion and offers
 * to reopen this popup.
 */
using System;
using UnityEngine;

public class SharpenPopup : IngamePopup
{
    /// <summary>
    /// Seconds that the progress bar and sprite fade take for a gold upgrade. Ruby upgrades use 0.5
    /// s instead.
    /// </summary>
    private const float TimeToSharpen = 1.5f;
    public UILabel sharpenButtonGoldLabel;
    public UIImageButton sharpenButtonGold;
    public UILabel sharpenButtonRubyLabel;
    public UIImageButton sharpenButtonRuby;
    public UILabel oldLvlLabel;
    public UILabel oldLvlDescr;
    public UILabel newLvlLabel;
    public UILabel newLvlDescr;
    public UILabel breakLabel;
    public UILabel artifactName;
    public UISprite Artifact1;
    public UISprite Artifact2;
    public UISlider progress;
    public ParticleSystem explosion;
    public ParticleSystem successParticles;
    public GameObject successIcon;
    public AudioClip processSound;
    public AudioClip successSound;
    public AudioClip failedSound;
    private StandartItemSlot currentSlot;
    private Artifact artifact;
    private ArtifactKind artifactKind;
    private ArtifactsConfig artifactsConfig;
    /// <summary>
    /// Level the upgrade would reach. When it equals the current level, UpdateWindow and Sharpen
    /// treat the artifact as unable to be upgraded.
    /// </summary>
    private int nextLevel;

    internal void SetArtifact(Artifact item)
    {
        if (item != null)
        {
            artifact = item;
            currentSlot = artifact.CurrentSlot;
            artifactKind = item.ArtifactKind;
            artifactsConfig = item.Config;
            nextLevel = artifact.Level + 1;
            // The cap only applies when the next level would pass the max. Level 5 with max 5
            // gives 6, which becomes Math.Max(5, 5) = 5, marking it as maxed. Level 7 with max 5
            // keeps 7.
            if (nextLevel > artifactsConfig.MaxArtifactLevel) {
                nextLevel = Math.Max(artifact.Level, artifactsConfig.MaxArtifactLevel);
            }
            // Clearing the bar keeps a reused popup from showing the previous attempt's full bar.
            // UpdateWindow fills it again if the artifact is maxed.
            progress.value = 0;
            UpdateWindow();
        } else    
            Debug.Log("Set Artifact = null :(");
    }

    private void UpdateWindow()
    {
        Artifact1.spriteName = artifactKind.ToString();
        Artifact2.spriteName = artifactKind.ToString();
        artifactName.text = Localization.Localize(artifactKind.ToString());
        oldLvlLabel.text = artifact.Level.ToString();
        newLvlLabel.text = nextLevel.ToString();
        oldLvlDescr.text = artifact.GetStatsDescription(Session.sessionPlayer, 0);
        newLvlDescr.text = artifact.GetStatsDescription(Session.sessionPlayer, nextLevel);
        if (nextLevel > artifact.Level) {
            sharpenButtonGoldLabel.text = String.Format(Localization.Localize("SharpenForGold"),
                artifact.GetUpgradeCost());
            NGUITools.SetActive(sharpenButtonRuby.gameObject, true);
            // The ruby price is the gold upgrade cost converted through IntegrationService, so
            // both buttons price the same upgrade.
            int rubiesCost = IntegrationService.GetGoldCostInRubies(artifact.GetUpgradeCost());
            sharpenButtonRubyLabel.text = String.Format(Localization.Localize("SharpenForRuby"), rubiesCost);
            // The probability is multiplied by 100 for the format string, so 0.35 is shown as 35.
            breakLabel.text = String.Format(Localization.Localize("SharpenSuccessProbability"),
                Session.sessionPlayer.GetArtifactUpgradeProbability(artifact) * 100);
        }
        else {
            // At max level the bar is shown full, the ruby button is hidden, and the gold button's
            // label reads as unavailable.
            progress.value = 1;
            sharpenButtonGoldLabel.text = Localization.Localize("SharpenUnavailable");
            NGUITools.SetActive(sharpenButtonRuby.gameObject, false);
            breakLabel.text = Localization.Localize("SharpenUnavailableDescr");
        }
    }

    private void Sharpen(bool forRubies = false)
    {
        // At max level a click hides this popup and shows the max-level popup with Close as its
        // callback. Nothing is charged or animated.
        if (artifact != null && nextLevel <= artifact.Level)
        {
            SlowHide(false);
            ShowMaxPopup(Close);
            return;
        }

        if (forRubies)
        {
        	int rubiesCost = IntegrationService.GetGoldCostInRubies(artifact.GetUpgradeCost());
			// If the player is short of rubies, the payment window opens and the method stops
			// before any animation or upgrade attempt.
			if (!Session.IntegrationService.Fits(WealthType.RUBIES,rubiesCost))
			{
				GuiBase.OpenPaymentWindow(null);
				return;
			}
        } else {

			int cost = artifact.GetUpgradeCost();
			// If the player is short of gold, the gold payment window opens with the required
			// cost. Its callback is StartAnimation, not Sharpen.
			if (!Session.sessionPlayer.EnoughGold(cost))
			{
				GuiBase.OpenGoldPaymentWindow(cost, "YouNeedMoreGoldDescr2", delegate { StartAnimation(); });
				return;
			}
        }
		
        // Buttons stay disabled for the whole attempt. The success path enables them again unless
        // the artifact reached max level, and the failure path enables them after its popup.
        DisableButtons();
        Utils.PlaySound(processSound);

        // The sprite is reset to white because a failed attempt tints it black.
        Artifact2.color = Color.white;
		float sharpenTime = TimeToSharpen;
		if (forRubies) 
		{
			sharpenTime = 0.5f;
		}
        // Both tweens run from 0 to 1 over sharpenTime, so the upgraded sprite fades in while the
        // slider fills.
        TweenAlpha tweenAlpha = TweenAlpha.Begin(Artifact2.gameObject, sharpenTime, 1);
        tweenAlpha.from = 0;
        TweenSliderValue tweenProgress = TweenSliderValue.Begin(progress.gameObject, sharpenTime, 1, null);
        tweenProgress.from = 0;
        // The real upgrade attempt runs only when the slider tween finishes. Set replaces any
        // handler left on onFinished by an earlier attempt.
        EventDelegate.Set(tweenProgress.onFinished, delegate
        {
            // TryToUpgradeArtifact decides the outcome and is told whether rubies were chosen. The
            // session is saved to the server in both branches.
            if (Session.sessionPlayer.TryToUpgradeArtifact(artifact, forRubies))
            {
                Session.SaveToServer(false, true, false);
                Utils.PlaySound(successSound);
                NGUITools.SetActive(successIcon, true);
                // The icon tweens are enabled and reset so they replay from the start on every
                // success.
                successIcon.GetComponent<TweenAlpha>().enabled = true;
                successIcon.GetComponent<TweenAlpha>().Reset();
                successIcon.GetComponent<TweenScale>().enabled = true;
                successIcon.GetComponent<TweenScale>().Reset();
                successParticles.gameObject.SetActive(true);
                successParticles.Play();
                successParticles.loop = false;
                // When the icon's scale tween ends, the result popup opens. Its callback reloads
                // the artifact so the labels show the new level, then shows the max-level popup if
                // that level has been reached.
                EventDelegate.Set(successIcon.GetComponent<TweenScale>().onFinished, delegate
                {
                    GuiBase.ShowArtifactPopup(artifact, delegate
                    {
                        SetArtifact(artifact);
                        if (artifact.Level >= artifactsConfig.MaxArtifactLevel)
                        {
                            ShowMaxPopup(Close);
                        }
                    },
                        ArtifactPopup.PopupType.ArtifactSharpenDone,
                        Localization.Localize("SharpenDone"),
                        Localization.Localize("SharpenDoneDescr"),
                        "sharpen-orange");
                    // This check runs at once, while the result popup is open. A maxed artifact
                    // fades this popup out instead of enabling the buttons again.
                    if (artifact.Level >= artifactsConfig.MaxArtifactLevel)
                    {
                        SlowHide(false);
                    }
                    else
                    {
                        EnableButtons();
                    }
                }, true);
            }
            else
            {
                // On failure the artifact is unequipped before the save. SetArtifact then redraws
                // the window from the artifact's current state.
                EquipmentScreen.UnequipArtifact(artifact);
                Session.SaveToServer(false, true, false);
                Utils.PlaySound(failedSound);
                SetArtifact(artifact);
                explosion.gameObject.SetActive(true);
                explosion.Play();
                explosion.loop = false;
                // The sprite turns black over 0.5 s, then the failure popup opens. Its extra
                // action reopens a sharpen popup for the same artifact, passing this popup's
                // onClose on.
                TweenColor failedTween = TweenColor.Begin(Artifact2.gameObject, 0.5f, Color.black);
                EventDelegate.Set(failedTween.onFinished,
                    delegate
                    {
                        GuiBase.ShowArtifactPopup(artifact, Close, ArtifactPopup.PopupType.ArtifactSharpenFailed,
                            Localization.Localize("SharpenFailed"), Localization.Localize("SharpenFailedDescr"),
                            "sharpen-blue", true, false, () => GuiBase.ShowSharpenPopup(artifact, onClose));
                        EnableButtons();
                    }, true);
            }
            // Runs after either outcome so the slot showing the artifact refreshes. currentSlot is
            // null when the artifact had no current slot at SetArtifact time.
            if (currentSlot != null)
            {
                currentSlot.UpdateArtifact();
            }
        }, true);
    }

    private void ShowMaxPopup(Action action)
    {
        // Shows the max-level texts for this artifact. The action is handed to ShowArtifactPopup
        // as its callback, and every caller here passes Close.
        GuiBase.ShowArtifactPopup(artifact, action, ArtifactPopup.PopupType.ArtifactSellFailed,
            Localization.Localize("SharpenMax"), Localization.Localize("SharpenMaxDescr"), "sharpen-orange");
    }

    protected override void ManualStart()
    {
        // Assigning onClick replaces any earlier handler, so each button triggers exactly one
        // Sharpen call per click.
        UIEventListener.Get(sharpenButtonGold.gameObject).onClick = delegate(GameObject a) { Sharpen(false); };
        UIEventListener.Get(sharpenButtonRuby.gameObject).onClick = delegate(GameObject a) { Sharpen(true); };
    }
}
