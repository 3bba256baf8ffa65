/*
 * Holds the hero experience tables as static fields, which the static constructor fills once
 * before any of them is first read. The level and skill settings sit beside reward tables keyed by
 * campaign, monster kind and building kind. Each reward is an lfloat, built either from a bare
 * float, which the compiler accepts only through an implicit float-to-lfloat conversion, or from a
 * three-argument lfloat plus Curve entries added by its collection initializer. Nothing here
 * computes experience: readers look values up by key, and a kind missing from a dictionary makes
 * the indexer throw KeyNotFoundException.
 */
using System.Collections.Generic;

public static class ExpSetup
{
	/// <summary>
	/// Set to 100 in the static constructor, but the field stays writable, so any code can change
	/// the cap at run time.
	/// </summary>
	public static int MaxHeroLevel;

	//костыль чтобы сетить начальные скиллы для героев
	public static pint InitialSkillLevel;

	/// <summary>
	/// Only SkillKind.Learner has an entry, so indexing with any other skill throws unless the
	/// caller checks with ContainsKey or TryGetValue first.
	/// </summary>
	public static Dictionary<SkillKind, nfloat> MandatorySkillsForLevelup;
	
	// Exp for each hero level
	public static lfloat ExpForLevel;

	// Exp reward for Campaign, one time
	public static Dictionary<Campaign, lfloat> ExpRewardForMissionOnce;

	// Exp per mission. Everything above these value won't be give.
	public static Dictionary<Campaign, lfloat> ExpDropLimitPerMission;

	// Exp for killed monsters
	public static Dictionary<MonsterKind, lfloat> RewardForKillMonster;

	// Exp for destroyed buildings
	public static Dictionary<BuildingKind, lfloat> RewardForKillBuilding;
	
