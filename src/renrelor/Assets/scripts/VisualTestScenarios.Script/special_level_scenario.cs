/*
 * A level script that spawns the hero at HeroSpawn and sets three computer eagle-type monsters
 * patrolling between pairs of nodes. After the hero reaches CrossRoad1, the Way1 and Way2
 * coroutines race. The first to see the hero on its road stops the other, turns on cinematic mode
 * and pushes the hero right to its exit. A helper coroutine teleports the hero from TeleportIn to
 * TeleportOut on the way. The matching BackTop coroutine then drives the hero left back through
 * the reverse teleport and restarts both Way coroutines, so the cycle can repeat.
 */
using System.Collections;
using UnityEngine;
using ProtoBuf;

[ProtoIgnoreAll]
class special_levelscenario : Tutorial
{
	public Node HeroSpawn;
	public Node Point1;
	public Node Point2;
	public Node Point3;

	public Node Patrol1;
	public Node Patrol2;

	public Node Patrol3;
	public Node Patrol4;

	public Node Patrol5;
	public Node Patrol6;

	public Node CrossRoad1;

	public Node Road1;
	public Node TeleportIn1;
	public Node TeleportOut1;
	public Node Exit1;
	public Node BackToTop1;
	public Node Back1;

	public Node Road2;
	public Node TeleportIn2;
	public Node TeleportOut2;
	public Node Exit2;
	public Node BackToTop2;
	public Node Back2;

	public AudioClip helloSound;

	Monster girl;
	public bool GirlRun;

	protected override void StartScenario()
	{
		SpawnHero(Player.Human, HeroSpawn);
		StartCoroutine(MainScenario());
		// Runs in parallel with MainScenario, so the patrols start without waiting for the hero.
		StartCoroutine(WayStart());
	}

	IEnumerator MainScenario()
	{
		Monster B1 = Spawn(MonsterKind.Eagle, Player.Computer, Point1, true);
		Monster B2 = Spawn(MonsterKind.EagleBoss, Player.Computer, Point2, true);
		Monster B3 = Spawn(MonsterKind.EagleSmall, Player.Computer, Point3, true);
		Patrol(B1, Patrol1, Patrol2);
		Patrol(B2, Patrol3, Patrol4);
		Patrol(B3, Patrol5, Patrol6);
		yield break;
	}

	IEnumerator WayStart()
	{
		yield return StartCoroutine(WaitForHeroAppearsAt(CrossRoad1));
		// The coroutines are started by name because StopCoroutine with a string only stops
		// coroutines that were started with that string.
		StartCoroutine("Way1");
		StartCoroutine("Way2");
	}

	//-- Way1 -------------------------------------------------------------------------
	IEnumerator Way1()
	{
		yield return StartCoroutine(WaitForHeroAppearsAt(Road1));
		The.ui.SetCinematicMode(true);
		StartCoroutine("Road1Use");
		// Stops the competing route, so only one route drives the hero at a time.
		StopCoroutine("Way2");
		// Sends one move-right command per frame until the hero is within 2 units of Exit1.
		while (Vector3.Distance(Exit1.transform.position, hero.transform.position) > 2f)
		{
			The.Players.Local.MoveHero(GraphDirection.Right);
			yield return null;
		}
		The.ui.SetCinematicMode(false);
		// Stops the teleport helper even if the hero reached the exit without passing TeleportIn1.
		StopCoroutine("Road1Use");
		StartCoroutine("BackTop1");
	}

	IEnumerator Road1Use()
	{
		yield return StartCoroutine(WaitForHeroAppearsAt(TeleportIn1));
		// Places the hero on TeleportOut1's graph position, skipping the stretch between the two
		// nodes.
		hero.graphTraveler.SetGraphPosition(TeleportOut1.GetAnyGraphPosition());
	}

	//-- Way2 -------------------------------------------------------------------------
	IEnumerator Way2()
	{
		yield return StartCoroutine(WaitForHeroAppearsAt(Road2));
		The.ui.SetCinematicMode(true);
		StartCoroutine("Road2Use");
		StopCoroutine("Way1");
		// Same drive loop as Way1, toward Exit2.
		while (Vector3.Distance(Exit2.transform.position, hero.transform.position) > 2f)
		{
			The.Players.Local.MoveHero(GraphDirection.Right);
			yield return null;
		}
		The.ui.SetCinematicMode(false);
		StopCoroutine("Road2Use");
		StartCoroutine("BackTop2");
	}

	IEnumerator Road2Use()
	{
		yield return StartCoroutine(WaitForHeroAppearsAt(TeleportIn2));
		hero.graphTraveler.SetGraphPosition(TeleportOut2.GetAnyGraphPosition());
	}

	//-- Way1 Backward ----------------------------------------------------------------
	IEnumerator BackTop1()
	{
		StopCoroutine("Wa1");
		yield return StartCoroutine(WaitForHeroAppearsAt(BackToTop1));
		The.ui.SetCinematicMode(true);
		StartCoroutine("BackRoad1Use");
		// Sends move-left commands each frame until the hero is within 2 units of Back1.
		while (Vector3.Distance(Back1.transform.position, hero.transform.position) > 2f)
		{
			The.Players.Local.MoveHero(GraphDirection.Left);
			yield return null;
		}
		The.ui.SetCinematicMode(false);
		StopCoroutine("BackRoad1Use");
		// Restarts both routes, so the next approach again lets the first road reached win.
		StartCoroutine("Way1");
		StartCoroutine("Way2");
	}

	IEnumerator BackRoad1Use()
	{
		yield return StartCoroutine(WaitForHeroAppearsAt(TeleportOut1));
		// Teleports in reverse, from the exit side back to the entry node.
		hero.graphTraveler.SetGraphPosition(TeleportIn1.GetAnyGraphPosition());
	}

	//-- Way2 Backward ----------------------------------------------------------------
	IEnumerator BackTop2()
	{
		StopCoroutine("Wa2");
		yield return StartCoroutine(WaitForHeroAppearsAt(BackToTop2));
		The.ui.SetCinematicMode(true);
		StartCoroutine("BackRoad2Use");
		while (Vector3.Distance(Back2.transform.position, hero.transform.position) > 2f)
		{
			The.Players.Local.MoveHero(GraphDirection.Left);
			yield return null;
		}
		The.ui.SetCinematicMode(false);
		StopCoroutine("BackRoad2Use");
		// Restarts both routes after returning, as BackTop1 does.
		StartCoroutine("Way1");
		StartCoroutine("Way2");
	}

	IEnumerator BackRoad2Use()
	{
		yield return StartCoroutine(WaitForHeroAppearsAt(TeleportOut2));
		hero.graphTraveler.SetGraphPosition(TeleportIn2.GetAnyGraphPosition());
	}
}
