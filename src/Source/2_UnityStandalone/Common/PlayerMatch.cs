/*
 * Holds the static multiplayer tables: scene lists per game kind, the scenes used for random
 * picks, and per race the allowed units and spells, the hero unit and the starting spells. The
 * static constructor runs once, on first use of the class, and fills MultiplayerTypeStrings with
 * localized names in the same order as GlobalSetup.MultiplayerTypes, so one index selects the same
 * entry in both arrays. GetRandomRace draws uniformly from GlobalSetup.RandomRaces.
 */
using System.Collections.Generic;
using UnityEngine;

internal static class MultiplayerSetup {

	/// <summary>
	/// Skirmish offers five scenes; Deathmatch and Cooperative have one each.
	/// </summary>
	public static Dictionary<MultiplayerKind, string[]> ScenesSets = new Dictionary<MultiplayerKind, string[]>
	{
		{MultiplayerKind.Skirmish, new[] {"AllYouNeed", "AllYouNeedGreen", "AppleOfDiscord", "Small", "Large"}},
		{MultiplayerKind.Deathmatch, new [] {"AllYouNeed"}},
		{MultiplayerKind.Cooperative, new [] {"Cooperative"}}
	};
	/// <summary>
	/// "Small" is in the Skirmish set but not here, so a random pick only ever lands on one of
	/// these four.
	/// </summary>
	public static string[] RandomScenes = { "AllYouNeed", "AllYouNeedGreen", "AppleOfDiscord", "Large" };

	/// <summary>
	/// The localization key for each entry is the enum value's ToString() name.
	/// </summary>
	public static string[] MultiplayerTypeStrings;

	public static Race DefaultRace = Race.Human;

	/// <summary>
	/// Every count in these tables is 1.
	/// </summary>
	public static Dictionary<Race, Dictionary<MonsterKind, int>> AllowedMobs = new Dictionary<Race, Dictionary<MonsterKind, int>>{

		{
			Race.Human, new Dictionary<MonsterKind, int>
			{
				{MonsterKind.SteamHero, 1},
				{MonsterKind.Hammer, 1},
				{MonsterKind.RevoGirl, 1},
				{MonsterKind.SawMachine, 1},
				{MonsterKind.SteamoCopter, 1},
				{MonsterKind.SteamTank, 1},
				{MonsterKind.Cannon, 1},
				{MonsterKind.Airship, 1},
			}
		},
		{
			Race.Nature, new Dictionary<MonsterKind, int>
			{
				{MonsterKind.Elf, 1},
				{MonsterKind.ElfArcher, 1},
				{MonsterKind.Scorpion, 1},
				{MonsterKind.Mastadont, 1},
				{MonsterKind.Eagle, 1},
				{MonsterKind.Ent, 1},
				{MonsterKind.Druid, 1},
				{MonsterKind.Dragon, 1},
				{MonsterKind.GiantAnt, 1},
			}
		},
		{
			Race.Aliens, new Dictionary<MonsterKind, int>
			{
				{MonsterKind.AlienHero, 1},
				{MonsterKind.AlienWithGun, 1},
				{MonsterKind.WalkingMine, 1},
				{MonsterKind.Interceptor, 1},
				{MonsterKind.DeathBall, 1},
				{MonsterKind.Disenergizer, 1},
				{MonsterKind.MindController, 1},
				{MonsterKind.Ufo, 1},
			}
		},
	};
	/// <summary>
	/// Human lists eight spells; Nature and Aliens list seven each.
	/// </summary>
	public static readonly Dictionary<Race, Dictionary<SpellKind, int>> AllowedSpells = new Dictionary<Race, Dictionary<SpellKind, int>>
	{
		{
			Race.Human, new Dictionary<SpellKind, int>
			{
				{SpellKind.SteamReload, 1},
				{SpellKind.SteamShot, 1},
				{SpellKind.JetPack, 1},
				{SpellKind.Grenade, 1},
				{SpellKind.SmokeGrenade, 1},
				{SpellKind.FlameThrower, 1},
				{SpellKind.Follow, 1},
				{SpellKind.CallTheBomb, 1},
			}
		},
		{
			Race.Nature, new Dictionary<SpellKind, int>
			{
				{SpellKind.Lightning, 1},
				{SpellKind.ChainLightning, 1},
				{SpellKind.BallLightning, 1},
				{SpellKind.Tornado, 1},
				{SpellKind.VolcanoEruption, 1},
				{SpellKind.Blizzard, 1},
				{SpellKind.Earthquake, 1},
			}
		},
		{
			Race.Aliens, new Dictionary<SpellKind, int>
			{
				{SpellKind.AlienShot, 1},
				{SpellKind.StealUnit, 1},
				{SpellKind.ReverseTeleportation, 1},
				{SpellKind.InstantReinforcements, 1},
				{SpellKind.EnergyWall, 1},
				{SpellKind.PoisonousSmoke, 1},
				{SpellKind.OrbitalBombardment, 1},
			}
		}
	};

	/// <summary>
	/// Each race's hero also appears in that race's AllowedMobs table.
	/// </summary>
	public static Dictionary<Race, MonsterKind> HeroMonster = new Dictionary<Race, MonsterKind>
	{
		{Race.Human, MonsterKind.SteamHero},
		{Race.Nature, MonsterKind.Elf},
		{Race.Aliens, MonsterKind.AlienHero}
	};

	public static GameResources InitialResources = new GameResources(200, 0, 0, 0);
	/// <summary>
	/// Each race's starting spells are a subset of its AllowedSpells entry.
	/// </summary>
	public static readonly Dictionary<Race, Dictionary<SpellKind, int>> InitialSpells = new Dictionary<Race, Dictionary<SpellKind, int>>
	{
		{
			Race.Human, new Dictionary<SpellKind, int>
			{
				{SpellKind.SteamReload, 1},
				{SpellKind.SteamShot, 1},
			}
		},
		{
			Race.Nature, new Dictionary<SpellKind, int>
			{
				{SpellKind.Lightning, 1},
			}
		},
		{
			Race.Aliens, new Dictionary<SpellKind, int>
			{
				{SpellKind.AlienShot, 1},
			}
		},
	};

	static MultiplayerSetup()
	{
		// The array length follows GlobalSetup.MultiplayerTypes, so adding a type there adds a
		// localized name here without further changes.
		MultiplayerTypeStrings = new string[GlobalSetup.MultiplayerTypes.Length];
		for (var i = 0; i < GlobalSetup.MultiplayerTypes.Length; i++)
		{
			var type = GlobalSetup.MultiplayerTypes[i];
			MultiplayerTypeStrings[i] = Localization.Localize(type.ToString());
		}
	}

	public static Race GetRandomRace()
	{
		// The integer Random.Range excludes its upper bound, so three races give an index of 0, 1
		// or 2. The array needs at least one entry, because indexing an empty array throws.
		return GlobalSetup.RandomRaces[Random.Range(0, GlobalSetup.RandomRaces.Length)];
	}
}
