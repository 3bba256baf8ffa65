/*
 * Starts a human-versus-nature session with fog disabled, the camera locked onto the middle node
 * and vertical sync turned off.
 */
using UnityEngine;

class BatchTestScenario : NativeScenario 
{
	public Node EmptyPlace;
	public Node Fog;
	public Node Middle;
	public Node HumanSpawn;
	public Node ComputerSpawn;

	public override InitialProgress HumanPlayer 
	{
		get { return DevSetup.HumanRace; }
	}

	public override InitialProgress ComputerPlayer 
	{
		get { return DevSetup.NatureRace; }
	}

	protected override void StartScenario() 
	{
		LookAt(Middle);
		The.Players.Local.Vision.DisableFog();

		// A vSync count of 0 stops the frame rate from being tied to the display refresh.
		QualitySettings.vSyncCount = 0;
	}

	void LookAt(Node node)
	{
		The.ui.UnlockCamera();
		The.ui.CameraFollow(node.transform, 100, 2);
		The.ui.LockCamera();
	}
}
