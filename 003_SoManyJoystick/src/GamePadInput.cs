/// <summary>
/// A pad that GamePad reads besides the keyboard and the joysticks (its touchPad and webPad). It
/// answers in GamePad's own codes: the BUTTON_ constants for buttons and the AXIS_ constants for
/// axes, for the given player (0 is the current one).
/// </summary>
public interface GamePadInput {
	bool GetButton(int button, int player);
	bool GetButtonDown(int button, int player);
	bool GetButtonUp(int button, int player);
	float GetAxis(int axis, int player);
}
