/*
 * Starts behind a fully opaque curtain, walks the player to x 31 while the curtain clears over 0.6
 * seconds, then loads the next level.
 */
using UnityEngine;
using System.Collections;

public class Intro4 : MonoBehaviour {
	public Curtain curtain;

	void Awake() {
		curtain.SetAlpha(1);
	}

	IEnumerator Start() {
		Turntable.shared.FadeOut();
		World.current.player.StartManualControl();
		yield return new WaitForSeconds(1);
		World.current.player.WalkAndJumpTo(31);
		curtain.FadeTo(0, 0.6f);
		yield return new WaitForSeconds(2);
		World.current.LoadLevel("#next");
	}
}
