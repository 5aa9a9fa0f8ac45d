using UnityEngine;
using System.Collections;

/// <summary>
/// Speech balloon of a chat character or of the chat booth. body is the visible part and holds the
/// label; it is switched off while hidden, and the label is only written while body is on, so each
/// printed line reaches the screen once.
/// </summary>
public class ChatBalloon : MonoBehaviour {
	public Transform body = null;
	public UILabel label = null;
	
	private bool mIsShowing = false;
	
	void Awake() {
		if (!mIsShowing) {
			HideBody();
		}
	}
	
	public void OnRegister() {
		mIsShowing = false;
		HideBody();
	}
	
	public void OnUnregister() {
		StopAllCoroutines();
		mIsShowing = false;
		HideBody();
	}
	
	public bool IsShowing() {
		return mIsShowing;
	}
	
	private void HideBody() {
		// Cleared after body is off, so the empty text is never shown and the next line counts as
		// a change even when it repeats the last one.
		SMMTools.SetActive(body.gameObject, false);
		label.text = string.Empty;
	}
	
	private IEnumerator StepPrint(string text) {
		if (text == null) text = string.Empty;
		// Colour and button tags become NGUI's codes, as the tutorial's do.
		text = Bridge.ToNGUIText(text);
		
		// The same line said twice in a row is taken down first, so it shows again.
		if (mIsShowing && label.text == text) {
			HideBody();
		}
		
		mIsShowing = true;
		SMMTools.SetActive(body.gameObject, true);
		label.text = text;
		yield break;
	}
	
	public Coroutine Print(string text) {
		return StartCoroutine(StepPrint(text));
	}
	
	private IEnumerator StepHideBalloon() {
		mIsShowing = false;
		HideBody();
		yield break;
	}
	
	public Coroutine HideBalloon() {
		// A balloon whose booth is switched off cannot run a coroutine, so it is hidden at once.
		if (!gameObject.activeInHierarchy) {
			mIsShowing = false;
			HideBody();
			return null;
		}
		return StartCoroutine(StepHideBalloon());
	}
	
	/// <summary>
	/// Runs on the caller's object. The press that ended the previous line is still down in this
	/// frame, so the first check is one frame later. Ends at the chat button, or at once when the
	/// balloon is hidden meanwhile (a skipped scene).
	/// </summary>
	public IEnumerator StepWaitForButton() {
		yield return null;
		
		while (mIsShowing) {
			if (GamePad.GetButtonDown(GamePad.BUTTON_CHAT)) {
				PlayUISound(true);
				// The next line waits until the button is let go, so holding it does not run
				// through the lines.
				while (GamePad.GetButton(GamePad.BUTTON_CHAT)) {
					yield return null;
				}
				PlayUISound(false);
				yield break;
			}
			yield return null;
		}
	}
	
	private void PlayUISound(bool press) {
		if (World.current == null) return;
		UISound ui = World.current.uiSound;
		if (ui == null) return;
		SFX sfx = press ? ui.messagePress : ui.messageRelease;
		if (sfx != null) {
			ui.PlaySound(sfx);
		}
	}
}
