/*
 * Holds a map slot's node, its enabled state and its first building and monster spawns.
 * ManualStart must run before ManualStart2, because ManualStart2 walks the Spawns list that
 * ManualStart creates and calls OnCreate on each spawn.
 */
using System.Collections.Generic;
using UnityEngine;


public class Slot : Script
{
	internal bool Enabled;
	internal Node Node;
	
	private List<Spawn> Spawns;
	internal BuildingSpawn buildingSpawn;
	internal MonsterSpawn monsterSpawn;
	
	public void ManualStart()
	{
		Enabled = true;
		Node = GetComponentAssert<Node>();
		
		Spawns = new List<Spawn>(GetComponents<Spawn>());
		
		foreach (Spawn spawn in Spawns)
		{
			// The ?? operator keeps the first match when several spawns of one type are attached.
			buildingSpawn = buildingSpawn ?? spawn as BuildingSpawn;
			monsterSpawn = monsterSpawn ?? spawn as MonsterSpawn;
		}
		
		if (Node == null)
		{
			Debug.LogError(string.Format("Slot {0} has no node", name));
		}
	}

	public void ManualStart2()
	{
		foreach (Spawn spawn in Spawns)
		{
			spawn.OnCreate();
		}
	}

	private void OnMouseDownManual()
	{
	}

	private void OnMouseDown()
	{
	}

	public void SetEnabled(bool e)
	{
		SetEnabledLocal(e);
		
		if(NetworkLogic.IsNetworkGame())
		{
			networkView.RPC("SetEnabledRPC", RPCMode.Others, e);
		}
	}

	[RPC]
	private void SetEnabledRPC(bool e)
	{
		SetEnabledLocal(e);
	}


	/// <summary>
	/// Shows or hides the slot's renderers and lights, except children named Edge. SetEnabled
	/// repeats this on the other peers through an RPC.
	/// </summary>
	public void SetEnabledLocal(bool e)
	{
		foreach (Renderer render in GetComponentsInChildren<Renderer>())
		{
			if (render.name != "Edge")
			{
				render.enabled = e;
			}
		}
		foreach (Light light in GetComponentsInChildren<Light>())
		{
			if (light.name != "Edge")
			{
				light.enabled = e;
			}
		}

		Enabled = e;
	}

	/// <summary>
	/// True only for a free building slot that the local player can see and that allows at least
	/// one role.
	/// </summary>
	public bool CanBuildOnSlotAny()
	{
		return (buildingSpawn != null) &&
				(buildingSpawn.building == null) &&
				The.Players.Local.Vision.IsVisible(transform.position) &&
				buildingSpawn.GetAllowedBuildings().Count > 0;
	}
}
