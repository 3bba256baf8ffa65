/*
 * Delegate type that receives the new screen size and a fullscreen flag.
 */
using UnityEngine;

public delegate void OnScreenSizeChange(Vector2 newScreenSize, bool isFullscreen);
