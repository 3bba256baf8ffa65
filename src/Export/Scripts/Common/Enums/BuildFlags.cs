/*
 * Bit flags combined with |; each member except None sets one bit.
 */
using System;

[Flags]
public enum BuildFlags
{
	None = 0x0,
	Demo = 0x1,
	Minimal = 0x2,
	HideComix = 0x4,
	Cheats = 0x8,
	ShowLogo = 0x10,
	HideStarring = 0x20
}
