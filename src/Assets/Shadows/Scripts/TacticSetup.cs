/*
 * Two static lookup tables map monster kinds to float values: one lists six kinds under anti-air
 * and the other lists two support kinds. Kinds that are absent have no entry, so a reader must use
 * ContainsKey or TryGetValue rather than the indexer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngineInternal;

public static class TacticSetup
{
    public static Dictionary<MonsterKind, float> AntiAirUnits = new Dictionary<MonsterKind, float>()
        {
            { MonsterKind.RevoGirl, 150 },
            { MonsterKind.SteamoCopter, 750 },
            { MonsterKind.Airship, 3000 },
            { MonsterKind.ElfArcher, 150 },
            { MonsterKind.Eagle, 750 },
            { MonsterKind.Dragon, 2500 },
        };

    public static Dictionary<MonsterKind, float> SupportUnits = new Dictionary<MonsterKind, float>()
        {
            { MonsterKind.Cannon, 4500 },
            { MonsterKind.Druid, 3000 },
        };
}
