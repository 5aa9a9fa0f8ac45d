using System;
using System.IO;
using UnityEngine;
using Xunit;

/// Cut scenes and audio, as the Player runs them.
public class SceneAudioTests : Fresh {

	/// What the Player prints (labels, Debug) while the action runs.
	static string Screen(Action action) {
		TextWriter console = Console.Out;
		StringWriter screen = new StringWriter();
		Console.SetOut(screen);
		try {
			action();
		} finally {
			Console.SetOut(console);
		}
		return screen.ToString();
	}

	/// A chat, Return pressed on six lines: the prelude's up to the movement tutorial.
	static void PressThroughTheChat() {
		for (int i = 0; i < 6; i++) {
			Stage.Wait(3f);
			Stage.Press(KeyCode.Return);
		}
	}

	/// A level past its title overlay, playing its song.
	static Song StartLevelMusic() {
		Stage.Start("level1-1");
		Stage.Wait(1f);
		Stage.Press(KeyCode.Return);
		Stage.Wait(1f);
		return LevelAttributes.current.song;
	}

	[Fact]
	public void J45_ChatSceneSaysItsLinesAndEarnsItsStory() {
		Stage.Start("prelude");
		SoManyMe.Preference.profile.SetStory(1, 0);
		string screen = Screen(PressThroughTheChat);
		Assert.Contains("Oh Man, what a terrible dream!", screen);
		Assert.Contains("Wait up, food!", screen);
		Assert.False(SoManyMe.Preference.profile.HasEarnStory(1));

		// Walking past x 38 ends the tutorial and earns the story, committed under HOME.
		Input.SetKey(KeyCode.RightArrow, true);
		Stage.Wait(8f);
		Assert.True(SoManyMe.Preference.profile.HasEarnStory(1));
		Assert.True(File.Exists(Path.Combine(home, ".somanyme", "default.playerprofile")));

		// A line's colour tags are shown as NGUI's colours, as the tutorial's are.
		Begin("BlacksmithScene@6");
		Input.SetKey(KeyCode.RightArrow, true);
		Stage.Wait(1.5f);
		Input.SetKey(KeyCode.RightArrow, false);
		Assert.Contains("This is my home, the [59148e]Horizon Ruin[-].", Screen(PressThroughTheChat));

		// A cut scene skipped part-way earns its story too, so it does not play again.
		Begin("TrooperScene@6");
		Input.SetKey(KeyCode.RightArrow, true);
		Stage.Wait(1.5f);
		Input.SetKey(KeyCode.RightArrow, false);
		Stage.Wait(1f);
		Stage.Press(KeyCode.Tab);
		Assert.True(SoManyMe.Preference.profile.HasEarnStory(28));
	}

