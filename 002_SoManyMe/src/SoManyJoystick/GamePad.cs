/*
 * Maps a physical joystick's raw buttons and axes onto a fixed logical gamepad layout of fifteen
 * buttons, four stick axes and two triggers, and saves or loads that mapping as a versioned binary
 * file. Each logical control holds a blueprint object (Button, Axis, Trigger or one of their
 * subclasses) that reads the joystick through UnityInput, given the pad's joystickIndex. Update
 * polls every button blueprint and packs the results into a bit mask, keeping the previous mask so
 * GetButtonDown and GetButtonUp can detect edges; axes and triggers are read live on each query
 * instead. Files are found by a signature built from the joystick name, a platform key and a fixed
 * key, under a per-platform user directory, and LoadGamePadIfExists restores one when it is
 * present. Serialization writes each slot as a type byte followed by that subclass's own fields,
 * and restoring reads them back in the same order.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace SoManyJoystick
{
	public class GamePad
	{
		/// <summary>
		/// Written as the first uint32 of every file; RestoreData(reader, version) reads content
		/// only when the version it is given is 1 or more.
		/// </summary>
		public const uint FILE_VERSION = 1;

		/// <summary>
		/// Button constants are single-bit masks, used both to pick a blueprint slot and to test
		/// bits in buttonState; for example BUTTON_X is 4, bit 2.
		/// </summary>
		public const int BUTTON_A = 1 << 0;
		public const int BUTTON_B = 1 << 1;
		public const int BUTTON_X = 1 << 2;
		public const int BUTTON_Y = 1 << 3;

		public const int BUTTON_LEFT_BUMPER = 1 << 4;
		public const int BUTTON_RIGHT_BUMPER = 1 << 5;

		public const int BUTTON_DPAD_UP = 1 << 6;
		public const int BUTTON_DPAD_DOWN = 1 << 7;
		public const int BUTTON_DPAD_LEFT = 1 << 8;
		public const int BUTTON_DPAD_RIGHT = 1 << 9;

		public const int BUTTON_HOME = 1 << 10;
		public const int BUTTON_START = 1 << 11;
		public const int BUTTON_BACK = 1 << 12;

		public const int BUTTON_LEFT_STICK = 1 << 13;
		public const int BUTTON_RIGHT_STICK = 1 << 14;

		/// <summary>
		/// Count of button bits in use, bits 0 to 14; the constructor and WriteData walk 1 &lt;&lt;
		/// i for i below this, so it must match the BUTTON_ constants above.
		/// </summary>
		private const int TOTAL_BUTTONS = 15;

		/// <summary>
		/// Axis and trigger constants are plain slot indices (0 to 3 and 0 to 1), not bit masks,
		/// unlike the button constants.
		/// </summary>
		public const byte AXIS_LEFT_STICK_X = 0;
		public const byte AXIS_LEFT_STICK_Y = 1;
		public const byte AXIS_RIGHT_STICK_X = 2;
		public const byte AXIS_RIGHT_STICK_Y = 3;
		private const int TOTAL_AXISES = 4;

		public const byte TRIGGER_LEFT = 0;
		public const byte TRIGGER_RIGHT = 1;
		private const int TOTAL_TRIGGERS = 2;

		/// <summary>
		/// Passed to every blueprint read, so it selects which connected joystick this mapping
		/// reads from.
		/// </summary>
		public byte joystickIndex;

		/// <summary>
		/// Mask built by the latest Update; lastButtonState holds the mask from the Update before
		/// it.
		/// </summary>
		private uint buttonState;
		private uint lastButtonState;

		/// <summary>
		/// One blueprint slot per logical button; the constructor fills each with a base Button,
		/// which always reports not pressed.
		/// </summary>
		private Button buttonA;
		private Button buttonB;
		private Button buttonX;
		private Button buttonY;

		private Button buttonLeftBumper;
		private Button buttonRightBumper;

		private Button buttonDpadUp;
		private Button buttonDpadDown;
		private Button buttonDpadLeft;
		private Button buttonDpadRight;

		private Button buttonHome;
		private Button buttonStart;
		private Button buttonSelect;

		private Button buttonLeftStick;
		private Button buttonRightStick;

		/// <summary>
		/// Axis and trigger slots start null; GetAxisRaw and GetTriggerRaw call straight into them,
		/// so they must be set, for example by RestoreData, before those methods are used.
		/// </summary>
		private Axis axisLeftStickX;
		private Axis axisLeftStickY;
		private Axis axisRightStickX;
		private Axis axisRightStickY;

		private Trigger triggerLeft;
		private Trigger triggerRight;

		public GamePad ()
		{
			// For i = 0 to 14 this yields masks 1, 2, 4 up to 16384, each matching exactly one
			// case in SetButtonBlueprint.
			for (int i = 0; i < TOTAL_BUTTONS; ++i)
				SetButtonBlueprint (1 << i, new Button ());
		}

		private static string GetUnityKey ()
		{
			return "unity42";
		}

		/// <summary>
		/// Maps the Unity runtime platform to a short key used both as a folder name and inside the
		/// joystick signature; any platform not listed gives "unknown".
		/// </summary>
		public static string GetPlatformKey ()
		{
			switch (UnityEngine.Application.platform) {
			case UnityEngine.RuntimePlatform.OSXDashboardPlayer: // mac
			case UnityEngine.RuntimePlatform.OSXEditor: // mac
			case UnityEngine.RuntimePlatform.OSXPlayer: // mac
				return "mac";

			case UnityEngine.RuntimePlatform.WindowsEditor: // win
			case UnityEngine.RuntimePlatform.WindowsPlayer: // win
				return "win";

			case UnityEngine.RuntimePlatform.LinuxPlayer: // linux
				return "linux";

			case UnityEngine.RuntimePlatform.Android: // android
				return "android";

			case UnityEngine.RuntimePlatform.BB10Player: // bb10
				return "bb10";

			case UnityEngine.RuntimePlatform.FlashPlayer: // flash
				return "flash";

			case UnityEngine.RuntimePlatform.IPhonePlayer: // iphone
				return "iphone";

			case UnityEngine.RuntimePlatform.MetroPlayerARM: // metro
			case UnityEngine.RuntimePlatform.MetroPlayerX64: // metro
			case UnityEngine.RuntimePlatform.MetroPlayerX86: // metro
				return "metro";

			case UnityEngine.RuntimePlatform.NaCl: // nacl
				return "nacl";

			case UnityEngine.RuntimePlatform.OSXWebPlayer: // web
			case UnityEngine.RuntimePlatform.WindowsWebPlayer: // web
				return "web";

			case UnityEngine.RuntimePlatform.PS3: // ps3
				return "ps3";

			case UnityEngine.RuntimePlatform.WiiPlayer: // wii
				return "wii";

			case UnityEngine.RuntimePlatform.WP8Player: // wp8
				return "wp8";

			case UnityEngine.RuntimePlatform.XBOX360: // xbox
				return "xbox";
			}

			return "unknown";
		}

		/// <summary>
		/// Trims, lowercases and turns spaces into hyphens, then the regex strips everything but a
		/// to z and 0 to 9, which also removes those hyphens. Example: " Pad X 2 " becomes
		/// "pad-x-2", then "padx2", giving "padx2-win-unity42" on Windows.
		/// </summary>
		public static string GetJoystickSignature (string joystickName, string platformKey)
		{
			string unityKey = GetUnityKey ();

			string tmp1 = joystickName.Trim ().ToLower ().Replace (" ", "-");
			string result = new Regex ("[^a-z0-9]").Replace (tmp1, string.Empty);

			return string.Format ("{0}-{1}-{2}", result, platformKey, unityKey);
		}

		/// <summary>
		/// Produces a relative path, the platform key folder plus "&lt;signature&gt;.joystick";
		/// LoadGamePadIfExists joins it onto GetUserDirectory.
		/// </summary>
		public static string GetJoystickFileName (string joystickName, string platformKey)
		{
			return Path.Combine (
				platformKey,
				string.Format ("{0}.joystick", GetJoystickSignature (joystickName, platformKey))
			);
		}

		/// <summary>
		/// Same as the overload above, with the platform key taken from the running platform.
		/// </summary>
		public static string GetJoystickFileName (string joystickName)
		{
			string platformKey = GetPlatformKey ();

			return Path.Combine (
				platformKey,
				string.Format ("{0}.joystick", GetJoystickSignature (joystickName, platformKey))
			);
		}

		/// <summary>
		/// Root for saved mappings: a Documents subfolder on Mac, a hidden folder in the user
		/// profile on Linux, and the Personal folder for Windows and every other platform.
		/// </summary>
		public static string GetUserDirectory ()
		{
			switch (UnityEngine.Application.platform) {
			case UnityEngine.RuntimePlatform.OSXEditor: // mac
			case UnityEngine.RuntimePlatform.OSXPlayer: // mac
				return Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), "Documents/SoManyJoystick");

			case UnityEngine.RuntimePlatform.LinuxPlayer: // linux
				return Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.UserProfile), ".SoManyJoystick");

			case UnityEngine.RuntimePlatform.WindowsEditor: // win
			case UnityEngine.RuntimePlatform.WindowsPlayer: // win
			default:
				return Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), "SoManyJoystick");
			}
		}

		/// <summary>
		/// Returns null when no file exists; otherwise a new pad whose slots RestoreData
		/// overwrites, and any read error propagates to the caller.
		/// </summary>
		public static GamePad LoadGamePadIfExists (string joystickName, string platformKey)
		{
			string filename = GetJoystickFileName (joystickName, platformKey);
			string pathname = Path.Combine (GetUserDirectory (), filename);

			if (File.Exists (pathname)) {
				GamePad gamepad = new GamePad ();
				gamepad.RestoreData (pathname);
				return gamepad;
			}

			return null;
		}

		public static GamePad LoadGamePadIfExists (string joystickName)
		{
			string platformKey = GetPlatformKey ();

			return LoadGamePadIfExists (joystickName, platformKey);
		}

		/// <summary>
		/// Clearing both masks means no button reads as held and the next Update cannot report a
		/// release.
		/// </summary>
		public void Reset ()
		{
			buttonState = 0;
			lastButtonState = 0;
		}

		public void Update ()
		{
			// Copying before polling is what gives GetButtonDown and GetButtonUp a previous frame;
			// edges last for one Update, so a second Update with unchanged input clears them.
			lastButtonState = buttonState;

			uint newButtonState = 0;

			// buttons

			if (this.buttonA.GetButton (joystickIndex))
				newButtonState |= BUTTON_A;

			if (this.buttonB.GetButton (joystickIndex))
				newButtonState |= BUTTON_B;

			if (this.buttonX.GetButton (joystickIndex))
				newButtonState |= BUTTON_X;

			if (this.buttonY.GetButton (joystickIndex))
				newButtonState |= BUTTON_Y;

			if (this.buttonLeftBumper.GetButton (joystickIndex))
				newButtonState |= BUTTON_LEFT_BUMPER;

			if (this.buttonRightBumper.GetButton (joystickIndex))
				newButtonState |= BUTTON_RIGHT_BUMPER;

			if (this.buttonDpadUp.GetButton (joystickIndex))
				newButtonState |= BUTTON_DPAD_UP;

			if (this.buttonDpadDown.GetButton (joystickIndex))
				newButtonState |= BUTTON_DPAD_DOWN;

			if (this.buttonDpadLeft.GetButton (joystickIndex))
				newButtonState |= BUTTON_DPAD_LEFT;

			if (this.buttonDpadRight.GetButton (joystickIndex))
				newButtonState |= BUTTON_DPAD_RIGHT;

			if (this.buttonHome.GetButton (joystickIndex))
				newButtonState |= BUTTON_HOME;

			if (this.buttonStart.GetButton (joystickIndex))
				newButtonState |= BUTTON_START;

			// The buttonSelect slot sets the BUTTON_BACK bit, matching the mapping in
			// GetButtonBlueprint.
			if (this.buttonSelect.GetButton (joystickIndex))
				newButtonState |= BUTTON_BACK;

			if (this.buttonLeftStick.GetButton (joystickIndex))
				newButtonState |= BUTTON_LEFT_STICK;

			if (this.buttonRightStick.GetButton (joystickIndex))
				newButtonState |= BUTTON_RIGHT_STICK;

			buttonState = newButtonState;
		}

		/// <summary>
		/// Rescales a stick value so the dead zone reads 0 and the rest spans to ±1: with deadZone
		/// 0.2, raw 0.6 gives (0.6 - 0.2) / 0.8 = 0.5 and raw -0.6 gives -0.5. InverseLerp clamps,
		/// so raw beyond ±1 returns ±1.
		/// </summary>
		public static float FixDeadZone (float rawValue, float deadZone)
		{
			if (rawValue <= -deadZone) {
				return -UnityEngine.Mathf.InverseLerp (-deadZone, -1, rawValue);
			}

			if (rawValue >= deadZone) {
				return UnityEngine.Mathf.InverseLerp (deadZone, 1, rawValue);
			}

			return 0;
		}

		public void RestoreData (string fileName)
		{
			// The version header is read here and passed down so each nested reader can branch on
			// it.
			using (BinaryReader reader = new BinaryReader (File.Open (fileName, FileMode.Open))) {
				uint version = reader.ReadUInt32 ();
				RestoreData (reader, version);
			}
		}

		public void WriteData (string fileName)
		{
			// Creates the parent directory when missing; FileMode.Create truncates any existing
			// file before writing.
			string dir = Path.GetDirectoryName (fileName);

			if (!Directory.Exists (dir)) {
				Directory.CreateDirectory (dir);
			}

			using (BinaryWriter writer = new BinaryWriter (File.Open (fileName, FileMode.Create))) {
				writer.Write (FILE_VERSION);
				WriteData (writer);
			}
		}

		/// <summary>
		/// Reads three sections, each prefixed by a count byte; each entry is a type byte then that
		/// subclass's data. Entry i goes to button slot 1 &lt;&lt; i, axis slot i or trigger slot
		/// i. Entries beyond the known slots are still read, keeping the stream position right, but
		/// their Set call matches no case and is dropped.
		/// </summary>
		public void RestoreData (BinaryReader reader, uint version)
		{
			if (version >= 1) {
				// The count byte is read once in the loop initializer, before the first entry.
				for (int totalButtons = (int)reader.ReadByte (), i = 0; i < totalButtons; ++i) {
					Button button = null;

					byte type = reader.ReadByte ();
					switch (type) {
					// Unknown type bytes fall through to the base class, which reads no payload.
					default:
					case 0: button = new Button (); break;
					case 1: button = new AnalogButton (); break;
					case 2: button = new TapButton (); break;
					}

					button.RestoreData (reader, version);
					SetButtonBlueprint (1 << i, button);
				}

				for (int totalAxises = (int)reader.ReadByte (), i = 0; i < totalAxises; ++i) {
					Axis axis = null;

					byte type = reader.ReadByte ();
					switch (type) {
					default:
					case 0: axis = new Axis (); break;
					case 1: axis = new AnalogAxis (); break;
					case 2: axis = new ButtonAxis (); break;
					case 3: axis = new TriggerAxis (); break;
					}

					axis.RestoreData (reader, version);
					SetAxisBlueprint (i, axis);
				}

				for (int totalTriggers = (int)reader.ReadByte (), i = 0; i < totalTriggers; ++i) {
					Trigger trigger = null;

					byte type = reader.ReadByte ();
					switch (type) {
					default:
					case 0: trigger = new Trigger (); break;
					case 1: trigger = new AnalogTrigger (); break;
					case 2: trigger = new ButtonTrigger (); break;
					}

					trigger.RestoreData (reader, version);
					SetTriggerBlueprint (i, trigger);
				}
			}
		}

		/// <summary>
		/// Always writes counts of 15, 4 and 2. A null slot and a base-class slot both write type 0
		/// with no payload, so both restore as a base object rather than null.
		/// </summary>
		public void WriteData (BinaryWriter writer)
		{
			int totalButtons = TOTAL_BUTTONS;
			writer.Write ((byte)totalButtons);

			for (int i = 0; i < totalButtons; ++i) {
				Button button = GetButtonBlueprint (1 << i);
				if (button == null) {
					writer.Write ((byte)0);
				} else if (button is AnalogButton) {
					writer.Write ((byte)1);
					button.WriteData (writer);
				} else if (button is TapButton) {
					writer.Write ((byte)2);
					button.WriteData (writer);
				} else {
					writer.Write ((byte)0);
				}
			}

			int totalAxises = TOTAL_AXISES;
			writer.Write ((byte)totalAxises);

			for (int i = 0; i < totalAxises; ++i) {
				Axis axis = GetAxisBlueprint (i);
				if (axis == null) {
					writer.Write ((byte)0);
				} else if (axis is AnalogAxis) {
					writer.Write ((byte)1);
					axis.WriteData (writer);
				} else if (axis is ButtonAxis) {
					writer.Write ((byte)2);
					axis.WriteData (writer);
				} else if (axis is TriggerAxis) {
					writer.Write ((byte)3);
					axis.WriteData (writer);
				} else {
					writer.Write ((byte)0);
				}
			}

			int totalTriggers = TOTAL_TRIGGERS;
			writer.Write ((byte)totalTriggers);

			for (int i = 0; i < totalTriggers; ++i) {
				Trigger trigger = GetTriggerBlueprint (i);
				if (trigger == null) {
					writer.Write ((byte)0);
				} else if (trigger is AnalogTrigger) {
					writer.Write ((byte)1);
					trigger.WriteData (writer);
				} else if (trigger is ButtonTrigger) {
					writer.Write ((byte)2);
					trigger.WriteData (writer);
				} else {
					writer.Write ((byte)0);
				}
			}
		}

		/// <summary>
		/// Takes a bit mask, not a bit position: GetButtonBlueprint(3) returns null because 3
		/// matches no single button.
		/// </summary>
		public Button GetButtonBlueprint (int index)
		{
			switch (index) {
			case GamePad.BUTTON_A: return buttonA;
			case GamePad.BUTTON_B: return buttonB;
			case GamePad.BUTTON_X: return buttonX;
			case GamePad.BUTTON_Y: return buttonY;

			case GamePad.BUTTON_LEFT_BUMPER: return buttonLeftBumper;
			case GamePad.BUTTON_RIGHT_BUMPER: return buttonRightBumper;

			case GamePad.BUTTON_DPAD_UP: return buttonDpadUp;
			case GamePad.BUTTON_DPAD_DOWN: return buttonDpadDown;
			case GamePad.BUTTON_DPAD_LEFT: return buttonDpadLeft;
			case GamePad.BUTTON_DPAD_RIGHT: return buttonDpadRight;

			case GamePad.BUTTON_HOME: return buttonHome;
			case GamePad.BUTTON_START: return buttonStart;
			case GamePad.BUTTON_BACK: return buttonSelect;

			case GamePad.BUTTON_LEFT_STICK: return buttonLeftStick;
			case GamePad.BUTTON_RIGHT_STICK: return buttonRightStick;
			}

			return null;
		}

		public void SetButtonBlueprint (int index, Button button)
		{
			switch (index) {
			case GamePad.BUTTON_A: buttonA = button; return;
			case GamePad.BUTTON_B: buttonB = button; return;
			case GamePad.BUTTON_X: buttonX = button; return;
			case GamePad.BUTTON_Y: buttonY = button; return;

			case GamePad.BUTTON_LEFT_BUMPER: buttonLeftBumper = button; return;
			case GamePad.BUTTON_RIGHT_BUMPER: buttonRightBumper = button; return;

			case GamePad.BUTTON_DPAD_UP: buttonDpadUp = button; return;
			case GamePad.BUTTON_DPAD_DOWN: buttonDpadDown = button; return;
			case GamePad.BUTTON_DPAD_LEFT: buttonDpadLeft = button; return;
			case GamePad.BUTTON_DPAD_RIGHT: buttonDpadRight = button; return;

			case GamePad.BUTTON_HOME: buttonHome = button; return;
			case GamePad.BUTTON_START: buttonStart = button; return;
			case GamePad.BUTTON_BACK: buttonSelect = button; return;

			case GamePad.BUTTON_LEFT_STICK: buttonLeftStick = button; return;
			case GamePad.BUTTON_RIGHT_STICK: buttonRightStick = button; return;
			}
		}

		/// <summary>
		/// Any set bit in the argument counts, so BUTTON_A | BUTTON_B is true when either is held.
		/// </summary>
		public bool GetButton (int button)
		{
			return (buttonState & button) > 0;
		}

		/// <summary>
		/// True only on the Update where the bit went from set to clear.
		/// </summary>
		public bool GetButtonUp (int button)
		{
			return (lastButtonState & button) > 0 && (buttonState & button) == 0;
		}

		/// <summary>
		/// True only on the Update where the bit went from clear to set.
		/// </summary>
		public bool GetButtonDown (int button)
		{
			return (lastButtonState & button) == 0 && (buttonState & button) > 0;
		}

		public Axis GetAxisBlueprint (int index)
		{
			switch (index) {
			case GamePad.AXIS_LEFT_STICK_X: return axisLeftStickX;
			case GamePad.AXIS_LEFT_STICK_Y: return axisLeftStickY;
			case GamePad.AXIS_RIGHT_STICK_X: return axisRightStickX;
			case GamePad.AXIS_RIGHT_STICK_Y: return axisRightStickY;
			}

			return null;
		}

		public void SetAxisBlueprint (int index, Axis axis)
		{
			switch (index) {
			case GamePad.AXIS_LEFT_STICK_X: axisLeftStickX = axis; return;
			case GamePad.AXIS_LEFT_STICK_Y: axisLeftStickY = axis; return;
			case GamePad.AXIS_RIGHT_STICK_X: axisRightStickX = axis; return;
			case GamePad.AXIS_RIGHT_STICK_Y: axisRightStickY = axis; return;
			}
		}

		/// <summary>
		/// Reads the joystick on each call rather than using Update's snapshot; an unknown index
		/// returns 0.
		/// </summary>
		public float GetAxisRaw (int axis)
		{
			switch (axis) {
			case GamePad.AXIS_LEFT_STICK_X: return axisLeftStickX.GetAxisRaw (joystickIndex);
			case GamePad.AXIS_LEFT_STICK_Y: return axisLeftStickY.GetAxisRaw (joystickIndex);
			case GamePad.AXIS_RIGHT_STICK_X: return axisRightStickX.GetAxisRaw (joystickIndex);
			case GamePad.AXIS_RIGHT_STICK_Y: return axisRightStickY.GetAxisRaw (joystickIndex);
			}

			return 0;
		}

		public Trigger GetTriggerBlueprint (int index)
		{
			switch (index) {
			case GamePad.TRIGGER_LEFT: return triggerLeft;
			case GamePad.TRIGGER_RIGHT: return triggerRight;
			}

			return null;
		}

		public void SetTriggerBlueprint (int index, Trigger trigger)
		{
			switch (index) {
			case GamePad.TRIGGER_LEFT: triggerLeft = trigger; return;
			case GamePad.TRIGGER_RIGHT: triggerRight = trigger; return;
			}
		}

		/// <summary>
		/// Like GetAxisRaw, reads live from the trigger blueprint; an unknown index returns 0.
		/// </summary>
		public float GetTriggerRaw (byte trigger)
		{
			switch (trigger) {
			case GamePad.TRIGGER_LEFT: return triggerLeft.GetTriggerRaw (joystickIndex);
			case GamePad.TRIGGER_RIGHT: return triggerRight.GetTriggerRaw (joystickIndex);
			}

			return 0;
		}
	}

	/// <summary>
	/// Base trigger reads 0 and has no serialized fields; it is what type byte 0 restores to.
	/// </summary>
	public class Trigger
	{
		public Trigger ()
		{
		}

		public virtual float GetTriggerRaw (byte joystickIndex)
		{
			return 0;
		}

		public virtual void RestoreData (BinaryReader reader, uint version)
		{
		}

		public virtual void WriteData (BinaryWriter writer)
		{
		}
	}

	public class ButtonTrigger : Trigger
	{
		public byte button;

		public ButtonTrigger ()
		{
		}

		public override float GetTriggerRaw (byte joystickIndex)
		{
			// A digital button acting as a trigger yields exactly 0 or 1.
			return UnityInput.GetButton (joystickIndex, button) ? 1 : 0;
		}

		public override void RestoreData (System.IO.BinaryReader reader, uint version)
		{
			button = reader.ReadByte ();
		}

		public override void WriteData (System.IO.BinaryWriter writer)
		{
			writer.Write (button);
		}
	}

	public class AnalogTrigger : Trigger
	{
		public byte axisIndex;
		public bool axisNegative;

		public AnalogTrigger ()
		{
		}

		/// <summary>
		/// Keeps one half of an axis, made non-negative: with axisNegative, raw -0.7 gives 0.7 and
		/// raw 0.4 gives 0.
		/// </summary>
		public override float GetTriggerRaw (byte joystickIndex)
		{
			float axisRaw = UnityInput.GetAxisRaw (joystickIndex, axisIndex);
			if (axisNegative) {
				return axisRaw < 0 ? -axisRaw : 0;
			} else {
				return axisRaw > 0 ? axisRaw : 0;
			}
		}

		public override void RestoreData (System.IO.BinaryReader reader, uint version)
		{
			axisIndex = reader.ReadByte ();
			axisNegative = reader.ReadBoolean ();
		}

		public override void WriteData (System.IO.BinaryWriter writer)
		{
			writer.Write (axisIndex);
			writer.Write (axisNegative);
		}
	}

	/// <summary>
	/// Base axis reads 0 and has no serialized fields; it is what type byte 0 restores to.
	/// </summary>
	public class Axis
	{
		public Axis ()
		{
		}

		public virtual float GetAxisRaw (byte joystickIndex)
		{
			return 0;
		}

		public virtual void RestoreData (BinaryReader reader, uint version)
		{
		}

		public virtual void WriteData (BinaryWriter writer)
		{
		}
	}

	public class AnalogAxis : Axis
	{
		public byte axisIndex;
		public bool axisNegative;

		public AnalogAxis ()
		{
		}

		/// <summary>
		/// axisNegative flips the sign, for axes whose physical direction is reversed from the
		/// logical one.
		/// </summary>
		public override float GetAxisRaw (byte joystickIndex)
		{
			if (axisNegative) {
				return -UnityInput.GetAxisRaw (joystickIndex, axisIndex);
			} else {
				return UnityInput.GetAxisRaw (joystickIndex, axisIndex);
			}
		}

		public override void RestoreData (System.IO.BinaryReader reader, uint version)
		{
			axisIndex = reader.ReadByte ();
			axisNegative = reader.ReadBoolean ();
		}

		public override void WriteData (System.IO.BinaryWriter writer)
		{
			writer.Write (axisIndex);
			writer.Write (axisNegative);
		}
	}

	public class ButtonAxis : Axis
	{
		public byte positiveButton;
		public byte negativeButton;

		public ButtonAxis ()
		{
		}

		public override float GetAxisRaw (byte joystickIndex)
		{
			// The positive button is checked first, so when both are held the result is 1.
			if (UnityInput.GetButton (joystickIndex, positiveButton)) {
				return 1;
			} else if (UnityInput.GetButton (joystickIndex, negativeButton)) {
				return -1;
			} else {
				return 0;
			}
		}

		public override void RestoreData (System.IO.BinaryReader reader, uint version)
		{
			positiveButton = reader.ReadByte ();
			negativeButton = reader.ReadByte ();
		}

		public override void WriteData (System.IO.BinaryWriter writer)
		{
			writer.Write (positiveButton);
			writer.Write (negativeButton);
		}
	}

	public class TriggerAxis : Axis
	{
		public Trigger positiveTrigger;
		public Trigger negativeTrigger;

		public TriggerAxis ()
		{
		}

		/// <summary>
		/// Reports whichever trigger is pressed further, signed by direction; a tie goes to
		/// positive. Example: positive 0.3 and negative 0.8 give -0.8, and both at 0 give 0.
		/// </summary>
		public override float GetAxisRaw (byte joystickIndex)
		{
			float positiveValue = positiveTrigger.GetTriggerRaw (joystickIndex);
			float negativeValue = negativeTrigger.GetTriggerRaw (joystickIndex);

			if (positiveValue >= negativeValue) {
				return positiveValue;
			} else {
				return -negativeValue;
			}
		}

		/// <summary>
		/// Same type-byte scheme as the trigger section of GamePad.RestoreData, nested inside this
		/// axis's payload.
		/// </summary>
		private Trigger RestoreTriggerData (System.IO.BinaryReader reader, uint version)
		{
			Trigger trigger = null;

			byte type = reader.ReadByte ();
			switch (type) {
			default:
			case 0: trigger = new Trigger (); break;
			case 1: trigger = new AnalogTrigger (); break;
			case 2: trigger = new ButtonTrigger (); break;
			}

			trigger.RestoreData (reader, version);

			return trigger;
		}

		/// <summary>
		/// A null trigger writes type 0, so it restores as a base Trigger reading 0, not as null.
		/// </summary>
		private void WriteTriggerData (System.IO.BinaryWriter writer, Trigger trigger)
		{
			if (trigger == null) {
				writer.Write ((byte)0);
			} else if (trigger is AnalogTrigger) {
				writer.Write ((byte)1);
				trigger.WriteData (writer);
			} else if (trigger is ButtonTrigger) {
				writer.Write ((byte)2);
				trigger.WriteData (writer);
			} else {
				writer.Write ((byte)0);
			}
		}

		public override void RestoreData (System.IO.BinaryReader reader, uint version)
		{
			positiveTrigger = RestoreTriggerData (reader, version);
			negativeTrigger = RestoreTriggerData (reader, version);
		}

		public override void WriteData (System.IO.BinaryWriter writer)
		{
			WriteTriggerData (writer, positiveTrigger);
			WriteTriggerData (writer, negativeTrigger);
		}
	}

	/// <summary>
	/// Base button always reports not pressed and has no serialized fields; the constructor of
	/// GamePad fills every slot with it.
	/// </summary>
	public class Button
	{
		public Button ()
		{
		}

		public virtual bool GetButton (byte joystickIndex)
		{
			return false;
		}

		public virtual void RestoreData (BinaryReader reader, uint version)
		{
		}

		public virtual void WriteData (BinaryWriter writer)
		{
		}
	}

	public class TapButton : Button
	{
		public byte button;

		public TapButton ()
		{
		}

		public override bool GetButton (byte joystickIndex)
		{
			return UnityInput.GetButton (joystickIndex, button);
		}

		public override void RestoreData (System.IO.BinaryReader reader, uint version)
		{
			button = reader.ReadByte ();
		}

		public override void WriteData (System.IO.BinaryWriter writer)
		{
			writer.Write (button);
		}
	}

	public class AnalogButton : Button
	{
		public byte axisIndex;
		public bool axisNegative;
		public float threshold = 0.3f;

		public AnalogButton ()
		{
		}

		/// <summary>
		/// The comparison is strict: with threshold 0.3, an axis at exactly 0.3 is not pressed.
		/// </summary>
		public override bool GetButton (byte joystickIndex)
		{
			float axisRaw = UnityInput.GetAxisRaw (joystickIndex, axisIndex);

			if (axisNegative) {
				return axisRaw < -threshold;
			} else {
				return axisRaw > threshold;
			}
		}

		public override void RestoreData (System.IO.BinaryReader reader, uint version)
		{
			axisIndex = reader.ReadByte ();
			axisNegative = reader.ReadBoolean ();

			byte threshBytes = reader.ReadByte ();

			// The threshold is stored as a whole percent, so byte 30 restores as 0.3.
			this.threshold = threshBytes / 100.0f; // type cast to float
		}

		public override void WriteData (System.IO.BinaryWriter writer)
		{
			writer.Write (axisIndex);
			writer.Write (axisNegative);

			// convert float to byte
			byte bound = (byte)UnityEngine.Mathf.RoundToInt (UnityEngine.Mathf.Clamp01 (threshold) * 100);

			writer.Write (bound);
		}
	}
}
