/*
 * After each frame's updates, places body on the UI camera's z = 0 plane at the spot that covers
 * worldPoint as seen by the main camera.
 */
using UnityEngine;

public class UIElement : MonoBehaviour {
	public Camera uiCamera;
	public Transform worldPoint;
	public Transform body;

	Vector3 WorldToUIPoint(Vector3 worldPoint) {
		Vector3 screenPoint = World.camera.mainCamera.WorldToScreenPoint(worldPoint);
		
		var ray = uiCamera.ScreenPointToRay(screenPoint);
		if (ray.origin.z != 0 && ray.direction.z != 0) {
			return ray.origin - ray.direction / ray.direction.z * ray.origin.z;
		}
		else {
			return ray.origin;
		}
	}
	
	void LateUpdate () {
		body.position = WorldToUIPoint(worldPoint.position);
	}
}
