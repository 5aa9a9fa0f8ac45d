/*
 * Exercises the save layer in two ways. Restart clears the loaded preference and profile, so the
 * next scene start reads them back from the files under home's .somanyme folder. The other tests
 * build data by hand and check level-key arithmetic, versioned binary restore, and how truncated
 * profile files fail.
 */
using System;
using System.IO;
using SoManyMe;
using UnityEngine;
using Xunit;

public class SaveTests : Fresh {

	/// <summary>
	/// Builds the path of a save file inside the .somanyme folder under the test's home.
	/// </summary>
	string Saves(string file) {
		return Path.Combine(home, ".somanyme", file);
	}

	/// A later run of the game: its loaded preferences and profile are gone.
	static void Restart(string scene, params string[] with) {
		// With both cleared, the next Stage.Start has to load the config and profile again instead
		// of reusing objects already in memory.
		Preference.config = null;
		Preference.profile = null;
		GameSession.GetInstance().hasIntro = true;
		Stage.Start(scene, with);
	}

	[Fact]
	public void J08_PreferencesAreWrittenAndAppliedOnTheNextRun() {
		Restart("level1-1");
		Preference.config.screenWidth = 1024;
		Preference.config.screenHeight = 768;
		Preference.config.cameraBloomEffect = Preference.OFF;
		Preference.config.verticalSync = Preference.OFF;
		// Commit writes somanyme.preference. The second Restart then applies the file's values:
		// width 1024, bloom disabled and vSyncCount 0.
		Preference.config.Commit();
		Assert.True(File.Exists(Saves("somanyme.preference")));
		Restart("level1-1");
		Assert.Equal(1024, Screen.width);
		Assert.False(((Behaviour)Camera.main.GetComponent("BloomAndFlares")).enabled);
		Assert.Equal(0, QualitySettings.vSyncCount);
	}

	[Fact]
	public void J09_CollectedCoinIsSavedAndComesBack() {
		Restart("level1-1", "CoinItem");
		((CoinItem)UnityEngine.Object.FindObjectOfType(typeof(CoinItem))).transform.position = World.current.fargo.body.position;
		Stage.Wait(0.5f);
		Assert.True(File.Exists(Saves("default.playerprofile")));
		Restart("level1-1");
		// Key 11 is level1-1, as LevelAndChapterKeysMatchTheirNames shows.
		Assert.True(Preference.profile.HasAcquiredLevelCoin(11, 0));
	}

	[Fact]
	public void J10_LevelKeysFollowTheScene() {
		Restart("level2-3");
		// The level's key comes from its scene name; entering it unlocks it.
		Assert.True(Preference.profile.HasUnlockedLevel(23));
		Assert.False(Preference.profile.HasUnlockedLevel(24));
		Assert.Equal("level2-3", Level.GetResourceName(23));
		// The chapter key is the level key rounded down to tens: 23 gives 20, and 103 gives 100.
		Assert.Equal(20, Level.GetChapterKey(23));
	}

	[Fact]
	public void J11_CataloguesNameTheItemsAndTheirResources() {
		Restart("level1-1");
		Assert.Equal("The 9th Rifle", Artifact.GetName(Artifact.NINTH_RIFLE));
		Assert.NotNull(Resources.Load("Artifact/" + Artifact.GetResourceName(Artifact.NINTH_RIFLE)));
		Assert.Equal("Afro-Red", Costume.GetResourceName(Costume.AFRO, 1));
		Assert.NotNull(Resources.Load("Costume/Afro-Red"));
	}

	[Fact]
	public void J12_AchievementIsStoredOnceAndPassedToSteam() {
		// The list is emptied first so that the next check sees only what this run reports.
		SteamGameObject.achievements.Clear();
		Restart("castlelobby");
		Assert.Contains(15, SteamGameObject.achievements);
		Assert.True(Preference.profile.HasAcquiredAchievement(15));
		SteamGameObject.achievements.Clear();
		Restart("castlelobby");
		// The achievement is already in the saved profile, so entering the lobby again does not
		// report it.
		Assert.DoesNotContain(15, SteamGameObject.achievements);
	}

