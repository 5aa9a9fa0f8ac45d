using UnityEngine;

/// <summary>
/// Wand of the Filumina mod, carried on the leader's chassis; it casts a sparkle effect while the
/// leader calls the family back.
/// </summary>
public class MagicWand : Agent
{
	public override int family { get { return Family.MAGIC_WAND; } }

	public Renderer[] wandRenderers;
	public ParticleSystem castEffect;
	public Transform castEffectBody;

	private int mRenderQueue = 3000;
	private bool mIsCasting;

	public override void OnRegister()
	{
		base.OnRegister();
		mIsCasting = false;
		if (castEffect != null)
		{
			castEffect.Stop(true);
			castEffect.Clear(true);
		}
	}

	public override void OnUnregister()
	{
		StopCasting();
		base.OnUnregister();
	}

	/// <summary>
	/// The chassis mirrors the wand with a negative x scale, which a particle effect does not
	/// follow. The effect's own scale cancels the mirror and a half turn about y points it to the
	/// facing side instead. Call after the chassis flips.
	/// </summary>
	public void ReloadScale()
	{
		if (castEffectBody == null)
			return;

		float face = body.lossyScale.x < 0f ? -1f : 1f;
		castEffectBody.localScale = new Vector3(face, 1f, 1f);
		castEffectBody.localRotation = face < 0f ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.identity;
	}

	/// <summary>
	/// Renderers that share a material keep sharing the one copy made with the new queue, as in
	/// CostumeController; renderers already at the queue are left alone.
	/// </summary>
	public void SetRenderQueue(int renderQueue)
	{
		if (mRenderQueue == renderQueue)
			return;
		mRenderQueue = renderQueue;
		if (wandRenderers == null)
			return;

		Material lastMat = null;
		Material newMat = null;
		for (int i = wandRenderers.Length - 1; i >= 0; --i)
		{
			Renderer r = wandRenderers[i];
			if (r == null)
				continue;
			if (r.sharedMaterial == lastMat && newMat != null)
				r.sharedMaterial = newMat;
			if (r.sharedMaterial != null && r.sharedMaterial.renderQueue == renderQueue)
				continue;
			lastMat = r.sharedMaterial;
			r.material.renderQueue = renderQueue;
			newMat = r.sharedMaterial;
		}
	}

	/// <summary>
	/// Called every frame while the call-back button is held, so only the first call starts the
	/// effect.
	/// </summary>
	public void StartCasting()
	{
		if (mIsCasting)
			return;
		mIsCasting = true;
		ReloadScale();
		if (castEffect != null && !castEffect.isPlaying)
			castEffect.Play(true);
	}

	public void StopCasting()
	{
		if (!mIsCasting)
			return;
		mIsCasting = false;
		if (castEffect != null && castEffect.isPlaying)
			castEffect.Stop(true);
	}
}
