/*
 * Maps a physical joystick's numbered buttons and axes onto a fixed gamepad layout of 15 buttons,
 * 4 stick axes and 2 triggers, and saves or loads that mapping as a per-platform binary file. Each
 * logical control holds a Button, Axis or Trigger blueprint object, which answers raw queries for
 * the joystick at joystickIndex. LoadGamePadIfExists builds a GamePad from a file through
 * RestoreData, and WriteData stores it back in the same layout. At run time Update must be called
 * once per frame so that GetButton, GetButtonDown and GetButtonUp can compare the current button
 * bits with the previous frame's.
 */
using UnityEngine;
using System.IO;

namespace SoManyJoystick {
public class GamePad {

  /// <summary>
  /// Written as the first uint32 of every saved file and passed on to each blueprint's RestoreData,
  /// so readers can branch on the format.
  /// </summary>
  public const uint FILE_VERSION = 1;

/***********************

            BUTTONS

 ***********************/

  public const int BUTTON_A              = 1 <<  0; //0b0000000000000001;
  public const int BUTTON_B              = 1 <<  1; //0b0000000000000010;
  public const int BUTTON_X              = 1 <<  2; //0b0000000000000100;
  public const int BUTTON_Y              = 1 <<  3; //0b0000000000001000;
  public const int BUTTON_LEFT_BUMPER    = 1 <<  4; //0b0000000000010000;
  public const int BUTTON_RIGHT_BUMPER   = 1 <<  5; //0b0000000000100000;
  public const int BUTTON_DPAD_UP        = 1 <<  6; //0b0000000001000000;
  public const int BUTTON_DPAD_DOWN      = 1 <<  7; //0b0000000010000000;
  public const int BUTTON_DPAD_LEFT      = 1 <<  8; //0b0000000100000000;
  public const int BUTTON_DPAD_RIGHT     = 1 <<  9; //0b0000001000000000;
  public const int BUTTON_HOME           = 1 << 10; //0b0000010000000000;
  public const int BUTTON_START          = 1 << 11; //0b0000100000000000;
  public const int BUTTON_BACK           = 1 << 12; //0b0001000000000000;
  public const int BUTTON_LEFT_STICK     = 1 << 13; //0b0010000000000000;
  public const int BUTTON_RIGHT_STICK    = 1 << 14; //0b0100000000000000;

  /// <summary>
  /// Number of button slots written to the file; it must equal the highest shift above plus one, or
  /// slots are lost or misplaced on reload.
  /// </summary>
  const int TOTAL_BUTTONS = 15; // can be calculated by highest bit filled + 1

/***********************

            AXIS

 ***********************/

  public const byte AXIS_LEFT_STICK_X  = 0;
  public const byte AXIS_LEFT_STICK_Y  = 1;
  public const byte AXIS_RIGHT_STICK_X = 2;
  public const byte AXIS_RIGHT_STICK_Y = 3;

  const int TOTAL_AXISES = 4;

/***********************

          TRIGGERS

 ***********************/

  public const byte TRIGGER_LEFT  = 0;
  public const byte TRIGGER_RIGHT = 1;

  const int TOTAL_TRIGGERS = 2;

/***********************

        VARIABLES

 ***********************/

  public byte joystickIndex = 0;

  /// <summary>
  /// Bit set from the latest Update; lastButtonState keeps the set from the call before, and press
  /// and release edges come from comparing the two.
  /// </summary>
  uint buttonState    = 0;        // bits field of state of all 15 buttons
  uint lastButtonState = 0;

  /// <summary>
  /// Null until RestoreData or SetButtonBlueprint fills them; Update and the raw getters call these
  /// without null checks, so every blueprint needs to be set before use.
  /// </summary>
  Button buttonA           = null;
  Button buttonB           = null;
  Button buttonX           = null;
  Button buttonY           = null;
  Button buttonLeftBumper  = null;
  Button buttonRightBumper = null;
  Button buttonDpadUp      = null;
  Button buttonDpadDown    = null;
  Button buttonDpadLeft    = null;
  Button buttonDpadRight   = null;
  Button buttonHome        = null;
  Button buttonStart       = null;
  Button buttonSelect      = null;
  Button buttonLeftStick   = null;
  Button buttonRightStick  = null;

  Axis axisLeftStickX  = null;
  Axis axisLeftStickY  = null;
  Axis axisRightStickX = null;
  Axis axisRightStickY = null;

  Trigger triggerLeft  = null;
  Trigger triggerRight = null;

/***********************

          FUNCTIONS

 ***********************/

