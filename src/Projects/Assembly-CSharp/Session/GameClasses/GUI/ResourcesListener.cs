/*
 * Shows one resource as an expandable HUD widget with a small closed view and a wider opened view.
 * Start looks up the child sprites and labels by name, lays them out for the left or right side
 * and applies the initial state instantly. It then registers the widget, and registering performs
 * the first UpdateResources. Later refreshes go through UpdateResources, which reads local player
 * data or the integration service and writes both labels. AnimateListener pulses the widget on
 * gains, and Activate or the first positive income switches the view through SetState's tweens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using game.factories;
using engine.utils;
using game.model;
using game.constants;
using game.view;
using game.logic;
using engine.session;
using game.util;
using assets.scripts.game.iap;
using game.models;
using game.services.integration;

/**
 * Listener object to control fields when resources change (or appear in inventory). Drives view updates.
 * This class should only be attached to resource listener objects (GUI functionality).
 */
[ExecuteInEditMode]
public class ResourcesListener : IResourcesListener
{
	#region Const / Static

	public enum ResourceListenerState { None, Closed, Opened }

	public enum ResourceListenerSide { Left, Right }

	/// <summary>
	/// Converts per-second generation speed into the per-minute figure shown in the details label,
	/// so 0.5 per second displays as +30.
	/// </summary>
	private const float ResourceGenerationInfoPeriod = 60.0f;

	#endregion

	#region Public fields - root transforms

	public ResourceType ListenerResourceType = ResourceType.Wood;
	public ResourceListenerSide ListenerSide = ResourceListenerSide.Left;
	/// <summary>
	/// None means not laid out yet; Start replaces it with Closed or re-applies the value set in
	/// the inspector.
	/// </summary>
	public ResourceListenerState ListenerState = ResourceListenerState.None;

	#endregion

	#region GUI components

	private UISprite resOrb;
	private UISprite resBg;
	private UISprite resFrame;

	private UISprite icon;
	/// <summary>
	/// Copy of the icon made on the first AnimateListener call and reused by every later ghost
	/// animation.
	/// </summary>
	private GameObject iconGhost;

	private UILabel labelSmall;
	private UILabel labelDetails;

	/// <summary>
	/// Optional AddInfo child. Its alpha follows the open or closed state, and the Life widget also
	/// hides it at maximum lives.
	/// </summary>
	private GameObject addInfo;

	#endregion

	#region Private fields

	/// <summary>
	/// Set once income first exceeds zero, so the automatic opening in UpdateResources happens at
	/// most once per widget.
	/// </summary>
	bool wasFirstIncome = false;
	/// <summary>
	/// Last income per second recorded, used to detect a rise worth animating.
	/// </summary>
	float oldIncome = 0;

	#endregion

	#region GUI resources listener methods

	private void OnDestroy()
	{
		RemoveResourceListener();
	}

