/*
 * Abstract MonoBehaviour contract for GUI parts that refresh, register, unregister and animate
 * themselves as resource listeners.
 */
using UnityEngine;

public abstract class IResourcesListener : MonoBehaviour
{
    public abstract void UpdateResources();

    public abstract void AddResourceListener();

    public abstract void RemoveResourceListener();

    public abstract void AnimateListener();

    public abstract GameObject GetGameObject();
}
