/*
 * Pooled agent base for stones. OnRegister restores the layer saved in Awake and resets the
 * magnet, and non-static stones join World.current.mStones with a freeze sound; OnUnregister
 * restores any jelly, removes them and stops coroutines. DisableCollider moves the stone to the
 * hit-area layer for a time, and GetEmptySpace picks a free offset beside the stone.
 */
using SoManyMe;
using UnityEngine;
using System.Collections;


public class Stone : Agent, ResourcePoolElement
{
	public int characterKey;
	public int friendIndex;
	
	
	[HideInInspector] public Jelly jelly;
	
	public SFX freezeSound;
	public SFX unfreezeSound;
	public SFX destroyedSound;
	public SFXSet sound;
	
	public Magnet magnet;
	public Collider bodyCollider;
	
	internal float mSpawnTime;
	private int mDefaultLayer;
	
	public virtual void Awake()
	{
		mDefaultLayer = gameObject.layer;
	}
	
	public override void OnRegister()
	{
		base.OnRegister();
		// Stopping coroutines can cancel a pending EnableCollider, which is why the layer is
		// restored just after.
		StopAllCoroutines();
		mSpawnTime = Time.time;
		if( gameObject.layer != mDefaultLayer )
			gameObject.layer = mDefaultLayer;
		
		if (magnet != null)
			magnet.ResetMagnet();
		
		if( gameObject.isStatic == false )
		{
			World.current.mStones.Add(this);
			sound.Play(freezeSound);
		}
	}
	
	public virtual void Unfreeze()
	{
		sound.Play(unfreezeSound);
		
		World.current.DespawnAgent(this);
	}
	
	public override void OnUnregister()
	{
		if (jelly != null)
		{
			jelly.RestoreJelly();
			jelly = null;
		}
		
		sound.RemoveAllSources(1.0f);
		
		if( gameObject.isStatic == false )
		{
			World.current.mStones.Remove(this);
		}
		
		StopAllCoroutines();
		base.OnUnregister();
		
	}
	
	public void OnHitStoneBreaker(StoneBreaker sender)
	{
		World.current.SpawnAgent(Family.FX_ROCK_BOMB, body.position, Quaternion.identity);
		sound.Play(destroyedSound);
	}
	
	//Collider를 잠시 끄거나 킬때 사용되는 함수
	public virtual void DisableCollider(float sec)
	{		
		// StartCoroutine cannot run on an inactive object, so the layer is left untouched there.
		if (gameObject.activeSelf == false)
			return;
		
		gameObject.layer = World.BLOCK_HITAREA_LAYER;
		StartCoroutine(EnableCollider(sec));
	}
	
	public virtual IEnumerator EnableCollider(float sec)
	{
		if (gameObject.activeSelf == true)
		{
			yield return new WaitForSeconds(sec);
			
			if (gameObject.activeSelf == true)
			{
				gameObject.layer = mDefaultLayer;
			}
		}
	}
	
	#region Roket Helper
	private bool CheckHit(Vector3 direction, float length, LayerMask collisionMask)
	{
		Vector3 point = body.position + (direction * length);
		// Casts 4 units along +z from 2 units before the point, so anything at that x,y within two
		// units of depth counts as a hit.
		return Physics.Raycast(point - Vector3.forward * 2, Vector3.forward, 4.0f, (int)collisionMask);
	}
	
	public Vector3 GetEmptySpace(Vector3 center, LayerMask collisionMask)
	{
		// Tries the offset toward center, then 1.2 units toward center, then up, down, right and
		// left; if every probe is blocked it returns the first offset anyway.
		Vector3 space = GetEmptySpace(center);
		float distance = 1.2f;
		Vector3 direction = center - body.position;
		if (CheckHit(space.normalized, space.magnitude, collisionMask) == false)
			return space;
		else if (direction.magnitude > 0 && CheckHit(direction.normalized, distance, collisionMask) == false)
			return direction.normalized * distance;
		else if (CheckHit(Vector3.up, distance, collisionMask) == false)
			return new Vector3(0, distance);
		else if (CheckHit(Vector3.down, distance, collisionMask) == false)
			return new Vector3(0, -distance);
		else if (CheckHit(Vector3.right, distance, collisionMask) == false)
			return new Vector3(distance, 0);
		else if (CheckHit(-Vector3.right, distance, collisionMask) == false)
			return new Vector3(-distance, 0);
		
		return space;
	}
	
	public Vector3 GetEmptySpace(Vector3 center)
	{
		float distance = 1.1f;
		Vector3 myPosition = body.position;
		
		float x = 0;
		float y = 0;
		
		float dx = center.x - myPosition.x;
		float dy = center.y - myPosition.y;
		
		if (dx < -0.1f)
			x = -1;
		else if (dx > 0.1f)
			x = 1;
	
		if (dy < -0.1f)
			y = -1;
		else if (dy > 0.1f)
			y = 1;
		
		// Offsets are 1.1 per axis, and the smaller axis is dropped unless |dx| and |dy| differ by
		// under 0.1; center at (2, 0.5) from the stone gives (1.1, 0), at (1, 1.05) gives (1.1,
		// 1.1).
		float diff = Mathf.Abs(dx) - Mathf.Abs(dy);
		if (-0.1f < diff && diff < 0.1f)
		{
		}
		else if (diff > 0.1f)
		{
			y = 0;
		}
		else if( diff < -0.1f )
		{
			x = 0;
		}
		
		return new Vector3(x * distance, y * distance);
	}
	#endregion
}
