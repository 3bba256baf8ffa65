/// <summary>
/// Touch usage kinds numbered Free 0 (the default) through GUI 10.
/// </summary>
public enum TouchUsage
{
	Free,
	Scroll,
	MinimapScroll,
	HeroMove,
	HeroMoveByJoystick,
	HeroShoot,
	CustomTouch,
	Spell,
	SignSwitch,
	TwoFingerScroll,
    GUI
}
