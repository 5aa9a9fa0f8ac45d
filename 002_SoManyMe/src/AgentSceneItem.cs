/*
 * Scene item that drives one agent and holds the numbers its clips use for prediction: run speed,
 * gravity and the capped fall speed. Its gizmo draws at debugPoint and debugDirection. Clips set
 * those values in the editor, and play mode copies them from the live agent. Ending a scene takes
 * manual control back from the agent.
 */
using UnityEngine;

public class AgentSceneItem : SceneItem
{
	public Agent agent;

	[HideInInspector]
	public Vector3 debugPoint;

	[HideInInspector]
	public Vector3 debugDirection;

	[HideInInspector]
	public Animation animation;

	public float runSpeed = 6f;
	public float gravity = -10;
	public float maxFallSpeed = -30;
	public float jumpHeight = 2.5f;

	void OnDrawGizmos () {
		if (Application.isPlaying && agent != null) {
			if (agent.body) {
				debugPoint = agent.body.position;
			}
			if (agent.cockpit) {
				debugDirection = agent.cockpit.direction;
			}
		}

		var c = Color.white;
		c.a = 0.5f;
		Gizmos.color = c;
		var p = debugPoint + Vector3.up/2;
		if (debugDirection.sqrMagnitude > 0) {
			GizmosDrawArrow(p, p + debugDirection.normalized/2);
		}
		Gizmos.DrawWireSphere(p, 0.5f);
	}

	public override void OnSceneEnd ()
	{
		base.OnSceneEnd ();
		if (agent != null) {
			agent.StopManualControl();
		}
	}
}
