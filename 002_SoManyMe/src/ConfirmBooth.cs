/*
 * A yes/no confirmation dialog run as a coroutine. ShowConfirm clears the labels, activates the
 * object, snapshots the mouse and starts StepShowConfirm; the caller yields on the returned
 * Coroutine and then reads resultValue. With the keyboard family, a highlight moved by the
 * horizontal axis or by mouse hover is confirmed with accept, cancel or a click. Other families
 * show controller glyphs, and accept or cancel sets the answer directly. Both paths support an
 * optional auto-cancel countdown shown on the no label that resolves to false, and both deactivate
 * the object when they finish.
 */
using UnityEngine;
using System.Collections;

public class ConfirmBooth : MonoBehaviour {
	public UILabel       questionLabel;
	public UIButton      yesButton;
	public UIButton      noButton;
	public UILabel       yesButtonLabel;
	public UILabel       noButtonLabel;

	/// <summary>
	/// The answer the caller reads once the coroutine ends. It starts as defaultValue and is left
	/// false by cancel or timeout.
	/// </summary>
	public bool          resultValue=false;

	/// <summary>
	/// Set by OnClickYes and OnClickNo. It makes the loop exit with the value those handlers
	/// stored.
	/// </summary>
	private bool mClick = false;
	
	/// <summary>
	/// Mouse position snapshot. The hover handlers ignore hover events until the pointer has
	/// actually moved, for example when the dialog opens under a still cursor.
	/// </summary>
	private Vector3 mLastMousePosition;

	/// <summary>
	/// Behaves the same as the other overload with autoCancel 0, which disables the countdown.
	/// </summary>
	public Coroutine ShowConfirm(string question, string yes, string no, bool defaultValue) {
		questionLabel.text=null;
		yesButtonLabel.text=null;
		noButtonLabel.text=null;

		SMMTools.SetActive(gameObject, true);

		mLastMousePosition = Input.mousePosition;

		return StartCoroutine(StepShowConfirm(question, yes, no, defaultValue, 0));
	}
	
	public Coroutine ShowConfirm(string question, string yes, string no, bool defaultValue, float autoCancel) {
		questionLabel.text=null;
		yesButtonLabel.text=null;
		noButtonLabel.text=null;
		
		SMMTools.SetActive(gameObject, true);
		
		mLastMousePosition = Input.mousePosition;
		
		return StartCoroutine(StepShowConfirm(question, yes, no, defaultValue, autoCancel));
	}
	
