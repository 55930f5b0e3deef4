/*
 * A renderable test unit that can swap its skinned mesh for a static idle mesh, recolour itself
 * for the blue or red team, and play an attack through an Animator, a legacy Animation or both.
 * The Animator parameter hashes are static and are computed by the first instance's Awake, so
 * every later unit reuses them.
 */
using System;
using UnityEngine;

public class RenderTestUnit : MonoBehaviour
{
	public SkinnedMeshRenderer mesh    = null;
	public Animator modelAnimator      = null;
	public Animation legacyAnimation   = null;
	public Material blueMaterial       = null;
	public Material redMaterial        = null;
	public Material blueMinimapMaterial = null;
	public Material redMinimapMaterial = null;
	public Renderer minimapRenderer    = null;
	public bool noSkin                 { get; set; }
	public MeshRenderer noSkinIdle     = null;

	public static bool hashesSet       { get; set; }
	public static int animVariationHash { get; set; }
	public static int animAttackHash   { get; set; }
	public static int animIdleHash     { get; set; }
	public static int animCycleHash    { get; set; }

	private void Awake()
	{
		if (!hashesSet) SetAnimHashes();

		if (legacyAnimation != null)
		{
			// The legacy Attack clip plays once, on layer 1 above the lower-layer clips, so the
			// crossfade in AnimateAttack ends after a single play.
			legacyAnimation["Attack"].wrapMode = WrapMode.Once;
			legacyAnimation["Attack"].layer = 1;
		}
	}

	public void SetNoSkin(bool value)
	{
		noSkin = value;

		if (noSkin)
		{
			// No-skin mode only hides the skinned mesh when a replacement idle mesh exists, so
			// units without one stay visible.
			if (noSkinIdle != null)
			{
				noSkinIdle.enabled = true;
				if (mesh != null)
					mesh.enabled = false;
			}
		}
		else
		{
			if (mesh != null)
				mesh.enabled = true;
			if (noSkinIdle != null)
				noSkinIdle.enabled = false;
		}
	}

	public void SetTeamColor(bool blueTeam)
	{
		if (blueTeam)
		{
			if (mesh != null)
				mesh.sharedMaterial = blueMaterial;
			// GetComponentsInChildren also returns this object's own renderers; any renderer with
			// a BlobShadow component keeps its material.
			MeshRenderer[] meshes = GetComponentsInChildren<MeshRenderer>();
			for (int i = 0; i < meshes.Length; ++i)
			{
				if (meshes[i].GetComponent<BlobShadow>() == null)
					meshes[i].sharedMaterial = blueMaterial;
			}

			// minimapRenderer must be assigned for either team.
			minimapRenderer.sharedMaterial = blueMinimapMaterial;
		}
		else
		{
			if (mesh != null)
				mesh.sharedMaterial = redMaterial;
			MeshRenderer[] meshes = GetComponentsInChildren<MeshRenderer>();
			for (int i = 0; i < meshes.Length; ++i)
			{
				if (meshes[i].GetComponent<BlobShadow>() == null)
					meshes[i].sharedMaterial = redMaterial;
			}

			minimapRenderer.sharedMaterial = redMinimapMaterial;
		}
	}



	//Animations
	private static void SetAnimHashes()
	{
		animVariationHash                      = Animator.StringToHash("Variation");
		animAttackHash                         = Animator.StringToHash("Attack");
		animIdleHash                           = Animator.StringToHash("Idle");
		animCycleHash                          = Animator.StringToHash("Cycle");

		hashesSet                              = true;
	}

	public virtual void AnimateAttack()
	{
		if (modelAnimator != null)
		{
			// Random.Range(0, 2) returns 0 or 1, choosing one of two attack variations with equal
			// odds.
			modelAnimator.SetFloat(animVariationHash, UnityEngine.Random.Range(0, 2) == 0 ? 0f : 1f);
			modelAnimator.SetTrigger(animAttackHash);
		}

		if (legacyAnimation != null)
		{
			// Blends into the Attack clip over 0.25 seconds.
			legacyAnimation.CrossFade("Attack", 0.25f);
		}
	}
}
