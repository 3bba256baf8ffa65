/*
 * Runs the second level. StartScenario spawns the hero and three computer archers, then starts the
 * main, win, lose and hero-HP coroutines. MainScenario spawns the allied revogirl that follows the
 * hero, plays the intro, then launches a tutorial chain that ends by starting enemy waves. GirlHP
 * watches her health and restarts itself, so its retreat-and-return cycle repeats.
 */
using System.Collections;
using UnityEngine;

internal class Level02scenario : Tutorial
{
	public BuildingSpawn LumbermillPoint;
	public Node HeroSpawn;
	public Node MeetingPoint;
	public Node CharlieSpawnPoint;
	public Node MonsterSpawn;
	public Node MonsterSpawn1;
	public Node MonsterSpawn2;
	public Node MonsterSpawn3;

	public Node AmbushSpawn;
	public Node AmbushSpawn1;
	public Node AmbushSpawn2;
	public Node AmbushSpawn3;
	public Node AmbushSpawn4;

	public Slot NatureMain;

	/// <summary>
	/// Assigned in MainScenario. GirlHP and Tutorial dereference it, so both are started only after
	/// the spawn.
	/// </summary>
	Monster Nica;

	bool upgraded;

	protected override void StartScenario()
	{
		SpawnHero(Player.Human, HeroSpawn);
		Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn, true);
		Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn1, true);
		Spawn(MonsterKind.ElfArcher, Player.Computer, MonsterSpawn2, true);

		StartCoroutine(MainScenario());
		StartCoroutine(WinCondition());
		StartCoroutine(LoseCondition());
		StartCoroutine(base.HeroHP());
	}

	private IEnumerator Tutorial()
	{
		yield return StartCoroutine(InitialCinematic());
		yield return StartCoroutine(Tutorial1_LumbermillConstruction(Nica, LumbermillPoint, "hum_mis_02_ig_02_nica"));
		yield return StartCoroutine(Tutorial8_UpgradeLumbermill(LumbermillPoint, NativeScenario.hero));
		yield return StartCoroutine(Tutorial2_UpgradeTier(NativeScenario.hero, "hum_mis_02_ig_03_vince"));

		// Waves start only after all tutorial steps finish. The reinforcements step is not
		// awaited.
		StartWaves();

		StartCoroutine(Tutorial7_Reinforcements());
	}

	/// <summary>
	/// Does not enter cinematic mode itself, relying on MainScenario having done so, but it does
	/// leave it.
	/// </summary>
	private IEnumerator InitialCinematic()
	{
		The.gameLogic.gui.bottomPanel.UpdateSpellButtons();

		yield return new WaitForSeconds(0.5f);
		SimpleDialog dialog = Dialogs.MakeSimple(new DialogConfig(NativeScenario.hero, "hum_mis_02_ig_01_nica", 100));

		yield return new WaitForSeconds(0.5f);
		while (NativeScenario.hero != null && Vector3.Distance(NativeScenario.hero.transform.position, LumbermillPoint.transform.position) > 5)
		{
			The.Players.Local.MoveHero(GraphDirection.Right);
			yield return null;
		}

		yield return new WaitForSeconds(1);

		The.ui.SetCinematicMode(false);
		dialog.Close();
	}

	private IEnumerator MainScenario()
	{
		The.ui.SetCinematicMode(true);
		// Spawns her with 2500 max HP and auto-healing, trailing the hero at 2.5 units.
		Nica = Spawn(MonsterKind.RevoGirl, Player.HumanAlly);
		Nica.attackable.SetMaxHpCinematic(2500);
		Nica.attackable.AutoHealSpeed = 50;
		Nica.Follow(NativeScenario.hero.graphTraveler, 2.5f);
		StartCoroutine(GirlHP());

		yield return StartCoroutine(WaitForHeroAppearsWith(MonsterKind.RevoGirl));

		yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig[]
		{
			new DialogConfig(Nica, "hum_mis_02_in_01_nica", 6, null, "level02_intro"),
			new DialogConfig(NativeScenario.hero, "hum_mis_02_in_02_vince", 5.5f, null, "level02_intro"),
			new DialogConfig(Nica, "hum_mis_02_in_03_nica", 2.5f, null, "level02_intro"),
			new DialogConfig(NativeScenario.hero, "hum_mis_02_in_04_vince", 3.5f, null, "level02_intro"),
		}));

		StartCoroutine(Tutorial());
	}

	/// <summary>
	/// Dialogs play at 65% and 45% HP. Below 25% she loses AI, becomes invulnerable and walks left
	/// for the dialog plus 4.5 seconds. With 2500 max HP that is under 625. She resumes following
	/// above 50% (1250), and her category is restored above 65%. The short first wait lets the
	/// spawn settle before watching.
	/// </summary>
	private IEnumerator GirlHP()
	{
		yield return new WaitForSeconds(0.05f);
		yield return StartCoroutine(WaitForUnitHpLessPercent(Nica.attackable, 0.65f));
		yield return ShowDialog(new DialogConfig(Nica, "gir_hp_dia_01"));

		yield return StartCoroutine(WaitForUnitHpLessPercent(Nica.attackable, 0.45f));
		yield return ShowDialog(new DialogConfig(Nica, "gir_hp_dia_02"));

		yield return StartCoroutine(WaitForUnitHpLessPercent(Nica.attackable, 0.25f));

		Nica.ai.Disable();
		Nica.attackable.SetInvul();
		Nica.StartMove(GraphDirection.Left);

		yield return ShowDialog(new DialogConfig(Nica, "gir_hp_dia_03", 1.5f));

		yield return new WaitForSeconds(4.5f);

		Nica.StopMove();
		Nica.StartLookAtTarget(NativeScenario.hero.attackable);

		yield return StartCoroutine(WaitForUnitHpMorePercent(Nica.attackable, 0.5f));

		Nica.ai.Enable();
		Nica.Follow(NativeScenario.hero.graphTraveler, 3f);

		yield return ShowDialog(new DialogConfig(Nica, "gir_hp_dia_04"));

		yield return StartCoroutine(WaitForUnitHpMorePercent(Nica.attackable, 0.65f));
		Nica.attackable.RestoreCategory();

		// Starting a fresh copy restarts the cycle from the 65% dialog.
		StartCoroutine(GirlHP());
	}

	private IEnumerator LoseCondition()
	{
		yield return StartCoroutine(DefaultLoseCondition());
		The.ui.SetCinematicMode(true);
		yield return new WaitForSeconds(3);
		Lose();
	}

	private IEnumerator WinCondition()
	{
		yield return DefaultWinCondition();

		PreWin();

		// Monsters are sent right a second before cinematic mode and the closing dialog list.
		MoveAllMonstersToRight();
		yield return new WaitForSeconds(1);

		The.ui.SetCinematicMode(true);

		yield return StartCoroutine(ShowDialogsList(0.5f, new DialogConfig[]
		{
			new DialogConfig(Nica, "hum_mis_02_ou_01_nica", 5, null, "win"),
			new DialogConfig(NativeScenario.hero, "hum_mis_02_ou_02_vince", 5, null, "win"),
			new DialogConfig(Nica, "hum_mis_02_ou_03_nica", 5, null, "win"),
		}));

		yield return new WaitForSeconds(1);

		Win();
	}


	public override void OnStartLevel()
	{
	}
}
