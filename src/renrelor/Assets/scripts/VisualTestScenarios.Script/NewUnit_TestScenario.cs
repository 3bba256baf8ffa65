/*
 * Spawns the human hero and one computer-controlled Hammer at start.
 */
using UnityEngine;
using ProtoBuf;

[ProtoIgnoreAll]
class NewUnit_TestScenario : NativeScenario
{
	protected override void StartScenario()
	{
		SpawnHero(Player.Human);
		Spawn(MonsterKind.Hammer, Player.Computer);
	}
}
