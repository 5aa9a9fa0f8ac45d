/*
 * A software mouse cursor. Whenever the mouse moves, LateUpdate fades the sprite in and moves it
 * by converting the pixel position to viewport coordinates and then through cursorCamera to world
 * space. FadeTo cancels any earlier fade, activates the container if needed and interpolates alpha
 * over real time. Fading to zero deactivates the container.
 */
using UnityEngine;
using System.Collections;

public class CursorBooth : MonoBehaviour {
	public UISprite				cursorSprite;
	public Transform			cursorBody;
	
	public GameObject			container;
	
	public Camera				cursorCamera;
	
	private	bool				mShowing=false;
	
	private Vector3				mLastMousePosition;
	
	void OnEnable() {
		mLastMousePosition=Input.mousePosition;
		mShowing=false;
		cursorSprite.alpha=0;
	}
	

	
	void LateUpdate() {
		if (mLastMousePosition != Input.mousePosition) {
			mLastMousePosition = Input.mousePosition;
			
			if (!mShowing) {
				mShowing = true;
				FadeTo(1, 0.3f);
			}
			
			// Screen size is clamped to at least 2 so the division stays finite. For example,
			// mouse (480, 270) on a 960x540 screen gives viewport (0.5, 0.5).
			float w = Mathf.Max(2, Screen.width);
			float h = Mathf.Max(2, Screen.height);
			
			float x = mLastMousePosition.x;
			float y = mLastMousePosition.y;
			
			cursorBody.position = cursorCamera.ViewportToWorldPoint(new Vector3(x / w, y / h));
		}
	}
	
	public void ShowCursor() {
		// Fades in only when the container is hidden.
		if (container.activeSelf) return;
		
		FadeTo(1, 0.3f);
	}
	
	public void HideCursor() {
		container.SetActive(false);		
	}
	
	public Coroutine FadeTo(float alpha, float sec) {
		StopAllCoroutines();
		
		if (!container.activeSelf) {
			cursorSprite.alpha=0;
			container.SetActive(true);
		}
		
		return StartCoroutine(StepFadeTo(alpha, sec));
	}
	
	private IEnumerator StepFadeTo(float alpha, float sec) {
		
		// Uses real time, so fades run at the same speed whatever timeScale is.
		float startTime=Time.realtimeSinceStartup;
		float startAlpha=cursorSprite.alpha;
		
		while (true) {
			float timer=Time.realtimeSinceStartup - startTime;
			
			float progress=Mathf.Clamp01(timer / sec);
			
			cursorSprite.alpha=Mathf.Lerp(startAlpha, alpha, progress);
			
			if (progress>=1) {
				break;
			}
			
			yield return null;
		}
		
		if (alpha <= 0) {
			HideCursor();
		}
	}
}
