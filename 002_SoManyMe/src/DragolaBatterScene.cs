/*
 * Runs the batting minigame. A charge timer counts down, the dinosaur hits a pooled ball, and the
 * ball's flight is simulated by hand until it drops below a floor height; the horizontal distance
 * is the score. The DragolaBatter reports enter, exit, charge start and charge amount through the
 * delegate methods. Starting a charge restarts StepBatting, which writes the result to the profile
 * and the score booth, and StepCongratulation then reveals coins by threshold. The ball is dropped
 * after each flight and spawned again at the stored start point on the next entry.
 */
using UnityEngine;
using System.Collections;

public class DragolaBatterScene : MonoBehaviour, DragolaBatterDelegate {
	public DragolaBatter dragola;
	public DragolaBatterButton button;
	public DragolaBatterBooth dragolaBooth;
	public DragolaBatterBall dragolaBall;
	public ScoreBooth scoreBooth;
	public Agent[] explosionPool;
	public float ballGravity = -30f;
	public float ballPowerFactor = 3f;
	public float ballLaunchDegree = 45f;
	public float timeout = 2f;
	public SFX chargeSound;
	public SFX ballTouchDown;
	public SFXSet sound;
	public int rewardScore1 = 50;
	public int rewardScore2 = 100;
	public Room room;
	/// <summary>
	/// Launch point captured in Awake from the placed ball. Every flight starts here, and the score
	/// is measured from its x.
	/// </summary>
	private Vector3 mBallPoint;
	public Vector3 ballVelocity;
	public Transform focusTarget;
	public GameObject coin1, coin2;
	
	void Awake () {
		// Each placed explosion agent is tagged with the FX_HIT family, the same family spawned at
		// the moment of impact, and is then despawned before play.
		for (int i=explosionPool.Length-1; i>=0; --i) {
			Agent agent = explosionPool[i];
			agent.poolIndex = Family.FX_HIT;
			World.current.DespawnAgent(agent);
		}
		
		dragola.SetDelegate(this);
		
		// The placed ball's position is kept, then that ball is despawned and replaced by one
		// spawned from the BATTER_BALL family at the same point.
		mBallPoint = dragolaBall.body.position;
		World.current.DespawnAgent(dragolaBall);
		SoManyMe.Profile profile = SoManyMe.Preference.profile;
		scoreBooth.bestScore = profile.bestDragolaBatterScore;
		
		dragolaBall = World.current.SpawnAgent(Family.BATTER_BALL, mBallPoint, Quaternion.identity) as DragolaBatterBall;
	}
	
	public void OnPlayerEnterDragolaBatter (DragolaBatter sender) {
		World.current.EnterRoom(room);
		World.camera.maxSize = 6f;
		World.camera.targetSize = 6f;
		dragolaBooth.HideBooth(true);
		button.Show();
		
		// The ball is set to null after each flight, so a new one is spawned here with its trail
		// cleared and its idle animation restarted.
		if (dragolaBall == null) {
			dragolaBall = World.current.SpawnAgent(Family.BATTER_BALL, mBallPoint, Quaternion.identity) as DragolaBatterBall;
			dragolaBall.trailParticle.Stop(true);
			dragolaBall.trailParticle.Clear();
			dragolaBall.body.position = mBallPoint;
			dragolaBall.clip.Play("Default Take");
		}
	}
	
	public void OnPlayerExitDragolaBatter (DragolaBatter sender) {
		button.Hide();
		World.camera.springness = 4f;
		World.camera.maxSize = 8f;
		World.camera.targetSize = 8f;
		World.current.ExitRoom(room);
	}
	
