/*
 * Draws a segmented health bar above a unit, with an energy or bullet bar below it. Each bar is a
 * pair of instantiated planes, a coloured fill and a black remainder, whose widths split the
 * configured bar width. ManualStart loads the planes, picking red, green or gray by the local
 * player's relation to the owner. After that, LateUpdate resizes and places them each frame.
 * SetOffset lets a stacking caller anchor the bar to another transform, and listeners, when set,
 * get the raw percentages.
 */
using System;
using UnityEngine;

[RequireComponent(typeof (Attackable))]
public class HealthBar : Script
{
	/// <summary>
	/// Health is drawn in eighths, and this is also the reference count used in the energy bar
	/// maths.
	/// </summary>
	private const float BarSegmenCount = 8f;

	/// <summary>
	/// The energy segment count starts at 8 and becomes the unit's MaxEnergy while bullets are
	/// shown.
	/// </summary>
	private float energyBarSegmenCount;

	internal bool visible;

	internal Attackable attackable;

	private bool needEnergy;

	private Vector3 offset;

	private GameObject leftPlane;

	private GameObject rightPlane;

	internal HPListener hpListener;

	internal EnergyListener energyListener;

	private GameObject leftPlaneEnergy;

	private GameObject rightPlaneEnergy;

	private Vector3 origin;

	private UnitLevelConfig config;

	private Transform unit;

	private Vector3 energyOffset;

	private int totalCount;

	private float currentHpSegment;

	private float currentEnergySegment;

	/// <summary>
	/// Only planes that already exist are touched, so this can run before ManualStart; the stored
	/// flag still gates later updates.
	/// </summary>
	public void SetVisible(bool aVisible)
	{
		visible = aVisible;
		if (leftPlane != null)
		{
			leftPlane.SetActive(aVisible);
			rightPlane.SetActive(aVisible);
		}
		if (leftPlane != null)
		{
			leftPlane.renderer.enabled = aVisible;
			rightPlane.renderer.enabled = aVisible;
		}
		if (leftPlaneEnergy != null)
		{
			leftPlaneEnergy.renderer.enabled = aVisible;
			rightPlaneEnergy.renderer.enabled = aVisible;
		}
		if (leftPlaneEnergy != null)
		{
			leftPlaneEnergy.SetActive(aVisible);
			rightPlaneEnergy.SetActive(aVisible);
		}
	}

/// <summary>
/// Resource path of the fill plane currently loaded; used to replace the planes when the unit's
/// relation to the local player changes.
/// </summary>
private string healthBar;

internal void ManualStart() 
{ 
   // -1 forces the first UpdateBarSize to rescale, because drawn fractions are compared against
   // it.
   currentHpSegment = -1;
   currentEnergySegment = -1;
	energyBarSegmenCount = BarSegmenCount;
   SetVisible(true);
   attackable = this.GetComponentAssert<Attackable>();
   {
       config = attackable.config;
       origin = config.HealthBarOffset;
       needEnergy = (config.MaxEnergy > float.Epsilon);
       ClearOffset();

       // The energy bar sits one bar height below the health bar.
       energyOffset = new Vector3(0, -(config.HealthBarSize.y * 1), 0);
       string healthBarName;
       if (The.Players.Local.IsEnemy(attackable.player))
           healthBarName = "HealthBar/HealthBarRed";
       else if (The.Players.Local.IsFriend(attackable.player))
           healthBarName = "HealthBar/HealthBarGreen";
       else
           healthBarName = "HealthBar/HealthBarGray";

       // On a repeated ManualStart with a different colour, the old planes are destroyed so that
       // new ones load below; the same colour reuses them.
       if (healthBar != healthBarName)
       {
           if (leftPlane != null)
               Destroy(leftPlane);
           if (rightPlane != null)
               Destroy(rightPlane);
           leftPlane = null;
           rightPlane = null;

           healthBar = healthBarName;
       }

	   if (leftPlane == null)
	   {
           leftPlane = Instantiate(Resources.Load(healthBarName, typeof(GameObject))) as GameObject;
		   leftPlane.name = transform.name + " Green";
	   }
	   if (rightPlane == null)
	   {
           rightPlane = Instantiate(Resources.Load("HealthBar/HealthBarBlack", typeof(GameObject))) as GameObject;
		   rightPlane.name = transform.name + " Red";
	   }
	   // Bullet units get tiled bullet art and others a plain energy bar; energy planes that
	   // already exist are kept.
	   if (needEnergy) 
       {
		   if (attackable.ShowBullets)
		   {
			   if (leftPlaneEnergy == null)
			   {
                   leftPlaneEnergy = Instantiate(Resources.Load("HealthBar/BulletBarBlue", typeof(GameObject))) as GameObject;
				   leftPlaneEnergy.name = transform.name + " Blue";
			   }
			   if (rightPlaneEnergy == null)
			   {
                   rightPlaneEnergy = Instantiate(Resources.Load("HealthBar/BulletBarBlack", typeof(GameObject))) as GameObject;
				   rightPlaneEnergy.name = transform.name + " Black";
			   }
		   }
		   else
		   {
			   if (leftPlaneEnergy == null)
			   {
                   leftPlaneEnergy = Instantiate(Resources.Load("HealthBar/EnergyBarBlue", typeof(GameObject))) as GameObject;
				   leftPlaneEnergy.name = transform.name + " Blue";
			   }
			   if (rightPlaneEnergy == null)
			   {
				   rightPlaneEnergy = Instantiate(Resources.Load("HealthBar/EnergyBarBlack", typeof(GameObject))) as GameObject;
				   rightPlaneEnergy.name = transform.name + " Black";
			   }
		   }
       }
       UpdateBarSize();
   }
}

