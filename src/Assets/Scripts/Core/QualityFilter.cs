/*
 * Removes its own GameObject in Awake when the level from QualityDetection.GetQualityLevel falls
 * outside the inclusive MinQuality..MaxQuality range, compared by enum integer value.
 */
using UnityEngine;

public class QualityFilter: MonoBehaviour
{
	public Quality MinQuality;
	public Quality MaxQuality = Quality.Fantastic;
	
	void Awake()
	{
		CheckFilter();
	}

	public void CheckFilter()
	{
		var quality = QualityDetection.GetQualityLevel();
		if (!FitQuality(quality))
			Destroy(gameObject);
	}

	public bool FitQuality(Quality current)
	{
		return (int)current >= (int)MinQuality && (int)current <= (int)MaxQuality;
	}

	/// <summary>
	/// Checks only the lower bound: true when MinQuality does not exceed the given cap, and
	/// MaxQuality is ignored.
	/// </summary>
	public bool FitMaxAllowedQuality(Quality maxQuality)
	{
		return (int)MinQuality <= (int)maxQuality;
	}
}
