/*
 * Plays one clip picked at random from clips, jittering the pitch by up to pitchVariation when
 * that value is positive, but only while the object is active in the hierarchy; Stop does nothing.
 */
using UnityEngine;
using System.Collections.Generic;
public class MobAnimatorSoundEffect : MobAnimatorAbstractEffect
{
    public List<AudioClip> clips;

    public float pitchVariation = 0f;
    public override void Play(MobAnimator parent, Attackable target)
    {
        if (gameObject.activeInHierarchy)
        {
            audio.clip = clips[UnityEngine.Random.Range(0, clips.Count)];
            if (pitchVariation > 0f)
            {
                audio.pitch = 1f + UnityEngine.Random.Range(-pitchVariation, pitchVariation);
            }
            audio.Play();
        }
    }

    public override void Stop(MobAnimator parent, Attackable target)
    {
    }
}
