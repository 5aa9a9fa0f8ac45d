/*
 * Translates game actions such as jump, accept or the camera axes into reads from whichever input
 * source is active: an optional web pad, the keyboard, simulated presses from test coroutines, and
 * one joystick whose layout depends on a detected controller type. Each GetButton, GetButtonDown,
 * GetButtonUp and GetAxis query tries these sources in a fixed order and returns on the first that
 * reports input. The query ends with a per-controller switch that turns the action into a raw
 * Unity button or axis number. Detection state lives in static fields: a type query first falls
 * back to a keyboard default, and OnUpdate then polls joysticks 1 to 4 until one has a button
 * held. It caches that joystick's name, index and type, and rechecks the name every five seconds,
 * rescanning when it changes. Detection only advances while OnUpdate or StepDetectAnyInput runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
 * maps the xbox controller's button and axis codes for simiplicity.
 * XBox is the defacto-standard gamepad, and because most gamepads
 * support equivalent buttons and axis (some even redundant...);
 * then we can simplify the button codes everywhere throughout the game.
 */

public static class GamePad {
	/// <summary>
	/// Detection states stepped by UpdateGamePadState: idle stops polling, connected rechecks the
	/// joystick name, and scanning and default both poll for a held joystick button.
	/// </summary>
	private const int STATE_IDLE = 0;
	private const int STATE_CONNECTED_JOYSTICK = 1;
	private const int STATE_SCANNING_JOYSTICK = 2;
	private const int STATE_DEFAULT = 3;
	/// <summary>
	/// Bit flags held in level; gameplay is 0, meaning no flag set, so modes combine with | and are
	/// cleared with &amp; ~ as the cut-scene methods do.
	/// </summary>
	public const int LEVEL_GAME_PLAY = 0;
	public const int LEVEL_CAMERA_PAN = 1;
	public const int LEVEL_CUT_SCENE = 2;
	public const int LEVEL_PAUSE = 4;
	public const int LEVEL_SHOP = 8;
	public const int LEVEL_TERMINAL = 32;
	/// <summary>
	/// Logical axis ids. Several joystick branches in GetAxis pass these constants by value to
	/// GetJoystickAxisRaw, where they are read as raw axis numbers, so AXIS_VERTICAL there means
	/// raw axis 1 and AXIS_HORIZONTAL raw axis 2; changing their values changes which physical axis
	/// is read.
	/// </summary>
	public const int AXIS_VERTICAL = 1;
	public const int AXIS_HORIZONTAL = 2;
	public const int AXIS_TRIGGER = 3;
	public const int AXIS_CAMERA_X = 4;
	public const int AXIS_CAMERA_Y = 5;
	/// <summary>
	/// Logical action ids asked for by game code. The keyboard, web pad, loaded pad and joystick
	/// mappings each translate them separately, so a new action needs a case in every mapping that
	/// should support it.
	/// </summary>
	public const int BUTTON_JUMP = 10;
	public const int BUTTON_ACTION = 11;
	public const int BUTTON_STONE = 12;
	public const int BUTTON_CALLBACK = 13;
	public const int BUTTON_TARGET_RIGHT = 14;
	public const int BUTTON_TARGET_LEFT = 16;
	public const int BUTTON_ALT_CALLBACK = 15;
	public const int BUTTON_CAMERA_PAN = 17;
	/// <summary>
	/// Alias with the same value as BUTTON_STONE, so both names hit the same cases everywhere.
	/// </summary>
	public const int BUTTON_FIRE = BUTTON_STONE;
	public const int BUTTON_SYSTEM = 20;
	public const int BUTTON_PAUSE = 21;
	public const int BUTTON_SKIP = 22;
	public const int BUTTON_ACCEPT = 30;
	public const int BUTTON_CANCEL = 31;
	public const int BUTTON_MENU_RIGHT = 33;
	public const int BUTTON_MENU_LEFT = 34;
	public const int BUTTON_CHAT = 35;
	/// <summary>
	/// Xbox-layout button names, numbered from 100 so they cannot collide with the logical ids;
	/// GetJoystickButtonCode turns them into raw button numbers for the detected type.
	/// </summary>
	private const int A = 100;
	private const int B = 101;
	private const int X = 102;
	private const int Y = 103;
	private const int START = 104;
	private const int SELECT = 105;
	private const int LB = 106;
	private const int RB = 107;
	private const int LT = 108;
	private const int RT = 109;
	private const int DPAD_LEFT = 110;
	private const int DPAD_RIGHT = 111;
	private const int DPAD_UP = 112;
	private const int DPAD_DOWN = 113;
	private const int HOME = 114;
	/// <summary>
	/// Raw button number read directly by the OUYA console branches of GetButtonDown and
	/// GetButtonUp, bypassing the general mapping.
	/// </summary>
	private const byte OUYA_A = 3;
	/// <summary>
	/// Controller ids: the tens digit groups a family (CONTROLLER_XBOX is 40) and the units give
	/// the variant within it, for example 42 for the Linux layout. GetControllerFamily reports the
	/// family value and GetControllerType the variant.
	/// </summary>
	public const byte CONTROLLER_KEYBOARD = 10;
	public const byte CONTROLLER_WEBPAD = 20;
	public const byte CONTROLLER_TOUCHPAD = 30;
	public const byte CONTROLLER_XBOX = 40;
	private const byte CONTROLLER_XBOX_WINDOWS = 41;
	private const byte CONTROLLER_XBOX_LINUX = 42;
	private const byte CONTROLLER_XBOX_MAC = 43;
	private const byte CONTROLLER_XBOX_ANDROID = 44;
	private const byte CONTROLLER_MADCATZ_MOJO = 45;
	private const byte CONTROLLER_XBOX_GENERIC = 46;
	private const byte CONTROLLER_OPEN_JOYSTICK = 47;
	public const byte CONTROLLER_OUYA = 50;
	private const byte CONTROLLER_OUYA_CONSOLE = 51;
	/// <summary>
	/// Simulated press states stored in editorButtons, with 0 meaning released. The order matters
	/// because GetEditorButton tests a range, so KEY_HOLD must stay between KEY_DOWN and KEY_UP.
	/// </summary>
	public const int KEY_DOWN = 1;
	public const int KEY_HOLD = 2;
	public const int KEY_UP = 3;
	/// <summary>
	/// Current detection state. It starts idle, and CacheDefaultJoystick moves it to STATE_DEFAULT
	/// whenever a type is asked for a player other than the cached one.
	/// </summary>
	private static int mState = STATE_IDLE;
	/// <summary>
	/// Player used when a query passes 0 or less; StepDetectAnyInput overwrites it when it detects
	/// input.
	/// </summary>
	private static int mPlayer = 1;
	/// <summary>
	/// Bitmask of LEVEL_ flags; the cut-scene methods set and clear only the LEVEL_CUT_SCENE bit,
	/// leaving other bits as they are.
	/// </summary>
	public static int level = LEVEL_GAME_PLAY;
	public static GamePadInput touchPad;
	/// <summary>
	/// Optional web pad consulted first by every query. While it is set, GetControllerType and
	/// GetControllerFamily report web-pad values regardless of any joystick.
	/// </summary>
	public static GamePadInput webPad;
	/// <summary>
	/// Zero means not forced; any positive value is returned by GetControllerType and
	/// GetControllerFamily ahead of the web pad and the joystick.
	/// </summary>
	public static byte forcedControllerType = 0;
	/// <summary>
	/// Live copy of the connected joystick, filled from the mCached fields when detection succeeds.
	/// Button and axis reads use mCachedJoystickIndex instead, while mJoystickKeyIndex and
	/// mJoystickKey drive the five-second name check.
	/// </summary>
	private static int mJoystickIndex;
	private static int mJoystickKeyIndex;
	/// <summary>
	/// Time.time after which the connected joystick's name is compared again.
	/// </summary>
	private static float mJoystickTimer;
	private static string mJoystickKey;
	/// <summary>
	/// Result of the last ReloadJoystickCache or CacheDefaultJoystick, tied to mCachedPlayer.
	/// GetJoystickType and GetJoystickFamily return these without detecting again while the
	/// requested player matches.
	/// </summary>
	private static byte mCachedFamily;
	private static byte mCachedType;
	private static int mCachedPlayer;
	private static int mCachedJoystickIndex;
	private static int mCachedJoystickKeyIndex;
	private static string mCachedJoystickKey;
	/// <summary>
	/// Simulated stick direction used by GetAxis when no arrow key is held; x feeds the horizontal
	/// axis and y the vertical one.
	/// </summary>
	public static Vector3 editorDirection;
	/// <summary>
	/// Simulated button states keyed by logical id. The field is null outside BeginEditorInputs and
	/// EndEditorInputs, and GetEditorButton then reports false.
	/// </summary>
	public static Dictionary<int, int> editorButtons;
	/// <summary>
	/// Pad object from SoManyJoystick, set when ReloadJoystickCache finds a profile for the
	/// joystick name. It is dereferenced only while mCachedType is CONTROLLER_OPEN_JOYSTICK, which
	/// is set together with it.
	/// </summary>
	private static SoManyJoystick.GamePad manyPad;
	/// <summary>
	/// Axis names passed to Input.GetAxisRaw by GetJoystickAxisRaw. Each "JoyN Axis M" entry must
	/// exist in the project's input settings, because Unity rejects an axis name that is not set
	/// up.
	/// </summary>
	private static string TEXT_JOY1_AXIS_1 = "Joy1 Axis 1";
	private static string TEXT_JOY2_AXIS_1 = "Joy2 Axis 1";
	private static string TEXT_JOY3_AXIS_1 = "Joy3 Axis 1";
	private static string TEXT_JOY4_AXIS_1 = "Joy4 Axis 1";
	private static string TEXT_JOY1_AXIS_2 = "Joy1 Axis 2";
	private static string TEXT_JOY2_AXIS_2 = "Joy2 Axis 2";
	private static string TEXT_JOY3_AXIS_2 = "Joy3 Axis 2";
	private static string TEXT_JOY4_AXIS_2 = "Joy4 Axis 2";
	private static string TEXT_JOY1_AXIS_3 = "Joy1 Axis 3";
	private static string TEXT_JOY2_AXIS_3 = "Joy2 Axis 3";
	private static string TEXT_JOY3_AXIS_3 = "Joy3 Axis 3";
	private static string TEXT_JOY4_AXIS_3 = "Joy4 Axis 3";
	private static string TEXT_JOY1_AXIS_4 = "Joy1 Axis 4";
	private static string TEXT_JOY2_AXIS_4 = "Joy2 Axis 4";
	private static string TEXT_JOY3_AXIS_4 = "Joy3 Axis 4";
	private static string TEXT_JOY4_AXIS_4 = "Joy4 Axis 4";
	private static string TEXT_JOY1_AXIS_5 = "Joy1 Axis 5";
	private static string TEXT_JOY2_AXIS_5 = "Joy2 Axis 5";
	private static string TEXT_JOY3_AXIS_5 = "Joy3 Axis 5";
	private static string TEXT_JOY4_AXIS_5 = "Joy4 Axis 5";
	private static string TEXT_JOY1_AXIS_6 = "Joy1 Axis 6";
	private static string TEXT_JOY2_AXIS_6 = "Joy2 Axis 6";
	private static string TEXT_JOY3_AXIS_6 = "Joy3 Axis 6";
	private static string TEXT_JOY4_AXIS_6 = "Joy4 Axis 6";
	private static string TEXT_JOY1_AXIS_7 = "Joy1 Axis 7";
	private static string TEXT_JOY2_AXIS_7 = "Joy2 Axis 7";
	private static string TEXT_JOY3_AXIS_7 = "Joy3 Axis 7";
	private static string TEXT_JOY4_AXIS_7 = "Joy4 Axis 7";
	private static string TEXT_JOY1_AXIS_8 = "Joy1 Axis 8";
	private static string TEXT_JOY2_AXIS_8 = "Joy2 Axis 8";
	private static string TEXT_JOY3_AXIS_8 = "Joy3 Axis 8";
	private static string TEXT_JOY4_AXIS_8 = "Joy4 Axis 8";
	private static string TEXT_JOY1_AXIS_9 = "Joy1 Axis 9";
	private static string TEXT_JOY2_AXIS_9 = "Joy2 Axis 9";
	private static string TEXT_JOY3_AXIS_9 = "Joy3 Axis 9";
	private static string TEXT_JOY4_AXIS_9 = "Joy4 Axis 9";
	private static string TEXT_JOY1_AXIS_10 = "Joy1 Axis 10";
	private static string TEXT_JOY2_AXIS_10 = "Joy2 Axis 10";
	private static string TEXT_JOY3_AXIS_10 = "Joy3 Axis 10";
	private static string TEXT_JOY4_AXIS_10 = "Joy4 Axis 10";
	/// <summary>
	/// Matches Input.GetKey, GetKeyDown and GetKeyUp, so one button mapping can answer held,
	/// pressed and released queries.
	/// </summary>
	private delegate bool GetButtonDelegate(KeyCode code);
	
