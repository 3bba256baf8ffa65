/*
 * Minimal demo level: spawns the hero and runs win and loss checks. Its main script starts Creep1,
 * which yields at once and spawns nothing, so play rests on the default conditions.
 */
using System.Collections;
using UnityEngine;

class Demo03Scenario : NativeScenario
{
	public Node HeroSpawn;
	public Node MeetingPoint;
	public Node MeetingPoint1;
	public Node MeetingPoint2;
	public Node MonsterSpawn;
	public Node MonsterSpawn1;
	public Node MonsterSpawn2;
	public AudioClip helloSound;
	Monster Mother;
	protected override void StartScenario()
	{
		SpawnHero(Player.Human, HeroSpawn);

		StartCoroutine(MainScenario());
		StartCoroutine(LoseCondition());
		StartCoroutine(WinCondition());
	}

	IEnumerator MainScenario()
	{
		StartCoroutine(Creep1());
		yield break;
	}
	IEnumerator LoseCondition()
	{
		yield return StartCoroutine(DefaultLoseCondition());
		Lose();
	}
	/// <summary>
	/// Same ending as Demo02Scenario: PreWin, a 2-second pause, then Win.
	/// </summary>
	IEnumerator WinCondition()
	{
		yield return DefaultWinCondition();
		PreWin();
		yield return new WaitForSeconds(2f);
		Win();
	}

	IEnumerator Creep1()
	{
		yield break;
	}
}
