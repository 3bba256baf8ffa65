/*
 * Internal listener notified of fullscreen toggles and screen size changes.
 */
using UnityEngine;

internal interface IScreenParamsListener
{
	void OnFullscreenChanged(bool fullscreen);

	void OnScreenSizeChanged();
}
