/*
 * Keeps this object at a tracked object's position plus an offset, and applies the saved sound
 * volume to the audio listener and NGUI at start.
 */
using UnityEngine;

public class AudioListenerFollower : MonoBehaviour
{
	public Vector3 offset;
	private GameObject trackedObject;
	
	public GameObject TrackedObject
	{
		get
		{
			return trackedObject;
		}
		
		set
		{
			trackedObject = value;
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		AudioListener.volume = Utils.GetSoundsVolume();
		NGUITools.soundVolume = Utils.GetSoundsVolume();
	}
	
	// Update is called once per frame
	void Update () 
	{
		// With nothing tracked, the object stays where it is.
		if (trackedObject == null)
		{
			return;	
		}
		
		transform.position = trackedObject.transform.position + offset;
	}
}
