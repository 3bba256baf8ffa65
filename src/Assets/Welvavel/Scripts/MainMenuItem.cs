/*
 * Tints the object red while the mouse is over it and restores the saved colour on exit; plays
 * sounds on hover and click.
 */
using UnityEngine;

public class MainMenuItem : MonoBehaviour 
{
	private Color original_color;

	public AudioClip hoverSound;
	public AudioClip clickSound;

	void OnMouseEnter()	
	{
		original_color = renderer.material.color;
		renderer.material.color = Color.red;		
		Utils.PlaySound(hoverSound);
	}

	void OnMouseExit()	
	{
		renderer.material.color = original_color;
	}

	void OnMouseDown()
	{
		Utils.PlaySound(clickSound);
	}
}
