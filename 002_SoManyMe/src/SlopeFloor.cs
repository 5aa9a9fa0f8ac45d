/*
 * Floor profile for a CharacterMotor between the left and right points. A circular arc rises from
 * each end, with its centre leftRadius or rightRadius above the point and ending at an edge point
 * set by leftAngle or rightAngle; a straight segment joins the two edges. GetFloorPoint gives the
 * floor height at an x. GetRotation tilts a motor near the floor, and Move walks it along the
 * profile and lifts it back above. The cached shape is refreshed only in Awake and by the gizmo
 * and debug methods.
 */
using UnityEngine;

public class SlopeFloor : VectorFloor {
	
	public Transform left;
	public Transform right;	
	public bool autoRemove = true;
	public float paddingLeft = 1;
	public float paddingRight = 1;
	public float leftRadius;
	public float rightRadius;
	public float leftAngle;
	public float rightAngle;
	public bool rotate = true;
	
	private Vector3 ll;
	private Vector3 rr;
	
	private Quaternion mEdgeRotation;
	private Vector3 mLeftCenter;
	private Vector3 mRightCenter;
	private Vector3 mLeftEdge;
	private Vector3 mRightEdge;
	
	void Awake ()
	{
		ReloadData();
	}
	
	/// <summary>
	/// The padding extends the region where the floor keeps hold of a motor past both end points.
	/// </summary>
	public bool IsInXRange (Vector3 point)
	{
		float x = point.x;		
		
		return (ll.x - paddingLeft) <= x && x <= (rr.x + paddingRight);
	}
	
	public bool IsNearFloor (Vector3 point)
	{
		// Near means at most 0.2 above the floor, or anywhere below it: with the floor at 1.0,
		// 1.15 counts and 1.25 does not.
		if (GetFloorPoint(point).y + 0.2f >= point.y)
		{
			return true;
		}
		return false;
	}
	
	Quaternion FromToRotation (Vector3 a, Vector3 b)
	{
		float a2 = Mathf.Atan2(a.y, a.x);
		float b2 = Mathf.Atan2(b.y, b.x);
		float r = b2 - a2;
		return Quaternion.Euler(0,0,r * Mathf.Rad2Deg);
	}
	
	Quaternion FromUpToRotation (Vector3 b)
	{
		float b2 = Mathf.Atan2(b.y, b.x);
		return Quaternion.Euler(0,0,b2 * Mathf.Rad2Deg - 90);
	}
	

	public override Quaternion GetFloorRotation (CharacterMotor motor)
	{	
		if (rotate)
		{
			return GetRotation(motor.Center);
		}
		else
		{
			return Quaternion.identity;
		}
	}
	
	Quaternion GetRotation (Vector3 point)
	{		
		if (!IsInXRange(point))
		{
			return Quaternion.identity;
		}

		float x = point.x;

		if (x <= ll.x)
		{
			return Quaternion.identity;
		} 
		else if (x >= rr.x)
		{
			return Quaternion.identity;
		}

		if (IsNearFloor(point))
		{ 
			Vector3 offset;
			Vector3 center;
			if (x < mLeftEdge.x)
			{
				offset = GetFloorPoint(point);
				center = mLeftCenter;
			}
			else if(x > mRightEdge.x)
			{
				offset = GetFloorPoint(point);
				center = mRightCenter;
			}
			else
			{
				// middle
				return mEdgeRotation;
			}
			
			// Either branch yields a direction pointing up out of the floor, which becomes the
			// motor's up.
			if (offset.y > center.y)
			{
				return FromUpToRotation(offset - center);
			}
			else
			{
				return FromUpToRotation(center - offset);
			}
		}
		else
		{
			return Quaternion.identity;
		}
	}
	
