/*
 * Droppable key card. A GravityItem drops it, and agents touching it are told through OnTouchKey.
 * PlaceKey parents it to a holder with collider and gravity off. ReleaseKey unparents it, sets z
 * to 0, re-enables physics and eases rotation and scale back. Spikes, falling off screen and level
 * reset (when not held) all respawn it at the position saved in Awake.
 */
using UnityEngine;
using System.Collections;

public class Keycard : MonoBehaviour, IResettable, IKey
{
	public bool resettable;
	public int keycode;

	public Transform body;
	public GravityItem gravity;
	public Collider box;
	public SFXSet sound;
	public SFX pickupSound;

	Vector3 mSpawnPoint;

	public GameObject plane;

	bool mHolded;
	Agent mLastAgent;
	Collider mLastCollider;

	void Awake()
	{
		if (resettable) {
			World.current.AddResettable(this);
		}

		// The spawn point is recorded before gravity moves the card.
		mSpawnPoint = body.position;

		gravity.OnFailOffScreen = OnFailOffScreen;
		gravity.OnHitSpike = OnHitSpike;
		// Starts with zero velocity and gravity enabled.
		gravity.ResetData();
	}

	#region IKey implementation

	public int keyCode {
		get {
			return keycode;
		}
	}

	public void PickKey(Transform container)
	{
		sound.Play(pickupSound);
		sound.RemoveAllSources(2.0f);
		PlaceKey(container);
	}

	public void PlaceKey(Transform container, bool animated)
	{
		// Stops any running lerp so two coroutines never drive the transform together.
		StopAllCoroutines();
		if (animated) {
			mHolded = true;

			box.enabled = false;
			gravity.enabled = false;
			
			body.parent = container;
			if (plane != null && container != null) {
				// While held, the plane takes the holder's layer. ReleaseKey sets it back to layer
				// 3.
				plane.layer = container.gameObject.layer;
			}

			StartCoroutine(StepLerpToPlace());
		} else {
			mHolded = true;

			box.enabled = false;
			gravity.enabled = false;
			
			body.parent = container;
			body.localScale = Vector3.one;
			body.localPosition = Vector3.zero;
			body.localRotation = Quaternion.identity;
		}
	}

	public void PlaceKey(Transform container)
	{
		PlaceKey(container, true);
	}

	public void ReleaseKey()
	{
		StopAllCoroutines();

		body.parent = null;
		// Flattens z so the card falls in the z = 0 plane.
		body.position = new Vector3(body.position.x, body.position.y, 0.0f);

		mHolded = false;

		box.enabled = true;
		gravity.enabled = true;
		
		if (plane != null) {
			plane.layer = 3;
		}

		StartCoroutine(StepLerpToGround());
	}

	public void SetPosition(Vector3 point)
	{
		body.position = point;
	}

	/// <summary>
	/// ReleaseKey re-enables physics, ResetData clears velocity, then the card is moved to its
	/// spawn point.
	/// </summary>
	public void RespawnKey()
	{
		ReleaseKey();

		gravity.ResetData();
		body.position = mSpawnPoint;
	}

	IEnumerator StepLerpToPlace()
	{
		float kAnimationDuration = 0.5f;
		float timer = 0.0f;

		while (true) {
			timer += Time.deltaTime;
			float progress = Mathf.Clamp01(timer / kAnimationDuration);
			
			// Each frame lerps from the current value with a growing t, so the card lands exactly
			// on target at 0.5 s. Example: at 0.25 s it covers half the remaining gap.
			body.localScale = Vector3.Lerp(body.localScale, Vector3.one, progress);
			body.localRotation = Quaternion.Lerp(body.localRotation, Quaternion.identity, progress);
			body.localPosition = Vector3.Lerp(body.localPosition, Vector3.zero, progress);

			if (progress >= 1.0f) {
				break;
			}

			yield return null;
		}
	}

	/// <summary>
	/// Position is not lerped here, because gravity moves the card.
	/// </summary>
	IEnumerator StepLerpToGround()
	{
		float kAnimationDuration = 0.5f;
		float timer = 0.0f;

		while (true) {
			timer += Time.deltaTime;
			float progress = Mathf.Clamp01(timer / kAnimationDuration);
			
			body.localRotation = Quaternion.Lerp(body.localRotation, Quaternion.identity, progress);
			body.localScale = Vector3.Lerp(body.localScale, Vector3.one, progress);

			if (progress >= 1.0f) {
				break;
			}

			yield return null;
		}
	}

	#endregion

	public void OnHitSpike(Transform sender)
	{
		RespawnKey();
	}

	public void OnFailOffScreen(Transform sender)
	{
		RespawnKey();
	}

	void OnTriggerEnter(Collider collider)
	{
		if (mHolded) return;

		// Agent lookup is cached per collider, and a null result is cached too.
		if (mLastCollider != collider) {
			mLastCollider = collider;
			mLastAgent = mLastCollider.GetComponent<Agent>();
		}

		if (mLastAgent != null) {
			mLastAgent.OnTouchKey(this);
		}
	}

	#region IResettable implementation

	public void OnResetLevel()
	{
		// A held card is left to its holder. KeyPad.OnResetLevel, for one, releases and respawns
		// its own key.
		if (mHolded) return;
		RespawnKey();
	}

	#endregion
	
}