  public GamePad() { }

  /// <summary>
  /// Last segment of every joystick signature, so a file saved under a different key is not found.
  /// </summary>
  static string GetUnityKey() { return "unity42"; }

  /// <summary>
  /// Short key for the running platform, used both as the subfolder name and inside the file name;
  /// platforms not listed give "unknown".
  /// </summary>
  public static string GetPlatformKey() {
    switch(Application.platform)
    {
case RuntimePlatform.OSXDashboardPlayer:
case RuntimePlatform.OSXEditor:
case RuntimePlatform.OSXPlayer:
  return "mac";
case RuntimePlatform.WindowsEditor:
case RuntimePlatform.WindowsPlayer:
  return "win";
case RuntimePlatform.LinuxPlayer:
  return "linux";
case RuntimePlatform.Android:
  return "android";
case RuntimePlatform.BB10Player:
  return "bb10";
case RuntimePlatform.FlashPlayer:
  return "flash";
case RuntimePlatform.IPhonePlayer:
  return "iphone";
case RuntimePlatform.MetroPlayerARM:
case RuntimePlatform.MetroPlayerX64:
case RuntimePlatform.MetroPlayerX86:
  return "metro";
case RuntimePlatform.NaCl:
  return "nacl";
case RuntimePlatform.OSXWebPlayer:
case RuntimePlatform.WindowsWebPlayer:
  return "web";
case RuntimePlatform.PS3:
  return "ps3";
case RuntimePlatform.WiiPlayer:
  return "wii";
case RuntimePlatform.WP8Player:
  return "wp8";
case RuntimePlatform.XBOX360:
  return "xbox";
default:
  return "unknown";
    }
  }

  /// <summary>
  /// Builds "name-platform-key". The name is trimmed and lowered, spaces become dashes, then every
  /// character outside a-z and 0-9 is removed, dashes included. E.g. " My Pad 2" with "win" becomes
  /// "my-pad-2", then "mypad2", giving "mypad2-win-unity42".
  /// </summary>
  public static string GetJoystickSignature(string joystickName, string platformKey) {
    string unityKey = GetUnityKey();
    string name = joystickName.Trim().ToLower().Replace(" ", "-");
    name = new System.Text.RegularExpressions.Regex("[^a-z0-9]").Replace(name, string.Empty);
    return string.Format("{0}-{1}-{2}", name, platformKey, unityKey);
  }

  /// <summary>
  /// Puts the file in a folder named after the platform key, e.g. win/mypad2-win-unity42.joystick
  /// with the platform's path separator.
  /// </summary>
  public static string GetJoystickFileName(string joystickName, string platformKey) {
    return Path.Combine(platformKey, string.Format("{0}.joystick", GetJoystickSignature(joystickName, platformKey)));
  }

  /// <summary>
  /// Same as the overload above, using the current platform's key.
  /// </summary>
  public static string GetJoystickFileName(string joystickName) {
    string platformKey = GetPlatformKey();
    return Path.Combine(platformKey, string.Format("{0}.joystick", GetJoystickSignature(joystickName, platformKey)));
  }

