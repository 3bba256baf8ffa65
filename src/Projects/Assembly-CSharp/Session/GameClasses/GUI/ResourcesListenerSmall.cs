/*
 * Shows one resource as a compact label, optionally with an orb, icon, click target and lives
 * countdown, using the same listener registry as the full widget. Awake picks the label, registers
 * the widget and binds the button to the action for its resource type, and OnEnable then fills the
 * text instantly. Later UpdateResources calls pass instant as false, so changed values animate.
 * Numbers count up through TweenLabelText, and the widget pulses through AnimateListener. Format,
 * when set, wraps every value shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using game.factories;
using engine.utils;
using game.logic;
using engine.session;
using game.util;
using game.view;
using game.models;
using game.services.integration;
using Random = UnityEngine.Random;

/**
 * Listener object to control fields when resources change (or appear in inventory). Drives view updates.
 * This class should only be attached to resource listener objects (GUI functionality).
 */
public class ResourcesListenerSmall : IResourcesListener
{
    #region Private fields
    private const float ResourceGenerationInfoPeriod = 60.0f;
    #endregion
    #region Public fields - root transforms
    /// <summary>
    /// Label written by SetText. When left unset, Awake uses a UILabel on this object, and without
    /// either SetText does nothing.
    /// </summary>
    public UILabel labelSmall = null;
    /// <summary>
    /// Container shown while lives are below the maximum; labelCountdown counts down to the next
    /// life.
    /// </summary>
    public Transform labelTimer;
    public CountDown labelCountdown;

    public ResourceType ListenerResourceType = ResourceType.Wood;

    /// <summary>
    /// Composite format with {0} for the value, e.g. 'x{0}' turns 5 into 'x5'. An empty string
    /// shows the bare value.
    /// </summary>
    public string Format = "";

    /// <summary>
    /// Optional click target that Awake binds to a per-type action.
    /// </summary>
    public Collider Button;

    private UISprite iconGhost;
    public UISprite resOrb;
    public UISprite icon;
    /// <summary>
    /// Called after each lives countdown expiry, once the text and timer have been refreshed.
    /// </summary>
    internal Action onTimerEnd;
    #endregion

    #region GUI resources listener methods

    private void OnDestroy()
    {
        RemoveResourceListener();
    }

    private void Awake()
    {
        if (labelSmall == null)
        {
            labelSmall = GetComponent<UILabel>();
        }

        // Registration here does not refresh the text; OnEnable, which Unity runs right after
        // Awake, does that.
        AddResourceListener();

        if (Button != null)
        {
            // Rubies open the payment window, gifts send a mass gift, stars load the next unlocked
            // level, gold opens the large gold payment window and lives show the life and VIP
            // popup. Other types do nothing on click.
            UIEventListener.Get(Button.gameObject).onClick = (a) =>
            {
                switch (ListenerResourceType)
                {
                    case ResourceType.Ruby:
                        GuiBase.OpenPaymentWindow(null);
                        break;
                    case ResourceType.Gift:
                        GuiBase.SendMassGift(null);
                        break;
                    case ResourceType.Star:
                        Session.LoadNextUnlockedLevel();
                        break;
                    case ResourceType.Gold:
                        GuiBase.OpenGoldBigPaymentWindow(null, null);
                        break;
                    case ResourceType.Life:
                        GuiBase.ShowLifeAndVipPopup(null);
                        break;
                }
            };
        }
    }

    private void OnEnable()
    {
        // Each activation refreshes without animation, so a re-enabled widget shows the current
        // value at once instead of counting up to it.
        UpdateResources(true);
    }

    /// <summary>
    /// Sets the text to a string.
    /// </summary>
    private void SetText(string newText, bool instant)
    {
        // Unless instant, this pulses the widget when the formatted text would change. It then
        // removes any running count-up tween immediately, so the tween cannot overwrite the new
        // text, and writes the text directly.
        if (labelSmall == null)
        {
            return;
        }
        if (!instant)
        {
            if (string.IsNullOrEmpty(this.Format))
            {
                if (labelSmall.text != newText)
                {
                    AnimateListener();
                }
            }
            else if (labelSmall.text != String.Format(this.Format, newText))
            {
                AnimateListener();
            }
        }

        if (labelSmall.GetComponent<TweenLabelText>() != null)
        {
            UnityEngine.Object.DestroyImmediate(labelSmall.GetComponent<TweenLabelText>());
        }

        if (string.IsNullOrEmpty(this.Format))
        {
            labelSmall.text = newText;
        }
        else
        {
            labelSmall.text = String.Format(this.Format, newText);
        }
    }

