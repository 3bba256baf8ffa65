/*
 * Speed buff shared through the network. TryAddBuff either refreshes an existing buff of the same
 * type or network-instantiates the prefab, starts it and attaches it to the owner. A refresh does
 * not stack. ManualStart records the type and expiry and, for monster owners, adds a speed
 * modifier to the graph traveler for the duration. Removal goes through NetworkDestroy.
 */
using UnityEngine;

public class HasteBuf : Buff
{
    public Transform buffEffectPrefab;
    internal mfloat.Modifier modifier;
    
    public static HasteBuf TryAddBuff(HasteBuf prefab, float speedKoef, float duration, Attackable owner, BuffType type, PlayerClass enemy)
    {
        if (owner.buffs.HasBuff(type))
        {
            // The cast throws if the existing buff of this type is not a HasteBuf. If GetFirstBuff
            // returns null, null is returned without creating a new buff.
            var already = (HasteBuf)owner.buffs.GetFirstBuff(type);
            if(already != null)
	        {
	            // Expiry is reset, not extended: with 3 s left and a duration of 5, 5 s remain
	            // afterwards.
	            already.expireTime = Time.time + duration;
				if (already.modifier != null)
					already.modifier.endTime = Time.time + duration;
	        }
	        return already;
        }

        var t = NetworkLogic.NetworkInstantiate(prefab.transform);
        var haste = t.GetComponent<HasteBuf>();

        if (haste.ManualStart(speedKoef, duration, owner, type, enemy))
        {
            haste.NetworkStart(owner, duration);
            haste.FollowOwner(haste.transform, owner);
            owner.AddBuff(haste);
            return haste;
        }

        // When ManualStart returns false, the networked instance is destroyed and null is
        // returned.
        NetworkLogic.NetworkDestroy(haste.gameObject);
        return null;
    }
    
    public override void DestroyBuff()
    {
        NetworkLogic.NetworkDestroy(gameObject);
    }

    public bool ManualStart(float speedKoef, float duration, Attackable owner, BuffType buffType, PlayerClass enemy)
    {
        ManualStart(owner, enemy);
        type = buffType;
        expireTime = duration + Time.time;

        // Owners that are not monsters get no speed modifier, so modifier stays null.
        if (owner.monster != null)
        {
            modifier = owner.monster.graphTraveler.AddSpeedModifier(speedKoef, duration);
        }
        return true;
    }
    
    internal override void OnExpired()
    {        
    }
    internal override void ManualUpdate()
    {
    }
}
