/*
 * Hosts an endless side-scrolling flappy minigame. The bomber is updated in each LateUpdate, and
 * the pipe and background levels scroll by being re-offset while the bomber and camera are pulled
 * back. Each scoring trigger adds a point. Entering starts a run and saves a checkpoint. The
 * level-reset hook, registered in Start, ends the run, respawns the bomber, stores the previous
 * and best scores and reveals coin rewards. mState tells an idle scene from a run in progress, so
 * re-entering does not reset the score.
 */
using UnityEngine;
using System.Collections;

public class FlappyBomberScene : MonoBehaviour, FlappyBomberDelegate, IResettable {
	private const int STATE_IDLE = 0;
	private const int STATE_PLAYING = 1;
	public FlappyBomber bomber;
	public EndlessLevel pipeLevel, backgroundLevel;
	public TankieTurretBooth flappyBooth;
	private Vector3 mOrigin;
	private Vector3 mBomberPoint;
	public ScoreBooth scoreBooth;
	public SFX scoreSound;
	public SFXSet sound;
	public Vector3 focusOffset = new Vector3(5f, 0f, 0f);
	private Vector3 mLastTriggerPoint = Vector3.zero;
	private int mState = STATE_IDLE;
	private int mScore;
	public GameObject coin1, coin2;
	public Transform focusTarget;
	public int rewardScore1 = 50;
	public int rewardScore2 = 100;
	
	void Awake () {
		// Start points of the bomber and the pipe level. They are used to respawn the bomber and
		// to turn world x into distance along the stage.
		mBomberPoint = bomber.body.position;
		
		mOrigin = pipeLevel.body.position;
	}
	
	void Start () {
		World.current.AddResettable(this);
		scoreBooth.bestScore = SoManyMe.Preference.profile.bestFlappyBomberScore;
		bomber.SetDelegate(this);
	}
	
	public void OnPlayerEnterFlappyBomber (FlappyBomber sender) {
		if (mState != STATE_PLAYING) {
			mState = STATE_PLAYING;
			mScore = 0;
			mLastTriggerPoint = Vector3.zero;
			// The checkpoint is placed at the score booth, so a reset brings the player back
			// there.
			World.current.SaveCheckpoint(scoreBooth.transform.position);
		} else {
			// Re-entering during a run keeps the score and shows the booth only if a point has
			// been scored.
			if (mScore > 0) {
				flappyBooth.ShowBooth();
			}
		}
		flappyBooth.SetScore(mScore, false);
	}
	
	public void OnPlayerExitFlappyBomber (FlappyBomber sender) {
		flappyBooth.HideBooth(true);
	}
	
	public void OnResetLevel () {
		StopAllCoroutines();
		pipeLevel.ResetStage();
		backgroundLevel.ResetStage();
		pipeLevel.ReloadStage();
		backgroundLevel.ReloadStage();
		flappyBooth.HideBooth(false);
		if (mState == STATE_PLAYING) {
			// The bomber is respawned only when a run was in progress, and the new instance is
			// connected to this delegate again.
			bomber = (FlappyBomber) World.current.SpawnAgent(Family.FLAPPY_BOMBER, mBomberPoint, Quaternion.identity);
			bomber.SetDelegate(this);
			scoreBooth.hasPreviousScore = true;
			// The record check reads the best score before it is overwritten.
			scoreBooth.isNewRecord = mScore > SoManyMe.Preference.profile.bestFlappyBomberScore;
			SoManyMe.Preference.profile.previousFlappyBomberScore = mScore;
			SoManyMe.Preference.profile.bestFlappyBomberScore = Mathf.Max(mScore, SoManyMe.Preference.profile.bestFlappyBomberScore);
			SoManyMe.Preference.profile.dirty = true;
			SoManyMe.Preference.profile.Commit();
			scoreBooth.previousScore = SoManyMe.Preference.profile.previousFlappyBomberScore;
			scoreBooth.bestScore = SoManyMe.Preference.profile.bestFlappyBomberScore;
			StartCoroutine(StepCongratulation());
		}
		mState = STATE_IDLE;
	}
	
	IEnumerator StepCongratulation () {
		if (SoManyMe.Preference.profile.ReportAchievementBigScore(SoManyMe.Achievement.BIG_SCORE_FLAPPY_BIRD, mScore)) {
			SoManyMe.Preference.profile.Commit();
		}
		
		yield return new WaitForSeconds(1f);
		if (mScore >= rewardScore1) {
			SMMTools.SetActive(coin1.gameObject, true);
		}
		yield return new WaitForSeconds(0.5f);
		if (mScore >= rewardScore2) {
			SMMTools.SetActive(coin2.gameObject, true);
		}
	}
	
	void LateUpdate () {
		float dt = Time.deltaTime;
		bomber.OnUpdate(dt);
		
		Vector3 bounds = bomber.body.position;
		// bomberX is the bomber's distance along the whole stage, and stageX is where the loaded
		// stage ends.
		float bomberX = bounds.x - mOrigin.x + pipeLevel.stageOffset;
		float stageX = pipeLevel.stageOffset + pipeLevel.stageWidth;
		
		// When the bomber comes within 30 units of that end, both levels shift to an offset 30
		// units behind it. For example, offset 0, width 100 and bomber at 75 gives 105 > 100, so
		// the offset becomes 45. The bomber's x is then rebuilt from the updated stageOffset, and
		// the camera keeps its offset from the bomber so the shift does not show.
		if (bomberX + 30f > stageX) {
			float offset = Mathf.RoundToInt(bomberX - 30f);
			pipeLevel.SetOffset(offset);
			backgroundLevel.SetOffset(offset);
			Vector3 camPos = World.camera.body.position;
			Vector3 backPos = camPos - bounds;
			bounds.x = bomberX - pipeLevel.stageOffset + mOrigin.x;
			bomber.body.position = bounds;
			World.camera.body.position = bounds + backPos;
		}
		
		if (World.current.player == bomber) {
			focusTarget.position = bomber.body.position + focusOffset;
			World.camera.SetTarget(focusTarget);
		}
		pipeLevel.ReloadStage();
		backgroundLevel.ReloadStage();
	}
	
	public void OnFlappyEnterTrigger (FlappyTrigger trigger, Collider collider) {
		// The same trigger can fire more than once as the bomber passes. Comparing its position
		// with the last scored one makes each trigger count once.
		if (mLastTriggerPoint == trigger.body.position) return;
		mLastTriggerPoint = trigger.body.position;
		sound.Play(scoreSound);
		World.current.SpawnAgent(Family.FX_HIT, bomber.body.position + bomber.body.up, Quaternion.identity);
		mScore++;
		flappyBooth.ShowBooth();
		flappyBooth.SetScore(mScore, true);
	}
}
