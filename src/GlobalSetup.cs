/*
 * Holds process-wide settings as static members: a project config that is set once, the version
 * strings derived from it, server addresses, feature switches and security-related values. A
 * config must be set through SetProjectConfig or CheckProjectSettings before anything reads
 * ProjectConfig, because those readers dereference it directly. The first non-null config wins,
 * and setting it also fills in the device ID, its hash, the iv array and the platform, and calls
 * BuildSetup.Init. Static initializers run in textual order, so Server must stay above every field
 * that passes through OnServer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GlobalSetup
{
	public static ProjectConfig ProjectConfig { get; private set; }

	/// <summary>
	/// Throws NullReferenceException while ProjectConfig is still null.
	/// </summary>
	public static int BuildVersion
	{
		get { return ProjectConfig.LastBuildVersion; }
	}

	/// <summary>
	/// Joins Version and LastBuildVersion with a dot: a Version of 1.4 with build 57 gives
	/// "1.4.57".
	/// </summary>
	internal static string GameVersion
	{
		get { return string.Format("{0}.{1}", ProjectConfig.Version, ProjectConfig.LastBuildVersion); }
	}

    // Asset bundles versions updated during Unity Editor Build Time
    internal static int AssetBundleVersion
    {
        // Returns BuildVersion, so it also needs ProjectConfig to be set.
        get { return BuildVersion; }
    }

    internal const string GameType = "Steam Defense";
    internal const int CurrentSaveFormatVersion = 20;
    public static int LevelOfStatistic = 3;
    internal static int NetworkProtocolVersion = 12;
    /// <summary>
    /// Stays null until SetProjectConfigRaw runs while ProjectConfig is still null.
    /// </summary>
    internal static string DeviceID;
    internal static bool AllowAutoBuildUnits = true;
    internal static bool AllowAutoResearchUnits = true;
    internal static bool CheckMemoryHacking = true;
    internal static byte[] DeviceIdHash;
    internal static string LobbyVersion = "1";

    // режим тестирования комиксов
    internal static bool ForceComix = false;

	// задаем прогресс одежды и цвета мультиплеера аккаунту активированного в дип линку
	internal static bool MultiplayerProgressFromCampaign = false;
    public static bool CheckSpeedHack = true;
	public static float CameraScaleForPhones = 0.8f;
	public static float UnitsScaleForPhones = 1.15f;
	public static float CameraOffsetForPhones = 0.8f;

    /// <summary>
    /// Does nothing once ProjectConfig is set, or when Utils.AllowResourceLoad returns false.
    /// Otherwise it loads the "ProjectConfig" resource as a Transform and takes its ProjectConfig
    /// component.
    /// </summary>
    internal static void CheckProjectSettings()
    {
        if (ProjectConfig == null && Utils.AllowResourceLoad())
            SetProjectConfigRaw((Resources.Load("ProjectConfig", typeof(Transform)) as Transform).GetComponent<ProjectConfig>());
    }

    /// <summary>
    /// Turns on both logging and developer mode, enables profiles, key options and full multiplayer
    /// on the current partner config, and clears its multiplayer-disabled flag.
    /// </summary>
    public static void EnableDeveloper()
    {
        ShowLog = Developer = true;
        PartnerSetup.CurrentPartnerConfig.ProfilesEnabled = true;
        PartnerSetup.CurrentPartnerConfig.KeyOptionsEnabled = true;
        PartnerSetup.CurrentPartnerConfig.FullMultiplayer = true;
        PartnerSetup.CurrentPartnerConfig.MultiplayerDisabled = false;
    }

    /// <summary>
    /// A language passes only if it is in AllowedLaunguages and also in the project config's own
    /// list, so ProjectConfig must be set first.
    /// </summary>
    public static bool IsLanguageAllowed(Language parsed)
    {
        return AllowedLaunguages.Contains(parsed) && ProjectConfig.Languages.Contains(parsed);
    }

    /// <summary>
    /// Once a config is set, later calls are ignored. CheckProjectSettings then falls back to the
    /// resource only if ProjectConfig is still null, which happens when the config passed in is
    /// null.
    /// </summary>
    public static void SetProjectConfig(ProjectConfig config)
    { 
        if (ProjectConfig==null)
            SetProjectConfigRaw(config);
        
        CheckProjectSettings();
    }

    /// <summary>
    /// The guard makes the device-derived values compute once, when ProjectConfig first leaves
    /// null, while Platform is reassigned on every call. With a null config the block still runs
    /// and leaves ProjectConfig null, so the next call runs it again.
    /// </summary>
    private static void SetProjectConfigRaw(ProjectConfig config)
    {
        if (ProjectConfig==null)
        {
            ProjectConfig = config;
            DeviceID = UnityEngine.SystemInfo.deviceUniqueIdentifier;
            DeviceIdHash = Encryption.Hash(DeviceID);
            // The tenth byte is taken from the device ID hash, so the array depends on the device.
            // The hash must have at least nine bytes, or the index throws.
            iv = new byte[] { 100, 221, 56, 37, 249, 255, 60, 199, 57, DeviceIdHash[8], 233, 122, 123, 95, 95, 5 };
            BuildSetup.Init();
        }
        Platform = GetPlatform();
    }

    /// <summary>
    /// Returns WebPlayer on every device, so Platform is WebPlayer once any config has been set.
    /// </summary>
    private static BuildTargetGroupDaldeRio GetPlatform()
	{
        return BuildTargetGroupDaldeRio.WebPlayer;
	}

    internal static bool allowFullScreen = true;

    // start argument server=http://127.0.0.1:8090/ points all the server addresses below at that one server (the game-server stand-in)
    internal static readonly string Server = Utils.GetArgument("server");
    /// <summary>
    /// Server is already initialized here because it sits above this field. With no server
    /// argument, OnServer returns the URL unchanged.
    /// </summary>
    internal static string StatisticsPath = OnServer("http://game-host.example/stats/stats.php");

    public static string BenchmartPath = OnServer("http://game-host.example/benchmark/benchmark.php");
    internal static bool ShowLog = false;
    internal static bool Developer = false;
    public readonly static string LobbyServersUrl = OnServer("http://dir.game-host.example/lobby" + LobbyVersion + ".json");

    internal static string LobbyServerAddress = OnServer("http://l.game-host.example/adlobby" + LobbyVersion + "/rest/");
    public static bool StatisticEnabled = true;
    /// <summary>
    /// Uses only the host of the server argument and drops its scheme, port and path.
    /// </summary>
    internal static string MasterServerAddress = string.IsNullOrEmpty(Server) ? "master.game-host.example" : new Uri(Server).Host;
    internal static string StatisticsLoggerHost = string.IsNullOrEmpty(Server) ? "logger.stats.example" : new Uri(Server).Host;
    /// <summary>
    /// Keeps the path and query of url and resolves them against Server, so scheme, host and port
    /// come from the start argument. The leading slash is trimmed so the path is read relative to
    /// Server's own path. If Server does not end in a slash, standard URI resolution replaces its
    /// last path segment.
    /// </summary>
    internal static string OnServer(string url) { return string.IsNullOrEmpty(Server) ? url : new Uri(new Uri(Server), new Uri(url).PathAndQuery.TrimStart('/')).ToString(); }
    /// <summary>
    /// Takes the value LobbyServerAddress has at this point; reassigning LobbyServerAddress later
    /// does not update this field.
    /// </summary>
    internal static string LobbyServerAddressPayments = LobbyServerAddress;


    /// <summary>
    /// A writable delegate field, so callers get whichever random source was assigned last,
    /// starting with SimpleMobAI.GetAiRandom.
    /// </summary>
    internal static Func<byte[]> AiRandom = SimpleMobAI.GetAiRandom;

    internal static byte[] iv;

    public static int
        pintRandom1 = 3373,
        pintRandom2 = 1244667,
        pintRandom3 = 193939,
        pintRandom4 = 158320743;

    public static int
        WealthKey = 2074121925;

    public static Race[] RandomRaces = new[] { Race.Human, Race.Nature };

    public static MultiplayerKind[] MultiplayerTypes = new[] { MultiplayerKind.Deathmatch };

    public static HashSet<Language> AllowedLaunguages = new HashSet<Language>
    {
        Language.English,
        Language.Russian,
        Language.Chinese,
        Language.Latvian
    };

    internal static bool ArtifactsEnabled = true;
    public static bool CheatsInfo = false;
    public static bool Cheats = false;
    internal static bool NetworkCheats = false;
    internal static bool EncryptSave = true;
    internal static bool EncryptWealth = true;
    internal static bool CheckHash = true;
    internal static HashSet<Campaign> AllowedCampaigns = new HashSet<Campaign>
        {
            Campaign.HumanCampaign, Campaign.NatureCampaign, Campaign.AliensCampaign
        };

    internal static HashSet<Race> AllowedRaces = new HashSet<Race>
        {
            Race.Human, Race.Nature
        };

    public static bool MoveWithTouch = false;

    public static bool KeyboardPresent = true;
	/// <summary>
	/// Holds the enum's default value until SetProjectConfigRaw assigns it from GetPlatform.
	/// </summary>
	public static BuildTargetGroupDaldeRio Platform;
}
