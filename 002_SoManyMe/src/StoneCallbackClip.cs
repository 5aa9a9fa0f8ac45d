/*
 * Swaps between two objects every real second, so the loop keeps its pace when the time scale is
 * frozen. OnEnable stops any running loop and restarts it from the first object, and the rotation
 * of the second body is reset each time that body is shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoneCallbackClip : MonoBehaviour
{
	public GameObject set1;
	public GameObject set2;
	public Transform dave2Body;

	private void OnEnable()
	{
		StopAllCoroutines();
		set1.SetActive(false);
		set2.SetActive(false);
		StartCoroutine(StepPlay());
	}
	
	private IEnumerator StepWaitForRealSeconds(float sec)
	{
		// Uses realtimeSinceStartup, which time scale does not affect, so WaitForSeconds would not
		// be equivalent here.
		float endTime = Time.realtimeSinceStartup + sec;
		while (true) {
			if (endTime <= Time.realtimeSinceStartup)
				break;
			yield return null;
		}
	}

	private IEnumerator StepPlay()
	{
		while (true) {
			set1.SetActive(true);
			set2.SetActive(false);
			yield return StartCoroutine(StepWaitForRealSeconds(1f));

			dave2Body.localRotation = Quaternion.identity;
			set1.SetActive(false);
			set2.SetActive(true);
			yield return StartCoroutine(StepWaitForRealSeconds(1f));
		}
	}
}
