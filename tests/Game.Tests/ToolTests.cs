using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SceneExplorer;
using UnityEngine;
using Xunit;

public class ToolTests : Fresh {

	public ToolTests() {
		// The terminal's cheat switch and the console's input level outlive Engine.Reset.
		TerminalBooth.enabledCheat = false;
		GamePad.level = GamePad.LEVEL_GAME_PLAY;
	}

	/// After a second in the level, T opens the terminal; each line is typed with a trailing "%", as the Player's script does; the output label's text.
	static string Terminal(params string[] lines) {
		Stage.Wait(1f);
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

	[Fact]
	public void J57_TestFargoWalkAndJumpTakesTheLeaderToItsMark() {
		Stage.Start("level1-1", "TestFargoWalkAndJump");
		Stage.Wait(16f);
		Assert.InRange(World.current.fargo.body.position.x, 79f, 81f);

		// TestWorm pushes back the leader that walks into it.
		Begin("TestWorm");
		Input.SetKey(KeyCode.LeftArrow, true);
		Stage.Wait(1.5f);
		Input.SetKey(KeyCode.LeftArrow, false);
		Stage.Wait(0.5f);
		Assert.True(World.current.fargo.body.position.x > 1.5f, "leader at " + World.current.fargo.body.position);

		// TestJuggernautHighJump jumps its Juggernaut to its mark a, then on to b.
		Stage.Start("level1-1", "TestJuggernautHighJump");
		Stage.Wait(8f);
		Assert.InRange(Find<TestJuggernautHighJump>().juggernaut.body.position.x, 19f, 21f);
	}

	[Fact]
	public void J58_ExplorerSendsTheHierarchyUntilTurnedOff() {
		// The terminal's /explorer fixes port 8080; the client placed in the scene is pointed at a free port.
		TcpListener server = new TcpListener(IPAddress.Loopback, 0);
		server.Start();
		try {
			Stage.Start("level1-1", "SceneExplorerClient");
			SceneExplorerClient client = (SceneExplorerClient)UnityEngine.Object.FindObjectOfType(typeof(SceneExplorerClient));
			client.Port = ((IPEndPoint)server.LocalEndpoint).Port;
			client.Connect();
			TcpClient accepted = server.AcceptTcpClient();
			// A client that stays connected fails the read below after 5 s.
			accepted.ReceiveTimeout = 5000;
			using (StreamReader reader = new StreamReader(accepted.GetStream())) {
				CommandSendSceneHierarchy hierarchy = new CommandSendSceneHierarchy(reader.ReadLine());
				Assert.Contains(hierarchy.GameObjects, item => item.Name == "World" && item.ParentInstanceId == 0);
				Assert.Contains("explorer disconnected.", Terminal("/cheat on", "/explorer off"));
				// What the client sent before (a new hierarchy, as the terminal's objects came up), then the end.
				while (reader.ReadLine() != null) {
				}
			}
		} finally {
			server.Stop();
		}
	}

	[Fact]
	public void TerminalCommandsAnswerAsTheirCodeSays() {
		Stage.Start("level1-1");
		Assert.Equal("/cheat on", Terminal("/cheat on"));
		Assert.EndsWith("safezone: 100%", Terminal("/safezone"));
		// 1 and up are percentages, fractions are kept as given.
		Assert.EndsWith("safezone: 90%", Terminal("/safezone 90"));
		Assert.EndsWith("safezone: 50%", Terminal("/safezone 0.5"));
		Assert.EndsWith("invalid args, should be: /safezone 90", Terminal("/safezone abc"));
		Assert.EndsWith("invalid args, should be: /framerate 60", Terminal("/framerate x"));
		Assert.EndsWith("'nocard' not found", Terminal("/grab nocard"));
		// A held artifact is listed as on or off by its switch.
		SoManyMe.Preference.profile.SetArtifactStatus(21, SoManyMe.Artifact.IN_INVENTORY);
		SoManyMe.Preference.profile.SetArtifactStatus(22, SoManyMe.Artifact.IN_INVENTORY_ON);
		string artifacts = Terminal("/profile artifact");
		Assert.Contains(": off (new) (2)", artifacts);
		Assert.Contains(": on (new) (6)", artifacts);
		// A preset replays its camera commands, the blur among them, on the main camera's effects.
		Assert.DoesNotContain("unknown command", Terminal("/preset fast"));
		Assert.EndsWith("unknown command '/safezone'", Terminal("/cheat off", "/safezone"));
	}

	[Fact]
	public void ExplorerCommandsRoundTripThroughJson() {
		CommandSendSceneChange change = new CommandSendSceneChange();
		change.InstanceId = 7;
		change.ParentInstanceId = 3;
		change.Active = true;
		change.Name = "World\n\"x\"";
		CommandSendSceneChange back = new CommandSendSceneChange(change.ConvertToJSON());
		Assert.Equal(new object[] { 7, 3, true, change.Name }, new object[] { back.InstanceId, back.ParentInstanceId, back.Active, back.Name });
		Assert.DoesNotContain("\n", change.ConvertToJSON());

		// A message without the list gives an empty one; empty text leaves it unset.
		Assert.Empty(new CommandSendSceneHierarchy("{}").GameObjects);
		Assert.Null(new CommandSendSceneHierarchy("").GameObjects);
	}
}
