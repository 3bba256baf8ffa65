/*
 * Runs an automated battle between a fixed human roster and a fixed computer roster. Both players
 * start with 100000 wood and 100000 crystal. Each side gets a spawning coroutine capped at 30
 * units and a casting coroutine for its listed spells. A last coroutine rebuilds missing buildings
 * every ten seconds. Once started, every coroutine loops forever and runs on its own.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BotWarsScenario : NativeScenario
{
    protected override void StartScenario()
    {
        The.Players.Human.Increase(ResourceType.Wood, 100000);
        The.Players.Human.Increase(ResourceType.Crystal, 100000);
        The.Players.Computer.Increase(ResourceType.Wood, 100000);
        The.Players.Computer.Increase(ResourceType.Crystal, 100000);

        {
            // Unit cap for this side; AutoSpawn waits while the player's unit count is at or above
            // it.
            int m = 30;
            Player p = Player.Human;
            var acceptable = new List<MonsterKind>() {
                MonsterKind.RevoGirl,
                MonsterKind.SawMachine,
                MonsterKind.Hammer,
                MonsterKind.SteamoCopter,
                MonsterKind.Cannon,
                MonsterKind.SteamTank,
                MonsterKind.Airship,
            };
            StartCoroutine(AutoSpawn(m, p, acceptable));
        }

        {
            int m = 30;
            Player p = Player.Computer;
            var acceptable = new List<MonsterKind>() {
                MonsterKind.Mastadont,
                MonsterKind.ElfArcher,
                MonsterKind.Scorpion,
                MonsterKind.Eagle,
                MonsterKind.Ent,
                MonsterKind.Druid,
                MonsterKind.Dragon
            };
            StartCoroutine(AutoSpawn(m, p, acceptable));
        }

        {
            // Computer-side spell list. AutoCast unlocks and researches each of these spells, then
            // attempts all of them on every frame.
            Player p = Player.Computer;
            var acceptable = new List<SpellKind>() {
                SpellKind.GlobalLightning,
                SpellKind.ChainLightning,
                SpellKind.BallLightning,
                SpellKind.Tornado,
                SpellKind.Blizzard,
                SpellKind.Earthquake,
                SpellKind.VolcanoEruption,
            };
            StartCoroutine(AutoCast(p, acceptable));
        }

        {
            Player player = Player.Human;
            var acceptable = new List<SpellKind>() {
                SpellKind.CallTheBomb,
            };
            StartCoroutine(AutoCast(player, acceptable));
        }
        StartCoroutine(RespawnBuildings());

    }

    /// <summary>
    /// Every ten seconds, each building spawn with no building is rebuilt at once, using its
    /// initial building type and the player it started with.
    /// </summary>
    private IEnumerator RespawnBuildings()
    {
        while (true)
        {
            foreach (BuildingSpawn buildingSpawn in The.gameLogic.buildingSpawns)
            {
                if (buildingSpawn.building == null)
                {
                    buildingSpawn.ImmediateBuild(buildingSpawn.InitialBuilding, The.Players.GetPlayer(buildingSpawn.InitialPlayer));
                }
            }
            yield return new WaitForSeconds(10);
        }
    }

    private IEnumerator ResGen(Player player)
    {
        while (true)
        {
            The.Players.GetPlayer(player).Increase(ResourceType.Wood, 100);
            The.Players.GetPlayer(player).Increase(ResourceType.Crystal, 100);
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Each spell is unlocked for the scene at level 1 and researched before the loop begins. After
    /// that, Cast is called for every listed spell on every frame, and Cast decides whether
    /// anything is actually cast.
    /// </summary>
    private IEnumerator AutoCast(Player player, List<SpellKind> spells)
    {
        foreach (var spell in spells)
        {
            The.Players.GetPlayer(player).UnlockSpellForScene(spell, 1);
            The.Players.GetPlayer(player).ResearchSpell(spell, false);
        }

        while (true)
        {
            foreach (var spell in spells)
            {
                Cast(spell, player);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Picks a random allowed kind each round; integer Random.Range excludes the upper bound, so
    /// every index is valid. At 10 units or fewer it spawns without delay. Above 10 units it waits
    /// the kind's build time before spawning and its cooldown after, so small armies refill at once
    /// and larger ones grow at build pace.
    /// </summary>
    private IEnumerator AutoSpawn(int count, Player player, List<MonsterKind> allowed)
    {
        int rand = 0;
        while (true)
        {
            MonsterKind next = allowed[Random.Range(0, allowed.Count)];
            MonsterConfig config = MonstersSetup.GetMonsterConfig(next, true);

            if (GetUnitCount(player) > 10)
            {
                yield return new WaitForSeconds(config.BuildTime);
            }
            // Waits one frame at a time until losses bring the unit count below the cap.
            while (GetUnitCount(player) >= count)
            {
                yield return null;
            }
            rand++;
            Spawn(next, player);
            if (GetUnitCount(player) > 10)
            {
                yield return new WaitForSeconds(config.BuildCooldown);
            }
        }
    }
}
