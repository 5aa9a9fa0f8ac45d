/*
 * Runs the intro sequence once when the scene starts. It starts the intro song, fades the intro's
 * black curtain away and dims the world curtain. It then clears the label, waits, and measures the
 * frame rate over half a second. Finally it plays the close animation, lifts the world curtain,
 * and deactivates the intro object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IntroBooth : MonoBehaviour
{
	public Animation clip;
	public Song song;

	public Curtain curtain;
	public UILabel label;

	private int mFrameRate;

	private void Awake()
	{
		// Starts fully opaque black so nothing shows before Start fades it out.
		curtain.SetColor(new Color(0f, 0f, 0f, 1f));
	}

	private bool IsAnyKeyDown()
	{
		return GamePad.GetButtonDown(GamePad.BUTTON_PAUSE) == true 
			|| GamePad.GetAxis(GamePad.AXIS_HORIZONTAL) != 0f 
			|| GamePad.GetButtonDown(GamePad.BUTTON_JUMP) == true
			|| GamePad.GetButtonDown(GamePad.BUTTON_CANCEL) == true
			|| GamePad.GetButtonDown(GamePad.BUTTON_STONE) == true
			|| Input.GetKeyDown(KeyCode.Mouse0) == true
			|| Input.GetKeyDown(KeyCode.Mouse1) == true
			|| Input.GetKeyDown(KeyCode.JoystickButton6) == true
			|| Input.GetKeyDown(KeyCode.JoystickButton7) == true
			|| Input.GetKeyDown(KeyCode.Return) == true;
	}

	/// <summary>
	/// Looks up a camera component by type name and toggles it. Does nothing if the main camera has
	/// no such component.
	/// </summary>
	private void SetCameraEffect(string name, bool enabled)
	{
		MonoBehaviour cloak = Camera.main.GetComponent(name) as MonoBehaviour;
		if (cloak != null) {
			cloak.enabled = enabled;
		}
	}

	private IEnumerator Start()
	{
		Debug.Log("playin intro song...");
		Turntable.shared.PlaySong(song);
		yield return null;

		Debug.Log("fade out...");
		curtain.FadeTo(0f, 1f);
		
		Curtain worldCurtain = World.current.curtain;
		// The world curtain settles at 0.1 during the intro and drops to 0 on exit.
		worldCurtain.FadeTo(0.1f, 2f);

		Debug.Log("adjusting settings...");
		yield return StartCoroutine(StepAdjustSettings());

		Debug.Log("exiting intro...");
		label.text = string.Empty;

		clip.Play("intro-close");
		worldCurtain.FadeTo(0f, 1f);
		yield return new WaitForSeconds(1f);
		Debug.Log("disabling intro...");
		SMMTools.SetActive(gameObject, false);
	}
	
	private IEnumerator StepAdjustSettings()
	{
		Curtain worldCurtain = World.current.curtain;

		label.text = string.Empty;
		yield return new WaitForSeconds(0.5f);
		yield return StartCoroutine(StepSamplingFrameRate(0.5f));
	}

	private IEnumerator StepSamplingFrameRate(float sec)
	{
		int frames = 0;
		float timer = 0;
		while (timer < sec) {
			++frames;
			timer += Time.deltaTime;
			yield return null;
		}
		// Frames per second measured over at least sec seconds. For example, 30 frames over 0.5 s
		// gives 60.
		mFrameRate = Mathf.RoundToInt(frames / timer);
	}
}
