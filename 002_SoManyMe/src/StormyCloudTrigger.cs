/*
 * Passes trigger enter events from a child collider to its StormyCloud.
 */
using UnityEngine;

public class StormyCloudTrigger : MonoBehaviour
{
	public StormyCloud stormy;
	void OnTriggerEnter(Collider collider)
	{
		stormy.OnForwardTriggerEnter(collider);
	}
}
