/*
 * Loops a three-second cycle of stone, then bomb, then stone with bomb, restarting from the stone
 * whenever the object is enabled.
 */
using System.Collections;
using UnityEngine;

public class UnstableBodyClip : MonoBehaviour {
	public GameObject stone;
	public GameObject bomb;
	
	void OnEnable() {
		StopAllCoroutines();
		
		stone.SetActive(false);
		bomb.SetActive(false);

		StartCoroutine(StepPlay());
	}
	
	/// <summary>
	/// Waits in real time, so the cycle keeps its pace when Time.timeScale is changed or zero.
	/// </summary>
	IEnumerator StepWaitForRealSeconds(float sec) {
		var endTime = Time.realtimeSinceStartup + sec;
		while (true) {
			if (endTime <= Time.realtimeSinceStartup) break;
			yield return null;
		}
	}
	
	IEnumerator StepPlay() {
		while (true) {
			bomb.SetActive(false);
			stone.SetActive(true);
			yield return StartCoroutine(StepWaitForRealSeconds(1));

			bomb.SetActive(true);
			stone.SetActive(false);
			yield return StartCoroutine(StepWaitForRealSeconds(1));
			
			stone.SetActive(true);
			yield return StartCoroutine(StepWaitForRealSeconds(1));
		}
	}
}
