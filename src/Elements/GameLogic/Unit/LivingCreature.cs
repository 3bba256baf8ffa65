/*
 * Works out how visible a unit is to the local player and applies that to its renderers. The
 * factor k is the smallest of player vision, invisibility regions, a forced-hide timer and a group
 * fade. Group hides and forced hides are kept as counters, and group changes fade through a small
 * state machine. Update recomputes k every frame. When k changes, renderers are switched on or
 * off, or, when transparency is allowed, faded through transparent shader variants. ManualAwake
 * resets state, then ManualStart collects the renderers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class LivingCreature : Script
{
	/// <summary>
	/// Default resolves on the next update; ToVisible and ToHidden fade over groupVisionTimer.
	/// </summary>
	private enum GroupVisionState
	{
		Default,
		Visible,
		Hidden,
		ToVisible,
		ToHidden
	}

	private const float GroupShowSpeed = 0.2f;

	private const float GroupHideSpeed = 0.2f;

	internal PlayerClass player;
	
	internal HealthBar healthBar;
	
	/// <summary>
	/// Counts nested group hides. The unit is group-visible only at zero, so each HideForGroup
	/// needs a matching ShowForGroup.
	/// </summary>
	private int invisibilityGroup;
	
	/// <summary>
	/// Any positive count forces k to 0; it is reset only through ClearVisibility or ManualAwake.
	/// </summary>
	private int invisibilityForced;
	
	private Timer invisibilityForcedTimer;
	
	/// <summary>
	/// Maps each fadeable renderer to the shader it uses when fully visible.
	/// </summary>
	private Dictionary<Renderer, Shader> transparentRenderers = new Dictionary<Renderer, Shader>();
	
	internal GraphTraveler graphTraveler;
	
	private List<Renderer> allRenderers = new List<Renderer>();
	
	internal Animator animator;
	
	private List<Renderer> otherRenderers;
	
	private bool isVisibleCached;
	
	/// <summary>
	/// The last applied k; -1 makes the next UpdateVision see a change for any k of 0 or more and
	/// reapply it.
	/// </summary>
	private float kCached = -1f;
	
	/// <summary>
	/// Renderers under an ApplyMaterial override, each with its original material and whether it
	/// was fadeable.
	/// </summary>
	private Dictionary<Renderer, 
	KeyValuePair<Material, bool>> originalMaterials = new Dictionary<Renderer, 
	                                                                 KeyValuePair<Material, bool>>();
	
	private LivingCreature.GroupVisionState groupVisionState = LivingCreature.GroupVisionState.Default;
	
	private Timer groupVisionTimer;
	
	/// <summary>
	/// Scratch list, used to remove entries after looping over collections that must not change
	/// mid-loop.
	/// </summary>
	private List<Renderer> toRemove = new List<Renderer>();
	
	private bool onceAwakeCalled;
	
	/// <summary>
	/// Set once UpdateRenderer has used r.material, which gives a renderer its own material copy
	/// whose alpha may need resetting.
	/// </summary>
	private bool materialInstance;
	
	public abstract bool IsNetworkOwner
	{
		get;
		set;
	}

	public abstract bool IsAlive();
	
	public abstract bool HasCategory(UnitCategory unitCategory);

	public bool IsOwner
	{
		get
		{
			// Outside a network game, every creature counts as locally owned.
			return !NetworkLogic.IsNetworkGame() || this.IsNetworkOwner;
		}
	}

	internal Vector3 Position
	{
		get
		{
			// An enabled traveller supplies the world position; otherwise the traveller's offset
			// is taken off the transform position.
			if (graphTraveler != null && this.graphTraveler.enabled)
			{
				return graphTraveler.WorldPosition;
			}
			return graphTraveler == null ? transform.position : transform.position - graphTraveler.offset;
		}
	}

    /// <summary>
    /// Swaps shader variants on shared materials, and that change reaches every object using those
    /// materials.
    /// </summary>
    public void OnceAwake()
    {
        animator = this.GetComponent<Animator>();
        if (UI.UseMobileShader)
        {
            foreach (Renderer mr in this.GetComponentsInChildren<Renderer>(true))
            {
                if (mr.sharedMaterial != null && The.ui.MobileMonsterShaders.ContainsKey(mr.sharedMaterial.shader))
                {
                    mr.sharedMaterial.shader = The.ui.MobileMonsterShaders[mr.sharedMaterial.shader];
                }
            }
        }
    }

	public void ManualAwake()
	{
        // OnceAwake runs only on the first call; every call resets the fields and replaces the
        // collections.
        if (!onceAwakeCalled)
        {
            onceAwakeCalled = true;
            OnceAwake();
        }
		player = null;
		healthBar = null;
		invisibilityGroup = 0;
		invisibilityForced = 0;
		invisibilityForcedTimer = null;
		graphTraveler = null;
		transparentRenderers = new Dictionary<Renderer, Shader>();
		otherRenderers = new List<Renderer>();
		allRenderers = new List<Renderer>();
		originalMaterials = new Dictionary<Renderer, KeyValuePair<Material, bool>>();
		isVisibleCached = false;
		kCached = -1f;
	}

	public void ManualStart()
	{
		if (animator != null)
		{
			animator.enabled = true;
		}
		UpdateRenderers();
	}

	/// <summary>
	/// Does not refresh visibility; the next Update starts the fade out.
	/// </summary>
	public void HideForGroup()
	{
		invisibilityGroup++;
	}

	/// <summary>
	/// Hides at once: the count zeroes k and the health bar is hidden immediately.
	/// </summary>
	public void HideForced()
	{
		invisibilityForced++;
		if (healthBar != null)
	    {
			healthBar.SetVisible(false);
		}
		
		UpdateVision(false);
	}

	/// <summary>
	/// Fades out over the duration, since the timer's factor falls as it completes; the health bar
	/// hides at once.
	/// </summary>
	public void HideForced(float duration)
	{
		invisibilityForcedTimer = new Timer(duration);
		if (healthBar != null)
		{
			healthBar.SetVisible(false);
		}
		UpdateVision(false);
	}

	/// <summary>
	/// Once the last group hide is undone, the state jumps straight to Visible and skips the fade
	/// in.
	/// </summary>
	public void ShowForGroup(bool immediate)
	{
		invisibilityGroup--;
		if (GroupVisible)
		{
			groupVisionTimer = new Timer(0f);
			groupVisionState = LivingCreature.GroupVisionState.Visible;
			UpdateVision(false);
		}
	}

	public void ClearVisibility()
	{
		invisibilityGroup = 0;
		invisibilityForced = 0;
	}

	public bool IsVisible()
	{
		return isVisibleCached;
	}

	/// <summary>
	/// Used for health bars. It considers only player vision and regions, ignoring group fades and
	/// the forced-hide timer, though a forced-hide count still hides.
	/// </summary>
	public bool IsVisibleIgnoreGroup()
	{
		float vk = GetVisionKIgnoreGroup();
		return vk > 0.0001f;
	}

	public bool IsVisibleInStack()
	{
		return (invisibilityGroup == 0) && (invisibilityForced == 0);
	}

	protected void Update()
	{
		UpdateVision(false);
	}

	/// <summary>
	/// Example: with a timer completion of 0.5, ToHidden returns 1 - 0.5 = 0.5.
	/// </summary>
	private float GetGroupVisionK()
	{
		switch (groupVisionState)
		{
			case LivingCreature.GroupVisionState.Default:
				return 1f;
			case LivingCreature.GroupVisionState.Visible:
				return 1f;
			case LivingCreature.GroupVisionState.Hidden:
				return 0f;
			case LivingCreature.GroupVisionState.ToVisible:
				return groupVisionTimer.GetCompletePercent();
			case LivingCreature.GroupVisionState.ToHidden:
				return 1f - groupVisionTimer.GetCompletePercent();
			default:
				throw new Exception("Unknown groupVisionState value " + groupVisionState);
		}
	}

	private float GetVisionK()
	{
		if (invisibilityForced > 0)
		{
			return 0f;
		}
		float visibleK = The.Players.Local.Vision.GetVisionK(this.transform.position);
		float groupVisionK = GetGroupVisionK();
		float zoneRegionVisionK = The.gameLogic.invisibilityRegions.GetVisibleK(this.transform.position);
		float forceTimerK = invisibilityForcedTimer == null ? 1f : 
			(1f - invisibilityForcedTimer.GetCompletePercent());
		// The smallest factor wins. Without transparency the result snaps, so 0.3 becomes 1 and
		// 0.00005 becomes 0.
		float result = Mathf.Min (visibleK, groupVisionK, zoneRegionVisionK, forceTimerK);
		if (UI.AllowTransaparency)
			return result;
		else
			return result > 0.0001f ? 1 : 0;
	}

	private float GetVisionKIgnoreGroup()
	{
		if (invisibilityForced > 0)
		{
			return 0f;
		}
		float visibleK = The.Players.Local.Vision.GetVisionK(this.transform.position);
		float zoneRegionVisionK = The.gameLogic.invisibilityRegions.GetVisibleK(this.transform.position);
		return Mathf.Min(visibleK, zoneRegionVisionK);
	}

	public void UpdateRenderers()
	{
		this.transparentRenderers.Clear();
		this.otherRenderers.Clear();
		this.allRenderers.Clear();

		foreach (Renderer r in this.GetComponentsInChildren<Renderer>(true))
		{
			this.AddRendererRaw(r);
		}
	}

	/// <summary>
	/// A renderer whose normal shader has a transparent variant is stored with its current shader.
	/// An already transparent one is stored with its normal counterpart. Any other renderer goes to
	/// the on/off list. Returns true when the renderer is fadeable.
	/// </summary>
	private bool AddRendererRaw(Renderer r)
	{
		this.allRenderers.Add(r);
		if (The.ui.TransparentMonsterShaders.ContainsKey(r.sharedMaterial.shader))
		{
			this.transparentRenderers.Add(r, r.sharedMaterial.shader);
			return true;
		}
		else
		{
			Shader normalShader;
			if (The.ui.TransparentMonsterShadersInversed.TryGetValue(r.sharedMaterial.shader, out normalShader))
			{
				this.transparentRenderers.Add(r, normalShader);
				return true;
			}
			this.otherRenderers.Add(r);
		}
		return false;
	}

	/// <summary>
	/// Overrides the material on non-particle renderers whose tag differs from exceptTag. While
	/// overridden, fadeable renderers move to the on/off list, and a renderer already overridden
	/// keeps its first original.
	/// </summary>
	internal void ApplyMaterial(Material material, string exceptTag)
	{
		foreach (Renderer r in this.allRenderers)
		{
			if (!(r == null))
			{
				if (!(r is ParticleSystemRenderer) && !(r is ParticleRenderer) && !(r.tag == exceptTag))
				{
					if (!this.originalMaterials.ContainsKey(r))
					{
						bool inverse;
						if (this.transparentRenderers.ContainsKey(r))
						{
							this.transparentRenderers.Remove(r);
							this.otherRenderers.Add(r);
							inverse = true;
						}
						else 
						{
							inverse = false;
						}
						this.originalMaterials[r] = new KeyValuePair<Material, 
							bool>(r.sharedMaterial, inverse);
						r.sharedMaterial = material;
					}
				}
			}
		}
	}

	/// <summary>
	/// Undoes only the overrides that still show this material and returns fadeable renderers to
	/// their list. It then forces a vision pass so alpha and on/off state are reapplied.
	/// </summary>
	internal void RestoreMaterial(Material material)
	{
		foreach (KeyValuePair<Renderer, KeyValuePair<Material, bool>> entry in this.originalMaterials)
		{
			Renderer r = entry.Key;
			if (!(r == null) && r.sharedMaterial == material)
			{
				r.sharedMaterial = entry.Value.Key;
				if (entry.Value.Value)
				{
					this.transparentRenderers.Add(r, entry.Value.Key.shader);
					this.otherRenderers.Remove(r);
					this.kCached = -1f;
				}
				this.toRemove.Add(r);
			}
		}
		foreach (Renderer r2 in this.toRemove)
		{
			this.originalMaterials.Remove(r2);
		}
		this.toRemove.Clear();
		this.UpdateVision(true);
	}

	public void FixRenreders()
	{
		// With transparency off, alpha left on material copies is set back to 1.
		if (!UI.AllowTransaparency && this.materialInstance)
		{
			foreach (Renderer r in allRenderers)
			{
				if (r != null)
				{
					if (r.sharedMaterial != null)
					{
						Color color = r.sharedMaterial.color;
						color.a = 1f;
						if (r.sharedMaterial.color != color)
						{
							r.sharedMaterial.color = color;
						}
					}
				}
			}
		}
	}

	private void UpdateVision(bool forced = false)
	{	
		// Group fades advance first, so k below reflects this frame's state.
		UpdateVisionStateMachine();
		
		float k = this.GetVisionK();
		if (!forced && Math.Abs(this.kCached - k) < 0.0001f)
		{
			return;
		}
		this.kCached = k;
		this.isVisibleCached = (k > 0.0001f);
		if (!UI.AllowTransaparency)
		{
			foreach (Renderer r in allRenderers)
			{
				if (r != null)
				{	
					r.enabled = k > 0.0001f;
				}
				else
				{
					// Destroyed renderers compare equal to null in Unity; they are collected here
					// and dropped after the loops.
					toRemove.Add(r);
				}
			}
		}
		else
		{
			foreach (KeyValuePair<Renderer, Shader> entry in this.transparentRenderers)
			{
				this.UpdateRenderer(entry.Key, entry.Value, k);
			}
			foreach (Renderer r in otherRenderers)
			{
				if (r != null)
				{
					r.enabled = k > 0.0001f;
				}
				else
				{
					toRemove.Add(r);
				}
			}
		}
		if (toRemove.Count > 0)
		{
			foreach (Renderer r in toRemove)
			{
				allRenderers.Remove(r);
				otherRenderers.Remove(r);
				transparentRenderers.Remove(r);
			}
			toRemove.Clear();
		}
	}
	
	/// <summary>
	/// Reversing a fade part-way gives the new timer 1 minus the completed part, so the reverse
	/// fade can continue from the current level: 30% into hiding passes 0.7.
	/// </summary>
	private void UpdateVisionStateMachine()
	{
		switch (groupVisionState)
		{
			case LivingCreature.GroupVisionState.Default:
				if (GroupVisible)
				{
					groupVisionState = LivingCreature.GroupVisionState.Visible;
				}
				else
				{
					groupVisionState = LivingCreature.GroupVisionState.Hidden;
				}
				break;
			case LivingCreature.GroupVisionState.Visible:
				if (!GroupVisible)
				{
					groupVisionTimer = new Timer(LivingCreature.GroupHideSpeed);
					groupVisionState = LivingCreature.GroupVisionState.ToHidden;
				}
				break;
			case LivingCreature.GroupVisionState.Hidden:
				if (GroupVisible)
				{
					groupVisionTimer = new Timer(LivingCreature.GroupShowSpeed);
					groupVisionState = LivingCreature.GroupVisionState.ToVisible;
				}
				break;
			case LivingCreature.GroupVisionState.ToHidden:
				if (this.groupVisionTimer.IsEnded())
				{
					groupVisionState = LivingCreature.GroupVisionState.Hidden;
				}
				if (GroupVisible)
				{
					groupVisionTimer = new Timer(LivingCreature.GroupShowSpeed, 1f - groupVisionTimer.GetCompletePercent());
					groupVisionState = LivingCreature.GroupVisionState.ToVisible;
				}
				break;
			case LivingCreature.GroupVisionState.ToVisible:
				if (this.groupVisionTimer.IsEnded())
				{
					groupVisionState = LivingCreature.GroupVisionState.Visible;
				}
				if (!this.GroupVisible)
				{
					groupVisionTimer = new Timer(LivingCreature.GroupHideSpeed, 1f - groupVisionTimer.GetCompletePercent());
					this.groupVisionState = LivingCreature.GroupVisionState.ToHidden;
				}
				break;
		}
	}

	private bool GroupVisible
	{
		get
		{
			return this.invisibilityGroup == 0;
		}
	}
	
	/// <summary>
	/// Below 0.0001 the renderer is off. Up to 0.9999 it is on, switched to its transparent shader,
	/// with alpha k. At full visibility, the default shader returns on the shared material.
	/// </summary>
	private void UpdateRenderer(Renderer r, Shader defaultShader, float k)
	{
		if (r == null)
		{
			return;
		}
		if (k < 0.0001f)
		{
			if (r.enabled)
		   {
				r.enabled = false;
			}
       }
       else if (k < 0.9999f)
       {
			if (!r.enabled)
			{
				r.enabled = true;
			}			
			Shader transparentShader;
			if (The.ui.TransparentMonsterShaders.TryGetValue(r.material.shader, out transparentShader))
			{
				r.material.shader = transparentShader;
			}
			if (r.material.shader != defaultShader)
			{
				Color color = r.material.color;
				if (color.a != k)
				{
					color.a = k;
					r.material.color = color;
				}
			}
			materialInstance = true;
        }
        else
		{
			if (!r.enabled)
			{
				r.enabled = true;
			}
            if (r.sharedMaterial.shader != defaultShader)
			{
                r.sharedMaterial.shader = defaultShader;
            }
			if (The.ui.TransparentMonsterShadersInversed.ContainsKey(defaultShader) && materialInstance)
			{
				Color color = r.material.color;
				if (color.a != 1f)
				{
					color.a = 1f;
					r.material.color = color;
				}
			}
        }
    }

	/// <summary>
	/// Registers the renderers of a newly attached object and gives them the last applied k at
	/// once, so they match the unit without waiting for k to change.
	/// </summary>
	public void AddRenderer(Transform added)
	{
		float kCachedLocal = this.kCached;
		foreach (Renderer r in added.GetComponentsInChildren<Renderer>(true))
		{
			if (!this.allRenderers.Contains(r))
			{
				bool inverse = this.AddRendererRaw(r);
				if (!UI.AllowTransaparency)
				{
					r.enabled = kCachedLocal > 0.0001f;
				}
				else if (inverse)
				{
					this.UpdateRenderer(r, this.transparentRenderers[r], kCachedLocal);
				}
				else
				{
					r.enabled = kCachedLocal > 0.0001f;
				}
			}
		}
	}
}
