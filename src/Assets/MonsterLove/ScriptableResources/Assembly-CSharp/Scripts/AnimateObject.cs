/*
 * Plain holder pairing an animated object and an arrow with an input-blocked flag.
 */
using UnityEngine;

internal class AnimateObject
{
	public GameObject animateObject;

	public GameObject Arrow;

	public bool inputBlocked;
}
