/*
 * Runs the third Juggernaut chase, following the same steps as the second but with only a brief
 * trunk animation in a short scene and no dialogue. After StepRun the outcome is checked. If mHit
 * is false the level is reset; otherwise the health bar is hidden and the Juggernaut is handed to
 * nextScene. The scene registers for level resets, which restart it from the start line only while
 * mState is STATE_PLAYING.
 */
using System.Collections;
using UnityEngine;

public class JuggernautThirdChaseScene : JuggernautChaseScene, IResettable
{
	public Transform checkPoint;
	public Transform juggernautEnter;
	public Transform focusTarget;
	public JuggernautFleeScene nextScene;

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
		
		// Spawns a Juggernaut at juggernautEnter only when no earlier scene handed one over.
		if (juggernaut == null)
		{
			juggernaut = World.current.SpawnAgent(Family.JUGGERNAUT, juggernautEnter.position, Quaternion.identity) as Juggernaut;
			juggernaut.FaceLeft();
		}
		
		ChatBooth chat = World.current.chat;
		yield return chat.BeginShortScene();
		
		Fargo player = World.current.fargo;
		player.StartManualControl();
		
		juggernaut.StartManualControl();
		juggernaut.SetCollidersEnable(false);
		juggernaut.FaceLeft();
		
		yield return null;
		
		// Waits one second, then moves the trunk to the same offset twice, at 0.3 and then 0.1
		// seconds, before dismissing it.
		yield return new WaitForSeconds(1.0f);
		
		yield return juggernaut.MoveTrunk(new Vector3(0.0f, 1.5f, 0.0f), Juggernaut.MOVE_TRUNK_SPEED_LASER, 0.3f);
		yield return juggernaut.MoveTrunk(new Vector3(0.0f, 1.5f, 0.0f), Juggernaut.MOVE_TRUNK_SPEED_LASER, 0.1f);
		juggernaut.DismissTrunk();
		
		yield return chat.EndShortScene();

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
		
		// SetDamages receives 4 here, compared with 2 in the second chase.
		bossBooth.SetDamages(4);
		bossBooth.ShowHealth();
		
		yield return StartCoroutine(StepRun());
		
		// Pauses 0.4 seconds after StepRun before the outcome is judged.
		yield return new WaitForSeconds(0.4f);
		
		// A run that ends without mHit calls ResetLevel with 0.5, and this coroutine stops without
		// handing the Juggernaut on.
		if (!mHit)
		{
			World.current.ResetLevel(0.5f);
			yield break;
		}

		// The health bar is hidden with true here, while OnResetLevel passes false.
		bossBooth.HideHealth(true);

		if (nextScene != null)
		{
			if (juggernaut != null)
			{
				// Clearing the field hands ownership to nextScene, so a later reset here cannot
				// despawn it.
				nextScene.juggernaut = juggernaut;
				juggernaut = null;
			}
			
			nextScene.Play();
		}
	}
	
	public override void OnPlayerWinBombardScene()
	{
		base.OnPlayerWinBombardScene();
		
		mState = STATE_CLEARED;
	}
	
	public override void OnSkipScene()
	{
		StopAllCoroutines();
		base.OnSkipScene();
		
		StartCoroutine(StepChase());
	}

	public virtual void OnResetLevel()
	{
		// Ignores resets that happen before the chase starts or after it is cleared.
		if (mState != STATE_PLAYING)
			return;
		
		if (juggernaut != null)
		{
			World.current.DespawnAgent(juggernaut);
			juggernaut = null;
		}
		StopAllCoroutines();
		
		SetPlayerSpeed(playerNormalSpeed);
		
		mCursor = startLine.position;
		center.position = mCursor;
		
		bossBooth.SetDamages(4);
		bossBooth.HideHealth(false);
		
		StartCoroutine(StepPlay());
		
		Vector3 focusPosition = focusTarget.position;
		World.camera.SetCameraSize(-focusPosition.z);
		// Camera size comes from the negated z of focusTarget, and the camera warps there so the
		// restart opens already framed.
		World.camera.WarpToPoint(focusPosition);
		StartCoroutine(StepQuickFixRestartLevelCameraPosition(focusPosition));
	}

	/// <summary>
	/// Repeats the warp one frame later to the same point.
	/// </summary>
	IEnumerator StepQuickFixRestartLevelCameraPosition(Vector3 point)
	{
		yield return null;
		World.camera.WarpToPoint(point);
	}
}
