using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Owns one caster's spells, their per-group cooldowns, and the pending auto-cast requests.
/// </summary>
public class SpellContainer
{
	private Attackable caster;
	public MobAnimator animator;
	//список спеллов, может добавляться клонирвоанием префабов
	public List<Spell> allSpells { get; private set; }
	internal PlayerClass Player;
	//здесь будем посылаь сообщения о конце каста спелла, о начале каста и полученном уроне
	internal ISpellContainerListener listener;
	//дефолтный атакующий спелл
	public Spell DefaultSpell;
    //индекс спелла, чтобы различать клоны префабов при дебаге
    static int spellIndex = 0;
    //если спелл не спрашивает разрешения у контейнера, флаг разрешения запуска следующего спелла игнорируется
	public bool AllowNextSpell = true;
	//дилей до следующего каста спелла разный для разных контейнеров (башен)
	//могут резаться бафами башен, не персистен, обнуляется в начале раунда
	Dictionary<SpellCooldownGroup, float> DelayTillNextAttack = new Dictionary<SpellCooldownGroup, float>();
    //Ключ - спелл, значение - количетсво поставленных спеллов в очередь для автоматического вызова
    Dictionary<Spell, int> spellQueue = new Dictionary<Spell, int>();
    internal Dictionary<MonsterKind, UnitBuildSpell> UnitBuildSpells = new Dictionary<MonsterKind, UnitBuildSpell>();
    private List<SpellKind> monsterSpells = new List<SpellKind>();

	internal SpellContainer(Attackable caster, MobAnimator animator, PlayerClass player)
	{
		this.Player = player;
		this.caster = caster;
		this.animator = animator;
		allSpells = new List<Spell>();
		// Global always has an entry, so lookups for it never throw even before any spell is
		// added.
		DelayTillNextAttack[SpellCooldownGroup.Global] = float.NegativeInfinity;
	}

	//добавляет спелл по его типу, клонированием префаба
	public Spell AddSpellByKind(SpellKind spell, int level, MonsterKind monsterKind, int? monsterLevel)
	{
		SpellPrefabConfig prefab = PrefabLibrary.GetSpellPrefabConfig(spell);
		SpellLevelConfig spellConfig = SpellsSetup.GetSpellLevelConfig(prefab.SpellKind, monsterKind, level, monsterLevel);
		return AddSpell(spellConfig, prefab);
	}

	//добавляет список спеллов из объекта, используется при клонировании башен
    public void AddSpells(List<SpellConfig> spellsWithConfig, MonsterKind monsterKind, int level, bool monsterSpell, int? monsterLevel)
	{
        if (spellsWithConfig != null)
        {
            foreach (SpellConfig spellWithConfig in spellsWithConfig)
            {
                SpellPrefabConfig prefab = PrefabLibrary.GetSpellPrefabConfig(spellWithConfig.SpellKind);
                SpellLevelConfig spellConfig = SpellsSetup.GetSpellLevelConfig(spellWithConfig.SpellKind, monsterKind, spellWithConfig, level, monsterLevel);
                AddSpell(spellConfig, prefab);
                
                if (monsterSpell)
                {
                    monsterSpells.Add(spellWithConfig.SpellKind);
                }
            }
        }
	}

	public Spell AddSpell(SpellLevelConfig spellLevelConfig, SpellPrefabConfig s)
	{
		Spell spell = (UnityEngine.Object.Instantiate(s.transform) as Transform).GetComponent<Spell>();
		if (spell == null)
			throw new Exception("No spell script on " + s.name);
        // spellIndex is static and shared by all containers, so names stay unique across casters.
        spell.name = (this.caster != null ? this.caster.name : "Spell") + " " + spell.name.Replace("(Clone)", string.Empty) + (spellIndex++);
		spell.prefabConfig = s;
	    spell.config = spellLevelConfig;
		AddSpellRaw(spell);
		if (spell.config.DefaultAttack)
			DefaultSpell = spell;
		return spell;
	}

