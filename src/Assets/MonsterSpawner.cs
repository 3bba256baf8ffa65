/*
 * Spawns mobToSpawn at spawnPoint for player: once at Start if initialDelay is 0, and then on a
 * timer driven by Update.
 */
using UnityEngine;

public class MonsterSpawner : MonoBehaviour {

	public MonsterKind	mobToSpawn;
	public Node				    spawnPoint;
	public Player        player;
	public bool waitForAction;
	public int period;
	public int initialDelay;
	private float nextSpawnTime = -1;
	
	// Use this for initialization
	private void Start ()
	{
		if(initialDelay == 0)
		{
			AddUnit();
		}
		if(period != 0 || initialDelay != 0)
		{
			// The next spawn is initialDelay away, or period away if Start already spawned; with
			// both 0 the time stays -1 and never fires. With period 0, Update spawns once and then
			// stops.
			nextSpawnTime = Time.time + (initialDelay == 0 ? period : initialDelay);
		}
	}
	
	private void AddUnit()
	{
		The.gameLogic.AddMonster(The.Players.GetPlayer(player), mobToSpawn, spawnPoint, waitForAction);
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(nextSpawnTime > 0 && nextSpawnTime <= Time.time)
		{
			AddUnit();
			if(period != 0)
			{
				nextSpawnTime = Time.time + period;
			}
			else 
			{
				nextSpawnTime = -1;
			}
		}
	}
}
