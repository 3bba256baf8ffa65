/*
 * Flag bits; Any (0x77) sets all six single bits, and AnyDamage omits StealUnitEffect.
 */
using System;

[Flags]
public enum DamageEffect
{
	None = 0x0,
	Blood = 0x1,
	Fire = 0x2,
	Sparks = 0x4,
	StealUnitEffect = 0x10,
	PoisonBlood = 0x20,
	WoodSparks = 0x40,
	Any = 0x77,
	AnyDamage = 0x67,
	AnyBulletDamage = 0x65
}
