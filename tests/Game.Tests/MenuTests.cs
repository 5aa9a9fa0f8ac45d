/*
 * These tests play the pause screen and its booths the way a player would, using timed key presses
 * and waits, then check labels, Time.timeScale, the profile, the config, the loaded scene and
 * Engine.exceptions. Pause and Shop bring a test to its starting booth. Both let the profile be
 * changed before the booth opens, so unlocks and owned items show up in what it offers. Press puts
 * a fixed gap between keys so menu navigation reads them one at a time. The shop, summary and HUD
 * tests build their own scenes from placed objects such as WarpGate, CoinItem and ArtifactItem.
 */
using UnityEngine;
using SoManyMe;
using Xunit;

/// The pause screen and its booths, driven by the keyboard as a player drives them.
public class MenuTests : Fresh {

	public MenuTests() {
		// The input level and the intro flag are the game's statics: each test starts without them.
		GamePad.level = 0;
		GameSession.GetInstance().hasIntro = false;
	}

	/// Level 1-1 with the title overlay dismissed, then the pause key.
	static PauseBooth Pause(System.Action<Profile> owned = null) {
		// Return dismisses the title overlay. The callback then runs before Tab opens the pause,
		// so any unlocks or statuses it sets are already in the profile when the screen reads it.
		Stage.Start("level1-1");
		Stage.Wait(1f);
		Stage.Press(KeyCode.Return);
		Stage.Wait(4f);
		if (owned != null) {
			owned(Preference.profile);
		}
		Stage.Press(KeyCode.Tab);
		Stage.Wait(1f);
		return World.current.pause;
	}

	/// <summary>
	/// The 0.3 second gap after each key is shorter than the hold delay before a menu key repeats,
	/// as the repeat test shows. Each key in the list therefore moves the cursor exactly once.
	/// </summary>
	static void Press(params KeyCode[] keys) {
		foreach (KeyCode key in keys) {
			Stage.Press(key);
			Stage.Wait(0.3f);
		}
	}

