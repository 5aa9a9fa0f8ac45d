/*
 * Runs a scripted boss level as Unity coroutines. An invisible camera target slides along a chain
 * of waypoints, so the screen scrolls and the player must keep up. Each waypoint may queue a dive
 * or scream attack, save a checkpoint, or hand control to one of three boss fights. StepPlay is
 * the main loop: it awaits StepBattle and StepBattle2 and launches StepBattle3, and these drive
 * the arm-break, dive, scream and fly-over sub-scenes. Shared state is the phase in mState, the
 * damage tally in mDamages (mirrored to bossBooth), and mBossSide, which decides whether a
 * fly-over comes before the next attack. Progress that survives a death lives in
 * mSaveWaypointIndex and mSaveBossDamages; OnResetLevel stops every coroutine, restores from them
 * and calls Play() again.
 */
using UnityEngine;
using System.Collections;

public class DuffonMainScene : ChatScene, DuffonDelegate, IResettable
{
	/// <summary>
	/// Phase markers for mState. They decide what OnResetLevel tears down, whether a rocket hit
	/// from a non-arm-battle boss counts, and how StepBattle3 ends. The chase itself is driven by
	/// waypoint actions, not by these values.
	/// </summary>
	private const int STATE_IDLE = 0;
	private const int STATE_CHASE_1 = 1;
	private const int STATE_BATTLE_1 = 2;
	private const int STATE_CHASE_2 = 3;
	private const int STATE_BATTLE_2 = 4;
	private const int STATE_CHASE_3 = 5;
	private const int STATE_BATTLE_3 = 6;
	private const int STATE_END = 7;
	
	/// <summary>
	/// When set, Start begins the chase at the waypoint nearest the player and starts chaseSong two
	/// frames after Play().
	/// </summary>
	public bool debug;
	
	public Song chaseSong;
	/// <summary>
	/// Restart point and boss damage used by StepPlay and OnResetLevel. They only advance at
	/// checkpoint waypoints and after the first two boss fights.
	/// </summary>
	private int mSaveWaypointIndex;
	private int mSaveBossDamages;
	
	/// <summary>
	/// Transform the camera is pointed at during the chase; moving it along the waypoints is what
	/// scrolls the screen.
	/// </summary>
	public Transform chaseTarget;
	public DuffonWaypoint[] chaseWaypoints;
	/// <summary>
	/// Units per second the chase target travels. A waypoint with a non-zero speed replaces it, and
	/// that value carries over to later waypoints until another one overrides it.
	/// </summary>
	private float mChaseSpeed = 5f;
	
	public BossBooth bossBooth;
	public BoxCollider topGateCollider;
	
	public GameObject chase3CheckpointCloud;
	
	/// <summary>
	/// Awake tags each effect with FX_DUFFON_IMPACT and despawns it, leaving it idle for the impact
	/// spawn calls made during the fights.
	/// </summary>
	public TimeoutParticle[] fxDuffonImpacts;
	
	public SFXSet sound;
	public SFX juggDamageSound;
	public SFX juggLandingSound;
	public SFX duffonHurtSound;
	
	private int mState;
	private int mWaypointIndex;
	
	public CameraWall cameraWall;
	/// <summary>
	/// When true, a player who leaves the visible area (with a 3-unit margin) during a dash is
	/// killed.
	/// </summary>
	public bool chaseDeathOnOffScreen = true;
	/// <summary>
	/// Hits dealt to the boss. Each broken arm adds one, so each arm battle adds two. The ending in
	/// StepPlay needs at least 5.
	/// </summary>
	private int mDamages;
	public SFX duffonWoundedSound;
	
	private bool mIsScreaming;
	/// <summary>
	/// Side index, 0 or 1, the boss was last left on. StepDive, StepScream and StepScreamAndDive
	/// compare it with the requested direction and fly over first when they match.
	/// </summary>
	private int mBossSide;
	/// <summary>
	/// Latest queued attack. ExecuteAttackAction overwrites it, so if several arrive while an
	/// attack runs, only the last one is kept.
	/// </summary>
	private DuffonWaypointAction mAttackAction;
	private bool mRunningAttackAction;
	
	public DuffonFlyOverScene flyOver;
	public DuffonDiveScene dive;
	public DuffonScreamScene scream;
	public DuffonBattleScene battle;
	public DuffonBattleScene battle2;
	public DuffonFinalBattleScene battle3;
	
	void Awake()
	{
		// Registering as resettable is how OnResetLevel gets called. The delegates set next route
		// each boss instance's rocket hits to OnDuffonHitRocket.
		World.current.AddResettable(this);
		
		// Setup Delegates
		battle.duffon.SetDelegate(this);
		battle2.duffon.SetDelegate(this);
		battle3.duffon.SetDelegate(this);
		dive.duffon.SetDelegate(this);
		scream.duffon.SetDelegate(this);
		
		for (int i = 0; i < fxDuffonImpacts.Length; ++i)
		{
			TimeoutParticle fx = fxDuffonImpacts[i];
			// Tagging each effect with the impact family and despawning it at once leaves it
			// available to SpawnAgentIfAvailable later.
			fx.poolIndex = Family.FX_DUFFON_IMPACT;
			World.current.DespawnAgent(fx);
		}
	}
	
	IEnumerator Start()
	{
		// Debug start: picks the waypoint nearest the player by squared distance. The loop runs
		// downward with a strict comparison, so on a tie the higher index is kept.
		if (debug)
		{
			Vector3 p = World.current.player.origin;
			int nearestIndex = 0;
			float nearestDistance = float.MaxValue;
			for (int i = chaseWaypoints.Length-1; i >= 0; --i)
			{
				float distance = (p - chaseWaypoints[i].body.position).sqrMagnitude;
				if (nearestDistance > distance)
				{
					nearestDistance = distance;
					nearestIndex = i;
				}
			}
			
			mSaveWaypointIndex = nearestIndex;
			Play();
			yield return null;
			yield return null;
			Turntable.shared.PlaySong(chaseSong);
		}
	}
	
