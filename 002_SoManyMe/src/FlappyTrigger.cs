using UnityEngine;

/// <summary>
/// Score gate of the Flappy Bomber mini-game: a FlappyBomber flying into it hands the pass on to
/// its delegate. All triggers of one gate share the same body.
/// </summary>
public class FlappyTrigger : MonoBehaviour {
	public Transform body;

	private Collider mLastCollider;
	private FlappyBomber mLastBomber;

	private void OnTriggerEnter(Collider collider) {
		// The bomber lookup is cached per collider, so only a new collider calls GetComponent.
		if (mLastCollider != collider) {
			mLastCollider = collider;
			mLastBomber = collider.GetComponent<FlappyBomber>();
		}
		if (mLastBomber != null) {
			mLastBomber.OnEnterFlappyTrigger(this, collider);
		}
	}
}
