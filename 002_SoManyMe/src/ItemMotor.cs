/*
 * Moves a sphere-shaped body along one direction with a single raycast, stopping it where the
 * sphere's surface touches the first collider in collisionMask. Each Move records whether it hit
 * and which collider, and the platform getters read that state. The cached skin+radius and centre
 * offset come from ReloadData, which Awake calls.
 */
using UnityEngine;

public class ItemMotor : MonoBehaviour
{
	#region Public Properties

	public bool debug;
	public float radius = 1.0f;
	public float skin = 0.1f;
	public Transform body;

	#endregion

	#region Private Properties
	
	/// <summary>
	/// Cached by ReloadData. It must be refreshed after radius or skin changes, or Move keeps using
	/// the old sizes.
	/// </summary>
	float mSkinAndRadius;
	float mHalfSideGrid;
	float mHalfCeilingGrid;
	Vector3 mOffset;
	public LayerMask collisionMask;
	int mLastCollisionFlag = 0;
	Collider mLastPlatform;

	#endregion
	
	#region Public Getters
	
	public Collider LastPlatform {
		get { return mLastPlatform; }
	}
	
	/// <summary>
	/// Returns null unless the latest Move ended in a hit, even though LastPlatform still holds the
	/// earlier collider.
	/// </summary>
	public Collider CurrentPlatform {
		get {
			if (!CollidedBottom) {
				return null;
			}
			return mLastPlatform;
		}
	}
	
	#endregion
	
	#region Initializations
	
	public void Awake() {
		ReloadData();
	}
	
	#endregion
	
	#region Collider Detection Getter
	
	/// <summary>
	/// Set to 1 when the latest Move hit something and to 0 when it did not.
	/// </summary>
	public int CollisionFlag {
		get { return mLastCollisionFlag; }
	}
	
	public bool CollidedTop {
		get { return mLastCollisionFlag == 1; }
	}
	
	public bool CollidedBottom {
		get { return mLastCollisionFlag == 1; }
	}
	
	public bool CollidedLeft {
		get { return mLastCollisionFlag == 1; }
	}
	
	public bool CollidedRight {
		get { return mLastCollisionFlag == 1; }
	}
	
	#endregion
	
	#region Collider Detection
	
	[HideInInspector]
	public RaycastHit lastLinecastHit;
	/// <summary>
	/// The hit result is kept in lastLinecastHit so Move can read the distance and collider
	/// afterwards.
	/// </summary>
	public bool Linecast(Vector3 center, Vector3 direction, float length) {
		if (Physics.Raycast(center, direction, out lastLinecastHit, length, collisionMask)) {
			if (debug) {
				Debug.DrawLine(center, center + direction * lastLinecastHit.distance, Color.red);
			}
			return true;
		}
		
		if (debug) {
			Debug.DrawLine(center, center + direction * length, Color.green);
		}		
		return false;
	}
	#endregion
	
	#region Data Reload
	
	public void ReloadData() {
		mSkinAndRadius = skin + radius;
		mOffset = radius * Vector3.up;
	}
	
	#endregion
	
	/// <summary>
	/// A negative length is turned into a positive length along the reversed direction.
	/// </summary>
	public void Move(Vector3 direction, float length) 
	{
		if (length < 0)
		{
			direction = -direction;
			length = -length;
		}

		if (length == 0)
		{
			// A zero move clears the collision flag but keeps mLastPlatform.
			mLastCollisionFlag = 0;
			return;
		}
		
		Vector3 target = body.position + mOffset;		
		// The ray starts skin behind the sphere centre and reaches skin+radius past the move. For
		// example, with radius 1, skin 0.1 and length 2, a hit at 1.6 moves the centre 0.5,
		// leaving it exactly radius from the hit point. A hit nearer than 1.1 moves the body
		// backwards.
		if (Linecast(target - skin * direction, direction, length + mSkinAndRadius)) 
		{
			mLastCollisionFlag = 1;
			mLastPlatform = lastLinecastHit.collider;
			target = target + direction * (lastLinecastHit.distance - mSkinAndRadius);
		} 
		else 
		{
			mLastCollisionFlag = 0;
			target = target + direction * length;
		}		
		
		body.position = target - mOffset;
	}
	
	public void OnDrawGizmos() 
	{
		Gizmos.DrawWireSphere(transform.position + Vector3.up * radius, radius);
	}
}
