/*
 * Component exposing a serialized, per-race list of advisor sound configurations.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundsSetup : MonoBehaviour
{
    public List<RacePrefabConfig> Advisor;
}
