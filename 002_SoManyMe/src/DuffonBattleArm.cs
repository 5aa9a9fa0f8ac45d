/*
 * Shows, resets and breaks one boss arm. Awake records the body's starting rotation; ShowArm and
 * StopAllActions both restore that rotation and stop the animation. BreakArm cross-fades to the
 * broken animation while a coroutine turns the body to identity over 0.2 seconds.
 */
using UnityEngine;
using System.Collections;

public class DuffonBattleArm : MonoBehaviour {
	public Transform body;

	public Animation clip;
	
	Quaternion mRotation;
	
	void Awake() {
		mRotation = body.rotation;
	}
	
	public void StopAllActions() {
		StopAllCoroutines();
		SMMTools.SetActive(gameObject, false);
		body.rotation = mRotation;
		clip.Stop();
	}

	public void ShowArm() {		
		SMMTools.SetActive(gameObject, true);
		body.rotation = mRotation;
		clip.Stop();
		clip.Play("open");
		clip.PlayQueued("idle");
		clip.Sample();
	}

	public void BreakArm() {
		clip.CrossFade("broken");
		StartCoroutine(StepRotateToZero(0.2f));
	}

	IEnumerator StepRotateToZero(float sec) {
		float timer = 0;
		Quaternion start = body.rotation;
		while (true) {
			timer += Time.deltaTime;
			// Clamping lets the last step land exactly on identity, and the loop then breaks
			// without yielding again.
			float progress = Mathf.Clamp01(timer / sec);
			body.rotation = Quaternion.Lerp(start, Quaternion.identity, progress);
			if (progress >= 1) {
				break;
			}
			yield return null;
		}
	}

}
