/*
 * Animates the pause-screen butterfly on real time rather than scaled game time: it blends an idle
 * clip with a flying clip and bobs its chassis. FlyTo starts a coroutine that switches to the
 * flying state, accelerates along x toward the target and then coasts to a stop. Each frame,
 * Update reads that state to ease the blend weight and sway between 0 and 1.
 */
using System.Collections;
using UnityEngine;

public class PauseButterfly : MonoBehaviour
{
	private const int STATE_IDLING = 0;
	private const int STATE_FLYING = 1;
	
	public Animation clip;
	public Transform body;
	public Transform chassis;
	public Vector3 mVelocity = Vector3.zero;
	public float flySpeed = 3.0f;

	private AnimationState mIdleClip;
	private AnimationState mFlyingClip;
	public ParticleSystem particle;

	private int mState;
	private float mSway;
	private float mFlyingWeight;

	void OnEnable()
	{
		ReloadClip();
	}

	/// <summary>
	/// Both clips play at once on separate layers and are mixed only by weight.
	/// </summary>
	void ReloadClip()
	{
		mIdleClip = clip["idle"];
		mFlyingClip = clip["flying"];
		
		mIdleClip.wrapMode = WrapMode.Loop;
		mIdleClip.layer = 1;
		mFlyingClip.wrapMode = WrapMode.Loop;
		mFlyingClip.layer = 2;
		
		clip.Stop();
		
		clip.Play("idle");
		clip.Play("flying");
		
		mFlyingWeight = 1.0f;
		mIdleClip.weight = 1.0f - mFlyingWeight;
		mFlyingClip.weight = mFlyingWeight;
	}
	
	void Update ()
	{
		float dt = Time.realtimeSinceStartup;
		
		mIdleClip.time = dt % mIdleClip.length;
		mFlyingClip.time = dt % mFlyingClip.length;
		
		float deltaTime = Time.deltaTime / Time.timeScale;

		if(mState == STATE_FLYING)
		{
			// Eases at rate 5 per second: at 60 fps each frame closes about 8% of the remaining
			// gap.
			mFlyingWeight = Mathf.Lerp(mFlyingWeight, 1.0f, deltaTime * 5.0f);
			mSway = Mathf.Lerp(mSway, 1.0f, 5.0f * deltaTime);
		}
		else if(mState == STATE_IDLING)
		{
			mFlyingWeight = Mathf.Lerp(mFlyingWeight, 0.0f, deltaTime * 5.0f);
			mSway = Mathf.Lerp(mSway, 0.0f, 5.0f * deltaTime);
		}

		// Bobs between 0 and 80 units (PingPong peak 0.5 times 160), scaled by mSway so the bob
		// fades out when idle.
		chassis.localPosition = mSway * Mathf.PingPong(Time.realtimeSinceStartup, 0.5f) * 160.0f * Vector3.up;

		mIdleClip.weight = 1.0f - mFlyingWeight;
		mFlyingClip.weight = mFlyingWeight;

		particle.Simulate(deltaTime, true, false);
	}

	/// <summary>
	/// Stopping other coroutines lets a new target replace a flight in progress; mVelocity carries
	/// over, so the motion stays smooth.
	/// </summary>
	public Coroutine FlyTo(Vector3 point)
	{
		StopAllCoroutines();
		return StartCoroutine(StepFlyTo(point));
	}


	IEnumerator StepFlyTo(Vector3 point)
	{
		mState = STATE_IDLING;

		yield return new WaitForSeconds(0.3f * Time.deltaTime);
		
		Vector3 current = body.localPosition;
		
		particle.Play(true);
		
		mState = STATE_FLYING;
		// Only x is compared and moved; the target's y and z are not used. The chassis is mirrored
		// when flying left.
		if(point.x < current.x)
		{
			chassis.localScale = new Vector3(-1, 1, 1);
			while(point.x < current.x)
			{
				float dt = Time.deltaTime / Time.timeScale;
				mVelocity = Vector3.Lerp(mVelocity, -Vector3.right * flySpeed, 5.0f * dt);

				current += mVelocity * dt;
				body.localPosition = current;
				yield return null;
			}
		}
		else if(point.x > current.x)
		{
			chassis.localScale = Vector3.one;
			while(point.x > current.x)
			{
				float dt = Time.deltaTime / Time.timeScale;
				mVelocity = Vector3.Lerp(mVelocity, Vector3.right * flySpeed, 5.0f * dt);
				
				current += mVelocity * dt;
				body.localPosition = current;
				yield return null;
			}
		}
		
		// After passing the target's x, it brakes over 0.6 s while still moving, so it settles a
		// little beyond the point.
		mState = STATE_IDLING;

		particle.Stop(true);

		float timer = 0.0f;
		while(true)
		{
			float dt = Time.deltaTime / Time.timeScale;
			timer += dt;
			float progress = Mathf.Clamp01(timer / 0.6f);
			mVelocity = Vector3.Lerp(mVelocity, Vector3.zero, progress);			
			current += mVelocity * dt;
			body.localPosition = current;
			if(progress >= 1.0f)
			{
				break;
			}
			yield return null;
		}
	}
}