	/// <summary>
	/// When the bar should not show, everything is hidden. Otherwise health is snapped to a segment
	/// and the planes are rescaled only when that segment changes. They are always repositioned,
	/// because the unit moves.
	/// </summary>
	private void UpdateBarSize()
	{
		if (ShowHealthbar() && unit != null && visible)
		{
			float hp = attackable.HpPercent;
			if (hpListener != null)
			{
				hpListener.updateHp(attackable.HpPercent);
			}
			// Example: 30% health gives Ceil(2.4)/8 = 0.375, so the fill is 0.375 and the black
			// remainder is 0.625.
			float localHP = GetHpSegment(hp);
			float hpPercent = localHP;
			float hpReversedPercent = 1f - localHP;
			leftPlane.renderer.enabled = visible;
			rightPlane.renderer.enabled = visible;
			if (localHP != currentHpSegment)
			{
				currentHpSegment = localHP;
				leftPlane.transform.localScale = new Vector3(config.HealthBarSize.x * hpPercent, config.HealthBarSize.y, 0f);
				rightPlane.transform.localScale = new Vector3(config.HealthBarSize.x * hpReversedPercent, config.HealthBarSize.y, 0f);
				// The fill texture is scaled to the fraction and offset by the rest, which shows
				// the texture's right-hand part cropped rather than squashed.
				leftPlane.transform.renderer.material.mainTextureScale = new Vector2(hpPercent, 1f);
				leftPlane.transform.renderer.material.mainTextureOffset = new Vector2(1f - hpPercent, 0f);
				rightPlane.transform.renderer.material.mainTextureScale = new Vector2(hpReversedPercent, 1f);
			}
            // Each plane is centred so the pair spans the whole width. With width 1 and fill 0.75,
            // the fill covers -0.5 to 0.25 and the black part 0.25 to 0.5 around the rotated
            // anchor, split along world x.
            leftPlane.transform.position = unit.transform.position
                + unit.rotation * (origin + offset) - new Vector3(config.HealthBarSize.x * hpReversedPercent / 2f, 0f, 0f);
			rightPlane.transform.position = unit.transform.position
                + unit.rotation * (origin + offset) + new Vector3(config.HealthBarSize.x * hpPercent / 2f, 0f, 0f);
			if (needEnergy)
			{
                float energy = attackable.EnergyPercent;
				if (energyListener != null)
				{
                    energyListener.updateEnergy(attackable.EnergyPercent);
				}
				float localEnergy = GetEnergySegment(energy);
				float percentEnergy = localEnergy;
				float percentReversedEnergy = 1f - localEnergy;
                if (attackable.config.MaxEnergy > float.Epsilon)
				{
					leftPlaneEnergy.renderer.enabled = visible;
					rightPlaneEnergy.renderer.enabled = visible;
				}
				// In the bullet maths below, the count ratio and this coefficient cancel, so
				// bullet widths come out as HealthBarSize.x times the fraction at a fixed height
				// of 0.25.
				float barFittingCoefficient = energyBarSegmenCount / BarSegmenCount;
                if (Math.Abs(localEnergy - currentEnergySegment) > 0.0001f)
				{
					currentEnergySegment = localEnergy;
					if (attackable.ShowBullets)
					{
                        
						leftPlaneEnergy.transform.localScale = new Vector3(config.HealthBarSize.x * percentEnergy * energyBarSegmenCount / BarSegmenCount / barFittingCoefficient, 0.25F, 0f);
						rightPlaneEnergy.transform.localScale = new Vector3(config.HealthBarSize.x * percentReversedEnergy * energyBarSegmenCount / BarSegmenCount / barFittingCoefficient, 0.25F, 0f);
						// The texture repeats once per bullet: 5 bullets at 0.4 tile it twice on
						// the fill, and the negative sign mirrors the tiling.
						leftPlaneEnergy.transform.renderer.material.mainTextureScale = new Vector2(-energyBarSegmenCount * percentEnergy, 1f);
						leftPlaneEnergy.transform.renderer.material.mainTextureOffset = new Vector2(0f, 0f);
						rightPlaneEnergy.transform.renderer.material.mainTextureScale = new Vector2(-energyBarSegmenCount * percentReversedEnergy, 1f);
					}
                    else
					{
						leftPlaneEnergy.transform.localScale = new Vector3(config.HealthBarSize.x * percentEnergy, config.HealthBarSize.y, 0f);
						rightPlaneEnergy.transform.localScale = new Vector3(config.HealthBarSize.x * percentReversedEnergy, config.HealthBarSize.y, 0f);
						leftPlaneEnergy.transform.renderer.material.mainTextureScale = new Vector2(percentEnergy, 1f);
						leftPlaneEnergy.transform.renderer.material.mainTextureOffset = new Vector2(1f - percentEnergy, 0f);
						rightPlaneEnergy.transform.renderer.material.mainTextureScale = new Vector2(percentReversedEnergy, 1f);
					}
				}
				if (attackable.ShowBullets)
				{
                    leftPlaneEnergy.transform.position = unit.transform.position
                        + unit.rotation * (origin + offset + energyOffset) - new Vector3(config.HealthBarSize.x * percentReversedEnergy * (energyBarSegmenCount / BarSegmenCount) / 2.0F / barFittingCoefficient, 0f, 0f);
                    rightPlaneEnergy.transform.position = unit.transform.position
                        + unit.rotation * (origin + offset + energyOffset) + new Vector3(config.HealthBarSize.x * percentEnergy * (energyBarSegmenCount / BarSegmenCount) / 2.0F / barFittingCoefficient, 0f, 0f);
				}
                else
				{
                    leftPlaneEnergy.transform.position = unit.transform.position
                        + unit.rotation * (origin + offset + energyOffset) - new Vector3(config.HealthBarSize.x * percentReversedEnergy / 2f, 0f, 0f);
                    rightPlaneEnergy.transform.position = unit.transform.position
                        + unit.rotation * (origin + offset + energyOffset) + new Vector3(config.HealthBarSize.x * percentEnergy / 2f, 0f, 0f);
				}
			}
		}
		else
		{
			// Only the renderers are turned off; the planes stay active for when the bar is needed
			// again.
			leftPlane.renderer.enabled = false;
			rightPlane.renderer.enabled = false;
			if (needEnergy)
			{
				leftPlaneEnergy.renderer.enabled = false;
				rightPlaneEnergy.renderer.enabled = false;
			}
		}
	}