	IEnumerator StepBatting () {
		dragolaBooth.SetScore(0, false);
		dragolaBooth.SetDistance(0);
		dragolaBooth.SetProgress(1f);
		dragolaBooth.ShowBooth();
		
		sound.Play(chargeSound);
		
		// With timeout 2, progress falls from 1 to 0 over two seconds of frames. The hit happens
		// on the first frame where progress reaches 0.
		float timer = timeout;
		while (true) {
			timer -= Time.deltaTime;
			float progress = Mathf.Clamp01(timer / timeout);
			dragolaBooth.SetProgress(progress);
			if (progress <= 0) {
				break;
			} else {
				yield return null;
			}
		}
		
		button.Hide();
		dragola.BatterHit();
		World.camera.Quake(0.5f, 0.5f);
		World.current.SpawnAgent(Family.FX_HIT, dragolaBall.body.position, Quaternion.identity);
		dragolaBall.trailParticle.Play(true);
		dragolaBall.clip.Play("atk");
		dragolaBall.clip.PlayQueued("Flying");
		StartCoroutine(StepHideCharge(0.5f));
		
		World.camera.springness = 12f;
		World.camera.maxSize = 12f;
		World.camera.targetSize = 12f;
		
		int mScore = 0;
		Vector3 p = mBallPoint;
		// Velocity is the right vector rotated by ballLaunchDegree around z and scaled by
		// ballPowerFactor times battingPower. With 45 degrees, factor 3 and power 10, the speed is
		// 30, about 21.2 on each axis.
		ballVelocity = Quaternion.Euler(0f, 0f, ballLaunchDegree) * Vector3.right * (ballPowerFactor * dragola.battingPower);
		Debug.Log("power: "+ dragola.battingPower);
		while (true) {
			World.camera.SetTarget(dragolaBall.body);
			float dt = Time.deltaTime;
			// Each frame, gravity first lowers the vertical velocity and then the position
			// advances. The score is the x distance from launch, rounded, so 123.6 becomes 124.
			ballVelocity.y += ballGravity * dt;
			p += ballVelocity * dt;
			dragolaBall.body.position = p;
			mScore = Mathf.RoundToInt(p.x - mBallPoint.x);
			dragolaBooth.SetDistance(mScore);
			yield return null;
			// The check comes after the yield, so the frame that drops below y -3.5 is still drawn
			// and scored before the loop ends.
			if (p.y <= -3.5f) {
				break;
			}
		}
		
		scoreBooth.hasPreviousScore = true;
		// isNewRecord compares against the best score before the next lines overwrite it, so this
		// order matters.
		scoreBooth.isNewRecord = mScore > SoManyMe.Preference.profile.bestDragolaBatterScore;
		SoManyMe.Preference.profile.previousDragolaBatterScore = mScore;
		SoManyMe.Preference.profile.bestDragolaBatterScore = Mathf.Max(mScore, SoManyMe.Preference.profile.bestDragolaBatterScore);
		SoManyMe.Preference.profile.dirty = true;
		SoManyMe.Preference.profile.Commit();
		scoreBooth.previousScore = SoManyMe.Preference.profile.previousDragolaBatterScore;
		scoreBooth.bestScore = SoManyMe.Preference.profile.bestDragolaBatterScore;
		focusTarget.position = dragolaBall.body.position + Vector3.right * 5f;
		World.camera.SetTarget(focusTarget);
		World.camera.maxSize = 6f;
		World.camera.targetSize = 6f;
		sound.Play(ballTouchDown);
		dragolaBall.velocity = new Vector3(8f, 20f);
		dragolaBall.OnDead();
		dragolaBall = null;
		
		if ((scoreBooth.isNewRecord) && (mScore > 200)) {
			// WaitForSeconds counts scaled time, so 0.3 seconds at timeScale 0.15 gives about two
			// real seconds of slow motion.
			Time.timeScale = 0.15f;
			yield return new WaitForSeconds(0.3f);
			Time.timeScale = 1f;
			yield return new WaitForSeconds(1f);
		} else {
			yield return new WaitForSeconds(2f);
		}
		
		World.camera.SetTarget(World.current.player.body);
		dragola.ExitDinosaur();
		StartCoroutine(StepCongratulation(mScore));
	}
	
	IEnumerator StepCongratulation (int mScore) {
		if (SoManyMe.Preference.profile.ReportAchievementBigScore(SoManyMe.Achievement.BIG_SCORE_DRAGOLA_BATTER, mScore)) {
			SoManyMe.Preference.profile.Commit();
		}
		
		yield return new WaitForSeconds(1f);
		// Coins appear in turn: the first after one second if the score is at least rewardScore1,
		// the second half a second later if it is at least rewardScore2.
		if (mScore >= rewardScore1) {
			SMMTools.SetActive(coin1.gameObject, true);
		}
		yield return new WaitForSeconds(0.5f);
		if (mScore >= rewardScore2) {
			SMMTools.SetActive(coin2.gameObject, true);
		}
	}
	
	IEnumerator StepHideCharge (float sec) {
		yield return new WaitForSeconds(sec);
		dragolaBooth.HideCharge(true);
	}
	
	public void OnDragolaBatterStartCharging (DragolaBatter sender) {
		// Stopping all coroutines leaves only one batting sequence running. It also cancels any
		// pending coin reveal or charge hide.
		StopAllCoroutines();
		StartCoroutine(StepBatting());
	}
	
	public void OnDragolaBatterCharging (DragolaBatter sender, int charge) {
		dragolaBooth.SetScore(charge, true);
	}
}
