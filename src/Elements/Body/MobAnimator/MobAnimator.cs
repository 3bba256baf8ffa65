/*
 * Defines what every mob animation controller must provide: write-only state flags for seeing a
 * target, walking, running, idle and death, hooks for casting, shooting, spells, effects and
 * aiming, and a Reset coroutine. ManualStart must run first, because it stores the parent
 * controller and the Attackable that GetAttackable reads. Unless a subclass overrides them, the
 * float getters return 0 and GetEvent returns true.
 */
using System;
using System.Collections;
using UnityEngine;

public abstract class MobAnimator : Script
{
	protected MobAnimator parent;
	protected Attackable attackable;
	
	public abstract int CurrentState
	{
		get;
	}
	
	public abstract bool SeeTarget
	{
		set;
	}
	
	public abstract bool Walking
	{
		set;
	}
	
	public abstract bool Running
	{
		set;
	}
	
	public abstract bool Idle
	{
		set;
	}
	
	public abstract bool Death
	{
		set;
	}

	public virtual void ManualStart(Monster monster, Attackable attackable1, MobAnimator parent1)
	{
		parent = parent1;
		attackable = attackable1;
	}
	
	public abstract void Casting(SpellKind spell, bool isShooting);
	
	public abstract void Shooting(SpellKind spell, bool isShooting = true, Attackable target = null);
	
	public abstract void CurrentSpell(SpellKind spell);
	
	public abstract void WalkType(SpellKind spell);
	
	public abstract void UnderEffect(SpellKind effect, bool isUnderEffect);
	
	public abstract IEnumerator Reset();
	
	public abstract void AimAt(Nullable<Vector3> target);
	
	/// <summary>
	/// Returns this controller's own Attackable if it has one, otherwise asks up the parent chain,
	/// and returns null when no link has one.
	/// </summary>
	public Attackable GetAttackable()
	{
		if (attackable != null)
		{
			return attackable;
		}
		if (parent != null)
		{
			return parent.GetAttackable();
		}
		return null;
	}

	public virtual bool IsFading()
	{
		return false;
	}

	public virtual float GetFloat(string s)
	{
		return 0f;
	}

	public virtual float GetFloat(int hash)
	{
		return 0;
	}

	public virtual bool GetEvent(string eventName)
	{
		return true;
	}

	public abstract bool FitsFloat(string paramName, float value);
}
