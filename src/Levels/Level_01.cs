/*
 * Runs the first level as coroutines started from StartScenario. It spawns the hero and idle
 * computer units, changes the hero's healing cooldown, and runs lose, win, tutorial and hero-HP
 * watchers side by side. The tutorial yields on each nested step, so steps run strictly in order,
 * while ui.AllowHeroMove decides when the player may steer the hero. The revogirl camera phase
 * turns hero movement off and ends only when its own loop turns it back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

internal class Level01Scenario : Tutorial
{
	public Node HeroSpawn;

	public BuildingSpawn LumbermillPoint;
	public BuildingSpawn SecondLumbermillPoint;

	public Node ShootTraningPoint;
	public Node ShootTraningSpawnPoint;
	public Node ShootTraningSpawnPoint2;
	public Node girlsStopPoint;

	public Node AntMove;
	public List<Node> IdleAnts;
	public List<Node> IdleArchers;

	protected override void StartScenario()
	{
		SpawnHero(Player.Human, HeroSpawn);
		// Must run after SpawnHero, because SetHealingCooldown reads the spell from
		// NativeScenario.hero.
		SetHealingCooldown(0.3f);

		foreach (var point in IdleAnts)
			Spawn(MonsterKind.GiantAntSmall, Player.Computer, point, true);

		foreach (var point in IdleArchers)
			Spawn(MonsterKind.ElfArcher, Player.Computer, point, true);

		StartCoroutine(LoseCondition());
		StartCoroutine(WinCondition());
		StartCoroutine(Tutorial());
		StartCoroutine(base.HeroHP());
	}

	/// <summary>
	/// Clones the spell's original config instead of editing the live one, then rebuilds it at
	/// level 1 from the clone with only CooldownDelay changed.
	/// </summary>
	private void SetHealingCooldown(float newCooldown)
	{
		var healSpell = NativeScenario.hero.SpellContainer.Get(SpellKind.Healing);
		var config = healSpell.config.OriginalConfig.Clone();

		config.CooldownDelay = newCooldown;
		healSpell.config = config.MakeLevel(1, null);
	}

	private IEnumerator FollowCameraByRevogirlsToLumbermill()
	{
		The.ui.AllowHeroMove = false;
		Monster firstGirl = null;

		bool lumbermillDone = false;
		Timer helpTimeout = null;

		while (!The.ui.AllowHeroMove)
		{
			// Picks a new girl to track whenever none is tracked or the tracked one has died. It
			// chooses the local player's non-hero unit with the largest x, the one furthest right.
			// Units at x=3 and x=7 give x=7. With no such unit, the camera falls back to the hero.
			if (firstGirl == null || !firstGirl.IsAlive())
			{
				Monster closestFriendlyToBase = null;

				foreach (var unit in The.Cells.GetAllUnitsForPlayer(The.Players.Local))
				{
					if (unit.monster == null || unit.monster.IsHero)
						continue;

					if (closestFriendlyToBase == null || unit.Position.x > closestFriendlyToBase.attackable.Position.x)
						closestFriendlyToBase = unit.monster;
				}

				if (closestFriendlyToBase != null)
				{
					The.ui.CameraFollowHero(closestFriendlyToBase);
					firstGirl = closestFriendlyToBase;
				}
				else
				{
					The.ui.CameraFollowHero(NativeScenario.hero);
				}
			}

			if (firstGirl != null)
			{
				// Hands control back when the girl drops below 90% HP, or when the 10-unit timer
				// started after construction runs out. Setting AllowHeroMove ends the outer loop
				// after this pass.
				if (firstGirl.attackable.HpPercent < 0.9f || (helpTimeout != null && helpTimeout.IsEnded()))
				{
					yield return ShowDialog(new DialogConfig(firstGirl, "hum_mis_01_ig_14_revo"));

					The.ui.AllowHeroMove = true;
					yield return new WaitForSeconds(1f);
					The.ui.CameraFollowHero(NativeScenario.hero);
				}

				// lumbermillDone makes the second construction step fire only once, the first time
				// the girl comes within 4 units of SecondLumbermillPoint.
				if (!lumbermillDone && Vector3.Distance(firstGirl.attackable.Position, SecondLumbermillPoint.transform.position) < 4)
				{
					firstGirl.ai.Disable();
					firstGirl.StopMove();
					The.ui.CameraFollow(SecondLumbermillPoint.transform);

					// Attached to the stopped girl. It is offset to her left and blocks rightward
					// movement of ground units, friendlies included, so others halt behind her
					// until it is destroyed after construction.
					var blocker = firstGirl.gameObject.AddComponent<Blocker>();

					blocker.offsetDirection = GraphDirection.Left;
					blocker.includeCategory = UnitCategory.Ground;
					blocker.blockDirection = GraphDirection.Right;
					blocker.blockFriendlies = true;
					blocker.offsetDistance = 1;

					The.Players.Local.Increase(ResourceType.Wood, 200);
					yield return StartCoroutine(Tutorial1_LumbermillConstruction(firstGirl, SecondLumbermillPoint, "hum_mis_01_ig_13_nica"));
					// Starts only after construction, so the timeout branch above cannot fire
					// before this step.
					helpTimeout = new Timer(10);

					lumbermillDone = true;
					Destroy(blocker);
					firstGirl.ai.Enable();

					// The girl may have died while construction was running.
					if (firstGirl.IsAlive())
					{
						The.ui.CameraFollow(firstGirl.transform);
						yield return StartCoroutine(ShowGoal(firstGirl));
						The.ui.CameraFollow(firstGirl.transform);
					}
				}
			}
			yield return null;
		}
	}

	private IEnumerator Tutorial()
	{
		The.ui.AllowHeroMove = false;

		yield return StartCoroutine(InitialCinematic());
		The.ui.AllowHeroMove = false;

		yield return StartCoroutine(Tutorial1_LumbermillConstruction(NativeScenario.hero, LumbermillPoint, "hum_mis_01_tut_01"));
		yield return StartCoroutine(Tutorial2_UpgradeTier(NativeScenario.hero, "hum_mis_01_tut_02", "tut_step_07R_goa_02"));

		The.ui.AllowHeroMove = false;

		// The research step runs only when automatic unit research is off.
		if (GlobalSetup.AllowAutoResearchUnits == false)
			yield return StartCoroutine(Tutorial3_ResearchRevoGirls());

		yield return StartCoroutine(BuildFirstRevogirl(NativeScenario.hero));
		// These two coroutines are not awaited and run alongside the awaited camera phase.
		StartCoroutine(BuildSecondRevogirl());
		StartCoroutine(StopGirlsUntilHeroMove());
		yield return StartCoroutine(FollowCameraByRevogirlsToLumbermill());

		yield return StartCoroutine(WaitForDialogClose());

		yield return StartCoroutine(Tutorial5_HeroMove(NativeScenario.hero, HeroSpawn));
		yield return StartCoroutine(WaitForHeroAppearsAt(ShootTraningPoint));

		// Spawns two 20-HP ants per point of hero energy, read again on each pass. Energy 3 gives
		// 6 ants, one pair about every 1.3 seconds. The shooting tutorial runs only after the
		// first pair.
		for (int i = 0; i < NativeScenario.hero.attackable.Energy; i++)
		{
			var Ant1 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, ShootTraningSpawnPoint);
			Ant1.SetTargetNode(AntMove);
			Ant1.attackable.SetMaxHpCinematic(20);
			yield return new WaitForSeconds(0.5f);

			var Ant2 = Spawn(MonsterKind.GiantAntSmall, Player.Computer, ShootTraningSpawnPoint2);
			Ant2.SetTargetNode(AntMove);
			Ant2.attackable.SetMaxHpCinematic(20);
			yield return new WaitForSeconds(0.8f);

			if (i == 0)
				yield return StartCoroutine(Tutorial7_HeroShoot(NativeScenario.hero, NativeScenario.hero));
		}

		yield return StartCoroutine(Tutorial7_Reinforcements());
	}

	/// <summary>
	/// Holds friendly ground units at girlsStopPoint until the hero arrives. The blocker is
	/// registered on an edge of the node and unregistered from it before it is destroyed.
	/// </summary>
	private IEnumerator StopGirlsUntilHeroMove()
	{
		var blocker = girlsStopPoint.gameObject.AddComponent<Blocker>();

		blocker.blockDirection = GraphDirection.Right;
		blocker.blockFriendlies = true;
		blocker.includeCategory = UnitCategory.Ground;

		var edge = girlsStopPoint.GetAnyEdge();
		edge.AddObject(blocker);

		yield return StartCoroutine(WaitForHeroAppearsAt(girlsStopPoint, 4f));

		edge.RemoveObject(blocker);
		Destroy(blocker);
	}

	private IEnumerator InitialCinematic()
	{
		The.gameLogic.gui.bottomPanel.UpdateSpellButtons();
		The.ui.SetCinematicMode(true);

		yield return new WaitForSeconds(0.5f);

		yield return ShowDialog(new DialogConfig(NativeScenario.hero, "hum_mis_01_in_01_vince"));
		SimpleDialog dialog = Dialogs.MakeSimple(new DialogConfig(NativeScenario.hero, "hum_mis_01_in_02_vince", 100));

		// Walks the hero right automatically until it is within 5 units of LumbermillPoint, or
		// until it is gone, while the second dialog stays open.
		while (NativeScenario.hero != null && Vector3.Distance(NativeScenario.hero.transform.position, LumbermillPoint.transform.position) > 5)
		{
			The.Players.Local.MoveHero(GraphDirection.Right);
			yield return null;
		}

		yield return new WaitForSeconds(2);
		dialog.Close();

		The.ui.SetCinematicMode(false);
	}

	private IEnumerator ShowGoal(Monster speaker)
	{
		// Not yielded, so the camera pans while the dialog is still showing.
		ShowDialog(new DialogConfig(speaker, "hum_mis_01_tut_03", 8));
		yield return new WaitForSeconds(2);

		// Reveals the computer's main building with a vision radius of 10. A missing building
		// would make the next line throw.
		var natureMain = The.gameLogic.FindAnyBuilding(Player.Computer, BuildingRole.Main);
		The.ui.CameraFollow(natureMain.transform, 30, 0);
		The.ui.LockCamera();
		The.Players.Human.Vision.UpdateVision(natureMain.transform, 10);

		yield return new WaitForSeconds(2);

		The.ui.SetGoal("tut_step_07R_goa_02");
		yield return new WaitForSeconds(3);
		The.ui.UnlockCamera();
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
		// Win follows PreWin and the goal message after a 5-second delay.
		yield return DefaultWinCondition();

		PreWin();

		The.ui.SetCinematicMode(true);
		The.ui.SetGoal("win_goa_01");

		MoveAllMonstersToRight();

		yield return new WaitForSeconds(5);
		Win();
	}
}
