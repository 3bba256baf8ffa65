/*
 * A haste-type buff that also freezes its owner. On start it applies a material, disables the
 * owner's AI, and halts its Animator, or its legacy Animation if there is no Animator. On expiry
 * it re-enables the AI, restores the material and resumes animation. Remote copies freeze in
 * OnNetworkStart and undo the freeze in OnDestroy, which calls OnExpired only when the network
 * view is not owned locally.
 */
using UnityEngine;

public class Frozen : HasteBuf
{
    public Material materialToApply;
    public static new HasteBuf TryAddBuff(Frozen prefab, float speedKoef, float duration, Attackable owner, BuffType type, PlayerClass caster)
    {
        // When the owner already has a buff of this type, the base method returns that refreshed
        // buff. The cast then yields it as a Frozen and the freeze is applied again. A null or
        // non-Frozen result returns null.
        var realSelf = HasteBuf.TryAddBuff(prefab, speedKoef, duration, owner, type, caster) as Frozen;
        if (realSelf != null)
        {   
            realSelf.DisableAnimator();
            return realSelf;
        }

        return null;
    }

    /// <summary>
    /// The freeze is undone before the buff leaves the owner's buff list.
    /// </summary>
    internal override void OnOwnerDied()
    {
        OnExpired();
        owner.buffs.RemoveBuff(this);
    }

    protected override void OnNetworkStart(Attackable attackable)
    {
        base.OnNetworkStart(attackable);
        DisableAnimator();
    }

    void DisableAnimator()
    {   
		owner.ApplyMaterial(materialToApply, "Shadow");
		if (owner.ai != null)
		{
			owner.ai.Disable ();
		}
        if (owner.animator != null)
        {
            // A speed of 0 pauses the Animator in place; EnableAnimator sets it back to 1.
            owner.animator.speed = 0;
        }
        else if (owner.animation != null)
        {
            owner.animation.enabled = false;
        }
    }
    
    internal override void OnExpired()
    {
        // Without an owner, only the base expiry runs.
        if (owner != null)
        {
			if(owner.ai != null)
			{
				owner.ai.Enable();
			}
            owner.RestoreMaterial(materialToApply);
            EnableAnimator();
        }
        base.OnExpired();
    }

    void OnDestroy()
    {
        if (!this.networkView.isMine)
        {
            OnExpired();                
        }
    }
    
    void EnableAnimator()
    {
        if (owner.animator != null)
        {
            owner.animator.speed = 1;
        }
        else if (owner.animation != null)
        {
            owner.animation.enabled = true;
        }
    }
}
