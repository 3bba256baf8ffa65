using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

using UnityEngine;
using JsonFx.Json;

class VKPaymentService : AbstractWebPlatform
{
	public static string staticData = string.Empty;


	public override void ParseParams(string userid = "")
	{
		data = staticData;
		base.ParseParams(userid);
	}

	public override void Auth(string userid)
	{
		AuthRequest request = GetAuthRequest();
		StartCoroutine(RequestAuthCoroutine(request));


	}

	public override void InviteFriends()
	{
		Utils.SetFullscreen(false);
		Application.ExternalEval("VKCallMethod(\"showInviteBox\");");
	}

	public override bool IsFriendsSupported()
	{
		return true;
	}

	public override string GetPartnerShareIcon()
	{
		return "vkontakte";
	}

	public override string GetPartnerCurrencyIcon()
	{
		return "vkontakte";
	}

	public override string GetPartnerUrl()
	{
		return "http://vk.com/example_game";
	}

	public override bool CanShare()
	{
#if UNITY_WEBPLAYER && (!UNITY_EDITOR || GOD_MODE)
        return true;
#else
		return false;
#endif
	}

	public override string GetPartnerName()
	{
		return "VKONTAKTE_RU";
	}

	public override void Purchase(ItemType type)
	{
		Utils.SetFullscreen(false);
		Application.ExternalEval("OpenPaymentVk('" + type + "')");
	}

	public override AuthRequest GetAuthRequest()
	{
		InitJsLocationCheck("game-site.example");

		return new AuthRequestWithData(uid, "vka", data);
	}

	public override string GetItemPrice(ItemType type)
	{
		return string.Format(Localization.Localize("vka_item_name_template"), Session.IntegrationService.GetItemPriceFloat(type));
	}

	public override void OnAuthorized()
	{
#if UNITY_WEBPLAYER && (!UNITY_EDITOR || GOD_MODE)
        Application.ExternalEval("SyncFriends()");
#endif
		base.OnAuthorized();

		SyncMyInfo();
	}

	public override void SyncFriends(string data)
	{
		JsonReaderSettings settings = new JsonReaderSettings();
		settings.AllowUnquotedObjectKeys = true;
		settings.TypeHintName = "_t";
		JsonReader jsonReader = new JsonReader(data, settings);
		object friendsData = jsonReader.Deserialize();
		if (friendsData is Error)
		{
			throw (Error)friendsData;
		}
		if (friendsData != null && friendsData.GetType().IsArray)
		{
			Array array = (Array)friendsData;
			if (array.Length > 0)
			{
				SyncFriend[] friends = (SyncFriend[])(System.Object)array;
				var list = new List<SyncFriend>(friends);
				StartCoroutine(Session.IntegrationService.SendPostRequestArray<SyncFriend>(Session.IntegrationService.SyncFriendsRequest(list), list, (WWWRequest request) =>
				{
					var getFriendsResponse = WWWRequestEncoder.DecodeResponse<GetFriendsResponse>(request);
					Session.IntegrationService.UpdateFriends(getFriendsResponse.friends);
				}, (WWWRequest request) =>
				{
				}));
			}
		}
	}

	public void SyncMyInfo()
	{
		Debug.LogWarning("Start sync my info");
		StartCoroutine(SendPostRequest(Session.IntegrationService.SyncMyInfoRequest(string.Empty, string.Empty, string.Empty, 0, Session.CurrentLanguage.ToString()), 
		                               (WWWRequest www) =>
		{
			Session.IntegrationService.RequestPlayerInfo((PlayerInfoResponse response) =>
			{
				Session.IntegrationService.myInfo = new FriendInfo();
				Session.IntegrationService.myInfo.uid = uid;
				Session.IntegrationService.myInfo.photo = response.photo;
				Session.IntegrationService.myInfo.name = response.nick;
			});
		}));
	}

	public override void ShareLevelUp(int level)
	{
#if UNITY_WEBPLAYER && (!UNITY_EDITOR || GOD_MODE)
		Dictionary<string, string> unityData = new Dictionary<string, string>();
		unityData.Add("level", level.ToString());
		string unityDataJson = JsonWriter.Serialize(unityData);
		Application.ExternalEval("shareLevelUp('" + Localization.instance.currentLanguage + "','" + Session.sessionPlayer.CurrentCampaign + "'," + unityDataJson + ");");
#endif
	}

	public override void ShareUnlock(MonsterKind kind)
	{
#if UNITY_WEBPLAYER && (!UNITY_EDITOR || GOD_MODE)
		Dictionary<string, string> unityData = new Dictionary<string, string>();
		unityData.Add("unitName", Localization.Localize(kind.ToString()));
		unityData.Add("unitDescr", Localization.Localize(kind + "Descr"));
		string unityDataJson = JsonWriter.Serialize(unityData);
		Application.ExternalEval("shareUnlock('" + Localization.instance.currentLanguage + "','" + Session.sessionPlayer.CurrentCampaign + "','Monster','" + kind + "'," + unityDataJson + ");");
#endif
	}