	public static bool IsOuya() {
		return false;
	}
	
	/// <summary>
	/// Resets the loaded pad only when it is the active type. Input.ResetInputAxes then returns all
	/// axes and buttons to 0 for one frame.
	/// </summary>
	public static void OnStart() {
		if (mCachedType == CONTROLLER_OPEN_JOYSTICK) {
			manyPad.Reset();
		}
		Input.ResetInputAxes();
	}
	
	/// <summary>
	/// Refreshes the loaded pad before advancing detection, and only when the loaded pad is the
	/// cached type.
	/// </summary>
	public static void OnUpdate(float dt) {
		if (mCachedType == CONTROLLER_OPEN_JOYSTICK) {
			manyPad.Update();
		}
		UpdateGamePadState(dt);
	}
	
	/// <summary>
	/// Runs at most one state step per call. The loop exists so the connected state can switch to
	/// scanning and fall straight into a scan in the same frame through continue.
	/// </summary>
	private static void UpdateGamePadState(float dt) {
		for (;;) {
			if (mState == STATE_IDLE) {
				break;
			}
			if (mState == STATE_CONNECTED_JOYSTICK) {
				// The name is rechecked at most every five seconds. With the timer at 10 and
				// Time.time at 12, the timer moves to 17 and the name at mJoystickKeyIndex is
				// compared with the stored one.
				if (mJoystickTimer < Time.time) {
					mJoystickTimer = Time.time + 5f;
					// A different or missing name at that slot restarts scanning at once.
					if (mJoystickKey != GetJoystickKey(mJoystickKeyIndex)) {
						mState = STATE_SCANNING_JOYSTICK;
						continue;
					}
				}
			} else if (mState == STATE_SCANNING_JOYSTICK) {
				// Detection needs a joystick button to be held; until then the state stays
				// scanning, and keyboard or web-pad input keeps working.
				if (DetectJoystick(mCachedPlayer)) {
					mState = STATE_CONNECTED_JOYSTICK;
					mJoystickIndex = mCachedJoystickIndex;
					mJoystickKeyIndex = mCachedJoystickKeyIndex;
					mJoystickKey = mCachedJoystickKey;
					mJoystickTimer = Time.time + 5f;
					Debug.Log("gamepad:detected joystick: " + mJoystickKey + " " + mJoystickIndex);
				}
			} else if (mState == STATE_DEFAULT) {
				// Same step as scanning. This state is entered from CacheDefaultJoystick, so a
				// keyboard default keeps watching for a joystick press.
				if (DetectJoystick(mCachedPlayer)) {
					mState = STATE_CONNECTED_JOYSTICK;
					mJoystickIndex = mCachedJoystickIndex;
					mJoystickKeyIndex = mCachedJoystickKeyIndex;
					mJoystickKey = mCachedJoystickKey;
					mJoystickTimer = Time.time + 5f;
					Debug.Log("gamepad:detected joystick: " + mJoystickKey + " " + mJoystickIndex);
				}
			} else {
				// Any unknown state value falls back to idle, which stops polling.
				mState = STATE_IDLE;
			}
			break;
		}
	}
	
	/// <summary>
	/// Builds a Unity KeyCode for raw buttons 0 to 19 on joysticks 1 to 4. A code of 20 or more is
	/// cast directly to KeyCode with no joystick attached, which is the path the 0xFF from
	/// GetJoystickButtonCode takes. An index other than 2, 3 or 4, including 0, reads joystick 1.
	/// </summary>
	public static KeyCode GetJoystickKeyCode(byte joystickButtonCode, int joystickIndex) {
		if (joystickButtonCode >= 20)
		{
			return (KeyCode)joystickButtonCode;
		}
		switch (joystickIndex) {
		case 2:
			switch (joystickButtonCode) {
			case 0:
				return KeyCode.Joystick2Button0;
			case 1:
				return KeyCode.Joystick2Button1;
			case 2:
				return KeyCode.Joystick2Button2;
			case 3:
				return KeyCode.Joystick2Button3;
			case 4:
				return KeyCode.Joystick2Button4;
			case 5:
				return KeyCode.Joystick2Button5;
			case 6:
				return KeyCode.Joystick2Button6;
			case 7:
				return KeyCode.Joystick2Button7;
			case 8:
				return KeyCode.Joystick2Button8;
			case 9:
				return KeyCode.Joystick2Button9;
			case 10:
				return KeyCode.Joystick2Button10;
			case 11:
				return KeyCode.Joystick2Button11;
			case 12:
				return KeyCode.Joystick2Button12;
			case 13:
				return KeyCode.Joystick2Button13;
			case 14:
				return KeyCode.Joystick2Button14;
			case 15:
				return KeyCode.Joystick2Button15;
			case 16:
				return KeyCode.Joystick2Button16;
			case 17:
				return KeyCode.Joystick2Button17;
			case 18:
				return KeyCode.Joystick2Button18;
			case 19:
				return KeyCode.Joystick2Button19;
			default:
				return KeyCode.None;
			}
		case 3:
			switch (joystickButtonCode) {
			case 0:
				return KeyCode.Joystick3Button0;
			case 1:
				return KeyCode.Joystick3Button1;
			case 2:
				return KeyCode.Joystick3Button2;
			case 3:
				return KeyCode.Joystick3Button3;
			case 4:
				return KeyCode.Joystick3Button4;
			case 5:
				return KeyCode.Joystick3Button5;
			case 6:
				return KeyCode.Joystick3Button6;
			case 7:
				return KeyCode.Joystick3Button7;
			case 8:
				return KeyCode.Joystick3Button8;
			case 9:
				return KeyCode.Joystick3Button9;
			case 10:
				return KeyCode.Joystick3Button10;
			case 11:
				return KeyCode.Joystick3Button11;
			case 12:
				return KeyCode.Joystick3Button12;
			case 13:
				return KeyCode.Joystick3Button13;
			case 14:
				return KeyCode.Joystick3Button14;
			case 15:
				return KeyCode.Joystick3Button15;
			case 16:
				return KeyCode.Joystick3Button16;
			case 17:
				return KeyCode.Joystick3Button17;
			case 18:
				return KeyCode.Joystick3Button18;
			case 19:
				return KeyCode.Joystick3Button19;
			default:
				return KeyCode.None;
			}
		case 4:
			switch (joystickButtonCode) {
			case 0:
				return KeyCode.Joystick4Button0;
			case 1:
				return KeyCode.Joystick4Button1;
			case 2:
				return KeyCode.Joystick4Button2;
			case 3:
				return KeyCode.Joystick4Button3;
			case 4:
				return KeyCode.Joystick4Button4;
			case 5:
				return KeyCode.Joystick4Button5;
			case 6:
				return KeyCode.Joystick4Button6;
			case 7:
				return KeyCode.Joystick4Button7;
			case 8:
				return KeyCode.Joystick4Button8;
			case 9:
				return KeyCode.Joystick4Button9;
			case 10:
				return KeyCode.Joystick4Button10;
			case 11:
				return KeyCode.Joystick4Button11;
			case 12:
				return KeyCode.Joystick4Button12;
			case 13:
				return KeyCode.Joystick4Button13;
			case 14:
				return KeyCode.Joystick4Button14;
			case 15:
				return KeyCode.Joystick4Button15;
			case 16:
				return KeyCode.Joystick4Button16;
			case 17:
				return KeyCode.Joystick4Button17;
			case 18:
				return KeyCode.Joystick4Button18;
			case 19:
				return KeyCode.Joystick4Button19;
			default:
				return KeyCode.None;
			}
		case 1:
		default:
			switch (joystickButtonCode) {
			case 0:
				return KeyCode.Joystick1Button0;
			case 1:
				return KeyCode.Joystick1Button1;
			case 2:
				return KeyCode.Joystick1Button2;
			case 3:
				return KeyCode.Joystick1Button3;
			case 4:
				return KeyCode.Joystick1Button4;
			case 5:
				return KeyCode.Joystick1Button5;
			case 6:
				return KeyCode.Joystick1Button6;
			case 7:
				return KeyCode.Joystick1Button7;
			case 8:
				return KeyCode.Joystick1Button8;
			case 9:
				return KeyCode.Joystick1Button9;
			case 10:
				return KeyCode.Joystick1Button10;
			case 11:
				return KeyCode.Joystick1Button11;
			case 12:
				return KeyCode.Joystick1Button12;
			case 13:
				return KeyCode.Joystick1Button13;
			case 14:
				return KeyCode.Joystick1Button14;
			case 15:
				return KeyCode.Joystick1Button15;
			case 16:
				return KeyCode.Joystick1Button16;
			case 17:
				return KeyCode.Joystick1Button17;
			case 18:
				return KeyCode.Joystick1Button18;
			case 19:
				return KeyCode.Joystick1Button19;
			default:
				return KeyCode.None;
			}
		}
	}
	