	/// <summary>
	/// Holds the chase back. It first waits for GamePad.level to reach zero, then records the
	/// player's position once a player exists, then waits for a frame in which that x differs. Both
	/// later loops set the camera target to chaseTarget every frame.
	/// </summary>
	IEnumerator StepWaitUntilPlayerMove()
	{
		// Wait until chapter clears
		while (GamePad.level > 0)
		{
			yield return null;
		}
		
		Vector3 playerPoint;
		while (true)
		{
			World.camera.SetTarget(chaseTarget);
			Agent player = World.current.player;
			if (player != null)
			{
				playerPoint = player.origin;
				break;
			}
			
			yield return null;
		}
		
		// Only x is compared, so jumping or falling in place does not release the wait.
		while (true)
		{
			World.camera.SetTarget(chaseTarget);
			Agent player = World.current.player;
			if (player != null)
			{
				if (player.origin.x != playerPoint.x)
				{
					break;
				}
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Main sequence, started from mSaveWaypointIndex. For each waypoint it queues any attack,
	/// slides chaseTarget to the waypoint, then acts on the waypoint's action. An EndScene action
	/// or the end of the array leaves the loop.
	/// </summary>
	public override IEnumerator StepPlay()
	{
		mState = STATE_CHASE_1;
		
		// Snapping the target onto the saved waypoint makes the first leg zero length, so the
		// loop's first dash is skipped and only that waypoint's action runs.
		chaseTarget.position = chaseWaypoints[mSaveWaypointIndex].body.position;
		yield return StartCoroutine(StepWaitUntilPlayerMove());
		// Give some delay, before start chasing.
		yield return new WaitForSeconds(1f);
		
		// Show boss room
		mDamages = mSaveBossDamages;
		bossBooth.SetDamages(mSaveBossDamages);
		bossBooth.ShowHealth();
		
		// Lock camera
		SMMTools.SetActive(cameraWall.gameObject, true);
		
		// Start battle chase
		int totalWaypoints = chaseWaypoints.Length;
		for (mWaypointIndex = mSaveWaypointIndex; mWaypointIndex < totalWaypoints; ++mWaypointIndex)
		{
			DuffonWaypoint waypoint = chaseWaypoints[mWaypointIndex];
			if (waypoint == null) continue;
			
			// The attack is queued before the dash, so it plays out while the target is still
			// moving.
			ExecuteAttackAction(waypoint.action);
			
			// Dash (duration depends on the length)
			Vector3 startPoint = chaseTarget.position;
			Vector3 endPoint = waypoint.body.position;
			if (waypoint.speed != 0f)
			{
				mChaseSpeed = waypoint.speed;
			}
			// Progress is distance covered divided by leg length. Example: a 10-unit leg at speed
			// 5 takes about 2 seconds; at 60 fps each frame adds about 0.083 units, or about
			// 0.0083 progress.
			float length = (endPoint - startPoint).magnitude;
			if (length > 0f)
			{
				float l = 0f;
				while (true)
				{
					World.camera.SetTarget(chaseTarget);
					
					if (chaseDeathOnOffScreen)
					{
						Agent player = World.current.player;
						// Leaving the view kills the player and ends this coroutine outright, so
						// nothing after the chase loop runs.
						if (player != null && !World.camera.IsPointVisible(player.origin, 3.0f))
						{
							player.OnDead();
							yield break;
						}
					}
					
					l += mChaseSpeed * Time.deltaTime;
					float progress = l / length; 
					// Clamping at the end puts the target exactly on the waypoint, so the next leg
					// starts there without drift.
					if (progress >= 1f)
					{
						chaseTarget.position = endPoint;
						break;
					}
					
					chaseTarget.position = Vector3.Lerp(startPoint, endPoint, progress);
					yield return null;
				}
			}
			
			// Saves this index and a world position: the checkPoint transform if set, otherwise
			// the waypoint itself. On restart, the leg into this waypoint has zero length.
			if (waypoint.action == DuffonWaypointAction.Checkpoint)
			{
				mSaveWaypointIndex = mWaypointIndex;
				if (waypoint.checkPoint != null)
				{
					World.current.SaveCheckpoint(waypoint.checkPoint.position);
				}
				else
				{
					World.current.SaveCheckpoint(waypoint.body.position);
				}
			}
			else if (waypoint.action == DuffonWaypointAction.FargoCheckpoint)
			{
				mSaveWaypointIndex = mWaypointIndex;
				if (waypoint.checkPoint != null)
				{
					World.current.SaveCheckpoint(waypoint.checkPoint.position, Family.FARGO);
				}
				else
				{
					World.current.SaveCheckpoint(waypoint.body.position, Family.FARGO);
				}
			}
			else if (waypoint.action == DuffonWaypointAction.BossFight)
			{
				// The camera wall is off during the fight and back on afterwards. After the win,
				// saved damages become 2 and the save index moves past this waypoint. Example: a
				// fight at index 7 means a later death restarts at waypoint 8 with 2 damages.
				SMMTools.SetActive(cameraWall.gameObject, false);
				mState = STATE_BATTLE_1;
				yield return StartCoroutine(StepBattle());
				mState = STATE_CHASE_2;
				mSaveBossDamages = 2;
				mSaveWaypointIndex = mWaypointIndex+1;
				World.current.SaveCheckpoint(battle.victoryCheckpoint.position);
				SMMTools.SetActive(cameraWall.gameObject, true);
			}
			else if (waypoint.action == DuffonWaypointAction.BossFight2)
			{
				SMMTools.SetActive(cameraWall.gameObject, false);
				mState = STATE_BATTLE_2;
				yield return StartCoroutine(StepBattle2());
				mState = STATE_CHASE_3;
				// Four damages: two broken arms in each of the two arm battles.
				mSaveBossDamages = 4;
				mSaveWaypointIndex = mWaypointIndex+1;
				World.current.SaveCheckpoint(battle2.victoryCheckpoint.position);
				SMMTools.SetActive(cameraWall.gameObject, true);
			}
			else if (waypoint.action == DuffonWaypointAction.BossFight3)
			{
				// Records the phase and saves at checkPoint, which must be set on this waypoint
				// because it is read without a null check. The fight itself starts at
				// BossFight3StartLine.
				mState = STATE_BATTLE_3;
				mSaveWaypointIndex = mWaypointIndex;
				World.current.SaveCheckpoint(waypoint.checkPoint.position);
			}
			else if (waypoint.action == DuffonWaypointAction.BossFight3StartLine)
			{
				// Waits until the world has a bomber and the current player is that agent, keeping
				// the camera on the target meanwhile.
				while (World.current.bomber == null || World.current.player != World.current.bomber)
				{
					World.camera.SetTarget(chaseTarget);
					yield return null;
				}
				
				SMMTools.SetActive(cameraWall.gameObject, false);
				mState = STATE_BATTLE_3;
				mSaveWaypointIndex = mWaypointIndex;
				// Damages are forced to 4, the same value saved after the second fight, so health
				// reads the same whichever save this was reached from.
				mDamages = 4;
				mSaveBossDamages = 4;
				bossBooth.SetDamages(mDamages);
				float timer = 0;
				while (timer < 1f)
				{
					World.camera.SetTarget(chaseTarget);
					yield return null;
					
					timer += Time.deltaTime;
				}
				// StepBattle3 is not awaited, so the chase loop keeps moving the target through
				// the later waypoints while the final fight runs.
				StartCoroutine(StepBattle3());
				SMMTools.SetActive(cameraWall.gameObject, true);
			}
			else if (waypoint.action == DuffonWaypointAction.EndScene)
			{
				mState = STATE_END;
				break;
			}
		}
		
		SMMTools.SetActive(cameraWall.gameObject, false);
		// Final scene only if the heroin dwarf broke the boss
		if (mDamages >= 5)
		{
			// Five damages means four from the arm fights plus the one final-fight hit counted in
			// OnDuffonHitRocket. The gate collider is enabled and health hidden, then the first
			// player seen below y 270 is killed and the wait ends.
			topGateCollider.enabled = true;
			bossBooth.HideHealth(true);
			while (true)
			{
				if (World.current.player != null)
				{
					if (World.current.player.body.position.y < 270f)
					{
						World.current.player.OnDead();
						break;
					}
				}
				
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// Editor aid that draws white lines along the waypoint chain. A null entry is skipped, and the
	/// last non-null waypoint stays as the start of the next line.
	/// </summary>
	void OnDrawGizmos()
	{
		if (chaseWaypoints != null)
		{
			Gizmos.color = Color.white;
			
			int count = chaseWaypoints.Length;
			if (count > 0)
			{
				DuffonWaypoint current = chaseWaypoints[0];
				for (int i = 1; i < count; ++i)
				{
					DuffonWaypoint next = chaseWaypoints[i];
					if (next == null) continue;
					
					if (current != null)
					{
						Gizmos.DrawLine(current.body.position, next.body.position);
					}
					current = next;
				}
			}
		}
	}
	
	/// <summary>
	/// Scripted finish for the right arm in the first fight. The boss enters at a fixed spot and
	/// telegraphs its dive with the path indicator. It then dives at the arm; the arm breaks,
	/// damage rises by one, and the boss flies 20 units right, leaving mBossSide at 1.
	/// </summary>
	IEnumerator StepBreakRightArm()
	{
		Duffon duffon = battle.duffon;
		SMMTools.SetActive(duffon.gameObject, true);
		duffon.body.rotation = Quaternion.identity;
		duffon.body.position = new Vector3(9f, 96f);
		yield return duffon.FlyTo(new Vector3(21f, 96f));
		
		// Give some time before dive
		yield return new WaitForSeconds(0.5f);
		
		// Illuminate the breaking point
		Vector3 target = new Vector3(47f, 83f);
		DuffonPath path = battle.path;
		path.StopAllActions();
		path.body.position = duffon.body.position + Vector3.up * 2;
		// The path indicator is aimed from the boss toward the dive target.
		path.body.rotation = FromUpToRotation(target - duffon.body.position);
		
		sound.Play(dive.duffonWarning);
		path.ShowPath(1.5f);
		
		// Give some time before dive
		yield return new WaitForSeconds(0.5f);
		
		// Fire in the hole!
		duffon.chargeParticle.Play(true);
		yield return duffon.RotateTo(target, 0.2f);
		duffon.hit = false;
		// The dive is started but not awaited. After 0.3 s the impact, effects and arm break are
		// staged wherever the dive has reached.
		duffon.DiveAndStopIfHit(target, 2f);
		yield return new WaitForSeconds(0.3f);
		World.current.SpawnAgentIfAvailable(Family.FX_DUFFON_IMPACT, duffon.body.position, Quaternion.identity);
		World.current.SpawnAgent(Family.FX_HIT, new Vector3(38.5f, 94.5f), Quaternion.identity);
		World.camera.Quake(1f, 0.5f);
		battle.rightArm.BreakArm();
		duffon.HighlightColor(Color.red, 2.5f);
		duffon.hit = true;
		
		// Turn off forward particle + restore dwarf sprite
		duffon.chargeParticle.Stop(true);
		// Returning to upright is not awaited, so it overlaps the hit animation and recoil.
		duffon.RotateTo(Quaternion.identity, 0.2f);
		
		// Explosion
		duffon.clip.CrossFade("hit", 0.1f);
		duffon.deadParticle.Play(true);
		sound.Play(duffonHurtSound);
		sound.Play(juggDamageSound);
		sound.Play(juggLandingSound);
		yield return duffon.SwayTo(duffon.body.position - Vector3.right * 2f, 0.3f);
		sound.Play(duffonWoundedSound);
		yield return duffon.SwayTo(duffon.body.position, 1f);
		
		// Indicate damages
		mDamages++;
		bossBooth.SetDamages(mDamages);
		yield return duffon.SwayTo(duffon.body.position, 1f);
		
		// Woo
		sound.Play(duffonWoundedSound);
		
		// Fly away!
		duffon.clip.CrossFade("flying");
		yield return duffon.SwayTo(duffon.body.position + Vector3.right * 20f, 3f);
		mBossSide = 1;
		
		duffon.StopAllActions();
		path.StopAllActions();
		SMMTools.SetActive(duffon.gameObject, false);
	}
	
	/// <summary>
	/// Mirror of StepBreakRightArm. The boss starts on the right, dives at the left arm, recoils
	/// right and flies 20 units left, leaving mBossSide at 0.
	/// </summary>
	IEnumerator StepBreakLeftArm()
	{
		Duffon duffon = battle.duffon;
		SMMTools.SetActive(duffon.gameObject, true);
		duffon.body.rotation = Quaternion.identity;
		duffon.body.position = new Vector3(47.5f, 88f);
		yield return duffon.FlyTo(new Vector3(38f, 88f));
		
		// Give some time before dive
		yield return new WaitForSeconds(0.5f);
		
		// Illuminate the breaking point
		Vector3 target = new Vector3(9f, 103f);
		DuffonPath path = battle.path;
		sound.Play(dive.duffonWarning);
		path.StopAllActions();
		path.body.position = duffon.body.position + Vector3.up * 2;
		path.body.rotation = FromUpToRotation(target - duffon.body.position);
		path.ShowPath(1.5f);
		
		// Give some time before dive
		yield return new WaitForSeconds(0.5f);
		
		// Shoot baby!
		duffon.chargeParticle.Play(true);
		yield return duffon.RotateTo(target, 0.2f);
		duffon.hit = false;
		duffon.DiveAndStopIfHit(target, 2f);
		yield return new WaitForSeconds(0.3f);
		World.current.SpawnAgentIfAvailable(Family.FX_DUFFON_IMPACT, duffon.body.position, Quaternion.identity);
		World.current.SpawnAgent(Family.FX_HIT, new Vector3(21f, 97f), Quaternion.identity);
		World.camera.Quake(1f, 0.5f);
		battle.leftArm.BreakArm();
		duffon.HighlightColor(Color.red, 2.5f);
		duffon.hit = true;
		
		// Turn off forward particle + restore dwarf sprite
		duffon.chargeParticle.Stop(true);
		duffon.RotateTo(Quaternion.identity, 0.2f);
		
		// Explosion
		duffon.clip.CrossFade("hit", 0.1f);
		duffon.deadParticle.Play(true);
		sound.Play(duffonHurtSound);
		sound.Play(juggDamageSound);
		sound.Play(juggLandingSound);
		yield return duffon.SwayTo(duffon.body.position + Vector3.right * 2f, 0.3f);
		sound.Play(duffonWoundedSound);
		yield return duffon.SwayTo(duffon.body.position, 1f);
		
		// Indicate damages
		mDamages++;
		bossBooth.SetDamages(mDamages);
		yield return duffon.SwayTo(duffon.body.position, 1f);
		
		// Woo
		sound.Play(duffonWoundedSound);
		
		// Fly away!
		duffon.clip.CrossFade("flying");
		yield return duffon.SwayTo(duffon.body.position - Vector3.right * 20f, 3f);
		mBossSide = 0;
		
		duffon.StopAllActions();
		path.StopAllActions();
		SMMTools.SetActive(duffon.gameObject, false);
	}

	/// <summary>
	/// First arm battle. It enters the room and shows both arms under camera shake, then runs one
	/// of two random orders. Each half is a dive, a scream-and-dive toward the side the boss is not
	/// on, then an arm break. It ends by leaving the room and hiding the scene.
	/// </summary>
	public IEnumerator StepBattle()
	{
		World.current.EnterRoom(battle.room);
		SMMTools.SetActive(battle.gameObject, true);
		SMMTools.SetActive(battle.wall, true);
		
		World.camera.Shake(6f);
		yield return new WaitForSeconds(0.5f);
		battle.leftArm.ShowArm();
		yield return new WaitForSeconds(0.5f);
		World.camera.Shake(12f);
		battle.rightArm.ShowArm();
		yield return new WaitForSeconds(1f);
		World.camera.Shake(0f);
		
		// Random.value lies in [0, 1], so each order has about even odds.
		if (Random.value <= 0.5f)
		{
			// Left -> Right
			yield return StartCoroutine(StepDive(0));
			// 1 - mBossSide picks the side the boss is not on. Example: StepDive(0) leaves
			// mBossSide at 0, so this asks for direction 1 and no fly-over is needed.
			yield return StartCoroutine(StepScreamAndDive(1 - mBossSide));
			yield return StartCoroutine(StepBreakLeftArm());
			yield return StartCoroutine(StepDive(1));
			yield return StartCoroutine(StepScreamAndDive(1 - mBossSide));
			yield return StartCoroutine(StepBreakRightArm());
		}
		else
		{
			// Right <- Left
			yield return StartCoroutine(StepDive(1));
			yield return StartCoroutine(StepScreamAndDive(1 - mBossSide));
			yield return StartCoroutine(StepBreakRightArm());
			yield return StartCoroutine(StepDive(0));
			yield return StartCoroutine(StepScreamAndDive(1 - mBossSide));
			yield return StartCoroutine(StepBreakLeftArm());
		}
		World.current.ExitRoom(battle.room);
		SMMTools.SetActive(battle.wall, false);
		SMMTools.SetActive(battle.gameObject, false);
	}

	/// <summary>
	/// Same as StepBreakRightArm for the second battle room, with its own fixed positions. It adds
	/// an extra rotation toward the target while the path shows.
	/// </summary>
	IEnumerator StepBreakRightArm2()
	{
		// This local shadows the battle field, so everything below works on battle2.
		DuffonBattleScene battle = battle2;
		Duffon duffon = battle.duffon;
		SMMTools.SetActive(duffon.gameObject, true);
		duffon.body.rotation = Quaternion.identity;
		duffon.body.position = new Vector3(9f, 177f);
		yield return duffon.FlyTo(new Vector3(21f, 177f));
		
		// Give some time before dive
		yield return new WaitForSeconds(0.5f);
		
		// Illuminate the breaking point
		Vector3 target = new Vector3(47f, 166f);
		DuffonPath path = battle.path;
		sound.Play(dive.duffonWarning);
		path.StopAllActions();
		path.body.position = duffon.body.position + Vector3.up * 2;
		path.body.rotation = FromUpToRotation(target - duffon.body.position);
		path.ShowPath(1.5f);
		yield return duffon.RotateTo(target, 0.2f);
		
		// Give some time before dive
		yield return new WaitForSeconds(0.5f);
		
		// Fire in the hole!
		duffon.chargeParticle.Play(true);
		yield return duffon.RotateTo(target, 0.2f);
		duffon.hit = false;
		duffon.DiveAndStopIfHit(target, 2f);
		yield return new WaitForSeconds(0.3f);
		World.current.SpawnAgentIfAvailable(Family.FX_DUFFON_IMPACT, duffon.body.position, Quaternion.identity);
		World.current.SpawnAgent(Family.FX_HIT, new Vector3(38f, 173f), Quaternion.identity);
		World.camera.Quake(1f, 0.5f);
		battle.rightArm.BreakArm();
		duffon.HighlightColor(Color.red, 2.5f);
		duffon.hit = true;
		
		// Turn off forward particle + restore dwarf sprite
		duffon.chargeParticle.Stop(true);
		duffon.RotateTo(Quaternion.identity, 0.2f);
		
		// Explosion
		duffon.clip.CrossFade("hit", 0.1f);
		duffon.deadParticle.Play(true);
		sound.Play(duffonHurtSound);
		sound.Play(juggDamageSound);
		sound.Play(juggLandingSound);
		yield return duffon.SwayTo(duffon.body.position - Vector3.right * 2f, 0.3f);
		sound.Play(duffonWoundedSound);
		yield return duffon.SwayTo(duffon.body.position, 1f);
		
		// Indicate damages
		mDamages++;
		bossBooth.SetDamages(mDamages);
		yield return duffon.SwayTo(duffon.body.position, 1f);
		
		// Woo
		sound.Play(duffonWoundedSound);
		
		// Fly away!
		duffon.clip.CrossFade("flying");
		yield return duffon.SwayTo(duffon.body.position + Vector3.right * 20f, 3f);
		mBossSide = 1;
		
		duffon.StopAllActions();
		path.StopAllActions();
		SMMTools.SetActive(duffon.gameObject, false);
	}
	
	/// <summary>
	/// Left-arm counterpart for the second room. It recoils right, flies 20 units left and leaves
	/// mBossSide at 0.
	/// </summary>
	IEnumerator StepBreakLeftArm2()
	{
		DuffonBattleScene battle = battle2;
		Duffon duffon = battle.duffon;
		SMMTools.SetActive(duffon.gameObject, true);
		duffon.body.rotation = Quaternion.identity;
		duffon.body.position = new Vector3(47.5f, 178f);
		yield return duffon.FlyTo(new Vector3(38f, 178f));
		
		// Give some time before dive
		yield return new WaitForSeconds(0.5f);

		// Illuminate the breaking point
		Vector3 target = new Vector3(14f, 160f);
		DuffonPath path = battle.path;
		sound.Play(dive.duffonWarning);
		path.StopAllActions();
		path.body.position = duffon.body.position + Vector3.up * 2;
		path.body.rotation = FromUpToRotation(target - duffon.body.position);
		path.ShowPath(1.5f);
		yield return duffon.RotateTo(target, 0.2f);
		
		// Give some time before dive
		yield return new WaitForSeconds(0.5f);
		
		// Shoot baby!
		duffon.chargeParticle.Play(true);
		yield return duffon.RotateTo(target, 0.2f);
		duffon.hit = false;
		duffon.DiveAndStopIfHit(target, 2f);
		yield return new WaitForSeconds(0.3f);
		World.current.SpawnAgentIfAvailable(Family.FX_DUFFON_IMPACT, duffon.body.position, Quaternion.identity);
		World.current.SpawnAgent(Family.FX_HIT, new Vector3(22.5f, 173.5f), Quaternion.identity);
		World.camera.Quake(1f, 0.5f);
		battle.leftArm.BreakArm();
		duffon.HighlightColor(Color.red, 2.5f);
		duffon.hit = true;
		
		// Turn off forward particle + restore dwarf sprite
		duffon.chargeParticle.Stop(true);
		duffon.RotateTo(Quaternion.identity, 0.2f);
		
		// Explosion
		duffon.clip.CrossFade("hit", 0.1f);
		duffon.deadParticle.Play(true);
		sound.Play(duffonHurtSound);
		sound.Play(juggDamageSound);
		sound.Play(juggLandingSound);
		yield return duffon.SwayTo(duffon.body.position + Vector3.right * 2f, 0.3f);
		sound.Play(duffonWoundedSound);
		yield return duffon.SwayTo(duffon.body.position, 1f);
		
		// Indicate damages
		mDamages++;
		bossBooth.SetDamages(mDamages);
		yield return duffon.SwayTo(duffon.body.position, 1f);
		
		// Woo
		sound.Play(duffonWoundedSound);
		
		// Fly away!
		duffon.clip.CrossFade("flying");
		yield return duffon.SwayTo(duffon.body.position - Vector3.right * 20f, 3f);
		mBossSide = 0;
		
		duffon.StopAllActions();
		path.StopAllActions();
		SMMTools.SetActive(duffon.gameObject, false);
	}

	/// <summary>
	/// Same flow as StepBattle on battle2, except the right arm is shown first.
	/// </summary>
	public IEnumerator StepBattle2()
	{
		DuffonBattleScene battle = battle2;
		
		World.current.EnterRoom(battle.room);
		SMMTools.SetActive(battle.gameObject, true);
		SMMTools.SetActive(battle.wall, true);
		
		World.camera.Shake(6f);
		yield return new WaitForSeconds(0.5f);
		battle.rightArm.ShowArm();
		World.camera.Shake(12f);
		yield return new WaitForSeconds(0.5f);
		battle.leftArm.ShowArm();
		yield return new WaitForSeconds(1f);
		World.camera.Shake(0f);
		
		if (Random.value <= 0.5f)
		{
			// Left -> Right
			yield return StartCoroutine(StepDive(0));
			yield return StartCoroutine(StepScreamAndDive(1 - mBossSide));
			yield return StartCoroutine(StepBreakLeftArm2());
			yield return StartCoroutine(StepDive(1));
			yield return StartCoroutine(StepScreamAndDive(1 - mBossSide));
			yield return StartCoroutine(StepBreakRightArm2());
		}
		else
		{
			// Right <- Left
			yield return StartCoroutine(StepDive(1));
			yield return StartCoroutine(StepScreamAndDive(1 - mBossSide));
			yield return StartCoroutine(StepBreakRightArm2());
			yield return StartCoroutine(StepDive(0));
			yield return StartCoroutine(StepScreamAndDive(1 - mBossSide));
			yield return StartCoroutine(StepBreakLeftArm2());
		}
		World.current.ExitRoom(battle.room);
		SMMTools.SetActive(battle.wall, false);
		
		SMMTools.SetActive(battle.gameObject, false);
	}

	/// <summary>
	/// Final fight. battle.duffonPoint is used here as an offset from the camera: the boss starts 4
	/// units past the right edge and 1 below the bottom. Until a rocket hit sets mHit, it repeats
	/// StepFlyAround and starts a scream whenever none is running. After the hit it rises, then
	/// flies off the side it faces.
	/// </summary>
	public IEnumerator StepBattle3()
	{
		DuffonFinalBattleScene battle = battle3;
		SMMTools.SetActive(battle.gameObject, true);
		
		// Example: camera size 10 and sizeInWidth 17.8 give a start offset of (21.8, -11).
		float offsetY = -World.camera.size - 1;
		float current = World.camera.sizeInWidth + 4;
		battle.duffonPoint = new Vector3(current, offsetY);
		
		Duffon duffon = battle.duffon;
		duffon.body.position = World.camera.body.position + battle.duffonPoint;
		SMMTools.SetActive(duffon.gameObject, true);

		// Fly around
		mHit = false;
		mIsScreaming = false;
		while (!mHit)
		{
			yield return StartCoroutine(battle.StepFlyAround());
			
			// StepBattle3Scream clears mIsScreaming when its scheme finishes, so a new scream
			// starts only after the previous one ends.
			if (!mIsScreaming)
			{
				sound.Play(scream.duffonScream);
				duffon.clip.CrossFade("attack");
				duffon.clip.CrossFadeQueued("flying");
				duffon.screamParticle.Play(true);
				
				mIsScreaming = true;
				StartCoroutine(StepBattle3Scream());
				
				// Play mode: Force level complete if player is throwable
				if (World.current.player != null && World.current.player.pilot)
				{
					// If the ending was already reached, or the piloting player is at or above y
					// 270, the phase becomes STATE_END. Chat is cleared, the camera follows the
					// player under manual control, and the boss rises 4 units at half flySpeed.
					if (mState == STATE_END || World.current.player != null && World.current.player.body.position.y >= 270f)
					{
						mState = STATE_END;
						
						// Disable chat
						ChatBooth chat = World.current.chat;
						chat.BeginScene(null);
						
						// Rage out!
						World.camera.SetTarget(World.current.player.body);
						World.current.player.StartManualControl();
						// Example: offsetY -11 gives a target of -7, reached after 4 / (flySpeed /
						// 2) seconds.
						float targetY = offsetY + 4.0f;
						while (battle.duffonPoint.y < targetY)
						{
							float dt = Time.deltaTime;
							battle.duffonPoint.y += (battle.flySpeed / 2) * dt;
							yield return null;
						}
					}
				}
				
				yield return new WaitForSeconds(0.5f);
			}
		}
		
		// Hit!
		duffon.HighlightColor(Color.red, 2.4f);
		// After the hit, the boss rises to 1.5 units above its starting offset at full flySpeed.
		// If it is already higher, as after the rage-out rise, this loop is skipped.
		float targetY2 = offsetY + 1.5f;
		while (battle.duffonPoint.y < targetY2)
		{
			float dt = Time.deltaTime;
			battle.duffonPoint.y += battle.flySpeed * dt;
			yield return null;
		}
		sound.Play(duffonWoundedSound);
		yield return new WaitForSeconds(1f);
		duffon.clip.CrossFade("flying");
		
		// Fly off
		if (duffon.cockpit.face == Agent.FACE_RIGHT)
		{
			// The boss leaves toward the side it faces, to 4 units past the camera edge. mBossSide
			// is then set to the index passed to FlyOver, as StepDive does.
			float target = World.camera.sizeInWidth + 4;
			while (battle.duffonPoint.x < target)
			{
				float dt = Time.deltaTime;
				battle.duffonPoint.x += battle.flySpeed * dt;
				yield return null;
			}
			yield return flyOver.FlyOver(0);
			mBossSide = 0;
		}
		else
		{
			float target = -World.camera.sizeInWidth - 4;
			while (battle.duffonPoint.x > target)
			{
				float dt = Time.deltaTime;
				battle.duffonPoint.x -= battle.flySpeed * dt;
				yield return null;
			}
			yield return flyOver.FlyOver(1);
			mBossSide = 1;
		}

		SMMTools.SetActive(battle.gameObject, false);
	}
	
	/// <summary>
	/// Runs one scream scheme. It resets the scheme, hides the scream scene's own boss, shows the
	/// scene and scheme, and passes height times screen aspect to StepScheme. Example: orthographic
	/// size 10 on 1920x1080 gives about 17.8.
	/// </summary>
	IEnumerator StepBattle3Scream()
	{
		mIsScreaming = true;
		DufflingScheme scheme = battle3.scheme;
		scheme.StopAllActions();
		SMMTools.SetActive(scream.duffon.gameObject, false);
		SMMTools.SetActive(scream.gameObject, true);
		SMMTools.SetActive(scheme.gameObject, true);
		
		float widthByHeight = (float) Screen.width / (float) Screen.height;
		float height = scream.bossCamera.orthographicSize;
		float width = height * widthByHeight;
		yield return StartCoroutine(scheme.StepScheme(width));
		scream.StopAllActions();
		mIsScreaming = false;
	}

	/// <summary>
	/// Z rotation that turns local up onto b. Atan2 gives b's angle from +x, and subtracting 90
	/// degrees measures it from +y. Example: b = (1, 0) gives -90; b = (0, 1) gives 0.
	/// </summary>
	private Quaternion FromUpToRotation(Vector3 b)
	{
		float angle = Mathf.Atan2(b.y, b.x);
		return Quaternion.Euler(0f, 0f, angle * (180f / Mathf.PI) - 90);
	}
	
	/// <summary>
	/// If the boss already sits on the requested side, it first flies over to the other side, then
	/// dives from direction. mBossSide ends equal to direction.
	/// </summary>
	IEnumerator StepDive(int direction)
	{
		if (mBossSide == direction)
		{
			if (mBossSide == 0)
			{
				yield return flyOver.FlyOver(1);
				mBossSide = 1;
			}
			else
			{
				yield return flyOver.FlyOver(0);
				mBossSide = 0;
			}
		}
		yield return dive.Dive(direction);
		mBossSide = direction;
	}

	/// <summary>
	/// Same fly-over rule as StepDive, but mBossSide is left as the fly-over set it, not changed by
	/// the scream.
	/// </summary>
	IEnumerator StepScream(int direction)
	{
		if (mBossSide == direction)
		{
			if (mBossSide == 0)
			{
				yield return flyOver.FlyOver(1);
				mBossSide = 1;
			}
			else
			{
				yield return flyOver.FlyOver(0);
				mBossSide = 0;
			}
		}
		yield return scream.Scream(direction);
	}
	
	/// <summary>
	/// Same fly-over rule and mBossSide update as StepDive, using the combined scream-and-dive.
	/// </summary>
	IEnumerator StepScreamAndDive(int direction)
	{
		if (mBossSide == direction)
		{
			if (mBossSide == 0)
			{
				yield return flyOver.FlyOver(1);
				mBossSide = 1;
			}
			else
			{
				yield return flyOver.FlyOver(0);
				mBossSide = 0;
			}
		}
		yield return scream.ScreamAndDive(direction);
		mBossSide = direction;
	}

	/// <summary>
	/// Drains mAttackAction. Each pass clears it before awaiting the matching attack, so an action
	/// queued during that attack runs next. Left actions use direction 1 and right ones 0.
	/// Forwarded actions with no attack here, such as boss-fight or end actions, are cleared after
	/// one frame.
	/// </summary>
	IEnumerator StepRunAttackAction()
	{
		mRunningAttackAction = true;
		while (mAttackAction != DuffonWaypointAction.None)
		{
			if (mAttackAction == DuffonWaypointAction.LeftAttack)
			{
				mAttackAction = DuffonWaypointAction.None;
				yield return StartCoroutine(StepDive(1));
			}
			else if (mAttackAction == DuffonWaypointAction.RightAttack)
			{
				mAttackAction = DuffonWaypointAction.None;
				yield return StartCoroutine(StepDive(0));
			}
			else if (mAttackAction == DuffonWaypointAction.LeftScream)
			{
				mAttackAction = DuffonWaypointAction.None;
				yield return StartCoroutine(StepScream(1));
			}
			else if (mAttackAction == DuffonWaypointAction.RightScream)
			{
				mAttackAction = DuffonWaypointAction.None;
				yield return StartCoroutine(StepScream(0));
			}
			else
			{
				mAttackAction = DuffonWaypointAction.None;
				yield return null;
			}
		}
		
		mRunningAttackAction = false;
	}
	
	/// <summary>
	/// Queues a waypoint action and starts StepRunAttackAction only when no runner is active. None
	/// and both checkpoint kinds are ignored. The flag is set before the start, so later calls only
	/// replace the queued action.
	/// </summary>
	private void ExecuteAttackAction(DuffonWaypointAction action)
	{
		if (action == DuffonWaypointAction.None)
		{
			return;
		}
		
		if (action == DuffonWaypointAction.Checkpoint) return;
		if (action == DuffonWaypointAction.FargoCheckpoint) return;
		
		mAttackAction = action;
		if (!mRunningAttackAction)
		{
			mRunningAttackAction = true;
			StartCoroutine(StepRunAttackAction());
		}
	}
	

	/// <summary>
	/// Restart after a death; it does nothing while idle. Otherwise it stops the sub-scenes and
	/// every coroutine here, restores damages and boss side from the save, and tears down what the
	/// current phase had running. It then calls Play() and warps the camera to the saved waypoint.
	/// </summary>
	public void OnResetLevel() {
		if (mState == STATE_IDLE)
		{
			return;
		}

		// Stop all actions
		flyOver.StopAllActions();
		dive.StopAllActions();
		scream.StopAllActions();
		// This also stops any attack runner, which is why mRunningAttackAction is cleared below.
		// Left set, it would keep ExecuteAttackAction from ever starting a new runner.
		StopAllCoroutines();
		
		// Reset variables
		SMMTools.SetActive(cameraWall.gameObject, false);
		mDamages = mSaveBossDamages;
		bossBooth.SetDamages(mSaveBossDamages);
		bossBooth.HideHealth(false);
		mBossSide = 0;
		mRunningAttackAction = false;
		mAttackAction = DuffonWaypointAction.None;
		
		// Disable boss battle scenes
		if (mState == STATE_BATTLE_1)
		{
			battle.StopAllActions();
		}
		else if (mState == STATE_BATTLE_2)
		{
			battle2.StopAllActions();
		}
		else if (mState == STATE_BATTLE_3)
		{
			battle3.StopAllActions();
		}
		else if (mState == STATE_CHASE_3)
		{
			SMMTools.SetActive(chase3CheckpointCloud.gameObject, true);
		}
		else if (mState == STATE_END)
		{
			World.current.chat.EndScene();
			battle3.StopAllActions();
		}
		
		// The gate collider stays enabled only when the ending had been reached.
		topGateCollider.enabled = mState == STATE_END;
		
		// Restart self
		Play();
		// The camera jumps to the saved waypoint plus its target offset, and again one frame
		// later. That second warp is started after StopAllCoroutines, so it survives.
		Vector3 point = chaseWaypoints[mSaveWaypointIndex].body.position;
		World.camera.WarpToPoint(point + World.camera.targetOffset);
		StartCoroutine(StepQuickFixRestartLevelCameraPosition(point));
	}
	
	/// <summary>
	/// Repeats the camera warp one frame after the reset.
	/// </summary>
	IEnumerator StepQuickFixRestartLevelCameraPosition(Vector3 point)
	{
		yield return null;
		World.camera.WarpToPoint(point + World.camera.targetOffset);
	}
	
	/// <summary>
	/// Set by the first rocket hit. It is cleared only at the start of StepBattle3, whose loop ends
	/// when it becomes true.
	/// </summary>
	bool mHit;
	/// <summary>
	/// Every hit spawns an impact effect, but only the first since mHit was cleared counts. A hit
	/// on either arm-battle boss adds one damage and plays the short hurt animation. Any other
	/// sender counts only in STATE_BATTLE_3, which also reports BOSS_04 and commits the profile
	/// when the report returns true.
	/// </summary>
	public void OnDuffonHitRocket(Duffon sender, Agent rocket, Vector3 hitPoint)
	{
		World.current.SpawnAgentIfAvailable(Family.FX_DUFFON_IMPACT, sender.body.position, Quaternion.identity);
		
		// 1-time hit
		if (mHit)
		{
			return;
		}
		mHit = true;
		
		// The boss
		if (sender == battle.duffon || sender == battle2.duffon)
		{
			mDamages += 1;
			bossBooth.SetDamages(mDamages);
			sender.deadParticle.Play(true);
			sender.chargeParticle.Stop(true);
			sender.chargeParticle.Clear();
			StartCoroutine(StepHurt(sender));
			sender.HighlightColor(Color.red, 2.4f);
		}
		else
		if (mState == STATE_BATTLE_3)
		{
			mDamages += 1;
			bossBooth.SetDamages(mDamages);
			sender.chargeParticle.Stop(true);
			sender.chargeParticle.Clear();
			sender.deadParticle.Play(true);
			sender.clip.CrossFade("hit", 0.1f);
			sender.HighlightColor(Color.red, 2.4f);
			sound.Play(duffonHurtSound);
			
			// Report Achievement
			if (SoManyMe.Preference.profile.ReportAchievement(SoManyMe.Achievement.BOSS_04))
			{
				SoManyMe.Preference.profile.Commit();
			}
		}
	}

	/// <summary>
	/// Shows the hit animation for half a second, then crossfades back to flying.
	/// </summary>
	IEnumerator StepHurt(Duffon sender)
	{
		sender.clip.CrossFade("hit", 0.1f);
		yield return new WaitForSeconds(0.5f);
		sender.clip.CrossFade("flying");
	}
}