	Vector3 GetFloorPoint(Vector3 point)
	{
		float x = point.x;

		if (x <= ll.x)
		{
			return new Vector3(x, ll.y, 0);
		} 
		else if (x >= rr.x)
		{
			return new Vector3(x, rr.y, 0);
		} 
		else if (x < mLeftEdge.x)
		{
			// Lower half of the left circle. With radius 2, centre (0,2) and x 1, ax/r is 0.5 and
			// the angle is 60 degrees, so ay is about 1.73 and the floor sits at y 0.27.
			float ax = x - mLeftCenter.x;
			float angle = Mathf.Acos(ax / leftRadius);
			float ay = Mathf.Sin(angle) * leftRadius;
			return new Vector3(x, mLeftCenter.y - ay, 0);
		}
		else if (x > mRightEdge.x)
		{
			float ax = mRightCenter.x - x;
			float angle = Mathf.Acos(ax / rightRadius);
			float ay = Mathf.Sin(angle) * rightRadius;
			return new Vector3(x, mRightCenter.y - ay, 0);
		}
		else
		{
			// Between the edges, the height is interpolated linearly by x.
			float centerValue = (x - mLeftEdge.x) / (mRightEdge.x - mLeftEdge.x);
			return Vector3.Lerp(mLeftEdge, mRightEdge, centerValue);
		}
	}
	
	public override void Move (CharacterMotor motor, Vector3 direction, float length)
	{
		Vector3 offset = motor.body.up * motor.radius;
		Vector3 rp =  motor.body.position + offset;
		
		// Pure vertical input: moving up follows the slope's local up, while moving down
		// translates straight.
		if (direction.x == 0 && direction.y != 0)
		{
			if (direction.y > 0) 
			{
				Vector3 moveDirection = GetRotation(rp) * direction;
				Vector3 oldPosition = motor.body.position;
				motor.Translate(moveDirection, length, true);
				Vector3 newPosition = motor.body.position;
				Vector3 v1 = newPosition - oldPosition;
				// Keeps only the part of the actual displacement along moveDirection, dropping any
				// sideways drift the translation picked up.
				float dot = Vector3.Dot(v1, moveDirection);
				motor.body.position = oldPosition + moveDirection * dot;
			}
			else
			{
				motor.Translate(direction, length, true);
			}		
			
			rp =  motor.body.position + offset;
			if (IsInXRange(rp))
			{
				Vector3 cp = GetFloorPoint (rp);
				if (rp.y < cp.y)
				{
					motor.body.position = cp - offset;
					motor.AddCollisionFlag(CharacterMotor.COLLIDE_LEFT | CharacterMotor.COLLIDE_RIGHT);
				}
			}
			else
			{				
				if (autoRemove) 
				{				   
					motor.vectorFloor = null;
				}
			}
			
			return;
		}		
		
		if (IsInXRange(rp))
		{
			if (IsNearFloor(rp))
			{
				Vector3 v = GetRotation(rp) * direction;				
				// Looks ahead by length plus the motor radius. If the way is clear, the motor
				// steps along the tilted direction and is set on the floor point at the new x, so
				// it hugs the curve.
				if (!motor.Linecast(rp, v, length + motor.radius))
				{
					rp += v * length;
					Vector3 cp = GetFloorPoint(rp);
					motor.body.position = cp - offset;
				}
				else if (v.y <= 0 && CharacterMotor.IsAttributedLayer(motor.lastLinecastHit.collider.gameObject.layer))
				{
					motor.Translate(direction, length, true);
				}
			}
			else
			{
				motor.Translate(direction, length, true);
			}
		}
		else
		{			
			motor.Translate(direction, length, true);			

			if (autoRemove) 
			{				   
				motor.vectorFloor = null;
			}
		}	
		
		rp =  motor.body.position + offset;
		
		// A final clamp for every path: a motor whose centre ended below the floor is lifted onto
		// it and flagged as colliding left and right.
		Vector3 cp2 = GetFloorPoint (rp);
		if (rp.y < cp2.y)
		{
			motor.body.position = cp2 - offset;
			motor.AddCollisionFlag(CharacterMotor.COLLIDE_LEFT | CharacterMotor.COLLIDE_RIGHT);
		}
	}
	
	void ReloadData ()
	{
		ll = left.position;
		rr = right.position;
		mLeftCenter = left.position + Vector3.up * leftRadius;
		mRightCenter = right.position + Vector3.up * rightRadius;
		// Edge points come from rotating up by the angle about z and scaling by the radius from
		// the centre. Angle 0 gives the top of the circle; 180 gives the end point itself.
		mLeftEdge = Quaternion.Euler(0, 0, leftAngle) * Vector3.up * leftRadius + mLeftCenter;
		mRightEdge = Quaternion.Euler(0, 0, rightAngle) * Vector3.up * rightRadius + mRightCenter;
		mEdgeRotation = FromToRotation (Vector3.right, mRightEdge - mLeftEdge);
	}
	
