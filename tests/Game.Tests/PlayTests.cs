using System.IO;
using SoManyMe;
using UnityEngine;
using Xunit;

/// Play in a level: the leader, its followers, the stones, the fruits and the checkpoints.
public class PlayTests : Fresh {

	public PlayTests() {
		// The session's intro flag outlives a scene: each test is a new run.
		GameSession.GetInstance().hasIntro = false;
	}

	/// Starts a level as the Player does and hides the start booth with a key.
	static World Play(string scene, params string[] with) {
		Stage.Start(scene, with);
		Stage.Wait(1f);
		Stage.Press(KeyCode.Return);
		Stage.Wait(4f);
		return World.current;
	}

	static void Hold(KeyCode key, float seconds) {
		Input.SetKey(key, true);
		Stage.Wait(seconds);
		Input.SetKey(key, false);
	}

	static Fargo Follower() {
		foreach (Fargo f in Object.FindObjectsOfType(typeof(Fargo))) {
			if (f != World.current.fargo) {
				return f;
			}
		}
		return null;
	}

	[Fact]
	public void J24_WorldSpawnsTheFamilyAndPoolsAgents() {
		World world = Play("level1-2");
		Assert.Equal(2, Bridge.shared.totalFargos);
		Assert.Equal(2, Object.FindObjectsOfType(typeof(Fargo)).Length);
		// Start loads one block stone into the pool; a spawn takes it and a despawn gives it back.
		Assert.Equal(1, world.CountUnusedAgent(Family.BLOCK_STONE));
		Agent stone = world.SpawnAgent(Family.BLOCK_STONE, new Vector3(5f, 0f, 0f), Quaternion.identity);
		Assert.Equal(0, world.CountUnusedAgent(Family.BLOCK_STONE));
		world.DespawnAgent(stone);
		Stage.Wait(1.5f);
		Assert.Equal(1, world.CountUnusedAgent(Family.BLOCK_STONE));
		Assert.Same(stone, world.SpawnAgent(Family.BLOCK_STONE, Vector3.zero, Quaternion.identity));
	}

	[Fact]
	public void J25_LeaderWalksAndJumpsAndTheFollowerReplaysIt() {
		World world = Play("level1-2");
		Fargo leader = world.fargo, follower = Follower();
		Hold(KeyCode.RightArrow, 1f);
		Assert.InRange(leader.body.position.x, 7f, 9f);
		Assert.InRange(follower.body.position.x, leader.body.position.x - 2f, leader.body.position.x - 0.5f);
		Stage.Press(KeyCode.Space);
		Stage.Frames(10);
		Assert.True(leader.body.position.y > 1f);
		Assert.True(follower.body.position.y < leader.body.position.y - 0.5f);
		Stage.Wait(2f);
		Assert.InRange(leader.body.position.y, -0.1f, 0.1f);
		Assert.Equal(leader.body.position.x, follower.body.position.x, 1);
	}

	[Fact]
	public void J26_CastTurnsTheLeaderToStoneAndRecallBringsItBack() {
		World world = Play("level1-2", "StoneBreaker");
		Fargo first = world.fargo;
		Stage.Press(KeyCode.D);
		Stone stone = (Stone)Object.FindObjectOfType(typeof(BlockStone));
		Assert.Equal(first.characterKey, stone.characterKey);
		Assert.NotEqual(first.characterKey, world.fargo.characterKey);
		Assert.Equal(1, Bridge.shared.totalFargos);
		Stage.Press(KeyCode.DownArrow);
		Assert.False(stone.gameObject.activeSelf);
		Assert.Equal(2, Bridge.shared.totalFargos);
		Assert.Equal(first.characterKey, Bridge.shared.fargoCharacterKeys[1]);
		// A stone cast on the breaker's trigger breaks with one blast.
		Hold(KeyCode.LeftArrow, 0.33f);
		Stage.Press(KeyCode.D);
		Stage.Frames(3);
		Assert.Equal(1, world.CountUnusedAgent(Family.FX_ROCK_BOMB));
	}

	[Fact]
	public void J27_TheLeaderTakesTheFruitAndCastsItsStone() {
		World world = Play("level1-2", "Jelly");
		Hold(KeyCode.LeftArrow, 0.4f);
		Assert.Equal(1, world.fargo.jelly.jellySkill);
		Assert.StartsWith("Dave-Red", world.fargo.costume.name);
		Stage.Press(KeyCode.D);
		Assert.NotNull(Object.FindObjectOfType(typeof(SpringStone)));
	}

