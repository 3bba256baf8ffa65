/*
 * Combines sprite mesh parameters into a value key whose equality and hash use the same twelve
 * fields, so it can key a dictionary. The constructor rounds fill amount and color channels to
 * coarse steps, so nearly equal values produce equal keys.
 */
using System;
using UnityEngine;

internal class MeshKey
{
	/// <summary>
	/// Fill is stored in 200 steps: 0.5 gives 100 and 0.503 gives 101.
	/// </summary>
	private const int FillSteps = 200;
	/// <summary>
	/// Channels in 0..1 round to 0..5: 0.75 and 0.85 both give 4.
	/// </summary>
	private const int ColorSteps = 5;
	private string saveSpriteName;
	private UISprite.Type spriteType;
	private int saveFillAmount;
	private int r;
	private int g;
	private int b;
	private int a;
	private int width;
	private int height;		
	private UIWidget.Pivot pivot;
	private UISprite.FillDirection fillDirection;
	private bool invert;
	
	public MeshKey(string saveSpriteName, UISprite.Type spriteType, float saveFillAmount, Color color, int width, int height, UIWidget.Pivot pivot, UISprite.FillDirection fillDirection, bool invert) {
		this.saveSpriteName = saveSpriteName;
		this.spriteType = spriteType;
		this.saveFillAmount = Mathf.RoundToInt(saveFillAmount * FillSteps);
		this.r = Mathf.RoundToInt(color.r * ColorSteps);
		this.g = Mathf.RoundToInt(color.g * ColorSteps);
		this.b = Mathf.RoundToInt(color.b * ColorSteps);
		this.a = Mathf.RoundToInt(color.a * ColorSteps);
		this.width = width;
		this.height = height;
		
		this.pivot = pivot;
		this.fillDirection = fillDirection;
		this.invert = invert;
	}
	
	protected bool Equals(MeshKey other) {
		return string.Equals(saveSpriteName, other.saveSpriteName) && this.spriteType.Equals(other.spriteType) 
										&& this.saveFillAmount == other.saveFillAmount && this.r == other.r && this.g == other.g && this.b == other.b && this.a == other.a && width == other.width && height == other.height && this.pivot.Equals(other.pivot) && this.fillDirection.Equals(other.fillDirection) && invert.Equals(other.invert);
	}
	
	public override bool Equals(object obj) {
		if (ReferenceEquals(null, obj)) return false;
		if (ReferenceEquals(this, obj)) return true;
		// An exact type match is required, so a MeshKey never equals an instance of a subclass.
		if (obj.GetType() != this.GetType()) return false;
		return Equals((MeshKey) obj);
	}
	
	public override int GetHashCode() {
		unchecked {
			// Each field is folded in by multiplying by 397 and XORing; unchecked lets the
			// multiplication wrap around instead of throwing.
			int hashCode = (saveSpriteName != null ? saveSpriteName.GetHashCode() : 0);
			hashCode = (hashCode*397) ^ spriteType.GetHashCode();
			hashCode = (hashCode*397) ^ saveFillAmount;
			hashCode = (hashCode*397) ^ r;
			hashCode = (hashCode*397) ^ g;
			hashCode = (hashCode*397) ^ b;
			hashCode = (hashCode*397) ^ a;
			hashCode = (hashCode*397) ^ width;
			hashCode = (hashCode*397) ^ height;
			hashCode = (hashCode*397) ^ pivot.GetHashCode();
			hashCode = (hashCode*397) ^ fillDirection.GetHashCode();
			hashCode = (hashCode*397) ^ invert.GetHashCode();
			return hashCode;
		}
	}

	public override string ToString ()
	{
		// Prints the stored, already rounded values, so a fill of 0.5 shows as 100.
		return string.Format ("SaveSpriteName: {0}, SpriteType: {1}, SaveFillAmount: {2}, R: {3}, G: {4}, B: {5}, A: {6}, Width: {7}, Height: {8}, Pivot: {9}, FillDirection: {10}, Invert: {11}", saveSpriteName, spriteType, saveFillAmount, r, g, b, a, width, height,  pivot, fillDirection, invert);
	}
}
