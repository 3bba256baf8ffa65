/*
 * Contract for a payment and social service. Init registers a purchase callback and an integration
 * callback for a user, Purchase buys an ItemType, and the Share and Report methods publish game
 * events. RequestAuthCoroutine returns an IEnumerator, so authentication can run as a coroutine.
 */
using System.Collections;

public interface IPaymentService
{
	void InviteFriends();

	string GetPartnerCurrencyIcon();

	string GetPartnerUrl();

	string GetPartnerShareIcon();

	bool CanShare();

	string GetPartnerName();

	IEnumerator RequestAuthCoroutine(AuthRequest request);

	AuthRequest GetAuthRequest();

	void Auth(string userID);

	/// <summary>
	/// The purchase callback receives the item type, the new balance and the amount added.
	/// </summary>
	void Init(PurchaseCallback anPurchaseCallback, IntegrationCallback aCallback, string userid);

	void Purchase(ItemType type);

    void OnFirstRun();

	void SyncFriends(string data);

	void SetCallback(IntegrationCallback aCallback);

	void NotifyWhenLivesFull(bool onlyWhenEmpty);

	string GetClientId();

	string GetClientName();

	string GetItemPrice(ItemType type);

	void OnWealthChanged(WealthType type, int newValue, int delta, TransactionType txType);

	bool IsFriendsSupported();

	void ParseParams(string userid = "");

	void ShareCollectArtifact(Artifact artifact);

	void ShareWin(int starsCount, DifficultyLevel difficultyLevel);

	void ShareUpgrade(BuildingKind kind, int level);

	void ShareUnlock(BuildingKind kind);

	/// <summary>
	/// ShareUpgrade and ShareUnlock are overloaded on BuildingKind, MonsterKind and SpellKind; the
	/// argument's type picks the overload.
	/// </summary>
	void ShareUpgrade(MonsterKind kind, int level);

	void ShareUnlock(MonsterKind kind);

	void ShareUpgrade(SpellKind kind, int level);

	void ShareUnlock(SpellKind kind);

	void ShareLevelUp(int level);

    void ReportHeroLevelUp(MonsterKind hero, int level);

    void ReportCampaignCompleted(Campaign campaign);

	ItemType[] ListAvailableRubiesPacks();

	float GetAuthTimeout();
}
