using UnityEngine;

// Base of the game's behaviours.
public class Script : MonoBehaviour
{
    // Scale of the object's movement speed (1 = normal).
    public float moveScale = 1f;

    // The component of type T on this object; a missing one is reported as an error.
    public T GetComponentAssert<T>() where T : Component
    {
        T component = GetComponent<T>();
        if (component == null)
            Debug.LogError(string.Format("{0} needs a {1} on its object", name, typeof(T).Name));
        return component;
    }
}
