/*
 * Base class for timed effects attached to an Attackable; a BuffContainer ticks it each frame with
 * ManualUpdate and checks IsExpired. ManualStart binds the owner and the enemy player, and
 * subclasses set expireTime and type. FollowOwner parents the buff under its owner and makes the
 * effect track it. In network games, NetworkStart asks the other peers to find the owner by view
 * ID and attach in the same way. OnAttacked lets a buff replace incoming damage; by default it
 * declines.
 */
using UnityEngine;
/** Object of this class should be a prefab and contain script. */
public abstract class Buff : MonoBehaviour 
{
    protected Attackable owner;
    protected PlayerClass enemy;
    internal float expireTime;
    internal BuffType type;

    internal void ManualStart(Attackable anOwner, PlayerClass enemyPlayer)
    {
        owner = anOwner;
        enemy = enemyPlayer;
    }

    internal bool IsExpired()
    {
        // expireTime is an absolute game time, compared with Time.time.
        return Time.time > expireTime;
    }

    internal virtual void ManualUpdate()
    {
    }

    internal virtual void OnExpired()
    {
    }

    /// <summary>
    /// By default runs the expiry logic, then removes itself, and removal destroys the buff.
    /// </summary>
    internal virtual void OnOwnerDied()
    {
        OnExpired();
        owner.buffs.RemoveBuff(this);
    }

    internal virtual void OnAttack()
    {
    }

    protected internal void FollowOwner(Transform buffEffect, Attackable owner)
    {
        FollowTarget followTarget = buffEffect.GetComponent<FollowTarget>();
        if (followTarget == null)
            followTarget = buffEffect.gameObject.AddComponent<FollowTarget>();
        followTarget.target = owner.transform;
        transform.parent = owner.transform;
        owner.AddRenderer(transform);
    }

    public virtual void DestroyBuff()
    {
        // Destroys the buff after a 2-second delay rather than at once.
        Destroy(gameObject, 2);
    }

    protected internal virtual void NetworkStart(Attackable attackable, float duration)
    {
        if (NetworkLogic.IsNetworkGame())
        {
            networkView.RPC("NetworkStartRPC", RPCMode.Others, attackable.networkView.viewID, duration);
        }
    }

    [RPC]
    private void NetworkStartRPC(NetworkViewID id, float duration)
    {
        NetworkView npcNetworkView = NetworkView.Find(id);
        // If the owner's view is not found on this peer, the buff is left unattached.
        if (npcNetworkView != null)
        {
            Attackable attackable = npcNetworkView.GetComponent<Attackable>();
            FollowOwner(transform, attackable);
            OnNetworkStart(attackable);
        }
    }

    protected virtual void OnNetworkStart(Attackable attackable)
    {
        owner = attackable;
    }

    public virtual bool OnAttacked(float damage, out float updatedDamage)
    {
        updatedDamage = 0;
        return false;
    }
}
