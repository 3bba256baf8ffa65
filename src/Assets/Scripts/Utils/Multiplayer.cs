/*
 * Runs the multiplayer menu as a state machine. OnGUI draws whichever screen `state` selects, and
 * buttons move between screens through OpenMenu. Manual games go through the master server or a
 * typed address. Quick play hands matchmaking to Session.IntegrationService, which calls back into
 * the overrides to make this peer a server or a client. Once connected, the peers trade protocol
 * version, name, race and scene over RPCs, and then both load the level. Results pass to the level
 * through Session fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using Object = UnityEngine.Object;

[RequireComponent(typeof(NetworkView))]
public class Multiplayer : MultiplayerCallback
{

	internal enum State
	{
		MultiplayerMenu,
		Listen,
		ConnectToIP,
		CreateGame,
		GameList,
		Connecting,
		QuickPlay,
		QuickPlayConnecting,
	}

	/// <summary>
	/// Initial text of the IP field on the connect-by-address screen.
	/// </summary>
	private static readonly string defaultServerIp = string.Empty;
	private string serverIp = defaultServerIp;
	private int serverPort = 7100;

	public GUISkin DefaultSkin;
	public AudioClip clickSound;

	private PrefsString serverName;
	private PrefsString playerName;
	private PrefsInt selectedRace;
	private PrefsInt selectedMap;
	private PrefsInt selectedType;
	/// <summary>
	/// Static so it outlives this component; set whenever player info arrives and used to join
	/// chat.
	/// </summary>
	internal static string nickname;  //used to talk
	/// <summary>
	/// The master-server game type for manual games. It includes the protocol version, so builds
	/// with different versions register and list under different names and never see each other's
	/// hosts.
	/// </summary>
	private static string GameVersion
	{
		get
		{
			return string.Format("Steam Defense v{0}", GlobalSetup.NetworkProtocolVersion);
		}
	}

	/// <summary>
	/// Holds at most five recent messages, drawn at the top of every screen by OnGUI.
	/// </summary>
	private List<string> error_message = new List<string>();

	MainMenu mainMenu;

	internal string gameId;
	internal PlayerInfoResponse playerInfo;

	/// <summary>
	/// Chooses which screen OnGUI draws; change it only through OpenMenu so the GameList refresh
	/// runs.
	/// </summary>
	private State state = State.MultiplayerMenu;

	string connecting_to;

	/// <summary>
	/// Set in Update and cleared by Escape(), so a back press seen in one frame triggers exactly
	/// one screen action.
	/// </summary>
	private bool escape;

	bool Button(string text)
	{
		if (GUILayout.Button(Localization.Localize(text)))
		{
			Utils.PlaySound(clickSound);
			return true;
		}
		return false;
	}


	void Awake()
	{
		mainMenu = GetComponent<MainMenu>();

		Application.runInBackground = true;
		MasterServer.ipAddress = GlobalSetup.MasterServerAddress;
		MasterServer.port = 23466;

		Network.natFacilitatorIP = GlobalSetup.MasterServerAddress;
		Network.natFacilitatorPort = 50005;
		// Prefs load here only when the integration service can already identify the player;
		// Enable loads them again in any case.
		if (Session.IntegrationService.Ready || !String.IsNullOrEmpty(Session.IntegrationService.GetClientUid()))
		{
			LoadPrefs();
		}

	}

	internal void LoadPrefs()
	{
		// The default server name is the first six characters of the device id.
		serverName = new PrefsString("ServerName", GlobalSetup.DeviceID.Substring(0, 6));
		playerName = new PrefsString("PlayerName", "");
		selectedRace = new PrefsInt("SelectedRace", 0);
		selectedMap = new PrefsInt("SelectedMap", 0);
		selectedType = new PrefsInt("SelectedMultiplayerType", 0);

		Session.IntegrationService.SetPlayerInfo(playerName);
	}

	/// <summary>
	/// The entry point when the menu is shown. It reloads prefs, raises the network asset pack's
	/// download priority, starts a fresh LevelConfig that the menus fill in, and syncs player info.
	/// </summary>
	public void Enable()
	{
		LoadPrefs();
		AssetBundleLoader.SetHighPriority(Pack.Network);
		Session.CurrentLevel = new LevelConfig();
		enabled = true;
		SetPlayerInfo();
	}

	internal void SetPlayerInfo()
	{
		// With no cached info it asks the service asynchronously; otherwise the cached nick
		// overwrites the stored player name and chat is joined at once.
		if (null == playerInfo)
		{
			RequestPlayerInfo();
		}
		else
		{
			Session.IntegrationService.SetPlayerInfo(playerInfo);
			playerName = new PrefsString("PlayerName", playerInfo.nick);
			nickname = playerName.ToString();
			Debug.Log("Joining chat with existing login!");
			friendList.JoinChat(nickname);
		}
	}

	public void RequestPlayerInfo()
	{
		Debug.Log("Sync my info: RequestPlayerInfo");
		// The callback caches the response so later SetPlayerInfo calls take the synchronous
		// branch.
		Session.IntegrationService.RequestPlayerInfo(
								response =>
								{
									Session.IntegrationService.SetPlayerInfo(response);
									playerInfo = response;
									playerName = new PrefsString("PlayerName", playerInfo.nick);
									nickname = playerName.ToString();
									friendList.JoinChat(nickname);
								});
	}

	/// <summary>
	/// Read-and-clear: OnGUI can run several times per frame, and clearing keeps one press from
	/// acting on every pass.
	/// </summary>
	bool Escape()
	{
		var result = escape;
		escape = false;
		return result;
	}

	void Update()
	{
		// Latches the back input until a menu consumes it through Escape().
		escape = escape || Utils.Back();
	}

	void Fail(string error)
	{
		// Trims the oldest entries before adding. With five stored, one is removed and the new one
		// appended, so the list never exceeds five.
		while (error_message.Count > 4)
		{
			error_message.RemoveAt(0);
		}
		error_message.Add(error);
		Debug.LogError(error);
	}

	void Log(string error)
	{
		// Empty messages are ignored; Fail has no such check.
		if (error.Length == 0)
		{
			return;
		}
		while (error_message.Count > 4)
		{
			error_message.RemoveAt(0);
		}
		error_message.Add(error);
		Debug.Log(error);
	}

	/// <summary>
	/// Entering GameList clears the cached host list and asks the master server for hosts of type
	/// GameVersion. ShowGameList then polls the result on every GUI pass.
	/// </summary>
	internal void OpenMenu(State new_state)
	{
		state = new_state;
		if (state == State.GameList)
		{
			MasterServer.ClearHostList();
			MasterServer.RequestHostList(GameVersion);
		}
	}

	internal Action onClose;

	internal FriendList friendList;

	/// <summary>
	/// Returns to the main multiplayer screen. The window itself closes only when a close callback
	/// is registered.
	/// </summary>
	void CloseMenu()
	{
		state = State.MultiplayerMenu;

		if (onClose != null)
		{
			CloseWindow();
		}
	}

	/// <summary>
	/// The race picked in PlayerMenu; Race.None means a random race is drawn in StartServer or
	/// PrepareClient.
	/// </summary>
	internal Race race = Race.None;

	void OnGUI()
	{
		// Nothing here is drawn while an in-game popup is open.
		if (IngamePopup.PopupsShown())
		{
			return;
		}
		GUI.skin = DefaultSkin;
		GuiBase.SetGuiMatrix();
		foreach (var error in error_message)
		{
			GUILayout.Label(error);
		}
		switch (state)
		{
			case State.MultiplayerMenu:
				// The common menu appears only after the network asset pack is loaded; until then
				// a download progress screen shows.
				if (AssetBundleLoader.IsPackLoaded(Pack.Network))
				{
					CommonMenu();	
				}
				else
				{
					DownloadingMenu();
				}
				break;
			case State.Listen:
				ListenMenu();
				break;
			case State.ConnectToIP:
				ConnectToIp();
				break;
			case State.Connecting:
				ConnectingMenu();
				break;

			case State.QuickPlay:
				QuickPlayMenu();
				break;
			case State.QuickPlayConnecting:
				QuickPlayConnecting();
				break;

			case State.CreateGame:
				CreateGameMenu();
				break;
			case State.GameList:
				ShowGameList();
				break;
		}
	}

	void ShowGameList()
	{
		var data = MasterServer.PollHostList();
		// Menu height grows with the host count, one row per host plus three.
		Menu.Begin("GameList", data.Length + 3, 600, 0, () => OpenMenu(State.MultiplayerMenu));

		PlayerMenu();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginVertical();

		foreach (var entry in data)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label(entry.gameName);
			GUILayout.Space(5);
			// Lists every address of the host with its port. For addresses A and B on port 7100
			// the label reads "[A:7100 B:7100 ]".
			string joinedIps = "[";
			foreach (var disIp in entry.ip)
			{
				joinedIps += disIp + ":" + entry.port + " ";
			}
			joinedIps += "]";
			GUILayout.Label(joinedIps);
			GUILayout.Space(5);
			GUILayout.Label(entry.comment);
			GUILayout.Space(5);
			GUILayout.FlexibleSpace();
			if (GUILayout.Button(Localization.Localize("ConnectToGame")))
			{
				connecting_to = entry.gameName + " (" + string.Join(",", entry.ip) + ":" + entry.port + ")";
				// PrepareClient switches to the Connecting screen before the connect call. A
				// failure returned right away is only reported, and the screen stays on
				// Connecting.
				PrepareClient();
				var result = Network.Connect(entry);
				if (result != NetworkConnectionError.NoError)
				{
					Fail(result.ToString());
				}
			}
			GUILayout.EndHorizontal();

		}
		GUILayout.EndVertical();
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button(Localization.Localize("Back")) ||
			Utils.Back())
		{
			OpenMenu(State.MultiplayerMenu);
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		Menu.End();
	}


	void CreateGameMenu()
	{
		Menu.Begin("NewGame", 9, 450, 0, () => OpenMenu(State.MultiplayerMenu));

		PlayerMenu();
		MultiplayerKindMenu();
		ServerMenu(true, Session.MultiplayerKind);
		if (Button("CreateGame"))
		{
			StartServer();

			// The host comment holds scene, multiplayer kind and race separated by spaces;
			// ShowGameList shows it as entry.comment.
			var reg = string.Format("{0} {1} {2}", Session.CurrentLevel.Scene, Session.MultiplayerKind, race);

			// Registration uses GameVersion as the type, which is the type OpenMenu asks for when
			// listing games.
			MasterServer.RegisterHost(GameVersion, serverName, reg);
			OpenMenu(State.Listen);
		}
		if (Button("Cancel") || Escape())
		{
			OpenMenu(State.MultiplayerMenu);
		}
		Menu.End();
	}

	private void MultiplayerKindMenu()
	{
		// With a single allowed type no picker is drawn and that type is chosen silently.
		if (GlobalSetup.MultiplayerTypes.Length == 1)
		{
			var type = MultiplayerKind.None;
			foreach (var value in GlobalSetup.MultiplayerTypes)
			{
				type = value;
				break;
			}
			Session.MultiplayerKind = type;
		}
		else
		{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("Type");
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			// The grid result is clamped into the type array's range. With three types, an index
			// of 7 becomes 2. The saved pref then always indexes GlobalSetup.MultiplayerTypes
			// safely on the next line.
			selectedType.SetValue(Mathf.Clamp(GUILayout.SelectionGrid(selectedType, MultiplayerSetup.MultiplayerTypeStrings, 2), 0, GlobalSetup.MultiplayerTypes.Length - 1));
			Session.MultiplayerKind = GlobalSetup.MultiplayerTypes[selectedType];
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
	}

	internal void SetRace(Race race1)
	{
		race = race1;
		selectedRace.SetValue((int)race);
		Debug.Log("Setting race:" + race1 + " " + selectedRace);
	}

	/// <summary>
	/// Shared by the create, list, quick play and connect screens. It edits and stores the player
	/// name, pushes it to the integration service on every GUI pass, and lets the player pick a
	/// race.
	/// </summary>
	public void PlayerMenu()
	{
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label(Localization.Localize("YourName"));
		var name = GUILayout.TextArea(playerName);
		if (playerName != null)
		{
			playerName.SetValue(name);
		}
		Session.IntegrationService.SetPlayerInfo(playerName);
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label(Localization.Localize("YourRace"));
		// Index 0 is always Race.None, followed by the allowed races. With two allowed races the
		// grid has three cells, indices 0 to 2.
		var raceList = new List<Race> { Race.None };
		raceList.AddRange(GlobalSetup.AllowedRaces);
		var raceStrings = new List<string>();
		foreach (var raceItem in raceList)
		{
			raceStrings.Add(MainMenu.RaceString(raceItem));
		}
		var array = raceStrings.ToArray();
		selectedRace.SetValue(Mathf.Clamp(GUILayout.SelectionGrid(selectedRace, array, 2), 0, raceList.Count - 1));
		race = raceList[selectedRace];
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Picks the scene for the given multiplayer kind and writes it straight into
	/// Session.CurrentLevel.Scene. The map set decides which scenes are offered.
	/// </summary>
	public void ServerMenu(bool showServerName, MultiplayerKind mapSet)
	{
		if (showServerName)
		{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label(Localization.Localize("ServerName"));
			serverName.SetValue(GUILayout.TextArea(serverName));
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
		var mapNames = MultiplayerSetup.ScenesSets[mapSet];
		// A set with one scene skips the picker and takes that scene.
		if (mapNames.Length == 1)
		{
			string map = null;
			foreach (var m in MultiplayerSetup.ScenesSets[mapSet])
			{
				map = m;
				break;
			}
			Session.CurrentLevel.Scene = map;
		}
		else
		{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label(Localization.Localize("Map"));
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			// The grid shows localized names, but the clamped index selects from the raw
			// ScenesSets array, so both arrays must list scenes in the same order.
			selectedMap.SetValue(Mathf.Clamp(GUILayout.SelectionGrid(selectedMap, mainMenu.LocalizedScenes[mapSet], 2), 0, MultiplayerSetup.ScenesSets[mapSet].Length - 1));
			Session.CurrentLevel.Scene = MultiplayerSetup.ScenesSets[mapSet][selectedMap];
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
	}

	void CommonMenu()
	{
		// Showing the common menu resets quick play state: lobby mode is off and the game id is
		// cleared. A StopServer timer still pending then sees a different gameId and does nothing.
		Session.UseLobby = false;
		gameId = null;

		Menu.Begin("MultiplayerMenu", 5, 250, 0, CloseWindow);
		if (playerInfo != null)
		{
			GUILayout.Label(string.Format(Localization.Localize("PlayerRating"), playerInfo.rating));
		}

		// Quick play needs an authorized service. When lives are short, the popup callback checks
		// lives again before continuing.
		if (Session.IntegrationService.IsAuthorized() && Button("QuickPlay"))
		{
			if (Session.IntegrationService.IsLivesOk())
			{
				OpenMenu(State.QuickPlay);
			}
			else
			{
				GuiBase.ShowLifeAndVipPopup(() =>
				{
					if (Session.IntegrationService.IsLivesOk())
					{
						OpenMenu(State.QuickPlay);
					}
				});
			}
		}
		// Creating, listing and direct connecting are offered only when the partner config allows
		// full multiplayer.
		if (PartnerSetup.CurrentPartnerConfig.FullMultiplayer)
		{
			if (Button("CreateGame"))
			{
				OpenMenu(State.CreateGame);
			}
			if (Button("GameList"))
			{
				OpenMenu(State.GameList);
			}
			if (Button("ConnectToIP"))
			{
				OpenMenu(State.ConnectToIP);
			}
		}
		if (mainMenu != null)
		{
			if (Button("MainMenu") || Escape())
			{
				CloseWindow();
			}
		}
		else
		{
			if (Button("Close") || Escape())
			{
				CloseWindow();
			}
		}
		Menu.End();
	}

	void DownloadingMenu()
	{
		Menu.Begin("DownloadingMultiplayerMenu", 5, 250, 0, CloseWindow);
		GUILayout.Label(Localization.Localize("DownloadingMultiplayerDescr"));

		GUILayout.Label(string.Format(Localization.Localize("DownloadedMb"), 
			Utils.ToMb(AssetBundleLoader.GetPackProgressBytes(Pack.Network)),
			Utils.ToMb(AssetBundleLoader.GetPackTotalSizeBytes(Pack.Network))));

		if (Button("MainMenu") || Escape())
		{
			CloseWindow();
		}
		Menu.End();
	}

	/// <summary>
	/// Returns false without side effects when lives are short. Otherwise it resets the one-time
	/// role swap, picks a random scene, turns on lobby mode and asks the service for a ranked game
	/// with this component as the callback target.
	/// </summary>
	internal bool QuickPlayStart()
	{
		if (!Session.IntegrationService.IsLivesOk())
		{
			return false;
		}
		SwapCount = 0;
		Session.CurrentLevel.Scene = MultiplayerSetup.RandomScenes[UnityEngine.Random.Range(0, MultiplayerSetup.RandomScenes.Length)];
		Session.UseLobby = true;
		Session.IntegrationService.PlayMultiplayerGame(MultiplayerGameType.Ranked, this);
		OpenMenu(State.QuickPlayConnecting);
		Debug.Log("Connecting...");
		return true;
	}

	void ListenMenu()
	{
		// If the server stops, for example after CancelListenMenu or a StopServer timeout, the
		// next GUI pass leaves this screen.
		if (Network.peerType == NetworkPeerType.Server)
		{
			Menu.Begin("ServerCreated", 3, 250, 0, CancelListenMenu);
			var ipStr = Network.player.ipAddress;
			var port = Network.player.port.ToString();
			GUILayout.Label(string.Format(Localization.Localize("ServerAddress"), ipStr, port));
			GUILayout.Label(Localization.Localize("WaitingForPlayers"));
			if (Button("Cancel") || Escape())
			{
				CancelListenMenu();
			}
			Menu.End();
		}
		else
		{
			CloseMenu();
		}
	}

	private void CancelListenMenu()
	{
		StatisticCollector.NetworkEvent("CancelListenMenu", string.Empty);
		OpenMenu(State.MultiplayerMenu);
		// The state changes before the disconnect, so ListenMenu never draws for a peer that is no
		// longer a server.
		Network.Disconnect();
	}

	/// <summary>
	/// Both branches disable this component and call onClose. Only with a MainMenu attached is that
	/// menu re-enabled as well.
	/// </summary>
	void CloseWindow()
	{
		if (mainMenu != null)
		{
			mainMenu.Enable();
			enabled = false;
			if (onClose != null)
			{
				onClose();
			}
		}
		else
		{
			enabled = false;
			if (onClose != null)
			{
				onClose();
			}
		}
	}

	void QuickPlayMenu()
	{
		Menu.Begin("QuickPlay", 5, 350, 0, CloseWindow);

		PlayerMenu();

		if (Button("Play"))
		{
			if (Session.IntegrationService.IsLivesOk())
			{
				QuickPlayStart();
			}
			else
			{
				GuiBase.ShowLifeAndVipPopup(() =>
				{
					if (Session.IntegrationService.IsLivesOk())
					{
						QuickPlayStart();
					}
				});
			}
		}
		if (Button("Cancel") || Escape())
		{
			CloseMenu();
		}
		Menu.End();
	}

	void QuickPlayConnecting()
	{
		Menu.Begin("QuickPlay", 4, 250, 0, CancelQuickPlayConnecting);

		GUILayout.Label(string.Format(Localization.Localize("PlayersInQueue"), Session.IntegrationService.QueueSize));
		if (Button("Cancel") || Escape())
		{
			CancelQuickPlayConnecting();
		}
		Menu.End();
	}

	private void CancelQuickPlayConnecting()
	{
		StatisticCollector.NetworkEvent("QuickPlayConnectingCancel", string.Empty);
		CancelAutoPlay();
	}

	void OnApplicationQuit()
	{
		Session.IntegrationService.CancelGame();
	}

	void CancelAutoPlay()
	{
		// Stopping by name works only because JoinGame is started with the string overload of
		// StartCoroutine.
		StopCoroutine("JoinGame");
		Session.IntegrationService.CancelGame();
		CloseMenu();
	}

	/// <summary>
	/// A None race becomes a random one before it is published in Session. The server accepts a
	/// single connection and uses NAT only when the machine has no public address.
	/// </summary>
	void StartServer()
	{
		Session.serverRace = race;
		if (Session.serverRace == Race.None)
		{
			Session.serverRace = MultiplayerSetup.GetRandomRace();
		}
		Session.serverPlayerName = playerName;
		Network.InitializeServer(1, serverPort, !Network.HavePublicAddress());
	}

	void ConnectingMenu()
	{
		Menu.Begin("Connecting", 3, 300, 0, CancelConnectingMenu);
		GUILayout.Label(string.Format(Localization.Localize("ServerAddress2"), connecting_to));
		GUILayout.Label(Localization.Localize("ConnectingWait"));
		if (Button("Cancel") || Escape())
		{
			CancelConnectingMenu();
		}
		Menu.End();
	}

	private void CancelConnectingMenu()
	{
		StatisticCollector.NetworkEvent("ConnectingMenuCancel", string.Empty);
		Network.Disconnect();
		CancelAutoPlay();
	}

	void ConnectToIp()
	{
		Menu.Begin("ConnectToIP", 6, 300, 0, CloseMenu);
		PlayerMenu();
		GUILayout.BeginHorizontal();
		GUILayout.Label(Localization.Localize("ServerIP"));
		serverIp = GUILayout.TextField(serverIp);
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label(Localization.Localize( "ServerPort"));
		int port;
		if (int.TryParse(GUILayout.TextField(serverPort.ToString()), out port))
		{
			serverPort = port;
		}
		GUILayout.EndHorizontal();
		if (Button("Connect"))
		{
			PrepareClient();
			connecting_to = serverIp + ":" + serverPort;
			var result = Network.Connect(serverIp, serverPort);
			if (result != NetworkConnectionError.NoError)
			{
				Fail("ConnectToIp error " + result.ToString());
			}
		}
		if (Button("Cancel") || Escape())
		{
			CloseMenu();
		}
		Menu.End();
	}

	/// <summary>
	/// Fills the client side of Session (race, randomized when None, and name) before any connect
	/// attempt, then shows the Connecting screen.
	/// </summary>
	void PrepareClient()
	{
		Session.clientRace = race;
		Session.clientPlayerName = playerName;
		if (Session.clientRace == Race.None)
		{
			Session.clientRace = MultiplayerSetup.GetRandomRace();
		}
		OpenMenu(State.Connecting);
	}

	/// <summary>
	/// The client side of the handshake. It stops the quick play retry loop and calls
	/// ConnectClientRPC directly, which sends this client's info to the server.
	/// </summary>
	void OnConnectedToServer() 
	{
		StopCoroutine("JoinGame");
		Log("OnConnectedToServer");
		StatisticCollector.NetworkEvent("OnConnectedToServer", string.Empty);
		ConnectClientRPC();
	}

	[RPC]
	private void ConnectClientRPC()
	{
		Log("ConnectClientRPC");
		StatisticCollector.NetworkEvent("ConnectClientRPC", string.Empty);
		// Sends protocol version, name and race to the server. The server replies to
		// Session.clientNetworkPlayer, which OnPlayerConnected must have set first.
		GetComponent<NetworkView>().RPC("ReceiveClientInfoRPC", RPCMode.Server, GlobalSetup.NetworkProtocolVersion, playerName.ToString(), (int)Session.clientRace);
		Session.IntegrationService.ConnectedToServer();
	}

	[RPC]
	private void ReceiveClientInfoRPC(int clientProtocolVersion, string clientName, int clientRace)
	{
		string log = "ReceiveClientInfoRPC " + clientProtocolVersion + " " + clientName + " " + clientRace;
		Debug.Log(log);
		StatisticCollector.NetworkEvent("ReceiveClientInfoRPC", clientProtocolVersion + " " + clientName + " " + clientRace);
		// On a version mismatch the client is told the server's version and dropped, and the
		// server returns to the main multiplayer screen.
		if (clientProtocolVersion != GlobalSetup.NetworkProtocolVersion)
		{
			GetComponent<NetworkView>().RPC("WrongProtocolRPC", Session.clientNetworkPlayer, GlobalSetup.NetworkProtocolVersion);
			Network.CloseConnection(Session.clientNetworkPlayer, true);
			Log("Wrong protocol " + GlobalSetup.NetworkProtocolVersion + " vs " + clientProtocolVersion);
			OpenMenu(State.MultiplayerMenu);
			return;
		}
		Session.clientRace = (Race)clientRace;
		Session.clientPlayerName = clientName;
		Debug.Log("Current level:");
		Debug.Log(Session.CurrentLevel);
		Debug.Log("playerName:");
		Debug.Log(playerName);
		// Sends scene, this server's player, name and race to the client, then starts locally. The
		// client starts when ReceiveLevelRPC arrives.
		GetComponent<NetworkView>().RPC("ReceiveLevelRPC", Session.clientNetworkPlayer, Session.CurrentLevel.Scene, Network.player, playerName.ToString(), (int)Session.serverRace);
		StartGame();
	}

	[RPC]
	private void WrongProtocolRPC(int serverProtocol)
	{
		StatisticCollector.NetworkEvent("WrongProtocolRPC", serverProtocol + " vs " + GlobalSetup.NetworkProtocolVersion);
		Log(string.Format("Disconnected from server: server use protocol version {0}, but you - {1}", serverProtocol, GlobalSetup.NetworkProtocolVersion));
		OpenMenu(State.MultiplayerMenu);
	}

	void OnPlayerDisconnected(NetworkPlayer player) 
	{
		StatisticCollector.NetworkEvent("OnPlayerDisconnected", string.Empty);
		Log("Player disconnected");
		// Removes the departed player's network objects and buffered RPCs, so none replay to a
		// later connection.
		Network.DestroyPlayerObjects(player);

		Network.RemoveRPCs(player);
		OpenMenu(State.MultiplayerMenu);
	}

	void OnFailedToConnect(NetworkConnectionError error)
	{
		StatisticCollector.NetworkEvent("OnFailedToConnect", error.ToString());
		Fail("OnFailedToConnect " + error);
		// In lobby mode the screen is left alone so JoinGame can keep retrying.
		if (!Session.UseLobby)
		{
			OpenMenu(State.MultiplayerMenu);
		}
	}

	/// <summary>
	/// The number of role swaps done in the current quick play. QuickPlayStart resets it, and
	/// SwapClientAndServer allows one.
	/// </summary>
	int SwapCount;

	/// <summary>
	/// The fallback when a quick play connection times out. Once per quick play, and only in lobby
	/// mode, the peer takes the opposite role: a non-host becomes server and the host becomes
	/// client, with the same game id. Returns false when no swap happened, and callers then show a
	/// menu themselves.
	/// </summary>
	bool SwapClientAndServer()
	{
		if (SwapCount > 0 || !Session.UseLobby)
		{
			return false;
		}
		SwapCount++;
		//swap client and server
		if (!Session.QuickPlayLobbyStatus.isHost)
		{
			OnRegisterGameServerMode(Session.QuickPlayLobbyStatus.gameId);
		}
		else
		{
			OnRegisterConnectedClientMode(Session.QuickPlayLobbyStatus.gameId);
		}
		return true;
	}
	
	void OnPlayerConnected(NetworkPlayer player) 
	{
		Log("Player connected from " + player.ipAddress + ":" + player.port);
		// The server takes one connection, so the host is removed from the master server list once
		// a player joins.
		MasterServer.UnregisterHost();
		Session.clientNetworkPlayer = player;
		Session.IntegrationService.PlayerConnected();
		StatisticCollector.NetworkEvent("OnPlayerConnected", player.ipAddress);
	}

	[RPC]
	private void ReceiveLevelRPC(string scene, NetworkPlayer server, string serverPlayerName, int serverRace)
	{
		StatisticCollector.NetworkEvent("ReceiveLevelRPC", server.ipAddress);
		
		Log("ReceiveLevelRPC");
		Session.serverNetworkPlayer = server;
		Session.CurrentLevel.Scene = scene;
		Session.CurrentLevel.Name = scene;
		Session.serverRace = (Race)serverRace;
		Session.serverPlayerName = serverPlayerName;
		StartGame();
	}

	/// <summary>
	/// Both peers end here after the handshake; the network game type must be set before players
	/// are created and the scene loads.
	/// </summary>
	private void StartGame()
	{
		Session.GameType = GameType.Network;
		The.CreatePlayers();
		Session.LoadScene(Session.CurrentLevel.Scene, false);
	}

	void OnFailedToConnectToMasterServer(NetworkConnectionError info)
	{
		StatisticCollector.NetworkEvent("OnFailedToConnectToMasterServer", info.ToString());
		Log("Could not connect to master server: " + info);
		StopCoroutine("JoinGame");
		OpenMenu(State.QuickPlay);
	}

	void OnMasterServerEvent(MasterServerEvent msEvent)
	{
		StatisticCollector.NetworkEvent("OnMasterServerEvent", msEvent.ToString());
		if (msEvent != MasterServerEvent.HostListReceived &&
			msEvent != MasterServerEvent.RegistrationSucceeded)
		{
			Log("Server registered");
		}
	}

	void OnServerInitialized()
	{
		var gameName = GetGameName(gameId);
		StatisticCollector.NetworkEvent("ServerCreated", gameName);
		Log(Localization.Localize("ServerCreated"));
	}

	#region IIntegrationService

	/// <summary>
	/// Quick play server role. It records the game id, starts a server, registers it under a
	/// per-game type name, and starts a ten-second timer that gives up if no game begins.
	/// </summary>
	public override void OnRegisterGameServerMode(string gameId)
	{
		this.gameId = gameId;
		OpenMenu(State.Listen);
		Debug.Log("Registering host with gameId:" + gameId);
		StartServer();
		
		var gameName = GetGameName(gameId);
		MasterServer.RegisterHost(gameName, gameId);
		StatisticCollector.NetworkEvent("register_server", gameName);
		StartCoroutine(StopServer(gameId, 10));
	}

	private IEnumerator StopServer(string gameId, int delay)
	{
		yield return new WaitForSeconds(delay);
		// Acts only if gameId still matches. A game that ended (OnMultiplayerEnded sets it to
		// null) or a newer registration leaves the server alone.
		if (this.gameId == gameId)
		{
			Network.Disconnect();
			if (!SwapClientAndServer())
			{
				OpenMenu(State.QuickPlay);
			}
		}
	}

	/// <summary>
	/// Quick play client role. It requests the host list for this game's type name, then polls and
	/// connects in JoinGame.
	/// </summary>
	public override void OnRegisterConnectedClientMode(string gameId)
	{
		this.gameId = gameId;
		MasterServer.ClearHostList();
		MasterServer.RequestHostList(GetGameName(gameId));
		PrepareClient();
		Debug.Log("Joining game on " + gameId);
		StartCoroutine("JoinGame");
	}

	private static string GetGameName(string gameId)
	{
		// Quick play type names add the game id to GameVersion, so a client's request returns only
		// the host of its own match.
		return GameVersion + "/" + gameId;
	}

	/// <summary>
	/// Up to three polling rounds. Each round polls the host list five times, waiting `loop`
	/// seconds before each poll (0, then 1, then 2), so up to 15 seconds in all. After an empty
	/// round it asks the master server again.
	/// </summary>
	private IEnumerator JoinGame()
	{
		var gameTypeName = GetGameName(gameId);
		HostData[] data = null;
		for (var loop = 0; loop < 3; loop++)
		{
			var hostFound = false;
			StatisticCollector.NetworkEvent("connect_poll", loop + ";" + gameTypeName);
			for (var poll = 1; poll <= 5; poll++)
			{
				yield return new WaitForSeconds(loop);
				data = MasterServer.PollHostList();
				if (data.Length != 0)
				{
					hostFound = true;
					break;
				}
			}
			if (!hostFound)
			{
				MasterServer.RequestHostList(gameTypeName);
			}
			else
			{
				break;
			}
		}
		// No host after every round ends the attempt: the service is told and the main multiplayer
		// screen shows.
		if (data.Length == 0)
		{
			Log("Failed to retrieve game list with " + GetGameName(gameId));
			Session.IntegrationService.FailedToConnectMultiplayerGame();
			OpenMenu(State.MultiplayerMenu);
			yield break;
		}
		Log("Hosts received:" + data.Length);
		var file = new StringBuilder();
		foreach (var row in data)
		{
			Log("gameid:" + row.gameName);
			file.Append(row.gameName + "=");
			var log = row.gameName + " " + string.Join(" ", row.ip) +
					  ":" + row.port + "(" + row.guid + ", useNat:" + row.useNat + ");";
			file.Append(log);
			Log(log);
		}


		OpenMenu(State.Connecting);
		// Connects to the first host four times, a second apart, using the guid when that host
		// needs NAT. A successful connect stops this coroutine in OnConnectedToServer. Otherwise
		// the loop ends and a role swap is tried.
		for (var j = 0; j < 4; j++)
		{
			connecting_to = data[0].ip[0] + ":" + data[0].port;
			Log("Connecting to " + connecting_to + "...");
			var result = data[0].useNat ? Network.Connect(data[0].guid) : Network.Connect(data[0]);
			if (result != NetworkConnectionError.NoError)
			{
				Log("Network.Connect error = " + result);
				StatisticCollector.NetworkEvent("connect_error", result.ToString());
			}
			
			yield return new WaitForSeconds(1);
		}
		// The failure event carries the full list of hosts built above.
		StatisticCollector.NetworkEvent("connect_failed", file.ToString());
		Session.IntegrationService.FailedToConnectMultiplayerGame();
		if (!SwapClientAndServer())
		{
			OpenMenu(State.MultiplayerMenu);
		}
	}

	public override void OnMultiplayerCancel()
	{
		CloseMenu();
	}

	public override void OnMultiplayerEnded()
	{
		gameId = null;
	}

	#endregion
}
