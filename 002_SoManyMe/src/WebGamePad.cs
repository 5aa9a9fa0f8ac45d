using UnityEngine;

/// <summary>
/// The game pad of the web page. WebGameObject hands on each new state the page sends: a bit set
/// of the pad's buttons and directions. The buttons are numbered as the web prompts show them
/// ([web:1] to [web:10], see Bridge.ToNGUIText), button n on bit n-1, and the d-pad takes bits 12
/// to 15 (up, down, left, right). While enabled it is GamePad's webPad, for every player.
/// </summary>
public class WebGamePad : MonoBehaviour, GamePadInput {
	// The face buttons in the order of a generic pad: 1 left, 2 bottom, 3 right, 4 top.
	const int BUTTON_1 = 1 << 0;
	const int BUTTON_2 = 1 << 1;
	const int BUTTON_3 = 1 << 2;
	const int BUTTON_4 = 1 << 3;
	// Bumpers, then triggers ([web:lt] and [web:rt]), then select and start.
	const int BUTTON_5 = 1 << 4;
	const int BUTTON_6 = 1 << 5;
	const int BUTTON_7 = 1 << 6;
	const int BUTTON_8 = 1 << 7;
	const int BUTTON_9 = 1 << 8;
	const int BUTTON_10 = 1 << 9;
	const int DPAD_UP = 1 << 12;
	const int DPAD_DOWN = 1 << 13;
	const int DPAD_LEFT = 1 << 14;
	const int DPAD_RIGHT = 1 << 15;

	int mState = 0;
	int mPressed = 0;
	int mReleased = 0;

	int mFrame = -1;
	int mHeld = 0;
	int mDown = 0;
	int mUp = 0;

	void OnEnable() {
		GamePad.webPad = this;
	}

	void OnDisable() {
		if (object.ReferenceEquals(GamePad.webPad, this)) {
			GamePad.webPad = null;
		}
	}

	/// <summary>
	/// The page may send several states between two frames; every press and release among them is
	/// kept for the next frame, so a quick tap is not lost.
	/// </summary>
	public void UpdateState(int state) {
		mPressed |= state & ~mState;
		mReleased |= mState & ~state;
		mState = state;
	}

	/// <summary>
	/// Takes in what the page sent since the last frame, once a frame, whichever query comes first:
	/// Down and Up then hold for that one frame, as the engine's keys do. A button tapped within
	/// one frame counts as held in it too.
	/// </summary>
	void UpdateFrame() {
		int frame = Time.frameCount;
		if (frame == mFrame) {
			return;
		}
		mFrame = frame;
		mDown = mPressed;
		mUp = mReleased;
		mHeld = mState | mPressed;
		mPressed = 0;
		mReleased = 0;
	}

	/// <summary>
	/// The web pad's bits for each of GamePad's buttons, as an Xbox pad maps them: jump on the
	/// bottom button, action on the right, stone on the left, callback on the top; accept on bottom
	/// or left, cancel on right or select; the menus on a bumper or trigger; system on start, pause
	/// and skip on select. The camera pan has no button.
	/// </summary>
	static int GetButtonMask(int button) {
		switch (button) {
		case GamePad.BUTTON_JUMP:
			return BUTTON_2;
		case GamePad.BUTTON_ACTION:
			return BUTTON_3;
		case GamePad.BUTTON_STONE:
			return BUTTON_1;
		case GamePad.BUTTON_CALLBACK:
			return BUTTON_4;
		case GamePad.BUTTON_TARGET_LEFT:
			return BUTTON_5;
		case GamePad.BUTTON_TARGET_RIGHT:
			return BUTTON_6;
		case GamePad.BUTTON_ALT_CALLBACK:
			return BUTTON_7 | BUTTON_8;
		case GamePad.BUTTON_ACCEPT:
		case GamePad.BUTTON_CHAT:
			return BUTTON_2 | BUTTON_1;
		case GamePad.BUTTON_CANCEL:
			return BUTTON_3 | BUTTON_9;
		case GamePad.BUTTON_MENU_LEFT:
			return BUTTON_5 | BUTTON_7;
		case GamePad.BUTTON_MENU_RIGHT:
			return BUTTON_6 | BUTTON_8;
		case GamePad.BUTTON_SYSTEM:
			return BUTTON_10;
		case GamePad.BUTTON_PAUSE:
		case GamePad.BUTTON_SKIP:
			return BUTTON_9;
		}
		return 0;
	}

	public bool GetButton(int button, int player) {
		UpdateFrame();
		return (mHeld & GetButtonMask(button)) != 0;
	}

	public bool GetButtonDown(int button, int player) {
		UpdateFrame();
		return (mDown & GetButtonMask(button)) != 0;
	}

	public bool GetButtonUp(int button, int player) {
		UpdateFrame();
		return (mUp & GetButtonMask(button)) != 0;
	}

	/// <summary>
	/// The d-pad drives the walking axes at full tilt; right and up win over left and down, as the
	/// arrow keys do. The camera and trigger axes have no input on the web pad.
	/// </summary>
	public float GetAxis(int axis, int player) {
		UpdateFrame();
		switch (axis) {
		case GamePad.AXIS_HORIZONTAL:
			if ((mHeld & DPAD_RIGHT) != 0) {
				return 1f;
			}
			if ((mHeld & DPAD_LEFT) != 0) {
				return -1f;
			}
			break;
		case GamePad.AXIS_VERTICAL:
			if ((mHeld & DPAD_UP) != 0) {
				return 1f;
			}
			if ((mHeld & DPAD_DOWN) != 0) {
				return -1f;
			}
			break;
		}
		return 0f;
	}
}
