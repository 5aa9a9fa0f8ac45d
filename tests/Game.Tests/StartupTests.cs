using System.Reflection;
using UnityEngine;
using Xunit;

public class StartupTests : Fresh {

	/// A new run of the game: the start booth has not shown yet.
	static void NewSession() {
		typeof(GameSession).GetField("sInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	static void WaitForScene(string scene, float seconds) {
		for (float t = 0f; t < seconds && Application.loadedLevelName != scene; t += 0.5f) {
			Stage.Wait(0.5f);
		}
		Assert.Equal(scene, Application.loadedLevelName);
	}

	/// The leader walks, then the chat goes on a line a second.
	static void Talk(KeyCode key, float seconds, int lines) {
		Input.SetKey(key, true);
		Stage.Wait(seconds);
		Input.SetKey(key, false);
		for (int i = 0; i < lines; i++) {
			Stage.Wait(1f);
			Stage.Press(KeyCode.Return);
		}
	}

	[Fact]
	public void J01_LogoFadesInThenTheNextSceneLoads() {
		Stage.Start(null);
		UISprite logo = Find<LogoScene>().logo;
		Stage.Wait(0.75f);
		Assert.InRange(logo.alpha, 0.3f, 0.7f);
		Stage.Wait(0.35f);
		Assert.Equal(1f, logo.alpha);
		Assert.Equal("logo", Application.loadedLevelName);
		Stage.Wait(1f);
		Assert.Equal("prelude", Application.loadedLevelName);
	}

	[Fact]
	public void J02_LegacySplashLoadsTheSavedLocation() {
		PlayerPrefs.SetInt("LocationKey", System.Array.IndexOf(Stage.BuildOrder(), "level1-3"));
		PlayerPrefs.Save();
		Stage.Start(null, "Menu");
		Stage.Wait(6f);
		Assert.Equal("logo", Application.loadedLevelName);
		WaitForScene("level1-3", 4f);
	}

	[Fact]
	public void J03_IntroChainWalksToTheFirstLevel() {
		Stage.Start("island");
		WaitForScene("intro1", 15f);
		WaitForScene("intro4", 15f);
		WaitForScene("level1-1", 15f);
	}

	[Fact]
	public void J04_StartBoothWaitsForAKeyThenTheLeaderJumps() {
		NewSession();
		Stage.Start("level1-2");
		Stage.Wait(1f);
		StartBooth booth = Find<StartBooth>();
		Assert.True(booth.gameObject.activeSelf);
		float y = World.current.fargo.body.position.y;
		Stage.Press(KeyCode.Space);
		Stage.Wait(0.2f);
		Assert.True(World.current.fargo.body.position.y > y + 0.1f);
		Stage.Wait(4f);
		Assert.False(booth.gameObject.activeSelf);
	}

	[Fact]
	public void J05_WarpGateSavesTheLastLocationAndLoadsTheNextScene() {
		GameSession.GetInstance().hasIntro = true;
		Stage.Start("level1-2", "WarpGate");
		Find<WarpGate>().transform.position = World.current.fargo.body.position;
		Stage.Wait(0.5f);
		Stage.Press(KeyCode.UpArrow);
		WaitForScene("level1-3", 10f);
		Assert.Equal("level1-2", PlayerPrefs.GetString("Location.Last"));
	}

	[Fact]
	public void J06_HomeSpawnsTheLeaderAtTheGateOfTheLastChapterAndAnOpenGateLeadsToItsChapter() {
		PlayerPrefs.SetString("Location.Last", "level3-2");
		PlayerPrefs.Save();
		Stage.Start("home");
		Assert.Equal(Find<Home>().gates[2].body.position.x, World.current.fargo.body.position.x, 1);
		Stage.Frames(1);
		Assert.True((SoManyMe.Preference.profile.GetArtifactStatus(9) & 8) != 0);

		// Past Filo's spin-out, the blacksmith beyond the last gate: the first visit earns story 60 and shows the artifact,
		// which the leader fetches; walking in again earns 69 and opens the blacksmith's booth, and once it is closed the
		// scene unlocks the second gate.
		SoManyMe.Preference.profile.EarnStory(21);
		SoManyMe.Preference.profile.Commit();
		Enter("home");
		Talk(KeyCode.RightArrow, 5f, 12);
		Assert.True(SoManyMe.Preference.profile.HasEarnStory(60) && Find<BlacksmithScene>().artifact.activeSelf);
		Talk(KeyCode.LeftArrow, 1.5f, 4);
		Talk(KeyCode.RightArrow, 2.5f, 10);
		Assert.True(SoManyMe.Preference.profile.HasEarnStory(69) && Find<BlacksmithScene>().shopBooth.gameObject.activeSelf);
		Stage.Press(KeyCode.Tab);
		Stage.Wait(4f);
		Assert.True(Find<Home>().gates[1].collider.enabled);

		// Past the blacksmith's story the second gate is open and the third still locked: the action key at the third
		// does nothing, at the second it leads to the second chapter's first visit.
		SoManyMe.Preference.profile.AcquireLevelFriend(SoManyMe.Level.LVL_1_2, 0);
		SoManyMe.Preference.profile.Commit();
		Enter("home");
		// The collected friend's mate shows in the home, dressed; the others stay hidden.
		Assert.Equal(SoManyMe.Level.LVL_1_2, Find<HomeMate>().levelKey);
		Assert.NotNull(Find<HomeMate>().costume);
		Stage.Press(KeyCode.UpArrow);
		Stage.Wait(3f);
		Assert.Equal("home", Application.loadedLevelName);
		Input.SetKey(KeyCode.LeftArrow, true);
		Stage.Wait(1.6f);
		Input.SetKey(KeyCode.LeftArrow, false);
		Stage.Press(KeyCode.UpArrow);
		WaitForScene("level2-0", 5f);
		// Back from the first chapter, at the first gate, which leads to it again.
		PlayerPrefs.SetString("Location.Last", "level1-8");
		PlayerPrefs.Save();
		Enter("home");
		Stage.Press(KeyCode.UpArrow);
		WaitForScene("level1-1", 5f);

		// The Juggernaut's flight after its last chase, which the leader walks into, is kept, and the home's scene then
		// opens its last three gates.
		Enter("level2-7", "JuggernautFleeScene@6");
		Input.SetKey(KeyCode.RightArrow, true);
		Stage.Wait(1.5f);
		Input.SetKey(KeyCode.RightArrow, false);
		Stage.Wait(7f);
		Assert.True(SoManyMe.Preference.profile.HasEarnStory(30));
		Stage.Start("home");
		Stage.Wait(10f);
		Assert.True(SoManyMe.Preference.profile.HasEarnStory(65));
		Assert.True(Find<Home>().gates[4].collider.enabled);
	}

	[Fact]
	public void J07_CastleLobbySpawnsAtTheLastGateAndLocksByFriends() {
		PlayerPrefs.SetString("Location.Last", "levelx-03");
		PlayerPrefs.Save();
		Stage.Start("castlelobby");
		Stage.Wait(1f);
		CastleLobby lobby = Find<CastleLobby>();
		Assert.Equal(lobby.gates[2].body.position.x, World.current.player.body.position.x, 1);
		Assert.False(lobby.gates[2].button.enabled);
		Assert.Equal("6 MORE", BonusGateBooth.current.requiredFriendsLabel.text);
	}
}