    /// <summary>
    /// Sets the text to a 0 0 0 format int.
    /// </summary>
    private void SetText(int newValue, bool instant)
    {
        if (labelSmall == null)
        {
            return;
        }

        // With instant, any count-up tween is removed with Destroy, which Unity applies at the end
        // of the frame, and the text is then set directly below.
        if (instant)
        {
            if (labelSmall.GetComponent<TweenLabelText>() != null)
            {
                UnityEngine.Object.Destroy(labelSmall.GetComponent<TweenLabelText>());
            }
        }

        // The check compares against the formatted value. With Format 'x{0}' and text 'x5', a new
        // value of 5 does not pulse but 6 does.
        if (!instant)
        {
            if (string.IsNullOrEmpty(this.Format))
            {
                if (labelSmall.text != newValue.ToString())
                {
                    AnimateListener();
                }
            }
            else if (labelSmall.text != String.Format(this.Format, newValue))
            {
                AnimateListener();
            }
        }

        // Without instant, the label counts to newValue over half a second using the same Format.
        if (!instant)
        {
            if (string.IsNullOrEmpty(this.Format))
            {
                TweenLabelText.Begin(labelSmall.gameObject, 0.5f, newValue);
            }
            else
            {
                TweenLabelText.Begin(labelSmall.gameObject, 0.5f, newValue).format = this.Format;
            }
        }
        else
        {
            if (string.IsNullOrEmpty(this.Format))
            {
                labelSmall.text = newValue.ToString();
            }
            else
            {
                labelSmall.text = String.Format(this.Format, newValue);
            }
        }
    }
    /// <summary>
    /// Follows the same per-type rules as the full widget, but with one label and an instant flag
    /// passed to every SetText. Types without a case leave the text unchanged.
    /// </summary>
    public void UpdateResources(bool instant)
    {
        switch (ListenerResourceType)
        {
            case ResourceType.Wood:
            case ResourceType.Crystal:
            case ResourceType.Energy:
            case ResourceType.Gold:
                if (The.Players != null)
                {
                    if (ListenerResourceType == ResourceType.Crystal || ListenerResourceType == ResourceType.Wood)
                    {
                        // Wood and crystal show only the amount, without an income suffix.
                        SetText(The.Players.Local[ListenerResourceType], instant);
                    }
                }

                if (ListenerResourceType == ResourceType.Gold)
                {
                    // Show total gold
                    if (The.Players != null)
                    {
                        SetText(The.Players.Local[ListenerResourceType], instant);
                    }
                    else if (Session.sessionPlayer != null)
                    {
                        SetText(Session.sessionPlayer.CurrentGold, instant);
                    }
                    else
                    {
                        // Gold shows '?' when neither the player list nor a session player exists.
                        SetText("?", instant);
                    }
                }

                if (ListenerResourceType == ResourceType.Energy)
                {
                    string newText = "0%";

                    if (The.Players != null && The.Players.Human.Hero != null)
                    {
                        // Energy is read through GetValue and rounded to a whole percent.
                        newText = String.Format("{0:0}%",
                            The.Players.Human.Hero.attackable.Energy.GetValue());
                    }

                    SetText(newText, instant);
                }

                break;
            case ResourceType.Ruby:
            case ResourceType.Life:
            case ResourceType.Star:
            case ResourceType.PremiumAccount:
            case ResourceType.Gift:

                // updated stays false when the integration service is missing or the scene is
                // being edited. Those types then show '?', except stars, whose block below
                // overwrites it.
                bool updated = false;

                if (Session.IntegrationServiceExists())
                {
                    if (!Application.isEditor || Application.isPlaying)
                    {
                        if (ListenerResourceType == ResourceType.Life)
                        {
                            if (Session.IntegrationService.IsPremiumAccount())
                            {
                                NGUITools.SetActive(this.gameObject, false);
                            }
                            else
                            {
                                NGUITools.SetActive(this.gameObject, true);
                            }

                            int lives = Session.IntegrationService.Get(WealthType.LIVES);

                            // Below maximum lives the countdown is shown and re-armed on every
                            // refresh. Its action refreshes the text, re-arms the timer with the
                            // next delay and then calls onTimerEnd.
                            if (lives < RubySetup.MaxLives)
                            {
                                SetText(lives, instant);
                                if (labelTimer != null && labelCountdown != null && Session.IntegrationServiceExists())
                                {
                                    NGUITools.SetActive(labelTimer.gameObject, true);
                                    labelCountdown.SetTimer(Session.IntegrationService.GetNextWealthUpdateDelay(WealthType.LIVES),
                                        RubySetup.WealthUpdateTimeout);

                                    labelCountdown.action = () =>
                                    {
                                        UpdateResources();
                                        labelCountdown.SetTimer(Session.IntegrationService.GetNextWealthUpdateDelay(WealthType.LIVES),
                                        RubySetup.WealthUpdateTimeout);

                                        if (onTimerEnd != null)
                                        {
                                            onTimerEnd();
                                        }
                                    };
                                }
                            }
                            else
                            {
                                // At maximum lives the countdown is hidden and the localized
                                // MaxLives text replaces the number.
                                if (labelTimer != null)
                                {
                                    NGUITools.SetActive(labelTimer.gameObject, false);
                                }

                                SetText(Localization.Localize("MaxLives"), instant);
                            }
                        }

                        if (ListenerResourceType == ResourceType.PremiumAccount)
                        {
                            if (Session.IntegrationService.IsPremiumAccount())
                            {
                                NGUITools.SetActive(this.gameObject, true);
                            }
                            else
                            {
                                NGUITools.SetActive(this.gameObject, false);
                            }

                            SetText(Localization.Localize("HasVipSmall"), instant);
                        }

                        // Gifts only toggle visibility by whether friends are supported; their
                        // text is not changed here.
                        if (ListenerResourceType == ResourceType.Gift)
                        {
                            if (Session.IntegrationService.IsFriendsSupported())
                            {
                                NGUITools.SetActive(this.gameObject, true);
                            }
                            else
                            {
                                NGUITools.SetActive(this.gameObject, false);
                            }
                        }

                        if (ListenerResourceType == ResourceType.Ruby)
                        {
                            SetText(Session.IntegrationService.Get(WealthType.RUBIES), instant);
                        }

                        updated = true;
                    }
                }

                if (!updated)
                {
                    SetText("?", instant);
                }

                if (ListenerResourceType == ResourceType.Star)
                {
                    if (Session.sessionPlayer != null)
                    {
                        int max = Session.sessionPlayer.GetTotalStars(Session.sessionPlayer.CurrentCampaign);
                        int earned = Session.sessionPlayer.GetTotalStarsEarnedAndBought(Session.sessionPlayer.CurrentCampaign);

                        // A completed campaign shows just the count as an animated number, e.g. 30
                        // of 30 gives '30'. Otherwise the label shows text such as '12/30'.
                        if (earned == max)
                        {
                            SetText(earned, instant);
                        }
                        else
                        {
                            SetText("" + (earned) + "/" + max, instant);
                        }

                        // Every LevelButtonNew in the scene has its level index reset on each star
                        // refresh, which scans the whole scene.
                        var allLevelButtons = GameObject.FindObjectsOfType(typeof(LevelButtonNew));

                        foreach (LevelButtonNew levelButton in allLevelButtons)
                        {
                            levelButton.ResetLevelIndex();
                        }
                    }

                    else
                    {
                        SetText("?/??", instant);
                    }
                }
                break;
        }

    }

