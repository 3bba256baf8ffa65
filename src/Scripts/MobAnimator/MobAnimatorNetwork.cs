/*
 * Mirrors animator state to other peers through legacy Unity networking. Each override applies the
 * change locally through the base class and, when the attackable is owned on this side, sends an
 * RPC to all other peers. The receiving RPC calls the same override, which applies the change
 * there but does not send it again, because the receiving side is not the owner. Only see-target,
 * effect, walk type, casting and shooting are replicated here.
 */
using UnityEngine;

public class MobAnimatorNetwork : MobAnimatorSimplePassthrow
{
	public override bool SeeTarget {
		set {
			base.SeeTarget = value;
			if (attackable.IsNetworkOwner) {
				networkView.RPC("SetSeeTarget", RPCMode.Others, value);
			}
		}
	}
	
	public override void UnderEffect(SpellKind effect, bool isUnderEffect)
	{
		base.UnderEffect(effect, isUnderEffect);
		if (attackable.IsNetworkOwner) {
			networkView.RPC("UnderEffectRPC", RPCMode.Others, (int)effect, isUnderEffect);
		}
	}

	[RPC]
	public void UnderEffectRPC(int spell, bool isUnderEffect)
	{
		UnderEffect((SpellKind)spell, isUnderEffect);
	}
	
	public override void WalkType(SpellKind spell)
	{
		base.WalkType (spell);
		if (attackable.IsNetworkOwner) {
			networkView.RPC("SetWalkType", RPCMode.Others, (int)spell);
		}
	}

	[RPC]
	public void SetWalkType(int spell)
	{
		WalkType((SpellKind)spell);
	}
	
	[RPC]
	public void SetSeeTarget(bool value)
	{
		SeeTarget = value;
	}
	
	public override void Casting(SpellKind spell, bool isShooting)
	{
		base.Casting(spell, isShooting);
		if (attackable.IsNetworkOwner) {
			networkView.RPC("CastingRPC", RPCMode.Others, (int)spell, isShooting);
		}
	}
	
	[RPC]
	private void CastingRPC(int spellKind, bool isShooting)
	{
		Casting((SpellKind)spellKind, isShooting);
	}
	
	public override void Shooting(SpellKind spell, bool isShooting, Attackable target = null)
	{
		base.Shooting(spell, isShooting, target);
		if (attackable.IsNetworkOwner) {
			// The target travels as its NetworkViewID, with unassigned standing for no target.
			NetworkViewID id = NetworkViewID.unassigned;
			if (target != null) {
				id = target.networkView.viewID;
			}
			networkView.RPC("ShootingRPC", RPCMode.Others, (int)spell, isShooting, id);
		}
	}
	
	[RPC]
	private void ShootingRPC(int spellKind, bool isShooting, NetworkViewID id)
	{
		Attackable target = null;
		if (id != NetworkViewID.unassigned) {
			// The receiving peer turns the ID back into the matching Attackable; an unassigned ID
			// gives a null target.
			target = NetworkView.Find(id).GetComponent<Attackable>();
		}
		Shooting((SpellKind)spellKind, isShooting, target);
	}
}
