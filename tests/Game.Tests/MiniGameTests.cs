using System.Linq;
using UnityEngine;
using Xunit;

public class MiniGameTests : Fresh {

	/// The level with the mini-game's scene placed, the title pressed away.
	static T Play<T>(string scene, params string[] with) where T : Component {
		Stage.Start(scene, new[] { typeof(T).Name }.Concat(with).ToArray());
		Stage.Wait(1f);
		Stage.Press(KeyCode.Return);
		Stage.Wait(4f);
		return Find<T>();
	}

	/// The turret boarded; as many watchers as come are shot, up to the count.
	static int Shoot(TankieTurretScene scene, int count) {
		int shot = 0;
		System.Collections.Generic.HashSet<Watcher> dead = new System.Collections.Generic.HashSet<Watcher>();
		scene.turret.trigger.PressButton();
		for (int i = 0; i < 600 && shot < count; i++) {
			Stage.Frames(10);
			foreach (Watcher w in Object.FindObjectsOfType(typeof(Watcher))) {
				if (!w.isRegistered) {
					dead.Remove(w);
				} else if (w.gameObject.activeInHierarchy && shot < count && dead.Add(w)) {
					w.OnHitRocket(scene.turret, w.body.position);
					shot++;
				}
			}
		}
		return shot;
	}

	[Fact]
	public void J41_TankieTurretScoreCountsAndResetStoresBest() {
		TankieTurretScene scene = Play<TankieTurretScene>("level1-1");
		Assert.Equal(2, Shoot(scene, 2));
		// The fire key shoots a rocket from the scene's pool; it lands and goes back to the pool.
		System.Predicate<Object> flying = r => ((Component)r).gameObject.activeInHierarchy;
		Stage.Press(KeyCode.D);
		Assert.Contains(Object.FindObjectsOfType(typeof(TankieTurretRocket)), flying);
		Stage.Wait(2.5f);
		Assert.DoesNotContain(Object.FindObjectsOfType(typeof(TankieTurretRocket)), flying);
		Assert.Equal("2", scene.turretBooth.scoreLabel.text);
		World.current.ResetLevel();
		Stage.Wait(3f);
		// Committed: read back from the file.
		SoManyMe.Preference.RestoreProfile(SoManyMe.Preference.profile);
		Assert.Equal(2, SoManyMe.Preference.profile.previousTankieTurretScore);
		Assert.Equal(2, SoManyMe.Preference.profile.bestTankieTurretScore);
	}

	[Fact]
	public void J42_FlappyBomberScoreCountsAndResetStoresBest() {
		FlappyBomberScene scene = Play<FlappyBomberScene>("level1-1", "FlappyTrigger");
		// The first pipe's gate, a little ahead of the bomber.
		Find<FlappyTrigger>().transform.position = new Vector3(4f, 6f, 0f);
		scene.bomber.trigger.PressButton();
		Stage.Wait(2f);
		Assert.Same(scene.bomber, World.current.player);
		for (int i = 0; i < 6; i++) {
			Stage.Press(KeyCode.Space);
			Stage.Wait(0.2f);
		}
		Stage.Wait(1f);
		Assert.Equal("1", scene.flappyBooth.scoreLabel.text);
		// No more flaps: the bomber crashes and the level resets.
		Stage.Wait(4f);
		// Committed: read back from the file.
		SoManyMe.Preference.RestoreProfile(SoManyMe.Preference.profile);
		Assert.Equal(1, SoManyMe.Preference.profile.previousFlappyBomberScore);
		Assert.Equal(1, SoManyMe.Preference.profile.bestFlappyBomberScore);
		// A new round: a bomber waits at the start to be boarded again.
		Assert.True(scene.bomber.trigger.gameObject.activeInHierarchy);
		scene.bomber.trigger.PressButton();
		Stage.Wait(2f);
		Assert.Same(scene.bomber, World.current.player);
		// One flap and a crash, which hands the dead bomber back from the pool: it waits, free to board, for a third round.
		Stage.Press(KeyCode.Space);
		Stage.Wait(5f);
		Assert.True(scene.bomber.trigger.gameObject.activeInHierarchy);
	}

	/// The Dragola boarded, the fire button pressed so many times, the ball flown and landed.
	static void Bat(DragolaBatterScene scene, int presses) {
		scene.dragola.trigger.PressButton();
		Stage.Wait(1f);
		for (int i = 0; i < presses; i++) {
			Stage.Press(KeyCode.D);
		}
		Stage.Wait(8f);
	}

	[Fact]
	public void J43_DragolaBatterDistanceIsStoredAsPreviousAndBest() {
		DragolaBatterScene scene = Play<DragolaBatterScene>("level1-1");
		Bat(scene, 8);
		SoManyMe.Preference.RestoreProfile(SoManyMe.Preference.profile);
		Assert.Equal(22, SoManyMe.Preference.profile.previousDragolaBatterScore);
		Assert.Equal(22, SoManyMe.Preference.profile.bestDragolaBatterScore);
	}

	[Fact]
	public void ALowerRoundKeepsTheBestAndRewardsComeAtTheirThresholds() {
		DragolaBatterScene scene = Play<DragolaBatterScene>("level1-1");
		scene.rewardScore1 = 20;
		// The reward coins wait hidden in the scene.
		scene.coin1.SetActive(false);
		scene.coin2.SetActive(false);
		Bat(scene, 8);
		Assert.True(scene.coin1.activeSelf);
		Assert.False(scene.coin2.activeSelf);
		Bat(scene, 4);
		Assert.Equal(7, SoManyMe.Preference.profile.previousDragolaBatterScore);
		Assert.Equal(22, SoManyMe.Preference.profile.bestDragolaBatterScore);
		// The big-score achievement keeps the best score reached.
		Assert.Equal(22, SoManyMe.Preference.profile.GetAchievementStatus(27) & 127);
	}
}
