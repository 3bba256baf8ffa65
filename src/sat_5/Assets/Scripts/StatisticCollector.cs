/*
 * Buffers gameplay, error and session events as GameStat records in a shared static list and sends
 * them as JSON over UDP to the statistics host. Init must run first: it resolves the host and
 * creates the UDP client, and while the client is null every reporting method returns without
 * recording anything. Each reporting method checks GlobalSetup.LevelOfStatistic against its own
 * threshold (1 to 4) and the StatisticEnabled flag, appends one record, then calls Apply, Flush or
 * EarlyFlush. A flush wraps the whole list in a GameUpdate, serializes it with JsonFx, sends it as
 * one datagram and clears the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using UnityEngine;
using System.Net.NetworkInformation;
using System.Text;
using HTTP;
using JsonFx.Json;

public class StatisticCollector
{
    /// <summary>
    /// Batch threshold for Apply, and also the initial capacity of requests. Static initializers
    /// run in textual order, so this is already set when the list below is created. At 0, every
    /// appended record triggers a flush.
    /// </summary>
    private static int maxCount = 0;
    /// <summary>
    /// Pending records shared by all reporting methods. It is emptied only after a send attempt,
    /// whether or not the send succeeded.
    /// </summary>
    private static List<GameStat> requests = new List<GameStat>(maxCount);
    private static List<WWW> wwwRequests = new List<WWW>();
    /// <summary>
    /// Keys are the log type name followed by the message. Nothing removes them, so each distinct
    /// error is reported at most once per process.
    /// </summary>
    private static HashSet<string> reportedErrors = new HashSet<string>();

    private static IPEndPoint remoteEndPoint;
    /// <summary>
    /// Created only by Init. Every reporting method treats null as "statistics off".
    /// </summary>
    private static System.Net.Sockets.UdpClient client;

    /// <summary>
    /// Must be called before any reporting method. Statistics are disabled when the local address
    /// has the prefix checked below, and the client is left null when host resolution or socket
    /// creation throws.
    /// </summary>
    public static void Init()
    {
        try
        {
            var ip = Network.player.ipAddress;
            // Returning here leaves client null as well as clearing StatisticEnabled, so both
            // guards in the reporting methods stop recording.
            if (ip.StartsWith("203.0.113."))
            {
                GlobalSetup.StatisticEnabled = false;
                return;
            }

            Debug.Log("Statistic enabled");
            // Resolves the configured host and uses its first address. An empty address list
            // throws and falls into the catch below.
            var hostEntry = Dns.GetHostEntry(GlobalSetup.StatisticsLoggerHost);
            var ipaddr = hostEntry.AddressList[0];
            remoteEndPoint = new IPEndPoint(ipaddr, 8044);
            client = new System.Net.Sockets.UdpClient();
        }
        catch (Exception e)
        {
            Debug.Log("Failed to init stat client:" + e);
            // With client null, every reporting and flush method returns early for the rest of the
            // session.
            client = null;
        }
    }

    /// <summary>
    /// Level 4 and above only. Units owned by Player.Computer are skipped, so only non-computer
    /// players' units are recorded.
    /// </summary>
    public static void UnitBuilt(Monster monster)
    {
        if (GlobalSetup.LevelOfStatistic < 4)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        if (monster.attackable.player.player == Player.Computer)
            return;

        requests.Add(new UnitBuiltStat(monster.MonsterKind.ToString(), monster.attackable.player.player));
        Apply();
    }

    /// <summary>
    /// Sends once the list grows past maxCount. With maxCount at 0, one appended record gives Count
    /// 1 &gt; 0, so each record goes out immediately unless Flush bails out.
    /// </summary>
    private static void Apply()
    {
        if (requests.Count > maxCount)
        {
            Flush();
        }
    }

    /// <summary>
    /// Works like Flush, but it does not require the integration service and takes the client id
    /// from the "uid" launch argument. This lets GameStart report before that service exists.
    /// </summary>
    public static void EarlyFlush()
    {
        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        if (Application.internetReachability == NetworkReachability.NotReachable)
            return;

        string processor = string.Format("{0}", GlobalSetup.DeviceID);

        wwwRequests.RemoveAll(x => x.isDone);

        // With nothing queued, no datagram is built or sent.
        if (requests.Count == 0)
            return;

        // GameUpdate copies the list into an array, so the Clear below does not alter what was
        // serialized.
        var update = new GameUpdate(requests, processor, SystemInfo.processorType, SystemInfo.graphicsDeviceName,
            Utils.GetArgument("uid"));

        string data = JsonWriter.Serialize(update);

        // The whole batch is encoded as UTF-8 and sent as a single datagram to the endpoint
        // resolved in Init.
        var bytes = Encoding.UTF8.GetBytes(data.ToCharArray());

        try
        {
            client.Send(bytes, bytes.Length, remoteEndPoint);
        }
        catch (Exception e)
        {
            Debug.Log("Failed to flush stats:" + e);
            GlobalSetup.StatisticEnabled = false;
        }

        // Runs after both success and failure, so a batch is never retried.
        requests.Clear();
    }

    /// <summary>
    /// Sends all queued records when statistics are enabled, the integration service exists, the
    /// device has network reachability and the client was created.
    /// </summary>
    public static void Flush()
    {
        if (!GlobalSetup.StatisticEnabled)
            return;

        // Returning here keeps the queued records. Each later Apply retries, so records accumulate
        // until the service and network are available.
        if (!Session.IntegrationServiceExists() || Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }

        if (client == null)
            return;

        string processor = string.Format("{0}", GlobalSetup.DeviceID);

        wwwRequests.RemoveAll(x => x.isDone);

        if (requests.Count == 0)
            return;

        // The client id here comes from the integration service rather than from launch arguments.
        var update = new GameUpdate(requests, processor, SystemInfo.processorType, SystemInfo.graphicsDeviceName,
            Session.IntegrationService.GetClientUid());

        string data = JsonWriter.Serialize(update);

        var bytes = Encoding.UTF8.GetBytes(data.ToCharArray());

        try
        {
            client.Send(bytes, bytes.Length, remoteEndPoint);
        }
        catch (Exception e)
        {
            Debug.Log("Failed to flush stats:" + e);
            GlobalSetup.StatisticEnabled = false;
        }

        requests.Clear();
    }

    /// <summary>
    /// Level 4 and above only. The four spell kinds listed below are never recorded.
    /// </summary>
    public static void SpellCast(SpellKind spell, Spell theSpell)
    {
        if (GlobalSetup.LevelOfStatistic < 4)
        {
            return;
        }

        if (spell == SpellKind.BuildUnit ||
            spell == SpellKind.SteamShot ||
            spell == SpellKind.Lightning ||
            spell == SpellKind.AlienShot
            )
            return;

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new SpellCast(spell.ToString(), theSpell.player.player));
        Apply();
    }

    /// <summary>
    /// Level 3 and above. Buildings owned by Player.Computer are skipped. x is recorded as given.
    /// </summary>
    public static void BuildingBuilt(BuildingKind kind, int level, float x, Building building)
    {
        if (GlobalSetup.LevelOfStatistic < 3)
        {
            return;
        }
        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        if (building.attackable.player.player == Player.Computer)
            return;

        requests.Add(new BuildingBuilt(kind.ToString(), level, x, building.attackable.player.player));
        Apply();
    }

    /// <summary>
    /// Level 4 and above. Unlike the unit and building methods, this records any player, including
    /// the computer.
    /// </summary>
    public static void Researched(string name, Player player)
    {
        if (GlobalSetup.LevelOfStatistic < 4)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new Research(name, player));
        Apply();
    }

    public static void PanelOpened(WindowPanelUnlock.PanelType panelType)
    {
        if (GlobalSetup.LevelOfStatistic < 4)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new PanelOpened(panelType.ToString()));
        Apply();
    }

    public static void MainMenuLoading()
    {
        if (GlobalSetup.LevelOfStatistic < 3)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new MainMenuLoading());
        Apply();
    }

    /// <summary>
    /// Level 2 and above. Records only the new hero level.
    /// </summary>
    public static void HeroLevelReceived(int newHeroLevel)
    {
        if (GlobalSetup.LevelOfStatistic < 2)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new HeroLevelReceived(newHeroLevel));
        Apply();
    }

    /// <summary>
    /// Level 2 and above. Records the chosen skill, its level and the resulting hero level
    /// together.
    /// </summary>
    public static void HeroSkillUpgraded(SkillKind skillSelected, int skillLevel, int newHeroLevel)
    {
        if (GlobalSetup.LevelOfStatistic < 2)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new HeroLevelUp(skillSelected, skillLevel, newHeroLevel));
        Apply();
    }

    /// <summary>
    /// Level 1 and above. saveState and Localization.instance are dereferenced, so both must be
    /// non-null. currentAuth is only tested for null to pick the token text.
    /// </summary>
    public static void PlayerAuthorized(AuthData currentAuth, SaveProgressState saveState, int diamonds, string platform)
    {
        if (GlobalSetup.LevelOfStatistic < 1)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new GameInit(currentAuth != null ? "authorized" : "unauthorized",
            saveState.localSaveHash, saveState.remoteSaveHash, diamonds, Localization.instance.currentLanguage, platform));

        Apply();
    }

    /// <summary>
    /// Level 1 and above. Only the authorization state is passed. Other GameQuit fields keep their
    /// defaults.
    /// </summary>
    public static void ApplicationQuit(AuthData currentAuth)
    {
        if (GlobalSetup.LevelOfStatistic < 1)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new GameQuit(currentAuth != null ? "authorized" : "unauthorized"));

        Apply();
    }

    public static void GameStolen(string domain)
    {
        if (GlobalSetup.LevelOfStatistic < 1)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new GameStolen(domain));

        Apply();
    }

    /// <summary>
    /// Level 4 and above. The flush flag chooses between Flush and Apply. With maxCount at 0, both
    /// send at once, but the default path does not depend on the threshold.
    /// </summary>
    public static void GenericEvent(string message, bool flush = true)
    {
        if (GlobalSetup.LevelOfStatistic < 4)
        {
            return;
        }

        if (GlobalSetup.StatisticEnabled)
        {
            if (client != null)
            {
                requests.Add(new GenericEvent(message));
                if (flush)
                {
                    Flush();
                }
                else
                {
                    Apply();
                }
            }
        }
    }

    /// <summary>
    /// Level 2 and above. Repeated errors with the same type and message are dropped before
    /// reaching the queue, whatever their stack traces.
    /// </summary>
    public static void Error(LogType type, string logString, string stackTrace, bool flush = true)
    {
        if (GlobalSetup.LevelOfStatistic < 2)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        if (reportedErrors.Contains(type.ToString() + logString))
            return;

        // Recorded before any send attempt, so an error whose batch is lost or held back is still
        // never queued again.
        reportedErrors.Add(type.ToString() + logString);

        requests.Add(new ErrorEvent(type.ToString(), logString, stackTrace));
        if (flush)
        {
            Flush();
        }
        else
        {
            Apply();
        }
    }

    /// <summary>
    /// Level 2 and above, like the other upgrade reports below.
    /// </summary>
    public static void MonsterUpgraded(MonsterKind kind, int newMonsterLevel)
    {
        if (GlobalSetup.LevelOfStatistic < 2)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new MonsterUpgrade(kind, newMonsterLevel));
        Apply();
    }

    public static void SpellUpgraded(SpellKind spellKind, int newSpellLevel)
    {
        if (GlobalSetup.LevelOfStatistic < 2)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new SpellUpgrade(spellKind, newSpellLevel));
        Apply();
    }

    public static void BuildingUpgraded(BuildingKind buildingKind, int newBuildingLevel)
    {
        if (GlobalSetup.LevelOfStatistic < 2)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new BuildingUpgrade(buildingKind, newBuildingLevel));
        Apply();
    }

    /// <summary>
    /// Level 1 and above. Difficulty is read from Session.sessionPlayer, which must be set when a
    /// level finishes.
    /// </summary>
    public static void FinishLevel(FinishState finishState, float duration)
    {
        if (GlobalSetup.LevelOfStatistic < 1)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        // duration is stored as timeSpent unchanged.
        requests.Add(new LevelFinish(Session.sessionPlayer.DifficultyLevel, finishState, duration));
        Apply();
    }

    public static void HackingAttempt(string hackedElement)
    {
        if (GlobalSetup.LevelOfStatistic < 1)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new HackingAttempt(hackedElement));
        Apply();
    }

    /// <summary>
    /// Level 1 and above. delta and balance are recorded as given, and the transaction type is
    /// recorded by its name.
    /// </summary>
    public static void ReportConsume(WealthType resourceType, int delta, int balance, TransactionType txType)
    {
        if (GlobalSetup.LevelOfStatistic < 1)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new TransactionReport(resourceType, delta, balance, txType.ToString()));
        Apply();
    }

    public static void ReportSuccessfulUpgrade(ArtifactKind artifactKind, int level)
    {
        if (GlobalSetup.LevelOfStatistic < 2)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new ArtifactUpgrade(artifactKind, level));
        Apply();
    }

    public static void ReportFailedUpgrade(ArtifactKind artifactKind, int level)
    {
        if (GlobalSetup.LevelOfStatistic < 2)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new ArtifactFailedUpgrade(artifactKind, level));
        Apply();
    }

    public static void ReportArtifactSell(ArtifactKind artifactKind, int level)
    {
        if (GlobalSetup.LevelOfStatistic < 2)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new ArtifactSell(artifactKind, level));
        Apply();
    }

    /// <summary>
    /// Level 2 and above. All five strings are stored unchanged in a SaveInfo record.
    /// </summary>
    public static void SaveInfo(string localHash, string lastKnownServerHash, string serverHash, string description,
        string type)
    {
        if (GlobalSetup.LevelOfStatistic < 2)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        SaveInfo statInfo = new SaveInfo(localHash, lastKnownServerHash, serverHash, description, type);
        requests.Add(statInfo);
        Apply();
    }

    /// <summary>
    /// Level 1 and above. All five strings are recorded as passed.
    /// </summary>
    public static void SignatureWrong(string outsig, string url, string text, string byteArrayToHexString, string responseHeader)
    {
        if (GlobalSetup.LevelOfStatistic < 1)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        SignatureWrong statInfo = new SignatureWrong(outsig, url, text, byteArrayToHexString, responseHeader);
        requests.Add(statInfo);
        Apply();
    }

    /// <summary>
    /// Has no LevelOfStatistic check, so it records whenever statistics are enabled and the client
    /// exists. It sends through EarlyFlush, so it does not wait for the integration service.
    /// </summary>
    public static void GameStart()
    {
        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        GameStart statInfo = new GameStart();
        requests.Add(statInfo);
        EarlyFlush();
    }

    /// <summary>
    /// The Debug.Log runs before any guard, so network events are always logged locally even when
    /// they are not recorded.
    /// </summary>
    public static void NetworkEvent(string eventType, string details)
    {
        Debug.Log(eventType + " " + details);
        if (GlobalSetup.LevelOfStatistic < 4)
        {
            return;
        }

        if (!GlobalSetup.StatisticEnabled)
            return;

        if (client == null)
            return;

        requests.Add(new NetworkEvent(eventType, details));
        Apply();
    }
}

/// <summary>
/// Startup record carrying the device id from GlobalSetup.
/// </summary>
public class GameStart : GameStat
{
    public string deviceId;

    public GameStart()
        : base("game_loading")
    {
        deviceId = GlobalSetup.DeviceID;
    }
}

public class NetworkEvent : GameStat
{
    public string type;
    public string details;

    public NetworkEvent(string type, string details)
        : base("network")
    {
        this.type = type;
        this.details = details;
    }
}

/// <summary>
/// Holds five caller-supplied strings unchanged.
/// </summary>
public class SignatureWrong : GameStat
{
    public string outsig;
    public string requestUrl;
    public string text;
    public string byteArrayToHexString;
    public string responseHeader;

    public SignatureWrong(string outsig, string requestUrl, string text, string byteArrayToHexString, string responseHeader):
        base("signature_wrong")
    {
        this.outsig = outsig;
        this.requestUrl = requestUrl;
        this.text = text;
        this.byteArrayToHexString = byteArrayToHexString;
        this.responseHeader = responseHeader;
    }
}
public class GameStolen : GameStat
{
    public string domain;

    public GameStolen(string domain)
        : base("game_stolen")
    {
        this.domain = domain;
    }
}

/// <summary>
/// Save-sync record. ToString appends the five hash and description fields to the base object's
/// text.
/// </summary>
public class SaveInfo : GameStat
{
    public string localHash;
    public string lastKnownServerHash;
    public string serverHash;
    public string description;
    public string type;

    public SaveInfo(string localHash, string lastKnownServerHash, string serverHash, string description, string type)
        : base("save_info")
    {
        this.localHash = localHash;
        this.lastKnownServerHash = lastKnownServerHash;
        this.serverHash = serverHash;
        this.description = description;
        this.type = type;
    }

    public override string ToString()
    {
        return string.Format("{0}, LocalHash: {1}, LastKnownServerHash: {2}, ServerHash: {3}, Description: {4}, Type: {5}",
            base.ToString(), localHash, lastKnownServerHash, serverHash, description, type);
    }
}

public class ArtifactSell : GameStat
{
    public string art;
    public int level;

    public ArtifactSell(ArtifactKind artifactKind, int level)
        : base("artifact_sell")
    {
        this.art = artifactKind.ToString();
        this.level = level;
    }
}

public class ArtifactFailedUpgrade : GameStat
{
    public string art;
    public int artlevel;

    public ArtifactFailedUpgrade(ArtifactKind artifactKind, int artlevel)
        : base("artifact_failed")
    {
        this.art = artifactKind.ToString();
        this.artlevel = artlevel;
    }
}

public class ArtifactUpgrade : GameStat
{
    public string art;
    public int artlevel;

    public ArtifactUpgrade(ArtifactKind artifactKind, int artlevel)
        : base("artifact_upgrade")
    {
        this.art = artifactKind.ToString();
        this.artlevel = artlevel;
    }
}

/// <summary>
/// Stores the wealth type by name. delta and balance are copied as passed.
/// </summary>
public class TransactionReport : GameStat
{
    public string wealthType;
    public int delta;
    public int balance;
    public string txDesc;

    public TransactionReport(WealthType wType, int delta, int balance, string txDesc) : base("transaction")
    {
        this.wealthType = wType.ToString();
        this.delta = delta;
        this.balance = balance;
        this.txDesc = txDesc;
    }
}

public class HackingAttempt : GameStat
{
    public string hackedElement;

    public HackingAttempt(string hackedElement) : base("hacking_attempt")
    {
        this.hackedElement = hackedElement;
    }
}

/// <summary>
/// Stores the enum values themselves, like SpellUpgrade and MonsterUpgrade, rather than their
/// names.
/// </summary>
public class BuildingUpgrade : GameStat
{
    public BuildingKind building;
    public int newBuildingLevel;

    public BuildingUpgrade(BuildingKind buildingKind, int newBuildingLevel)
        : base("building_upgrade")
    {
        this.building = buildingKind;
        this.newBuildingLevel = newBuildingLevel;
    }
}

public class SpellUpgrade : GameStat
{
    public SpellKind spellKind;
    public int newSpellLevel;

    public SpellUpgrade(SpellKind spellKind, int newSpellLevel)
        : base("spell_upgrade")
    {
        this.spellKind = spellKind;
        this.newSpellLevel = newSpellLevel;
    }
}

public class MonsterUpgrade : GameStat
{
    public MonsterKind kind;
    public int newMonsterLevel;

    public MonsterUpgrade(MonsterKind kind, int newMonsterLevel)
        : base("monster_upgrade")
    {
        this.kind = kind;
        this.newMonsterLevel = newMonsterLevel;
    }
}

/// <summary>
/// Uses the int constructor, so crystal and wood stay 0 and evnt has to be set here. It gathers
/// device, GPU, language, platform, version and fallback data alongside the save hashes and diamond
/// count. id and deviceId both hold GlobalSetup.DeviceID.
/// </summary>
public class GameInit : GameStat
{
    public string token;
    public string localSaveHash;
    public string remoteSaveHash;
    public int diamonds;
    public string id;
    public string processor;
    public string device;
    public string gpu;
    public string language;
    public string platform;
    public string version;
    public string deviceId;
    public bool wwwFallback;

    public GameInit(string token, string localSaveHash, string remoteSaveHash, int diamonds, string language,
        string platform)
        : base(0)
    {
        this.evnt = "game_start";
        this.id = GlobalSetup.DeviceID;
        this.processor = SystemInfo.processorType;
        this.device = SystemInfo.deviceName;
        this.gpu = SystemInfo.graphicsDeviceName;
        this.language = language;
        this.platform = platform;
        this.deviceId = GlobalSetup.DeviceID;
        this.wwwFallback = HTTP.Request.wwwGlobalFallback;
        this.token = token;
        this.localSaveHash = localSaveHash;
        this.remoteSaveHash = remoteSaveHash;
        this.diamonds = diamonds;
        this.version = GlobalSetup.GameVersion;
    }
}

public class GameQuit : GameStat
{
    public string token;
    public string localSaveHash;
    public string remoteSaveHash;
    public int diamonds;
    public string id;
    public string processor;
    public string device;
    public string gpu;

    /// <summary>
    /// Only evnt and token are assigned. The save-hash, diamond and device fields keep their
    /// default values.
    /// </summary>
    public GameQuit(string token)
        : base(0)
    {
        this.evnt = "game_quit";
        this.token = token;
    }
}


public class HeroLevelUp : GameStat
{
    public SkillKind skillSelected;
    public int skillLevel;
    public int newHeroLevel;

    public HeroLevelUp(SkillKind skill, int level, int heroLevel)
        : base("levelup")
    {
        skillSelected = skill;
        skillLevel = level;
        newHeroLevel = heroLevel;
    }
}

public class HeroLevelReceived : GameStat
{
    public int newHeroLevel;

    public HeroLevelReceived(int heroLevel)
        : base("hero_levelup")
    {
        newHeroLevel = heroLevel;
    }
}

public class ErrorEvent : GameStat
{
    public string errorType;
    public string logString;
    public string stackTrace;

    public ErrorEvent(string errorType, string logString, string stackTrace) : base("error")
    {
        this.errorType = errorType;
        this.logString = logString;
        this.stackTrace = stackTrace;
    }
}

/// <summary>
/// The message itself becomes the event name, so each distinct message shows up as its own event
/// type.
/// </summary>
public class GenericEvent : GameStat
{
    public GenericEvent(string s) : base(0)
    {
        this.evnt = s;
    }
}

/// <summary>
/// Batch envelope that is serialized and sent. It carries the client id and an array copy of the
/// queued records.
/// </summary>
public class GameUpdate
{
    public string clientid;
    public GameStat[] stats;

    public GameUpdate(List<GameStat> requests, string id, string processor, string device, string clientid)
    {
        this.clientid = clientid;
        stats = requests.ToArray();
    }
}

/// <summary>
/// Base record shared by every event. It captures context at construction time: partner name, local
/// timestamp, real and scene time, current level, and gold when a campaign is active.
/// </summary>
public class GameStat : Request
{
    public int crystal = 0;
    public int wood = 0;
    public int gold = 0;
    public string evnt;
    public string levelName;
    public int levelIndex = 0;
    public float time = 0f;
    public string date = null;
    public float sceneTime = 0;

    public string partner = null;

    /// <summary>
    /// The int argument only selects this overload. It skips the crystal and wood lookup and leaves
    /// evnt unset, so callers assign evnt themselves.
    /// </summary>
    public GameStat(int dummy)
    {
        if (Session.IntegrationServiceExists() && Session.PaymentServiceExists())
        {
            this.partner = Session.IntegrationService.PaymentService.GetPartnerName();
        }
        // Local time with day before month and a 12-hour clock with an AM/PM marker.
        this.date = DateTime.Now.ToString("dd/MM/yyyy h:mm tt");
        // Seconds since application start, while sceneTime takes Unity's Time.time.
        this.time = Time.realtimeSinceStartup;
        this.sceneTime = Time.time;

        if (Session.CurrentLevel != null)
        {
            this.levelName = Session.CurrentLevel.Name;
            this.levelIndex = Session.CurrentLevel.Index;
        }

        // Gold is recorded only when a save exists and its campaign is not None. Otherwise it
        // stays 0.
        if (Session.Save != null && Session.Save.CurrentCampaign != GameCampaign.None)
        {
            this.gold = Session.Save.CurrentGold;
        }
    }

    public GameStat(string evnt)
    {
        if (Session.IntegrationServiceExists() && Session.PaymentServiceExists())
        {
            this.partner = Session.IntegrationService.PaymentService.GetPartnerName();
        }

        this.date = DateTime.Now.ToString("dd/MM/yyyy h:mm tt");

        // On the scene named "UpgradeScreen", and whenever The.Players is null, crystal and wood
        // are reported as 0 instead of the local player's resources.
        bool upgradeScreen = Application.loadedLevelName == "UpgradeScreen";

        if (The.Players != null && !upgradeScreen)
        {
            this.crystal = The.Players.Local[ResourceType.Crystal];
            this.wood = The.Players.Local[ResourceType.Wood];
        }
        else
        {
            this.crystal = 0;
            this.wood = 0;
        }

        if (Session.Save != null && Session.Save.CurrentCampaign != GameCampaign.None)
        {
            this.gold = Session.Save.CurrentGold;
        }
        
        this.evnt = evnt;
        if (Session.CurrentLevel != null)
        {
            this.levelName = Session.CurrentLevel.Name;
            this.levelIndex = Session.CurrentLevel.Index;
        }

        this.time = Time.realtimeSinceStartup;
        this.sceneTime = Time.time;

    }

    /// <summary>
    /// Overrides the inherited Request url with the configured statistics path.
    /// </summary>
    public override string url
    {
        get { return GlobalSetup.StatisticsPath; }
    }
}

/// <summary>
/// Stores difficulty and finish state by name, along with the time spent as passed.
/// </summary>
class LevelFinish : GameStat
{
    public string finishState;
    public string difficulty;
    public float timeSpent;

    public LevelFinish(DifficultyLevel difficultyLevel, FinishState isWinner, float timespent)
        : base("level_finish")
    {
        this.difficulty = difficultyLevel.ToString();
        this.finishState = isWinner.ToString();
        this.timeSpent = timespent;
    }
}

public class Research : GameStat
{
    public string whatResearched;
    public string player;

    public Research(string whatResearched, Player player) : base("research")
    {
        this.whatResearched = whatResearched;
        this.player = player.ToString();
    }
}

public class BuildingBuilt : GameStat
{
    public string building;
    public int level;
    public float x;
    public string player;

    public BuildingBuilt(string building, int level, float x, Player player) : base("building_built")
    {
        this.building = building;
        this.level = level;
        this.x = x;
        this.player = player.ToString();
    }
}

/// <summary>
/// Also stores the player by name, the same way Research, BuildingBuilt and UnitBuiltStat do.
/// </summary>
public class SpellCast : GameStat
{
    public string spellName;
    public string player;

    public SpellCast(string spellName, Player player) : base("spell_cast")
    {
        this.spellName = spellName;
        this.player = player.ToString();
    }
}

public class UnitBuiltStat : GameStat
{
    public string unitName;
    public string player;

    public UnitBuiltStat(string unitName, Player player) : base("unit_build")
    {
        this.unitName = unitName;
        this.player = player.ToString();
    }
}

/// <summary>
/// Built with the int constructor, so crystal and wood stay 0. Its url override returns the same
/// path as GameStat's.
/// </summary>
public class PanelOpened : GameStat
{
    public string panel;

    public PanelOpened(string panel)
        : base(0)
    {
        this.evnt = "panel_opened";
        this.panel = panel;
    }

    public override string url
    {
        get { return GlobalSetup.StatisticsPath; }
    }
}

public class MainMenuLoading : GameStat
{
    public MainMenuLoading() : base("loading")
    {
    }
}
