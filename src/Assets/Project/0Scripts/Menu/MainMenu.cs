/*
 * Runs the main menu scene: Start configures the project, input keys, analytics, the button panel
 * and the integration service, then calls SetState, which clears and animates the panel buttons
 * for each menu state. States that need text fields or selection grids are drawn every GUI pass by
 * OnGUI through OnGuiMenu, using the immediate-mode GUI. Login and registration run
 * asynchronously: their callbacks set flags that Process polls until it switches state. The class
 * also receives integration-service callbacks, which load preferences and show the main menu once
 * the service reports success or failure. Handing off to multiplayer disables this component until
 * Enable is called.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class MainMenu : Script, IntegrationCallback
{
	/// <summary>
	/// Static, so the cInput bindings are set once per application run even when the menu scene is
	/// loaded again.
	/// </summary>
	private static bool keysInitialized = false;

	public ProjectConfig ProjectConfig;
	public MainMenuButtonPanel ButtonPanelPrefab;
	/// <summary>
	/// Created in Start before the first SetState, because AddButton places every button under this
	/// panel.
	/// </summary>
	internal MainMenuButtonPanel buttonPanel;

	public GUISkin DefaultSkin;
	public LanguageSelectorSmall LanguageSelectorPrefab;
	LanguageSelectorSmall LanguageSelector;

	public GameObject StartLogo;

	public GameObject campaignSelectionScreenPrefab;
	public AdditiveLoader AdditiveLoader;
	public List<PrefabConfig> prefabConfig;
	CampaignSelectionScreen campaignSelectionScreen;

	public enum MainMenuState{
		Main,
		Tests,
		Initialization,
		Loading,
		Options,
		Admin,
		Quality,
		CreateProfileAndSelectCampaign,
		Profile,
		Skirmish,
		Multiplayer,
		Register,
		Login,
		RegisterProcess,
		LoginProcess,
		Singleplayer,
		KeyBindings,
		LeaveFeedback,
		SaveBackupList,
		ResetCampaign,
	}

	/// <summary>
	/// Current menu state; Update, OnGuiMenu and Logout read it to decide what to draw or rebuild.
	/// </summary>
	MainMenuState state;

	public FriendList friendListPrefab;
	internal FriendList friendList;

	/// <summary>
	/// Back or escape latch set in Update; Escape() reads it and clears it.
	/// </summary>
	bool escape;

	bool autodetectQuality;
	int selectedQualityButton;

	internal Multiplayer multiplayer;
	string password=string.Empty;
	string repeatPassword=string.Empty;
	string playerName=string.Empty;
	Race computerRace;
	/// <summary>
	/// Set by the async login or register callbacks and by RegisterError, then polled by Process on
	/// each GUI pass.
	/// </summary>
	bool registrationFailed;
	bool registrationSucceeded;

	string registrationError;

	string[] DifficultyStrings;

	List<DifficultyLevel> difficultyLevels;

	PrefsInt selectedDifficulty;
	PrefsInt selectedComputerRace;

	string loginMessage;
	List<Transform> buttons = new List<Transform>();
	public List<Race> AllowedRaces;
	public String[] AllowedRacesString;
	internal Dictionary<MultiplayerKind, string[]> LocalizedScenes;
	string[] LocalizedQualityNames;

	bool AdditiveLoaded;

	List<Quality> qualityLevels;
	/// <summary>
	/// Maps a quality value, as an int, to its button index in qualityLevels, so a stored quality
	/// can be shown as the selected button.
	/// </summary>
	Dictionary<int, int> qualityLevelsInversed;

	/// <summary>
	/// Rebuilds the menu for newState: the old buttons are tweened away, the new ones are added,
	/// and then all are animated in. States that add no buttons here, such as Skirmish, Quality,
	/// Login and Admin, are drawn by OnGuiMenu instead.
	/// </summary>
	public void SetState(MainMenuState newState){
		// Creates the friend list on first use so it can be minimized or maximized below; it is
		// maximized only for Multiplayer.
		ShowFriendsPanel();
		if(friendList!=null){
			if(newState!=MainMenuState.Multiplayer){
				friendList.Minimize(false);
			}else{
				friendList.Maximize();
			}
		}
		// Reports each state change as an analytics event named after the state, for example
		// main_menu_Options.
		StatisticCollector.GenericEvent("main_menu_"+newState);
		state = newState;
		// Must run before any AddButton, since AddButton lays out everything in the buttons list
		// and old entries would be positioned among the new ones.
		DeleteButtons();
		switch(newState){
		case MainMenuState.Main:
			// Latched here so the integration callbacks stop forcing the main menu once it has
			// been shown.
			mainMenuShowed = true;

			AddButton("Singleplayer", Singleplayer, bigButton: true);
			AddButton("Skirmish", () => { SetState(MainMenuState.Skirmish);});
			if(PartnerSetup.CurrentPartnerConfig.ProfilesEnabled){
				AddButton("Profile", () => { SetState(MainMenuState.Profile);});
			}
			if(!PartnerSetup.CurrentPartnerConfig.MultiplayerDisabled){
				AddButton("Multiplayer", MultiplayerMenu);
			}
			AddButton("Options", () => { SetState(MainMenuState.Options);});
			if(GlobalSetup.Cheats) {
				AddButton("AdminPage", () => { SetState(MainMenuState.Admin);});
			}
			break;
		case MainMenuState.Skirmish:
			// Starts a fresh level config, whose Scene StartSkirmish later loads.
			Session.CurrentLevel=new LevelConfig();
			AssetBundleLoader.SetHighPriority(Pack.Network);
			break;
		case MainMenuState.Tests:			
			AssetBundleLoader.SetHighPriority(Pack.Network);
			AddButton("Benchmark", () => { LoadScene("Benchmark2"); });
			AddButton("AllUnits", () => { LoadScene("AllUnits"); });
			AddButton("BotWars", () => { LoadScene("BotWars2"); });
			AddButton("Stability", () => { LoadScene("StabilityTest"); });
			AddButton("RAM", () => { LoadScene("RamTest"); });
			AddButton("Back", () => { SetState(MainMenuState.Options); });
			break;
		case MainMenuState.Options:
			AddButton("Quality", () => { SetState(MainMenuState.Quality);});

			if(PartnerSetup.CurrentPartnerConfig.KeyOptionsEnabled) {
				// Opens the cInput key GUI first; OnGuiMenu returns to Main once that GUI closes.
				AddButton("Key bindings", () => { cGUI.ToggleGUI(); SetState(MainMenuState.KeyBindings);});
			}
			if (GlobalSetup.Developer) {
				AddButton("Tests", () => { SetState(MainMenuState.Tests);});
			}
			AddButton("Reset profile", ResetProfile);
			bool hasComix=!GlobalSetup.ProjectConfig.HasFlag(BuildFlags.HideComix);
			bool hasStarring=!GlobalSetup.ProjectConfig.HasFlag(BuildFlags.HideStarring);
			if (hasComix) {
				AddButton("Intro", () => { LoadScene("Loader"); });
			}
			if(hasStarring){
				AddButton("Starring", () => { LoadScene("StarringComixScene");});
			}

			AddButton("Back", () => { SetState(MainMenuState.Main); }, bigButton: false);
			break;
		case MainMenuState.Quality:
			LoadQuality();
			break;
		case MainMenuState.Admin:
			break;
		case MainMenuState.Singleplayer:
			ShowCampaignSelectionScreen();
			campaignSelectionScreen.StartSingleplayer();
			break;
		case MainMenuState.CreateProfileAndSelectCampaign:
			ShowCampaignSelectionScreen();
			campaignSelectionScreen.CreateProfileAndSelectCampaign();
			break;
		case MainMenuState.ResetCampaign:
			ShowCampaignSelectionScreen();
			campaignSelectionScreen.ResetCampaign();
			break;
		case MainMenuState.Profile:
			// Register and login are offered only to an authorized user who is not logged in;
			// every other user gets SwitchAccount.
			if (!Session.IntegrationService.IsLoggedIn() && Session.IntegrationService.IsAuthorized()) {
				AddButton("Register", () => { SetState(MainMenuState.Register);});
				AddButton("Login", () => { loginMessage=string.Empty; SetState(MainMenuState.Login); });
				if (PartnerSetup.Partner==PartnerKind.Soomla) {
					AddButton("LoginWithOk", () => { GuiBase.ShowDefaultIngamePopup(() => SetState(MainMenuState.Main), typeof(LoginWithOdnoklassnikiPopup)); });
				}
				if (PartnerSetup.Partner==PartnerKind.Dalderio) {
					AddButton("LoginWithFb", () => { GuiBase.ShowDefaultIngamePopup(() => SetState(MainMenuState.Main), typeof(LoginWithFacebookPopup)); });
				}
			} else {
				AddButton("SwitchAccount", () => { loginMessage=string.Empty; SetState(MainMenuState.Login); });
			}
			if (GlobalSetup.Developer) {
				AddButton("Reset profile", ResetProfile);
				AddButton("Reset campaign", () => { SetState(MainMenuState.ResetCampaign); });
				AddButton("Restore old save", () => { SetState(MainMenuState.SaveBackupList); });
			}
			if (Session.IntegrationService.HasCredintials())
			{
				AddButton("Logout", Logout);
			}			
			AddButton("Back", () => { SetState(MainMenuState.Main); });
			break;
		case MainMenuState.KeyBindings:
			break;
		case MainMenuState.LeaveFeedback:
			break;
		case MainMenuState.SaveBackupList:
			// Adds one button per save backup, labelled with the string stored in PlayerPrefs
			// under that backup's read key.
			var list = SessionPlayer.GetSaveBackups();
			foreach (var item in list) {
				var playerPrefKey = SessionPlayer.SaveFileName(item, SessionPlayer.RWMode.Read);
				var value = PlayerPrefs.GetString(playerPrefKey);
				// Copying the loop item into a local gives each click closure its own backup
				// suffix.
				var suffix= item;
				// Scale 3 makes the button width three times the prefab width.
				AddButton(value, () => { SessionPlayer.RestoreBackup(suffix); SetState(MainMenuState.Main); }, 3, bigButton: false);					
			}
			AddButton("Back", () => { SetState(MainMenuState.Main); }, bigButton: false);
			break;
		}
		ShowButtons();
	}

	/// <summary>
	/// Immediate-mode button that localizes its label and plays the click sound from the
	/// Multiplayer component when pressed.
	/// </summary>
	bool Button(string text) {
		if (GUILayout.Button(Localization.Localize(text))) {
			audio.PlayOneShot(multiplayer.clickSound);
			return true;
		}
		return false;
	}

	void OnDisable() {
		// Also runs when MultiplayerMenu sets enabled to false, so pending analytics are sent at
		// that handoff too.
		StatisticCollector.Flush();
	}

	/// <summary>
	/// Registered in Start as the ScreenManager's size-change handler.
	/// </summary>
	public void ResizeScreen(Vector2 newScreenSize, bool isFullscreen) {
		GuiBase.UpdateResizeKoef();
		SyncFullScreen();
	}

	/// <summary>
	/// The order of these steps matters: multiplayer and buttonPanel must exist before SetState,
	/// because ShowFriendsPanel passes multiplayer on and AddButton needs the panel.
	/// </summary>
	void Start() {
		QualityDetection.AutoChooseQualityLevel();
		GlobalSetup.SetProjectConfig(ProjectConfig);
		PrefabLibrary.Add(prefabConfig);
		Music.Play(MusicTrackKind.HumanSmallest);
		if (!keysInitialized) {
			InitKeys();
			keysInitialized = true;
		}
		
		StatisticCollector.Init();
		StatisticCollector.GenericEvent("main_menu_start");
		
		QualitySettings.antiAliasing = 4;
		Utils.ResetTimeScale();
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		// Clears session state left by a previous game, so the menu starts with no level, no
		// player and no game type.
		Session.GameType = GameType.None;
		Session.CurrentLevel = null;
		Session.sessionPlayer = null;

		multiplayer = GetComponent<Multiplayer>();
		ScreenManager sceenManager = GetComponent<ScreenManager>();
		sceenManager.onScreenSizeChanged = ResizeScreen;
		GuiBase.CheckOrAddUIRoot();
		sceenManager.ResizeScreen();
		buttonPanel = NGUITools.AddChild(GuiBase.PanelBottom, ButtonPanelPrefab.gameObject).GetComponent<MainMenuButtonPanel>();
		
		Session.IntegrationService.StartSystem(this);
		
		// If the integration service is not ready yet, the menu waits in Initialization until one
		// of the callbacks below moves it to Main.
		SetState(Session.IntegrationService.Ready ? MainMenuState.Main : MainMenuState.Initialization);
		
		// Preferences are loaded now only when the service is ready or a client uid already
		// exists; otherwise OnConnectionFailed or OnAuthorizationSuccessSaveReady loads them
		// later.
		if (Session.IntegrationService.Ready || !string.IsNullOrEmpty(Session.IntegrationService.GetClientUid())) {
			LoadPrefs();
		}
		LanguageSelector = NGUITools.AddChild(GuiBase.PanelTopRight, LanguageSelectorPrefab.gameObject).GetComponent<LanguageSelectorSmall>();
		LanguageSelector.transform.localPosition = new Vector2(-48, -48);
		// Hands over TranslateStrings, so the difficulty, race, scene and quality labels can be
		// rebuilt with the new language.
		LanguageSelector.SetLanguageAction(TranslateStrings);
		Transform widget= NGUITools.AddChild(GuiBase.PanelTop, StartLogo).transform;
		widget.localPosition=new Vector3(0,0,10);
		// This guard works per instance, so the additive scene is loaded once for each MainMenu
		// that runs Start.
		if (!AdditiveLoaded) {
			AdditiveLoaded = true; 
			AdditiveLoader.LoadScene("MainMenuAdditive");
		}
		// Builds the localized lists used by the skirmish and quality menus; it must run before
		// those menus are drawn.
		TranslateStrings();
	}

	private void SyncFullScreen() {
		if (LanguageSelector != null) {
			LanguageSelector.SyncFullScreen();
		}
	}
	
	/// <summary>
	/// Binds each action to a primary and a secondary key; where five arguments are given, the two
	/// extra ones appear to be per-key modifiers. Joystick buttons 5, 6 and 7 are registered as
	/// modifiers, so the same face button can trigger different actions: Joystick1Button0 alone is
	/// Spell5's secondary, and with button 7 it is Unit1's.
	/// </summary>
	void InitKeys() {
		cGUI.cSkin=DefaultSkin;
		cInput.Init();
		
		cInput.SetKey("Spell1","Alpha1", "Space");
		cInput.SetKey("Spell2","Alpha2", "Joystick1Button1");
		cInput.SetKey("Spell3","Alpha3", "Joystick1Button2");
		cInput.SetKey("Spell4","Alpha4", "Joystick1Button3");
		cInput.SetKey("Spell5","Alpha5", "Joystick1Button0", "None", "Joystick1Button6");
		cInput.SetKey("Spell6","Alpha6", "Joystick1Button1", "None", "Joystick1Button6");
		cInput.SetKey("Spell7","Alpha7", "Joystick1Button2", "None", "Joystick1Button6");
		cInput.SetKey("Special1","Alpha8", "R", "None", "None");
		cInput.SetKey("Special2","F8", "Joystick1Button3", "None", "Joystick1Button5");
		
		cInput.SetKey("Unit1","F1", "Joystick1Button0", "None", "Joystick1Button7");
		cInput.SetKey("Unit2","F2", "Joystick1Button1", "None", "Joystick1Button7");
		cInput.SetKey("Unit3","F3", "Joystick1Button2", "None", "Joystick1Button7");
		cInput.SetKey("Unit4","F4", "Joystick1Button3", "None", "Joystick1Button7");
		cInput.SetKey("Unit5","F5", "Joystick1Button0", "None", "Joystick1Button5");
		cInput.SetKey("Unit6","F6", "Joystick1Button1", "None", "Joystick1Button5");
		cInput.SetKey("Unit7","F7", "Joystick1Button2", "None", "Joystick1Button5");
		
		cInput.SetKey("Pause","P", "Pause", "None", "None");
		
		cInput.AddModifier(KeyCode.Joystick1Button6);
		cInput.AddModifier(KeyCode.Joystick1Button7);
		cInput.AddModifier(KeyCode.Joystick1Button5);
		
		cInput.SetKey("ResearchTier","PageUp");	
	}

	/// <summary>
	/// Creates the campaign screen lazily and only once; later states reuse the same instance and
	/// call a different entry method on it.
	/// </summary>
	void ShowCampaignSelectionScreen() {
		if (campaignSelectionScreen == null) {
			campaignSelectionScreen = NGUITools.AddChild(GuiBase.PopupPanel, campaignSelectionScreenPrefab).GetComponent<CampaignSelectionScreen>();
			campaignSelectionScreen.mainMenu = this;
			campaignSelectionScreen.StartAnimation();
		}
	}

	/// <summary>
	/// Draws the immediate-mode part of the current state. It runs inside the vertical layout that
	/// OnGUI opens.
	/// </summary>
	void OnGuiMenu() {
		switch (state) {
		case MainMenuState.Quality:
			QualityMenu();
			break;
		case MainMenuState.Skirmish:
			SkirmishMenu();
			break;
		case MainMenuState.Register:
			RegisterMenu();
			break;
		case MainMenuState.Login:
			LoginMenu();
			break;
		case MainMenuState.Options:
			if (GlobalSetup.Developer) {
				GUILayout.Label(string.Format(Localization.Localize("GameVersion"), GlobalSetup.GameVersion, 20, GlobalSetup.NetworkProtocolVersion, PartnerSetup.Partner, GlobalSetup.Cheats ? Localization.Localize("CheatsOn") : string.Empty, GlobalSetup.ProjectConfig.BuildDate, GlobalSetup.ProjectConfig.LastBuildMachine, GlobalSetup.ProjectConfig.LastBuildUser));
				GUILayout.Label(GlobalSetup.LobbyServerAddress);
			} else {
				GUILayout.Label(string.Format(Localization.Localize("GameVersionShort"), GlobalSetup.GameVersion, GlobalSetup.ProjectConfig.BuildDate));
			}
			break;
		case MainMenuState.Profile:
			// The premium flag is read as an int from PlayerPrefs, keyed by the premium_account
			// item name, with 0 meaning absent.
			if (PlayerPrefs.GetInt(ItemType.premium_account.ToString(), 0)!=0) {
				GUILayout.Label("Premium Account");
			}
			break;
		case MainMenuState.RegisterProcess:
			// A failed registration returns to Register, and a failed login returns to Main.
			Process("registering", MainMenuState.Profile, MainMenuState.Register);
			break;
		case MainMenuState.LoginProcess:
			Process("LoggingIn", MainMenuState.Profile, MainMenuState.Main);
			break;
		case MainMenuState.KeyBindings:
			// Polls the cInput GUI and leaves KeyBindings once the user closes it.
			if(!cGUI.showingInputGUI) {
				Debug.Log("Back from keys");
				SetState(MainMenuState.Main);
			}
			break;
		case MainMenuState.Admin:
			AdminMenu();
			break;
		}
	}

	/// <summary>
	/// Debug page shown only when cheats are on. Each login button sets the partner kind and then
	/// reinitializes payments with the name typed in the text area, which is the same field the
	/// login and register forms use.
	/// </summary>
	void AdminMenu() {
		Menu.Begin("AdminPage", 5, 300, 0, ()=>{SetState(MainMenuState.Profile);});
		GUILayout.BeginHorizontal();
		GUILayout.Label(Localization.Localize("VKUser"));
		playerName=GUILayout.TextArea(playerName);
		if (Button("Login")) {
			PartnerSetup.Partner = PartnerKind.Vk;
			var md5 = Encryption.Md5("APP_ID_" + playerName + "_APP_SECRET");
			VKPaymentService.staticData = WWWRequestEncoder.ByteArrayToHexString(md5);
			Session.IntegrationService.ReInitPayments(playerName);
			SetState(MainMenuState.Profile);
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (Button("Login inbox")) {
			PartnerSetup.Partner = PartnerKind.Inbox;
			Session.IntegrationService.ReInitPayments(playerName);
		}
		if (Button("Login OK")) {
			PartnerSetup.Partner = PartnerKind.Ok;
			OdnoklassnikiRu.staticData = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("{}"));
			Session.IntegrationService.ReInitPayments(playerName);
		}
		GUILayout.EndHorizontal();
		GUILayout.Space(30);
		GUILayout.BeginHorizontal();				
		if (Button("Cancel")) {
			SetState(MainMenuState.Profile);
		}
		GUILayout.EndHorizontal();		
		Menu.End();
	}

	/// <summary>
	/// Re-entering the current state rebuilds its buttons, so options such as Logout and Register
	/// reflect the new login status.
	/// </summary>
	internal void Logout() {
		JsonHelper.ClearHacking();
		Session.IntegrationService.Logout();
		SetState(state);
	}

	void ResetProfile() {
		// Only after confirmation: a default save for the first campaign unlocked by default is
		// written over the progress, and the session's player and save are dropped before the
		// profile flow restarts.
		GuiBase.ConfirmPopup(Localization.Localize("AreYouSureToResetProfile"), Localization.Localize("SureToResetProfile"), () => {
			JsonHelper.ClearHacking();
			CampaignConfig firstCampaign=null;
			foreach (var campaignConfig in CampaignSetup.GetUnlockedByDefaultCampaigns()) {
				firstCampaign=campaignConfig;
				break;
			}
			SessionPlayer player = SessionPlayer.CreateDefaultSave(firstCampaign.Campaign);
			player.SaveProgress(true, true, true, false, true);

			Session.sessionPlayer=null;
			Session.Save=null;
			CreateProfile();
		});
	}
	
	/// <summary>
	/// SetState first maximizes the friend list. Disabling this component then stops its Update and
	/// OnGUI while multiplayer runs, and Enable is the way back.
	/// </summary>
	internal void MultiplayerMenu() {
		SetState(MainMenuState.Multiplayer);
		enabled = false;
		ShowFriendsPanel();
		multiplayer.friendList=friendList;
		multiplayer.Enable();
	}

	void CreateProfile() {
		SetState(MainMenuState.CreateProfileAndSelectCampaign);		
	}

	/// <summary>
	/// Staggers the entrance by 0.08 s per button; the third button, with count 2, starts at 0.16
	/// s. Each button slides up from y = 0 to its laid-out position and fades from alpha 0 to 1
	/// over 0.2 s.
	/// </summary>
	void ShowButtons(){
		int count=0;
		foreach (var button in buttons) {
			TweenPosition ts=TweenPosition.Begin(button.gameObject, 0.2f, button.localPosition);
			ts.delay=0.08f*count;
			ts.method=UITweener.Method.EaseOut;
			ts.from=new Vector3(button.localPosition.x,0, button.localPosition.z);
			
			var panel=button.GetComponent<UIPanel>();
			if (panel!=null) {
				panel.alpha=0;
			}
			var xml=button.GetComponent<XmlPanel>();
			if (xml!=null) {
				xml.alpha=0;
			}
			
			TweenAlpha ta=TweenAlpha.Begin(button.gameObject, 0.2f, 1);
			ta.delay=0.08f*count;
			ta.from=0;
			
			count++;
		}
	}

	/// <summary>
	/// Adds a button and lays out all current buttons again, since every position depends on the
	/// total count. The scale is cast to int, so a scale of 1.5 leaves the width unchanged.
	/// </summary>
	void AddButton(string name, Action callback, float scale=1, bool bigButton=false){
		buttonPanel.HideLoading();
		Transform newButton=null;
		if (bigButton) {
			newButton = NGUITools.AddChild(buttonPanel.gameObject, buttonPanel.bigButtonPrefab.gameObject).transform;
		} else {
			newButton = NGUITools.AddChild(buttonPanel.gameObject, buttonPanel.buttonPrefab.gameObject).transform;
		}
		newButton.GetComponent<UIImageButton>().target.width *= (int) scale;
		buttons.Add(newButton);
		UIEventListener.Get(newButton.gameObject).onClick=go=>{
			callback();
		};
		Utils.Localize(newButton, name);


		for (var i = 0; i < buttons.Count; i++){
			// Y is the collider height times (Count - i - 0.4) plus 40, so the earliest-added
			// button is at the top. With three buttons of height 50, button 0 is at 170, button 1
			// at 120 and button 2 at 70.
			buttons[i].localPosition=new Vector3(0, newButton.GetComponent<BoxCollider>().size.y*(buttons.Count-i-0.4f)+40, -2);
		}		
	}
	
	/// <summary>
	/// Old buttons shrink, fade and move 100 units in z over 0.3 s and are destroyed when the fade
	/// finishes. The list is cleared at once, so new buttons can be added while the old ones are
	/// still animating.
	/// </summary>
	void DeleteButtons(){
		foreach(Transform button in buttons){
			TweenPosition ts=TweenPosition.Begin(button.gameObject, 0.3f, button.localPosition + new Vector3(0, 0, 100));
			ts.delay=0;
			TweenScale.Begin(button.gameObject, 0.3f, new Vector2(0.5f, 0.5f));
			var ta = TweenAlpha.Begin(button.gameObject, 0.3f, 0);
			ta.delay=0;
			EventDelegate.Set(ta.onFinished, new EventDelegate.Callback(()=>{
				Destroy(ta.gameObject);
			}), true);
		}
		buttons.Clear();
	}
	
	/// <summary>
	/// The Loading state adds no buttons. OnGUI then watches LevelToLoad and loads the Loading
	/// scene once it has finished streaming.
	/// </summary>
	void LoadScene(string scene) {
		SetState(MainMenuState.Loading);
		Session.LoadScene(scene);
		LevelToLoad = "Loading";
	}
	
	/// <summary>
	/// Without a save the player is sent through profile creation and campaign selection; otherwise
	/// the campaign screen starts singleplayer.
	/// </summary>
	public void Singleplayer() {
		var savedFile = Session.LoadSave();
		if (savedFile == null) {
			CreateProfile();
		}else{
			SetState(MainMenuState.Singleplayer);
		}
	}

	/// <summary>
	/// Scene that OnGUI loads once it has fully streamed; while it is null or empty nothing is
	/// loaded from here.
	/// </summary>
	string LevelToLoad;

	void OnGUI() {
		// While any in-game popup is open, the whole immediate-mode menu, including the streaming
		// checks, is skipped.
		if (IngamePopup.PopupsShown()) {
			return;
		}
		GUI.skin = DefaultSkin;
		GuiBase.SetGuiMatrix();
		GUILayout.BeginVertical();
		if (Session.IntegrationServiceExists() && Session.PaymentServiceExists()) {
			AuthRequest authRequest=Session.IntegrationService.PaymentService.GetAuthRequest();
			if (authRequest != null) {
				GUILayout.Label(authRequest.email);
			}
		}		
		Session.PrintErrors();
		if (!string.IsNullOrEmpty(LevelToLoad)) {
			// Progress runs from 0 to 1; 0.456, for example, shows 45.6%. The level is loaded on
			// the first GUI pass where it reaches 1.
			var progress=Application.GetStreamProgressForLevel(LevelToLoad);
			if (progress < 1) {
				GUILayout.Label(string.Format("Please Wait! Loading level {0} - {1}%", LevelToLoad, progress * 100));
			}else{
				Application.LoadLevel(LevelToLoad);
			}
		}
		// Shows the first level that is not yet fully streamed, for example Level 3 - 45 % for a
		// progress of 0.456, and the break stops the loop after one label.
		for (var i=0; i < Application.levelCount; i++) {
			var progress=(int)(Application.GetStreamProgressForLevel(i) * 100f);
			if (progress < 100) {
				GUILayout.Label(string.Format("Level {0} - {1} %", i, progress));
				break;
			}
		}
		OnGuiMenu();
		GUILayout.EndVertical();
	}

	void LoginMenu(){
		Menu.Begin("LoginMenu", 5, 300, 0, CancelLoginMenu);
		GUILayout.BeginHorizontal();
		GUILayout.Label(loginMessage);
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label(Localization.Localize("EnterEmail"));
		playerName=GUILayout.TextField(playerName);
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label(Localization.Localize("Password"));
		password=GUILayout.PasswordField(password, '*');
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (Button("Login")) {
			// A validation failure goes through RegisterError to LoginProcess, so the error is
			// shown there with a Back button leading to Main.
			if (!IsValidLogin(playerName)) {
				RegisterError( "Login is empty", MainMenuState.LoginProcess);
			} else if (password.Length<1) {
				RegisterError( "Password is empty", MainMenuState.LoginProcess);
			}else{
				// The state switches before the request, and both flags are reset, so Process
				// cannot read the result of an earlier attempt.
				SetState(MainMenuState.LoginProcess);
				registrationFailed=false;
				registrationSucceeded=false;	
				Session.IntegrationService.Login(playerName, password, () => registrationSucceeded=true, (s) => {
					registrationFailed=true; 
					registrationError=s; 
				});
			}
		}
		if (Button("Cancel")) {
			CancelLoginMenu();
		}
		GUILayout.EndHorizontal();		
		GUILayout.Space(30);
		GUILayout.BeginHorizontal();
		GUILayout.Label(Localization.Localize("RegisterIfHasNoLogin"));
		if (GUILayout.Button(Localization.Localize("Register"))) {
			SetState(MainMenuState.Register);
		}
		GUILayout.EndHorizontal();	
		Menu.End();
	}
	
	/// <summary>
	/// With no current auth, the session is logged out and the menu goes back to Initialization
	/// instead of Profile.
	/// </summary>
	void CancelLoginMenu() {
		if (Session.IntegrationService.CurrentAuth == null) {
			Session.IntegrationService.Logout();
			SetState(MainMenuState.Initialization);
		}else{
			SetState(MainMenuState.Profile);
		}
	}
	
	/// <summary>
	/// Drawn on each GUI pass while a login or registration is pending. Success moves to the
	/// success state at once, failure shows registrationError with Back, and pending shows a wait
	/// message with Cancel; Back and Cancel both lead to the fail state.
	/// </summary>
	void Process(string caption, MainMenuState success, MainMenuState fail) {
		Menu.Begin(caption, 6, 300, 0, () => SetState(fail));
		if (registrationSucceeded) {
			SetState(success);						
		}else if (registrationFailed) {
			GUILayout.BeginHorizontal();
			GUILayout.Label(registrationError);
			GUILayout.EndHorizontal();	
			GUILayout.BeginHorizontal();
			if (Button("Back")) {
				SetState(fail);
			}
			GUILayout.EndHorizontal();
		}else{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Please wait...");
			GUILayout.EndHorizontal();	
			GUILayout.BeginHorizontal();			
			if (Button("Cancel")) {
				SetState(fail);
			}
			GUILayout.EndHorizontal();		
		}
		Menu.End();
	}
	
	void RegisterMenu() {
		Menu.Begin("RegisterMenu", 5, 300, 0, ()=>SetState(MainMenuState.Profile));
		GUILayout.BeginHorizontal();
		GUILayout.Label(Localization.Localize("EnterEmail"));
		playerName=GUILayout.TextArea(playerName);
		GUILayout.EndHorizontal();	
		GUILayout.BeginHorizontal();
		GUILayout.Label(Localization.Localize("Password"));
		password=GUILayout.PasswordField(password, '*');
		GUILayout.EndHorizontal();	
		GUILayout.BeginHorizontal();
		GUILayout.Label(Localization.Localize("RetypePassword"));
		repeatPassword=GUILayout.PasswordField(repeatPassword, '*');
		GUILayout.EndHorizontal();	
		GUILayout.BeginHorizontal();
		if (Button("Register")) {
			// The checks run in order, mismatch, then empty password, then email, so only the
			// first failing one is reported.
			if (password != repeatPassword) {
				RegisterError( "Password do not match", MainMenuState.RegisterProcess);
			} else if (password.Length<1) {
				RegisterError("Password is too small (min 1)", MainMenuState.RegisterProcess);
			} else if (!IsValidLogin(playerName)) {
				RegisterError("Illegal email", MainMenuState.RegisterProcess);
			} else {
				SetState(MainMenuState.RegisterProcess);
				registrationFailed=false;
				registrationSucceeded=false;
				Session.IntegrationService.Register(playerName, password, () => registrationSucceeded=true, s => {
					registrationFailed=true; 
					registrationError=s; 
				});
			}
		}
		if (Button("Cancel")) {
			SetState(MainMenuState.Profile);
		}
		GUILayout.EndHorizontal();		
		GUILayout.Space(30);
		GUILayout.BeginHorizontal();
		GUILayout.Label(Localization.Localize("LoginIfHasLogin"));
		if (GUILayout.Button(Localization.Localize("Login"))) {
			SetState(MainMenuState.Login);
		}
		GUILayout.EndHorizontal();	
		Menu.End();
	}
	
	/// <summary>
	/// Needs at least 3 characters including an @: "a@b" passes, while "ab" and "abc" fail.
	/// </summary>
	bool IsValidLogin(string playerName){
		bool hasSeparator= playerName.Contains("@");
		return playerName.Length >= 3 && hasSeparator;
	}

	/// <summary>
	/// Marks the attempt as failed and enters the given process state, so Process shows the message
	/// without any request having been sent.
	/// </summary>
	void RegisterError( string s, MainMenuState newState) {
		registrationFailed = true; 
		registrationError = s; 
		Session.LogWarning(s);
		SetState(newState);
	}

	/// <summary>
	/// Index 0 of AllowedRaces is Race.None, shown as Random. The grid index is clamped to the list
	/// range before use, and selectedComputerRace must have been created by LoadPrefs first.
	/// </summary>
	public void ComputerMenu() {
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label(Localization.Localize("ComputerRace"));
		selectedComputerRace.SetValue(Mathf.Clamp(GUILayout.SelectionGrid((int)selectedComputerRace, AllowedRacesString, 2), 0, AllowedRaces.Count-1));
		computerRace=AllowedRaces[(int)selectedComputerRace];
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
	}

	void SkirmishMenu() {
		Menu.Begin("Skirmish", 11, 480, 0, ()=>SetState(MainMenuState.Main));
		multiplayer.PlayerMenu();
		ComputerMenu();
		multiplayer.ServerMenu(false, MultiplayerKind.Skirmish);
		DifficultyMenu();		
		if (GUILayout.Button(Localization.Localize("StartPlay"))){
			StartSkirmish(multiplayer.race, computerRace);
		}						
		// Also leaves through the Escape latch.
		if (GUILayout.Button(Localization.Localize("Back")) || Escape()) {
			SetState(MainMenuState.Main);
		}					
		Menu.End();
	}

	void DifficultyMenu() {
		GUILayout.BeginHorizontal();
		GUILayout.Label(Localization.Localize("Difficulty"));
		// Four columns; the index is clamped to difficultyLevels, whose order matches
		// DifficultyStrings because both are filled in the same loop.
		selectedDifficulty.SetValue(Mathf.Clamp(GUILayout.SelectionGrid((int)selectedDifficulty, DifficultyStrings, 4), 0, difficultyLevels.Count-1));
		Session.SelectedDifficultyLevel=difficultyLevels[(int)selectedDifficulty];
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// A Race.None choice, meaning Random, is replaced with a random race for either side before
	/// the skirmish scene loads.
	/// </summary>
	void StartSkirmish(Race playerRace, Race computerRace) {
		Session.serverRace = playerRace;
		Session.clientRace = computerRace;
		if (Session.serverRace == Race.None) {
			Session.serverRace = MultiplayerSetup.GetRandomRace();
		}
		if (Session.clientRace == Race.None) {
			Session.clientRace = MultiplayerSetup.GetRandomRace();
		}
		Session.GameType = GameType.Skirmish;
		Session.LoadScene(Session.CurrentLevel.Scene);
	}

	void QualityMenu() {
		Menu.Begin("Quality", 10, 250, 0, ()=>SetState(MainMenuState.Options));
		autodetectQuality=GUILayout.Toggle(autodetectQuality, Localization.Localize("AutodetectQuality"));
		selectedQualityButton = GUILayout.SelectionGrid(selectedQualityButton, LocalizedQualityNames, 1);
		GUILayout.Label(string.Empty);
		if (Button("AcceptQuality")) {
			SaveQuality();
			SetState(MainMenuState.Options);
		}
		if (Button("Cancel") || Escape()) {
			SetState(MainMenuState.Options);
		}
		Menu.End();
	}

	void SaveQuality() {
		QualityDetection.SetAutotuneQuality(autodetectQuality);
		// Maps the selected button back to its quality value through qualityLevels.
		QualityDetection.SetQuality((int)qualityLevels[selectedQualityButton], false, true);
	}

	/// <summary>
	/// Picks the button for the stored quality. If that quality is not in the allowed list, the
	/// detected quality is tried, and if that is missing too, the first button is used. With
	/// allowed values 2, 3 and 5, for example, a stored 5 selects button 2, while a stored 4 falls
	/// back to detection.
	/// </summary>
	void LoadQuality() {
		autodetectQuality=QualityDetection.IsAutotuneQuality();
		int loadedLevelId = QualityDetection.LoadQualityLevel();
		int fixedId;
		if (qualityLevelsInversed.TryGetValue(loadedLevelId, out fixedId)) {
			selectedQualityButton = fixedId;
		}else{
			if (!qualityLevelsInversed.TryGetValue((int)QualityDetection.DetectQuality(), out selectedQualityButton)) {
				selectedQualityButton = 0;
			}
		}
	}

	/// <summary>
	/// Returns and clears the latch, so one back press is consumed only once.
	/// </summary>
	bool Escape() {
		bool res = escape;
		escape = false;
		return res;
	}

	void Update() {
		escape=escape || Utils.Back();
		// Enables developer mode and rebuilds the current state, so developer-only buttons appear
		// at once.
		if ((Utils.GetKeyDown(KeyCode.F2, true, true, true))) {
			GlobalSetup.EnableDeveloper();
			SetState(state);
		}
		// Back goes to Main from any state except Main and Initialization; the latch is cleared
		// here.
		if (escape) {
			escape = false;
			if (state != MainMenuState.Main && state!=MainMenuState.Initialization) {
				SetState(MainMenuState.Main);
			}
		}
		GuiBase.GuiPrefabs.ManualUpdate();
	}

	/// <summary>
	/// Re-entry point after multiplayer. It re-enables Update and OnGUI and shows the main buttons.
	/// </summary>
	public void Enable() {
		Debug.Log("MainMenu.Enable " + this);
		enabled = true;
		SetState(MainMenuState.Main);
		Session.CurrentLevel = null;
	}

	void TranslateStrings() {
		List<string> TempDifficultyList = new List<string>();
		difficultyLevels = new List<DifficultyLevel>();
		// Skips DifficultyLevel.None, so the grid holds only selectable levels.
		foreach (DifficultyLevel level in Enum.GetValues(typeof(DifficultyLevel))) {
			if (level != DifficultyLevel.None) {
				TempDifficultyList.Add(Localization.Localize(level.ToString()));
				difficultyLevels.Add(level);
			}
		}
		DifficultyStrings = TempDifficultyList.ToArray();

		// Race.None is kept at index 0 as the Random option and is followed by the allowed races.
		AllowedRaces = new List<Race>(){Race.None};
		AllowedRaces.AddRange(GlobalSetup.AllowedRaces);
		List<string> AllowedRacesStringList = new List<string>();
		foreach (var race in AllowedRaces) {
			AllowedRacesStringList.Add(RaceString(race));
		}
		AllowedRacesString = AllowedRacesStringList.ToArray();

		LocalizedScenes=new Dictionary<MultiplayerKind, string[]>();
		foreach (var sceneSet in MultiplayerSetup.ScenesSets) {
			List<string> localizedStrings=new List<string>();
			foreach (var sceneName in sceneSet.Value) {
				localizedStrings.Add(Localization.Localize(sceneName));
			}
			string[] localizedArray=localizedStrings.ToArray();
			LocalizedScenes.Add(sceneSet.Key, localizedArray);
		}
		
		List<string> tempQualityNamesList = new List<string>();
		qualityLevels=new List<Quality>();
		qualityLevelsInversed=new Dictionary<int, int>();
		// Builds the forward list and the inverse map together: each quality's button index is its
		// position in the list at the moment it is added.
		foreach (var item in QualityDetection.GetAllowedQualityLevels()) {
			qualityLevelsInversed[(int)item]=qualityLevels.Count;
			qualityLevels.Add(item);
			tempQualityNamesList.Add(QualityDetection.Localize(item));
		}
		LocalizedQualityNames = tempQualityNamesList.ToArray();
	}

	internal static string RaceString(Race race) {
		if(race==Race.None){
			return  Localization.Localize("Random");
		}
		return Localization.Localize(race.ToString());
	}

	// start IntegrationCallback

	public void OnLoginFailed(string message){
		// The localized message is shown in a message box and kept as the label above the login
		// form.
		Session.ShowMessageBox(Localization.Localize(message));
		loginMessage=Localization.Localize(message);
		SetState(MainMenuState.Login);
	}
	
	/// <summary>
	/// Only the first failure before the main menu has been shown loads preferences and forces
	/// Main; later failures are just logged.
	/// </summary>
	public void OnConnectionFailed(string errorMesssage){
		Debug.LogWarning(errorMesssage);	
		if (!mainMenuShowed) {
			LoadPrefs();
			SetState(MainMenuState.Main);
		}	
		if (Application.isEditor) {
			Session.IntegrationService.PaymentService.SyncFriends(Localization.Localize("TestVKFriends"));
		}
	}
	
	/// <summary>
	/// Once the main menu has been shown, this callback does nothing.
	/// </summary>
	public void OnAuthorizationSuccessSaveReady() {
		if (!mainMenuShowed) {
			LoadPrefs();
			SetState(MainMenuState.Main);
			ShowFriendsPanel();
			Session.IntegrationService.ShowGiftsAndBonusesPopup(null);
			// In editor builds, test friends are synced from a localized string.
			Session.LoadSave();
			if (Application.isEditor) {
				Session.IntegrationService.PaymentService.SyncFriends(Localization.Localize("TestVKFriends"));
			}
		}
	}
	
	bool mainMenuShowed;

	/// <summary>
	/// Creates the friend list once and links it to this menu and to the Multiplayer component;
	/// later calls return without doing anything.
	/// </summary>
	void ShowFriendsPanel() {
		if (friendList == null) {
			friendList = NGUITools.AddChild(GuiBase.PanelBottom, friendListPrefab.gameObject).GetComponent<FriendList>();
			friendList.SetMainMenu(this);
			friendList.SetMultiplayer(multiplayer);
			friendList.SetPreChat();
		}
	}
	
	public void OnRubiesChanged() {
		GuiBase.UpdateResourceListeners();
	}
	
	/// <summary>
	/// Called by the integration service to let the user choose a save backup.
	/// </summary>
	public void OnLoadFromBackup() {
		SetState(MainMenuState.SaveBackupList);
	}

	/// <summary>
	/// May create the friend list if it does not exist yet; it then enables friends and maximizes
	/// the list.
	/// </summary>
	public void OnFriendsReceived() {
		ShowFriendsPanel();
		friendList.EnableFriends();
		friendList.Maximize();
	}
	
	public void OnPaymentSystemInit() {
		if (friendList!=null) {
			friendList.UpdateFriendSupported();
		}
	}	
	// end IntegrationCallback

	void LoadPrefs() {
		// The skirmish selections are read from and written back to preferences under these keys,
		// with Normal difficulty and Random race as defaults.
		selectedDifficulty=new PrefsInt("SelectedDifficulty", (int)DifficultyLevel.Normal);
		selectedComputerRace=new PrefsInt("SelectedComputerRace", (int)Race.None);
		multiplayer.LoadPrefs();
	}
}