	[Fact]
	public void J28_DeathRespawnsTheFamilyAtTheCheckpointAndRewinds() {
		World world = Play("level1-2", "Checkpoint", "FloorSwitch");
		Device device = ((FloorSwitch)Object.FindObjectOfType(typeof(FloorSwitch))).battery.output;
		Hold(KeyCode.LeftArrow, 0.35f);
		Stage.Press(KeyCode.UpArrow);
		Assert.True(device.powered);
		Hold(KeyCode.RightArrow, 1f);
		Stage.Press(KeyCode.D);
		world.fargo.OnDead();
		Stage.Wait(0.9f);
		Assert.Equal(1f, world.curtain.GetColor().a, 2);
		Stage.Wait(1f);
		Assert.Equal(2, Bridge.shared.totalFargos);
		Assert.Null(Object.FindObjectOfType(typeof(Stone)));
		Assert.InRange(world.fargo.body.position.x, -0.1f, 0.1f);
		Assert.False(device.powered);
	}

	/// Casts the leader's stone in a level started with the intro already shown, the leader holding a fruit of that kind.
	static string Cast(string scene, Jelly.Skill? fruit) {
		Stage.Start(scene, fruit == null ? new string[0] : new[] { "Jelly" });
		if (fruit != null) {
			// A fruit of that kind, as a scene holds it, under the leader.
			Jelly placed = (Jelly)Object.FindObjectOfType(typeof(Jelly));
			placed.skill = fruit.Value;
			Object.Instantiate(placed.gameObject, World.current.fargo.body.position, Quaternion.identity);
			placed.gameObject.SetActive(false);
		}
		Stage.Frames(2);
		Stage.Press(KeyCode.D);
		Stone stone = (Stone)Object.FindObjectOfType(typeof(Stone));
		return stone == null ? null : stone.GetType().Name;
	}

	[Fact]
	public void TheFruitChoosesTheStoneKind() {
		GameSession.GetInstance().hasIntro = true;
		Assert.Equal("BlockStone", Cast("level1-2", null));
		Assert.Equal("SpringStone", Cast("level1-2", Jelly.Skill.Spring));
		Assert.Equal("MoonStone", Cast("level1-2", Jelly.Skill.Moon));
		Assert.Equal("BalloonStone", Cast("level1-2", Jelly.Skill.Balloon));
		// With the unstable body a plain stone is an unstable one; a fruit's stone stays its own.
		Preference.profile.SetArtifactStatus(Artifact.UNSTABLE_BODY, 6);
		Assert.Equal("UnstableStone", Cast("level1-2", null));
		Assert.Equal("SpringStone", Cast("level1-2", Jelly.Skill.Spring));
		// A lone Fargo has no one to lead after it: nothing is cast.
		Assert.Null(Cast("level1-1", null));
		Assert.NotNull(World.current.fargo);
	}

	[Fact]
	public void StartingFargoCountComesFromFriendsAndTheLevel() {
		Preference.RestorePreference();
		Stage.Start("level1-1");
		Assert.Equal(1, Bridge.shared.totalFargos);
		Preference.profile.AcquireLevelFriend(Level.LVL_1_1, 0);
		Stage.Start("level1-1");
		Assert.Equal(2, Bridge.shared.totalFargos);
		// From the third level of a chapter: the level's base plus its friends, at most the chapter's friends + 1, at least 3.
		Stage.Start("level1-3");
		Assert.Equal(3, Bridge.shared.totalFargos);
		for (int i = 0; i < 3; i++) {
			Preference.profile.AcquireLevelFriend(Level.LVL_1_2, i);
		}
		Preference.profile.AcquireLevelFriend(Level.LVL_1_3, 0);
		Stage.Start("level1-3");
		Assert.Equal(4, Bridge.shared.totalFargos);
		// A level that the table does not list: the chapter's friends + 1, raised to its totalFargos.
		Stage.Start("level5-Credit");
		Assert.Equal(3, World.current.countFargos);
	}

	[Fact]
	public void FruitsHeldAtTheCheckpointComeBackAfterDeath() {
		World world = Play("level1-2", "Jelly", "Checkpoint");
		Hold(KeyCode.LeftArrow, 0.4f);
		Stage.Press(KeyCode.D);
		Assert.Null(world.fargo.jelly);
		world.fargo.OnDead();
		Stage.Wait(2f);
		Assert.Equal(1, world.fargo.jelly.jellySkill);
		Assert.StartsWith("Dave-Red", world.fargo.costume.name);
	}
}
