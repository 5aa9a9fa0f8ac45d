/*
 * Stands in for a Duffling that a separate camera draws, so the Duffling can be hit in the
 * character camera's space. Each frame it copies the Duffling's screen position across the two
 * cameras and enables its collider only while the Duffling is active. Rocket hits and collisions
 * are passed on to the Duffling unless it is inactive.
 */
using UnityEngine;

public class DufflingCollider : Agent
{
	public override int family { get { return Family.DUFFLING; } }
	public Duffling duffling;
	public Camera   dufflingCamera;
	Collider mCollider;
	
	public void ReloadPosition()
	{
		Vector3 vpPoint = dufflingCamera.WorldToViewportPoint(duffling.body.position);
		Vector3 wPoint = World.camera.characterCamera.ViewportToWorldPoint(vpPoint);
		// z is forced to 0 to keep the collider on the gameplay plane, whatever depth the viewport
		// mapping returns.
		wPoint.z = 0;
		body.position = wPoint;
	}
	
	void Awake()
	{
		if(mCollider == null) mCollider = collider;
	}
	
	//MonoBehaviour
	public void Update()
	{
		mCollider.enabled = SMMTools.GetActive(duffling.gameObject);
		ReloadPosition();
	}
	
	public override void OnHitRocket(Agent rocket, Vector3 hitPoint)
	{
		if(!SMMTools.GetActive(duffling.gameObject)) return;
		duffling.OnHitRocket(rocket,hitPoint);
	}
	
	public void OnCollisionEnter(Collision collision)
	{
		if(!SMMTools.GetActive(duffling.gameObject)) return;
		duffling.OnCollisionEnter(collision);
	}
}
