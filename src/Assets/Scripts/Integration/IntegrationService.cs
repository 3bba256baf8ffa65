/*
 * Keeps the player's session with the game server: it authenticates requests, reconciles the local
 * save with the server copy, tracks wealth (rubies, lives, enchants) and reports changes as queued
 * transactions, and handles friends, gifts, bonuses, duels, matchmaking, chat and share texts.
 * Startup runs StartSystemCoroutine, which picks a lobby host, then Init. Init creates the payment
 * service, reads wealth and pending transactions from PlayerPrefs and starts InitSystemCoroutine,
 * which waits for currentAuth and compares the local and remote hashes in saveState. Most server
 * calls go through a builder that returns null without currentAuth and wraps the request with the
 * auth data; SendPostRequest then sends it from a coroutine and passes the reply to a delegate.
 * Results go to the IntegrationCallback given to Init, while this object's own
 * OnAuthorizationSuccessSaveReady starts the ping loop that delivers bonuses, gifts and server
 * commands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Unity singleton component that serves as the game's PlayerWealth and as the IntegrationCallback
/// handed to each payment service it creates. Awake publishes the registered instance as
/// Session.IntegrationService, and several static helpers below reach it through that property
/// rather than through this.
/// </summary>
public class IntegrationService : SingletonScript, PlayerWealth, IntegrationCallback
{
    /// <summary>
    /// Holds the queue of bonuses that ShowGiftsAndBonusesPopup works through, and the gift timer
    /// that GiveGiftRequest restarts.
    /// </summary>
    public LoginData LoginData = new LoginData();

    public TextAsset publicKey;

    internal bool EnqueOnlineSave;

    /// <summary>
    /// Prefab that ShowMergeDialog instantiates. Its children must be named Button1 and Button2 and
    /// each must hold a child Label with a UILabel, because the dialog finds them by those names.
    /// </summary>
    public GameObject MergeDialog;
    public TextAsset OpenExternalUrlJS;

    /// <summary>
    /// Stays null until authorization succeeds. Every request builder below checks it and returns
    /// null when it is missing, and WrapRequest throws in that case.
    /// </summary>
    public AuthData currentAuth;

    /// <summary>
    /// Passed to each payment service created in Init and ReInitPayments or swapped in by
    /// SwitchPaymentSystem.
    /// </summary>
    private PurchaseCallback defaultPurchaseCallback = DefaultPurchaseCallback.PurchaseMade;

    /// <summary>
    /// Holds localSaveHash, the hash of the last local save, and remoteSaveHash, the last server
    /// hash this client knows about. The reconciliation in InitSystemCoroutine depends on how these
    /// two compare, and they are persisted under the "saveInfo" key.
    /// </summary>
    private SaveProgressState saveState = new SaveProgressState();
    
    /// <summary>
    /// Log of upload attempts created in Awake. SaveProgressCoroutine uses HasHash to recognise a
    /// server hash that came from one of this client's own earlier uploads.
    /// </summary>
    private SaveTransactions saveTransactions;

    /// <summary>
    /// Built lazily by GetMyInfo, or replaced by SyncMyInfoRequest. Once set, GetMyInfo returns it
    /// without rebuilding.
    /// </summary>
    internal FriendInfo myInfo;

    internal PlayerInfoResponse myPlayerInfo;

    /// <summary>
    /// Wealth transactions not yet accepted by the server. It is persisted under
    /// "wealthTransactions" and drained by ReportPaymentsCoroutine.
    /// </summary>
    private TransactionContainer transactionContainer = new TransactionContainer();

    /// <summary>
    /// Keeps uploads one at a time. Each upload sets a RealTimer of 5, and the reply handler clears
    /// it. A new upload waits while the timer is set and has not ended.
    /// </summary>
    private RealTimer saveTimer = null;

    /// <summary>
    /// Per wealth type, the timer until the next single unit of income. Update grants one unit when
    /// a timer ends and then drops the entry, so the schedule has to be re-armed through
    /// SetSecondsTilNextIncome.
    /// </summary>
    private Dictionary<WealthType,RealTimer>  incomeMap=new Dictionary<WealthType, RealTimer>();
    
    /// <summary>
    /// Null outside matchmaking and multiplayer games. PlayMultiplayerGame and WaitDuel set it, and
    /// StopGameCoroutine and CancelGameCoroutine clear it.
    /// </summary>
    internal MultiplayerState multiplayerState;

    private bool ready;

    /// <summary>
    /// ManualInit gives this an empty value, and Init replaces it with the one read from
    /// PlayerPrefs.
    /// </summary>
    private ServerSynchronizedWealth playerWealth;

    /// <summary>
    /// Known friends keyed by uid. UpdateFriends keeps it in line with the latest server or
    /// platform list.
    /// </summary>
    private Dictionary<string, FriendInfo> ourFriends = new Dictionary<string, FriendInfo>();

    internal IPaymentService paymentService;

    /// <summary>
    /// The game's listener, set by Init. The IntegrationCallback methods near the end forward to
    /// it.
    /// </summary>
    private IntegrationCallback callback;
    /// <summary>
    /// Lets the setup part of Init run once. Later calls only rebind the callback and report that
    /// the save is ready.
    /// </summary>
    private bool initialized = false;
    /// <summary>
    /// Id of the newest chat message received. It is sent with each chat request and advanced from
    /// each reply.
    /// </summary>
    private int lastChatPos;
    /// <summary>
    /// Set when the local save threw InvalidSaveException while loading. It steers every fallback
    /// path towards OnLoadFromBackup instead of keeping local data.
    /// </summary>
    private bool localSaveBroken;
    private List<GiftResponse> currentGifts;
    internal bool shownGiftPopup = false;
    internal bool GotAtLeastOneFriendInfo;
    /// <summary>
    /// Set when a ping fails with ServerOverloaded. It stretches the ping interval and makes
    /// GetChat return without a request.
    /// </summary>
    private bool lightMode;

    /// <summary>
    /// Returns false without a payment service instead of dereferencing a missing one.
    /// </summary>
    public bool IsFriendsSupported()
    {
        if (!Session.PaymentServiceExists())
        {
            Debug.Log("Payment Service is null => friends not supported :/");
            return false;
        }
        return paymentService.IsFriendsSupported();
    }

    /// <summary>
    /// Needs paymentService to be assigned, which Init or ReInitPayments does first.
    /// </summary>
    public string GetPartnerCurrencyIcon()
    {
        return paymentService.GetPartnerCurrencyIcon();
    }

    /// <summary>
    /// Needs paymentService to be assigned, as GetPartnerCurrencyIcon does.
    /// </summary>
    public string GetPartnerUrl()
    {
        return paymentService.GetPartnerUrl();
    }

    /// <summary>
    /// Returns an empty string without a payment service, so callers can test for an empty icon
    /// instead of null.
    /// </summary>
    public string GetPartnerShareIcon()
    {
        if (!Session.PaymentServiceExists())
        {
            return string.Empty;
        }
        return paymentService.GetPartnerShareIcon();
    }

    /// <summary>
    /// Reading never yields null. When no gifts have arrived, the getter hands out a new empty list
    /// that is not stored in the field.
    /// </summary>
    public List<GiftResponse> CurrentGifts
    {
        get { return currentGifts ?? new List<GiftResponse>(); }
        set { currentGifts = value; }
    }

    /// <summary>
    /// Gives playerWealth a non-null value before Init runs, so the wealth accessors work before
    /// the stored wealth is read.
    /// </summary>
    protected override void ManualInit()
    {
        playerWealth = new ServerSynchronizedWealth();
    }

    public bool Ready
    {
        get { return ready; }
        set { ready = value; }
    }

    public AuthData CurrentAuth
    {
        get { return currentAuth; }
        set { currentAuth = value; }
    }

    /// <summary>
    /// Gives an empty string when there is no payment service. Otherwise the price text comes from
    /// the payment service.
    /// </summary>
    public string GetItemPrice(ItemType type)
    {
        if (!Session.PaymentServiceExists())
        {
            Debug.Log("Payment Service is null => while getting item price " + type);
            return string.Empty;
        }
        return paymentService.GetItemPrice(type);
    }

    /// <summary>
    /// Reads the numeric price from the partner configuration rather than from the payment service,
    /// and returns 0 with a warning when the item has no entry.
    /// </summary>
    public float GetItemPriceFloat(ItemType type)
    {
        if (PartnerSetup.CurrentPartnerConfig.Prices.ContainsKey(type))
        {
            return PartnerSetup.CurrentPartnerConfig.Prices[type].price;
        }
        Debug.LogWarning("No price for: " + type + " Partner:" + PartnerSetup.Partner);
        return 0;
    }

    /// <summary>
    /// The instance is published as Session.IntegrationService only when RegisterSingleton
    /// succeeds. The save-transaction log and the anchor coroutine are set up either way.
    /// </summary>
    void Awake()
    {
        if (RegisterSingleton())
        {
            Session.IntegrationService = this;
        }

        saveTransactions = SaveTransactions.Create();
        StartCoroutine(UpdateAnchors());
    }

    /// <summary>
    /// Runs for the life of the component and calls UIOptimizedAnchor.OnResize after every 3-second
    /// wait.
    /// </summary>
    IEnumerator UpdateAnchors()
    {
        while (true)
        {
            yield return new WaitForSeconds(3);
            UIOptimizedAnchor.OnResize();
        }
    }

    /// <summary>
    /// Replaces the payment setup for another user uid. It removes the current
    /// AbstractPaymentService component, clears the auth and Ready, then creates, parses and
    /// initialises a new service for that uid. Running InitSystem again repeats the auth wait and
    /// the save reconciliation for the new identity. It needs callback, so Init must have run
    /// before.
    /// </summary>
    public void ReInitPayments(string uid)
    {
        Destroy(GetComponent<AbstractPaymentService>());
        currentAuth = null;
        Ready = false;
        paymentService = PaymentSystemFactory.CreatePaymentService(gameObject, defaultPurchaseCallback, this, uid, true);
        paymentService.ParseParams(uid);
        paymentService.Init(defaultPurchaseCallback, this, uid);
        callback.OnPaymentSystemInit();
        InitSystem();
    }
    /// <summary>
    /// Only the master instance acts. A repeat call binds the new callback to the existing payment
    /// service, reports the save as ready at once and tries to show pending popups, without
    /// authenticating again.
    /// </summary>
    public void Init(IntegrationCallback aCallback)
    {
        if (!Master)
        {
            return;
        }

        if (initialized)
        {
            this.callback = aCallback;
            paymentService.SetCallback(aCallback);
            aCallback.OnAuthorizationSuccessSaveReady();
            ShowGiftsAndBonusesPopup();
            return;
        }
        

        initialized = true;
        this.callback = aCallback;
        Debug.LogWarning("Integration service registered");
 
        // The service must exist before the prefs are read below, because GetPrefsKeyFor suffixes
        // each key with the client uid taken from the payment service.
        paymentService = PaymentSystemFactory.CreatePaymentService(gameObject, defaultPurchaseCallback, this, string.Empty, false);
        paymentService.ParseParams(string.Empty);

        // Replaces the wealth and the pending-transaction queue with the stored copies. ReadPrefs
        // returns fresh defaults when nothing is stored or the data fails its check.
        playerWealth = ReadPrefs<ServerSynchronizedWealth>("wealth");
        transactionContainer = ReadPrefs<TransactionContainer>("wealthTransactions");

        try
        {
            // A failing Init is logged and not rethrown, so the game callback and InitSystem still
            // run. The auth wait in InitSystemCoroutine then runs until its timeout.
            paymentService.Init(defaultPurchaseCallback, this, string.Empty);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }

        callback.OnPaymentSystemInit();
        InitSystem();
    }


    /// <summary>
    /// Adds the current auth data to an outgoing request and throws when there is none. The
    /// builders check currentAuth themselves and return null instead of reaching this throw.
    /// </summary>
    internal void WrapRequest(Request request)
    {
        if (currentAuth == null)
        {
            throw new Exception("Auth is null while wraping request: " + request);
        }
        currentAuth.WrapRequest(request);
    }

    void OnDisable()
    {
        if (!Master)
        {
            return;
        }
    }

    /// <summary>
    /// A non-empty hash first becomes the new localSaveHash, while the default empty string leaves
    /// it as it is. Wealth, the pending transactions and the save hashes are then written together,
    /// so the three stay in step.
    /// </summary>
    public void SaveCurrentState(string hash = "")
    {
        if (!string.IsNullOrEmpty(hash))
        {
            saveState.localSaveHash = hash;                
        }
        SaveToPrefs("wealth", playerWealth);
        SaveToPrefs("wealthTransactions", transactionContainer);
        SaveToPrefs("saveInfo", saveState);
    }


    public IPaymentService PaymentService
    {
        get { return paymentService; }
        set { paymentService = value; }
    }

    /// <summary>
    /// A null request, which the builders return when unauthorized, ends the coroutine without
    /// calling callback. A failed send is repeated once with the same WWWRequest, and callback then
    /// runs whether the repeat succeeded or not. Callers therefore decode the reply themselves, and
    /// decoding raises the server's Error exceptions.
    /// </summary>
    protected IEnumerator SendPostRequest(Request request, Action<WWWRequest> callback)
    {
        if (request == null)
        {
            yield break;
        }
        
        WWWRequest www = WWWRequestEncoder.EncodeRequestWWWPost(request);
        if (www == null)
        {
            yield break;
        }

        www.www.Send(request1 =>
        {
            if (request1.exception != null)
            {
                Debug.Log("Failed to process request to " + request.url + " error:" + request1.exception);
                www.www.Send(request2 =>
                {
                    if (request2.exception != null)
                    {
                        Debug.Log("Failed to re-process request to " + request.url + " error:" + request2.exception);
                        callback(www);
                    }
                    else
                    {
                        callback(www);
                    }
                });
            }
            else
            {
                callback(www);
            }
        });
    }

    /// <summary>
    /// Sends a request whose body is the encoded list. If encoding gives null, failed is called
    /// with null, so failed handlers must accept a null argument. After a first failure the
    /// wwwFallback flag of the failed request is flipped and the send repeated once; only a second
    /// failure reaches failed, and any success reaches callback.
    /// </summary>
    public IEnumerator SendPostRequestArray<T>(Request request, List<T> list, Action<WWWRequest> callback, Action<WWWRequest> failed)
    {
        WWWRequest www = WWWRequestEncoder.EncodeRequestWWWPostArray(request, list);
        if (www == null)
        {
            failed(null);
            yield break;
        }

        www.www.Send(request1 =>
        {
            if (request1.exception != null)
            {
                request1.wwwFallback = !request1.wwwFallback;
                www.www.Send(request2 =>
                {
                    if (request2.exception != null)
                    {
                        Debug.Log("Failed to process request to " + request.url + " error:" + request2.exception);
                        failed(www);
                    }
                    else
                    {
                        callback(www);
                    }
                });
            }
            else
            {
                callback(www);
            }
        });
    }

    protected IEnumerator SendPostRequestBytes(Request request, ResponseCallback callback)
    {
        WWWRequest www = WWWRequestEncoder.EncodeRequestWWWPost(request);

        www.www.Send(request1 =>
        {
            if (request1.exception != null)
            {
                Debug.Log("Failed to process request to " + request.url + " error:" + request1.exception);
            }
            callback(www);
        });
        yield break;
    }

    /// <summary>
    /// Does nothing while GameLogic.WasHacked is set, so tampered values are not written back.
    /// SaveRandom is set to the wealth key before serialising, and ReadPrefs sets the same key
    /// before reading, so both sides use the same key. Encryption is applied only when
    /// GlobalSetup.EncryptWealth is on, and ReadPrefs accepts both forms through AutoDecryptJson.
    /// </summary>
    private void SaveToPrefs<T>(string key, T data)
    {
        if (GameLogic.WasHacked)
        {
            Debug.LogError("Cannot save " + typeof (T).Name + " while hacking");
            return;
        }
        JsonHelper.SaveRandom = GlobalSetup.WealthKey;
        string json = Encryption.Serialize(data);

        PlayerPrefs.SetString(GetPrefsKeyFor(key), GlobalSetup.EncryptWealth ? Encryption.Encrypt(json) : json);
    }

    public void InitSystem()
    {
        StartCoroutine(InitSystemCoroutine());
    }

    /// <summary>
    /// Waits for authorization, then decides which save to use. It compares the local hash, the
    /// last known server hash and the server's current hash, and ends by loading the server save,
    /// uploading the local save, keeping the local save, or opening the merge dialog.
    /// </summary>
    private IEnumerator InitSystemCoroutine()
    {
        // The save hashes are read here rather than in Init, because the payment service, and with
        // it the client uid used in the prefs key, exists by now.
        saveState = ReadPrefs<SaveProgressState>("saveInfo");

        RealTimer authTimeout = new RealTimer(paymentService.GetAuthTimeout());
        // Polls once per frame until the auth arrives, something else sets Ready, or the payment
        // service's auth timeout ends.
        while (!authTimeout.IsEnded() && (currentAuth == null && !ready))
        {
            yield return null;
        }

        // Partners with AuthDisabled continue without auth. All others report the connection
        // failure and set Ready, so the rest of the game is not left waiting.
        if (currentAuth == null && !PartnerSetup.CurrentPartnerConfig.AuthDisabled)
        {
            Session.Log(Localization.Localize("ServerAuthorizationFailed"));
            callback.OnConnectionFailed("Failed to authorize");
            Ready = true;
            StatisticCollector.Error(LogType.Warning, "FailedToAuthorize", null, true);
            yield break;
        }

        StatisticCollector.PlayerAuthorized(currentAuth, saveState, playerWealth.Get(WealthType.RUBIES),
            paymentService.GetPartnerName());
        // A first run, with no local save at all, is reported to the payment service before the
        // save is loaded below.
        if (!SessionPlayer.HasSave())
        {
            paymentService.OnFirstRun();
        }

        SessionPlayer localProgress = null;
        string localDescription=string.Empty;
        try
        {
            // A missing local save clears localSaveHash, so the branch below treats the player as
            // having no local progress.
            localProgress = Session.LoadSave();
            localDescription = SessionPlayer.LoadDescription();
            if (localProgress == null)
            {
                Session.Log("Clearing local save");
                saveState.localSaveHash = null;
            }
        }
        catch (InvalidSaveException e)
        {
            // A corrupt local save is reported to the player, marked as broken and treated as
            // absent. The branches below then look for a backup instead of keeping it.
            Debug.LogError(e);
            Session.ShowMessageBox(Localization.Localize(e.error));
            localSaveBroken = true;
            saveState.localSaveHash = null;
        }
        // Transaction reporting needs an authenticated session, so it starts only for partners
        // that use auth.
        if (!PartnerSetup.CurrentPartnerConfig.AuthDisabled)
        {
            StartCoroutine(ReportPaymentsCoroutine());
        }

        // Without auth there is no server save to compare, so the local data is used and the game
        // is told the save is ready.
        if (PartnerSetup.CurrentPartnerConfig.AuthDisabled)
        {
            LoadLocalSave();
            callback.OnAuthorizationSuccessSaveReady();
            yield break;
        }

        // Falls back to a description built from the loaded save when none was stored. This
        // description is only used in statistics and in the merge dialog.
        if (localDescription == null && localProgress != null)
        {
            localDescription = localProgress.GetPackedNiceDescription();
        }

        // currentAuth is non-null here, because both the missing-auth case and the auth-disabled
        // case have returned, so this builder yields a real request.
        Request request = SaveInfoRequest();

        StartCoroutine(SendPostRequest(request, www1 =>
        {
            try
            {
                SaveLogInfo logInfo = WWWRequestEncoder.DecodeResponse<SaveLogInfo>(www1);
                Debug.LogWarning("Remote server version:" + logInfo.format);

                string message;
                // The server hash is captured before a version mismatch nulls logInfo, so the
                // statistics below still record what the server reported.
                string hash = logInfo.saveHash;

                // A server save in a format this client cannot read is treated as if the server
                // had no save.
                if (!SessionPlayer.IsValidSaveVersion(logInfo.format, out message))
                {
                    StatisticCollector.SaveInfo(saveState.localSaveHash, saveState.remoteSaveHash, 
                        hash, localDescription, "invalid_save_version");
                    logInfo = null;
                }

                Debug.LogWarning("Log info:" + logInfo);
                Debug.LogWarning("Local save info:" + saveState.localSaveHash);

                // Neither side has a usable save. A broken local save goes to backup recovery;
                // otherwise the game starts fresh.
                if (string.IsNullOrEmpty(saveState.localSaveHash) && logInfo == null)
                {
                    if (localSaveBroken)
                    {
                        StatisticCollector.SaveInfo(saveState.localSaveHash, saveState.remoteSaveHash,
                            hash, localDescription, "local_save_broken");
                        Session.Log("Local save is broken and no remote save, lets try to load backup");
                        callback.OnLoadFromBackup();
                    }
                    else
                    {
                        Session.Log("No saves at all, start from scrach");
                        StatisticCollector.SaveInfo(saveState.localSaveHash, saveState.remoteSaveHash,
                            hash, localDescription, "no_both_saves");
                        LoadLocalSave();
                        callback.OnAuthorizationSuccessSaveReady();
                    }
                }
                else if (string.IsNullOrEmpty(saveState.localSaveHash) && logInfo != null)
                {
                    // No local save but a valid server save, so the server copy is downloaded.
                    Session.Log("No local save - try to load Server save");
                    StatisticCollector.SaveInfo(saveState.localSaveHash, saveState.remoteSaveHash,
                        hash, localDescription, "no_local_save");
                    LoadServerSave(logInfo);
                }
                else if (logInfo != null && logInfo.saveHash == "overwrite" ||
                         logInfo != null && (!HasLocalProgress && HasRemoteProgress(logInfo)))
                {
                    // Reached when the server marks its save as "overwrite", or when local data is
                    // unchanged since the last sync and the server has moved on. Example: local A,
                    // last known A, server B, so the server wins.
                    Session.Log("Server -> Local");
                    StatisticCollector.SaveInfo(saveState.localSaveHash, saveState.remoteSaveHash,
                        hash, localDescription, "has_remote_progress");
                    LoadServerSave(logInfo);
                }
                else if (logInfo == null ||
                         (saveState.remoteSaveHash != saveState.localSaveHash &&
                          logInfo.saveHash == saveState.remoteSaveHash))
                {
                    // Reached when the server save is unusable, or when only the local side
                    // changed. Example: local C, last known B, server still B, so the local save
                    // is uploaded, forcing an overwrite when logInfo is null.
                    Debug.Log("Local->Server");
                    SessionPlayer save = Session.LoadSave();
                    Session.SaveToServer(logInfo == null);
                    StatisticCollector.SaveInfo(saveState.localSaveHash, saveState.remoteSaveHash,
                        hash, localDescription, "save_local_progress");
                    callback.OnAuthorizationSuccessSaveReady();
                    Ready = true;
                }
                else if (!HasRemoteProgress(logInfo))
                {
                    // The server hash still equals the last known one and local has not changed
                    // either, for example local, last known and server all A, so nothing needs to
                    // move.
                    Debug.Log("Use Local save (no newer save on server)");
                    StatisticCollector.SaveInfo(saveState.localSaveHash, saveState.remoteSaveHash,
                        hash, localDescription, "no_changes");
                    LoadLocalSave();
                    callback.OnAuthorizationSuccessSaveReady();
                }
                else if (HasLocalProgress && HasRemoteProgress(logInfo))
                {
                    //Show merge dialog 
                    StatisticCollector.SaveInfo(saveState.localSaveHash, saveState.remoteSaveHash,
                        hash, localDescription, "merge_dialog");
                    // Both sides changed since the last sync, for example local C, last known B
                    // and server D. The player chooses which one to keep in the merge dialog.
                    Debug.LogError("Local save hash: " + saveState.localSaveHash + "(" + localDescription +
                                   ") Remote server hash: " + logInfo.saveHash + " (" + logInfo.description +
                                   ") last known server hash: " + saveState.remoteSaveHash);
                    StartCoroutine(ShowMergeDialog(localProgress, localDescription, logInfo));
                }
                else
                {
                    StatisticCollector.SaveInfo(saveState.localSaveHash, saveState.remoteSaveHash,
                        hash, localDescription, "unknown_case");
                    Session.LogError("Unknown case");
                }
            }
            catch (Error e)
            {
                // The server has no save. A broken local save with backups goes to backup
                // recovery. A broken save without backups is deleted and the game starts fresh. An
                // intact save is kept as it is.
                if (e.error == "NoSavesFound")
                {
                    Ready = true;
                    StatisticCollector.SaveInfo(saveState.localSaveHash, saveState.remoteSaveHash,
                        string.Empty, localDescription, "no_remote_save");
                    if (localSaveBroken && SessionPlayer.GetSaveBackups().Count > 0)
                    {
                        Session.Log("Local save is broken and no remote save, lets try to load backup");
                        callback.OnLoadFromBackup();
                    }
                    else
                    {
                        if (localSaveBroken)
                        {
                            Session.Log("Local save is broken, no backups and no remote save, start from scrach");
                            SessionPlayer.DeleteLocalProgress();
                        }
                        callback.OnAuthorizationSuccessSaveReady();
                    }
                }
                else
                {
                    // Any other server error lets the game continue on local data, marking Ready
                    // so nothing waits on it.
                    Debug.LogError("Error while checking current save info:" + e);
                    Ready = true;
                    callback.OnAuthorizationSuccessSaveReady();
                }
            }
            catch (Exception e)
            {
                // Ready is set before rethrowing, so an unexpected failure in the reply handler
                // does not leave the service stuck as not ready.
                Debug.LogError("Exception:" + e);
                Ready = true;
                throw;
            }
        }));
    }

    /// <summary>
    /// Replaces the known friend list with the server's list through UpdateFriends, which also
    /// raises OnFriendsReceived. Decoding errors propagate out of the reply handler.
    /// </summary>
    public void StartFriendsRequest()
    {
        StartCoroutine(SendPostRequest(GetGetFriendsRequest(), www1 =>
        {
            try
            {
                GetFriendsResponse getFriendsResponse = WWWRequestEncoder.DecodeResponse<GetFriendsResponse>(www1);
                foreach (FriendInfo friend in getFriendsResponse.friends)
                {
                    Debug.Log("Friend:" + friend);
                }
                UpdateFriends(getFriendsResponse.friends);
            }
            catch (Exception)
            {
                throw;
            }
        }));
    }

    /// <summary>
    /// The gift timer restarts as soon as the request is started, without waiting for the reply,
    /// which is ignored. GetGiftRequest wraps without a null check, so this needs an authenticated
    /// session.
    /// </summary>
    public void GiveGiftRequest(List<FriendInfo> friends, GiftType giftType)
    {
        StartCoroutine(SendPostRequest(GetGiftRequest(friends, giftType), www1 =>
        {
        }));
        Debug.Log("AFTER GIFT SENT: "+RubySetup.GiftsInterval);
        LoginData.giftTimer = new Timer(RubySetup.GiftsInterval);
    }

    /// <summary>
    /// Marks GotAtLeastOneFriendInfo on the first non-null reply. A server Error is only logged,
    /// and responseCallback is not called in that case.
    /// </summary>
    public void GetFriendInfo(FriendInfo friend, Action<FriendInfoResponse> responseCallback)
    {
        StartCoroutine(SendPostRequest(GetGetFriendInfoRequest(friend.uid, paymentService.GetPartnerName()), www1 =>
        {
            try
            {
                FriendInfoResponse response = WWWRequestEncoder.DecodeResponse<FriendInfoResponse>(www1);
                if (response != null)
                {
                    GotAtLeastOneFriendInfo = true;
                }
                responseCallback(response);
            }
            catch (Error e)
            {
                Debug.LogError("Failed to receive friend info: " + friend + " error:" + e);
            }
        }));
    }

    private Request GetGetFriendInfoRequest(string uid, string source)
    {
        if (currentAuth == null)
        {
            return null;
        }
        GetFriendInfoRequest getFriendInfoRequest = new GetFriendInfoRequest(uid, source);
        WrapRequest(getFriendInfoRequest);
        return getFriendInfoRequest;
    }

    /// <summary>
    /// Bonuses marked completed are queued for display, and a popup is tried at once. The hosting
    /// page is notified through ReportBonusResponse whether the bonus was completed or not.
    /// </summary>
    public void ReportBonus(string bonusId)
    {
        StartCoroutine(SendPostRequest(GetBonusRequest(bonusId), delegate(WWWRequest www)
        {
            BonusResponse bonusResponse = WWWRequestEncoder.DecodeResponse<BonusResponse>(www);
            if (bonusResponse.completed)
            {
                LoginData.bonuses.Add(bonusResponse);
                ShowGiftsAndBonusesPopup();
            }
            ReportBonusResponse();
        }));

    }

    /// <summary>
    /// Static because popup callbacks invoke it, so it reaches the queue through
    /// Session.IntegrationService. A bonus leaves the queue only when ApplyBonusOnStartup reports
    /// it as applied.
    /// </summary>
    private static void OnCollectBonusResponse(BonusResponse bonusResponse)
    {
        if (ApplyBonusOnStartup(bonusResponse))
        {
            Session.IntegrationService.LoginData.bonuses.Remove(bonusResponse);
        }
    }

    /// <summary>
    /// The network protocol version travels with the invite, alongside the friend's uid.
    /// </summary>
    private Request CreateDuelRequest(string friendUid)
    {
        if (currentAuth == null)
        {
            return null;
        }

        Debug.LogWarning("Sending request to id: " + friendUid);
        DuelRequest duelCreateRequest = new DuelRequest(friendUid, GlobalSetup.NetworkProtocolVersion);

        WrapRequest(duelCreateRequest);
        return duelCreateRequest;
    }


    /// <summary>
    /// Only a reply with success set records the friend as the current duel partner in the GUI. Any
    /// other reply is logged.
    /// </summary>
    public void CreateDuel(string friendUid)
    {
        StartCoroutine(SendPostRequest(CreateDuelRequest(friendUid), delegate(WWWRequest request)
        {
            if (WWWRequestEncoder.DecodeResponse<DuelCreateResponse>(request).success)
            {
                Debug.Log("Duel created with friend: " + friendUid);
                GuiBase.SetDuelFriendUid(friendUid);
            }
            else
            {
                Debug.LogWarning("Problem with Duel response" + request);
            }
        }));
    }

    /// <summary>
    /// Builds the request that polls for a pending duel invitation, or returns null without auth.
    /// </summary>
    private Request GetDuelInvite()
    {
        if (currentAuth == null)
        {
            return null;
        }
        DuelGetInvite duelGetInvite = new DuelGetInvite();
        WrapRequest(duelGetInvite);

        return duelGetInvite;
    }

    /// <summary>
    /// A server Error is logged and action is not called, so callers see nothing for that poll.
    /// </summary>
    public void GetDuelInvite(Action<DuelInvite> action)
    {
        StartCoroutine(SendPostRequest(GetDuelInvite(), delegate(WWWRequest request)
        {
            try
            {
                action(WWWRequestEncoder.DecodeResponse<DuelInvite>(request));
            }
            catch (Error e)
            {
                Debug.LogError("Failed to get duel invite, error:" + e);
            }
        }));
    }

    /// <summary>
    /// The protocol version goes with the acceptance, as it does with the invite in
    /// CreateDuelRequest.
    /// </summary>
    private Request DuelAccept()
    {
        if (currentAuth == null)
        {
            return null;
        }
        DuelAccept duelAccept = new DuelAccept(GlobalSetup.NetworkProtocolVersion);
        WrapRequest(duelAccept);
        return duelAccept;
    }

    public void AcceptDuelRequest()
    {
        StartCoroutine(SendPostRequest(DuelAccept(), DuelAcceptResponse));
    }

    /// <summary>
    /// The reply content is ignored. Clearing the invitation uid closes the pending invite in the
    /// GUI.
    /// </summary>
    private static void DuelAcceptResponse(WWWRequest request)
    {
        Debug.Log("Sent duel accept");
        GuiBase.SetDuelInvitationFriendUid(null);
    }

    private Request DuelStart()
    {
        if (currentAuth == null)
        {
            return null;
        }
        DuelStart duelStart = new DuelStart();
        WrapRequest(duelStart);
        return duelStart;
    }

    /// <summary>
    /// The caller's callback receives the raw reply and decodes it itself.
    /// </summary>
    public void DuelStartRequest(Action<WWWRequest> callback)
    {
        StartCoroutine(SendPostRequest(DuelStart(), callback));
    }

    private Request DuelDeny()
    {
        if (currentAuth == null)
        {
            return null;
        }
        DuelDeny duelDeny = new DuelDeny();
        WrapRequest(duelDeny);
        return duelDeny;
    }

    public void DuelDenyRequest()
    {
        StartCoroutine(SendPostRequest(DuelDeny(), DuelDenyResponse));
    }

    /// <summary>
    /// Like DuelAcceptResponse, this clears the pending invitation whatever the server answered.
    /// </summary>
    private static void DuelDenyResponse(WWWRequest request)
    {
        Debug.Log("Sent duel deny");
        GuiBase.SetDuelInvitationFriendUid(null);
    }

    private Request DuelFinish()
    {
        if (currentAuth == null)
        {
            return null;
        }
        DuelFinish duelFinish = new DuelFinish();
        WrapRequest(duelFinish);
        return duelFinish;
    }

    public void DuelFinishRequest()
    {
        StartCoroutine(SendPostRequest(DuelFinish(), DuelFinishResponse));
    }

    /// <summary>
    /// Only logs. The finish message needs no GUI change.
    /// </summary>
    private static void DuelFinishResponse(WWWRequest request)
    {
        Debug.Log("Sent duel finish");
    }

    private Request DuelCancel()
    {
        if (currentAuth == null)
        {
            return null;
        }
        DuelCancel duelCancel = new DuelCancel();
        WrapRequest(duelCancel);
        return duelCancel;
    }

    public void DuelCancelRequest()
    {
        StartCoroutine(SendPostRequest(DuelCancel(), DuelCancelResponse));
    }

    /// <summary>
    /// Unlike accept and deny, cancel clears the duel partner uid rather than the invitation uid.
    /// </summary>
    private static void DuelCancelResponse(WWWRequest request)
    {
        Debug.Log("Sent duel cancel");
        GuiBase.SetDuelFriendUid(null);
    }

    /// <summary>
    /// Does nothing until Ready, and shows popups only outside a started game. Each call shows at
    /// most one popup, in this order: the first queued bonus, then the first received gift, then a
    /// one-off mass-gift prompt. Every popup's close action clears shownGiftPopup and calls this
    /// method again, so queued items appear one after another.
    /// </summary>
    internal void ShowGiftsAndBonusesPopup(IngamePopup prevPopupTransform = null)
    {
        if (!Ready)
        {
            return;
        }

        Action recheckGiftsAndBonuses = () =>
        {
            shownGiftPopup = false;
            ShowGiftsAndBonusesPopup();
        };
        if (The.gameLogic == null || !The.gameLogic.GameStarted)
        {
            if (Session.IntegrationService.LoginData.bonuses.Count > 0)
            {
                BonusResponse bonus = Session.IntegrationService.LoginData.bonuses[0];
                switch (bonus.bonusType)
                {
                    // A chained daily bonus leaves the queue at once, and its reward is applied
                    // only when the popup's action runs.
                    case BonusType.PER_DAY_CHAINED:
                        shownGiftPopup = true;
                        GuiBase.ShowDailyPopup(bonus,
                            () =>
                            {
                                OnCollectBonusResponse(bonus);
                                recheckGiftsAndBonuses();
                            }
                            );
                        Session.IntegrationService.LoginData.bonuses.Remove(bonus);

                        break;
                    case BonusType.PER_DAY:
                    case BonusType.ONE_TIME:
                    case BonusType.REFERRAL:
                    case BonusType.VIP:
                        switch (bonus.rewardType)
                        {
                            // Ruby bonuses are only displayed and removed here.
                            // ApplyBonusOnStartup applies nothing for rubies.
                            case RewardType.RUBIES:
                                shownGiftPopup = true;
                                GuiBase.ShowBonusRubyPopup(bonus, recheckGiftsAndBonuses);
                                Session.IntegrationService.LoginData.bonuses.Remove(bonus);
                                break;
                            // Stars, gold, lives and items are applied as the popup opens.
                            // OnCollectBonusResponse removes them from the queue only if that
                            // succeeded, otherwise they stay first in line for the next call.
                            case RewardType.STARS:
                                shownGiftPopup = true;
                                GuiBase.ShowBonusStarsPopup(bonus, recheckGiftsAndBonuses);
                                OnCollectBonusResponse(bonus);
                                break;
                            case RewardType.GOLD:
                                shownGiftPopup = true;
                                GuiBase.ShowBonusGoldPopup(bonus, recheckGiftsAndBonuses);
                                OnCollectBonusResponse(bonus);
                                break;
                            case RewardType.LIFE:
                                shownGiftPopup = true;
                                GuiBase.ShowBonusLifePopup(bonus, recheckGiftsAndBonuses);
                                OnCollectBonusResponse(bonus);
                                break;
                            case RewardType.ITEM:
                                shownGiftPopup = true;
                                GuiBase.ShowBonusArtifactPopup(bonus, recheckGiftsAndBonuses);
                                OnCollectBonusResponse(bonus);
                                break;
                        }
                        break;
                }
            }
            else if (CurrentGifts.Count > 0)
            {
                // The gift is removed through the CurrentGifts property; when gifts exist it
                // returns the stored list, so the removal sticks.
                GiftResponse gift = CurrentGifts[0];
                shownGiftPopup = true;
                GuiBase.ShowReceivedGiftPopup(gift, recheckGiftsAndBonuses);
                Session.IntegrationService.CurrentGifts.RemoveAt(0);
            }
            else if (LoginData.CanGiftsBeSentNow && !shownMassGiftRequest)
            {
                shownMassGiftRequest = true;
                shownGiftPopup = true;
                GuiBase.SendMassGift(recheckGiftsAndBonuses);
            }
        }
    }
    /// <summary>
    /// Static, so the mass-gift prompt is offered once per process across all instances.
    /// </summary>
    static bool shownMassGiftRequest = false;
    /// <summary>
    /// Gathers the localized candidates for the action, kind and campaign, and picks one with
    /// Random.Range(int, int), whose upper bound is exclusive. It then replaces each $key$
    /// placeholder with its value. Example: "levelUp" in HumanCampaign gives five candidates, an
    /// index from 0 to 4, and {"level":"7"} turns "$level$" into "7". The action and kind must
    /// produce at least one candidate, since the list is indexed without a check.
    /// </summary>
    internal string GetShareText(string action, KindKind kindtype, Campaign campaign, Dictionary<string, string> json_var)
    {
        List<string> messages = new List<string>();

        switch (action)
        {
            case "collect":
                if (kindtype == KindKind.Artifact)
                {
                    messages.Add(Localization.Localize("shareCollectArtifact01"));
                    messages.Add(Localization.Localize("shareCollectArtifact02"));
                    messages.Add(Localization.Localize("shareCollectArtifact03"));
                    messages.Add(Localization.Localize("shareCollectArtifact04"));
                }
                break;
            case "unlock":
                if (kindtype == KindKind.Spell)
                {
                    messages.Add(Localization.Localize("shareUnlockSpell01"));
                    messages.Add(Localization.Localize("shareUnlockSpell02"));
                    messages.Add(Localization.Localize("shareUnlockSpell03"));
                    messages.Add(Localization.Localize("shareUnlockSpell04"));
                }
                else if (kindtype == KindKind.Monster)
                {
                    messages.Add(Localization.Localize("shareUnlockMonster01"));
                    messages.Add(Localization.Localize("shareUnlockMonster02"));
                    messages.Add(Localization.Localize("shareUnlockMonster03"));
                    messages.Add(Localization.Localize("shareUnlockMonster04"));
                    messages.Add(Localization.Localize("shareUnlockMonster05"));
                    if (campaign == Campaign.NatureCampaign)
                    {
                        messages.Add(Localization.Localize("shareUnlockMonsterNature01"));
                    }
                }
                else if (kindtype == KindKind.Building)
                {
                    messages.Add(Localization.Localize("shareUnlockBuilding01"));
                    messages.Add(Localization.Localize("shareUnlockBuilding02"));
                    messages.Add(Localization.Localize("shareUnlockBuilding03"));
                    messages.Add(Localization.Localize("shareUnlockBuilding04"));
                }
                break;
            case "upgrade":
                if (kindtype == KindKind.Spell)
                {
                    messages.Add(Localization.Localize("shareUpgradeSpell01"));
                }
                else if (kindtype == KindKind.Monster)
                {
                    messages.Add(Localization.Localize("shareUpgradeMonster01"));
                }
                else if (kindtype == KindKind.Building)
                {
                    messages.Add(Localization.Localize("shareUpgradeBuilding01"));
                }
                break;
            case "levelUp":
                messages.Add(Localization.Localize("shareLevelUp01"));
                messages.Add(Localization.Localize("shareLevelUp02"));
                messages.Add(Localization.Localize("shareLevelUp03"));
                if (campaign == Campaign.HumanCampaign)
                {
                    messages.Add(Localization.Localize("shareLevelUpHuman01"));
                    messages.Add(Localization.Localize("shareLevelUpHuman02"));
                }
                break;
            case "win":
                if (campaign == Campaign.HumanCampaign)
                {
                    messages.Add(Localization.Localize("shareWinHuman01"));
                    messages.Add(Localization.Localize("shareWinHuman02"));
                    messages.Add(Localization.Localize("shareWinHuman03"));
                    messages.Add(Localization.Localize("shareWinHuman04"));
                }
                else if (campaign == Campaign.NatureCampaign)
                {
                    messages.Add(Localization.Localize("shareWinNature01"));
                    messages.Add(Localization.Localize("shareWinNature02"));
                    messages.Add(Localization.Localize("shareWinNature03"));
                }
                else
                {
                    messages.Add(Localization.Localize("shareWinNetwork01"));
                    messages.Add(Localization.Localize("shareWinNetwork02"));
                    messages.Add(Localization.Localize("shareWinNetwork03"));
                }
                break;
        }

        string message = messages[UnityEngine.Random.Range(0, messages.Count)];
        // Placeholders with no entry in json_var remain in the text unchanged.
        foreach (KeyValuePair<string, string> pair in json_var)
        {
            message = message.Replace('$' + pair.Key + '$', pair.Value);
        }
        return message;
    }

    /// <summary>
    /// Every matching branch adds exactly one title, so Count - 1 is 0 and Random.Range(0, 0)
    /// returns 0, which selects that single title. Placeholders are replaced as in GetShareText.
    /// </summary>
    internal string GetShareImageTitle(string action, KindKind kindtype, Campaign campaign, Dictionary<string, string> json_var)
    {
        List<string> titles = new List<string>();

        switch (action)
        {
            case "collect":
                if (kindtype == KindKind.Artifact)
                {
                    titles.Add(Localization.Localize("shareTitleCollectArtifact01"));
                }
                break;
            case "unlock":
                if (kindtype == KindKind.Spell)
                {
                    titles.Add(Localization.Localize("shareTitleUnlockSpell01"));
                }
                else if (kindtype == KindKind.Monster)
                {
                    titles.Add(Localization.Localize("shareTitleUnlockMonster01"));
                }
                else if (kindtype == KindKind.Building)
                {
                    titles.Add(Localization.Localize("shareTitleUnlockBuilding01"));
                }
                break;
            case "upgrade":
                if (kindtype == KindKind.Spell)
                {
                    titles.Add(Localization.Localize("shareTitleUpgradeSpell01"));
                }
                else if (kindtype == KindKind.Monster)
                {
                    titles.Add(Localization.Localize("shareTitleUpgradeMonster01"));
                }
                else if (kindtype == KindKind.Building)
                {
                    titles.Add(Localization.Localize("shareTitleUpgradeBuilding01"));
                }
                break;
            case "levelUp":
                titles.Add(Localization.Localize("shareTitleLevelUp01"));
                break;
            case "win":
                if (campaign == Campaign.HumanCampaign)
                {
                    titles.Add(Localization.Localize("shareTitleWinHuman01"));
                }
                else
                {
                    titles.Add(Localization.Localize("shareTitleWinNature01"));
                }
                break;
        }

        string title = titles[UnityEngine.Random.Range(0, titles.Count - 1)];
        foreach (KeyValuePair<string, string> pair in json_var)
        {
            title = title.Replace('$' + pair.Key + '$', pair.Value);
        }
        return title;
    }

    /// <summary>
    /// Same selection as GetShareImageTitle: one candidate per branch, index 0, then placeholder
    /// replacement.
    /// </summary>
    internal string GetShareButtonText(string action, KindKind kindtype, Campaign campaign, Dictionary<string, string> json_var)
    {
        List<string> buttonText = new List<string>();

        switch (action)
        {
            case "collect":
                if (kindtype == KindKind.Artifact)
                {
                    buttonText.Add(Localization.Localize("shareButtonCollectArtifact01"));
                }
                break;
            case "unlock":
                if (kindtype == KindKind.Spell)
                {
                    buttonText.Add(Localization.Localize("shareButtonUnlockSpell01"));
                }
                else if (kindtype == KindKind.Monster)
                {
                    buttonText.Add(Localization.Localize("shareButtonUnlockMonster01"));
                }
                else if (kindtype == KindKind.Building)
                {
                    buttonText.Add(Localization.Localize("shareButtonUnlockBuilding01"));
                }
                break;
            case "upgrade":
                if (kindtype == KindKind.Spell)
                {
                    buttonText.Add(Localization.Localize("shareButtonUpgradeSpell01"));
                }
                else if (kindtype == KindKind.Monster)
                {
                    buttonText.Add(Localization.Localize("shareButtonUpgradeMonster01"));
                }
                else if (kindtype == KindKind.Building)
                {
                    buttonText.Add(Localization.Localize("shareButtonUpgradeBuilding01"));
                }
                break;
            case "levelUp":
                buttonText.Add(Localization.Localize("shareButtonLevelUp01"));
                break;
            case "win":
                if (campaign == Campaign.HumanCampaign)
                {
                    buttonText.Add(Localization.Localize("shareButtonWinHuman01"));
                }
                else
                {
                    buttonText.Add(Localization.Localize("shareButtonWinNature01"));
                }
                break;
        }

        string text = buttonText[UnityEngine.Random.Range(0, buttonText.Count - 1)];
        foreach (KeyValuePair<string, string> pair in json_var)
        {
            text = text.Replace('$' + pair.Key + '$', pair.Value);
        }
        return text;
    }

    /// <summary>
    /// Evaluates a script call in the hosting web page to report that the bonus was handled.
    /// </summary>
    public void ReportBonusResponse()
    {
        Application.ExternalEval("ReportBonusResponse(\"OK\");");
    }

    private Request GetBonusRequest(string bonusId)
    {
        if (currentAuth == null)
        {
            return null;
        }
        BonusRequest bonusRequest = new BonusRequest(bonusId);
        WrapRequest(bonusRequest);

        return bonusRequest;
    }

    /// <summary>
    /// Sends only the uids of the chosen friends, together with the partner name and gift type.
    /// This builder wraps directly, so WrapRequest throws when currentAuth is null.
    /// </summary>
    private Request GetGiftRequest(List<FriendInfo> friends, GiftType giftType)
    {
        var uids = new List<string>();
        foreach (FriendInfo friend in friends)
        {
            uids.Add(friend.uid);
        }
        GiftRequest giftRequest = new GiftRequest(uids, paymentService.GetPartnerName(), giftType);
        WrapRequest(giftRequest);
        return giftRequest;
    }

    private Request GetGetFriendsRequest()
    {
        if (currentAuth == null)
        {
            return null;
        }
        GetFriendsRequest getFriendsRequest = new GetFriendsRequest();
        WrapRequest(getFriendsRequest);
        return getFriendsRequest;
    }

    /// <summary>
    /// Waits until the "Loader" scene is no longer the loaded level, so the popup is not attached
    /// during loading. Button1 shows the local description. Button2 shows the raw server
    /// description only to developers, and a localized "Loading" label to others until the server
    /// save arrives. The server save is downloaded meanwhile, and both buttons are wired at once,
    /// so either choice can be made before the download finishes.
    /// </summary>
    public IEnumerator ShowMergeDialog(SessionPlayer localProgress, string localDescr, SaveLogInfo remoteSaveInfo)
    {
        while (Application.loadedLevelName == "Loader")
        {
            yield return null;
        }
        Transform popup = NGUITools.AddChild(GuiBase.PanelCenter, MergeDialog).transform;
        // z of -100 places the popup in front of the panel's other widgets.
        popup.localPosition=new Vector3(0,0,-100);

        popup.FindChild("Button1").FindChild("Label").GetComponent<UILabel>().text = localProgress.GetNiceDescription(SessionPlayer.GetDescriptionFromText(localDescr));
        popup.FindChild("Button2").FindChild("Label").GetComponent<UILabel>().text = (GlobalSetup.Developer
            ? remoteSaveInfo.description
            : Localization.Localize("Loading"));

        SessionPlayer serverProgress = null;
        StartCoroutine(SendPostRequestBytes(LoadSaveRequest(), responseData =>
        {
            string realLocalHash;
            string safeSave = localProgress.GetSaveTextAndHash(out realLocalHash);
            string plainTextSave = localProgress.GetPlainSaceText();
            Debug.LogError("Real local save hash = " + realLocalHash + ". Text = " + plainTextSave + "\nProtected text: " + safeSave);
            
            // The save is decoded with the hash the server reported. A null result leaves Button2
            // showing its earlier text.
            serverProgress = SessionPlayer.LoadProgressFromBytes(remoteSaveInfo.saveHash, responseData.www.ResponseBytes());
            if (serverProgress != null)
            {
                string realHash;
                string safeServerSave = serverProgress.GetSaveTextAndHash(out realHash);
                string plainTextServerSave = serverProgress.GetPlainSaceText();
                Debug.LogError("Real server save hash = " + realHash + ". Plain Text = " + plainTextServerSave + "\nProtected text: " + safeServerSave);
                popup.FindChild("Button2").FindChild("Label").GetComponent<UILabel>().text = serverProgress.GetNiceDescription(SessionPlayer.GetDescriptionFromText(remoteSaveInfo.description));
                // Compares the plain save texts. Identical content resolves the dialog as local
                // without any click.
                if (plainTextSave == plainTextServerSave)
                {
                    Debug.LogError("Auto merge because of equal hash");
                    ResolveMergeDialogAsLocal(remoteSaveInfo, popup);
                }
            }
        }));


        UIEventListener.Get(popup.FindChild("Button1").gameObject).onClick =
            delegate(GameObject go)
            {
                ResolveMergeDialogAsLocal(remoteSaveInfo, popup);
            };
        UIEventListener.Get(popup.FindChild("Button2").gameObject).onClick =
            delegate(GameObject go)
            {
                ResolveMergeDialogAsServer(remoteSaveInfo, popup);
            };
    }

    /// <summary>
    /// Starts the server download, then marks the service ready, notifies the game and destroys the
    /// popup straight away. The download's own handler reports again when it finishes.
    /// </summary>
    private void ResolveMergeDialogAsServer(SaveLogInfo remoteSaveInfo, Transform popup)
    {
        LoadServerSave(remoteSaveInfo);
        //use Server save
        Ready = true;
        callback.OnAuthorizationSuccessSaveReady();
        NGUITools.DestroyImmediate(popup.gameObject);
    }

    /// <summary>
    /// Keeps the local save. UseLocalSave uploads it over the server copy before the popup is
    /// removed.
    /// </summary>
    private void ResolveMergeDialogAsLocal(SaveLogInfo remoteSaveInfo, Transform popup)
    {
        UseLocalSave(remoteSaveInfo);
        Ready = true;
        
        callback.OnAuthorizationSuccessSaveReady();
        NGUITools.DestroyImmediate(popup.gameObject);
        
    }

    /// <summary>
    /// The server's current hash becomes the last known remote hash, so the upload started by
    /// SaveToServer names the save it replaces.
    /// </summary>
    private void UseLocalSave(SaveLogInfo remoteSaveInfo)
    {
        saveState.remoteSaveHash = remoteSaveInfo.saveHash;
        Session.LoadSave();

        Session.SaveToServer(true);
        Ready = true;
    }

    /// <summary>
    /// Returns quietly when unauthorized, without any callback. A failed download keeps local data.
    /// A decoded save becomes Session.Save and is written locally, and a null one means start fresh
    /// or recover from backup. A decode exception re-uploads the local save, or recovers from
    /// backup when local is broken. Every path that reaches the decode step sets Ready.
    /// </summary>
    private void LoadServerSave(SaveLogInfo remoteSaveInfo)
    {
        Request loadSaveRequest = LoadSaveRequest();
        if (loadSaveRequest == null)
        {
            Debug.Log("loadSaveRequest == null");
            return;
        }
        StartCoroutine(SendPostRequestBytes(loadSaveRequest, responseData =>
        {
            // A transport error keeps the local save, with backup recovery if it is broken, and
            // does not touch the hashes.
            if (responseData.www.exception != null)
            {
                Debug.LogError("Keeping local progress, since server progress was not downloaded");
                LoadLocalSave();
                if (localSaveBroken)
                    callback.OnLoadFromBackup();
                else
                    callback.OnAuthorizationSuccessSaveReady();
                return;
            }
            //We have received new game
            Debug.Log("we don't have local changes but server has new save - download a save");
            try
            {
                SessionPlayer save = SessionPlayer.LoadProgressFromBytes(remoteSaveInfo.saveHash, responseData.www.ResponseBytes());
                // The server hash is recorded even when the save decodes to null, so the next
                // reconciliation treats that server state as already seen.
                saveState.remoteSaveHash = remoteSaveInfo.saveHash;
                if (save != null)
                {
                    Session.Save = save;
                    Session.Log("Server -> Local");
                    save.SaveProgress();
                    callback.OnAuthorizationSuccessSaveReady();
                }
                else if (localSaveBroken)
                {
                    callback.OnLoadFromBackup();
                }
                else
                {
                    Session.Log("No Server and Local save");
                    // Neither side has usable data, so the local files are removed and the game
                    // starts from a new save.
                    SessionPlayer.DeleteLocalProgress();
                    callback.OnAuthorizationSuccessSaveReady();
                }
                Ready = true;
            }
            catch (Exception e)
            {
                if (localSaveBroken)
                {
                    Debug.LogError("Loading from backup. Exception while reading save from server:" + e);
                    callback.OnLoadFromBackup();
                }
                else
                {
                    Debug.LogError("Loading local progress, since server progress is broken:"+e);
                    Session.LoadSave();
                    // The server copy could not be read, so the local save is pushed over it with
                    // an overwrite.
                    Session.SaveToServer(true);
                    callback.OnAuthorizationSuccessSaveReady();
                }
                Ready = true;
                
                
            }
        }
        ));
    }

    /// <summary>
    /// True when the server's hash differs from the last one this client synced. Example: last
    /// known A, server B gives true.
    /// </summary>
    private bool HasRemoteProgress(SaveLogInfo remoteSaveInfo)
    {
        return remoteSaveInfo.saveHash != saveState.remoteSaveHash;
    }

    /// <summary>
    /// True when the local save changed after the last sync. Example: local C, last known B gives
    /// true; both B gives false.
    /// </summary>
    private bool HasLocalProgress
    {
        get { return saveState.localSaveHash!=saveState.remoteSaveHash; }
    }

    /// <summary>
    /// 0 outside matchmaking. Otherwise it holds the queue size from the latest lobby poll in
    /// PlayGame.
    /// </summary>
    public long QueueSize
    {
        get { return multiplayerState != null ? multiplayerState.queueSize : 0; }
    }

    /// <summary>
    /// Loads nothing itself. It keeps whatever save Session already holds and marks the service as
    /// ready.
    /// </summary>
    private void LoadLocalSave()
    {
        Ready = true;
    }

    /// <summary>
    /// Builds the download request for the server save, or returns null without auth, which
    /// LoadServerSave checks for.
    /// </summary>
    private Request LoadSaveRequest()
    {
        if (currentAuth == null)
        {
            return null;
        }
        LoadSaveRequest loadSaveRequest = new LoadSaveRequest();
        WrapRequest(loadSaveRequest);
        return loadSaveRequest;
    }

    /// <summary>
    /// Reads the uid-suffixed key and falls back to the bare key when that is empty. A null decoded
    /// value or a FormatException gives a new T. SaveRandom and CheckSave are set before
    /// deserialising, so the integrity check runs. A check that fails during this read clears the
    /// hacking flag and returns defaults. A flag that was already set before the read stays set.
    /// Any other exception clears JsonHelper's path and returns defaults.
    /// </summary>
    T ReadPrefs<T>(string key) where T : new()
    {
        string savedInfo;
        try
        {
            string pkey = GetPrefsKeyFor(key);
            string value = PlayerPrefs.GetString(pkey);
            if (string.IsNullOrEmpty(value))
            {
                value = PlayerPrefs.GetString(key, null);
            }
            savedInfo = Encryption.AutoDecryptJson(value);
            if (savedInfo == null)
            {
                return new T();
            }
        }
        catch (FormatException e)
        {
            Debug.Log("Wrong Prefs format " + e);
            return new T();
        }
        JsonHelper.SaveRandom = GlobalSetup.WealthKey;
        JsonHelper.CheckSave = true;

        try
        {
            bool wasHacked = JsonHelper.WasHacked;
            T wealth = JsonReader.Deserialize<T>(savedInfo);

            if (wealth == null || JsonHelper.WasHacked)
            {
                
                // wasHacked was captured before deserialising, so only a failure caused by this
                // read is cleared. Example: false before and true after, so it is cleared; true
                // before stays true.
                if (!wasHacked && JsonHelper.WasHacked)
                {
                    JsonHelper.ClearHacking();
                }
                return new T();
            }

            return wealth;
        }
        catch (Exception e)
        {
            Debug.LogWarning(e);
            JsonHelper.ClearPath();
            return new T();
        }
    }

    /// <summary>
    /// Example: key "wealth" with client uid "123" gives "wealth123". Without a payment service the
    /// uid is empty and the bare key is used.
    /// </summary>
    private static string GetPrefsKeyFor(string key)
    {
        return string.Format("{0}{1}", key, Session.IntegrationService.GetClientUid());
    }

    /// <summary>
    /// Runs every 10 units of WaitForSeconds. Rounds with an empty queue or no network are skipped.
    /// The queue is copied so that transactions added during the request are not removed with it.
    /// On success only the sent items are removed and the state saved. On failure they stay queued
    /// for the next round, and the loop waits for each send before continuing.
    /// </summary>
    private IEnumerator ReportPaymentsCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(10);
            if (transactionContainer.transactionQueue.Count == 0 || Application.internetReachability == NetworkReachability.NotReachable)
            {
                continue;
            }
            List<Transaction> transactionsCopy = new List<Transaction>(transactionContainer.transactionQueue);
            ReportTransactionsRequest request = GetReportTransactionsRequest(transactionsCopy);
            yield return StartCoroutine(SendPostRequestArray(request, transactionsCopy, delegate(WWWRequest wwwRequest)
            {
                foreach (Transaction transaction in transactionsCopy)
                {
                    transactionContainer.transactionQueue.Remove(transaction);
                }
                SaveCurrentState();
            }, delegate(WWWRequest wwwRequest)
            {
                Debug.LogError("Request:" + wwwRequest + " error: [" + wwwRequest.www.exception + "]");
            }));
        }
    }

    /// <summary>
    /// Returns null without auth. Otherwise the request carries the same copied list that
    /// SendPostRequestArray encodes as the body.
    /// </summary>
    private ReportTransactionsRequest GetReportTransactionsRequest(List<Transaction> transactionsCopy)
    {
        if (currentAuth == null)
        {
            return null;
        }

        ReportTransactionsRequest request = new ReportTransactionsRequest(transactionsCopy);
        WrapRequest(request);
        return request;
    }

    /// <summary>
    /// The value is signed: Consume passes a negative amount, Add a positive one, and balance is
    /// the amount after the change. With no network reachable the transaction is sent at once and
    /// queued only if that send fails. With a network it is queued and persisted for
    /// ReportPaymentsCoroutine.
    /// </summary>
    public void ReportConsume(WealthType resourceType, int value, int balance, TransactionType txType)
    {
        Transaction transaction = new Transaction(resourceType, value, balance, txType);
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            List<Transaction> transactionsCopy = new List<Transaction>();
            transactionsCopy.Add(transaction);
            ReportTransactionsRequest request = GetReportTransactionsRequest(transactionsCopy);
            StartCoroutine(SendPostRequestArray(request, transactionsCopy, delegate(WWWRequest wwwRequest)
            {
            }, delegate(WWWRequest wwwRequest)
            {
                transactionContainer.transactionQueue.Add(transaction);
                Session.IntegrationService.SaveCurrentState();
            }));            
        }
        else
        {
            transactionContainer.transactionQueue.Add(transaction);
            Session.IntegrationService.SaveCurrentState();
        }
    }

    public bool Fits(WealthType resourceType, int value)
    {
        return playerWealth.Fits(resourceType, value);
    }

    /// <summary>
    /// Zero or negative amounts and a missing wealth object give false with no side effects. After
    /// a successful consume, rubies are reported to the session player, and the payment service,
    /// statistics and transaction queue each get the amount as a negative value, with the balance
    /// read after the change. OnRubiesChanged fires for any resource type.
    /// </summary>
    public bool Consume(WealthType resourceType, int value, TransactionType txType)
    {
        if (value <= 0)
        {
            return false;
        }
        if (playerWealth == null)
        {
            Debug.LogWarning("Player walth is null, while consuming " + resourceType + ": " + value);
            return false;
        }
        if (playerWealth.Consume(resourceType, value, txType))
        {
            if (resourceType == WealthType.RUBIES && Session.sessionPlayer != null)
            {
                Session.sessionPlayer.OnRubiesConsumed(value);
            }
            
            paymentService.OnWealthChanged(resourceType, playerWealth.Get(resourceType), -value, txType);
            StatisticCollector.ReportConsume(resourceType, -value, playerWealth.Get(resourceType), txType);
            ReportConsume(resourceType, -value, playerWealth.Get(resourceType), txType);
            OnRubiesChanged();
            return true;
        }
        return false;
    }


    /// <summary>
    /// Passes through to the synchronized wealth, so the time of the last heart increase is saved
    /// along with it.
    /// </summary>
    public DateTime LastHeartIncrease
    {
        get { return playerWealth.LastHeartIncrease; }
        set { playerWealth.LastHeartIncrease = value; }
    }

    /// <summary>
    /// Gives 0 with a warning while no wealth object exists, so early callers see an empty balance.
    /// </summary>
    public int Get(WealthType resourceType)
    {
        if (playerWealth == null)
        {
            Debug.LogWarning("playerWealth = null, while Getting " + resourceType);
            return 0;
        }
        return playerWealth.Get(resourceType);
    }

    /// <summary>
    /// Removes the enchant with no transaction report. GiveEnchant, by contrast, reports a change
    /// of 1 with balance 1 under PurchaseLives.
    /// </summary>
    public void RemoveEnchant(WealthType itemType)
    {
        playerWealth.RemoveEnchant(itemType);
        OnRubiesChanged();
    }

    public void GiveEnchant(WealthType itemType)
    {
        playerWealth.GiveEnchant(itemType);
        ReportConsume(itemType, 1, 1, TransactionType.PurchaseLives);
        OnRubiesChanged();
    }

    public bool HasEnchant(WealthType itemType)
    {
        if (playerWealth == null)
        {
            Debug.LogWarning("playerWealth = null, while checking Enchant " + itemType);
            return false;
        }
        return playerWealth.HasEnchant(itemType);
    }

    /// <summary>
    /// Lives are capped at RubySetup.MaxLives, so with a cap of 5, Set(LIVES, 8) stores 5.
    /// PREMIUM_ACCOUNT is an enchant flag: any positive amount grants it and 0 or less removes it.
    /// Set reports no transaction or statistics.
    /// </summary>
    public void Set(WealthType resourceType, int amount)
    {
        if (resourceType == WealthType.LIVES)
        {
            amount = Math.Min(amount, RubySetup.MaxLives);
        }
        if (resourceType == WealthType.PREMIUM_ACCOUNT)
        {
            if (amount > 0)
            {
                playerWealth.GiveEnchant(WealthType.PREMIUM_ACCOUNT);
            }
            else
            {
                playerWealth.RemoveEnchant(WealthType.PREMIUM_ACCOUNT);
            }            
        }
        else
        {
            playerWealth.Set(resourceType, amount);
        }
        OnRubiesChanged();
    }

    /// <summary>
    /// Changes the balance and tells the payment service, but queues no transaction and sends no
    /// statistics. Timer income in Update and ruby-to-life conversion use it.
    /// </summary>
    public void AddLocally(WealthType resourceType, int amount, TransactionType txType)
    {
        playerWealth.AddLocally(resourceType, amount, txType);
        paymentService.OnWealthChanged(resourceType, playerWealth.Get(resourceType), amount, txType);
        OnRubiesChanged();        
    }

    /// <summary>
    /// Unlike AddLocally, this reports to statistics and to the transaction queue but does not
    /// notify the payment service.
    /// </summary>
    public void Add(WealthType resourceType, int amount, TransactionType txType)
    {
        if (playerWealth == null)
        {
            Debug.LogWarning("Player walth is null!");
            return;
        }
        playerWealth.AddLocally(resourceType, amount, txType);
        StatisticCollector.ReportConsume(resourceType, amount, playerWealth.Get(resourceType), txType);
        ReportConsume(resourceType, amount, playerWealth.Get(resourceType), txType);
        OnRubiesChanged();        
    }

    public void SaveProgress(string saveText, string desc, string currentHash, bool overwrite, int format)
    {
        StartCoroutine(SaveProgressCoroutine(saveText, desc, currentHash, overwrite, format, 0));
    }


    /// <summary>
    /// Waits for the save-info reply. callback runs only when there was no transport error, and the
    /// decoding's Error exceptions are not caught here.
    /// </summary>
    private IEnumerator GetServerInfo(Action<SaveLogInfo> callback)
    {
        WWWRequest www = WWWRequestEncoder.EncodeRequestWWWPost(SaveInfoRequest());
        yield return StartCoroutine(www.www.WaitForResponse());
        if (www.www.exception != null)
        {
            Debug.Log("Error while processing request:" + www.www.exception + " request:" + www.www.InfoString());
        }
        else
        {
            SaveLogInfo info = WWWRequestEncoder.DecodeResponse<SaveLogInfo>(www);
            callback(info);
        }
    }

    /// <summary>
    /// Uploads one save. Only one upload runs per saveTimer window, and each attempt gets a token
    /// so that replies belonging to a superseded attempt are ignored. deep counts retries after
    /// NewerSaveExists and limits them to one.
    /// </summary>
    private IEnumerator SaveProgressCoroutine(string saveText, string desc, string currentHash, bool overwrite, int format, int deep=0)
    {
        // Without auth there is nowhere to upload, so the save is not sent.
        if (currentAuth == null)
        {
            yield break;
        }
        // Waits while an earlier upload's timer runs. The earlier reply clears the timer early;
        // otherwise this upload proceeds when the timer ends, and its new token turns the earlier
        // reply stale.
        while (saveTimer != null && !saveTimer.IsEnded())
        {
            yield return null;
        }
        saveTimer =new RealTimer(5f); 
        // Example: upload 1 takes token 1; upload 2 later raises the global token to 2; when
        // upload 1's reply arrives FitToken(1) fails and it only records "timout_on_request".
        globalToken++;
        int localToken = globalToken;
        // Text that Encryption.IsDecrypted reports as plain is sent as Base64 of its ASCII bytes;
        // other text is sent unchanged.
        if (Encryption.IsDecrypted(saveText))
        {
            saveText = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(saveText));
        }
        // For an overwrite the server's current hash is fetched and adopted as the last known one,
        // so the upload names the save it replaces. If a newer upload started during the fetch,
        // this one stops.
        if (overwrite)
        {                        
            yield return StartCoroutine(GetServerInfo(info =>
            {
                if (info != null)
                {
                    if (FitToken(localToken))
                    {
                        saveState.remoteSaveHash = info.saveHash;
                    }
                }
            }));
            if (!FitToken(localToken))
            {
                StatisticCollector.SaveInfo(currentHash, saveState.remoteSaveHash,
                    string.Empty, desc, "timout_on_get_server_hash");
                yield break;
            }
        }
        Debug.Log("Start saving to server, currentHash:" + currentHash + " lastKnownRemoteSave:" + saveState.remoteSaveHash);
		StatisticCollector.SaveInfo(currentHash, saveState.remoteSaveHash, string.Empty, desc, "start_saving");
        // The log entry records both hashes before sending, so a later NewerSaveExists reply can
        // be matched against this client's own uploads.
        SaveTransaction saveTransaction = new SaveTransaction();

        saveTransaction.LocalSaveHash = currentHash;
        saveTransaction.RemoteSaveHash = saveState.remoteSaveHash;
        saveTransaction.LocalDescription = desc;
        int transaction = saveTransactions.StartTransaction(saveTransaction);

        Request saveProgressRequest = SaveProgressRequest(saveText, desc, currentHash, saveState.remoteSaveHash, format);
        StartCoroutine(SendPostRequest(saveProgressRequest, delegate(WWWRequest request)
        {
            if (!FitToken(localToken))
            {
                StatisticCollector.SaveInfo(currentHash, saveState.remoteSaveHash, 
                    string.Empty, desc, "timout_on_request");
                return;
            }

            try
            {
                SaveLogInfo saveProgressResponse = WWWRequestEncoder.DecodeResponse<SaveLogInfo>(request);
                if (saveProgressResponse != null)
                {
                    StatisticCollector.SaveInfo(currentHash, saveState.remoteSaveHash,
                        saveProgressResponse.saveHash, desc, "saved");
                    Debug.Log("Saved to server hash:" + saveProgressResponse.saveHash);
                    // The hash assigned by the server becomes the new last known remote hash, and
                    // it is persisted before the log entry is closed.
                    saveState.remoteSaveHash = saveProgressResponse.saveHash;
                    SaveCurrentState();
                    saveTransactions.FinishTransaction(transaction);
                }
                else
                {
                    StatisticCollector.SaveInfo(currentHash, saveState.remoteSaveHash,
                        string.Empty, desc, "not_saved_null_response");
                }
            }
            catch (Error e)
            {
                // On the first attempt only, the server's current hash is fetched. If it belongs
                // to one of this client's own logged uploads, it is adopted, the timer is cleared
                // and the upload retried once with deep 1. An unknown hash is recorded and the
                // upload gives up.
                if (e.error == "NewerSaveExists")
                {
                    StatisticCollector.SaveInfo(currentHash, saveState.remoteSaveHash,
                        "unknown", desc, "newer_save_exist");
                    Debug.Log("Newer save exist");
                    if (deep == 0)
                    {
                        StartCoroutine(SendPostRequest(SaveInfoRequest(), www =>
                        {
                            if (!FitToken(localToken))
                            {
                                return;
                            }
                            SaveLogInfo remoteState = WWWRequestEncoder.DecodeResponse<SaveLogInfo>(www);

                            Debug.Log("Remote save info:" + remoteState.saveHash + " but expected " +
                                      saveState.remoteSaveHash + " TODO:offer to choose between local/remote");

                            if (saveTransactions.HasHash(remoteState.saveHash))
                            {
                                saveState.remoteSaveHash = remoteState.saveHash;
                                saveTimer = null;
                                Debug.Log("Remembered save hash! " + remoteState.saveHash + ". Restarting saving");
                                StatisticCollector.SaveInfo(currentHash, saveState.remoteSaveHash,
                                    "unknown", desc, "remember_server_hash");
                                StartCoroutine(SaveProgressCoroutine(saveText, desc, currentHash, overwrite, format,
                                    deep + 1));
                            }
                            else
                            {
                                StatisticCollector.SaveInfo(currentHash, saveState.remoteSaveHash, "unknown", desc,
                                    "cannot_remember");
                            }
                        }));
                    }
                }
                else
                {
                    StatisticCollector.SaveInfo(currentHash, saveState.remoteSaveHash, "unknown", e.ToString(), "unknown_error");
                    Debug.Log("Error: " + e);
                }
            }
            catch (Exception e)
            {
                Session.LogFatal(e.ToString());
                StatisticCollector.SaveInfo(currentHash, saveState.remoteSaveHash, "unknown", e.ToString(), "fatal_error");
            }
            // Clearing the timer after every non-stale reply lets the next waiting save start at
            // once. Stale replies return before this, but by then the newer upload holds its own
            // timer.
            saveTimer = null;
        }));
    }

    
    /// <summary>
    /// Raised by each upload in SaveProgressCoroutine. FitToken compares a handler's captured value
    /// with it.
    /// </summary>
    private int globalToken = 0;

    private bool FitToken(int localToken)
    {
        return localToken == globalToken;
    }

    /// <summary>
    /// lastSaveHash is the server hash this client last knew. A NewerSaveExists reply to this
    /// request is handled in SaveProgressCoroutine.
    /// </summary>
    private Request SaveProgressRequest(string aData, string aDesc, string currentHash, string lastSaveHash, int format)
    {
        if (currentAuth == null)
        {
            return null;
        }

        SaveProgressRequest saveProgressRequest = new SaveProgressRequest();
        saveProgressRequest.data = aData;
        saveProgressRequest.desc = aDesc;
        saveProgressRequest.currentSaveHash = currentHash;
        saveProgressRequest.lastSaveHash = lastSaveHash;
        saveProgressRequest.format = format;
        WrapRequest(saveProgressRequest);

        return saveProgressRequest;
    }

    public Request SaveInfoRequest()
    {
        if (currentAuth == null)
        {
            return null;
        }
        SaveInfoRequest saveInfoRequest = new SaveInfoRequest();
        WrapRequest(saveInfoRequest);
        return saveInfoRequest;
    }

    public GetWealthRequest GetWealthRequest()
    {
        if (currentAuth == null)
        {
            return null;
        }
        GetWealthRequest saveInfoRequest = new GetWealthRequest();
        WrapRequest(saveInfoRequest);
        return saveInfoRequest;
    }

    /// <summary>
    /// Besides building the request, this replaces myInfo with the given name and photo and the
    /// client uid, so GetMyInfo returns these values from then on.
    /// </summary>
    public SyncMyInfoRequest SyncMyInfoRequest(string name, string photo, string gender, int age, string lang)
    {
        if (currentAuth == null)
        {
            return null;
        }
        myInfo = new FriendInfo();
        myInfo.name = name;
        myInfo.photo = photo;
        myInfo.uid = GetClientUid();
        SyncMyInfoRequest syncMyInfoRequest = new SyncMyInfoRequest(name, photo, gender, age, lang);
        WrapRequest(syncMyInfoRequest);
        return syncMyInfoRequest;
    }

    public IsFriendsRegisteredRequest IsFriendsRegisteredRequest(List<string> uids)
    {
        if (currentAuth == null)
        {
            return null;
        }

        IsFriendsRegisteredRequest request = new IsFriendsRegisteredRequest(uids);
        WrapRequest(request);
        return request;
    }

    public IsFriendsOnlineRequest IsFriendsOnlineRequest()
    {
        if (currentAuth == null)
        {
            return null;
        }

        IsFriendsOnlineRequest request = new IsFriendsOnlineRequest();
        WrapRequest(request);
        return request;
    }

    /// <summary>
    /// Edits the cached player info in place when one exists, otherwise starts a new one holding
    /// only the nick.
    /// </summary>
    public void SetPlayerInfo(PrefsString playerName)
    {
        if (myPlayerInfo != null)
        {
            myPlayerInfo.nick = playerName;
            SetPlayerInfo(myPlayerInfo);
        }
        else
        {
            SetPlayerInfo(new PlayerInfoResponse
            {
                nick = playerName
            });
        }
    }

    /// <summary>
    /// Caches the given object only when it is a different instance from the cached one.
    /// </summary>
    public void SetPlayerInfo(PlayerInfoResponse response)
    {
        if (myPlayerInfo != response)
        {
            myPlayerInfo = response;
        }
            }

    /// <summary>
    /// Built only once, and only when a payment service exists. If the player is in the friend map
    /// that entry is reused, otherwise an entry is made from the platform's client name. Cached
    /// player info fills an empty photo, an empty name and a rating of 0. If no player info exists
    /// yet, it is requested; the reply updates myPlayerInfo only, since myInfo is already set.
    /// </summary>
    public FriendInfo GetMyInfo()

    {

        if (Session.PaymentServiceExists() && myInfo == null)

        {

            string myUid = GetClientUid();

            if (FriendExists(myUid))

            {

                myInfo = GetFriendInfo(myUid);

            }

            else

            {

                myInfo = new FriendInfo();

                myInfo.name = paymentService.GetClientName();

                myInfo.photo = string.Empty;

                myInfo.uid = myUid;

            }

            if (myPlayerInfo == null)

            {

                RequestPlayerInfo(null);

            }

            else

            {

                if (string.IsNullOrEmpty(myInfo.photo))

                {

                    myInfo.photo = myPlayerInfo.photo;

                }

                if (string.IsNullOrEmpty(myInfo.name))

                {

                    myInfo.name = myPlayerInfo.nick;

                }

                if (myInfo.friendInfoResponse == null)

                {

                    myInfo.friendInfoResponse = new FriendInfoResponse();

                }

                if (myInfo.friendInfoResponse.rating == 0)

                {

                    myInfo.friendInfoResponse.rating = (int)myPlayerInfo.rating;

                }

                if (string.IsNullOrEmpty(myInfo.friendInfoResponse.name))

                {

                    myInfo.friendInfoResponse.name = myInfo.name;

                }

            }

            // An empty name becomes a PrefsString under "PlayerName" whose default is the
            // localized unknown nick followed by a number from 0 to 998.
            if (myInfo.name == string.Empty)

            {

                myInfo.name = new PrefsString("PlayerName", Localization.Localize("UnknownNick") + UnityEngine.Random.Range(0, 999)).ToString();

            }

        }

        return myInfo;

    }



    /// <summary>
    /// Returns null without auth. Otherwise it reports the level, campaign and win flag to the
    /// server.
    /// </summary>
    public LevelDoneRequest GetLevelDoneRequest(int level, Campaign campaign, bool win)

    {

        if (currentAuth == null)

        {

            return null;

        }

        LevelDoneRequest levelDoneRequest = new LevelDoneRequest(level, campaign, win);

        WrapRequest(levelDoneRequest);

        return levelDoneRequest;

    }

    /// <summary>
    /// Same content as the private GetDuelInvite builder, but typed as DuelGetInvite for callers
    /// outside this class.
    /// </summary>
    public DuelGetInvite DuelGetInvite()

    {

        if (currentAuth == null)

        {

            return null;

        }

        DuelGetInvite duelGetInvite = new DuelGetInvite();

        WrapRequest(duelGetInvite);

        return duelGetInvite;

    }



    /// <summary>
    /// Returns null without auth. PingCoroutine builds this once and reuses it.
    /// </summary>
    public PingRequest GetPingRequest()

    {

        if (currentAuth == null)

        {

            return null;

        }

        PingRequest pingRequest = new PingRequest();

        WrapRequest(pingRequest);

        return pingRequest;

    }



    /// <summary>
    /// The request is built and wrapped once and reused on every ping. Each cycle waits 1 unit,
    /// sends, then waits 20 in normal mode, or 120 in light mode until its Timer of 600 ends. Each
    /// call of OnAuthorizationSuccessSaveReady starts another copy of this loop.
    /// </summary>
    private IEnumerator PingCoroutine()
    {
        PingRequest pingRequest = GetPingRequest();
        Timer lightModetimer = null;
        while (true)
        {
            yield return new WaitForSeconds(1f);

            yield return StartCoroutine(SendPostRequest(pingRequest, delegate(WWWRequest request)
            {
                try
                {
                    PingResponse pingResponse = WWWRequestEncoder.DecodeResponse<PingResponse>(request);
                    if (pingResponse != null)
                    {
                        // Bonuses from the ping are queued and shown through the same popup chain
                        // as bonuses from login.
                        if (pingResponse.bonuses != null && pingResponse.bonuses.Count > 0)
                        {
                            LoginData.bonuses.AddRange(pingResponse.bonuses);
                            ShowGiftsAndBonusesPopup();
                        }
                        // A non-zero value sets the statistics level, and level 10 also turns on
                        // full and verbose HTTP request logging.
                        if (pingResponse.sl != 0)
                        {
                            GlobalSetup.LevelOfStatistic = pingResponse.sl;
                            if (pingResponse.sl == 10)
                            {
                                HTTP.Request.LogAllRequests = true;
                                HTTP.Request.VerboseLogging= true;
                            }
                        }
                        if (pingResponse.gifts != null && pingResponse.gifts.Count > 0)
                        {
                            AddGifts(pingResponse.gifts);
                        }

                        // The server can push a command object, which is executed as soon as the
                        // reply is decoded.
                        if (pingResponse.command != null)
                        {
                            pingResponse.command.DoCommand();
                        }
                    }
                }
                catch (Error e)
                {
                    // An overloaded server switches on light mode and starts its Timer of 600.
                    // Other Error values are ignored here.
                    if (e.error == "ServerOverloaded")
                    {
                        Debug.Log("LightMode active");
                        lightMode = true;
                        lightModetimer = new Timer(600);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }));
            
            if (lightMode)
            {
                // Light mode ends only after its timer has ended, and the next ping then comes
                // after the normal 20-unit wait.
                if (lightModetimer != null && lightModetimer.IsEnded())
                {
                    Debug.Log("LightMode inactive");
                    lightMode = false;
                    yield return new WaitForSeconds(20f);
                }
                else
                {
                    yield return new WaitForSeconds(120f);
                }
            }
            else
            {
                yield return new WaitForSeconds(20f);
            }
        }
    }

    /// <summary>
    /// Creates the list on first use, since the field starts as null, then offers the new gifts as
    /// popups.
    /// </summary>
    internal void AddGifts(List<GiftResponse> gifts)
    {
        if (currentGifts == null)
        {
            currentGifts = new List<GiftResponse>();
        }
        currentGifts.AddRange(gifts);
        ShowGiftsAndBonusesPopup();
    }

    /// <summary>
    /// Shares the new level with the server under the partner name and empty data. The reply is
    /// ignored.
    /// </summary>
    public void OnLevelUp(int newLevel)
    {
        StartCoroutine(
            SendPostRequest(ShareLevelRequest(newLevel, paymentService.GetPartnerName(), string.Empty),
                delegate(WWWRequest request)
                {
                }));
    }

    public ShareLevelRequest ShareLevelRequest(int level, string source, string data)
    {
        if (currentAuth == null)
        {
            return null;
        }
        ShareLevelRequest shareLevelRequest = new ShareLevelRequest(level, source, data);
        WrapRequest(shareLevelRequest);
        return shareLevelRequest;
    }

    public ShareUnlockRequest ShareUnlockRequest(string source, string data)
    {
        if (currentAuth == null)
        {
            return null;
        }
        ShareUnlockRequest request = new ShareUnlockRequest(source, data);
        WrapRequest(request);
        return request;
    }

    /// <summary>
    /// Decodes the reply and hands it to callback. Decoding errors are not caught and leave the
    /// reply handler.
    /// </summary>
    public void ChangeUid(string uid, string data, Action<ChangeUidResponse> callback)
    {
        StartCoroutine(SendPostRequest(ChangeUidRequest(uid, data), delegate(WWWRequest www)
        {
            callback(WWWRequestEncoder.DecodeResponse<ChangeUidResponse>(www));
        }));
    }

    /// <summary>
    /// Reports the referring uid to the server. The reply is ignored.
    /// </summary>
    public void ReportRefererRequest(string uid)
    {
        StartCoroutine(SendPostRequest(ReportReferer(uid), delegate(WWWRequest request)
        { }));
    }

    public ChangeUidRequest ChangeUidRequest(string uid, string data)
    {
        if (currentAuth == null)
        {
            return null;
        }
        ChangeUidRequest changeUidRequest = new ChangeUidRequest(uid, data);
        WrapRequest(changeUidRequest);
        Debug.Log("Uid: " + uid + ", data: " + data);
        return changeUidRequest;
    }

    public ReferralRequest ReportReferer(string uid)
    {
        if (currentAuth == null)
        {
            return null;
        }
        ReferralRequest request = new ReferralRequest(uid);
        WrapRequest(request);
        return request;
    }

    public SyncFriendsRequest SyncFriendsRequest(List<SyncFriend> friends)
    {
        if (currentAuth == null)
        {
            return null;
        }
        SyncFriendsRequest request = new SyncFriendsRequest(friends);
        WrapRequest(request);
        return request;
    }

    /// <summary>
    /// Matchmaking is started and stopped by its name, because Unity's StopCoroutine(string) only
    /// stops coroutines started with a string. This stops any earlier search before the state is
    /// replaced.
    /// </summary>
    public void PlayMultiplayerGame(MultiplayerGameType type, MultiplayerCallback multiplayerCallback)
    {
        StopCoroutine( "PlayGame");
        multiplayerState = new MultiplayerState(type, multiplayerCallback);
        multiplayerState.gameState = GameState.Waiting;
        StartCoroutine("PlayGame");

    }

    /// <summary>
    /// Sets up duel state without matchmaking, since duels are started through the duel requests.
    /// </summary>
    public void WaitDuel(MultiplayerCallback multiplayerCallback)
    {
        multiplayerState = new MultiplayerState(MultiplayerGameType.Duel, multiplayerCallback);
    }

    /// <summary>
    /// Restarts matchmaking with the current state, so multiplayerState must already exist because
    /// PlayGame uses it.
    /// </summary>
    public void FailedToConnectMultiplayerGame()
    {
        StopCoroutine( "PlayGame");
        StartCoroutine("PlayGame");
    }

    /// <summary>
    /// Does nothing outside a game. Otherwise it marks the state as stopping, tells the game the
    /// match ended, and reports the result.
    /// </summary>
    public void FinishMultiplayerGame(bool winner)
    {
        if (multiplayerState != null)
        {
            multiplayerState.gameState = GameState.Stopping;
            multiplayerState.multiplayerCallback.OnMultiplayerEnded();
            StartCoroutine(StopGameCoroutine(winner));
        }
    }

    private IEnumerator StopGameCoroutine(bool winner)
    {
        // The request is built before the state is cleared because it reads gameId. The reply is
        // awaited but not examined.
        GameStatusUpdateRequest request = GetGameStatusUpdateRequest(multiplayerState.gameId, winner, "COMPLETE",
            "finished");
        multiplayerState = null;
        WWWRequest www = WWWRequestEncoder.EncodeRequestWWWPost(request);
        yield return StartCoroutine(www.www.WaitForResponse());        
    }

    private GameStatusUpdateRequest GetGameStatusUpdateRequest(string gameId, bool isWinner, string status, string urlStatus)
    {
        if (currentAuth == null)
        {
            return null;
        }
        GameStatusUpdateRequest gameStatusUpdateRequest = new GameStatusUpdateRequest(gameId, isWinner, status, urlStatus);
        WrapRequest(gameStatusUpdateRequest);
        return gameStatusUpdateRequest;
    }

    public void CancelGame()
    {
        StartCoroutine(CancelGameCoroutine());
    }

    /// <summary>
    /// Stops the matchmaking loop, tells the server with the player token when authorized, and
    /// clears the state after the reply.
    /// </summary>
    private IEnumerator CancelGameCoroutine()
    {
        if (multiplayerState != null)
        {
            StopCoroutine( "PlayGame");
            if (currentAuth != null)
            {
                CancelGameRequest cancel = new CancelGameRequest(multiplayerState.playerToken);
                WrapRequest(cancel);
                WWWRequest cancelRequest = WWWRequestEncoder.EncodeRequestWWWPost(cancel);
                yield return StartCoroutine(cancelRequest.www.WaitForResponse());
            }
            
            multiplayerState = null;
        }
    }

    /// <summary>
    /// Asks the lobby for a ranked game and sends the local address and protocol version. It then
    /// polls once per wait of 1 until the lobby reports MATCHED_READY. Without auth, or without a
    /// player token in the reply, the game is told to cancel. A match stores the game id and
    /// opponent, and the host flag decides whether this client starts as server or as connecting
    /// client.
    /// </summary>
    private IEnumerator PlayGame()
    {
        if (currentAuth == null)
        {
            multiplayerState.multiplayerCallback.OnMultiplayerCancel();
            yield break;
        }

        Debug.Log("AskForGame");
        StatisticCollector.NetworkEvent("AskForGame", string.Empty);
        AskForGameRequest askForGameRequest = new AskForGameRequest("RANKED", "player@lobby.example",
            Network.player.ipAddress, GlobalSetup.NetworkProtocolVersion);
        WrapRequest(askForGameRequest);
        WWWRequest www = WWWRequestEncoder.EncodeRequestWWWPost(askForGameRequest);
        yield return StartCoroutine(www.www.WaitForResponse());
        PlayerToken playerToken = WWWRequestEncoder.DecodeResponse<PlayerToken>(www);
        if (playerToken == null)
        {
            multiplayerState.GameType = MultiplayerGameType.None;
            multiplayerState.multiplayerCallback.OnMultiplayerCancel();
            yield break;
        }
        Debug.Log("game player token:" + playerToken);
        multiplayerState.playerToken = playerToken.playerToken;
        CheckGame checkGame = GetCheckGameRequest(playerToken);
        LobbyStatus lobbyStatus = null;
        // The loop continues while replies fail to decode, so matchmaking goes on until the state
        // reaches MATCHED_READY or CancelGame stops the coroutine.
        while (lobbyStatus == null || lobbyStatus.state != "MATCHED_READY")
        {
            yield return new WaitForSeconds(1);
            WWWRequest encodeRequestWww = WWWRequestEncoder.EncodeRequestWWWPost(checkGame);
            yield return StartCoroutine(encodeRequestWww.www.WaitForResponse());
            lobbyStatus = WWWRequestEncoder.DecodeResponse<LobbyStatus>(encodeRequestWww);
            if (lobbyStatus != null)
            {
                // The queue size from each decoded reply feeds the QueueSize property during the
                // wait.
                multiplayerState.queueSize = lobbyStatus.queueSize;
            }
        }
        if (lobbyStatus == null || lobbyStatus.state != "MATCHED_READY")
        {
            multiplayerState.GameType = MultiplayerGameType.None;
            multiplayerState.multiplayerCallback.OnMultiplayerCancel();
            Debug.Log("Failed to match");
            if (lobbyStatus != null)
            {
                Debug.Log("Lobby status:" + lobbyStatus);
            }
            yield break;
        }

        Debug.Log("Lobby status:" + lobbyStatus);
        multiplayerState.gameId = lobbyStatus.gameId;
        Debug.Log("lobbyStatus.opponentInfo = " + lobbyStatus.opponentInfo);
        multiplayerState.opponentInfo = new FriendInfo(lobbyStatus.opponentInfo);
        // The full lobby status is also kept in Session for code that runs once the game connects.
        Session.QuickPlayLobbyStatus = lobbyStatus;
        if (lobbyStatus.isHost)
        {
            multiplayerState.multiplayerCallback.OnRegisterGameServerMode(lobbyStatus.gameId);
        }
        else
        {
            multiplayerState.multiplayerCallback.OnRegisterConnectedClientMode(lobbyStatus.gameId);
        }
    }

    /// <summary>
    /// Returns null without auth. Otherwise the poll carries the player token issued for this
    /// search.
    /// </summary>
    private CheckGame GetCheckGameRequest(PlayerToken playerToken)
    {
        if (currentAuth == null)
        {
            return null;
        }

        CheckGame request = new CheckGame {playerToken = playerToken.playerToken};
        WrapRequest(request);
        return request;
    }

    /// <summary>
    /// Reports the game as started for the current game id. The reply is ignored.
    /// </summary>
    public void PlayerConnected()
    {
        if (multiplayerState != null)
        {
            StartCoroutine(SendPostRequest(GetGameStatusUpdateRequest(multiplayerState.gameId, false, "STARTED", "started"), delegate(WWWRequest a)
            {
            }));
        }
    }

    /// <summary>
    /// Sends the same STARTED report as PlayerConnected, from the connecting client's side.
    /// </summary>
    public void ConnectedToServer()
    {
        if (multiplayerState != null)
        {
            StartCoroutine(SendPostRequest(GetGameStatusUpdateRequest(multiplayerState.gameId, false, "STARTED", "started"), delegate(WWWRequest a)
            {
            }));
        }
    }

    public void Register(string username, string password, Action onRegister, Action<string> onFail)
    {
        StartCoroutine(RegisterCoroutine(username, password, onRegister, onFail));
    }

    /// <summary>
    /// The password is hashed and Base64-encoded before sending, and only that encoded form is
    /// stored. A returned token becomes the current auth and the credentials are stored. A
    /// transport error is logged without calling onFail. Other replies without a token pass the
    /// response text to onFail.
    /// </summary>
    private IEnumerator RegisterCoroutine(string username, string password, Action onRegister, Action<string> onFail)
    {
        byte[] passBytes = Encryption.Hash(password);

        var base64pass = Convert.ToBase64String(passBytes);
        WWWRequest www = WWWRequestEncoder.EncodeRequestWWWPost(GetRegisterRequest(username, base64pass));
        yield return StartCoroutine(www.www.WaitForResponse());

        try
        {
            LoginToken loginToken = WWWRequestEncoder.DecodeResponse<LoginToken>(www);
            if (loginToken != null)
            {
                CurrentAuth = new AuthData(loginToken.loginToken);
                PlayerPrefs.SetString("login", username);
                PlayerPrefs.SetString("password", base64pass);
                onRegister();
            }
            else if (www.www.exception != null)
            {
                Session.LogError("Cannot register: " + www.www.exception);
            }
            else
            {
                onFail(www.www.ResponseText());
            }
        }
        catch (Error error)
        {
            // Wrong credentials also erase the stored login and password, so HasCredintials
            // reports false afterwards.
            switch (error.error)
            {
                case "LoginCredentialsWrong":
                    PlayerPrefs.DeleteKey("login");
                    PlayerPrefs.DeleteKey("password");
                    break;
            }
            onFail(error.error);
        }
        catch (Exception e)
        {
            Session.LogWarning(e.ToString());
            onFail(e.ToString());
        }
    }

    private Request GetRegisterRequest(string username, string passBytes)
    {
        if (currentAuth == null)
        {
            return null;
        }
        RegisterRequest registerRequest = new RegisterRequest(username, passBytes);
        WrapRequest(registerRequest);
        return registerRequest;
    }

    /// <summary>
    /// The current progress is sent to the server and the session save dropped before switching
    /// accounts. The new credentials are stored hashed, and a missing server save counts as a
    /// failure for this login.
    /// </summary>
    public void Login(string playerName, string password, Action onSuccess, Action<string> onFail)
    {
        Session.SaveProgressToServerIfNeeded();
        Session.sessionPlayer = null;
        Session.Save = null;

        
        byte[] buffer = Encryption.Hash(password);
        string passHash = Convert.ToBase64String(buffer); 
        PlayerPrefs.SetString("login", playerName);
        PlayerPrefs.SetString("password", passHash);
        StartCoroutine(LoginCoroutine(onSuccess, onFail, false));
    }

    /// <summary>
    /// A null AuthRequest counts as success at once. Otherwise the auth coroutine runs to
    /// completion before the save info is requested. The server save is loaded unless ignoreSave is
    /// set. An Error reply counts as success only for NoSavesFound when ignoreNoSaveError is set;
    /// any other failure shows a message box and calls onFail.
    /// </summary>
    private IEnumerator LoginCoroutine(Action onSuccess, Action<string> onFail, bool ignoreNoSaveError, bool ignoreSave = false)
    {
        AuthRequest request = PaymentService.GetAuthRequest();
        if (request == null)
        {
            onSuccess();
            yield break;
        }
        yield return
            StartCoroutine(PaymentService.RequestAuthCoroutine(request));

        Request saveInfoRequest = SaveInfoRequest();
        if (saveInfoRequest == null)
        {
            yield break;
        }

        StartCoroutine(SendPostRequest(saveInfoRequest, www1 =>
        {
            try
            {
                SaveLogInfo logInfo = WWWRequestEncoder.DecodeResponse<SaveLogInfo>(www1);

                string message;

                if (!SessionPlayer.IsValidSaveVersion(logInfo.format, out message))
                {
                    logInfo = null;
                }
                Debug.Log("Log info: " + logInfo);
                if (!ignoreSave)
                {
                    LoadServerSave(logInfo);
                }
                onSuccess();
            }
            catch (Error e)
            {
                // Example: Logout passes true, so NoSavesFound leads to onSuccess. Login passes
                // false, so any server Error leads to onFail.
                if (e.error != "NoSavesFound" || !ignoreNoSaveError)
                {
                    Debug.Log("No saves on server: " + e);
                    Session.ShowMessageBox(e.ToString());
                    onFail(e.ToString());
                }
                else
                {
                    onSuccess();
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to access account, error: " + e);

                Session.ShowMessageBox("Failed to access account, error: " + e);
                onFail(e.ToString());
            }
        }));
    }

    public bool IsAuthorized()
    {
        return currentAuth != null;
    }

    /// <summary>
    /// Checks only that a login name is stored, not that it was accepted.
    /// </summary>
    public bool HasCredintials()
    {
        return !string.IsNullOrEmpty(PlayerPrefs.GetString("login"));
    }

    /// <summary>
    /// Requires both an active auth and a stored login name, so an anonymous auth alone does not
    /// count.
    /// </summary>
    public bool IsLoggedIn()
    {
        return IsAuthorized() && !string.IsNullOrEmpty(PlayerPrefs.GetString("login"));
    }

    /// <summary>
    /// Sends the current progress, clears the session and credentials, and resets the save hashes
    /// so that the old account's hashes are not compared against the new session. After
    /// authenticating again it creates and saves a default save for the first campaign unlocked by
    /// default, ignoring the server save and a missing server save.
    /// </summary>
    public void Logout()
    {
        Session.SaveProgressToServerIfNeeded();
        Session.sessionPlayer = null;
        Session.Save = null;
        
        PlayerPrefs.DeleteKey("login");
        PlayerPrefs.DeleteKey("password");
        
        saveState = new SaveProgressState();
        StartCoroutine(LoginCoroutine(delegate
        {
            CampaignConfig defaultCampaign = null;
            // The loop takes only the first campaign, which must exist because it is used without
            // a null check.
            foreach (CampaignConfig campaign in CampaignSetup.GetUnlockedByDefaultCampaigns())
            {
                defaultCampaign = campaign;
                break;
            }

            SessionPlayer save = SessionPlayer.CreateDefaultSave(defaultCampaign.Campaign);
            save.SaveProgress(true, true);
        }, delegate(string s)
        {
        }, true, true));
    }

    public int GetUnreportedTransactionsCount()
    {
        return transactionContainer.GetUnreportedTransactionsCount();
    }

    /// <summary>
    /// Example: with RubiesToGoldRatio of 10, 3 rubies give 30 gold. The conversion is saved to the
    /// server only after the rubies were actually consumed.
    /// </summary>
    public bool ConvertRubies(int rubyCount)
    {
        if (rubyCount > 0 && Consume(WealthType.RUBIES, rubyCount, TransactionType.ConvertRubies))
        {
            Session.Save.AddGold(rubyCount*RubySetup.RubiesToGoldRatio);
            Session.SaveToServer(false, true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// An unknown pack key, or too few rubies, gives false with nothing changed.
    /// </summary>
    public bool ConvertRubiesToGold(GoldPack goldKey)
    {
        GoldPackConfig goldPackConfig;
        if (RubySetup.GoldExchangeRatesDict.TryGetValue(goldKey, out goldPackConfig))
        {
            if (Consume(WealthType.RUBIES, goldPackConfig.Ruby, TransactionType.ConvertRubiesWithBonus))
            {
                Session.Save.AddGold(goldPackConfig.Gold);
                Session.SaveToServer(false, true);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// starKey is the number of stars bought, and the dictionary gives its ruby price.
    /// </summary>
    public bool ConvertRubiestoStarsWithBonus(int starKey)
    {
        int rubyCount;
        if (RubySetup.StarsExchangeRatesDict.TryGetValue(starKey, out rubyCount))
        {
            if (Consume(WealthType.RUBIES, rubyCount, TransactionType.PurchaseStars))
            {
                Session.Save.BuyStars(starKey);
                Session.SaveToServer(false, true);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Integer division: 7 rubies with StarToRubyRatio 3 buy 2 stars, and all 7 rubies are
    /// consumed.
    /// </summary>
    public bool ConvertRubiesToStars(int rubyCount)
    {
        if (rubyCount > 0 && Consume(WealthType.RUBIES, rubyCount, TransactionType.PurchaseStars))
        {
            Session.Save.BuyStars(rubyCount/RubySetup.StarToRubyRatio);
            Session.SaveToServer(false, true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Gives an empty string without a payment service, which also makes GetPrefsKeyFor fall back
    /// to bare keys.
    /// </summary>
    public string GetClientUid()
    {
        if (!Session.PaymentServiceExists())
        {
            Debug.Log("Payment service = NULL while getting client Uid");
            return string.Empty;
        }
        return paymentService.GetClientId();
    }

    /// <summary>
    /// An empty nick is replaced with the same PrefsString default that GetMyInfo uses, before the
    /// info is cached and passed on.
    /// </summary>
    public void RequestPlayerInfo(Action<PlayerInfoResponse> responseCallback = null)
    {
        StartCoroutine(SendPostRequest(GetPlayerInfoRequest(), delegate(WWWRequest www)
        {
            PlayerInfoResponse response = WWWRequestEncoder.DecodeResponse<PlayerInfoResponse>(www);
            if (string.IsNullOrEmpty(response.nick))
            {
                response.nick = new PrefsString("PlayerName", Localization.Localize("UnknownNick") + UnityEngine.Random.Range(0, 999)).ToString();
            }
            SetPlayerInfo(response);
            if (responseCallback != null)
            {
                responseCallback(response);
            }
        }));
    }

    private Request GetPlayerInfoRequest()
    {
        if (currentAuth == null)
        {
            return null;
        }
        PlayerInfoRequest playerInfoRequest = new PlayerInfoRequest();
        WrapRequest(playerInfoRequest);
        return playerInfoRequest;
    }

    /// <summary>
    /// Rounds up: a cost of 25 gold with RubiesToGoldRatio 10 is 2.5, so 3 rubies.
    /// </summary>
    public static int GetGoldCostInRubies(int upgradeCost)
    {
        return (int)Mathf.Ceil(upgradeCost*1f/RubySetup.RubiesToGoldRatio);
    }

    /// <summary>
    /// The share info popup opens only during a started game that the player has not paused
    /// manually.
    /// </summary>
    public void PopupOpened(string browserName = "")
    {
        Debug.Log("Message from JS: PopupOpened! Need to PAUSE game? Browser:" + browserName);
        if (The.gameLogic != null && The.gameLogic.GameStarted && !The.gameLogic.IsPausedManual())
        {
            GuiBase.OpenShareInfoPopup();
        }        
    }

    public void PopupClosed(string browserName = "")
    {
        Debug.Log("Message from JS: PopupClosed! Need to unpause game? Browser:" + browserName);
        GuiBase.CloseShareInfoPopup();
    }

    /// <summary>
    /// Tells the GUI which browser blocked the popup, so it can show instructions to unblock it.
    /// </summary>
    public void PopupNotOpened(string browserName = "")
    {
        Debug.Log("Message from JS: PopupNotOpened! Need to show popup unblock!  Browser:" + browserName);
        GuiBase.OpenPopupUnblockPopup(browserName);
    }

    public void OpenPaymentWindow()
    {
        Debug.Log("Message from JS: OpenPaymentWindow");
        GuiBase.OpenPaymentWindow();
    }

    /// <summary>
    /// Ordinary messages are prefixed with the multiplayer nickname, and other message types are
    /// sent as they are.
    /// </summary>
    public void SendChat(string text, MsgType type, Action<List<ChatMsg>> action, string roomName)
    {
        string msg;
        if (type == MsgType.Msg)
        {
            msg = Multiplayer.nickname + ": " + text;
        }
        else
        {
            msg = text;
        }
        StartChat(msg, type, action, roomName);
    }

    /// <summary>
    /// Sends the last known message position along with the new message. The id of the last message
    /// in the reply becomes the new position, and an empty reply leaves it unchanged.
    /// </summary>
    public void StartChat(string msg, MsgType type, Action<List<ChatMsg>> action, string roomName)
    {
        StartCoroutine(SendPostRequest(GetChatMessage(lastChatPos, msg, roomName, type), www =>
        {
            var chats = WWWRequestEncoder.DecodeResponseArray<ChatMsg>(www);
            if (chats.Count > 0)
            {
                var chatMsg = chats[chats.Count - 1];
                lastChatPos = chatMsg.id;
            }
            action(chats);
        }));

    }

    /// <summary>
    /// Skipped in light mode, so the overloaded server gets fewer requests. The room is the current
    /// localization language.
    /// </summary>
    public void GetChat(Action<List<ChatMsg>> action)
    {
        if (lightMode)
        {
            return;
        }
        StartCoroutine(SendPostRequest(GetChatRequest(lastChatPos, Localization.instance.currentLanguage), www =>
        {
            var chats = WWWRequestEncoder.DecodeResponseArray<ChatMsg>(www);
            if (chats.Count>0)
            {
                var chatMsg = chats[chats.Count - 1];
                lastChatPos = chatMsg.id;
            }
            action(chats);
        }));
        
    }

    private Request GetChatRequest(int lastPos, string room)
    {
        if (currentAuth == null)
        {
            return null;
        }
       Request request = new GetChatRequest(lastPos, room);
        WrapRequest(request);
        return request;
    }

    private Request GetChatMessage(int pos, string msg, string rmNm, MsgType type)
    {
        if (currentAuth == null)
        {
            return null;
        }
        Request request = new SendMessageRequest(pos, msg, rmNm, type);
        WrapRequest(request);
        return request;
    }


    public void ReceiveResult(string receiveResult)
    {

        Debug.Log("ReceiveResult");
        Debug.Log(receiveResult);
    }

    /// <summary>
    /// Runs every frame. Each ended income timer grants one unit through AddLocally and is then
    /// dropped. The loop reads a snapshot, and removals happen afterwards, so notifications raised
    /// by AddLocally may change the map without breaking the enumeration. Local notifications are
    /// cleared every frame while the app runs.
    /// </summary>
    void Update()
    {
        List<WealthType> timersToRemove = new List<WealthType>();
        var copy = new List<KeyValuePair<WealthType,RealTimer>>(incomeMap);
        foreach (var pair in copy)
        {
            if (pair.Value.IsEnded())
            {
                timersToRemove.Add(pair.Key);
                AddLocally(pair.Key, 1, TransactionType.LifeIncomeByTimer);                
            }
        }
        foreach (var wealthType in timersToRemove)
        {
            incomeMap.Remove(wealthType);
        }
        Notifications.RemoveAllLocalNotifications();
    }

    /// <summary>
    /// Returns the time left on the income timer, or 0 when none is scheduled.
    /// </summary>
    public float GetNextWealthUpdateDelay(WealthType type)
    {
        RealTimer timer;
        if (incomeMap.TryGetValue(type,out timer))
        {
            return timer.Left();
        }
        return 0;
    }

    /// <summary>
    /// Integer division: 5 rubies with LifeToRubyRatio 2 give 2 lives, and all 5 rubies are
    /// consumed.
    /// </summary>
    public bool ConvertRubiesToLives(int rubyCount)
    {
        if (rubyCount > 0 && Consume(WealthType.RUBIES, rubyCount, TransactionType.PurchaseLives))
        {
            AddLocally(WealthType.LIVES, rubyCount/RubySetup.LifeToRubyRatio, TransactionType.PurchaseLives);
            return true;
        }
        return false;
    }

    /// <summary>
    /// A delay of 0 cancels the pending income instead of scheduling an immediate one.
    /// </summary>
    public void SetSecondsTilNextIncome(WealthType resourceType, long secondsTillNext)
    {
        if (secondsTillNext != 0)
        {
            incomeMap[resourceType] = new RealTimer(secondsTillNext);
        }
        else
        {
            incomeMap.Remove(resourceType);
        }
    }

    /// <summary>
    /// Premium accounts get nothing back here; IsLivesOk treats them as having lives regardless.
    /// </summary>
    public void ReturnLife()
    {
        if (!IsPremiumAccount())
        {
            Add(WealthType.LIVES, 1, TransactionType.ReturnLife);
        }
    }

    public void OnLoginFailed(string message)
    {
        callback.OnLoginFailed(message);
    }

    public void OnConnectionFailed(string errorMessage)
    {
        callback.OnConnectionFailed(errorMessage);
    }

    /// <summary>
    /// Called through the IntegrationCallback this service gave to the payment service. Unlike the
    /// other callback methods, it starts the ping loop instead of forwarding.
    /// </summary>
    public void OnAuthorizationSuccessSaveReady()
    {
        StartCoroutine(PingCoroutine());
    }

    /// <summary>
    /// Returns true when the bonus may leave the queue. Rubies apply nothing and give false. Stars
    /// and gold need a loaded save, and gold is also soft-saved. Lives are added locally. An item's
    /// name is parsed into an ArtifactKind and created with an amount of at least 1. A missing save
    /// or a parse failure still returns true, so that bonus is dropped. Other reward types throw.
    /// </summary>
    private static bool ApplyBonusOnStartup(BonusResponse bonus)
    {
        switch (bonus.rewardType)
        {
            case RewardType.RUBIES:
                break;
            case RewardType.STARS:
                SessionPlayer save1 = Session.LoadSave();
                if (save1 != null)
                {
                    save1.BuyStars(bonus.amount);
                    return true;
                }

                return false;

            case RewardType.GOLD:
                SessionPlayer save = Session.LoadSave();
                if (save != null)
                {
                    save.AddBonusGold(bonus.amount);
                    Session.SoftSave();
                    return true;
                }
                return false;
            case RewardType.LIFE:
                Session.IntegrationService.AddLocally(WealthType.LIVES, bonus.amount, TransactionType.ReturnLife);
                return true;
            case RewardType.ITEM:
                try
                {
                    SessionPlayer loadSave = Session.LoadSave();
                    if (loadSave != null)
                    {
                        ArtifactKind artifact = (ArtifactKind)Enum.Parse(typeof(ArtifactKind),bonus.name);
                        Artifact artifactInstance = loadSave.CreateArtifact(artifact, Mathf.Max(1, bonus.amount));
                        loadSave.CollectArtifact(artifactInstance);
                        Session.SoftSave();
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Wrong artifact name in bonus:" + bonus.name +" exception:"+e);
                }
                return true;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return false;
    }

    /// <summary>
    /// Checks for null because wealth can change before Init has assigned the callback.
    /// </summary>
    public void OnRubiesChanged()
    {
        if (callback != null)
        {
            callback.OnRubiesChanged();
        }
    }

    public void OnLoadFromBackup()
    {
        callback.OnLoadFromBackup();
    }

    public void OnFriendsReceived()
    {
        callback.OnFriendsReceived();
    }

    public void OnPaymentSystemInit()
    {
        callback.OnPaymentSystemInit();
    }

    /// <summary>
    /// Returns a copy, so callers can change the list without touching the stored map.
    /// </summary>
    public List<FriendInfo> GetFriends()
    {
        if (ourFriends == null)
        {
            return new List<FriendInfo>();
        }
        return new List<FriendInfo>(ourFriends.Values);
    }

    public int GetFriendsCount()
    {
        if (ourFriends != null)
        {
            return ourFriends.Count;
        }
        return 0;
    }

    public bool FriendExists(string friendUid)
    {
        if (ourFriends != null)
        {
            return ourFriends.ContainsKey(friendUid);
        }
        return false;
    }

    /// <summary>
    /// Returns null for an unknown uid.
    /// </summary>
    public FriendInfo GetFriendInfo(string friendUid)
    {
        if (FriendExists(friendUid))
        {
            return ourFriends[friendUid];
        }
        return null;
    }

    /// <summary>
    /// Known friends missing from the new list are removed first, then new uids are added. Entries
    /// already present keep their objects, with any online flag or info set on them. Example: known
    /// {a, b} and incoming {b, c} give a removed, b kept and c added.
    /// </summary>
    public void UpdateFriends(List<FriendInfo> friends)
    {
        if (ourFriends == null)
        {
            ourFriends = new Dictionary<string, FriendInfo>();
        }
        //First remove friends, then add
        List<FriendInfo> friendsToRemove = new List<FriendInfo>();
        foreach (var knownFriendPair in ourFriends)
        {
            var isFriendInLastRequest = false;
            foreach (FriendInfo friend in friends)
            {
                if (friend.uid == knownFriendPair.Key)
                {
                    isFriendInLastRequest = true;
                    break;
                }
            }
            if (!isFriendInLastRequest)
            {
                friendsToRemove.Add(knownFriendPair.Value);
            }
        }
        foreach (FriendInfo friendInfo in friendsToRemove)
        {
            Debug.LogWarning("Removing friend:" + friendInfo.name);
            ourFriends.Remove(friendInfo.uid);
        }

        if (friends != null)
        {
            Debug.LogWarning("Adding new friends:" + friends.Count);
            foreach (FriendInfo friend in friends)
            {
                if (!FriendExists(friend.uid))
                {
                    ourFriends.Add(friend.uid, friend);
                }
            }
        }
        else
        {
            Debug.LogWarning("No new friends found, NRE");
        }
        OnFriendsReceived();
    }

    /// <summary>
    /// Converts platform friend records into FriendInfo objects that carry only uid, names and
    /// photo, and merges them through the other overload.
    /// </summary>
    public void UpdateFriends(List<SyncFriend> syncFriends)
    {
        var friends = new List<FriendInfo>();
        foreach (var friend in syncFriends)
        {
            friends.Add(new FriendInfo{uid = friend.uid,name = friend.name,lastName = friend.lastName, photo=friend.photo});
        }
        UpdateFriends(friends);
    }

    /// <summary>
    /// Marks each listed uid that is a known friend as online. Friends absent from the reply keep
    /// their earlier flag.
    /// </summary>
    public void UpdateFriendsOnlineStatus()
    {
        StartCoroutine(SendPostRequest(IsFriendsOnlineRequest(), delegate(WWWRequest www)
        {
            IsFriendsRegisteredResponse response = WWWRequestEncoder.DecodeResponse<IsFriendsRegisteredResponse>(www);
            foreach (string uid in response.uids)
            {
                if (FriendExists(uid))
                {
                    FriendInfo info = GetFriendInfo(uid);
                    info.online = true;
                }
            }
        }));
    }

    public void InviteFriends()
    {
        paymentService.InviteFriends();
    }

    /// <summary>
    /// Sends the artifact kind and its optional expiry date. The reply is ignored.
    /// </summary>
    public void InventoryGive(Artifact artifact)
    {
        StartCoroutine(SendPostRequest(GetInventoryGiveRequest(artifact.ArtifactKind.ToString(), artifact.expireDate),
            request => { }));
    }

    private Request GetInventoryGiveRequest(string itemName, DateTime? duration)
    {
        if (currentAuth == null)
        {
            return null;
        }
        InventoryGiveRequest inventoryGiveRequest = new InventoryGiveRequest(itemName, duration);
        WrapRequest(inventoryGiveRequest);
        return inventoryGiveRequest;
    }


    public bool CanShare()
    {
        return paymentService.CanShare();
    }

    public void StartSystem(IntegrationCallback aCallback)
    {
        StartCoroutine(StartSystemCoroutine(aCallback));
    }

  

    /// <summary>
    /// Shape of the lobby list JSON: field s lists the available hosts.
    /// </summary>
    [Serializable]
    public class LInfo
    {
        public List<HostInfo> s;
    }



    /// <summary>
    /// Init runs on every path. Auth-disabled partners skip the lobby list, and a download error
    /// keeps the configured address. A random number is appended as a query so each fetch uses a
    /// new URL. With hosts present, the device id's hash modulo the host count picks one, so a
    /// device keeps its host while the list stays the same. Example: hash -7 with 3 hosts gives
    /// index 1.
    /// </summary>
    public IEnumerator StartSystemCoroutine(IntegrationCallback aCallback)
    {
        if (PartnerSetup.CurrentPartnerConfig.AuthDisabled)
        {
            Session.IntegrationService.Init(aCallback);
            yield break;
        }

        string url = GlobalSetup.LobbyServersUrl + "?" + UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        WWW lobbies = new WWW(url);
        yield return lobbies;
        if (!string.IsNullOrEmpty(lobbies.error))
        {
            Session.IntegrationService.Init(aCallback);
            yield break;
        }

        JsonReaderSettings rsettings = new JsonReaderSettings {AllowUnquotedObjectKeys = true, TypeHintName = "_t"};
        JsonReader jsonReader = new JsonReader(lobbies.text, rsettings);
        Debug.Log(lobbies.text);
        LInfo responseObject = (LInfo) jsonReader.Deserialize(typeof(LInfo));
        if (responseObject != null)
        {
            List<HostInfo> hostInfos = responseObject.s;
            if (hostInfos.Count > 0)
            {
                GlobalSetup.LobbyServerAddress = hostInfos[Mathf.Abs(Encryption.HashInt(GlobalSetup.DeviceID))%hostInfos.Count].url + "/rest/";
            }
            // Payments go to the same lobby address that was chosen or already configured.
            GlobalSetup.LobbyServerAddressPayments = GlobalSetup.LobbyServerAddress;
            Debug.LogWarning("Choosed lobby:" + GlobalSetup.LobbyServerAddress);
        }
        else
        {
            Debug.LogError("Failed to fetch list of lobbies at " + GlobalSetup.LobbyServersUrl);
        }

        Session.IntegrationService.Init(aCallback);

    }

    public void ShareLevelUp(int level)
    {
        paymentService.ShareLevelUp(level);
    }

    public void ShareUnlock(MonsterKind kind)
    {
        paymentService.ShareUnlock(kind);
    }

    public void ShareUpgrade(MonsterKind kind, int level)
    {
        paymentService.ShareUpgrade(kind, level);
    }

    public void ShareUnlock(SpellKind kind)
    {
        paymentService.ShareUnlock(kind);
    }

    public void ShareUpgrade(SpellKind kind, int level)
    {
        paymentService.ShareUpgrade(kind, level);
    }

    public void ShareUnlock(BuildingKind kind)
    {
        paymentService.ShareUnlock(kind);
    }

    public void ShareUpgrade(BuildingKind kind, int level)
    {
        paymentService.ShareUpgrade(kind, level);
    }

    public void ShareWin(int starsCount, DifficultyLevel difficultyLevel)
    {
        Debug.Log("Sharing Win:"+difficultyLevel+": "+starsCount);
        paymentService.ShareWin(starsCount, difficultyLevel);
    }

    public void ShareCollectArtifact(Artifact artifact)
    {
        paymentService.ShareCollectArtifact(artifact);
    }

    /// <summary>
    /// Reports the level, campaign and win flag to the server. The reply is ignored.
    /// </summary>
    public void UpdateLastLevel(int index, Campaign currentCampaign, bool win)
    {
        StartCoroutine(SendPostRequest(GetLevelDoneRequest(index, currentCampaign, win), delegate(WWWRequest request) { }));
    }

    /// <summary>
    /// Unity calls this on pause and resume. Going to the background asks the payment service to
    /// notify the player when lives refill, but only if they are currently empty.
    /// </summary>
    public void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            NotifyWhenLivesFull(true);
        }
    }

    public void NotifyWhenLivesFull(bool onlyWhenEmpty)
    {
        if (Session.PaymentServiceExists())
        {
            paymentService.NotifyWhenLivesFull(onlyWhenEmpty);
        }
    }

    /// <summary>
    /// Needs an active multiplayerState, since its callback is used without a check.
    /// </summary>
    public void RegisterMultiplayerGameServer(string gameId)
    {
        multiplayerState.multiplayerCallback.OnRegisterGameServerMode(gameId);
    }

    public void RegisterConnectClientMode(string gameId)
    {
        multiplayerState.multiplayerCallback.OnRegisterConnectedClientMode(gameId);
    }

    /// <summary>
    /// Answers a low-memory notice with the game's soft memory cleanup.
    /// </summary>
    public void ReceivedMemoryWarning(string message)
    {
        Utils.SoftMemoryClean();
    }

    /// <summary>
    /// Returns 0 with a warning when the partner configuration has no price for the item, as the
    /// bonus and base getters below do.
    /// </summary>
    internal static int GetItemValue(ItemType type)
    {
        if (PartnerSetup.CurrentPartnerConfig.Prices.ContainsKey(type))
        {
            return PartnerSetup.CurrentPartnerConfig.Prices[type].GetValue();
        }

        Debug.LogWarning("Unable to find currentParter config price for " + type + " while getting Item Value");
        return 0;
    }

    internal static int GetItemBonusValue(ItemType type)
    {
        if (PartnerSetup.CurrentPartnerConfig.Prices.ContainsKey(type))
        {
            return PartnerSetup.CurrentPartnerConfig.Prices[type].bonusRubies;
        }
        Debug.LogWarning("Unable to find currentParter config price for " + type + " while getting Bonus Ruby Value");
        return 0;
    }

    internal static int GetItemBaseValue(ItemType type)
    {
        if (PartnerSetup.CurrentPartnerConfig.Prices.ContainsKey(type))
        {
            return PartnerSetup.CurrentPartnerConfig.Prices[type].baseRubies;
        }
        Debug.LogWarning("Unable to find currentParter config price for " + type + " while getting Base Ruby Value");
        return 0;
    }

    /// <summary>
    /// Before a service is replaced, the current local save, its description and hash are read, and
    /// two of the cases pass them to the new service. The old component is destroyed and the new
    /// one added to this GameObject. The new service is initialised with the game's callback rather
    /// than this object, and with a null uid. Kinds not listed throw NotImplementedException.
    /// </summary>
    public void SwitchPaymentSystem(PartnerKind partnerKind)
    {
        Debug.Log("Switching payment system to: " + partnerKind);

        switch (partnerKind)
        {
            case PartnerKind.OkAndroid:
                SessionPlayer save = Session.LoadSave();
                string localDesc = SessionPlayer.LoadDescription();
                string localHash;
                // Only the hash output is used. Computing it on the loaded save gives the new
                // service the hash of the save it actually holds.
                save.GetSaveTextAndHash(out localHash);

                Destroy(paymentService as UnityEngine.Object);
                paymentService = gameObject.AddComponent<OkAndroidPaymentService>();

                OkAndroidPaymentService alternativeService =(OkAndroidPaymentService)paymentService;
                alternativeService.localProgress = save;
                alternativeService.localDescription = localDesc;
                alternativeService.localHash = localHash;
                paymentService.Init(defaultPurchaseCallback, callback, null);
                break;
            case PartnerKind.Soomla:
                Destroy(paymentService as UnityEngine.Object);
                paymentService = gameObject.AddComponent<SoomlaPurchaseService>();
                paymentService.Init(defaultPurchaseCallback, callback, null);
                break;
            case PartnerKind.Unknown:
                SessionPlayer save2 = Session.LoadSave();
                string localDesc2 = SessionPlayer.LoadDescription();
                string localHash2;
                save2.GetSaveTextAndHash(out localHash2);

                Destroy(paymentService as UnityEngine.Object);
                paymentService = gameObject.AddComponent<UnknownPaymentService>();

                UnknownPaymentService s =(UnknownPaymentService)paymentService;
                s.localProgress = save2;
                s.localDescription = localDesc2;
                s.localHash = localHash2;
                paymentService.Init(defaultPurchaseCallback, callback, null);
                break;

            default:
                throw new NotImplementedException();
            
        }
    }

    public bool IsPremiumAccount()
    {
        return  HasEnchant(WealthType.PREMIUM_ACCOUNT); 
    }

    /// <summary>
    /// Lowercase property for PlayerWealth callers; it reads the same value as
    /// Get(WealthType.LIVES).
    /// </summary>
    public int lives { get { return Get(WealthType.LIVES); } }

    /// <summary>
    /// Returns the opponent only for duel and ranked games. Other game types are logged and give
    /// null, and so does the absence of a game.
    /// </summary>
    public FriendInfo GetOpponentInfo()
    {
        if (multiplayerState != null)
        {
        
            if (multiplayerState.GameType == MultiplayerGameType.Duel)
            {
                return multiplayerState.opponentInfo;
            }
            else if (multiplayerState.GameType == MultiplayerGameType.Ranked)
            {
                return multiplayerState.opponentInfo;
            }

            Debug.Log("Nety infi o sopernike: " + multiplayerState.GameType);
        }
        return null;
    }

    /// <summary>
    /// Needs an active multiplayerState. A uid that is not a known friend sets the opponent to
    /// null.
    /// </summary>
    public void SetOpponentInfo(string friendUid) {

        multiplayerState.opponentInfo = GetFriendInfo(friendUid);   

    }

    /// <summary>
    /// A premium account counts as having lives whatever the LIVES balance.
    /// </summary>
    public bool IsLivesOk()
    {
        return IsPremiumAccount() || Get(WealthType.LIVES) > 0;
    }
}