	/// <summary>
	/// Reads raw axes 1 to 10 of joysticks 1 to 4 through the named input-setting axes. Other axis
	/// numbers give 0, and an index other than 2, 3 or 4 reads joystick 1, as in
	/// GetJoystickKeyCode.
	/// </summary>
	private static float GetJoystickAxisRaw(byte axis, int joystickIndex) {
		switch (joystickIndex) {
		case 2:
			switch (axis) {
			case 1:
				return Input.GetAxisRaw(TEXT_JOY2_AXIS_1);
			case 2:
				return Input.GetAxisRaw(TEXT_JOY2_AXIS_2);
			case 3:
				return Input.GetAxisRaw(TEXT_JOY2_AXIS_3);
			case 4:
				return Input.GetAxisRaw(TEXT_JOY2_AXIS_4);
			case 5:
				return Input.GetAxisRaw(TEXT_JOY2_AXIS_5);
			case 6:
				return Input.GetAxisRaw(TEXT_JOY2_AXIS_6);
			case 7:
				return Input.GetAxisRaw(TEXT_JOY2_AXIS_7);
			case 8:
				return Input.GetAxisRaw(TEXT_JOY2_AXIS_8);
			case 9:
				return Input.GetAxisRaw(TEXT_JOY2_AXIS_9);
			case 10:
				return Input.GetAxisRaw(TEXT_JOY2_AXIS_10);
			default:
				return 0f;
			}
		case 3:
			switch (axis) {
			case 1:
				return Input.GetAxisRaw(TEXT_JOY3_AXIS_1);
			case 2:
				return Input.GetAxisRaw(TEXT_JOY3_AXIS_2);
			case 3:
				return Input.GetAxisRaw(TEXT_JOY3_AXIS_3);
			case 4:
				return Input.GetAxisRaw(TEXT_JOY3_AXIS_4);
			case 5:
				return Input.GetAxisRaw(TEXT_JOY3_AXIS_5);
			case 6:
				return Input.GetAxisRaw(TEXT_JOY3_AXIS_6);
			case 7:
				return Input.GetAxisRaw(TEXT_JOY3_AXIS_7);
			case 8:
				return Input.GetAxisRaw(TEXT_JOY3_AXIS_8);
			case 9:
				return Input.GetAxisRaw(TEXT_JOY3_AXIS_9);
			case 10:
				return Input.GetAxisRaw(TEXT_JOY3_AXIS_10);
			default:
				return 0f;
			}
		case 4:
			switch (axis) {
			case 1:
				return Input.GetAxisRaw(TEXT_JOY4_AXIS_1);
			case 2:
				return Input.GetAxisRaw(TEXT_JOY4_AXIS_2);
			case 3:
				return Input.GetAxisRaw(TEXT_JOY4_AXIS_3);
			case 4:
				return Input.GetAxisRaw(TEXT_JOY4_AXIS_4);
			case 5:
				return Input.GetAxisRaw(TEXT_JOY4_AXIS_5);
			case 6:
				return Input.GetAxisRaw(TEXT_JOY4_AXIS_6);
			case 7:
				return Input.GetAxisRaw(TEXT_JOY4_AXIS_7);
			case 8:
				return Input.GetAxisRaw(TEXT_JOY4_AXIS_8);
			case 9:
				return Input.GetAxisRaw(TEXT_JOY4_AXIS_9);
			case 10:
				return Input.GetAxisRaw(TEXT_JOY4_AXIS_10);
			default:
				return 0f;
			}
		case 1:
		default:
			switch (axis) {
			case 1:
				return Input.GetAxisRaw(TEXT_JOY1_AXIS_1);
			case 2:
				return Input.GetAxisRaw(TEXT_JOY1_AXIS_2);
			case 3:
				return Input.GetAxisRaw(TEXT_JOY1_AXIS_3);
			case 4:
				return Input.GetAxisRaw(TEXT_JOY1_AXIS_4);
			case 5:
				return Input.GetAxisRaw(TEXT_JOY1_AXIS_5);
			case 6:
				return Input.GetAxisRaw(TEXT_JOY1_AXIS_6);
			case 7:
				return Input.GetAxisRaw(TEXT_JOY1_AXIS_7);
			case 8:
				return Input.GetAxisRaw(TEXT_JOY1_AXIS_8);
			case 9:
				return Input.GetAxisRaw(TEXT_JOY1_AXIS_9);
			case 10:
				return Input.GetAxisRaw(TEXT_JOY1_AXIS_10);
			default:
				return 0f;
			}
		}
	}
	
	/// <summary>
	/// Player 0 means the current player, resolved in the two-argument overload.
	/// </summary>
	public static float GetAxis(int button) {
		return GetAxis(button, 0);
	}
	
	/// <summary>
	/// Removes a dead zone, rescales what is left to the full range and keeps the sign. With
	/// deadZone 0.4, raw 0.7 gives InverseLerp(0.4, 1, 0.7) = 0.5, raw -0.7 gives -0.5, and
	/// anything strictly between -0.4 and 0.4 gives 0. InverseLerp clamps, so values past ±1 stay
	/// ±1.
	/// </summary>
	private static float FixAxisRaw(float rawValue, float deadZone) {
		if (rawValue <= -deadZone)
		{
			return -Mathf.InverseLerp(-deadZone, -1, rawValue);
		}
		if (deadZone <= rawValue)
		{
			return Mathf.InverseLerp(deadZone, 1, rawValue);
		}
		return 0f;
	}
	
