/*
 * Shows a start screen and closes it on the first input after all keys are released. Outside the
 * prelude level it takes over the camera, zooms 2 units closer on the player and plays sleep
 * animations with particles. HideStartBooth wakes the fargos, plays the "hide" clip and
 * deactivates the object after three seconds. mState ensures each show is matched by a single
 * hide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StartBooth : MonoBehaviour
{
    const int STATE_IDLE = 0;
	const int STATE_SHOWING = 1;
	
	public Animation clip;
	public Camera uiCamera;
	public Camera backgroundCamera;
	public Transform topLeft;
	public Transform topRight;
	public Transform bottomLeft;
	public Transform bottomRight;

	public Song introSong;
	public GameObject noseBubble;
	public Transform sleepParticleBody;
	public ParticleSystem sleepParticle;
	public SFX filoHappy;
	
	private int mState;
	private float mCameraSize;

	private void LateUpdate()
	{
		// Moves the four corner anchors to the edges of the background camera's orthographic view.
		// For example, size 5 at 16:9 gives x = ±8.89 and y = ±5.
		float aspectRatio = ((float) Screen.width) / Screen.height;
		float backgroundCameraSize = backgroundCamera.orthographicSize;
		float cameraSizeX = backgroundCameraSize * aspectRatio;

		topLeft.localPosition = new Vector3(-cameraSizeX, backgroundCameraSize);
		topRight.localPosition = new Vector3(cameraSizeX, backgroundCameraSize);
		bottomLeft.localPosition = new Vector3(-cameraSizeX, -backgroundCameraSize);
		bottomRight.localPosition = new Vector3(cameraSizeX, -backgroundCameraSize);
	}
	
	public Coroutine ShowStartBooth()
	{
		// Returns null when the booth is already showing, so callers must not rely on receiving a
		// coroutine.
		if (mState == STATE_SHOWING)
			return null;
		
		mState = STATE_SHOWING;
		gameObject.SetActive(true);
		
		if (World.current.levelKey != SoManyMe.Level.LVL_PRELUDE) {
			World.camera.BeginControlCamera();
			if (World.current.player != null) {
				// Keeps the current size as the target while the camera jumps 2 units smaller.
				World.camera.targetSize = World.camera.size;
				World.camera.SetCameraSize(World.camera.size - 2f);

				World.camera.WarpToPoint(World.current.player.body.position + Vector3.up);
			}
			StartCoroutine(StepSleepyFargo());
		}
		
		return StartCoroutine(StepShowStartBooth());
	}
	
	private IEnumerator StepSleepyFargo()
	{
		if (World.current.fargo != null) {
			for (int i = World.current.mFargos.Count - 1; i >= 0; i--) {
				World.current.mFargos[i].costume.clip.Play("sleep");
			}
			sleepParticleBody.gameObject.SetActive(true);
			sleepParticleBody.position = World.current.fargo.body.position;
			sleepParticle.Play(true);
		}
		
		// The same sleep setup is applied again one frame later.
		yield return null;
		
		if (World.current.fargo != null) {
			for (int i = World.current.mFargos.Count - 1; i >= 0; i--) {
				World.current.mFargos[i].costume.clip.Play("sleep");
			}
			sleepParticleBody.gameObject.SetActive(true);
			sleepParticleBody.position = World.current.fargo.body.position;
			sleepParticle.Play(true);
		}
	}
	
	private IEnumerator StepShowStartBooth()
	{
		// Waits until every key is released, so the key that opened the booth does not also
		// dismiss it.
		while (Input.anyKey) 
			yield return null;
		
		yield return StartCoroutine(GamePad.StepDetectAnyInput(0));

		HideStartBooth();
		
		yield return null;
	}

	public void HideStartBooth()
	{
		if (mState == STATE_IDLE)
			return;
		
		mState = STATE_IDLE;
		
		if (World.current.levelKey != SoManyMe.Level.LVL_PRELUDE) {
			if (World.current.fargo != null) {
				for (int i = World.current.mFargos.Count - 1; i >= 0; i--) {
					World.current.mFargos[i].costume.clip.Blend("sleep", 0f);
				}
				World.current.fargo.Jump(1f);
				World.current.PlayVoice(filoHappy);
			}
			sleepParticle.Stop(true);
			noseBubble.SetActive(false);
			World.camera.EndControlCamera();
		}

		// Negative times are set to 0. ClampForever holds the last frame, and Sample applies the
		// first pose at once.
		AnimationState state = clip["hide"];
		if (state.time <= 0f) {
			state.time = 0f;
		}
		state.wrapMode = WrapMode.ClampForever;
		state.speed = 1f;
		clip.Play("hide");
		clip.Sample();
		// The timed deactivation starts only while the object is active, since an inactive object
		// cannot run coroutines.
		if (gameObject.activeSelf) {
			StartCoroutine(StepHideStartBooth(3f));
		}
	}
	
	#region internal
	private IEnumerator StepHideStartBooth(float sec)
	{
		yield return new WaitForSeconds(sec);
		gameObject.SetActive(false);
	}
	#endregion
}
