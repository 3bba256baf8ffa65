/*
 * Destroys its game object delay seconds after Start.
 */
using UnityEngine;

public class AutoDestroy : MonoBehaviour
{
	public float delay;
	
	private void Start()
	{
		Destroy(gameObject, delay);
	}
}
