/*
 * Plays a timeline of SceneItems. PlayToCut starts a coroutine that, when the scene is idle, first
 * calls OnSceneStart on the items. It then adds the frame delta to currentTime each frame and
 * passes the new time to the items. This repeats until Cut or EndScene changes mState. Items are
 * walked from the last array entry to the first, and null entries are skipped.
 */
using UnityEngine;
using System.Collections;

public class Scene : MonoBehaviour {
	private const int STATE_IDLE = 0;
	private const int STATE_PLAY = 1;
	private const int STATE_CUT = 2;
	private const int STATE_END = 3;

	public float currentTime;
	public SceneItem[] items;

	private int mState;
	
	void Awake () {
		currentTime = 0;
	}
	
	public void ResetScene () {
		StopAllCoroutines ();
		currentTime = 0;
		mState = STATE_IDLE;
	}

	public void OnSceneUpdate (float sceneTime) {
		for (int i = items.Length - 1; i >= 0; --i) {
			SceneItem item = items[i];
			if (item == null)
				continue;
			// The back-reference is set again on every update, so items placed in the array never
			// need to be wired to the scene by hand.
			item.scene = this;
			item.OnSceneUpdate(sceneTime);
		}
	}
	
	public void OnEditorUpdate (float sceneTime, float dt) {
        for (int i = items.Length - 1; i >= 0; --i) {
			SceneItem item = items[i];
			if (item == null)
				continue;
			item.scene = this;
			item.OnEditorUpdate (sceneTime, dt);
		}
	}

	public Coroutine PlayToCut () {
		return StartCoroutine (StepPlayToCut ());
	}

	public void EndScene () {
		StopAllCoroutines ();
		mState = STATE_END;
		for (int i = items.Length - 1; i >= 0; --i) {
			SceneItem item = items[i];
			if (item == null)
				continue;
			item.OnSceneEnd ();
		}
	}

	/// <summary>
	/// Start hooks run only from idle. Calling PlayToCut again after a Cut carries on from the
	/// current currentTime without starting the items again.
	/// </summary>
	IEnumerator StepPlayToCut () {
		if (mState == STATE_IDLE) {
			for (int i = items.Length - 1; i >= 0; --i) {
				SceneItem item = items[i];
				if (item == null)
					continue;
				item.OnSceneStart ();
			}
		}
		mState = STATE_PLAY;
		// Cut does not stop the coroutine. The loop sees the new state when it resumes on the next
		// frame and then exits.
		while (mState == STATE_PLAY) {
			float dt = Time.deltaTime;
			currentTime += dt;
			OnSceneUpdate (currentTime);
			yield return null;
		}
	}

	public bool IsPlaying () {
		return mState == STATE_PLAY;
	}

	public void Cut () {
		mState = STATE_CUT;
	}
}