	public float GetDebugLeft ()
	{
		ReloadData();
		
		// Returns the angle in degrees between the left radius at its edge and the middle segment.
		// GetScore rewards any multiple of 90.
		Vector3 v1 = mLeftEdge - mLeftCenter;
		Vector3 v2 = mRightEdge - mLeftEdge;
		float a2 = Mathf.Atan2(v2.y, v2.x);
		float b2 = Mathf.Atan2(v1.y, v1.x);
		return (b2-a2) * Mathf.Rad2Deg;
	}
	
	public float GetDebugRight ()
	{
		ReloadData();
		
		Vector3 v1 = mRightEdge - mRightCenter;
		Vector3 v2 = mRightEdge - mLeftEdge;
		float a2 = Mathf.Atan2(v2.y, v2.x);
		float b2 = Mathf.Atan2(v1.y, v1.x);
		return (b2-a2) * Mathf.Rad2Deg;
	}
	
	float GetScore (float debug)
	{
		// Scores closeness to a multiple of 90: 90 scores 90, 45 scores 45 and 89.9 scores 89.9.
		// The path is drawn green only when both ends score at least 89.8.
		float v = Mathf.Abs(debug % 90);
		return 90 - Mathf.Min(v, 90 - v);
	}
	
	void OnDrawGizmos()
	{
		if (left == null)
		{
			return;
		}
		if (right == null)
		{
			return;
		}

		ReloadData();

		if (GetScore(GetDebugLeft()) >= 89.8f &&
			GetScore(GetDebugRight()) >= 89.8f)
		{
			Gizmos.color = Color.green;
		}
		else
		{
			Gizmos.color = Color.red;
		}
		
		GizmosDrawPath(0);

		Color gizmoColor = Gizmos.color;
		gizmoColor.a = 0.2f;
		Gizmos.color = gizmoColor;
		
		GizmosDrawPath(-0.5f);
		GizmosDrawPath(0.5f);
		
		Gizmos.color = Color.yellow;
		Vector3 a = GetFloorPoint(left.position - paddingLeft  * Vector3.right);
		Gizmos.DrawLine (a - Vector3.up * 0.5f, a + Vector3.up * 0.5f);
		a = GetFloorPoint(right.position + paddingRight  * Vector3.right);
		Gizmos.DrawLine (a - Vector3.up * 0.5f, a + Vector3.up * 0.5f);
	}
	
	Vector3 GetFloorPoint(Vector3 point, float height)
	{
		Vector3 p = GetFloorPoint (point);
		if (height == 0)
		{
			return p;
		}
		else
		{
			Quaternion r = GetRotation(p);
			return p + r * Vector3.up * height;
		}
	}
	
	void GizmosDrawPath (float height)
	{
		Vector3 a = GetFloorPoint(ll - paddingLeft * Vector3.right, height);
		// Samples every 0.2 units across the padded range; the y passed in is ignored by
		// GetFloorPoint.
		for(float x = a.x; x < rr.x + paddingRight; x += 0.2f)
		{
			Vector3 b = GetFloorPoint(new Vector3(x, a.y, 0), height);
			Gizmos.DrawLine(a, b);
			a = b;
		}
		Gizmos.DrawLine(a, GetFloorPoint(rr + paddingRight * Vector3.right, height));
	}
	
	void OnDrawGizmosSelected()
	{
		if (left == null)
		{
			return;
		}
		if (right == null)
		{
			return;
		}
		ReloadData();
		Gizmos.color = new Color(1,1,1,0.3f);
		Gizmos.DrawWireSphere(mLeftCenter, leftRadius);
		Gizmos.DrawWireSphere(mRightCenter, rightRadius);
		Gizmos.DrawLine(mLeftEdge, mRightEdge);
		Gizmos.DrawLine(mLeftCenter, mLeftEdge);
		Gizmos.DrawLine(mRightCenter, mRightEdge);
	}	
}
