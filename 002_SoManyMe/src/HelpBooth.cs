/*
 * Pages through four help images while the pause menu's help view is open. ShowHelpBooth resets
 * state and runs StepShowHelpBooth, which each frame reads cancel, accept, horizontal and vertical
 * axes, and the mouse wheel. Every step wraps the tip index and redraws through ShowSelectedTip.
 * Holding left or right auto-repeats through IsJustPressingRepeatButton. The coroutine ends once
 * mState becomes STATE_CANCEL, either from input or from StopAllActions.
 */
using UnityEngine;
using System.Collections;

public class HelpBooth : MonoBehaviour
{
	private const int TOTAL_TIPS = 4;
	private const int STATE_CANCEL = 1;
	private const int STATE_SELECT_HELP = 0;

	/// <summary>
	/// Used only as keys that tell which direction is being held for auto-repeat.
	/// </summary>
	private const int BUTTON_LEFT = 51;
	private const int BUTTON_RIGHT = 52;
	private const int BUTTON_UP = 53;
	private const int BUTTON_DOWN = 54;
	
	public bool debug;
	public PauseBooth root;
	public UISprite sprite;
	
	private int mSelectedTipIndex;
	private int mState;
	
	public UILabel moveLabel;
	public UILabel freezeLabel;
	public UILabel unfreezeLabel;

	private int mLastButtonKey;
	private int mLastButtonCounter;
	private float mLastButtonTimer;
	
	private void OnRegister()
	{
		ResetRepeatButton();
		ShowSelectedTip();
	}

	public Coroutine ShowHelpBooth()
	{
		OnRegister();
		SMMTools.SetActive(gameObject, true);
		mState = STATE_SELECT_HELP;
		root.keysLabel.text = Bridge.ToNGUIText(Localized.Text("[button:accept] NEXT   [button:cancel] EXIT"));
		return StartCoroutine(StepShowHelpBooth());
	}

	private IEnumerator StepShowHelpBooth()
	{
		while (mState != STATE_CANCEL) {
			if (mState == STATE_SELECT_HELP) {
				if (GamePad.GetButtonDown(GamePad.BUTTON_CANCEL) == true) {
					UISound.Instance.UICancel();
					yield return null;
					// The state changes only after a one-frame wait, so the loop exits on the next
					// check.
					mState = STATE_CANCEL;
				} else if (GamePad.GetButtonDown(GamePad.BUTTON_ACCEPT) == true) {
					UISound.Instance.UIMove();
					// Wraps forward, for example from tip 3 to (3 + 1) % 4 = 0.
					mSelectedTipIndex = (mSelectedTipIndex + 1) % TOTAL_TIPS;
					ShowSelectedTip();
					yield return null;
					continue;
				} else if (GamePad.GetAxis(GamePad.AXIS_HORIZONTAL) > 0.2f) {
					UISound.Instance.UIMove();
					mSelectedTipIndex = (mSelectedTipIndex + 1) % TOTAL_TIPS;
					ShowSelectedTip();
					// Waits while the stick stays held until the repeat delay expires. The outer
					// loop then sees the axis again and steps once more.
					while(IsJustPressingRepeatButton(BUTTON_RIGHT, Time.deltaTime)) {
						yield return null;
					}
					yield return null;
					continue;
				} else if (GamePad.GetAxis(GamePad.AXIS_HORIZONTAL) < -0.2f) {
					UISound.Instance.UIMove();
					// Adding TOTAL_TIPS keeps the operand non-negative, for example from tip 0 to
					// (0 + 4 - 1) % 4 = 3.
					mSelectedTipIndex = (mSelectedTipIndex + TOTAL_TIPS - 1) % TOTAL_TIPS;
					ShowSelectedTip();
					while(IsJustPressingRepeatButton(BUTTON_LEFT, Time.deltaTime)) {
						yield return null;
					}
					yield return null;
					continue;
				} else if (GamePad.GetAxis(GamePad.AXIS_VERTICAL) > 0.2f) {
					mState = STATE_CANCEL;
					break;
				} else if (GamePad.GetAxis(GamePad.AXIS_VERTICAL) < -0.2f) {
					mState = STATE_CANCEL;
					break;
				}

				float mouseScroll = Input.GetAxisRaw("Mouse ScrollWheel");
				if (mouseScroll < 0) {
					UISound.Instance.UIMove();
					mSelectedTipIndex = (mSelectedTipIndex + TOTAL_TIPS - 1) % TOTAL_TIPS;
					ShowSelectedTip();
					yield return null;
					continue;
				} else if (mouseScroll > 0) {
					UISound.Instance.UIMove();
					mSelectedTipIndex = (mSelectedTipIndex + 1) % TOTAL_TIPS;
					ShowSelectedTip();
					yield return null;
					continue;
				}
			}

			// With no input this frame, the next press starts a fresh repeat sequence.
			ResetRepeatButton();
			yield return null;
		}
	}