	[Fact]
	public void J14_PauseShowsCoinsAndTitle() {
		PauseBooth pause = Pause();
		Assert.True(Time.timeScale < 0.01f);
		Assert.Equal("Dark Forest I", pause.titleLabel.text);
		Assert.Equal("x0", pause.coinLabel.text);
		Assert.EndsWith("%", pause.completionLabel.text);
		// With no artifact status set by a callback, the page after E is Select Character. When
		// the tests below set artifact 24 first, E opens the map instead.
		Press(KeyCode.E);
		Assert.Equal("Select Character", pause.screenLabel.text);
		Press(KeyCode.Tab);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(pause.gameObject.activeSelf);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void J15_MenuRestartsTheLevelAndExitsTheGame() {
		PauseBooth pause = Pause();
		// The first Return opens the menu and the second picks its first entry, which asks to
		// restart. In the confirm booth, LeftArrow moves the choice before Return accepts it.
		Press(KeyCode.Return, KeyCode.Return);
		Assert.Equal("Restart Level?", pause.menuBooth.confirmBooth.questionLabel.text);
		Press(KeyCode.LeftArrow, KeyCode.Return);
		Stage.Wait(1f);
		Assert.Equal(1f, Time.timeScale);
		// Restarting builds a new pause booth, so the old reference is replaced before the exit
		// check.
		Assert.NotSame(pause, World.current.pause);

		pause = World.current.pause;
		// UpArrow at the first entry does not wrap. The three DownArrows then step through Tips &
		// Tricks, Customize Game and Exit to Windows.
		Press(KeyCode.Tab, KeyCode.Return, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow);
		Assert.Equal("Exit to Windows", pause.screenLabel.text);
		Press(KeyCode.Return);
		Assert.Equal("Exit Game?", pause.menuBooth.confirmBooth.questionLabel.text);
		Press(KeyCode.LeftArrow, KeyCode.Return);
		Assert.True(Engine.quitRequested);
	}

	[Fact]
	public void J16_OptionsChangeTheMusicVolumeAndCommit() {
		PauseBooth pause = Pause();
		// Two DownArrows reach Customize Game and Return opens the options. Two more DownArrows
		// land on the music volume row.
		Press(KeyCode.Return, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return, KeyCode.DownArrow, KeyCode.DownArrow);
		int before = Preference.config.musicVolume;
		// One LeftArrow lowers the volume by 10; for example, 80 becomes 70.
		Press(KeyCode.LeftArrow);
		Assert.Equal(before - 10, Preference.config.musicVolume);
		// Dropping the in-memory config and restoring it shows the change was committed, not just
		// held in memory.
		Preference.config = null;
		Preference.RestorePreference();
		Assert.Equal(before - 10, Preference.config.musicVolume);
	}

	[Fact]
	public void J17_HelpPagesNameTheKeyboardKeys() {
		PauseBooth pause = Pause();
		// Down then Return opens Tips & Tricks, which starts on page help1.
		Press(KeyCode.Return, KeyCode.DownArrow, KeyCode.Return);
		HelpBooth help = pause.menuBooth.helpBooth;
		Assert.Equal("help1", help.sprite.spriteName);
		Assert.Equal("[key:left][key:right]", help.moveLabel.text);
		// Return advances the help page. The first step goes from help1 to help3, and three more
		// wrap back round to help1.
		Press(KeyCode.Return);
		Assert.Equal("help3", help.sprite.spriteName);
		Press(KeyCode.Return, KeyCode.Return, KeyCode.Return);
		Assert.Equal("help1", help.sprite.spriteName);
		Press(KeyCode.Escape);
		Assert.Equal("Tips & Tricks", pause.screenLabel.text);
		Assert.False(help.gameObject.activeSelf);
	}

	[Fact]
	public void J18_MapPlaysAnUnlockedLevel() {
		// The map shows levels 12, 21 and 61 under chapters 10, 20 and 60.
		PauseBooth pause = Pause(p => { p.SetArtifactStatus(24, 2); p.UnlockLevel(12); p.UnlockLevel(21); p.UnlockLevel(61); });
		Press(KeyCode.E);
		Assert.Equal(Level.GetChapterName(10), pause.screenLabel.text);
		// The second chapter, unlocked, lies to the right of the first, and the home past the locked ones after it.
		Press(KeyCode.RightArrow);
		Assert.Equal(Level.GetChapterName(20), pause.screenLabel.text);
		Press(KeyCode.RightArrow);
		Assert.Equal(Level.GetChapterName(60), pause.screenLabel.text);
		Press(KeyCode.LeftArrow);
		Assert.Equal(Level.GetChapterName(10), pause.screenLabel.text);
		// Return enters chapter 10 and RightArrow moves to level 12. Return then asks to play it,
		// and confirming loads the scene Level.GetResourceName gives for that key.
		Press(KeyCode.Return, KeyCode.RightArrow, KeyCode.Return);
		Assert.Equal("Play " + Level.GetLevelName(12) + "?", pause.mapBooth.confirmBooth.questionLabel.text);
		Press(KeyCode.Return);
		Stage.Wait(1f);
		Assert.Equal(Level.GetResourceName(12), Application.loadedLevelName);
	}

	[Fact]
	public void J19_WardrobeDressesTheLeader() {
		PauseBooth pause = Pause(p => p.SetCostumeStatus(Costume.CUTE, 2));
		Fargo filo = World.current.fargo;
		CostumeController before = filo.costume;
		// Return opens the wardrobe from Select Character. RightArrow moves to the owned CUTE
		// costume and Return puts it on the leader, which gives the leader a new costume
		// controller.
		Press(KeyCode.E, KeyCode.Return, KeyCode.RightArrow, KeyCode.Return);
		Assert.Equal(Costume.CUTE, Preference.profile.GetCharacterCostume(filo.characterKey));
		Assert.NotSame(before, filo.costume);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void J20_AbilityTurnsSpringFiberOn() {
		PauseBooth pause = Pause(p => p.SetArtifactStatus(Artifact.SPRING_FIBER, 2));
		// The second E reaches the ability page, and Return switches the selected artifact on.
		Press(KeyCode.E, KeyCode.E, KeyCode.Return);
		Assert.True(Preference.profile.Mod(Artifact.SPRING_FIBER));
		Assert.True(World.current.fargo.rollOnJump);
		// Its row, past the first window of rows, has scrolled into view with its name.
		Assert.Contains(Object.FindObjectsOfType(typeof(AbilityRow)), r => ((AbilityRow)r).rowIndex == 7 && ((AbilityRow)r).nameLabel.text.StartsWith(Artifact.GetName(Artifact.SPRING_FIBER)));
		Assert.Empty(Engine.exceptions);
	}

	/// Level 1-1 with a shop: the leader stands at its button with coins for one Spring Fiber, then presses action.
	static ShopBooth Shop(int coins) {
		Begin("Shop");
		// The same key 16 passed here is the one the tests give to GetShopPrice and GetShopName.
		Preference.profile.MakeArtifactPurchasableAt(Artifact.SPRING_FIBER, 16);
		Preference.profile.AddCoins(coins);
		Shop shop = (Shop)Object.FindObjectOfType(typeof(Shop));
		// Standing on the shop button for half a second lets it register. UpArrow, the action key,
		// then opens the shop booth.
		World.current.fargo.transform.position = shop.button.transform.position;
		Stage.Wait(0.5f);
		Press(KeyCode.UpArrow);
		return shop.shopBooth;
	}

	[Fact]
	public void J21_ShopsSellAnArtifactAndACostumeForCoins() {
		int price = Artifact.GetShopPrice(Artifact.SPRING_FIBER, 16);
		// The wallet holds the price plus 5. For a price of 30 that is 35 coins, leaving 5 after
		// the purchase.
		ShopBooth booth = Shop(price + 5);
		Press(KeyCode.Return);
		Assert.Equal("Buy " + Artifact.GetShopName(Artifact.SPRING_FIBER, 16) + "?", booth.confirmBooth.questionLabel.text);
		Press(KeyCode.Return);
		Assert.Equal(5, Preference.profile.coins);
		// The purchase sets the 2 bit of the artifact's status.
		Assert.True((Preference.profile.GetArtifactStatus(Artifact.SPRING_FIBER) & 2) > 0);
		Assert.True(Preference.profile.GetAchievementStatus(12) > 0);
		Press(KeyCode.Escape);
		// Closing the booth leaves bit 8 of GamePad.level clear.
		Assert.Equal(0, GamePad.level & 8);
		Assert.Empty(Engine.exceptions);

		// The home's shop, back after its scene, stays shut until the leader, walking on past it, has met the shopkeeper
		// (its scene skipped); then it sells the costumes that the home puts in it.
		Preference.profile.EarnStory(21);
		Preference.profile.EarnStory(66);
		// Commit writes the story flags before Enter loads home.
		Preference.profile.Commit();
		Enter("home");
		Input.SetKey(KeyCode.RightArrow, true);
		// Holding right for 0.9 seconds brings the leader to the shop. There the action key leaves
		// the booth shut.
		Stage.Wait(0.9f);
		Input.SetKey(KeyCode.RightArrow, false);
		Press(KeyCode.UpArrow);
		Assert.False(Find<Shop>().shopBooth.gameObject.activeSelf);
		Input.SetKey(KeyCode.RightArrow, true);
		Stage.Wait(0.3f);
		Input.SetKey(KeyCode.RightArrow, false);
		Press(KeyCode.Tab);
		Input.SetKey(KeyCode.LeftArrow, true);
		Stage.Wait(0.3f);
		Input.SetKey(KeyCode.LeftArrow, false);
		// UpArrow opens the shop and two DownArrows pick a costume. Return twice buys it and
		// confirms, which counts one acquired costume and sets achievement 11.
		Press(KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return, KeyCode.Return);
		Assert.Equal(1, Preference.profile.CountAcquiredCostumes());
		Assert.True(Preference.profile.GetAchievementStatus(11) > 0);
	}

	[Fact]
	public void J22_SummaryShowsTheCostumeFoundInTheLevel() {
		Stage.Start("level1-1", "WarpGate");
		Stage.Wait(1f);
		Stage.Press(KeyCode.Return);
		Stage.Wait(4f);
		string before = World.current.summary.completionLabel.text;
		// Giving level1-1's costume at index 0 status 2 raises progress, so the summary shows the
		// costume found and a changed completion figure.
		Preference.profile.SetCostumeStatus(Level.GetCostumeKey(Level.GetLevelKey("level1-1"), 0), 2);
		World.current.fargo.transform.position = ((WarpGate)Object.FindObjectOfType(typeof(WarpGate))).buttonTrigger.transform.position;
		Stage.Wait(0.5f);
		Press(KeyCode.UpArrow);
		Stage.Wait(3f);
		SummaryBooth summary = World.current.summary;
		Assert.True(summary.costumeFound.activeSelf);
		Assert.Equal("Dark Forest I", summary.levelLabel.text);
		// The format gives a leading space and two decimals; for example, a progress of 12.5 reads
		// " 12.50%".
		Assert.Equal(string.Format(" {0:n2}%", Preference.profile.GetProgress()), summary.completionLabel.text);
		Assert.NotEqual(before, summary.completionLabel.text);
		// After five more seconds the summary moves on to level1-2.
		Stage.Wait(5f);
		Assert.Equal("level1-2", Application.loadedLevelName);
	}

	[Fact]
	public void J23_HudShowsWalletActionButtonAndArtifact() {
		Stage.Start("level1-1", "CoinItem", "Shop");
		Stage.Wait(1f);
		Stage.Press(KeyCode.Return);
		Stage.Wait(3f);
		// Walking left for 0.6 seconds picks up the placed coin. The HUD wallet shows it as x01,
		// two digits, while the pause screen showed zero as x0.
		Input.SetKey(KeyCode.LeftArrow, true);
		Stage.Wait(0.6f);
		Input.SetKey(KeyCode.LeftArrow, false);
		Stage.Wait(0.5f);
		Assert.Equal("x01", World.current.gui.wallet.label.text);
		World.current.fargo.transform.position = ((Shop)Object.FindObjectOfType(typeof(Shop))).button.transform.position;
		Stage.Wait(0.5f);
		Assert.True(World.current.actionButton.keyboardButton.activeInHierarchy);

		// A second Start replaces the scene with level2-4 and a placed artifact item.
		Stage.Start("level2-4", "ArtifactItem");
		Stage.Wait(1f);
		Stage.Press(KeyCode.Return);
		Stage.Wait(3f);
		World.current.fargo.transform.position = ((ArtifactItem)Object.FindObjectOfType(typeof(ArtifactItem))).transform.position;
		Stage.Wait(0.5f);
		Assert.Equal("Available to Craft!", World.current.gui.artifact.subtitleLabel.text);
		Assert.NotEqual("", World.current.gui.artifact.titleLabel.text);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void PurchaseWithoutEnoughCoinsAndLockedArtifactAreRefused() {
		int price = Artifact.GetShopPrice(Artifact.SPRING_FIBER, 16);
		// The wallet is one coin short, so the confirm booth never opens and nothing is spent.
		ShopBooth booth = Shop(price - 1);
		Press(KeyCode.Return);
		Assert.False(booth.confirmBooth.gameObject.activeSelf);
		Assert.Equal(price - 1, Preference.profile.coins);
		Assert.Equal(0, Preference.profile.GetArtifactStatus(Artifact.SPRING_FIBER) & 2);

		// An artifact not owned cannot be equipped.
		Press(KeyCode.Escape);
		// The ability page is reached as in J20, but Return cannot switch on an artifact that has
		// not been bought.
		Press(KeyCode.Tab, KeyCode.E, KeyCode.E, KeyCode.Return);
		Assert.False(Preference.profile.Mod(Artifact.SPRING_FIBER));
		Assert.False(World.current.fargo.rollOnJump);
	}

	[Fact]
	public void MenuKeysRepeatAfterTheirDelayAndTheResolutionRevertsAfterItsTimeout() {
		PauseBooth pause = Pause();
		Press(KeyCode.Return);
		Input.SetKey(KeyCode.DownArrow, true);
		// After 0.35 seconds the held key has moved once. By 0.45 it has moved twice and by 0.55
		// three times, so the repeat starts between 0.35 and 0.45 seconds and then steps every 0.1
		// seconds.
		Stage.Wait(0.35f);
		Assert.Equal("Tips & Tricks", pause.screenLabel.text);
		Stage.Wait(0.1f);
		Assert.Equal("Customize Game", pause.screenLabel.text);
		Stage.Wait(0.1f);
		Assert.Equal("Exit to Windows", pause.screenLabel.text);
		Input.SetKey(KeyCode.DownArrow, false);
		Stage.Wait(0.1f);

		// UpArrow returns to Customize Game and Return opens the options. Down and Return select
		// the resolution row, RightArrow picks another size, and Return applies it, which opens
		// the keep prompt.
		Press(KeyCode.UpArrow, KeyCode.Return, KeyCode.DownArrow, KeyCode.Return, KeyCode.RightArrow, KeyCode.Return);
		Assert.Equal("Keep this resolution?", pause.menuBooth.optionsBooth.confirmBooth.questionLabel.text);
		Assert.NotEqual(1280, Screen.width);
		// With no answer, the prompt times out within 15.5 seconds. The width goes back to 1280
		// and the stored width stays 0.
		Stage.Wait(15.5f);
		Assert.Equal(1280, Screen.width);
		Assert.Equal(0, Preference.config.screenWidth);
	}

	[Fact]
	public void LockedIslandsAndControllerFamilyKeyNames() {
		PauseBooth pause = Pause(p => p.SetArtifactStatus(24, 2));
		Press(KeyCode.E);
		Assert.True(pause.mapBooth.world1.hasUnlocked);
		Assert.False(pause.mapBooth.world2.hasUnlocked);
		Assert.False(pause.mapBooth.HasUnlockedChapter(20));
		Preference.profile.UnlockLevel(21);
		// HasUnlockedChapter reads the profile on each call, so unlocking level 21 counts without
		// reopening the map.
		Assert.True(pause.mapBooth.HasUnlockedChapter(20));

		Press(KeyCode.Tab);
		// The forced controller type is set while the pause is closed. Reopening it relabels the
		// page arrows as LT and RT and gives the help text the xbox key tag.
		GamePad.forcedControllerType = GamePad.CONTROLLER_XBOX;
		Press(KeyCode.Tab, KeyCode.Return, KeyCode.DownArrow, KeyCode.Return);
		Assert.Equal("LT", pause.leftArrow.keyLabel.text);
		Assert.Equal("RT", pause.rightArrow.keyLabel.text);
		Assert.Equal("[xbox:la]", pause.menuBooth.helpBooth.moveLabel.text);
	}
}
