using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

// A set of interchangeable sounds (e.g. voice lines in several languages): one of them, picked at random, is played.
[Serializable]
public class SoundPool
{
	[Serializable]
	public class Sound
	{
		public AudioClip Clip;
		public Language Language = Language.All;
	}

	public List<Sound> Sounds = new List<Sound>();

	[NonSerialized]
	private List<AudioClip> allowed;

	// Keeps only the sounds in one of these languages (sounds for All or None languages always stay).
	public void SetLanguages(List<Language> languages)
	{
		allowed = new List<AudioClip>();
		foreach (Sound sound in Sounds)
		{
			if (sound.Language == Language.All || sound.Language == Language.None || languages == null
				|| languages.Contains(sound.Language) || languages.Contains(Language.All))
				allowed.Add(sound.Clip);
		}
	}

	public AudioClip GetRandomSound()
	{
		if (allowed == null)
			SetLanguages(null);
		if (allowed.Count == 0)
			return null;
		return allowed[UnityEngine.Random.Range(0, allowed.Count)];
	}

	public void Play(Vector3 position)
	{
		PlayAt(GetRandomSound(), position);
	}

	// On the object's own AudioSource when it has one, else at its position.
	public void Play(GameObject target)
	{
		AudioClip clip = GetRandomSound();
		if (clip == null || target == null)
			return;
		AudioSource source = target.GetComponent<AudioSource>();
		if (source != null)
			source.PlayOneShot(clip);
		else
			PlayAt(clip, target.transform.position);
	}

	// Where the listener is, so it is heard the same wherever the camera looks.
	public void PlayGlobal()
	{
		var listener = (AudioListener)Object.FindObjectOfType(typeof(AudioListener));
		PlayAt(GetRandomSound(), listener != null ? listener.transform.position : Vector3.zero);
	}

	private static void PlayAt(AudioClip clip, Vector3 position)
	{
		if (clip == null)
			return;
		var go = new GameObject("One shot audio");
		go.transform.position = position;
		AudioSource source = go.AddComponent<AudioSource>();
		source.clip = clip;
		source.Play();
		Object.Destroy(go, clip.length);
	}
}
