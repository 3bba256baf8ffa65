/*
 * Waits initialDelay seconds after Start, then plays a random clip every period seconds,
 * endlessly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EruptionSounds : MonoBehaviour
{
    public List<AudioClip> clips;
    public float initialDelay = 1.5f;
    public float period = 0.5f;

    void Start()
    {
        StartCoroutine(StartSoundCoroutine());
    }

    private IEnumerator StartSoundCoroutine()
    {
        yield return new WaitForSeconds(initialDelay);

        int index;
        while(true)
        {
            // The integer Range excludes its upper bound, so index stays within 0 to Count-1.
            index = Random.Range(0, clips.Count);
            audio.PlayOneShot(clips[index]);

            yield return new WaitForSeconds(period);
        }
    }
}
