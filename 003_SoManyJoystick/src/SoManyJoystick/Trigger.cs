/*
 * Turns a logical trigger into a non-negative pull amount, read from a joystick button or from one
 * half of an axis. GamePad picks the subclass from the file's type byte and then calls
 * RestoreData, so each WriteData must write its fields in the order RestoreData reads them.
 */
using UnityEngine;

namespace SoManyJoystick {
public class Trigger {
  public Trigger() {}

  /// <summary>
  /// The base trigger is unmapped: it reports 0 and saves no data.
  /// </summary>
  public virtual float GetTriggerRaw(byte joystickIndex) {
    return 0;
  }

  public virtual void RestoreData(System.IO.BinaryReader reader, uint version) {}
  public virtual void WriteData(System.IO.BinaryWriter writer) {}
}

public class ButtonTrigger : Trigger {
  public byte button;
  
  public ButtonTrigger() : base() {}

  public override float GetTriggerRaw(byte joystickIndex) {
    // 1 while the mapped button is held, otherwise 0.
    return (UnityInput.GetButton(joystickIndex, button)) ? 1 : 0;
  }

  public override void RestoreData(System.IO.BinaryReader reader, uint version) {
    button = reader.ReadByte();
  }

  public override void WriteData(System.IO.BinaryWriter writer) {
    writer.Write(button);
  }
}

public class AnalogTrigger : Trigger {
  public byte axisIndex;
  public bool axisNegative;

  public AnalogTrigger() : base() {}

  /// <summary>
  /// Keeps only the chosen half of the axis, as a positive value; e.g. with axisNegative set, -0.7
  /// gives 0.7 and 0.3 gives 0.
  /// </summary>
  public override float GetTriggerRaw(byte joystickIndex) {
    float value = UnityInput.GetAxisRaw(joystickIndex, axisIndex);
    if(axisNegative) {
      return (value < 0) ? -1 * value : 0;
    } else {
      return (value > 0) ? value : 0;
    }
  }

  public override void RestoreData(System.IO.BinaryReader reader, uint version) {
    axisIndex = reader.ReadByte();
    axisNegative = reader.ReadBoolean();
  }

  public override void WriteData(System.IO.BinaryWriter writer) {
    writer.Write(axisIndex);
    writer.Write(axisNegative);
  }
}

}
