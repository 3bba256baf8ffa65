/*
 * Removes its GameObject at startup when the current platform is on the NotForPlatform list or the
 * detected quality lies outside the MinQuality to MaxQuality range.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatformFilter : MonoBehaviour
{
	public List<BuildTargetGroupDaldeRio> NotForPlatform;

	public Quality MinQuality;

	public Quality MaxQuality = Quality.Fantastic;

	private void Awake()
	{
		Quality qualityLevel = QualityDetection.GetQualityLevel();
		if (!FitPlatform(GlobalSetup.Platform) || !FitQuality(qualityLevel))
		{
			// Unity's Destroy is deferred, so the object is only removed at the end of the current
			// frame.
			Destroy(gameObject);
		}
	}

	public bool FitPlatform(BuildTargetGroupDaldeRio platform)
	{
		foreach (BuildTargetGroupDaldeRio buildTargetGroupDaldeRio in NotForPlatform)
		{
			if (platform == buildTargetGroupDaldeRio)
			{
				return false;
			}
		}
		return true;
	}

	public bool FitPlatformAndQuality(BuildTargetGroupDaldeRio platform)
	{
		foreach (BuildTargetGroupDaldeRio item in NotForPlatform)
		{
			if (item == platform)
			{
				return false;
			}
		}
		return true;
	}

	public bool FitQuality(Quality current)
	{
		// Both bounds are inclusive; if MinQuality is set above MaxQuality, no quality level fits.
		if (current >= MinQuality)
		{
			return current <= MaxQuality;
		}
		return false;
	}

	public bool FitMaxAllowedQuality(Quality maxQuality)
	{
		// True when the given ceiling is not below MinQuality.
		return MinQuality <= maxQuality;
	}
}
