/*
 * Callback that takes the Foban, a rocket agent and a hit point.
 */
using UnityEngine;

public interface FobanDelegate
{
	void OnFobanHitRocket(Foban sender, Agent rocket, Vector3 hitPoint);
}
