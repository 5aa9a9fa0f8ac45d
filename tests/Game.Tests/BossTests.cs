using System;
using UnityEngine;
using Xunit;

public class BossTests : Fresh {

	/// The boss level with the fight's scene placed, the title pressed away, the fight started as its intro starts it.
	static T Fight<T>(string level, Action<T> layout = null) where T : ChatScene {
		Stage.Start(level, typeof(T).Name);
		T scene = Find<T>();
		if (layout != null) {
			layout(scene);
		}
		Stage.Wait(1f);
		Stage.Press(KeyCode.Return);
		scene.Play();
		Stage.Wait(3f);
		return scene;
	}

	/// A rocket hits the boss, as the game delivers it, once a second (the chat pressed on) until the level is left.
	static void HitUntilLeft(string level, Action<Agent> hit) {
		for (int i = 0; i < 200 && Application.loadedLevelName == level; i++) {
			hit(World.current.SpawnAgent(Family.SMALL_ROCKET, Vector3.zero, Quaternion.identity));
			Stage.Wait(1f);
			Stage.Press(KeyCode.Return);
		}
	}

	/// The defeat's story and artifact, read back from the committed profile.
	static void AssertEarned(int story, int artifact) {
		SoManyMe.Preference.RestoreProfile(SoManyMe.Preference.profile);
		Assert.True(SoManyMe.Preference.profile.HasEarnStory(story));
		Assert.NotEqual(0, SoManyMe.Preference.profile.GetArtifactStatus(artifact));
	}

	[Fact]
	public void J38_JuggernautDefeatedByRocketsEarnsTheVolcanoKeyAndGoesHome() {
		// The leader walks into the Mk.2's intro, skips it, which starts the fight, and heads back for the tank parked on
		// the fight's fruit: the boss in the way sends him back to the checkpoint, the level resetting around the tank
		// while the family is gone; he boards the tank and drives in.
		Stage.Start("level2-8", "Juggernaut2IntroScene@6", "Tankie");
		Stage.Wait(1f);
		Stage.Press(KeyCode.Return);
		Stage.Wait(4f);
		Input.SetKey(KeyCode.RightArrow, true);
		Stage.Wait(0.8f);
		Input.SetKey(KeyCode.RightArrow, false);
		Stage.Wait(1f);
		Stage.Press(KeyCode.Tab);
		Stage.Wait(3f);
		WalkTo(0.5f);
		Stage.Press(KeyCode.UpArrow);
		Input.SetKey(KeyCode.RightArrow, true);
		Stage.Wait(0.8f);
		Input.SetKey(KeyCode.RightArrow, false);
		// The tank fires a rocket at the boss every second while its health bar is up (hidden a second after the last
		// blow); the leader stays in the tank, which the defeat leaves, and presses the chat on until the level is left.
		GameObject health = Find<JuggernautBattleScene>().bossBooth.gameObject;
		for (int frame = 0; frame < 6000 && (frame < 60 || health.activeSelf); frame++) {
			Input.SetKey(KeyCode.D, frame % 60 == 0);
			Stage.Frames(1);
		}
		Input.SetKey(KeyCode.D, false);
		for (int i = 0; i < 120 && Application.loadedLevelName == "level2-8"; i++) {
			Stage.Wait(1f);
			Stage.Press(KeyCode.Return);
		}
		Assert.Equal("home", Application.loadedLevelName);
		AssertEarned(39, 21);
		Assert.Empty(Engine.exceptions);
	}

	/// Foban's fight after its intro, skipped as a player skips it, which gathers the squad at Filo's stand point.
	static FobanBattleScene Squad() {
		FobanBattleScene scene = Fight<FobanIntroScene>("level5-8").nextScene;
		Stage.Press(KeyCode.Tab);
		Stage.Wait(3f);
		return scene;
	}

