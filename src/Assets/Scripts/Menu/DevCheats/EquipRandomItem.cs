/*
 * Developer cheat button that destroys itself on wake unless cheats are on. On click it destroys
 * the player's artifacts of the campaign's starting race, creates and collects one of every
 * configured artifact of that race, then redraws the equipment screen.
 */
using System.Collections.Generic;

public class EquipRandomItem : UnityEngine.MonoBehaviour
{
	public EquipmentScreen equipmentScreen;
	
	private void Awake()
	{
		if (!GlobalSetup.Cheats)
		{
			NGUITools.DestroyImmediate(this.gameObject);
		}
	}

	private void OnClick()
	{
		// Iterates over a copy so the player's collection can change inside the loop.
		foreach (Artifact vArtifact in new List<Artifact>(Session.sessionPlayer.Artifacts.Values))
		{		
			if (vArtifact.Config.Race == Session.CurrentCampaignConfig.InitialHumanPlayer.Race)
			{
				Session.sessionPlayer.DestroyArtifact(vArtifact);
			}			
		}
		
		foreach (var pArtifactConfig in ArtifactsSetup.Artifacts)
		{
			if (pArtifactConfig.Value.Race == Session.CurrentCampaignConfig.InitialHumanPlayer.Race)
			{
				Artifact vArtifact = Session.sessionPlayer.CreateArtifact(pArtifactConfig.Key, 1, null);
				Session.sessionPlayer.CollectArtifactRaw(vArtifact);
			}
			
		}
		
		equipmentScreen.ShowArtifacts();
	}
}
