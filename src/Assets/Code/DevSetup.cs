/*
 * Holds static starting data for development play: the difficulty, a starting progress for the
 * human and the nature race with every listed hero spell and monster at level 1, which race each
 * side plays, starting resources and per-race starting spell levels. The static constructor fills
 * all of it once, before the class is first used. AutoResearch then works on the live players in
 * The.Players, not on these fields, and marks as researched every spell and monster that has an
 * entry in their level maps.
 */
using UnityEngine;
using System.Collections.Generic;

public static class DevSetup
{
	/// <summary>
	/// Readonly, so only the static constructor can assign it; it is keyed by race and, unlike the
	/// InitialProgress fields, also has an entry for the Aliens race.
	/// </summary>
	public static readonly Dictionary<Race, Dictionary<SpellKind, int>> InitialSpells;

	public static DifficultyLevel DifficultyLevel;
	public static InitialProgress HumanRace;
	public static InitialProgress NatureRace;
	public static InitialProgress HumanPlayer;
	public static InitialProgress ComputerPlayer;
	public static GameResources InitialResources;

	static DevSetup()
	{
		DifficultyLevel = DifficultyLevel.Easy;

		//! инициализация стартового прогресса человека
		HumanRace = new InitialProgress {
			Race = Race.Human,
			HeroMonster = MonsterKind.SteamHero,
			SessionProgress = new SessionProgress {
				HeroSpellLevel = new Dictionary<SpellKind, pint> {
					{SpellKind.SteamReload, (pint)1},
					{SpellKind.SteamShot, (pint)1},
					{SpellKind.Grenade, (pint)1},
					{SpellKind.CallTheBomb, (pint)1},
					{SpellKind.SmokeGrenade, (pint)1},
					{SpellKind.JetPack, (pint)1},
					{ SpellKind.Follow, (pint)1 },
					{ SpellKind.FlameThrower, (pint)1 }
				},
				MonsterLevel = new Dictionary<MonsterKind, pint> {
					{MonsterKind.RevoGirl, (pint)1},
					{MonsterKind.SawMachine, (pint)1},
					{MonsterKind.Hammer, (pint)1},
					{MonsterKind.SteamoCopter, (pint)1},
					{MonsterKind.SteamTank, (pint)1},
					{MonsterKind.Cannon, (pint)1 },
					{MonsterKind.Airship, (pint)1 }
				}
			}
		};
		//! инициализация стартового прогресса природы
		NatureRace = new InitialProgress {
			Race = Race.Nature,
			HeroMonster = MonsterKind.Elf,
			SessionProgress = new SessionProgress {
				HeroSpellLevel = new Dictionary<SpellKind, pint> {
					{SpellKind.Lightning, (pint)1},
					{SpellKind.ChainLightning, (pint)1},
					{SpellKind.BallLightning, (pint)1},
					{SpellKind.Tornado, (pint)1},
					{SpellKind.VolcanoEruption, (pint)1},
					{SpellKind.Blizzard, (pint)1},
					{ SpellKind.Earthquake, (pint)1 }
				},
				MonsterLevel = new Dictionary<MonsterKind, pint> {
					{MonsterKind.Scorpion, (pint)1},
					{MonsterKind.Druid, (pint)1},
					{MonsterKind.Mastadont, (pint)1},
					{MonsterKind.Dragon, (pint)1},
					{MonsterKind.Eagle, (pint)1},
					{MonsterKind.ElfArcher, (pint)1},
					{ MonsterKind.Ent, (pint)1 },
				}
			}
		};
		// The human side starts as the human race and the computer side as the nature race;
		// swapping these two right-hand values swaps the sides.
		HumanPlayer = HumanRace;
		ComputerPlayer = NatureRace;

		// GameResources is filled through a collection initializer: 5000 wood and 10000 crystal,
		// with no other resource types listed.
		InitialResources = new GameResources { { ResourceType.Wood, 5000 }, { ResourceType.Crystal, 10000 } };

		InitialSpells = new Dictionary<Race, Dictionary<SpellKind, int>>
		{
			{
				Race.Human,
				new Dictionary<SpellKind, int>
				{
					{ SpellKind.SteamReload, 1 },
					{ SpellKind.SteamShot, 1 }
				}
			},

			{
				Race.Nature,
				new Dictionary<SpellKind, int>
				{
					{ SpellKind.Lightning, 1 }	
				}
			},

			{
				Race.Aliens,
				new Dictionary<SpellKind, int>
				{
					{ SpellKind.AlienShot, 1 }
				}
			}
		};
	}


	/// <summary>
	/// Each player is researched from the keys of its own HeroSpellLevel and MonsterLevel maps, so
	/// the spells and monsters it gets are exactly those that already have a level entry. It reads
	/// The.Players on every call, so both Human and Computer must exist first.
	/// </summary>
	public static void AutoResearch()
	{
		The.Players.Human.ResearchSpells(The.Players.Human.HeroSpellLevel.Keys);
		The.Players.Human.ResearchMonsters(The.Players.Human.MonsterLevel.Keys);
		The.Players.Computer.ResearchSpells(The.Players.Computer.HeroSpellLevel.Keys);
		The.Players.Computer.ResearchMonsters(The.Players.Computer.MonsterLevel.Keys);
	}
}
