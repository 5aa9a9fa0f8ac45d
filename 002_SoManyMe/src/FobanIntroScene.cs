/*
 * Plays a scripted cutscene as one long coroutine, then leaves the level ready for the next scene.
 * StepPlay moves the camera, dialogue, animation, sound and lava and tesla effects in a fixed
 * order. It starts helper coroutines that run alongside it and report progress through boolean
 * fields, which StepPlay polls before going on. Start records where the scene-placed flora and
 * foban agents stand and despawns them so they can be respawned on cue. Whether the cutscene
 * finishes or is skipped, effects are switched off, the prisoners leave and a four-member squad
 * takes over, which OnResetLevel rebuilds after mHeroSquad is set.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;


public class FobanIntroScene : ChatScene, IResettable
{
	/// <summary>
	/// Stage markers: the player walks to filoPoint's x, Filo then jumps to filoPoint2, the
	/// commander walks to commanderPoint's x, and foban is pulled toward fobanStuckPoint while the
	/// coils switch on.
	/// </summary>
	public Transform filoPoint;
	public Transform filoPoint2;
	public Transform commanderPoint;
	public Transform fobanStuckPoint;
	
	/// <summary>
	/// Camera targets for World.camera.FlyTo at each story beat; floraRescuePoint is only used for
	/// its x, as a base for walk targets.
	/// </summary>
	public Transform containerFocus;
	public Transform commanderFocus;
	public Transform fobanFocus;
	public Transform floraFocus;
	public Transform floraFocus2;
	public Transform floraFocus3;
	public Transform floraRescuePoint;
	public Transform filoFocus;
	public Transform endFocus;
	
	/// <summary>
	/// Flora walks to 2 units right of this panel's x, and pulling the lever plays "SubSwitch" here
	/// and then queues "Error".
	/// </summary>
	public Animation panel;
	
	public Flora flora;
	public Foban foban;
	public Admiral commander;
	
	/// <summary>
	/// Visible only from the "jumpout" to the "jumpin" animation, and hidden again afterwards and
	/// in DeactivateAllSceneObjects.
	/// </summary>
	public Animation containerFlora;
	
	/// <summary>
	/// Captured in Start before the agents are despawned; they are the respawn positions, and
	/// mFobanPoint is also where foban settles at the end.
	/// </summary>
	private Vector3 mFobanPoint;
	private Vector3 mFloraPoint;
	
	public FargoTank fargoTank;
	/// <summary>
	/// StepPlay reads lava[2] and lava[3] directly, so this array needs at least four entries.
	/// </summary>
	public Lava[] lava;
	public Lava leftFountain;
	public Lava rightFountain;
	
	/// <summary>
	/// True only while StepFiloWalk runs; StepPlay waits on it before Filo takes over as leader.
	/// </summary>
	private bool mIsFiloWalking;
	private bool mIsFloraWalking;
	
	/// <summary>
	/// StepFobanFollowFlora reads indices 0 to 3, so at least four coils are needed.
	/// </summary>
	public FobanTeslaCoil[] teslaCoils;
	/// <summary>
	/// Both flags are changed in the same step at the end of StepFobanFollowFlora: the gun flag
	/// becomes true and the following flag becomes false.
	/// </summary>
	private bool mIsElecticGunActivated;
	private bool mIsFobanFollowingFlora;
	
	/// <summary>
	/// Taken from World.current.mFargos[1] and [2], then dismissed to the side and later walked out
	/// of the level.
	/// </summary>
	private Fargo mFriend1;
	private Fargo mFriend2;
	
	public Transform filoStandPoint;
	
	public Song filoArriveSong;
	public Song battleSong;
	
	public PressurePlate leftPressurePlate;
	
	public SFXSet sound;
	public SFX filoAngry;
	public SFX filoHello;
	public SFX filoHappy;
	public SFX filoMischief;
	public SFX filoRegret;
	public SFX fobanCommanderGreeting;
	public SFX fobanCommanderPain;
	public SFX fobanCommanderPain2;
	public SFX brainyHappy;
	public SFX brainySurprised;
	public SFX sturdyHappy;
	public SFX sturdyOoh;
	public SFX floraAngry;
	public SFX floraGlad;
	public SFX floraHappy;
	public SFX floraHappy2;
	public SFX floraScared;
	public SFX floraArrive;
	public SFX floraGone;
	public SFX floraLever;
	
	public SFX lastFobanAppear;
	public SFX lastFobanExplian;
	public SFX lastFobanExplian2;
	public SFX lastFobanLaugh;	
	public SFX lastFobanLaugh2;
	public SFX lastFobanMore;
	public SFX lastFobanNo1;
	public SFX lastFobanNo2;
	public SFX lastFobanPower1;
	public SFX lastFobanPower2Or3;
	public SFX lastFobanWhat;
	public SFX lastFobanPowerCharge;
	public SFX lastFobanPowerRelease;
	public SFX lastFobanImmersePower;
	public SFX lastFobanSkill2;
	public SFX lastFobanBarrierOn;
	
	public SFX earthQuakeLoop;
	public SFX shortQuake;
	public SFX volcanoEruptionVertical;
	public SFX volcanoEruptionFountain;
	
	public AmbientProxy loudLavaAmbient;
	public AmbientProxy elecAmbient;
	
	/// <summary>
	/// Receives foban at the end of StepPlay so the next scene can keep using the same agent.
	/// </summary>
	public FobanBattleScene nextScene;
	
	/// <summary>
	/// Becomes true once the four-member squad exists, and makes OnResetLevel rebuild it.
	/// </summary>
	private bool mHeroSquad = false;
	
	private void Start()
	{
		// Registration makes the world call OnResetLevel on this scene.
		World.current.AddResettable(this);
		
		if (flora != null) {
			// The position is read before despawning because the field is cleared right after and
			// the spawn step needs this point.
			mFloraPoint = flora.body.position;
			flora.SetRenderQueue(3700);
			World.current.DespawnAgent(flora);
			// Clearing the field makes StepFloraWalkToPanel spawn a fresh agent at mFloraPoint
			// when the scene plays.
			flora = null;
		}
		
		if (foban != null) {
			mFobanPoint = foban.body.position;
			World.current.DespawnAgent(foban);
			foban = null;
		}
	}
	
	/// <summary>
	/// Sets the flag around the walk so StepPlay can show dialogue during the walk and then block
	/// until Filo arrives.
	/// </summary>
	private IEnumerator StepFiloWalk(Fargo fargo)
	{
		mIsFiloWalking = true;
		yield return fargo.WalkTo(filoPoint.position.x);
		mIsFiloWalking = false;
	}
	
	/// <summary>
	/// The 0.5 second delay lets the lastFobanAppear sound start before the battle song replaces
	/// the current one.
	/// </summary>
	private IEnumerator StepPlayBattleSong()
	{
		yield return new WaitForSeconds(0.5f);
		Turntable.shared.StopSong();
		Turntable.shared.PlaySong(battleSong, 0);
	}
	
	/// <summary>
	/// Spawns foban if needed, then grows it from zero scale at the commander's body to full
	/// mirrored scale at mFobanPoint over one second, spinning while it moves.
	/// </summary>
	private IEnumerator StepFobanAppear()
	{
		if (foban == null) {
			foban = World.current.SpawnAgent(Family.FOBAN, mFobanPoint, Quaternion.identity) as Foban;
		}
		foban.StartManualControl();
		foban.SetCollidersEnable(false);
		SMMTools.SetActive(foban.gameObject, true);
		
		var startPoint = commander.body.position;
		var targetPoint = mFobanPoint;
		var duration = 1f;
		var timer = 0f;
		
		foban.body.localScale = Vector3.zero;
		foban.body.position = startPoint;
		foban.FaceLeft();
		foban.roarParticle.Play(true);
		foban.StartTurning();
		foban.clip.Play("TakeOut_Cutscene");
		foban.clip.CrossFadeQueued("idle");
		
		while (true) {
			
			var dt = Time.deltaTime;
			timer += dt;
			
			var p = Mathf.Clamp01(timer / duration);
			// Ease-out curve: halfway through, p = 0.5 gives s = 1 - 0.25 = 0.75, so foban has
			// already covered three quarters of the path.
			var s = 1 - (1 - p) * (1 - p);
			
			foban.body.position = Vector3.Lerp(startPoint, targetPoint, s);
			// The target scale has x = -1, so foban ends up mirrored horizontally.
			foban.body.localScale = Vector3.Lerp(Vector3.zero, new Vector3(-1, 1, 1), s);			
			
			// The final pose is written before the check, so the last frame lands exactly on the
			// target; if one frame's deltaTime reaches the duration, the loop ends without
			// yielding.
			if (p >= 1) {
				break;
			}
			
			yield return null;
		}
		
		foban.StopTurning();
	}
	
	/// <summary>
	/// Spawns flora at mFloraPoint if Start cleared it, walks to the panel, then starts the
	/// "TrytoSub" animation before clearing the flag StepPlay waits on.
	/// </summary>
	private IEnumerator StepFloraWalkToPanel()
	{
		if (flora == null) {
			flora = World.current.SpawnAgent(Family.FLORA, mFloraPoint, Quaternion.identity) as Flora;
		}
		flora.StartManualControl();
		mIsFloraWalking = true;
		yield return flora.WalkTo(panel.transform.position.x + 2f);
		flora.clip.CrossFade("TrytoSub");
		mIsFloraWalking = false;
	}
	
	/// <summary>
	/// Eases a transform from its current position to a point with the same 1 - (1 - p)^2 curve.
	/// For example, with sec = 3 and 1.5 seconds elapsed it is 75% of the way there. The start is
	/// read only once, so other changes to the position during the move are overwritten each frame.
	/// </summary>
	private IEnumerator StepMoveTo(Transform sender, Vector3 point, float sec)
	{
		var startPoint = sender.position;
		var timer = 0f;
		while (true) {
			
			var dt = Time.deltaTime;
			timer += dt;
			
			var p = Mathf.Clamp01(timer / sec);
			p = 1 - (1 - p) * (1 - p);
			sender.position = Vector3.Lerp(startPoint, point, p);
			
			if (p >= 1) {
				break;
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Runs alongside StepPlay. Foban slides toward fobanStuckPoint for 3 seconds while coils 2, 1,
	/// 0 and 3 switch on in that order, with the shield and camera shakes in between. The waits
	/// total 3.5 seconds, so the slide is finished before the two flags change.
	/// </summary>
	private IEnumerator StepFobanFollowFlora()
	{
		var coil0 = teslaCoils[0];
		var coil1 = teslaCoils[1];
		var coil2 = teslaCoils[2];
		var coil3 = teslaCoils[3];
		
		mIsFobanFollowingFlora = true;
		StartCoroutine(StepMoveTo(foban.body, fobanStuckPoint.position, 3f));
		yield return new WaitForSeconds(0.5f);
	
		coil2.Activate();
		coil2.sound.Play(coil2.turnOnSound);
		elecAmbient.Play();
		yield return new WaitForSeconds(0.5f);
		
		foban.clip.CrossFade("Take_Damage");
		foban.clip.CrossFadeQueued("Take_Damage-Repeat");
		foban.SetShieldEnable(true);
		foban.sound.Play(lastFobanBarrierOn);
		yield return new WaitForSeconds(0.5f);
		
		coil1.Activate();
		coil1.sound.Play(coil1.turnOnSound);
		
		World.camera.Shake(1f);
		yield return new WaitForSeconds(0.5f);
		
		coil0.Activate();
		coil0.sound.Play(coil0.turnOnSound);
		yield return new WaitForSeconds(0.5f);
		
		coil3.Activate();
		coil3.sound.Play(coil3.turnOnSound);
		yield return new WaitForSeconds(1f);
		
		World.camera.Shake(2f);
		mIsElecticGunActivated = true;
		mIsFobanFollowingFlora = false;
	}

	public override IEnumerator StepPlay()
	{	
		Turntable.shared.StopSong();
		
		fargoTank.capsuleAmbient.Play();
		// The plate stays disabled for the whole cutscene and is enabled again only after
		// EndScene, or in OnSkipScene.
		leftPressurePlate.collider.enabled = false;
		
		// Prisoners 0 to 2 are the three named characters. Every later index is a generic
		// prisoner.
		var sturdy = fargoTank.prisoners[0];
		var brainy = fargoTank.prisoners[1];
		var me     = fargoTank.prisoners[2];
			
		sturdy.SetCostume(Preference.profile.GetCharacterCostume(Character.STURDY_ME));
		brainy.SetCostume(Preference.profile.GetCharacterCostume(Character.BRAINY_ME));
		me.SetCostume(Preference.profile.GetCharacterCostume(Character.ME_TOO));
		// Generic prisoners get costume keys counting up from 5, starting with the last index.
		// With 10 prisoners, indices 9 down to 3 get keys 5 to 11. The loop stops before key 64.
		var characterKey = 5;
		for (int i = fargoTank.prisoners.Length-1; i > 2; --i) {
			if (characterKey >= 64) {
				break;
			}
			fargoTank.prisoners[i].SetCostume(Preference.profile.GetCharacterCostume(characterKey));
			++characterKey;
		}
		
		var chat = World.current.chat;
		var containerPoint = filoPoint.position.x;
		
		commander.StartManualControl();
		commander.FaceRight();
		
		// The chat scene has to begin before any character speaks.
		yield return chat.BeginScene(this);
		
		World.camera.FlyTo(containerFocus, 2f);
		
		Turntable.shared.PlaySong(filoArriveSong, 0.1f);
		var player = World.current.fargo;
		player.StartManualControl();
		// The walk is not awaited, so the three greetings below play while the player is still
		// walking.
		StartCoroutine(StepFiloWalk(player));
		yield return new WaitForSeconds(1f);
		
		// who is this
		var meChat = chat.SpawnChatCharacter(Character.ME_TOO, ChatAnchor.BottomRight);
		yield return meChat.Say(Localized.Text("Look! It's Filo"), filoHappy);
		yield return meChat.HideCharacter();
		
		yield return new WaitForSeconds(0.4f);
		
		commander.clip.CrossFade("idle");
		var brainyChat = chat.SpawnChatCharacter(Character.BRAINY_ME, ChatAnchor.BottomRight);
		yield return brainyChat.Say(
			Localized.Text("FILO! I knew you'd come.\nAnd you're exactly 17 seconds earlier than my calculations predicted."),
			brainySurprised);
		yield return brainyChat.HideCharacter();
		
		yield return new WaitForSeconds(0.4f);
		
		commander.FaceLeft();
		var sturdyChat = chat.SpawnChatCharacter(Character.STURDY_ME, ChatAnchor.BottomRight);
		yield return sturdyChat.Say(
			Localized.Text("It's about time you got here. Any longer and I'd have broken out myself."), sturdyOoh);
		yield return sturdyChat.HideCharacter();
		
		World.camera.FlyTo(commanderFocus, 3f);
		
		// I have arrived.
		while (mIsFiloWalking) {
			yield return null;
		}
		
		// Control passes from the walking player to Filo, and the single frame of waiting comes
		// before Filo's jump.
		var filo = World.current.FindFargo(Character.FILO);
		player.StopManualControl();
		World.current.ChangeFargoLeader(filo);
		filo.StartManualControl();
		
		yield return null;
		yield return filo.JumpTo(filoPoint2.position);
		
		var filoChat = chat.SpawnChatCharacter(Character.FILO, ChatAnchor.BottomLeft);
		yield return filoChat.Say(Localized.Text("Let my friends go!"), filoAngry);
		filoChat.HideCharacter();
		
		commander.clip.CrossFade("idle");
		// The walk is not awaited, so the commander moves while his first line is shown.
		commander.WalkTo(commanderPoint.position.x);
		
		var commanderChat = chat.SpawnChatCharacter(Character.ADMIRAL, ChatAnchor.BottomRight);
		yield return commanderChat.Say(Localized.Text("Friends?! Filo, Filo, Filo. You haven't gone and gotten attached to them have you?"), fobanCommanderGreeting);
		
		World.camera.FlyTo(fobanFocus, 0.3f);
		commander.clip.CrossFade("command_repeat");
		yield return commanderChat.Say(Localized.Text("They're nothing. Less than nothing."));
		yield return commanderChat.Say(Localized.Text("Mere vessels for the power of creation. For YOUR power."));
		yield return commanderChat.Say(Localized.Text("And once I drain them all, I'll be unstoppable--"));
		
		// The 4 second music fade covers the commander's collapse; StepPlayBattleSong later stops
		// whatever is still playing.
		Turntable.shared.FadeOut(4f);
		commander.clip.CrossFade("arh");
		yield return commanderChat.Say(Localized.Text("Gah... ugh..."), fobanCommanderPain);
		
		commander.clip.CrossFade("arh_2");
		yield return commanderChat.Say(Localized.Text("Ugh... Yeeaaarrgghhhh!"), fobanCommanderPain2);
		commanderChat.HideCharacter();
		
		yield return new WaitForSeconds(0.5f);
		commander.clip.CrossFade("die");
		
		yield return new WaitForSeconds(0.5f);
		
		sound.Play(lastFobanAppear);
		StartCoroutine(StepPlayBattleSong());
		// The appearance sound and the delayed song are started first, and only the appearance
		// animation is awaited.
		yield return StartCoroutine(StepFobanAppear());
		
		World.camera.FlyTo(floraFocus2, 3f);
		
		var fobanChat = chat.SpawnChatCharacter(Character.FOBAN, ChatAnchor.BottomRight);
		yield return fobanChat.Say(Localized.Text("Blah! Blah! Blah!\nI was getting sick of that meatsuit."), lastFobanPower1);
		yield return fobanChat.Say(Localized.Text("He had his uses, though. As did you Filo."));
		yield return fobanChat.Say(Localized.Text("For centuries I've waited. Feeding on scraps to keep myself alive."), lastFobanLaugh);
		yield return fobanChat.Say(Localized.Text("But now, thanks to you, I have all the energy I need. Tonight, I FEAST!"), lastFobanPower2Or3);
		fobanChat.HideCharacter();

		foban.FaceRight();
		World.camera.FlyTo(floraFocus, 3f);
		
		yield return new WaitForSeconds(1.5f);
		sound.Play(floraArrive);
		
		// Flora's container pops out just long enough for Filo's shout, then jumps back in.
		SMMTools.SetActive(containerFlora.gameObject, true);
		containerFlora.CrossFade("flora-container-jumpout");
		
		// friends.
		yield return filoChat.Say(
			Localized.Text("FLORA!"));
		
		filoChat.HideCharacter();
			
		containerFlora.CrossFade("flora-container-jumpin");
		yield return new WaitForSeconds(1f);
		
		World.camera.FlyTo(floraFocus2, 3f);

		yield return new WaitForSeconds(0.5f);

		// a-ha
		foban.FaceLeft();
		
		yield return fobanChat.Say(
			Localized.Text("What was that?"), lastFobanWhat);
		fobanChat.HideCharacter();
		
		filo.Jump(1);
		yield return filoChat.Say(
			Localized.Text("Uh... heh, I mean, um... FLOOR, HUH!"), filoHello);
		
		// even more a-ha
		yield return filoChat.Say(
			Localized.Text("All these pipes in the floor. Is that what you're using to make more energy?"));
		filoChat.HideCharacter();
		
		SMMTools.SetActive(containerFlora.gameObject, false);
		
		// always in need of explaining
		yield return fobanChat.Say(
			Localized.Text("Energy can't be created or destroyed, only transferred."), lastFobanExplian);
		yield return fobanChat.Say(
			Localized.Text("A long time ago, the Foban's destroyed themeselves fighting over energy, spreading it throughout the galaxy."));
		yield return fobanChat.Say(
			Localized.Text("Much of that energy came to be concentrated here, on Xio."));
		yield return fobanChat.Say(
			Localized.Text("I survived, the last of my kind, but I was too weak to harness it."));
		yield return fobanChat.Say(
			Localized.Text("I needed a vessel. You Filo! You and the rest of them."), lastFobanLaugh2);
		fobanChat.HideCharacter();
		
		// more a-ha
		World.camera.FlyTo(floraFocus3, 1f);
		// Flora's walk to the panel runs during the next exchange, and the loop below waits for it
		// before she speaks.
		StartCoroutine(StepFloraWalkToPanel());
		yield return filoChat.Say(
			Localized.Text("And here I thought I was saving the world, when I was the one destroying it.\nI'm such and idiot."), filoRegret);
		filoChat.HideCharacter();
		
		yield return fobanChat.Say(
			Localized.Text("Destroy is such a harsh word. Think of it as a 'reshaping'.\nA nudge here, a shove there..."), lastFobanExplian2);
		fobanChat.HideCharacter();
		
		yield return filoChat.Say(
			Localized.Text("And the end of all life!"), filoAngry);
		filoChat.HideCharacter();
		
		yield return fobanChat.Say(Localized.Text("Well, yes. Energy as I just explained, is finite, after all."));
		yield return fobanChat.Say(
			Localized.Text("If it's any consolation, I'll put it to much better use than they ever did."));
		yield return fobanChat.HideCharacter();
		
		while (mIsFloraWalking) {
			yield return null;
		}
		
		var floraChat = chat.SpawnChatCharacter(Character.FLORA, ChatAnchor.BottomRight);
		yield return floraChat.Say(Localized.Text("Unggghhhhh... rrrrrgghhh... gyaaaaaah!"), floraAngry);
		yield return floraChat.HideCharacter();
		foban.FaceRight();
		
		fobanChat = chat.SpawnChatCharacter(Character.FOBAN, ChatAnchor.BottomLeft);
		yield return fobanChat.Say(Localized.Text("You! Get away from there! Don't touch that!"), lastFobanNo1);
		fobanChat.HideCharacter();
		
		// Flora's lever animation leads the panel's own switch animation by 0.4 seconds, and the
		// lever sound plays with the panel.
		flora.clip.CrossFade("SubSwitch");
		flora.clip.CrossFadeQueued("idle");
		yield return new WaitForSeconds(0.4f);
		sound.Play(floraLever);
		panel.CrossFade("SubSwitch");
		panel.CrossFadeQueued("Error");
		World.camera.FlyTo(endFocus, 1f);
		
		yield return new WaitForSeconds(1f);
		yield return floraChat.Say(
			Localized.Text("Ooooompfffffh!\nAhem. That was all rather undignified.\nOw! And I think I broke a nail!"), floraHappy2);
		floraChat.HideCharacter();
		
		// The coil sequence runs in parallel while Filo walks to 12 units right of the rescue
		// point and foban shouts.
		StartCoroutine(StepFobanFollowFlora());
		
		filo.WalkTo(floraRescuePoint.position.x + 12f);
		
		yield return fobanChat.Say(Localized.Text("No! That's too much power. You'll overload the machine!"), lastFobanNo2);
		yield return fobanChat.HideChatBalloon();
		
		// The outburst waits for all four coils to be on. By then the following flag was cleared
		// in the same step, so the next loop normally finishes at once.
		while (!mIsElecticGunActivated) {
			yield return null;
		}
		
		foban.clip.CrossFade("Burst_Power_take2_Repeat");
		yield return fobanChat.Say(
			Localized.Text("Unnnggggghhh... That. Felt. WONDERFUL!\nMOOOOOOOOOOOOOORRRRREEEEE!!!\nI MUST HAVE MORE!"), lastFobanMore);
		fobanChat.HideCharacter();
			
		while (mIsFobanFollowingFlora) {
			yield return null;
		}
		
		// Foban moves halfway back from the stuck point toward mFobanPoint over 2 seconds, while
		// the tank breaks open.
		StartCoroutine(StepMoveTo(foban.body, Vector3.Lerp(foban.body.position, mFobanPoint, 0.5f), 2f));
		
		fargoTank.BreakOut();
		
		yield return new WaitForSeconds(1.5f);
		
		filo.FaceLeft();
		me.StartManualControl();
		brainy.StartManualControl();
		sturdy.StartManualControl();
		
		// The three named characters line up at 5, 4 and 3 units right of the rescue point.
		sturdy.WalkTo(floraRescuePoint.position.x + 5f);
		brainy.WalkTo(floraRescuePoint.position.x + 4f);
		me.WalkTo(floraRescuePoint.position.x + 3f);
		
		for (int i = fargoTank.prisoners.Length-1; i > 2; --i) {
			fargoTank.prisoners[i].StartManualControl();
		}
		
		// Each generic prisoner gets its own target x of 249 + i*0.5 plus up to 0.5 at random. For
		// example, i = 3 gives a value from 250.5 to 251.
		for (int i = fargoTank.prisoners.Length-1; i > 2; --i) {
			StartCoroutine(StepWalkPrisoner(fargoTank.prisoners[i], 249f + i*0.5f + 0.5f*Random.value));
		}
		
		// pop out friends and dismiss them
		mFriend1 = World.current.mFargos[1];
		// This reads indices 1 and 2 of the world's fargo list, so the list must hold at least
		// three entries here.
		mFriend2 = World.current.mFargos[2];
		StartCoroutine(StepDismissFriend(mFriend1));
		StartCoroutine(StepDismissFriend(mFriend2));

		sound.Play(floraGone);
		// Flora takes the same path as prisoners standing at x 264 or more: she walks to 264, then
		// jumps to (262, 12).
		yield return flora.WalkTo(264);
		yield return flora.JumpTo(new Vector3(262, 12));

		me.FaceLeft();
		brainy.FaceLeft();
		sturdy.FaceLeft();
		// The negative x scale mirrors the sprites to match FaceLeft.
		me.body.localScale = new Vector3(-1, 1, 1);
		brainy.body.localScale = new Vector3(-1, 1, 1);
		sturdy.body.localScale = new Vector3(-1, 1, 1);
		
		yield return flora.WalkTo(floraRescuePoint.position.x);
		
		flora.FaceRight();
		
		yield return filo.Jump(1);
		yield return filo.WalkTo(filoStandPoint.position.x);
		
		filoChat = chat.SpawnChatCharacter(Character.FILO, ChatAnchor.BottomRight);
		yield return filoChat.Say(Localized.Text("This place is falling apart! You need to get out of here! Flora, take the others and go!"), filoMischief);
		filoChat.HideCharacter();
		
		// point to left, then flora comments
		filo.FaceLeft();
		
		floraChat = chat.SpawnChatCharacter(Character.FLORA, ChatAnchor.BottomLeft);
		yield return floraChat.Say(Localized.Text("Oh dear! Oh my! Feelo, you must come with us!"), floraScared);
		floraChat.HideCharacter();

		World.camera.FlyTo(filoFocus, 3f);
		
		yield return filoChat.Say(Localized.Text("No! I need to stop him. This is all my fault. I need to fix it."), filoAngry);
		filoChat.HideCharacter();
		
		sturdy.FaceTo(filo.body.position);
		brainy.FaceTo(filo.body.position);
		me.FaceTo(filo.body.position);
		
		sound.Play(earthQuakeLoop);
		
		World.camera.Shake(6f);
		
		foban.FaceLeft();
		foban.clip.CrossFade("Take_Damage");
		
		sturdy.Jump(1);
		sturdyChat = chat.SpawnChatCharacter(Character.STURDY_ME, ChatAnchor.BottomLeft);
		yield return sturdyChat.Say(Localized.Text("I'm staying!"), sturdyHappy);
		sturdyChat.HideCharacter();
		
		// Each of the three says its line and then walks to Filo's x in turn, because every walk
		// is awaited.
		yield return sturdy.WalkTo(filo.gameObject.transform.position.x);
		
		brainy.Jump(1);
		
		brainyChat = chat.SpawnChatCharacter(Character.BRAINY_ME, ChatAnchor.BottomLeft);
		yield return brainyChat.Say(Localized.Text("Me too!"), brainyHappy);
		brainyChat.HideCharacter();
		
		yield return brainy.WalkTo(filo.gameObject.transform.position.x);
		brainy.FaceLeft();
		
		me.Jump(1);
		
		meChat = chat.SpawnChatCharacter(Character.ME_TOO, ChatAnchor.BottomLeft);
		yield return meChat.Say(Localized.Text("Me three!"), filoMischief);
		meChat.HideCharacter();
		
		yield return me.WalkTo(filo.body.position.x);
		
		me.FaceLeft();

		// Report to Filo
		World.current.DespawnAgent(sturdy);
		World.current.DespawnAgent(brainy);
		World.current.DespawnAgent(me);
		
		mHeroSquad = true;
		SpawnFargo(filo.body.position, 3);
		SpawnFargo(filo.body.position, 4);
		SpawnFargo(filo.body.position, 5);
		World.current.countFargos = 4;
		World.current.ReloadFargoBridge();
		
		floraChat = chat.SpawnChatCharacter(Character.FLORA, ChatAnchor.BottomLeft);
		yield return floraChat.Say(Localized.Text("I would have expected nothing less.\nYou truly are my green knight. You all are!\nCome, little ones. We must go!"), floraGlad);
		
		floraChat.HideCharacter();
		filoChat.HideCharacter();
		
		// Prisoners leave in waves while the two dismissed friends walk out to x 242 and flora
		// takes the prisoners' exit route.
		StartCoroutine(StepReleasePrisoners());
		StartCoroutine(StepWalkOutFriend(mFriend1));
		StartCoroutine(StepWalkOutFriend(mFriend2));
		
		yield return flora.WalkTo(251);
		yield return flora.JumpTo(new Vector3(250, 12.5f));
		yield return flora.WalkTo(244);
		World.current.DespawnAgent(flora);
		
		fobanChat = chat.SpawnChatCharacter(Character.FOBAN, ChatAnchor.BottomRight);
		yield return fobanChat.Say(
			Localized.Text("Yes, Filo, please stay! We have so much more to talk about it.\nGRAHAHAHAHAHA... GRAHAHAHAHAHAHAHAHAHAHAHA"), lastFobanLaugh);
		fobanChat.HideCharacter();
		
		StartCoroutine(StepMoveTo(foban.body, mFobanPoint, 2f));
		
		World.camera.FlyTo(endFocus, 1f);
		
		// Emission is cleared and one frame passes before the eruption sequence starts them again.
		DeactivateAllLava();
		yield return null;
		
		loudLavaAmbient.Play();
		sound.Play(shortQuake);
		sound.Play(volcanoEruptionVertical);
		// Eruptions follow in order, with 1, 1 and 0.5 seconds between them: lava[2], the right
		// fountain, the left fountain, then lava[3].
		lava[2].Emit(true);
		World.camera.Quake(0.8f, 0.5f);
			
		yield return new WaitForSeconds(1f);
		
		sound.Play(volcanoEruptionFountain);
		rightFountain.Emit(true);
		World.camera.Quake(0.8f, 0.5f);
		
		yield return new WaitForSeconds(1f);
		
		sound.Play(volcanoEruptionFountain);
		leftFountain.Emit(true);
		World.camera.Quake(0.8f, 0.5f);
		
		yield return new WaitForSeconds(0.5f);
			
		sound.Play(volcanoEruptionVertical);
		lava[3].Emit(true);
		World.camera.Quake(1f, 1f);
		World.camera.Shake(3f);
			
		yield return new WaitForSeconds(2f);
		
		sound.Play(lastFobanPowerCharge);
		foban.clip.CrossFade("Burst_Power_take2_Repeat");
		
		yield return new WaitForSeconds(2f);
		
		foban.sound.Play(lastFobanImmersePower);
		foban.SetShieldEnable(true);
		foban.sound.Play(lastFobanBarrierOn);
		foban.blastParticle.Play(true);
		
		yield return new WaitForSeconds(3f);
		
		sound.Play(lastFobanPowerRelease);
		foban.clip.CrossFade("Burst_Power");
		foban.sound.Play(lastFobanSkill2, 0.5f);
		
		yield return new WaitForSeconds(1f);
		
		// The effects are shut down one second after the power release, and the shield drops while
		// the camera shakes.
		elecAmbient.Stop();
		
		DeactivateAllTeslaCoils();
		DeactivateAllLava();
		loudLavaAmbient.Stop();
		
		World.camera.Shake(1f);
		foban.SetShieldEnable(false);
		yield return new WaitForSeconds(1f);
		
		World.camera.Shake(0);
		sound.Stop(earthQuakeLoop);
		World.camera.Resume();
		
		// Cleanup runs only after the chat scene has ended: the tank, flora, coils and lava are
		// reset to their finished state.
		yield return chat.EndScene();
		
		leftPressurePlate.collider.enabled = true;
		
		DeactivateAllSceneObjects();
		DeactivateAllTeslaCoils();
		DeactivateAllLava();
		
		World.current.RestoreFargoControls();

		// Foban moves to the next scene and the field is cleared, so this scene no longer holds
		// the agent.
		if (nextScene != null) {
			nextScene.foban = foban;
			nextScene.Play();
			foban = null;
		}
	}
	
	public override void OnSkipScene()
	{
		// All coroutines are stopped first so the forced end state below is not changed by
		// StepPlay or its helpers. StepSelfUpdate is started on each friend's own component, so it
		// is not stopped here.
		StopAllCoroutines();
		
		base.OnSkipScene();
		// Lava objects that already exist are destroyed at once instead of being left to run out.
		leftFountain.DestroyAllObjectsImmediately();
		rightFountain.DestroyAllObjectsImmediately();
		for (int i = lava.Length-1; i >= 0; --i) {
			lava[i].DestroyAllObjectsImmediately();
		}
		World.current.DespawnFargoFamily();
		// The checkpoint is saved before SpawnHeroSquad, which reads the last checkpoint, so the
		// squad appears at filoStandPoint.
		World.current.SaveCheckpoint(filoStandPoint.position, Family.NOTHING);
		
		mHeroSquad = true;
		
		SpawnHeroSquad();
		
		sound.Stop(earthQuakeLoop);
		sound.RemoveAllSources();
		loudLavaAmbient.Stop();
		elecAmbient.Stop();
		
		leftPressurePlate.collider.enabled = true;
		
		DeactivateAllSceneObjects();
		DeactivateAllTeslaCoils();
		DeactivateAllLava();
		
		World.current.RestoreFargoControls();
		World.camera.Shake(0);
		World.camera.Resume();
		Turntable.shared.PlaySong(null);
		
		// On skip, foban is despawned instead of handed over, so nextScene.Play starts without
		// this scene's foban.
		if (foban != null) {
			World.current.DespawnAgent(foban);
			foban = null;
		}
		
		if (nextScene != null) {
			nextScene.Play();
		}
	}
	
	/// <summary>
	/// Shared by both ends of the scene: it opens the tank at once, hides the container and
	/// despawns flora if she still exists.
	/// </summary>
	private void DeactivateAllSceneObjects()
	{
		fargoTank.SetCollidersEnable(true);
		fargoTank.BreakOutImmediately();
		SMMTools.SetActive(containerFlora.gameObject, false);
		if (flora != null) {
			World.current.DespawnAgent(flora);
			flora = null;
		}
	}
	
	private void DeactivateAllTeslaCoils()
	{
		for (int i = teslaCoils.Length-1; i >= 0; --i) {
			var teslaCoil = teslaCoils[i];
			teslaCoil.Deactivate();
		}
	}
	
	private void DeactivateAllLava()
	{
		for (int i = lava.Length-1; i >= 0; --i) {
			lava[i].Emit(false);
		}
		leftFountain.Emit(false);
		rightFountain.Emit(false);
	}
	
	/// <summary>
	/// Releases generic prisoners in three waves 0.5 seconds apart, grouped by index modulo 7. The
	/// first wave has 1 and 5, the second has 0, 2, 3 and 4, and the third has 6. For example, i =
	/// 8 leaves first, i = 9 leaves second and i = 13 leaves last. Every remainder is covered once,
	/// so each prisoner is started exactly once.
	/// </summary>
	private IEnumerator StepReleasePrisoners()
	{
		for (int i = fargoTank.prisoners.Length-1; i > 2; --i) {
			var n = i % 7;
			if (n == 1 || n == 5) {
				StartCoroutine(StepWalkOutPrisoner(fargoTank.prisoners[i]));
			}
		}
		
		yield return new WaitForSeconds(0.5f);
		
		for (int i = fargoTank.prisoners.Length-1; i > 2; --i) {
			var n = i % 7;
			if (n == 3 || n == 4 || n == 2 || n == 0) {
				StartCoroutine(StepWalkOutPrisoner(fargoTank.prisoners[i]));
			}
		}
		
		yield return new WaitForSeconds(0.5f);
		
		for (int i = fargoTank.prisoners.Length-1; i > 2; --i) {
			var n = i % 7;
			if (n == 6) {
				StartCoroutine(StepWalkOutPrisoner(fargoTank.prisoners[i]));
			}
		}
	}
	
	/// <summary>
	/// Prisoners at x 264 or more first walk to 264 and jump to (262, 12). All of them then walk to
	/// 251, jump to (250, 12.5), walk to 242 and are despawned.
	/// </summary>
	private IEnumerator StepWalkOutPrisoner(FargoTankPrisoner prisoner)
	{
		if (prisoner.body.position.x >= 264f) {
			yield return prisoner.WalkTo(264);
			yield return prisoner.JumpTo(new Vector3(262, 12));
		}
		yield return prisoner.WalkTo(251);
		yield return prisoner.JumpTo(new Vector3(250, 12.5f));
		yield return prisoner.WalkTo(242);
		World.current.DespawnAgent(prisoner);
	}
	
	private IEnumerator StepWalkOutFriend(Fargo friend)
	{
		friend.StartManualControl();
		yield return friend.WalkAndJumpTo(242);
		World.current.DespawnAgent(friend);
	}
	
	/// <summary>
	/// After a random delay of up to 2 seconds, a prisoner walks left only if it stands right of
	/// its target. It then faces right, with its scale set back to unmirrored.
	/// </summary>
	private IEnumerator StepWalkPrisoner(FargoTankPrisoner prisoner, float targetX)
	{
		yield return new WaitForSeconds(Random.value*2f);
		if (prisoner.body.position.x > targetX) {
			if (prisoner.body.position.x >= 264f) {
				yield return prisoner.WalkTo(264);
				yield return prisoner.JumpTo(new Vector3(262, 12));
			}
			yield return prisoner.WalkTo(targetX);
		}
		prisoner.FaceRight();
		prisoner.body.localScale = new Vector3(1, 1, 1);
	}
	
	/// <summary>
	/// Calls the fargo's OnUpdate every frame for as long as the coroutine runs, which keeps a
	/// fargo removed from the world list animated.
	/// </summary>
	private IEnumerator StepSelfUpdate(Fargo fargo)
	{
		while (true) {
			fargo.OnUpdate(Time.deltaTime);
			yield return null;
		}
	}
	
	/// <summary>
	/// After the friend leaves the world's fargo list, it runs StepSelfUpdate on its own component.
	/// After a random delay of up to 2 seconds, it moves to a random x between 255 and 257 and
	/// faces right.
	/// </summary>
	private IEnumerator StepDismissFriend(Fargo friend)
	{
		World.current.RemoveFargo(friend);
		friend.StartManualControl();
		friend.StartCoroutine(StepSelfUpdate(friend));
		
		yield return new WaitForSeconds(Random.value*2f);
		
		var x = 255f + Random.value * 2f;
		yield return friend.WalkAndJumpTo(x);
		friend.FaceRight();
	}
	
	/// <summary>
	/// The character key comes from the current chapter and the friend index, and the costume is
	/// reloaded to match.
	/// </summary>
	private Fargo SpawnFargo(Vector3 position, int friendIndex)
	{
		var chapterKey = World.current.chapterKey;
		var fargo = World.current.SpawnAgent(Family.FARGO, position, Quaternion.identity) as Fargo;
		fargo.friendIndex = friendIndex;
		fargo.characterKey = Level.GetChapterCharacter(chapterKey, friendIndex);
		fargo.ReloadCostume();
		return fargo;
	}
	
	/// <summary>
	/// Builds the four-member squad at the last checkpoint: a leader with index 0 plus indices 3, 4
	/// and 5. The camera is warped there and set to follow the leader.
	/// </summary>
	private void SpawnHeroSquad()
	{
		var point = World.current.GetLastCheckpoint();
		World.current._SetHasSpawnFargoFamily(true);
		World.current.SaveCheckpoint(point, Family.NOTHING);
		var leader = SpawnFargo(point, 0);
		SpawnFargo(point, 3);
		SpawnFargo(point, 4);
		SpawnFargo(point, 5);
		World.current.countFargos = 4;
		World.camera.WarpToPoint(point);
		World.camera.SetTarget(leader.body);
	}
	
	public void OnResetLevel()
	{
		// The squad is rebuilt only once the scene has reached its end state or was skipped.
		if (mHeroSquad) {
			SpawnHeroSquad();
		}
	}
}
