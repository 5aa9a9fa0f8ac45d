using System.Collections;
using UnityEngine;

/// <summary>
/// Told which monster has just died (Monster.OnMonsterDead).
/// </summary>
public delegate void MonsterEventHandler(Monster sender);

/// <summary>
/// Base for the walking enemies and villagers: an mState machine run by the subclasses, health
/// counted in smashes, wall and ground sensors for the bot, the touch that lets the hero stomp
/// it, and a death that tells OnMonsterDead and tumbles off screen. The face codes are Agent's
/// (FACE_LEFT 0, FACE_RIGHT 1).
/// </summary>
public class Monster : Runner
{
	/// <summary>
	/// Values of mState. The subclasses come from several revisions and name the same state
	/// differently; no subclass uses two names of one state, so those names share a value. Monster's
	/// own OnDead sets STATE_DEAD, which Trooper reads as STATE_DEATH and IsAlive compares with
	/// Watcher's STATE_GONE. 1 is walking, as Hound's platform carry (state 1) assumes. 4 and 5 are
	/// left free: the subclasses use 101 and up for their own states.
	/// </summary>
	public const int STATE_STANDING = 0;
	public const int STATE_IDLE = 0;
	public const int STATE_WALKING = 1;
	public const int STATE_WALK = 1;
	public const int STATE_MOVING = 1;
	public const int STATE_JUMP = 2;
	public const int STATE_FALLING = 3;
	public const int STATE_FALL = 3;
	public const int STATE_AIRBORNE = 3;
	public const int STATE_HIT = 6;
	public const int STATE_STUNNED = 6;
	public const int STATE_STUNNING = 6;
	public const int STATE_KNOCKED = 6;
	public const int STATE_DEAD = 7;
	public const int STATE_DEATH = 7;
	public const int STATE_GONE = 7;
	public const int STATE_SLEEPING = 8;

	/// <summary>
	/// cockpit.action: 10 walks and 0 stops, the values Agent.WalkTo writes, so a monster under
	/// manual control walks with its own movement code.
	/// </summary>
	public const int CMD_IDLE = 0;
	public const int CMD_RUN = 10;

	/// <summary>
	/// cockpit.message, the codes the hero uses too: 21 jumps (point.z is the time it expires), 22
	/// jumps to point, 23 springs up to the height point.y, 24 jumps back to point.
	/// </summary>
	public const int VILLAGER_MSG_BUTTON_A = 21;
	public const int VILLAGER_MSG_JUMP_TO = 22;
	public const int VILLAGER_MSG_SPRING = 23;
	public const int VILLAGER_MSG_JUMP_BACK = 24;

	public const int HERO = Family.FARGO;
	public const int VILLAGER = Family.VILLAGER;
	public const int ROCKET = Family.SMALL_ROCKET;

	public bool debug;
	/// <summary>
	/// Smashes it takes to die.
	/// </summary>
	public int health = 1;
	/// <summary>
	/// Seconds from death to the time a spawner brings it back (mSpawnTime).
	/// </summary>
	public float spawnDelay = 5.0f;
	/// <summary>
	/// How far below the feet the ground ahead may be; 0 turns the ground sensor off.
	/// </summary>
	public float groundSensorLength;
	/// <summary>
	/// Reach of the wall sensor from the body's pivot, the motor's radius and skin included; 0
	/// turns it off.
	/// </summary>
	public float wallSensorLength;
	public float wallSensorHeight = 0.5f;
	public LayerMask wallSensor;
	/// <summary>
	/// While set, a standing monster does not sink: it only checks that there is still ground under
	/// it, and falls once there is none. A spring stone clears it.
	/// </summary>
	public bool ignoreGravityWhileStanding;

	/// <summary>
	/// Centre of the patrol: where the monster was placed, or what its spawner sets.
	/// </summary>
	[HideInInspector]
	public Vector3 patrolPoint;
	/// <summary>
	/// Time at which a spawner should bring this monster back, set when it dies.
	/// </summary>
	[HideInInspector]
	public float mSpawnTime;
	public MonsterEventHandler OnMonsterDead;

