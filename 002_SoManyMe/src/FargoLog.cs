/*
 * One recorded movement segment between startTime and endTime, linked to the next segment, that
 * resolves its position at any time. Each endpoint is looked up first through its VectorFloor,
 * then as an offset from a platform, then as a fixed world point.
 */
using UnityEngine;

public class FargoLog {
	public int index;
	public float startTime;
	public float endTime;
	public float deltaTime;
	
	public byte face;
	public int action;
	public Vector3 data;
	public FargoLog next;
	
	public Agent agent;
	
	public Vector3 startPoint;
	public Vector3 startPlatformPoint;
	public Transform startPlatform;
	public VectorFloor startVectorFloor;
	public Vector3 startVectorData;
	
	public Vector3 endPoint;
	public Vector3 endPlatformPoint;
	public Transform endPlatform;
	public VectorFloor endVectorFloor;
	public Vector3 endVectorData;
	
	public Vector3 GetStartPoint() {
		Vector3 logPoint;
		if (startVectorFloor != null && startVectorFloor.TryGetFargoLogPoint(this, startTime, out logPoint)) {
			return logPoint;
		}
		// The platform point is an offset added to the platform's current position, so the
		// endpoint follows a moving platform.
		if (startPlatform != null) {
			return startPlatform.position + startPlatformPoint;
		}
		else {
			return startPoint;
		}
	}
	
	public Vector3 GetEndPoint() {
		Vector3 logPoint;
		if (endVectorFloor != null && endVectorFloor.TryGetFargoLogPoint(this, endTime, out logPoint)) {
			return logPoint;
		}
		if (endPlatform != null) {
			return endPlatform.position + endPlatformPoint;
		}
		else {
			return endPoint;
		}
	}
	
	public Vector3 GetPoint(float time) {
		if (time <= startTime) {
			return GetStartPoint();
		}
		if (time >= endTime) {
			return GetEndPoint();
		}
		// Keeps the division below from running on a zero-length segment, which snaps to its end.
		if (deltaTime <= 0) {
			return GetEndPoint();
		}
		
		Vector3 logPoint;
		if (endVectorFloor != null && endVectorFloor.TryGetFargoLogPoint(this, time, out logPoint)) {
			return logPoint;
		}
		
		// Example: startTime 2, endTime 6, deltaTime 4 and time 3 give progress 0.25.
		float progress = (time - startTime) / deltaTime;
		return Vector3.Lerp(GetStartPoint(), GetEndPoint(), progress);
	}
}
