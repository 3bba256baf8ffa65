/*
 * Keeps a looping sound alive for as long as Play keeps being called. The first Play starts a
 * coroutine that plays a random start clip at a jittered pitch, then restarts the looped clip
 * whenever the audio falls silent until the timer ends, and finally plays the end sound. Later
 * calls only renew the timer, which extends the loop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MobAnimatorPlayListNonStop: MobAnimatorAbstractEffect
{
    public List<AudioClip> startClips;
    public float pitchVariation;
    public AudioClip loopedClip;
    public AudioClip endLoopSound;

    public float timeout;
    private Timer playTimer;
    public override void Play(MobAnimator parent, Attackable target)
    {
        if (playTimer == null)
        {
            playTimer = new Timer(timeout);
            StartCoroutine(PlayList());
        }
        else
        {
            playTimer = new Timer(timeout);
        }
    }

    public override void Stop(MobAnimator parent, Attackable target)
    {
        //never.
    }

    IEnumerator PlayList()
    {
        if (startClips.Count > 0)
        {
            audio.clip = startClips[UnityEngine.Random.Range(0, startClips.Count)];
            audio.pitch = 1f + UnityEngine.Random.Range(-pitchVariation, pitchVariation);
            audio.Play();
        }

        while(!playTimer.IsEnded())
        {
            if (!audio.isPlaying)
            {
                audio.clip = loopedClip;
                audio.Play();
            }
            yield return null;
        }

        //Play end loop sound
        if (endLoopSound != null)
        {
            audio.clip = endLoopSound;
            audio.Play();
        }

        // Clearing the timer lets the next Play start a new coroutine.
        playTimer = null;
    }
}
