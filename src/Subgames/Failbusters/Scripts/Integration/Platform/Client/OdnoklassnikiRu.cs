/// <summary>
/// Connects the game to the Odnoklassniki social platform. It reads the user id from the page URL
/// and the Base64 session data the page hands in, signs REST API calls with that session, and
/// drives page script through ExternalEval for invites, payments and feed posts. LoadOkData fills
/// currentParams, and every API call, signature and share reads it afterwards, so LoadOkData must
/// run before OnAuthorized or any share. After authorization, OnAuthorized chains the profile sync,
/// the friends sync and the referer report. Results arrive through nested coroutine callbacks that
/// end in Session.IntegrationService requests.
/// </summary>
internal class OdnoklassnikiRu : AbstractWebPlatform
{
	/// <summary>
	/// Session values taken from the decoded page data, such as application_key, session_key,
	/// session_secret_key, api_server and an optional referer; replaced as a whole on each load.
	/// </summary>
	private System.Collections.Generic.Dictionary<string, string> currentParams;

	private int currentLevel;

	public static string staticData;

	/// <summary>
	/// Last signed stream.publish parameter set, kept after CallStreamPublish returns.
	/// </summary>
	private System.Collections.Generic.Dictionary<string, string> streamPublishParam;

	public OdnoklassnikiRu()
	{
	}

	/// <summary>
	/// Falls back to the passed userid, but a "uid=" piece in the page URL overrides it. For
	/// example, "page?a=1&amp;uid=42" splits into "page", "a=1" and "uid=42", so uid becomes "42".
	/// </summary>
	public override void Auth(string userid)
	{
        this.InitJsLocationCheck("game-host.example");
		this.uid = userid;
		string[] array = UnityEngine.Application.srcValue.Split(new char[]
		{
			'?',
			'&'
		});
		// A single piece means the URL had no '?' or '&', so there are no query parameters to
		// scan.
		if (array.Length > 1)
		{
			foreach (string text in array)
			{
				// Any piece that contains "uid=" matches, and the last match wins.
				if (text.Contains("uid="))
				{
					// Splitting into at most two parts keeps any '=' inside the value.
					string[] array3 = text.Split(new char[]
					{
						'='
					}, 2);
					this.uid = array3[1].Trim();
				}
			}
		}
		// Asks the page to send its login data back, which is expected to arrive through
		// LoadOkData.
		UnityEngine.Application.ExternalEval("passLoginData()");
	}

	/// <summary>
	/// Builds the same parameter set as LoadOkData, but from the "data" web argument and without
	/// auth_sig. A missing required key throws KeyNotFoundException from the dictionary indexer.
	/// </summary>
	private void InitCurrentParams()
	{
		System.Collections.Generic.Dictionary<string, string> webArguments = Utils.GetWebArguments();
		string s = webArguments["data"];
		byte[] bytes = System.Convert.FromBase64String(s);
		System.Collections.Generic.Dictionary<string, string> dictionary = JsonFx.Json.JsonReader.Deserialize<System.Collections.Generic.Dictionary<string, string>>(System.Text.Encoding.UTF8.GetString(bytes));
		this.currentParams = new System.Collections.Generic.Dictionary<string, string>();
		this.currentParams.Add("application_key", dictionary["applicationKey"]);
		this.currentParams.Add("api_server", dictionary["apiServer"]);
		this.currentParams.Add("apiconnection", dictionary["apiconnection"]);
		this.currentParams.Add("session_key", dictionary["sessionKey"]);
		// The logged user id comes from the web arguments, not from the decoded JSON.
		this.currentParams.Add("logged_user_id", webArguments["uid"]);
		this.currentParams.Add("session_secret_key", dictionary["sessionSecretKey"]);
		string value = string.Empty;
		if (dictionary.TryGetValue("referer", out value))
		{
			this.currentParams.Add("referer", value);
		}
	}

