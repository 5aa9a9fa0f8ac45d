/*
 * Walks the user through pressing each gamepad control in a fixed order, turning whichever raw
 * joystick button or axis responds into a binding on a SoManyJoystick.GamePad. It then saves that
 * pad to a per-joystick file, reloads it and mirrors live input onto the sprites for testing.
 * StepRecordGamePad is a coroutine state machine driven by the state field. Each step runs a
 * StepRecord coroutine that leaves its result in _lastButton, _lastTrigger or _lastAxis for the
 * overload that stores it. Update lets Backspace move state back a step, or back to the start
 * after testing, and restarts the coroutine from there; OnGUI draws the output strings those steps
 * set.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using SoManyJoystick;

public class GamePadBooth : MonoBehaviour
{
	/// <summary>
	/// Sprites for each control: recording shows the one being asked for, and testing toggles or
	/// fades them from the live pad.
	/// </summary>
	public JoystickButton a;
	public JoystickButton b;
	public JoystickButton x;
	public JoystickButton y;
	public JoystickButton leftTrigger;
	public JoystickButton rightTrigger;
	public JoystickButton leftBumper;
	public JoystickButton rightBumper;
	public JoystickButton start;
	public JoystickButton back;
	public JoystickButton home;
	public JoystickButton leftStick;
	public JoystickButton leftStickLeft;
	public JoystickButton leftStickRight;
	public JoystickButton leftStickUp;
	public JoystickButton leftStickDown;
	public JoystickButton rightStick;
	public JoystickButton rightStickLeft;
	public JoystickButton rightStickRight;
	public JoystickButton rightStickUp;
	public JoystickButton rightStickDown;
	public JoystickButton dpadLeft;
	public JoystickButton dpadRight;
	public JoystickButton dpadUp;
	public JoystickButton dpadDown;
	/// <summary>
	/// Recording steps count up from STATE_START; STATE_END marks the testing phase, which Update
	/// handles differently.
	/// </summary>
	const int STATE_START = 0;
	const int STATE_END = 100;

	/// <summary>
	/// Current step, shared by StepRecordGamePad and Update; Update only changes it while stopping
	/// and restarting the coroutine, which reads it on each pass of its loop.
	/// </summary>
	int state;
	/// <summary>
	/// _lastButton and _lastTrigger are cleared to null at the start of each recording and read by
	/// the caller right after it yields; _lastAxis is assigned at the end of StepRecordAxis.
	/// </summary>
	Button _lastButton;
	Trigger _lastTrigger;
	Axis _lastAxis;
	/// <summary>
	/// The pad being built; replaced by a new one at state 0 and again after the file reload.
	/// </summary>
	SoManyJoystick.GamePad _lastGamePad;
	/// <summary>
	/// Text drawn by OnGUI: the prompt at the bottom, the joystick name or save path under it, and
	/// the key hints in the top-left corner.
	/// </summary>
	string outputMessage;
	string outputLeftCorner;
	string outputJoystickName;
	/// <summary>
	/// Stored on the pad itself, so it goes with _lastGamePad whenever that is replaced;
	/// _lastGamePad must be set before any read.
	/// </summary>
	byte joystickIndex {
		get {return _lastGamePad.joystickIndex;}
		set {_lastGamePad.joystickIndex = value;}
	}

	/// <summary>
	/// Returns true once an index is known. An index of 0 means none yet: joysticks 1 to 4 are
	/// scanned for any of buttons 0–19 down or axes 1–10 past ±0.5. The first hit is kept, so the
	/// pad the user touches first becomes the one being recorded.
	/// </summary>
	bool DetectJoystick ()
	{
		if (joystickIndex == 0)
		{
			for (byte i = 1; i <= 4; i++)
			{
				for (byte j = 0; j < 20; j++)
				{
					if (UnityInput.GetButton(i,j))
					{
						joystickIndex = i;
						return true;
					}
				}

				for (byte j = 1; j <= 10; j++)
				{
					var value = UnityInput.GetAxisRaw(i,j);
					if (value < -0.5f || value > 0.5f)
					{
						joystickIndex = i;
						return true;
					}
				}
			}

			return false;
		}

		return true;
	}

	/// <summary>
	/// Deactivates the sprites before the coroutine restarts; HideButton also stops any highlight
	/// pulse running on them.
	/// </summary>
	void HideAllButtons ()
	{
		a.SetVisible(false);
		b.SetVisible(false);
		x.SetVisible(false);
		y.SetVisible(false);
		rightBumper.SetVisible(false);
		rightTrigger.SetVisible(false);
		leftBumper.SetVisible(false);
		leftTrigger.SetVisible(false);
		dpadRight.SetVisible(false);
		dpadLeft.SetVisible(false);
		dpadUp.SetVisible(false);
		dpadDown.SetVisible(false);
		leftStickLeft.SetVisible(false);
		leftStickRight.SetVisible(false);
		leftStickUp.SetVisible(false);
		leftStickDown.SetVisible(false);
		rightStick.SetVisible(false);
		rightStickLeft.SetVisible(false);
		rightStickRight.SetVisible(false);
		rightStickUp.SetVisible(false);
		rightStickDown.SetVisible(false);
		start.SetVisible(false);
		back.SetVisible(false);
		home.SetVisible(false);
	}

	/// <summary>
	/// Shows the prompt sprite, waits for a joystick, then polls once per frame until some input
	/// responds.
	/// </summary>
	IEnumerator StepRecordButton (JoystickButton buttonSprite)
	{
		buttonSprite.ShowButton();
		
		while (!DetectJoystick())
		{
			yield return null;
		}
		
		_lastButton = null;
		
		while (true)
		{
			// Within a frame, the lowest pressed button index wins.
			for (byte i = 0; i < 20; i++)
			{
				if (UnityInput.GetButton(joystickIndex,i))
				{
					_lastButton = new TapButton() { button = i };
					break;
				}
			}
			
			// Axes are checked after buttons, so an axis past ±0.5 in the same frame replaces a
			// button found above; the binding stores a threshold of 0.3, while detection needed
			// 0.5.
			for (byte i = 1; i <= 10; i++)
			{
				var value = UnityInput.GetAxisRaw(joystickIndex,i);
				if (value < -0.5f)
				{
					_lastButton = new AnalogButton() { axisIndex = i, axisNegative = true, threshold = 0.3f};
					break;
				}
				else if (value > 0.5f)
				{
					_lastButton = new AnalogButton() { axisIndex = i, threshold = 0.3f};
					break;
				}			
			}

			// Space records an empty Button, which is how a step is skipped, matching the
			// "[Spacebar] Skip" hint.
			if (Input.GetKeyDown(KeyCode.Space))
			{
				_lastButton = new Button();
			}
			
			if (_lastButton != null)
			{
				break;
			}

			yield return null;
		}

		buttonSprite.HideButton();

		// Waits for the input to be released, so the next step's polling does not catch the same
		// press.
		while (_lastButton.GetButton(joystickIndex))
		{
			yield return null;
		}

		yield return null;
	}

	/// <summary>
	/// Produces a Trigger instead of a Button: a digital button becomes a ButtonTrigger, and an
	/// axis past ±0.5 becomes an AnalogTrigger on that side.
	/// </summary>
	IEnumerator StepRecordTrigger (JoystickButton buttonSprite)
	{
		buttonSprite.ShowButton();
		
		while (!DetectJoystick())
		{
			yield return null;
		}
		
		_lastTrigger = null;
		
		while (true)
		{
			for (byte i = 0; i < 20; i++)
			{
				if (UnityInput.GetButton(joystickIndex,i))
				{
					_lastTrigger = new SoManyJoystick.ButtonTrigger() { button = i };
					break;
				}
			}
			
			for (byte i = 1; i <= 10; i++)
			{
				var value = UnityInput.GetAxisRaw(joystickIndex,i);
				if (value < -0.5f)
				{
					_lastTrigger = new AnalogTrigger() { axisIndex = i, axisNegative = true };
					break;
				}
				else if (value > 0.5f)
				{
					_lastTrigger = new AnalogTrigger() { axisIndex = i };
					break;
				}			
			}
			
			if (Input.GetKeyDown(KeyCode.Space))
			{
				_lastTrigger = new Trigger();
			}

			if (_lastTrigger != null)
			{
				break;
			}

			yield return null;
		}

		// Release is judged by the raw value falling to 0.1 or below, and the sprite is hidden
		// only after that, unlike the button recorder, which hides first.
		while (_lastTrigger.GetTriggerRaw(joystickIndex) > 0.1f)
		{
			yield return null;
		}

		buttonSprite.HideButton();
		yield return null;
	}

	/// <summary>
	/// Records two directions as triggers and merges them. Example: if right gives axis 1 positive
	/// and left gives axis 1 negative, the result is an AnalogAxis on axis 1 with axisNegative
	/// false; had right read negative, axisNegative would be true. Two buttons become a ButtonAxis.
	/// Any other mix, such as two different axes or a Space skip, falls back to a TriggerAxis
	/// holding both triggers.
	/// </summary>
	IEnumerator StepRecordAxis (JoystickButton positiveSprite, JoystickButton negativeSprite, string positiveMessage, string negativeMessage)
	{
		outputMessage = positiveMessage;
		yield return StartCoroutine(StepRecordTrigger(positiveSprite));
		var positive = _lastTrigger;

		outputMessage = negativeMessage;
		yield return StartCoroutine(StepRecordTrigger(negativeSprite));
		var negative = _lastTrigger;

		var positiveAnalog = positive as AnalogTrigger;
		var negativeAnalog = negative as AnalogTrigger;
		var positiveKey = positive as SoManyJoystick.ButtonTrigger;
		var negativeKey = negative as SoManyJoystick.ButtonTrigger;

		if (positiveAnalog != null
			&& negativeAnalog != null
			&& positiveAnalog.axisIndex == negativeAnalog.axisIndex
			&& positiveAnalog.axisNegative != negativeAnalog.axisNegative)
		{
			_lastAxis = new AnalogAxis() { axisIndex = positiveAnalog.axisIndex, axisNegative = positiveAnalog.axisNegative };
		}
		else if (positiveKey != null && negativeKey != null)
		{
			_lastAxis = new ButtonAxis() { positiveButton = positiveKey.button, negativeButton = negativeKey.button };
		}
		else
		{
			_lastAxis = new TriggerAxis() { positiveTrigger = positive, negativeTrigger = negative };
		}
	}

	/// <summary>
	/// Each overload taking an index logs the step, runs the recorder, then stores its result as
	/// that control's blueprint on _lastGamePad.
	/// </summary>
	IEnumerator StepRecordButton (JoystickButton buttonSprite, int button)
	{
		Debug.Log("record button: "+button);
		yield return StartCoroutine(StepRecordButton(buttonSprite));
		_lastGamePad.SetButtonBlueprint(button,_lastButton);
	}

	IEnumerator StepRecordTrigger (JoystickButton buttonSprite, int trigger)
	{
		Debug.Log("record trigger: "+trigger);
		yield return StartCoroutine(StepRecordTrigger(buttonSprite));
		_lastGamePad.SetTriggerBlueprint(trigger,_lastTrigger);
	}

	IEnumerator StepRecordAxis (JoystickButton positiveSprite, JoystickButton negativeSprite, int axis, string positiveMessage, string negativeMessage)
	{
		Debug.Log("record axis: "+axis);
		yield return StartCoroutine(StepRecordAxis(positiveSprite,negativeSprite,positiveMessage,negativeMessage));
		_lastGamePad.SetAxisBlueprint(axis,_lastAxis);
	}

	/// <summary>
	/// joystickIndex is 1-based while the name array is 0-based. Example: index 2 with two names
	/// gives names[1]; index 2 with only one name, or index 0, falls back to names[0]; with no
	/// names the result is null.
	/// </summary>
	string GetJoystickName ()
	{
		var names = Input.GetJoystickNames();
		var length = names.Length;
		var index = joystickIndex-1;
		
		if (0 <= index && index < length)
		{
			return names[index];
		}
		else if (length > 0)
		{
			return names[0];
		}

		return null;
	}

	/// <summary>
	/// Each pass runs the step for the current state and increments state afterward, so a restart
	/// from Update resumes at whatever step state then holds.
	/// </summary>
	IEnumerator StepRecordGamePad ()
	{
		while (true)
		{
			if (state == STATE_START)
			{
				_lastGamePad = new SoManyJoystick.GamePad();
				outputMessage = "Press 'A' Button";
				outputJoystickName = "...";
				outputLeftCorner = null;

				// Highlight runs on the A sprite's own component, so it keeps pulsing until
				// HideButton in StepRecordButton stops it.
				a.Highlight();
				yield return StartCoroutine(StepRecordButton(a,SoManyJoystick.GamePad.BUTTON_A));
				// The joystick is only known once the first press is detected, so its name is
				// filled in after A.
				outputJoystickName = GetJoystickName();

				state += 1;
			}
			else if (state == 1)
			{
				outputLeftCorner = "[Backspace] Undo\n[Spacebar] Skip".ToLower();
				outputMessage = "Press 'B' Button";
				yield return StartCoroutine(StepRecordButton(b,SoManyJoystick.GamePad.BUTTON_B));
				state += 1;
			}
			else if (state == 2)
			{
				outputMessage = "Press 'X' Button";
				yield return StartCoroutine(StepRecordButton(x,SoManyJoystick.GamePad.BUTTON_X));
				state += 1;
			}
			else if (state == 3)
			{
				outputMessage = "Press 'Y' Button";
				yield return StartCoroutine(StepRecordButton(y,SoManyJoystick.GamePad.BUTTON_Y));
				state += 1;
			}
			else if (state == 4)
			{
				outputMessage = "Press 'Right Bumper' Button";
				yield return StartCoroutine(StepRecordButton(rightBumper,SoManyJoystick.GamePad.BUTTON_RIGHT_BUMPER));
				state += 1;
			}
			else if (state == 5)
			{
				outputMessage = "Press and Hold 'Right Trigger'";
				yield return StartCoroutine(StepRecordTrigger(rightTrigger,SoManyJoystick.GamePad.TRIGGER_RIGHT));
				state += 1;
			}
			else if (state == 6)
			{
				outputMessage = "Press 'Left Bumper' Button";
				yield return StartCoroutine(StepRecordButton(leftBumper,SoManyJoystick.GamePad.BUTTON_LEFT_BUMPER));
				state += 1;
			}
			else if (state == 7)
			{
				outputMessage = "Press and Hold 'Left Trigger'";
				yield return StartCoroutine(StepRecordTrigger(leftTrigger,SoManyJoystick.GamePad.TRIGGER_LEFT));
				state += 1;
			}
			else if (state == 8)
			{
				outputMessage = "Press 'Dpad Right' Button";
				yield return StartCoroutine(StepRecordButton(dpadRight,SoManyJoystick.GamePad.BUTTON_DPAD_RIGHT));
				state += 1;
			}
			else if (state == 9)
			{
				outputMessage = "Press 'Dpad Left' Button";
				yield return StartCoroutine(StepRecordButton(dpadLeft,SoManyJoystick.GamePad.BUTTON_DPAD_LEFT));
				state += 1;
			}
			else if (state == 10)
			{
				outputMessage = "Press 'Dpad Up' Button";
				yield return StartCoroutine(StepRecordButton(dpadUp,SoManyJoystick.GamePad.BUTTON_DPAD_UP));
				state += 1;
			}
			else if (state == 11)
			{
				outputMessage = "Press 'Dpad Down' Button";
				yield return StartCoroutine(StepRecordButton(dpadDown,SoManyJoystick.GamePad.BUTTON_DPAD_DOWN));
				state += 1;
			}
			else if (state == 12)
			{
				yield return StartCoroutine(StepRecordAxis(leftStickRight,leftStickLeft,SoManyJoystick.GamePad.AXIS_LEFT_STICK_X,
				                                           "Move 'Left Stick' to the Right","Move 'Left Stick' to the Left"));
				state += 1;
			}
			else if (state == 13)
			{
				yield return StartCoroutine(StepRecordAxis(leftStickUp,leftStickDown,SoManyJoystick.GamePad.AXIS_LEFT_STICK_Y,
				                                           "Move 'Left Stick' Up","Move 'Left Stick' Down"));
				state += 1;
			}
			else if (state == 14)
			{
				outputMessage = "Press 'Left Stick' Button";
				yield return StartCoroutine(StepRecordButton(leftStick,SoManyJoystick.GamePad.BUTTON_LEFT_STICK));
				state += 1;
			}
			else if (state == 15)
			{
				yield return StartCoroutine(StepRecordAxis(rightStickRight,rightStickLeft,SoManyJoystick.GamePad.AXIS_RIGHT_STICK_X,
				                                           "Move 'Right Stick' to the Right","Move 'Right Stick' to the Left"));
				state += 1;
			}
			else if (state == 16)
			{
				yield return StartCoroutine(StepRecordAxis(rightStickUp,rightStickDown,SoManyJoystick.GamePad.AXIS_RIGHT_STICK_Y,
				                                           "Move 'Right Stick' Up","Move 'Right Stick' Down"));
				state += 1;
			}
			else if (state == 17)
			{
				outputMessage = "Press 'Right Stick' Button";
				yield return StartCoroutine(StepRecordButton(rightStick,SoManyJoystick.GamePad.BUTTON_RIGHT_STICK));
				state += 1;
			}
			else if (state == 18)
			{
				outputMessage = "Press 'Back' Button";
				yield return StartCoroutine(StepRecordButton(back,SoManyJoystick.GamePad.BUTTON_BACK));
				state += 1;
			}
			else if (state == 19)
			{
				outputMessage = "Press 'Start' Button";
				yield return StartCoroutine(StepRecordButton(start,SoManyJoystick.GamePad.BUTTON_START));
				state += 1;
			}
			else if (state == 20)
			{
				// Home is never asked for; it is given an empty Button.
				_lastGamePad.SetButtonBlueprint(SoManyJoystick.GamePad.BUTTON_HOME,new Button());
				state += 1;
			}
			else if (state == 21)
			{
				// Saves the pad to a file, named from the joystick name and platform key, inside
				// the user directory. It then loads that file into a new pad with the same index,
				// so the test runs on what was written. With no joystick name, nothing is saved
				// and the in-memory pad is tested.
				var platformKey = SoManyJoystick.GamePad.GetPlatformKey();

				var joystickName = GetJoystickName();

				if (joystickName != null)
				{
					var index = joystickIndex;
					var relativeName = SoManyJoystick.GamePad.GetJoystickFileName(joystickName,platformKey);
					var userDirectory = SoManyJoystick.GamePad.GetUserDirectory();
					var fileName = Path.Combine(userDirectory,relativeName);
					outputJoystickName = string.Format("{0}\nSaved to {1}..",joystickName,userDirectory);
					Debug.Log("write: "+fileName);
					_lastGamePad.WriteData(fileName);
					Debug.Log("read: "+fileName);
					_lastGamePad = new SoManyJoystick.GamePad();
					_lastGamePad.joystickIndex = index;
					_lastGamePad.RestoreData(fileName);
				}
				
				state += 1;
			}
			else
			{
				// Any state past 21 ends recording: setting STATE_END switches Backspace to the
				// reconfigure branch in Update, and the test loop runs as its own coroutine.
				outputMessage = "Test Your Configurations!";
				outputLeftCorner = "[Backspace] Reconfigure".ToLower();
				state = STATE_END;

				StartCoroutine(StepTestGamePad(_lastGamePad));
				yield break;
			}
		}
	}

	/// <summary>
	/// Each frame updates the pad and mirrors it onto the sprites: buttons toggle visibility and
	/// triggers set alpha. Each stick axis is split in two; for X = -0.4, left gets alpha 0.4 and
	/// right gets Clamp01(-0.4) = 0, so it stays active but transparent.
	/// </summary>
	IEnumerator StepTestGamePad (SoManyJoystick.GamePad gamePad)
	{
		gamePad.Reset();
		
		Debug.Log("test gamepad..");

		while (true)
		{
			gamePad.Update();
			
			a.SetVisible(gamePad.GetButton(SoManyJoystick.GamePad.BUTTON_A));
			b.SetVisible(gamePad.GetButton(SoManyJoystick.GamePad.BUTTON_B));
			x.SetVisible(gamePad.GetButton(SoManyJoystick.GamePad.BUTTON_X));
			y.SetVisible(gamePad.GetButton(SoManyJoystick.GamePad.BUTTON_Y));

			rightBumper.SetVisible(gamePad.GetButton(SoManyJoystick.GamePad.BUTTON_RIGHT_BUMPER));
			rightTrigger.ShowButton(gamePad.GetTriggerRaw(SoManyJoystick.GamePad.TRIGGER_RIGHT));

			leftBumper.SetVisible(gamePad.GetButton(SoManyJoystick.GamePad.BUTTON_LEFT_BUMPER));
			leftTrigger.ShowButton(gamePad.GetTriggerRaw(SoManyJoystick.GamePad.TRIGGER_LEFT));
			
			dpadRight.SetVisible(gamePad.GetButton(SoManyJoystick.GamePad.BUTTON_DPAD_RIGHT));
			dpadLeft.SetVisible(gamePad.GetButton(SoManyJoystick.GamePad.BUTTON_DPAD_LEFT));
			dpadUp.SetVisible(gamePad.GetButton(SoManyJoystick.GamePad.BUTTON_DPAD_UP));
			dpadDown.SetVisible(gamePad.GetButton(SoManyJoystick.GamePad.BUTTON_DPAD_DOWN));
			
			leftStick.SetVisible(gamePad.GetButton(SoManyJoystick.GamePad.BUTTON_LEFT_STICK));
			leftStickLeft.ShowButton(Mathf.Clamp01(-gamePad.GetAxisRaw(SoManyJoystick.GamePad.AXIS_LEFT_STICK_X)));
			leftStickRight.ShowButton(Mathf.Clamp01(gamePad.GetAxisRaw(SoManyJoystick.GamePad.AXIS_LEFT_STICK_X)));
			leftStickUp.ShowButton(Mathf.Clamp01(gamePad.GetAxisRaw(SoManyJoystick.GamePad.AXIS_LEFT_STICK_Y)));
			leftStickDown.ShowButton(Mathf.Clamp01(-gamePad.GetAxisRaw(SoManyJoystick.GamePad.AXIS_LEFT_STICK_Y)));
			
			rightStick.SetVisible(gamePad.GetButton(SoManyJoystick.GamePad.BUTTON_RIGHT_STICK));
			rightStickLeft.ShowButton(Mathf.Clamp01(-gamePad.GetAxisRaw(SoManyJoystick.GamePad.AXIS_RIGHT_STICK_X)));
			rightStickRight.ShowButton(Mathf.Clamp01(gamePad.GetAxisRaw(SoManyJoystick.GamePad.AXIS_RIGHT_STICK_X)));
			rightStickUp.ShowButton(Mathf.Clamp01(gamePad.GetAxisRaw(SoManyJoystick.GamePad.AXIS_RIGHT_STICK_Y)));
			rightStickDown.ShowButton(Mathf.Clamp01(-gamePad.GetAxisRaw(SoManyJoystick.GamePad.AXIS_RIGHT_STICK_Y)));
			
			start.SetVisible(gamePad.GetButton(SoManyJoystick.GamePad.BUTTON_START));
			back.SetVisible(gamePad.GetButton(SoManyJoystick.GamePad.BUTTON_BACK));
			home.SetVisible(gamePad.GetButton(SoManyJoystick.GamePad.BUTTON_HOME));
			
			yield return null;
		}
	}

	void Start ()
	{
		StartCoroutine(StepRecordGamePad());
	}

	/// <summary>
	/// Backspace is ignored at state 0. After testing, it restarts from a new pad. During
	/// recording, it steps back one and reruns that step; stepping back from 1 reaches 0, which
	/// discards the pad. StopAllCoroutines ends the running recorder and its nested coroutines on
	/// this component before the restart.
	/// </summary>
	void Update ()
	{
		if (state == STATE_START)
		{

		}
		else if (state == STATE_END)
		{
			if (Input.GetKeyUp(KeyCode.Backspace))
			{
				HideAllButtons();
				StopAllCoroutines();
				state = STATE_START;
				StartCoroutine(StepRecordGamePad());
			}
		}
		else if (Input.GetKeyUp(KeyCode.Backspace))
		{
			if (state > STATE_START)
			{
				state -= 1;
			}

			HideAllButtons();
			StopAllCoroutines();
			StartCoroutine(StepRecordGamePad());
		}
	}

	/// <summary>
	/// Appending "\n " gives each label a second line, so it keeps its height even when the text is
	/// empty; a null string concatenates as empty. Font size and alignment are reset before each
	/// area because both areas share GUI.skin.label.
	/// </summary>
	void OnGUI () 
	{
		var margin = 30f;

		GUI.skin.label.fontSize = 20;
		GUI.skin.label.alignment = TextAnchor.UpperCenter;
		GUI.color = Color.black;
		
		// show the recorded info
		GUILayout.BeginArea(new Rect(margin,Screen.height - 120,Screen.width - margin - margin,100));
		GUILayout.BeginVertical();
		GUILayout.Label(outputMessage+"\n ");
		GUI.color = Color.gray;
		GUILayout.Label(outputJoystickName+"\n ");
		GUILayout.EndVertical();
		GUILayout.EndArea();

		GUI.skin.label.fontSize = 16;
		GUI.skin.label.alignment = TextAnchor.UpperLeft;
		GUI.color = Color.gray;
		GUILayout.BeginArea(new Rect(margin,margin,Screen.width - margin - margin,100));
		GUILayout.BeginVertical();
		GUILayout.Label(outputLeftCorner+"\n ");
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}
}
