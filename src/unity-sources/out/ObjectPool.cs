/*
 * Static per-prefab pool that recycles instances instead of destroying them. Instantiate calls go
 * through InstantiateInternal, which reuses the most recently pooled instance or creates a new
 * one, recording its prefab, the original enabled state of its renderers and when it was last
 * used. Destroy calls return instances the pool handed out to their prefab's list and hide them,
 * and destroy everything else. Network instances and every call while UsePool is false skip the
 * pool. ManualStart prewarms monster prefabs, and Purge evicts the least recently used idle
 * instance once creations exceed Limit.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
public static class ObjectPool
{
	/// <summary>
	/// Maximum number of pool-created instances; each creation beyond it evicts one idle instance.
	/// </summary>
	const int Limit = 100;
	public static readonly bool UsePool = false;
	public static readonly bool Prewarming = true;
	/// <summary>
	/// Set by Purge so the prewarm loop stops once the limit is reached.
	/// </summary>
	static bool purged;
	private static int instatiateCount = 0;
	static Dictionary<Transform, List<Transform>> Pool = new Dictionary<Transform, List<Transform>>();
	/// <summary>
	/// Instance-to-prefab map for instances currently handed out; whether an instance is in it
	/// decides between pooling and destroying.
	/// </summary>
	static Dictionary<Transform, Transform> LiveObjects = new Dictionary<Transform, Transform>();
	static Dictionary<Transform, Transform> Prefabs = new Dictionary<Transform, Transform>();
	/// <summary>
	/// Renderer enabled states captured at creation, restored on reuse and cleared on hide.
	/// </summary>
	static Dictionary<Transform, Dictionary<Renderer, bool>> VisibleRenderers = new Dictionary<Transform, Dictionary<Renderer, bool>>();
	static Dictionary<Transform, float> LastUsage = new Dictionary<Transform, float>();
	static bool AlreadyPrewarmed = false;

	public static void ManualStart ()
	{
		// Prewarms once, and only with pooling and prewarming on and players present.
		if (!UsePool || !Prewarming || AlreadyPrewarmed || The.Players == null) {
			return;
		}
		AlreadyPrewarmed = true;
		purged = false;
		foreach (MonsterKind entry in Enum.GetValues(typeof(MonsterKind))) {
			if (entry == MonsterKind.None || entry == MonsterKind.MonsterCount) {
				continue;
			}
			// Skipped only when both the human and the enemy exist and neither has this kind
			// unlocked.
			if (The.Players.Human != null && !The.Players.Human.IsUnlocked (entry) &&
				The.Players.Human.Enemy != null && !The.Players.Human.Enemy.IsUnlocked (entry)) {
				continue;
			}
			MonsterConfig monsterConfig = MonstersSetup.GetMonsterConfig (entry);
			if (monsterConfig == null || monsterConfig.InitialPollSize <= 0) {
				continue;
			}
			UnitPrefabConfig monsterSprite = PrefabLibrary.GetMonsterPrefabConfig (entry);
			if (monsterSprite == null) {
				continue;
			}
			// Each pass creates an instance without reuse and returns it to the pool at once, e.g.
			// InitialPollSize 3 gives three passes with the pool growing 1, 2, 3.
			while (!Pool.ContainsKey (monsterSprite.transform) || Pool [monsterSprite.transform].Count < monsterConfig.InitialPollSize) {
				Transform newTransform = InstantiateInternal (monsterSprite.transform, Vector3.zero, Quaternion.identity, false, true);
				if (newTransform == null || purged) {
					break;
				}
				newTransform.GetComponent<Animator> ().enabled = false;
				NetworkDestroy (newTransform.gameObject);
			}
		}
	}

	public static void HideAll ()
	{
		// Keys are copied because destroying removes entries from LiveObjects during the loop.
		foreach (Transform item in new List<Transform> (LiveObjects.Keys)) {
			HideObject (item);
			NetworkDestroy (item.gameObject);
		}
	}

	public static Transform Instantiate (Transform prefab)
	{
		return InstantiateInternal (prefab, Vector3.zero, Quaternion.identity, false, false);
	}

	public static Transform Instantiate (Transform prefab, Vector3 position, Quaternion rotation)
	{
		return InstantiateInternal (prefab, position, rotation, false, false);
	}

	public static Transform NetworkInstantiate (Transform prefab, Vector3 position, Quaternion rotation)
	{
		return InstantiateInternal (prefab, position, rotation, NetworkLogic.IsNetworkGame (), false);
	}

	public static Transform NetworkInstantiate (Transform prefab)
	{
		return InstantiateInternal (prefab, Vector3.zero, Quaternion.identity, NetworkLogic.IsNetworkGame (), false);
	}

	static Transform InstantiateInternal (Transform prefab, Vector3 position, Quaternion rotation, bool network, bool instantPool = false)
	{
		Transform result = null;
		if (UsePool && !network) {
			List<Transform> pooledItems;
			if (!Pool.TryGetValue (prefab, out pooledItems)) {
				pooledItems = new List<Transform> ();
				Pool.Add (prefab, pooledItems);
			}
			// Takes the last pooled item, which removes in constant time; prewarm calls
			// (instantPool) always create new.
			if (!instantPool && pooledItems.Count > 0) {
				int index = pooledItems.Count - 1;
				result = pooledItems [index];
				pooledItems.RemoveAt (index);
				result.transform.position = position;
				result.transform.rotation = rotation;
				PrepareForLive (result, prefab, false);
				return result;
			}
		}
		if (network) {
			result = NetworkLogic.NetworkInstantiate (prefab, position, rotation);
		} else {
			result = UnityEngine.Object.Instantiate (prefab, position, rotation)as Transform;
		}
		if (UsePool && !network) {
			// Pooled instances survive scene loads.
			UnityEngine.Object.DontDestroyOnLoad (result.gameObject);
			Prefabs [result] = prefab;
			Dictionary<Renderer, bool> dummy = new Dictionary<Renderer, bool> ();
			VisibleRenderers.Add (result, dummy);
			Renderer[] renderers = result.GetComponentsInChildren<Renderer> (true);
			foreach (Renderer renderer in renderers) {
				dummy.Add (renderer, renderer.enabled);
			}
			instatiateCount++;
			PrepareForLive (result, prefab, instantPool);
			// E.g. the 101st creation triggers Purge.
			if (instatiateCount > Limit) {
				Purge (prefab);
			}
		}
		return result;
	}

	static void PrepareForLive (Transform result, Transform prefab, bool instantPool)
	{
		foreach (KeyValuePair<Renderer, bool> entry in VisibleRenderers[result]) {
			if (entry.Key != null) {
				entry.Key.enabled = entry.Value;
			}
		}
		LiveObjects.Add (result, prefab);
		// -1000 ranks prewarmed instances as oldest, so Purge evicts them first.
		LastUsage [result] = instantPool ? -1000 : Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Considers only idle pooled instances, sorts them by last use ascending and destroys the
	/// oldest one; with none idle nothing happens.
	/// </summary>
	static void Purge (Transform forTheKing)
	{
		List<Transform> allObjects = new List<Transform> ();
		foreach (KeyValuePair<Transform, List<Transform>> p in Pool) {
			foreach (Transform t in p.Value) {
				allObjects.Add (t);
			}
		}
		if (allObjects.Count > 0) {
			allObjects.Sort (delegate(Transform a, Transform b) {
				return LastUsage[a].CompareTo (LastUsage[b]);
			});
			Transform toRemove = allObjects [0];
			RemoveFromPool (Prefabs [toRemove], toRemove);
			purged = true;
		}
	}

	static void HideObject (Transform obj)
	{
		Monster monster = obj.GetComponent<Monster> ();
		if (monster != null) {
			monster.DestroyForPool ();
		}
		HealthBar healthBar = obj.GetComponent<HealthBar> ();
		if (healthBar != null) {
			healthBar.SetVisible (false);
		}
		foreach (var entry in VisibleRenderers[obj]) {
			if (entry.Key != null) {
				entry.Key.enabled = false;
			}
		}
		// Each hide adds another "Pool" prefix to the name.
		obj.name = "Pool" + obj.name;
	}

	public static void Destroy (GameObject go)
	{
		DestroyInternal (go, false);
	}

	public static void NetworkDestroy (GameObject go)
	{
		DestroyInternal (go, true);
	}

	static void DestroyInternal (GameObject go, bool network)
	{
		// Instances handed out by the pool go back to their prefab's list hidden; anything else is
		// really destroyed.
		if (LiveObjects.ContainsKey (go.transform)) {
			Transform prefab = LiveObjects [go.transform];
			Pool[prefab].Add (go.transform);
			LiveObjects.Remove (go.transform);
			HideObject (go.transform);
		} else {
			if (network) {
				NetworkLogic.NetworkDestroy (go);
			} else {
				UnityEngine.Object.Destroy (go);
			}
		}
	}

	static void RemoveFromPool (Transform prefab, Transform transform)
	{
		// Decrements the creation count so the slot counts toward Limit again.
		instatiateCount--;
		Pool [prefab].Remove (transform);
		UnityEngine.Object.Destroy (transform.gameObject);
	}

	public static void Clear ()
	{
		foreach (var entry in Pool) {
			// The list is copied because RemoveFromPool removes from it; only idle instances are
			// destroyed, and handed-out ones are untouched.
			foreach (var item in new List<Transform>(entry.Value)) {
				RemoveFromPool (entry.Key, item);
			}
		}
	}
}
