/*
 * Makes the parent item's agent jump to this object's position once per scene run. It does this by
 * giving the agent a jump message and a target point; the agent itself performs the motion. In the
 * editor, TryGetPredictPoint supplies the preview point, the selected gizmo's arc, and
 * GetEndPoint's landing point at the clip's duration. The falling helpers use the parent item's
 * gravity and its capped fall speed, both negative by default.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AgentJumpToClip : AgentItemClip
{
	public bool jumpBack;
	public float jumpHeight;

	bool mHasDone;
	Transform mBody;

	public override string GetSceneItemClipName ()
	{
		return "Jump To:\n" + gameObject.name;
	}

	void Awake ()
	{
		mBody = transform;
	}

	public override void OnSceneStart ()
	{
		mHasDone = false;
	}

	public override void OnSceneUpdate (float sceneTime)
	{
		if (mHasDone) {
			return;
		}

		if (parent == null) {
			return;
		}

		mHasDone = true;

		var agent = parent.agent;
		// Stops whatever the agent was doing and hands it to manual control before the jump
		// message is set.
		agent.StopAllActions();
		agent.StopAllCoroutines();
		agent.StartManualControl();

		if (jumpBack) {
			agent.cockpit.message = Agent.MESSAGE_JUMP_BACK_TO_TARGET;
		} else {
			agent.cockpit.message = Agent.MESSAGE_JUMP_TO_TARGET;
		}
		var p = mBody.position;
		// The point's z carries the jump height to the agent, not a depth.
		p.z = jumpHeight;

		agent.cockpit.point = p;
	}

	/// <summary>
	/// Returns the fall distance after time t, where speed stops growing at vt. With uy=0, g=-10
	/// and vt=-30, the speed cap is reached at 3s. At t=2 the distance is -20. At t=4 it is -45 +
	/// 1*(-30) = -75.
	/// </summary>
	float CalculateFallingDistance (float uy, float t)
	{
		var g = parent.gravity;
		var vt = parent.maxFallSpeed;
		var accTime = (vt - uy) / g;
		if (t <= accTime) {
			return uy * t + g * t * t / 2;
		}

		var accDistance = uy * accTime + (vt - uy) * accTime / 2;
		accDistance += (t - accTime) * vt;
		return accDistance;
	}

	/// <summary>
	/// Both distance and g are negative, so sqrt(2d/g) is real: d=-5 with g=-10 gives 1s. Falls
	/// shorter than 10 units return that time directly. Longer falls check whether terminal speed
	/// comes first, and if so add the remaining distance at vt.
	/// </summary>
	float CalculateFallingTime (float uy, float distance)
	{
		var g = parent.gravity;
		var maxSpeed = parent.maxFallSpeed;

		var accTime = Mathf.Sqrt(2 * distance / g);
		if (distance > -10) {
			return accTime;
		}
		var vt = maxSpeed;
		var speedTime = (vt - uy) / g;
		if (accTime <= speedTime) {
			return accTime;
		}
		var accDistance = uy * speedTime + (vt - uy) * speedTime / 2;
		var remainDistance = distance - accDistance;
		return (speedTime + remainDistance / vt);
	}

	float CalculateJumpVelocity (float height)
	{
		// Launch speed needed to reach the given height: a height of 2.5 with g=-10 gives
		// sqrt(50), about 7.07.
		return Mathf.Sqrt(-2 * height * parent.gravity);
	}

	public override Vector3 GetEndPoint () {
		Vector3 p;
		if (TryGetPredictPoint(duration, out p)) {
			return p;
		}
		return base.GetEndPoint();
	}

	public override void OnEditorUpdate (float sceneTime, float dt) {
		if (parent == null) {
			return;
		}
		Vector3 point;
		if (TryGetPredictPoint(sceneTime - startTime, out point)) {
			parent.debugPoint = point;
			if (!jumpBack) {
				// Faces right or left by the sign of the x step from the previous clip's end point
				// to this target.
				parent.debugDirection = Vector3.right * Mathf.Sign(mBody.position.x - PreviousClip.GetEndPoint().x);
			}
		}
	}
	
	void OnDrawGizmos () {
		var c = Color.red;
		c.a = 0.5f;
		Gizmos.color = c;
		Gizmos.DrawWireSphere(mBody.position, 0.1f);
	}

	void OnDrawGizmosSelected () {
		var c = Color.red;
		c.a = 0.8f;
		Gizmos.color = c;

		Vector3 start;
		if (TryGetStartPoint(out start)) {
			var s = start;
			Vector3 lp = s;
			Vector3 prev = lp;
			var t = 0f;
			// Samples the predicted arc every 0.05s and clamps the last sample to the duration.
			while (t < duration) {
				t += 0.05f;
				if (t > duration) {
					t = duration;
				}
				lp = s;
				TryGetPredictPoint(t, out s);
				// Remembers the last sample that moved, so the arrow follows the final real
				// segment even if the tail samples repeat the landing point.
				if (lp != s) {
					prev = lp;
				}
				Gizmos.DrawLine(lp + Vector3.up/2, s + Vector3.up/2);
			}
			GizmosDrawArrow(prev + Vector3.up/2, s + Vector3.up/2);
			Gizmos.DrawWireSphere(s + Vector3.up/2, 0.5f);
		} else {
			Gizmos.DrawWireSphere(mBody.position + Vector3.up/2, 0.5f);
		}
	}
}
