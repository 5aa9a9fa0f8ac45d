using SoManyMe;
using UnityEngine;
using Xunit;

public class LevelTests : Fresh {

	public LevelTests() {
		// The session outlives a scene: each test starts a new player.
		GameSession.GetInstance().hasIntro = false;
	}

	static void Walk(KeyCode key, float seconds) {
		Input.SetKey(key, true);
		Stage.Wait(seconds);
		Input.SetKey(key, false);
	}

	[Fact]
	public void J29_CameraFollowsTheLeaderIntoARoom() {
		Begin("RoomEntrance", "CameraWall");
		RoomEntrance entrance = Find<RoomEntrance>();
		float before = Camcorder.current.transform.position.x;
		// The leader steps back through the entrance at the level's start into the room ahead of it.
		Walk(KeyCode.LeftArrow, 0.5f);
		Walk(KeyCode.RightArrow, 2.5f);
		Stage.Wait(1f);
		Assert.Equal(entrance.room.bounds, Camcorder.current.roomBounds);
		Assert.True(Camcorder.current.transform.position.x > before + 5f, "camera at " + Camcorder.current.transform.position + " leader at " + World.current.fargo.transform.position);
		// The camera keeps to the room, and its walls keep the leader inside the room's view.
		Walk(KeyCode.RightArrow, 4f);
		Assert.InRange(World.current.fargo.transform.position.x, 25f, 30f);
		Assert.True(Camcorder.current.transform.position.x < 25f, "camera at " + Camcorder.current.transform.position);
	}

	[Fact]
	public void J30_CoinIsCollected() {
		Begin("CoinItem");
		CoinItem coin = Find<CoinItem>();
		coin.transform.position = new Vector3(5f, 0.5f, 0f);
		Walk(KeyCode.RightArrow, 1f);
		Stage.Wait(2f);
		Assert.Equal(1, Preference.profile.coins);
		Assert.False(coin.gameObject.activeSelf);
	}

	[Fact]
	public void J30_ATouchedBubbleFliesToItsCoinAndTheCoinAppears() {
		Begin("BubbleCoinItem");
		BubbleCoinItem bubble = Find<BubbleCoinItem>();
		bubble.transform.position = new Vector3(5f, 0.5f, 0f);
		Assert.False(bubble.bonusCoin.gameObject.activeInHierarchy);
		Walk(KeyCode.RightArrow, 1f);
		Stage.Wait(1.5f);
		Assert.False(bubble.gameObject.activeSelf);
		Assert.True(bubble.bonusCoin.gameObject.activeInHierarchy);
	}

	[Fact]
	public void J31_KeycardCarriedToItsSlotPowersTheDevice() {
		Begin("Keycard", "KeyPad");
		Keycard card = Find<Keycard>();
		// Dropped above the floor, the key falls onto it.
		card.SetPosition(new Vector3(5f, 3f, 0f));
		Stage.Wait(1f);
		Assert.InRange(card.transform.position.y, 0f, 1f);
		KeyPad pad = Find<KeyPad>();
		pad.keyTrigger.transform.position = new Vector3(12f, 0.5f, 0f);
		Walk(KeyCode.RightArrow, 2f);
		Stage.Wait(2f);
		Assert.Same(card, pad.keyTrigger.key);
		Assert.Equal(1f, pad.battery.output.value);
	}

	[Fact]
	public void J31_TheTeleporterCarriesTheLeaderToItsPartner() {
		Begin("Teleporter");
		Teleporter teleporter = Find<Teleporter>();
		// The leader steps back to the teleporter at the level's start and acts on it.
		Walk(KeyCode.LeftArrow, 0.3f);
		Stage.Press(KeyCode.UpArrow);
		Stage.Wait(2f);
		Assert.Equal(teleporter.target.spawnPoint.position.x, World.current.fargo.transform.position.x, 0);
	}

	[Fact]
	public void J32_FloorSwitchPressedPowersItsDevice() {
		Begin("FloorSwitch", "Spike");
		FloorSwitch lever = Find<FloorSwitch>();
		lever.transform.position = new Vector3(2f, 0.5f, 0f);
		Stage.Frames(2);
		Stage.Press(KeyCode.UpArrow);
		Stage.Wait(1.5f);
		Assert.Equal(1f, lever.battery.output.value);

		// The leader that walks into a spike dies, and the level resets.
		Find<Spike>().transform.position = new Vector3(5f, 0f, 0f);
		Walk(KeyCode.RightArrow, 1f);
		Assert.True(World.current.isResettingLevel);
	}

	[Fact]
	public void J32_APoweredFanBlowsTheLeaderAlong() {
		Begin("WindFan");
		// The leader steps back onto the plate at the fan's foot, in its wind; the device charges in a second, then the
		// fan blows the leader along.
		Walk(KeyCode.LeftArrow, 0.3f);
		float x = World.current.fargo.transform.position.x;
		Stage.Wait(0.5f);
		Assert.Equal(x, World.current.fargo.transform.position.x, 1);
		Stage.Wait(2f);
		Assert.True(World.current.fargo.transform.position.x > x + 1f, "leader at " + World.current.fargo.transform.position);
	}

