/*
 * Sends the parent item's agent walking to this object's x once per scene run, under manual
 * control, and leaves the walk itself to the agent. In the editor it previews the walk as a
 * straight lerp from the start point at the parent's runSpeed. The selected gizmo shortens the
 * arrow when the clip ends before the walk would.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AgentWalkToClip : AgentItemClip
{
	bool mHasDone;
	Transform mBody;

	public override string GetSceneItemClipName ()
	{
		return "Walk To:\n" + gameObject.name;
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

		Agent agent = parent.agent;
		agent.StartManualControl();
		agent.WalkTo(mBody.position.x);
	}
	
	public override void OnEditorUpdate (float sceneTime, float dt)
	{
		if (parent == null) {
			return;
		}
		Vector3 start;
		if (TryGetStartPoint(out start)) {
			float ds = start.x - mBody.position.x;
			float t = CalculateDuration();
			// A zero-length walk gives t = 0, so the preview is skipped instead of dividing by
			// zero.
			if (t > 0) {
				float p = Mathf.Clamp01((sceneTime - startTime)/t);
				parent.debugPoint = Vector3.Lerp(start, mBody.position, p);
				parent.debugDirection = (mBody.position - start).normalized;
			}
		}
	}

	/// <summary>
	/// Walk time is the horizontal distance divided by runSpeed: 12 units at a speed of 6 takes 2s.
	/// Without a start point it returns 1.
	/// </summary>
	public float CalculateDuration () {
		Vector3 start;
		if (TryGetStartPoint(out start)) {
			float ds = start.x - mBody.position.x;
			return Mathf.Abs(ds) / parent.runSpeed;
		}
		return 1;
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
			float t = CalculateDuration();
			Vector3 ds = mBody.position - start;
			// For example, a 2s walk in a 1s clip draws only half the path.
			if (duration < t) {
				ds = Vector3.Lerp(Vector3.zero, ds, duration / t);
			}
			GizmosDrawArrow(start  + Vector3.up/2, start + ds + Vector3.up/2);
			Gizmos.DrawWireSphere(start + ds + Vector3.up/2, 0.5f);
		} else {
			Gizmos.DrawWireSphere(mBody.position + Vector3.up/2, 0.5f);
		}
	}
}