	/// <summary>
	/// Returns the first non-zero source: the web pad, then the arrow keys or editorDirection for
	/// movement and keypad 4/6/8/2 for the camera, then the joystick branch for the cached
	/// controller type. For movement axes, each joystick branch checks a digital direction before
	/// the stick, so a held direction wins over the stick.
	/// </summary>
	public static float GetAxis(int button, int player) {
		if (webPad != null) {
			float value = webPad.GetAxis(button, player);
			// A web-pad value of exactly 0 is treated as no input, so the keyboard and joystick
			// are still consulted.
			if (value != 0)
			{
				return value;
			}
		}
		switch (button) {
		case AXIS_HORIZONTAL:
			// Right wins if both arrows are held, and up wins over down below.
			if (Input.GetKey(KeyCode.RightArrow)) {
				return 1f;
			}
			if (Input.GetKey(KeyCode.LeftArrow)) {
				return -1f;
			}
			if (editorDirection.x != 0f) {
				return editorDirection.x;
			}
			break;
		case AXIS_VERTICAL:
			if (Input.GetKey(KeyCode.UpArrow)) {
				return 1f;
			}
			if (Input.GetKey(KeyCode.DownArrow)) {
				return -1f;
			}
			if (editorDirection.y != 0f) {
				return editorDirection.y;
			}
			break;
		case AXIS_CAMERA_X:
			if (Input.GetKey(KeyCode.Keypad4)) {
				return -1f;
			}
			if (Input.GetKey(KeyCode.Keypad6)) {
				return 1f;
			}
			break;
		case AXIS_CAMERA_Y:
			if (Input.GetKey(KeyCode.Keypad8)) {
				return 1f;
			}
			if (Input.GetKey(KeyCode.Keypad2)) {
				return -1f;
			}
			break;
		}
		// Player 0 or less means the current player, and if that is also unset, player 1.
		if (player <= 0) {
			player = mPlayer;
		}
		if (player <= 0) {
			player = 1;
		}
		// Asking for a player other than the cached one resets the cache to the keyboard default.
		// The index is read after that call, from the cache, not per player.
		byte joystickType = GetJoystickType(player);
		int joystickIndex = mCachedJoystickIndex;
		// The keyboard type, like any unlisted type, takes the default Xbox branch, so joystick
		// axes are still read at the cached index.
		switch (joystickType) {
		case CONTROLLER_OUYA:
		case CONTROLLER_OUYA_CONSOLE:
			switch (button) {
			case AXIS_HORIZONTAL:
				// Here the values of BUTTON_ACTION and BUTTON_JUMP are used as raw joystick
				// buttons 11 and 10, not as logical actions.
				if (Input.GetKey(GetJoystickKeyCode(BUTTON_ACTION, joystickIndex))) {
					return 1f;
				}
				if (Input.GetKey(GetJoystickKeyCode(BUTTON_JUMP, joystickIndex))) {
					return -1f;
				}
				return FixAxisRaw(GetJoystickAxisRaw(AXIS_VERTICAL, joystickIndex), 0.4f);
			case AXIS_VERTICAL:
				if (Input.GetKey(GetJoystickKeyCode(8, joystickIndex))) {
					return 1f;
				}
				if (Input.GetKey(GetJoystickKeyCode(9, joystickIndex))) {
					return -1f;
				}
				return FixAxisRaw(-GetJoystickAxisRaw(AXIS_HORIZONTAL, joystickIndex), 0.4f);
			case AXIS_CAMERA_X:
				return FixAxisRaw(GetJoystickAxisRaw(AXIS_TRIGGER, joystickIndex), 0.4f);
			case AXIS_CAMERA_Y:
				return FixAxisRaw(-GetJoystickAxisRaw(AXIS_CAMERA_X, joystickIndex), 0.4f);
			}
			break;
		case CONTROLLER_MADCATZ_MOJO:
			switch (button) {
			case AXIS_HORIZONTAL:
				// Raw axis 5 acts as the digital horizontal direction. Beyond ±0.3 it snaps to ±1;
				// otherwise the stick on raw axis 1 is used.
				float axisValue2_1 = GetJoystickAxisRaw(AXIS_CAMERA_Y, joystickIndex);
				if (axisValue2_1 < -0.3f) {
					return -1f;
				}
				if (axisValue2_1 > 0.3f) {
					return 1f;
				}
				return FixAxisRaw(GetJoystickAxisRaw(AXIS_VERTICAL, joystickIndex), 0.4f);
			case AXIS_VERTICAL:
				// Raw axis 6 is negated so that its negative side reads as up. The stick fallback
				// on raw axis 2 is not negated in this branch.
				float axisValue2_2 = -GetJoystickAxisRaw(6, joystickIndex);
				if (axisValue2_2 < -0.3f) {
					return -1f;
				}
				if (axisValue2_2 > 0.3f) {
					return 1f;
				}
				return FixAxisRaw(GetJoystickAxisRaw(AXIS_HORIZONTAL, joystickIndex), 0.4f);
			case AXIS_CAMERA_X:
				return FixAxisRaw(GetJoystickAxisRaw(3, joystickIndex), 0.4f);
			case AXIS_CAMERA_Y:
				return FixAxisRaw(GetJoystickAxisRaw(4, joystickIndex), 0.4f);
			}
			break;
		case CONTROLLER_XBOX_ANDROID:
			switch (button) {
			case AXIS_HORIZONTAL:
				// Raw axes 5 and 6 carry the pad directions and raw axes 1 and 2 the stick, with
				// both vertical sources negated.
				float axisValue3_1 = GetJoystickAxisRaw(5, joystickIndex);
				if (axisValue3_1 < -0.3f) {
					return -1f;
				}
				if (axisValue3_1 > 0.3f) {
					return 1f;
				}
				return FixAxisRaw(GetJoystickAxisRaw(1, joystickIndex), 0.4f);
			case AXIS_VERTICAL:
				float axisValue3_2 = -GetJoystickAxisRaw(6, joystickIndex);
				if (axisValue3_2 < -0.3f) {
					return -1f;
				}
				if (axisValue3_2 > 0.3f) {
					return 1f;
				}
				return FixAxisRaw(-GetJoystickAxisRaw(2, joystickIndex), 0.4f);
			case AXIS_CAMERA_X:
				return FixAxisRaw(GetJoystickAxisRaw(3, joystickIndex), 0.4f);
			case AXIS_CAMERA_Y:
				return FixAxisRaw(-GetJoystickAxisRaw(4, joystickIndex), 0.4f);
			}
			break;
		case CONTROLLER_XBOX_MAC:
			switch (button) {
			// This layout reports the pad as buttons, so each direction is all or nothing before
			// the stick on raw axes 1 and 2 is consulted.
			case AXIS_HORIZONTAL:
				if (Input.GetKey(GetJoystickKeyCode(8, joystickIndex))) {
					return 1f;
				}
				if (Input.GetKey(GetJoystickKeyCode(7, joystickIndex))) {
					return -1f;
				}
				return FixAxisRaw(GetJoystickAxisRaw(AXIS_VERTICAL, joystickIndex), 0.4f);
			case AXIS_VERTICAL:
				if (Input.GetKey(GetJoystickKeyCode(5, joystickIndex))) {
					return 1f;
				}
				if (Input.GetKey(GetJoystickKeyCode(6, joystickIndex))) {
					return -1f;
				}
				return FixAxisRaw(-GetJoystickAxisRaw(AXIS_HORIZONTAL, joystickIndex), 0.4f);
			case AXIS_CAMERA_X:
				return FixAxisRaw(GetJoystickAxisRaw(3, joystickIndex), 0.4f);
			case AXIS_CAMERA_Y:
				return FixAxisRaw(-GetJoystickAxisRaw(4, joystickIndex), 0.4f);
			}
			break;
		case CONTROLLER_XBOX_LINUX:
			switch (button) {
			case AXIS_HORIZONTAL:
				// Pad directions are raw buttons 11 to 14, and the camera stick uses raw axes 4
				// and 5.
				if (Input.GetKey(GetJoystickKeyCode(12, joystickIndex))) {
					return 1f;
				}
				if (Input.GetKey(GetJoystickKeyCode(11, joystickIndex))) {
					return -1f;
				}
				return FixAxisRaw(GetJoystickAxisRaw(1, joystickIndex), 0.4f);
			case AXIS_VERTICAL:
				if (Input.GetKey(GetJoystickKeyCode(13, joystickIndex))) {
					return 1f;
				}
				if (Input.GetKey(GetJoystickKeyCode(14, joystickIndex))) {
					return -1f;
				}
				return FixAxisRaw(-GetJoystickAxisRaw(2, joystickIndex), 0.4f);
			case AXIS_CAMERA_X:
				return FixAxisRaw(GetJoystickAxisRaw(4, joystickIndex), 0.4f);
			case AXIS_CAMERA_Y:
				return FixAxisRaw(-GetJoystickAxisRaw(5, joystickIndex), 0.4f);
			}
			break;
		case CONTROLLER_OPEN_JOYSTICK:
			switch (button) {
			// Reads the loaded pad through its own named buttons and axes, so the raw numbering of
			// the other branches does not apply; the pad's Y axis is not negated here.
			case AXIS_HORIZONTAL:
				if (manyPad.GetButton(SoManyJoystick.GamePad.BUTTON_DPAD_LEFT)) {
					return -1f;
				}
				if (manyPad.GetButton(SoManyJoystick.GamePad.BUTTON_DPAD_RIGHT)) {
					return 1f;
				}
				return FixAxisRaw(manyPad.GetAxisRaw(SoManyJoystick.GamePad.AXIS_LEFT_STICK_X), 0.4f);
			case AXIS_VERTICAL:
				if (manyPad.GetButton(SoManyJoystick.GamePad.BUTTON_DPAD_UP)) {
					return 1f;
				}
				if (manyPad.GetButton(SoManyJoystick.GamePad.BUTTON_DPAD_DOWN)) {
					return -1f;
				}
				return FixAxisRaw(manyPad.GetAxisRaw(SoManyJoystick.GamePad.AXIS_LEFT_STICK_Y), 0.4f);
			case AXIS_CAMERA_X:
				return FixAxisRaw(manyPad.GetAxisRaw(SoManyJoystick.GamePad.AXIS_RIGHT_STICK_X), 0.4f);
			case AXIS_CAMERA_Y:
				return FixAxisRaw(manyPad.GetAxisRaw(SoManyJoystick.GamePad.AXIS_RIGHT_STICK_Y), 0.4f);
			}
			break;
		case CONTROLLER_XBOX_WINDOWS:
		case CONTROLLER_XBOX:
		default:
			switch (button) {
			case AXIS_HORIZONTAL:
				// Raw axes 6 and 7 carry the pad and snap to ±1 beyond ±0.3. Otherwise the stick
				// is read from raw axis 1 for horizontal and raw axis 2 negated for vertical.
				// Example: raw axis 2 at -0.7 becomes 0.7 and, after the 0.4 dead zone, returns
				// 0.5.
				float axisValue1_1 = GetJoystickAxisRaw(6, joystickIndex);
				if (axisValue1_1 < -0.3f) {
					return -1f;
				}
				if (axisValue1_1 > 0.3f) {
					return 1f;
				}
				return FixAxisRaw(GetJoystickAxisRaw(AXIS_VERTICAL, joystickIndex), 0.4f);
			case AXIS_VERTICAL:
				float axisValue1_2 = GetJoystickAxisRaw(7, joystickIndex);
				if (axisValue1_2 < -0.3f) {
					return -1f;
				}
				if (axisValue1_2 > 0.3f) {
					return 1f;
				}
				return FixAxisRaw(-GetJoystickAxisRaw(AXIS_HORIZONTAL, joystickIndex), 0.4f);
			case AXIS_CAMERA_X:
				return FixAxisRaw(GetJoystickAxisRaw(4, joystickIndex), 0.4f);
			case AXIS_CAMERA_Y:
				return FixAxisRaw(-GetJoystickAxisRaw(5, joystickIndex), 0.4f);
			}
			break;
		}
		// Reached when no branch matched, such as AXIS_TRIGGER, which no joystick branch handles,
		// or an id that is not an axis.
		return 0f;
	}
	
