/*
 * Holds the game-wide state as static fields that outlive scene loads: the profile in play, the
 * cached saved profile, the integration service, the game type, the current level, and each
 * network side's race and name. Every scene change goes through LoadScene, which stores the target
 * in SceneToLoad and ShowHints before opening an intermediate scene. A campaign level starts with
 * LoadLevel and ends with FinishLevel, which grants rewards through SessionWin, saves progress and
 * shows the victory or statistics screen. SoftSave writes the profile on the device and flags it,
 * and SaveProgressToServerIfNeeded later sends a flagged profile to the server. Logged errors go
 * into a bounded list that PrintErrors draws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The running game's session: the current profile, the services, the level being played,
// scene changes through the Loading scene, the end of a level and the saving of progress.
public static class Session
{
	/// <summary>
	/// AddError keeps at most this many messages: the eleventh message pushes out the oldest one.
	/// </summary>
	private const int MaxErrors = 10;

	private const string LoadingVersusScene = "LoadingVersus";

	private const string UpgradeScene = "UpgradeScreen";

	private const string FinalScene = "FinalScreen";

	public static SessionPlayer sessionPlayer;

	/// <summary>
	/// The cache behind Save and LoadSave. FinishLevel, SoftSave and SaveToServer point it at the
	/// profile they save, so later reads get that profile without loading it again.
	/// </summary>
	private static SessionPlayer save;

	public static IntegrationService IntegrationService;

	public static GameType GameType = GameType.None;

	public static LevelConfig CurrentLevel;

	public static Language CurrentLanguage;

	public static DifficultyLevel SelectedDifficultyLevel = DifficultyLevel.None;

	public static DefeatMode RessurectMode = DefeatMode.None;

	public static string SceneToLoad;

	public static bool ShowHints;

	public static MultiplayerKind MultiplayerKind = MultiplayerKind.None;

	public static LobbyStatus QuickPlayLobbyStatus;

	public static bool UseLobby;

	public static Race serverRace = Race.None;

	public static Race clientRace = Race.None;

	public static string serverPlayerName = string.Empty;

	public static string clientPlayerName = string.Empty;

	public static NetworkPlayer serverNetworkPlayer;

	public static NetworkPlayer clientNetworkPlayer;

	private static readonly List<string> errors = new List<string>();

	// The profile saved on this device (loaded on first use); null when there is none or it is broken.
	public static SessionPlayer Save
	{
		// Reads through LoadSave, so the first read loads and caches the profile. A broken save is
		// logged, which also adds it to the error list, and null is returned; the cache stays
		// null, so the next read tries loading again.
		get
		{
			try
			{
				return LoadSave();
			}
			catch (InvalidSaveException e)
			{
				LogError("Local save is broken: " + e.error + " " + e.description);
				return null;
			}
		}
		// Only replaces the cache; nothing is written to the device here.
		set { save = value; }
	}

	public static CampaignConfig CurrentCampaignConfig
	{
		// The profile's campaign wins over the level's campaign; with neither found, callers get
		// null.
		get
		{
			if (sessionPlayer != null && CampaignSetup.Campaigns.ContainsKey(sessionPlayer.CurrentCampaign))
			{
				return CampaignSetup.Campaigns[sessionPlayer.CurrentCampaign];
			}
			if (CurrentLevel != null && CampaignSetup.Campaigns.ContainsKey(CurrentLevel.Campaign))
			{
				return CampaignSetup.Campaigns[CurrentLevel.Campaign];
			}
			return null;
		}
	}

	public static bool IntegrationServiceExists()
	{
		return IntegrationService != null;
	}

	public static bool PaymentServiceExists()
	{
		return IntegrationServiceExists() && IntegrationService.PaymentService != null;
	}

	#region Scenes

	public static void LoadScene(string scene)
	{
		LoadScene(scene, true);
	}

	public static void LoadScene(string scene, bool showHints)
	{
		Log("Loading scene " + scene);
		SceneToLoad = scene;
		ShowHints = showHints;
		Utils.ResetTimeScale();
		// Network games load through the versus loading screen, except when going back to the main
		// menu.
		if (GameType == GameType.Network && scene != SceneManager.MainMenu)
		{
			Application.LoadLevel(LoadingVersusScene);
		}
		else
		{
			Application.LoadLevel(SceneManager.Loading);
		}
	}

	public static void LoadLevel(LevelConfig level)
	{
		GameType = GameType.Campaign;
		CurrentLevel = level;
		// Cleared so that SessionWin grants this attempt's rewards once.
		if (sessionPlayer != null)
		{
			sessionPlayer.levelWon = false;
		}
		// A level costs a life (premium players keep theirs); a win gives it back (FinishLevel), the lives timer refills them.
		if (IntegrationServiceExists() && !IntegrationService.IsPremiumAccount() && IntegrationService.Consume(WealthType.LIVES, 1, TransactionType.SpendLife))
		{
			Log("Life spent on " + level.Name + ", lives left: " + IntegrationService.lives);
		}
		LoadScene(level.Scene);
	}

	// With no level chosen (a comic shown from the main menu's options: Starring) it goes back to the main menu.
	public static void LoadCurrentGameLevel()
	{
		if (CurrentLevel == null)
		{
			LoadScene(SceneManager.MainMenu);
			return;
		}
		LoadLevel(CurrentLevel);
	}

	public static void LoadCurrentGameLevelOrComix()
	{
		// Needs CurrentLevel to be set. The comic plays only if the level has one, is not an
		// endless replay (EndlessIndex 0), and is either not yet completed or ForceComix is on.
		// For example, a completed level with a comic and ForceComix off loads the level directly.
		string comix = CurrentLevel.ComixScene;
		bool seen = sessionPlayer != null && sessionPlayer.IsLevelCompleted(CurrentLevel.Name);
		if (!string.IsNullOrEmpty(comix) && CurrentLevel.EndlessIndex == 0 && (!seen || GlobalSetup.ForceComix))
		{
			GameType = GameType.Campaign;
			LoadScene(comix, false);
		}
		else
		{
			LoadCurrentGameLevel();
		}
	}

	public static void LoadNextUnlockedLevel()
	{
		// With no level left this opens the upgrade screen; otherwise it shows the difficulty
		// selector for that level instead of loading it.
		LevelConfig next = DetectNextUnlockedOrEndlessLevel();
		if (next == null)
		{
			LoadScene(UpgradeScene);
			return;
		}
		GuiBase.ShowDifficultySelector(next, false);
	}

	public static LevelConfig DetectNextUnlockedOrEndlessLevel()
	{
		// With no profile in play, the saved one is loaded and becomes the active profile.
		if (sessionPlayer == null)
		{
			sessionPlayer = LoadSave();
		}
		if (sessionPlayer == null)
		{
			return null;
		}
		LevelConfig next = sessionPlayer.DetectNextUnlockedLevel();
		// With every campaign level done and endless unlocked, ChooseEndlessLevel sets
		// CurrentLevel, which is returned. If it finds no endless level, the previous CurrentLevel
		// is returned.
		if (next == null && sessionPlayer.IsEndlessUnlocked())
		{
			ChooseEndlessLevel();
			next = CurrentLevel;
		}
		return next;
	}

	// The endless mode replays the campaign's levels in turn: the player's next endless level picks one.
	public static void ChooseEndlessLevel()
	{
		// Needs both a campaign config and an active profile. A null endless level leaves
		// CurrentLevel unchanged.
		CampaignConfig campaign = CurrentCampaignConfig;
		LevelConfig level = campaign.GetEndlessLevel(sessionPlayer.GetNextEndlessLevel());
		if (level != null)
		{
			CurrentLevel = level;
		}
	}

	public static void StartSingleplayerWithCampaign(Campaign campaign)
	{
		GameType = GameType.Campaign;
		// Falls back to a default profile for the campaign, cached through the Save setter.
		// SoftSave below writes it to the device.
		SessionPlayer player = Save;
		if (player == null)
		{
			player = SessionPlayer.CreateDefaultSave(campaign);
			Save = player;
		}
		sessionPlayer = player;
		if (!player.IsCampaignAvailable(campaign))
		{
			// The popup's callback restarts only if the campaign has become available; otherwise
			// nothing follows.
			GuiBase.ShowCampaignUnlockPopup(campaign, delegate
			{
				if (sessionPlayer.IsCampaignAvailable(campaign))
				{
					StartSingleplayerWithCampaign(campaign);
				}
			});
			return;
		}
		// Saved after the campaign change, so the choice is stored before the next scene loads.
		player.ChangeCampaign(campaign);
		SoftSave();
		player.LoadUpgradeScreenOrNextLevel();
	}

	public static void ShowFinalComix()
	{
		LoadScene(FinalScene, false);
	}

	#endregion

	#region Level end

	public static void SetResurrectMode(DefeatMode mode)
	{
		RessurectMode = mode;
	}

	// Called when the win is certain (before the closing animations): the profile gets the level's rewards now.
	public static void SessionWin()
	{
		if (GameType != GameType.Campaign || sessionPlayer == null || CurrentLevel == null)
		{
			return;
		}
		if (sessionPlayer.gameInfo == null)
		{
			sessionPlayer.gameInfo = new GameInfo();
		}
		// The levelWon guard keeps rewards to one grant: a win reported early and again through
		// FinishLevel completes the level once.
		if (!sessionPlayer.levelWon)
		{
			sessionPlayer.levelWon = true;
			sessionPlayer.CompleteLevel(CurrentLevel);
		}
	}

	public static void FinishLevel(FinishState finishState)
	{
		FinishLevel(finishState, true, null);
	}

	public static void FinishLevel(FinishState finishState, bool allowRestart, string comment)
	{
		// While a game logic exists, only the first FinishLevel call runs; later calls return
		// here. Without game logic, the steps below run on every call.
		if (The.gameLogic != null)
		{
			if (The.gameLogic.GameEnded)
			{
				return;
			}
			The.gameLogic.EndGame(finishState);
			if (sessionPlayer != null)
			{
				StatisticCollector.FinishLevel(finishState, The.gameLogic.GetGameDuration());
			}
		}
		Utils.ResetTimeScale();

		// Campaign order: rewards, then the server's last level and the returned life, then
		// ApplyBattleResults. After that levelWon is reset for the next attempt, the cache is
		// pointed at the profile and progress is saved.
		if (GameType == GameType.Campaign && sessionPlayer != null && CurrentLevel != null)
		{
			bool win = finishState == FinishState.Win;
			if (win)
			{
				SessionWin();
			}
			if (IntegrationServiceExists())
			{
				IntegrationService.UpdateLastLevel(CurrentLevel.Index, sessionPlayer.CurrentCampaign, win);
				if (win)
				{
					IntegrationService.ReturnLife();
					Log("Level won, lives: " + IntegrationService.lives);
				}
			}
			sessionPlayer.ApplyBattleResults(CurrentLevel);
			sessionPlayer.levelWon = false;
			save = sessionPlayer;
			sessionPlayer.SaveProgress(true, false, true, false, true);

			// A win with game logic shows the campaign victory and stops. Any other end shows
			// statistics, where continuing opens the upgrade screen and the restart, if allowed,
			// first checks the lives.
			if (win && The.gameLogic != null)
			{
				The.gameLogic.gui.ShowCampaignVictory(null);
				return;
			}
			Action onRestart = null;
			if (allowRestart)
			{
				onRestart = delegate
				{
					if (!IntegrationServiceExists() || IntegrationService.IsLivesOk())
					{
						LoadCurrentGameLevel();
					}
					else
					{
						GuiBase.ShowLifeAndVipPopup(null);
					}
				};
			}
			GuiBase.ShowStatisticsPopup(delegate { LoadScene(UpgradeScene); }, onRestart, comment);
			return;
		}

		// Network games report the result and become AfterNetwork. Any other case, such as a
		// campaign with no profile or level, only gets a statistics popup with no callbacks.
		if (GameType == GameType.Network)
		{
			if (IntegrationServiceExists())
			{
				IntegrationService.FinishMultiplayerGame(finishState == FinishState.Win);
			}
			GameType = GameType.AfterNetwork;
		}
		GuiBase.ShowStatisticsPopup(null, null, comment);
	}

	public static int ToStars(DifficultyLevel difficultyLevel)
	{
		// Easy 1, Normal 2, Hard 3, Insane 4; None or any other value gives 0.
		switch (difficultyLevel)
		{
			case DifficultyLevel.Easy:
				return 1;
			case DifficultyLevel.Normal:
				return 2;
			case DifficultyLevel.Hard:
				return 3;
			case DifficultyLevel.Insane:
				return 4;
			default:
				return 0;
		}
	}

	public static MonsterKind GetMyMonster()
	{
		// Lookup order: the local player's profile, then the session profile, then the hero of
		// this side's race (the server's race on the server, the client's otherwise).
		if (The.Players != null && The.Players.Local != null && The.Players.Local.sessionPlayer != null)
		{
			return The.Players.Local.sessionPlayer.HeroMonster;
		}
		if (sessionPlayer != null)
		{
			return sessionPlayer.HeroMonster;
		}
		return GetHeroOf(Network.isServer ? serverRace : clientRace);
	}

	public static MonsterKind GetEnemyMonster()
	{
		if (The.Players != null && The.Players.Local != null && The.Players.Local.Enemy != null && The.Players.Local.Enemy.sessionPlayer != null)
		{
			return The.Players.Local.Enemy.sessionPlayer.HeroMonster;
		}
		return GetHeroOf(Network.isServer ? clientRace : serverRace);
	}

	private static MonsterKind GetHeroOf(Race race)
	{
		// Takes the first campaign whose initial human player has the race; with no match the
		// result is None.
		foreach (CampaignConfig campaign in CampaignSetup.Campaigns.Values)
		{
			if (campaign.InitialHumanPlayer != null && campaign.InitialHumanPlayer.Race == race)
			{
				return campaign.InitialHumanPlayer.HeroMonster;
			}
		}
		return MonsterKind.None;
	}

	// UltimateRuby: while the player owns it, bought rubies count double (ReportTransactionsRequest).
	public static void CollectRubyCallback(Artifact artifact)
	{
		Log("Collected " + artifact.ArtifactKind + ": bought rubies count double until it expires");
		if (IntegrationServiceExists())
		{
			IntegrationService.OnRubiesChanged();
		}
		GuiBase.UpdateResourceListeners();
	}

	#endregion

	#region Saving

	public static SessionPlayer LoadSave()
	{
		// A null result is not cached, so the next call tries loading again.
		if (save == null)
		{
			save = SessionPlayer.LoadProgress();
		}
		return save;
	}

	// Saves the profile on this device and marks it for the server (sent by SaveProgressToServerIfNeeded).
	public static void SoftSave()
	{
		// Prefers the profile in play over the cached one; only campaign profiles are saved.
		SessionPlayer player = sessionPlayer ?? save;
		if (player == null || !player.IsCampaignProfile())
		{
			return;
		}
		save = player;
		player.SaveProgress();
		if (IntegrationServiceExists())
		{
			IntegrationService.EnqueOnlineSave = true;
		}
	}

	public static void SaveToServer(bool notifyFriends)
	{
		SaveToServer(notifyFriends, false, false);
	}

	public static void SaveToServer(bool notifyFriends, bool manual)
	{
		SaveToServer(notifyFriends, manual, false);
	}

	public static void SaveToServer(bool notifyFriends, bool manual, bool overwrite)
	{
		SessionPlayer player = sessionPlayer ?? save;
		if (player == null || !player.IsCampaignProfile())
		{
			return;
		}
		save = player;
		player.SaveProgress(true, overwrite, manual, notifyFriends, false);
	}

	public static void SaveProgressToServerIfNeeded()
	{
		if (IntegrationServiceExists() && IntegrationService.EnqueOnlineSave)
		{
			SaveToServer(false, true, false);
		}
	}

	#endregion

	#region Logging

	public static void Log(string message)
	{
		Debug.Log(message);
	}

	public static void LogWarning(string message)
	{
		Debug.LogWarning(message);
	}

	public static void LogError(string message)
	{
		Debug.LogError(message);
		AddError(message);
	}

	public static void LogFatal(string message)
	{
		Debug.LogError("FATAL: " + message);
		AddError(message);
		// Besides logging, a fatal error is reported to the statistics as an exception.
		StatisticCollector.Error(LogType.Exception, message, null, true);
	}

	public static void ShowMessageBox(string message)
	{
		Debug.LogWarning(message);
		AddError(message);
		// The popup appears only once the GUI prefabs and the center panel exist; before that the
		// message is only logged and listed.
		if (GuiBase.GuiPrefabs != null && GuiBase.PanelCenter != null)
		{
			GuiBase.ConfirmPopup(message, Localization.Localize("Ok"), null);
		}
	}

	// Draws the errors so far (from OnGUI).
	public static void PrintErrors()
	{
		if (errors.Count == 0)
		{
			return;
		}
		GUILayout.BeginVertical();
		// Reads under the same lock AddError takes, so the list is not changed while it is drawn.
		lock (errors)
		{
			foreach (string error in errors)
			{
				GUILayout.Label(error);
			}
		}
		GUILayout.EndVertical();
	}

	private static void AddError(string message)
	{
		lock (errors)
		{
			errors.Add(message);
			if (errors.Count > MaxErrors)
			{
				errors.RemoveAt(0);
			}
		}
	}

	#endregion
}
