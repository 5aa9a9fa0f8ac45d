/*
 * Runs the turret minigame. Entering the room starts a run whose coroutines spawn watcher monsters
 * at a rising pace, and each watcher killed adds a point. The level-reset hook ends the run: it
 * despawns the remaining watchers, writes the scores to the profile and the score booth, and
 * reveals coins by threshold. mState keeps a run in progress from restarting when the player
 * re-enters.
 */
using UnityEngine;
using System.Collections;

public class TankieTurretScene : MonoBehaviour, TankieTurretDelegate, IResettable {
	private const int STATE_IDLE = 0;
	private const int STATE_PLAYING = 1;
	public Agent[] pool;
	public Room room;
	private int mScore;
	public TankieTurret turret;
	public TankieTurretBooth turretBooth;
	public ScoreBooth scoreBooth;
	private int mState = STATE_IDLE;
	public GameObject coin1, coin2;
	public int rewardScore1 = 50;
	public int rewardScore2 = 100;
	
	public Transform watcherSpawnPoint, watcherPatrolPoint;
	
	private float startTime;
	
	void Start () {
		World.current.AddResettable(this);
		
		SoManyMe.Profile profile = SoManyMe.Preference.profile;
		scoreBooth.bestScore = profile.bestTankieTurretScore;
		turret.SetDelegate(this);
		// Watchers placed in the scene are despawned at start.
		for (int i=pool.Length-1; i>=0; --i) {
			World.current.DespawnAgent(pool[i]);
		}
	}
	
	public void OnPlayerEnterTankieTurret (TankieTurret sender) {
		World.camera.maxSize = 20f;
		World.current.EnterRoom(room);
		// The checkpoint is saved at the score booth on every entry, so a reset brings the player
		// back there.
		World.current.SaveCheckpoint(scoreBooth.transform.position);
		if (mState != STATE_PLAYING) {
			mScore = 0;
			mState = STATE_PLAYING;
			StartCoroutine(StepPlay());
		}
		if (mScore > 0) {
			turretBooth.ShowBooth();
		}
	}
	
	public void OnPlayerExitTankieTurret (TankieTurret sender) {
		World.camera.maxSize = 8f;
		World.current.ExitRoom(room);
		turretBooth.HideBooth(true);
	}
	
	public void OnResetLevel () {
		World.camera.maxSize = 8f;
		World.current.ExitRoom(room);
		StopAllCoroutines();
		World.current.DespawnAllAgentsInPool(Family.WATCHER);
		turretBooth.HideBooth(false);
		if (mState == STATE_PLAYING) {
			scoreBooth.hasPreviousScore = true;
			// The record check reads the best score before it is overwritten.
			scoreBooth.isNewRecord = mScore > SoManyMe.Preference.profile.bestTankieTurretScore;
			SoManyMe.Preference.profile.previousTankieTurretScore = mScore;
			SoManyMe.Preference.profile.bestTankieTurretScore = Mathf.Max(mScore, SoManyMe.Preference.profile.bestTankieTurretScore);
			SoManyMe.Preference.profile.dirty = true;
			SoManyMe.Preference.profile.Commit();
			scoreBooth.previousScore = SoManyMe.Preference.profile.previousTankieTurretScore;
			scoreBooth.bestScore = SoManyMe.Preference.profile.bestTankieTurretScore;
			StartCoroutine(StepCongratulation());
		}
		mState = STATE_IDLE;
	}
	
	IEnumerator StepCongratulation () {
		if (SoManyMe.Preference.profile.ReportAchievementBigScore(SoManyMe.Achievement.BIG_SCORE_TANKIE_TURRET, mScore)) {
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
	
	private void SpawnWatcher () {
		Monster watcher = World.current.SpawnAgent(Family.WATCHER, watcherSpawnPoint.position, Quaternion.identity) as Monster;
		// Speed grows with time since the run began: 1 at the start and 4 after 30 seconds.
		watcher.runSpeed = (Time.time - startTime) * 0.1f + 1f;
		watcher.OnMonsterDead = OnWatcherDead;
		watcher.StartManualControl();
		watcher.WalkTo(watcherPatrolPoint.position.x);
	}
	
	void OnWatcherDead (Monster monster) {
		turretBooth.ShowBooth();
		mScore++;
		turretBooth.SetScore(mScore, true);
	}
	
	IEnumerator StepSpawnBasic () {
		SpawnWatcher();
		while (true) {
			// The base wait shrinks by 0.07 seconds per elapsed second, from 4 down to a floor of
			// 0.8 reached near 46 seconds, and up to one random second is added. A watcher spawns
			// only while more than one is unused in the pool.
			yield return new WaitForSeconds(Mathf.Max(4f - (Time.time - startTime) * 0.07f, 0.8f) + Random.value * 1f);
			if (World.current.CountUnusedAgent(Family.WATCHER) > 1) {
				SpawnWatcher();
			}
		}
	}
	
	IEnumerator StepSpawnMob () {
		while (true) {
			yield return new WaitForSeconds(2f + Random.value * 3f);
			// Every 2 to 5 seconds, one watcher spawns if more than three are unused. Otherwise
			// this loop checks every 0.3 seconds until more than eight are unused, then goes back
			// to the next wait.
			if (World.current.CountUnusedAgent(Family.WATCHER) > 3) {
				SpawnWatcher();
				continue;
			}
			while (true) {
				yield return new WaitForSeconds(0.3f);
				if (World.current.CountUnusedAgent(Family.WATCHER) > 8) {
					break;
				}
			}
		}
	}
	
	IEnumerator StepPlay () {
		startTime = Time.time;
		turretBooth.SetScore(0, false);
		// Both spawners run on this component, so StopAllCoroutines in OnResetLevel stops them
		// together with the run.
		StartCoroutine(StepSpawnBasic());
		StartCoroutine(StepSpawnMob());
		yield return null;
	}
}
