/*
 * Moves and zooms the world camera from a start point to this object's position over the clip's
 * duration, easing out. A point's negative z stands for camera size. The start point is fixed once
 * per scene run: from TryGetStartPoint if that succeeds, otherwise from the live camera. Each
 * update takes control of the camera if needed, then sets the size and the x/y position. The
 * editor update finds the camera and runs the same code for the preview.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraClip : SceneItemClip
{
	Transform mBody;
	bool mHasStartPoint;
	Vector3 mStartPoint;
	
	void Awake ()
	{
		mBody = transform;
	}

	public override Color GetSceneItemClipColor()
	{
		return Color.blue;
	}

	public override string GetSceneItemClipName ()
	{
		return "Fly To:\n" + gameObject.name;
	}

	public override void OnSceneStart () {
		mHasStartPoint = false;
		base.OnSceneStart ();
	}

	public override void OnSceneUpdate (float sceneTime)
	{
		Camcorder cam = World.camera;
		if (!mHasStartPoint) {
			mHasStartPoint = true;
			if (!TryGetStartPoint(out mStartPoint)) {
				mStartPoint = cam.body.position;
				// Storing size as negative z lets the lerp treat size like any other axis, so size
				// 5 is stored as z = -5.
				mStartPoint.z = -cam.size;
			}
		}

		var progress = GetProgress(sceneTime);
			progress = 1 - (1 - progress) * (1 - progress); // 减速

		var point = Vector3.Lerp(mStartPoint, mBody.position, progress);
		
		if (!cam.IsControllingCamera()) {
			cam.BeginControlCamera();
		}
		
		cam.SetCameraSize(-point.z);

		// z is zeroed so that only x and y reach the camera transform; the size was already
		// applied from it.
		point.z = 0;
		
		cam.body.position = point;
	}

	public override void OnEditorUpdate (float sceneTime, float dt) {
		Camcorder cam = World.camera;
		if (cam == null) {
			World.camera = FindObjectOfType(typeof(Camcorder)) as Camcorder;
			cam = World.camera;
		}
		OnSceneUpdate(sceneTime);
	}
	
	void OnDrawGizmosSelected () {
		var c = Color.yellow;
		c.a = 0.2f;
		Gizmos.color = c;

		var p = mBody.position;
		p.z = 0f;
		float size = -mBody.position.z*2f;
		float width = size / Screen.height * Screen.width;

		Gizmos.DrawWireCube(p, new Vector3(width, size));

		Vector3 start;
		if (TryGetStartPoint(out start)) {
			Gizmos.DrawLine(start, mBody.position);
		}
	}
}
