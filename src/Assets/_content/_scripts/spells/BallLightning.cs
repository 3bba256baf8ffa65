/*
 * Spawns a lightning-ball monster for the player rather than hitting units directly. Effect adds
 * the monster at a level raised by Special1, places it on the graph, and schedules its removal
 * after EffectDuration. It goes just ahead of a living caster, or, with no living caster, shifted
 * from the target by AttackRange2. When the ball's graph traveler stops, OnBallStop kills it.
 * Victim estimates and the popup damage figure come from the ball monster's own BallLightningShot
 * spell config.
 */
using System.Collections.Generic;
using Gamelogic;
using UnityEngine;

public class BallLightning : AttackSpell
{
    public float DelayBeforeDestroy;

    public override bool WantsTarget
    {
        get { return false; }
    }

    public override bool RequiresCaster
    {
        get { return false; }
    }

    public override bool CanBeTargeted(Attackable victim)
    {
        return player.IsEnemy(victim.player) && FitCategory(victim);
    }

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        // The cast to int truncates toward zero, so a Special1 of 2.7 adds 2 levels to
        // config.Level.
        int config_Special1 = (int)config.Special1;

        var monster = The.gameLogic.AddMonster(player, MonsterKind.LightningBall, level: config.Level + config_Special1,
                                  manaImpact: false) as Monster;
        
        monster.graphTraveler.OnStop = OnBallStop;
        monster.graphTraveler.SetGraphPosition(GetSpawnPosition(theTarget));
        monster.RemoveMonsterIn(config.EffectDuration, DelayBeforeDestroy);
    }

    GraphPosition GetSpawnPosition(Attackable theTarget)
    {
        // The caster is checked for null and life first; only without a living caster is theTarget
        // used, and then theTarget must be non-null. The caster gets a fixed 0.1 shift, while the
        // target gets AttackRange2.
        return caster != null && caster.IsAlive()
                   ? caster.graphTraveler.graph.GetShiftedPosition(
                         caster.graphTraveler.graphPosition, caster.player.DefaultDirection, 0.1f)
                   : theTarget.graphTraveler.graph.GetShiftedPosition(theTarget.graphTraveler.graphPosition,
                                                                      theTarget.player.DefaultDirection,
                                                                      config.AttackRange2);
    }

    bool OnBallStop(GraphTraveler obj)
    {
        // The ball is killed as soon as its traveler stops.
        obj.monster.Die(0, true);
        return true;
    }

    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        return DefaultIsBetterTarget(a, b);
    }

    public override List<KeyValuePair<Attackable, float>> GetVictims(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        // Victims are computed by the base helper for the LightningBall monster's
        // BallLightningShot spell, not from this spell's own damage values.
        return CalculateWalkDistanceVictims(casterPosition, MonsterKind.LightningBall, SpellKind.BallLightningShot, 1.5f);
    }

    public override KeyValuePair<string, string> GetPopupParam(SpellParamKind spellParamKind, float value)
    {
        switch (spellParamKind)
        {           
            
            case SpellParamKind.Special1: 
                MonsterConfig lightningBallConfig = MonstersSetup.GetMonsterConfig(MonsterKind.LightningBall, true);
                SpellConfig lbcSpell = null;
                foreach (var item in lightningBallConfig.SpellConfig)
                {
                    if (item.SpellKind == SpellKind.BallLightningShot)
                    {
                        lbcSpell = item;
                        break;
                    }
                }
                // The shown value is the damage gain over level 1: for value 2.4, FloorToInt(3.4)
                // gives level 3, so the result is damage at level 3 minus damage at level 1. The
                // ball config must list a BallLightningShot entry for lbcSpell to be set.
                float val = ( lbcSpell.MakeLevel(Mathf.FloorToInt(value + 1), null).AttackDamage  - lbcSpell.MakeLevel(1, null).AttackDamage);

                return new KeyValuePair<string, string>("AttackDamage", val.NormSigned());
        }
        // Every param kind other than Special1 ends here.
        throw new System.NotImplementedException("Not supported param " + spellParamKind + " in spell " + spellKind);
    }
}
