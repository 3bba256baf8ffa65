/*
 * Static tables of difficulty multipliers, built once in the static constructor. The tables are a
 * DifficultyLevelConfig for each difficulty, per-scene setups keyed by scene name, per-campaign
 * and per-player lfloat curves for adding monster levels, and per-monster nfloat overrides under
 * the same campaign and player keys. DifficultyLevelConfig.Get returns 1 for a setting a config
 * does not list, so leaving a setting out is not the same as listing it as 0. Two helpers turn
 * spent rubies and mission wins into a whole number of added monster levels by floor division.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Сетап для настроек сложности с базовым конфигом и конфигами "по мере роста", 
/// где ключи 1 уровень закрывает 2ой уровень... Т.е. 0 -> k1 -> k2 -> k10
/// </summary>
internal class DifficultyLevelSetup
{
	/// <summary>
	/// Both fields start null unless an object initializer sets them, as the level06 entry does
	/// with both.
	/// </summary>
	public DifficultyLevelSetup() { }

	/// <summary>
	/// Конфиг для всех уровней сложности
	/// </summary>
	public DifficultyLevelConfig BaseConfig;
	/// <summary>
	/// Конфиги по мере роста характеристик
	/// </summary>
	public Dictionary<DifficultyLevel, DifficultyLevelConfig> PerLevel;
}

internal static class DifficultyLevelsSetup
{
	/// <summary>
	/// The divisor for GetAddMonsterLevelByEveryWin: one level is added per full five wins.
	/// </summary>
	private const int AddMonsterLevelByEveryMissionWin = 5;//если игрок выиграл 5 раз то должны добавляться 
	// новые монстры даже без алмазов
	/// <summary>
	/// Множители для уровней сложности
	/// </summary>
	internal static Dictionary<DifficultyLevel, DifficultyLevelConfig> DifficultyLevels;
	/// <summary>
	/// Множители для уровней сложности для определенного уровня, сцены
	/// </summary>
	internal static Dictionary<string, DifficultyLevelSetup> PerLevel;

	/// <summary>
	/// Дефолтные множители для добавления уровней монстрам определенных игроков в определенных кампаниях.
	/// Точнее сколько монстров добавить за каждый алмаз потраченный в рубинами.
	/// </summary>
	public static Dictionary<Campaign, Dictionary<Player, lfloat>> DefaultMonsterLevelByScene;
	/// <summary>
	/// Множители для кампаний, игроков и монстров
	/// </summary>
	public static Dictionary<Campaign, Dictionary<Player, Dictionary<MonsterKind, nfloat>>> OvrrideMonsterLevelByScene;

	#region static ctor
	static DifficultyLevelsSetup()
	{
		#region Difficulty Level
		// Each difficulty lists the same four settings. HeroDefaultSpellDelay drops from 0.5 on
		// Easy to 0.3, 0.1 and 0.01. Hard is the only level with non-zero values (0.5) for the
		// wave delays and initial resources, while Easy, Normal and Insane set those to 0. Any
		// other DifficultySetting reads as 1 through Get.
		DifficultyLevels = new Dictionary<DifficultyLevel, DifficultyLevelConfig>
		{
			{
				DifficultyLevel.Easy,
				new DifficultyLevelConfig {
					{DifficultySetting.FirstWaveDelay, 0f},
					{DifficultySetting.DelayBetweenWaves, 0f},
					{DifficultySetting.InitialResources, 0f},
					{DifficultySetting.HeroDefaultSpellDelay, 0.5f}
				}
			},
			{
				DifficultyLevel.Normal,
				new DifficultyLevelConfig
				{
					{DifficultySetting.FirstWaveDelay, 0f},
					{DifficultySetting.DelayBetweenWaves, 0f},
					{DifficultySetting.InitialResources, 0f},
					{DifficultySetting.HeroDefaultSpellDelay, 0.3f}
				}
			},
			{
				DifficultyLevel.Hard,
				new DifficultyLevelConfig
				{
					{DifficultySetting.FirstWaveDelay, 0.5f},
					{DifficultySetting.DelayBetweenWaves, 0.5f},
					{DifficultySetting.InitialResources, 0.5f},
					{DifficultySetting.HeroDefaultSpellDelay, 0.1f}
				}
			},
			{
				DifficultyLevel.Insane,
				new DifficultyLevelConfig
				{
					{DifficultySetting.FirstWaveDelay, 0f},
					{DifficultySetting.DelayBetweenWaves, 0f},
					{DifficultySetting.InitialResources, 0f},
					{DifficultySetting.HeroDefaultSpellDelay, 0.01f}
				}
			}
		};
		#endregion
		#region per level
		// Keyed by scene name, with level06 as the only entry. Its base config and its Insane
		// config list the same three settings at 0. Neither lists HeroDefaultSpellDelay, so Get
		// gives 1 for it in this scene's configs.
		PerLevel = new Dictionary<string, DifficultyLevelSetup>
		{
			{
				"level06",
				new DifficultyLevelSetup
				{
					BaseConfig = new DifficultyLevelConfig
					{
						{DifficultySetting.FirstWaveDelay, 0f},
						{DifficultySetting.DelayBetweenWaves, 0f},
						{DifficultySetting.InitialResources, 0f}
					},
					PerLevel = new Dictionary<DifficultyLevel, DifficultyLevelConfig>
					{
						{
							DifficultyLevel.Insane,
							new DifficultyLevelConfig
							{
								{DifficultySetting.FirstWaveDelay, 0f},
								{DifficultySetting.DelayBetweenWaves, 0f},
								{DifficultySetting.InitialResources, 0f}
							}
						}
					}
				}
			}
		};
		#endregion

		#region Высчитывание множителей
		// Human, HumanAlly, Neutral and AgainstAll get a plain cast of 0 in every campaign.
		// Computer-side players get an lfloat built from three zeros plus one Curve per
		// difficulty, and the Curve's last two numbers differ by campaign (for example -20 and 1
		// on Easy in the Human campaign, -30 and 10 on Easy in the Evil campaign). The Evil
		// campaign has no ComputerAlly entry, so an indexer lookup of that pair throws
		// KeyNotFoundException.
		DefaultMonsterLevelByScene = new Dictionary<Campaign, Dictionary<Player, lfloat>>
		{
			{
				Campaign.Human,//* множители для первой(человеческой) кампании
				new Dictionary<Player, lfloat>
				{
					{ Player.Human, (lfloat)0f },
					{ Player.HumanAlly, (lfloat)0f },
					{ Player.Neutral, (lfloat)0f },
					{ Player.AgainstAll, (lfloat)0f },
					{ Player.Computer, new lfloat(0f, 0f, 0f) {
						new Curve(DifficultyLevel.Easy, 1, int.MaxValue, -20f, 1f),
						new Curve(DifficultyLevel.Normal, 1, int.MaxValue, -15f, 1f),
						new Curve(DifficultyLevel.Hard, 1, int.MaxValue, -10f, 1f),
						new Curve(DifficultyLevel.Insane, 1, int.MaxValue, -5f, 1f)
					}},
					{ Player.ComputerAlly, new lfloat(0f, 0f, 0f) {
						new Curve(DifficultyLevel.Easy, 1, int.MaxValue, -20f, 1f),
						new Curve(DifficultyLevel.Normal, 1, int.MaxValue, -15f, 1f),
						new Curve(DifficultyLevel.Hard, 1, int.MaxValue, -10f, 1f),
						new Curve(DifficultyLevel.Insane, 1, int.MaxValue, -5f, 1f),
						new Curve(24, 24, 5, 0),
						new Curve(25, int.MaxValue, 5f, 1f) // уровни фиксированные
					}},
				}
			},
			{
				Campaign.HumanComputer,//* множители для второй(человечья комп) кампании
				new Dictionary<Player, lfloat>
				{
					{ Player.Human, (lfloat)0f },
					{ Player.HumanAlly, (lfloat)0f },
					{ Player.Neutral, (lfloat)0f },
					{ Player.AgainstAll, (lfloat)0f },
					{ Player.Computer, new lfloat(0f, 0f, 0f) {
						new Curve(DifficultyLevel.Easy, 1, int.MaxValue, -15f, 1f),
						new Curve(DifficultyLevel.Normal, 1, int.MaxValue, -10f, 1f),
						new Curve(DifficultyLevel.Hard, 1, int.MaxValue, -5f, 1f),
						new Curve(DifficultyLevel.Insane, 1, int.MaxValue, 0f, 1f),
						new Curve(24, 24, 5, 0),
						new Curve(25, int.MaxValue, 5f, 1f) // уровни фиксированные
					}},
					{ Player.ComputerAlly, new lfloat(0f, 0f, 0f) {
						new Curve(DifficultyLevel.Easy, 1, int.MaxValue, -20f, 1f),
						new Curve(DifficultyLevel.Normal, 1, int.MaxValue, -15f, 1f),
						new Curve(DifficultyLevel.Hard, 1, int.MaxValue, -10f, 1f),
						new Curve(DifficultyLevel.Insane, 1, int.MaxValue, -5f, 1f)
					}},
				}
			},
			{
				Campaign.Nature,//* множители для третей(природная) кампании
				new Dictionary<Player, lfloat>
				{
					{ Player.Human, (lfloat)0f },
					{ Player.HumanAlly, (lfloat)0f },
					{ Player.Neutral, (lfloat)0f },
					{ Player.AgainstAll, (lfloat)0f },
					{ Player.Computer, new lfloat(0f, 0f, 0f) {
						new Curve(DifficultyLevel.Easy, 1, int.MaxValue, -20f, 1f),
						new Curve(DifficultyLevel.Normal, 1, int.MaxValue, -15f, 1f),
						new Curve(DifficultyLevel.Hard, 1, int.MaxValue, -10f, 1f),
						new Curve(DifficultyLevel.Insane, 1, int.MaxValue, -5f, 1f)
					}},
					{ Player.ComputerAlly, new lfloat(0f, 0f, 0f) {
						new Curve(DifficultyLevel.Easy, 1, int.MaxValue, -20f, 1f),
						new Curve(DifficultyLevel.Normal, 1, int.MaxValue, -15f, 1f),
						new Curve(DifficultyLevel.Hard, 1, int.MaxValue, -10f, 1f),
						new Curve(DifficultyLevel.Insane, 1, int.MaxValue, -5f, 1f)
					}},
				}
			},
			{
				Campaign.Evil,//* множители для четвертой(четвертований враг) кампании
				new Dictionary<Player, lfloat>
				{
					{ Player.Human, (lfloat)0f },
					{ Player.HumanAlly, (lfloat)0f },
					{ Player.Neutral, (lfloat)0f },
					{ Player.AgainstAll, (lfloat)0f },
					{ Player.Computer, new lfloat(0f, 0f, 0f) {
						new Curve(DifficultyLevel.Easy, 1, int.MaxValue, -30f, 10f),
						new Curve(DifficultyLevel.Normal, 1, int.MaxValue, -25f, 10f),
						new Curve(DifficultyLevel.Hard, 1, int.MaxValue, -15f, 10f),
						new Curve(DifficultyLevel.Insane, 1, int.MaxValue, -5f, 10f)
					}},
				}
			}
		};
		#endregion

		#region ovrride множители
		// Every campaign lists all six players, so a lookup by campaign and player always finds a
		// map. Each map is empty except the Human player in the HumanComputer campaign, which gets
		// per-difficulty curves for SawAntiControl alone.
		OvrrideMonsterLevelByScene = new Dictionary<Campaign, Dictionary<Player, Dictionary<MonsterKind, nfloat>>>
		{
			{
				Campaign.Human,//* множители для первой(человеческой) кампании
				new Dictionary<Player, Dictionary<MonsterKind, nfloat>>
				{
					{ Player.Human, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.HumanAlly, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.Computer, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.ComputerAlly, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.Neutral, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.AgainstAll, new Dictionary<MonsterKind, nfloat> {} },
				}
			},
			{
				Campaign.HumanComputer,//* множители для второй(человечья комп) кампании
				new Dictionary<Player, Dictionary<MonsterKind, nfloat>>
				{
					{ Player.Human, new Dictionary<MonsterKind, nfloat>
						{
							{ 
								MonsterKind.SawAntiControl, new nfloat {
									new Curve(DifficultyLevel.Easy, 1, int.MaxValue, -20f, 1f),
									new Curve(DifficultyLevel.Normal, 1, int.MaxValue, -15f, 1f),
									new Curve(DifficultyLevel.Hard, 1, int.MaxValue, -10f, 1f),
									new Curve(DifficultyLevel.Insane, 1, int.MaxValue, -5f, 1f)
								}
							},
						}
					},
					{ Player.HumanAlly, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.Computer, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.ComputerAlly, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.Neutral, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.AgainstAll, new Dictionary<MonsterKind, nfloat> {} },
				}
			},
			{
				Campaign.Nature,//* множители для третей(природная) кампании
				new Dictionary<Player, Dictionary<MonsterKind, nfloat>>
				{
					{ Player.Human, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.HumanAlly, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.Computer, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.ComputerAlly, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.Neutral, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.AgainstAll, new Dictionary<MonsterKind, nfloat> {} },
				}
			},
			{
				Campaign.Evil,//* множители для четвертой(четвертований враг) кампании
				new Dictionary<Player, Dictionary<MonsterKind, nfloat>>
				{
					{ Player.Human, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.HumanAlly, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.Computer, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.ComputerAlly, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.Neutral, new Dictionary<MonsterKind, nfloat> {} },
					{ Player.AgainstAll, new Dictionary<MonsterKind, nfloat> {} },
				}
			}
		};
		#endregion
	}

	/// <summary>
	/// Возвращает сколько монстров(уровней) добавить в зависимости от потраченных рубинов
	/// </summary>
	/// <param name="currentConsumedRubies"></param>
	/// <returns></returns>
	public static int GetAddMonsterLevelBySpentRubies(int currentConsumedRubies)
	{
		// Reads the divisor from the current partner config on every call, so switching partners
		// changes the result. Example: with a divisor of 100 and 250 rubies spent, 250 / 100 =
		// 2.5, which floors to 2.
		return Mathf.FloorToInt((float)currentConsumedRubies / PartnerSetup.CurrentPartnerConfig.AddMonsterLevelBySpentRubies);
	}

	/// <summary>
	/// Возвращает сколько монстров(уровней) добавить в зависимости от выигранных миссий
	/// </summary>
	/// <param name="currentLevelWinCount"></param>
	/// <returns></returns>
	public static int GetAddMonsterLevelByEveryWin(int currentLevelWinCount)
	{
		// The float cast stops integer division before FloorToInt. Example: 12 wins gives 12 / 5.0
		// = 2.4, which floors to 2, and 4 wins floors to 0.
		return Mathf.FloorToInt(currentLevelWinCount / (float)AddMonsterLevelByEveryMissionWin);
	}
	#endregion
}
