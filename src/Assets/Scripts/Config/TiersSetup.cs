/*
 * Holds, for each race, which monster and spell kinds unlock at tiers 1 through 4, and answers
 * cumulative queries over those tables. The static constructor precomputes, per race, an array of
 * five lists where index i holds every kind whose tier is at most i. GetSpells and GetMonsters are
 * then plain array lookups, while the Raw methods rebuild the same lists by scanning the tables.
 * GetMonsterTier and GetSpellTier go the other way, mapping a kind back to its tier. All state is
 * static and is filled once before first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class TiersSetup
{
    /// <summary>
    /// Per race, maps a tier number to the monster kinds that unlock at that tier: tiers 1 to 3
    /// list two kinds each and tier 4 lists one. The cache arrays only reach index 4, so a key
    /// above 4 would appear in GetMonstersRaw but never in GetMonsters.
    /// </summary>
    public static readonly Dictionary<Race, Dictionary<int, List<MonsterKind>>> Monsters = new Dictionary
        <Race, Dictionary<int, List<MonsterKind>>>
        {
            {
                Race.Human, new Dictionary<int, List<MonsterKind>>
                {
                    {1, new List<MonsterKind> {MonsterKind.RevoGirl, MonsterKind.Hammer}},
                    {2, new List<MonsterKind> {MonsterKind.SawMachine, MonsterKind.SteamoCopter}},
                    {3, new List<MonsterKind> {MonsterKind.Cannon, MonsterKind.SteamTank}},
                    {4, new List<MonsterKind> {MonsterKind.Airship}}
                }
            },
            {
                Race.Nature, new Dictionary<int, List<MonsterKind>>
                {
                    {1, new List<MonsterKind> {MonsterKind.ElfArcher, MonsterKind.Scorpion}},
                    {2, new List<MonsterKind> {MonsterKind.Mastadont, MonsterKind.Eagle}},
                    {3, new List<MonsterKind> {MonsterKind.Ent, MonsterKind.Druid}},
                    {4, new List<MonsterKind> {MonsterKind.Dragon}}
                }
            },
            {
                Race.Aliens, new Dictionary<int, List<MonsterKind>>()
                {
                    {1, new List<MonsterKind> {MonsterKind.AlienWithGun, MonsterKind.WalkingMine}},
                    {2, new List<MonsterKind> {MonsterKind.Interceptor, MonsterKind.DeathBall}},
                    {3, new List<MonsterKind> {MonsterKind.Disenergizer, MonsterKind.MindController}},
                    {4, new List<MonsterKind> {MonsterKind.Ufo}}
                }
            }
        };

    /// <summary>
    /// Same layout as Monsters, for spell kinds; the spell cache and GetSpellTier read only this
    /// table, not the additional ones below.
    /// </summary>
    public static readonly Dictionary<Race, Dictionary<int, List<SpellKind>>> Spells = new
        Dictionary<Race, Dictionary<int, List<SpellKind>>>
        {
            {
                Race.Human, new Dictionary<int, List<SpellKind>>
                {
                    {1, new List<SpellKind> {SpellKind.SteamShot, SpellKind.JetPack}},
                    {2, new List<SpellKind> {SpellKind.Grenade, SpellKind.SmokeGrenade}},
                    {3, new List<SpellKind> {SpellKind.FlameThrower, SpellKind.Follow}},
                    {4, new List<SpellKind> {SpellKind.CallTheBomb}}
                }
            },
            {
                Race.Nature, new Dictionary<int, List<SpellKind>>
                {
                    {1, new List<SpellKind> {SpellKind.Lightning, SpellKind.ChainLightning}},
                    {2, new List<SpellKind> {SpellKind.BallLightning, SpellKind.Tornado}},
                    {3, new List<SpellKind> {SpellKind.Blizzard, SpellKind.Earthquake}},
                    {4, new List<SpellKind> {SpellKind.VolcanoEruption}}
                }
            },
            {
                Race.Aliens, new Dictionary<int, List<SpellKind>>
                {
                    {1, new List<SpellKind> {SpellKind.AlienShot, SpellKind.StealUnit}},
                    {2, new List<SpellKind> {SpellKind.ReverseTeleportation, SpellKind.InstantReinforcements}},
                    {3, new List<SpellKind> {SpellKind.EnergyWall, SpellKind.PoisonousSmoke}},
                    {4, new List<SpellKind> {SpellKind.OrbitalBombardment}}
                }
            }
        };

    /// <summary>
    /// Extra tier-keyed spells per race: Human gets SteamReload at tier 4, while Nature and Aliens
    /// have empty tables.
    /// </summary>
    public static readonly Dictionary<Race, Dictionary<int, List<SpellKind>>> AdditionalSpellsLeft = new
        Dictionary<Race, Dictionary<int, List<SpellKind>>>
        {
            {
                Race.Human, new Dictionary<int, List<SpellKind>>
                {
                    {4, new List<SpellKind> {SpellKind.SteamReload}},
                }
            },
            {
                Race.Nature, new Dictionary<int, List<SpellKind>>()
            },
            {
                Race.Aliens, new Dictionary<int, List<SpellKind>>
                {
                }
            },
        };

    /// <summary>
    /// Adds Healing at tier 4 for each of the three races.
    /// </summary>
    public static readonly Dictionary<Race, Dictionary<int, List<SpellKind>>> AdditionalSpellsRight = new
        Dictionary<Race, Dictionary<int, List<SpellKind>>>
        {
            {
                Race.Human, new Dictionary<int, List<SpellKind>>
                {
                    {4, new List<SpellKind> {SpellKind.Healing}},
                }
            },
            {
                Race.Nature, new Dictionary<int, List<SpellKind>>
                {
                    {4, new List<SpellKind> {SpellKind.Healing}},
                }
            },
            {
                Race.Aliens, new Dictionary<int, List<SpellKind>>
                {
                    {4, new List<SpellKind> {SpellKind.Healing}},
                }
            }
        };

    /// <summary>
    /// Filled by the static constructor: per race, index i holds all spells whose tier is at most
    /// i.
    /// </summary>
    static Dictionary<Race, List<SpellKind>[]> SpellTiers;

    static Dictionary<Race, List<MonsterKind>[]> MonsterTiers;

    /// <summary>
    /// C# runs the static field initializers before this body, so Spells and Monsters are already
    /// populated when the caches are built from them.
    /// </summary>
    static TiersSetup()
    {
        SpellTiers = new Dictionary<Race, List<SpellKind>[]>();
        foreach (Race race in Enum.GetValues(typeof(Race)))
        {
            // Enum races missing from the table get no cache entry, so GetSpells on such a race
            // throws KeyNotFoundException.
            if (Spells.ContainsKey(race))
            {
                // Five slots cover maxTier 0 through 4; slot 0 stays empty because no tier key is
                // below 1.
                SpellTiers[race] = new List<SpellKind>[5];
                for (int i = 0; i <= 4; i++)
                {
                    SpellTiers[race][i] = GetSpellsRaw(race, i);
                }
            }
        }

        MonsterTiers = new Dictionary<Race, List<MonsterKind>[]>();
        foreach (Race race in Enum.GetValues(typeof(Race)))
        {
            if (Monsters.ContainsKey(race))
            {
                MonsterTiers[race] = new List<MonsterKind>[5];
                for (int i = 0; i <= 4; i++)
                {
                    MonsterTiers[race][i] = GetMonstersRaw(race, i);
                }
            }
        }
    }

    /// <summary>
    /// Collects every spell whose tier key is at most maxTier, in the dictionary's enumeration
    /// order; for example, Human with maxTier 2 yields SteamShot, JetPack, Grenade and
    /// SmokeGrenade. A new list is built on each call, and an unknown race throws
    /// KeyNotFoundException.
    /// </summary>
    public static List<SpellKind> GetSpellsRaw(Race race, int maxTier = int.MaxValue)
    {
        var result = new List<SpellKind>();

        foreach (KeyValuePair<int, List<SpellKind>> keyValue in Spells[race])
        {
            if (keyValue.Key <= maxTier)
            {
                foreach (var spellKind in keyValue.Value)
                    result.Add(spellKind);
            };
        };

        return result;
    }

    public static IEnumerable<SpellKind> GetSpells(Race race, int maxTier = int.MaxValue)
    {
        // Clamps maxTier to 4, so the default int.MaxValue returns every tier, while a negative
        // maxTier indexes outside the array and throws. The returned list is the cached instance,
        // shared by all callers.
        return SpellTiers[race][Math.Min(maxTier, 4)];
    }

    /// <summary>
    /// Monster counterpart of GetSpellsRaw; for example, Human with maxTier 1 gives RevoGirl and
    /// Hammer.
    /// </summary>
    public static List<MonsterKind> GetMonstersRaw(Race race, int maxTier = int.MaxValue)
    {
        var result = new List<MonsterKind>();

        foreach (KeyValuePair<int, List<MonsterKind>> keyValue in Monsters[race])
        {
            if (keyValue.Key <= maxTier)
            {
                foreach (var monster in keyValue.Value)
                    result.Add(monster);
            };
        };

        return result;
    }

    public static IEnumerable<MonsterKind> GetMonsters(Race race, int maxTier = int.MaxValue)
    {
        // Uses the same clamp and returns the same shared cached list as GetSpells.
        return MonsterTiers[race][Math.Min(maxTier, 4)];
    }

    /// <summary>
    /// Returns the tier key of the first list that contains monsterKind. It returns 0 when the
    /// race's table lacks that kind, and because no real tier is 0, a result of 0 means not found.
    /// </summary>
    public static int GetMonsterTier(Race race, MonsterKind monsterKind)
    {
        foreach (KeyValuePair<int, List<MonsterKind>> keyValue in Monsters[race])
        {
            if (keyValue.Value.Contains(monsterKind))
                return keyValue.Key;
        };

        return 0;
    }

    /// <summary>
    /// Reads only Spells, so Healing or SteamReload from the additional tables returns 0 here.
    /// </summary>
    internal static int GetSpellTier(Race race, SpellKind spellKind)
    {
        foreach (KeyValuePair<int, List<SpellKind>> keyValue in Spells[race])
        {
            if (keyValue.Value.Contains(spellKind))
                return keyValue.Key;
        };

        return 0;
    }
}
