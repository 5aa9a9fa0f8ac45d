/*
 * Turns the parent item's agent by the sign of face: negative means left, positive means right,
 * and zero changes nothing. In play it sets the cockpit direction and face on every scene update.
 * In the editor it only sets the parent's debugDirection for the gizmo.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AgentFaceToClip : AgentItemClip
{
	public int face;

	bool mHasDone;

	public override string GetSceneItemClipName ()
	{
		if (face < 0) {
			return "Face:\nLeft";
		}
		if (face > 0) {
			return "Face:\nRight";
		}
		return gameObject.name;
	}

	public override void OnSceneStart ()
	{
		mHasDone = false;
	}

	public override void OnSceneUpdate (float sceneTime)
	{
		if (parent == null) {
			return;
		}
		if (parent.agent == null) {
			return;
		}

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
		if (face < 0) {
			parent.debugDirection = Vector3.left;
		} else if (face > 0) {
			parent.debugDirection = Vector3.right;
		}
	}
}
