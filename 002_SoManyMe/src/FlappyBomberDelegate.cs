/*
 * FlappyBomber reports boarding before it takes the player, a single exit, and triggers passed in
 * play.
 */
using UnityEngine;

public interface FlappyBomberDelegate
{
	void OnPlayerEnterFlappyBomber(FlappyBomber sender);
	void OnPlayerExitFlappyBomber(FlappyBomber sender);
	void OnFlappyEnterTrigger(FlappyTrigger trigger, Collider collider);
}
