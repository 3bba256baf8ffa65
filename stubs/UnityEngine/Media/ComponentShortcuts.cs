// Stand-in for the Unity engine: the legacy component shortcut properties (renderer, collider, audio...) of Component and GameObject.
namespace UnityEngine
{
    public partial class Component
    {
        public Renderer renderer => GetComponent<Renderer>();
        public Collider collider => GetComponent<Collider>();
        public AudioSource audio => GetComponent<AudioSource>();
        public Animation animation => GetComponent<Animation>();
        public NetworkView networkView => GetComponent<NetworkView>();
        public Light light => GetComponent<Light>();
        public ParticleSystem particleSystem => GetComponent<ParticleSystem>();
    }

    public partial class GameObject
    {
        public Renderer renderer => GetComponent<Renderer>();
        public Collider collider => GetComponent<Collider>();
        public AudioSource audio => GetComponent<AudioSource>();
        public Animation animation => GetComponent<Animation>();
        public NetworkView networkView => GetComponent<NetworkView>();
        public Light light => GetComponent<Light>();
        public ParticleSystem particleSystem => GetComponent<ParticleSystem>();
    }
}