	/// <summary>
	/// Runs once, before the first access to any static member. A duplicate key in any dictionary
	/// initializer makes Add throw ArgumentException, which fails this constructor and turns every
	/// later access to ExpSetup into a TypeInitializationException.
	/// </summary>
	static ExpSetup()
	{
		MaxHeroLevel = 100;
		InitialSkillLevel = 0;
		
		MandatorySkillsForLevelup = new Dictionary<SkillKind, nfloat>
							  {
{SkillKind.Learner,new nfloat{
{new Curve(1, 5, 1.0f, 0.0f)}}}
                          	  };
		
		// Built from lfloat(0, 0, 350) plus one Curve whose third argument is -350, the negative
		// of the constructor's last value; both live in the same lfloat, so they are read
		// together.
		ExpForLevel = new lfloat(0.0f, 0.0f, 350.0f){
            { new Curve(0, 0, -350.0f, 0.0f) }
        };
		
		// Each playable campaign gets one Curve per DifficultyLevel, each spanning 1 to
		// int.MaxValue. Human and Aliens pass 0 as the fourth argument, while Nature repeats the
		// fifth value there (500/500 up to 800/800). Human steps the fifth value by 100 from Easy
		// to Insane, and Aliens by 125 (500, 625, 750, 875). DemoCampaign is a bare float, 1000 ×
		// 1000 = 1,000,000, converted implicitly.
		ExpRewardForMissionOnce = new Dictionary<Campaign, lfloat> 
                          {
                              { Campaign.HumanCampaign, new lfloat(0.0f, 0.0f, 0.0f) {
                                                      {new Curve(DifficultyLevel.Easy, 1, int.MaxValue, 0.0f, 500.0f)}, 
                                                      {new Curve(DifficultyLevel.Normal, 1, int.MaxValue, 0.0f, 600.0f)}, 
                                                      {new Curve(DifficultyLevel.Hard, 1, int.MaxValue, 0.0f, 700.0f)}, 
                                                      {new Curve(DifficultyLevel.Insane, 1, int.MaxValue, 0.0f, 800.0f)},
                                                      {new Curve(DifficultyLevel.Insane, 1, 1, 1000.0f, 0.0f)}}},
                              { Campaign.NatureCampaign, new lfloat(0.0f, 0.0f, 0.0f) {
                                                      {new Curve(DifficultyLevel.Easy, 1, int.MaxValue, 500.0f, 500.0f)}, 
                                                      {new Curve(DifficultyLevel.Normal, 1, int.MaxValue, 600.0f, 600.0f)}, 
                                                      {new Curve(DifficultyLevel.Hard, 1, int.MaxValue, 700.0f, 700.0f)}, 
                                                      {new Curve(DifficultyLevel.Insane, 1, int.MaxValue, 800.0f, 800.0f)}}},
                              { Campaign.AliensCampaign, new lfloat(0.0f, 0.0f, 0.0f) {
                                                      {new Curve(DifficultyLevel.Easy, 1, int.MaxValue, 0.0f, 500.0f)}, 
                                                      {new Curve(DifficultyLevel.Normal, 1, int.MaxValue, 0.0f, 625.0f)}, 
                                                      {new Curve(DifficultyLevel.Hard, 1, int.MaxValue, 0.0f, 750.0f)}, 
                                                      {new Curve(DifficultyLevel.Insane, 1, int.MaxValue, 0.0f, 875.0f)}}},
                              { Campaign.DemoCampaign, 1000.0f * 1000.0f },
                          };

		// All four campaigns, DemoCampaign included, get the same numbers: each difficulty spans 1
		// to 24, keeps 2000 as the fourth argument and raises the fifth by 250 per level, from
		// 1000 on Easy to 1750 on Insane. Each campaign has its own lfloat instance, so editing
		// one campaign's limits leaves the others unchanged.
		ExpDropLimitPerMission = new Dictionary<Campaign, lfloat> {
                              { Campaign.HumanCampaign, new lfloat(0.0f, 0.0f, 0.0f) {
                                                      {new Curve(DifficultyLevel.Easy, 1, 24, 2000.0f, 1000.0f)}, 
                                                      {new Curve(DifficultyLevel.Normal, 1, 24, 2000.0f, 1250.0f)}, 
                                                      {new Curve(DifficultyLevel.Hard, 1, 24, 2000.0f, 1500.0f)}, 
                                                      {new Curve(DifficultyLevel.Insane, 1, 24, 2000.0f, 1750.0f)}}},
                              { Campaign.NatureCampaign, new lfloat(0.0f, 0.0f, 0.0f) {
                                                      {new Curve(DifficultyLevel.Easy, 1, 24, 2000.0f, 1000.0f)}, 
                                                      {new Curve(DifficultyLevel.Normal, 1, 24, 2000.0f, 1250.0f)}, 
                                                      {new Curve(DifficultyLevel.Hard, 1, 24, 2000.0f, 1500.0f)}, 
                                                      {new Curve(DifficultyLevel.Insane, 1, 24, 2000.0f, 1750.0f)}}},
                              { Campaign.AliensCampaign, new lfloat(0.0f, 0.0f, 0.0f) {
                                                      {new Curve(DifficultyLevel.Easy, 1, 24, 2000.0f, 1000.0f)}, 
                                                      {new Curve(DifficultyLevel.Normal, 1, 24, 2000.0f, 1250.0f)}, 
                                                      {new Curve(DifficultyLevel.Hard, 1, 24, 2000.0f, 1500.0f)}, 
                                                      {new Curve(DifficultyLevel.Insane, 1, 24, 2000.0f, 1750.0f)}}},
                              { Campaign.DemoCampaign, new lfloat(0.0f, 0.0f, 0.0f) {
                                                      {new Curve(DifficultyLevel.Easy, 1, 24, 2000.0f, 1000.0f)}, 
                                                      {new Curve(DifficultyLevel.Normal, 1, 24, 2000.0f, 1250.0f)}, 
                                                      {new Curve(DifficultyLevel.Hard, 1, 24, 2000.0f, 1500.0f)}, 
                                                      {new Curve(DifficultyLevel.Insane, 1, 24, 2000.0f, 1750.0f)}}},
                              };

		// Flat rewards per monster kind, each converted from a float. Each of the three numbered
		// groups has two 50s, two 150s, one 500 and one 1500, and its first entry is 250; the
		// Alien group adds AlienHeroEnemy at 250 and puts Disenergizer at 0 in the slot where the
		// other groups have 300. The boss section ranges from 0 up to 5000, for MastadontBoss and
		// EntBoss. Zero entries stay in the table, so lookups for those kinds return 0 instead of
		// throwing.
		RewardForKillMonster = new Dictionary<MonsterKind, lfloat> {

                                // HumanCampaign
								// 1
								 {MonsterKind.SteamHero, 250.0f}, 
								 {MonsterKind.RevoGirl, 50.0f}, 
								 {MonsterKind.Hammer, 50.0f}, 
								 {MonsterKind.SawMachine, 150.0f}, 
								 {MonsterKind.SteamoCopter, 150.0f},
								 {MonsterKind.Cannon, 300.0f}, 
								 {MonsterKind.SteamTank, 500.0f}, 
								 {MonsterKind.Airship, 1500.0f}, 
								 // 2
								 {MonsterKind.Elf, 250.0f}, 
								 {MonsterKind.ElfArcher, 50.0f}, 
								 {MonsterKind.Scorpion, 50.0f},
								 {MonsterKind.Mastadont, 150.0f}, 
								 {MonsterKind.Eagle, 150.0f}, 
								 {MonsterKind.Druid, 300.0f}, 
								 {MonsterKind.Ent, 500.0f}, 
								 {MonsterKind.Dragon, 1500.0f},
								 // 3
								 {MonsterKind.AlienHero, 250.0f}, 
								 {MonsterKind.AlienHeroEnemy, 250.0f}, 
								 {MonsterKind.WalkingMine, 50.0f}, 
								 {MonsterKind.AlienWithGun, 50.0f},
								 {MonsterKind.Interceptor, 150.0f}, 
								 {MonsterKind.DeathBall, 150.0f}, 
								 {MonsterKind.Disenergizer, 000.0f},  // only Boss can kill this monster
								 {MonsterKind.MindController, 500.0f}, 
								 {MonsterKind.Ufo, 1500.0f}, 

								// Boss
								 {MonsterKind.WallPlant, 100.0f}, 
								 {MonsterKind.MastadontBoss, 5000.0f},
								 {MonsterKind.MastadontSmall, 50.0f},  
								 {MonsterKind.ScorpionBoss, 1000.0f},
								 {MonsterKind.ScorpionSmall, 25.0f},  
								 {MonsterKind.GiantAnt, 50.0f},
								 {MonsterKind.GiantAntSmall, 25.0f},
								 {MonsterKind.ElfArcherBoss, 300.0f},  
								 {MonsterKind.EagleSmall, 100.0f},
								 {MonsterKind.EagleBoss, 500.0f},  
								 {MonsterKind.EntSmall, 200.0f},
								 {MonsterKind.EntBoss, 5000.0f}, 
								 {MonsterKind.CannonSmall, 250.0f},
								 {MonsterKind.CannonBoss, 2000.0f},  
								 {MonsterKind.EnergyWall, 0.0f},  //energy wall died realy quickly, so no exp for this
								 {MonsterKind.SawMachineSmall, 50.0f}, 
								 {MonsterKind.SawMachineBoss, 2000.0f},
								 { MonsterKind.SawMachineCrystal, 0.0f},
								 {MonsterKind.SteamTankSmall, 250.0f},
								 {MonsterKind.SteamTankBoss, 2000.0f},
								 {MonsterKind.RevoGirlSmall, 10.0f},
								 {MonsterKind.SteamoCopterBoss, 1000.0f}, 
								 {MonsterKind.HammerBoss, 200.0f},
								 {MonsterKind.SteamHeroEnemy, 500.0f},
								 {MonsterKind.Atara, 500.0f},
                             };

		// In each race group the main building gives 0 and every other building gives 500. The
		// Violets group lists five non-main buildings against four in the other groups, so
		// destroying all of its buildings gives 2500 against 2000.
		RewardForKillBuilding = new Dictionary<BuildingKind, lfloat> {
            // Ganiads
			{BuildingKind.HumanMain, 0.0f}, 
            {BuildingKind.Lumbermill, 500.0f}, 
            {BuildingKind.CrystalMine, 500.0f}, 
            {BuildingKind.Boiler, 500.0f}, 
            {BuildingKind.Bastion, 500.0f},

            // Prims
            {BuildingKind.NatureMain, 0.0f}, 
            {BuildingKind.BloomingWood, 500.0f}, 
            {BuildingKind.CrystalTemple, 500.0f}, 
            {BuildingKind.PredatorFlower, 500.0f}, 
            {BuildingKind.ElfCamp, 500.0f},

            //Violets
            {BuildingKind.InvadersMain, 0.0f}, 
            {BuildingKind.WoodPowerStation, 500.0f}, 
            {BuildingKind.PrismaticEnergiser, 500.0f}, 
            {BuildingKind.PrismaticTower, 500.0f}, 
            {BuildingKind.WarpGate, 500.0f}, 
            {BuildingKind.Cage, 500.0f},
		};
	}
}
