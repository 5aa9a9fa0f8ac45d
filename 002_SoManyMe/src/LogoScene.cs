/*
 * Shows the logo splash: after half a second the logo fades to full alpha over half a second,
 * stays for one second, and then the next scene by build index loads.
 */
using UnityEngine;
using System.Collections;

public class LogoScene : ChatScene {
	public UISprite logo;
	
	void Start () {
		StartCoroutine(StepPlay());
	}
	
	IEnumerator StepFadeTo (UISprite sprite, float alpha, float sec) {
		float start = sprite.alpha;
		float timer = 0f;
		while (true) {
			timer += Time.deltaTime;
			float progress = Mathf.Clamp01(timer/sec);
			sprite.alpha = Mathf.Lerp(start, alpha, progress);
			// Clamping lets progress reach exactly 1, so the loop ends with the target alpha set.
			if (progress >= 1) {
				break;
			}
			yield return null;
		}
	}
	
	public override IEnumerator StepPlay () {
		yield return new WaitForSeconds(0.5f);
		yield return StartCoroutine(StepFadeTo(logo, 1f, 0.5f));
		
		yield return new WaitForSeconds(1f);
		
		Application.LoadLevel(Application.loadedLevel+1);
	}
}