	protected int mState;
	protected int mHealthDamages;
	protected Collider mCollider;
	/// <summary>
	/// Last contact, relative to the body position; the death tumble goes away from it.
	/// </summary>
	protected Vector3 mLastCollisionPoint;

	private Collider mLastCollisionCollider;
	private Agent mLastCollisionAgent;

	protected override void Awake()
	{
		base.Awake();

		if (mCollider == null)
		{
			mCollider = GetComponent<Collider>();
		}

		if (mCollider == null && body != null)
		{
			mCollider = body.GetComponent<Collider>();
		}

		if (body != null)
		{
			patrolPoint = body.position;
		}
	}

	/// <summary>
	/// A monster that stands in the scene registers with the world, as its kin do; a spawned one
	/// is registered already.
	/// </summary>
	protected virtual void Start()
	{
		World.current.AddAgent(this);
	}

	/// <summary>
	/// Contacts since the last ResetCollisionFlag, and of the motor's latest move.
	/// </summary>
	public bool CollidedLeft
	{
		get { return ((mCollisionFlag | motor.CollisionFlag) & CharacterMotor.COLLIDE_LEFT) != 0; }
	}

	public bool CollidedRight
	{
		get { return ((mCollisionFlag | motor.CollisionFlag) & CharacterMotor.COLLIDE_RIGHT) != 0; }
	}

	public bool IsAlive()
	{
		return mState != STATE_DEAD;
	}

	/// <summary>
	/// Every life starts standing and unhurt, with its collider back on.
	/// </summary>
	public override void OnRegister()
	{
		base.OnRegister();

		mState = STATE_STANDING;
		mHealthDamages = 0;
		velocity = Vector3.zero;
		mApex = body.position.y;
		mLastSpringApex = -10.0f;
		mLastCollisionPoint = Vector3.zero;
		mLastCollisionCollider = null;
		mLastCollisionAgent = null;

		if (mCollider != null)
		{
			mCollider.enabled = true;
		}

		if (cockpit != null)
		{
			cockpit.Reset();
		}

		if (World.current != null && !World.current.mMonsters.Contains(this))
		{
			World.current.mMonsters.Add(this);
		}
	}

	public override void OnUnregister()
	{
		if (World.current != null)
		{
			World.current.mMonsters.Remove(this);
		}

		base.OnUnregister();
	}

	/// <summary>
	/// Standing gravity. With ignoreGravityWhileStanding the monster is only probed for ground
	/// 0.2 below it and keeps its place; without ground, or while rising, it falls as usual.
	/// </summary>
	protected void UpdateGravityWhileStanding(float dt)
	{
		if (ignoreGravityWhileStanding && velocity.y <= 0.0f)
		{
			motor.CheckVertical(Vector3.down, 0.2f);
			if (motor.CollidedBottom)
			{
				mCollisionFlag |= motor.CollisionFlag;
				UpdateCurrentPlatform(dt);
				return;
			}
		}

		UpdateGravity(dt);
	}

	/// <summary>
	/// Side the sensors look to: the move direction, or the face when it stands still.
	/// </summary>
	private float GetSensorDirection()
	{
		if (cockpit.direction.x < 0.0f)
		{
			return -1.0f;
		}

		if (cockpit.direction.x > 0.0f)
		{
			return 1.0f;
		}

		return cockpit.face == FACE_LEFT ? -1.0f : 1.0f;
	}

	/// <summary>
	/// Casts down from just past the body's side, from a radius above the feet to
	/// groundSensorLength below them, so a step the motor can climb counts as ground and a deeper
	/// drop does not.
	/// </summary>
	protected virtual bool HasGroundAhead()
	{
		float direction = GetSensorDirection();
		Vector3 origin = body.position + Vector3.right * direction * (motor.radius + motor.skin) + Vector3.up * motor.radius;
		float distance = motor.radius + groundSensorLength;

		RaycastHit hit;
		if (Physics.Raycast(origin, Vector3.down, out hit, distance, wallSensor))
		{
			if (debug)
			{
				Debug.DrawLine(origin, origin + Vector3.down * hit.distance, Color.red, 1);
			}
			return true;
		}

		if (debug)
		{
			Debug.DrawLine(origin, origin + Vector3.down * distance, Color.green, 1);
		}
		return false;
	}

