using UnityEngine;

/// <summary>
/// One particle cloud of a RageSpore: its emitter, its catch radius and the eased move of its
/// local position between spore states, done by a RageSpore.LerpingVector3.
/// </summary>
public class RageSporeParticle : MonoBehaviour
{
	public ParticleSystem emitter;
	public Transform body;
	/// <summary>
	/// Catch radius in the XY plane; the spore sets it from the state's w when it warps.
	/// </summary>
	public float radius = 1f;

	private RageSpore.LerpingVector3 mLerping;

	public float squaredRadius
	{
		get { return radius * radius; }
	}

	public Vector3 currentValue
	{
		get { return GetLerping().current; }
	}

	void Awake()
	{
		if (body == null)
			body = transform;
		if (emitter == null)
			emitter = GetComponent<ParticleSystem>();

		GetLerping();
	}

	/// <summary>
	/// The lerp is made on first use, so a spore can drive a particle whose Awake has not run yet.
	/// </summary>
	RageSpore.LerpingVector3 GetLerping()
	{
		if (mLerping == null)
		{
			mLerping = new RageSpore.LerpingVector3();
			mLerping.HardSet(body.localPosition);
		}
		return mLerping;
	}

	public bool IsLerping()
	{
		return GetLerping().isLerping;
	}

	/// <summary>
	/// Starts from where the body is now, since the spore also places it directly when it warps
	/// to a state.
	/// </summary>
	public void LerpTo(Vector3 target, float time)
	{
		RageSpore.LerpingVector3 lerping = GetLerping();
		lerping.HardSet(body.localPosition);
		lerping.LerpTo(target, time);
	}

	public void UpdateLerping(float dt)
	{
		GetLerping().UpdateLerping(dt);
	}
}
