using UnityEngine;

// The background music: one looping track at a time, from the tracks of the prefab library; remembers the track before for RestorePrevious.
public static class Music
{
	private static AudioSource source;
	private static MusicTrackKind current = MusicTrackKind.None;
	private static MusicTrackKind previous = MusicTrackKind.None;

	public static void Play(MusicTrackKind track)
	{
		Play(track, false);
	}

	// restart: start the track again from the beginning even when it is the one playing now.
	public static void Play(MusicTrackKind track, bool restart)
	{
		if (track == current && !restart && Source.isPlaying)
			return;
		if (track != current)
		{
			previous = current;
			current = track;
		}
		Start(track);
	}

	public static void RestorePrevious()
	{
		MusicTrackKind track = previous;
		previous = current;
		current = track;
		Start(track);
	}

	private static AudioSource Source
	{
		get
		{
			if (source == null)
			{
				var go = new GameObject("Music");
				Object.DontDestroyOnLoad(go);
				source = go.AddComponent<AudioSource>();
				source.loop = true;
			}
			return source;
		}
	}

	private static void Start(MusicTrackKind track)
	{
		AudioSource player = Source;
		MusicConfig config;
		if (track == MusicTrackKind.None || !PrefabLibrary.musics.TryGetValue(track, out config) || config.Clip == null)
		{
			if (track != MusicTrackKind.None)
				Debug.LogWarning("No music for track " + track);
			player.Stop();
			player.clip = null;
			return;
		}
		player.Stop();
		player.clip = config.Clip;
		player.Play();
	}
}
