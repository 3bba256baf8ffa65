/*
 * A do-nothing animator: every state setter and action hook ignores its input, CurrentState is 0,
 * and FitsFloat answers false. This lets a mob with no real animation still be driven through the
 * MobAnimator interface.
 */
using System;
using System.Collections;
using UnityEngine;

public class MobAnimatorEmpty : MobAnimator
{

	public override int CurrentState
	{
		get
		{
			return 0;
		}
	}
	
	public override void Casting(SpellKind spell, bool isShooting)
	{
	}
	
	public override void Shooting(SpellKind spell, bool isShooting, Attackable target = null)
	{
	}
	
	public override void CurrentSpell(SpellKind spell)
	{
	}
	
	public override void WalkType(SpellKind spell)
	{
	}
	
	public override void UnderEffect(SpellKind effect, bool isUnderEffect)
	{
	}
	
	public override bool SeeTarget
	{
		set
		{
		}
	}
	
	public override bool Walking
	{
		set
		{
		}
	}
	
	public override bool Running
	{
		set
		{
		}
	}
	
	public override bool Idle
	{
		set
		{
		}
	}
	
	public override bool Death
	{
		set
		{
		}
	}
	
	/// <summary>
	/// Yields nothing, so a caller running this coroutine finishes on its first step.
	/// </summary>
	public override IEnumerator Reset()
	{
		yield break;
	}
	
	public override void AimAt(Nullable<Vector3> target)
	{
	}
	
	public override bool FitsFloat(string paramName, float value)
	{
		return false;
	}

	public override float GetFloat(string s)
	{
		return 0f;
	}
}