	/// <summary>
	/// Casts sideways at wallSensorHeight from the body's side; a sensor no longer than the motor's
	/// radius and skin never reports a wall.
	/// </summary>
	protected virtual bool HasWallAhead()
	{
		float direction = GetSensorDirection();
		float dx = motor.radius + motor.skin;
		float distance = wallSensorLength - dx;

		if (distance < 0.0f)
		{
			return false;
		}

		Vector3 origin = body.position + Vector3.up * wallSensorHeight + Vector3.right * direction * dx;

		RaycastHit hit;
		if (Physics.Raycast(origin, Vector3.right * direction, out hit, distance, wallSensor))
		{
			if (debug)
			{
				Debug.DrawLine(origin, origin + Vector3.right * direction * hit.distance, Color.red, 1);
			}
			return true;
		}

		if (debug)
		{
			Debug.DrawLine(origin, origin + Vector3.right * direction * distance, Color.green, 1);
		}
		return false;
	}

	/// <summary>
	/// Whatever agent bumps into the monster is told so, with the monster's height, and decides
	/// itself whether it stomps the monster or is hurt.
	/// </summary>
	public void OnCollisionEnter(Collision collision)
	{
		if (mState == STATE_DEAD)
		{
			return;
		}

		Collider other = collision.collider;
		if (mLastCollisionCollider != other)
		{
			mLastCollisionCollider = other;
			mLastCollisionAgent = other != null ? other.GetComponent<Agent>() : null;
		}

		if (mLastCollisionAgent != null && collision.contacts.Length > 0)
		{
			Vector3 point = collision.contacts[0].point;
			mLastCollisionPoint = point - body.position;
			mLastCollisionAgent.OnTouchMonster(this, point, motor.height);
		}
	}

	/// <summary>
	/// Runs once: the spawner is told at once, then the body tumbles off screen and is despawned.
	/// </summary>
	public override void OnDead()
	{
		if (mState == STATE_DEAD)
		{
			return;
		}

		mState = STATE_DEAD;
		ReleaseKey();
		mSpawnTime = Time.time + spawnDelay;

		if (OnMonsterDead != null)
		{
			OnMonsterDead(this);
		}

		StartCoroutine(StepPlayDead());
	}

	/// <summary>
	/// Leaps 8 sideways and 10 up, away from the last contact, or else away from the player, and
	/// falls through the level for two seconds with the collider off.
	/// </summary>
	private IEnumerator StepPlayDead()
	{
		if (mCollider != null)
		{
			mCollider.enabled = false;
		}

		float dx = -cockpit.direction.x;
		if (mLastCollisionPoint.x != 0.0f)
		{
			dx = -Mathf.Sign(mLastCollisionPoint.x);
		}
		else if (World.current.player != null)
		{
			float playerX = body.position.x - World.current.player.origin.x;
			if (playerX < 0.0f)
			{
				dx = -1.0f;
			}
			else if (playerX > 0.0f)
			{
				dx = 1.0f;
			}
		}

		Vector3 v = new Vector3(dx * 8.0f, 10.0f);
		Vector3 g = new Vector3(0.0f, gravity);
		Vector3 p = body.position;
		float timer = 0.0f;
		while (true)
		{
			float dt = Time.deltaTime;
			timer += dt;
			v += g * dt;
			p += v * dt;
			body.position = p;

			yield return null;

			if (timer >= 2.0f)
			{
				break;
			}
		}

		World.current.DespawnAgent(this);
	}

	public override void OnHitRocket(Agent rocket, Vector3 hitPoint)
	{
		mLastCollisionPoint = hitPoint - body.position;
		base.OnHitRocket(rocket, hitPoint);
		OnDead();
	}

	public override void OnHitStoneExplosion(Agent sender)
	{
		OnDead();
	}

	/// <summary>
	/// The whip and the scream hit like a stomp.
	/// </summary>
	public override void OnHitDragolaWhip(Agent dragola)
	{
		mLastCollisionPoint = dragola.body.position - body.position;
		OnSmash(dragola);
	}

	public override void OnHitDragolaScream(Agent dragola)
	{
		mLastCollisionPoint = dragola.body.position - body.position;
		OnSmash(dragola);
	}
}
