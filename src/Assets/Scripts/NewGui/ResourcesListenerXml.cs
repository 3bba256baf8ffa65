/*
 * Drives one HUD resource widget. Start finds the child sprites and labels, lays them out for the
 * left or right side, applies the initial state and registers the widget so that game code can
 * call UpdateResources and AnimateListener. UpdateResources reads the value from the integration
 * service, the session player or the local in-match player, depending on ListenerResourceType. It
 * writes the value into the small label when the widget is closed, or the detail label when it is
 * opened. SetState switches between a compact and an expanded look, and Activate toggles between
 * the two. For lives, a countdown timer refreshes and pulses the widget each time it fires and
 * then rearms itself.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
 
 
/// <summary>
/// Start and OnDestroy also run in the editor, which is why SetState and UpdateResources check
/// Application.isEditor and Application.isPlaying.
/// </summary>
[ExecuteInEditMode]
public class ResourcesListenerXml : IResourcesListener
{
    /// <summary>
    /// Seconds in one display period: the per-second income is multiplied by this to show income
    /// per minute, so 0.75 per second shows as +45/min.
    /// </summary>
    private const float ResourceGenerationInfoPeriod = 60.0f;
    public ResourceType ListenerResourceType;
    public ResourcesListener.ResourceListenerSide ListenerSide;

    /// <summary>
    /// The value set in the inspector is the state Start applies first; after that SetState keeps
    /// this field in step with the visible layout.
    /// </summary>
    public ResourcesListener.ResourceListenerState ListenerState;

    private XmlSprite resOrb;
    private XmlSprite resBg;
    private XmlSprite resFrame;
    private XmlSprite icon;
    /// <summary>
    /// Clone of icon that AnimateListener creates on first use and reuses on later calls, scaled up
    /// and faded out as a pulse.
    /// </summary>
    private XmlSprite iconGhost;
    private XmlLabel labelSmall;
    private XmlLabel labelDetails;
    /// <summary>
    /// Optional child named AddInfo; it stays null when the prefab has no such child, and the
    /// layout code checks for that before using it.
    /// </summary>
    private GameObject addInfo;
 

    /// <summary>
    /// Set when positive income is first seen, so a Crystal listener opens itself automatically
    /// only once.
    /// </summary>
    private bool wasFirstIncome = false;
    /// <summary>
    /// Income per second from the previous UpdateResources call, used to detect a rise of more than
    /// one unit per second.
    /// </summary>
    private float oldIncome = 0;
    /// <summary>
    /// Unregisters through RemoveResourceListener, the counterpart of the AddResourceListener call
    /// that ends Start.
    /// </summary>
    private void OnDestroy()
    {
        RemoveResourceListener();
    }

     
    /// <summary>
    /// Expects children named Resources-Orb, Resources-Bg, Resources-Frame, Icon, Label and
    /// LabelFull, which are used without null checks; only AddInfo is optional.
    /// </summary>
    void Start()
    {
        resOrb = transform.FindChild("Resources-Orb").GetComponent<XmlSprite>();
        resBg = transform.FindChild("Resources-Bg").GetComponent<XmlSprite>();
        resFrame = transform.FindChild("Resources-Frame").GetComponent<XmlSprite>();
        icon = transform.FindChild("Icon").GetComponent<XmlSprite>();
        labelSmall = transform.FindChild("Label").GetComponent<XmlLabel>();
        labelDetails = transform.FindChild("LabelFull").GetComponent<XmlLabel>();
        if(transform.FindChild("AddInfo")) addInfo = transform.FindChild("AddInfo").gameObject;

        // Only the Life listener turns AddInfo into a countdown to the next life, armed with the
        // integration service's delay and RubySetup.WealthUpdateTimeout.
        if (addInfo != null && ListenerResourceType == ResourceType.Life)
        {
            addInfo = transform.FindChild("AddInfo").gameObject;
            CountDown timer = addInfo.GetComponentInChildren<CountDown>();


            if (Session.IntegrationServiceExists())
            {
                timer.SetTimer(Session.IntegrationService.GetNextWealthUpdateDelay(WealthType.LIVES), RubySetup.WealthUpdateTimeout);
                Debug.Log("Setting lives timer to: " + timer.myTimer);
                // When the countdown ends the widget refreshes and pulses, then rearms with a
                // newly queried delay, so the countdown repeats for each refill.
                timer.action =  () =>
                {
                    UpdateResources();
                    AnimateListener();
                    timer.SetTimer(Session.IntegrationService.GetNextWealthUpdateDelay(WealthType.LIVES), RubySetup.WealthUpdateTimeout);
                };
            }
            else
            {
                Debug.Log("Integration service is null for timer");
            }
        }


		// Names the GameObject after its type, for example ResourceListenerRuby.
		transform.name = "ResourceListener" + ListenerResourceType;

        // The icon sprite name comes from the enum name, so Gold gives gold-icon.
        icon.spriteName = ListenerResourceType.ToString().ToLower() + "-icon";

        // Right-side widgets pivot their frame, background and detail label on the right, so they
        // grow leftward when opened; every offset mirrors its left-side value.
        if (ListenerSide == ResourcesListener.ResourceListenerSide.Right)
        {
            resFrame.pivot = UIWidget.Pivot.Right;
            resBg.pivot = UIWidget.Pivot.Right;
            labelDetails.pivot = UIWidget.Pivot.Right;

            Utils.SetPosition(resFrame, new Vector2(30, 0));
            Utils.SetPosition(resBg, new Vector2(20, 0));
            Utils.SetPosition(labelDetails, new Vector2(-30, 0));

            if (addInfo != null)
            {
                Utils.SetPosition(addInfo, new Vector2(-119, -1));
            }
        }
        else
        {
            resFrame.pivot = UIWidget.Pivot.Left;
            resBg.pivot = UIWidget.Pivot.Left;
            labelDetails.pivot = UIWidget.Pivot.Left;

            Utils.SetPosition(resFrame, new Vector2(-30, 0));
            Utils.SetPosition(resBg, new Vector2(-20, 0));
            Utils.SetPosition(labelDetails, new Vector2(30, 0));

            if (addInfo != null)
            {
                Utils.SetPosition(addInfo, new Vector2(75, -1));
            }
        }

        // A Closed start is passed as is, so at runtime the equal-state check in SetState skips it
        // and the layout is left untouched. Any other state is first reset to None, so SetState
        // sees a change and applies it with near-zero animation time.
        if (ListenerState == ResourcesListener.ResourceListenerState.Closed) {
			SetState(ResourcesListener.ResourceListenerState.Closed, true);
		} else {
			ResourcesListener.ResourceListenerState s = ListenerState;
			ListenerState = ResourcesListener.ResourceListenerState.None;
			SetState(s, true);
		}

        // Registration comes after layout and state are set, and it also performs the first
        // UpdateResources.
        AddResourceListener();
    }

    /// <summary>
    /// Account resources (Ruby, Life, Star, PremiumAccount, Gift) come from the integration service
    /// or the session player, and in-match resources (Wood, Crystal, Energy, Gold) come from
    /// The.Players. Any other type throws ArgumentOutOfRangeException.
    /// </summary>
    public override void UpdateResources()
    {
        switch (ListenerResourceType)
        {
            case ResourceType.Ruby:
            case ResourceType.Life:
            case ResourceType.Star:
            case ResourceType.PremiumAccount:
            case ResourceType.Gift:
            {
                if (Session.IntegrationServiceExists())
                {
                    // Integration data is read only at runtime, not in the editor outside play
                    // mode. Life, PremiumAccount, Gift and Ruby each return from their own branch;
                    // without the service they fall through and keep their current labels, while
                    // Star is handled below.
                    if (!Application.isEditor || Application.isPlaying)
                    {
                        if (ListenerResourceType == ResourceType.Life)
                        {
                            // The lives widget is hidden for premium accounts and shown otherwise.
                            if (Session.IntegrationService.IsPremiumAccount())
                            {
                                NGUITools.SetActive(gameObject, false);
                            }
                            else
                            {
                                NGUITools.SetActive(gameObject, true);
                            }

                            int allLives = Session.IntegrationService.Get(WealthType.LIVES);

                            // Below RubySetup.MaxLives the detail label shows the count and the
                            // refill countdown is shown. At the cap or above it, the detail label
                            // shows the localized MaxLives text and the countdown is hidden.
                            if (allLives < RubySetup.MaxLives)
                            {
                                labelSmall.text = allLives.ToString();
                                labelDetails.text = allLives.ToString();
                                NGUITools.SetActive(addInfo.gameObject, true);
                            }
                            else
                            {
                                labelSmall.text = allLives.ToString();
                                labelDetails.text = Localization.Localize("MaxLives");
                                NGUITools.SetActive(addInfo.gameObject, false);
                            }

                            

                            return;
                        }

                        // The premium widget is visible only while the account is premium, and its
                        // labels are fixed localized strings.
                        if (ListenerResourceType == ResourceType.PremiumAccount)
                        {
                            if (Session.IntegrationService.IsPremiumAccount())
                            {
                                NGUITools.SetActive(gameObject, true);
                            }
                            else
                            {
                                NGUITools.SetActive(gameObject, false);
                            }
                            labelSmall.text = Localization.Localize("HasVipSmall");
                            labelDetails.text = Localization.Localize("HasVipBig");

                            return;
                        }

                        if (ListenerResourceType == ResourceType.Gift)
                        {
                            labelSmall.text = Session.IntegrationService.CurrentGifts.Count.ToString();
                            labelDetails.text = Session.IntegrationService.CurrentGifts.Count.ToString();
                            return;
                        }

                        if (ListenerResourceType == ResourceType.Ruby)
                        {
                            labelSmall.text = Session.IntegrationService.Get(WealthType.RUBIES).ToString();
                            labelDetails.text = Session.IntegrationService.Get(WealthType.RUBIES).ToString();
                            return;
                        }
                    }
                }

                // Star shows earned-and-bought stars over total stars for the current campaign,
                // for example 12/30, and shows placeholders when there is no session player.
                if (ListenerResourceType == ResourceType.Star)
                {
                    if (Session.sessionPlayer != null)
                    {
                        int totalStars = Session.sessionPlayer.GetTotalStars(Session.sessionPlayer.CurrentCampaign);
                        int totalStarsBuy =
                            Session.sessionPlayer.GetTotalStarsEarnedAndBought(Session.sessionPlayer.CurrentCampaign);
                        labelSmall.text = totalStarsBuy + "/" + totalStars;
                        labelDetails.text = totalStarsBuy + "/" + totalStars;
                    }
                    else
                    {
                        labelSmall.text = "?/??";
                        labelDetails.text = "?/??";
                    }
                }



                break;
            }
            case ResourceType.Wood:
            case ResourceType.Crystal:
            case ResourceType.Energy:
            case ResourceType.Gold:
                if (The.Players != null)
                {
                    // Income is read per second and shown per minute with no decimals, so 0.75 per
                    // second gives +45.
                    if (ListenerResourceType == ResourceType.Crystal || ListenerResourceType == ResourceType.Gold)
                    {
                        float incomePerSecond = The.Players.Local.GetResourceGenerationSpeedPerSecond(ListenerResourceType);
                        string incomePerMinute = string.Format("{0:0}", incomePerSecond * ResourceGenerationInfoPeriod);
                        string results = The.Players.Local[ListenerResourceType].ToString();

                        // Differences of 0.0001 or less count as no change. A rise of more than 1
                        // per second triggers the pulse, and any larger change, drops included,
                        // updates oldIncome.
                        if (Math.Abs(oldIncome - incomePerSecond) > 0.0001f)
                        {
                            if ((incomePerSecond - oldIncome) > 1)
                            {
                                if (incomePerSecond > 0)
                                {
                                    AnimateListener();
                                }
                            }
                            oldIncome = incomePerSecond;                            
                        }


                        // On the first positive income a Crystal listener opens itself, while Gold
                        // only records the flag.
                        if (incomePerSecond > 0 && wasFirstIncome == false)
                        {
                            if (ListenerResourceType != ResourceType.Gold)
                            {
                                SetState(ResourcesListener.ResourceListenerState.Opened);
                            }
                            wasFirstIncome = true;
                        }

                        // Closed shows only the amount in the small label. Opened adds the income
                        // inside the NGUI colour tags [4CF8FF] and [-], for example 120 (+45/min).
                        if (ListenerState != ResourcesListener.ResourceListenerState.Opened)
                        {
                            labelSmall.text = results;
                        }
                        else
                        {
                            labelDetails.text = results + " [4CF8FF](+" + incomePerMinute + "/" +
                                                Localization.Localize("min") + ")[-]";
                        }
                    }
                }
                // Gold reads The.Players during a match, falls back to the session player's
                // CurrentGold outside one, and shows question marks when neither exists.
                if (ListenerResourceType == ResourceType.Gold)
                {
                    if (ListenerState != ResourcesListener.ResourceListenerState.Opened)
                    {
                        if (The.Players != null)
                        {
                            labelSmall.text = The.Players.Local[ListenerResourceType].ToString();
                        }
                        else
                        {
                            if (Session.sessionPlayer != null)
                            {
                                labelSmall.text = Session.sessionPlayer.CurrentGold.ToString();
                            }
                            else
                            {
                                labelSmall.text = "?";
                            }
                        }
                    }
                    else
                    {
                        if (The.Players != null)
                        {
                            labelDetails.text = The.Players.Local[ListenerResourceType].ToString();
                        }
                        else
                        {
                            if (Session.sessionPlayer != null)
                            {
                                labelDetails.text = Session.sessionPlayer.CurrentGold.ToString();
                            }
                            else
                            {
                                labelDetails.text = "???";
                            }
                        }
                    }
                }
                // Energy is the human hero's energy as a rounded percentage, so 57.6 shows as 58%.
                // It stays 0% when there are no players or no hero.
                if (ListenerResourceType == ResourceType.Energy)
                {
                    string results = "0%";

                    if (The.Players != null && The.Players.Human.Hero != null)
                    {
                        results = string.Format("{0:0}%", The.Players.Human.Hero.attackable.Energy);
                    }

                    if (ListenerState != ResourcesListener.ResourceListenerState.Opened)
                    {
                        labelSmall.text = results;
                    }
                    else
                    {
                        labelDetails.text = results;
                    }
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public override void RemoveResourceListener()
    {
		GuiBase.RemoveResourceListener(this);
    }

    /// <summary>
    /// When game logic exists, the widget is added to its per-type listener list, created on first
    /// use, and its screen position is stored through the GUI camera. The labels refresh and
    /// GuiBase registration happen in every case.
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
            // Positions are stored per resource type, so the listener registered last for a type
            // sets the value.
            The.gameLogic.gui.resourcePositions[ListenerResourceType] =
                GuiBase.GuiCamera.WorldToScreenPoint(transform.position);
        }
        UpdateResources();
		GuiBase.AddResourceListener(this);
    }
    /// <summary>
    /// Snaps the scale to 1.2 and bounces it back to 1 over one second. A closed widget flashes its
    /// orb from white back to its current colour, the icon ghost doubles in size while fading out,
    /// and an opened widget flashes its detail label from green to white.
    /// </summary>
    public override void AnimateListener()
    {
        transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        TweenScale.Begin(gameObject, 1f, Vector3.one).method = UITweener.Method.BounceIn;
        if (ListenerState == ResourcesListener.ResourceListenerState.Closed)
        {
            // The tween ends on the orb's current colour; only its start value is overridden to
            // white.
            TweenColor tColor = TweenColor.Begin(resOrb.gameObject, 1f, resOrb.color);
			tColor.from = new Color (1, 1, 1);
        }

        // The ghost is cloned from icon once. Each call resets its position and scale to the
        // icon's before tweening, which undoes the doubling left by the previous pulse.
        if (iconGhost == null)
        {
            iconGhost = NGUITools.AddChild(icon.transform.parent.gameObject, icon.gameObject).GetComponent<XmlSprite>();
        }
        
        if (iconGhost != null)
        {
            iconGhost.transform.localPosition = icon.transform.localPosition;
            iconGhost.transform.localScale = icon.transform.localScale;
            TweenScale.Begin(iconGhost.gameObject, 1f, iconGhost.transform.localScale * 2);
            TweenAlpha iconTweenAlpha = TweenAlpha.Begin(iconGhost.gameObject, 1f, 0);
            iconTweenAlpha.from = 1;
        }


        if (ListenerState == ResourcesListener.ResourceListenerState.Opened)
        {
            TweenColor tColor = TweenColor.Begin(labelDetails.gameObject, 0.5f, Color.white);
			tColor.from = new Color (0, 1, 0);
        }


    }

    public override GameObject GetGameObject()
    {
        return gameObject;
    }

    /// <summary>
    /// Toggles between the two states: Opened closes, and any other state, None included, opens.
    /// </summary>
    internal void Activate(GameObject go)
    {
        if (ListenerState == ResourcesListener.ResourceListenerState.Opened)
        {
            SetState(ResourcesListener.ResourceListenerState.Closed);
        }
        else
        {
            SetState(ResourcesListener.ResourceListenerState.Opened);
        }

    }

    /// <summary>
    /// In the editor outside play mode the state is set at once by assigning sizes, colours and
    /// alphas directly, and the block below is then skipped because ListenerState already equals
    /// newState. In play mode the values are tweened over 0.1 s, or 0.001 s when instant. An
    /// unchanged state does nothing, and a change to None throws.
    /// </summary>
    private void SetState(ResourcesListener.ResourceListenerState newState, bool instant = false)
    {
        if (Application.isEditor && (!Application.isPlaying))
        {
            ListenerState = newState;
            switch (newState)
            {
                case ResourcesListener.ResourceListenerState.Closed:
                {
                    transform.GetComponent<BoxCollider>().center = new Vector2(0,0);
                    transform.GetComponent<BoxCollider>().size = new Vector3(120, 92);
                    labelSmall.alpha = 1;
                    Utils.SetPosition(icon, 0, 6);
                    icon.transform.localScale = new Vector2(1, 1);
                    resOrb.color = new Color(0.6f, 0.6f, 0.6f);
                    labelDetails.alpha = 0;
                    resBg.width = 40;
                    resFrame.width = 60;
                    if (addInfo != null)
                    {
                        addInfo.GetComponent<UIPanel>().alpha = 0;
                    }

                    break;
                }
                case ResourcesListener.ResourceListenerState.Opened:
                {
                    transform.GetComponent<BoxCollider>().center = new Vector2(55, 0);
                    transform.GetComponent<BoxCollider>().size = new Vector2(170, 46);
                    // Right-side widgets extend leftward, so the collider centre is mirrored to
                    // -55.
                    if (ListenerSide == ResourcesListener.ResourceListenerSide.Right)
                    {
                        transform.GetComponent<BoxCollider>().center = new Vector2(-55, 0);
                    }
                    labelSmall.alpha = 0;
                    Utils.SetPosition(icon, 0, 0);
                    icon.transform.localScale = new Vector2(1.3f, 1.3f);
                    resOrb.color = new Color(1f, 1f, 1f);
                    labelDetails.alpha = 1;
                    resBg.width = 150;
                    resFrame.width = 170;
                    if (addInfo != null)
                    {
                        addInfo.GetComponent<UIPanel>().alpha = 1;
                    }
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException("newState");
            }
        }

        if (newState != ListenerState)
        {
            ListenerState = newState;

            float animTime = 0.1f;

            if (instant)
            {
                animTime = 0.001f;
            }

            switch (newState)
            {
                case ResourcesListener.ResourceListenerState.Closed:
                {
                    transform.GetComponent<BoxCollider>().center = new Vector2(0,0);
                    transform.GetComponent<BoxCollider>().size = new Vector2(60, 46);
                    TweenAlpha.Begin(labelSmall.gameObject, animTime, 1);
                    if (addInfo != null)
                        TweenAlpha.Begin(addInfo.gameObject, animTime, 0);
                    TweenPosition.Begin(icon.gameObject, animTime,
                        new Vector3(0, 6, icon.transform.localPosition.z));
                    TweenScale.Begin(icon.gameObject, animTime, new Vector2(1, 1));
                    TweenColor.Begin(resOrb.gameObject, animTime, new Color(0.6f, 0.6f, 0.6f));
                    // The detail label fades out first, and only when that tween finishes do the
                    // background and frame shrink to widths 40 and 60, so the narrow widths come
                    // after the text is gone.
                    TweenAlpha tAlpha = TweenAlpha.Begin(labelDetails.gameObject, animTime, 0);
                    // The true argument makes the callback one-shot, and Set replaces any
                    // callbacks already on the tween.
                    EventDelegate.Set(tAlpha.onFinished, delegate
                    {
                        XmlTweenWidth.Begin(resBg, animTime, 40);
                        XmlTweenWidth.Begin(resFrame, animTime, 60);
                    }, true);
                    break;
                }
                case ResourcesListener.ResourceListenerState.Opened:
                {
                    transform.GetComponent<BoxCollider>().center = new Vector2(55, 0);
                    transform.GetComponent<BoxCollider>().size = new Vector2(170, 46);
                    if (ListenerSide == ResourcesListener.ResourceListenerSide.Right)
                    {
                        transform.GetComponent<BoxCollider>().center = new Vector2(-55, 0);
                    }
                    TweenAlpha.Begin(labelSmall.gameObject, animTime, 0);
                    // Opening runs the other way round: the background widens to 150 first, and
                    // the details and AddInfo fade in when it finishes, while the frame, icon and
                    // orb tween at the same time.
                    XmlTweenWidth tWidth = XmlTweenWidth.Begin(resBg, animTime, 150);
                    EventDelegate.Set(tWidth.onFinished, delegate
                    {
                        TweenAlpha.Begin(labelDetails.gameObject, animTime, 1);
                        if (addInfo != null) TweenAlpha.Begin(addInfo.gameObject, animTime, 1);
                    }, true);

                    XmlTweenWidth.Begin(resFrame, animTime, 170);
                    TweenPosition.Begin(icon.gameObject, animTime,
                        new Vector3(0, 0, icon.transform.localPosition.z));
                    TweenScale.Begin(icon.gameObject, animTime, new Vector2(1.3f, 1.3f));
                    TweenColor.Begin(resOrb.gameObject, animTime, new Color(1, 1, 1));
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException("newState");
            }
        }
    }
}
