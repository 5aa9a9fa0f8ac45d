/*
 * Trigger zone that tells an entering Juggernaut to jump, using this point's foot positions and
 * jumpHeight. Gizmos draw the zone and foot markers. When the point is selected, they also draw
 * the jump path through the scene's Juggernaut, or a straight line if none is found.
 */
using UnityEngine;

public class JuggernautJumpPoint : MonoBehaviour
{
	Collider mLastCollider;
	Juggernaut mLastJuggernaut;

	public bool isStatic = true;

	public Vector3 leftFoot, rightFoot;
	public float jumpHeight;

	void OnTriggerEnter(Collider collider)
	{
		// GetComponent runs only when a different collider enters. A null result is cached too.
		if (mLastCollider != collider) {
			mLastCollider = collider;
			mLastJuggernaut = collider.gameObject.GetComponent<Juggernaut>();
		}

		if (mLastJuggernaut != null) {
			mLastJuggernaut.OnHitJuggernautJumpPoint(this);
		}
	}

	void OnDrawGizmos()
	{
		Vector3 pos = (leftFoot + rightFoot) / 2.0f;

		Gizmos.color = new Color(1.0f, 0.0f, 1.0f, 0.1f);
		// The box is sized by localScale and raised half its height, so its base sits at the
		// position.
		Gizmos.DrawCube(transform.position + Vector3.up * transform.localScale.y / 2.0f, transform.localScale);
		Gizmos.DrawIcon(transform.position + Vector3.up / 2.0f, "enemy");
		
		// Feet are drawn as world positions, not offsets from this transform.
		Gizmos.DrawWireSphere(leftFoot, 0.2f);
		Gizmos.DrawWireSphere(rightFoot, 0.2f);
	}

	void OnDrawGizmosSelected()
	{
		if (leftFoot == Vector3.zero && rightFoot == Vector3.zero) {
			// no foot defined.
			return;
		}

		Gizmos.color = new Color(1.0f, 0.0f, 1.0f, 1.0f);
		Gizmos.DrawWireSphere(leftFoot, 0.2f);
		Gizmos.DrawWireSphere(rightFoot, 0.2f);

		Juggernaut juggernaut = FindObjectOfType(typeof(Juggernaut)) as Juggernaut;
		
		Vector3 target = (rightFoot + leftFoot) / 2.0f;
		float apex = 0.0f;
		if (jumpHeight != 0) {
			// The apex is the higher of point + jumpHeight and target + jumpHeight/2. Example:
			// point y 0, target y 4, jumpHeight 3 gives max(3, 5.5) = 5.5. A jumpHeight of 0
			// leaves apex 0.
			apex = Mathf.Max(transform.position.y + jumpHeight, target.y + jumpHeight / 2.0f);
		}
		
		if (juggernaut != null) {
			juggernaut.DrawGizmosJumpPath(transform.position, target, apex);
		} else {
			Gizmos.DrawLine(transform.position, target);
		}
	}
}
