/*
 * Moves onto the target's position each LateUpdate and stays put while there is no target.
 */
using UnityEngine;

public class FollowTarget : MonoBehaviour
{
    public Transform target;

    private void LateUpdate()
    {
        if (target == null)
            return;
        transform.position = target.position;
    }
}