	/// <summary>
	/// Rounds to the nearest segment. With MaxEnergy 5 and energy 0.46, Round(2.3)/5 = 0.4, which
	/// is two bullets. As a side effect it updates energyBarSegmenCount, which the scaling code
	/// then reads.
	/// </summary>
	private float GetEnergySegment(float energy)
	{
		if (attackable.ShowBullets)
		{
			energyBarSegmenCount = attackable.config.MaxEnergy;
		}
		return Mathf.Round(energy * energyBarSegmenCount) / energyBarSegmenCount;
	}

	/// <summary>
	/// Rounds up, so any health above zero shows at least one eighth: 0.01 gives 0.125.
	/// </summary>
	private float GetHpSegment(float hp)
	{
		return Mathf.Ceil(hp * BarSegmenCount) / BarSegmenCount;
	}

	/// <summary>
	/// Runs after every Update, so the bars follow the unit's final position for the frame; nothing
	/// happens until ManualStart has made the planes.
	/// </summary>
	private void LateUpdate()
	{
		if (leftPlane != null)
		{
			UpdateBarSize();
		}
	}

	/// <summary>
	/// The bar shows for a living unit that the local player can see, with group hiding ignored,
	/// when it is stacked, hurt, short of energy or a hero.
	/// </summary>
	private bool ShowHealthbar()
	{
		return attackable != null && attackable.IsAlive() && attackable.IsVisibleIgnoreGroup() && 
			(totalCount > 1 || (attackable.HP > 0 && attackable.HpPercent < 0.9999f) || 
				attackable.EnergyPercent < 0.9999f || 
				(attackable.monster != null && attackable.monster.IsHero));
	}

	/// <summary>
	/// The planes are separate root objects rather than children, so without this they would
	/// outlive the unit.
	/// </summary>
	private void OnDestroy()
	{
		if (leftPlane != null)
		{
			Destroy(leftPlane);
			Destroy(rightPlane);
		}
		if (leftPlaneEnergy != null)
		{
			Destroy(leftPlaneEnergy);
			Destroy(rightPlaneEnergy);
		}
	}

	/// <summary>
	/// Anchors the bar at a height and returns the height for the next bar: base 0 with bar height
	/// 0.1 and an energy bar gives 0.2. A totalCount above 1 keeps the bar shown even at full
	/// health.
	/// </summary>
	public float SetOffset(Transform _unit, float baseOffset, int totalCount)
	{
        unit = _unit;
		offset = new Vector3(0, baseOffset, 0);
		this.totalCount = totalCount;
		return baseOffset + this.config.HealthBarSize.y * (needEnergy ? 2 : 1);
	}

	public void ClearOffset()
	{
		offset = Vector3.zero;
		totalCount = 1;
        if (transform != null)
        {
            unit = transform;
        }
	}
}
