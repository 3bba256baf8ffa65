/*
 * After spawning the hero at HeroSpawn, MainScenario gives the hero 25000 max HP with an auto-heal
 * speed of 750. It places a computer HammerBoss at unit03 with 1000000 HP and its AI disabled,
 * then calls Win after 300 seconds. Further coroutines define endless creep spawns every 15 s and
 * a loss on the default lose condition. They also define a companion girl who follows the hero,
 * flees to MeetingPoint when hurt, and rejoins once healed.
 */
using System.Collections;
using UnityEngine;
using ProtoBuf;

[ProtoIgnoreAll]
class temp_levelscenario : NativeScenario
{
	public Node HeroSpawn;
	public Node MeetingPoint;
	public Node MeetingPoint1;
	public Node MeetingPoint2;
	public Node MonsterSpawn;
	public Node MonsterSpawn1;
	public Node MonsterSpawn2;
	public Node unit01;
	public Node unit02;
	public Node unit03;
	public Node unit04;
	public Node unit05;
	public Node unit06;
	public Node unit07;
	public Node unit08;
	public Node unit09;
	public Node unit10;
	public Node unit11;
	public Node unit12;
	public Node unit13;
	public Node unit14;
	public Node unit15;

	public AudioClip helloSound;

	public Node weaponDrop;
	public Transform weaponPrefab;

	Monster girl;
	public bool GirlRun;

	protected override void StartScenario()
	{
		SpawnHero(Player.Human, HeroSpawn);
		StartCoroutine(MainScenario());
	}

	IEnumerator MainScenario()
	{
		hero.attackable.SetMaxHpCinematic(25000);
		hero.attackable.AutoHealSpeed = 750f;

		var G = Spawn( MonsterKind.HammerBoss, Player.Computer, unit03, true );
		G.attackable.SetMaxHpCinematic(1000000);
		G.ai.Disable() ;
		// A survival timer of 5 minutes, with no lose check in this coroutine.
		yield return new WaitForSeconds(300f);
		Win() ;
	}

	IEnumerator Creep1()
	{
		int i = 0;
		while (true)
		{
			Spawn( MonsterKind.SteamoCopterBoss, Player.Computer, unit03, true );
			// Spawns one monster every 15 s until stopped, so 300 s gives 20 spawns.
			yield return new WaitForSeconds(15);
			i++;
		}
	}

	IEnumerator Creep2()
	{
		int i = 0;
		while (true)
		{
			Spawn(MonsterKind.CannonSmall, Player.Computer, unit04, true );
			yield return new WaitForSeconds(15);
			i++;
		}
	}

	IEnumerator LoseCondition()
	{
		yield return StartCoroutine(DefaultLoseCondition());
		Lose() ;
	}

	IEnumerator LittleGirl()
	{
		// The girl is a HumanAlly spawned at HeroSpawn. The field keeps her for GirlHP and
		// GirlFollow.
		girl = Spawn(MonsterKind.RevoGirlSmall, Player.HumanAlly, HeroSpawn);
		GirlRun = false ;
		girl.graphTraveler.SetSpeed( 1.5f );
		girl.SpellContainer.AllowNextSpell = false;
		girl.attackable.SetMaxHpCinematic(3000);
		girl.attackable.AutoHealSpeed = 50f;
		girl.ai.Disable();
		girl.healthBar.visible = false;
		// Spells and AI are off and the health bar is hidden, so her movement comes only from
		// following the hero and from the scripted targets below.
		girl.Follow(hero.graphTraveler, 1.5f );
		StartCoroutine(GirlHP());
		// GirlHP and GirlFollow run in parallel and coordinate only through the GirlRun flag.
		StartCoroutine(GirlFollow());
		yield break;
	}

	IEnumerator GirlHP()
	{
		// The short delay lets the cinematic max HP take effect before the percentage check.
		yield return new WaitForSeconds(0.5f);
		// At 0.999, any real damage triggers the check: with 3000 HP, dropping below 2997 starts
		// the flight.
		yield return StartCoroutine(WaitForUnitHpLessPercent(girl.attackable, 0.999f));
		// Set before moving, so GirlFollow stops trying to catch up with the hero while she flees.
		GirlRun = true;
		girl.Unfollow();
		girl.graphTraveler.SetSpeed(2.5f);
		// Random.Range with integers excludes the maximum, so the result is 0 or 1 and each line
		// has an even chance.
		if (Random.Range(0, 2) == 1)
			ShowDialog(new DialogConfig(girl, "gir_hp_dia_05", 2f), false);
		else
			ShowDialog(new DialogConfig(girl, "gir_hp_dia_06", 2f), false);
		girl.attackable.SetInvul();
		girl.SetTargetNode(MeetingPoint);
		yield return new WaitForSeconds(5);
		// She runs for 5 s toward MeetingPoint and then stops and faces the hero, whether or not
		// she has arrived.
		girl.StopMove();
		girl.StartLookAtTarget(hero.attackable);
		yield return new WaitForSeconds(1);

		// Waits for auto-heal at 50 HP per second. From 1500 of 3000 HP, reaching above 99.9%
		// takes about 30 s.
		yield return StartCoroutine(WaitForUnitHpMorePercent(girl.attackable, 0.999f));
		if (Random.Range(0, 2) == 1)
			yield return ShowDialog(new DialogConfig(girl, "gir_hp_dia_07", 2f) ,false);
		else
			yield return ShowDialog(new DialogConfig(girl, "gir_hp_dia_08", 2f), false);
		GirlRun = false;
		girl.graphTraveler.SetSpeed(1.5f);
		girl.Follow(hero.graphTraveler, 1.5f);
		// Resumes following and waits until the hero is near her. It then restarts GirlHP as a
		// fresh coroutine, which re-arms the damage check.
		yield return StartCoroutine(WaitForHeroAppearsWith(MonsterKind.RevoGirlSmall, 3));
		girl.attackable.RestoreCategory();
		StartCoroutine(GirlHP());
	}


	IEnumerator GirlFollow()
	{
		// Catches up only when the hero exists, is more than 2 units away, and the girl is not
		// fleeing. In that case she moves at 3.5 until they meet, then returns to 1.5.
		if (The.Players.Local.Hero != null && Vector3.Distance(The.Players.Local.Hero.transform.position, girl.transform.position) > 2f && !GirlRun)
		{
			girl.graphTraveler.SetSpeed(3.5f);
			yield return StartCoroutine(WaitForHeroAppearsWith(MonsterKind.RevoGirlSmall, 3));
			girl.graphTraveler.SetSpeed(1.5f);
		}
		else yield return new WaitForSeconds(1.0f);

		yield return new WaitForSeconds(2f);
		// Restarts itself after at least 3 s, so the distance check repeats for as long as the
		// scenario runs.
		StartCoroutine(GirlFollow());
	}
}