	/// <summary>
	/// Translates an Xbox-layout name into the raw button number for a controller type. A name the
	/// type does not list, and any type with no case here such as the keyboard or the loaded pad,
	/// returns 0xFF. HOME has no entry under any type.
	/// </summary>
	private static byte GetJoystickButtonCode(int button, byte joystickType) {
		switch (joystickType) {
		case CONTROLLER_XBOX_WINDOWS:
		case CONTROLLER_XBOX:
			switch (button) {
			case A:
				return 0;
			case B:
				return 1;
			case X:
				return 2;
			case Y:
				return 3;
			case LB:
				return 4;
			case RB:
				return 5;
			case START:
				return 7;
			case SELECT:
				return 6;
			}
			break;
		case CONTROLLER_MADCATZ_MOJO:
			switch (button) {
			case A:
				return 0;
			case B:
				return 1;
			case X:
				return 2;
			case Y:
				return 3;
			case LB:
				return 4;
			case RB:
				return 5;
			}
			break;
		case CONTROLLER_XBOX_ANDROID:
			switch (button) {
			case A:
				return 0;
			case B:
				return 1;
			case X:
				return 3;
			case Y:
				return 4;
			case LB:
				return 6;
			case RB:
				return 7;
			case START:
				return 11;
			case SELECT:
				return 27;
			}
			break;
		case CONTROLLER_XBOX_MAC:
			switch (button) {
			case A:
				return 16;
			case B:
				return 17;
			case X:
				return 18;
			case Y:
				return 19;
			case LB:
				return 13;
			case RB:
				return 14;
			case START:
				return 9;
			case SELECT:
				return 10;
			}
			break;
		case CONTROLLER_XBOX_LINUX:
			switch (button) {
			case A:
				return 0;
			case B:
				return 1;
			case X:
				return 2;
			case Y:
				return 3;
			case LB:
				return 4;
			case RB:
				return 5;
			case START:
				return 7;
			case SELECT:
				return 6;
			}
			break;
		case CONTROLLER_OUYA:
		case CONTROLLER_OUYA_CONSOLE:
			switch (button) {
			case A:
				return 0;
			case B:
				return 3;
			case X:
				return 1;
			case Y:
				return 2;
			case LB:
				return 4;
			case RB:
				return 5;
			}
			break;
		}
		return 0xFF;
	}
	
	private static bool GetOuyaButton(int joystickIndex, int button) {
		return OuyaSDK.OuyaInput.GetButton(joystickIndex, button) || OuyaSDK.OuyaInput.GetButtonUp(joystickIndex, button) || OuyaSDK.OuyaInput.GetButtonDown(joystickIndex, button);
	}
	