	public void AddSpellRaw(Spell spell)
	{
		//проверяем, что спелл не дублируется
		bool found = false;
		foreach (Spell s in this.allSpells)
		{
			if (s.spellKind == spell.spellKind)
			{
				found = true;
				break;
			}
		}

        // A second spell of the same kind is rejected only when that spell disallows duplication.
        if (!spell.AllowDuplication && found)
        {
            throw new Exception("Duplicated spell " + spell.spellKind);
        }

		this.allSpells.Add(spell);

		if (caster != null)
		{
			//для игрока - это сделано в ManualStart
			if (caster.monster == null || !caster.monster.IsHero)
				spell.transform.parent = caster.transform;			
		}
		spell.ManualStart(this, this.Player, this.caster, this.animator);

		// Every added spell's cooldown group gets an entry, so GetDelayTillNextAttack(group) does
		// not throw for it.
		if (!DelayTillNextAttack.ContainsKey(spell.config.ColldownGroup))
			DelayTillNextAttack.Add(spell.config.ColldownGroup, float.NegativeInfinity);
		if (listener != null)
			listener.SpellAdded(spell);

        // Both Add calls throw on a repeated key: the same Spell instance, or a second
        // UnitBuildSpell for one monsterKind. The spell is already in allSpells by then.
        spellQueue.Add(spell, 0);
        UnitBuildSpell ubSpell = spell as UnitBuildSpell;
        if (ubSpell != null)
        {
            this.UnitBuildSpells.Add(ubSpell.monsterKind, ubSpell);
        }
	}

	public void SetListener(ISpellContainerListener newListener)
	{
		this.listener = newListener;
	}

	//возвращает результат редукции спела при каждом шаге игры
	//если никакой из спелов не смог быть отменен, больше шагов совершено не будет
	//в текущей версии игры это нужно для башен, и для мобов на башне
	public bool CancelSpellsOnWalk()
	{
		// Everything is checked before anything is cancelled. Either every blocking spell is
		// cancellable, or nothing is cancelled and false is returned.
		foreach (Spell spell in allSpells)
		{
			if (spell.IsCasting() && !spell.config.CanCancelCast && !spell.config.CanWalkAndCast)
			{
				return false;
			}
		}

		//список спелов обязан быть пересчитан, так как спеллы могли себя сами удалить при вызове cancel
		foreach (Spell spell in allSpells)
		{
			if (spell.IsCasting() && !spell.config.CanWalkAndCast)
			{
				spell.Cancel();
			}
		}
		return true;
	}

	//если произошел гейм овер, нужно сбросить все спелши
	public void CancelSpellsForced()
	{
		foreach (Spell spell in allSpells)
			spell.Cancel();
	}

	public void CancelSpellsOnRemove()
	{
		foreach (Spell spell in allSpells)
		{
			spell.Cancel();
			spell.CancelRemove();
		}
	}

	//если в контейнере нет спелов а проверка все равно требуется, 
	//чтобы не возиться с ненужным созданием контейнера
	public bool IsCasting()
	{
		foreach (Spell spell in allSpells)
		{
			if (spell.IsCasting())
				return true;
		}
		return false;
	}

	public bool CanCast()
	{
		return AllowNextSpell;
	}

	public float GetDelayTillNextAttack()
	{
		// When AllowNextSpell is set this is 0. Otherwise it is the smallest stored group value,
		// which can be negative infinity for an unused group.
		if (CanCast())
			return 0;
		float value = float.MaxValue;
		foreach (float delay in DelayTillNextAttack.Values)
		{
			value = System.Math.Min(value, delay);
		}
		return value;
	}

	public float GetDelayTillNextAttack(SpellCooldownGroup colldownGroup)
	{
		if (!DelayTillNextAttack.ContainsKey(colldownGroup))
			throw new Exception("Key not found: " + colldownGroup);
		return DelayTillNextAttack[colldownGroup];
	}

	public void SetDelayTillNextAttack(SpellCooldownGroup colldownGroup, float value)
	{
		DelayTillNextAttack[colldownGroup] = value;
	}

    public bool Enqueue(Spell spell)
    {
        // OnEnqueue receives the current count. On success the count is set to 1, not incremented,
        // so a spell has at most one pending request.
        bool enqueued = spell.OnEnqueue(spellQueue[spell]);
        if (enqueued)
            spellQueue[spell] = 1; //поставили заявку только если она была успешно добавлена в очередь
        return enqueued;
    }

	public Spell Dequeue()
	{
        // The first ready request in enumeration order wins. Writing through the indexer changes
        // the dictionary, so the loop must return right after; continuing would throw
        // InvalidOperationException.
        foreach (KeyValuePair<Spell, int> item in this.spellQueue)
        {
            if (item.Value > 0 && item.Key.CanCast(false))
            {
                this.spellQueue[item.Key]--;
                item.Key.OnAutoDequeue();
                return item.Key;
            }
        }
        return null;
	}

	//вызывается из Spell.cancel, generic-костыль для сброса Enqueue
	public void Cancel(Spell spell)
	{
		// Indexer assignment adds the key when it is missing. This never throws, even for a spell
		// already removed from the queue.
		spellQueue[spell] = 0;
	}

