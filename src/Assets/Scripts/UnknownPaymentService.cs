/*
 * Fallback platform that authenticates by device id under the UNKNOWN partner name and leaves
 * purchases, friends and every share action empty. After authorization it requests the remote save
 * info. If a local description and local progress were set beforehand, it then opens the merge
 * dialog to compare them with the remote save.
 */
using System;
using UnityEngine;

class UnknownPaymentService : AbstractWebPlatform
{
	/// <summary>
	/// localProgress and localDescription must both be set before authorization for the merge
	/// dialog to open; localHash is only logged.
	/// </summary>
	public SessionPlayer localProgress;
	public string localDescription;
	public string localHash;

	public override AuthRequest GetAuthRequest()
	{
		return new DeviceAuthRequest(GlobalSetup.DeviceID, "UNKNOWN");
	}

	public override void Init(PurchaseCallback anPurchaseCallback, IntegrationCallback aCallback, string userid)
	{
		Debug.Log("UnknownPaymentService Init()");
		base.Init(anPurchaseCallback, aCallback, userid);
	}

	public override void OnAuthorized()
	{
		// An Error thrown while decoding the reply is logged and swallowed. Any other exception is
		// logged and rethrown out of the callback.
		StartCoroutine(SendPostRequest(Session.IntegrationService.SaveInfoRequest(), (WWWRequest request) =>
		{
			try
			{
				SaveLogInfo remoteSave = WWWRequestEncoder.DecodeResponse<SaveLogInfo>(request);
				if (!string.IsNullOrEmpty(localDescription) && localProgress != null)
				{
					StartCoroutine(Session.IntegrationService.ShowMergeDialog(localProgress, localDescription, remoteSave));
				}
				Debug.Log("Local save hash: " + localHash + ", remote: " + remoteSave.saveHash);
			}
			catch (Error error)
			{
				Debug.LogError("Error caught: " + error.error);
			}
			catch (Exception ex)
			{
				Debug.LogError("Exception:" + ex);
				throw;
			}
		}));
	}

	public override void Purchase(ItemType type)
	{
	}

	public override void SyncFriends(string data)
	{
	}

	public override void ShareCollectArtifact(Artifact artifact)
	{
	}

	public override void ShareWin(int starsCount, DifficultyLevel difficultyLevel)
	{
	}

	public override void ShareUpgrade(BuildingKind kind, int level)
	{
	}

	public override void ShareUnlock(BuildingKind kind)
	{
	}

	public override void ShareUpgrade(MonsterKind kind, int level)
	{
	}

	public override void ShareUnlock(MonsterKind kind)
	{
	}

	public override void ShareUpgrade(SpellKind kind, int level)
	{
	}

	public override void ShareUnlock(SpellKind kind)
	{
	}

	public override void ShareLevelUp(int level)
	{
	}

	public override string GetPartnerShareIcon()
	{
		return string.Empty;
	}

	/// <summary>
	/// Sharing is reported as unavailable, which fits the empty share and currency icons and the
	/// empty share methods.
	/// </summary>
	public override bool CanShare()
	{
		return false;
	}

	public override string GetPartnerName()
	{
		return "UNKNOWN";
	}

	public override void InviteFriends()
	{
	}

	public override string GetPartnerCurrencyIcon()
	{
		return string.Empty;
	}

	/// <summary>
	/// The device id serves as the client id, the same value sent in the auth request.
	/// </summary>
	public override string GetClientId()
	{
		return GlobalSetup.DeviceID;
	}
}
