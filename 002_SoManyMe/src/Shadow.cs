/*
 * Shadow agent that wears a costume chosen from the player's profile and can fly onto another
 * agent. ReloadCostume replaces any current costume, parents it under body and caches its
 * animation states. FlyToAgent runs a coroutine that moves toward the target, calls the target's
 * OnShadowTag if the target is still active, then despawns the shadow. OnUnregister returns the
 * costume and stops that coroutine, so a shadow despawned mid-flight never tags.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;

public class Shadow : Agent
{
	public bool debug;
	private Animation mClip;
	[HideInInspector] public int characterKey;
	[HideInInspector] public int friendIndex;
	private CostumeController mCostume;
	
	#region AnimationState
	private AnimationState mWalkClip;
	private AnimationState mIdleClip;
	private AnimationState mSolidClip;
	private AnimationState mSneezeClip;
	#endregion

	public override int family
	{
		get
		{
			return Family.SHADOW;
		}
	}
	
	public void ReloadCostume()
	{
		if( mCostume != null )
		{
			World.current.DespawnCostume(mCostume);
			mCostume = null;
		}
		
		int stage = 0;
		int costumeIndex = Preference.profile.GetCharacterCostume(characterKey);
		mCostume = World.current.SpawnCostume(costumeIndex, stage, body.position, body.rotation);
		
		Transform costumeBody = mCostume.body;
		// Parenting and resetting the local transform makes the costume follow body exactly,
		// whatever pose it was spawned with.
		costumeBody.parent = body;
		costumeBody.localPosition = Vector3.zero;
		costumeBody.localRotation = Quaternion.identity;
		costumeBody.localScale = Vector3.one;
		ReloadClip();
	}
	
	private void ReloadClip()
	{
		if( mCostume == null )
			return;
		
		mClip = mCostume.clip;
		
		if( mClip == null )
			return;
		
		mWalkClip = mClip["walk"];
		mIdleClip = mClip["idle"];
		mSolidClip = mClip["solid"];
		mSneezeClip = mClip["sneeze"];
		
		// Walk and idle loop on separate layers; solid and sneeze share layer 3 above them, with
		// solid holding its last frame and sneeze playing once.
		mWalkClip.layer = 1;
		mWalkClip.wrapMode = WrapMode.Loop;
		
		mIdleClip.layer = 2;
		mIdleClip.wrapMode = WrapMode.Loop;
		
		mSolidClip.layer = 3;
		mSolidClip.wrapMode = WrapMode.ClampForever;
		
		mSneezeClip.layer = 3;
		mSneezeClip.wrapMode = WrapMode.Once;
		
		mClip.Stop();
		mWalkClip.enabled = true;
		mIdleClip.enabled = true;
		mWalkClip.weight = 1.0f;
	}
	
	public void FlyToAgent(Agent agent, Vector3 offset)
	{	
		StartCoroutine(StepFlyToAgent(agent, offset));		
	}
		
	private IEnumerator StepFlyToAgent(Agent target, Vector3 offset)
	{		
		float timer = 0;
		Transform targetBody = target.body;
		GameObject targetObject = target.gameObject;
		while (true)
		{
			if (SMMTools.GetActive(targetObject) == false)
				break;
			
			timer += Time.deltaTime;
			
			Vector3 position = targetBody.position + offset;
			Vector3 temporaryVector = body.position - position;
			float sqrMagnitude = temporaryVector.sqrMagnitude;
			if (sqrMagnitude <= 0.1f)
			{
				break;
			}
			
			// Progress is elapsed time over one second, and each frame lerps from the current
			// position, so the move eases in and lands on the target at one second; it ends sooner
			// within about 0.32 units (squared distance 0.1) or if the target goes inactive.
			float progress = Mathf.Clamp01(timer / 1.0f);
			body.position = Vector3.Lerp(body.position, position, progress);
			
		
			if (progress >= 1.0f)
			{
				break;
			}
			
			yield return null;
		}
		
		if (SMMTools.GetActive(targetObject) == true)
			target.OnShadowTag(this);
		
		World.current.DespawnAgent(this);
	}
	
	
	public override void OnUnregister()
	{
		if( mCostume != null )
		{
			World.current.DespawnCostume(mCostume);
			mCostume = null;
		}
		
		StopAllCoroutines();
		
		base.OnUnregister();
	}
}