	private void Start()
	{
		// Setup resource components
		resOrb = transform.FindChild("Resources-Orb").GetComponent<UISprite>();
		resBg = transform.FindChild("Resources-Bg").GetComponent<UISprite>();
		resFrame = transform.FindChild("Resources-Frame").GetComponent<UISprite>();

		icon = transform.FindChild("Icon").GetComponent<UISprite>();
		labelSmall = transform.FindChild("Label").GetComponent<UILabel>();
		labelDetails = transform.FindChild("LabelFull").GetComponent<UILabel>();

		if (transform.FindChild("AddInfo"))
		{
			addInfo = transform.FindChild("AddInfo").gameObject;
		}

		// The lives timer is wired only when an AddInfo child exists and the integration service
		// is present at Start. Its action refreshes the labels, pulses the widget and re-arms the
		// timer with the next delay, so each expiry schedules the next one.
		if (addInfo != null && ListenerResourceType == ResourceType.Life)
		{
			addInfo = transform.FindChild("AddInfo").gameObject;
			var timer = addInfo.GetComponentInChildren<CountDown>();

			if (Session.IntegrationServiceExists())
			{
				timer.SetTimer(Session.IntegrationService.GetNextWealthUpdateDelay(WealthType.LIVES),
					RubySetup.WealthUpdateTimeout);

				Debug.Log("Setting lives timer to: " + timer.myTimer);

				timer.action = () =>
				{
					UpdateResources();
					AnimateListener();
					timer.SetTimer(Session.IntegrationService.GetNextWealthUpdateDelay(WealthType.LIVES),
						RubySetup.WealthUpdateTimeout);
				};
			}
			else
			{
				Debug.Log("Integration service is null for timer");
			}
		}

		// The object name carries the resource type, e.g. ResourceListenerGold.
		this.name = "ResourceListener" + this.ListenerResourceType;

		// Sprite names follow the pattern '<type in lower case>-icon', such as 'crystal-icon'.
		icon.spriteName = ListenerResourceType.ToString().ToLower() + "-icon";

		//Setup specific component positions
		if (ListenerSide == ResourceListenerSide.Right)
		{
			// Right-side widgets pivot on their right edge so the opened view grows leftwards, and
			// their offsets mirror the left-side layout.
			resFrame.pivot = UIWidget.Pivot.Right;
			resBg.pivot = UIWidget.Pivot.Right;
			labelDetails.pivot = UIWidget.Pivot.Right;

			resFrame.transform.localPosition = new Vector3(30, 0, 0);
			resBg.transform.localPosition = new Vector3(20, 0, 0);
			labelDetails.transform.localPosition = new Vector3(-30, 0, 0);

			if (addInfo != null)
			{
				addInfo.transform.localPosition = new Vector3(-119, -1, -10);
			}
		}
		else
		{
			resFrame.pivot = UIWidget.Pivot.Left;
			resBg.pivot = UIWidget.Pivot.Left;
			labelDetails.pivot = UIWidget.Pivot.Left;
			resFrame.transform.localPosition = new Vector3(-30, 0, 0);
			resBg.transform.localPosition = new Vector3(-20, 0, 0);
			labelDetails.transform.localPosition = new Vector3(30, 0, 0);

			if (addInfo != null)
			{
				addInfo.transform.localPosition = new Vector3(75, -1, -10);
			}
		}

		// Set state
		if (ListenerState == ResourceListenerState.None)
		{
			SetState(ResourceListenerState.Closed, true);
		}
		else
		{
			// The inspector value is stashed and ListenerState is reset to None first. SetState
			// does nothing when the requested state equals the current one, so an inspector-set
			// state would otherwise never be laid out.
			var a = ListenerState;
			ListenerState = ResourceListenerState.None;
			SetState(a, true);
		}

		// Registration comes last because AddResourceListener calls UpdateResources, which needs
		// the labels found above.
		AddResourceListener();
	}

