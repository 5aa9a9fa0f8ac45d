/*
 * Shows a floating action-button prompt for a limited time, with the icon matching the current
 * controller family. Show pushes out a shared deadline and, only when the prompt is hidden, plays
 * the scale-up animation and starts StepShow. StepShow waits until the deadline passes, plays
 * scale-down and deactivates the object. Update places the prompt above the fargo's center when
 * one exists, otherwise above the player, and squashes the button while the action button is held.
 */
using UnityEngine;
using System.Collections;

public class ActionButton : MonoBehaviour
{

	public Transform body;
	public Animation clip;
	public Transform button;
	public GameObject ouyaButton;
	public GameObject keyboardButton;
	public GameObject xboxButton;
	public GameObject webButton;

	private bool mIsShowing;
	private float mTimeout;

	public void Show (float duration)
	{
		// Repeated calls can only push the deadline later; a shorter duration never brings it
		// forward.
		mTimeout = Mathf.Max (mTimeout, Time.time + duration);
		if (mIsShowing) {
			return;
		}
		mIsShowing = true;
		byte controllerFamily = GamePad.GetControllerFamily ();
		SMMTools.SetActive (webButton, controllerFamily == GamePad.CONTROLLER_WEBPAD);
		SMMTools.SetActive (xboxButton, controllerFamily == GamePad.CONTROLLER_XBOX);
		SMMTools.SetActive (keyboardButton, controllerFamily == GamePad.CONTROLLER_KEYBOARD);
		SMMTools.SetActive (ouyaButton, controllerFamily == GamePad.CONTROLLER_OUYA);
		SMMTools.SetActive (gameObject, true);
		clip ["scale-up"].wrapMode = WrapMode.ClampForever;
		clip ["scale-down"].wrapMode = WrapMode.Once;
		clip.Stop ();
		clip.Play ("scale-up");
		// Cancels a pending hide from an earlier StepShow, so showing again during the 0.2 s
		// shrink keeps the object active.
		StopAllCoroutines ();
		StartCoroutine (StepShow ());
	}

	private IEnumerator StepShow ()
	{
		while (true) {
			// Loops because Show can extend mTimeout while this coroutine waits.
			float dt = mTimeout - Time.time;
			if (dt <= 0) {
				break;
			}
			yield return new WaitForSeconds (dt);
		}
		clip.Play ("scale-down");
		mIsShowing = false;
		yield return new WaitForSeconds (0.2f);
		SMMTools.SetActive (gameObject, false);
	}

	void Update ()
	{
		float duration = Time.deltaTime;

		Agent player = World.current.player;
		if (World.current.fargo != null) {
			float buttonScale = GamePad.GetButton (GamePad.BUTTON_ACTION, player.cockpit.gamePadIndex) ? 0.8f : 1;
			Vector3 size = button.localScale;
			// A factor of 20 * deltaTime (about 0.33 per frame at 60 fps) eases the button height
			// toward 0.8 while the button is held and toward 1 otherwise.
			size.y = Mathf.Lerp (size.y, buttonScale, 0.2f * 100 * duration);
			button.localScale = size;
			body.position = World.current.fargo.center.position + new Vector3 (0, 0.5f);



		} else if (player != null) {
			float buttonScale = GamePad.GetButton (GamePad.BUTTON_ACTION, player.cockpit.gamePadIndex) ? 0.8f : 1;
			Vector3 size = button.localScale;
			size.y = Mathf.Lerp (size.y, buttonScale, 0.2f * 100 * duration);
			button.localScale = size;
			// Bombers get a higher prompt: 3 units above the body instead of 2.
			if (World.current.player.family == Family.BOMBER) {
				body.position = player.body.position + 3f * Vector3.up;
			} else {
				body.position = player.body.position + 2f * Vector3.up;
			}


		} else {
			float buttonScale = 1;
			Vector3 size = button.localScale;
			size.y = Mathf.Lerp (size.y, buttonScale, 0.2f * 100 * duration);
			button.localScale = size;
		}
	}
}
