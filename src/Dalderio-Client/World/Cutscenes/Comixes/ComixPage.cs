/*
 * Plain component for a comic page that exposes the page's balloon object.
 */
using UnityEngine;

public class ComixPage : MonoBehaviour {

    public GameObject Baloon;
}
