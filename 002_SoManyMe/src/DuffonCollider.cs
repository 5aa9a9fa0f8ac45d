/*
 * Stands in for a Duffon that a separate camera draws. Each frame it copies the Duffon's screen
 * position into the character camera's world and enables its collider only while the Duffon is
 * active. Rocket hits and collisions are passed on to the Duffon unless it is inactive.
 */
using UnityEngine;

public class DuffonCollider:Agent
{
	public override int family { get { return Family.DUFFON; } }
	public Duffon duffon;
	public Camera   duffonCamera;
	Collider mCollider;
	
	void Awake()
	{
		if(mCollider == null) mCollider = collider;
	}
	
	public void ReloadPosition()
	{
		Vector3 vpPoint = duffonCamera.WorldToViewportPoint(duffon.body.position);
		Vector3 wPoint = World.camera.characterCamera.ViewportToWorldPoint(vpPoint);
		// z is set to 0 to keep the collider on the gameplay plane.
		wPoint.z = 0;
		body.position = wPoint;
	}
	
	//MonoBehaviour
	public void Update()
	{
		mCollider.enabled = SMMTools.GetActive(duffon.gameObject);
		ReloadPosition();
	}
	
	public override void OnHitRocket(Agent rocket, Vector3 hitPoint)
	{
		if(!SMMTools.GetActive(duffon.gameObject)) return;
		duffon.OnHitRocket(rocket,hitPoint);
	}
	
	public void OnCollisionEnter(Collision collision)
	{
		if(!SMMTools.GetActive(duffon.gameObject)) return;
		duffon.OnCollisionEnter(collision);
	}
}
