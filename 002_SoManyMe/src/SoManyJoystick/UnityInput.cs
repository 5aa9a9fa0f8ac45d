namespace SoManyJoystick
{
	/// <summary>
	/// Raw joystick buttons and axes by number, read from the engine's input. Joysticks are 1 to 4
	/// as the engine numbers them, and 0 means any joystick. Buttons are 0 to 19, read as the
	/// engine's JoystickNButtonB key codes. Axes are 1 to 10, read from the input manager axes
	/// named "JoyN Axis M" (the names the global GamePad reads as well). Anything out of range reads
	/// as released or 0.
	/// </summary>
	public static class UnityInput
	{
		private const int TOTAL_JOYSTICKS = 4;
		private const int TOTAL_BUTTONS = 20;
		private const int TOTAL_AXISES = 10;

		private static readonly string[,] mAxisNames = CreateAxisNames ();

		private static string[,] CreateAxisNames ()
		{
			// Built once, so reading an axis every frame makes no strings.
			string[,] names = new string[TOTAL_JOYSTICKS, TOTAL_AXISES];
			for (int j = 0; j < TOTAL_JOYSTICKS; ++j) {
				for (int a = 0; a < TOTAL_AXISES; ++a) {
					names [j, a] = string.Format ("Joy{0} Axis {1}", j + 1, a + 1);
				}
			}
			return names;
		}

		public static bool GetButton (int joystickIndex, int button)
		{
			if (button < 0 || button >= TOTAL_BUTTONS || joystickIndex < 0 || joystickIndex > TOTAL_JOYSTICKS) {
				return false;
			}

			// The engine's joystick key codes run in blocks of 20: JoystickButton0 (any joystick)
			// is 330, Joystick1Button0 is 350, Joystick2Button0 is 370, and so on.
			UnityEngine.KeyCode key = (UnityEngine.KeyCode)((int)UnityEngine.KeyCode.JoystickButton0 + joystickIndex * TOTAL_BUTTONS + button);
			return UnityEngine.Input.GetKey (key);
		}

		/// <summary>
		/// For joystick 0 the strongest reading among the four joysticks is returned.
		/// </summary>
		public static float GetAxisRaw (int joystickIndex, int axis)
		{
			if (axis < 1 || axis > TOTAL_AXISES || joystickIndex < 0 || joystickIndex > TOTAL_JOYSTICKS) {
				return 0;
			}

			if (joystickIndex == 0) {
				float result = 0;
				for (int j = 1; j <= TOTAL_JOYSTICKS; ++j) {
					float value = UnityEngine.Input.GetAxisRaw (mAxisNames [j - 1, axis - 1]);
					if (UnityEngine.Mathf.Abs (value) > UnityEngine.Mathf.Abs (result)) {
						result = value;
					}
				}
				return result;
			}

			return UnityEngine.Input.GetAxisRaw (mAxisNames [joystickIndex - 1, axis - 1]);
		}
	}
}
