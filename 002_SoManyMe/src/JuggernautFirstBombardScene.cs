/*
 * Opens the bombard fight. The juggernaut is spawned only if no other scene handed one over. The
 * intro dialogue plays the first time only; later runs replay just the jump-in moves, then start
 * StepBattle. StepBattle runs the inherited StepRun loop, notifies the previous chase scene,
 * passes the juggernaut to the next chase scene and plays it. The scene registers with the world
 * as resettable, so a level reset during play despawns the juggernaut and stops its coroutines.
 * OnSkipScene goes straight to StepBattle.
 */
using UnityEngine;
using System.Collections;

public class JuggernautFirstBombardScene : JuggernautBombardScene, IResettable {

	public Transform juggernautEnter;
	private bool mDialogPlayed;

	public Transform playerPointBeforeJump;
	public Transform playerPoint;

	public JuggernautChaseScene previousScene;
	public JuggernautChaseScene nextScene;

	public FiloVoice filoVoice;
	public Cloud9Voice cloud9Voice;

	/// <summary>
	/// This flag is never cleared, so after the first run, even across level resets, only the
	/// jump-in moves replay.
	/// </summary>
	private bool mIsDialogPlayed;
	public Transform playerVictoryPoint;

	private void Awake() {
		World.current.AddResettable(this);
	}

	public override IEnumerator StepPlay() {
		mState = STATE_PLAYING;
		
		// A chase scene may already have assigned the juggernaut; otherwise it is spawned at
		// juggernautEnter.
		if (juggernaut == null) {
			juggernaut = World.current.SpawnAgent(Family.JUGGERNAUT,
												  juggernautEnter.position,
												  Quaternion.identity) as Juggernaut;
		}
		
		if (!mIsDialogPlayed) {
			mIsDialogPlayed = true;
		
			ChatBooth chat = World.current.chat;
			yield return chat.BeginScene(this);
		
			Fargo player = World.current.fargo;
			player.StartManualControl();
			player.FaceRight();
			player.WalkAndJumpTo(playerPointBeforeJump.position.x);
			juggernaut.StartManualControl();
			juggernaut.SetCollidersEnable(false);
			
			yield return null;
			yield return juggernaut.WaitWhileJumping();
			
			juggernaut.FaceLeft();
			juggernaut.JumpTo(playerPointBeforeJump.position); // jump fargo
			yield return new WaitForSeconds(1.2f);
			// This cancels the WalkAndJumpTo still in progress so that JumpBackTo fully controls
			// the player's dodge.
			player.StopAllCoroutines();
			player.StopAllActions();

			yield return player.JumpBackTo(playerPoint.position, 6.0f);
			World.current.SpawnEmoticon(Family.EMOTICON_PANIC, player);
			yield return juggernaut.WaitWhileJumping();
			
			ChatCharacter juggChat = chat.SpawnChatCharacter(SoManyMe.Character.JUGGERNAUT,
															 ChatAnchor.BottomRight);
			juggChat.speakerLabel.text = Localized.Text("Juggernaut Captain");
			yield return juggChat.Say(Localized.Text("For such a diminutive creature your speed is remarkable. How did you catch up to me?!"),
									  cloud9Voice.threaten);
			yield return juggChat.Say(Localized.Text("No matter. You will have the great honor of being the first to experience the mind-blowing power of the [purple]Juggernaut[-],"),
									  cloud9Voice.explain);
			yield return juggChat.Say(Localized.Text("the pinnacle of Cloud-9 weapons technology! Two tons of miscreant-stomping, small fry-smashing,"),
									  cloud9Voice.explain);
			yield return juggChat.Say(Localized.Text("nature-crushing power hot off the production line. "),
									  cloud9Voice.laugh);
			juggChat.HideCharacter();
			ChatCharacter filoChat = chat.SpawnChatCharacter(SoManyMe.Character.FILO,
															 ChatAnchor.BottomLeft);
			yield return filoChat.Say(Localized.Text("You're a strange man,\nyou know that?"),
									  filoVoice.hello);
			filoChat.HideCharacter();
			yield return juggChat.Say(Localized.Text("Enough prattle, specimen! FIGHT!"),
									  cloud9Voice.pissed);
			juggChat.HideCharacter();
		
			yield return chat.EndScene();
			
		} else {
			Fargo player = World.current.fargo;
			player.StartManualControl();
			player.FaceRight();
			player.WalkAndJumpTo(playerPointBeforeJump.position.x);
			juggernaut.StartManualControl();
			juggernaut.SetCollidersEnable(false);
			
			yield return null;
			yield return juggernaut.WaitWhileJumping();
			
			juggernaut.FaceLeft();
			juggernaut.JumpTo(playerPointBeforeJump.position); // jump fargo
			yield return new WaitForSeconds(1.2f);
			player.StopAllCoroutines();
			player.StopAllActions();

			yield return player.JumpBackTo(playerPoint.position, 6.0f);
			World.current.SpawnEmoticon(Family.EMOTICON_PANIC, player);
			yield return juggernaut.WaitWhileJumping();
		}

		yield return new WaitForSeconds(0.2f);

		// The battle is started but not yielded, so StepPlay ends while StepBattle runs as its own
		// coroutine. StopAllCoroutines in OnSkipScene and OnResetLevel stops it as well.
		StartCoroutine(StepBattle());
	}
	
	private IEnumerator StepBattle() {
		World.camera.Resume();
		// StepRun returns only once damage reaches endDamages, so everything below runs only after
		// a win.
		yield return StartCoroutine(StepRun());
		
		Fargo player = World.current.fargo;
		player.StartManualControl();
		player.FaceRight();
		if (previousScene != null) {
			previousScene.OnPlayerWinBombardScene();
		}
		if (nextScene != null) {
			// Ownership of the juggernaut moves to nextScene. Clearing this field keeps
			// OnResetLevel here from despawning an agent the next scene is using.
			if (juggernaut != null) {
				nextScene.juggernaut = juggernaut;
				juggernaut = null;
			}
			nextScene.Play();
		}
		// After this point OnResetLevel does nothing for this scene.
		mState = STATE_CLEARED;
	}
	
	/// <summary>
	/// A skip abandons the intro wherever it stopped and starts the battle at once.
	/// </summary>
	public override void OnSkipScene() {
		StopAllCoroutines();
		base.OnSkipScene();
		
		StartCoroutine(StepBattle());
	}
	
	/// <summary>
	/// A reset matters only while the fight is in progress. Despawning the juggernaut leaves the
	/// field null, so a later StepPlay spawns a fresh one.
	/// </summary>
	public void OnResetLevel() {
		if (mState != STATE_PLAYING) {
			return;
		}
		
		if (juggernaut != null) {
			World.current.DespawnAgent(juggernaut);
			juggernaut = null;
		}
		SMMTools.SetActive(lockArea, false);
		
		StopAllCoroutines();
	}
}
