/*
 * Reusable tutorial steps, written as coroutines for scenarios that derive from this abstract
 * class. Most steps follow one pattern: set a goal text through The.ui, open a dialog or switch on
 * a GUI highlight, poll the local player's state each frame or on a short timer until the asked
 * action happens, then switch the highlight off and clear or replace the goal. Some steps chain
 * others through StartCoroutine and wait for them, while the reinforcement and hero HP loops never
 * end on their own. State is read through the static The and Session objects plus one PlayerPrefs
 * flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

abstract class Tutorial: NativeScenario
{
		protected Tutorial()
		{
		}

		/// <summary>
		/// Polls every 0.1 seconds until the local player's built count for kind reaches count. The
		/// ContainsKey test comes first, so the count is read only once the kind has an entry; with
		/// count 0 and no entry, it still waits until the entry appears.
		/// </summary>
		protected IEnumerator WaitForUnitsBuild(MonsterKind kind, int count)
		{
			while (!The.Players.Local.gameInfo.monstersBuilt.ContainsKey(kind) || The.Players.Local.gameInfo.monstersBuilt[kind] < count)
				yield return new WaitForSeconds(0.1f);
		}

		/// <summary>
		/// Points at the lumbermill slot until something is built or queued there, then waits for
		/// the building object, speeds up its construction and shows a live countdown until
		/// construction ends or the building is gone.
		/// </summary>
		protected IEnumerator Tutorial1_LumbermillConstruction(Monster hero, BuildingSpawn lumbermillPoint, string popupDescription)
		{
			The.ui.SetGoal("tut_step_01_goa_01");

			var dialogConfig = new DialogConfig(hero, popupDescription, 1000f);
			SimpleDialog dialog = Dialogs.MakeSimple(dialogConfig);

			The.gameLogic.gui.AnimateSpawnButton(lumbermillPoint, BuildingRole.WoodGenerator, true, true);
			yield return StartCoroutine(WaitForAnyBuildingAtSlotOrQueued(lumbermillPoint));
			The.gameLogic.gui.AnimateSpawnButton(lumbermillPoint, BuildingRole.WoodGenerator, false, true);

			// A queued building may not exist yet, so this polls each frame until the slot holds
			// one.
			while (lumbermillPoint.building == null)
				yield return null;

			lumbermillPoint.building.upgradeProcess.Speedup(8f);

			while (lumbermillPoint.building != null
					   && lumbermillPoint.building.IsConstructionOrUpgrading())
			{
				The.ui.SetGoalUntranslated(string.Format(Localization.Localize("tut_step_01_dia_02"), 
                                                         lumbermillPoint.building.upgradeProcess.Left() * 8f));
				yield return new WaitForFixedUpdate();
			}

			The.ui.ClearGoal();
			dialog.Close();
		}

		/// <summary>
		/// Counts the local player's RevoGirl units on the cells. This is true only when the build
		/// spell exists, can be cast (if checkCanCast is set) and at most 3 exist: with 3 it is
		/// still true, so a fourth is suggested; with 4 it is false.
		/// </summary>
		public static bool ShouldBuildRevoGirl(bool checkCanCast)
		{
			var RevoSpell = The.Players.Local.UnitBuildContainer.GetUnitBuidSpell(MonsterKind.RevoGirl);
			int count = 0;
			foreach (var unit in The.Cells.GetAllUnitsForPlayer(The.Players.Local))
			{
				if (unit.monster != null && unit.monster.MonsterKind == MonsterKind.RevoGirl)
					count ++;
			}

			return RevoSpell != null && (!checkCanCast || RevoSpell.CanCast()) && count <= 3;
		}

		/// <summary>
		/// Returns at once unless tier 2 is unlocked for this scene. Otherwise it ensures enough
		/// crystal for the level 2 main building, highlights the tier UI for up to 8 seconds, then
		/// shows the main upgrade countdown and finally sets returnThisGoal.
		/// </summary>
		protected IEnumerator Tutorial2_UpgradeTier(Monster hero, string text, string returnThisGoal = "tut_step_07R_goa_02")
		{
			var spells = TiersSetup.Spells[Session.sessionPlayer.player.Race];
			var monsters = TiersSetup.Monsters[Session.sessionPlayer.player.Race];
			int unlockedTier = Session.sessionPlayer.player.GetCurrentUnlockedTierForScene(monsters, spells);

			if (unlockedTier < 2)
				yield break;

			// hack
			var nextLevelConfig = BuildingsSetup.GetBuildingLevelConfig(BuildingKind.HumanMain, 2);
			if (!Session.sessionPlayer.player.Fits(nextLevelConfig.UpgradeIngameCost, ResourceType.Crystal))
			{
				// Assigns the crystal amount rather than adding to it, so the player ends with
				// exactly the level 2 upgrade cost.
				Session.sessionPlayer.player[ResourceType.Crystal] = nextLevelConfig.UpgradeIngameCost[ResourceType.Crystal];
			}

			var dialogConfig = new DialogConfig(hero, text, 10000.0f);
			SimpleDialog dialog = Dialogs.MakeSimple(dialogConfig);

			The.ui.SetGoal("tut_step_02_goa_01");
			The.gameLogic.gui.AnimateTierUI(true, false);

			Timer timeout = new Timer(8.0f);

			// Polled once a second, so the 8-second timeout can run up to about a second over.
			while (!The.Players.Local.IsTierReserching() && The.Players.Local.GetCurrentTier() < 2 && !timeout.IsEnded())
				yield return new WaitForSeconds(1.0f);

			The.gameLogic.gui.AnimateTierUI(false, false);
			dialog.Close();

			while (!The.Players.Local.Main.upgradeProcess.IsEnded() && The.Players.Local.GetCurrentTier() < 1)
			{
				The.ui.SetInstantGoal("tut_step_02_goa_02", The.Players.Local.Main.upgradeProcess.Left());
				yield return null;
			}

			The.ui.SetGoal(returnThisGoal);

			yield break;
		}

	/// <summary>
	/// Skips entirely if RevoGirl is already researched or researching. After research starts, it
	/// forces a 3-second visual cooldown and shows its progress, then waits for research to
	/// complete.
	/// </summary>
	protected IEnumerator Tutorial3_ResearchRevoGirls()
		{
			if (Session.sessionPlayer.player.IsMonsterResearched(MonsterKind.RevoGirl) ||
			    Session.sessionPlayer.player.IsMonsterResearching(MonsterKind.RevoGirl))
				yield break;


			The.ui.SetGoal("tut_step_03_goa_01");
			The.gameLogic.gui.AnimateMonsterUI(MonsterKind.RevoGirl, true, true);

			yield return WaitForUnitResearching(MonsterKind.RevoGirl);

			The.gameLogic.gui.AnimateMonsterUI(MonsterKind.RevoGirl, false, false);


			var revogirlSpell = The.Players.Local.UnitBuildContainer.GetUnitBuidSpell(MonsterKind.RevoGirl);
			revogirlSpell.VisualCooldownSize = 3.0f;
			// The cooldown ends 3 seconds from now, matching VisualCooldownSize.
			revogirlSpell.DelayTillNextAttack = Time.time + revogirlSpell.VisualCooldownSize;

			while (revogirlSpell.GetCooldownPercent() > 0.0001f)
			{
				The.ui.SetGoalUntranslated(
					string.Format(Localization.Localize("tut_step_03_goa_02"), (100f * (1f - revogirlSpell.GetCooldownPercent()))));
				// Set every frame so the listener stays in the Researched state for the whole
				// cooldown.
				revogirlSpell.listener.SetState(SpellState.Researched);

				yield return null;
			}

			revogirlSpell.spellState = SpellState.Idle;
			revogirlSpell.listener.SetState(SpellState.Idle);


			The.ui.ClearGoal();

			yield return WaitForUnitResearched(MonsterKind.RevoGirl);
		}

		protected IEnumerator Tutorial4_BuildUnits(Monster hero)
		{
			yield return StartCoroutine(BuildFirstRevogirl(hero));
			yield return StartCoroutine(BuildSecondRevogirl());
		}

		/// <summary>
		/// Runs at most once per PlayerPrefs store. It waits until the game is fullscreen or time
		/// seconds pass, and sets the flag in both cases.
		/// </summary>
		protected IEnumerator Tutorial_FullScreen(int time)
		{
			if (PlayerPrefs.GetInt("FullScreenTutorialDone") > 0)
				yield break;

			The.gameLogic.gui.AnimateFullScreen(true);

			var timer = new Timer(time);
			while (!Utils.IsFullscreen() && !timer.IsEnded())
				yield return null;

			PlayerPrefs.SetInt("FullScreenTutorialDone", 1);
			The.gameLogic.gui.AnimateFullScreen(false);

		}

		protected IEnumerator BuildSecondRevogirl()
		{
			The.gameLogic.gui.AnimateResource(ResourceType.Wood, true, true);

			The.ui.SetGoal("tut_step_04_goa_02");

			var timer = new Timer(3.0f);
			// && binds tighter than ||, so this always waits the full 3 seconds and then keeps
			// waiting while the player cannot afford a RevoGirl and has fewer than 2 built. The
			// direct index relies on the entry made by the first RevoGirl.
			while (!The.Players.Local.Fits(
				MonstersSetup.GetMonsterLevelConfig(MonsterKind.RevoGirl, 1).BuyCost) && 
				The.Players.Local.gameInfo.monstersBuilt[MonsterKind.RevoGirl] < 2 ||
			       !timer.IsEnded())
				yield return null;

			The.gameLogic.gui.AnimateResource(ResourceType.Wood, false, true);
			The.ui.SetGoal("tut_step_04_goa_03");

			The.gameLogic.gui.AnimateMonsterUI(MonsterKind.RevoGirl, true);
			yield return StartCoroutine(WaitForUnitsBuild(MonsterKind.RevoGirl, 2));
			The.gameLogic.gui.AnimateMonsterUI(MonsterKind.RevoGirl, false);
			
			// Started without being yielded, so this step returns while the fullscreen hint runs
			// on for up to 15 seconds.
			StartCoroutine(Tutorial_FullScreen(15));
		}

		/// <summary>
		/// Waits for the first RevoGirl, then points the camera at it for 2 seconds before
		/// returning it to the hero.
		/// </summary>
		protected IEnumerator BuildFirstRevogirl(Monster hero)
		{
			The.gameLogic.gui.AnimateMonsterUI(MonsterKind.RevoGirl, true, true);
			The.ui.SetGoal("tut_step_04_goa_01");
			yield return StartCoroutine(WaitForUnitsBuild(MonsterKind.RevoGirl, 1));
			The.gameLogic.gui.AnimateMonsterUI(MonsterKind.RevoGirl, false);

			var firstgirl = The.gameLogic.FindAnyMonster(Player.Human, MonsterKind.RevoGirl);

			The.ui.ClearGoal();
			The.ui.CameraFollow(firstgirl.transform, 20, 0);
			yield return new WaitForSeconds(2);
			The.ui.CameraFollowHero(hero, 1, 2);

			yield break;
		}

		protected IEnumerator Tutorial5_HeroMove(Monster hero, Node moveFrom)
		{
			The.ui.SetGoal("tut_step_05_goa_01");

			SimpleDialog walkDialog = GlobalSetup.KeyboardPresent ? 
				Dialogs.MakeSimple(new DialogConfig(hero, "tut_step_05_dia_02", 100000.0f)) :
				Dialogs.MakeSimple(new DialogConfig(hero, "tut_step_05_dia_03", 100000.0f));

			// Waits for the hero to move 7 from moveFrom, then keeps the dialog open 2 more
			// seconds.
			yield return StartCoroutine(WaitForHeroMovedFrom(moveFrom, 7));

			yield return new WaitForSeconds(2);

			walkDialog.Close();
		}

		protected IEnumerator Tutorial7_HeroShoot(Monster hero, Monster sayer)
		{

			The.gameLogic.gui.AnimateSpellUI(SpellKind.SteamShot, true);

			if (!GlobalSetup.KeyboardPresent)
			{
				The.ui.SetGoal("tut_step_07S_goa_01");
				ShowDialog(new DialogConfig(hero, "tut_step_07S_dia_02", 10f, shutIfTap: false), forcibly: false);
			}
			else
			{
				The.ui.SetGoal("tut_step_07S_goa_03");
				
				// Uses the keyboard-specific line for the hero, or a different line when someone
				// else speaks.
				if (hero == sayer)
					ShowDialog(new DialogConfig(hero, "tut_step_07S_dia_04", 10f, shutIfTap: false), forcibly: false);
				else
					ShowDialog(new DialogConfig(sayer, "tut_step_07S_dia_05", 5, shutIfTap: false), forcibly: false);
			}
			
			// Completes on the first SteamShot cast.
			while (hero.SpellContainer.Get(SpellKind.SteamShot).CastCount < 1)
				yield return null;

			The.gameLogic.gui.AnimateSpellUI(SpellKind.SteamShot, false);
		}

		/// <summary>
		/// Returns at once if the hero has no JetPack spell. Otherwise it polls every 0.1 seconds
		/// until hero HP drops to 95% or below, then prompts once and ends when a jetpack cast is
		/// queued or the cast count changes.
		/// </summary>
		protected IEnumerator Tutorial_LearnJetPack(Monster hero)
		{
			var jetpackSpell = hero.SpellContainer.Get(SpellKind.JetPack);
			if (jetpackSpell == null)
				yield break;

			while (true)
			{
				if (hero.attackable.HpPercent > 0.95f)
				{
					yield return new WaitForSeconds(0.1f);
				}
				else
				{
					The.gameLogic.gui.AnimateSpellUI(SpellKind.JetPack, true);

					SimpleDialog walkDialog = Dialogs.MakeSimple(new DialogConfig(hero, "tut_use_jetpack", 6.0f));

					int oldCastCount = jetpackSpell.CastCount;

					while (hero.SpellContainer.GetQueueSize(jetpackSpell) == 0 && jetpackSpell.CastCount == oldCastCount)
						yield return null;

					walkDialog.Close();

					The.gameLogic.gui.AnimateSpellUI(SpellKind.JetPack, false);

					yield break;
				}
			}
		}

		/// <summary>
		/// Never ends on its own. Each pass either prompts a RevoGirl build and, if the limit
		/// allows and none is queued, a queued one, or waits once a second until building is
		/// possible again. The closing yield keeps a pass from repeating in the same frame.
		/// </summary>
		protected IEnumerator Tutorial7_Reinforcements(bool showHints = true)
		{
			while (true)
			{
				if (ShouldBuildRevoGirl(true))
				{
					var revogirlSpell = The.Players.Local.UnitBuildContainer.GetUnitBuidSpell(MonsterKind.RevoGirl);
					The.ui.SetGoal("tut_step_07R_goa_01");

					if (showHints)
						The.gameLogic.gui.AnimateMonsterUI(MonsterKind.RevoGirl, true);
					
					int oldCastCount = revogirlSpell.CastCount;
					// The cast count change marks that the player has built one; it is polled
					// every 0.25 seconds.
					while (oldCastCount == revogirlSpell.CastCount)
						yield return new WaitForSeconds(0.25f);

					if (showHints)
						The.gameLogic.gui.AnimateMonsterUI(MonsterKind.RevoGirl, false);

					bool inQueue = The.gameLogic.gui.bottomPanel.IsUnitInQueue(MonsterKind.RevoGirl);

					if (ShouldBuildRevoGirl(false) && !inQueue)
					{
						The.ui.SetGoal(GlobalSetup.KeyboardPresent ? "tut_use_queue" : "tut_use_queue_touch");
						if (showHints)
							The.gameLogic.gui.AnimateMonsterUI(MonsterKind.RevoGirl, true);

						while (!The.gameLogic.gui.bottomPanel.IsUnitInQueue(MonsterKind.RevoGirl))
							yield return new WaitForSeconds(0.25f);

						if (showHints)
							The.gameLogic.gui.AnimateMonsterUI(MonsterKind.RevoGirl, false);
					}
				}
				else
				{
					The.ui.SetGoal("tut_step_07R_goa_02");
					while (!ShouldBuildRevoGirl(true))
						yield return new WaitForSeconds(1);
				}


				yield return null;
			}
		}

		/// <summary>
		/// Highlights the upgrade icon while the slot holds an idle lumbermill below level 2. The
		/// wait ends when an upgrade starts, level 2 is reached, or the building is removed or
		/// replaced. A countdown follows only if a lumbermill is still there.
		/// </summary>
		protected IEnumerator Tutorial8_UpgradeLumbermill(BuildingSpawn lumbermillPoint, Monster hero)
		{
			var dialogConfig = new DialogConfig(hero, "tut_step_08_dia_01", 1000f);
			SimpleDialog dialog = Dialogs.MakeSimple(dialogConfig);

			The.ui.SetGoal("tut_step_08_goa_02");

			The.gameLogic.gui.AnimateUpgradeIcon(lumbermillPoint, true, true);

			while (lumbermillPoint.building != null
					   && lumbermillPoint.building.buildingKind == BuildingKind.Lumbermill
					   && !lumbermillPoint.building.IsConstructionOrUpgrading()
					   && lumbermillPoint.building.level < 2)
			{
				yield return new WaitForFixedUpdate();
			}

			The.gameLogic.gui.AnimateUpgradeIcon(lumbermillPoint, false, true);

			if (lumbermillPoint.building != null && lumbermillPoint.building.buildingKind == BuildingKind.Lumbermill)
			{

				while (lumbermillPoint.building != null
					   && !lumbermillPoint.building.upgradeProcess.IsEnded()
					   && lumbermillPoint.building.level < 2)
				{
					The.ui.SetGoalUntranslated(string.Format(
						Localization.Localize("tut_step_08_goa_03"), 
						lumbermillPoint.building.upgradeProcess.Left()));

					yield return null;
				}
			}

			The.ui.ClearGoal();
			dialog.Close();
		}

		/// <summary>
		/// Prompts healing twice. Each time it waits for hero HP under 25%, then waits until the
		/// healing spell leaves idle or HP reaches 30%.
		/// </summary>
		protected IEnumerator HealingCoroutine(Monster hero)
		{
			const int SHOWS = 2;
			for (int i = 0; i < SHOWS; ++i)
			{
				yield return StartCoroutine(WaitForUnitHpLessPercent(hero.attackable, 0.25f));

				The.gameLogic.gui.AnimateSpellUI(SpellKind.Healing, true);

				yield return ShowDialog(new DialogConfig(hero, "heal_hero_01", 2f, shutIfTap: false), forcibly: false);

				if (!The.Players.Local.FitsGold(100))
					The.Players.Local.Increase(ResourceType.Gold, 100 - The.Players.Local[ResourceType.Gold]);

				Spell healing = hero.SpellContainer.Get(SpellKind.Healing);
				while (healing.IsIdle() && hero.attackable.HpPercent < 0.3f)
					yield return new WaitForSeconds(0.1f);

				The.gameLogic.gui.AnimateSpellUI(SpellKind.Healing, false);
			}
		}

		/// <summary>
		/// Loops forever on the hero member rather than a parameter. allowOnlyOnce exits after the
		/// first full prompt, and block pauses the game while the heal is awaited. In cinematic
		/// mode HP is simply refilled instead of prompting.
		/// </summary>
		protected IEnumerator HeroHP(bool block = true, bool allowOnlyOnce = false)
		{
			Spell healing = hero.SpellContainer.Get(SpellKind.Healing);
			while (true)
			{
				while (!Monster.IsAlive(hero))
					yield return new WaitForSeconds(1f);

				yield return StartCoroutine(WaitForUnitHpLessPercent(hero.attackable, 0.5f));
				ShowDialog(new DialogConfig(hero, "heal_hero_02", 2f, shutIfTap: false), forcibly: true);

				if (The.ui.CinematicMode)
				{
					hero.attackable.AddHP(1000f);
					Debug.Log("avoided HERO HP1");
					continue;
				}

				// Holds off the prompt while predicted HP is above 30%, HP is above 95% or a heal
				// is already in progress.
				while (Monster.IsAlive(hero) && (hero.attackable.GetPredictedHPPercent() > 0.3f || hero.attackable.HpPercent > 0.95f || !healing.IsIdle()))
					yield return null;

				if (Monster.IsAlive(hero) &&The.ui.CinematicMode)
				{
					hero.attackable.AddHP(1000f);
					Debug.Log("avoided HERO HP2");
					continue;
				}

				if (Monster.IsAlive(hero))
				{
					The.gameLogic.gui.AnimateSpellUI(SpellKind.Healing, true, block);
					if (!The.Players.Local.Fits(healing.CastCost, ResourceType.Gold))
					{
						// Adds just the shortfall; for example a cost of 50 gold with 20 held adds
						// 30.
						int difference = healing.CastCost[ResourceType.Gold] - The.Players.Local[ResourceType.Gold];
						if(difference > 0)
							The.Players.Local.Increase(ResourceType.Gold, difference);
					}
					The.gameLogic.gui.NotifyResourcesGathered();

					yield return null;
					// The pause below is pushed only once no manual pause is active.
					while (The.gameLogic.IsPausedManual())
						yield return null;

					if (block)
						The.gameLogic.PushPause(false, false);

					ShowDialog(new DialogConfig(hero, "heal_hero_01", 2f, shutIfTap: false), forcibly: true);

					int oldCastCount = healing.CastCount;
					// Measured in real time, which keeps advancing even if the game's time scale
					// is stopped, so the 15-second limit still ends the wait.
					float currentRealTime = Time.realtimeSinceStartup;
					// Also keeps waiting while the hero is dead. Otherwise it ends on a queued or
					// new heal cast, HP reaching 90%, or 15 real seconds passing.
					while (!Monster.IsAlive(hero) || (hero.SpellContainer.GetQueueSize(healing) == 0 && healing.CastCount == oldCastCount && hero.attackable.HpPercent < 0.9f && currentRealTime + 15 > Time.realtimeSinceStartup))
						yield return null;

					if (Monster.IsAlive(hero))
					{
						hero.attackable.AddHP(1000f);
						if (block)
							The.gameLogic.PopPause();

						The.gameLogic.gui.AnimateSpellUI(SpellKind.Healing, false);
						ShowDialog(new DialogConfig(hero, "heal_hero_03", 3f, shutIfTap: false), forcibly: true);
					}

					if (allowOnlyOnce)
						yield break;
				}
			}
		}

}
