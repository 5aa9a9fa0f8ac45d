/*
 * Forwards trigger enter and stay contacts to the stone, at most once per 0.3 seconds for the same
 * collider, skipping other stones.
 */
using UnityEngine;

public class SpringStoneTrigger : MonoBehaviour
{
	public SpringStone stone;
	
	private Agent mLastAgent;
	private Collider mLastCollider;
	private float mTimeout = -10.0f;
	
	private void OnTriggerEnter(Collider sender)
	{
		OnHitCharacter(sender);
	}
	
	private void OnTriggerStay(Collider sender)
	{
		OnHitCharacter(sender);
	}
	
	public void OnHitCharacter(Collider collider)
	{
		if( mTimeout >= Time.time && mLastCollider == collider )
			return;
		
		// The Agent lookup is cached per collider; a new collider bypasses the cooldown, and the
		// initial -10 timeout lets the first contact through.
		if (mLastCollider != collider)
		{
			mLastCollider = collider;
			mLastAgent = mLastCollider.GetComponent<Agent>();
		}
		
		if (mLastAgent == null)
			return;
		
		int family = mLastAgent.family;
		
		if (family == Family.BLOCK_STONE)
			return;
		if (family == Family.MOON_STONE)
			return;
		if (family == Family.SPRING_STONE)
			return;
		
		mTimeout = Time.time + 0.3f;
		stone.OnHitCharacter(mLastAgent);
	}
}
