/*
 * Feeds input into the game pad through the stage harness (key presses, a joystick name, axis
 * values and web pad messages) and reads back buttons, axes, controller family, the leader's
 * position, a mapping file and prompt text. Each test inherits Fresh's own HOME folder and reset
 * pad, so files written here stay inside that test. The booth test calls ResetGamePad before
 * starting the level again, so the pad is set up once more as a new run would do it.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// The game pad, joystick mappings and the web pad, as the Player runs them.
public class InputTests : Fresh {

	[Fact]
	public void J50_TestScriptPressesMoveTheLeader() {
		// A new session: a key dismisses the title (the leader hops 1 unit), then the script's next round moves it.
		GameSession.GetInstance().hasIntro = false;
		Stage.Start("level1-1", "TestFargoJump");
		Stage.Wait(1f);
		Stage.Press(KeyCode.Return);
		Stage.Wait(2.4f);
		Assert.True(World.current.fargo.transform.position.x > 3f);
		Assert.True(World.current.fargo.transform.position.y > 1.5f);
	}

	[Fact]
	public void J51_BoothRecordsAMappingThatTheGamePadUses() {
		Stage.Start("level1-1", "GamePadBooth");
		Input.SetJoystickNames("Xbox 360 Pad");
		Stage.Wait(1f);
		// 'A' on button 3 (Y on the Linux Xbox layout), then every other step skipped.
		Stage.Press(KeyCode.Joystick1Button3);
		for (int i = 0; i < 23; i++) {
			Stage.Wait(0.2f);
			Stage.Press(KeyCode.Space);
		}
		Stage.Wait(0.5f);
		// The booth writes under HOME, which Fresh points at this test's temporary folder, in a
		// file named for the pad set above.
		string file = Path.Combine(home, ".SoManyJoystick", "linux", "xbox360pad-linux-unity42.joystick");
		Assert.True(File.Exists(file));

		// The next run finds the mapping: button 3 jumps.
		ResetGamePad();
		Stage.Start("level1-1");
		Input.SetJoystickNames("Xbox 360 Pad");
		Stage.Frames(2);
		Input.SetKey(KeyCode.Joystick1Button3, true);
		Stage.Frames(3);
		Assert.True(GamePad.GetButton(GamePad.BUTTON_JUMP));
		Assert.Equal(GamePad.CONTROLLER_XBOX, GamePad.GetControllerFamily());
	}

	[Fact]
	public void J53_WebPadStateReachesTheButtonsAndMovesTheLeader() {
		Begin("WebGameObject");
		// The page's messages, as the Player's script sends them: the bottom button, then the d-pad's right.
		Program.Run(new StringReader("send WebGameObject U 2"));
		// The button reads as down right after the message, with no frame waited.
		Assert.True(GamePad.GetButtonDown(GamePad.BUTTON_JUMP));
		Program.Run(new StringReader("send WebGameObject U 0"));
		Assert.True(GamePad.GetButtonUp(GamePad.BUTTON_JUMP));
		Assert.False(GamePad.GetButton(GamePad.BUTTON_JUMP));
		Stage.Wait(2f);
		float x = World.current.fargo.body.position.x;
		Program.Run(new StringReader("send WebGameObject U 32768\nwait 1\nsend WebGameObject U 0"));
		// Holding right for one second moves the leader more than 2 units.
		Assert.True(World.current.fargo.body.position.x > x + 2f, "leader at " + World.current.fargo.body.position);
	}

	[Fact]
	public void JoystickFileHasItsVersionAndAMissingOrUnreadableFileIsNoMapping() {
		Stage.Start("level1-1");
		SoManyJoystick.GamePad pad = new SoManyJoystick.GamePad();
		// The pad is built in code: button A is a tap on joystick button 3.
		pad.SetButtonBlueprint(SoManyJoystick.GamePad.BUTTON_A, new SoManyJoystick.TapButton() { button = 3 });
		string file = Path.Combine(SoManyJoystick.GamePad.GetUserDirectory(), SoManyJoystick.GamePad.GetJoystickFileName("Xbox 360 Pad"));
		pad.WriteData(file);
		byte[] bytes = File.ReadAllBytes(file);
		// Only the first seven bytes are checked, so anything after them can change without
		// failing this test.
		Assert.Equal(new byte[] { 1, 0, 0, 0, 15, 2, 3 }, new[] { bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5], bytes[6] });
		// The name differs from the one written only in letter case, and it still finds the file.
		SoManyJoystick.TapButton a = (SoManyJoystick.TapButton)SoManyJoystick.GamePad.LoadGamePadIfExists("XBOX 360 pad").GetButtonBlueprint(SoManyJoystick.GamePad.BUTTON_A);
		Assert.Equal(3, a.button);
		Assert.Null(SoManyJoystick.GamePad.LoadGamePadIfExists("Other Pad"));
		File.WriteAllBytes(file, new byte[0]);
		// An empty file makes the load throw; it does not return null.
		Assert.Throws<EndOfStreamException>(() => SoManyJoystick.GamePad.LoadGamePadIfExists("Xbox 360 Pad"));
	}

	[Fact]
	public void JoystickAxesHaveADeadZoneAndGamePadLevelHoldsTheLeader() {
		Stage.Start("level1-1");
		Stage.Frames(1);
		Input.SetKey(KeyCode.Joystick1Button0, true);
		Stage.Frames(2);
		Input.SetAxis("Joy1 Axis 1", 0.3f);
		Assert.Equal(0f, GamePad.GetAxis(GamePad.AXIS_HORIZONTAL));
		Input.SetAxis("Joy1 Axis 1", -0.7f);
		// A value of 0.3 reads as 0 and -0.7 reads as -0.5, checked to three decimals.
		Assert.Equal(-0.5f, GamePad.GetAxis(GamePad.AXIS_HORIZONTAL), 3);
		Assert.Equal(0.5f, SoManyJoystick.GamePad.FixDeadZone(0.6f, 0.2f), 3);

		// A cut scene holds the leader; its end hands control back.
		Input.SetAxis("Joy1 Axis 1", 0f);
		Input.SetKey(KeyCode.RightArrow, true);
		GamePad.StartCutScene();
		float x = World.current.fargo.transform.position.x;
		Stage.Wait(0.5f);
		// While the cut scene runs, the held right arrow leaves x unchanged to three decimals.
		Assert.Equal(x, World.current.fargo.transform.position.x, 3);
		GamePad.EndCutScene();
		Stage.Wait(0.5f);
		Assert.True(World.current.fargo.transform.position.x > x + 1f);
	}

	[Fact]
	public void ButtonPromptsFollowTheControllerFamily() {
		string text = "[verb]Jump[white] [button:jump] [button:clone] [button:lt]";
		// With no forced type, the prompts map to keyboard keys; lt has no key and stays
		// unchanged.
		Assert.Equal("[ff9900]Jump[ffffff] [key:space] [key:d] [button:lt]", Bridge.ToNGUIText(text));
		// The forced type is static. Fresh's ResetGamePad sets it back to 0 before the next test.
		GamePad.forcedControllerType = GamePad.CONTROLLER_XBOX;
		Assert.Equal("[ff9900]Jump[ffffff] [xbox:a] [xbox:x] [xbox:lt]", Bridge.ToNGUIText(text));
		GamePad.forcedControllerType = GamePad.CONTROLLER_OUYA;
		Assert.Equal("[ff9900]Jump[ffffff] [ouya:o] [ouya:u] [web:lt]", Bridge.ToNGUIText(text));
		GamePad.forcedControllerType = GamePad.CONTROLLER_WEBPAD;
		Assert.Equal("[ff9900]Jump[ffffff] [web:2] [web:1] [web:lt]", Bridge.ToNGUIText(text));
	}
}
