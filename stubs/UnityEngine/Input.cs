// Stand-in for the Unity engine (UnityEngine): input, set from outside (the host's script, a test). Not the engine's code.
using System.Collections.Generic;

namespace UnityEngine {

	/// <summary>
	/// Holds input set by the host through SetKey, SetAxis and SetInputString; BeginFrame moves
	/// presses and releases since the last frame into this frame's Down and Up sets and typed text,
	/// and the getters only read them.
	/// </summary>
	public sealed class Input {

		static readonly HashSet<KeyCode> sHeld = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> sPressed = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> sReleased = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> sDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> sUp = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> sAxes = new Dictionary<string, float>();
		static string sPendingString = "";
		static string sInputString = "";
		static string[] sJoysticks = new string[0];

		public static Vector3 mousePosition;

		/// The host presses (true) or releases (false) a key or mouse button; Down and Up show in the next frame.
		public static void SetKey(KeyCode key, bool pressed) {
			if (pressed && sHeld.Add(key)) {
				sPressed.Add(key);
				// A joystick that sends a button is connected: the engine lists it, unnamed ("") until it names itself.
				int joystick = key >= KeyCode.Joystick1Button0 ? ((int)key - (int)KeyCode.Joystick1Button0) / 20 + 1 : 0;
				if (joystick > sJoysticks.Length) {
					System.Array.Resize(ref sJoysticks, joystick);
					for (int i = 0; i < joystick; i++) {
						sJoysticks[i] = sJoysticks[i] ?? "";
					}
				}
			} else if (!pressed && sHeld.Remove(key)) {
				sReleased.Add(key);
			}
		}

		public static void SetAxis(string axisName, float value) {
			sAxes[axisName] = value;
		}

		/// The characters typed in the next frame.
		public static void SetInputString(string text) {
			sPendingString += text;
		}

		public static void SetJoystickNames(params string[] names) {
			sJoysticks = names;
		}

		internal static void Reset() {
			sHeld.Clear();
			sPressed.Clear();
			sReleased.Clear();
			sDown.Clear();
			sUp.Clear();
			sAxes.Clear();
			sPendingString = sInputString = "";
			sJoysticks = new string[0];
			mousePosition = Vector3.zero;
		}

		internal static void BeginFrame() {
			sDown.Clear();
			sUp.Clear();
			sDown.UnionWith(sPressed);
			sUp.UnionWith(sReleased);
			sPressed.Clear();
			sReleased.Clear();
			sInputString = sPendingString;
			sPendingString = "";
		}

		public static bool GetKey(KeyCode key) {
			return sHeld.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key) {
			return sDown.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key) {
			return sUp.Contains(key);
		}

		public static bool GetMouseButton(int button) {
			return GetKey(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button) {
			return GetKeyDown(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button) {
			return GetKeyUp(KeyCode.Mouse0 + button);
		}

		public static float GetAxisRaw(string axisName) {
			float value;
			// An axis never set reads 0 here, while Unity throws an ArgumentException for an axis
			// that is not set up.
			return sAxes.TryGetValue(axisName, out value) ? value : 0f;
		}

		public static float GetAxis(string axisName) {
			return GetAxisRaw(axisName);
		}

		public static bool anyKey {
			get { return sHeld.Count > 0; }
		}

		public static bool anyKeyDown {
			get { return sDown.Count > 0; }
		}

		public static string inputString {
			get { return sInputString; }
		}

		public static string[] GetJoystickNames() {
			return (string[])sJoysticks.Clone();
		}

		public static string[] joystickNames {
			get { return GetJoystickNames(); }
		}

		public static void ResetInputAxes() {
			sAxes.Clear();
			sHeld.Clear();
			sDown.Clear();
			sUp.Clear();
		}
	}
}
