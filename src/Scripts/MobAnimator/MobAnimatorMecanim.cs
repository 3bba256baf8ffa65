/*
 * Drives a Mecanim Animator. Each state setter and call first passes through the networked base
 * class, then writes the matching Animator parameter. Optional RandomParam settings feed random
 * floats into the death, idle and cast parameters and reroll them on timers. Named events recorded
 * by ShotEvent are consumed one at a time by GetEvent. The Animator is fetched in Awake because
 * Start, ManualStart and every setter use it. Reset clears all state and, for a dead mob, quickly
 * runs the animator back out of death.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class RandomWeight
{
	public int weight;

	public float value;

	public string stringValue;
}

public class MobAnimatorMecanim : MobAnimatorNetwork
{
	/// <summary>
	/// Hashes of full state paths on the base layer, for comparison against CurrentState, which
	/// reports layer 0's state hash.
	/// </summary>
	public static int idleState = Animator.StringToHash("Base Layer.Idle");
	public static int walkState = Animator.StringToHash("Base Layer.Walk");
	public static int shootState = Animator.StringToHash("Base Layer.Shoot");
	public static int castingState = Animator.StringToHash("Base Layer.Casting");
	public static int aimState = Animator.StringToHash("Base Layer.Aim");
	public static int deathState = Animator.StringToHash("Base Layer.Death");
	public static int grenadeState = Animator.StringToHash("Base Layer.Grenade");
	public static int rapidShotState = Animator.StringToHash("Base Layer.RapidShot");

	/// <summary>
	/// Hash of the HitEvent parameter, for use with GetFloat(int).
	/// </summary>
	public static int HitEvent = Animator.StringToHash("HitEvent");
	
	public RandomParam randomDeath;
	public RandomParam randomIdle;
	public RandomParam randomCast;

	private Animator anim;

	/// <summary>
	/// aimSpeed becomes 0.2 once a non-null aim point is set. After that, aimPercent climbs by 0.2
	/// per second and is capped at 1, so it reaches 1 after about 5 seconds.
	/// </summary>
	private Vector3? aimLocation;
	private float aimPercent = 0;
	private float aimSpeed = 0;

	void Start()
	{
		anim.SetBool("Idle", true);
		randomDeath.Init();
		randomIdle.Init();
		randomCast.Init();
	}

	public override void ManualStart(Monster monster, Attackable attackable1, MobAnimator parent)
	{
		base.ManualStart(monster, attackable1, parent);
		// Layer 1, when the controller has one, gets full weight.
		if (anim.layerCount > 1) {
			anim.SetLayerWeight(1, 1);
		}
	}

	public override int CurrentState {
		get {
			return anim.GetCurrentAnimatorStateInfo(0).nameHash;
		}
	}

	public override void WalkType(SpellKind spell)
	{
		base.WalkType (spell);
		anim.SetInteger("WalkType", (int)spell);
	}

	public override bool SeeTarget {
		set {
			base.SeeTarget = value;
			anim.SetBool("See enemy", value);
		}
	}
	
	public override bool Walking {
		set {
			base.Walking = value;
			anim.SetBool("Walking", value);
		}
	}
	
	public override bool Running {
		set {
			base.Running = value;
			anim.SetBool("Running", value);
		}
	}
	
	public override bool Idle {
		set {
			base.Idle = value;
			anim.SetBool("Idle", value);
		}
	}

	public override bool Death {
		set {
			base.Death = value;
			// The random value is written before the Death bool, so the death transition reads the
			// new value.
			if (randomDeath != null && randomDeath.type != RandomParam.TYPE_NONE && value) {
				float v = randomDeath.GetValue();
				anim.SetFloat(randomDeath.paramName, v);
			}
			anim.SetBool("Death", value);
		}
	}

	public override void UnderEffect(SpellKind effect, bool isUnderEffect)
	{
		base.UnderEffect(effect, isUnderEffect);
		anim.SetBool("UnderEffect", isUnderEffect);
		anim.SetInteger("EffectType", (int)effect);
	}

	public override void Casting(SpellKind spell, bool isShooting)
	{
		base.Casting(spell, isShooting);

		// The random value is written before the Casting bool, so the transition into casting
		// already sees it.
		if (randomCast != null && randomCast.type != RandomParam.TYPE_NONE && isShooting) {
			anim.SetFloat(randomCast.paramName, randomCast.GetValue());
		}

		anim.SetBool("Casting", isShooting);
		if (isShooting) {
			// ShootingType is written by Casting, Shooting and CurrentSpell alike, so the latest
			// of these calls decides its value.
			anim.SetInteger("ShootingType", (int)spell);
		}
	}
	
	public override void Shooting(SpellKind spell, bool isShooting, Attackable target)
	{
		base.Shooting(spell, isShooting, target);
		anim.SetBool("Shooting", isShooting);
		if (isShooting) {
			anim.SetInteger("ShootingType", (int)spell);
		}
	}

	public override void CurrentSpell(SpellKind spell)
	{
		base.CurrentSpell(spell);
		anim.SetInteger("ShootingType", (int)spell);
	}

	public override bool IsFading()
	{
		// True while layer 0 is in a transition between states.
		return anim.IsInTransition(0);
	}

	private void Awake()
	{
		anim = GetComponent<Animator>();
	}

	public override void AimAt (Vector3? target)
	{
		aimLocation = target;
		if (aimLocation != null) {
			aimSpeed = 0.2f;
		}
		base.AimAt (target);
	}

	private void Update()
	{
		if (aimSpeed > 0.01f) {
			aimPercent += Time.deltaTime * aimSpeed;
			if (aimPercent > 1) {
				aimPercent = 1;
			}
		}

		// update random params when timer ended
		if (randomIdle != null && randomIdle.type != RandomParam.TYPE_NONE && randomIdle.updateTimer.IsEnded()) {
			float v = randomIdle.GetValue();
			anim.SetFloat(randomIdle.paramName, v);
			randomIdle.updateTimer = new Timer(randomIdle.interval);
		}

		if (randomCast != null && randomCast.type != RandomParam.TYPE_NONE && randomCast.updateTimer.IsEnded()) {
			anim.SetFloat(randomCast.paramName, randomCast.GetValue());
			randomCast.updateTimer = new Timer(randomCast.interval);
		}

		if (randomDeath != null && randomDeath.type != RandomParam.TYPE_NONE && randomDeath.updateTimer.IsEnded()) {
			anim.SetFloat(randomDeath.paramName, randomDeath.GetValue());
			randomDeath.updateTimer = new Timer(randomDeath.interval);
		}
	}

	public override float GetFloat(int hash)
	{
		return anim.GetFloat(hash);
	}

	public override float GetFloat(string s)
	{
		// An empty parameter name throws, and the message includes this object's name.
		if (s == string.Empty) {
			throw new System.Exception("param is empty at " + name);
		}
		return anim.GetFloat(s);
	}

	public override bool FitsFloat(string paramName, float value)
	{
		// True when the Animator float is at least the given value; for example, 0.5 fits a
		// threshold of 0.3.
		return GetFloat(paramName) >= value;
	}

	/// <summary>
	/// First clears every flag through the overriding setters, which also replicate through the
	/// network base when this side owns the object.
	/// </summary>
	public override IEnumerator Reset ()
	{
		Shooting(SpellKind.None, false, null);
		Idle = true;
		WalkType(SpellKind.None);
		SeeTarget = false;
		Walking = false;
		Running = false;
		UnderEffect(SpellKind.None, false);
		Casting(SpellKind.None, false);
		anim.SetInteger("ShootingType", (int)0);
		ManualReset();

		// A dead mob needs its animator run back out of the death state. Culling is turned off and
		// the animator is switched on and run at ten times speed for one second, so about ten
		// seconds of animation play through the Reset transition. Normal speed returns, the Reset
		// flag is cleared, and after one frame culling is restored. Finally the Animator and this
		// component are both disabled.
		if (anim.GetBool("Death")) {
			anim.SetBool("Death", false);
			anim.SetBool("Reset", true);
			AnimatorCullingMode originalCullingMode = anim.cullingMode;
			anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
			anim.enabled = true;
			anim.speed = 10;
			yield return new WaitForSeconds(1.0f);
			anim.speed = 1;
			anim.SetBool("Reset", false);

			yield return null;

			anim.cullingMode = originalCullingMode;
			anim.enabled = false;

			enabled = false;
		}

		// FinishReset is called in both cases, after the death rewind has finished when there was
		// one.
		if (monster != null) {
			monster.FinishReset();
		}
	}

	/// <summary>
	/// Returns whether the event is pending and consumes it.
	/// </summary>
	public override bool GetEvent(string eventName)
	{
		if (events.ContainsKey(eventName)) {
			events.Remove(eventName);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Records a named event. Repeats that arrive before GetEvent consumes it collapse into a
	/// single pending event.
	/// </summary>
	public void ShotEvent(string param) {
		if (!events.ContainsKey(param)) {
			events.Add(param, true);
		}
	}

	/// <summary>
	/// Only the keys matter; each key marks one pending event.
	/// </summary>
	Dictionary<string, bool> events = new Dictionary<string, bool>();
}