	IEnumerator StepShowConfirm(string question, string yes, string no, bool defaultValue, float autoCancel) {
		resultValue = defaultValue;
		questionLabel.text = question;
		questionLabel.color = new Color(0.8f, 0.8f, 0.8f);
		
		string yesText = yes;
		string noText = no;
		
		string yesColor = null;
		string noColor = null;
		
		// The default choice is tagged with the [33ffff] colour code and the other choice with
		// [ff3333]. These tags are prefixed to label text to mark the highlight.
		if (defaultValue) {
			yesColor = "[33ffff]";
			noColor = "[ff3333]";
		} else {
			noColor = "[33ffff]";
			yesColor = "[ff3333]";
		}

		mClick = false;
		
		byte controllerType = GamePad.GetControllerFamily();
		
		switch (controllerType) {
		case GamePad.CONTROLLER_KEYBOARD:
			if (resultValue) {
				yesButtonLabel.text = string.Format("{0}{1}", yesColor, yesText);
				noButtonLabel.text = noText;
			} else {
				yesButtonLabel.text = yesText;
				noButtonLabel.text = string.Format("{0}{1}", noColor, noText);
			}
			
			// Waits until the accept or cancel press that opened the dialog is no longer reported,
			// so that press cannot answer it immediately.
			while (GamePad.GetButtonDown(GamePad.BUTTON_ACCEPT) ||
			       GamePad.GetButtonDown(GamePad.BUTTON_CANCEL)) {
				yield return null;
			}
			
			float timer = autoCancel;
			int shownTime = -1;
			
			bool lastResult = resultValue;
			
			while (true) {
				if (mClick) break;
				
				// The timer subtracts deltaTime divided by timeScale, so it counts in unscaled
				// time. The label is rewritten only when the floored whole second changes. For
				// example, with autoCancel 10 it shows "(9s)" from the first frame.
				if (autoCancel > 0) {
					timer -= Time.deltaTime / Time.timeScale;
					int roundedTime = Mathf.FloorToInt(timer);
					
					if (shownTime != roundedTime) {
						shownTime = roundedTime;
						
						if (resultValue) {
							noButtonLabel.text = string.Format(Localized.Text("{0} ({1}s)", "Confirm Set Resolution"), noText, shownTime);
						} else {
							noButtonLabel.text = string.Format(Localized.Text("{0} ({1}s)", "Confirm Set Resolution"), noColor + noText, shownTime);
						}
					}

					// The keyboard path ends as soon as the floored value reaches 0, which happens
					// while the raw timer is still below one second.
					if (roundedTime <= 0) {
						resultValue = false;
						yield return null;
						break;
					}
				}
				
				// Accept keeps whichever choice is highlighted. When No is highlighted it plays
				// both the ok and cancel sounds, the same as OnClickNo.
				if (GamePad.GetButtonDown(GamePad.BUTTON_ACCEPT)) {
					if (resultValue) {
						UISound.Instance.UIOk();
					} else {
						UISound.Instance.UIOk();
						UISound.Instance.UICancel();
					}
					
					yield return null;
					break;
				}
				
				if (GamePad.GetButtonDown(GamePad.BUTTON_CANCEL)) {
					UISound.Instance.UICancel();
					
					resultValue = false;
					yield return null;
					break;
				}
				
				// Axis values beyond ±0.2 move the highlight, with right selecting No and left
				// selecting Yes. Smaller values leave it unchanged.
				float axisX=GamePad.GetAxis(GamePad.AXIS_HORIZONTAL);
				if (axisX > 0.2f) {
					resultValue=false;
				} else if (axisX < -0.2f) {
					resultValue=true;
				}
				
				
				// Labels are redrawn only when the highlight changes. The no label keeps its
				// countdown suffix by reusing the last shownTime.
				if (lastResult != resultValue) {
					UISound.Instance.UIMove();
					lastResult = resultValue;
					
					if (lastResult) {
						yesButtonLabel.text = string.Format("{0}{1}", yesColor, yesText);
						if (autoCancel > 0) {
							noButtonLabel.text = string.Format(Localized.Text("{0} ({1}s)", "Confirm Set Resolution"), noText, shownTime);
						} else {
							noButtonLabel.text = noText;
						}
					} else {
						yesButtonLabel.text = yesText;
						if (autoCancel > 0) {
							noButtonLabel.text = string.Format(Localized.Text("{0} ({1}s)", "Confirm Set Resolution"), noColor + noText, shownTime);
						} else {
							noButtonLabel.text = string.Format("{0}{1}", noColor, noText);
						}
					}
				}
				
				yield return null;
			}
			break;
		// Gamepad path: each label gets a controller glyph tag before its text, and unknown
		// families get plain text.
		default:
			switch (controllerType) {
			case GamePad.CONTROLLER_XBOX:
				yesButtonLabel.text = string.Format("[xbox:a]{0}", yesText);
				noButtonLabel.text = string.Format("[xbox:b]{0}", noText);
				break;
			case GamePad.CONTROLLER_OUYA:
				yesButtonLabel.text = string.Format("[ouya:o]{0}", yesText);
				noButtonLabel.text = string.Format("[ouya:a]{0}", noText);
				break;		
			case GamePad.CONTROLLER_WEBPAD:
				yesButtonLabel.text = string.Format("[web:2]{0}", yes);
				noButtonLabel.text = string.Format("[web:3]{0}", no);
				break;
			default:
				yesButtonLabel.text = yesText;
				noButtonLabel.text = noText;
				break;
			}
			
			while (GamePad.GetButtonDown(GamePad.BUTTON_ACCEPT) ||
			       GamePad.GetButtonDown(GamePad.BUTTON_CANCEL)) {
				yield return null;
			}
			
			// timer and shownTime are in scope across the whole switch, but they were first
			// assigned in the keyboard section, so they must be assigned again here.
			timer = autoCancel;
			shownTime = -1;
			while (true) {
				if (autoCancel > 0) {
					timer -= Time.deltaTime / Time.timeScale;
					int roundedTime = Mathf.FloorToInt(timer);
					
					if (shownTime != roundedTime) {
						shownTime = roundedTime;
						switch (controllerType) {
						case GamePad.CONTROLLER_XBOX:
							noButtonLabel.text = "[xbox:b]" + string.Format(Localized.Text("{0} ({1}s)", "Confirm Set Resolution"), noText, shownTime);
							break;
						case GamePad.CONTROLLER_OUYA:
							noButtonLabel.text = "[ouya:a]" + string.Format(Localized.Text("{0} ({1}s)", "Confirm Set Resolution"), noText, shownTime);
							break;
						case GamePad.CONTROLLER_WEBPAD:
							noButtonLabel.text = "[web:3]" + string.Format(Localized.Text("{0} ({1}s)", "Confirm Set Resolution"), noText, shownTime);
							break;
						default:
							noButtonLabel.text = string.Format(Localized.Text("{0} ({1}s)", "Confirm Set Resolution"), noText, shownTime);
							break;
						}
					}
					
					// Unlike the keyboard path, this one ends only when the raw timer reaches
					// zero, so "(0s)" stays on screen for the last second.
					if (timer <= 0) {
						resultValue = false;
						yield return null;
						break;
					}
				}
				
				// Re-tags the yes label with its colour (for the known glyph families only) and
				// waits one frame so the tag is visible. resultValue is set to true only after
				// that wait.
				if (GamePad.GetButtonDown(GamePad.BUTTON_ACCEPT)) {
					UISound.Instance.UIOk();
					
					switch (controllerType) {
					case GamePad.CONTROLLER_XBOX:
						yesButtonLabel.text = string.Format("[xbox:a]{0}{1}", yesColor, yesText);
						break;
					case GamePad.CONTROLLER_OUYA:
						yesButtonLabel.text = string.Format("[ouya:o]{0}{1}", yesColor, yesText);
						break;
					case GamePad.CONTROLLER_WEBPAD:
						yesButtonLabel.text = string.Format("[web:2]{0}{1}", yesColor, yesText);
						break;
					}
					
					yield return null;
					
					resultValue = true;
					break;
				}
				
				if (GamePad.GetButtonDown(GamePad.BUTTON_CANCEL)) {
					UISound.Instance.UICancel();
					switch (controllerType) {
					case GamePad.CONTROLLER_XBOX:
						noButtonLabel.text = string.Format("[xbox:b]{0}{1}", noColor, noText);
						break;
					case GamePad.CONTROLLER_OUYA:
						noButtonLabel.text = string.Format("[ouya:a]{0}{1}", noColor, noText);
						break;
					case GamePad.CONTROLLER_WEBPAD:
						noButtonLabel.text = string.Format("[web:3]{0}{1}", noColor, noText);
						break;
					}
					
					yield return null;
					
					resultValue = false;
					break;
				}
				
				// Here a click is checked after the buttons, whereas the keyboard path checks it
				// first in each frame.
				if (mClick) break;
				
				yield return null;
			}
			break;
		}
		
		// Every exit path from both loops reaches this line, so the dialog always deactivates.
		SMMTools.SetActive(gameObject, false);
	}

	void OnClickNo() {
		UISound.Instance.UIOk();
		UISound.Instance.UICancel();
		resultValue=false;
		mClick = true;
	}
	
	void OnClickYes() {
		UISound.Instance.UIOk();
		resultValue=true;
		mClick = true;
	}
	
	/// <summary>
	/// Hover moves the highlight only if the mouse has moved since the last snapshot. The keyboard
	/// loop redraws the labels on its next frame.
	/// </summary>
	void OnHoverYes() {
		if (mLastMousePosition == Input.mousePosition) return;
		mLastMousePosition = Input.mousePosition;
		
		resultValue=true;
	}

	void OnHoverNo() {
		if (mLastMousePosition == Input.mousePosition) return;
		mLastMousePosition = Input.mousePosition;
		
		resultValue=false;
	}
}
