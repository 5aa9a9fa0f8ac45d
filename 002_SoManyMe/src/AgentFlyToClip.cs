/*
 * Moves the parent item's agent in a straight line from the clip's start point to this object's
 * position over the clip's duration, and can also turn it. TryGetPoint turns scene time into clip
 * progress, reshapes that progress with the chosen easing, and lerps between the two points.
 * OnSceneUpdate writes the result to the agent body every frame. OnEditorUpdate writes it to the
 * parent's debugPoint for the preview.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AgentFlyToClip : AgentItemClip
{
	public enum MoveMode
	{
		Linear = 0,
		EaseIn = 1,
		EaseOut = 2,
		EaseInOut = 3
	}

	public int face = 0;
	public MoveMode mode = MoveMode.Linear;

	bool mHasDone;

	Transform mBody;

	public override string GetSceneItemClipName ()
	{
		return "Fly To:\n" + gameObject.name;
	}

	void Awake ()
	{
		mBody = transform;
	}

	public override void OnSceneStart ()
	{
		mHasDone = false;
	}

	public bool TryGetPoint (float sceneTime, out Vector3 result)
	{
		Vector3 start;
		if (TryGetStartPoint(out start)) {
			var p = GetProgress(sceneTime);
			if (mode == MoveMode.Linear) {

			} else if (mode == MoveMode.EaseIn) {
				// Squaring slows the start: progress 0.5 becomes 0.25.
				p = p * p; // 加速
			} else if (mode == MoveMode.EaseOut) {
				// This mirrors EaseIn, so progress 0.5 becomes 1 - 0.25 = 0.75.
				p = 1 - (1 - p) * (1 - p); // 减速
			} else if (mode == MoveMode.EaseInOut) {

			}
			result = Vector3.Lerp(start, mBody.position, p);
			return true;
		}
		// Without a start point the result is the target itself, so the agent is placed straight
		// on it.
		result = mBody.position;
		return false;
	}

	public override void OnSceneUpdate (float sceneTime)
	{
		if (parent == null) {
			return;
		}
		if (parent.agent == null) {
			return;
		}

		Vector3 point;
		TryGetPoint (sceneTime, out point);

		parent.agent.body.position = point;

		if (face < 0) {
			parent.agent.cockpit.direction = Vector3.left;
			parent.agent.cockpit.face = Agent.FACE_LEFT;
		} else if (face > 0) {
			parent.agent.cockpit.direction = Vector3.right;
			parent.agent.cockpit.face = Agent.FACE_RIGHT;
		}
	}

	public override void OnEditorUpdate (float sceneTime, float dt)
	{
		if (parent == null) {
			return;
		}
		Vector3 point;
		TryGetPoint (sceneTime, out point);
		parent.debugPoint = point;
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
			GizmosDrawArrow(start + Vector3.up/2, mBody.position + Vector3.up/2);
		} else {
			Gizmos.DrawWireSphere(mBody.position + Vector3.up/2, 0.5f);
		}
	}
}
