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

	[Fact]
	public void J41_TankieTurretScoreCountsAndResetStoresBest() {
		TankieTurretScene scene = Play<TankieTurretScene>("level1-1");
		scene.turret.trigger.PressButton();
		// The fire key shoots a rocket from the scene's pool, once a second, at the watchers that come; the rockets land
		// and go back to the pool.
		System.Predicate<Object> flying = r => ((Component)r).gameObject.activeInHierarchy;
		// Left raises the barrel, and its rocket flies out steeper than the first aim's 45 degrees.
		Input.SetKey(KeyCode.LeftArrow, true);
		Stage.Wait(1f);
		Input.SetKey(KeyCode.LeftArrow, false);
		Stage.Press(KeyCode.D);
		TankieTurretRocket rocket = (TankieTurretRocket)System.Array.Find(Object.FindObjectsOfType(typeof(TankieTurretRocket)), flying);
		Assert.True(rocket.velocity.y > rocket.velocity.x + 1f);
		for (int i = 0; i < 60 && scene.turretBooth.score < 10; i++) {
			Stage.Wait(1f);
			Stage.Press(KeyCode.D);
		}
		Stage.Wait(2.5f);
		Assert.DoesNotContain(Object.FindObjectsOfType(typeof(TankieTurretRocket)), flying);
		// More watchers than the pool holds: the shot ones go back to it.
		int score = scene.turretBooth.score;
		Assert.InRange(score, 10, 12);
		Assert.Equal(score.ToString(), scene.turretBooth.scoreLabel.text);
		World.current.ResetLevel();
		Stage.Wait(3f);
		// The leader is back at the score booth, which lights up with the record.
		Assert.Equal(score.ToString(), scene.scoreBooth.scoreLabel.text);
		// Committed: read back from the file.
		SoManyMe.Preference.RestoreProfile(SoManyMe.Preference.profile);
		Assert.Equal(score, SoManyMe.Preference.profile.previousTankieTurretScore);
		Assert.Equal(score, SoManyMe.Preference.profile.bestTankieTurretScore);
	}

	[Fact]
	public void J42_FlappyBomberScoreCountsAndResetStoresBest() {
		FlappyBomberScene scene = Play<FlappyBomberScene>("level1-1");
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
		// One flap and a crash, which hands the dead bomber back from the pool: it waits riderless while the leader
		// jumps, free to board for a third round.
		Stage.Press(KeyCode.Space);
		Stage.Wait(5f);
		Stage.Press(KeyCode.Space);
		Stage.Wait(3f);
		scene.bomber.trigger.PressButton();
		Stage.Wait(2f);
		Assert.Same(scene.bomber, World.current.player);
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
		// The reward coins and the score booth's ui wait hidden in the scene.
		Assert.False(scene.coin1.activeSelf);
		Assert.False(scene.scoreBooth.ui.activeSelf);
		Bat(scene, 13);
		Assert.True(scene.coin1.activeSelf);
		Assert.False(scene.coin2.activeSelf);
		// Walking back, the leader passes the score booth, which lights up with the record, and picks up the reward coin.
		Input.SetKey(KeyCode.LeftArrow, true);
		Stage.Wait(0.5f);
		Assert.True(scene.scoreBooth.ui.activeSelf);
		Assert.Equal("54", scene.scoreBooth.scoreLabel.text);
		Stage.Wait(0.7f);
		Input.SetKey(KeyCode.LeftArrow, false);
		Assert.Equal(1, SoManyMe.Preference.profile.coins);
		Bat(scene, 4);
		Assert.Equal(7, SoManyMe.Preference.profile.previousDragolaBatterScore);
		Assert.Equal(54, SoManyMe.Preference.profile.bestDragolaBatterScore);
		// The big-score achievement keeps the best score reached.
		Assert.Equal(54, SoManyMe.Preference.profile.GetAchievementStatus(27) & 127);
	}
}
