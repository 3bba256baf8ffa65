/*
 * Runs the health, energy and network sync for anything that can be attacked. Hit buffers damage
 * in negativeAccumulator. Update flushes it through ApplyHit once a time, frame or amount limit is
 * reached, and ApplyHit sends the batch to other peers and applies it locally through ApplyHitRaw.
 * Healing and energy changes are applied locally at once, and the network owner sends the running
 * totals from Update. PredictHit and PredictTarget keep a separate record of expected damage for
 * targeting. ManualAwake clears config and ManualStart reads it, so a config has to be assigned in
 * between, for example through SetConfig.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Common.Extensions;
using Assets.Scripts.Common.IO;
using System.Linq;
using Assets.Scripts.Attackable;
using Assets.Scripts.Buildings;

// Represents everything that can be attacked (fields, buildings, creeps)
public class Attackable : LivingCreature
{
    /// <summary>
    /// Seconds after the first buffered hit before Update flushes the buffer; a first hit at t=10.0
    /// is flushed once Time.time passes 10.4.
    /// </summary>
    private const float MaxAccumulateTime = 0.4f;

    /// <summary>
    /// Update flushes when frameCount - lastAccumulateFrame &gt; 2, so a hit buffered in frame 100
    /// is flushed in frame 103 at the latest.
    /// </summary>
    private const int MaxAccumulateFrames = 2;

    // Max time to wait before applying accumulated damage

    private const float MaxAccumulateHP = 0.1f;

    // Max amount of damage to accumulate

    private const float MaxPositiveAccumulateHP = 0.025f;

    // Same for positive

    internal UnitCategory Category { get; private set; }

    /// <summary>
    /// Set in ManualStart from the monster's prefab config, or to zero when a child tagged
    /// "hitTarget" exists.
    /// </summary>
    public Vector3 damageZoneOffset { get; private set; }

    /// <summary>
    /// Defaults to this gameObject. ManualStart replaces it with a child tagged "hitTarget", and
    /// the last such child found wins. Damage effects are spawned and moved here.
    /// </summary>
    public GameObject hitTarget { get; private set; }

    /// <summary>
    /// Always false outside a network game, even if the flag is set. This is why authority checks
    /// elsewhere read `IsNetworkOwner || !IsNetworkGame()`.
    /// </summary>
    public override bool IsNetworkOwner
    {
        get { return isNetworkOwner && NetworkLogic.IsNetworkGame(); }
        set { isNetworkOwner = value; }
    }

    /// <summary>
    /// Clears every field first, then re-fetches the sibling components, so the GetComponent
    /// results overwrite the nulls assigned above.
    /// </summary>
    public void ManualAwake()
    {
        base.ManualAwake();
        Category = UnitCategory.None;
        damageZoneOffset = new Vector3();
        hitTarget = null;

        AutohealIndicator = null;
        HP = null;
        Energy = null;
        MaxHP = 0;
        config = null;
        ai = null;
        monster = null;
        building = null;
        BuildingPrefabConfig = null;
        UnitPrefabConfig = null;
        isNetworkOwner = false;
        AutoHealEnabled = false;
        lastHitTime = Single.NegativeInfinity;
        lastEnergyUseTime = Single.NegativeInfinity;
        energyExpStart = Single.NegativeInfinity;
        AutoHealSpeed = 0;
        predictHits = 0;
        negativeAccumulator = 0;
        positiveNetworkAccumulator = 0;
        firstAccumulateTime = null;
        firstAccumulateEffect = DamageEffect.None;
        MaxEnergyAccumulate = 0;
        spawnDamageText = null;
        predictionErrorReported = false;
        // Sentinel for "nothing buffered". frameCount - MaxValue is negative, so the frame limit
        // in Update cannot fire.
        lastAccumulateFrame = Int32.MaxValue;
        networkEnergyAccumulator = 0;
        killer = null;
        armor = null;
        lastPredictHitTime = 0;
        isDeadForced = false;
        AutoMedPackEnabled = false;
        buffs = new BuffContainer();

        monster = GetComponent<Monster>();
        building = GetComponent<Building>();
        BuildingPrefabConfig = GetComponent<BuildingPrefabConfig>();
        UnitPrefabConfig = GetComponent<UnitPrefabConfig>();
        healthBar = GetComponent<HealthBar>();
        hitTarget = gameObject;

        isAlive = true;
        // Energy is synced once the unsent change exceeds 5% of MaxEnergy. ManualStart lowers this
        // for units that show bullets.
        MaxEnergyAccumulate = 0.05f;
        predictionErrorReported = false;
        predictions = new Dictionary<Attackable, float>();
        predictTargetCount = 0;
    }

    public void ManualStart(bool isOwner)
    {
        // Registers in The.Cells, which Update refreshes each frame and Die removes from.
        ManualStart();
        The.Cells.Add(this);
        IsNetworkOwner = isOwner;
        damageZoneOffset = monster != null ? new Vector3(0, monster.InternalPrefabConfig.DamageZoneOffset) : Vector3.zero;
        foreach (var tr in GetComponentsInChildren<Transform>())
            if (tr.tag == "hitTarget")
            {
                damageZoneOffset = Vector3.zero;
                hitTarget = tr.gameObject;
            }

        // The energy regen ramp starts counting from now.
        Energy = config.InitialEnergy;
        Category = config.Category;
        AutoHealSpeed = config.HpRegenSpeed;
        energyExpStart = Time.time;
        isAlive = true;
        if (ShowBullets)
            MaxEnergyAccumulate = 0.0001f;
    }

    /// <summary>
    /// Only called on a cache miss from ApplyHitRaw, because Dictionary.Add throws on a duplicate
    /// key. The effect is parented to this unit so it moves with it.
    /// </summary>
    private DamageEffectPrefab CreateDamageEffect(DamageEffect d)
    {
        var go = Instantiate(PrefabLibrary.GetDamageEffectPrefab(d).transform, hitTarget.transform.position, Quaternion.identity) as Transform;
        go.position = hitTarget.transform.position;
        go.parent = transform;
        var prefab = go.GetComponent<DamageEffectPrefab>();

        damageEffects.Add(d, prefab);
        return prefab;
    }

    /// <summary>
    /// Intersects the two flag sets and returns the lowest-valued enum member that overlaps the
    /// intersection. For example, A|B crossed with B|C gives B. None has value 0 and never matches,
    /// so an empty intersection falls through to None.
    /// </summary>
    public static DamageEffect CrossDamageEffect(DamageEffect first, DamageEffect second)
    {
        var result = first & second;
        foreach (DamageEffect temp in Enum.GetValues(typeof(DamageEffect)))
            if ((result & temp) != DamageEffect.None)
                return temp;

        return DamageEffect.None;
    }

    public GameObject AutohealIndicator;

    internal BuffContainer buffs;

    private bool isAlive;

    /// <summary>
    /// Kept within [0, MaxHP] by ApplyHitRaw and AddHpRaw.
    /// </summary>
    internal pfloat HP;

    internal pfloat Energy;

    internal float MaxHP;

    /// <summary>
    /// One cached effect prefab per effect combination, reused on later hits.
    /// </summary>
    private Dictionary<DamageEffect, DamageEffectPrefab> damageEffects = new Dictionary<DamageEffect, DamageEffectPrefab>();

    internal UnitLevelConfig config;

    internal AbstractAI ai;

    internal Monster monster;

    internal Building building;

    internal BuildingPrefabConfig BuildingPrefabConfig;

    internal UnitPrefabConfig UnitPrefabConfig;

    internal bool isNetworkOwner;

    internal bool AutoHealEnabled;

    /// <summary>
    /// Auto-heal waits config.AutoHealDelay seconds after this.
    /// </summary>
    private float lastHitTime = Single.NegativeInfinity;

    /// <summary>
    /// Energy regen waits config.EnergyRegenDelay seconds after this.
    /// </summary>
    private float lastEnergyUseTime = Single.NegativeInfinity;

    /// <summary>
    /// Start of the regen multiplier ramp. It is reset when energy is full and moved into the
    /// future by WithdrawEnergyRaw.
    /// </summary>
    private float energyExpStart = Single.NegativeInfinity;

    internal float AutoHealSpeed;

    /// <summary>
    /// Total damage announced by PredictHit and not yet taken back. It is subtracted from HP for
    /// the predicted values.
    /// </summary>
    private float predictHits;

    private float negativeAccumulator;

    /// <summary>
    /// Healing already applied here but not yet sent to the other peers.
    /// </summary>
    private float positiveNetworkAccumulator;

    /// <summary>
    /// Null while nothing is buffered. The effect captured with it is used for the whole batch.
    /// </summary>
    private float? firstAccumulateTime;

    private DamageEffect firstAccumulateEffect;

    private int lastAccumulateFrame = Int32.MaxValue;

    private float MaxEnergyAccumulate;

    /// <summary>
    /// Energy change applied locally but not yet sent. SetEnergy can make it negative.
    /// </summary>
    private float networkEnergyAccumulator;

    /// <summary>
    /// Floating number reused while not expired, so rapid hits add into one value instead of
    /// spawning new texts.
    /// </summary>
    private AccumulatedNumber spawnDamageText;

    private bool predictionErrorReported;

    internal PlayerClass killer;

    /// <summary>
    /// Predicted damage per sender. It is only read for the warning in Update.
    /// </summary>
    private Dictionary<Attackable, float> predictions;

    private int predictTargetCount;

    /// <summary>
    /// Null means config.Armor applies.
    /// </summary>
    private float? armor;

    private float lastPredictHitTime;

    /// <summary>
    /// Set by DieClientRPC; makes IsAlmostDead true whatever HP is.
    /// </summary>
    private bool isDeadForced;

    private bool AutoMedPackEnabled;

    /// <summary>
    /// HP 30 with MaxHP 120 gives 0.25.
    /// </summary>
    public float HpPercent { get { return Mathf.Clamp01((float)HP / MaxHP); } }

    public float EnergyPercent { get { return Mathf.Clamp01((float)Energy / config.MaxEnergy); } }

	internal void Die()
	{
		// After this ApplyHit returns 0 and Update skips all logic except the indicator.
		The.Cells.Remove(this);
		isAlive = false;
	}

    public void AddBuff(Buff value)
    {
        buffs.Add(value);
    }

    public void RemoveBuff(Buff value)
    {
        buffs.RemoveBuff(value);
    }

    public override bool IsAlive()
    {
        return isAlive;
    }

    public static bool IsAlive(Attackable target)
    {
        return target != null && target.IsAlive();
    }

    public bool IsAlmostDead()
    {
        return (float)HP <= 0 || isDeadForced;
    }

    internal void HitWithConfig(SpellLevelConfig config, PlayerClass aggressor)
    {
        Hit(config.GetDamage(this), config.DamageEffects, null, aggressor);
    }

    /// <summary>
    /// Buffs adjust the damage first. The authority notifies AI and building even for negative
    /// damage. Negative damage then returns before buffering, so it never reaches HP here. killer
    /// is overwritten by every hit, including with null.
    /// </summary>
    internal void Hit(float damage, DamageEffect hitEffects, Attackable caster = null, PlayerClass aggressor = null)
    {
        damage = buffs.OnAttacked(damage);

        // Host perform in-battle game logic
        if (IsNetworkOwner || !NetworkLogic.IsNetworkGame())
        {
            if (ai != null)
                ai.OnHit(damage);
            if (building != null)
                building.OnHit(damage);
        }

        if (caster != null)
            caster.buffs.OnAttack();

        if (damage < 0)
            return;

        killer = aggressor;
        AccumulateNegative(damage, hitEffects);
    }

    private void AccumulateNegative(float damage, DamageEffect lastHitEffects)
    {
        // Several hits in one window sum up. The first hit fixes the start time and the effect.
        negativeAccumulator += damage;

        if (firstAccumulateTime == null)
        {
            firstAccumulateTime = Time.time;
            firstAccumulateEffect = lastHitEffects;
        }

        lastAccumulateFrame = Time.frameCount;
    }

    /// <summary>
    /// Drains the buffer and resets its markers before sending, so hits arriving later start a new
    /// batch. Amounts of 0.0001 or less are applied locally but not sent. The amount is returned so
    /// Update can decide whether to show damage text.
    /// </summary>
    public float ApplyHit()
    {
        if (!IsAlive())
            return 0;

        var siphon = negativeAccumulator;
        negativeAccumulator = 0;
        firstAccumulateTime = null;
        lastAccumulateFrame = Int32.MaxValue;

        if (NetworkLogic.IsNetworkGame() && siphon > 0.0001f)
            networkView.RPC("ApplyHitRPC", RPCMode.Others, siphon, (int)firstAccumulateEffect);

        ApplyHitRaw(siphon, firstAccumulateEffect);
		return siphon;
    }

    [RPC]
    private void ApplyHitRPC(float damage, int hitEffects)
    {
        // Receivers always show the text, while the local flush in Update shows it only above 0.5.
        ApplyHitRaw(damage, (DamageEffect)hitEffects);
        SpawnDamageText(damage);
    }

    private void SpawnDamageText(float damage)
    {
        // A new number is spawned only when none exists or the old one expired; otherwise the
        // damage is added and the text moved to the unit.
        if (spawnDamageText == null || spawnDamageText.IsExpired())
        {
            var created = The.ui.SpawnDamageText(damage, transform.position + config.HealthBarOffset);
            if (created != null)
            {
                spawnDamageText = created.GetComponent<AccumulatedNumber>();
                spawnDamageText.Add(damage);
            }
        }
        else
        {
            spawnDamageText.Add(damage);
            spawnDamageText.UpdatePosition(transform.position + config.HealthBarOffset);
        }
    }

    /// <summary>
    /// Order matters: HP changes first so the med pack check and death check see the new value. The
    /// damage reported to the player is capped at the HP the unit had.
    /// </summary>
    private void ApplyHitRaw(float damage, DamageEffect hitEffects)
    {
        lastHitTime = Time.time;
        float hpBefore = HP;
        HP = Mathf.Clamp(HP - damage, 0, MaxHP);

        // Casts the Healing spell when HP drops below 15%, for example under 30 at MaxHP 200. This
        // reads monster, so it relies on monster being set when the med pack is enabled.
        if (HpPercent < 0.15f && AutoMedPackEnabled)
        {
            Spell spell = monster.SpellContainer.Get(SpellKind.Healing);
            if (spell != null)
                spell.Cast(this, true, false);
        }

        // Only effects both the hit and this unit's config allow are shown.
        var realEffects = CrossDamageEffect(config.DamageEffects, hitEffects);
        if (realEffects != DamageEffect.None)
        {
            DamageEffectPrefab prefab;
            if (!damageEffects.TryGetValue(realEffects, out prefab))
                prefab = CreateDamageEffect(realEffects);
            prefab.Make(hitTarget.transform, damage);
        }

        // Overkill is not counted: 50 damage at 20 HP reports 20.
        if (damage > hpBefore)
            damage = hpBefore;

        player.OnHit(damage);

        if (UnitPrefabConfig != null)
            UnitPrefabConfig.HitSound.Play(transform.position);
        else if (BuildingPrefabConfig != null)
            BuildingPrefabConfig.HitSound.Play(transform.position);

        // When HP reached zero and this peer is not the owner, the others are told to mark the
        // unit as forced dead.
        if (IsAlmostDead())
            if (!IsOwner)
                networkView.RPC("DieClientRPC", RPCMode.Others);
    }

    [RPC]
    private void DieClientRPC()
    {
        isDeadForced = true;
    }

    internal bool IsDamaged()
    {
        return (float)HP < MaxHP;
    }

    internal void AddHP(float h)
    {
        // Caps healing at the missing HP: HP 95, MaxHP 100 and h 10 give 5. At full HP, or with
        // negative input, nothing happens.
        if (HP + h > MaxHP)
            h = MaxHP - (float)HP;
        if (h <= 0)
            return;

        // Update sends this to the others via AddHpRPC.
        positiveNetworkAccumulator += h;
        AddHpRaw(h);
        // Do not have RPC version of AddHP. Accumulator passes.
    }

    [RPC]
    private void AddHpRPC(float h)
    {
        AddHpRaw(h);
    }

    private void AddHpRaw(float h)
    {
        HP = Mathf.Clamp(HP + h, 0, MaxHP);
    }

    private void Update()
    {
        // Buffs update even for dead units.
        base.Update();
        buffs.Update();
        var showAutoheal = false;

        if (IsAlive())
        {
            The.Cells.Update(this);

            // Logs once when predicted damage is still outstanding 30 seconds after the last
            // prediction, listing each sender's share.
            if (predictHits > 0.0001f && lastPredictHitTime + 30 < Time.time && !predictionErrorReported)
            {
                predictionErrorReported = true;
                Debug.LogWarning(">>>>>>>>>>>>>>>>>> Prediction failed for " + name);
                foreach (var prediction in predictions)
                    if (prediction.Key != null)
                        Debug.LogWarning(prediction.Key + " = " + prediction.Value);
            }

            // Hit accumulation period is done
            if ((negativeAccumulator > 0 && firstAccumulateTime != null && firstAccumulateTime + MaxAccumulateTime < Time.time) ||
                (lastAccumulateFrame != Int32.MaxValue && Time.frameCount - lastAccumulateFrame > MaxAccumulateFrames) ||
                (negativeAccumulator >= HP || negativeAccumulator >= MaxHP * MaxAccumulateHP)
            ) 
                if (monster == null || monster.Group == null)
                {
                    // A flush happens 0.4 s after the first hit, on the third frame after the last
                    // hit, or when the buffer reaches current HP or 10% of MaxHP (10 at MaxHP
                    // 100). Units in a monster group flush through the group entry for their kind
                    // instead.
                    float damage = ApplyHit();
                    if (damage > 0.5f)
                        SpawnDamageText(damage);
                }
                else
                    monster.Group[monster.MonsterKind].ApplyHit();

            // Send network messages 

            if (IsNetworkOwner && networkEnergyAccumulator / config.MaxEnergy > MaxEnergyAccumulate)
            {
                // With MaxEnergy 100 and the default limit, energy is sent once more than 5 points
                // have been gained since the last send.
                networkView.RPC("AddEnergyRPC", RPCMode.Others, networkEnergyAccumulator);
                networkEnergyAccumulator = 0;
            }

            if (IsNetworkOwner)
                if (positiveNetworkAccumulator > MaxPositiveAccumulateHP ||
                     (positiveNetworkAccumulator > 0 && HpPercent > 0.9999f))
                {
                    // Sent after more than 0.025 HP, or as soon as HP is effectively full, so a
                    // small remainder is not left unsent.
                    networkView.RPC("AddHpRPC", RPCMode.Others, positiveNetworkAccumulator);
                    positiveNetworkAccumulator = 0;
                }

            // Do unit "regen". But it is calculated and applied by owner

            if (!IsAlmostDead() && IsOwner && AutoHealEnabled)
            {
                // Heals only after AutoHealDelay has passed since the last hit; each frame adds
                // AutoHealSpeed * deltaTime.
                if (lastHitTime + config.AutoHealDelay < Time.time && HpPercent < 1)
                {
                    AddHP(AutoHealSpeed * Time.deltaTime);
                    showAutoheal = true;
                }

                if (lastEnergyUseTime + config.EnergyRegenDelay < Time.time)
                {
                    // The regen multiplier ramps with time since energyExpStart. EnergyMult 0.5
                    // after 6 s gives 3, clamped to [1, EnergyMaxMult]. A future start time gives
                    // a negative product, which clamps to 1.
                    float mul = Mathf.Clamp(config.EnergyMult * (Time.time - energyExpStart), 1, config.EnergyMaxMult);
                    float energy = mul * GetEnergyRegenSpeed() * Time.deltaTime;
                    AddEnergy(energy);
                }
            }
        }

        // Left untouched while a building is under construction.
        if (AutohealIndicator != null)
            if (building == null || building.state != Building.State.Construction)
                AutohealIndicator.SetActive(showAutoheal);
    }

    private float GetEnergyRegenSpeed()
    {
        // Speed 10 at 40% HP gives 4.
        if (config.EnergyRegenDependOnHp)
            return config.EnergyRegenSpeed * HpPercent;

        return config.EnergyRegenSpeed;
    }

    public void AddEnergy(float e)
    {
        AddEnergyRaw(e);
        networkEnergyAccumulator += e;
    }

    public void SetEnergy(float e)
    {
        // Moves energy to e by a delta. The accumulator gets the unclamped delta even if the clamp
        // cuts it.
        var delta = e - (float)Energy;
        AddEnergyRaw(delta);
        networkEnergyAccumulator += delta;
    }

    [RPC]
    private void AddEnergyRPC(float e)
    {
        AddEnergyRaw(e);
    }

    private void AddEnergyRaw(float addedEnergyPoints)
    {
        Energy = Mathf.Clamp(Energy + addedEnergyPoints,
            0, config.MaxEnergy);
        // Reaching full energy restarts the ramp, so regen begins again at multiplier 1.
        if (EnergyPercent > 0.9999f)
            energyExpStart = Time.time;
    }

    public Transform InstatiateAndPin(Transform prefab, float duration)
    {
        // The instance follows and is parented to this unit, then destroyed after duration
        // seconds.
        Transform instance = Instantiate(prefab) as Transform;
        var target = instance.GetComponent<FollowTarget>();
        if (target == null)
            target = instance.gameObject.AddComponent<FollowTarget>();

        target.target = transform;
        instance.parent = transform;

        // Add renderers to top level hierarchy particle systems can be found
        AddRenderer(transform);
        Destroy(instance.gameObject, duration);

        return instance;
    }

    public Transform NetworkInstatiateAndPin(string prefabName, float duration)
    {
        // Creates the effect locally and on every peer. No instance is returned.
        InstatiateAndPinRPC(prefabName, duration);

        if (NetworkLogic.IsNetworkGame())
            networkView.RPC("InstatiateAndPinRPC", RPCMode.Others, prefabName, duration);

        return null;
    }

    [RPC]
    private void InstatiateAndPinRPC(string prefabName, float duration)
    {
        // Loads by resource name. The local variable shadows the component's own transform.
        var prefab = Resources.Load(prefabName) as GameObject;
        var transform = prefab.transform;

        InstatiateAndPin(transform, duration);
    }

    public void ChangeUnitCategory(UnitCategory oldCategory, UnitCategory newCategory)
    {
        ChangeUnitCategoryRaw(oldCategory, newCategory);

        if (IsNetworkOwner)
            networkView.RPC("ChangeUnitCategoryRPC", RPCMode.Others, (int)oldCategory, (int)newCategory);
    }

    [RPC]
    private void ChangeUnitCategoryRPC(int oldCategory, int newCategory)
    {
        ChangeUnitCategoryRaw((UnitCategory)oldCategory, (UnitCategory)newCategory);
    }

    private void ChangeUnitCategoryRaw(UnitCategory oldCategory, UnitCategory newCategory)
    {
        // Removes the old bits, then adds the new ones. SetFlying clears Ground and sets Flying;
        // None as the old value clears nothing.
        Category = Category & ~oldCategory;
        Category = Category | newCategory;
    }

    /// <summary>
    /// Local only, and also fills HP to the new maximum.
    /// </summary>
    public void SetMaxHpCinematic(float hp)
    {
        MaxHP = hp;
        HP = hp;
    }

    /// <summary>
    /// Leaves HP as is, so HpPercent and IsDamaged reflect the new maximum.
    /// </summary>
    public void SetMaxHP(float hp)
    {
        MaxHP = hp;

        if (isNetworkOwner)
            networkView.RPC("SetMaxHpRPC", RPCMode.Others, hp);
    }

    [RPC]
    public void SetMaxHpRPC(float hp)
    {
        MaxHP = hp;
    }

    public bool IsPredictedAlive()
    {
        return IsAlive() && GetPredictedHP() > 0;
    }

    public float GetPredictedHP()
    {
        return (float)HP - predictHits;
    }

    public float GetPredictedHPPercent()
    {
        // HP 80, predicted 30 and MaxHP 100 give 0.5.
        return Mathf.Clamp01(((float)HP - predictHits) / MaxHP);
    }

    public bool IsPredictedAsTarget()
    {
        return predictTargetCount >= 1;
    }

    /// <summary>
    /// HP minus damage buffered but not yet applied.
    /// </summary>
    public float HpWithAccumulator
    {
        get
        {
            return (float)HP - negativeAccumulator;
        }
    }

    public void PredictHit(float hp, Attackable sender)
    {
        // Hits without a sender are not tracked.
        if (sender != null)
        {
            lastPredictHitTime = Time.time;
            predictHits += hp;
            if (!predictions.ContainsKey(sender))
                predictions.Add(sender, 0);
            predictions[sender] += hp;
        }
    }

    public void UnpredictHit(float hp, Attackable sender)
    {
        if (sender != null && this != null)
        {
            // The total is floored at 0. A sender's entry is dropped once it falls below 0.0001.
            predictHits = Mathf.Max(0, predictHits - hp);
            if (predictions.ContainsKey(sender))
            {
                predictions[sender] -= hp;
                if (predictions[sender] < 0.0001f)
                    predictions.Remove(sender);
            }
        }
    }

    public void ConsumeEnergy(int e)
    {
        WithdrawEnergyRaw(e);

        if (IsNetworkOwner)
            networkView.RPC("WithdrawEnergyRPC", RPCMode.Others, e);
    }

    /// <summary>
    /// A non-owner takes the energy locally and tells the other peers itself.
    /// </summary>
    public void StealEnergyRemoteMonster(int e)
    {
        if (IsNetworkOwner)
            ConsumeEnergy(e);
        else
        {
            WithdrawEnergyRaw(e);

            if (NetworkLogic.IsNetworkGame())
                networkView.RPC("StealEnergyRPC", RPCMode.Others, e);
        }
    }

    [RPC]
    public void StealEnergyRPC(int e)
    {
        WithdrawEnergyRaw(e);
    }

    [RPC]
    public void WithdrawEnergyRPC(int e)
    {
        WithdrawEnergyRaw(e);
    }

    /// <summary>
    /// Pushes the ramp start forward by the regen delay. A withdraw at t=10 with a delay of 2 holds
    /// the multiplier at 1 until EnergyMult * (t - 12) exceeds 1.
    /// </summary>
    public void WithdrawEnergyRaw(int e)
    {
        Energy = Mathf.Clamp((float)Energy - e, 0, config.MaxEnergy);
        lastEnergyUseTime = Time.time;
        energyExpStart = Time.time + config.EnergyRegenDelay;
    }

    /// <summary>
    /// The counter is not bounded, so calls must stay paired with PredictTarget.
    /// </summary>
    public void UnpredictTarget(Attackable attackable)
    {
        --predictTargetCount;
    }

    public void PredictTarget(Attackable attackable)
    {
        ++predictTargetCount;
    }

    public void SetConfig(UnitLevelConfig unitConfig)
    {
        config = unitConfig;
        AutoHealSpeed = config.HpRegenSpeed;
        MaxHP = config.MaxHP;
    }

    public Transform GetShotEmitter()
    {
        // GetComponentsInChildren includes this object, so its own tag is checked too. The first
        // match wins, with this transform as the fallback.
        var transforms = GetComponentsInChildren(typeof(Transform));
        foreach (Transform transformObj in transforms)
            if (transformObj.tag == "shotEmitter")
                return transformObj;

        return transform;
    }

    public void SetArmor(float newArmor)
    {
        armor = newArmor;
    }

    public float GetArmor()
    {
        return armor == null ? config.Armor : armor.Value;
    }

    public bool IsFlying()
    {
        return HasCategory(UnitCategory.Flying);
    }

    public override string ToString()
    {
        if (this == null)
            return "(destroyed)";
        return name;
    }

    public void RestoreCategory()
    {
        Category = config.Category;
        if (IsNetworkOwner)
            networkView.RPC("RestoreCategoryRPC", RPCMode.Others);
    }

    [RPC]
    public void RestoreCategoryRPC()
    {
        // The handler reuses RestoreCategory, which re-sends only where IsNetworkOwner holds.
        RestoreCategory();
    }

    public override bool HasCategory(UnitCategory unitCategory)
    {
        // Every requested bit must be present: Flying|Invul needs both.
        return (Category & unitCategory) == unitCategory;
    }

    public void TryDropResources(GameResources buyCost)
    {
        // Drops happen only in campaign games, outside cinematics, for computer-controlled units.
        if (Session.GameType != GameType.Campaign || The.ui.CinematicMode)
            return;

        if (player.Control == PlayerControl.Computer && config.DropChance != null)
        {
            var mult = 0;
            foreach (var pair in config.DropChance)
            {
                float playerDropMultipliter = The.Players.Local.sessionPlayer.GetDropMultiplier();
                // Each resource is rolled independently, scaled by the local player's drop
                // multiplier.
                if (UnityEngine.Random.Range(0f, 1f) < pair.Value * playerDropMultipliter)
                {
                    int cost = 0;
                    if (buyCost.ContainsKey(pair.Key))
                        cost = buyCost[pair.Key];

                    // cost 100, percent 0.2 and absolute 3 give 23, truncated to an int.
                    var amount = (int)(cost * config.DropPercent[pair.Key] +
                             config.DropAbsolute[pair.Key]);

                    if (amount > 0)
                    {
                        The.gameLogic.DropResource(pair.Key, amount, graphTraveler.graphPosition, mult);
                        // Counts successful drops and passes the count to each following
                        // DropResource call.
                        ++mult;    
                    }
                    
                }
            }
        }
    }

    public void EnableAutoMedPack()
    {
        AutoMedPackEnabled = true;
    }

    public void SetInvul()
    {
        ChangeUnitCategory(UnitCategory.None, UnitCategory.Invul);
    }

    public void ClearInvul()
    {
        ChangeUnitCategory(UnitCategory.Invul, UnitCategory.None);
    }

    public void SetFlying()
    {
        ChangeUnitCategory(UnitCategory.Ground, UnitCategory.Flying);
    }

    public void SetPlayer(PlayerClass newPlayer)
    {
        // Rebinds spell containers and graph movement to the new owner.
        player = newPlayer;

        // Control magazine of monsters and buildings
        if (monster != null && monster.SpellContainer != null)
            monster.SpellContainer.SetPlayer(player);
        if (building != null && building.SpellContainer != null)
        {
            building.SpellContainer.SetPlayer(player);
            building.SpellContainer.SetCaster(this, GetComponent<MobAnimator>());
        }

        if (graphTraveler != null)
        {
            graphTraveler.player = player;
            graphTraveler.graph = player.MobGraph;
        }
    }

    public bool ShowBullets
    {
        get { return monster != null && monster.ShowBullets(); }
    }

    public bool FitsEnergy(int neededEnergy)
    {
        // The 0.0001 tolerance lets 4.99995 energy pay for 5.
        return (float)Energy + 0.0001f >= neededEnergy;
    }
}
