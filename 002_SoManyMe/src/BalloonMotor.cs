/*
 * Moves a body shaped as two spheres of the given radius, height apart, by a requested step and
 * then pushes it out of colliders in collisionMask using raycasts. The step may first be shortened
 * by two sweeps. It then probes sideways at grid-spaced heights, the ceiling and the floor at
 * grid-spaced columns. Each push sets a bit in the collision flag, and the ceiling pass also
 * records a slip side.
 */
using UnityEngine;

public class BalloonMotor : MonoBehaviour
{
	/// <summary>
	/// Bit flags combined into mLastCollisionFlag; left and right double as the slip side value.
	/// </summary>
	const int COLLIDE_LEFT   = 1;
	const int COLLIDE_RIGHT  = 2;
	const int COLLIDE_TOP    = 4;
	const int COLLIDE_BOTTOM = 8;

	public bool debug;
	
	// Cached transform
	public Transform body;

	// Statistics data
	public float radius       = 1.0f;
	public float height       = 1.0f;
	public float slipRadius   = 1.0f;
	
	// Derivative data
	private float mSquaredRadius;
	
	// Grid parameter
	public float sideGrid     = 0.5f;
	public float ceilingGrid  = 0.5f;
	private float mHalfSideGrid;
	private float mHalfCeilingGrid;

	// Skin
	public  float skin         = 0.1f;
	private float mSkinAndRadius;

	public Vector3 gridOrigin;
	public bool    continuous = true;

	// Collision
	public LayerMask collisionMask;

	// Collision data
	private int mLastCollisionFlag;
	[HideInInspector]
	public RaycastHit lastLinecastHit;
	private byte mLastSlipDirection;

	public void Awake()
	{
		ReloadData();
	}

	// Getter for collision flags
	public int CollisionFlag {
		get { return mLastCollisionFlag; }
	}

	public bool CollidedTop {
		get { return (mLastCollisionFlag & COLLIDE_TOP) > 0; }
	}

	public bool CollidedBottom {
		get { return (mLastCollisionFlag & COLLIDE_BOTTOM) > 0; }
	}

	public bool CollidedLeft {
		get { return (mLastCollisionFlag & COLLIDE_LEFT) > 0; }
	}

	public bool CollidedRight {
		get { return (mLastCollisionFlag & COLLIDE_RIGHT) > 0; }
	}

	public bool SlipLeft {
		get { return mLastSlipDirection == COLLIDE_LEFT; }
	}

	public bool SlipRight {
		get { return mLastSlipDirection == COLLIDE_RIGHT; }
	}
	
	/// <summary>
	/// Casts a ray and keeps the hit in lastLinecastHit for the caller to read right after a true
	/// result; with debug on, it draws the ray red up to the hit or green at full length.
	/// </summary>
	public bool Linecast(Vector3 center, Vector3 direction, float length)
	{
		if(Physics.Raycast(center, direction, out lastLinecastHit, length, collisionMask)) {
			if(debug) {
				Debug.DrawLine(center, center + direction*lastLinecastHit.distance, Color.red);
			}
			
			return true;
		}
		else {
			if(debug) {
				Debug.DrawLine(center, center + direction*length, Color.green);
			}
			
			return false;
		}
	}
	
	/// <summary>
	/// Vertical half-extent of the sphere at horizontal offset x, zero at or outside the rim; e.g.
	/// radius 1 and x 0.6 give sqrt(1 - 0.36) = 0.8.
	/// </summary>
	float BoundHeight(float x)
	{
		if(x >= radius)		return 0;
		if(x <= -radius)	return 0;
		
		return Mathf.Sqrt(mSquaredRadius - x*x);
	}
	
	/// <summary>
	/// Caches values derived from the public settings; Move reads these caches, so call this again
	/// after changing radius, skin or the grids.
	/// </summary>
	public void ReloadData()
	{		
		mSquaredRadius  = radius*radius;
		mSkinAndRadius  = skin + radius;
		mHalfSideGrid    = sideGrid/2.0f;
		mHalfCeilingGrid = ceilingGrid/2.0f;
	}

