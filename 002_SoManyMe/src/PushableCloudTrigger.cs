/*
 * Forwards trigger enter and stay events from a child collider to its PushableCloud.
 */
using UnityEngine;

public class PushableCloudTrigger : MonoBehaviour
{
	public PushableCloud pushable;
	void OnTriggerEnter(Collider collider)
	{
		pushable.OnForwardTriggerEnter(collider);
	}
	
	void OnTriggerStay(Collider collider)
	{
		pushable.OnForwardTriggerStay(collider);
	}
}
