/*
 * Coordinates a two-player match over Unity's legacy NetworkView RPCs. Start builds matching
 * prefab-to-id and id-to-prefab tables, so NetworkInstantiate can send a small integer id that
 * each receiving peer resolves back to a prefab. To start a match, the client keeps sending
 * OnClientReady while the host marks itself ready. Once every player is ready, the server's
 * CheckReady triggers ServerStarted a single time, which broadcasts OnGameStart. After start, hero
 * data is sent once and resource totals every five seconds. A match ends through SetLoser,
 * SetLoserRPC and then SetWinnerRPC on every peer; disconnects and timeouts instead tear down the
 * network and finish the level as Disconnected.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
public class NetworkLogic : Script
{
	internal GameLogic logic;
	public NetworkPrefabs prefabLibrary; //set in the inspector
	/// <summary>
	/// Id-to-prefab table used by the receiving side of NetworkInstantiateRPC.
	/// </summary>
	private Dictionary<int, Transform> networkPrefabs = new Dictionary<int, Transform>();
	/// <summary>
	/// Prefab-to-id table used by the sending side; every peer must build it identically so the ids
	/// agree.
	/// </summary>
	internal Dictionary<Transform, int> prefabMap = new Dictionary<Transform, int>();
	/// <summary>
	/// Buildings are registered at this offset plus their kind, e.g. kind 3 gets id 1003; library
	/// indices stay below it only while the library has fewer than 1000 entries.
	/// </summary>
	const int BuildingOffset = 1000;
	const int MonsterOffset = 2000;
	void Start ()
	{
		// Dictionary.Add throws if the same prefab appears twice in the library.
		if (prefabLibrary != null) { //this must include spawnable prefabs
			for (int i = 0; i < prefabLibrary.prefabLibrary.Count; ++i) {
				Transform prefab = prefabLibrary.prefabLibrary [i];
				prefabMap.Add (prefab, i);
				networkPrefabs.Add (i, prefab);
			}
		}
		//the reason for using an offset was to avoid accidentally overwriting indexes from prefabs in prefabLibrary
		foreach (PrefabConfig prefabSet in The.gameLogic.prefabConfig) {
			foreach (var prefab in prefabSet.Buildings) {
				int idx = BuildingOffset + (int)prefab.BuildingKind;
				// The indexer overwrites earlier entries, so a later prefab with the same kind
				// replaces the earlier one's id.
				prefabMap [prefab.transform] = idx;
				networkPrefabs [idx] = prefab.transform;
			}
			foreach (var prefab in prefabSet.Monsters) {
				// A monster of kind 5 gets id 2005; Monsters and Monsters3D of the same kind share
				// that id, and the last one registered is what receivers instantiate.
				int idx = MonsterOffset + (int)prefab.MonsterKind;
				prefabMap [prefab.transform] = idx;
				networkPrefabs [idx] = prefab.transform;
			}
			foreach (var prefab in prefabSet.Monsters3D) {
				int idx = MonsterOffset + (int)prefab.MonsterKind;
				prefabMap [prefab.transform] = idx;
				networkPrefabs [idx] = prefab.transform;
			}
		}
		// Reset so that the next match can trigger ServerStarted again.
		checkedAllReady = false;
	}
	void OnDisconnectedFromServer (NetworkDisconnection info)
	{
		//prevent false disconnects when using Ping.StopSendRequests
		if (Session.GameType == GameType.Network && !The.gameLogic.GameEnded) {
			PeerDisconnected ();
		}
	}
	void OnPlayerDisconnected (NetworkPlayer player)
	{
		//prevent false disconnects when using Ping.StopSendRequests
		if (Session.GameType == GameType.Network && !The.gameLogic.GameEnded) {
			PeerDisconnected ();
		}
	}
	void PeerDisconnected ()
	{
		The.ui.messages.Add (Localization.Localize ("PeerDisconnected"), MessageKind.SubCentred, string.Empty, 5.0f);
		Disconnected ();
	}
	/// <summary>
	/// Tears down the network first, then finishes the level unless the game has already ended.
	/// </summary>
	void Disconnected ()
	{
		RemoveNetwork ();
		if (!The.gameLogic.GameEnded) {
			Session.FinishLevel (FinishState.Disconnected, false, null);
		}
	}
	void LoadMultiplayerScene ()
	{
		Session.LoadScene ("Multiplayer", false);
	}

	private bool checkedAllReady = false;

	/// <summary>
	/// Both sides show the waiting message; the client then polls the server with ready RPCs, while
	/// the host marks itself ready and checks right away.
	/// </summary>
	public void TryStartGame ()
	{
		StartCoroutine (WaitingForPlayers ());
		if (IsClient ()) {
			StartCoroutine (SendClientReady ());
		} else {
			The.Players.Local.Ready = true;
			CheckReady ();
		}
	}

	System.Collections.IEnumerator WaitingForPlayers ()
	{
		while (!The.gameLogic.GameStarted) {
			// Progress is a fraction shown as a percent, e.g. 0.42 gives 42; the message is
			// re-added each frame under the same key until the game starts.
			The.ui.messages.Add (String.Format (Localization.Localize ("WaitingSecondPlayerToConnect"), The.Players.RemotePlayer.LoadingProgress * 100), MessageKind.SubCentred, "WaitingForPlayers");
			yield return null;
		}
	}

	System.Collections.IEnumerator SendClientReady ()
	{
		while (!The.gameLogic.GameStarted) {
			// Resent every 0.1 s until the start arrives; repeats are harmless because they only
			// set Ready to true again.
			networkView.RPC ("OnClientReady", RPCMode.Server);
			yield return new WaitForSeconds (0.1f);
		}
	}

	[RPC]
	void OnClientReady (NetworkMessageInfo info)
	{
		The.Players.GetPlayer (info.sender).Ready = true;
		CheckReady ();
	}

	void CheckReady ()
	{
		bool allReady = true;
		foreach (var player in The.Players.players) {
			if (!player.Value.Ready) {
				allReady = false;
				break;
			}
		}
		// Only the server acts, and checkedAllReady makes sure ServerStarted runs once even while
		// ready RPCs keep arriving.
		if (IsServer () && !checkedAllReady && allReady) {
			checkedAllReady = true;
			ServerStarted ();
		}
	}

	void ServerStarted ()
	{
		// Node ids are synchronized before clients are told to start.
		foreach (var node in The.Graph.nodes) {
			node.SyncronizeId ();
		}
		// RPCMode.Others excludes the sender, so the server also calls OnGameStart directly.
		networkView.RPC ("OnGameStart", RPCMode.Others);
		OnGameStart ();
	}

	[RPC]
	void OnGameStart ()
	{
		logic.StartGame ();
		if (GameLogic.UseCampaignProgress) {
			SendHeroLevel ();
		}
		StartCoroutine (SendResourcesCoroutine ());
	}

	System.Collections.IEnumerator SendResourcesCoroutine ()
	{
		// Each loop waits five seconds before sending, so one more send can occur after the game
		// ends.
		while (!The.gameLogic.GameEnded) {
			yield return new WaitForSeconds (5);
			SendPlayerCollectedResources ();
		}
	}

	/// <summary>
	/// Sends the level, each skill and each equipped artifact as separate RPCs tagged with the
	/// local player, so receivers apply them to the correct remote player; enums travel as ints.
	/// </summary>
	void SendHeroLevel ()
	{
		networkView.RPC ("ReceiveHeroLevelRPC", RPCMode.Others, The.Players.Local.NetworkPlayer, The.Players.Local.sessionPlayer.CurrentHeroLevel);
		foreach (var skill in The.Players.Local.sessionPlayer.CurrentHeroSkillLevel) {
			networkView.RPC ("ReceiveHeroSkillRPC", RPCMode.Others, The.Players.Local.NetworkPlayer, (int)skill.Key, skill.Value.GetValue ());
		}
		foreach (var artifact in The.Players.Local.sessionPlayer.GetEquippedArtifacts (false)) {
			networkView.RPC ("ReceiveHeroArtifactRPC", RPCMode.Others, The.Players.Local.NetworkPlayer, (int)artifact.ArtifactKind, artifact.Level.GetValue ());
		}
	}

	[RPC]
	void ReceiveHeroLevelRPC (NetworkPlayer player, int heroLevel)
	{
		Debug.Log ("set remote hero level = " + heroLevel);
		The.Players.GetPlayer (player).sessionPlayer.SetCurrentHeroLevel (heroLevel);
	}

	[RPC]
	void ReceiveHeroSkillRPC (NetworkPlayer player, int skillKind, int skillLevel)
	{
		SkillKind kind = (SkillKind)skillKind;
		Debug.Log ("set remote hero skill = " + kind + " " + skillLevel);
		The.Players.GetPlayer (player).sessionPlayer.SetCurrentHeroSkillLevel ((SkillKind)skillKind, skillLevel);
	}

	[RPC]
	void ReceiveHeroArtifactRPC (NetworkPlayer player, int artfactKind, int artifactLevel)
	{
		ArtifactKind kind = (ArtifactKind)artfactKind;
		Debug.Log ("set remote artifact = " + kind + " " + artifactLevel);
		var playerClass = The.Players.GetPlayer (player);
		// The received artifact is created, added to the remote player's collection and then
		// equipped, and the result of equipping is logged.
		Artifact artifact = playerClass.sessionPlayer.CreateArtifact (kind, artifactLevel);
		playerClass.sessionPlayer.CollectArtifactRaw (artifact);
		Debug.Log (playerClass.sessionPlayer.EquipArtifact (artifact));
	}

	public static bool IsNetworkGame ()
	{
		return Session.GameType == GameType.Network;
	}

	/// <summary>
	/// False outside network games whatever Network.peerType says; the same holds for IsServer.
	/// </summary>
	public static bool IsClient ()
	{
		return IsNetworkGame () && Network.peerType == NetworkPeerType.Client;
	}

	public static bool IsServer ()
	{
		return IsNetworkGame () && Network.peerType == NetworkPeerType.Server;
	}

	public static Transform NetworkInstantiate (Transform transform)
	{
		return NetworkInstantiate (transform, Vector3.zero, Quaternion.identity);
	}

	/// <summary>
	/// In a network game it allocates a view id and sends the prefab id to the other peers, then
	/// creates a local copy sharing that view id and the group of this object's view. An
	/// unregistered prefab logs an error and returns null, and nothing is spawned. Offline it is a
	/// plain Instantiate.
	/// </summary>
	public static Transform NetworkInstantiate (Transform transform, Vector3 position, Quaternion rotation)
	{
		if (IsNetworkGame ()) {
			NetworkViewID id = Network.AllocateViewID ();
			int prefabId;
			if (!The.networkLogic.prefabMap.TryGetValue (transform, out prefabId)) {
				Debug.LogError ("Prefab not registered:" + transform.name);
				return null;
			}
			The.networkLogic.networkView.RPC ("NetworkInstantiateRPC", RPCMode.Others, prefabId, id, position, rotation);
			var prefab = UnityEngine.Object.Instantiate (transform, position, rotation) as Transform;
			prefab.networkView.viewID = id;
			prefab.networkView.group = The.networkLogic.networkView.group;
			return prefab;
		} else {
			return UnityEngine.Object.Instantiate (transform, position, rotation) as Transform;
		}
	}

	[RPC]
	void NetworkInstantiateRPC (int prefabId, NetworkViewID id, Vector3 position, Quaternion rotation)
	{
		Transform prefab;
		// Unknown ids are logged and ignored.
		if (networkPrefabs.TryGetValue (prefabId, out prefab)) {
			var inst = UnityEngine.Object.Instantiate (networkPrefabs [prefabId], position, rotation)as Transform;
			inst.networkView.viewID = id;
		} else {
			Debug.LogError ("Cannot find Prefab ID " + prefabId);
		}
	}

	public static void NetworkDestroy (GameObject o)
	{
		if (IsNetworkGame ()) {
			Network.Destroy (o);
		} else {
			UnityEngine.Object.Destroy (o);
		}
	}

	/// <summary>
	/// The delay is handled by a coroutine on the shared NetworkLogic instance, which waits and
	/// then calls Network.Destroy.
	/// </summary>
	public static void NetworkDestroy (GameObject o, float delay)
	{
		if (IsNetworkGame ()) {
			The.networkLogic.StartCoroutine (The.networkLogic.NetworkDestroyCoroutine (o, delay));
		} else {
			UnityEngine.Object.Destroy (o, delay);
		}
	}

	System.Collections.IEnumerator NetworkDestroyCoroutine (GameObject o, float delay)
	{
		yield return new WaitForSeconds (delay);
		Network.Destroy (o);
	}

	/// <summary>
	/// Final resource totals go out first so they arrive before the result.
	/// </summary>
	public void SetLoser (PlayerClass loser)
	{
		The.networkLogic.SendPlayerCollectedResources ();
		networkView.RPC ("SetLoserRPC", RPCMode.Server, loser.NetworkPlayer);
	}

	[RPC]
	public void SetLoserRPC (NetworkPlayer loser)
	{
		// The winner is whichever of the two network players did not lose.
		PlayerClass winner = loser == The.Players.Network1.NetworkPlayer ? The.Players.Network2 : The.Players.Network1;
		The.networkLogic.SendPlayerCollectedResources ();
		// Sent to the others and also run locally, so every peer, the server included, finishes
		// the level.
		networkView.RPC ("SetWinnerRPC", RPCMode.Others, winner.NetworkPlayer);
		SetWinnerRPC (winner.NetworkPlayer);
	}

	[RPC]
	public void SetWinnerRPC (NetworkPlayer winnerPlayer)
	{
		PlayerClass winner = The.Players.GetPlayer (winnerPlayer);
		if (!The.gameLogic.GameEnded) {
			// Each peer turns the same winner into Victory or Defeat depending on whether the
			// winner is its local player; the GameEnded guard stops the level from finishing
			// twice.
			Session.FinishLevel (winner == The.Players.Local ? FinishState.Victory : FinishState.Defeat, false, null);
		}
	}

	/// <summary>
	/// GameType changes before disconnecting so the disconnect callbacks ignore this teardown;
	/// buffered RPCs of each player are removed before the connection closes.
	/// </summary>
	private static void RemoveNetwork ()
	{
		//change game type to prevent  OnDisconnectedFromServer message
		Session.GameType = GameType.AfterNetwork;
		foreach (PlayerClass playerClass in The.Players.players.Values) {
			Network.RemoveRPCs (playerClass.NetworkPlayer);
		}
		Network.Disconnect ();
		Ping.StopSendRequiests ();
	}

	/// <summary>
	/// Quitting counts as a loss; the loser message must go out before RemoveNetwork closes the
	/// connection.
	/// </summary>
	public void OnQuit ()
	{
		SetLoser (The.Players.Local);
		Session.IntegrationService.FinishMultiplayerGame (false);
		RemoveNetwork ();
	}

	public void SendPlayerCollectedResources ()
	{
		var local = The.Players.Local;
		networkView.RPC ("ReceiveCollectedResourcesRPC", RPCMode.Others, local.NetworkPlayer, local.gameInfo.TotalResourcesGenerated [ResourceType.Wood], local.gameInfo.TotalResourcesGenerated [ResourceType.Crystal]);
	}

	[RPC]
	void ReceiveCollectedResourcesRPC (NetworkPlayer player, int wood, int crystals)
	{
		// Replaces the whole totals object, so only wood and crystal remain in it.
		The.Players.GetPlayer (player).gameInfo.TotalResourcesGenerated = new GameResources { { ResourceType.Wood, wood }, { ResourceType.Crystal, crystals } };
	}

	public void OnPlayerTimeout (PlayerClass player)
	{
		// A timeout takes the same teardown path as a disconnect, with its own message.
		The.ui.messages.Add (Localization.Localize ("PeerTimeout"), MessageKind.SubCentred, string.Empty, 5.0f);
		Disconnected ();
	}
}
