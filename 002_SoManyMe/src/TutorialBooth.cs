/*
 * Shows a tutorial message that fades in and out, cross-fading when the text changes while
 * visible. Each fade tags itself with a new fadeId, so an older fade loop sees the changed id and
 * exits on its next frame instead of fighting the new one.
 */
using System.Collections;
using UnityEngine;

public class TutorialBooth : MonoBehaviour {
	public UILabel tutorialLabel;
	public int maxLineWidth = 0;
	
	bool mIsShowing = false;
	int fadeId = 0;
	int moveId = 0;
	
	/// <summary>
	/// Lays the text out unwrapped first, then wraps at maxLineWidth only if the scaled width
	/// exceeds it; zero disables wrapping.
	/// </summary>
	void SetText(string message) {
		tutorialLabel.lineWidth = 0;
		
		tutorialLabel.text = Bridge.ToNGUIText(message);
		
		var sizeX = tutorialLabel.relativeSize.x * tutorialLabel.transform.localScale.x;
		if (maxLineWidth > 0 && sizeX > maxLineWidth) {
			tutorialLabel.lineWidth = maxLineWidth;
		}
	}
	
	void ReloadData() {
		var color = tutorialLabel.color;
		color.a = 0;
		tutorialLabel.color = color;
	}
	
	public void SetTutorial(string text) {
		ReloadData();
		SetText(text);
	}
	
	public void HideTutorial() {
		if (mIsShowing == false) return;
		mIsShowing = false;
		
		StopAllCoroutines();
		StartCoroutine(StepHideTutorial());
	}
	
	IEnumerator StepHideTutorial() {
		mIsShowing = false;
		yield return StartCoroutine(StepFadeTutorial(0, 0.3f));
		yield return new WaitForSeconds(0.2f);
		SMMTools.SetActive(gameObject, false);
	}
	
	public bool IsShowing() {
		return mIsShowing;
	}
	
	/// <summary>
	/// Activating first lets coroutines start on a hidden booth; when already showing, the text is
	/// cross-faded instead of restarting.
	/// </summary>
	public void ShowTutorial(string text) {
		SMMTools.SetActive(gameObject, true);

		if (mIsShowing) {
			ChangeTutorial(text);
			return;
		}
		
		mIsShowing = true;
		StopAllCoroutines();
		
		ReloadData();
		SetTutorial(text);
		StartCoroutine(StepFadeTutorial(1, 0.3f));
	}
	
	IEnumerator StepChangeTutorial(string text) {
		yield return StartCoroutine(StepFadeTutorial(0, 0.3f));
		SetTutorial(text);
		yield return StartCoroutine(StepFadeTutorial(1, 0.3f));
	}

	public Coroutine ChangeTutorial(string text) {
		return StartCoroutine(StepChangeTutorial(text));
	}
	
	/// <summary>
	/// Fades from the label's current alpha, not from 0 or 1, so an interrupted fade carries on
	/// smoothly.
	/// </summary>
	IEnumerator StepFadeTutorial(float opacity, float sec) {
		fadeId = (fadeId + 1) % 1024;
		var pk = fadeId;
		
		float timer = 0;
		var color = tutorialLabel.color;
		float alpha = color.a;
		float startAlpha = alpha;
		
		while (true) {
			if (pk != fadeId) break;
			
			timer += Time.deltaTime;
			float progress = Mathf.Clamp01(timer / sec);
			alpha = Mathf.Lerp(startAlpha, opacity, progress);
			
			color.a = alpha;
			tutorialLabel.color = color;
			
			if (progress >= 1) {
				break;
			}
			
			yield return null;
		}
	}
}
