/*
 * Trigger volume that switches a Tankie's wheel motors between colliding with the platform bit
 * (256) and ignoring it, depending on whether the right wheel's body is below y 7.9. Each
 * OnTriggerStay works out the mask from the right wheel and writes it to both wheels. The gizmo
 * shows the most recent choice in green when the platform bit is on and red when it is off.
 */
using UnityEngine;


public class TankieUnreasonablePhysics3_3 : MonoBehaviour
{
	/// <summary>
	/// Caches the Tankie of the last collider, so GetComponent runs only when a different collider
	/// is reported; it is null when that collider has no Tankie.
	/// </summary>
	Tankie mLastColliderTankie = null;
	Collider mLastCollider = null;
	/// <summary>
	/// Read only by OnDrawGizmos, to colour the volume.
	/// </summary>
	bool mUsePlatform = true;

	void OnTriggerStay (Collider collider)
	{
		if (mLastCollider != collider)
		{
			mLastCollider = collider;
			mLastColliderTankie = mLastCollider.gameObject.GetComponent<Tankie>();
		}

		Tankie tankie = mLastColliderTankie;
		if (tankie == null)
		{
			return;
		}
		
		const int PLATFORM = 256;
		float tankieBodyY = tankie.rightWheel.body.position.y;
		if (tankieBodyY < 7.9f)
		{
			mUsePlatform = false;
			
			int collisionMask = (int)tankie.rightWheel.motor.collisionMask;
			// Setting the bit with OR and then subtracting it clears the bit whatever its prior
			// state: a mask of 257 becomes 257 and then 1, and a mask of 1 becomes 257 and then 1.
			collisionMask |= PLATFORM;
			collisionMask -= PLATFORM;
			tankie.rightWheel.motor.collisionMask = collisionMask;
			// The left wheel receives the right wheel's mask, so any other difference between the
			// two wheel masks is overwritten.
			tankie.leftWheel.motor.collisionMask = collisionMask;
			
		}
		else
		{
			mUsePlatform = true;
			
			int collisionMask = (int)tankie.rightWheel.motor.collisionMask;
			collisionMask |= PLATFORM;
			tankie.rightWheel.motor.collisionMask = collisionMask;
			tankie.leftWheel.motor.collisionMask = collisionMask;
		}

	}
	
	void OnDrawGizmos()
	{
		Gizmos.color = mUsePlatform ? new Color(0.0f, 1.0f, 0.0f, 0.3f) : new Color(1.0f, 0.0f, 0.0f, 0.3f);
		Gizmos.DrawCube(transform.position, transform.localScale);
	}
}
