/*
 * Component exposing an inspector-editable list of Transform references, empty by default.
 */
using System.Collections.Generic;
using UnityEngine;

public class NetworkPrefabs : MonoBehaviour
{
	public List<Transform> prefabLibrary = new List<Transform>();
}