	[Fact]
	public void ProgressIsZeroWhenFreshAndRevertDropsUncommittedChanges() {
		Restart("level1-1");
		Profile profile = Preference.profile;
		profile.ResetData();
		Assert.Equal(0f, profile.GetProgress());
		profile.UnlockLevel(11);
		Assert.True(profile.GetProgress() > 0f);
		// Commit fixes the unlock as the state Revert returns to. The five coins added afterwards
		// are dropped.
		profile.Commit();
		profile.AddCoins(5);
		profile.Revert();
		Assert.Equal(0, profile.coins);
		Assert.True(profile.HasUnlockedLevel(11));
		// A big score is split over the key and the next one.
		Assert.True(profile.ReportAchievementBigScore(27, 1234));
		// A score of 1234 is stored as 34 under key 27, read through mask 127, and 12 under key
		// 28.
		Assert.Equal(34, profile.GetAchievementStatus(27) & 127);
		Assert.Equal(12, profile.GetAchievementStatus(28));
	}

	[Fact]
	public void OldPreferenceVersionsAndStoragesStayAligned() {
		// The bytes must follow the version 3 read order exactly. A single shifted field would
		// misplace profileKey and the storage that follows it.
		MemoryStream stream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(stream);
		// Version 3: booleans for the display flags, 800x600 cleared, no camera effects, no purchase byte.
		writer.Write(true); writer.Write(true); writer.Write(800); writer.Write(600); writer.Write((byte)0);
		writer.Write((byte)40); writer.Write((byte)50); writer.Write("other");
		// A storage with more bytes than its capacity reads them all and keeps the first.
		writer.Write(3); writer.Write((byte)1); writer.Write((byte)2); writer.Write((byte)3);
		// A trailing 7 that comes back at the end proves that the storage consumed all three of
		// its bytes.
		writer.Write(7);
		writer.Flush();
		stream.Position = 0;
		BinaryReader reader = new BinaryReader(stream);
		Preference config = new Preference();
		config.RestoreData(reader, 3);
		Assert.Equal(0, config.screenWidth);
		Assert.Equal(0, config.fullScreen);
		Assert.Equal(40, config.musicVolume);
		Assert.Equal("other", config.profileKey);
		BytesStorage storage = new BytesStorage(2);
		storage.RestoreData(reader, 8);
		Assert.Equal(2, storage.GetValue(1));
		Assert.Equal(7, reader.ReadInt32());
	}

	[Fact]
	public void LevelAndChapterKeysMatchTheirNames() {
		Assert.Equal(103, Level.GetLevelKey("levelx-03"));
		Assert.Equal(100, Level.GetChapterKey(103));
		// Names without a chapter-level pattern still map to keys, for example home to 61.
		Assert.Equal(61, Level.GetLevelKey("home"));
		Assert.Equal(11, Level.FindKey("Level 1-1"));
		Assert.True(Level.IsStartableLevel(11));
		Assert.False(Level.IsStartableLevel(1));
	}

	[Fact]
	public void EmptyOrDamagedProfileFileStopsTheLoad() {
		Directory.CreateDirectory(Path.GetDirectoryName(Saves("x")));
		// An empty file fails on its very first read.
		File.WriteAllBytes(Saves("default.playerprofile"), new byte[0]);
		Assert.Throws<EndOfStreamException>(() => Preference.RestorePreference());
		// Cleared between the two attempts, as Restart does, so the second load starts from
		// nothing.
		Preference.config = null;
		// These five bytes are an int 8 followed by a single byte, and the file ends before the
		// rest is read.
		File.WriteAllBytes(Saves("default.playerprofile"), new byte[] { 8, 0, 0, 0, 5 });
		Assert.Throws<EndOfStreamException>(() => Preference.RestorePreference());
	}
}
