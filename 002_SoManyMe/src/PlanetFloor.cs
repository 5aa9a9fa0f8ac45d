/*
 * Lets a CharacterMotor walk around a circular body centred on body.position, using
 * motor.vectorState as per-motor state. A new motor moves as on a plain floor and is pushed out of
 * the radius; once inside enterRange it becomes entered. An entered motor orbits the centre on
 * horizontal input and moves along its local up on vertical input. When it passes removeRange it
 * drops back to new. GetFloorRotation tilts only entered motors.
 */
using UnityEngine;

public class PlanetFloor : VectorFloor {
	
	public Transform body;
	public bool autoRemove = true;
	public float radius = 3;
	public float removeRange = 5;
	public float enterRange = 4;
	
	private float mSquaredEnterRange;
	private float mSquaredRemoveRange;
	private float mSquaredRadius;
	private Vector3 mOrigin;
	
	const int STATE_NEW = 0;
	const int STATE_ENTERED = 1;
	const int STATE_EXITING = 2;
	
	void ReloadData()
	{
		// Caches the origin and squared ranges that Move reads; Move calls this first.
		mOrigin = body.position;
		
		mSquaredRadius = radius * radius;
		mSquaredEnterRange = enterRange * enterRange;
		mSquaredRemoveRange = removeRange * removeRange;
	}
	
	Quaternion FromUpToRotation (Vector3 b)
	{
		float b2 = Mathf.Atan2(b.y, b.x);
		// Turns up toward b. For b = (1,0), Atan2 gives 0, and the -90 degree roll maps up onto
		// +x.
		return Quaternion.Euler(0,0,b2 * Mathf.Rad2Deg - 90);
	}
	
	Quaternion GetRotation (Vector3 p)
	{				
		return FromUpToRotation(p - mOrigin);
	}

	void FixPosition (CharacterMotor motor)
	{
		Vector3 offset 	= motor.body.up * motor.radius;
		Vector3 p 			= motor.body.position + offset;
		Vector3 v 			= p - mOrigin;
		
		float d = v.sqrMagnitude;
		
		// Squared distances avoid a square root. A motor outside the radius is left alone; one
		// inside is pushed out to the surface along the line from the centre.
		if (d > mSquaredRadius)
		{
			return;
		}
		
		p = mOrigin + v.normalized * radius;
		motor.body.position = p - offset; 
		
		motor.AddCollisionFlag(CharacterMotor.COLLIDE_LEFT | CharacterMotor.COLLIDE_RIGHT);
	}

	
	public override Quaternion GetFloorRotation (CharacterMotor motor)
	{
		if (motor.vectorState == STATE_ENTERED)
		{
			return GetRotation(motor.Center);
		}
		else
		{
			return Quaternion.identity;
		}
	}
	
	public override void Move (CharacterMotor motor, Vector3 direction, float length)
	{
		ReloadData();
		Vector3 p 			= motor.Center;
		int state 			= motor.vectorState;
		float d 			= (mOrigin - p).sqrMagnitude;		
		
		if (state == STATE_ENTERED)
		{
			if(direction.x != 0)
			{
				Vector3 input = p - mOrigin;
				// Converts the walked arc length to degrees: radius 3 and length 0.5 give about
				// 9.5 degrees. The motor then translates along the chord to that point.
				float angle = 180.0f * length / (Mathf.PI * radius);
				Vector3 rotated = Quaternion.Euler(0, 0, -direction.x * angle) * input;
				Vector3 newPos = rotated + mOrigin;
				Vector3 v = newPos - p;
				motor.Translate(v.normalized, v.magnitude);
			}
			else if (direction.y < 0) 
			{
				
				motor.Translate(GetRotation(p) * direction, length);
			}
			else if (direction.y > 0) 
			{
				motor.Translate(GetRotation(p) * direction, length);
			}						
			p = motor.Center;
			d = (mOrigin - p).sqrMagnitude;
			if (d >= mSquaredRemoveRange)
			{
				motor.vectorState = STATE_NEW;
				if (autoRemove)
				{
					motor.vectorFloor = null;
				}
			}
			else
			{			
				FixPosition(motor);
			}
		}
				
		// Tests the state read before the entered branch, so a motor that dropped to new in this
		// call is not moved a second time.
		if (state == STATE_NEW)
		{
			base.Move(motor, direction, length);
			
			FixPosition(motor);
			
			p = motor.Center;
			d = (mOrigin - p).sqrMagnitude;	
			if (d <= mSquaredEnterRange)
			{
				motor.vectorState = STATE_ENTERED;
			}
		} 		
	}	
	
	void OnDrawGizmos()
	{
		if (body == null)
		{
			return;
		}
		
		ReloadData();
		
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(body.position, radius);
		
		Gizmos.color = new Color(0,1,0,0.2f);
		Gizmos.DrawWireSphere(body.position, enterRange);
		Gizmos.DrawWireSphere(body.position, removeRange);
	}		
}