	/// <summary>
	/// Held-state query; sources are tried in order and the first true wins. The order is web pad,
	/// keyboard or simulated press in the down or held state, left mouse for chat, trigger axes of
	/// the detected type, then mapped joystick buttons. Only this method reads triggers, so
	/// trigger-bound actions have no pressed or released edge in GetButtonDown and GetButtonUp.
	/// </summary>
	public static bool GetButton(int button, int player) {
		if (webPad != null && webPad.GetButton(button, player)) {
			return true;
		}
		// The range KEY_DOWN..KEY_HOLD counts the first frame of a simulated press as held too.
		if (GetKeyboardButtonWithDelegate(button, Input.GetKey) || GetEditorButton(button, KEY_DOWN, KEY_HOLD)) {
			return true;
		}
		if (button == BUTTON_CHAT && Input.GetMouseButton(0)) {
			return true;
		}
		if (player <= 0) {
			player = mPlayer;
		}
		if (player <= 0) {
			player = 1;
		}
		byte joystickType = GetJoystickType(player);
		int joystickIndex = mCachedJoystickIndex;
		switch (joystickType) {
		case CONTROLLER_OUYA:
		case CONTROLLER_OUYA_CONSOLE:
			switch (button) {
			// Alternate callback accepts raw buttons 12 or 13, or raw axis 9 or 10 at 0.3 or more.
			case BUTTON_ALT_CALLBACK:
				if (Input.GetKey(GetJoystickKeyCode(BUTTON_STONE, joystickIndex))) {
					return true;
				}
				if (Input.GetKey(GetJoystickKeyCode(BUTTON_CALLBACK, joystickIndex))) {
					return true;
				}
				if (GetJoystickAxisRaw(9, joystickIndex) >= 0.3f) {
					return true;
				}
				if (GetJoystickAxisRaw(10, joystickIndex) >= 0.3f) {
					return true;
				}
				break;
			case BUTTON_MENU_LEFT:
				if (Input.GetKey(GetJoystickKeyCode(BUTTON_STONE, joystickIndex))) {
					return true;
				}
				if (GetJoystickAxisRaw(9, joystickIndex) >= 0.3f) {
					return true;
				}
				break;
			case BUTTON_MENU_RIGHT:
				if (Input.GetKey(GetJoystickKeyCode(BUTTON_CALLBACK, joystickIndex))) {
					return true;
				}
				if (GetJoystickAxisRaw(10, joystickIndex) >= 0.3f) {
					return true;
				}
				break;
			}
			break;
		case CONTROLLER_OPEN_JOYSTICK:
			switch (button) {
			case BUTTON_ALT_CALLBACK:
				// Trigger values at or above 0.3 count as pressed.
				if (manyPad.GetTriggerRaw(SoManyJoystick.GamePad.TRIGGER_LEFT) >= 0.3f) {
					return true;
				}
				if (manyPad.GetTriggerRaw(SoManyJoystick.GamePad.TRIGGER_RIGHT) >= 0.3f) {
					return true;
				}
				break;
			case BUTTON_MENU_LEFT:
				if (manyPad.GetTriggerRaw(SoManyJoystick.GamePad.TRIGGER_LEFT) >= 0.3f) {
					return true;
				}
				// Menu paging accepts either the trigger or the bumper on the same side.
				if (manyPad.GetButton(SoManyJoystick.GamePad.BUTTON_LEFT_BUMPER)) {
					return true;
				}
				break;
			case BUTTON_MENU_RIGHT:
				if (manyPad.GetTriggerRaw(SoManyJoystick.GamePad.TRIGGER_RIGHT) >= 0.3f) {
					return true;
				}
				if (manyPad.GetButton(SoManyJoystick.GamePad.BUTTON_RIGHT_BUMPER)) {
					return true;
				}
				break;
			case BUTTON_JUMP:
				if (manyPad.GetButton(SoManyJoystick.GamePad.BUTTON_A)) {
					return true;
				}
				break;
			case BUTTON_ACTION:
				if (manyPad.GetButton(SoManyJoystick.GamePad.BUTTON_B)) {
					return true;
				}
				break;
			case BUTTON_STONE:
				if (manyPad.GetButton(SoManyJoystick.GamePad.BUTTON_X)) {
					return true;
				}
				break;
			case BUTTON_CALLBACK:
				if (manyPad.GetButton(SoManyJoystick.GamePad.BUTTON_Y)) {
					return true;
				}
				break;
			case BUTTON_TARGET_LEFT:
				if (manyPad.GetButton(SoManyJoystick.GamePad.BUTTON_LEFT_BUMPER)) {
					return true;
				}
				break;
			case BUTTON_TARGET_RIGHT:
				if (manyPad.GetButton(SoManyJoystick.GamePad.BUTTON_RIGHT_BUMPER)) {
					return true;
				}
				break;
			case BUTTON_ACCEPT:
			case BUTTON_CHAT:
				if (manyPad.GetButton(SoManyJoystick.GamePad.BUTTON_A)) {
					return true;
				}
				if (manyPad.GetButton(SoManyJoystick.GamePad.BUTTON_X)) {
					return true;
				}
				break;
			case BUTTON_CANCEL:
				if (manyPad.GetButton(SoManyJoystick.GamePad.BUTTON_B)) {
					return true;
				}
				break;
			case BUTTON_SYSTEM:
				if (manyPad.GetButton(SoManyJoystick.GamePad.BUTTON_START)) {
					return true;
				}
				break;
			case BUTTON_PAUSE:
			case BUTTON_SKIP:
				if (manyPad.GetButton(SoManyJoystick.GamePad.BUTTON_BACK)) {
					return true;
				}
				break;
			}
			break;
		case CONTROLLER_MADCATZ_MOJO:
			switch (button) {
			case BUTTON_ALT_CALLBACK:
				// This layout's triggers are raw axes 13 and 12; either at 0.3 or more counts for
				// the alternate callback.
				if (GetJoystickAxisRaw(13, joystickIndex) >= 0.3f) {
					return true;
				}
				if (GetJoystickAxisRaw(12, joystickIndex) >= 0.3f) {
					return true;
				}
				break;
			case BUTTON_MENU_LEFT:
				if (GetJoystickAxisRaw(13, joystickIndex) >= 0.3f) {
					return true;
				}
				break;
			case BUTTON_MENU_RIGHT:
				if (GetJoystickAxisRaw(12, joystickIndex) >= 0.3f) {
					return true;
				}
				break;
			}
			break;
		case CONTROLLER_XBOX_MAC:
			switch (button) {
			case BUTTON_ALT_CALLBACK:
				if (GetJoystickAxisRaw(5, joystickIndex) >= 0.3f) {
					return true;
				}
				if (GetJoystickAxisRaw(6, joystickIndex) >= 0.3f) {
					return true;
				}
				break;
			case BUTTON_MENU_LEFT:
				if (GetJoystickAxisRaw(5, joystickIndex) >= 0.3f) {
					return true;
				}
				break;
			case BUTTON_MENU_RIGHT:
				if (GetJoystickAxisRaw(6, joystickIndex) >= 0.3f) {
					return true;
				}
				break;
			}
			break;
		case CONTROLLER_XBOX_ANDROID:
			switch (button) {
			case BUTTON_ALT_CALLBACK:
				if (GetJoystickAxisRaw(7, joystickIndex) >= 0.3f) {
					return true;
				}
				if (GetJoystickAxisRaw(8, joystickIndex) >= 0.3f) {
					return true;
				}
				break;
			case BUTTON_MENU_LEFT:
				if (GetJoystickAxisRaw(7, joystickIndex) >= 0.3f) {
					return true;
				}
				break;
			case BUTTON_MENU_RIGHT:
				if (GetJoystickAxisRaw(8, joystickIndex) >= 0.3f) {
					return true;
				}
				break;
			}
			break;
		case CONTROLLER_XBOX_LINUX:
			switch (button) {
			case BUTTON_ALT_CALLBACK:
				if (GetJoystickAxisRaw(3, joystickIndex) >= 0.3f) {
					return true;
				}
				if (GetJoystickAxisRaw(6, joystickIndex) >= 0.3f) {
					return true;
				}
				break;
			case BUTTON_MENU_LEFT:
				if (GetJoystickAxisRaw(3, joystickIndex) >= 0.3f) {
					return true;
				}
				break;
			case BUTTON_MENU_RIGHT:
				if (GetJoystickAxisRaw(6, joystickIndex) >= 0.3f) {
					return true;
				}
				break;
			}
			break;
		case CONTROLLER_XBOX_WINDOWS:
		case CONTROLLER_XBOX:
		default:
			switch (button) {
			// On this layout raw axis 3 carries both triggers, one side positive and the other
			// negative. Positive means MENU_LEFT, negative MENU_RIGHT, and either side past 0.3
			// means ALT_CALLBACK. Example: -0.5 reports MENU_RIGHT and ALT_CALLBACK but not
			// MENU_LEFT.
			case BUTTON_ALT_CALLBACK:
				float axisValue1_1 = GetJoystickAxisRaw(3, joystickIndex);
				if (axisValue1_1 <= -0.3f || axisValue1_1 >= 0.3f) {
					return true;
				}
				break;
			case BUTTON_MENU_LEFT:
				if (GetJoystickAxisRaw(3, joystickIndex) >= 0.3f) {
					return true;
				}
				break;
			case BUTTON_MENU_RIGHT:
				if (GetJoystickAxisRaw(3, joystickIndex) <= -0.3f) {
					return true;
				}
				break;
			}
			break;
		}
		// Runs even after a type-specific case found nothing, so for example bumpers still drive
		// MENU_LEFT and MENU_RIGHT alongside the triggers.
		if (GetJoystickButtonWithAction(button, joystickIndex, joystickType, Input.GetKey)) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Pressed-this-frame query with the same source order as GetButton. It uses GetKeyDown edges
	/// and only the KEY_DOWN simulated state, and trigger axes are not consulted.
	/// </summary>
	public static bool GetButtonDown(int button, int player) {
		if (webPad != null && webPad.GetButtonDown(button, player)) {
			return true;
		}
		if (GetKeyboardButtonWithDelegate(button, Input.GetKeyDown) || GetEditorButton(button, KEY_DOWN, KEY_DOWN)) {
			return true;
		}
		if (button == BUTTON_CHAT && Input.GetMouseButtonDown(0)) {
			return true;
		}
		if (player <= 0) {
			player = mPlayer;
		}
		if (player <= 0) {
			player = 1;
		}
		byte joystickType = GetJoystickType(player);
		int joystickIndex = mCachedJoystickIndex;
		switch (joystickType) {
		// The loaded pad answers with its own down edges; actions it does not match still reach
		// the general joystick mapping below.
		case CONTROLLER_OPEN_JOYSTICK:
			switch (button) {
			case BUTTON_JUMP:
				if (manyPad.GetButtonDown(SoManyJoystick.GamePad.BUTTON_A)) {
					return true;
				}
				break;
			case BUTTON_ACTION:
				if (manyPad.GetButtonDown(SoManyJoystick.GamePad.BUTTON_B)) {
					return true;
				}
				break;
			case BUTTON_STONE:
				if (manyPad.GetButtonDown(SoManyJoystick.GamePad.BUTTON_X)) {
					return true;
				}
				break;
			case BUTTON_CALLBACK:
				if (manyPad.GetButtonDown(SoManyJoystick.GamePad.BUTTON_Y)) {
					return true;
				}
				break;
			case BUTTON_TARGET_LEFT:
				if (manyPad.GetButtonDown(SoManyJoystick.GamePad.BUTTON_LEFT_BUMPER)) {
					return true;
				}
				break;
			case BUTTON_TARGET_RIGHT:
				if (manyPad.GetButtonDown(SoManyJoystick.GamePad.BUTTON_RIGHT_BUMPER)) {
					return true;
				}
				break;
			case BUTTON_ACCEPT:
			case BUTTON_CHAT:
				if (manyPad.GetButtonDown(SoManyJoystick.GamePad.BUTTON_A)) {
					return true;
				}
				if (manyPad.GetButtonDown(SoManyJoystick.GamePad.BUTTON_X)) {
					return true;
				}
				break;
			case BUTTON_CANCEL:
				if (manyPad.GetButtonDown(SoManyJoystick.GamePad.BUTTON_B)) {
					return true;
				}
				break;
			case BUTTON_SYSTEM:
				if (manyPad.GetButtonDown(SoManyJoystick.GamePad.BUTTON_START)) {
					return true;
				}
				break;
			case BUTTON_PAUSE:
			case BUTTON_SKIP:
				if (manyPad.GetButtonDown(SoManyJoystick.GamePad.BUTTON_BACK)) {
					return true;
				}
				break;
			}
			break;
		// On the OUYA console type these two actions skip the general mapping: skip reads raw
		// button 3 directly, and system reports false.
		case CONTROLLER_OUYA_CONSOLE:
			switch (button) {
			case BUTTON_SKIP:
				return Input.GetKeyDown(GetJoystickKeyCode(OUYA_A, joystickIndex));
			case BUTTON_SYSTEM:
				return false;
			}
			break;
		}
		if (GetJoystickButtonWithAction(button, joystickIndex, joystickType, Input.GetKeyDown)) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Released-this-frame counterpart of GetButtonDown, using GetKeyUp edges and only the KEY_UP
	/// simulated state.
	/// </summary>
	public static bool GetButtonUp(int button, int player) {
		if (webPad != null && webPad.GetButtonUp(button, player)) {
			return true;
		}
		if (GetKeyboardButtonWithDelegate(button, Input.GetKeyUp) || GetEditorButton(button, KEY_UP, KEY_UP)) {
			return true;
		}
		if (button == BUTTON_CHAT && Input.GetMouseButtonUp(0)) {
			return true;
		}
		if (player <= 0) {
			player = mPlayer;
		}
		if (player <= 0) {
			player = 1;
		}
		byte joystickType = GetJoystickType(player);
		int joystickIndex = mCachedJoystickIndex;
		switch (joystickType) {
		case CONTROLLER_OPEN_JOYSTICK:
			switch (button) {
			case BUTTON_JUMP:
				if (manyPad.GetButtonUp(SoManyJoystick.GamePad.BUTTON_A)) {
					return true;
				}
				break;
			case BUTTON_ACTION:
				if (manyPad.GetButtonUp(SoManyJoystick.GamePad.BUTTON_B)) {
					return true;
				}
				break;
			case BUTTON_STONE:
				if (manyPad.GetButtonUp(SoManyJoystick.GamePad.BUTTON_X)) {
					return true;
				}
				break;
			case BUTTON_CALLBACK:
				if (manyPad.GetButtonUp(SoManyJoystick.GamePad.BUTTON_Y)) {
					return true;
				}
				break;
			case BUTTON_TARGET_LEFT:
				if (manyPad.GetButtonUp(SoManyJoystick.GamePad.BUTTON_LEFT_BUMPER)) {
					return true;
				}
				break;
			case BUTTON_TARGET_RIGHT:
				if (manyPad.GetButtonUp(SoManyJoystick.GamePad.BUTTON_RIGHT_BUMPER)) {
					return true;
				}
				break;
			case BUTTON_ACCEPT:
			case BUTTON_CHAT:
				if (manyPad.GetButtonUp(SoManyJoystick.GamePad.BUTTON_A)) {
					return true;
				}
				if (manyPad.GetButtonUp(SoManyJoystick.GamePad.BUTTON_X)) {
					return true;
				}
				break;
			case BUTTON_CANCEL:
				if (manyPad.GetButtonUp(SoManyJoystick.GamePad.BUTTON_B)) {
					return true;
				}
				break;
			case BUTTON_SYSTEM:
				if (manyPad.GetButtonUp(SoManyJoystick.GamePad.BUTTON_START)) {
					return true;
				}
				break;
			case BUTTON_PAUSE:
			case BUTTON_SKIP:
				if (manyPad.GetButtonUp(SoManyJoystick.GamePad.BUTTON_BACK)) {
					return true;
				}
				break;
			}
			break;
		case CONTROLLER_OUYA_CONSOLE:
			switch (button) {
			case BUTTON_SKIP:
				return Input.GetKeyUp(GetJoystickKeyCode(OUYA_A, joystickIndex));
			case BUTTON_SYSTEM:
				return false;
			}
			break;
		}
		if (GetJoystickButtonWithAction(button, joystickIndex, joystickType, Input.GetKeyUp)) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Shared mapping from logical actions to Xbox-layout names for the joystick branches; action
	/// decides whether held, pressed or released is tested. Each name goes through
	/// GetJoystickButtonCode and then GetJoystickKeyCode, so the raw number depends on the cached
	/// type. Actions without a case, such as BUTTON_CAMERA_PAN, report false.
	/// </summary>
	private static bool GetJoystickButtonWithAction(int button, int joystickIndex, byte joystickType, GetButtonDelegate action) {
		switch (button) {
		case BUTTON_JUMP:
			return action(GetJoystickKeyCode(GetJoystickButtonCode(A, joystickType), joystickIndex));
		case BUTTON_ACTION:
			return action(GetJoystickKeyCode(GetJoystickButtonCode(B, joystickType), joystickIndex));
		case BUTTON_STONE:
			return action(GetJoystickKeyCode(GetJoystickButtonCode(X, joystickType), joystickIndex));
		case BUTTON_CALLBACK:
			return action(GetJoystickKeyCode(GetJoystickButtonCode(Y, joystickType), joystickIndex));
		case BUTTON_TARGET_LEFT:
			return action(GetJoystickKeyCode(GetJoystickButtonCode(LB, joystickType), joystickIndex));
		case BUTTON_TARGET_RIGHT:
			return action(GetJoystickKeyCode(GetJoystickButtonCode(RB, joystickType), joystickIndex));
		case BUTTON_ACCEPT:
		case BUTTON_CHAT:
			return action(GetJoystickKeyCode(GetJoystickButtonCode(A, joystickType), joystickIndex)) || action(GetJoystickKeyCode(GetJoystickButtonCode(X, joystickType), joystickIndex));
		case BUTTON_CANCEL:
			return action(GetJoystickKeyCode(GetJoystickButtonCode(B, joystickType), joystickIndex)) || action(GetJoystickKeyCode(GetJoystickButtonCode(SELECT, joystickType), joystickIndex));
		case BUTTON_MENU_LEFT:
			return action(GetJoystickKeyCode(GetJoystickButtonCode(LB, joystickType), joystickIndex));
		case BUTTON_MENU_RIGHT:
			return action(GetJoystickKeyCode(GetJoystickButtonCode(RB, joystickType), joystickIndex));
		case BUTTON_SYSTEM:
			return action(GetJoystickKeyCode(GetJoystickButtonCode(START, joystickType), joystickIndex)) || action(GetJoystickKeyCode(GetJoystickButtonCode(HOME, joystickType), joystickIndex));
		case BUTTON_PAUSE:
		case BUTTON_SKIP:
			return action(GetJoystickKeyCode(GetJoystickButtonCode(SELECT, joystickType), joystickIndex));
		}
		return false;
	}
	
	/// <summary>
	/// Fixed keyboard bindings shared by the three button queries. Several keys serve more than one
	/// action: Space and X both jump and accept, and Tab is cancel, pause and skip at once, so one
	/// press can satisfy several actions in the same frame.
	/// </summary>
	private static bool GetKeyboardButtonWithDelegate(int button, GetButtonDelegate action) {
		switch (button) {
		case BUTTON_JUMP:
			return action(KeyCode.Space) || action(KeyCode.X) || action(KeyCode.Keypad0);
		case BUTTON_ACTION:
			return action(KeyCode.UpArrow);
		case BUTTON_STONE:
			return action(KeyCode.D) || action(KeyCode.C);
		case BUTTON_CALLBACK:
			return action(KeyCode.DownArrow);
		case BUTTON_TARGET_LEFT:
			return action(KeyCode.Q);
		case BUTTON_TARGET_RIGHT:
			return action(KeyCode.E);
		case BUTTON_ACCEPT:
		case BUTTON_CHAT:
			return action(KeyCode.Space) || action(KeyCode.X) || action(KeyCode.C) || action(KeyCode.D) || action(KeyCode.Return);
		case BUTTON_CANCEL:
			return action(KeyCode.Escape) || action(KeyCode.Tab);
		case BUTTON_MENU_LEFT:
			return action(KeyCode.Q);
		case BUTTON_MENU_RIGHT:
			return action(KeyCode.E);
		case BUTTON_SYSTEM:
			return action(KeyCode.Escape);
		case BUTTON_PAUSE:
			return action(KeyCode.Tab);
		case BUTTON_SKIP:
			return action(KeyCode.Tab);
		case BUTTON_CAMERA_PAN:
			return action(KeyCode.LeftShift) || action(KeyCode.RightShift);
		}
		return false;
	}
	
	/// <summary>
	/// The Test scripts' simulated presses (StepPressButton), read beside the keyboard.
	/// </summary>
	private static bool GetEditorButton(int button, int from, int to) {
		// A missing key counts as released. GetButton passes KEY_DOWN..KEY_HOLD, GetButtonDown
		// KEY_DOWN..KEY_DOWN and GetButtonUp KEY_UP..KEY_UP, and state 0 matches none of them.
		int state;
		return editorButtons != null && editorButtons.TryGetValue(button, out state) && from <= state && state <= to;
	}
	
	/// <summary>
	/// Overloads without a player pass 0, which resolves to the current player.
	/// </summary>
	public static bool GetButton(int button) {
		return GetButton(button, 0);
	}
	
	public static bool GetButtonDown(int button) {
		return GetButtonDown(button, 0);
	}
	
	public static bool GetButtonUp(int button) {
		return GetButtonUp(button, 0);
	}
	
	/// <summary>
	/// Sets only the cut-scene bit, so other level flags such as pause are kept.
	/// </summary>
	public static void StartCutScene() {
		level |= LEVEL_CUT_SCENE;
	}
	
	public static void EndCutScene() {
		level &= ~LEVEL_CUT_SCENE;
	}
	
	/// <summary>
	/// Queries for the current player.
	/// </summary>
	public static byte GetControllerType() {
		return GetControllerType(0);
	}
	
	public static byte GetControllerFamily() {
		return GetControllerFamily(0);
	}
	
	/// <summary>
	/// Precedence is forced type, then web pad, then the detected joystick type, which stays the
	/// keyboard id until a joystick is found.
	/// </summary>
	private static byte GetControllerType(int player) {
		if (forcedControllerType > 0) {
			return forcedControllerType;
		}
		// Any assigned web pad reports CONTROLLER_WEBPAD.
		if (webPad != null) {
			return CONTROLLER_WEBPAD;
		}
		return GetJoystickType(player);
	}
	
	private static byte GetControllerFamily(int player) {
		if (forcedControllerType > 0) {
			return forcedControllerType;
		}
		if (webPad != null) {
			// Returns 20, the value of BUTTON_SYSTEM, which is numerically the same as
			// CONTROLLER_WEBPAD.
			return BUTTON_SYSTEM;
		}
		return GetJoystickFamily(player);
	}
	
	/// <summary>
	/// Resolves the player like the input queries. For a player other than the cached one, it
	/// resets to the keyboard default before returning the family.
	/// </summary>
	private static byte GetJoystickFamily(int player) {
		if (player <= 0) {
			player = mPlayer;
		}
		if (player <= 0) {
			player = 1;
		}
		if (mCachedPlayer != player) {
			CacheDefaultJoystick(player);
		}
		return mCachedFamily;
	}
	
	/// <summary>
	/// Switching players discards any cached joystick, because CacheDefaultJoystick also moves
	/// detection back to STATE_DEFAULT. mCachedPlayer starts at 0, so until detection or a type
	/// query sets it, any call takes that path.
	/// </summary>
	private static byte GetJoystickType(int player) {
		if (player <= 0) {
			player = mPlayer;
		}
		if (player <= 0) {
			player = 1;
		}
		if (mCachedPlayer != player) {
			CacheDefaultJoystick(player);
		}
		return mCachedType;
	}
	
	/// <summary>
	/// Marks the player as using the keyboard and sets STATE_DEFAULT, so OnUpdate keeps polling for
	/// a joystick press for that player. The cached index and key are left untouched.
	/// </summary>
	private static void CacheDefaultJoystick(int player) {
		mState = STATE_DEFAULT;
		mCachedPlayer = player;
		mCachedFamily = CONTROLLER_KEYBOARD;
		mCachedType = CONTROLLER_KEYBOARD;
		Debug.Log("gamepad:keyboard (default) " + player);
	}
	
	/// <summary>
	/// Calling it again while active keeps the existing simulated states.
	/// </summary>
	public static void BeginEditorInputs() {
		if (editorButtons != null) {
			return;
		}
		editorButtons = new Dictionary<int, int>();
		editorDirection = Vector3.zero;
	}
	
	/// <summary>
	/// Dropping the dictionary makes every simulated button read as released at once.
	/// </summary>
	public static void EndEditorInputs() {
		editorButtons = null;
		editorDirection = Vector3.zero;
	}
	
	/// <summary>
	/// Simulates one full press: KEY_DOWN for one frame, KEY_HOLD for sec seconds, KEY_UP for one
	/// frame, then 0. BeginEditorInputs must have run first, since the steps index editorButtons
	/// directly. Example: with sec 0.5, GetButtonDown is true on the first frame, GetButton for
	/// about half a second, and GetButtonUp on the frame after the wait.
	/// </summary>
	public static IEnumerator StepPressButton(int button, float sec) {
		editorButtons[button] = KEY_DOWN;
		yield return null;
		editorButtons[button] = KEY_HOLD;
		yield return new WaitForSeconds(sec);
		editorButtons[button] = KEY_UP;
		yield return null;
		editorButtons[button] = 0;
	}
	
	/// <summary>
	/// Same sequence with a fixed 0.1 second hold.
	/// </summary>
	public static IEnumerator StepPressButton(int button) {
		editorButtons[button] = KEY_DOWN;
		yield return null;
		editorButtons[button] = KEY_HOLD;
		yield return new WaitForSeconds(0.1f);
		editorButtons[button] = KEY_UP;
		yield return null;
		editorButtons[button] = 0;
	}
	
	/// <summary>
	/// Leaves the button in KEY_HOLD until StepReleaseButton runs, so GetButton stays true in
	/// between.
	/// </summary>
	public static IEnumerator StepHoldButton(int button) {
		editorButtons[button] = KEY_DOWN;
		yield return null;
		editorButtons[button] = KEY_HOLD;
	}
	
	/// <summary>
	/// Reports released for one frame, then clears the state to 0.
	/// </summary>
	public static IEnumerator StepReleaseButton(int button) {
		editorButtons[button] = KEY_UP;
		yield return null;
		editorButtons[button] = 0;
	}
	
	/// <summary>
	/// True if any of raw buttons 0 to 19 is held on this joystick. Axes are not checked, so moving
	/// a stick alone does not trigger detection.
	/// </summary>
	private static bool IsPressingJoystick(int joystickIndex) {
		for (byte button = 0; button < 20; button++) {
			if (Input.GetKey(GetJoystickKeyCode(button, joystickIndex))) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Maps a 1-based joystick index to its entry in Input.GetJoystickNames; an index below 1 or
	/// past the array gives null.
	/// </summary>
	private static string GetJoystickKey(int joystickIndex) {
		int joystickOffset = joystickIndex - 1;
		if (joystickOffset < 0) {
			return null;
		}
		string[] joysticks = Input.GetJoystickNames();
		if (joystickOffset < joysticks.Length) {
			return joysticks[joystickOffset];
		}
		return null;
	}
	
	/// <summary>
	/// Fills the mCached fields for a joystick that had a button held, and returns true on each
	/// path, so the caller stops at the first such joystick. A name with a SoManyJoystick profile
	/// selects the loaded pad; otherwise the type is chosen by platform alone.
	/// </summary>
	private static bool ReloadJoystickCache(int player, int joystickIndex) {
		int joystickKeyIndex = joystickIndex;
		string joystickKey = GetJoystickKey(joystickIndex);
		if (joystickKey == null) {
			// The name falls back to the first named slot among 1 to 3; the loop stops before 4.
			// That slot is kept as the key index used by the five-second recheck, while input
			// still reads the pressed index.
			for (int joystickTestIndex = 1; joystickTestIndex < 4; joystickTestIndex++) {
				joystickKey = GetJoystickKey(joystickTestIndex);
				if (joystickKey != null) {
					joystickKeyIndex = joystickTestIndex;
					break;
				}
			}
		}
		SoManyJoystick.GamePad SoManyPad = SoManyJoystick.GamePad.LoadGamePadIfExists(joystickKey);
		if (SoManyPad != null) {
			manyPad = SoManyPad;
			// The pad reads the pressed joystick's index, not the slot the name was found in.
			manyPad.joystickIndex = (byte)joystickIndex;
			mCachedPlayer = player;
			mCachedJoystickKeyIndex = joystickKeyIndex;
			mCachedJoystickIndex = joystickIndex;
			mCachedJoystickKey = joystickKey;
			mCachedFamily = CONTROLLER_XBOX;
			mCachedType = CONTROLLER_OPEN_JOYSTICK;
	
			Debug.Log("gamepad:joystick open joystick " + joystickIndex);
			return true;
		}
		string joyKey = joystickKey != null ? joystickKey.ToUpper() : null;
		if (joyKey != null) {
			switch (joyKey) {
			case "":
			case " ":
			case "CONTROLLER (XBOX ONE FOR WINDOWS)":
			case "CONTROLLER (AFTERGLOW GAMEPAD FOR XBOX 360)":
			case "CONTROLLER (BATARANG WIRED CONTROLLER (XBOX))":
			case "CONTROLLER (GAMEPAD FOR XBOX 360)":
			case "CONTROLLER (INFINITY CONTROLLER 360)":
			case "CONTROLLER (MAD CATZ FPS PRO GAMEPAD)":
			case "CONTROLLER (MADCATZ CALL OF DUTY GAMEPAD)":
			case "CONTROLLER (MADCATZ GAMEPAD)":
			case "CONTROLLER (MLG GAMEPAD FOR XBOX 360)":
			case "CONTROLLER (RAZER SABERTOOTH ELITE)":
			case "CONTROLLER (ROCK CANDY GAMEPAD FOR XBOX 360)":
			case "CONTROLLER (XBOX 360 FOR WINDOWS)":
			case "CONTROLLER (XBOX 360 WIRELESS RECEIVER FOR WINDOWS)":
			case "CONTROLLER (XBOX360 GAMEPAD)":
			case "GENERIC X-BOX PAD":
			case "MICROSOFT WIRELESS 360 CONTROLLER":
			case "MICROSOFT X-BOX 360 PAD":
			case "XBOX 360 WIRELESS RECEIVER":
			case "XBOX 360 WIRELESS RECEIVER FOR WINDOWS":
			case "XBOX 360 FOR WINDOWS (CONTROLLER)":
				break;
			}
		}
		// The macOS editor, player and web player use the Mac layout; every platform not listed,
		// Windows included, uses the Windows layout.
		switch (Application.platform) {
		case RuntimePlatform.LinuxPlayer:
			mCachedPlayer = player;
			mCachedJoystickKeyIndex = joystickKeyIndex;
			mCachedJoystickIndex = joystickIndex;
			mCachedJoystickKey = joystickKey;
			mCachedFamily = CONTROLLER_XBOX;
			mCachedType = CONTROLLER_XBOX_LINUX;
			Debug.Log("gamepad:joystick xbox (linux) " + joystickIndex);
			return true;
		case RuntimePlatform.OSXEditor:
		case RuntimePlatform.OSXPlayer:
		case RuntimePlatform.OSXWebPlayer:
			mCachedPlayer = player;
			mCachedJoystickKeyIndex = joystickKeyIndex;
			mCachedJoystickIndex = joystickIndex;
			mCachedJoystickKey = joystickKey;
			mCachedFamily = CONTROLLER_XBOX;
			mCachedType = CONTROLLER_XBOX_MAC;
			Debug.Log("gamepad:joystick xbox (mac) " + joystickIndex);
			return true;
		default:
			mCachedPlayer = player;
			mCachedJoystickKeyIndex = joystickKeyIndex;
			mCachedJoystickIndex = joystickIndex;
			mCachedJoystickKey = joystickKey;
			mCachedFamily = CONTROLLER_XBOX;
			mCachedType = CONTROLLER_XBOX_WINDOWS;
			Debug.Log("gamepad:joystick xbox (win) " + joystickIndex);
			return true;
		}
	}
	
	/// <summary>
	/// Scans joysticks 1 to 4 in order, so when several have buttons held, the lowest index wins.
	/// </summary>
	private static bool DetectJoystick(int player) {
		for (int joystickIndex = 1; joystickIndex <= 4; joystickIndex++) {
			if (IsPressingJoystick(joystickIndex) && ReloadJoystickCache(player, joystickIndex)) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Coroutine that waits, one frame per pass, for the first input from any source and then ends.
	/// A held joystick button wins and connects that joystick. Otherwise a web-pad press of accept,
	/// action, jump, system or stone, or any key, selects the keyboard type and idles detection.
	/// </summary>
	public static IEnumerator StepDetectAnyInput(int player) {
		if (player <= 0) {
			player = mPlayer;
		}
		if (player <= 0) {
			player = 1;
		}
		while (true) {
			if (DetectJoystick(player)) {
				mState = STATE_CONNECTED_JOYSTICK;
				// mPlayer is taken from the cache, which ReloadJoystickCache has just set to
				// player.
				mPlayer = mCachedPlayer;
				mJoystickIndex = mCachedJoystickIndex;
				mJoystickKey = mCachedJoystickKey;
				mJoystickKeyIndex = mCachedJoystickKeyIndex;
				mJoystickTimer = Time.time + 5f;
				Debug.Log("gamepad:detected joystick: " + mJoystickKey + " " + mJoystickIndex);
				break;
			}
			if (webPad != null) {
				if (webPad.GetButton(BUTTON_ACCEPT, 0) || webPad.GetButton(BUTTON_ACTION, 0) || webPad.GetButton(BUTTON_JUMP, 0) || webPad.GetButton(BUTTON_SYSTEM, 0) || webPad.GetButton(BUTTON_STONE, 0)) {
					// mCachedPlayer is left as it was here and in the keyboard case below. If it
					// differs from player, the next type query calls CacheDefaultJoystick and
					// detection resumes in STATE_DEFAULT.
					mPlayer = player;
					mCachedFamily = CONTROLLER_KEYBOARD;
					mCachedType = CONTROLLER_KEYBOARD;
					mState = STATE_IDLE;
					Debug.Log("gamepad:detected webpad");
					break;
				}
			}
			if (Input.anyKey) {
				mState = STATE_IDLE;
				mPlayer = player;
				mCachedFamily = CONTROLLER_KEYBOARD;
				mCachedType = CONTROLLER_KEYBOARD;
				Debug.Log("gamepad:detected keyboard");
				break;
			}
			yield return null;
		}
	}
}
