/*
 * Unity component holding an inspector-editable fade color, gray by default.
 */
using UnityEngine;
class NightLight : MonoBehaviour
{
	public Color FadeColor = Color.gray;
}