	/// <summary>
	/// Decodes the Base64 UTF-8 JSON from the page into currentParams, keeps the raw string as
	/// this.data, and starts the auth request. Each required key must be present in the JSON, or
	/// the indexer throws before any state changes except the new empty currentParams.
	/// </summary>
	public void LoadOkData(string data)
	{
		System.Collections.Generic.Dictionary<string, string> webArguments = Utils.GetWebArguments();
		string s = data;
		byte[] bytes = System.Convert.FromBase64String(s);
		System.Collections.Generic.Dictionary<string, string> dictionary = JsonFx.Json.JsonReader.Deserialize<System.Collections.Generic.Dictionary<string, string>>(System.Text.Encoding.UTF8.GetString(bytes));
		this.currentParams = new System.Collections.Generic.Dictionary<string, string>();
		this.currentParams.Add("auth_sig", dictionary["auth_sig"]);
		this.currentParams.Add("application_key", dictionary["applicationKey"]);
		this.currentParams.Add("api_server", dictionary["apiServer"]);
		this.currentParams.Add("apiconnection", dictionary["apiconnection"]);
		this.currentParams.Add("session_key", dictionary["sessionKey"]);
		this.currentParams.Add("logged_user_id", webArguments["uid"]);
		this.currentParams.Add("session_secret_key", dictionary["sessionSecretKey"]);
		string value = string.Empty;
		// The referer key is optional, so ReportReferer later finds it only when the page supplied
		// it.
		if (dictionary.TryGetValue("referer", out value))
		{
			this.currentParams.Add("referer", value);
		}
		// Must be set before GetAuthRequest, because AuthRequestWithData is built from this.data.
		this.data = data;
		UnityEngine.Debug.Log("Data loaded");
		AuthRequest authRequest = this.GetAuthRequest();
		base.StartCoroutine(this.RequestAuthCoroutine(authRequest));
	}

	/// <summary>
	/// Leaves fullscreen before handing control to the page's invite script.
	/// </summary>
	public override void InviteFriends()
	{
		Utils.SetFullscreen(false);
		UnityEngine.Application.ExternalEval("InviteFriends();");
	}

	public override bool IsFriendsSupported()
	{
		return true;
	}

