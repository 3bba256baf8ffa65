/*
 * Drives a bottom panel that slides between a minimized and a maximized position and shows either
 * a chat window or a horizontally paged strip of friend buttons. Awake creates the chat window and
 * wires the buttons, while SetMainMenu and SetMultiplayer supply the references that the handlers
 * and ShowChat use. Resize works out how many friend slots fit the screen width. SetSkip clamps
 * the page offset and greys out the paging buttons, and UpdateFriendList shows, positions and
 * lazily creates buttons for that window of friends. SetPanelState is the only place panelState
 * changes, and every call to it re-runs the button-visibility logic.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;

public class FriendList : MonoBehaviour
{
	public FriendButton extistingFriendButtonPrefab;
	public FriendButton newFriendButtonPrefab;
	public GameObject existingFriendsPanel;
	public GameObject chatPanel;
	public UISprite FriendListBackground;
	public UIButton prevButton;
	public UIButton prevBigButton;
	public UIButton nextButton;
	public UIButton nextBigButton;
	public UIButton duelButton;
	public UIButton duelButtonBig;
	public GameObject starsPanelLeft;
	public UIButton inviteFriends;
	public UIButton massSendButton;
	public UIButton toggleChatFriendsButton;
	public UIButton ShowChatButton;
	public UIButton ShowFriendsButton;
	public UIButton maxMinButton;
	public UIButton soundButton;
	public UIButton pinButton;
	public UIButton profileButton;
	public GameObject prechatButtonPanel;
	public UIButton prechatButton;
	public BoxCollider windowBgCollider;
	public GameObject maxMinObject;

	public ChatWindow chatWindowPrefab;
	/// <summary>
	/// Instantiated under chatPanel in Awake and used without a null check by Maximize and
	/// ShowChat, so those rely on Awake having run.
	/// </summary>
	internal ChatWindow chatWindow;

	/// <summary>
	/// Index of the first friend shown in the strip, kept between 0 and the friend count minus
	/// maxItemCount by SetSkip.
	/// </summary>
	private int skip;

	/// <summary>
	/// Buttons appended through AddFriendButton go in friend-index order, so list position x is
	/// bound to friend x.
	/// </summary>
	private List<FriendButton> friendButtonsList = new List<FriendButton>();
	/// <summary>
	/// Horizontal distance between slots, also used by Resize as the unit when counting how many
	/// slots fit.
	/// </summary>
	private int spacing = 144;
	/// <summary>
	/// Recomputed in UpdateFriendList so the visible slots are centred: with 6 slots it becomes
	/// -(5*144)/2 = -360, giving x = -360, -216, -72, 72, 216, 360.
	/// </summary>
	private int paddingX = -359;
	private int paddingY = 115;
	/// <summary>
	/// Slots per page; Resize overwrites it with the smallest of 20, the slots that fit and the
	/// friend count.
	/// </summary>
	private int maxItemCount = 6;
	private PanelState panelState = PanelState.Info;

	internal float minMaxAnimTime = 0.25f;
	internal int windowWidth = 800;
	/// <summary>
	/// Distance the panel slides down when minimized, and the height the main menu button panel is
	/// raised to when the panel is open.
	/// </summary>
	internal int windowHeight = 203;

	public AudioClip minimizeSound;
	public AudioClip maximizeSound;

	private bool pinned;
	/// <summary>
	/// Set only when a minimize or maximize tween finishes, or at once for an instant minimize, so
	/// during an animation it still reports the previous state.
	/// </summary>
	private bool minimized;
	internal bool muted;
	internal MainMenu mainMenu;
	private Multiplayer multiplayer;
	internal WorldMap worldMap;
	internal UpgradeScreen upgradeScreen;

	public enum PanelState
	{
		Info,
		Chat,
		Friends,
		PreChat
	}

	/// <summary>
	/// With friends supported, the toggle and friends buttons are enabled only when there is at
	/// least one friend, and the chat button only once SetMultiplayer has supplied a multiplayer
	/// object.
	/// </summary>
	internal void UpdateFriendSupported()
	{
		// Chat disabled in the partner config hides the whole panel, but the button setup below
		// still runs.
		if (PartnerSetup.CurrentPartnerConfig.ChatDisabled)
		{
			NGUITools.SetActive(this.gameObject, false);
		}

		if (!(Session.IntegrationService.IsFriendsSupported()))
		{
			NGUITools.SetActive(inviteFriends.gameObject, false);
			NGUITools.SetActive(massSendButton.gameObject, false);

			if (toggleChatFriendsButton != null)
			{
				NGUITools.SetActive(toggleChatFriendsButton.gameObject, true);
			}
			if (ShowChatButton != null)
			{
				NGUITools.SetActive(ShowChatButton.gameObject, true);
			}
			if (ShowFriendsButton != null)
			{
				NGUITools.SetActive(ShowFriendsButton.gameObject, false);
			}
		}
		else
		{
			NGUITools.SetActive(inviteFriends.gameObject, true);
			NGUITools.SetActive(massSendButton.gameObject, true);

			if (toggleChatFriendsButton != null)
			{
				NGUITools.SetActive(toggleChatFriendsButton.gameObject, true);
			}
			if (ShowChatButton != null)
			{
				NGUITools.SetActive(ShowChatButton.gameObject, true);
			}
			if (ShowFriendsButton != null)
			{
				NGUITools.SetActive(ShowFriendsButton.gameObject, true);
			}
			if (toggleChatFriendsButton != null)
			{
				Utils.SetEnabled(toggleChatFriendsButton.transform, Session.IntegrationService.GetFriends().Count > 0);
			}
			if (ShowChatButton != null)
			{
				Utils.SetEnabled(ShowChatButton.transform, multiplayer != null);
			}
			if (ShowFriendsButton != null)
			{
				Utils.SetEnabled(ShowFriendsButton.transform, Session.IntegrationService.GetFriends().Count > 0);
			}
		}

		SetToggleButtonLabel();
	}

	/// <summary>
	/// The label key depends on both the current state and friend support, so it is refreshed on
	/// every UpdateFriendSupported call.
	/// </summary>
	private void SetToggleButtonLabel()
	{
		if (toggleChatFriendsButton != null)
		{
			UILabel label = toggleChatFriendsButton.GetComponentInChildren<UILabel>();
			if (label != null)
			{
				if (this.panelState != PanelState.Chat && Session.IntegrationService.IsFriendsSupported())
				{
					label.text = Localization.Localize("GoToFriends");
				}
				else
				{
					label.text = Localization.Localize("GoToChat");
				}
			}
		}
	}

	private void UpdateButtonsState()
	{
		UpdateFriendSupported();
	}

	void Awake()
	{
		UpdateButtonsState();

		// mainMenu is normally assigned through SetMainMenu, so this lift happens only if it is
		// already set when Awake runs.
		if (mainMenu != null)
		{
			TweenPosition.Begin(mainMenu.buttonPanel.gameObject, minMaxAnimTime, new Vector3(0, windowHeight, -5));
		}

		chatWindow = NGUITools.AddChild(chatPanel, chatWindowPrefab.gameObject).GetComponent<ChatWindow>();
		chatWindow.SetFriendList(this);
		NGUITools.SetActive(chatWindow.gameObject, false);

		UIEventListener.Get(maxMinButton.gameObject).onClick = delegate
		{
			if (minimized)
			{
				this.Maximize();
			}
			else
			{
				this.Minimize(false);
			}
		};

		// With chat disabled the duel buttons' parents are hidden and the left star panel is shown
		// in place of the big duel button; otherwise it is the reverse.
		if (duelButton != null)
		{
			if (PartnerSetup.CurrentPartnerConfig.ChatDisabled)
			{
				NGUITools.SetActive(duelButton.transform.parent.gameObject, false);
				if (duelButtonBig != null)
				{
					NGUITools.SetActive(duelButtonBig.transform.parent.gameObject, false);
					NGUITools.SetActive(this.starsPanelLeft, true);
				}
			}
			else
			{
				NGUITools.SetActive(duelButton.transform.parent.gameObject, true);
				if (duelButtonBig != null)
				{
					NGUITools.SetActive(duelButtonBig.transform.parent.gameObject, true);
					NGUITools.SetActive(this.starsPanelLeft, false);
				}
			}

			// Without a session player this opens the quick-play menu; with one it sets the race
			// and starts quick play directly, and if that fails a lives/VIP popup retries once
			// lives are OK. onClose is replaced on each click and undoes the world-map fade-out
			// and upgrade-panel hiding done at the end.
			UIEventListener.Get(duelButton.gameObject).onClick = delegate
			{
				if(mainMenu != null)
				{
					this.mainMenu.MultiplayerMenu();
				}
				this.multiplayer.Enable();
				if(Session.sessionPlayer == null)
				{
					this.multiplayer.OpenMenu(Multiplayer.State.QuickPlay);
				}

				this.multiplayer.onClose = delegate
				{
					if (this.upgradeScreen != null)
					{
						NGUITools.SetActive(this.upgradeScreen.windowPanelUnlock.gameObject, true);
					}
					if (this.worldMap != null)
					{
						this.worldMap.FadeIn();
					}
				};

				if(Session.sessionPlayer != null)
				{
					this.multiplayer.SetRace(Session.sessionPlayer.Race);
					if(!this.multiplayer.QuickPlayStart())
					{
						Debug.Log("No hearts, display popup");
						GuiBase.ShowLifeAndVipPopup(delegate {
							if(Session.IntegrationService.IsLivesOk())
							{ 
								this.multiplayer.QuickPlayStart();
							}
						});
					}
				}

				if (this.worldMap != null)
				{
					this.worldMap.FadeOut();
				}

				if (this.upgradeScreen != null)
				{
					NGUITools.SetActive(this.upgradeScreen.windowPanelUnlock.gameObject, false);
				}
			};

			if (duelButtonBig != null)
			{
				// Shares the same handler, so both duel buttons behave identically.
				UIEventListener.Get(duelButtonBig.gameObject).onClick = UIEventListener.Get(duelButton.gameObject).onClick;
			}
		}

		UIEventListener.Get(inviteFriends.gameObject).onClick = delegate
		{
			Session.IntegrationService.InviteFriends();
		};

		UIEventListener.Get(prechatButton.gameObject).onClick = delegate
		{
			multiplayer.SetPlayerInfo();
		};

		// Clicking or merely hovering over the window background reopens a minimized panel.
		UIEventListener.Get(windowBgCollider.gameObject).onClick = delegate
		{
			if (minimized)
			{
				Maximize();
			}
		};

		UIEventListener.Get(windowBgCollider.gameObject).onHover = delegate
		{
			if (minimized)
			{
				Maximize();
			}
		};

		UIEventListener.Get(profileButton.gameObject).onClick = delegate
		{
			GuiBase.ShowProfilePanelPopup();
		};

		// While pinned, the min/max button is greyed out and unclickable and the panel is forced
		// open; an animated Minimize also does nothing while pinned.
		UIEventListener.Get(pinButton.gameObject).onClick = delegate
		{
			pinned = !pinned;
			if (pinned)
			{
				Utils.SetSpriteName(pinButton.tweenTarget, "unpin");
				maxMinButton.UpdateColor(false, false);
				maxMinButton.collider.enabled = false;
				Maximize();
			}
			else
			{
				Utils.SetSpriteName(pinButton.tweenTarget, "pin");
				maxMinButton.UpdateColor(true, false);
				maxMinButton.collider.enabled = true;
				if (minimized)
				{
					Minimize();
				}
			}
		};

		// Mute only affects PlaySound; the sprite mirrors the flag.
		UIEventListener.Get(soundButton.gameObject).onClick = delegate
		{
			muted = !muted;
			if (muted)
			{
				Utils.SetSpriteName(soundButton.tweenTarget, "sound-off");
			}
			else
			{
				Utils.SetSpriteName(soundButton.tweenTarget, "sound-on");
			}
		};

		// Paging moves by one slot or by a whole page, and SetSkip clamps the result: next-page
		// from skip 3 with 10 friends and 6 slots asks for 9 and gets min(4, 9) = 4.
		UIEventListener.Get(prevButton.gameObject).onClick = delegate
		{
			SetSkip(skip - 1);
		};

		UIEventListener.Get(prevBigButton.gameObject).onClick = delegate {
			SetSkip(skip - maxItemCount);
		};

		UIEventListener.Get(nextButton.gameObject).onClick = delegate {
			SetSkip(skip + 1);
		};

		UIEventListener.Get(nextBigButton.gameObject).onClick = delegate {
			SetSkip(skip + maxItemCount);
		};

		UIEventListener.Get(massSendButton.gameObject).onClick = delegate
		{
			GuiBase.SendMassGift(UpdateFriendList);
		};

		if(toggleChatFriendsButton != null)
		{

			UIEventListener.Get(toggleChatFriendsButton.gameObject).onClick = delegate
			{

				// Goes to Chat from Friends or when friends are unsupported, and to Friends
				// otherwise.
				if (this.panelState == PanelState.Friends || !Session.IntegrationService.IsFriendsSupported())
				{
					this.SetPanelState(PanelState.Chat);
				}
				else
				{
					this.SetPanelState(PanelState.Friends);
				}

				Maximize();
			};
		}

		if (ShowChatButton != null)
		{
			UIEventListener.Get(ShowChatButton.gameObject).onClick = delegate
			{
				this.SetPanelState(PanelState.Chat);
				Maximize();
			};
		}

		if (ShowFriendsButton != null)
		{
			UIEventListener.Get(ShowFriendsButton.gameObject).onClick = delegate
			{

				this.SetPanelState(PanelState.Friends);
				Maximize();
			};
		}
		// Sizes the background and slot count once all handlers are wired.
		Resize();
	}

	/// <summary>
	/// Instant mode snaps to the minimized pose and sets minimized at once, ignoring pinned.
	/// Animated mode runs only when the panel is open and not pinned, and it plays the sound.
	/// Without maxMinObject the whole panel slides down by windowHeight and fades to half alpha
	/// while the main menu buttons drop back to y = 0; with it, only maxMinObject moves to (0, 0,
	/// -50).
	/// </summary>
	internal void Minimize(bool instant = false)
	{
		// Resize runs first, so in the Friends state the strip returns to the first page on every
		// minimize or maximize.
		Resize();
		if (instant)
		{
			if (this.maxMinObject == null)
			{
				maxMinButton.tweenTarget.transform.eulerAngles = new Vector3(0, 0, -180);
				this.transform.localPosition = new Vector3(0, -this.windowHeight);
				this.minimized = true;
				if (this.mainMenu != null)
				{
					this.mainMenu.buttonPanel.transform.localPosition = new Vector2(0, 0);
				}
			}
			else
			{
				maxMinButton.tweenTarget.transform.eulerAngles = new Vector3(0, 0, -180);
				this.maxMinObject.transform.localPosition = new Vector3(0, 0, -50);
				this.minimized = true;
			}
		}
		else
		{
			if (!minimized && !pinned)
			{
				if (this.maxMinObject == null)
				{
					this.maxMinButton.tweenTarget.transform.eulerAngles = new Vector3(0, 0, -180);
					this.PlaySound(SoundType.Minimize);
					TweenAlpha.Begin(this.gameObject, minMaxAnimTime, 0.5f);
					TweenPosition pos = TweenPosition.Begin(this.gameObject, minMaxAnimTime, new Vector3(0, -this.windowHeight));
					// minimized flips only when the slide ends.
					EventDelegate.Set(pos.onFinished, new EventDelegate.Callback(() =>
					{
						this.minimized = true;
					}), true);

					if (this.mainMenu != null)
					{
						TweenPosition.Begin(mainMenu.buttonPanel.gameObject, minMaxAnimTime, new Vector3(0, 0, -5));
					}
				}
				else
				{
					this.maxMinButton.tweenTarget.transform.eulerAngles = new Vector3(0, 0, -180);
					this.PlaySound(SoundType.Minimize);
					TweenPosition pos = TweenPosition.Begin(this.maxMinObject, minMaxAnimTime, new Vector3(0, 0, -50));
					EventDelegate.Set(pos.onFinished, new EventDelegate.Callback(() =>
					{
						this.minimized = true;
					}), true);
				}
			}
		}
	}

	/// <summary>
	/// Reverses Minimize: the arrow rotates back, the panel tweens to the origin (or maxMinObject
	/// to y = windowHeight), and when the tween ends minimized is cleared and the chat input is
	/// focused in the Chat state. If the panel is already open, it only resizes and focuses the
	/// input.
	/// </summary>
	internal void Maximize()
	{
		Resize();
		if (this.minimized)
		{
			if ( this.maxMinObject == null)
			{
				this.maxMinButton.tweenTarget.transform.eulerAngles = new Vector3(0, 0, 0);
				this.PlaySound(SoundType.Maximize);
				TweenAlpha.Begin(this.gameObject, minMaxAnimTime, 1);
				TweenPosition pos = TweenPosition.Begin(this.gameObject, minMaxAnimTime, new Vector3(0, 0));
				EventDelegate.Set(pos.onFinished, new EventDelegate.Callback(() =>
				{
					this.minimized = false;
					if (this.panelState == PanelState.Chat)
					{
						this.chatWindow.chatInput.Focus();
					}
				}), true);
				if (this.mainMenu != null)
				{
					TweenPosition.Begin(mainMenu.buttonPanel.gameObject, minMaxAnimTime, new Vector3(0, this.windowHeight, -5));
				}
			}
			else
			{
				this.maxMinButton.tweenTarget.transform.eulerAngles = new Vector3(0, 0, 0);
				this.PlaySound(SoundType.Maximize);
				TweenPosition pos = TweenPosition.Begin(this.maxMinObject, minMaxAnimTime, new Vector3(0, this.windowHeight, -50));
				EventDelegate.Set(pos.onFinished, new EventDelegate.Callback(() =>
				{
					this.minimized = false;
					if (this.panelState == PanelState.Chat)
					{
						this.chatWindow.chatInput.Focus();
					}
				}), true);
			}
		}

		// Focus is requested here as well as after the tween, so an already-open chat also gets
		// focus.
		if (panelState == PanelState.Chat)
		{
			chatWindow.chatInput.Focus();
		}
	}

	/// <summary>
	/// Needs SetMultiplayer to have run, because it calls into multiplayer before anything else. It
	/// then hides the friends and pre-chat panels and resizes the chat window, the anchors and this
	/// panel.
	/// </summary>
	private void ShowChat()
	{
		multiplayer.SetPlayerInfo();

		NGUITools.SetActive(existingFriendsPanel, false);
		NGUITools.SetActive(prechatButtonPanel, false);

		NGUITools.SetActive(chatPanel, true);
		chatWindow.Resize();
		UIOptimizedAnchor.OnResize();
		Resize();
	}

	/// <summary>
	/// Called after panelState is already Friends, so Resize resets paging to 0 and redraws the
	/// strip before the extra UpdateFriendList.
	/// </summary>
	private void ShowFriends()
	{
		NGUITools.SetActive(existingFriendsPanel, true);
		NGUITools.SetActive(chatPanel, false);
		NGUITools.SetActive(prechatButtonPanel, false);
		Resize();

		UpdateFriendList();
	}

	/// <summary>
	/// Clamps to the range from 0 to total minus maxItemCount: with 10 friends and 6 slots,
	/// SetSkip(-1) gives 0 and SetSkip(8) gives 4. The previous buttons are disabled at 0 and the
	/// next buttons at the upper bound, then the strip is redrawn.
	/// </summary>
	private void SetSkip(int setSkip)
	{
		setSkip = Mathf.Max(0, setSkip);
		int total = Session.IntegrationService.GetFriends().Count;
		setSkip = Mathf.Min(total - maxItemCount, setSkip);

		skip = setSkip;

		if (skip == 0)
		{
			prevButton.UpdateColor(false, false);
			prevBigButton.UpdateColor(false, false);
			prevButton.collider.enabled = false;
			prevBigButton.collider.enabled = false;
		}
		else
		{
			prevButton.UpdateColor(true, false);
			prevBigButton.UpdateColor(true, false);
			prevButton.collider.enabled = true;
			prevBigButton.collider.enabled = true;
		}

		if (skip == total - maxItemCount)
		{
			nextButton.UpdateColor(false, false);
			nextBigButton.UpdateColor(false, false);
			nextButton.collider.enabled = false;
			nextBigButton.collider.enabled = false;
		}
		else
		{
			nextButton.UpdateColor(true, true);
			nextBigButton.UpdateColor(true, true);
			nextButton.collider.enabled = true;
			nextBigButton.collider.enabled = true;
		}

		UpdateFriendList();
	}

	/// <summary>
	/// A CapsLock or Menu key press invokes the min/max button's click handler directly, so the
	/// keyboard follows the same toggle logic as a click.
	/// </summary>
	void Update()
	{
		if (maxMinButton != null)
		{
			if (Utils.GetKeyDown(KeyCode.CapsLock, false, false, false) || Utils.GetKeyDown(KeyCode.Menu, false, false, false))
			{
				maxMinButton.GetComponent<UIEventListener>().onClick(maxMinButton.gameObject);
			}
		}
	}

	/// <summary>
	/// If buttons already exist, those whose index falls within skip up to skip + maxItemCount are
	/// shown at slot index - skip, the rest are hidden, and any missing buttons for the page are
	/// created. With an empty list it adopts FriendButton children already under the panel, in
	/// child order; with none of those it builds the first page.
	/// </summary>
	internal void UpdateFriendList()
	{
		paddingX = -(maxItemCount - 1) * spacing / 2;

		if (friendButtonsList != null && friendButtonsList.Count > 0)
		{
			int x = 0;
			foreach (FriendButton friend in friendButtonsList)
			{
				if (x - skip >= maxItemCount || x < skip)
				{
					NGUITools.SetActive(friend.gameObject, false);
				}
				else
				{
					NGUITools.SetActive(friend.gameObject, true);
					SetPosition(friend, x - skip);
					friend.Reset();
				}
				x++;
			}

			// Creates buttons for indices not yet built: with 6 existing buttons, skip 2 and 6
			// slots, indices 6 and 7 are added to slots 4 and 5, provided those friends exist.
			if (x - skip < maxItemCount)
			{
				Debug.Log("Max children:" + maxItemCount + " current " + x + " skip (" + skip + ")");
				for (int i = x; i < maxItemCount + skip ; i++)
				{
					if (i < Session.IntegrationService.GetFriends().Count)
					{
						AddFriendButton(i, skip);
					}
				}
			}
		}
		else
		{
			FriendButton[] existingObjects = existingFriendsPanel.GetComponentsInChildren<FriendButton>();
			if (existingObjects.Length > 0)
			{
				Debug.Log("Children found, but list is empty");
				int i = 0;
				// Adopted buttons are only positioned and reset; SetFriendInfo is not called on
				// them here.
				foreach(FriendButton friend in existingObjects)
				{
					SetPosition(friend, i);
					friendButtonsList.Add(friend);
					friend.Reset();
					i++;
				}
			}
			else
			{
				AddFriendButtons();
			}
		}
	}

	/// <summary>
	/// Starts a fresh list with one button per slot for friends 0 to maxItemCount - 1, indexing
	/// GetFriends directly, so it relies on Resize having capped maxItemCount at the friend count.
	/// </summary>
	private void AddFriendButtons()
	{
		friendButtonsList = new List<FriendButton>();
		for (int i = 0; i < maxItemCount; i++)
		{
			AddFriendButton(i);
		}
	}

	/// <summary>
	/// x is the friend index and x - skip is the on-screen slot.
	/// </summary>
	private void AddFriendButton(int x, int skip = 0)
	{
		FriendButton friend = NGUITools.AddChild(existingFriendsPanel, extistingFriendButtonPrefab.gameObject).GetComponent<FriendButton>();
		SetPosition(friend, x - skip);
		friend.SetFriendInfo(Session.IntegrationService.GetFriends()[x]);
		friendButtonsList.Add(friend);
	}

	/// <summary>
	/// Slot 0 sits at paddingX and each further slot is one spacing to the right; the slot number
	/// and back reference are stored on the button.
	/// </summary>
	private void SetPosition(FriendButton friend, int x)
	{
		friend.transform.localPosition = new Vector3(paddingX + x * spacing, paddingY, -1);
		friend.friendList = this;
		friend.slotNumber = x;
	}

	/// <summary>
	/// Uses the scaled screen width, or the raw width when a world map is attached. A width of 1024
	/// gives floor(864 / 144) = 6 slots, capped at 20 and at the friend count. In the Friends state
	/// paging resets to 0 and the strip is redrawn; in the Chat state the chat window is resized.
	/// </summary>
	public void Resize()
	{
		float width = GuiBase.screenWidth / GuiBase.resizeKoef;
		if (worldMap != null)
		{
			width = GuiBase.screenWidth;
		}
		FriendListBackground.width = (int) width;
		maxItemCount = Mathf.Min(20, (int)Mathf.Floor((width - 160) / spacing), Session.IntegrationService.GetFriends().Count);

		switch (panelState)
		{
			case PanelState.Info:
			{
				break;
			}
			case PanelState.Chat:
			{
				if(chatWindow != null)
				{
					chatWindow.Resize();
				}
				break;
			}
			case PanelState.Friends:
			{
				SetSkip(0);
				UpdateFriendList();
				break;
			}
		}
	}

	/// <summary>
	/// Transitions happen only when the state actually changes, but button states are refreshed on
	/// every call.
	/// </summary>
	private void SetPanelState(PanelState newPanelState)
	{
		if (panelState != newPanelState)
		{
			panelState = newPanelState;
			switch(panelState)
			{
				case PanelState.Info:
				{
					Maximize();
					break;
				}
				case PanelState.Chat:
				{
					ShowChat();
					Maximize();
					break;
				}
				case PanelState.Friends:
				{
					ShowFriends();
					Maximize();
					break;
				}
				case PanelState.PreChat:
				{
					// PreChat snaps the panel minimized without animation.
					Minimize(true);
					break;
				}
			}
		}

		UpdateButtonsState();
	}

	public enum SoundType
	{
		Minimize,
		Maximize
	}

	internal void PlaySound(SoundType soundType)
	{
		if (!muted)
		{
			switch (soundType)
			{
				case SoundType.Minimize:
					Utils.PlaySound(minimizeSound);
					break;
				case SoundType.Maximize:
					Utils.PlaySound(maximizeSound);
					break;
			}
		}
	}

	/// <summary>
	/// With any friends it defers to EnableFriends; otherwise only the pre-chat button panel is
	/// shown and the panel snaps minimized.
	/// </summary>
	public void SetPreChat()
	{
		if ( Session.IntegrationService.GetFriends().Count > 0)
		{
			EnableFriends();
		}
		else
		{
			NGUITools.SetActive(existingFriendsPanel, false);
			NGUITools.SetActive(chatPanel, false);
			NGUITools.SetActive(prechatButtonPanel, true);
			SetPanelState(PanelState.PreChat);
		}
	}

	/// <summary>
	/// Joins the chat and switches to Chat unless the friends strip is showing.
	/// </summary>
	public void JoinChat(string nickname)
	{
		chatWindow.Join(nickname);
		
		if(panelState != PanelState.Friends)
		{
			SetPanelState(PanelState.Chat);
		}
	}

	/// <summary>
	/// Does not pull the panel away from an active chat.
	/// </summary>
	public void EnableFriends()
	{
		if (panelState != PanelState.Chat )
		{
			SetPanelState(PanelState.Friends);
		}
	}

	public void SetMainMenu(MainMenu mainMenu)
	{
		this.mainMenu = mainMenu;
	}

	/// <summary>
	/// Links both ways so that multiplayer can reach this panel.
	/// </summary>
	public void SetMultiplayer(Multiplayer multiplayer1)
	{
		this.multiplayer = multiplayer1;
		multiplayer.friendList = this;
	}
}
