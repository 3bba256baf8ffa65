/*
 * Sets up a showcase scene with one unit of every monster kind, spawned for the computer player.
 * The units are lined up along the edge between the graph's left and right nodes, frozen in place
 * and spun all together. Tier units of the three playable races are placed first, then the
 * remaining kinds race by race, and the added set keeps each kind to one spawn attempt. Two custom
 * spells given to the local player replay either each unit's default cast animation or a
 * five-second walk on all spawned units at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AllUnitsScenario : NativeScenario
{
    public Texture2D PlayIccon;
    /// <summary>
    /// Running offset along the left-to-right edge, measured in edge lengths. Add advances it both
    /// before and after each unit it places.
    /// </summary>
    private float lastPos = 0;
    private const float RotationSpeed = 60;

    List<Monster> monsters = new List<Monster>();
    /// <summary>
    /// Kinds are recorded here before spawning, so a kind whose spawn returns null is not tried
    /// again.
    /// </summary>
    HashSet<MonsterKind> added = new HashSet<MonsterKind>();

    protected override void StartScenario()
    {
        The.Players.Local.Vision.DisableFog();
        The.Players.Local.AddCustomSpell(CastAnimation, null, PlayIccon);
        The.Players.Local.AddCustomSpell(RunAnimation, null, PlayIccon);
        AddTierUnits(Race.Human);
        AddTierUnits(Race.Nature);
        AddTierUnits(Race.Aliens);
        AddRaceUnits(Race.Human);
        AddRaceUnits(Race.Nature);
        AddRaceUnits(Race.Aliens);
        AddRaceUnits(Race.Neutral);
        AddRaceUnits(Race.Effects);
        StartCoroutine(Rotate());
    }

    private void AddRaceUnits(Race race)
    {
        foreach (MonsterKind mk in System.Enum.GetValues(typeof(MonsterKind)))
        {
            // Skips None and MonsterCount, as well as kinds the tier pass already added.
            if (mk != MonsterKind.None && mk != MonsterKind.MonsterCount && !added.Contains(mk))
            {
                MonsterConfig config = MonstersSetup.GetMonsterConfig(mk, false);
                if (config != null && config.UnitConfig.Race == race)
                    Add(mk);
            }
        }
    }

    private void AddTierUnits(Race race)
    {
        foreach (MonsterKind mk in TiersSetup.GetMonsters(race, 4))
        {
            if (!added.Contains(mk))
            {
                MonsterConfig config = MonstersSetup.GetMonsterConfig(mk, true);
                //buildings may appear here, not the units we are striving for
                if (config.UnitConfig.Race == race)
                    Add(mk);
            }
        }
    }

    private void CastAnimation() 
    {
        foreach (Monster m in monsters) 
        {
            if(m.SpellContainer.DefaultSpell != null)
                StartCoroutine(CastAnimationCoroutine(m, m.SpellContainer.DefaultSpell));
        }
    }

    private IEnumerator CastAnimationCoroutine(Monster monster, Spell spell) 
    {
        monster.animator.Casting(spell.animatorSpellKind, true);
        // The unit holds the casting pose for the spell's cast time, then the shooting pose for
        // its global cooldown; for example 0.5 s of casting, then 1 s of shooting.
        yield return new WaitForSeconds(spell.config.CastTime);
        monster.animator.Casting(spell.animatorSpellKind, false);
        monster.animator.Shooting(spell.animatorSpellKind, true, null);
        yield return new WaitForSeconds(spell.config.GlobalCooldown);
        monster.animator.Shooting(spell.animatorSpellKind, false, null);
    }

    private void RunAnimation() 
    {
        foreach (Monster m in monsters) 
            StartCoroutine(RunAnimationCoroutine(m));
    }

    private IEnumerator RunAnimationCoroutine(Monster monster) 
    {
        monster.animator.Walking = true;
        monster.animator.Idle = false;
        yield return new WaitForSeconds(5);
        monster.animator.Walking = false;
        monster.animator.Idle = true;
    }

    private void Add(MonsterKind monsterKind)
    {
        added.Add(monsterKind);
        Monster m = Spawn(monsterKind, Player.Computer, The.AllGraph.Left, true, 1, true);
        if (m == null)
            return;
        monsters.Add(m);
        m.attackable.Hit(10, DamageEffect.AnyDamage);
        m.attackable.ApplyHit();
        Edge edge = The.AllGraph.Left.GetEdge(The.AllGraph.Right);
        // Half width plus 0.25 is added before placing the unit and again after it, divided by the
        // edge length. With half width 0.5 on an edge of length 20, the unit sits 0.0375 further
        // along, and the next unit starts 0.075 past this one's start.
        lastPos += (0.25f + m.config.UnitLevelConfig.HalfWidth) / edge.Length;
        m.graphTraveler.SetGraphPosition(new GraphPosition(edge, The.AllGraph.Left, lastPos));
        if (m.ai != null)
            m.ai.Disable();
        // The AI, monster, movement and damage components are switched off only after the graph
        // position has been set.
        m.enabled = false;
        m.graphTraveler.enabled = false;
        m.attackable.enabled = false;

        lastPos += (0.25f + m.config.UnitLevelConfig.HalfWidth) / edge.Length;
    }

    private IEnumerator Rotate()
    {
        float angle = 0;
        foreach (Monster m in monsters)
            m.graphTraveler.enabled = false;

        while (true)
        {
            yield return null;
            // All units share one absolute yaw that grows by 60 degrees per second, so after 3 s
            // every unit faces 180 degrees.
            angle += Time.deltaTime * RotationSpeed;
            foreach (Monster m in monsters)
                m.transform.rotation = Quaternion.Euler(0, angle, 0);
        }
    }
}