	//будет использоваться в update в тех компонентах, в которых автоматизировано использование спеллов 
	//- башни, мобы, монаршая тиара и прочее
	public bool TryCastQueuedSpell()
	{
        Spell queuedSpell = Dequeue();
		if (queuedSpell != null)
		{
			queuedSpell.Cast(null, true);
            return true;
		}
        return false;
	}

    public int GetQueueSize(Spell spell)
    {
        return spellQueue.ContainsKey(spell) ? spellQueue[spell] : 0;
    }

	//true, если были совершены действия по использованию амуниции
    public bool UseAmmo()
    {
        foreach (Spell spell in allSpells)
        {
            if (spell.UseAmmo())
                return true;
        }
        return false;
    }

	/// <summary>
	/// Only the first casting spell decides the result. Returns true when nothing is casting.
	/// </summary>
	public bool TryCancelSpells()
	{
		foreach (Spell spell in allSpells)
		{
			if (spell.IsCasting())
			{
				if (spell.config.CanCancelCast)
				{
					spell.Cancel();
					return true;
				}
				return false;
			}
		}
		return true;
	}

	//если выполняется удаление контейнера, нужно удалять все спеллы, включая клоны префабов
	public void RemoveAll()
	{
		if (caster != null && caster.monster != null && caster.monster.IsHero)
			Debug.LogWarning("!!!!!!!!!!!!!!!!!!!!!!!!!!!!! RemoveAll");
		// Spells are cancelled before their objects are destroyed, so Cancel still runs on live
		// spells.
		CancelSpellsOnRemove();
		foreach (Spell spell in allSpells)
			GameObject.Destroy(spell.gameObject);
		allSpells.Clear();
		spellQueue.Clear();
	}

	//при таком методе удаления подписчики получат уведомление о триггере DeathComing, но не CastDone или Cancel,
	//что позволит очистить только списки активных спеллов, и не дергать вьюшные эффекты
	public void DestroyAll()
	{
		foreach (Spell spell in allSpells)
			GameObject.Destroy(spell.gameObject);
		allSpells.Clear();
        spellQueue.Clear();
	}

	//вернет первый спелл с заданным ключом
	public Spell Get(SpellKind spellKind)
	{
		foreach (Spell spell in allSpells)
			if (spell.spellKind == spellKind)
				return spell;
		return null;
	}

    public Spell GetUnitBuidSpell(MonsterKind monsterKind)
    {
        UnitBuildSpell spell;
        if (this.UnitBuildSpells.TryGetValue(monsterKind, out spell))
        {
            return spell;
        }
        return null;
    }

	//для аггро - проверяет, может ли обнаружить заданную цель
	public bool CanBeAggroed(Attackable victim)
	{
		foreach (Spell spell in allSpells)
		{
            if (spell.CanBeTargeted(victim) && !spell.config.DisableAggro)
				return true;
		}
		return false;
	}

	//меняет кастера, назначая ему коллбеки
	public void SetCaster(Attackable caster1, MobAnimator animator1)
	{
		AllowNextSpell = true;
		this.caster = caster1;
		this.animator = animator1;

		//спеллам нужно пересоздать коллбек
		foreach (Spell spell in allSpells)
		{
			if (this.caster != null)
				spell.ManualStart(this, this.Player, this.caster, this.animator);
			else
			{
				//при отсутствии кастера, все равно ставим аниматор, иначе мертвые юниты не воскреснут
				spell.caster = null;
				spell.animator = animator;
				spell.monster = this.caster != null ? caster.monster : null;
			}
		}
	}

    public void RemoveMonsterSpells()
    {
        // Every recorded kind must still be in allSpells. A kind with no matching spell leaves
        // spell null, and the next line throws NullReferenceException. Only the first spell of
        // each kind is removed.
        foreach (SpellKind spellKind in this.monsterSpells)
        {
            Spell spell = null;
            foreach (Spell s in allSpells)
            {
                if (s.spellKind == spellKind)
                {
                    spell = s;
                    break;
                }
            }
            spell.CancelRemove();
            this.allSpells.Remove(spell);
            this.spellQueue.Remove(spell);
            GameObject.Destroy(spell.gameObject);
        }
        this.monsterSpells.Clear();
    }

    public void SetPlayer(PlayerClass player)
    {
        this.Player = player;
        foreach (Spell spell in allSpells)
        {
            spell.player = player;
        }
    }
}
