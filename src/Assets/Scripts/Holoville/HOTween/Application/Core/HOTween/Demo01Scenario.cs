/*
 * Scripts a guided demo level. The hero spawns, then four coroutines run side by side: healing,
 * the main story, the loss check and the win check. The main story has an invulnerable,
 * computer-owned Elf guide, held in Mother, flash in, speak and walk ahead. It then branches on
 * whether the hero follows within a timeout. Both branches end in TutorialStart, which chains
 * inherited tutorial steps, removes the guide, starts enemy waves and spawns a second guide at the
 * enemy base. WinCondition acts on whatever unit Mother holds when the default win check
 * completes.
 */
using System.Collections;
using UnityEngine;

class Demo01Scenario : Tutorial
{
	public Node HeroSpawn;
	public BuildingSpawn LumbermillPoint;
	public Node Step01;
	public Node Step02;
	public Node Step03;
	public Node Step04;
	public AudioClip Lightning;
	/// <summary>
	/// Set in MainScenario and set again in ShowGoal after the first guide is destroyed.
	/// ReachMother, Tutorial7_HeroShoot and WinCondition read it.
	/// </summary>
	Monster Mother;
	protected override void StartScenario()
	{
		// The hero is spawned first because the next line passes NativeScenario.hero to
		// HealingCoroutine.
		SpawnHero(Player.Human, HeroSpawn);
		StartCoroutine(HealingCoroutine(NativeScenario.hero));
		StartCoroutine(MainScenario());
		StartCoroutine(LoseCondition());
		StartCoroutine(WinCondition());
	}
	IEnumerator MainScenario()
	{
		The.ui.SetCinematicMode(true);
		yield return new WaitForSeconds(2);
		// The guide becomes a prop: invulnerable, no health bar, AI off and stopped, so only this
		// script moves it.
		Mother = Spawn(MonsterKind.Elf, Player.Computer, Step01);
		Mother.attackable.SetInvul();
		Mother.healthBar.visible = false;
		Mother.ai.Disable();
		Mother.StopMove();
		Mother.StartLookAtTarget(NativeScenario.hero.attackable);
		// It is hidden before the lightning plays and revealed 0.1 s later by ClearVisibility, so
		// it seems to arrive with the strike.
		Mother.attackable.HideForced();
		Mother.animator.Shooting(SpellKind.GlobalLightning, true, Mother.attackable);
		Mother.animator.Shooting(SpellKind.GlobalLightning, false);
		PlayAudio(Lightning);
		yield return new WaitForSeconds(0.1f);
		Mother.attackable.ClearVisibility();

		yield return new WaitForSeconds(0.5f);
		yield return ShowDialog(new DialogConfig(Mother,
			"Greetings human! I will be your guide for now."
			, 3f
		));
		// This line is not awaited. The 1-second wait below runs while the 2-second line is still
		// shown, so the guide starts walking mid-sentence.
		ShowDialog(new DialogConfig(Mother,
			"Come, follow me!"
			, 2f
		));
		yield return new WaitForSeconds(1);
		The.ui.SetCinematicMode(false);
		Mother.SetTargetNode(Step02);
		yield return new WaitForSeconds(1);
		Mother.StartLookAtTarget(NativeScenario.hero.attackable);
		// This wait can end with the hero close by or with the time running out, so the distance
		// test below decides which branch runs.
		yield return StartCoroutine(WaitForHeroAppearsAtWithTimeout(Mother, 6f, 2f));
		if (NativeScenario.IsHeroInDistance(Mother, 6f))
		{
			yield return StartCoroutine("TutorialStart");
		} else
		{
			yield return StartCoroutine("TutorialIdle");
		}
	}
	/// <summary>
	/// Waits for the hero near the guide and locks hero movement. Then it runs the lumber mill,
	/// tier, research and unit steps in order before the guide leaves and the battle opens.
	/// </summary>
	IEnumerator TutorialStart()
	{
		yield return StartCoroutine(WaitForHeroAppearsAt(Mother, 6f));
		// Hero movement stays off through every build step and is turned back on only after the
		// guide is destroyed and waves begin.
		The.ui.AllowHeroMove = false;
		yield return ShowDialog(new DialogConfig(Mother,
			"Holt!"
			, 1.5f
		));
		yield return StartCoroutine(Tutorial1_LumbermillConstruction(Mother, LumbermillPoint, "Your filthy [FF8800]lumber mill[-] is destroying our forest, but you need it to gain [FF8800]wood[-] for your army."));
		yield return StartCoroutine(Tutorial8_UpgradeLumbermill(LumbermillPoint, Mother));

		// The tier-upgrade step, with its camera lock on the guide, is skipped when tier 1 is
		// already researched.
		if (!Session.sessionPlayer.player.IsTierResearched(1) && !Session.sessionPlayer.player.IsTierResearched(1))
		{
			Mother.SetTargetNode(HeroSpawn);
			The.ui.CameraFollow(Mother.transform, duration: 30f, dampTime: 0f);
            The.ui.LockCamera();
			NativeScenario.hero.StartLookAtTarget(Mother.attackable);
			yield return ShowDialog(new DialogConfig(Mother,
				"Good! Now take a look here."
				, 2f
			));
			Mother.StartLookAtTarget(NativeScenario.hero.attackable);
			foreach (SmallUpgradeButton button in The.gameLogic.gui.smallUpgradeButtons)
			{
				button.enqued = false;
			}

			yield return StartCoroutine(Tutorial2_UpgradeTier(Mother, "You need to Upgrade main building to research units", "tut_step_07R_goa_02"));

		}

		// The research step runs only when automatic unit research is off in global setup.
		if (!GlobalSetup.AllowAutoResearchUnits)
		{
			yield return StartCoroutine(Tutorial3_ResearchRevoGirls());
		}
		yield return StartCoroutine(Tutorial4_BuildUnits(NativeScenario.hero));

		The.ui.UnlockCamera();
		The.ui.ClearGoal();

		// The guide leaves with the lightning effect: it is hidden 0.1 s after the strike and
		// destroyed 0.5 s later.
		Mother.animator.Shooting(SpellKind.GlobalLightning, true, Mother.attackable);
		PlayAudio(Lightning);
		yield return new WaitForSeconds(0.1f);
		Mother.attackable.HideForced();
		yield return new WaitForSeconds(0.5f);
		Mother.Destroy();
		StartWaves();
		The.ui.AllowHeroMove = true;
		// ShowGoal is awaited because it spawns the new guide into Mother, which ReachMother and
		// Tutorial7_HeroShoot use next.
		yield return StartCoroutine(ShowGoal());
		// Runs alongside the shooting step instead of blocking it.
		StartCoroutine(ReachMother());
		yield return StartCoroutine(Tutorial7_HeroShoot(NativeScenario.hero, Mother));
		StartCoroutine(Tutorial7_Reinforcements(true));
		StartCoroutine(DemoResearchJetPack());
		// The closing lines wait for the computer's wood generator to be destroyed.
		yield return WaitForBuildingDestruction(Player.Computer, BuildingRole.WoodGenerator);

		yield return ShowDialog(new DialogConfig(Mother,
			"You've just destroyed an enemy resource gathering building."
			, 3.5f
		));
		yield return ShowDialog(new DialogConfig(Mother,
			"It will slow the enemy down, but be prepared for a counter attack!"
			, 4.5f
		));
	}
	/// <summary>
	/// After 30 seconds, this acts only if the hero lacks the JetPack spell. It highlights the
	/// spell's UI and adds 100 wood when wood is below 100 (40 becomes 140, 120 stays 120). Then
	/// the hero suggests building it.
	/// </summary>
	IEnumerator DemoResearchJetPack()
	{
		yield return new WaitForSeconds(30);
		if (NativeScenario.hero.SpellContainer.Get(SpellKind.JetPack) == null)
		{
			The.gameLogic.gui.AnimateSpellUI(SpellKind.JetPack, true, false);
			if (The.Players.Local[ResourceType.Wood] < 100) The.Players.Local.Increase(ResourceType.Wood, 100);
			yield return ShowDialog(new DialogConfig(NativeScenario.hero,
				"I can make a Jetpack ready for flying and burning enemies below"
				, 3.5f
			));
			The.gameLogic.gui.AnimateSpellUI(SpellKind.JetPack, false, false);
		}
	}
	/// <summary>
	/// Locks the camera on the computer's main building and reveals a radius-10 area around it for
	/// the human player. It then spawns a new guide at Step03 and announces the goal before the
	/// camera returns to the hero.
	/// </summary>
	IEnumerator ShowGoal()
	{
		Building natureMain = The.gameLogic.FindAnyBuilding(Player.Computer, BuildingRole.Main);
		The.ui.CameraFollow(natureMain.transform, duration: 30f, dampTime: 0f);
        The.ui.LockCamera();
		The.Players.Human.Vision.UpdateVision(natureMain.transform, 10f);
		yield return new WaitForSeconds(2.5f);
		Mother = Spawn(MonsterKind.Elf, Player.Computer, Step03);
		Mother.attackable.SetInvul();
		Mother.healthBar.visible = false;
		Mother.ai.Disable();
		Mother.StopMove();
		Mother.StartLookAtTarget(NativeScenario.hero.attackable);
		Mother.attackable.HideForced();
		Mother.animator.Shooting(SpellKind.GlobalLightning, true, Mother.attackable);
		PlayAudio(Lightning);
		yield return new WaitForSeconds(0.1f);
		Mother.attackable.ClearVisibility();
		yield return new WaitForSeconds(0.1f);
		Mother.StartLookAtTarget(NativeScenario.hero.attackable);
		yield return new WaitForSeconds(0.5f);
		// Not awaited. The goal is set 2 s into this 5-second line, and the camera unlocks as the
		// line ends.
		ShowDialog(new DialogConfig(Mother,
			"This is your goal, you need to [FF8800]destroy[-] enemy Main building."
			, 5f
		));
		yield return new WaitForSeconds(2f);
		The.ui.SetGoal("tut_step_07R_goa_02");
		yield return new WaitForSeconds(3f);
		The.ui.UnlockCamera();
		The.ui.CameraFollowHero(NativeScenario.hero, 1f, 2f);
		yield return new WaitForSeconds(2f);
	}
	IEnumerator ReachMother ()
	{
		// Waits for the hero to come within 5 units of an Elf unit. The two lines after it are
		// then queued without waiting.
		yield return StartCoroutine(WaitForHeroAppearsWith(MonsterKind.Elf, 5f));
		ShowDialog(new DialogConfig(Mother,
			"Good! You got here at last."
			, 3f
		));
		ShowDialog(new DialogConfig(Mother,
			"Keep pushing!"
			, 2f
		));
	}
	/// <summary>
	/// Fallback when the hero did not follow. The walking hint's 100000-second duration keeps it
	/// open until Close is called below. The keyboard hint is spoken by the guide and the touch
	/// hint by the hero.
	/// </summary>
	IEnumerator TutorialIdle()
	{
		yield return new WaitForSeconds(2);
		The.ui.SetGoal("Follow Atara");

		SimpleDialog walkDialog = GlobalSetup.KeyboardPresent ? Dialogs.MakeSimple(new DialogConfig(Mother,
			"You can walk by pressing arrow keys or by clicking on the respective side of the screen.",
			100000)) :
			Dialogs.MakeSimple(new DialogConfig(NativeScenario.hero,
			"You can walk by tapping the screen.",
			100000));

		// The hint closes once the hero is within 2 units of the lumber mill slot's node.
		yield return StartCoroutine(WaitForHeroAppearsAt(LumbermillPoint.slot.Node, 2f));
		walkDialog.Close();
		// Not awaited, so TutorialIdle finishes while TutorialStart carries on.
		StartCoroutine("TutorialStart");
	}
	/// <summary>
	/// After the default win check, the guide walks to Step04 and says farewell. All resources are
	/// collected and monsters are sent right. Unlocks and upgrades are then granted before Win is
	/// called.
	/// </summary>
	IEnumerator WinCondition()
	{
		yield return DefaultWinCondition();
		The.ui.SetCinematicMode(true);
		Mother.SetTargetNode(Step04);
		yield return new WaitForSeconds(2);
		Mother.StartLookAtTarget(NativeScenario.hero.attackable);
		yield return ShowDialog(new DialogConfig(Mother,
			"You learn fast, human! The next time we will meet we will be enemies.",
			3f
		));
		yield return ShowDialog(new DialogConfig(Mother,
			"Make sure you are prepared!",
			2f
		));
		GameLogic.CollectAllResources();
		The.ui.SetGoal("Good game!");
		MoveAllMonstersToRight();
		// These unlocks and building upgrades go to the session player rather than the level's
		// players, and are applied before Win.
		Session.sessionPlayer.UnlockMonsterRaw(MonsterKind.RevoGirl, 10);
		Session.sessionPlayer.UnlockMonsterRaw(MonsterKind.Hammer, 10);
		Session.sessionPlayer.UnlockMonsterRaw(MonsterKind.SawMachine, 10);
		Session.sessionPlayer.UnlockMonsterRaw(MonsterKind.SteamoCopter, 10);
		Session.sessionPlayer.UnlockSpellRaw(SpellKind.SteamShot, 3);
		Session.sessionPlayer.UnlockSpellRaw(SpellKind.JetPack, 3);
		Session.sessionPlayer.UnlockSpellRaw(SpellKind.Grenade, 3);
		Session.sessionPlayer.UnlockSpellRaw(SpellKind.SmokeGrenade, 3);
		Session.sessionPlayer.UpgradeBuildingRaw(BuildingKind.Lumbermill, 5);
		Session.sessionPlayer.UpgradeBuildingRaw(BuildingKind.CrystalMine, 1);
		Win();
	}
	IEnumerator LoseCondition()
	{
		yield return StartCoroutine(DefaultLoseCondition());
		Lose();
	}
	public override void OnStartLevel()
	{
	}
}
