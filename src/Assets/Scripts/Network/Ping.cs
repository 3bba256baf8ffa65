/*
 * Keeps a per-peer ping over networkView RPCs. A coroutine broadcasts an increasing serial and
 * peers answer with ReplyRPC; after 15 seconds, onTimeout is called for each network-controlled
 * player whose latest reply is older. Loading progress is also sent to the server.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Ping :  SingletonScript {
	private int currentSerial;
	private Dictionary<NetworkPlayer, int> replies = new Dictionary<NetworkPlayer, int>();
	public static Ping PingSingleton;  
	
	void Awake(){
		if (RegisterSingleton ()) {
			PingSingleton = this;	
		}
				
	}
	public void StartSendRequiests(Action<PlayerClass> onTimeout){
		// Stops any earlier loop so only one ping loop runs.
		StopAllCoroutines ();
		StartCoroutine (SendRequests(onTimeout));
	}
	public static void StopSendRequiests(){
		if (PingSingleton != null) {
			PingSingleton.StopAllCoroutines();	
		}
	}
	public static void SetLoadingProgress(float progress){
		if (PingSingleton != null) {
			PingSingleton.SetLoadingProgressInternal(progress);		
		}	
	}
	void SetLoadingProgressInternal(float progress){
		if (NetworkLogic.IsNetworkGame ()) {
			networkView.RPC ("ReveiveLoadingProgressRPC", RPCMode.Server, Network.player, progress);			
		}
	}
	
	[RPC]
	void ReveiveLoadingProgressRPC(NetworkPlayer sender, float progress){
		The.Players.GetPlayer (sender).LoadingProgress = progress;
	}
	IEnumerator SendRequests(Action<PlayerClass> onTimeout){
		while(true){
			currentSerial++;
			networkView.RPC ("ReveivePingRPC", RPCMode.Others, Network.player, currentSerial);
			yield return new WaitForSeconds(15);
			foreach(KeyValuePair<Player,PlayerClass> player in The.Players.players){
				if(player.Value.Control == PlayerControl.Network){
					int lastReply;
					// A player with no reply yet, or with an older serial (e.g. serial 5 sent but
					// last reply 4), counts as timed out.
					if(!replies.TryGetValue(player.Value.NetworkPlayer, out lastReply) || lastReply < currentSerial){
						onTimeout(player.Value);
					}
				}
			}
		}
	}
	[RPC]
	void ReveivePingRPC(NetworkPlayer sender, int serial){
		networkView.RPC ("ReplyRPC", sender, Network.player, serial);
	}
	[RPC]
	void ReplyRPC(NetworkPlayer sender, int serial){
		// Keeps the latest serial each peer echoed.
		replies[sender] = serial;
	}
}
