/*
 * Fixes spell traits for unit-building spells: no target, no caster, duplicates allowed, and
 * CheckCaster returning true. OnEnqueue records whether automatic rebuilding is on, and
 * OnAutoDequeue puts the spell back in the queue while that flag holds. A manual dequeue clears
 * the flag, so a queued unit keeps repeating until it is removed by hand.
 */
using UnityEngine;

/// <summary>
/// Базовый класс для способностей призыва юнитов. Способности этого типа нужны в первую очередь для вызова
/// юнитов, генерируемых каким либо зданием.
/// </summary>
public abstract class UnitBuildSpell : Spell
{
	internal MonsterKind monsterKind;
	internal UnitBuildSpell.MonsterSpawnDelegate monsterDelegate;
	private bool autoEnqueue;

	protected UnitBuildSpell()
	{
	}

	public override bool AllowDuplication
	{
		get
		{
			return true;
		}
	}

	public override float DelayTillNextAttack
	{
		get
		{
			return this.delayTillNextAttack;
		}
		set
		{
			this.delayTillNextAttack = value;
		}
	}

	public override bool WantsTarget
	{
		get
		{
			return false;
		}
	}

	public override bool RequiresCaster
	{
		get
		{
			return false;
		}
	}

	public override bool CanBeTargeted(Attackable victim)
	{
		return false;
	}

	internal override bool IsBetterTarget(Attackable a, Attackable b)
	{
		return false;
	}

	public override bool OnEnqueue(int queueSize)
	{
		// The flag is reread from GlobalSetup on each enqueue.
		this.autoEnqueue = GlobalSetup.AllowAutoBuildUnits;
		// Accepts the spell only into an empty queue: a size of 0 gives true, and any other size
		// gives false.
		return queueSize == 0;
	}

	public override bool OnManualDequeue()
	{
		this.autoEnqueue = false;
		return base.OnManualDequeue();
	}

	public override void OnAutoDequeue()
	{
		if (this.autoEnqueue)
		{
			// The re-enqueue happens before the base dequeue logic runs.
			base.spellContainer.Enqueue(this);
		}
		base.OnAutoDequeue();
	}

	public override string ToString()
	{
		return base.name + " " + this.monsterKind;
    }

	public override bool CheckCaster(bool isAutomatic = false)
	{
		return true;
    }

	public delegate void MonsterSpawnDelegate(Monster monster);
}
