// Stand-in for the game's server: the REST paths the client calls, in the JSON shapes its request and response classes have
// (objects carry the "_t" type hint the client's JsonReader reads them by), with every user's data kept in memory.
// It takes no payments: a payment link stays unpaid and wealth changes only by the game's own reported transactions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal sealed class Server
    {
        private const int MaxDevicesPerAccount = 5;
        private const int MaxLives = 3;
        private const int LifeToRubyRatio = 5; // rubies a life costs (RubySetup.LifeToRubyRatio)
        internal static int LifeIncomeDelay = 1800; // seconds a missing life takes to come back (--life-delay N)
        private const int GiftsInterval = 86400;
        private const int OnlineSeconds = 60;
        private const int ChatLines = 50;

        private readonly object sync = new object();
        private readonly string baseUrl;
        private readonly Dictionary<string, User> usersByKey = new Dictionary<string, User>();
        private readonly Dictionary<string, User> usersByEmail = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, User> usersByToken = new Dictionary<string, User>();
        private readonly Dictionary<string, List<JsonObject>> chatRooms = new Dictionary<string, List<JsonObject>>();
        private readonly Dictionary<string, LobbyEntry> lobby = new Dictionary<string, LobbyEntry>();
        private readonly Dictionary<string, JsonObject> games = new Dictionary<string, JsonObject>();
        private readonly Dictionary<long, JsonObject> payments = new Dictionary<long, JsonObject>();
        private readonly List<string> statistics = new List<string>();
        private readonly List<Duel> duels = new List<Duel>();
        private long nextId = 1;

        public Server(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        private sealed class User
        {
            public long Id;
            public string Key;
            public string Uid;
            public string Method;
            public string Email;
            public string Password;
            public readonly HashSet<string> Devices = new HashSet<string>();
            public string Nick = string.Empty;
            public string LastName = string.Empty;
            public string Photo = string.Empty;
            public string Gender = string.Empty;
            public int Age;
            public string Lang = string.Empty;
            public long Rating = 1200;
            public JsonObject Save;
            public string SaveData;
            public readonly Dictionary<string, int> Wealth = new Dictionary<string, int> { { "RUBIES", 10 }, { "PREMIUM_ACCOUNT", 0 }, { "LIVES", MaxLives } };
            public DateTime LivesTimer = DateTime.UtcNow;
            public readonly List<JsonObject> Transactions = new List<JsonObject>();
            public readonly List<string> Items = new List<string>();
            public readonly List<JsonObject> Friends = new List<JsonObject>();
            public readonly List<JsonObject> Gifts = new List<JsonObject>();
            public DateTime LastGiftSent = DateTime.MinValue;
            public readonly List<string> ReportedBonuses = new List<string>();
            public DateTime BonusDate = DateTime.MinValue;
            public int BonusDay;
            public readonly List<string> Referrers = new List<string>();
            public readonly List<JsonObject> Shares = new List<JsonObject>();
            public readonly Dictionary<string, int> Campaigns = new Dictionary<string, int>();
            public readonly Queue<JsonObject> Commands = new Queue<JsonObject>();
            public DateTime LastSeen = DateTime.UtcNow;
        }

        private sealed class LobbyEntry
        {
            public string Token;
            public User User;
            public int Protocol;
            public string GameId;
            public bool IsHost;
            public User Opponent;
        }

        private sealed class Duel
        {
            public long Id;
            public User Host;
            public User Guest;
            public int Protocol;
            public string GameId;
            public string Status;
        }

        // Paths outside /rest/: the lobby list, the asset bundles' list, the stats and benchmark posts, the page a payment link opens.
        public Reply Plain(string path, string query, string body)
        {
            lock (sync)
            {
                string file = path.Substring(path.LastIndexOf('/') + 1);
                if (file.StartsWith("lobby") && file.EndsWith(".json"))
                {
                    string version = file.Substring(5, file.Length - 10);
                    var host = new JsonObject { ["url"] = baseUrl + "adlobby" + version, ["w"] = 1 };
                    return Reply.Json(new JsonObject { ["s"] = new JsonArray(host) }.ToJsonString());
                }
                // The asset bundles' host: files.txt lists the bundles (pack and size a line) that it holds; it holds none,
                // the players it serves have every scene in their build.
                if (path.StartsWith("/content/") && file == "files.txt")
                    return Reply.Text(string.Empty);
                if (path.EndsWith("/stats/stats.php") || path.EndsWith("/benchmark/benchmark.php"))
                {
                    statistics.Add(path + query + " " + body);
                    return Reply.Text("OK");
                }
                if (path.StartsWith("/payment/"))
                {
                    long id;
                    JsonObject payment;
                    if (long.TryParse(file, out id) && payments.TryGetValue(id, out payment))
                        return Reply.Text("Payment " + id + " (" + payment["type"] + "): this stand-in of the game's server takes no payments, it stays " + payment["status"] + ".");
                }
                return new Reply { Status = 404, Body = "Not found", ContentType = "text/plain; charset=utf-8" };
            }
        }

        public void Statistics(string packet)
        {
            lock (sync)
                statistics.Add(packet);
        }

        // A signed REST call: `method` is the request's url (AuthRequest "account/<method>", "save", "wealth/info" ...).
        public Reply Rest(string method, string body, string loginToken)
        {
            JsonNode json;
            try
            {
                json = string.IsNullOrWhiteSpace(body) ? new JsonObject() : JsonNode.Parse(body);
            }
            catch (JsonException)
            {
                return Reply.Error(400, "InvalidArguments");
            }
            JsonObject data = json as JsonObject ?? new JsonObject();

            lock (sync)
            {
                if (method == "account/register" || method == "account/changeUid" || method == "account/playerInfo")
                    return WithUser(loginToken, user => Account(method, user, loginToken, data));
                if (method.StartsWith("account/"))
                    return Auth(method.Substring(8), data);

                User user;
                if (string.IsNullOrEmpty(loginToken) || !usersByToken.TryGetValue(loginToken, out user))
                    return Reply.Error(401, "AuthenticationException");
                user.LastSeen = DateTime.UtcNow;
                RefillLives(user);

                if (method.StartsWith("game/game/"))
                    return GameStatus(user, method.Substring(10), data);
                switch (method)
                {
                    case "save/info": return SaveInfo(user);
                    case "save/load": return SaveLoad(user);
                    case "save": return SaveProgress(user, data);
                    case "wealth/info": return WealthInfo(user);
                    case "wealth": return ReportTransactions(user, json as JsonArray ?? data["transactions"] as JsonArray);
                    case "wealth/addItem": return AddItem(user, data);
                    case "payment": return InitPayment(user, data);
                    case "integration/getFriends": return Friends(user);
                    case "integration/syncFriends": return SyncFriends(user, json as JsonArray ?? data["friends"] as JsonArray);
                    case "integration/syncMyInfo": return SyncMyInfo(user, data);
                    case "integration/friendInfo": return FriendInfo(data);
                    case "integration/isFriendsOnline": return FriendsOnline(user);
                    case "integration/isFriendsRegistered": return FriendsRegistered(data);
                    case "integration/gift": return Gift(user, data);
                    case "integration/referral": return Referral(user, data);
                    case "integration/shareLevel":
                    case "integration/unlock": return Share(user, method, data);
                    case "integration/duel": return DuelCreate(user, data);
                    case "integration/duel/invite": return DuelInvite(user);
                    case "integration/duel/accept": return DuelAnswer(user, data, true);
                    case "integration/duel/deny": return DuelAnswer(user, data, false);
                    case "integration/duel/start": return DuelState(user, "Started");
                    case "integration/duel/finish": return DuelState(user, "Finished");
                    case "integration/duel/cancel": return DuelState(user, "Canceled");
                    case "bonus/report": return BonusReport(user, data);
                    case "ping": return Ping(user);
                    case "chat/get": return Chat(user, data, false);
                    case "chat/send": return Chat(user, data, true);
                    case "game/lvlDone": return LevelDone(user, data);
                    case "game/askForGame": return AskForGame(user, data);
                    case "game/checkGame": return CheckGame(data);
                    case "game/cancelGame": return CancelGame(data);
                }
                return Reply.Error(404, "UnknownMethod");
            }
        }

        private Reply WithUser(string loginToken, Func<User, Reply> action)
        {
            User user;
            if (string.IsNullOrEmpty(loginToken) || !usersByToken.TryGetValue(loginToken, out user))
                return Reply.Error(401, "AuthenticationException");
            user.LastSeen = DateTime.UtcNow;
            return action(user);
        }

        private static string Str(JsonObject data, string name)
        {
            JsonNode node = data[name];
            if (node == null) return string.Empty;
            JsonValue value = node as JsonValue;
            string text;
            if (value != null && value.TryGetValue(out text)) return text;
            return node.ToJsonString();
        }

        private static long Num(JsonObject data, string name)
        {
            JsonNode node = data[name];
            if (node == null) return 0;
            long number;
            if (node is JsonValue value && value.TryGetValue(out number)) return number;
            double real;
            if (node is JsonValue other && other.TryGetValue(out real)) return (long)real;
            long.TryParse(Str(data, name), out number);
            return number;
        }

        private static bool Bool(JsonObject data, string name)
        {
            JsonNode node = data[name];
            bool flag;
            return node is JsonValue value && value.TryGetValue(out flag) && flag;
        }

        private static string Ok()
        {
            return "{}";
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        // account/<method> (msa, fba, vka ... EMPTY) and account/deviceauth: the partner's user id, or the e-mail and password
        // stored by a login, name the account; a LoginToken answers, or LoginCredentialsWrong / TooManyDevices / InvalidArguments.
        private Reply Auth(string method, JsonObject data)
        {
            string uid = Str(data, "uid");
            string email = Str(data, "email");
            string password = Str(data, "password");
            if (method == "deviceauth")
                method += ":" + Str(data, "partner");
            string key = method + ":" + uid;

            User user;
            if (!string.IsNullOrEmpty(email))
            {
                if (!usersByEmail.TryGetValue(email, out user) || user.Password != password)
                    return Reply.Error(403, "LoginCredentialsWrong");
                if (!user.Devices.Contains(key))
                {
                    if (user.Devices.Count >= MaxDevicesPerAccount)
                        return Reply.Error(403, "TooManyDevices");
                    user.Devices.Add(key);
                }
            }
            else if (string.IsNullOrEmpty(uid))
            {
                return Reply.Error(400, "InvalidArguments");
            }
            else if (!usersByKey.TryGetValue(key, out user))
            {
                user = new User { Id = nextId++, Key = key, Uid = uid, Method = method };
                user.Devices.Add(key);
                usersByKey[key] = user;
            }

            string token = Guid.NewGuid().ToString("N");
            usersByToken[token] = user;
            user.LastSeen = DateTime.UtcNow;
            double giftAfter = Math.Max(0, GiftsInterval - (DateTime.UtcNow - user.LastGiftSent).TotalSeconds);
            return Reply.Json(new JsonObject
            {
                ["_t"] = "LoginToken",
                ["loginToken"] = token,
                ["data"] = Str(data, "data"),
                ["bonuses"] = DayBonus(user),
                ["giftAfter"] = giftAfter
            }.ToJsonString());
        }

        private Reply Account(string method, User user, string token, JsonObject data)
        {
            switch (method)
            {
                case "account/register":
                {
                    string email = Str(data, "email");
                    string password = Str(data, "password");
                    if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                        return Reply.Error(400, "InvalidArguments");
                    User owner;
                    if (usersByEmail.TryGetValue(email, out owner) && owner != user)
                        return Reply.Error(409, "EmailAlreadyRegistered");
                    if (!string.IsNullOrEmpty(user.Email))
                        usersByEmail.Remove(user.Email);
                    user.Email = email;
                    user.Password = password;
                    usersByEmail[email] = user;
                    return Reply.Json(new JsonObject
                    {
                        ["_t"] = "LoginToken",
                        ["loginToken"] = token,
                        ["data"] = string.Empty,
                        ["bonuses"] = new JsonArray(),
                        ["giftAfter"] = 0
                    }.ToJsonString());
                }
                case "account/changeUid":
                {
                    string uid = Str(data, "uid");
                    string key = user.Method + ":" + uid;
                    User owner;
                    bool success = !string.IsNullOrEmpty(uid) && (!usersByKey.TryGetValue(key, out owner) || owner == user);
                    if (success)
                    {
                        usersByKey.Remove(user.Key);
                        user.Devices.Remove(user.Key);
                        user.Key = key;
                        user.Uid = uid;
                        user.Devices.Add(key);
                        usersByKey[key] = user;
                    }
                    return Reply.Json(new JsonObject { ["_t"] = "ChangeUidResponse", ["success"] = success }.ToJsonString());
                }
                default:
                    return Reply.Json(new JsonObject
                    {
                        ["_t"] = "PlayerInfoResponse",
                        ["rating"] = user.Rating,
                        ["leagueId"] = 0,
                        ["division"] = 0,
                        ["nick"] = user.Nick,
                        ["photo"] = user.Photo
                    }.ToJsonString());
            }
        }

        private static Reply SaveInfo(User user)
        {
            if (user.Save == null)
                return Reply.Error(404, "NoSavesFound");
            return Reply.Json(user.Save.ToJsonString());
        }

        private static Reply SaveLoad(User user)
        {
            if (user.SaveData == null)
                return Reply.Error(404, "NoSavesFound");
            return Reply.Text(user.SaveData);
        }

        // save: refused with NewerSaveExists when the server holds a save the client has not seen (lastSaveHash).
        private Reply SaveProgress(User user, JsonObject data)
        {
            string lastSaveHash = Str(data, "lastSaveHash");
            if (user.Save != null && Str(user.Save, "saveHash") != lastSaveHash)
                return Reply.Error(409, "NewerSaveExists");
            string hash = Str(data, "currentSaveHash");
            if (string.IsNullOrEmpty(hash))
                hash = Guid.NewGuid().ToString("N");
            user.SaveData = Str(data, "data");
            user.Save = new JsonObject
            {
                ["_t"] = "SaveLogInfo",
                ["description"] = Str(data, "desc"),
                ["saveHash"] = hash,
                ["createdAt"] = Now(),
                ["format"] = Num(data, "format")
            };
            return Reply.Json(user.Save.ToJsonString());
        }

        // The lives timer: while lives are missing, one comes back LifeIncomeDelay seconds after the last one did.
        private static void RefillLives(User user)
        {
            while (user.Wealth["LIVES"] < MaxLives && (DateTime.UtcNow - user.LivesTimer).TotalSeconds >= LifeIncomeDelay)
            {
                user.Wealth["LIVES"]++;
                user.LivesTimer = user.LivesTimer.AddSeconds(LifeIncomeDelay);
            }
        }

        private static int SecondsTillNextLife(User user)
        {
            if (user.Wealth["LIVES"] >= MaxLives)
                return 0;
            return Math.Max(0, LifeIncomeDelay - (int)(DateTime.UtcNow - user.LivesTimer).TotalSeconds);
        }

        private static Reply WealthInfo(User user)
        {
            var list = new JsonArray();
            foreach (var pair in user.Wealth)
            {
                list.Add(new JsonObject
                {
                    ["_t"] = "W",
                    ["type"] = pair.Key,
                    ["balance"] = pair.Value,
                    ["secondsTillNext"] = pair.Key == "LIVES" ? SecondsTillNextLife(user) : 0
                });
            }
            return Reply.Json(list.ToJsonString());
        }

        // wealth: the game's own transactions (type, delta, balance, txType). Purchase credits are not taken: nothing was paid here.
        private static Reply ReportTransactions(User user, JsonArray transactions)
        {
            if (transactions == null)
                return Reply.Error(400, "InvalidArguments");
            foreach (JsonNode node in transactions)
            {
                JsonObject tx = node as JsonObject;
                if (tx == null) continue;
                user.Transactions.Add((JsonObject)tx.DeepClone());
                string type = Str(tx, "type");
                string txType = Str(tx, "txType");
                int delta = (int)Num(tx, "delta");
                if (!user.Wealth.ContainsKey(type))
                    continue;
                if (delta > 0 && (txType == "PurchaseRubies" || txType == "PurchasePremium"))
                    continue;
                int balance = Math.Max(0, user.Wealth[type] + delta);
                if (type == "LIVES")
                {
                    if (user.Wealth["LIVES"] >= MaxLives && balance < MaxLives || txType == "LifeIncomeByTimer")
                        user.LivesTimer = DateTime.UtcNow;
                    balance = Math.Min(MaxLives, balance);
                }
                if (type == "PREMIUM_ACCOUNT")
                    balance = Math.Min(1, balance);
                user.Wealth[type] = balance;
                // lives bought for rubies: the client reports the rubies and adds the lives only locally
                if (type == "RUBIES" && txType == "PurchaseLives" && delta < 0)
                    user.Wealth["LIVES"] = Math.Min(MaxLives, user.Wealth["LIVES"] - delta / LifeToRubyRatio);
            }
            return Reply.Json(Ok());
        }

        private static Reply AddItem(User user, JsonObject data)
        {
            user.Items.Add(Str(data, "itemId"));
            return Reply.Json(Ok());
        }

        private Reply InitPayment(User user, JsonObject data)
        {
            long id = nextId++;
            var payment = new JsonObject
            {
                ["_t"] = "Payment",
                ["externalLink"] = baseUrl + "payment/" + id,
                ["status"] = "UNPAID",
                ["type"] = Str(data, "type"),
                ["source"] = Str(data, "source"),
                ["time"] = Now(),
                ["id"] = id
            };
            payments[id] = payment;
            return Reply.Json(payment.ToJsonString());
        }

        private User FindByUid(string uid)
        {
            return usersByKey.Values.FirstOrDefault(u => u.Uid == uid);
        }

        private static bool Online(User user)
        {
            return (DateTime.UtcNow - user.LastSeen).TotalSeconds < OnlineSeconds;
        }

        private JsonObject FriendInfoOf(JsonObject friend, User registered)
        {
            var campaigns = new JsonObject();
            foreach (var pair in registered.Campaigns)
                campaigns[pair.Key] = pair.Value;
            return new JsonObject
            {
                ["_t"] = "FriendInfo",
                ["uid"] = Str(friend, "uid"),
                ["name"] = string.IsNullOrEmpty(Str(friend, "name")) ? registered.Nick : Str(friend, "name"),
                ["lastName"] = string.IsNullOrEmpty(Str(friend, "lastName")) ? registered.LastName : Str(friend, "lastName"),
                ["photo"] = string.IsNullOrEmpty(Str(friend, "photo")) ? registered.Photo : Str(friend, "photo"),
                ["online"] = Online(registered),
                ["campaigns"] = campaigns
            };
        }

        // The user's synced friends that play the game.
        private Reply Friends(User user)
        {
            var list = new JsonArray();
            foreach (JsonObject friend in user.Friends)
            {
                User registered = FindByUid(Str(friend, "uid"));
                if (registered != null && registered != user)
                    list.Add(FriendInfoOf(friend, registered));
            }
            return Reply.Json(new JsonObject { ["_t"] = "GetFriendsResponse", ["friends"] = list }.ToJsonString());
        }

        private Reply SyncFriends(User user, JsonArray friends)
        {
            if (friends == null)
                return Reply.Error(400, "InvalidArguments");
            foreach (JsonNode node in friends)
            {
                JsonObject friend = node as JsonObject;
                if (friend == null) continue;
                string uid = Str(friend, "uid");
                user.Friends.RemoveAll(f => Str(f, "uid") == uid);
                user.Friends.Add((JsonObject)friend.DeepClone());
            }
            return Friends(user);
        }

        private static Reply SyncMyInfo(User user, JsonObject data)
        {
            if (!string.IsNullOrEmpty(Str(data, "name"))) user.Nick = Str(data, "name");
            if (!string.IsNullOrEmpty(Str(data, "photo"))) user.Photo = Str(data, "photo");
            user.Gender = Str(data, "gender");
            user.Age = (int)Num(data, "age");
            user.Lang = Str(data, "lang");
            return Reply.Json(Ok());
        }

        private Reply FriendInfo(JsonObject data)
        {
            User friend = FindByUid(Str(data, "uid"));
            if (friend == null)
                return Reply.Error(404, "UserNotFound");
            return Reply.Json(new JsonObject
            {
                ["_t"] = "FriendInfoResponse",
                ["name"] = friend.Nick,
                ["lastName"] = friend.LastName,
                ["livesAmount"] = friend.Wealth["LIVES"],
                ["online"] = Online(friend),
                ["rating"] = friend.Rating
            }.ToJsonString());
        }

        private static Reply Uids(IEnumerable<string> uids)
        {
            var list = new JsonArray();
            foreach (string uid in uids) list.Add(uid);
            return Reply.Json(new JsonObject { ["_t"] = "IsFriendsRegisteredResponse", ["uids"] = list }.ToJsonString());
        }

        private Reply FriendsOnline(User user)
        {
            return Uids(user.Friends.Select(f => Str(f, "uid")).Where(uid =>
            {
                User friend = FindByUid(uid);
                return friend != null && Online(friend);
            }).ToList());
        }

        private Reply FriendsRegistered(JsonObject data)
        {
            JsonArray uids = data["uids"] as JsonArray ?? new JsonArray();
            return Uids(uids.Select(n => n == null ? string.Empty : n.GetValue<string>()).Where(uid => FindByUid(uid) != null).ToList());
        }

        // gift: one gift (a life, up to the most lives) to each listed player, handed over by their next ping; one round a day.
        private Reply Gift(User user, JsonObject data)
        {
            if ((DateTime.UtcNow - user.LastGiftSent).TotalSeconds < GiftsInterval)
                return Reply.Error(429, "GiftTooEarly");
            JsonArray uids = data["uids"] as JsonArray ?? new JsonArray();
            foreach (JsonNode node in uids)
            {
                User friend = node == null ? null : FindByUid(node.GetValue<string>());
                if (friend == null || friend == user) continue;
                friend.Wealth["LIVES"] = Math.Min(MaxLives, friend.Wealth["LIVES"] + 1);
                friend.Gifts.Add(new JsonObject
                {
                    ["_t"] = "GiftResponse",
                    ["sender"] = user.Nick,
                    ["uid"] = user.Uid,
                    ["type"] = string.IsNullOrEmpty(Str(data, "giftType")) ? "LIFE" : Str(data, "giftType")
                });
            }
            user.LastGiftSent = DateTime.UtcNow;
            return Reply.Json(Ok());
        }

        private static Reply Referral(User user, JsonObject data)
        {
            user.Referrers.Add(Str(data, "uid"));
            return Reply.Json(Ok());
        }

        private static Reply Share(User user, string method, JsonObject data)
        {
            JsonObject share = (JsonObject)data.DeepClone();
            share["path"] = method;
            share["time"] = Now();
            user.Shares.Add(share);
            return Reply.Json(Ok());
        }

        private static JsonObject DuelCommand(Duel duel, bool isHost)
        {
            return new JsonObject
            {
                ["_t"] = "DuelCommand",
                ["duelStatus"] = duel.Status,
                ["isHost"] = isHost,
                ["gameId"] = duel.GameId,
                ["friendUid"] = isHost ? duel.Guest.Uid : duel.Host.Uid
            };
        }

        private Duel OpenDuelOf(User user)
        {
            return duels.LastOrDefault(d => (d.Host == user || d.Guest == user) && d.Status != "Finished" && d.Status != "Canceled" && d.Status != "Denied");
        }

        // integration/duel: invites a friend who plays; the friend hears of it through ping (DuelCommand) and duel/invite.
        private Reply DuelCreate(User user, JsonObject data)
        {
            User friend = FindByUid(Str(data, "uid"));
            bool success = friend != null && friend != user;
            if (success)
            {
                var duel = new Duel
                {
                    Id = nextId++,
                    Host = user,
                    Guest = friend,
                    Protocol = (int)Num(data, "protocolVersion"),
                    GameId = "duel" + nextId,
                    Status = "UnseenInvite"
                };
                duels.Add(duel);
                friend.Commands.Enqueue(DuelCommand(duel, false));
                user.Commands.Enqueue(DuelCommand(duel, true));
            }
            return Reply.Json(new JsonObject { ["_t"] = "DuelCreateResponse", ["success"] = success }.ToJsonString());
        }

        private Reply DuelInvite(User user)
        {
            Duel duel = duels.LastOrDefault(d => d.Guest == user && (d.Status == "UnseenInvite" || d.Status == "Waiting"));
            if (duel == null)
                return Reply.Error(404, "NoDuelInvite");
            duel.Status = "Waiting";
            return Reply.Json(new JsonObject
            {
                ["_t"] = "DuelInvite",
                ["id"] = duel.Id,
                ["uid"] = duel.Host.Uid,
                ["nick"] = duel.Host.Nick,
                ["photo"] = duel.Host.Photo,
                ["protocol"] = duel.Protocol,
                ["gameId"] = duel.GameId
            }.ToJsonString());
        }

        private Reply DuelAnswer(User user, JsonObject data, bool accept)
        {
            Duel duel = duels.LastOrDefault(d => d.Guest == user && (d.Status == "UnseenInvite" || d.Status == "Waiting"));
            if (duel == null)
                return Reply.Error(404, "NoDuelInvite");
            if (accept && data["protocol"] != null && Num(data, "protocol") != duel.Protocol)
                return Reply.Error(409, "WrongProtocol");
            duel.Status = accept ? "ReadyGame" : "Denied";
            duel.Host.Commands.Enqueue(DuelCommand(duel, true));
            if (accept)
                duel.Guest.Commands.Enqueue(DuelCommand(duel, false));
            return Reply.Json(Ok());
        }

        private Reply DuelState(User user, string status)
        {
            Duel duel = OpenDuelOf(user);
            if (duel == null)
                return Reply.Error(404, "NoDuel");
            duel.Status = status;
            User other = duel.Host == user ? duel.Guest : duel.Host;
            other.Commands.Enqueue(DuelCommand(duel, other == duel.Host));
            return Reply.Json(Ok());
        }

        // The day's bonus, once a day, the first time the user signs in or pings on a new day: the daily chain's gold as the
        // client's BonusSetup.ChainedRewards gives it (1000 to 5000), going on while the user comes every day.
        private static JsonArray DayBonus(User user)
        {
            DateTime today = DateTime.UtcNow.Date;
            if (user.BonusDate >= today)
                return new JsonArray();
            user.BonusDay = user.BonusDate == today.AddDays(-1) ? user.BonusDay + 1 : 0;
            user.BonusDate = today;
            return new JsonArray(new JsonObject
            {
                ["_t"] = "BonusResponse",
                ["bonusType"] = "PER_DAY_CHAINED",
                ["rewardType"] = "GOLD",
                ["completed"] = true,
                ["amount"] = (user.BonusDay % 5 + 1) * 1000,
                ["name"] = "daily_chained",
                ["day"] = user.BonusDay
            });
        }

        // bonus/report: a partner's bonus the page claims; the stand-in has no partner to check it with, so it is not completed.
        private static Reply BonusReport(User user, JsonObject data)
        {
            string bonusId = Str(data, "bonusId");
            user.ReportedBonuses.Add(bonusId);
            return Reply.Json(new JsonObject
            {
                ["_t"] = "BonusResponse",
                ["bonusType"] = "ONE_TIME",
                ["rewardType"] = "RUBIES",
                ["completed"] = false,
                ["amount"] = 0,
                ["name"] = bonusId,
                ["day"] = 0
            }.ToJsonString());
        }

        private static Reply Ping(User user)
        {
            var gifts = new JsonArray();
            foreach (JsonObject gift in user.Gifts) gifts.Add(gift);
            user.Gifts.Clear();
            var response = new JsonObject
            {
                ["_t"] = "PingResponse",
                ["gifts"] = gifts,
                ["sl"] = 0,
                ["bonuses"] = DayBonus(user)
            };
            if (user.Commands.Count > 0)
                response["command"] = user.Commands.Dequeue();
            return Reply.Json(response.ToJsonString());
        }

        // chat/get and chat/send: the lines of a room after the client's last position.
        private Reply Chat(User user, JsonObject data, bool send)
        {
            string room = Str(data, "rmNm");
            List<JsonObject> lines;
            if (!chatRooms.TryGetValue(room, out lines))
                chatRooms[room] = lines = new List<JsonObject>();
            if (send)
            {
                lines.Add(new JsonObject
                {
                    ["_t"] = "ChatMsg",
                    ["roomName"] = room,
                    ["id"] = nextId++,
                    ["name"] = user.Nick,
                    ["time"] = Now(),
                    ["text"] = Str(data, "msg"),
                    ["type"] = string.IsNullOrEmpty(Str(data, "type")) ? "Msg" : Str(data, "type")
                });
            }
            long pos = Num(data, "pos");
            var list = new JsonArray();
            foreach (JsonObject line in lines.Where(l => Num(l, "id") > pos).TakeLast(ChatLines))
                list.Add(line.DeepClone());
            return Reply.Json(list.ToJsonString());
        }

        private static Reply LevelDone(User user, JsonObject data)
        {
            if (Bool(data, "win"))
            {
                string campaign = Str(data, "campaign");
                int level = (int)Num(data, "level");
                int known;
                if (!user.Campaigns.TryGetValue(campaign, out known) || known < level)
                    user.Campaigns[campaign] = level;
            }
            return Reply.Json(Ok());
        }

        // game/askForGame: joins the ranked queue; two players of one protocol version make a game, the first one hosts.
        private Reply AskForGame(User user, JsonObject data)
        {
            foreach (var stale in lobby.Where(pair => pair.Value.User == user && pair.Value.GameId == null).Select(pair => pair.Key).ToList())
                lobby.Remove(stale);
            var entry = new LobbyEntry { Token = Guid.NewGuid().ToString("N"), User = user, Protocol = (int)Num(data, "protocolVersion") };
            LobbyEntry waiting = lobby.Values.FirstOrDefault(e => e.GameId == null && e.Protocol == entry.Protocol && e.User != user);
            if (waiting != null)
            {
                string gameId = "game" + nextId++;
                waiting.GameId = entry.GameId = gameId;
                waiting.IsHost = true;
                waiting.Opponent = user;
                entry.Opponent = waiting.User;
                games[gameId] = new JsonObject { ["host"] = waiting.User.Uid, ["client"] = user.Uid, ["status"] = "MATCHED" };
            }
            lobby[entry.Token] = entry;
            return Reply.Json(new JsonObject { ["_t"] = "PlayerToken", ["playerToken"] = entry.Token }.ToJsonString());
        }

        private Reply CheckGame(JsonObject data)
        {
            LobbyEntry entry;
            if (!lobby.TryGetValue(Str(data, "playerToken"), out entry))
                return Reply.Error(404, "UnknownPlayerToken");
            var status = new JsonObject
            {
                ["_t"] = "LobbyStatus",
                ["state"] = entry.GameId == null ? "WAITING" : "MATCHED_READY",
                ["queueSize"] = lobby.Values.Count(e => e.GameId == null)
            };
            if (entry.GameId != null)
            {
                status["gameId"] = entry.GameId;
                status["isHost"] = entry.IsHost;
                status["opponentInfo"] = new JsonObject
                {
                    ["_t"] = "OpponentInfoResponse",
                    ["name"] = entry.Opponent.Nick,
                    ["photo"] = entry.Opponent.Photo,
                    ["rating"] = entry.Opponent.Rating
                };
            }
            return Reply.Json(status.ToJsonString());
        }

        private Reply CancelGame(JsonObject data)
        {
            lobby.Remove(Str(data, "playerToken"));
            return Reply.Json(Ok());
        }

        // game/game/<gameId>/<started|finished>: the game's status; a finished ranked game moves both ratings.
        private Reply GameStatus(User user, string rest, JsonObject data)
        {
            string gameId = Str(data, "gameId");
            JsonObject game;
            if (string.IsNullOrEmpty(gameId) || !games.TryGetValue(gameId, out game))
                return Reply.Error(404, "UnknownGame");
            string status = Str(data, "status");
            if (status == "COMPLETE" && Str(game, "status") != "COMPLETE")
            {
                bool won = Bool(data, "isWinner");
                User host = FindByUid(Str(game, "host"));
                User client = FindByUid(Str(game, "client"));
                User winner = won ? user : (user == host ? client : host);
                User loser = winner == host ? client : host;
                if (winner != null) winner.Rating += 16;
                if (loser != null) loser.Rating = Math.Max(0, loser.Rating - 16);
                game["winner"] = winner == null ? string.Empty : winner.Uid;
                foreach (var done in lobby.Where(pair => pair.Value.GameId == gameId).Select(pair => pair.Key).ToList())
                    lobby.Remove(done);
            }
            game["status"] = status;
            game["path"] = rest;
            return Reply.Json(Ok());
        }
    }
}