	public void Move(Vector3 direction, float length)
	{
		// A negative length becomes the opposite direction, so the sweeps below always cast
		// forward.
		if (length < 0)
		{
			direction *= -1;
			length    *= -1;
		}

		// Easy things to use
		Vector3 worldUp       = Vector3.up;
		Vector3 worldRight    = Vector3.right;
		Vector3 worldDown     = Vector3.down;
		Vector3 worldLeft     = Vector3.left;
		
		// Cache position
		Vector3 desiredPos    = body.position;


		// Try push back the collided thing
		if(continuous && length > 0) {
			Vector3 center = desiredPos;
			
			// Each sweep starts skin behind the body so an already touching collider is still hit,
			// and cuts the step to stop skin short of it; the head sweep uses the length the foot
			// sweep may have shortened.
			if(Linecast(center - (direction*skin),direction, length + skin))
			{
				length = lastLinecastHit.distance - skin;
			}
			
			center = desiredPos + this.height * worldUp;
			if(Linecast(center - (direction*skin),direction, length + skin))
			{
				length = lastLinecastHit.distance - skin;
			}
		}

		// move
		Vector3 offsetPosition = desiredPos + direction*length;

		Vector3 desiredOffsetPosition = offsetPosition-gridOrigin;
		
		// limit VERTICAL
		float currentHeadPos = desiredOffsetPosition.y;
		float minHeight      = currentHeadPos;
		minHeight -= radius;
		
		float maxHeight      = currentHeadPos+height;
		
		// Snaps the lowest sample to the side grid relative to gridOrigin; e.g. y 0.3, radius 1
		// and sideGrid 0.5 give ceil(-1.4)*0.5 + 0.25 = -0.25, so samples run at -0.25, 0.25, 0.75
		// and 1.25, up to 1.3.
		minHeight = Mathf.Ceil(minHeight/sideGrid)*sideGrid + mHalfSideGrid;

		// Flags are rebuilt on every call, so they describe only the latest Move.
		mLastCollisionFlag = 0;
		
		if(minHeight > maxHeight) minHeight = maxHeight;
		
		for(float i = minHeight; i<=maxHeight;i += sideGrid)
		{
			float mid = i-currentHeadPos;
			
			Vector3 center;
			
			center = offsetPosition;
			center.y += mid;
			if(Linecast(center + worldRight*skin ,worldLeft,mSkinAndRadius)) {
				mLastCollisionFlag |= COLLIDE_LEFT;
				// The hit distance is below skin plus radius, so this negative amount along left
				// moves the body right, out of the wall.
				offsetPosition += worldLeft*(lastLinecastHit.distance-mSkinAndRadius);
			}
			if(Linecast(center + worldLeft*skin,worldRight,mSkinAndRadius)) {
				mLastCollisionFlag |= COLLIDE_RIGHT;
				offsetPosition += worldRight*(lastLinecastHit.distance-mSkinAndRadius);
			}
			
			// Walls on both sides leave no room, so the whole step is dropped, the start position
			// restored and sampling stopped.
			if((mLastCollisionFlag & (COLLIDE_LEFT|COLLIDE_RIGHT)) == (COLLIDE_LEFT|COLLIDE_RIGHT)) {
				offsetPosition = desiredPos;
				break;
			}
	
			
		}
		
		// Keeps the resolved x, so a later top-and-bottom squeeze undoes only the vertical push.
		desiredPos.x = offsetPosition.x;
		desiredOffsetPosition = offsetPosition-gridOrigin;
		
		float currentPosX = desiredOffsetPosition.x;
		float upMove = 0.0f;
		float offsetY;
		Vector3 baseEnd; 

		baseEnd = offsetPosition + (height-skin)*worldUp;
		
		// Central probe from just below the head sphere's center; upMove turns negative by how
		// much closer than radius the ceiling is.
		if(Linecast(baseEnd, worldUp, mSkinAndRadius))
		{
			float distance = lastLinecastHit.distance-skin;		
			upMove = Mathf.Min(upMove, distance-radius);
		}
		
		float minPosX        = currentPosX-radius;
		float maxPosX        = currentPosX+radius+mHalfCeilingGrid;
		
		// Column centers sit on the ceiling grid; e.g. x 0.3, radius 1 and grid 0.5 give offsets
		// -1.05, -0.55, -0.05, 0.45 and 0.95.
		minPosX        = Mathf.Floor(minPosX/ceilingGrid)*ceilingGrid + mHalfCeilingGrid;
		bool limitLeft = false;
		bool limitRight= false;
		
		for(float i = minPosX; i < maxPosX; i += ceilingGrid)
		{
			offsetY = i - currentPosX;
			// Skips columns lying wholly left of the sphere.
			if(offsetY + mHalfCeilingGrid <= -radius) continue;
            
            if(Linecast(baseEnd + offsetY*worldRight, worldUp, mSkinAndRadius)) {
				float distance = lastLinecastHit.distance-skin;
				float left     = offsetY - mHalfCeilingGrid;
				float right    = offsetY + mHalfCeilingGrid;
				
				float hl = BoundHeight(left);
				float hr = BoundHeight(right);
				
				// Compares the ceiling with the sphere's top at both column edges; a hit at or
				// above both edges leaves the sphere untouched.
				if(distance >= hl && distance >= hr) continue;
				
				// If hit left region
				if(distance < hl) {
					// A penetrating edge farther than slipRadius from the center marks its side as
					// limited.
					if(left < -slipRadius) {
						limitLeft = true;
					}
					else if(left > slipRadius) {
						limitRight = true;
					}
					
					upMove = Mathf.Min(upMove, distance - hl);
				}
				
				// If hit right region
				if(distance < hr) {
					if(right < -slipRadius) {
						limitLeft = true;
					}
					else if(right > slipRadius) {
						limitRight = true;
					}
					
					upMove = Mathf.Min(upMove, distance - hr);
				}	
			}
		}
		
		// Limits on both sides, or none, give no slip direction.
		if(limitLeft && limitRight) {
			mLastSlipDirection = 0;
		}
		else if(limitLeft) {
			mLastSlipDirection = COLLIDE_LEFT;
		}
		else if(limitRight) {
			mLastSlipDirection = COLLIDE_RIGHT;
		}
		else {
			mLastSlipDirection = 0;
		}
		
		if(upMove < 0) {
			offsetPosition += worldUp*upMove;
			mLastCollisionFlag |= COLLIDE_TOP;
		}

		desiredOffsetPosition = offsetPosition-gridOrigin;
		currentPosX = desiredOffsetPosition.x;
		minPosX        = currentPosX-radius;
		maxPosX        = currentPosX+radius+mHalfCeilingGrid;
		
		minPosX        = Mathf.Floor(minPosX/ceilingGrid)*ceilingGrid + mHalfCeilingGrid;

		// Floor probes start skin plus half the height above the base and reach exactly down to
		// it, treating the bottom as flat.
		float bottomHeight = skin + height/2; 
		upMove = 0;
		
		baseEnd = offsetPosition + (bottomHeight)*worldUp;
		
		for(float i = minPosX; i < maxPosX; i += ceilingGrid)
		{
			offsetY = i - currentPosX;
			if(offsetY + mHalfCeilingGrid <= -radius) continue;
            
            if(Linecast(baseEnd + offsetY*worldRight, worldDown, bottomHeight))
			{
				// Negative when ground lies above the base; the deepest column decides how far the
				// body is lifted.
				float distance = lastLinecastHit.distance-bottomHeight;
				
				upMove = Mathf.Min(upMove, distance);
            }
		}
		
		if(upMove < 0) {
			offsetPosition += worldDown*upMove;
			mLastCollisionFlag |= COLLIDE_BOTTOM;
		}

		// Squeezed between ceiling and floor, the vertical correction is dropped, keeping the
		// start height with the resolved x.
		if((mLastCollisionFlag & (COLLIDE_TOP|COLLIDE_BOTTOM)) == (COLLIDE_TOP|COLLIDE_BOTTOM)) {
			offsetPosition = desiredPos;
		}
		
		body.position = offsetPosition;
	}
	
	/// <summary>
	/// Draws both spheres from transform rather than body, with a translucent fill on the base
	/// sphere.
	/// </summary>
	public void OnDrawGizmos()
	{
		Vector3 position = transform.position;
		Vector3 up       = transform.up;
		Vector3 right    = transform.right;

		Gizmos.DrawWireSphere(position + up*height, radius);
		Gizmos.DrawWireSphere(position, radius);
		
		Gizmos.DrawLine(position + right*radius , position + up*height + right*radius);
		Gizmos.DrawLine(position - right*radius , position + up*height - right*radius);
		Gizmos.DrawLine(position + right*radius , position - right*radius);
		
		Gizmos.color = new Color(1,1,1,0.5f);
		Gizmos.DrawSphere(position, radius);
	}
}
