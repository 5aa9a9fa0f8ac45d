/*
 * Runs the Foban boss fight as a five-round sequence. StepPlay turns on a different pattern of
 * tesla coils each round, then waits in StepWaitUntilFobanHurt for a hit that lands while the
 * shield is down, and StepFobanHurt counts the damage. Two coroutines run alongside until mState
 * reaches STATE_END: one fires random turrets and one circles Foban around fobanPoint. Foban
 * reports each rocket that reaches it through OnFobanHitRocket, which either deflects the rocket
 * or sets mHit for the wait loop. A reset during the fight tears everything down and replays from
 * zero damage; at the end, Foban is handed to nextScene.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;

public class FobanBattleScene : ChatScene, FobanDelegate, IResettable
{
	/// <summary>
	/// Seconds a turret shows its hint before it may fire; the shot is dropped if no hit is being
	/// waited for by then.
	/// </summary>
	public float fireTurretDelay = 2f;
	public float fobanPatrolRadius = 3f;
	public float fobanPatrolTime = 9f;
	public float fobanFallingSpeed = 1f;
	
	public Foban foban;
	public Transform fobanPoint;
	
	public Lava[] lava;
	public Lava leftFountain;
	public Lava rightFountain;
	public FobanTeslaCoil[] teslaCoils;
	public FobanFireBallTurret[] fireTurrets;

	public Rocket[] fireballs;
	public Agent[] fireballReflects;

	public AmbientProxy elecAmbient;

	public FobanDefeatScene nextScene;
	public GameObject[] enableWhileBattles;
	public BossBooth bossBooth;
	
	public Song battleSong;

	const int STATE_IDLE = 0;
	const int STATE_PLAYING = 1;
	const int STATE_END = 10;
	/// <summary>
	/// Hits taken so far, from 0 to 5. Each round in StepPlay runs only while this is at or below
	/// its index, so a fresh fight at 0 runs every round in order.
	/// </summary>
	private int mDamages;
	int mState=STATE_IDLE;
	/// <summary>
	/// Set by OnFobanHitRocket when a rocket gets through; cleared whenever the shield drops, so
	/// only hits after that moment count.
	/// </summary>
	bool mHit=false;
	/// <summary>
	/// True only while StepWaitUntilFobanHurt runs; turrets check it after their hint delay.
	/// </summary>
	bool mNeedFireball=false;

	bool mPlayingElecAmbient = false;

	public SFX fobanFinalHit;
	public SFX orchestraHit;

	public SFX fobanHit;
	public SFX fobanPowerCharge;
	public SFX fobanPowerRelease;
	public SFX fobanBarrierOn;
	public SFX shockSurge;
	public SFX fobanSkill1;
	public SFX fobanSkill2;
	public Room room;

	public SFX fobanBarrierDeflect;
	public SFX fobanVolcanoRockHit;
	
	void Awake()
	{
		World.current.AddResettable(this);
	}
	
	void Start()
	{
		// Because some level don't reset fireballs automatically
		for (int i = fireballs.Length - 1; i >= 0; i--) {
			World.current.DespawnAgent(fireballs[i]);
		}

		// The pool index is assigned before despawning; BounceBack in FobanFireBall later spawns
		// agents of Family.FX_FIREBALL_REFLECT.
		for (int i = fireballReflects.Length - 1; i >= 0; i--) {
			Agent a = fireballReflects[i];
			a.poolIndex = Family.FX_FIREBALL_REFLECT;
			World.current.DespawnAgent(a);
		}
	}
	
	public void DeactivateAllTeslaCoils() {
		for (int i = teslaCoils.Length - 1; i >= 0; i--) {
			teslaCoils[i].Deactivate();
		}
	}
	
	void DeactivateAllLava()
	{
		for (int i = lava.Length - 1; i >= 0; i--) {
			lava[i].Emit(false);
		}
		
		leftFountain.Emit(false);
		rightFountain.Emit(false);
	}
	
	void DeactivateAllFireballs()
	{
		for (int i = fireballs.Length - 1; i >= 0; i--) {
			Rocket fb = fireballs[i];
			// Only fireballs still active are exploded.
			if (!SMMTools.GetActive(fb.gameObject)) continue;
			fb.Explode();
		}
	}
	
	IEnumerator StepPlayFireballGun(int turretId)
	{
		FobanFireBallTurret turret = fireTurrets[turretId];
		// A turret already showing its hint is left alone, so overlapping picks of the same turret
		// don't stack shots.
		if (turret.IsPlayingHint()) yield break;
		
		turret.PlayHint();
		yield return new WaitForSeconds(fireTurretDelay);
		if (mNeedFireball) {
			turret.FireOneShot();
		}
		turret.StopHint();
	}
	
	IEnumerator StepPlayFireballGuns()
	{
		while(true) {
			if (mState == STATE_END) break;
			// The integer Random.Range excludes its upper bound, so any turret index can come up.
			int turretId = Random.Range(0, fireTurrets.Length);
			StartCoroutine(StepPlayFireballGun(turretId));
			// The next turret is picked every 0.4 to 1.4 seconds plus one frame.
			yield return new WaitForSeconds(Random.value + 0.4f);
			yield return null;
		}
	}
	
	IEnumerator StepFobanFloatAround()
	{
		float twoPi = Mathf.PI * 2;
		float timer = 0;
		while(true) {
			if (mState == STATE_END) break;
			Agent player = World.current.player;
			if (player != null) {
				float dt = Time.deltaTime;
				timer += dt;
				// Wraps the timer into one patrol period.
				while (timer > fobanPatrolTime)
					timer -= fobanPatrolTime;
				
				// With a patrol time of 9 and a timer of 2.25, the angle is π/2, so the target
				// point is radius 3 straight above fobanPoint.
				float angle = timer / fobanPatrolTime * twoPi;
				float x = Mathf.Cos(angle) * fobanPatrolRadius;
				float y = Mathf.Sin(angle) * fobanPatrolRadius;
				
				Vector3 expect = new Vector3(x,y) + fobanPoint.position;
				Vector3 distance = expect - foban.body.position;
				// Using dt as the lerp factor closes only that fraction of the gap each frame
				// (about 1.7% at 60 fps), so Foban trails the moving point smoothly. Steps under
				// about 0.03 units are skipped.
				Vector3 d = Vector3.Lerp(foban.body.position, expect, dt) - foban.body.position;
				if (d.sqrMagnitude > 0.001f) {
					foban.body.Translate(d);
				}
				
				float fx = player.body.position.x - foban.body.position.x;
				// The ±0.1 dead zone stops Foban from flipping back and forth when the player is
				// directly below.
				if (fx < -0.1f) {
					foban.FaceLeft();
				} else if (0.1f < fx) {
					foban.FaceRight();
				}
			}
			
			yield return null;
		}
	}
	
	public override IEnumerator StepPlay ()
	{
		Turntable.shared.PlaySong(battleSong);
		World.current.EnterRoom(room);
		
		mState = STATE_PLAYING;
		// Reuses a Foban handed in by another scene; one is spawned only after a reset despawns it
		// or if none is set.
		if (foban == null) {
			foban = World.current.SpawnAgent(Family.FOBAN, fobanPoint.position, Quaternion.identity) as Foban;
		}
		foban.StartManualControl();
		foban.SetCollidersEnable(true);
		foban.SetDelegate(this);
		
		bossBooth.SetDamages(0);
		bossBooth.ShowHealth();
		
		for (int i = enableWhileBattles.Length - 1; i >= 0; i--) {
			GameObject g = enableWhileBattles[i];
			SMMTools.SetActive(g, true);
		}
		
		StartCoroutine(StepPlayFireballGuns());
		StartCoroutine(StepFobanFloatAround());
		
		// Picks which diagonal pair of coils, {0,3} or {1,2}, opens the fight; round two uses the
		// other pair. These rounds index coils 0 to 3, so the array needs at least four.
		int gun = Random.Range(0, 2);
		if (mDamages <= 0) {
			DeactivateAllTeslaCoils();
			
			if (gun == 0) {
				teslaCoils[0].Activate();
				teslaCoils[3].Activate();
				teslaCoils[0].sound.Play(teslaCoils[0].turnOnSound);
				teslaCoils[3].sound.Play(teslaCoils[3].turnOnSound);
			}else{
				teslaCoils[1].Activate();
				teslaCoils[2].Activate();
				teslaCoils[1].sound.Play(teslaCoils[1].turnOnSound);
				teslaCoils[2].sound.Play(teslaCoils[2].turnOnSound);
			}
			
			yield return StartCoroutine(StepWaitUntilFobanHurt());
			yield return StartCoroutine(StepFobanHurt());
		}
		
		if (mDamages <= 1) {
			DeactivateAllTeslaCoils();
			if (gun == 0) {
				teslaCoils[1].Activate();
				teslaCoils[2].Activate();
				teslaCoils[1].sound.Play(teslaCoils[1].turnOnSound);
				teslaCoils[2].sound.Play(teslaCoils[2].turnOnSound);
			}else{
				teslaCoils[0].Activate();
				teslaCoils[3].Activate();
				teslaCoils[0].sound.Play(teslaCoils[0].turnOnSound);
				teslaCoils[3].sound.Play(teslaCoils[3].turnOnSound);
			}
			yield return StartCoroutine(StepWaitUntilFobanHurt());
			yield return StartCoroutine(StepFobanHurt());
		}
		
		if (mDamages <= 2) {
			DeactivateAllTeslaCoils();
			// Round three lights coil 2, coil 3 and one of coils 0 and 1.
			teslaCoils[Random.Range(0, 2)].Activate();
			teslaCoils[2].Activate();
			teslaCoils[3].Activate();
			teslaCoils[2].sound.Play(teslaCoils[2].turnOnSound);
			teslaCoils[3].sound.Play(teslaCoils[3].turnOnSound);
			yield return StartCoroutine(StepWaitUntilFobanHurt());
			yield return StartCoroutine(StepFobanHurt());
		}

		if (mDamages <= 3) {
			DeactivateAllTeslaCoils();
			teslaCoils[0].Activate();
			teslaCoils[1].Activate();
			// Round four lights coil 0, coil 1 and one of coils 2 and 3.
			teslaCoils[Random.Range(2, 4)].Activate();
			teslaCoils[0].sound.Play(teslaCoils[0].turnOnSound);
			teslaCoils[3].sound.Play(teslaCoils[3].turnOnSound);
			yield return StartCoroutine(StepWaitUntilFobanHurt());
			yield return StartCoroutine(StepFobanHurt());
		}
		
		if (mDamages <= 4) {
			DeactivateAllTeslaCoils();
			teslaCoils[0].Activate();
			teslaCoils[1].Activate();
			teslaCoils[2].Activate();
			teslaCoils[3].Activate();
			teslaCoils[0].sound.Play(teslaCoils[0].turnOnSound);
			teslaCoils[3].sound.Play(teslaCoils[3].turnOnSound);
			// The final round takes the hit inline instead of running StepFobanHurt: the music
			// fades, damage reaches 5, and there is no power-burst sequence.
			yield return StartCoroutine(StepWaitUntilFobanHurt());
			
			Turntable.shared.FadeOut(2f);
			foban.sound.Play(fobanFinalHit);
			foban.sound.Play(orchestraHit);
			
			DeactivateAllTeslaCoils();
			mDamages += 1;
			bossBooth.SetDamages(mDamages);
			foban.HighlightColor(Color.red, 2.4f);
			foban.clip.CrossFade("Take_Damage");
			foban.clip.CrossFadeQueued("Take_Damage-Repeat");
			
			yield return new WaitForSeconds(0.7f);
			foban.SetShieldEnable(false);
		}
		
		teslaCoils[0].sound.Play(teslaCoils[0].turnOnSound);
		teslaCoils[3].sound.Play(teslaCoils[3].turnOnSound);
		teslaCoils[0].Activate();
		teslaCoils[1].Activate();
		teslaCoils[2].Activate();
		teslaCoils[3].Activate();
		
		for (int i = enableWhileBattles.Length - 1; i >= 0; i--) {
			GameObject g = enableWhileBattles[i];
			SMMTools.SetActive(g, false);
		}
		// Setting STATE_END stops the turret and float loops on their next pass and makes
		// OnResetLevel ignore later resets.
		mState = STATE_END;
		bossBooth.HideHealth();
		World.current.CallbackAllStones();
		DeactivateAllLava();
		DeactivateAllTeslaCoils();
		DeactivateAllFireballs();
		mNeedFireball = false;

		if (nextScene != null) {
			// Foban is passed on and the field cleared, so FobanDefeatScene reuses this agent
			// instead of spawning one.
			nextScene.foban = foban;
			foban = null;
			nextScene.Play();
		}
	}
	
	bool AnyTeslaCoilIsFiring()
	{
		for (int i = teslaCoils.Length - 1; i >= 0; i--) {
			if (teslaCoils[i].IsFiring()) return true;
		}
		return false;
	}

	public void PlayElecAmbient()
	{
		// The wait loops call these every frame; the flag keeps the ambient from restarting each
		// frame.
		if (mPlayingElecAmbient) return;
		mPlayingElecAmbient = true;
		elecAmbient.Play();
	}

	public void StopElecAmbient()
	{
		if (!mPlayingElecAmbient) return;
		mPlayingElecAmbient = false;
		elecAmbient.Stop();
	}
	
	/// <summary>
	/// In the first loop, coils must fire without a break for 0.6 s before the shield comes up; any
	/// gap resets the timer. In the second loop, the shield drops whenever the coils stop and mHit
	/// is cleared at that moment. The loop exits only on a frame where the coils are off, the
	/// shield is already down, and a hit has landed since.
	/// </summary>
	IEnumerator StepWaitUntilFobanHurt()
	{
		float timer = 0;
		mNeedFireball = true;

		while (true) {
			if (AnyTeslaCoilIsFiring()) {
				PlayElecAmbient();
				timer += Time.deltaTime;
				if (timer >= 0.6f) {
					foban.SetShieldEnable(true);
					foban.sound.Play(fobanBarrierOn);
					break;
				}
			}else {
				StopElecAmbient();
				timer = 0;
				foban.SetShieldEnable(false);

				elecAmbient.Stop();
			}
			yield return null;
		}
		
		while (true) {
			if (AnyTeslaCoilIsFiring()) {
				PlayElecAmbient();
				if (!foban.HasShield()) {
					timer += Time.deltaTime;
					// The timer is reset to 0 when the shield drops, so coils that start firing
					// again need another 0.6 s before the shield returns.
					if (timer >= 0.6f) {
						foban.SetShieldEnable(true);
						foban.sound.Play(fobanBarrierOn);
					}
				}
			} else {
				StopElecAmbient();
				if (foban.HasShield()) {
					timer = 0;
					foban.SetShieldEnable(false);
					mHit = false;
				}else {
					if (mHit) break;
				}
			}
			yield return null;
		}
		mNeedFireball = false;
	}
	
	IEnumerator StepFobanHurt()
	{
		// Plays the hurt and power-burst sequence, which takes about 5.7 s in total.
		DeactivateAllTeslaCoils();

		foban.sound.Play(fobanHit);
		mDamages += 1;
		bossBooth.SetDamages(mDamages);
		foban.HighlightColor(Color.red, 2.4f);
		foban.clip.CrossFade("Take_Damage");
		foban.clip.CrossFadeQueued("Take_Damage-Repeat");

		yield return new WaitForSeconds(1.8f);

		foban.sound.Play(fobanPowerCharge);
		foban.blastParticle.Play(true);
	
		yield return new WaitForSeconds(1.9f);
		
		foban.sound.Play(fobanSkill1);
		foban.clip.CrossFade("Burst_Power_take2_Repeat");
		
		yield return new WaitForSeconds(1f);
		
		foban.sound.Play(fobanPowerRelease, 0.4f);
		foban.sound.Play(fobanSkill2, 0.5f);
		foban.clip.CrossFade("Burst_Power");
		
		yield return new WaitForSeconds(1f);
		foban.sound.Play(shockSurge);
		// Recalls all stones before the next round starts.
		World.current.CallbackAllStones();
	}
	
	public void OnResetLevel()
	{
		// Only a reset during the fight does anything; resets before the fight starts or after it
		// ends are ignored.
		if (mState == STATE_IDLE) return;
		if (mState == STATE_END) return;
		
		// Stops StepPlay itself along with the turret and float loops, so the replay does not run
		// alongside the old sequence.
		StopAllCoroutines();
		StopElecAmbient();
		if (foban != null) {
			World.current.DespawnAgent(foban);
			foban = null;
		}
		for (int i = fireTurrets.Length - 1; i >= 0; i--) {
			FobanFireBallTurret r = fireTurrets[i];
			r.StopHint();
			r.hint.Clear();
		}
		DeactivateAllLava();
		DeactivateAllTeslaCoils();
		mNeedFireball = false;
		
		bossBooth.SetDamages(0);
		bossBooth.HideHealth(false);
		// With damage back at 0, the replay runs all five rounds again.
		mDamages = 0;

		Play();
	}
	
	#region FobanDelegate

	/// <summary>
	/// A fireball that meets a raised shield is bounced back and does no damage. Any other rocket,
	/// or a fireball with the shield down, counts as a hit and explodes at hitPoint.
	/// </summary>
	public void OnFobanHitRocket(Foban sender, Agent rocket, Vector3 hitPoint)
	{
		FobanFireBall ball = rocket as FobanFireBall;
		if (sender.HasShield() && ball != null) {
			ball.sound.Play(fobanBarrierDeflect);
			ball.BounceBack();
		} else {
			mHit = true;
			if (ball) {
				ball.sound.Play(fobanVolcanoRockHit);
				ball.ExplodeWithoutSound(hitPoint);
			}else{
				rocket.Explode(hitPoint);
			}
		}
	}
	#endregion
}