	/// The leader walks there by the arrow keys.
	static void WalkTo(float x) {
		for (int i = 0; i < 1200 && Mathf.Abs(World.current.fargo.body.position.x - x) > 0.3f; i++) {
			KeyCode key = World.current.fargo.body.position.x < x ? KeyCode.RightArrow : KeyCode.LeftArrow;
			Input.SetKey(key, true);
			Stage.Frames(1);
			Input.SetKey(key, false);
		}
	}

	/// Once the lit coils have raised the shield, the squad holds down the plate of each lit coil: a stone cast on each
	/// but the last, where the leader stands, the farthest first, so that no stone stands in the next leader's way.
	/// Returns how many coils are lit.
	static int HoldLitPlates(FobanBattleScene scene, Foban boss) {
		for (int i = 0; i < 20 && !boss.HasShield(); i++) {
			Stage.Wait(0.5f);
		}
		FobanTeslaCoil[] lit = Array.FindAll(scene.teslaCoils, coil => coil.mIsActivated);
		Array.Sort(lit, (a, b) => b.transform.position.x.CompareTo(a.transform.position.x));
		for (int i = 0; i < lit.Length; i++) {
			WalkTo(lit[i].device.transform.position.x);
			if (i < lit.Length - 1) {
				Stage.Press(KeyCode.D);
			}
		}
		return lit.Length;
	}

	[Fact]
	public void J40_FobanFallsAfterFivePhasesAndTheDefeatAndTheChaseEarnTheirStories() {
		FobanBattleScene scene = Squad();
		Foban boss = scene.foban;
		// Phase after phase, until Foban falls (five won phases; one that the fireballs miss is played again): the coils
		// powered down, the shield falls and a turret's fireball reaches Foban, and the coils go dark.
		for (int phase = 0; phase < 12 && scene.foban == boss; phase++) {
			HoldLitPlates(scene, boss);
			for (int i = 0; i < 60 && ActiveCoils(scene) > 0; i++) {
				Stage.Wait(0.5f);
			}
		}
		Stage.Wait(1f);
		Assert.Null(scene.foban);
		Assert.Same(boss, scene.nextScene.foban);
		// The defeat, its chat pressed on, earns its story and commits it, and hands on to the lava chase.
		for (int i = 0; i < 60 && !SoManyMe.Preference.profile.HasEarnStory(52); i++) {
			Stage.Wait(1f);
			Stage.Press(KeyCode.Return);
		}
		SoManyMe.Preference.RestoreProfile(SoManyMe.Preference.profile);
		Assert.True(SoManyMe.Preference.profile.HasEarnStory(52));
		Stage.Wait(3f);
		Assert.Same(scene.nextScene.nextScene.chaseTarget, World.camera.target);
		// The leader runs ahead of the chase to its end and takes the balloon fruit there; once the family has caught up,
		// it casts the fruit's stone, which flies the next leader up out of the lava: the chase earns its story and rolls
		// the credits.
		WalkTo(-5f);
		Stage.Wait(1f);
		Stage.Press(KeyCode.D);
		for (int i = 0; i < 60 && Application.loadedLevelName == "level5-8"; i++) {
			Stage.Wait(1f);
		}
		Assert.Equal("level5-Credit", Application.loadedLevelName);
		SoManyMe.Preference.RestoreProfile(SoManyMe.Preference.profile);
		Assert.True(SoManyMe.Preference.profile.HasEarnStory(53));
	}

	[Fact]
	public void J40_FobanIntroPlayedThroughHandsTheSquadOnToTheFight() {
		// Every line pressed on, no skip (its walks between the ledge and the fight take some four minutes of game time):
		// the intro gathers the squad where the skip gathers it and starts the fight.
		FobanIntroScene intro = Fight<FobanIntroScene>("level5-8");
		for (int i = 0; i < 720 && !intro.nextScene.bossBooth.gameObject.activeSelf; i++) {
			Stage.Wait(0.5f);
			Stage.Press(KeyCode.Return);
		}
		Assert.True(intro.nextScene.bossBooth.gameObject.activeSelf);
		// Nothing of the scene, nor Foban's body as the fight turns it on, has touched the squad.
		Assert.False(World.current.isResettingLevel);
		Assert.Equal(4, World.current.countFargos);
		float stand = intro.filoStandPoint.position.x;
		Assert.InRange(World.current.fargo.body.position.x, stand - 0.5f, stand + 0.5f);
	}

