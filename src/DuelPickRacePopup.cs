/*
 * Handles the race choice for a duel. SetHost, SetGameId and SetEnemyFriendUid must run first. A
 * race button then sets the race on the scene's Multiplayer object and registers the game as host
 * or client. The host also picks the scene, and DeclineDuel refuses the duel and closes the popup.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

// classes: FriendInfo, FriendSmallButton, IngamePopup, MonsterKind, Multiplayer, MultiplayerSetup, Session, UIButton
public class DuelPickRacePopup : IngamePopup
{
	public FriendSmallButton myFriendButton;
	public FriendSmallButton enemyFriendButton;
	public UIButton DeclineDuelButton;
	private string gameId;
	private bool isHost;
	private FriendInfo enemyFriendInfo;
	private Multiplayer multiplayer;

	protected override void ManualStart()
	{
	}

    public void SetEnemyFriendUid(string friendUid)
    {
        myFriendButton.SetFriendInfo(Session.IntegrationService.GetMyInfo(), MonsterKind.None);
        enemyFriendInfo = Session.IntegrationService.GetFriendInfo(friendUid);
		enemyFriendButton.SetFriendInfo(enemyFriendInfo, MonsterKind.None);
	}

	public void SetGameId(string newGameId)
	{
		gameId = newGameId;
	}

	public void StartGameHuman()
	{
        Debug.LogWarning("A");
        (multiplayer = FindObjectOfType(typeof(Multiplayer)) as Multiplayer).SetRace(Race.Human);
        if (isHost)
        {
            // Unity's integer Random.Range excludes the upper bound, so the index always falls
            // within RandomScenes.
            Session.CurrentLevel.Scene = MultiplayerSetup.RandomScenes[Random.Range(0, MultiplayerSetup.RandomScenes.Length)];
            Session.IntegrationService.RegisterMultiplayerGameServer(gameId);
        }else
        {
            Session.IntegrationService.RegisterConnectClientMode(gameId);
        }
	}

	public void StartGameNature()
	{
        Debug.LogWarning("A");
        (multiplayer = FindObjectOfType(typeof(Multiplayer)) as Multiplayer).SetRace(Race.Nature);
        if (isHost)
        {
            Session.CurrentLevel.Scene = MultiplayerSetup.RandomScenes[Random.Range(0, MultiplayerSetup.RandomScenes.Length)];
            Session.IntegrationService.RegisterMultiplayerGameServer(gameId);
        }else
        {
             Session.IntegrationService.RegisterConnectClientMode(gameId);
        }
	}

    public void DeclineDuel()
    {
        Session.IntegrationService.DuelDenyRequest();
        Close();
    }

	public void SetHost(bool newIsHost)
	{
		isHost = newIsHost;
	}
}