	[Fact]
	public void J33_AllCheckersOnTurnTheLeaderIntoADinosaur() {
		Begin("Transformer");
		Transformer station = Find<Transformer>();
		station.transform.position = new Vector3(20f, 0f, 0f);
		station.checkers[0].transform.position = new Vector3(2f, 0.5f, 0f);
		Stage.Wait(1f);
		Assert.IsType<Dragola>(World.current.player);
		Assert.True(World.current.fargo == null);
	}

	[Fact]
	public void J33_TheLeaderBoardsATankieAndDrivesIt() {
		Begin("Tankie");
		Tankie tank = Find<Tankie>();
		Stage.Press(KeyCode.UpArrow);
		Stage.Wait(1f);
		Assert.Same(tank, World.current.player);
		Walk(KeyCode.RightArrow, 1f);
		Assert.True(tank.transform.position.x > 5f, "tank at " + tank.transform.position);
	}

	/// Level 1-1 with the monster placed at x while the title shows; the title dismissed by a key.
	static T Placed<T>(float x) where T : Component {
		Stage.Start("level1-1", typeof(T).Name);
		T monster = Find<T>();
		monster.transform.position = new Vector3(x, 0f, 0f);
		Stage.Wait(1f);
		Stage.Press(KeyCode.Return);
		Stage.Wait(4f);
		return monster;
	}

	[Fact]
	public void J34_HoundSeesTheLeaderAndBitesIt() {
		// Placed out of sight while the title shows, then near the leader.
		Hound hound = Placed<Hound>(40f);
		hound.transform.position = new Vector3(3.5f, 0f, 0f);
		// It hops, at the speeds that the editor works out from its hop heights.
		float top = 0f;
		for (int i = 0; i < 30; i++) {
			Stage.Frames(1);
			top = Mathf.Max(top, hound.transform.position.y);
		}
		Assert.True(top > 0.3f, "hound hopped to " + top);
		Assert.NotNull(Object.FindObjectOfType(typeof(Emoticon)));
		Assert.Equal(Agent.FACE_LEFT, hound.cockpit.face);
		Assert.True(hound.transform.position.x < 3.4f, "hound at " + hound.transform.position);
		Stage.Wait(0.5f);
		Assert.True(World.current.isResettingLevel);
	}

	[Fact]
	public void J34_AVillagerWithTheRifleModShootsTheLeader() {
		Villager villager = Placed<Villager>(40f);
		// The rifle switched on, as the pause screen's artifacts do.
		Preference.profile.SetArtifactStatus(Artifact.NINTH_RIFLE, Artifact.IN_INVENTORY_ON);
		Bridge.shared.ReloadMods();
		villager.transform.position = new Vector3(9f, 0f, 0f);
		Stage.Wait(1.5f);
		Assert.True(World.current.isResettingLevel);
	}

	[Fact]
	public void J34_TheLeaderLandingOnAMonsterKillsIt() {
		// The hound hops at the leader that comes near, and the leader's jump lands on it.
		Hound hound = Placed<Hound>(8.5f);
		Input.SetKey(KeyCode.RightArrow, true);
		Stage.Press(KeyCode.Space);
		Stage.Wait(0.8f);
		Input.SetKey(KeyCode.RightArrow, false);
		Stage.Wait(0.7f);
		Assert.False(hound.IsAlive());
		Assert.False(World.current.isResettingLevel);
	}

	[Fact]
	public void J34_ASpawnersHoundWalksAtTheLeader() {
		// The spawned hound stands ahead of the spawner's gate, a bot, and hops at the leader that comes near.
		Begin("MonsterSpawner");
		Walk(KeyCode.RightArrow, 0.7f);
		Stage.Wait(0.3f);
		Assert.True(Find<Hound>().transform.position.x < 7f, "hound at " + Find<Hound>().transform.position);
	}

	[Fact]
	public void J34_TrooperSeesTheLeaderAndShoots() {
		// Placed out of range while the title shows, then in sight of the leader.
		Trooper trooper = Placed<Trooper>(40f);
		Assert.False(World.current.isResettingLevel);
		trooper.transform.position = new Vector3(6f, 0f, 0f);
		// A scan that found nothing rests for up to a second; the shot leader's reset runs 1.5 s.
		Stage.Wait(1.25f);
		Assert.True(World.current.isResettingLevel);
	}

