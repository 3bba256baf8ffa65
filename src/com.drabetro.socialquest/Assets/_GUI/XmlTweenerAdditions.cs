/*
 * Two NGUI tweeners for XmlSprite that animate its height or width as an integer. Each frame sets
 * the value to from plus factor times (to minus from), rounded. Begin starts from the widget's
 * current size, and a zero or negative duration jumps straight to the target.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(XmlSprite))]
public class XmlTweenHeight : UITweener {
	private XmlSprite mWidget;
	public int from = 100;
	public int to = 100;
	public XmlSprite cachedWidget {
		get {
			if (mWidget == null) {
				// Fetched on first use and reused after that. RequireComponent ensures an
				// XmlSprite is there.
				mWidget = base.GetComponent<XmlSprite>();
			}
			return mWidget;
		}
	}

	public int height {
		get {
			return this.cachedWidget.height;
		}
		set {
			cachedWidget.height = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished) {
		// For a height going from 100 to 200 at factor 0.25, this gives 125. A factor of one third
		// gives 133.33, which rounds to 133.
		this.cachedWidget.height = Mathf.RoundToInt((float)((float)this.from * (1f - factor) + (float)this.to * factor));
	}

	public static XmlTweenHeight Begin(XmlSprite widget, float duration, int height) {
		var tween = UITweener.Begin<XmlTweenHeight>(widget.gameObject, duration);
		tween.from = widget.height;
		tween.to = height;
		if (duration <= 0f) {
			// With no duration, the tween is applied at its end value and disabled, so the size
			// changes at once.
			tween.Sample(1f, true);
			tween.enabled = false;
		}
		return tween;
	}
}

[RequireComponent(typeof(XmlSprite))]
public class XmlTweenWidth : UITweener {
	private XmlSprite mWidget;
	public int from = 100;
	public int to = 100;
	public XmlSprite cachedWidget {
		get {
			if (mWidget == null) {
				mWidget = base.GetComponent<XmlSprite>();
			}
			return mWidget;
		}
	}

	public int width {
		get {
			return this.cachedWidget.width;
		}
		set {
			cachedWidget.width = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished) {
		// Linear interpolation rounded to the nearest integer, the same as the height tween.
		this.cachedWidget.width = Mathf.RoundToInt((float)((float)this.from * (1f - factor) + (float)this.to * factor));
	}

	public static XmlTweenWidth Begin(XmlSprite widget, float duration, int width) {
		var tween = UITweener.Begin<XmlTweenWidth>(widget.gameObject, duration);
		tween.from = widget.width;
		tween.to = width;
		if (duration <= 0f) {
			// With no duration, the tween snaps to the target width and is disabled.
			tween.Sample(1f, true);
			tween.enabled = false;
		}
		return tween;
	}
}