	public override void ShareUpgrade(MonsterKind kind, int level)
	{
#if UNITY_WEBPLAYER && (!UNITY_EDITOR || GOD_MODE)
		Dictionary<string, string> unityData = new Dictionary<string, string>();
		unityData.Add("unitName", Localization.Localize(kind.ToString()));
		unityData.Add("unitDescr", Localization.Localize(kind + "Descr"));
		unityData.Add("unitLevel", level.ToString());
		string unityDataJson = JsonWriter.Serialize(unityData);
		Application.ExternalEval("shareUpgrade('" + Localization.instance.currentLanguage + "','" + Session.sessionPlayer.CurrentCampaign + "','Monster','" + kind + "'," + unityDataJson + ");");
#endif
	}

	public override void ShareUnlock(SpellKind kind)
	{
#if UNITY_WEBPLAYER && (!UNITY_EDITOR || GOD_MODE)
		Dictionary<string, string> unityData = new Dictionary<string, string>();
		unityData.Add("spellName", Localization.Localize(kind.ToString()));
		unityData.Add("spellDescr", Localization.Localize(kind + "_Desc"));
		string unityDataJson = JsonWriter.Serialize(unityData);
		Application.ExternalEval("shareUnlock('" + Localization.instance.currentLanguage + "','" + Session.sessionPlayer.CurrentCampaign + "','Spell','" + kind + "'," + unityDataJson + ");");
#endif
	}

	public override void ShareUpgrade(SpellKind kind, int level)
	{
#if UNITY_WEBPLAYER && (!UNITY_EDITOR || GOD_MODE)
		Dictionary<string, string> unityData = new Dictionary<string, string>();
		unityData.Add("spellName", Localization.Localize(kind.ToString()));
		unityData.Add("spellDescr", Localization.Localize(kind + "_Desc"));
		unityData.Add("spellLevel", level.ToString());
		string unityDataJson = JsonWriter.Serialize(unityData);
		Application.ExternalEval("shareUpgrade('" + Localization.instance.currentLanguage + "','" + Session.sessionPlayer.CurrentCampaign + "','Spell','" + kind + "'," + unityDataJson + ");");
#endif
	}

	public override void ShareUnlock(BuildingKind kind)
	{
#if UNITY_WEBPLAYER && (!UNITY_EDITOR || GOD_MODE)
		Dictionary<string, string> unityData = new Dictionary<string, string>();
		unityData.Add("buildingName", Localization.Localize(kind.ToString()));
		unityData.Add("buildingDescr", Localization.Localize(kind + "DescriptionSmall"));
		string unityDataJson = JsonWriter.Serialize(unityData);
		Application.ExternalEval("shareUnlock('" + Localization.instance.currentLanguage + "','" + Session.sessionPlayer.CurrentCampaign + "','Building','" + kind + "'," + unityDataJson + ");");
#endif
	}

	public override void ShareUpgrade(BuildingKind kind, int level)
	{
#if UNITY_WEBPLAYER && (!UNITY_EDITOR || GOD_MODE)
		Dictionary<string, string> unityData = new Dictionary<string, string>();
		unityData.Add("buildingName", Localization.Localize(kind.ToString()));
		unityData.Add("buildingDescr", Localization.Localize(kind + "DescriptionSmall"));
		unityData.Add("buildingLevel", level.ToString());
		string unityDataJson = JsonWriter.Serialize(unityData);
		Application.ExternalEval("shareUpgrade('" + Localization.instance.currentLanguage + "','" + Session.sessionPlayer.CurrentCampaign + "','Building','" + kind + "'," + unityDataJson + ");");
#endif
	}

	public override void ShareWin(int starsCount, DifficultyLevel difficultyLevel)
	{
#if UNITY_WEBPLAYER && (!UNITY_EDITOR || GOD_MODE)
		Dictionary<string, string> unityData = new Dictionary<string, string>();
		LevelConfig nextLevel = Session.DetectNextUnlockedOrEndlessLevel();
		string nextLevelName = nextLevel.Name;
		unityData.Add("nextLevelName", Localization.Localize(nextLevelName + "Name"));
		unityData.Add("nextLevelDescr", Localization.Localize(nextLevelName + "Descr"));
		unityData.Add("levelNumber", Session.CurrentLevel.Index.ToString());
		unityData.Add("difficultyLevel", Localization.Localize(difficultyLevel.ToString()));
		unityData.Add("starCount", Utils.Multiply("*", starsCount));
		string unityDataJson = JsonWriter.Serialize(unityData);
		Application.ExternalEval("shareWin('" + Localization.instance.currentLanguage + "','" + Session.sessionPlayer.CurrentCampaign + "','" + starsCount + "'," + unityDataJson + ");");
#endif
	}

	public override void ShareCollectArtifact(Artifact artifact)
	{
#if UNITY_WEBPLAYER && (!UNITY_EDITOR || GOD_MODE)
		Dictionary<string, string> unityData = new Dictionary<string, string>();
		unityData.Add("artifactName", Localization.Localize(artifact.ArtifactKind.ToString()));
		unityData.Add("artifactDescr", Localization.Localize(artifact.ArtifactKind + "Descr"));
		unityData.Add("artifactLevel", artifact.Level.ToString());
		string unityDataJson = JsonWriter.Serialize(unityData);
		Application.ExternalEval("shareCollect('" + Localization.instance.currentLanguage + "','" + Session.sessionPlayer.CurrentCampaign + "','Artifact','" + artifact.ArtifactKind + "'," + unityDataJson + ");");
#endif
	}
}