	[Fact]
	public void J46_TimelineStopsAtEachCutAndEnds() {
		Stage.Start("prelude");
		Scene scene = ((ButterflyScene)UnityEngine.Object.FindObjectOfType(typeof(ButterflyScene))).scene;
		Stage.Wait(2f);
		Assert.False(scene.IsPlaying());
		Assert.InRange(scene.currentTime, 1f, 1.05f);
		PressThroughTheChat();
		Assert.False(scene.IsPlaying());
		Assert.InRange(scene.currentTime, 3f, 3.05f);

		// A camera shake on the timeline from 1 s for 0.4 s, run as its track runs it: it stops at its end.
		Stage.Start("level1-1", "CameraShakeClip");
		CameraShakeClip shake = Find<CameraShakeClip>();
		shake.startTime = 1f;
		shake.duration = 0.4f;
		shake.OnSceneStart();
		shake.OnSceneUpdate(1.2f);
		System.Reflection.FieldInfo scale = typeof(Camcorder).GetField("mShakeScale", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		Assert.Equal(1f, scale.GetValue(World.camera));
		shake.OnSceneUpdate(shake.startTime + shake.duration);
		Assert.Equal(0f, scale.GetValue(World.camera));
	}

	[Fact]
	public void J47_SongPlaysOnTheTurntable() {
		Song song = StartLevelMusic();
		Stage.Wait(2f);
		Turntable turntable = Turntable.shared;
		TurntablePlayer player = turntable.playerA.loopSource.source.clip == song.clip ? turntable.playerA : turntable.playerB;
		Assert.Same(song.clip, player.loopSource.source.clip);
		Assert.True(player.IsPlaying() && player.loopSource.source.isPlaying);
		Assert.Equal(1f, player.loopSource.source.volume, 3);

		// The options' master volume reaches the source.
		turntable.SetMasterVolume(50);
		Assert.Equal(0.5f, player.loopSource.source.volume, 3);
	}

	[Fact]
	public void J48_SoundEffectPlaysFromThePoolAtTheMasterVolume() {
		Stage.Start("prelude");
		ButterflyScene butterfly = (ButterflyScene)UnityEngine.Object.FindObjectOfType(typeof(ButterflyScene));
		World.current.audioPool.SetMasterVolume(50);
		AudioSourceObject source = butterfly.sound.Play(butterfly.stomach);
		Assert.True(source.gameObject.activeSelf);
		Assert.Equal(0.5f, source.sound.volume, 3);
		Assert.Equal(butterfly.sound.gameObject, source.parent);

		// The leader's jump sound plays, and the pause screen pauses it.
		Begin();
		Fargo leader = World.current.fargo;
		Stage.Press(KeyCode.Space);
		AudioSourceObject jump = Array.Find((AudioSourceObject[])UnityEngine.Object.FindObjectsOfType(typeof(AudioSourceObject)), a => leader.jumpSound.ContainsClip(a.sound.clip));
		Assert.True(jump.sound.isPlaying);
		Stage.Press(KeyCode.Tab);
		Assert.False(jump.sound.isPlaying);
	}

	[Fact]
	public void J49_AmbientFadesInAndFollowsTheBridge() {
		Stage.Start("level1-1", "AmbientController");
		AmbientController ambient = (AmbientController)UnityEngine.Object.FindObjectOfType(typeof(AmbientController));
		Assert.Contains(ambient, Bridge.shared.ambients);
		Stage.Wait(2.5f);
		Assert.True(ambient.audio.isPlaying);
		Assert.Equal(1f, ambient.audio.volume, 2);
		Bridge.shared.SetAmbientVolumeFactor(0.5f);
		Assert.Equal(0.5f, ambient.audio.volume, 2);
	}

	[Fact]
	public void J52_TutorialNamesTheKeysOfTheController() {
		Stage.Start("prelude");
		Assert.Contains("[key:space] to jump.", Screen(PressThroughTheChat));
		ResetGamePad();
		Stage.Start("prelude", "WebGameObject");
		Assert.Contains("Use [xbox:la] to move around and [web:2] to jump.", Screen(PressThroughTheChat));
	}

	[Fact]
	public void J54_TextIsShownAsWritten() {
		Stage.Start("prelude");
		Assert.Contains("(......rumble.....growl...)\nBut a stomach wants what a stomach wants.", Screen(PressThroughTheChat).Replace("\r", ""));
		Assert.Equal("Hello", Localized.Text("Hello", "greeting"));
	}

	[Fact]
	public void SongAlreadyPlayingIsNotRestartedAndAmbientFadesInSteps() {
		Song song = StartLevelMusic();
		Assert.Null(Turntable.shared.PlaySong(song));
		Turntable.shared.StopSong();
		Assert.NotNull(Turntable.shared.PlaySong(song));

		// The ambient climbs a tenth of its volume each 0.2 s step, from silence to full in 2 s.
		Stage.Start("level1-1", "AmbientController");
		AudioSource source = ((AmbientController)UnityEngine.Object.FindObjectOfType(typeof(AmbientController))).audio;
		Assert.Equal(0.1f, source.volume, 3);
		Stage.Wait(0.2f);
		Assert.Equal(0.2f, source.volume, 3);
		Stage.Wait(2f);
		Assert.InRange(source.volume, 1f, 1.1f);
	}
}
