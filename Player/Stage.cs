// The host's side of the engine: the build order of scenes, the scene loader that builds each scene's root
// objects as the scene files would hold them, the Resources table, and --with placement. Scripts are named by
// type name, as a scene names them, so a script that is not in the build yet is left out of its scene.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Stage {

	static readonly Assembly sGame = typeof(LevelAttributes).Assembly;
	/// The engine's serializer filling a new object's fields, as it fills a list's entries.
	static readonly MethodInfo sSerialize = typeof(GameObject).Assembly.GetType("UnityEngine.Cloning").GetMethod("FillSerialized", BindingFlags.NonPublic | BindingFlags.Static);
	static readonly List<string> sMissing = new List<string>();
	/// The scenes' own script objects, where the code implies them.
	static readonly Dictionary<string, string[]> sSceneScripts = new Dictionary<string, string[]> {
		{ "prelude", new[] { "IntroBooth", "PreludeBooth", "ButterflyScene", "WaterfallScene@120" } },
		{ "island", new[] { "IslandScene" } },
		{ "intro1", new[] { "Intro1" } },
		{ "intro4", new[] { "Intro4" } },
		// The blacksmith's scene before the home, which points it at the home's gate and transformer scene.
		{ "home", new[] { "BlacksmithScene@46", "Home" } },
		{ "castlelobby", new[] { "CastleLobby", "BonusGateBooth" } },
		{ "level4-end", new[] { "DuffonDefeatScene@10" } },
		{ "level5-Credit", new[] { "CreditScene" } },
		{ "level5-Ending", new[] { "LavaEndScene" } },
	};
	/// The scene's one object of each of these types, which other objects point at rather than hold their own.
	static readonly string[] sShared = { "World", "Camcorder", "Turntable", "Bridge", "LevelAttributes" };
	static readonly Dictionary<string, int> sCounts = new Dictionary<string, int> { { "Home.gates", 5 }, { "BonusGate.eyes", 2 }, { "PreludeBooth.sprites", 4 }, { "BossBooth.icons", 5 }, { "CastleLobby.gates", 20 }, { "CreditScene.explosions", 3 },
		// The pause screens' rows, buttons and icons: a window of rows, one button a pause costume, a chapter's levels.
		{ "AbilityBooth.rows", 8 }, { "ShopBooth.rows", 8 }, { "AppearanceBooth.characterButtons", 8 },
		{ "AppearanceBooth.costumeButtons", SoManyMe.Costume.GetTotalPauseCostumes() }, { "MapBooth.levelIcons", 8 },
		{ "MapCloud.states", 2 }, { "MapCloud.renderers", 1 }, { "TankieTurretScene.pool", 20 }, { "WormTrack.waypoints", 2 }, { "FobanBattleScene.teslaCoils", 4 },
		{ "FobanIntroScene.teslaCoils", 4 }, { "FobanIntroScene.lava", 4 },
		// A worm has its body node however deep it sits (the worm that a placed track lists).
		{ "Worm.nodes", 1 }, { "RageSpore.states", 1 }, { "FargoTank.prisoners", 3 }, { "DuffonMainScene.chaseWaypoints", 4 }, { "DuffonFinalBattleScene.waypoints", 1 },
		// A spore catches what comes within one of its particles, however deep it sits (a scene's flower's).
		{ "RageSpore.particles", 1 },
		// The question stage holds three stations (one asks the opening question, the others random ones).
		{ "BonusQuestionScene.controllers", 3 },
		// A question station shows three choices, A to C, each a label with its body, an answer point, and a right or wrong object there.
		{ "BonusQuestionScene.choiceLabels", 3 }, { "BonusQuestionScene.choiceLabelBodies", 3 }, { "BonusQuestionController.answerPoints", 3 },
		{ "BonusQuestionController.correctChoices", 3 }, { "BonusQuestionController.wrongChoices", 3 },
		// A warp gate holds its level's two coins and shows each in an eye.
		{ "BonusWarpGate.coins", 2 }, { "BonusWarpGate.eyes", 2 },
		// The end gate banks its level's two coins, as the warp gate holds them (BonusEndGate.AddAcquiredCoins).
		{ "BonusEndGate.coins", 2 },
		{ "LavaChaseScene.chaseWaypoints", 2 }, { "LavaEndScene.islandExplosions", 3 }, { "LavaEndScene.fargoLeftRunners", 2 }, { "LavaEndScene.fargoRightRunners", 2 },
		{ "TankieBeam.beamRenderer", 1 },
		// The Juggernaut's arena: up to block 25 that a crate breaks (JuggernautBattleScene.cs:226), up to five missiles
		// a volley (3 + 1 + 1, :726), waypoints along the boss's walk both ways.
		{ "JuggernautBattleScene.blocks", 26 }, { "JuggernautBattleScene.missiles", 5 },
		{ "JuggernautBattleScene.leftWaypoints", 4 }, { "JuggernautBattleScene.rightWaypoints", 4 },
		{ "LavaEndScene.meRandomSound", 1 },
		{ "Foban.colliders", 1 } };
	/// Layout values that the editor sets and the code steps by (a segment's width, a worm track's baked length), by script and field.
	static readonly Dictionary<string, object> sValues = new Dictionary<string, object> { { "EndlessSegment.width", 20f }, { "WormTrack.mLength", 10f },
		// A worm track's floor, where a motor's centre stands on the ground beside it (one radius up), and its ceiling,
		// where it rides on the worm's back, two units higher.
		{ "WormTrack.floorOffset", 1f }, { "WormTrack.ceilingOffset", 3f },
		// The prefabs' speeds; a wind's particle rate and speed; a rocket's masks see the monsters (9) it hits, and
		// the leader (10), whose hits both the villagers' and the turrets' rockets hand on.
		{ "Tankie.runSpeed", 8f }, { "SmallRocket.speed", 10f }, { "CommandoRocket.speed", 20f }, { "JuggernautMissile.speed", 10f },
		{ "WindParticleController.rateFactor", 10f }, { "WindParticleController.moveSpeed", 5f },
		{ "SmallRocket.collisionMask", (LayerMask)(1 << 8 | 1 << 9 | 1 << World.BLOCK_LAYER) }, { "SmallRocket.handlerMask", (LayerMask)(1 << 9 | 1 << 10) },
		{ "CommandoRocket.collisionMask", (LayerMask)(1 << 8 | 1 << 9 | 1 << World.BLOCK_LAYER) }, { "CommandoRocket.handlerMask", (LayerMask)(1 << 9 | 1 << 10) },
		// The turret game's rockets see and blow up the watchers (9) that it sends.
		{ "TankieTurretRocket.collisionMask", (LayerMask)(1 << 8 | 1 << 9 | 1 << World.BLOCK_LAYER) }, { "TankieTurretRocket.handlerMask", (LayerMask)(1 << 9) },
		// The Juggernaut's missiles break the arena's blocks and hit the leader (JuggernautMissile.cs:126); its rocket hits
		// the leader, and batted back the boss (JuggernautRocket.cs:58); a dropped crate smashes what it meets
		// (JuggernautCrate.cs:174).
		{ "JuggernautMissile.collisionMask", (LayerMask)(1 << 8 | 1 << World.BLOCK_LAYER | 1 << World.BREAKABLE_BLOCK_LAYER) },
		{ "JuggernautMissile.handlerMask", (LayerMask)(1 << 10 | 1 << World.BREAKABLE_BLOCK_LAYER) },
		{ "JuggernautRocket.playerCollisionMask", (LayerMask)(1 << 8 | 1 << 10 | 1 << World.BLOCK_LAYER) }, { "JuggernautRocket.bossCollisionMask", (LayerMask)(1 << 8 | 1 << 9) },
		{ "JuggernautRocket.handlerMask", (LayerMask)(1 << 9 | 1 << 10) },
		{ "JuggernautCrate.collisionMask", (LayerMask)(1 << 8 | 1 << 9 | 1 << 10 | 1 << World.BLOCK_LAYER | 1 << World.BREAKABLE_BLOCK_LAYER) },
		// The bomber's bombs see the monsters and bosses (9) and hit them.
		{ "BomberRocket.collisionMask", (LayerMask)(1 << 8 | 1 << 9 | 1 << World.BLOCK_LAYER) }, { "BomberRocket.handlerMask", (LayerMask)(1 << 9) },
		// Foban's fireballs see the boss's body (9), which hands them on, as the rockets do; its body parts take rockets.
		{ "FobanFireBall.collisionMask", (LayerMask)(1 << 8 | 1 << 9 | 1 << World.BLOCK_LAYER) }, { "FobanFireBall.handlerMask", (LayerMask)(1 << 9 | 1 << 10) },
		{ "FobanCollider.hitRocket", true },
		// A hound in the scene (a spawner's) is a bot, as its prefab is and as the spawner leaves the ones it walks out (MonsterSpawner.cs:133).
		{ "Hound.pilot", true } };
	/// The layers that the code finds things on, by script (or a script it derives from), or by script and field for a
	/// part on an object of its own: the monsters and bosses, the rockets, the camera's walls that the motors see.
	static readonly Dictionary<string, int> sLayers = new Dictionary<string, int> { { "Monster", 9 }, { "Juggernaut", 9 }, { "Duffon", 9 }, { "Foban", 9 },
		{ "FobanCollider", 9 },
		{ "Rocket", World.AGENT_LAYER }, { "CameraWall.leftWall", 8 }, { "CameraWall.rightWall", 8 }, { "CameraWall.topWall", 8 }, { "CameraWall.bottomWall", 8 },
		// The Juggernaut arena's blocks take a crate's hit on their own layer (World.cs:23, JuggernautCrate.cs:181).
		{ "JuggernautBreakableBlock", World.BREAKABLE_BLOCK_LAYER },
		// A fruit lies on a layer of its own (see sTouches).
		{ "Jelly", 13 } };
	/// The project's layer collision matrix, by layer, where a layer touches only some: a fruit only the family, the leader
	/// (10) and the followers (11, Fargo.cs:266), whom World.OnFargoTouchJelly hands it to, as the checkpoints meant for the
	/// tank have a layer of their own (World.TANK_TRIGGER_LAYER); so a tank parked on a fruit does not set it off
	/// (OnFargoTouchJelly reads the family's leader, and a reset can have the family out).
	static readonly Dictionary<int, int[]> sTouches = new Dictionary<int, int[]> { { 13, new[] { 10, 11 } } };
	/// The bosses' bodies, as boxes on the boss (centre and size): the Juggernaut as tall as its cannons, Duffon around
	/// its middle two units above its feet, where its path starts.
	static readonly Dictionary<string, Bounds> sBodies = new Dictionary<string, Bounds> {
		{ "Juggernaut", new Bounds(new Vector3(0f, 3.5f, 0f), new Vector3(3f, 7f, 10f)) }, { "Duffon", new Bounds(new Vector3(0f, 2f, 0f), new Vector3(4f, 4f, 10f)) } };
	/// Fields that the game itself sets as it plays (the floor a motor stands on), or that a scene leaves empty (the
	/// smoke bomb's optional bomb, a home mate's costume, which it spawns itself, HomeMate.cs:75).
	static readonly string[] sUnset = { "CharacterMotor.vectorFloor", "JuggernautDefeatScene.juggernaut", "SmokeBomb.bomb", "HomeMate.costume" };
	/// Engine parts that sit on an object of their own in the scene (a container the scene hides), by script and field.
	static readonly string[] sApart = { "FobanIntroScene.containerFlora", "FobanIntroScene.panel", "BalloonStone.passengerMotor", "CameraWall.leftWall", "CameraWall.rightWall",
		"CameraWall.topWall", "CameraWall.bottomWall" };
	/// Objects of their own at the scene's root, hidden until their script shows them (a bubble's coin, the coin that the
	/// blacksmith throws).
	static readonly string[] sLoose = { "BubbleCoinItem.bonusCoin", "BlacksmithScene.coin" };
	/// Parts that start switched off until their script turns them on (a wind's volume, a lava's until it erupts).
	static readonly string[] sOff = { "Wind.boxCollider", "Lava.collider" };
	/// The scripts that a list of a scene script holds in turn, where the code implies their kinds (the turret game's
	/// pool holds the watchers it sends and the rockets its turret fires).
	static readonly Dictionary<string, string[]> sKinds = new Dictionary<string, string[]> { { "TankieTurretScene.pool", new[] { "Watcher", "TankieTurretRocket" } },
		// A station's right answer holds the trigger that reports it.
		{ "BonusQuestionController.correctChoices", new[] { "BonusCorrectAnswerTrigger" } },
		// A spawner's monsters are hounds, the kind that patrols about the patrol point the spawner gives it (Hound.cs:302, MonsterSpawner.cs:67).
		{ "MonsterSpawner.monsters", new[] { "Hound" } },
		{ "FobanBattleScene.fireballs", new[] { "FobanFireBall" } },
		{ "JuggernautBattleScene.missiles", new[] { "JuggernautMissile" } },
		// The fight's pool of the flashes a fireball makes when the shield throws it back, an effect that times out.
		{ "FobanBattleScene.fireballReflects", new[] { "TimeoutParticle" } } };
	/// Blank children that sit away from their object, where the code aims from the object to them (the turret's barrel
	/// points from its pivot to its mouth); a list's first item, the rest 10 apart after it (a station's answers ahead of it).
	static readonly Dictionary<string, Vector3> sPlaces = new Dictionary<string, Vector3> { { "TankieTurret.turretMouth", new Vector3(1f, 1f, 0f) },
		{ "BonusQuestionController.answerPoints", new Vector3(5f, 0f, 0f) }, { "BonusQuestionController.correctChoices", new Vector3(5f, 0f, 0f) },
		{ "BonusQuestionController.wrongChoices", new Vector3(5f, 0f, 0f) },
		{ "Home.clockTower", new Vector3(-10f, 0f, 0f) },
		// A spawner's monsters stand ahead of its gate, from which the dead come back and walk to their places (MonsterSpawner.cs:117-124).
		{ "MonsterSpawner.monsters", new Vector3(8f, 0f, 0f) },
		// The high jump test's two marks, apart ahead of the Juggernaut that jumps to one and then the other.
		{ "TestJuggernautHighJump.a", new Vector3(10f, 0f, 0f) }, { "TestJuggernautHighJump.b", new Vector3(20f, 0f, 0f) },
		{ "RocketTurret.reference", new Vector3(0f, 1f, 0f) }, { "RocketTurret.mouth", new Vector3(1f, 1f, 0f) }, { "FobanFireBallTurret.target", new Vector3(10f, 0f, 0f) },
		// The turret game's watchers come from beyond its reach towards it; a mini-game's score booth stands a little behind its start.
		{ "TankieTurretScene.watcherSpawnPoint", new Vector3(40f, 0f, 0f) }, { "TankieTurretScene.watcherPatrolPoint", new Vector3(10f, 0f, 0f) },
		{ "TankieTurretScene.scoreBooth", new Vector3(-3f, 0f, 0f) }, { "FlappyBomberScene.scoreBooth", new Vector3(-3f, 0f, 0f) }, { "DragolaBatterScene.scoreBooth", new Vector3(-3f, 0f, 0f) },
		// A tank's barrel points ahead from its turret; the Juggernaut fires its rocket ahead and its missiles up from its
		// back, over its body.
		{ "Tankie.turretReference", new Vector3(0f, 1f, 0f) }, { "Tankie.turretMouth", new Vector3(1f, 1f, 0f) },
		{ "Juggernaut.rocketMouth", new Vector3(2f, 4f, 0f) }, { "Juggernaut.missileMouth", new Vector3(0f, 7f, 0f) },
		// The Juggernaut's arena beyond the entrance: the boss comes in at the right corner, walks to the left one and back,
		// turns on the slopes just inside them, stomps and falls in the middle; a crate hangs over each half.
		{ "JuggernautBattleScene.juggernaut", new Vector3(56f, 0f, 0f) }, { "JuggernautBattleScene.leftCorner", new Vector3(14f, 0f, 0f) },
		{ "JuggernautBattleScene.rightCorner", new Vector3(56f, 0f, 0f) },
		{ "JuggernautBattleScene.leftSlopeMarker", new Vector3(16f, 0f, 0f) }, { "JuggernautBattleScene.rightSlopeMarker", new Vector3(54f, 0f, 0f) },
		{ "JuggernautBattleScene.stompPoint", new Vector3(36f, 0f, 0f) }, { "JuggernautBattleScene.juggernautDiePoint", new Vector3(36f, 0f, 0f) },
		{ "JuggernautBattleScene.leftCrate", new Vector3(24f, 10f, 0f) }, { "JuggernautBattleScene.rightCrate", new Vector3(48f, 10f, 0f) },
		// The Juggernaut's flight: the boss stands ahead of the family, beyond the scene's entrance, clear of the leader its
		// body would kill, and runs off right to its flee point, near enough to reach before the run times out
		// (JuggernautFleeScene.cs:47-53).
		{ "JuggernautFleeScene.juggernaut", new Vector3(20f, 0f, 0f) }, { "JuggernautFleeScene.fleePoint", new Vector3(30f, 0f, 0f) },
		// Foban's fight: the squad gathers at Filo's stand point, clear of the lava, the commander walks apart from the
		// squad's walks; Foban stands and floats about the fireballs' target, out of the squad's reach.
		{ "FobanIntroScene.filoStandPoint", new Vector3(2f, 0f, 0f) }, { "FobanIntroScene.commander", new Vector3(-8f, 0f, 0f) },
		{ "FobanIntroScene.commanderPoint", new Vector3(-8f, 0f, 0f) }, { "FobanBattleScene.fobanPoint", new Vector3(0f, 8f, 0f) },
		{ "FobanBattleScene.foban", new Vector3(0f, 8f, 0f) }, { "FobanDefeatScene.foban", new Vector3(0f, 8f, 0f) },
		// The fight's turret stands up in the air beside Foban, off the coils' plates, which a fireball fired from the floor
		// would press (a pressure plate counts whatever enters it, PressurePlate.cs:37), its target 10 to its right, where Foban floats.
		{ "FobanBattleScene.fireTurrets", new Vector3(-10f, 8f, 0f) },
		// Foban's intro as its code walks it, beyond the fight: Flora waits right of the panel on the ledge 12 up, jumps
		// down it at (262, 12) to her rescue point and leaves along it to 244 (FobanIntroScene.cs:222, :586-597, :680-682);
		// the prisoners' tank stands on it; the family walks in to Filo's points beneath it, near the rescue point, which
		// Filo walks 12 past before he walks back to his stand point (:535, :602, an unfinished walk goes on after the
		// next), so nothing of the scene walks among the family. Foban comes out where he floats in the fight, above the
		// squad that his body would touch when the fight turns it on (:691, FobanBattleScene.cs:196).
		{ "FobanIntroScene.foban", new Vector3(0f, 8f, 0f) }, { "FobanIntroScene.flora", new Vector3(268f, 12f, 0f) },
		{ "FobanIntroScene.panel", new Vector3(266f, 12f, 0f) }, { "FobanIntroScene.floraRescuePoint", new Vector3(256f, 12f, 0f) },
		{ "FobanIntroScene.fargoTank", new Vector3(244f, 12f, 0f) }, { "FobanIntroScene.filoPoint", new Vector3(258f, 0f, 0f) },
		{ "FobanIntroScene.filoPoint2", new Vector3(260f, 0f, 0f) },
		// The volcano's second gate stands apart from the first; a gate's keyhole sits up on it, out of the leader's
		// reach, as its scene puts the key in itself.
		{ "LavaEntrance.gate2", new Vector3(20f, 0f, 0f) }, { "LavaEntranceGate.keyTrigger", new Vector3(0f, 3f, 0f) },
		// The shopkeeper stands behind its shop, off the leader's path (a monster that the leader bumps into hurts it, Monster.cs:307).
		{ "MeetShopkeeperScene.shopkeeper", new Vector3(0f, 0f, 2f) },
		// The blacksmith's scene beyond the home's last gate, out of the way of the gates where the leader lands and walks:
		// Filo's point, the blacksmith's shop and the blacksmith well past the entrance, as the leader walks on in until
		// the first line is read (Fargo.cs:469 leaves its last move in the cockpit); the leader is sent back out to the
		// left, towards the artifact between the last two gates, so that it comes back in through the entrance; the
		// camera's foci on each.
		{ "BlacksmithScene.filoPoint", new Vector3(60f, 0f, 0f) }, { "BlacksmithScene.shop", new Vector3(63f, 0f, 0f) },
		{ "BlacksmithScene.focusTarget", new Vector3(63f, 0f, 0f) }, { "BlacksmithScene.blacksmith", new Vector3(67f, 0f, 0f) },
		{ "BlacksmithScene.blacksmithPoint", new Vector3(67f, 0f, 0f) }, { "BlacksmithScene.exitPoint", new Vector3(43f, 0f, 0f) },
		{ "BlacksmithScene.artifact", new Vector3(35f, 0f, 0f) }, { "BlacksmithScene.artifactFocus", new Vector3(35f, 0f, 0f) },
		{ "BlacksmithScene.nextGateFocus", new Vector3(10f, 0f, 0f) },
		// A worm's track runs on ahead of it, clear of where the leader stands.
		{ "Worm.track", new Vector3(4f, 0f, 0f) } };
	/// Fields whose object is found along a path of the script's fields (empty: the script itself): the part sits on that
	/// object (the scroll spring on the row container it moves, a gate's button on the gate that switches its collider),
	/// or is that object where the type fits (the blacksmith's scene opens its shop's booth).
	static readonly Dictionary<string, string> sFrom = new Dictionary<string, string> { { "AbilityBooth.springPanel", "rowContainerParent" },
		{ "ShopBooth.springPanel", "rowContainerParent" }, { "TunnelGate.button", "" }, { "ClockTower.button", "" }, { "BlacksmithScene.shopBooth", "shop.shopBooth" },
		// A shop's button is the shop's own collider, which the shopkeeper's meeting switches (MeetShopkeeperScene.cs:35).
		{ "Shop.button", "" }, { "MeetShopkeeperScene.shopBooth", "shop.shopBooth" } };
	static readonly string[] sCollided = { "ClockTower", "TunnelGate", "magnet", "lava", "BigMoon", "Shop" };
	/// Scripts that use a part of their own object: the text mesh's renderer they colour, the animation they play, the
	/// mesh they build, the AudioSource they play, the particle emitter they switch off.
	static readonly Dictionary<string, Type> sParts = new Dictionary<string, Type> {
		{ "Message", typeof(Renderer) }, { "TransformerChecker", typeof(Animation) }, { "TrooperBeam", typeof(MeshFilter) }, { "RageSpore", typeof(MeshFilter) },
		{ "AudioRemnant", typeof(AudioSource) }, { "DestroyWhenFinishPlaying", typeof(AudioSource) }, { "JuggernautBreakableBlock", typeof(AudioSource) },
		{ "RainbowGate", typeof(AudioSource) }, { "PortalGate", typeof(AudioSource) }, { "SSContinuousSound", typeof(AudioSource) },
		{ "StopEmittingAfterDelay", typeof(ParticleEmitter) },
	};
	/// Objects that wait hidden, by field name, with the script each one holds: templates that scripts copy, and a
	/// mini-game's reward coins, which its scene shows when a round scores enough.
	static readonly Dictionary<string, string> sBlueprints = new Dictionary<string, string> {
		{ "AlwaysHeardBlueprint", "AudioSourceObject" }, { "PositionalBlueprint", "AudioSourceObject" }, { "chatCharacterBlueprint", "ChatCharacter" },
		{ "coin1", "CoinItem" }, { "coin2", "CoinItem" },
		// The blacksmith's artifact, the level's, which its scene shows and the leader fetches.
		{ "artifact", "ArtifactItem" },
	};

	/// The scenes in build order: the logo first, then the intro chain that the index-relative loads walk, then
	/// the scenes that the code loads by name.
	public static string[] BuildOrder() {
		List<string> names = new List<string> { "logo", "prelude", "island", "intro1", "intro4" };
		for (int chapter = 1; chapter <= 4; chapter++) {
			if (chapter > 1) {
				names.Add("level" + chapter + "-0");
			}
			for (int level = 1; level <= 8; level++) {
				names.Add("level" + chapter + "-" + level);
			}
		}
		names.AddRange(new[] { "level4-end", "level5-0", "level5-1", "level5-8", "level5-Credit", "level5-Ending", "home", "castlelobby" });
		for (int bonus = 1; bonus <= 20; bonus++) {
			names.Add("levelx-" + bonus.ToString("00"));
		}
		return names.ToArray();
	}

	/// A fresh engine with the build order, the loader and the script execution order; loads the first scene
	/// (or the named one) and places the --with components in it.
	public static void Start(string scene, params string[] with) {
		Engine.Reset();
		Engine.scenes.AddRange(BuildOrder());
		Engine.sceneLoader = Load;
		foreach (KeyValuePair<int, int[]> touch in sTouches) {
			for (int layer = 0; layer < 32; layer++) {
				Physics.IgnoreLayerCollision(touch.Key, layer, Array.IndexOf(touch.Value, layer) < 0);
			}
		}
		// The hubs place the leader at their gates, so they wake after the gates.
		foreach (string hub in new[] { "Home", "CastleLobby" }) {
			Engine.executionOrder[sGame.GetType(hub)] = 1;
		}
		string[] first = { "Turntable", "Bridge", "LevelAttributes", "Camcorder", "World" };
		for (int i = 0; i < first.Length; i++) {
			Type t = sGame.GetType(first[i]);
			if (t != null) {
				Engine.executionOrder[t] = i - first.Length;
			}
		}
		FillResources();
		Engine.LoadNow(scene ?? Engine.scenes[0]);
		if (with != null && with.Length > 0) {
			Place(with);
		}
	}

	public static void Frames(int count) {
		for (int i = 0; i < count && !Engine.quitRequested; i++) {
			Engine.Step();
		}
	}

	public static void Wait(float seconds) {
		Frames(Mathf.CeilToInt(seconds / Time.step - 0.001f));
	}

	/// Down for one frame, then up.
	public static void Press(KeyCode key) {
		Input.SetKey(key, true);
		Frames(1);
		Input.SetKey(key, false);
		Frames(1);
	}

	static void Load(string name) {
		Console.WriteLine("scene: " + name + " (" + Engine.scenes.IndexOf(name) + ")");
		sMissing.Clear();
		Engine.BeginBuild();
		if (name == "logo") {
			BuildLogo();
		} else {
			BuildLevel(name);
			if (name != "home" && name != "castlelobby") {
				// The leader stands in the scene; the hubs spawn theirs at the gate last left.
				UnityEngine.Object.Instantiate(Resources.Load("Prefab/Fargo"), new Vector3(2f, 0f, 0f), Quaternion.identity);
			}
			string[] scripts;
			if (sSceneScripts.TryGetValue(name, out scripts)) {
				foreach (string script in scripts) {
					string[] at = script.Split('@');
					Component c = Add(new GameObject(at[0]), at[0]);
					Wire(c, 0);
					if (c is CastleLobby) {
						// The lobby's gates lead to the bonus levels in order.
						for (int i = 0; i < ((CastleLobby)c).gates.Length; i++) {
							((CastleLobby)c).gates[i].levelName = "levelx-" + (i + 1).ToString("00");
						}
					}
					if (c is Home) {
						BuildHome((Home)c);
					}
					Entrance(c, at);
				}
			}
		}
		Engine.EndBuild();
		if (World.current != null) {
			// The scenes spawn the Juggernaut by its family, which has no Resources path (Family.cs:110): the level hands
			// the World's pool its prefab.
			World.current.AddAgentPrefab(Family.JUGGERNAUT, (GameObject)Resources.Load("Prefab/Juggernaut"));
		}
		if (sMissing.Count > 0) {
			Console.WriteLine("not in the build yet: " + string.Join(", ", sMissing));
		}
	}

	/// The home's tunnel gates lead to the chapters in order (the leader comes back from chapter i + 1 at gate i); the
	/// clock tower stays locked until its scene unlocks it; the home's scenes work on its own tower and gates (Filo spins
	/// out of the first, the blacksmith opens the second, the last three open together) and its transformer's scene;
	/// the shopkeeper's shop, its booth at shop 8, waits hidden beside the first gate until its scene brings it, and shut
	/// until the shopkeeper's meeting; the levels' friends each have a mate there.
	static void BuildHome(Home home) {
		for (int i = 0; i < home.gates.Length; i++) {
			home.gates[i].gateCode = i + 1;
		}
		home.clockTower.collider.enabled = false;
		UnlockTunnel345Scene unlock = home.unlock345Scene;
		BlacksmithScene smith = (BlacksmithScene)UnityEngine.Object.FindObjectOfType(typeof(BlacksmithScene));
		foreach (Component blank in new Component[] { home.clockTowerScene.clockTower, unlock.gate3, unlock.gate4, unlock.gate5, home.meDisappearScene.gate,
			smith.nextGate, smith.homeDragolaScene }) {
			UnityEngine.Object.DestroyImmediate(blank.gameObject);
		}
		home.clockTowerScene.clockTower = home.clockTower;
		home.meDisappearScene.gate = home.gates[0];
		smith.nextGate = home.gates[1];
		smith.homeDragolaScene = home.homeDragolaScene;
		unlock.gate3 = home.gates[2];
		unlock.gate4 = home.gates[3];
		unlock.gate5 = home.gates[4];
		Shop shop = (Shop)Add(new GameObject("Shop"), "Shop");
		shop.transform.position = new Vector3(5f, 0f, 0f);
		Wire(shop, 0);
		shop.shopBooth.shopId = 8;
		shop.gameObject.SetActive(false);
		home.shopScene.shop = shop.gameObject;
		// The shopkeeper's meeting (story 68) at that shop, which stays shut until it has played; its shopkeeper waits
		// hidden until the scene shows it, and the leader starts the scene walking on past the shop.
		MeetShopkeeperScene meet = (MeetShopkeeperScene)Add(new GameObject("MeetShopkeeperScene"), "MeetShopkeeperScene");
		meet.transform.position = shop.transform.position;
		meet.shop = shop;
		Wire(meet, 0);
		meet.shopkeeper.gameObject.SetActive(false);
		Entrance(meet, new[] { "MeetShopkeeperScene", "8" });
		// A mate for each friend that the levels hold (Level.GetTotalFriends), in a row behind the home's path, shown once
		// its friend is collected (HomeMate.cs:25); the first two talk, hopping on their own animation.
		List<HomeMate> mates = new List<HomeMate>();
		for (int key = 0; key < SoManyMe.Level.GetTotalBytes(); key++) {
			for (int id = 0; SoManyMe.Level.GetResourceName(key) != null && id < SoManyMe.Level.GetTotalFriends(key); id++) {
				HomeMate mate = (HomeMate)Add(new GameObject("HomeMate"), "HomeMate");
				mate.transform.position = new Vector3(1.5f * mates.Count - 5f, 0f, 2f);
				mate.levelKey = key;
				mate.friendId = id;
				Wire(mate, 0);
				mates.Add(mate);
			}
		}
		MateConversation talk = (MateConversation)Add(new GameObject("MateConversation"), "MateConversation");
		talk.mate1 = mates[0];
		talk.mate2 = mates[1];
		talk.clip1 = mates[0].animation;
		talk.clip2 = mates[1].animation;
	}

	static void BuildLogo() {
		GameObject go = new GameObject("LogoScene");
		Component logo = Add(go, "LogoScene");
		// The logo sprite waits hidden for its fade-in.
		UISprite sprite = (UISprite)Add(Child(go, "logo"), "UISprite");
		sprite.alpha = 0f;
		Set(logo, "logo", sprite);
	}

	static void BuildLevel(string name) {
		Wire(Add(new GameObject("Turntable"), "Turntable"), 0);
		Wire(Add(new GameObject("Bridge"), "Bridge"), 0);
		Component level = Add(new GameObject("LevelAttributes"), "LevelAttributes");
		Set(level, "bounds", new Rect(-20f, -10f, 240f, 60f));
		Set(level, "song", Asset(typeof(Song), "song"));
		if (name == "level5-Credit") {
			// The credits fly the family up on a balloon stone, so more than one Fargo starts there.
			Set(level, "totalFargos", 3);
		}
		if (name == "level4-8") {
			// Duffon's chase climbs to its top gate, above the height (270) where its fight ends.
			Set(level, "bounds", new Rect(-20f, -10f, 240f, 310f));
		}
		if (name == "level5-8") {
			// Foban's intro walks Flora and the prisoners out along a ledge 12 up at x 240 to 270, beyond the fight
			// (FobanIntroScene.cs:586-587, :893-899); the lava chase flies the leader up on the balloon stone until its
			// camera, zoomed in to 5, passes 70 (LavaChaseScene.cs:216-223): the level reaches 80.
			Set(level, "bounds", new Rect(-20f, -10f, 300f, 90f));
			GameObject ledge = new GameObject("Ledge");
			ledge.layer = 8;
			ledge.isStatic = true;
			BoxCollider top = ledge.AddComponent<BoxCollider>();
			top.center = new Vector3(255f, 11.5f, 0f);
			top.size = new Vector3(30f, 1f, 10f);
		}
		GameObject camcorder = new GameObject("Camcorder");
		camcorder.transform.position = new Vector3(0f, 0f, -10f);
		Component cc = Add(camcorder, "Camcorder");
		foreach (string field in new[] { "mainCamera", "characterCamera", "foregroundCamera", "guiCamera" }) {
			GameObject cam = Child(camcorder, field);
			if (field == "mainCamera") {
				cam.tag = "MainCamera";
			}
			Set(cc, field, cam.AddComponent<Camera>());
			if (field == "mainCamera") {
				foreach (string effect in new[] { "BloomAndFlares", "ColorCorrectionCurves", "Vignetting", "Fisheye", "NoiseEffect", "BlurEffect" }) {
					Add(cam.gameObject, effect);
				}
			}
		}
		// The camcorder moves itself, with its cameras.
		Set(cc, "body", camcorder.transform);
		Wire(cc, 0);
		Wire(Add(new GameObject("World"), "World"), 0);
		GameObject floor = new GameObject("Floor");
		floor.layer = 8;
		floor.isStatic = true;
		BoxCollider box = floor.AddComponent<BoxCollider>();
		box.center = new Vector3(100f, -0.5f, 0f);
		box.size = new Vector3(400f, 1f, 10f);
	}

	/// As the editor places a script: a GameObject with the component, wired as a scene holds it.
	static void Place(string[] types) {
		Engine.BeginBuild();
		foreach (string type in types) {
			string[] at = type.Split('@');
			string name = at[0];
			Component c = Add(new GameObject(name), name);
			if (c == null) {
				Console.WriteLine("no such script: " + name);
				continue;
			}
			Wire(c, 0);
			Entrance(c, at);
			if (c is Monster) {
				// A placed monster is a bot, as its prefab is.
				Set(c, "pilot", true);
			}
			if (name == "Menu") {
				// The legacy splash is the logo scene's script in its place.
				UnityEngine.Object.DestroyImmediate(GameObject.Find("LogoScene"));
			}
		}
		Engine.EndBuild();
	}

	/// A cut scene named NAME@X, which the leader starts by walking into its entrance at x = X; a scene that holds its
	/// entrance shows it again once it has played (BlacksmithScene.cs:255), so its `entrance` is that object.
	static void Entrance(Component scene, string[] at) {
		if (at.Length > 1) {
			FieldInfo own = scene.GetType().GetField("entrance");
			GameObject entrance = own != null && own.FieldType == typeof(GameObject) ? (GameObject)own.GetValue(scene) : new GameObject("ChatSceneEntrance");
			entrance.transform.position = new Vector3(float.Parse(at[1]), 0f, 0f);
			BoxCollider box = entrance.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.center = new Vector3(0f, 5.1f, 0f);
			box.size = new Vector3(2f, 9.8f, 10f);
			Set(Add(entrance, "ChatSceneEntrance"), "scene", scene);
		}
	}

	/// As a scene holds a script: each empty field that the inspector shows and that holds an object gets one, the
	/// scene's shared object or the nearest one above it of that type, else a blank child object with that component,
	/// itself wired in turn (a few levels down).
	static void Wire(Component c, int depth) {
		if (c == null) {
			return;
		}
		for (Type t = c.GetType(); t != null && !IsEngine(t); t = t.BaseType) {
			// A script's values and those of the scripts it derives from (a sky worm track is a worm track).
			foreach (KeyValuePair<string, object> v in sValues) {
				if (v.Key.StartsWith(t.Name + ".")) {
					Set(c, v.Key.Substring(v.Key.IndexOf('.') + 1), v.Value);
				}
			}
		}
		for (Type t = c.GetType(); t != null && !IsEngine(t); t = t.BaseType) {
			int layer;
			if (sLayers.TryGetValue(t.Name, out layer)) {
				c.gameObject.layer = layer;
				break;
			}
		}
		if (c is Agent && c.GetComponentInChildren<Animation>() == null) {
			// An agent's art, blank, with the animations that its scripts play.
			c.gameObject.AddComponent<Animation>();
		}
		bool trigger = Receives(c, "OnTriggerEnter", "OnTriggerStay", "OnTriggerExit") || Array.IndexOf(sCollided, c.GetType().Name) >= 0;
		if ((trigger || Receives(c, "OnCollisionEnter") && c.GetType().GetField("colliders") == null) && c.GetComponent<Collider>() == null) {
			// A script that reacts to what walks in, stays or leaves, or switches its own collider, has its trigger
			// volume; one that reacts to what bumps into it has a solid box, unless it lists the colliders of its parts
			// (a boss's body, laid out with its fight).
			c.gameObject.AddComponent<BoxCollider>().isTrigger = trigger;
		}
		Type own;
		if (sParts.TryGetValue(c.GetType().Name, out own)) {
			Part(c, own);
		}
		if (c is AmbientProxy) {
			// An ambient plays its object's own AudioSource, with its blank clip.
			Part(c, typeof(AudioSource));
			c.audio.clip = new AudioClip(c.name, 10f);
		}
		foreach (RequireComponent need in c.GetType().GetCustomAttributes(typeof(RequireComponent), true)) {
			Part(c, need.m_Type0 == typeof(Collider) ? typeof(BoxCollider) : need.m_Type0);
		}
		for (Type t = c.GetType(); t != null && !IsEngine(t); t = t.BaseType) {
			foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
				Type ft = f.FieldType == typeof(Collider) ? typeof(BoxCollider) : Concrete(f.FieldType);
				string key = t.Name + "." + f.Name;
				if (ft == c.GetType()) {
					// A field of the script's own type links it to another of its kind, or stays empty.
					continue;
				}
				if (ft == typeof(SFX)) {
					Sound((SFX)f.GetValue(c), f.Name);
					continue;
				}
				string from;
				if (sFrom.TryGetValue(key, out from)) {
					object host = c;
					foreach (string step in from.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries)) {
						host = host.GetType().GetField(step).GetValue(host);
					}
					GameObject on = ((Component)host).gameObject;
					f.SetValue(c, ft.IsInstanceOfType(host) ? host : on.GetComponent(ft) ?? on.AddComponent(ft));
					continue;
				}
				if (ft == typeof(LayerMask) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && ((LayerMask)f.GetValue(c)).value == 0) {
					// Masks see the ground: the floor (layer 8) and the cast stones (World.BLOCK_LAYER).
					f.SetValue(c, (LayerMask)(1 << 8 | 1 << World.BLOCK_LAYER));
					continue;
				}
				Type element = ft.IsArray ? ft.GetElementType() : null;
				if ((depth <= 1 || sCounts.ContainsKey(key)) && element != null && (element == typeof(GameObject) || element == typeof(Transform) || sCounts.ContainsKey(key) || !IsEngine(element) && typeof(Component).IsAssignableFrom(element)) && ((Array)f.GetValue(c)).Length == 0) {
					// A scene script's lists of objects: as many as its code walks through (one unless named).
					int count;
					Array items = Array.CreateInstance(element, sCounts.TryGetValue(key, out count) ? count : 1);
					for (int i = 0; i < items.Length; i++) {
						if (!typeof(UnityEngine.Object).IsAssignableFrom(element)) {
							// A plain [Serializable] entry (a cloud's state, a sound) as the serializer leaves it, its lists
							// empty; a sound with its blank clip.
							object entry = Activator.CreateInstance(element);
							sSerialize.Invoke(null, new object[] { entry, 1 });
							if (entry is SFX) {
								Sound((SFX)entry, f.Name);
							}
							items.SetValue(entry, i);
							continue;
						}
						GameObject go = Child(c.gameObject, f.Name + i);
						Vector3 first;
						sPlaces.TryGetValue(key, out first);
						go.transform.localPosition = first + new Vector3(10f * i, 0f, 0f);
						string[] kinds;
						bool kind = sKinds.TryGetValue(key, out kinds);
						Component item = element == typeof(GameObject) && !kind ? null : element == typeof(Transform) ? go.transform : Add(go, kind ? kinds[i % kinds.Length]
							: (element == typeof(Collider) ? typeof(BoxCollider) : Concrete(element)).Name);
						Wire(item, depth + 1);
						items.SetValue(element == typeof(GameObject) ? (object)go : item, i);
					}
					f.SetValue(c, items);
					continue;
				}
				if (typeof(ScriptableObject).IsAssignableFrom(ft) && !ft.IsAbstract && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && (UnityEngine.Object)f.GetValue(c) == null) {
					f.SetValue(c, Asset(ft, f.Name));
					continue;
				}
				if (ft == typeof(Material) && f.IsPublic && (Material)f.GetValue(c) == null) {
					// A material asset, blank.
					f.SetValue(c, new Material(Shader.Find("Diffuse")));
					continue;
				}
				if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsNotSerialized || f.IsDefined(typeof(HideInInspector), false)
					|| !(ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)) || ft.IsAbstract || (UnityEngine.Object)f.GetValue(c) != null
					|| Array.IndexOf(sUnset, key) >= 0) {
					continue;
				}
				if (ft == typeof(GameObject)) {
					GameObject go = Child(c.gameObject, f.Name);
					Vector3 place;
					sPlaces.TryGetValue(key, out place);
					go.transform.localPosition = place;
					string blueprint;
					if (sBlueprints.TryGetValue(f.Name, out blueprint)) {
						go.SetActive(false);
						Component held = Add(go, blueprint);
						Wire(held, depth + 1);
						if (held is CoinItem) {
							// The reward coins are the level's coins in turn (coin1 its first), a little behind the score booth.
							((CoinItem)held).coinId = f.Name == "coin2" ? 1 : 0;
							go.transform.localPosition = new Vector3(-6f - 2f * ((CoinItem)held).coinId, 0.5f, 0f);
						}
					}
					f.SetValue(c, go);
					continue;
				}
				Component found = Array.IndexOf(sShared, ft.Name) >= 0 ? UnityEngine.Object.FindObjectOfType(ft) as Component : null;
				bool part = IsEngine(ft) || ft.Name.EndsWith("Motor") || ft == typeof(GravityItem);
				if (ft == typeof(Transform) && f.Name == "body" && (c is Agent || c is IKey || c is GravityItem || c is CameraWall || c.GetType().Name.EndsWith("Motor"))) {
					// An agent, its motor, a key that is carried and its gravity, and the camera's walls move the object itself.
					found = c.transform;
				} else if (part && ft != typeof(Transform) && Array.IndexOf(sApart, key) < 0 && (found = c.GetComponent(ft)) == null) {
					// The object's own parts (its motor, gravity, collider, sound, animation) sit on the object itself.
					found = c.gameObject.AddComponent(ft);
					if (found is Animation) {
						// Its default clip, blank.
						((Animation)found).clip = new UnityEngine.AnimationClip();
					}
					if (!IsEngine(ft) && depth < 3) {
						Wire(found, depth + 1);
					}
				}
				for (Transform up = c.transform; found == null && !part && up != null; up = up.parent) {
					found = up.GetComponent(ft);
				}
				if (found == null) {
					GameObject child = Child(c.gameObject, f.Name);
					found = ft == typeof(Transform) ? child.transform : child.AddComponent(ft);
					Vector3 place;
					if (sPlaces.TryGetValue(key, out place)) {
						child.transform.localPosition = place;
					}
					// A booth waits hidden until it is shown; the HUD is always up, and so is a score booth, which shows its own ui.
					child.SetActive(!ft.Name.EndsWith("Booth") || ft.Name == "GUIBooth" || ft == typeof(ScoreBooth));
					int layer;
					if (sLayers.TryGetValue(key, out layer)) {
						child.layer = layer;
					}
					if (Array.IndexOf(sLoose, key) >= 0) {
						child.transform.parent = null;
						child.SetActive(false);
					}
					bool whole = ft.Name.EndsWith("Booth") || typeof(ChatScene).IsAssignableFrom(ft) || ft == typeof(Juggernaut);
					if (!IsEngine(ft) && (depth < 3 || whole)) {
						// A booth holds all its parts, however deep it sits in the screens; so does a cut scene that
						// follows another, and the Juggernaut down to its legs' limbs.
						Wire(found, whole ? 1 : depth + 1);
					}
					if (ft == typeof(Scene)) {
						Cuts((Scene)found);
					}
					if (found is Device && !(c is Battery)) {
						// A device that a script reads and nothing drives (a fan's, a gate's, a tesla coil's, a score
						// booth's; a battery drives its own outputs) is the output of a pressure plate at the script's
						// foot, which the leader or a cast stone holds down.
						Plate(child, (Device)found, depth);
					}
				}
				f.SetValue(c, found);
				if (Array.IndexOf(sOff, key) >= 0) {
					((Collider)found).enabled = false;
				}
			}
		}
		WormTrack track = c as WormTrack;
		for (int i = 0; track != null && i < track.waypoints.Length; i++) {
			// The editor bakes a worm track's waypoints: each a turn of no height where it stands (the ceiling side up,
			// at 90 degrees), its floor and ceiling up from it by the track's offsets, the straight on to the next, and
			// the length of the track up to it, the same along the middle line, the floor and the ceiling.
			WormWaypoint w = track.waypoints[i];
			w.mInPoint = w.mMidPoint = w.mOutPoint = w.mCenter = w.transform.position;
			w.mInFloor = w.mMidFloor = w.mOutFloor = w.mCenter + Vector3.up * track.floorOffset;
			w.mInCeiling = w.mMidCeiling = w.mOutCeiling = w.mCenter + Vector3.up * track.ceilingOffset;
			w.mInDegree = w.mMidDegree = w.mOutDegree = 90f;
			if (i > 0) {
				WormWaypoint last = track.waypoints[i - 1];
				last.mLength = last.mFloorLength = last.mCeilingLength = Vector3.Distance(last.mOutPoint, w.mInPoint);
				w.mMilestone = w.mFloorMilestone = w.mCeilingMilestone = last.mMilestone + last.mLength;
			}
		}
		if (track != null) {
			// The track holds its trigger over it, from its first waypoint to its last and up above a rider's head, which
			// hands the track to a motor that comes in (VectorFloorTrigger.cs:27) and takes it back from one that
			// leaves, as a worm track never lets a motor go itself.
			VectorFloorTrigger over = Child(track.gameObject, "trigger").AddComponent<VectorFloorTrigger>();
			over.vectorFloor = track;
			over.removeOnExit = true;
			Wire(over, depth + 1);
			float length = track.waypoints[track.waypoints.Length - 1].transform.localPosition.x;
			((BoxCollider)over.collider).center = new Vector3(length / 2f, track.ceilingOffset, 0f);
			((BoxCollider)over.collider).size = new Vector3(length, 2f * track.ceilingOffset, 10f);
		}
		BonusQuestionScene quiz = c as BonusQuestionScene;
		for (int i = 0; quiz != null && i < quiz.controllers.Length; i++) {
			// The stations in a row, the first with tag 0, which asks the opening question, the next with tags 1 and 2,
			// which ask random ones (BonusQuestionScene.cs:36-42); each past the last answer of the one before it (25 ahead).
			quiz.controllers[i].questionTag = i;
			quiz.controllers[i].transform.localPosition = new Vector3(30f * i, 0f, 0f);
		}
		BonusCoinItem[] coins = c is BonusWarpGate ? ((BonusWarpGate)c).coins : c is BonusEndGate ? ((BonusEndGate)c).coins : null;
		for (int i = 0; coins != null && i < coins.Length; i++) {
			// A warp gate's coins and an end gate's are its level's, ids 0 and 1 (the warp gate shows each in the eye of its id).
			coins[i].coinId = i;
		}
		Bounds body;
		if (sBodies.TryGetValue(c.GetType().Name, out body)) {
			// A boss's body: a box on the boss itself, on its layer (a rocket hands its hit to the Agent on the collider it
			// meets), the one collider that it lists and switches.
			BoxCollider box = c.gameObject.AddComponent<BoxCollider>();
			box.center = body.center;
			box.size = body.size;
			c.GetType().GetField("colliders").SetValue(c, new Collider[] { box });
		}
		if (c is DuffonMainScene) {
			Chase((DuffonMainScene)c);
		}
		if (c is DuffonMainScene || c is DuffonTopGate) {
			TopGate();
		}
		MapBooth map = c as MapBooth;
		for (int i = 1; map != null && map.GetIsland(i) != null; i++) {
			// The map's islands lie in a row in the map's order, each linked to its neighbours; past a locked neighbour
			// (MapBooth.cs:391, :412) right leads on to the home at the row's end and left back to the first chapter, so
			// the chapters open so far and the home, open from the first chapter on, are all reached.
			map.GetIsland(i - 1).right = map.GetIsland(i);
			map.GetIsland(i).left = map.GetIsland(i - 1);
			map.GetIsland(i - 1).right2 = map.home;
			map.GetIsland(i).left2 = map.world1;
		}
		if (c is RageSpore) {
			Spore((RageSpore)c);
		}
		TankieTurretScene turretGame = c as TankieTurretScene;
		for (int i = 0; turretGame != null && i < turretGame.pool.Length; i++) {
			// The turret game's watchers go back to its pool when they die (a resettable one only hides, Watcher.cs:563).
			Set(turretGame.pool[i], "resettable", false);
		}
		TankieTurret turret = c as TankieTurret;
		if (turret != null) {
			// The barrel's mouth turns with the barrel, so the aim follows it (TankieTurret.cs:311).
			turret.turretMouth.parent = turret.turret;
		}
		FlappyBomberScene flappy = c as FlappyBomberScene;
		for (int i = 0; flappy != null && i < flappy.pipeLevel.segments.Length; i++) {
			// Each segment of the pipe level holds its gate in its middle: a FlappyTrigger across the level's height,
			// which the bomber scores by flying through.
			EndlessSegment segment = flappy.pipeLevel.segments[i];
			GameObject gate = Child(segment.body.gameObject, "gate");
			gate.transform.localPosition = new Vector3(segment.width / 2f, 0f, 0f);
			Wire(Add(gate, "FlappyTrigger"), depth + 1);
			BoxCollider box = gate.GetComponent<BoxCollider>();
			box.center = new Vector3(0f, 6f, 0f);
			box.size = new Vector3(1f, 12f, 10f);
		}
		ScoreBooth booth = c as ScoreBooth;
		if (booth != null) {
			// A score booth stands where the leader comes back after a round (its scene's checkpoint) and lights up its
			// ui, hidden till then, while the leader stands there, on the plate that powers the booth's device.
			booth.ui.SetActive(false);
		}
		LavaChaseScene lavaChase = c as LavaChaseScene;
		if (lavaChase != null) {
			// The lava chase runs left from the fight (LavaChaseScene.cs:141) to its end, short of the commander apart at
			// x = -8; there the level holds the balloon fruit, a Jelly with the Balloon skill, whose stone the leader casts
			// and the chase waits for, which flies the next leader up until the camera passes 70 (:154-223).
			lavaChase.chaseWaypoints[0].transform.position = new Vector3(-4f, 0f, 0f);
			lavaChase.chaseWaypoints[1].transform.position = new Vector3(-5f, 0f, 0f);
			Jelly fruit = (Jelly)Add(new GameObject("Jelly"), "Jelly");
			fruit.skill = Jelly.Skill.Balloon;
			fruit.transform.position = lavaChase.chaseWaypoints[1].transform.position;
			Wire(fruit, 0);
		}
		if (c is JuggernautBattleScene) {
			Arena((JuggernautBattleScene)c);
		}
		Foban foban = c as Foban;
		for (int i = 0; foban != null && i < foban.colliders.Length; i++) {
			// Foban's body, which its colliders list: a part on the boss's layer that hands on the rockets that reach it,
			// as wide as the shield that a fireball bounces off 3.7 from its target, which Foban floats 3 about.
			Wire(foban.colliders[i].gameObject.AddComponent<FobanCollider>(), depth + 1);
			((BoxCollider)foban.colliders[i]).size = new Vector3(7f, 7f, 10f);
		}
		Teleporter teleporter = c as Teleporter;
		if (teleporter != null && teleporter.target == null) {
			// A teleporter comes with its partner some way off, each the other's target (Teleporter.cs:36, :63).
			teleporter.target = (Teleporter)Add(new GameObject("Teleporter"), "Teleporter");
			teleporter.target.target = teleporter;
			teleporter.target.transform.position = teleporter.transform.position + new Vector3(20f, 0f, 0f);
			Wire(teleporter.target, depth);
		}
		RoomEntrance entrance = c as RoomEntrance;
		if (entrance != null) {
			// The room that an entrance leads into lies ahead of it, in world units (Camcorder.cs:126 ignores a room of no
			// width): 30 wide from the entrance, from below the floor to well above the leader.
			entrance.room.bounds = new Rect(entrance.transform.position.x, -5f, 30f, 20f);
		}
		MethodInfo validate = c.GetType().GetMethod("OnValidate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		if (validate != null) {
			// The editor runs OnValidate on the inspector's values and bakes what it works out into the scene.
			validate.Invoke(c, null);
		}
	}

	/// A pressure plate on that object, whose battery powers the device while something stands on it.
	static void Plate(GameObject on, Device device, int depth) {
		PressurePlate plate = on.AddComponent<PressurePlate>();
		plate.battery = on.AddComponent<Battery>();
		plate.battery.output = device;
		Wire(plate, depth + 1);
	}

	/// A spore's cloud as the editor lays it out: a box of four points that reaches from the spore, where it contracts
	/// to, along its contracting line to the tip; one state of that shape, its boundary the box; one particle in the
	/// middle of the box, its radius the state's.
	static void Spore(RageSpore spore) {
		RageSplinePoint[] points = new RageSplinePoint[4];
		for (int i = 0; i < points.Length; i++) {
			points[i] = new RageSplinePoint();
			points[i].point = new Vector3(i == 1 || i == 2 ? 4f : 0f, i < 2 ? -1.5f : 1.5f, 0f);
		}
		spore.rageSpline.spline.points = points;
		spore.contractTip.localPosition = new Vector3(4f, 0f, 0f);
		RageSporeState state = spore.states[0];
		state.points = Array.ConvertAll(points, p => p.Clone());
		state.contractTip = spore.contractTip.localPosition;
		state.boundary = new Vector4(2f, 0f, 4f, 3f);
		state.particles = new[] { new Vector4(2f, 0f, 0f, 1.5f) };
		// Where the spore's warp to its state puts the particle.
		spore.particles[0].body.localPosition = new Vector3(2f, 0f, -0.2f);
		spore.particles[0].radius = state.particles[0].w;
	}

	/// The Juggernaut's arena as the editor lays it out: a row of breakable blocks two units wide beyond the entrance, in
	/// the order of their index (a crate breaks blocks 8 to 10 or 23 to 25 of the half it lands in, JuggernautBattleScene.cs:224),
	/// each block's chassis falling back in from above it; the waypoints ten apart between the corners, as the boss looks
	/// seven ahead for the next (:428).
	static void Arena(JuggernautBattleScene scene) {
		for (int i = 0; i < scene.blocks.Length; i++) {
			JuggernautBreakableBlock block = scene.blocks[i];
			block.transform.localPosition = new Vector3(10f + 2f * i, 0f, 0f);
			block.index = i;
			block.breakable = true;
			block.spawnPoint = new Vector3(0f, 10f, 0f);
			BoxCollider box = (BoxCollider)block.chassisCollider;
			box.center = new Vector3(0f, -0.25f, 0f);
			box.size = new Vector3(2f, 1f, 10f);
		}
		for (int i = 0; i < scene.leftWaypoints.Length; i++) {
			scene.leftWaypoints[i].localPosition = scene.rightWaypoints[i].localPosition = new Vector3(20f + 10f * i, 0f, 0f);
		}
	}

	/// Duffon's chase as the level lays it out: the two arena fights along the ground at the chase's own pace; the start
	/// line, where a station turns the leader into the bomber that the line waits for (only the World's spawn makes
	/// a bomber the World's); the end straight above it at 275, so that the bomber, which the camera's walls keep in
	/// view, is above the height (270) below which the chase drops it once the fight is won, reached at a pace (3)
	/// that the bomber's flapping (about 3.5 a second) keeps; the final fight's one flight line at the end, so that it
	/// is above the camera all the way up. A won arena fight brings the leader back where the chase goes on.
	static void Chase(DuffonMainScene scene) {
		DuffonWaypointAction[] actions = { DuffonWaypointAction.BossFight, DuffonWaypointAction.BossFight2,
			DuffonWaypointAction.BossFight3StartLine, DuffonWaypointAction.EndScene };
		Vector3[] places = { new Vector3(20f, 0f, 0f), new Vector3(40f, 0f, 0f), new Vector3(60f, 0f, 0f), new Vector3(60f, 275f, 0f) };
		float[] speeds = { 0f, 0f, 0f, 3f };
		for (int i = 0; i < actions.Length; i++) {
			scene.chaseWaypoints[i].action = actions[i];
			scene.chaseWaypoints[i].body.position = places[i];
			scene.chaseWaypoints[i].speed = speeds[i];
		}
		foreach (Component hidden in new Component[] { scene.cameraWall, scene.battle, scene.battle2, scene.battle3, scene.dive, scene.scream, scene.flyOver }) {
			// The camera's walls and the fight's scenes wait hidden until the chase shows them.
			hidden.gameObject.SetActive(false);
		}
		scene.battle.victoryCheckpoint.position = places[1];
		scene.battle2.victoryCheckpoint.position = places[2];
		scene.battle3.waypoints[0].body.position = places[3];
		scene.battle3.waypoints[0].width = 5f;
		Transformer station = (Transformer)Add(new GameObject("Transformer"), "Transformer");
		station.transform.position = places[2];
		station.dinosaur = Transformer.Dinosaur.Bomber;
		Wire(station, 0);
		// Its pad stands just above the ground, where the leader steps into it.
		station.checkers[0].transform.localPosition = new Vector3(0f, 1f, 0f);
	}

	/// The top gate stands where the chase ends; its button's collider is the one that the chase switches on once
	/// Duffon is beaten (off until then), and covers the view there, above 270, across the flight line.
	static void TopGate() {
		DuffonMainScene scene = (DuffonMainScene)UnityEngine.Object.FindObjectOfType(typeof(DuffonMainScene));
		DuffonTopGate gate = (DuffonTopGate)UnityEngine.Object.FindObjectOfType(typeof(DuffonTopGate));
		if (scene == null || gate == null) {
			return;
		}
		gate.transform.position = scene.chaseWaypoints[scene.chaseWaypoints.Length - 1].body.position;
		UnityEngine.Object.DestroyImmediate(scene.topGateCollider);
		scene.topGateCollider = (BoxCollider)gate.button.collider;
		scene.topGateCollider.enabled = false;
		scene.topGateCollider.center = new Vector3(0f, 2f, 0f);
		scene.topGateCollider.size = new Vector3(2f * scene.battle3.waypoints[0].width, 12f, 10f);
	}

	/// Does the script (or a script it derives from) have one of these messages?
	static bool Receives(Component c, params string[] messages) {
		for (Type t = c.GetType(); t != null && !IsEngine(t); t = t.BaseType) {
			foreach (string message in messages) {
				if (t.GetMember(message, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).Length > 0) {
					return true;
				}
			}
		}
		return false;
	}

	/// The project's assets (songs, voice sets), blank; a song has its own id and a placeholder clip, a voice set's
	/// sounds theirs.
	static ScriptableObject Asset(Type t, string name) {
		ScriptableObject asset = ScriptableObject.CreateInstance(t);
		Set(asset, "songId", asset.GetInstanceID());
		Set(asset, "clip", new AudioClip(name, 60f));
		foreach (FieldInfo f in t.GetFields()) {
			if (f.FieldType == typeof(SFX)) {
				Sound((SFX)f.GetValue(asset), f.Name);
			}
		}
		return asset;
	}

	/// A sound's pool of clips, as the editor fills it: one blank placeholder clip.
	static void Sound(SFX sfx, string name) {
		List<AudioClip> pool = (List<AudioClip>)typeof(SFX).GetField("audioClipPool", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sfx);
		pool.Add(new AudioClip(name, 1f));
	}

	/// The engine's own types, as against the game's scripts and the add-ons' (NGUI and the like).
	static bool IsEngine(Type t) {
		return t.Namespace == "UnityEngine";
	}

	static void Part(Component c, Type t) {
		if (c.GetComponent(t) == null) {
			c.gameObject.AddComponent(t);
		}
	}

	/// A field of an abstract script type holds one of the game's scripts of that kind (the first by name); a field
	/// of an interface type is not serialized, so it stays empty.
	static Type Concrete(Type t) {
		if (!t.IsAbstract || t.IsInterface || t.Assembly != sGame) {
			return t;
		}
		List<Type> kinds = new List<Type>(Array.FindAll(sGame.GetTypes(), k => t.IsAssignableFrom(k) && !k.IsAbstract));
		kinds.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
		return kinds.Count > 0 ? kinds[0] : t;
	}

	/// A cut scene's timeline, as the editor lays it out: one track that cuts every second, so each PlayToCut of
	/// the script that drives it returns after a second.
	static void Cuts(Scene scene) {
		SceneItem item = Child(scene.gameObject, "track").AddComponent<SceneItem>();
		item.clips = new SceneItemClip[12];
		for (int i = 0; i < item.clips.Length; i++) {
			item.clips[i] = Child(item.gameObject, "cut" + i).AddComponent<SceneCutClip>();
			item.clips[i].startTime = i + 1f;
			item.clips[i].duration = 0.1f;
		}
		scene.items = new[] { item };
	}

	/// The Resources table: every prefab path that the code loads, a GameObject with the script its users look up.
	static void FillResources() {
		foreach (FieldInfo f in typeof(Family).GetFields(BindingFlags.Public | BindingFlags.Static)) {
			if (f.IsLiteral && f.FieldType == typeof(int)) {
				string path = Family.GetResourceName((int)f.GetValue(null));
				if (!string.IsNullOrEmpty(path)) {
					string name = path.Substring(path.IndexOf('/') + 1).Replace("ZZ-", "");
					string type = name.Split('-')[0] == "CommandoBullet" ? "CommandoRocket" : name.Split('-')[0];
					Component c = Prefab(path, sGame.GetType(type) != null ? type : "TimeoutParticle");
					if (c is Stone) {
						// Cast stones stand on their own layer, which the motors' masks see.
						c.gameObject.layer = World.BLOCK_LAYER;
					}
					Set(c, name == "Dragola-Fire" ? "scream" : name == "Tankie-Armor" ? "armor" : name == "Fargo" || c is Monster ? "pilot" : "", true);
				}
			}
		}
		string[,] prefabs = { { "StartBooth", "StartBooth" }, { "Terminal", "TerminalBooth" }, { "FrameRate", "FrameRate" }, { "SafeZone", "SafeZone" },
			{ "SceneExplorerClient", "SceneExplorerClient" }, { "Asimov", "Asimov" },
			{ "Juggernaut", "Juggernaut" } };
		for (int i = 0; i < prefabs.GetLength(0); i++) {
			Prefab("Prefab/" + prefabs[i, 0], prefabs[i, 1]);
		}
		// Costume keys past the catalogue are the characters' own (NPC) costumes.
		for (int key = 0; key < Math.Max(SoManyMe.Costume.GetTotalCostumes() + 1, SoManyMe.Character.GetTotalCharacters()); key++) {
			for (int jelly = 0; jelly <= 4 && SoManyMe.Costume.GetResourceName(key) != null; jelly++) {
				string path = "Costume/" + SoManyMe.Costume.GetResourceName(key, jelly);
				if (Resources.Load(path) == null) {
					Prefab(path, "CostumeController");
				}
			}
		}
		foreach (FieldInfo f in typeof(SoManyMe.Artifact).GetFields(BindingFlags.Public | BindingFlags.Static)) {
			if (f.IsLiteral && f.FieldType == typeof(int)) {
				string name = SoManyMe.Artifact.GetResourceName((int)f.GetValue(null));
				if (!string.IsNullOrEmpty(name) && Resources.Load("Artifact/" + name) == null) {
					Prefab("Artifact/" + name, "ArtifactController");
				}
			}
		}
	}

	static Component Prefab(string path, string type) {
		Engine.BeginBuild();
		GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
		Component c = Add(go, type);
		Wire(c, 0);
		Resources.Add(path, go);
		Engine.EndBuild();
		return c;
	}

	static GameObject Child(GameObject parent, string name) {
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		return go;
	}

	/// Adds the named script, engine or add-on component; null (and noted) when it is not in the build.
	static Component Add(GameObject go, string type) {
		Type t = sGame.GetType(type) ?? typeof(GameObject).Assembly.GetType("UnityEngine." + type) ?? typeof(GameObject).Assembly.GetType(type);
		if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract) {
			sMissing.Add(type);
			return null;
		}
		return go.AddComponent(t);
	}

	static void Set(object target, string field, object value) {
		FieldInfo f = target == null || value == null ? null : target.GetType().GetField(field, BindingFlags.Public | BindingFlags.Instance);
		if (f != null) {
			f.SetValue(target, value);
		}
	}
}
