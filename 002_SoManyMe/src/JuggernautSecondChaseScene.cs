/*
 * Drives the second chase against the Juggernaut. StepPlay saves a checkpoint and spawns the
 * Juggernaut if none was handed over. It then plays a trunk animation, with dialogue the first
 * time and as a short scene after that. StepChase then sends the Juggernaut walking right and runs
 * the base StepRun; when the run ends, the Juggernaut is passed to nextScene and that scene is
 * played. The scene registers itself as resettable, and OnResetLevel acts only while mState is
 * STATE_PLAYING, restarting the chase from the start line.
 */
using System.Collections;
using UnityEngine;

public class JuggernautSecondChaseScene : JuggernautChaseScene, IResettable
{
	public Transform checkPoint;
	public Transform juggernautEnter;
	public Transform focusTarget;
	public Cloud9Voice cloud9Voice;
	public JuggernautBombardScene nextScene;
	
	/// <summary>
	/// Set the first time the full dialogue plays and never cleared here, so every restart after a
	/// level reset takes the short-scene branch.
	/// </summary>
	bool mIsDialogPlayed;
	
	void Awake()
	{
		World.current.AddResettable(this);
	}

	public override IEnumerator StepPlay()
	{
		mState = STATE_PLAYING;
		
		World.camera.FlyTo(focusTarget, 2.0f);
		
		World.current.SaveCheckpoint(checkPoint.position);
		
		yield return null;
		
		// A Juggernaut may already have been assigned by an earlier scene; one is spawned at
		// juggernautEnter only when none is present.
		if (juggernaut == null)
		{
			juggernaut = World.current.SpawnAgent(Family.JUGGERNAUT, juggernautEnter.position, Quaternion.identity) as Juggernaut;
			juggernaut.FaceLeft();
		}
		
		if (!mIsDialogPlayed)
		{
			mIsDialogPlayed = true;
			ChatBooth chat = World.current.chat;
			yield return chat.BeginScene(this);
			
			Fargo player = World.current.fargo;
			player.StartManualControl();
			player.FaceRight();
			
			// The Juggernaut is held still with its colliders off during the cutscene; StepChase
			// turns the colliders back on.
			juggernaut.StartManualControl();
			juggernaut.SetCollidersEnable(false);
			juggernaut.FaceLeft();
			
			yield return null;
			
			yield return juggernaut.MoveTrunk(new Vector3(1.0f, 1.5f, 0.0f), Juggernaut.MOVE_TRUNK_SPEED_LASER, 0.3f);
			World.current.PlayVoice(cloud9Voice.laugh);
			// After a 0.3 second move to x offset 1, the trunk swings between offsets 0 and 1
			// three times at 0.2 seconds per move, then makes a final 0.1 second move.
			for (int k = 0; k < 3; k++)
			{
				yield return juggernaut.MoveTrunk(new Vector3(0.0f, 1.5f, 0.0f), Juggernaut.MOVE_TRUNK_SPEED_LASER, 0.2f);
				yield return juggernaut.MoveTrunk(new Vector3(1.0f, 1.5f, 0.0f), Juggernaut.MOVE_TRUNK_SPEED_LASER, 0.2f);
			}
			yield return juggernaut.MoveTrunk(new Vector3(1.0f, 1.5f, 0.0f), Juggernaut.MOVE_TRUNK_SPEED_LASER, 0.1f);
			juggernaut.DismissTrunk();
			
			player.FaceRight();
			
			ChatCharacter juggChat = chat.SpawnChatCharacter(SoManyMe.Character.JUGGERNAUT, ChatAnchor.BottomRight);
			juggChat.speakerLabel.text = Localized.Text("Juggernaut Captain");
			yield return juggChat.Say(Localized.Text("(Drat! Power reserves are running low...)"));
			yield return juggChat.Say(Localized.Text("Nice try, specimen. But I have more important business to attend to."), cloud9Voice.explain);
			yield return juggChat.HideCharacter();
			
			yield return chat.EndScene();
		}
		else
		{
			// Later attempts repeat the same trunk animation inside a short scene but drop the
			// spoken lines.
			ChatBooth chat = World.current.chat;
			yield return chat.BeginShortScene();
			
			Fargo player = World.current.fargo;
			player.StartManualControl();
			player.FaceRight();
			
			juggernaut.StartManualControl();
			juggernaut.SetCollidersEnable(false);
			juggernaut.FaceLeft();
			
			yield return null;
			player.FaceRight();
			
			yield return juggernaut.MoveTrunk(new Vector3(1.0f, 1.5f, 0.0f), Juggernaut.MOVE_TRUNK_SPEED_LASER, 0.3f);
			World.current.PlayVoice(cloud9Voice.laugh);
			for (int k = 0; k < 3; k++)
			{
				yield return juggernaut.MoveTrunk(new Vector3(0.0f, 1.5f, 0.0f), Juggernaut.MOVE_TRUNK_SPEED_LASER, 0.2f);
				yield return juggernaut.MoveTrunk(new Vector3(1.0f, 1.5f, 0.0f), Juggernaut.MOVE_TRUNK_SPEED_LASER, 0.2f);
			}
			yield return juggernaut.MoveTrunk(new Vector3(1.0f, 1.5f, 0.0f), Juggernaut.MOVE_TRUNK_SPEED_LASER, 0.1f);
			juggernaut.DismissTrunk();
			
			yield return chat.EndShortScene();
		}

		// The chase runs as its own coroutine, so OnSkipScene and OnResetLevel can enter it or
		// stop it directly.
		StartCoroutine(StepChase());
	}

