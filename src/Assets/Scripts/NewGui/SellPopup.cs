/*
 * Popup for selling one artifact. SetArtifact must be called first to store the artifact and fill
 * the labels, and the button wired in ManualStart then runs Sell. Sell plays a half-second
 * progress animation, and only when it finishes does it ask the session player to sell. Success
 * saves, plays effects and shows the sold popup with Close as its callback; failure darkens the
 * image, closes this popup and shows a failure popup. In both cases the artifact's former slot is
 * refreshed.
 */
using System;
using UnityEngine;

public class SellPopup : IngamePopup
{

    /// <summary>
    /// Length in seconds of the progress, overlay and durability tweens that run before the actual
    /// sale.
    /// </summary>
    private const float TimeToSell = 0.5f;

    public UILabel sharpenButtonGoldLabel;
    public UIImageButton sharpenButtonGold;
    public UILabel oldLvlLabel;
    public UILabel newLvlLabel;
    public UILabel breakLabel;
    public UILabel artifactName;
    public UISprite Artifact1;
    public UISprite Artifact2;
    public UISlider progress;
    public ParticleSystem successParticles;
    public GameObject successIcon;
    public UISprite durability;
	public AudioClip processSound;
	public AudioClip successSound;
	public AudioClip failedSound;

    /// <summary>
    /// Captured in SetArtifact before the sale, so the original slot can still be refreshed
    /// afterward.
    /// </summary>
    private StandartItemSlot currentSlot;

    private Artifact artifact;
    private ArtifactKind artifactKind;

    /// <summary>
    /// A null item is only logged, and the previous artifact and labels stay in place; otherwise
    /// the progress bar is reset to 0.
    /// </summary>
    internal void SetArtifact(Artifact item)
    {
        if (item != null)
        {
            artifact = item;
            currentSlot = artifact.CurrentSlot;
            artifactKind = item.ArtifactKind;
            progress.value = 0;
            UpdateWindow();    
        }
        else
        {
            Debug.Log("Set Artifact = null :(");
        }
        
    }

    private void UpdateWindow()
    {
        Artifact1.spriteName = artifactKind.ToString();
        artifactName.text = Localization.Localize(artifactKind.ToString());
        oldLvlLabel.text = artifact.Level.ToString();
        // newLvlLabel receives the sell price, and the button text formats the same price into the
        // localized SellArtifactForGold string.
        newLvlLabel.text = artifact.GetSellPrice().ToString();
        sharpenButtonGoldLabel.text = string.Format(Localization.Localize("SellArtifactForGold"), artifact.GetSellPrice());
           
        
    }

    private void Sell()
    {
        DisableButtons();
        Utils.PlaySound(processSound);
        Artifact2.color = Color.white;
        TweenAlpha durabilityDisplayTweener = TweenAlpha.Begin(durability.gameObject, TimeToSell, 1);
        durabilityDisplayTweener.from = 0;
        TweenAlpha Artifact2Tweener = TweenAlpha.Begin(Artifact2.gameObject, TimeToSell, 1);
        Artifact2Tweener.from = 0;
		TweenSliderValue progressTweener = TweenSliderValue.Begin(progress.gameObject, TimeToSell, 1);
        progressTweener.from = 0;
        EventDelegate.Set(progressTweener.onFinished, () =>
        {
            // The sale happens only here, after the progress tween completes, and a missing
            // session player counts as a failure.
            if (Session.sessionPlayer != null && Session.sessionPlayer.SellArtifact(artifact))
            {
                Session.SoftSave();
                Utils.PlaySound(successSound);
                Debug.Log("Finished! Prodano!");
                NGUITools.SetActive(successIcon, true);
                successIcon.GetComponent<TweenAlpha>().enabled = true;
                successIcon.GetComponent<TweenAlpha>().Reset();
                successIcon.GetComponent<TweenScale>().enabled = true;
                successIcon.GetComponent<TweenScale>().Reset();
                successParticles.gameObject.SetActive(true);
                successParticles.Play();
                successParticles.loop = false;
                // The sold popup opens only after the success icon's scale tween finishes, with
                // Close passed as its close callback.
                EventDelegate.Set(successIcon.GetComponent<TweenScale>().onFinished, () =>
                {
                    ShowSoldPopup(Close);
                }, true);
            }
            else
            {
                Utils.PlaySound(failedSound);
                Debug.Log("Finished! Ne vishlo prodatj!");
                // The window is refilled from the same artifact before the overlay fades to black;
                // then this popup closes and the failure popup opens.
                SetArtifact(artifact);
                TweenColor colorTween = TweenColor.Begin(Artifact2.gameObject, 0.5f, Color.black);
                EventDelegate.Set(colorTween.onFinished, () =>
                {
                    Close();
                    GuiBase.ShowArtifactPopup(artifact, null, ArtifactPopup.PopupType.ArtifactSellFailed, Localization.Localize("SellFailed"), Localization.Localize("SellFailedDescr"), "gold-icon");
                }, true);
            }
            Debug.Log("Current slot:");
            Debug.Log(currentSlot);
            if (currentSlot != null)
            {
                currentSlot.UpdateArtifact();
            }
            
        }, true);



    }

    private void ShowSoldPopup(Action closeDelegate)
    {
        GuiBase.ShowArtifactPopup(artifact,  closeDelegate, ArtifactPopup.PopupType.ArtifactSellDone, Localization.Localize("SellDone"), string.Format(Localization.Localize("SellDoneDescr"), artifact.GetSellPrice()), "gold-icon");
    }


    protected override void ManualStart()
    {
        UIEventListener.Get(sharpenButtonGold.gameObject).onClick = go =>
        {
            Sell();
        };

    }
}