	/// <summary>
	/// Each Share method follows the same pattern: leave fullscreen, fill placeholder values for
	/// the share texts, build the
	/// wallImages50x50/&lt;language&gt;/&lt;category&gt;/&lt;name&gt;.png image path, and pass
	/// text, button text and image title to CallStreamPublish. Here the image is
	/// LevelUp&lt;campaign&gt;.png.
	/// </summary>
	public override void ShareLevelUp(int level)
	{
		Utils.SetFullscreen(false);
		System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
		dictionary.Add("level", level.ToString());
		// The campaign is appended directly to "LevelUp", so campaign X gives
		// ".../LevelUp/LevelUpX.png".
		string urlImage = "wallImages50x50/" + Localization.instance.currentLanguage + "/LevelUp/LevelUp" + Session.sessionPlayer.CurrentCampaign + ".png";
		this.CallStreamPublish(Session.IntegrationService.GetShareText("levelUp", KindKind.None, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense", urlImage, Session.IntegrationService.GetShareButtonText("levelUp", KindKind.None, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense/?", Session.IntegrationService.GetShareImageTitle("levelUp", KindKind.None, Session.sessionPlayer.CurrentCampaign, dictionary));
	}

	public override void ShareUnlock(MonsterKind kind)
	{
		Utils.SetFullscreen(false);
		System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
		// Monster texts use the localization keys <kind> and <kind>Descr.
		dictionary.Add("unitName", Localization.Localize(kind.ToString()));
		dictionary.Add("unitDescr", Localization.Localize(kind + "Descr"));
		string urlImage = "wallImages50x50/" + Localization.instance.currentLanguage + "/Monster/" + kind + ".png";
		this.CallStreamPublish(Session.IntegrationService.GetShareText("unlock", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense", urlImage, Session.IntegrationService.GetShareButtonText("unlock", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense/?", Session.IntegrationService.GetShareImageTitle("unlock", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, dictionary));
	}

	public override void ShareUpgrade(MonsterKind kind, int level)
	{
		Utils.SetFullscreen(false);
		System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
		dictionary.Add("unitName", Localization.Localize(kind.ToString()));
		dictionary.Add("unitDescr", Localization.Localize(kind + "Descr"));
		dictionary.Add("unitLevel", level.ToString());
		string urlImage = "wallImages50x50/" + Localization.instance.currentLanguage + "/Monster/" + kind + ".png";
		this.CallStreamPublish(Session.IntegrationService.GetShareText("upgrade", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense", urlImage, Session.IntegrationService.GetShareButtonText("upgrade", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense/?", Session.IntegrationService.GetShareImageTitle("upgrade", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, dictionary));
	}

	public override void ShareUnlock(SpellKind kind)
	{
		Utils.SetFullscreen(false);
		System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
		dictionary.Add("spellName", Localization.Localize(kind.ToString()));
		// Spell descriptions use the "_Desc" suffix, unlike monsters ("Descr") and buildings
		// ("DescriptionSmall").
		dictionary.Add("spellDescr", Localization.Localize(kind + "_Desc"));
		string urlImage = "wallImages50x50/" + Localization.instance.currentLanguage + "/Spell/" + kind + ".png";
		this.CallStreamPublish(Session.IntegrationService.GetShareText("unlock", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense", urlImage, Session.IntegrationService.GetShareButtonText("unlock", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense/?", Session.IntegrationService.GetShareImageTitle("unlock", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, dictionary));
	}

	public override void ShareUpgrade(SpellKind kind, int level)
	{
		Utils.SetFullscreen(false);
		System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
		dictionary.Add("spellName", Localization.Localize(kind.ToString()));
		dictionary.Add("spellDescr", Localization.Localize(kind + "_Desc"));
		dictionary.Add("spellLevel", level.ToString());
		string urlImage = "wallImages50x50/" + Localization.instance.currentLanguage + "/Spell/" + kind + ".png";
		this.CallStreamPublish(Session.IntegrationService.GetShareText("upgrade", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense", urlImage, Session.IntegrationService.GetShareButtonText("upgrade", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense/?", Session.IntegrationService.GetShareImageTitle("upgrade", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, dictionary));
	}

	public override void ShareUnlock(BuildingKind kind)
	{
		Utils.SetFullscreen(false);
		System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
		dictionary.Add("buildingName", Localization.Localize(kind.ToString()));
		dictionary.Add("buildingDescr", Localization.Localize(kind + "DescriptionSmall"));
		string urlImage = "wallImages50x50/" + Localization.instance.currentLanguage + "/Building/" + kind + ".png";
		this.CallStreamPublish(Session.IntegrationService.GetShareText("unlock", KindKind.Building, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense", urlImage, Session.IntegrationService.GetShareButtonText("unlock", KindKind.Building, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense/?", Session.IntegrationService.GetShareImageTitle("unlock", KindKind.Building, Session.sessionPlayer.CurrentCampaign, dictionary));
	}

	public override void ShareUpgrade(BuildingKind kind, int level)
	{
		Utils.SetFullscreen(false);
		System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
		dictionary.Add("buildingName", Localization.Localize(kind.ToString()));
		dictionary.Add("buildingDescr", Localization.Localize(kind + "DescriptionSmall"));
		dictionary.Add("buildingLevel", level.ToString());
		string urlImage = "wallImages50x50/" + Localization.instance.currentLanguage + "/Building/" + kind + ".png";
		this.CallStreamPublish(Session.IntegrationService.GetShareText("upgrade", KindKind.Building, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense", urlImage, Session.IntegrationService.GetShareButtonText("upgrade", KindKind.Building, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense/?", Session.IntegrationService.GetShareImageTitle("upgrade", KindKind.Building, Session.sessionPlayer.CurrentCampaign, dictionary));
	}

	/// <summary>
	/// Names and descriptions come from the next unlocked or endless level, while levelNumber is
	/// the index of the current level. The image is chosen by campaign and star count, for example
	/// 3 stars in campaign C gives ".../Win/C_3.png".
	/// </summary>
	public override void ShareWin(int starsCount, DifficultyLevel difficultyLevel)
	{
		Utils.SetFullscreen(false);
		System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
		LevelConfig levelConfig = Session.DetectNextUnlockedOrEndlessLevel();
		string name = levelConfig.Name;
		dictionary.Add("nextLevelName", Localization.Localize(name + "Name"));
		dictionary.Add("nextLevelDescr", Localization.Localize(name + "Descr"));
		dictionary.Add("levelNumber", Session.CurrentLevel.Index.ToString());
		dictionary.Add("difficultyLevel", Localization.Localize(difficultyLevel.ToString()));
		// The star string is built by Utils.Multiply from "*" and starsCount.
		dictionary.Add("starCount", Utils.Multiply("*", starsCount));
		string urlImage = "wallImages50x50/" + Localization.instance.currentLanguage + "/Win/" + Session.sessionPlayer.CurrentCampaign + "_" + starsCount + ".png";
		this.CallStreamPublish(Session.IntegrationService.GetShareText("win", KindKind.None, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense", urlImage, Session.IntegrationService.GetShareButtonText("win", KindKind.None, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense/?", Session.IntegrationService.GetShareImageTitle("win", KindKind.None, Session.sessionPlayer.CurrentCampaign, dictionary));
	}

	public override void ShareCollectArtifact(Artifact artifact)
	{
		Utils.SetFullscreen(false);
		System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
		// Artifact texts are keyed by ArtifactKind, and the image file name also uses the kind,
		// not the level.
		dictionary.Add("artifactName", Localization.Localize(artifact.ArtifactKind.ToString()));
		dictionary.Add("artifactDescr", Localization.Localize(artifact.ArtifactKind + "Descr"));
		dictionary.Add("artifactLevel", artifact.Level.ToString());
		string urlImage = "wallImages50x50/" + Localization.instance.currentLanguage + "/Artifact/" + artifact.ArtifactKind + ".png";
		this.CallStreamPublish(Session.IntegrationService.GetShareText("collect", KindKind.Artifact, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense", urlImage, Session.IntegrationService.GetShareButtonText("collect", KindKind.Artifact, Session.sessionPlayer.CurrentCampaign, dictionary), "http://www.odnoklassniki.ru/game/steam_defense/?", Session.IntegrationService.GetShareImageTitle("collect", KindKind.Artifact, Session.sessionPlayer.CurrentCampaign, dictionary));
	}

	public override string GetPartnerShareIcon()
	{
		return "odnoklassniki";
	}

	public override string GetPartnerCurrencyIcon()
	{
		return "odnoklassniki";
	}

	public override string GetPartnerUrl()
	{
		return "http://odnoklassniki.ru/game/steam_defense";
	}

	public override bool CanShare()
	{
		return true;
	}

	public override string GetPartnerName()
	{
		return "ODNOKLASSNIKI_RU";
	}

	/// <summary>
	/// The "oka" tag marks this partner, and this.data is the raw Base64 string stored by
	/// LoadOkData.
	/// </summary>
	public override AuthRequest GetAuthRequest()
	{
		return new AuthRequestWithData(this.uid, "oka", this.data);
	}

	/// <summary>
	/// Stops silently when InitPaymentRequest returns null, which happens when there is no current
	/// auth or wrapping the request fails.
	/// </summary>
	public override void Purchase(ItemType type)
	{
		InitPayment initPayment = this.InitPaymentRequest();
		if (initPayment == null)
		{
			return;
		}
		initPayment.type = type.ToString();
		this.ProcessPayment(initPayment, delegate(string s)
		{
			// A null result from ProcessPayment opens no payment page. Otherwise the string is
			// escaped for the single-quoted JS argument before the page's payment window opens.
			if (s != null)
			{
				UnityEngine.Application.ExternalEval("OpenPaymentOk('" + OdnoklassnikiRu.EscapeJsString(s) + "')");
				Utils.SetFullscreen(false);
			}
		});
	}

	public override void SyncFriends(string data)
	{
	}

	/// <summary>
	/// Returns a wrapped InitPayment tagged with this partner's name, or null when not authorized
	/// or when WrapRequest throws; the exception is only logged.
	/// </summary>
	public InitPayment InitPaymentRequest()
	{
		if (Session.IntegrationService.currentAuth == null)
		{
			return null;
		}
		InitPayment initPayment = new InitPayment("ODNOKLASSNIKI_RU");
		try
		{
			Session.IntegrationService.WrapRequest(initPayment);
			return initPayment;
		}
		catch (System.Exception ex)
		{
			UnityEngine.Debug.LogError("Error:" + ex);
		}
		return null;
	}

	/// <summary>
	/// Formats the float price from the integration service into the localized
	/// "oka_item_name_template" pattern.
	/// </summary>
	public override string GetItemPrice(ItemType type)
	{
		return string.Format(Localization.Localize("oka_item_name_template"), Session.IntegrationService.GetItemPriceFloat(type));
	}

	/// <summary>
	/// The base handler runs first. The three sync steps that follow read currentParams, so
	/// LoadOkData must already have filled it.
	/// </summary>
	public override void OnAuthorized()
	{
		base.OnAuthorized();
		this.SyncMyInfo();
		this.SyncMyFriends();
		this.ReportReferer();
		Session.IntegrationService.StartFriendsRequest();
	}

	/// <summary>
	/// Fetches the logged user's own profile and posts name, picture, sex, age and current language
	/// to the game server.
	/// </summary>
	public void SyncMyInfo()
	{
		UnityEngine.Debug.Log("Sync my info called");
		this.GetOkUserInfos(this.currentParams["logged_user_id"], delegate(System.Collections.Generic.List<OkUserInfo> list)
		{
			// Takes the first entry of the list; a single uid was requested.
			OkUserInfo okUserInfo = null;
			foreach (OkUserInfo current in list)
			{
				okUserInfo = current;
				break;
			}
			UnityEngine.Debug.Log("My info, name: " + okUserInfo.first_name);
			base.StartCoroutine(this.SendPostRequest(Session.IntegrationService.SyncMyInfoRequest(okUserInfo.first_name, okUserInfo.pic_5, okUserInfo.sex, okUserInfo.age, Session.CurrentLanguage.ToString()), delegate(WWWRequest www)
			{
				UnityEngine.Debug.Log("Sync my info done");
			}));
		});
	}

	/// <summary>
	/// Chains three requests: friends.getAppUsers for uids, users.getInfo for their profiles, then
	/// a game-server sync whose reply replaces the friend list in IntegrationService.
	/// </summary>
	public void SyncMyFriends()
	{
		UnityEngine.Debug.Log("Sync friends called");
		System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
		dictionary.Add("application_key", this.currentParams["application_key"]);
		dictionary.Add("session_key", this.currentParams["session_key"]);
		dictionary.Add("method", "friends.getAppUsers");
		// The signature covers application_key, session_key and method, so sig must be added after
		// them and before the URL is built.
		this.AddSigToParams(dictionary);
		base.StartCoroutine(this.SendSimpleRequestToUrl(this.GetOkRestApiRequestUrl(dictionary), delegate(string s)
		{
			OkFriendsResponse okFriendsResponse = JsonFx.Json.JsonReader.Deserialize<OkFriendsResponse>(s);
			// Caps the list at 100 uids. With 130 uids, RemoveRange(100, 30) keeps the first 100.
			if (okFriendsResponse.uids.Count > 100)
			{
				okFriendsResponse.uids.RemoveRange(100, okFriendsResponse.uids.Count - 100);
			}
			// The capped uids are joined with commas, for example "1,2,3", and become the uids
			// parameter of users.getInfo.
			string text = string.Join(",", okFriendsResponse.uids.ToArray());
			UnityEngine.Debug.Log("Uids as array: " + text);
			this.GetOkUserInfos(text, delegate(System.Collections.Generic.List<OkUserInfo> list)
			{
				System.Collections.Generic.List<SyncFriend> list2 = new System.Collections.Generic.List<SyncFriend>();
				foreach (OkUserInfo current in list)
				{
					list2.Add(new SyncFriend(current.uid, current.first_name, current.pic_5, current.last_name));
				}
				UnityEngine.Debug.Log("Will sync " + list2.Count + " friends");
				// The failure callback is empty, so a failed sync leaves the current friend list
				// unchanged.
				base.StartCoroutine(Session.IntegrationService.SendPostRequestArray<SyncFriend>(Session.IntegrationService.SyncFriendsRequest(list2), list2, delegate(WWWRequest request)
				{
					UnityEngine.Debug.Log("Sync my friends done");
					GetFriendsResponse getFriendsResponse = WWWRequestEncoder.DecodeResponse<GetFriendsResponse>(request);
					Session.IntegrationService.UpdateFriends(getFriendsResponse.friends);
				}, delegate(WWWRequest request)
				{
				}));
			});
		}));
	}

	/// <summary>
	/// Signs a users.getInfo call for a comma-separated uid list and hands the parsed profiles to
	/// resultCallback. The callback always runs once the response arrives, with an empty list when
	/// the reply is not a JSON array.
	/// </summary>
	private void GetOkUserInfos(string uids, System.Action<System.Collections.Generic.List<OkUserInfo>> resultCallback)
	{
		UnityEngine.Debug.Log("Get user infos called, uids: " + uids);
		System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
		dictionary.Add("uids", uids);
		dictionary.Add("fields", "first_name,last_name,pic_5,gender");
		dictionary.Add("application_key", this.currentParams["application_key"]);
		dictionary.Add("session_key", this.currentParams["session_key"]);
		dictionary.Add("method", "users.getInfo");
		this.AddSigToParams(dictionary);
		base.StartCoroutine(this.SendSimpleRequestToUrl(this.GetOkRestApiRequestUrl(dictionary), delegate(string s)
		{
			// The raw reply is logged only at statistic level above 5.
			if (GlobalSetup.LevelOfStatistic > 5)
			{
				UnityEngine.Debug.Log("GetOkUserInfos");
				UnityEngine.Debug.Log(s);
			}
			// Parsed untyped because the reply may be an array of user objects or some other JSON
			// value.
			object obj = new JsonFx.Json.JsonReader(s).Deserialize();
			System.Collections.Generic.List<OkUserInfo> list = new System.Collections.Generic.List<OkUserInfo>();
			if (obj.GetType().IsArray)
			{
				System.Collections.IList list2 = (System.Collections.IList)obj;
				foreach (object current in list2)
				{
					// Each element is cast to a string-keyed dictionary. uid, first_name,
					// last_name, pic_5 and gender must be present as strings, or the cast or
					// indexer throws.
					System.Collections.Generic.Dictionary<string, object> dictionary2 = (System.Collections.Generic.Dictionary<string, object>)current;
					OkUserInfo okUserInfo = new OkUserInfo();
					okUserInfo.uid = (string)dictionary2["uid"];
					okUserInfo.first_name = (string)dictionary2["first_name"];
					okUserInfo.last_name = (string)dictionary2["last_name"];
					okUserInfo.pic_5 = (string)dictionary2["pic_5"];
					okUserInfo.sex = (string)dictionary2["gender"];
					// age is optional; the initial 0 is only a placeholder, because TryGetValue
					// overwrites it, and okUserInfo.age keeps its default 0 when the key is
					// absent.
					object obj2 = 0;
					if (dictionary2.TryGetValue("age", out obj2))
					{
						okUserInfo.age = (int)obj2;
					}
					list.Add(okUserInfo);
				}
			}
			resultCallback(list);
		}));
	}

	/// <summary>
	/// Joins the parameters as key=value pairs separated by '&amp;' in dictionary enumeration order
	/// and appends them to api_server + "fb.do?". For example, {method: m, sig: s} gives
	/// "&lt;api_server&gt;fb.do?method=m&amp;sig=s".
	/// </summary>
	private string GetOkRestApiRequestUrl(System.Collections.Generic.Dictionary<string, string> param)
	{
		string text = null;
		bool flag = true;
		foreach (System.Collections.Generic.KeyValuePair<string, string> current in param)
		{
			string str = current.Key + "=" + current.Value;
			if (flag)
			{
				flag = false;
				text = str;
			}
			else
			{
				text = text + "&" + str;
			}
		}
		return this.currentParams["api_server"] + "fb.do?" + text;
	}

	/// <summary>
	/// Returns the MD5 of the UTF-8 bytes as 32 lowercase hex characters, two per byte ("x2").
	/// </summary>
	private string CalcMD5(string input)
	{
		System.Security.Cryptography.MD5 mD = System.Security.Cryptography.MD5.Create();
		byte[] array = mD.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		for (int i = 0; i < array.Length; i++)
		{
			stringBuilder.Append(array[i].ToString("x2"));
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Builds the request signature by sorting keys with the default string comparer, concatenating
	/// key=value pairs with no separator, appending session_secret_key and hashing with MD5. For
	/// example, {method: m, application_key: a} hashes "application_key=amethod=m" plus the secret.
	/// </summary>
	private string CalcMd5SigForDictionary(System.Collections.Generic.Dictionary<string, string> param)
	{
		string text = null;
		bool flag = true;
		System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
		foreach (System.Collections.Generic.KeyValuePair<string, string> current in param)
		{
			list.Add(current.Key);
		}
		// Sorting makes the signature independent of the order in which parameters were added.
		list.Sort();
		foreach (string current2 in list)
		{
			string str = current2 + "=" + param[current2];
			if (flag)
			{
				flag = false;
				text = str;
			}
			else
			{
				text += str;
			}
		}
		text += this.currentParams["session_secret_key"];
		return this.CalcMD5(text);
	}

	/// <summary>
	/// Adds "sig" last so the signature excludes itself. Any parameter added afterwards is not
	/// covered by the signature.
	/// </summary>
	private void AddSigToParams(System.Collections.Generic.Dictionary<string, string> param)
	{
		param.Add("sig", this.CalcMd5SigForDictionary(param));
	}

	/// <summary>
	/// Builds and signs a stream.publish parameter set, logs it with session_key masked, and asks
	/// the page to show the platform's publish confirmation with the message and signature.
	/// </summary>
	private void CallStreamPublish(string text, string link, string image, string actionText, string actionHref, string attachmentDescr)
	{
		System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
		dictionary.Add("method", "stream.publish");
		dictionary.Add("message", text);
		// The attachment and action_links values are JSON strings, and they are part of the signed
		// parameters.
		dictionary.Add("attachment", this.GetStreamPublishAttachment("Steam Defense", link, image));
		dictionary.Add("action_links", this.GetStreamPublishActionLinks(actionText, actionHref));
		dictionary.Add("session_key", this.currentParams["session_key"]);
		dictionary.Add("application_key", this.currentParams["application_key"]);
		this.streamPublishParam = dictionary;
		this.AddSigToParams(this.streamPublishParam);
		foreach (System.Collections.Generic.KeyValuePair<string, string> current in this.streamPublishParam)
		{
			UnityEngine.Debug.Log(current.Key + ") " + (current.Key == "session_key" ? "***" : current.Value));
		}
		// Both arguments are escaped because they are placed inside single-quoted JS string
		// literals.
		string script = "FAPI.UI.showConfirmation('stream.publish','" + OdnoklassnikiRu.EscapeJsString(this.streamPublishParam["message"]) + "','" + OdnoklassnikiRu.EscapeJsString(this.streamPublishParam["sig"]) + "');";
		UnityEngine.Debug.Log(script);
		UnityEngine.Application.ExternalEval(script);
	}

	/// <summary>
	/// Escapes a string for a single-quoted JS literal and maps null to empty. Backslashes are
	/// doubled first, so the backslashes added for quotes and newlines are not doubled again; for
	/// example, it's becomes it\'s.
	/// </summary>
	private static string EscapeJsString(string value)
	{
		if (value == null)
		{
			return string.Empty;
		}
		return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
	}

	/// <summary>
	/// Produces the attachment JSON with a caption and one image media entry, for example
	/// {"caption":"T","media":[{"href":"L","src":"I","type":"image"}]}.
	/// </summary>
	private string GetStreamPublishAttachment(string text, string link, string image)
	{
		return string.Concat(new string[]
		{
			"{\"caption\":\"",
			text,
			"\",\"media\":[{\"href\":\"",
			link,
			"\",\"src\":\"",
			image,
			"\",\"type\":\"image\"}]}"
		});
	}

	/// <summary>
	/// Produces a one-element action_links JSON array with a text and href pair.
	/// </summary>
	private string GetStreamPublishActionLinks(string text1, string href1)
	{
		return string.Concat(new string[]
		{
			"[{\"text\":\"",
			text1,
			"\",\"href\":\"",
			href1,
			"\"}]"
		});
	}

	/// <summary>
	/// Reports the referer only when the decoded page data held one.
	/// </summary>
	private void ReportReferer()
	{
		string value = string.Empty;
		if (this.currentParams.TryGetValue("referer", out value))
		{
			UnityEngine.Debug.Log("Report referer");
			Session.IntegrationService.ReportRefererRequest(value);
		}
	}
}
