using System;
using UnityEngine;

// A music track of the prefab library: which track it is and its clip.
[Serializable]
public class MusicConfig
{
	public MusicTrackKind TrackKind;
	public AudioClip Clip;
}
