// Stand-in for the Unity engine: audio (AudioClip, AudioSource, AudioListener) keeping what is set and what plays; no sound is made.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip() { }
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        float startedAt;
        internal AudioClip lastOneShot;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }

        // Playing from Play until Stop; a non-looping clip of known length also ends once its length has passed.
        public bool isPlaying
        {
            get
            {
                if (!playing) return false;
                if (!loop && clip != null && clip.length > 0f && pitch != 0f
                    && Time.time - startedAt >= clip.length / System.Math.Abs(pitch)) playing = false;
                return playing;
            }
        }

        public void Play()
        {
            if (IsNull(clip)) { playing = false; return; }
            playing = true;
            startedAt = Time.time;
        }
        public void Stop() => playing = false;
        public void PlayOneShot(AudioClip clip) => lastOneShot = clip;
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
