/*
 * Drives one graph-walking unit as a Unity component, tying its MonsterState to the GraphTraveler,
 * MobAnimator, Attackable, AI and spell containers. ConfigureComponents (or ConfigureMonsterRPC on
 * remote peers) resets the instance, wires the components and enables them; after that, Update
 * each frame syncs the state with the traveler, handles looking, aiming and following, and starts
 * death once the unit is almost dead. Die does rewards, statistics, drops and corpse bookkeeping,
 * then runs the Delete coroutine, which fades the body and finally pool- or network-destroys it.
 * Punch, drop, fly and stack-rotation coroutines raise a shared death-lock counter so that a
 * delayed Delete waits until they finish. Actions started by the network owner are mirrored to
 * other peers through RPCs that call the same local routines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Monster : Script
{
    /// <summary>
    /// Read from the prefab config, so it is only valid after ConfigureComponents has set
    /// InternalPrefabConfig; ManualAwake clears that config.
    /// </summary>
    public MonsterKind MonsterKind
    {
        get { return InternalPrefabConfig.MonsterKind; }
    }

    /// <summary>
    /// World units per second that a corpse sinks in 3D once startDrownTime has passed.
    /// </summary>
    private const float DrownSpeed = 0.2f;
    /// <summary>
    /// Backing field of State; SetState and the State setter keep the animator flags in step with
    /// it.
    /// </summary>
    internal MonsterState state;
    internal MobAnimator animator;
    internal Animator realAnimator;
    internal GraphTraveler graphTraveler;

    internal MonsterLevelConfig config;
    internal UnitPrefabConfig InternalPrefabConfig;
    internal Attackable attackable = null;
    internal Shadow shadow;
    internal SpellContainer SpellContainer = null;
    internal SpellContainer DeathSpellContainer = null;
    internal AbstractAI ai = null;
    internal HealthBar healthBar = null;
    internal MonsterGroup Group = null;
    internal MonsterStack Stack = null;
    internal bool IsHero;
    internal int ammoCount = 0;
    internal Attackable lookTarget = null;
    internal Attackable currentTarget = null;
    public Attackable CurrentTarget
    {
        get { return currentTarget; }
        set { currentTarget = value; }
    }
    /// <summary>
    /// Set by Die to five seconds after death; Update starts sinking the corpse only after this
    /// time.
    /// </summary>
    private float startDrownTime = 0;
    private bool seeTarget = false;
    private bool isActive = true;
    /// <summary>
    /// Death-lock counter raised by LockDeath and lowered by UnlockDeath; a delayed Delete polls
    /// until it is back to zero.
    /// </summary>
    private int locked = 0;
    /// <summary>
    /// When set, ContinueToFollowTarget keeps the unit within followDistance of this traveler while
    /// its AI is disabled.
    /// </summary>
    internal GraphTraveler followTraveler = null;
    private float followDistance = 0;

    internal int level = 0;
    /// <summary>
    /// Node set by SetTargetNode and used again by MoveToDefaultTarget; null means there is no
    /// default destination.
    /// </summary>
    Node defaultTarget = null;

    /// <summary>
    /// Resets every per-life field so that a pooled instance starts clean; ConfigureComponents
    /// calls it first. Component references such as attackable, graphTraveler, healthBar, shadow
    /// and ai are kept, so DetectComponents fetches them only once; the Unity Animator is fetched
    /// again from the children.
    /// </summary>
    public void ManualAwake()
    {
        state = MonsterState.Idle;
        animator = null;
        realAnimator = null;

        config = null;
        InternalPrefabConfig = null;
        SpellContainer = null;
        DeathSpellContainer = null;
        Group = null;
        Stack = null;
        IsHero = false;
        ammoCount = 0;
        lookTarget = null;
        currentTarget = null;
        startDrownTime = 0;
        seeTarget = false;
        isActive = true;
        locked = 0;
        followTraveler = null;
        followDistance = 0;
        level = 0;
        defaultTarget = null;
        realAnimator = GetComponentInChildren<Animator>();
    }

    /// <summary>
    /// Needs graphTraveler and config to be ready, so ConfigureComponents calls it after
    /// graphTraveler.ManualStart. The icon name is the lower-cased kind name plus a suffix, e.g. a
    /// kind named Foo gives "foo-monster-icon16".
    /// </summary>
    internal void ManualStart()
    {
        graphTraveler.state = GraphTraveler.State.Idle;
        if (realAnimator != null)
        {
            realAnimator.enabled = true;
            realAnimator.speed = 1;
        }
        graphTraveler.UpdatePosition();
        graphTraveler.LookToDirectionRaw(null);
        Reammo();
        graphTraveler.SetIcon(MonsterKind.ToString().ToLower() + "-monster-icon16");
    }

    void Update()
    {
        // Turns and aims at the look target each frame, but not while the traveler is steering
        // automatically.
        if (IsAlive() && lookTarget != null && !graphTraveler.moveAutomatic)
        {

            StartLookAt(lookTarget.transform.position);
            AimAt(lookTarget.transform.position);
        }
        // With the AI disabled (for example, while the unit is deactivated), following is driven
        // from here instead.
        if (ai != null && !ai.enabled)
        {
            ContinueToFollowTarget();
        }
        // A walking traveler forces the Walk state; because of this, the Walk case below turns
        // back to Idle only once the traveler is idle again.
        if (graphTraveler.state == GraphTraveler.State.Walk)
        {
            SetState(MonsterState.Walk);
        }
        switch (State)
        {
            case MonsterState.Walk:
                if (graphTraveler.state == GraphTraveler.State.Idle)
                {
                    SetState(MonsterState.Idle);
                }
                else
                {
                    StartLookAt(graphTraveler.lookTarget);
                }
                break;
            case MonsterState.Casting:
                // A cast ends when the spell container stops casting, and StopCast returns the
                // unit to Idle.
                if (!SpellContainer.IsCasting())
                {
                    StopCast();
                }
                break;
            case MonsterState.Death:
                // Sinking is only done in 3D; the early return keeps IsAlmostDead from being
                // checked again on a corpse.
                if (Time.time > startDrownTime && The.ui.Is3D())
                {
                    transform.position += Vector3.down * Time.deltaTime * DrownSpeed;
                }
                return; // to bypass IsAlmostDead condition
        }
        if (attackable.IsAlmostDead() && State != MonsterState.Death)
        {
            // In network games only the owner starts death, and DieRPC then carries it to the
            // other peers.
            if (!NetworkLogic.IsNetworkGame() || attackable.IsNetworkOwner)
            {
                Die(5);
            }
        }
    }

    /// <summary>
    /// A MaxAmmo of zero means the unit never needs reammo; otherwise it needs reammo only once its
    /// ammo count reaches zero.
    /// </summary>
    internal bool NeedReammo()
    {
        return ammoCount == 0 && config.UnitLevelConfig.MaxAmmo > 0;
    }

    public void Reammo()
    {
        ammoCount = config.UnitLevelConfig.MaxAmmo;
    }

    /// <summary>
    /// The reammo place is the Spawn node of the unit's graph.
    /// </summary>
    public bool IsInReammoPlace()
    {
        return attackable.graphTraveler.graphPosition.IsAtNode(ReammoNode);
    }
    public Node ReammoNode
    {
        get { return graphTraveler.graph.Spawn; }
    }

    /// <summary>
    /// Mirrors the flag into the animator so visuals follow target visibility.
    /// </summary>
    internal bool SeeTarget
    {
        get
        {
            return seeTarget;
        }
        set
        {
            seeTarget = value;
            if (animator != null)
            {
                animator.SeeTarget = value;
            }
        }
    }

    public MonsterState State
    {
        get { return state; }
        // The setter only acts on a real change; the three animator flags are exclusive, and
        // Casting clears all of them.
        private set
        {
            if (value != state)
            {
                state = value;
                if (animator != null)
                {
                    animator.Walking = state == MonsterState.Walk;
                    animator.Idle = state == MonsterState.Idle;
                    animator.Death = state == MonsterState.Death;
                }
            }
        }
    }

    /// <summary>
    /// Death is terminal: once dead, every later call returns at once. Any state other than Walk or
    /// Casting stops the traveler. Death also sets the traveler to Other, so Update stops forcing
    /// Walk.
    /// </summary>
    public void SetState(MonsterState newState)
    {
        if (State == MonsterState.Death) return;
        State = newState;
        if (State != MonsterState.Walk && State != MonsterState.Casting)
        {
            graphTraveler.StopMove();
        }
        switch (State)
        {
            case MonsterState.Death:
                graphTraveler.state = GraphTraveler.State.Other;
                break;
        }
    }

    /// <summary>
    /// Runs on peers other than the owner; since the attackable is not the owner there, Die does
    /// not send the RPC again.
    /// </summary>
    [RPC]
    public void DieRPC(float delayBeforeDestroy)
    {
        Die(delayBeforeDestroy);
    }

    /// <summary>
    /// Guarded against a second death. Group rewards, statistics and the network message come
    /// before the state changes to Death, because after that SetState ignores further changes.
    /// </summary>
    public void Die(float delayBeforeDestroy = 5f, bool giveExp = true)
    {
        if (State == MonsterState.Death) return;
        Unfollow();
        UpdateKillStat();
        if (attackable.IsNetworkOwner)
        {
            networkView.RPC("DieRPC", RPCMode.Others, delayBeforeDestroy);
        }
        if (attackable.killer != null)
        {
            attackable.killer.OnKill(this, giveExp);
        }
        attackable.player.OnDie(config.BuyCost);
        if (SpellContainer != null)
        {
            SpellContainer.CancelSpellsForced();
            if (IsHero)
            {
                SpellContainer.CancelSpellsOnRemove();
                SpellContainer.RemoveMonsterSpells();
                SpellContainer.SetCaster(null, null);
            }
        }
        SetState(MonsterState.Death);
        InternalPrefabConfig.dieSound.Play(transform.position);
        startDrownTime = Time.time + 5f;
        // The corpse stays visible when there is no group, the group is active, or this is the
        // last unit of its kind in the group; it then hides same-kind corpses nearby and joins
        // DeadCells. Otherwise it is hidden at once, and a zero delay lets Delete finish without
        // waiting.
        if (Group == null || Group.IsActive || Group[MonsterKind].Count == 1)
        {
            HideDeadDuplicate();
            The.DeadCells.Add(attackable);
        }
        else
        {
            attackable.HideForced();
            delayBeforeDestroy = 0;
        }

        if (Group != null)
        {
            Group.Remove(this, true, true);
        }
        attackable.TryDropResources(config.BuyCost);
        // Artifacts drop only in campaign games, for computer-controlled units whose kind has an
        // entry in the drop table, one at a time.
        if (attackable.player.Control == PlayerControl.Computer && Session.GameType == GameType.Campaign &&
            GlobalSetup.ArtifactsEnabled && ArtifactsSetup.MonsterDrop.ContainsKey(MonsterKind))
        {
            The.gameLogic.TryDropArtifacts(ArtifactsSetup.MonsterDrop[MonsterKind], graphTraveler.graphPosition, 1);
        }
        CastDeathSpell();
        // Death spells are cast before the Delete coroutine begins disabling components.
        StartCoroutine(Delete(delayBeforeDestroy));
    }

    /// <summary>
    /// Counts from the local player's view: units of the local player count as lost, and units of
    /// every other player count as killed.
    /// </summary>
    void UpdateKillStat()
    {
        if (IsHero)
        {
            if (attackable.player == The.Players.Local)
            {
                The.Players.Local.gameInfo.HeroLost();
            }
            else
            {
                The.Players.Local.gameInfo.HeroKilled();
            }
        }
        else
        {
            if (attackable.player == The.Players.Local)
            {
                The.Players.Local.gameInfo.MonsterLost(this);
            }
            else
            {
                The.Players.Local.gameInfo.MonsterKilled(this);
            }
        }
    }

    /// <summary>
    /// DeathSpellContainer is created in ConfigureComponents; each of its spells is cast with a
    /// null target.
    /// </summary>
    private void CastDeathSpell()
    {
        foreach (var spell in DeathSpellContainer.allSpells)
        {
            spell.Cast(null, true, false);
        }
    }

    /// <summary>
    /// Removes the unit without death rewards, statistics, drops or death spells; with no delay,
    /// Delete hides it at once and skips the wait on the death lock.
    /// </summary>
    public void Destroy()
    {
        if (SpellContainer != null)
        {
            SpellContainer.CancelSpellsForced();
            if (IsHero)
            {
                SpellContainer.SetCaster(null, null);
            }
        }
        SetState(MonsterState.Death);
        attackable.HideForced();
        if (Group != null)
        {
            Group.Remove(this, true, false);
        }
        StartCoroutine(Delete());
    }

    /// <summary>
    /// Disables the attackable, traveler and AI first so the body no longer acts. Example with a
    /// delay of 5 and transparency on: it waits 4 s, fades over 1 s and waits 1 s, 5 s in all; with
    /// a delay of 1 or less it fades over the whole delay. Without transparency it waits the full
    /// delay and then hides at once.
    /// </summary>
    IEnumerator Delete(float? delayBeforeDestroy = null)
    {
        attackable.Die();
        graphTraveler.Die();
        if (ai != null)
        {
            ai.Disable();
        }
        if (delayBeforeDestroy != null)
        {
            if (UI.AllowTransaparency)
            {
                if (delayBeforeDestroy != null && delayBeforeDestroy > 1)
                {
                    yield return new WaitForSeconds((float)delayBeforeDestroy - 1f);
                    attackable.HideForced(1);
                    yield return new WaitForSeconds(1);
                }
                else if (UI.AllowTransaparency)
                {
                    attackable.HideForced((float)delayBeforeDestroy);
                    yield return new WaitForSeconds((float)delayBeforeDestroy);
                }
            }
            else
            {
                yield return new WaitForSeconds((float) delayBeforeDestroy);
                attackable.HideForced();
            }
        }
        else
        {
            attackable.HideForced();
        }
        attackable.buffs.Died();
        // Only delayed deletions wait, in 0.25 s steps, for punch, drop or rotation coroutines to
        // release the death lock.
        while (locked > 0 && delayBeforeDestroy != null)
        {
            yield return new WaitForSeconds(0.25f);
        }
        if (SpellContainer != null && !IsHero)
        {
            SpellContainer.RemoveAll();
        }
        // Removing from DeadCells happens whether or not Die added the unit.
        The.DeadCells.Remove(attackable);
        attackable.enabled = false;
        graphTraveler.enabled = false;
        // With pooling on, components get OnDestroy and the animator reset finishes before the
        // object is handed back.
        if (ObjectPool.UsePool)
        {
            gameObject.SendMessage("OnDestroy");
            yield return StartCoroutine(animator.Reset());
        }
        ObjectPool.NetworkDestroy(gameObject);
    }

    /// <summary>
    /// Prepares the instance for reuse: StopAllCoroutines also halts any pending Delete or movement
    /// coroutine, and DetectComponents makes sure every reference exists before the components are
    /// disabled.
    /// </summary>
    public void DestroyForPool()
    {
        if (ObjectPool.UsePool && animator != null)
        {
            StartCoroutine(animator.Reset());
        }
        if (SpellContainer != null && !IsHero)
        {
            SpellContainer.DestroyAll();
        }
        if (DeathSpellContainer != null)
        {
            DeathSpellContainer.DestroyAll();
        }
        StopAllCoroutines();
        DetectComponents();
        attackable.HideForced();
        attackable.enabled = false;
        graphTraveler.enabled = false;
        healthBar.enabled = false;
        animator.enabled = false;
        if (shadow != null)
        {
            shadow.enabled = false;
        }
        if (ai != null)
        {
            // A hero's AI is removed entirely. A regular unit whose AI was swapped by SetSimpleAi
            // or AddAI gets its original AI type back by name, and then that AI is disabled.
            if (IsHero)
            {
                Destroy(ai);
            }
            else
            {
                if (originalAi != null)
                {
                    Destroy(ai);
                    gameObject.AddComponent(originalAi);
                    originalAi = null;
                    ai = GetComponent<AbstractAI>();
                }
                ai.enabled = false;
                ai.StopAllCoroutines();
            }
        }
        enabled = false;
    }

    internal bool IsAlive()
    {
        return State != MonsterState.Death;
    }

    /// <summary>
    /// Null-safe form of IsAlive for callers that may hold a destroyed or missing monster.
    /// </summary>
    internal static bool IsAlive(Monster monster)
    {
        return monster != null && monster.IsAlive();
    }

    internal bool CanMove()
    {
        return IsAlive();
    }

    internal bool CanAttack()
    {
        return IsAlive();
    }

    /// <summary>
    /// Does nothing unless the unit is casting.
    /// </summary>
    internal void StopCast()
    {
        if (State == MonsterState.Casting)
        {
            SetState(MonsterState.Idle);
            graphTraveler.StopMove();
        }
    }

    /// <summary>
    /// Walks only when CancelSpellsOnWalk returns true; otherwise the unit just turns toward the
    /// direction. TurnAutomatic then faces the direction of travel.
    /// </summary>
    internal void StartMove(GraphDirection direction)
    {
        if (SpellContainer.CancelSpellsOnWalk())
        {
            StopLookAt();
            graphTraveler.StartMove(direction);
            TurnAutomatic();
        }
        else
        {
            graphTraveler.Turn(direction);
        }
    }

    internal void SetTargetNode(Node target)
    {
        // A null target is ignored, so the previous default target stays.
        if (target != null)
        {
            defaultTarget = target;
            StartMove(defaultTarget.GetAnyGraphPosition());
        }
    }

    internal void ClearTargetNode()
    {
        defaultTarget = null;
    }

    /// <summary>
    /// Returns true only when movement actually starts. When spells block walking, the move is
    /// scheduled on the traveler and false is returned; it is also false when the unit is already
    /// at the target.
    /// </summary>
    internal bool StartMove(GraphPosition target)
    {
        if (!graphTraveler.graphPosition.IsEqual(target))
        {
            if (SpellContainer.CancelSpellsOnWalk())
            {
                StopLookAt();
                graphTraveler.StartMove(target);
                TurnAutomatic();
                return true;
            }
            else
            {
                graphTraveler.ScheduleMove(target);
            }
        }
        return false;
    }

    public void StopMove()
    {
        if (State == MonsterState.Walk)
        {
            SetState(MonsterState.Idle);
        }
        graphTraveler.StopMove();
    }

    internal bool IsEnemy(Attackable otherMob)
    {
        return attackable.player.IsEnemy(otherMob.player);
    }

    public bool IsFriend(Attackable otherMob)
    {
        return attackable.player.IsFriend(otherMob.player);
    }

    /// <summary>
    /// Looks at a point one RealDirection step ahead of the unit.
    /// </summary>
    public void TurnAutomatic()
    {
        StartLookAt(transform.position + graphTraveler.RealDirection);
    }

    /// <summary>
    /// Used while the unit is thrown: it cancels spells and stops the AI and the traveler. With
    /// detachGroup set, the unit leaves its group and goes into a new group of its player.
    /// </summary>
    public void Deactivate(bool detachGroup)
    {
        if (SpellContainer != null)
        {
            SpellContainer.CancelSpellsForced();
        }
        SetActive(false);
        if (detachGroup && Group != null)
        {
            Group.Remove(this, true, false);
            attackable.player.AddToNewGroup(attackable);
        }
    }

    public void Activate()
    {
        // Unity's overloaded null check skips units whose object was destroyed while a coroutine
        // was still running.
        if (gameObject == null)
        {
            return;
        }
        // Re-attaching to the graph comes first, because the traveler may have been moved off the
        // graph during a punch or drop.
        graphTraveler.AttachToGraph();
        SetActive(true);
    }

    private void SetActive(bool bActive)
    {
        // The AI is switched only on the owning instance; the traveler is toggled on every peer.
        if (attackable.IsOwner)
        {
            if (bActive)
            {
                ai.Enable();
            }
            else
            {
                ai.Disable();
            }
        }
        isActive = bActive;
        graphTraveler.enabled = bActive;
    }

    public bool IsActive()
    {
        return isActive;
    }

    [RPC]
    void ConfigureMonsterRPC(NetworkPlayer sender, int monsterKind, int level, string remoteName, Vector3 offset, bool hero)
    {
        PlayerClass player = The.Players.GetPlayer(sender);
        // Heroes of players using campaign progress take the player's stored hero config; all
        // others look it up by kind and level.
        MonsterLevelConfig c = hero && player.UseCampaignProgress ? player.sessionPlayer.GetHeroConfigRaw() :
            MonstersSetup.GetMonsterLevelConfig((MonsterKind) monsterKind, level);
        ConfigureComponents(player, (MonsterKind) monsterKind, c, remoteName, level, hero, null, false, offset);
    }

    /// <summary>
    /// The order matters: reset, config check, component wiring, traveler start, then ManualStart,
    /// and components are enabled last. A HalfWidth under 0.0001 throws before any component is
    /// touched.
    /// </summary>
    public void ConfigureComponents(PlayerClass player, MonsterKind monsterKind, MonsterLevelConfig monsterConfig,
        string remoteName, int level, bool hero, Node spawn = null, bool idle = false, Vector3? offset = null)
    {
        ManualAwake();
        UnitPrefabConfig prefabConfig = PrefabLibrary.GetMonsterPrefabConfig(monsterKind, true);
        if (monsterConfig.UnitLevelConfig.HalfWidth < 0.0001f)
        {
            throw new Exception(string.Format("Monster {0} has no HalfWidth", monsterKind));
        }
        name = remoteName;
        this.config = monsterConfig;
        InternalPrefabConfig = prefabConfig;
        IsHero = hero;
        this.level = level;
        DetectComponents();
        attackable.moveScale = 1;
        attackable.ManualAwake();
        graphTraveler.ManualAwake();

        State = MonsterState.Idle;
        animator.enabled = true;
        animator.ManualStart(this, attackable, null);
        animator.Idle = true;
        attackable.player = player;
        attackable.config = monsterConfig.UnitLevelConfig;
        attackable.MaxHP = attackable.config.MaxHP;
        // Units always start at full health.
        attackable.HP = attackable.MaxHP;
        attackable.graphTraveler = graphTraveler;
        attackable.ClearVisibility();
        graphTraveler.config = monsterConfig.UnitLevelConfig;
        graphTraveler.player = player;
        graphTraveler.AllowRotation = true;
        // Unless the caller passes an offset, the default is PositionOffset pushed back on z by
        // the player's chosen weight; e.g. an offset of (0,0,0) with a weight of 0.3 gives
        // (0,0,-0.3).
        float zWeight = player.GetBestOffset(monsterConfig.UnitLevelConfig.MinZ, monsterConfig.UnitLevelConfig.MaxZ);
        if (!offset.HasValue)
        {
            offset = monsterConfig.UnitLevelConfig.PositionOffset + new Vector3(0, 0, -zWeight);
        }
        // Heroes travel on the player's hero graph and other units on the mob graph.
        graphTraveler.ManualStart(hero ? player.HeroGraph : player.MobGraph, spawn, offset.Value, prefabConfig.VolumeKind);
        attackable.ManualStart(false);
        healthBar.ManualStart();
        // A new death-spell container is created each time the unit is configured.
        DeathSpellContainer = new SpellContainer(attackable, animator, player);
        ManualStart();

        graphTraveler.enabled = true;
        healthBar.enabled = true;
        attackable.enabled = true;
        attackable.AutoHealEnabled = true;
        if (shadow != null)
        {
            shadow.enabled = true;
        }
        enabled = true;
    }

    /// <summary>
    /// Fills only missing references, so cached components survive pool reuse; the shadow and the
    /// AI are searched in children too.
    /// </summary>
    private void DetectComponents()
    {
        if (attackable == null)
        {
            attackable = GetComponent<Attackable>();
        }
        if (graphTraveler == null)
        {
            graphTraveler = GetComponent<GraphTraveler>();
        }
        if (healthBar == null)
        {
            healthBar = gameObject.GetComponent<HealthBar>();
        }
        if (animator == null)
        {
            animator = GetComponent<MobAnimator>();
        }
        if (shadow == null)
        {
            shadow = GetComponentInChildren<Shadow>();
        }
        if (ai == null)
        {
            ai = GetComponentInChildren<AbstractAI>();
        }
    }

    public void StartLookAt(Vector3 position)
    {
        graphTraveler.LookAt(position);
    }

    /// <summary>
    /// Update then turns and aims toward this target each frame while the unit is alive.
    /// </summary>
    public void StartLookAtTarget(Attackable target)
    {
        lookTarget = target;
        currentTarget = target;
    }

    public void ClearCurrentTarget()
    {
        currentTarget = null;
    }

    public void AimAt(Vector3? position)
    {
        // A null position clears the aim.
        animator.AimAt(position);
    }

    public void StopLookAt()
    {
        lookTarget = null;
        graphTraveler.StopLookAt();
        AimAt(null);
    }

    public void Punch(Quaternion casterRotation, Vector3 effectPosition, SpellLevelConfig spellLevelConfig, float power)
    {
        Vector3 velocity = GetPunchVelocity(casterRotation, effectPosition, spellLevelConfig, power);
        Punch(velocity, true);
    }

    /// <summary>
    /// The push direction runs from the effect point (shifted by PunchOffset rotated by the caster)
    /// to the unit, with z flattened. Speed is PunchSpeed * power * 100 / Mass minus
    /// PunchResistance; e.g. a PunchSpeed of 5, power of 1, Mass of 100 and resistance of 2 give a
    /// speed of 3, and any result of zero or less gives no punch. Only the parts along the travel
    /// direction and the vertical are kept.
    /// </summary>
    public Vector3 GetPunchVelocity(Quaternion casterRotation, Vector3 effectPosition, SpellLevelConfig spellLevelConfig, float power)
    {
        Vector3 kickDirection = (transform.position - 
                                (effectPosition + casterRotation * spellLevelConfig.PunchOffset)).normalized;
        kickDirection.z = 0;
        kickDirection = kickDirection.normalized;
        Vector3 pv = kickDirection * spellLevelConfig.PunchSpeed * power * 100 / config.UnitLevelConfig.Mass;
        float newMagnitude = pv.magnitude - config.UnitLevelConfig.PunchResistance;
        if (newMagnitude <= float.Epsilon)
        {
            return Vector3.zero;
        }
        pv = pv.normalized * newMagnitude;
        Vector3 finalAxis = graphTraveler.RealDirection;
        Vector3 projection = Vector3.Dot(pv, finalAxis) * finalAxis;
        Vector3 verticalProjection = Vector3.Dot(pv, Vector3.up) * Vector3.up;
        return projection + verticalProjection;
    }

    public void Punch(Vector3 velocity, bool detachGroup)
    {
        // Velocities under 0.01 in magnitude are dropped.
        if (velocity.sqrMagnitude < 0.0001f)
        {
            return;
        }
        if (NetworkLogic.IsNetworkGame())
        {
            networkView.RPC("PunchRPC", RPCMode.Others, velocity, detachGroup);
        }
        PunchRPC(velocity, detachGroup);
    }

    [RPC]
    public void PunchRPC(Vector3 velocity, bool detachGroup)
    {
        StartCoroutine(PunchCoroutine(velocity, detachGroup));
    }

    private IEnumerator PunchCoroutine(Vector3 velocity, bool detachGroup)
    {
        // Flight time is the ballistic time to return to the launch height, 2 * vy / g; e.g. a vy
        // of 4.905 with a gravity of -9.81 gives 1 s.
        Timer t = new Timer(-velocity.y / Physics.gravity.y * 2);
        Deactivate(detachGroup);
        // The death lock keeps a delayed Delete from finishing while the unit is in the air.
        LockDeath();
        while (!t.IsEnded())
        {
            transform.position += velocity * Time.deltaTime;
            velocity += Physics.gravity * Time.deltaTime;
            yield return null;
        }
        Activate();
        UnlockDeath();
    }

    /// <summary>
    /// Must pair with LockDeath; going below zero is logged.
    /// </summary>
    public void UnlockDeath()
    {
        locked--;
        if (locked < 0)
        {
            Debug.LogError("Locked < 0");
        }
    }

    public void LockDeath()
    {
        locked++;
    }

    public void SetGroup(MonsterGroup group, MonsterStack stack)
    {
        Group = group;
        Stack = stack;
    }

    protected IEnumerator DropAndChangeCategoryCoroutine(Vector3 whereToDrop, float damage, DamageEffect damageEffect)
    {
        yield return StartCoroutine(DropCoroutine(whereToDrop, damage, damageEffect));
        // The category changes only after the drop has landed.
        attackable.ChangeUnitCategory(UnitCategory.Flying, UnitCategory.Ground);
    }

    public void Drop(Vector3 whereToDrop, float damage = 0, DamageEffect damageEffect = DamageEffect.None, bool forcedNetwork = false)
    {
        StartCoroutine(DropCoroutine(whereToDrop, damage, damageEffect));
        // Sent when forced in a network game or when this instance is the owner; the other peers
        // receive a damage of 0.
        if ((forcedNetwork && NetworkLogic.IsNetworkGame()) || attackable.IsNetworkOwner)
        {
            networkView.RPC("DropRPC", RPCMode.Others, whereToDrop, 0f, (int)damageEffect);
        }
    }

    [RPC]
    public void DropRPC(Vector3 whereToDrop, float damage, int damageEffect)
    {
        StartCoroutine(DropCoroutine(whereToDrop, damage, (DamageEffect)damageEffect));
    }

    public void FlyTo(Vector3 whereToDrop, Vector3 initialVelocity, float normSpeed, bool forcedNetwork = false)
    {
        StartCoroutine(FlyToCoroutine(whereToDrop, initialVelocity, normSpeed));
        // Mirrors the flight to other peers under the same conditions as Drop.
        if ((forcedNetwork && NetworkLogic.IsNetworkGame()) || attackable.IsNetworkOwner)
        {
            networkView.RPC("FlyToRPC", RPCMode.Others, whereToDrop, initialVelocity, normSpeed);
        }
    }

    [RPC]
    public void FlyToRPC(Vector3 whereToDrop, Vector3 initialVelocity, float normSpeed)
    {
        StartCoroutine(FlyToCoroutine(whereToDrop, initialVelocity, normSpeed));
    }

    protected internal IEnumerator DropCoroutine(Vector3 whereToDrop, float damage, DamageEffect damageEffect)
    {
        LockDeath();
        // Horizontal speed is set so the unit reaches the target point in the drop time, while the
        // vertical speed starts at zero and builds up under gravity.
        float time = Utils.GetDropTime(transform.position.y - whereToDrop.y);
        if (time > 0.0001f)
        {
            Vector3 velocity = (whereToDrop - transform.position) / time;
            velocity.y = 0;
            Timer t = new Timer(time);
            while (!t.IsEnded())
            {
                if (gameObject == null)
                {
                    yield break;
                }
                transform.position += velocity * Time.deltaTime;
                velocity += Physics.gravity * Time.deltaTime;
                yield return null;
            }
        }
        // The hit and reactivation happen on landing, or at once when the drop time is negligible.
        attackable.Hit(damage, damageEffect, null, null);
        Activate();
        UnlockDeath();
    }

    /// <summary>
    /// The velocity blends from the initial velocity to a homing velocity of normSpeed over the
    /// first second; flight ends within 0.1 units of the target or after 2 s.
    /// </summary>
    protected IEnumerator FlyToCoroutine(Vector3 whereToDrop, Vector3 initialVelocity, float normSpeed)
    {
        LockDeath();
        Vector3 velocity = initialVelocity;
        float startTime = Time.time;
        Timer t = new Timer(2);
        float path;
        do
        {
            if (gameObject == null)
            {
                yield break;
            }
            transform.position += velocity * Time.deltaTime;
            path = Vector3.Distance(transform.position, whereToDrop);
            velocity = Vector3.Lerp(initialVelocity, (whereToDrop - transform.position).normalized * normSpeed,
                Mathf.Clamp01(Time.time - startTime));
            yield return null;
        } while (path > 0.1f && !t.IsEnded());
        Activate();
        UnlockDeath();
    }

    /// <summary>
    /// True when the graph direction toward the target matches the player's default direction.
    /// </summary>
    public bool IsTargetInFront(Attackable target)
    {
        GraphDirection direction = GetDirectionToTarget(target);
        return direction == attackable.player.DefaultDirection;
    }

    GraphDirection GetDirectionToTarget(Attackable target)
    {
        return Graph.GetDirection(attackable.Position, target.Position);
    }
    /// <summary>
    /// Keeps only one visible corpse per kind in a spot: same-kind corpses within 1 unit are
    /// collected first, then removed from DeadCells and hidden.
    /// </summary>
    public void HideDeadDuplicate()
    {
        var targetsToHide = new List<Attackable>();
        foreach (var deadTarget in The.DeadCells.GetAttackablesInRange(attackable.player.player,
            graphTraveler.WorldPosition, 1f))
        {
            if (deadTarget != attackable && deadTarget.monster.MonsterKind == MonsterKind && Vector3.Distance(transform.position, deadTarget.transform.position) < 1)
            {
                targetsToHide.Add(deadTarget);
            }
        }
        foreach (var deadTarget in targetsToHide)
        {
            The.DeadCells.Remove(deadTarget);
            deadTarget.HideForced();
        }
    }

    public bool IsLookingToDefaultTarget()
    {
        return attackable.player.DefaultDirection == graphTraveler.graphPosition.GetDirection();
    }

    public void Turn(GraphDirection direction)
    {
        graphTraveler.Turn(direction);
    }

    /// <summary>
    /// Type name of the first AI that was replaced; DestroyForPool uses it to restore that AI.
    /// </summary>
    private string originalAi = null;

    /// <summary>
    /// Copies the monster, attackable, spell container and idle state from the old AI. The original
    /// type is recorded only once; a type other than MobAI is logged, but the swap still goes
    /// ahead.
    /// </summary>
    public void SetSimpleAi()
    {
        AbstractAI oldAbstractAi = ai;
        SimpleMobAI newSimpleMobAi = gameObject.AddComponent<SimpleMobAI>();
        ai = newSimpleMobAi;
        ai.ManualAwake();
        ai.monster = oldAbstractAi.monster;
        ai.attackable = oldAbstractAi.attackable;
        ai.attackable.ai = ai;
        ai.SpellContainer = oldAbstractAi.SpellContainer;
        ai.ManualStart(oldAbstractAi.IsIdle());
        if (originalAi == null)
        {
            originalAi = oldAbstractAi.GetType().Name;
            if (originalAi != "MobAI")
            {
                Debug.LogError("Cannot replace " + originalAi + " to SimpleAI");
            }
        }
        Destroy(oldAbstractAi);
    }

    /// <summary>
    /// Installs an AI of type T wired to this unit and records the first replaced AI's type name
    /// for pool restore.
    /// </summary>
    public void AddAI<T>() where T: AbstractAI
    {
        AbstractAI oldAbstractAi = ai;
        attackable.ai = ai = (AbstractAI)gameObject.AddComponent<T>();
        ai.ManualAwake();
        ai.monster = this;
        ai.attackable = attackable;
        ai.enabled = true;
        ai.SpellContainer = SpellContainer;
        ai.ManualStart(false);
        if (oldAbstractAi != null)
        {
            if (originalAi == null)
            {
                originalAi = oldAbstractAi.GetType().Name;
            }
            Destroy(oldAbstractAi);
        }
    }

    public void SetPlayer(PlayerClass player)
    {
        attackable.SetPlayer(player);
    }

    public void DropAndChangeCategory(Vector3 whereToDrop, float damage, DamageEffect effect)
    {
        StartCoroutine(DropAndChangeCategoryCoroutine(whereToDrop, damage, effect));
    }

    /// <summary>
    /// Called each frame from Update while the AI is disabled: it moves toward the followed
    /// traveler when it is farther away than followDistance and stops otherwise. Returns whether a
    /// follow target exists.
    /// </summary>
    public bool ContinueToFollowTarget()
    {
        if (followTraveler != null)
        {
            if (Vector3.Distance(followTraveler.WorldPosition, graphTraveler.WorldPosition) > followDistance)
            {
                StartMove(followTraveler.graphPosition);
            }
            else
            {
                StopMove();
            }
            return true;
        }
        return false;
    }

    public void Follow(GraphTraveler target, float _followDistance)
    {
        followTraveler = target;
        followDistance = _followDistance;
    }

    public void Unfollow()
    {
        followTraveler = null;
    }

    public void SetScale(float scale)
    {
        transform.localScale = new Vector3(scale, scale, scale);
    }

    /// <summary>
    /// MaxAmmo changes take effect only at the next Reammo.
    /// </summary>
    public void SetConfig(MonsterLevelConfig newConfig)
    {
        config = newConfig;
        attackable.SetConfig(newConfig.UnitLevelConfig);
        graphTraveler.SetConfig(newConfig.UnitLevelConfig);
    }

    /// <summary>
    /// Only the caster's owner records velocities into victims; remote peers get the caster's view
    /// id and run the coroutine with null victims.
    /// </summary>
    public void RotateStack(Attackable caster, Dictionary<MonsterStack, Vector3> victims)
    {
        StartCoroutine(RotateStackCoroutine(caster, victims));
        if (caster.isNetworkOwner)
        {
            networkView.RPC("RotateStackRPC", RPCMode.Others, caster.networkView.viewID);
        }
    }

    [RPC]
    public void RotateStackRPC(NetworkViewID caster)
    {
        Attackable c = NetworkView.Find(caster).GetComponent<Attackable>();
        StartCoroutine(RotateStackCoroutine(c, null));
    }

    /// <summary>
    /// The angular speed is 2π times a random 1–1.5 scaled by 100 / Mass; e.g. a Mass of 100 with a
    /// factor of 1 gives one lap per second, and a Mass of 200 gives half that. The height is
    /// random from 1 to 3 and the radius from 1 to 1.5.
    /// </summary>
    private IEnumerator RotateStackCoroutine(Attackable caster, Dictionary<MonsterStack, Vector3> victims)
    {
        Stack.Deactivate();
        // Every stack member is death-locked; this coroutine never unlocks or reactivates them
        // itself.
        foreach (Monster monster in Stack)
        {
            monster.LockDeath();
        }
        float started = Time.time;
        MonsterLevelConfig victimConfig = Stack.Visible.config;
        float rotationPeriod = UnityEngine.Random.Range(1f, 1.5f) * 2 * (float)Math.PI * 100 /
                               victimConfig.UnitLevelConfig.Mass;
        float height = UnityEngine.Random.Range(1, 3f);
        float radius = UnityEngine.Random.Range(1f, 1.5f);
        Monster first = null;
        foreach (Monster monster in Stack)
        {
            first = monster;
            break;
        }
        Vector3 initialPos = first.transform.position;
        List<Monster> monsters = new List<Monster>();
        foreach (Monster monster in Stack)
        {
            monsters.Add(monster);
        }
        while (caster.IsAlive())
        {
            float t = Time.time - started;
            // The unit climbs 1 unit per second up to the height and circles the caster; z is
            // tripled, so the path is an ellipse.
            Vector3 rot = new Vector3((float)Math.Cos(t * rotationPeriod) * radius, Math.Min(t, height),
                (float)Math.Sin(t * rotationPeriod) * radius);
            rot.z *= 3;
            Vector3 newPos = caster.Position + rot;
            Vector3 lastPos = transform.position;
            // Lerp clamps its factor at 1, so the stack glides from its start point onto the orbit
            // during the first second.
            Vector3 newRealPos = Vector3.Lerp(initialPos, newPos, Mathf.Min(height, t));
            Quaternion q = Quaternion.Euler(0, -t * rotationPeriod * 180 / Mathf.PI, 0);
            foreach (Monster monster in monsters)
            {
                if (monster != null)
                {
                    monster.transform.position = newRealPos;
                }
            }
            if (!graphTraveler.Is2D)
            {
                foreach (Monster monster in monsters)
                {
                    if (monster != null)
                    {
                        monster.transform.rotation = q;
                    }
                }
            }
            if (victims != null)
            {
                // The recorded velocity is this unit's displacement in this frame divided by the
                // frame time.
                victims[Stack] = (newRealPos - lastPos) / Time.deltaTime;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Mirrors activation to other peers in network games, sending the flag as an int.
    /// </summary>
    public void ActivateStackAndRPC(bool attachToGraph)
    {
        Stack.ActivateStackAndUnlockDeath(attachToGraph);
        if (NetworkLogic.IsNetworkGame())
        {
            networkView.RPC("ActivateStackRPC", RPCMode.Others, attachToGraph ? 1 : 0);
        }
    }

    [RPC]
    void ActivateStackRPC(int attachToGraph)
    {
        Stack.ActivateStackAndUnlockDeath(attachToGraph != 0);
    }

    public bool IsInitialWalking()
    {
        return graphTraveler.IsOnSpawnEdge();
    }

    /// <summary>
    /// Die returns early if the unit is already dead by the time the wait ends.
    /// </summary>
    public void RemoveMonsterIn(float effectDuration, float delayBeforeDestroy)
    {
        StartCoroutine(RemoveMonster(effectDuration, delayBeforeDestroy));
    }

    private IEnumerator RemoveMonster(float effectDuration, float delayBeforeDestroy)
    {
        yield return new WaitForSeconds(effectDuration);
        Die(delayBeforeDestroy);
    }

    /// <summary>
    /// With no default target, any pending move to a position is cancelled.
    /// </summary>
    public void MoveToDefaultTarget()
    {
        if (defaultTarget != null)
        {
            StartMove(defaultTarget.GetAnyGraphPosition());
        }
        else
        {
            graphTraveler.CancelMoveToPosition();
        }
    }

    public bool ShowBullets()
    {
        return config.ShowBullets;
    }

    /// <summary>
    /// Disables the Unity Animator; ManualStart enables it again when the unit is next configured.
    /// </summary>
    public void FinishReset()
    {
        if (realAnimator != null)
        {
            realAnimator.enabled = false;
        }
    }
}
