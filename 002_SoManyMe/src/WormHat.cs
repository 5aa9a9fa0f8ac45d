/*
 * Passes trigger hits to the touching object's Agent, caching the lookup so repeat hits from one
 * collider skip GetComponent.
 */
using UnityEngine;

public class WormHat : MonoBehaviour
{
	public Transform body;

	Collider mLastCollider;
	Agent mLastAgent;

	void OnTriggerEnter(Collider collider)
	{
		if (mLastCollider != collider)
		{
			mLastCollider = collider;
			mLastAgent = mLastCollider.gameObject.GetComponent<Agent>();
		}

		if (mLastAgent != null)
		{
			mLastAgent.OnHitWormHat(body);
		}
	}
}
