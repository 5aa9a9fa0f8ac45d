/*
 * Callback that takes the Juggernaut, a rocket agent and a hit point.
 */
using UnityEngine;

public interface JuggernautDelegate
{
	void OnJuggernautHitRocket(Juggernaut sender, Agent rocket, Vector3 hitPoint);
}