  /// <summary>
  /// Root folder under the user's Personal folder: Mac nests it under Documents, Linux uses a
  /// hidden folder, and every other platform, Windows included, uses a plain SoManyJoystick folder.
  /// </summary>
  public static string GetUserDirectory() {
    switch(Application.platform)
    {
case RuntimePlatform.OSXEditor:
case RuntimePlatform.OSXPlayer:
  return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Documents/SoManyJoystick");
case RuntimePlatform.LinuxPlayer:
  return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), ".SoManyJoystick");
case RuntimePlatform.WindowsEditor:
case RuntimePlatform.WindowsPlayer:
default:
  return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "SoManyJoystick");
    }
  }

  /// <summary>
  /// Returns null when no file exists for this joystick name and platform; errors while reading an
  /// existing file are not caught here.
  /// </summary>
  public static GamePad LoadGamePadIfExists(string joystickName, string platformKey) {
    string fileName = GetJoystickFileName(joystickName, platformKey);
    string path = Path.Combine(GetUserDirectory(), fileName);

    if(File.Exists(path)) {
      GamePad gamepad = new GamePad();
      gamepad.RestoreData(path);
      return gamepad;
    }

    return null;
  }

  public static GamePad LoadGamePadIfExists(string joystickName) {
    string platformKey = GetPlatformKey();
    return LoadGamePadIfExists(joystickName, platformKey);
  }

  /// <summary>
  /// Clearing both sets means the next Update can report a held button as newly pressed, but never
  /// a release.
  /// </summary>
  public void Reset() {
    buttonState      = 0;
    lastButtonState = 0;
  }

  /// <summary>
  /// Copying the old state first is what lets GetButtonDown and GetButtonUp see one-frame edges; a
  /// second call in the same frame loses them. E.g. A pressed this frame: last 0, state 1, so
  /// GetButtonDown(BUTTON_A) is true; next frame both are 1, so only GetButton stays true.
  /// </summary>
  public void Update() {
    lastButtonState = buttonState;
    uint state = 0;
    if(buttonA.GetButton(joystickIndex))           { state |= BUTTON_A;              }
    if(buttonB.GetButton(joystickIndex))           { state |= BUTTON_B;              }
    if(buttonX.GetButton(joystickIndex))           { state |= BUTTON_X;              }
    if(buttonY.GetButton(joystickIndex))           { state |= BUTTON_Y;              }
    if(buttonLeftBumper.GetButton(joystickIndex))  { state |= BUTTON_LEFT_BUMPER;    }
    if(buttonRightBumper.GetButton(joystickIndex)) { state |= BUTTON_RIGHT_BUMPER;   }
    if(buttonDpadUp.GetButton(joystickIndex))      { state |= BUTTON_DPAD_UP;        }
    if(buttonDpadDown.GetButton(joystickIndex))    { state |= BUTTON_DPAD_DOWN;      }
    if(buttonDpadLeft.GetButton(joystickIndex))    { state |= BUTTON_DPAD_LEFT;      }
    if(buttonDpadRight.GetButton(joystickIndex))   { state |= BUTTON_DPAD_RIGHT;     }
    if(buttonHome.GetButton(joystickIndex))        { state |= BUTTON_HOME;           }
    if(buttonStart.GetButton(joystickIndex))       { state |= BUTTON_START;          }
    // The Back bit is read from the buttonSelect blueprint.
    if(buttonSelect.GetButton(joystickIndex))      { state |= BUTTON_BACK;           }
    if(buttonLeftStick.GetButton(joystickIndex))   { state |= BUTTON_LEFT_STICK;     }
    if(buttonRightStick.GetButton(joystickIndex))  { state |= BUTTON_RIGHT_STICK;    }
    buttonState = state;
  }

  /// <summary>
  /// Values inside ±deadZone become 0, and the rest is rescaled so the edge of the zone maps to 0
  /// and ±1 stays ±1; InverseLerp clamps, so the output stays within [-1, 1]. E.g. with deadZone
  /// 0.2, 0.6 gives 0.4/0.8 = 0.5, -0.6 gives -0.5 and 0.1 gives 0.
  /// </summary>
  public static float FixDeadZone(float rawValue, float deadZone) {
    if(rawValue <= -1 * deadZone) {
      return -1 * Mathf.InverseLerp(-1 * deadZone, -1.0f, rawValue);
    } else if(rawValue >= deadZone) {
      return Mathf.InverseLerp(deadZone, 1.0f, rawValue);
    } else {
      return 0;
    }
  }

  /// <summary>
  /// Reads the version that WriteData(string) puts first and hands the rest of the stream to the
  /// format reader; the file is closed when reading ends or throws.
  /// </summary>
  public void RestoreData(string fileName) {
    using (BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open)))
    {
      uint version = reader.ReadUInt32();
      RestoreData(reader, version);
    }
  }

  /// <summary>
  /// Creates the folder first, since paths from GetJoystickFileName include a platform subfolder;
  /// FileMode.Create replaces any older file.
  /// </summary>
  public void WriteData(string fileName) {
    string directory = System.IO.Path.GetDirectoryName(fileName);

    if(!Directory.Exists(directory)) {
      Directory.CreateDirectory(directory);
    }

    using (BinaryWriter writer = new BinaryWriter(File.Open(fileName, FileMode.Create)))
    {
      writer.Write(FILE_VERSION);
      WriteData(writer);
    }
  }

  /// <summary>
  /// Each section is a count byte, then for each slot a type byte and that blueprint's own data.
  /// Button slot x goes to mask 1 &lt;&lt; x, and axis and trigger slot x to index x; slots beyond
  /// the known controls are still read but dropped by the setters. Type 0 and unknown type bytes
  /// give the base class. A version of 0 reads nothing and leaves every blueprint null.
  /// </summary>
  public void RestoreData(BinaryReader reader, uint version) {
    if (version >= 1) {
      int totalButtons = reader.ReadByte();
      for (int x = 0; x < totalButtons; ++x) {
        byte type = reader.ReadByte();
        Button button;
        switch (type) {
        case 1:
          button = new AnalogButton();
          break;
        case 2:
          button = new TapButton();
          break;
        case 0:
        default:
          button = new Button();
          break;
        }
        button.RestoreData(reader, version);
        SetButtonBlueprint(1 << x, button);
      }
      int totalAxises = reader.ReadByte();
      for (int x = 0; x < totalAxises; ++x) {
        byte type = reader.ReadByte();
        Axis axis;
        switch (type) {
        case 1:
          axis = new AnalogAxis();
          break;
        case 2:
          axis = new ButtonAxis();
          break;
        case 3:
          axis = new TriggerAxis();
          break;
        case 0:
        default:
          axis = new Axis();
          break;
        }
        axis.RestoreData(reader, version);
        SetAxisBlueprint(x, axis);
      }
      int totalTriggers = reader.ReadByte();
      for (int x = 0; x < totalTriggers; ++x) {
        byte type = reader.ReadByte();
        Trigger trigger;
        switch (type) {
        case 1:
          trigger = new AnalogTrigger();
          break;
        case 2:
          trigger = new ButtonTrigger();
          break;
        case 0:
        default:
          trigger = new Trigger();
          break;
        }
        trigger.RestoreData(reader, version);
        SetTriggerBlueprint(x, trigger);
      }
    }
  }

  /// <summary>
  /// Writes the layout RestoreData expects, with the fixed counts. A null slot and a base-class
  /// object both write only type byte 0 with no data, so both reload as a new base object; the
  /// subclass tests must stay ahead of that fallback.
  /// </summary>
  public void WriteData(BinaryWriter writer) {
    int totalButtons = TOTAL_BUTTONS;
    writer.Write((byte) totalButtons);
    for (int x = 0; x < totalButtons; ++x) {
      Button button = GetButtonBlueprint(1 << x);
      if (button == null) {
        writer.Write((byte) 0);
      } else if (button is AnalogButton) {
        writer.Write((byte) 1);
        button.WriteData(writer);
      } else if (button is TapButton) {
        writer.Write((byte) 2);
        button.WriteData(writer);
      } else {
        writer.Write((byte) 0);
      }
    }
    int totalAxises = TOTAL_AXISES;
    writer.Write((byte) totalAxises);
    for (int x = 0; x < totalAxises; ++x) {
      Axis axis = GetAxisBlueprint(x);
      if (axis == null) {
        writer.Write((byte) 0);
      } else if (axis is AnalogAxis) {
        writer.Write((byte) 1);
        axis.WriteData(writer);
      } else if (axis is ButtonAxis) {
        writer.Write((byte) 2);
        axis.WriteData(writer);
      } else if (axis is TriggerAxis) {
        writer.Write((byte) 3);
        axis.WriteData(writer);
      } else {
        writer.Write((byte) 0);
      }
    }
    int totalTriggers = TOTAL_TRIGGERS;
    writer.Write((byte) totalTriggers);
    for (int x = 0; x < totalTriggers; ++x) {
      Trigger trigger = GetTriggerBlueprint(x);
      if (trigger == null) {
        writer.Write((byte) 0);
      } else if (trigger is AnalogTrigger) {
        writer.Write((byte) 1);
        trigger.WriteData(writer);
      } else if (trigger is ButtonTrigger) {
        writer.Write((byte) 2);
        trigger.WriteData(writer);
      } else {
        writer.Write((byte) 0);
      }
    }
  }

  /// <summary>
  /// Keyed by bit mask, not bit number: 0, combined masks or any other value return null.
  /// </summary>
  public Button GetButtonBlueprint(int index) {
    switch(index) {
case BUTTON_A:              return buttonA;
case BUTTON_B:              return buttonB;
case BUTTON_X:              return buttonX;
case BUTTON_Y:              return buttonY;
case BUTTON_LEFT_BUMPER:    return buttonLeftBumper;
case BUTTON_RIGHT_BUMPER:   return buttonRightBumper;
case BUTTON_DPAD_UP:        return buttonDpadUp;
case BUTTON_DPAD_DOWN:      return buttonDpadDown;
case BUTTON_DPAD_LEFT:      return buttonDpadLeft;
case BUTTON_DPAD_RIGHT:     return buttonDpadRight;
case BUTTON_HOME:           return buttonHome;
case BUTTON_START:          return buttonStart;
case BUTTON_BACK:           return buttonSelect;
case BUTTON_LEFT_STICK:     return buttonLeftStick;
case BUTTON_RIGHT_STICK:    return buttonRightStick;
default:                    return null;
    }
  }

  public void SetButtonBlueprint(int index, Button button) {
    switch(index) {
case BUTTON_A:              buttonA = button;           break;
case BUTTON_B:              buttonB = button;           break;
case BUTTON_X:              buttonX = button;           break;
case BUTTON_Y:              buttonY = button;           break;
case BUTTON_LEFT_BUMPER:    buttonLeftBumper = button;  break;
case BUTTON_RIGHT_BUMPER:   buttonRightBumper = button; break;
case BUTTON_DPAD_UP:        buttonDpadUp = button;      break;
case BUTTON_DPAD_DOWN:      buttonDpadDown = button;    break;
case BUTTON_DPAD_LEFT:      buttonDpadLeft = button;    break;
case BUTTON_DPAD_RIGHT:     buttonDpadRight = button;   break;
case BUTTON_HOME:           buttonHome = button;        break;
case BUTTON_START:          buttonStart = button;       break;
case BUTTON_BACK:           buttonSelect = button;      break;
case BUTTON_LEFT_STICK:     buttonLeftStick = button;   break;
case BUTTON_RIGHT_STICK:    buttonRightStick = button;  break;
    }
  }

  /// <summary>
  /// Takes a mask; with several bits ORed together it is true if any of them is held.
  /// </summary>
  public bool GetButton(int button) {
    return (buttonState & button) > 0;
  }

  /// <summary>
  /// True only on the first Update after release: held in the previous state, not held now.
  /// </summary>
  public bool GetButtonUp(int button) {
    return ((lastButtonState & button) > 0) && ((buttonState & button) == 0);
  }

  public bool GetButtonDown(int button) {
    return ((lastButtonState & button) == 0) && ((buttonState & button) > 0);
  }

  /// <summary>
  /// Only indexes 0 to 3 map to an axis; anything else returns null.
  /// </summary>
  public Axis GetAxisBlueprint(int index) {
    switch(index) {
case AXIS_LEFT_STICK_X:  return axisLeftStickX;
case AXIS_LEFT_STICK_Y:  return axisLeftStickY;
case AXIS_RIGHT_STICK_X: return axisRightStickX;
case AXIS_RIGHT_STICK_Y: return axisRightStickY;
default:                 return null;
    }
  }

  /// <summary>
  /// Out-of-range indexes are ignored, which lets RestoreData drop extra file slots.
  /// </summary>
  public void SetAxisBlueprint(int index, Axis axis) {
    switch(index) {
case AXIS_LEFT_STICK_X:  axisLeftStickX = axis;  break;
case AXIS_LEFT_STICK_Y:  axisLeftStickY = axis;  break;
case AXIS_RIGHT_STICK_X: axisRightStickX = axis; break;
case AXIS_RIGHT_STICK_Y: axisRightStickY = axis; break;
    }
  }

  /// <summary>
  /// Raw value from the axis blueprint with no dead zone applied; pass it through FixDeadZone if
  /// needed. Unknown indexes return 0.
  /// </summary>
  public float GetAxisRaw(int axis) {
    switch(axis) {
case AXIS_LEFT_STICK_X:  return axisLeftStickX.GetAxisRaw(joystickIndex);
case AXIS_LEFT_STICK_Y:  return axisLeftStickY.GetAxisRaw(joystickIndex);
case AXIS_RIGHT_STICK_X: return axisRightStickX.GetAxisRaw(joystickIndex);
case AXIS_RIGHT_STICK_Y: return axisRightStickY.GetAxisRaw(joystickIndex);
default:                 return 0.0f;
    }
  }

  public Trigger GetTriggerBlueprint(int index) {
    switch(index) {
case TRIGGER_LEFT:  return triggerLeft;
case TRIGGER_RIGHT: return triggerRight;
default:            return null;
    }
  }

  public void SetTriggerBlueprint(int index, Trigger trigger) {
    switch(index) {
case TRIGGER_LEFT:  triggerLeft = trigger;  break;
case TRIGGER_RIGHT: triggerRight = trigger; break;
    }
  }

  /// <summary>
  /// Unknown indexes return 0; the two known ones ask the trigger blueprint for joystickIndex.
  /// </summary>
  public float GetTriggerRaw(byte trigger) {
    switch(trigger) {
case TRIGGER_LEFT:  return triggerLeft.GetTriggerRaw(joystickIndex);
case TRIGGER_RIGHT: return triggerRight.GetTriggerRaw(joystickIndex);
default:            return 0;
    }
  }
}

}