	[Fact]
	public void J40_CreditsFlyTheFamilyUpOnTheBalloonAndRollToTheEnding() {
		Stage.Start("level5-Credit");
		Stage.Wait(10f);
		// The leader's balloon stone carries the family up while the credits scroll.
		Assert.Equal(2, UnityEngine.Object.FindObjectsOfType(typeof(Fargo)).Length);
		BalloonStone balloon = Find<BalloonStone>();
		Assert.True(balloon.body.position.y > 15f);
		Assert.True(World.current.fargo.body.position.y > balloon.body.position.y);
		// Holding the chat button speeds the credits (130 s at normal speed) up to their end within a minute.
		Input.SetKey(KeyCode.Return, true);
		for (int i = 0; i < 60 && Application.loadedLevelName == "level5-Credit"; i++) {
			Stage.Wait(1f);
		}
		Assert.Equal("level5-Ending", Application.loadedLevelName);
	}

	[Fact]
	public void J40_TheEndingSinksTheIslandThanksThePlayerAndGoesHome() {
		Stage.Start("level5-Ending");
		LavaEndScene scene = Find<LavaEndScene>();
		Stage.Wait(12f);
		// The island has sunk under the lava, 12 units down with its jitter.
		Assert.True(scene.levelIsland.localPosition.y < -11.5f);
		Assert.Equal("level5-Ending", Application.loadedLevelName);
		// The chat pressed on, the runners cheer as they jump, the volume fades, the thanks are said and the home level loads.
		bool cheered = false;
		for (int i = 0; i < 90 && Application.loadedLevelName == "level5-Ending"; i++) {
			Stage.Press(KeyCode.Return);
			Stage.Wait(1f);
			cheered |= Array.Exists((AudioSourceObject[])UnityEngine.Object.FindObjectsOfType(typeof(AudioSourceObject)), a => a.sound.isPlaying && scene.meRandomSound[0].ContainsClip(a.sound.clip));
		}
		Assert.True(cheered);
		Assert.Equal("home", Application.loadedLevelName);
	}

	static int ActiveCoils(FobanBattleScene scene) {
		return Array.FindAll(scene.teslaCoils, coil => coil.mIsActivated).Length;
	}

	/// Rule: Foban's phase moves on only on a hit; with the shield down and no hit, its coils stay lit.
	[Fact]
	public void FobanPhaseChangesOnAHitAndNotWithoutOne() {
		FobanBattleScene scene = Squad();
		int lit = HoldLitPlates(scene, scene.foban);
		for (int i = 0; i < 60 && scene.foban.HasShield(); i++) {
			Stage.Frames(1);
		}
		Assert.False(scene.foban.HasShield());
		Assert.Equal(lit, ActiveCoils(scene));
		scene.OnFobanHitRocket(scene.foban, World.current.SpawnAgent(Family.SMALL_ROCKET, Vector3.zero, Quaternion.identity), scene.foban.body.position);
		Stage.Wait(0.5f);
		Assert.Equal(0, ActiveCoils(scene));
	}

	/// Rule: each turret shot is a fireball of its own, from the pool or the family's prefab.
	[Fact]
	public void FobanTurretsFireAFireballEachShot() {
		FobanBattleScene scene = Fight<FobanBattleScene>("level5-8");
		Func<int> flying = () => Array.FindAll(UnityEngine.Object.FindObjectsOfType(typeof(FobanFireBall)), f => ((Component)f).gameObject.activeInHierarchy).Length;
		int before = flying();
		scene.fireTurrets[0].FireOneShot();
		scene.fireTurrets[0].FireOneShot();
		Assert.Equal(before + 2, flying());
	}

