/*
 * Passes rocket hits on the head to its juggernaut, and on physical contact tells the touched
 * Agent it was touched by a monster.
 */
using UnityEngine;

public class JuggernautHead : Agent {

	public Juggernaut juggernaut;
	private Agent mLastCollisionAgent = null;
	private Collider mLastCollisionCollider = null;
	private Vector3 mLastCollisionPoint = Vector3.zero;
	
	public override int family {
		get {
			return Family.JUGGERNAUT;
		}
	}
	
	public override void OnHitRocket(Agent rocket, Vector3 hitPoint) {
		juggernaut.OnHitRocket(rocket, hitPoint);
	}
	
	void OnCollisionEnter(Collision collision) {
		Collider collider = collision.collider;
		// Caches the Agent lookup per collider so repeated contacts skip GetComponent; a collider
		// without an Agent stays ignored until a different collider touches.
		if (mLastCollisionCollider != collider) {
			mLastCollisionCollider = collider;
			mLastCollisionAgent = collision.gameObject.GetComponent<Agent>();
		}
		
		if (mLastCollisionAgent != null) {
			Vector3 hitPoint = collision.contacts[0].point;
			mLastCollisionPoint = hitPoint - body.position;
			mLastCollisionAgent.OnTouchMonster(this, hitPoint, 10);
		}
	}
}
