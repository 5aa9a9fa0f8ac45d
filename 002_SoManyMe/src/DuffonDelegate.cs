/*
 * Callback that takes the Duffon, a rocket agent and a hit point.
 */
using UnityEngine;

public interface DuffonDelegate
{
	void OnDuffonHitRocket(Duffon sender, Agent rocket, Vector3 hitPoint);
}
