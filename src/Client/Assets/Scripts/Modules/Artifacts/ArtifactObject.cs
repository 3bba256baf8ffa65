/*
 * Represents a dropped artifact on the map. It plays its animation when placed, and the first
 * walker to collect it adds the artifact to their session player and removes the object.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class ArtifactObject : AbstractDroppedResource
{
	internal Artifact Artifact;

	public AudioClip soundToPlay;

	public void ManualStart(Artifact artifact, GraphPosition graphPosition, int index)
	{
		base.ManualStart(graphPosition, index);
		Artifact = artifact;
		childAnimation.PlayQueued("ArtifactAnimation");
	}

	public override WalkResult Collect(PlayerClass walker)
	{
		// The collected flag makes later calls do nothing, but they still report Destroyed.
		if (!collected)
		{
			collected = true;
			Utils.PlaySound(soundToPlay);
			walker.sessionPlayer.CollectArtifact(Artifact);
			Destroy(gameObject, 0.1f);
		}
		return WalkResult.Destroyed;
	}
}
