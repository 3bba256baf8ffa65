// Stand-in for the Unity engine: ParticleSystem keeping its play state and the particles asked for (nothing is simulated or drawn).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool playing;
        internal int emitted;

        public bool loop { get; set; } = true;
        public bool isPlaying => playing;

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Affected(withChildren)) p.playing = true;
        }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem p in Affected(withChildren)) p.playing = false;
        }
        public void Emit(int count)
        {
            if (count > 0) emitted += count;
        }

        ParticleSystem[] Affected(bool withChildren) =>
            withChildren && gameObject != null ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}
