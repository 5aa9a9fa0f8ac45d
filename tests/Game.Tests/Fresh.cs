using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's state is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Each test starts from a clean state: HOME at a fresh folder, then the Player's own start.
public abstract class Fresh {

	protected readonly string home;

	protected Fresh() {
		home = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(home);
		Environment.SetEnvironmentVariable("HOME", home);
		Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", null);
		Engine.Reset();
		// The game keeps its loaded preferences and profile for the run: each test starts a new run.
		SoManyMe.Preference.config = null;
		SoManyMe.Preference.profile = null;
		ResetGamePad();
	}

	/// The scene's first active object of that type.
	protected static T Find<T>() where T : UnityEngine.Object {
		return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
	}

	/// The level with the named scripts placed, as a player who has seen the intro starts it: the title overlay
	/// dismissed by a key.
	protected static void Enter(string level, params string[] with) {
		GameSession.GetInstance().hasIntro = false;
		Stage.Start(level, with);
		Stage.Wait(1f);
		Stage.Press(KeyCode.Return);
		Stage.Wait(4f);
	}

	/// Level 1-1, entered with the named scripts placed.
	protected static void Begin(params string[] with) {
		Enter("level1-1", with);
	}

	/// The game pad is static: back to the keyboard (as a new run finds it), no web pad, forced type or editor inputs.
	protected static void ResetGamePad() {
		typeof(GamePad).GetField("mCachedPlayer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0);
		GamePad.webPad = null;
		GamePad.forcedControllerType = 0;
		GamePad.EndEditorInputs();
	}
}
