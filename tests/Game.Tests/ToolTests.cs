using System;
using System.IO;
using UnityEngine;
using Xunit;

public class ToolTests : Fresh {

	public ToolTests() {
		// The terminal's cheat switch and the console's input level outlive Engine.Reset.
		TerminalBooth.enabledCheat = false;
		GamePad.level = GamePad.LEVEL_GAME_PLAY;
	}

	/// T opens the terminal; each line is typed with a trailing "%", as the Player's script does; the output label's text.
	static string Terminal(params string[] lines) {
		Stage.Press(KeyCode.T);
		foreach (string line in lines) {
			Input.SetInputString(line + "%");
			Stage.Frames(1);
		}
		Input.SetInputString("");
		return ((TerminalBooth)UnityEngine.Object.FindObjectOfType(typeof(TerminalBooth))).outputField.text;
	}

	[Fact]
	public void J55_TerminalRefusesWithoutCheats() {
		Stage.Start("level1-1");
		Stage.Wait(1f);
		Assert.Contains("unknown command '/pwd'", Terminal("/pwd"));
		Assert.Equal("/pwd\n  level1-1", Terminal("/cheat on", "/pwd"));
	}

	[Fact]
	public void J56_WaterSurfaceLogsTheNativeSum() {
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try {
			Stage.Start("level1-1", "WaterSurface");
			Stage.Frames(2);
		} finally {
			Console.SetOut(console);
		}
		Assert.Contains("44", log.ToString().Split(Environment.NewLine));
	}
}