    public override void RemoveResourceListener()
    {
        GuiBase.RemoveResourceListener(this);
    }

    /// <summary>
    /// Same registry bookkeeping as the full widget, but without an immediate refresh.
    /// </summary>
    public override void AddResourceListener()
    {
        if (The.gameLogic != null)
        {
            if (!The.gameLogic.gui.resourceListeners.ContainsKey(ListenerResourceType))
            {
                The.gameLogic.gui.resourceListeners[ListenerResourceType] = new List<IResourcesListener>();
            }

            The.gameLogic.gui.resourceListeners[ListenerResourceType].Add(this);
            The.gameLogic.gui.resourcePositions[ListenerResourceType] = GuiBase.GuiCamera.WorldToScreenPoint(this.transform.position);
        }

        GuiBase.AddResourceListener(this);
    }

    /// <summary>
    /// The registry and the lives timer call this overload, which passes instant as false so
    /// changes animate.
    /// </summary>
    public override void UpdateResources()
    {
        UpdateResources(false);
    }

    /// <summary>
    /// Animates the listener.
    /// </summary>
    public override void AnimateListener()
    {
        // The pulse is skipped when this object itself carries a UILabel, and it needs an orb or
        // icon to show anything.
        if (gameObject.GetComponent<UILabel>() == null)
        {
            if (resOrb != null || icon != null)
            {
                transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

                // Change and restore scale
                TweenScale.Begin(gameObject, 1, Vector3.one).method = UITweener.Method.BounceIn;

                // Highlight orb
                if (resOrb != null)
                {
                    // The orb flashes from white back to its current tint over one second.
                    var orbHighlight = TweenColor.Begin(resOrb.gameObject, 1, resOrb.color);
                    orbHighlight.from = new Color(1, 1, 1);
                }

                if (icon != null)
                {
                    if (iconGhost == null)
                    {
                        // The ghost is cloned once under the icon's parent and reused.
                        iconGhost = NGUITools.AddChild(icon.transform.parent.gameObject, icon.gameObject).GetComponent<UISprite>();
                    }

                    if (iconGhost != null)
                    {
                        // Each pulse restarts the ghost at the icon's position and scale, then
                        // grows it to twice that size while fading it from opaque to transparent
                        // over one second.
                        iconGhost.transform.localPosition = icon.transform.localPosition;
                        iconGhost.transform.localScale = icon.transform.localScale;

                        TweenScale.Begin(iconGhost.gameObject, 1, iconGhost.transform.localScale * 2);
                        TweenAlpha changedFont2 = TweenAlpha.Begin(iconGhost.gameObject, 1, 0);
                        changedFont2.from = 1;
                    }
                }

            }
        }
    }

    public override GameObject GetGameObject()
    {
        return gameObject;
    }

    #endregion

    /// <summary>
    /// Does nothing for this widget; it has no open or closed views.
    /// </summary>
    internal void Activate(GameObject go)
    {

    }

}