	public override void UpdateResources()
	{
		// labelSmall is the closed-view text and labelDetails the opened-view text. Types without
		// a case throw.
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
						// Wood and crystal show the amount plus, for non-zero income, a coloured
						// suffix: 250 with 0.5 per second gives '250 [4CF8FF](+30/min)[-]'.
						var income = The.Players.Local.GetResourceGenerationSpeedPerSecond(ListenerResourceType);
						var incomeStr = String.Format("{0:0}",
							income*ResourceGenerationInfoPeriod);

						labelSmall.text = "" + The.Players.Local[ListenerResourceType];
						labelDetails.text = "" + The.Players.Local[ListenerResourceType];

						// oldIncome only moves when income changes by more than 0.0001. The widget
						// pulses only when income grows by more than 1 per second in one step.
						if (Math.Abs(this.oldIncome - income) > 0.0001f)
						{
							if (income - oldIncome > 1 && income > 0)
							{
								AnimateListener();
							}

							this.oldIncome = income;
						}

						// The first positive income opens the crystal widget automatically; wood
						// only records it.
						if (income > 0 && !this.wasFirstIncome)
						{
							if (ListenerResourceType != ResourceType.Wood)
							{
								SetState(ResourceListenerState.Opened);
							}

							this.wasFirstIncome = true;
						}

						if (Math.Abs(income) > 0.0001f)
						{
							labelDetails.text += " [4CF8FF](+" + incomeStr + "/" + Localization.Localize("min") + ")[-]";
						}
					}
				}

				// Gold falls back to the session player's gold when there is no player list.
				if (ListenerResourceType == ResourceType.Gold)
				{
					// Show total gold
					if (The.Players != null)
					{
						labelSmall.text = "" + The.Players.Local[ListenerResourceType];
						labelDetails.text = "" + The.Players.Local[ListenerResourceType];
					}
					else if (Session.sessionPlayer != null)
					{
						labelSmall.text = "" + Session.sessionPlayer.CurrentGold;
						labelDetails.text = "" + Session.sessionPlayer.CurrentGold;
					}
					else
					{
						Debug.LogError("Session player = null! :( For resource listener: " + this.name);
					}
				}

				// Energy shows the human hero's energy rounded to a whole percent, or 0% without a
				// hero.
				if (ListenerResourceType == ResourceType.Energy)
				{
					string newText = "0%";

					if (The.Players != null && The.Players.Human.Hero != null)
					{
						newText = String.Format("{0:0}%",
							The.Players.Human.Hero.attackable.Energy);

					}
					labelSmall.text = newText;
					labelDetails.text = newText;
				}
				break;
			case ResourceType.Ruby:
			case ResourceType.Life:
			case ResourceType.Star:
			case ResourceType.PremiumAccount:
			case ResourceType.Gift:
				if (Session.IntegrationServiceExists())
				{
					// Integration-backed values are read only in a build or in play mode, not
					// while editing the scene.
					if (!Application.isEditor || Application.isPlaying)
					{
						if (ListenerResourceType == ResourceType.Life)
						{
							// The lives widget is hidden entirely for premium accounts.
							if (Session.IntegrationService.IsPremiumAccount())
							{
								NGUITools.SetActive(this.gameObject, false);
							}
							else
							{
								NGUITools.SetActive(this.gameObject, true);
							}
							int lives = Session.IntegrationService.Get(WealthType.LIVES);

							// Below the maximum, the details label shows the count and the
							// countdown is shown. At the maximum, it shows the localized MaxLives
							// text and the countdown is hidden.
							if (lives < RubySetup.MaxLives)
							{
								labelSmall.text = "" + lives;
								labelDetails.text = "" + lives;
								NGUITools.SetActive(addInfo.gameObject, true);
							}
							else
							{
								labelSmall.text = "" + lives;
								labelDetails.text = Localization.Localize("MaxLives");
								NGUITools.SetActive(addInfo.gameObject, false);
							}
						}

						// The VIP widget is visible only for premium accounts and shows fixed
						// localized texts.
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

							labelSmall.text = Localization.Localize("HasVipSmall");
							labelDetails.text = Localization.Localize("HasVipBig");
						}

						if (ListenerResourceType == ResourceType.Gift)
						{
							labelSmall.text = "" + Session.IntegrationService.CurrentGifts.Count;
							labelDetails.text = "" + Session.IntegrationService.CurrentGifts.Count;
						}

						if (ListenerResourceType == ResourceType.Ruby)
						{
							labelSmall.text = "" + Session.IntegrationService.Get(WealthType.RUBIES);
							labelDetails.text = "" + Session.IntegrationService.Get(WealthType.RUBIES);
						}
					}
				}
				// Stars are read outside the integration check. They show earned-and-bought over
				// the campaign total, e.g. '12/30', or '?/??' without a session player.
				if (ListenerResourceType == ResourceType.Star)
				{
					if (Session.sessionPlayer != null)
					{
						int max = Session.sessionPlayer.GetTotalStars(Session.sessionPlayer.CurrentCampaign);
						int earned = Session.sessionPlayer.GetTotalStarsEarnedAndBought(Session.sessionPlayer.CurrentCampaign);
						labelSmall.text = "" + (earned) + "/" + max;
						labelDetails.text = labelSmall.text;
					}
					else
					{
						labelSmall.text = "?/??";
						labelDetails.text = "?/??";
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

	public override void AddResourceListener()
	{
		// Registry entries exist only when game logic exists. A type's list is created on first
		// use and each call appends to it. The stored screen position for a type is that of the
		// most recently registered widget.
		if (The.gameLogic != null)
		{
			if (!The.gameLogic.gui.resourceListeners.ContainsKey(ListenerResourceType))
			{
				The.gameLogic.gui.resourceListeners[ListenerResourceType] = new List<IResourcesListener>();
			}

			The.gameLogic.gui.resourceListeners[ListenerResourceType].Add(this);
			The.gameLogic.gui.resourcePositions[ListenerResourceType] = GuiBase.GuiCamera.WorldToScreenPoint(this.transform.position);
		}

		// Fills the labels right away instead of waiting for the next refresh.
		UpdateResources();

		GuiBase.AddResourceListener(this);
	}

	/// <summary>
	/// Animates the listener.
	/// </summary>
	public override void AnimateListener()
	{
		// Pops the widget to 1.2 scale and bounces it back to 1 over one second.
		transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

		// Change and resotre scale
		TweenScale.Begin(gameObject, 1, Vector3.one).method = UITweener.Method.BounceIn;

		// Highlight orb
		if (ListenerState == ResourceListenerState.Closed)
		{
			var orbHighlight = TweenColor.Begin(resOrb.gameObject, 1, resOrb.color);
			orbHighlight.from = new Color(1, 1, 1);
		}

		// The ghost is cloned under the icon's parent on the first call and reused afterwards.
		if (iconGhost == null)
		{
			iconGhost = NGUITools.AddChild(icon.transform.parent.gameObject, icon.gameObject);
		}
		Utils.AnimateGhost(icon.gameObject, iconGhost, 0.5f);

		// In the opened view the details text flashes from green to white over half a second.
		if (ListenerState == ResourceListenerState.Opened) {
			TweenColor changedFont = TweenColor.Begin (labelDetails.gameObject, 0.5f, Color.white);
			changedFont.from = new Color (0.0f, 1.0f, 0.0f);
		}
	}

	public override GameObject GetGameObject()
	{
		return gameObject;
	}

	#endregion

	internal void Activate(GameObject go)
	{
		// Opened closes; any other state, None included, opens.
		if (ListenerState == ResourceListenerState.Opened)
		{
			SetState(ResourceListenerState.Closed);
		}
		else
		{
			SetState(ResourceListenerState.Opened);
		}
	}

	/// <summary>
	/// In the editor outside play mode, values are set directly without tweens. Because
	/// ListenerState is assigned first, the in-game branch below then sees no change and is
	/// skipped. In play mode nothing happens when newState equals ListenerState.
	/// </summary>
	private void SetState(ResourceListenerState newState, bool instant = false)
	{
		//in editor
		if (Application.isEditor && !Application.isPlaying)
		{
			ListenerState = newState;

			switch (newState)
			{
				case ResourceListenerState.Closed:
					// Update collider
					transform.GetComponent<BoxCollider>().center = new Vector2(0, 0);
					// The editor's closed collider is 120 by 92, while play mode uses 60 by 46.
					transform.GetComponent<BoxCollider>().size = new Vector3(120, 92);

					labelSmall.alpha = 1;
					icon.transform.localPosition = new Vector2(0, 6);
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
				case ResourceListenerState.Opened:
					// Update collider
					transform.GetComponent<BoxCollider>().center = new Vector2(55, 0);
					transform.GetComponent<BoxCollider>().size = new Vector2(170, 46);
					// The opened collider is shifted 55 units toward the side the widget grows
					// into.
					if (ListenerSide == ResourceListenerSide.Right)
					{
						transform.GetComponent<BoxCollider>().center = new Vector2(-55, 0);
					}

					labelSmall.alpha = 0;
					icon.transform.localPosition = new Vector2(0, 0);
					icon.transform.localScale = new Vector2(1.3f, 1.3f);
					resOrb.color = new Color(1, 1, 1);
					labelDetails.alpha = 1;
					resBg.width = 150;
					resFrame.width = 170;

					if (addInfo != null)
					{
						addInfo.GetComponent<UIPanel>().alpha = 1;
					}
					break;
				default:
					throw new ArgumentOutOfRangeException("newState");
			}
		}

		//in game
		if (newState != ListenerState)
		{
			ListenerState = newState;

			// instant shortens every tween to 0.001 seconds, which Start uses for the initial
			// layout.
			float animTime = 0.1f;
			if (instant)
			{
				animTime = 0.001f;
			}
			switch (newState)
			{
				case ResourceListenerState.Closed:
					// Update collider
					transform.GetComponent<BoxCollider>().center = new Vector2(0, 0);
					transform.GetComponent<BoxCollider>().size = new Vector2(60, 46);

					TweenAlpha.Begin(labelSmall.gameObject, animTime, 1);
					if (addInfo != null)
					{
						TweenAlpha.Begin(addInfo.gameObject, animTime, 0);
					}
					TweenPosition.Begin(icon.gameObject, animTime, new Vector2(0, 6));
					TweenScale.Begin(icon.gameObject, animTime, new Vector2(1, 1));
					TweenColor.Begin(resOrb.gameObject, animTime, new Color(0.6f, 0.6f, 0.6f));
					// Closing fades the details text first and narrows the background and frame
					// only once that fade finishes, so the text is not drawn over a shrinking
					// background. oneShot drops the callback after it runs.
					TweenAlpha tweenAlpha = TweenAlpha.Begin(labelDetails.gameObject, animTime, 0);
					EventDelegate.Set(tweenAlpha.onFinished, () =>
					{
						TweenWidth.Begin(resBg, animTime, 40);
						TweenWidth.Begin(resFrame, animTime, 60);
					}, true); // oneShot = true
					break;
				case ResourceListenerState.Opened:
					// Update collider
					transform.GetComponent<BoxCollider>().center = new Vector2(55, 0);
					transform.GetComponent<BoxCollider>().size = new Vector2(170, 46);
					if (ListenerSide == ResourceListenerSide.Right)
					{
						transform.GetComponent<BoxCollider>().center = new Vector2(-55, 0);
					}

					TweenAlpha.Begin(labelSmall.gameObject, animTime, 0);
					// Opening widens the background first and fades in the details text and
					// AddInfo only when the widening finishes. The frame, icon and orb tween
					// alongside the background.
					TweenWidth tw = TweenWidth.Begin(resBg, animTime, 150);
					EventDelegate.Set(tw.onFinished, () =>
					{
						TweenAlpha.Begin(labelDetails.gameObject, animTime, 1);
						if (addInfo != null)
						{
							TweenAlpha.Begin(addInfo.gameObject, animTime, 1);
						}
					}, true); // oneShot = true
					TweenWidth.Begin(resFrame, animTime, 170);
					TweenPosition.Begin(icon.gameObject, animTime, new Vector2(0, 0));
					TweenScale.Begin(icon.gameObject, animTime, new Vector2(1.3f, 1.3f));
					TweenColor.Begin(resOrb.gameObject, animTime, new Color(1, 1, 1));
					break;
				default:
					throw new ArgumentOutOfRangeException("newState");
			}
		}

	}

}
