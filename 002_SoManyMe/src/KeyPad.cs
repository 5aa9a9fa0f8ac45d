/*
 * Keypad that links a KeyTrigger to a Battery. Inserting a key plays a sound and powers the
 * battery 0.5 s later, while releasing it cuts power at once. On level reset, an inserted key is
 * released from the trigger and respawned.
 */
using System.Collections;

using UnityEngine;

public class KeyPad : MonoBehaviour, IResettable {
	public Battery battery;
	public KeyTrigger keyTrigger;

	public bool resettable;

	public SFXSet sound;

	public SFX insertSound;

	#region MonoBehaviour
	
	void Awake() {
		if (resettable) {
			World.current.AddResettable(this);
		}

		// Hooks this pad's handlers into the trigger's callback fields.
		keyTrigger.mOnKeyInsert = OnKeyTriggerInsert;
		keyTrigger.mOnKeyRelease = OnKeyTriggerRelease;
	}

	#endregion

	#region KeyTrigger

	public void OnKeyTriggerInsert() {
		sound.Play(insertSound);
		sound.RemoveAllSources(0.4f);

		StartCoroutine(WaitAndOpenRoutine());
	}

	IEnumerator WaitAndOpenRoutine() {
		yield return new WaitForSeconds(0.5f);
		battery.SetPower(true);
	}

	public void OnKeyTriggerRelease() {
		battery.SetPower(false);
	}

	#endregion
	
	public void OnResetLevel()
	{
		// Nothing is inserted, so there is nothing to eject.
		if (keyTrigger.key == null) return;

		// The key is read before release so it can still be respawned afterwards.
		IKey key = keyTrigger.key;
		keyTrigger.ReleaseKey();

		key.RespawnKey();
	}

	void OnDrawGizmos()
	{
		if (battery == null) {
			return;
		}

		// A red box marks a battery with neither output set.
		if (battery.output == null && battery.negativeOutput == null) {
			Color color = Color.red;
			color.a = 0.50f;
			Gizmos.color = color;
			Gizmos.DrawCube(transform.position + Vector3.up * 1.0f, new Vector3(3.0f, 2.0f, 1.0f));
		}
	}
	
}