	private void ResetRepeatButton()
	{
		mLastButtonKey = 0;
	}

	/// <summary>
	/// Returns true while the hold should keep waiting and false when the next repeat step is due.
	/// The first call for a key arms a 0.4 s delay. Later calls count down in real time, since dt
	/// is divided by timeScale. Each expiry raises the counter and re-arms the timer: 0.1 s while
	/// the counter is 4 or less, then 0.05 s. So a held key steps at 0, 0.4, 0.5, 0.6 and 0.7 s,
	/// then every 0.05 s. Releasing the direction resets tracking and returns false.
	/// </summary>
	private bool IsJustPressingRepeatButton(int buttonKey, float dt)
	{
		switch(buttonKey) {
		case BUTTON_UP:
			if (!(GamePad.GetAxis(GamePad.AXIS_VERTICAL) > 0.2f)) {
				ResetRepeatButton();
				return false;
			}
			break;
		case BUTTON_DOWN:
			if (!(GamePad.GetAxis(GamePad.AXIS_VERTICAL) < -0.2f)) {
				ResetRepeatButton();
				return false;
			}
			break;
		case BUTTON_RIGHT:
			if (!(GamePad.GetAxis(GamePad.AXIS_HORIZONTAL) > 0.2f)) {
				ResetRepeatButton();
				return false;
			}
			break;
		case BUTTON_LEFT:
			if (!(GamePad.GetAxis(GamePad.AXIS_HORIZONTAL) < -0.2f)) {
				ResetRepeatButton();
				return false;
			}
			break;
		}
		if (mLastButtonKey != buttonKey) {
			mLastButtonKey = buttonKey;
			mLastButtonCounter = 1;
			mLastButtonTimer = 0.400f;
			return true;
		} else {
			mLastButtonTimer -= dt / Time.timeScale;
			if (mLastButtonTimer <= 0f) {
				++mLastButtonCounter;
				if (mLastButtonCounter > 4) {
					mLastButtonTimer = 0.05f;
				} else {
					mLastButtonTimer = 0.1f;
				}
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Only tip 0 shows the control labels, with glyph tags for the current controller family. An
	/// unlisted family keeps the previous text.
	/// </summary>
	public void ShowSelectedTip()
	{
		if (mSelectedTipIndex == 0) {
			switch(GamePad.GetControllerFamily()) {
			case GamePad.CONTROLLER_KEYBOARD:
				moveLabel.text = "[key:left][key:right]";
				freezeLabel.text = "[key:d]";
				unfreezeLabel.text = "[key:down]";
				break;
			case GamePad.CONTROLLER_XBOX:
				moveLabel.text = "[xbox:la]";
				freezeLabel.text = "[xbox:x]";
				unfreezeLabel.text = "[xbox:lt][xbox:rt]";
				break;
			case GamePad.CONTROLLER_OUYA:
				moveLabel.text = "[xbox:la]";
				freezeLabel.text = "[ouya:u]";
				unfreezeLabel.text = "[web:lt][web:rt]";
				break;
			case GamePad.CONTROLLER_WEBPAD:
				moveLabel.text = "[xbox:la]";
				freezeLabel.text = "[web:1]";
				unfreezeLabel.text = "[web:lt][web:rt]";
				break;
			}
			SMMTools.SetActive(moveLabel.gameObject, true);
			SMMTools.SetActive(freezeLabel.gameObject, true);
			SMMTools.SetActive(unfreezeLabel.gameObject, true);
		} else {
			SMMTools.SetActive(moveLabel.gameObject, false);
			SMMTools.SetActive(freezeLabel.gameObject, false);
			SMMTools.SetActive(unfreezeLabel.gameObject, false);
		}

		// Tip index and image name do not match one to one: tip 1 uses help3 and tip 2 uses help2.
		switch(mSelectedTipIndex) {
		case 0:
			sprite.spriteName = "help1";
			break;
		case 1:
			sprite.spriteName = "help3";
			break;
		case 2:
			sprite.spriteName = "help2";
			break;
		case 3:
			sprite.spriteName = "help4";
			break;
		}
	}

	/// <summary>
	/// The loop sees this only at its next state check, not while it is inside a repeat wait.
	/// </summary>
	public void StopAllActions()
	{
		mState = STATE_CANCEL;
	}

	private void Start()
	{
		if (debug) {
			ShowHelpBooth();
		}
	}

	/// <summary>
	/// A click advances one tip, the same as the accept button.
	/// </summary>
	public void OnClick()
	{
		UISound.Instance.UIMove();
		mSelectedTipIndex = (mSelectedTipIndex + 1) % TOTAL_TIPS;
		ShowSelectedTip();
	}
}
