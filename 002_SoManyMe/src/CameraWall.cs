/*
 * Keeps four box colliders around the camera's visible area. They follow the camera every frame
 * but are resized only when the bounds size changes. cameraBounds is read as (minX, minY, maxX,
 * maxY).
 */
using UnityEngine;

public class CameraWall : MonoBehaviour 
{
    public Transform	body;
	public BoxCollider	leftWall;
	public BoxCollider	rightWall;
	public BoxCollider	topWall;
	public BoxCollider	bottomWall;
	public float		colliderThickness = 3;
	public float		fallOutBuffer = 4; /// 坠落时，留出一段无碰撞空间
	public float		margin = 0.1f;
	
	float mLastBoundaryWidth;
	float mLastBoundaryHeight;

	void LateUpdate ()
	{
		body.position = World.camera.body.position;
		var boundary = World.camera.cameraBounds;
		
		float width = boundary.z - boundary.x;
		float height = boundary.w - boundary.y;
		
		// Floats are compared exactly, so any change in size rebuilds all four walls.
		if ((mLastBoundaryWidth == width) && (mLastBoundaryHeight == height)) {
			return;
		}
		
		mLastBoundaryWidth = width;
		mLastBoundaryHeight = height;
		
		// The rect is centred on body and grown by margin on each side; width 16, height 9 and
		// margin 0.1 give a 16.2 by 9.2 rect starting at (-8.1, -4.6).
		Rect rect = new Rect(-width/2 - margin, -height/2 - margin, width + margin + margin, height + margin + margin);
		
		// The side walls reach colliderThickness past the top and bottom plus fallOutBuffer, and
		// shifting their centre down by half the buffer puts all the extra length below.
		leftWall.size = new Vector3(colliderThickness, rect.height + colliderThickness * 2 + fallOutBuffer, colliderThickness);
		leftWall.center = new Vector3(rect.xMin - colliderThickness * 0.5f, rect.y + rect.height * 0.5f - fallOutBuffer * 0.5f, 0);
		
		rightWall.size = new Vector3(colliderThickness, rect.height + colliderThickness * 2 + fallOutBuffer, colliderThickness);
		rightWall.center = new Vector3(rect.xMax + colliderThickness * 0.5f, rect.y + rect.height * 0.5f - fallOutBuffer * 0.5f, 0);
		
		topWall.size = new Vector3(rect.width + colliderThickness * 2, colliderThickness, colliderThickness);
		topWall.center = new Vector3(rect.x + rect.width * 0.5f, rect.yMax + colliderThickness * 0.5f, 0);
		
		bottomWall.size = new Vector3(rect.width + colliderThickness * 2, colliderThickness, colliderThickness);
		// The bottom wall sits fallOutBuffer below the visible edge, leaving an open drop beneath
		// the screen.
		bottomWall.center = new Vector3(rect.x + rect.width * 0.5f, rect.yMin - colliderThickness * 0.5f - fallOutBuffer, 0);
	}
}
