/*
 * Reveals a row of animated path pieces one after another, holds them, then hides them in the same
 * order. ShowPath returns the coroutine so callers can yield on it; StopAllActions cancels it and
 * deactivates every piece.
 */
using UnityEngine;
using System.Collections;

public class DuffonPath : MonoBehaviour
{
	public Animation[] clips;
	public Transform body;
	public float delay = 0.1f;
	IEnumerator StepShowPath(float duration)
	{
		int totalClips = clips.Length;
		for(int i = 0; i < totalClips; ++i)
		{
			Animation clip = clips[i];
			SMMTools.SetActive(clip.gameObject, true);
			clip.Play("show");
			clip.CrossFadeQueued("idle");
			yield return new WaitForSeconds(delay);			
		}
		// Waits out the rest of duration after the staggered reveal; e.g. 10 clips at 0.1s with
		// duration 2 leaves 1s. The wait is clamped at 0.
		yield return new WaitForSeconds(Mathf.Max(0, duration - delay * totalClips));
		for(int i = 0; i < totalClips; ++i)
		{
			Animation clip = clips[i];			
			clip.CrossFade("hide");
			yield return new WaitForSeconds(delay);
			// Each piece is deactivated one delay after its hide begins.
			SMMTools.SetActive(clip.gameObject, false);
		}
	}
	
	public Coroutine ShowPath(float duration)
	{		
		return StartCoroutine(StepShowPath(duration));
	}
	
	public void StopAllActions()
	{
		StopAllCoroutines();
		int totalClips = clips.Length;
		for(int i = 0; i < totalClips; ++i)
		{
			Animation clip = clips[i];
			SMMTools.SetActive(clip.gameObject, false);
		}
	}
}
