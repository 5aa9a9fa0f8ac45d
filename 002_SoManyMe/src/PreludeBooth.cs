/*
 * Fades a row of hint sprites as the player moves right. Crossing x 45, 65, 85 and 105 shows
 * sprites 0 to 3 in turn while the others fade out, and after the last one the booth deactivates.
 * Each stage waits for its fade plus half a second before watching for the next threshold.
 */
using UnityEngine;
using System.Collections;

public class PreludeBooth : MonoBehaviour {
	public UISprite[] sprites;
	
	bool IsPlayerInRange (float x) {
		// With no player the check stays true, so the waiting loop keeps going.
		if (World.current.player == null) return true;
		return World.current.player.body.position.x <= x;
	}
	
	IEnumerator Start () {
		Vector3 p = World.current.player.body.position;
		
		while (IsPlayerInRange(45f)) {
			yield return null;
		}
		
		yield return StartCoroutine(StepChangeState(0));
		
		yield return new WaitForSeconds(0.5f);
		
		while (IsPlayerInRange(65f)) {
			yield return null;
		}
		
		yield return StartCoroutine(StepChangeState(1));
		
		yield return new WaitForSeconds(0.5f);
		
		while (IsPlayerInRange(85f)) {
			yield return null;
		}
		
		yield return StartCoroutine(StepChangeState(2));
		
		yield return new WaitForSeconds(0.5f);
		
		while (IsPlayerInRange(105f)) {
			yield return null;
		}
		
		yield return StartCoroutine(StepChangeState(3));
		
		yield return new WaitForSeconds(0.5f);
		
		gameObject.SetActive(false);
	}
	
	IEnumerator StepChangeState (int state) {
		float timer = 0f;
		while (true) {
			timer += Time.deltaTime;
			float progress = Mathf.Clamp01(timer/1f);
			for (int i=sprites.Length-1; i>=0; --i) {
				UISprite s = sprites[i];
				if (i == state) continue;
				// Lerping from the current alpha with growing progress eases the value toward 0.
				// It reaches 0 exactly when progress hits 1, after one second.
				s.alpha = Mathf.Lerp(s.alpha, 0f, progress);
			}
			if (progress >= 1f) {
				break;
			}
			yield return null;
		}
		
		// Show the selected sprite
		timer = 0f;
		if (state < 0 || state >= sprites.Length) yield break;
		UISprite selectedSprite = sprites[state];
		while (true) {
			timer += Time.deltaTime;
			float progress = Mathf.Clamp01(timer/1f);
			// The first two sprites settle at alpha 0.8 and the later ones at full alpha.
			selectedSprite.alpha = Mathf.Lerp(selectedSprite.alpha, state >= 2 ? 1f : 0.8f, progress);
			if (progress >= 1f) {
				break;
			}
			yield return null;
		}
	}
}
