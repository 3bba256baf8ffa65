/*
 * Drives a skirmish hero by running one coroutine per owned spell. Each coroutine keeps scoring
 * its spell and writes the result into per-spell dictionaries: importance, cost, target, walk
 * target, safe spot and whether it wants to cast. The central AI coroutine ranks those entries
 * through CheckAllowedSpells, which lets at most one affordable spell cast per pass and reserves
 * wood and crystal. It then moves the hero toward the safe spot or target of the highest-ranked
 * spell that offers one. It also estimates the time to death from the HP trend, which feeds
 * retreat and energy-saving choices; ManualAwake must create the collections before ManualStart
 * registers the coroutines.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

class SkirmishHeroAI : AbstractAI
{
    /// <summary>
    /// Value heroWillDieIn starts at and returns to whenever the hero's HP rose since the last AI
    /// tick.
    /// </summary>
    const float MaxDieTime = 60f;

    /// <summary>
    /// Importance floors per spell kind; IsAllowedImportance requires a strictly higher value, so
    /// Earthquake must score above 33 before CheckAllowedSpells lets it cast.
    /// </summary>
    readonly Dictionary<SpellKind, float> OverrideMinImportance = new Dictionary<SpellKind, float> {
        { SpellKind.Earthquake, 33.0f },
    };
    /// <summary>
    /// Serves both as the default floor and as the fixed importance DefaultAttack reports; the
    /// strict test means that spell never takes the allowedCast slot and casts without consulting
    /// it.
    /// </summary>
    const float DefaultMinImportance = 0.0001f;

    /// <summary>
    /// Cost floors for Attack, which lower the floor by one per second since lastOkTime:
    /// CallTheBomb first needs a damage cost of 2000, but 1500 after 500 seconds.
    /// </summary>
    readonly Dictionary<SpellKind, float> OverrideMinCost = new Dictionary<SpellKind, float> {
        { SpellKind.CallTheBomb, 2000f },
    };
    const float DefaultMinCost = 100f;

    /// <summary>
    /// Subtracted from the shots a target needs in IsCollectingEnergy, so a positive value ends
    /// energy saving with fewer charges; loaded in ManualStart.
    /// </summary>
    private int defaultAttackNeedeShotCalcError;
    private Dictionary<SpellKind, Func<Spell, IEnumerator>> skills;
    /// <summary>
    /// Written only by CheckAllowedSpells, which clears every entry and then sets at most one to
    /// true.
    /// </summary>
    private Dictionary<Spell, bool> allowedCast;
    /// <summary>
    /// Set by a spell's coroutine while it has something worth casting; only these spells enter the
    /// ranking.
    /// </summary>
    private Dictionary<Spell, bool> actualCast;
    /// <summary>
    /// Sort key for CheckAllowedSpells: the value of the expected damage per normalized resource
    /// spent.
    /// </summary>
    private Dictionary<Spell, float> importance;
    private Dictionary<Spell, float> cost;
    private Dictionary<Spell, Attackable> targets;
    /// <summary>
    /// Where the hero should walk while flying; set only by JetPack.
    /// </summary>
    private Dictionary<Spell, Attackable> walkTargets;
    /// <summary>
    /// Written only by CheckSafePlace; null means the hero may stay where it is.
    /// </summary>
    private Dictionary<Spell, GraphPosition?> walkPlace;
    /// <summary>
    /// Kinds whose monitoring has started, so each kind gets its coroutine and entries once.
    /// </summary>
    private HashSet<SpellKind> addedSpells;
    
    /// <summary>
    /// Smoothed estimate, in seconds, of how long the hero survives at its recent HP loss rate.
    /// </summary>
    private float heroWillDieIn;

    /// <summary>
    /// While this runs, IsHeroDying returns dyingCache unchanged, so the dying state flips at most
    /// once per 4 seconds.
    /// </summary>
    private Timer dying;
    private bool dyingCache;

    /// <summary>
    /// Latch for IsHeroDuelOnce; once set it stays set until ManualAwake.
    /// </summary>
    private bool duelEnded;
    /// <summary>
    /// Level-1 attack range of the enemy race's default attack, used in GetSafePlace as the enemy
    /// hero's danger range.
    /// </summary>
    private float enemyHeroRange;
    /// <summary>
    /// Refreshed every AI tick from IsHeroDuelRaw.
    /// </summary>
    private bool heroDuel;

    public override void ManualAwake() {
        base.ManualAwake();

        defaultAttackNeedeShotCalcError = 0;
        skills = new Dictionary<SpellKind, Func<Spell, IEnumerator>>();
        allowedCast = new Dictionary<Spell, bool>();
        actualCast = new Dictionary<Spell, bool>();
        importance = new Dictionary<Spell, float>();
        cost = new Dictionary<Spell, float>();
        targets = new Dictionary<Spell, Attackable>();
        walkTargets = new Dictionary<Spell, Attackable>();
        walkPlace = new Dictionary<Spell, GraphPosition?>();
        addedSpells = new HashSet<SpellKind>();
        heroWillDieIn = MaxDieTime;

        dying = new Timer();
        dyingCache = false;

        duelEnded = false;
        enemyHeroRange = 0f;
        heroDuel = false;
    }

    /// <summary>
    /// Wait objects reused across yields; DelayFrame is a fixed thirtieth of a second, while the
    /// other two scale with QualityDetection.DelayScale.
    /// </summary>
    readonly WaitForSeconds DelayFrame = new WaitForSeconds(1f/30f);
    readonly WaitForSeconds Delay01 = new WaitForSeconds(QualityDetection.DelayScale * 0.1f);
    readonly WaitForSeconds Delay05 = new WaitForSeconds(QualityDetection.DelayScale * 0.5f);

    /// <summary>
    /// SteamShot loop: each frame while alive it marks the spell wanted at the floor importance and
    /// refreshes the target at most every 0.1 seconds or when it is lost. It casts when in range,
    /// turning toward the target first if it lies outside the spell's angle.
    /// </summary>
    IEnumerator DefaultAttack(Spell spell) {
        // Keeps walkPlace current so the AI loop can place the hero for this spell's range.
        StartCoroutine(CheckSafePlace(spell));

        Timer lastSearch = new Timer(0);
        while (true) {
            yield return DelayFrame;
            if (!Monster.IsAlive(monster)) {
                continue;
            }

            importance[spell] = DefaultMinImportance;
            actualCast[spell] = true;
            
            if (lastSearch.IsEnded() || targets[spell] == null) {
                targets[spell] = monster.CurrentTarget = SearchTargetForDefaultAttack(spell);
                lastSearch = new Timer(0.1f);
            }

            if (targets[spell] != null && IsInRange(spell, targets[spell]) && enabled) {
                if (spell.IsInAngle(targets[spell].transform)) {
                    spell.Cast(targets[spell]);
                } else {
                    attackable.monster.StartLookAtTarget(targets[spell]);
                }
            }
        }
    }

    /// <summary>
    /// Used for Lightning and AlienShot. The first inner loop tracks the target and its score
    /// without casting until the target first enters range, or, while it stays in range, until
    /// IsCollectingEnergy stops asking to wait. The second loop fires whenever it holds allowedCast
    /// and falls back to saving when the target is lost, leaves range or the cast no longer fits
    /// the player's resources.
    /// </summary>
    IEnumerator EnergySavingAttack(Spell spell) {
        HeroDefaultSpell heroSpell = spell as HeroDefaultSpell;
        StartCoroutine(CheckSafePlace(spell));

        bool inRange = false;
        Timer lastSearch = new Timer(0);
        // One reused entry holding the current target and one shot's damage, fed to
        // GetDamagedCost.
        List<KeyValuePair<Attackable, float>> victims = new List<KeyValuePair<Attackable, float>> { new KeyValuePair<Attackable, float>(null, 0f) };
        
        
        while (true) {
            while (!Monster.IsAlive(monster)) {
                yield return Delay01;
            }
            
            do {
                if (lastSearch.IsEnded()) {
                    targets[spell] = monster.CurrentTarget = SearchTargetForDefaultAttack(spell);
                    lastSearch = new Timer(0.25f);
                }
                if (targets[spell] != null) {
                    victims[0] = new KeyValuePair<Attackable, float>(targets[spell], spell.GetDamage(targets[spell]));
                    
                    importance[spell] = GetDamagedCost(victims, true) / NormResource(spell.CastCost);
                    actualCast[spell] = true;
                    
                    if (!inRange) {
                        // Entering range for the first time leaves the saving loop at once,
                        // whatever the stored energy.
                        inRange = spell.IsInRangeAndVision(targets[spell], 1f);
                        if (inRange) break;
                    }
                } else {
                    inRange = false;
                    actualCast[spell] = false;
                }
                yield return DelayFrame;
            } while (Monster.IsAlive(monster) && (IsCollectingEnergy(heroSpell, targets[spell]) || !inRange));

            while (Monster.IsAlive(monster)) {
                if (lastSearch.IsEnded()) {
                    targets[spell] = monster.CurrentTarget = SearchTargetForDefaultAttack(spell);
                    lastSearch = new Timer(0.25f);
                }

                if (targets[spell] == null) {
                    yield return DelayFrame;
                    break;
                } else {
                    victims[0] = new KeyValuePair<Attackable, float>(targets[spell], spell.GetDamage(targets[spell]));
                    
                    importance[spell] = GetDamagedCost(victims, true) / NormResource(spell.CastCost);
                }

                // Recomputes permissions at frame rate instead of waiting for the next AI tick.
                CheckAllowedSpells();
                if (!spell.IsInRange(targets[spell], 0, 1f) || !spell.player.Fits(spell.CastCost, spell.caster)) break;
                if (allowedCast[spell]) {
                    if (targets[spell] != null && enabled) {
                        // Refreshed so the saving loop knows whether the target was still
                        // reachable.
                        inRange = spell.IsInRangeAndVision(targets[spell], 1f);
                        if (spell.IsInAngle(targets[spell].transform)) {
                            spell.Cast(targets[spell]);
                        } else {
                            attackable.monster.StartLookAtTarget(targets[spell]);
                        }
                    } else {
                        inRange = false;
                    }
                }
                
                yield return DelayFrame;
            }
        }
    }

    /// <summary>
    /// Recomputes the safe place for this spell's range every scaled half second for the
    /// component's lifetime.
    /// </summary>
    IEnumerator CheckSafePlace(Spell spell) {
        while (true) {
            walkPlace[spell] = GetSafePlace(spell.config.AttackRange);
            yield return Delay05;
        }
    }

    /// <summary>
    /// Finds where the hero should stand, measuring every candidate as straight-line distance from
    /// its own DefaultSpawn. maxEnemyDist ends as the nearest point where enemy danger starts, or
    /// 0.75 behind the foremost friendly unit if that is further. minEnemyDist ends as the nearest
    /// point from which the hero can reach an enemy. With min 8 and max 12, a hero at 14 gets
    /// maxEnemyPos, one at 5 gets minEnemyPos and one at 10 gets null.
    /// </summary>
    GraphPosition? GetSafePlace(float attackRange) {
        // Keeps a half-unit margin inside the attack range, never below zero.
        attackRange = Mathf.Max(0, attackRange - 0.5f);
        
        float maxEnemyDist = Single.PositiveInfinity;
        GraphPosition? maxEnemyPos = null;
        
        float minEnemyDist = Single.PositiveInfinity;
        GraphPosition? minEnemyPos = null;

        foreach (Attackable enemy in The.Cells.GetEnemies(attackable.player)) {
            float enemyDistance = Vector3.Distance(enemy.Position, attackable.player.DefaultSpawn.position);

            if (enemy.monster == null || enemy.HasCategory(UnitCategory.Invul)) continue;

            MonsterConfig config = MonstersSetup.GetMonsterConfig(enemy.monster.MonsterKind);
            float unitAttackRange = 0f; // Range between unit and it's closest target
            if (config.SpellConfig.Count > 0) {
                float maxAttackRange = Single.NegativeInfinity;
                foreach (SpellConfig spellConfig in config.SpellConfig) {
                    float attackRange1 = spellConfig.AttackRange.GetValue(enemy.monster.level);
                    if (attackRange1 > maxAttackRange) {
                        maxAttackRange = attackRange1;
                    }
                }

                unitAttackRange = maxAttackRange - 0.5f;
            }

            // An enemy's danger reaches the larger of its speed plus a third of our range, or its
            // half width plus its longest spell range.
            float dangerRange = Mathf.Max(
                Mathf.Abs(enemy.graphTraveler.GetVelocity().x) + attackRange / 3,
                config.UnitConfig.HalfWidth + unitAttackRange
            );
            if (enemy.monster.IsHero) {
                dangerRange = enemyHeroRange;
            }
            
            float dist = enemyDistance - dangerRange;
            if (dist < maxEnemyDist) {
                // During a hero duel, an enemy hero already within our range does not pull the
                // retreat boundary back.
                if (!enemy.monster.IsHero || !heroDuel || Vector3.Distance(enemy.Position, attackable.Position) > attackRange) {
                    maxEnemyDist = dist;
                    // Shifted from the enemy by its danger range along the enemy player's default
                    // direction.
                    maxEnemyPos = enemy.graphTraveler.graph.GetShiftedPosition(enemy.graphTraveler.graphPosition, enemy.player.DefaultDirection, enemyDistance - dist);
                }
            }

            float myDangerRange;
            // Against a hero that outranges ours in a duel, the hero closes to at most 1.5 units
            // instead of keeping its full range.
            if (enemy.monster.IsHero && heroDuel && enemyHeroRange > attackRange) {
                myDangerRange = Mathf.Min(attackRange, 1.5f);
            } else {
                myDangerRange = attackRange;
            }

            float minDist = enemyDistance - myDangerRange;
            if (minDist < minEnemyDist) {
                minEnemyDist = minDist;
                minEnemyPos = enemy.graphTraveler.graph.GetShiftedPosition(enemy.graphTraveler.graphPosition, enemy.player.DefaultDirection, myDangerRange);
            }
        }
        
        foreach (Attackable enemy in The.Cells.GetEnemies(attackable.player)) {
            float enemyDistance = Vector3.Distance(enemy.Position, attackable.player.DefaultSpawn.position);

            if (enemy.monster == null) {
                // есть здание, со значением дистанции на котором всегда тоже надо смотреть

                float dist = enemyDistance - attackRange;
                if (dist < minEnemyDist) {
                    minEnemyDist = dist;
                    minEnemyPos = enemy.graphTraveler.graph.GetShiftedPosition(enemy.graphTraveler.graphPosition, enemy.player.DefaultDirection, attackRange);
                }
            }
        }

        // Units of the hero's own player can push the retreat boundary forward, so the hero may
        // stand just behind its front line.
        foreach (Attackable enemy in The.Cells.GetAllUnitsForPlayer(attackable.player)) {
            if (enemy.monster != null && enemy != attackable) {
                float enemyDistance = Vector3.Distance(enemy.Position, attackable.player.DefaultSpawn.position);
                enemyDistance -= 0.75f;

                if (enemyDistance > maxEnemyDist) {
                    maxEnemyDist = enemyDistance;
                    maxEnemyPos = enemy.graphTraveler.graphPosition;
                }
            }
        }
        
        float myDistance = GetDistance(attackable.graphTraveler.graphPosition);
        // A gap between the boundaries means the hero can attack without standing in danger.
        if (maxEnemyDist > minEnemyDist) {
            if (myDistance < minEnemyDist) {
                return minEnemyPos;
            } else if (myDistance > maxEnemyDist) {
                return maxEnemyPos;
            } else {
                return null;
            }
        } else {
            // No gap: a dying hero more than 5 units from spawn falls back to the player's Main,
            // and one within 5 holds its place when minEnemyDist is beyond 5 and maxEnemyDist
            // within 5.
            if (IsHeroDying() && myDistance > 5 && attackable.player.Main != null) {
                return attackable.player.Main.graphTraveler.graphPosition;
            } else if (IsHeroDying() && minEnemyDist > 5 && myDistance < 5 && maxEnemyDist < 5) {
                return attackable.graphTraveler.graphPosition;
            }
            // With no enemies at all this is null.
            return minEnemyPos;
        }
    }

    /// <summary>
    /// Same straight-line measure to the spawn that GetSafePlace uses for enemies.
    /// </summary>
    private float GetDistance(GraphPosition position) {
        return Vector3.Distance(position.GetGraphPosition(), attackable.player.DefaultSpawn.position);
    }

    protected void Log(object s) {
    }

    /// <summary>
    /// Picks the targetable enemy closest to the player's spawn. If that is a building, it prefers
    /// the non-building enemy within the front aggro range that is closest to spawn. An
    /// out-of-range choice is returned at once; otherwise SearchTarget is consulted, and a building
    /// result from it gives way to SearchTarget(spell, false) and then to the spawn-nearest choice.
    /// </summary>
    public Attackable SearchTargetForDefaultAttack(Spell spell) {
        Attackable bestVictim = null;
        float minDist = Single.PositiveInfinity;

        foreach (Attackable unit in The.Cells.GetEnemies(monster.attackable.player)) {
            float dist = Vector3.Distance(attackable.player.DefaultSpawn.transform.position, unit.Position);

            if (spell.CanBeTargeted(unit)) {
                if ((bestVictim == null || minDist > dist)) {
                    minDist = dist;
                    bestVictim = unit;
                }
            }
        }

        if (bestVictim != null && bestVictim.building != null) {
            // если ближний юнит - это здание то пробуем выбрать юнита, до которого так же мало идти

            minDist = Single.PositiveInfinity;
            foreach (Attackable unit in The.Cells.GetEnemiesInRange(attackable, monster.config.UnitLevelConfig.AggroRangeFront)) {
                float dist = Vector3.Distance(attackable.player.DefaultSpawn.position, unit.Position);

                if (spell.CanBeTargeted(unit) && unit.building == null && minDist > dist) {
                    minDist = dist;
                    bestVictim = unit;
                }
            }
        }

        if (bestVictim != null && !spell.IsInRange(bestVictim, 0, 1f)) {
            return bestVictim;
        }

        Attackable needSearchAir = SearchTarget(spell, true);    // если ничего не нашлось - цель не нужна
        if (needSearchAir != null && needSearchAir.building != null) {
            needSearchAir = SearchTarget(spell, false);

            if (needSearchAir == null || needSearchAir.building != null) {
                if (bestVictim != null) return bestVictim;
            }
        }

        if (needSearchAir != null) {
            return needSearchAir;
        }
        return bestVictim;
    }

    /// <summary>
    /// Tells whether to keep holding fire. Full energy never waits; a known target that dies within
    /// the stored charges ends the wait, and so does an expected death that leaves no more shots
    /// than the stored charges minus one. Example: a cooldown of 2 s and heroWillDieIn of 6 s allow
    /// 3 shots, so 4 stored charges end the wait.
    /// </summary>
    private bool IsCollectingEnergy(HeroDefaultSpell spell, Attackable target) {
        if (spell.caster.EnergyPercent > 0.9999f) return false;
        
        // Time per shot: the longer cooldown plus the cast time.
        float cooldown = Mathf.Max(spell.config.CooldownDelay, spell.config.GlobalCooldown) + spell.config.CastTime;
        // Shots the current energy pays for, possibly fractional.
        float haveCharges = (float) spell.caster.Energy / spell.CastCost[ResourceType.Energy];

        if (target != null) {
            int shotCount = spell.GetNeededShotCountToKill(target) - defaultAttackNeedeShotCalcError;
            if (shotCount <= haveCharges) {
                return false;
            }
        }

        float nextShotCharge = heroWillDieIn / cooldown;
        if (!Single.IsInfinity(heroWillDieIn) && nextShotCharge <= haveCharges - 1) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Scores an AttackSpell every half second. Targeted spells check each living enemy in attack
    /// range and keep the one whose victims give the highest GetDamagedCost, publishing target,
    /// cost and importance whenever a candidate beats the best. Other spells score the victims
    /// around the hero, which stays wanted throughout.
    /// </summary>
    IEnumerator CalculateEstimation(AttackSpell spell) {
        bool needTarget = spell.WantsTarget || spell.RequiresTouchInput != TouchInputKind.None;        
        Attackable bestVictim = null;
        float maxCost = 0f;

        // needTarget never changes, so only one of the two loops ever runs.
        while (needTarget) {
            // Copied into a list because the pass yields a frame after each candidate.
            List<Attackable> enemiesInRange = new List<Attackable>(The.Cells.GetEnemiesInRange(attackable, spell.config.AttackRange));
            foreach (Attackable victim in enemiesInRange) {
                if (!Attackable.IsAlive(victim)) continue;
                // Reaching the previous winner drops its stale score, so it is rescored from zero;
                // earlier candidates in this pass that lost to the stale score are not revisited.
                if (bestVictim == null || bestVictim == victim) {
                    maxCost = 0f;
                    targets[spell] = bestVictim = null;
                }

                if (spell.CanBeTargeted(victim)) {
                    List<KeyValuePair<Attackable, float>> victims = spell.GetVictims(attackable.Position, victim.Position, victim);
                    float totalDamagedCost = GetDamagedCost(victims, false);
                    
                    if (maxCost < totalDamagedCost) {
                        bestVictim = victim;
                        maxCost = totalDamagedCost;

                        targets[spell] = bestVictim;
                        cost[spell] = maxCost;
                        importance[spell] = maxCost / NormResource(spell.CastCost);
                    }
                    yield return DelayFrame;
                }
            }
            actualCast[spell] = bestVictim != null;
            yield return Delay05;
        }
        
        while (true) {
            // Aiming at the hero's own position gathers the victims around it, with no target
            // unit.
            maxCost = GetDamagedCost(spell.GetVictims(attackable.Position, attackable.Position, null), false);

            cost[spell] = maxCost;
            importance[spell] = maxCost / NormResource(spell.CastCost);
            actualCast[spell] = true;
            
            yield return Delay05;
        }
    }

    /// <summary>
    /// Cast loop shared by the area and targeted spells. Every half second it drops the spell from
    /// the ranking while its cost is under the decaying floor, and otherwise casts once
    /// CheckAllowedSpells grants it and the target is missing or in range.
    /// </summary>
    IEnumerator Attack(Spell spell) {
        AttackSpell attackSpell = spell as AttackSpell;
        GrenadeSpell grenadeSpell = spell as GrenadeSpell;

        if (!OverrideMinCost.TryGetValue(spell.spellKind, out float minCost)) {
            minCost = DefaultMinCost;
        }

        StartCoroutine(CalculateEstimation(attackSpell));

        float lastOkTime = Time.time;

        while (true) {
            yield return Delay05;

            if (!Monster.IsAlive(monster)) {
                // Time dead and near-zero importance both restart the clock, so the floor decays
                // only while the spell stays worth considering.
                lastOkTime = Time.time;
                continue;
            }
            
            if (importance[spell] < DefaultMinImportance) {
                lastOkTime = Time.time;
            }

            float maxCost = cost[spell];
            // With minCost 100 and 30 seconds since lastOkTime, a cost of 70 or more passes.
            if (maxCost < minCost - (Time.time - lastOkTime)) {
                actualCast[spell] = false;
                continue;
            }

            Attackable bestVictim = targets[spell];
            if (allowedCast[spell]) {
                if (bestVictim == null || IsInRange(spell, bestVictim)) {
                    if (grenadeSpell != null) {
                        if (!grenadeSpell.AimAt(bestVictim, false)) {
                            continue;
                        }
                    } else if (spell.RequiresTouchInput == TouchInputKind.GraphPosition && bestVictim != null) {
						spell.ProcessGraphTouchInput(bestVictim.graphTraveler.graphPosition);
                    }

                    if (enabled && spell.Cast(bestVictim)) {
                        OnCast(spell);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts crystal twice: 50 wood, 20 crystal and 10 energy give 100.
    /// </summary>
    private float NormResource(GameResources cost) {
        return cost[ResourceType.Wood] + cost[ResourceType.Crystal] * 2 + cost[ResourceType.Energy];
    }

    private void OnCast(Spell spell) {
    }

    /// <summary>
    /// Sums a hit's value over all victims: enemies count positive, friends negative, others zero.
    /// A monster gives its buy cost times the damage share of max HP, plus 0.25 on a predicted
    /// kill; a hero adds GetHeroCost times that share, plus 2 on a kill. A building gives half its
    /// construction and upgrade cost times the share, plus 1 on a kill. An enemy monster costing
    /// 100 with 200 max HP, predicted at 40 HP and hit for 50, scores 100 × (0.25 + 0.25) = 50.
    /// </summary>
    private float GetDamagedCost(List<KeyValuePair<Attackable, float>> victims, bool allowHeroAsVistim) {
        float totalCheeks = 0f;
        
        foreach (KeyValuePair<Attackable, float> victim in victims) {
            float coef = attackable.player.IsFriend(victim.Key.player) ? -1 : attackable.player.IsEnemy(victim.Key.player) ? 1 : 0;

            float totalDamage = Mathf.Clamp(victim.Value, 0, victim.Key.MaxHP);
            if (victim.Key.monster != null) {
                float cost = PlayerClass.NormResource(victim.Key.monster.config.BuyCost);
                float coefHp = 0;
                if (victim.Key.GetPredictedHP() - totalDamage < 0f) {
                    coefHp = 0.25f;
                }

                totalCheeks += coef * cost * (totalDamage / victim.Key.MaxHP + coefHp);
                
                if (victim.Key.monster.IsHero) {
                    if (!allowHeroAsVistim && Session.GameType == GameType.Campaign && attackable.player.IsEnemy(victim.Key.player)) {
                        // In campaign games, when heroes are not wanted as victims, an enemy
                        // hero's hero term counts one thirtieth.
                        coef /= 30;
                    }
                    
                    if (victim.Key.GetPredictedHP() - totalDamage < 0f) {
                        coefHp = 2f;
                    }

                    totalCheeks += coef * GetHeroCost(victim.Key.monster) * (totalDamage / victim.Key.MaxHP + coefHp);
                }
            }
            if (victim.Key.building != null) {
                // Each level above one adds one level-1 upgrade cost.
                float cost = PlayerClass.NormResource(victim.Key.building.config.ConstructionCost) +
                             (victim.Key.building.level - 1) *
                             PlayerClass.NormResource(victim.Key.building.config.UpgradeIngameCost.MakeLevel(1));
                cost /= 2;
                
                float coefHp = 0;
                if (victim.Key.GetPredictedHP() - totalDamage < 0f) {
                    coefHp = 1f;
                }

                totalCheeks += coef * cost * (totalDamage / victim.Key.MaxHP + coefHp);
            }
        }
        
        return totalCheeks;
    }

    /// <summary>
    /// With the sign from GetDamagedCost, hurting a friendly hero weighs twice what hurting an
    /// enemy hero earns.
    /// </summary>
    int GetHeroCost(Monster monster) {
        if (attackable.player.IsEnemy(monster.attackable.player)) {
            return 500;
        } else {
            return 1000;
        }
    }

    /// <summary>
    /// Runs JetPack in two phases. On the ground it scores enemies within a third of the possible
    /// flight distance, each credited with the flat spell damage, and casts without a target when
    /// granted, unless the hero is dying, disabled or under 75% HP. While flying, it points
    /// walkTargets at the nearest targetable enemy that is not burning within the distance still
    /// left, and clears it on landing.
    /// </summary>
    IEnumerator JetPack(Spell spell) {
        // Possible flight distance: duration times current speed.
        float distance = spell.config.Duration * spell.caster.graphTraveler.GetSpeed();
        
        while (true) {
            yield return DelayFrame;
            // After a cast from the ground loop, the true value set there lasts through the
            // flight, so the AI loop still follows walkTargets.
            actualCast[spell] = false;

            while (spell.caster != null && !spell.caster.IsFlying()) {
                yield return Delay05;
                if (spell.caster == null) break;

                List<KeyValuePair<Attackable, float>> victims = new List<KeyValuePair<Attackable, float>>();

                foreach (Attackable unit in The.Cells.GetEnemiesInRange(spell.caster, distance / 3)) {
                    if (spell.CanBeTargeted(unit)) {
                        victims.Add(new KeyValuePair<Attackable, float>(unit, spell.config.AttackDamage));
                    }
                }

                float damagedCost = GetDamagedCost(victims, true);
                importance[spell] = damagedCost / NormResource(spell.CastCost);
                actualCast[spell] = true;

                if (IsHeroDying() || !enabled || attackable.HpPercent < 0.75f) {
                    actualCast[spell] = false;
                } else if (allowedCast[spell]) {
                    if (spell.Cast()) {
                        OnCast(spell);
                    }
                }
            }

            Timer t = new Timer(spell.config.Duration);
            while (spell.caster != null && spell.caster.IsFlying()) {
                yield return Delay05;
                if (spell.caster == null) break;

                distance = t.Left() * spell.caster.graphTraveler.GetSpeed();

                float minDist = Single.PositiveInfinity;
                Attackable bestVictim = null;
                
                foreach (Attackable unit in The.Cells.GetEnemiesInRange(spell.caster, distance)) {
                    if (spell.CanBeTargeted(unit) && !unit.buffs.HasBuff(BuffType.Burning)) {
                        float dist = Vector3.Distance(spell.caster.Position, unit.Position);
                        if (dist < minDist) {
                            minDist = dist;
                            bestVictim = unit;
                        }
                    }
                }

                walkTargets[spell] = bestVictim;
            }
            walkTargets[spell] = null;
        }
    }

    private bool IsInRange(Spell spell, Attackable target) {
        return spell.IsInRangeAndVision(target, 1f);
    }

    /// <summary>
    /// Maps each supported spell kind to its coroutine, reads the enemy hero's range, then starts
    /// the AI; Dictionary.Add throws on a repeated key, so it runs once per ManualAwake.
    /// </summary>
    public override void ManualStart(bool isIdle) {
        base.ManualStart(isIdle);

        skills.Add(SpellKind.SteamShot, DefaultAttack);
        skills.Add(SpellKind.JetPack, JetPack);
        
        skills.Add(SpellKind.Grenade, Attack);
        skills.Add(SpellKind.CallTheBomb, Attack);

        skills.Add(SpellKind.Lightning, EnergySavingAttack);
        skills.Add(SpellKind.ChainLightning, Attack);
        skills.Add(SpellKind.BallLightning, Attack);

        skills.Add(SpellKind.Tornado, Attack);
        skills.Add(SpellKind.Blizzard, Attack);
        skills.Add(SpellKind.VolcanoEruption, Attack);
        skills.Add(SpellKind.Earthquake, Attack);

        skills.Add(SpellKind.AlienShot, EnergySavingAttack);

        if (attackable.player.Enemy != null) {
            foreach (SpellKind spell in TiersSetup.GetSpells(attackable.player.Enemy.Race, 1)) {
                SpellConfig config = SpellsSetup.GetSpellConfig(spell);
                if (config.DefaultAttack) {
                    // When several tier-1 spells are default attacks, the last one read wins.
                    enemyHeroRange = config.AttackRange.GetValue(1);
                }
            }
        }

        defaultAttackNeedeShotCalcError = SkirmishSetup.DefaultAttackNeedeShotCalcError.GetIntValue(1);
        RunAI();
    }

    public override void RunAI() {
        if (!AiRunning) {
            AiRunning = true;
            StartCoroutine("AI");
        }
    }

    /// <summary>
    /// Near the player's Main (under 10 units) the hero is never dying and the cache is left alone;
    /// otherwise a changed answer is cached for 4 seconds. Dying means no first duel is in progress
    /// and death is predicted within 2 seconds or HP is under 25%; once dying, it stays so while HP
    /// is under 50% and energy under 75%.
    /// </summary>
    private bool IsHeroDying() {
        if (attackable.player.Main != null && Vector3.Distance(attackable.Position, attackable.player.Main.transform.position) < 10f) {
            return false;
        }

        if (!dying.IsEnded()) {
            return dyingCache;
        }
        
        bool checkDying = !IsHeroDuelOnce() && (heroWillDieIn < 2f || attackable.HpPercent < 0.25f);
        if (dyingCache && !checkDying && attackable.HpPercent < 0.5f && attackable.EnergyPercent < 0.75f) {
            checkDying = true;
        }
        if (checkDying != dyingCache) {
            dyingCache = checkDying;
            dying = new Timer(4f);
        }
        return dyingCache;
    }

    /// <summary>
    /// True only until the first tick without a duel; after that it stays false.
    /// </summary>
    private bool IsHeroDuelOnce() {
        if (duelEnded) return false;
        
        if (!IsHeroDuelRaw()) {
            duelEnded = true;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Only non-hero enemy monsters within 15 units break a duel, so no nearby enemies still counts
    /// as one.
    /// </summary>
    private bool IsHeroDuelRaw() {
        foreach (Attackable enemy in The.Cells.GetEnemiesInRange(attackable, 15)) {
            if (attackable.player.IsEnemy(enemy.player) && enemy.monster != null && !enemy.monster.IsHero) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Every dictionary gets its entry first, since the coroutines and the AI loop index them
    /// directly and a missing key throws.
    /// </summary>
    private void StartSpellMonitoring(Spell spell, KeyValuePair<SpellKind, Func<Spell, IEnumerator>> skill) {
        addedSpells.Add(skill.Key);
                
        allowedCast.Add(spell, false);
        actualCast.Add(spell, false);
        importance.Add(spell, 0f);
        cost.Add(spell, 0f);
        targets.Add(spell, null);
        walkTargets.Add(spell, null);
        walkPlace.Add(spell, null);
        StartCoroutine(skill.Value(spell));
    }

    IEnumerator AI() {
        yield return null;
        
        foreach (var skill in skills) {
            if (!addedSpells.Contains(skill.Key)) {
                Spell spell = SpellContainer.Get(skill.Key);
                if (spell != null) {
                    StartSpellMonitoring(spell, skill);
                }
            }
        }

        float lastTime = Time.time;
        float lastHp = attackable.HpPercent;

        while (IsAlive()) {
            yield return Delay01;

            heroDuel = IsHeroDuelRaw();

            foreach (var skill in skills) {
                if (!addedSpells.Contains(skill.Key)) {
                    int tier = TiersSetup.GetSpellTier(attackable.player.Race, skill.Key);
                    
                    if (attackable.player.IsTierResearched(tier)) {
                        attackable.player.PreResearchSpell(skill.Key);
                        Spell spell = SpellContainer.Get(skill.Key);
                        if (spell != null) {
                            StartSpellMonitoring(spell, skill);
                        }
                    }
                }
            }

            // Rising HP resets the estimate; otherwise the loss rate over the tick gives a time to
            // death, averaged with the old estimate. HP falling from 0.8 to 0.7 in 0.1 s gives 0.7
            // s, turning an old 10 into 5.35.
            if (lastHp < attackable.HpPercent) {
                heroWillDieIn = MaxDieTime;
            } else {
                float dieSpeed = (lastHp - attackable.HpPercent) / (Time.time - lastTime);
                float dieTime = attackable.HpPercent / dieSpeed;
                // Unchanged HP gives a zero rate and an infinite time, so the estimate grows by
                // 10% instead.
                if (Single.IsInfinity(dieTime)) {
                    dieTime = heroWillDieIn * 1.1f;
                }
                
                heroWillDieIn = Mathf.Lerp(heroWillDieIn, dieTime, 0.5f);
            }

            lastHp = attackable.HpPercent;
            lastTime = Time.time;

            List<Spell> ordered = CheckAllowedSpells();

            // Only the highest-ranked spell with a place, walk target or castable target steers; a
            // target already in range stops the hero.
            foreach (Spell spell in ordered) {
                if (walkPlace[spell] != null) {
                    monster.StartMove((GraphPosition)walkPlace[spell]);
                    break;
                } else if (walkTargets[spell] != null) {
                    GraphPosition targetPosition = walkTargets[spell].graphTraveler.graphPosition;
                    monster.StartMove(targetPosition);
                    break;
                } else if (targets[spell] != null && spell.CanCast(false)) {
                    GraphPosition targetPosition = targets[spell].graphTraveler.graphPosition;
                    
                    if (!spell.IsInRange(targets[spell], 0, 1)) {
                        monster.StartMove(targetPosition);
                    } else {
                        monster.StopMove();
                    }
                    break;
                }
            }
            
            // autocast
            foreach (Spell spell in SpellContainer.allSpells) {
                // Spells marked Automatic, other than the default spell, are cast every tick.
                if (spell != SpellContainer.DefaultSpell && spell.config.Automatic) {
                    spell.Cast(null, true, true);
                }
            }
        }
    }

    /// <summary>
    /// Ranks wanted spells by importance, highest first, and grants permission to the first that
    /// passes CanCastIgnoringMoneyCheck, its importance floor and Fits. Wood and crystal of each
    /// spell walked up to and including that one are reserved. If A outranks B and A's 100 wood is
    /// not affordable but B's 50 is, B is granted and 150 wood is reserved.
    /// </summary>
    List<Spell> CheckAllowedSpells() {
        List<Spell> ordered = new List<Spell>();
        foreach (Spell key in importance.Keys) {
            if (actualCast[key]) {
                ordered.Add(key);
            }
        }
        ordered.Sort((x, y) => (int) Mathf.Sign(importance[y] - importance[x]));

        foreach (KeyValuePair<Spell, float> kv in importance) {
            allowedCast[kv.Key] = false;
        }
        
        int woodExpectingUsage = 0;
        int crystalExpectingUsage = 0;
        foreach (Spell spell in ordered) {
            
            woodExpectingUsage += spell.CastCost[ResourceType.Wood];
            crystalExpectingUsage += spell.CastCost[ResourceType.Crystal];
            
            // Every spell reached in the walk is allowed for the skirmish player, granted or not.
            attackable.player.AllowSkirmishSpell(spell.spellKind);

            if (actualCast[spell] && spell.CanCastIgnoringMoneyCheck() && IsAllowedImportance(spell, importance[spell])) {
                allowedCast[spell] = attackable.player.Fits(spell.CastCost, null);
                
                if (allowedCast[spell]) {
                    break;
                }
            }
        }

        attackable.player.ReserveForSkirmishSpells(new GameResources(woodExpectingUsage, crystalExpectingUsage));
        return ordered;
    }

    private bool IsAllowedImportance(Spell spell, float importance) {
        return OverrideMinImportance.TryGetValue(spell.spellKind, out float min)
            ? importance > min
            : importance > DefaultMinImportance;
    }
}
