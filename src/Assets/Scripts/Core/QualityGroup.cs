using UnityEngine;

// Shows its children only at the qualities that fit (from MinQuality up); the group itself stays active
// so QualityDetection finds it again when the quality changes.
public class QualityGroup : MonoBehaviour
{
	public Quality MinQuality;

	void Awake()
	{
		CheckFilter();
	}

	public void CheckFilter()
	{
		bool fit = FitQuality(QualityDetection.GetQualityLevel());
		foreach (Transform child in transform)
		{
			if (child.gameObject.activeSelf != fit)
				child.gameObject.SetActive(fit);
		}
	}

	public virtual bool FitQuality(Quality current)
	{
		return (int)current >= (int)MinQuality;
	}
}

// A quality group bounded on both sides: from MinQuality up to MaxQuality.
public class QualityGroup2 : QualityGroup
{
	public Quality MaxQuality = Quality.Fantastic;

	public override bool FitQuality(Quality current)
	{
		return base.FitQuality(current) && (int)current <= (int)MaxQuality;
	}
}

// The other way round: shows its children only below MinQuality (the cheap stand-ins of what a QualityGroup shows).
public class InversedQualityGroup : QualityGroup
{
	public override bool FitQuality(Quality current)
	{
		return !base.FitQuality(current);
	}
}
