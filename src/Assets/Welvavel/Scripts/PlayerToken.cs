/*
 * Holds a player token string, empty by default, and labels it in ToString.
 */
using UnityEngine;

class PlayerToken
{
	public string playerToken = string.Empty; 

	public override string ToString ()
	{
		return string.Format ("PlayerToken: {0}", this.playerToken);
	}
	
}
