/*
 * Runs the first chase. It saves a checkpoint, spawns the juggernaut if none was assigned, plays a
 * short trunk-waving intro, then runs the inherited StepRun loop and hands the juggernaut to the
 * bombard scene. A level reset during play despawns the juggernaut, restores cursor, run speed and
 * health display, restarts StepPlay and warps the camera back. The scene counts as cleared only
 * when the bombard scene reports a win through OnPlayerWinBombardScene.
 */
using UnityEngine;
using System.Collections;

public class JuggernautFirstChaseScene : JuggernautChaseScene, IResettable {
	
	public Transform checkPoint;
	public Transform juggernautEnter;
	public Transform focusTarget;
	
	public Cloud9Voice cloud9Voice;
	
	public JuggernautBombardScene nextScene;
	
	private void Awake() {
		World.current.AddResettable(this);
	}
	
	public override IEnumerator StepPlay() {
		mState = STATE_PLAYING;
		
		World.camera.FlyTo(focusTarget, 2.0f);
		// The checkpoint is saved before anything is spawned, so a reset returns the player to the
		// start of this chase.
		World.current.SaveCheckpoint(checkPoint.position);
		yield return null;
		
		if (juggernaut == null) {
			juggernaut = World.current.SpawnAgent(Family.JUGGERNAUT,
												  juggernautEnter.position,
												  Quaternion.identity) as Juggernaut;
		}
		
		Fargo player = World.current.fargo;
		player.StartManualControl();
		juggernaut.StartManualControl();
		juggernaut.SetCollidersEnable(false);
		juggernaut.FaceRight();
		yield return null;
		
		ChatBooth chat = World.current.chat;
		yield return chat.BeginShortScene();
		
		// The trunk sways between offsets x 1 and x 0 at height 1.5 three times, then moves back
		// to x 1 before it is dismissed.
		yield return juggernaut.MoveTrunk(new Vector3(1,1.5f,0), 5, 0.3f);
		World.current.PlayVoice(cloud9Voice.laugh);
		for (int i=0; i<3; ++i) {
			yield return juggernaut.MoveTrunk(new Vector3(0,1.5f,0), 5, 0.2f);
			yield return juggernaut.MoveTrunk(new Vector3(1,1.5f,0), 5, 0.2f);
		}
		yield return juggernaut.MoveTrunk(new Vector3(1,1.5f,0), 5, 0.1f);
		juggernaut.DismissTrunk();
		
		juggernaut.cockpit.action = Agent.ACTION_WALK;
		juggernaut.cockpit.direction = Vector3.right;
		juggernaut.SetCollidersEnable(true);
		juggernaut.mode = Juggernaut.MODE_PERFORM;

		World.current.EnterRoom(room);
		World.camera.Resume();
		player.FaceRight();
		
		yield return chat.EndScene();
		// Run speed is reset to 6 before controls return, and StepRun then adjusts it frame by
		// frame.
		SetPlayerSpeed(6);
		World.current.RestoreFargoControls();
		bossBooth.SetDamages(0);
		bossBooth.ShowHealth();
		yield return StartCoroutine(StepRun());
		
		// The juggernaut is handed over only after the chase loop returns, and the field is
		// cleared so this scene's reset no longer despawns it.
		if (nextScene != null) {
			if (juggernaut != null) {
				nextScene.juggernaut = juggernaut;
				juggernaut = null;
			}
			nextScene.Play();
		}
	}
	
	public override void OnPlayerWinBombardScene() {
		base.OnPlayerWinBombardScene();
		mState = STATE_CLEARED;
	}
	
	public virtual void OnResetLevel() {
		if (mState != STATE_PLAYING) {
			return;
		}
		
		if (juggernaut != null) {
			World.current.DespawnAgent(juggernaut);
			juggernaut = null;
		}
		StopAllCoroutines();
		SetPlayerSpeed(6);
		mCursor = startLine.position;
		center.position = mCursor;
		bossBooth.SetDamages(0);
		bossBooth.HideHealth(false);
		// Restarting StepPlay spawns a new juggernaut and saves the checkpoint again.
		StartCoroutine(StepPlay());
		
		Vector3 p = focusTarget.position;
		// The camera size comes from the negated z of the focus point; for example, z -10 gives
		// size 10.
		World.camera.SetCameraSize(-p.z);
		World.camera.WarpToPoint(p);
		// The warp is repeated one frame later so the camera ends at the focus point even if
		// something moves it in the meantime.
		StartCoroutine(StepQuickFixRestartLevelCameraPosition(p));
	}
	
	private IEnumerator StepQuickFixRestartLevelCameraPosition(Vector3 point) {
		yield return null;
		World.camera.WarpToPoint(point);
	}
}