	IEnumerator StepChase()
	{
		juggernaut.cockpit.action = Agent.ACTION_WALK;
		juggernaut.cockpit.direction = Vector3.right;
		juggernaut.SetCollidersEnable(true);
		juggernaut.mode = Juggernaut.MODE_CHASE;
		
		World.current.EnterRoom(room);
		World.camera.Resume();
		
		Fargo player = World.current.fargo;
		player.FaceRight();
		SetPlayerSpeed(playerNormalSpeed);
		
		World.current.RestoreFargoControls();
		
		// SetDamages receives 2 for this chase; the third chase passes 4.
		bossBooth.SetDamages(2);
		bossBooth.ShowHealth();
		
		yield return StartCoroutine(StepRun());
		
		if (nextScene != null)
		{
			if (juggernaut != null)
			{
				// The field is cleared when the Juggernaut passes to nextScene, so a later
				// OnResetLevel here cannot despawn the agent the next scene is now using.
				nextScene.juggernaut = juggernaut;
				juggernaut = null;
			}

			nextScene.Play();
		}
	}
	
	public override void OnPlayerWinBombardScene()
	{
		base.OnPlayerWinBombardScene();
		
		// Once cleared, the mState guard in OnResetLevel makes later level resets ignore this
		// chase.
		mState = STATE_CLEARED;
	}
	
	public override void OnSkipScene()
	{
		StopAllCoroutines();
		base.OnSkipScene();
		
		// Skipping cuts the intro and goes straight to the chase with the current Juggernaut.
		StartCoroutine(StepChase());
	}
	
	public virtual void OnResetLevel()
	{
		// Resets that happen before this chase starts or after it is cleared are ignored.
		if (mState != STATE_PLAYING)
			return;

		if (juggernaut != null)
		{
			World.current.DespawnAgent(juggernaut);
			juggernaut = null;
		}

		StopAllCoroutines();
		
		SetPlayerSpeed(playerNormalSpeed);
		
		// mCursor and center return to startLine, so the restarted StepRun begins from the start
		// of the course.
		mCursor = startLine.position;
		center.position = mCursor;
		
		bossBooth.SetDamages(2);
		bossBooth.HideHealth(false);
		
		StartCoroutine(StepPlay());
		
		Vector3 focusPosition = focusTarget.position;
		// The camera size comes from the negated z of focusTarget, and the camera warps there
		// instead of flying, so the restart opens already framed.
		World.camera.SetCameraSize(-focusPosition.z);
		World.camera.WarpToPoint(focusPosition);
		StartCoroutine(StepQuickFixRestartLevelCameraPosition(focusPosition));
	}
	
	/// <summary>
	/// Warps to the same point once more one frame later, applying it again after that frame's
	/// other updates.
	/// </summary>
	IEnumerator StepQuickFixRestartLevelCameraPosition(Vector3 point)
	{
		yield return null;
		World.camera.WarpToPoint(point);
	}
}
