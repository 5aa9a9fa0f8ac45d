using SoManyMe;
using UnityEngine;
using Xunit;

public class LevelTests : Fresh {

	public LevelTests() {
		// The profile and the session outlive a scene: each test starts a new player.
		Preference.config = null;
		Preference.profile = null;
		// The saves go under the documents folder, which a user's home holds.
		System.IO.Directory.CreateDirectory(System.IO.Path.Combine(home, "Documents"));
		GameSession.GetInstance().hasIntro = false;
	}

	/// Level 1-1 with the named scripts placed; the title overlay dismissed by a key.
	static void Begin(params string[] with) {
		Stage.Start("level1-1", with);
		Stage.Wait(1f);
		Stage.Press(KeyCode.Return);
		Stage.Wait(4f);
	}

	static T Find<T>() where T : Object {
		return (T)Object.FindObjectOfType(typeof(T));
	}

	static void Walk(KeyCode key, float seconds) {
		Input.SetKey(key, true);
		Stage.Wait(seconds);
		Input.SetKey(key, false);
	}

	[Fact]
	public void J29_CameraFollowsTheLeaderIntoARoom() {
		Begin("RoomEntrance");
		RoomEntrance entrance = Find<RoomEntrance>();
		entrance.transform.position = new Vector3(8f, 0f, 0f);
		entrance.room.bounds = new Rect(0f, -5f, 30f, 20f);
		float before = Camcorder.current.transform.position.x;
		Walk(KeyCode.RightArrow, 2f);
		Stage.Wait(1f);
		Assert.Equal(entrance.room.bounds, Camcorder.current.roomBounds);
		Assert.True(Camcorder.current.transform.position.x > before + 5f, "camera at " + Camcorder.current.transform.position + " leader at " + World.current.fargo.transform.position);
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
	public void J31_KeycardCarriedToItsSlotPowersTheDevice() {
		Begin("Keycard", "KeyPad");
		Keycard card = Find<Keycard>();
		card.SetPosition(new Vector3(5f, 0.5f, 0f));
		KeyPad pad = Find<KeyPad>();
		pad.keyTrigger.transform.position = new Vector3(12f, 0.5f, 0f);
		Walk(KeyCode.RightArrow, 2f);
		Stage.Wait(2f);
		Assert.Same(card, pad.keyTrigger.key);
		Assert.Equal(1f, pad.battery.output.value);
	}

	[Fact]
	public void J32_FloorSwitchPressedPowersItsDevice() {
		Begin("FloorSwitch");
		FloorSwitch lever = Find<FloorSwitch>();
		lever.transform.position = new Vector3(2f, 0.5f, 0f);
		Stage.Frames(2);
		Stage.Press(KeyCode.UpArrow);
		Stage.Wait(1.5f);
		Assert.Equal(1f, lever.battery.output.value);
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
}
