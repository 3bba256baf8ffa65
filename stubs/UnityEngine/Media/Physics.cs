// Stand-in for the Unity engine: colliders (Collider, BoxCollider) and Physics (gravity; raycasts find nothing, as no physics scene exists).
namespace UnityEngine
{
    public class Collider : Component
    {
        bool on = true;
        public bool enabled { get => on; set => on = value; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // No physics scene is simulated, so no ray hits anything.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }
}
