/*
 * Behaves like QualityFilter, but adds itself to a shared list in QualityDetection and deactivates
 * or reactivates its GameObject instead of destroying it, so CheckFilter can be called again
 * later.
 */
using UnityEngine;

public class QualityFilterLossless : MonoBehaviour
{

	public Quality MinQuality;
	public Quality MaxQuality = Quality.Fantastic;

	void Awake()
	{
		QualityDetection.QualityFilterLosslessList.Add(this);
		CheckFilter();
	}

	public void CheckFilter()
	{
		var quality = QualityDetection.GetQualityLevel();
		var fit = FitQuality(quality);

		// SetActive is called only when the state would actually change.
		if (gameObject.activeSelf != fit)
			gameObject.SetActive(fit);
	}

	public bool FitQuality(Quality current)
	{
		return (int)current >= (int)MinQuality && (int)current <= (int)MaxQuality;
	}

	public bool FitMaxAllowedQuality(Quality maxQuality)
	{
		return (int)MinQuality <= (int)maxQuality;
	}
}
