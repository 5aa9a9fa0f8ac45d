/*
 * Blue camera track that, when the scene ends, releases the world camera if a clip still controls
 * it.
 */
using UnityEngine;

public class CameraItem : SceneItem
{
	public override Color GetSceneItemColor()
	{
		return Color.blue;
	}

	public override void OnSceneStart ()
	{
		base.OnSceneStart ();
	}

	public override void OnSceneEnd ()
	{
		if (World.camera.IsControllingCamera()) {
			World.camera.EndControlCamera();
		}
		base.OnSceneEnd ();
	}
}
