using UnityEngine;

/// <summary>
/// Scales the particle effect under it by particleScale, relative to the scale it was made with;
/// 1 is the original size. A change is applied on the next LateUpdate.
/// </summary>
public class ParticleScaler : MonoBehaviour {
	public float particleScale = 1f;

	private Vector3 mInitialScale;
	private float mAppliedScale = 1f;

	void Awake () {
		mInitialScale = transform.localScale;
		mAppliedScale = 1f;
	}

	void LateUpdate () {
		if (mAppliedScale == particleScale) {
			return;
		}
		mAppliedScale = particleScale;
		transform.localScale = mInitialScale * particleScale;
	}
}