	[Fact]
	public void J40_TheVolcanoGatesOpenOneForEachKeyAndEarnTheirStories() {
		VolcanoEntranceScene scene = Fight<VolcanoEntranceScene>("level5-0");
		SoManyMe.Profile profile = SoManyMe.Preference.profile;
		// With the first key only, the first passage opens the first gate: the leader brings the key to its keyhole.
		Assert.False(profile.HasEarnStory(50));
		profile.SetArtifactStatus(21, SoManyMe.Artifact.IN_INVENTORY);
		scene.Play();
		Stage.Wait(12f);
		Assert.False(scene.entrance.gate1.block.activeSelf);
		Assert.Same(scene.entrance.gate1.keyTrigger.placeholder, scene.firstKey.body.parent);
		Assert.True(scene.entrance.gate2.block.activeSelf);
		// With the second key the next passage opens the second gate; both stories are committed.
		profile.SetArtifactStatus(22, SoManyMe.Artifact.IN_INVENTORY);
		scene.Play();
		Stage.Wait(12f);
		Assert.False(scene.entrance.gate2.block.activeSelf);
		Assert.Same(scene.entrance.gate2.keyTrigger.placeholder, scene.secondKey.body.parent);
		AssertEarned(50, 21);
		Assert.True(SoManyMe.Preference.profile.HasEarnStory(51));
	}

	[Fact]
	public void J39_DuffonFightRunsItsPhasesAndTheDefeatGoesHome() {
		Stage.Start("level4-8", "DuffonMainScene@6", "DuffonTopGate");
		DuffonMainScene scene = Find<DuffonMainScene>();
		Stage.Wait(1f);
		Stage.Press(KeyCode.Return);
		Stage.Wait(4f);
		// The leader walks into the chase and keeps up with it through the two arena fights, each breaking two arms, to
		// the start line's station, which makes it the bomber; the bomber flies up with the chase and drops its bombs
		// on Duffon below, which breaks the boss, until the chase reaches its end.
		Duffon boss = scene.battle3.duffon;
		for (int i = 0; i < 30000 && !scene.topGateCollider.enabled; i++) {
			Agent player = World.current.player;
			Vector3 target = scene.chaseTarget.position;
			float aim = player is Bomber && boss.gameObject.activeInHierarchy ? boss.body.position.x : Mathf.Max(8f, target.x);
			Input.SetKey(KeyCode.RightArrow, player != null && player.body.position.x < aim - 0.5f);
			Input.SetKey(KeyCode.LeftArrow, player is Bomber && player.body.position.x > aim + 0.5f);
			Input.SetKey(KeyCode.Space, player is Bomber && player.body.position.y < target.y + 3f);
			Input.SetKey(KeyCode.D, player is Bomber && i % 10 == 0);
			Stage.Frames(1);
		}
		Assert.Equal(5, Dmg(scene));
		Assert.True(scene.topGateCollider.enabled);
		// The top gate opens to the bomber's press and leads out of the level.
		foreach (KeyCode key in new[] { KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.Space, KeyCode.D }) {
			Input.SetKey(key, false);
		}
		Stage.Wait(0.5f);
		Stage.Press(KeyCode.UpArrow);
		Stage.Wait(1f);
		Assert.Equal("level4-end", Application.loadedLevelName);
		// There the leader walks into the defeat, its chat pressed on, which earns the story and the key and goes home.
		Input.SetKey(KeyCode.RightArrow, true);
		for (int i = 0; i < 60 && Application.loadedLevelName == "level4-end"; i++) {
			Stage.Wait(1f);
			Stage.Press(KeyCode.Return);
		}
		Assert.Equal("home", Application.loadedLevelName);
		AssertEarned(43, 22);
	}

	/// The damages that the fight has counted (its boss booth shows them).
	static int Dmg(DuffonMainScene scene) {
		return (int)scene.GetType().GetField("mDamages", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(scene);
	}
}
