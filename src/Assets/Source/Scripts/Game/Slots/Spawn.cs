/*
 * Abstract base for slot spawns. Awake links the Slot on the same object, and IsAllowedToBuid maps
 * WhoCanBuild to players, with the Human side including Network1 and the Computer side including
 * Network2.
 */
using UnityEngine;


public abstract class Spawn : Script
{
	internal Slot slot;
	public WhoCanBuildEnum WhoCanBuild;
	
	internal Renderer childRender;
	
	private void Awake()
	{
		slot = GetComponentAssert<Slot>();
		childRender = GetComponentInChildren<Renderer>();
	}
	
	public abstract void OnCreate();
	
	public bool IsAllowedToBuid(PlayerClass somePlayer)
	{
		switch (WhoCanBuild)
		{
			case WhoCanBuildEnum.All:
				return true;
			case WhoCanBuildEnum.None:
				return false;
			case WhoCanBuildEnum.Human:
				return somePlayer.player == Player.Human || somePlayer.player == Player.Network1;
			case WhoCanBuildEnum.Computer:
				return somePlayer.player == Player.Computer || somePlayer.player == Player.Network2;
			default:
				Debug.LogError("Unknown WhoCanBuild value " + WhoCanBuild);
				return false;
		}
	}
}