	[Fact]
	public void J35_WormRunsItsTrack() {
		Stage.Start("level1-1", "Worm");
		Worm worm = Find<Worm>();
		Stage.Wait(1f);
		// 6 units a second along the straight from x=4 to x=14.
		Assert.Equal(10f, worm.nodes[0].body.position.x, 1);
		// The title dismissed, the leader jumps on from beside the track as the worm comes round, and rides it along.
		Stage.Press(KeyCode.Return);
		Stage.Wait(4f);
		for (int i = 0; i < 120 && (worm.value < 5f || worm.value > 5.2f); i++) {
			Stage.Frames(1);
		}
		Input.SetKey(KeyCode.RightArrow, true);
		Stage.Press(KeyCode.Space);
		Walk(KeyCode.RightArrow, 0.5f);
		Stage.Wait(0.6f);
		Assert.Equal(WormTrack.STATE_ON_WORM, World.current.fargo.motor.vectorState);
		float at = World.current.fargo.transform.position.x;
		Stage.Wait(0.5f);
		Assert.True(World.current.fargo.transform.position.x > at + 2f, "leader at " + World.current.fargo.transform.position);

		// A sky worm track's worm runs it too.
		Stage.Start("level1-1", "SkyWormTrack");
		SkyWormTrack sky = Find<SkyWormTrack>();
		Assert.Equal(10f, sky.GetLength());
		Stage.Wait(1f);
		Assert.Equal(6f, sky.worms[0].nodes[0].body.position.x, 1);
	}

	[Fact]
	public void WormTrackProgressEncodesWaypointSectionAndFraction() {
		Stage.Start("level1-1", "WormTrack");
		WormTrack track = Find<WormTrack>();
		Assert.Equal(120.5f, track.GetProgress(5f), 3);
		Assert.Equal(121f, track.GetProgress(10f), 3);
		Assert.Equal(0f, track.GetProgress(11f));
		Assert.Equal(new Vector3(5f, 0f, 0f), track.GetPoint(120.5f, track.GetRotation(120.5f)));
		Assert.Equal(Quaternion.identity, track.GetRotation(0f));
	}

	[Fact]
	public void DeviceValuesFollowPowerByMode() {
		Stage.Start("level1-1", "Device");
		Device device = Find<Device>();
		device.chargeSpeed = 2f;
		Stage.Frames(1);
		device.SetPower(true);
		Stage.Wait(0.25f);
		Assert.Equal(0.5f, device.value, 1);
		Stage.Wait(0.5f);
		Assert.Equal(1f, device.value);
		device.SetPower(false);
		Stage.Wait(1f);
		Assert.Equal(0f, device.value);

		device.mode = Device.DeviceMode.Digital;
		device.SetPower(true);
		Assert.Equal(1f, device.value);

		device.mode = Device.DeviceMode.PingPong;
		device.SetPower(true);
		Stage.Wait(0.75f);
		Assert.Equal(0.5f, device.value, 1);

		device.mode = Device.DeviceMode.ZeroLinear;
		device.SetPower(false);
		Stage.Frames(1);
		device.SetPower(true);
		Stage.Wait(1f);
		Assert.Equal(0f, device.value);
	}

	[Fact]
	public void J37_ATurretsRocketFliesAndKillsTheLeader() {
		Stage.Start("level1-1", "RocketTurret");
		Find<RocketTurret>().transform.position = new Vector3(-8f, 0f, 0f);
		// Its first round goes out after its delay, while the title shows.
		Stage.Wait(2.1f);
		SmallRocket rocket = Find<SmallRocket>();
		float x = rocket.transform.position.x;
		Stage.Wait(0.2f);
		Assert.True(rocket.transform.position.x > x + 1f, "rocket at " + rocket.transform.position);
		Stage.Wait(1f);
		Assert.True(World.current.isResettingLevel);
		Assert.False(rocket.gameObject.activeSelf);
	}

	/// The title dismissed, the leader inside the spore casts and sneezes instead: it stays the leader.
	static Fargo Sneeze() {
		Stage.Wait(1f);
		Stage.Press(KeyCode.Return);
		Stage.Wait(4f);
		Fargo leader = World.current.fargo;
		Stage.Press(KeyCode.D);
		Assert.Same(leader, World.current.fargo);
		return leader;
	}

	[Fact]
	public void J36_InsideASporeTheLeaderSneezesInsteadOfCasting() {
		Stage.Start("level1-2", "RageSpore");
		RageSpore spore = Find<RageSpore>();
		Fargo leader = Sneeze();
		Assert.Null(Object.FindObjectOfType(typeof(BlockStone)));
		Stage.Wait(0.5f);
		spore.transform.position = new Vector3(20f, 0.5f, 0f);
		Stage.Press(KeyCode.D);
		Assert.NotSame(leader, World.current.fargo);
	}

	[Fact]
	public void AFruitFedToTheShadyPlantContractsItsSporeAndTheLeaderCastsAgain() {
		Stage.Start("level1-2", "ShadyPlant", "Keycard");
		ShadyPlant plant = Find<ShadyPlant>();
		Find<Keycard>().transform.position = new Vector3(4f, 0f, 0f);
		Fargo leader = Sneeze();
		// The leader picks the fruit up and carries it back to the plant, which takes it: its fume stops, its spore contracts.
		Walk(KeyCode.RightArrow, 0.6f);
		Walk(KeyCode.LeftArrow, 1.2f);
		Assert.True(plant.HasFruit());
		Stage.Wait(4f);
		Walk(KeyCode.RightArrow, 0.6f);
		Stage.Press(KeyCode.D);
		Assert.NotSame(leader, World.current.fargo);
	}
}
