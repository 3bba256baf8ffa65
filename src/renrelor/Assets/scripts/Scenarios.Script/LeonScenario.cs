/*
 * At start, the scenario runs the research setup, spawns the human hero and spawns a computer
 * SteamoCopter with a cinematic max HP of 20. Two coroutines script further sequences. One is a
 * looping hero respawn demo, and the other spawns an Eagle and three tough human Hammers one
 * second apart.
 */
using System.Collections;
using UnityEngine;
using ProtoBuf;

[ProtoIgnoreAll]
public class LeonScenario : NativeScenario
{
	public Node weaponDrop;
	public Transform weaponPrefab;

	protected override void StartScenario()
	{
		DevSetup.AutoResearch();
		SpawnHero(Player.Human);
		Monster S = Spawn(MonsterKind.SteamoCopter, Player.Computer);
		S.attackable.SetMaxHpCinematic(20);
	}

	/// <summary>
	/// Loops forever. After each default lose condition, it respawns the hero in cinematic mode and
	/// casts two spells. It then walks the hero right for 5 s and left for 5 s, waits 5 s and
	/// clears invulnerability, so each cycle takes at least 25 s plus the spell time.
	/// </summary>
	IEnumerator RessurectHero(Monster hero)
	{
		for (; ; )
		{
			yield return StartCoroutine(DefaultLoseCondition());
			The.ui.SetCinematicMode(true);
			yield return new WaitForSeconds(5f);
			// Reassigns the parameter, so the later calls act on the new hero.
			hero = SpawnHero(Player.Human, null);
			The.ui.CameraFollowHero(hero);

			yield return StartCoroutine(CastSpellByHero(hero, SpellKind.Grenade));
			yield return new WaitForSeconds(3f);
			yield return StartCoroutine(CastSpellByHero(hero, SpellKind.SteamShot));
			yield return new WaitForSeconds(2f);

			Timer te = new Timer(5f);
			// Issues one move command per frame until the timer ends. yield return null resumes on
			// the next frame.
			while (!te.IsEnded())
			{
				The.Players.Local.MoveHero(GraphDirection.Right);
				yield return null;
			}
			te = new Timer(5f);
			while (!te.IsEnded())
			{
				The.Players.Local.MoveHero(GraphDirection.Left);
				yield return null;
			}
			yield return new WaitForSeconds(5f);
			The.ui.SetCinematicMode(false);
			hero.attackable.ClearInvul();
		}
	}

	/// <summary>
	/// The Eagle gets 1 HP and each Hammer gets 200000 HP, and they spawn 1 s apart.
	/// </summary>
	IEnumerator MainScenario()
	{
		Monster E = Spawn(MonsterKind.Eagle, Player.Computer);
		E.attackable.SetMaxHpCinematic(1);
		yield return new WaitForSeconds(1);

		Monster H2 = Spawn(MonsterKind.Hammer, Player.Human);
		H2.attackable.SetMaxHpCinematic(200000f);
		yield return new WaitForSeconds(1);
		Monster H3 = Spawn(MonsterKind.Hammer, Player.Human);
		H3.attackable.SetMaxHpCinematic(200000f);
		yield return new WaitForSeconds(1);
		Monster H4 = Spawn(MonsterKind.Hammer, Player.Human);
		H4.attackable.SetMaxHpCinematic(200000f);
		yield return new WaitForSeconds(1);
	}
}
