using UnityEngine;
using System.Collections;

/// <summary>
/// Golden butterfly companion of the GoldenButterfly mod. It flies in to the player and hovers
/// behind the player's shoulder; Exit flies it up and away, then despawns it.
/// </summary>
public class Butterfly : Agent
{
	private const int STATE_IDLE = 0;
	private const int STATE_FOLLOWING = 1;
	private const int STATE_EXITING = 2;

	public override int family
	{
		get { return Family.BUTTERFLY; }
	}

	/// <summary>
	/// Hover point from the player's origin while the player faces right; x is mirrored when the
	/// player faces left, so the butterfly stays behind the player.
	/// </summary>
	public Vector3 followOffset = new Vector3(-1.5f, 1.5f, 0f);
	/// <summary>
	/// The wanted speed is the distance to the hover point times catchUpRate, capped at
	/// maxFlySpeed; a butterfly spawned 100 units away arrives in a few seconds, a near one drifts.
	/// </summary>
	public float catchUpRate = 2f;
	public float maxFlySpeed = 30f;
	/// <summary>
	/// How fast the velocity turns toward the wanted one, per second.
	/// </summary>
	public float springness = 4f;
	public float exitSpeed = 8f;
	/// <summary>
	/// An exiting butterfly is despawned once off screen, or after this many seconds at most.
	/// </summary>
	public float exitTimeout = 5f;
	public Vector3 velocity;

	private int mState = STATE_IDLE;

	public override void OnRegister()
	{
		base.OnRegister();
		World.current.butterfly = this;
		velocity = Vector3.zero;
		// A freshly spawned butterfly starts following at once; World calls Play only on one that
		// already exists.
		Play();
	}

	public override void OnUnregister()
	{
		StopAllCoroutines();
		mState = STATE_IDLE;
		if (World.current.butterfly == this)
		{
			World.current.butterfly = null;
		}
		base.OnUnregister();
	}

	/// <summary>
	/// Follows the player; an exit in progress is called off. The velocity is kept, so playing
	/// again while following does not jolt the flight.
	/// </summary>
	public void Play()
	{
		StopAllCoroutines();
		mState = STATE_FOLLOWING;
		StartCoroutine(StepFollow());
	}

	/// <summary>
	/// Repeated calls while exiting do nothing.
	/// </summary>
	public void Exit()
	{
		if (mState == STATE_EXITING)
			return;
		StopAllCoroutines();
		mState = STATE_EXITING;
		StartCoroutine(StepExit());
	}

	IEnumerator StepFollow()
	{
		while (true)
		{
			float dt = Time.deltaTime;
			Agent player = World.current.player;
			Vector3 wanted = Vector3.zero;
			// Without a player (for example during a respawn) the butterfly slows down where it is.
			if (player != null)
			{
				Vector3 offset = followOffset;
				if (player.cockpit.face == Agent.FACE_LEFT)
					offset.x = -offset.x;
				Vector3 target = player.origin + offset;
				// A slow bob of 0.3 units keeps the hover from looking frozen.
				target.y += Mathf.Sin(Time.time * 2f) * 0.3f;
				Vector3 diff = target - body.position;
				diff.z = 0f;
				wanted = diff * catchUpRate;
				if (wanted.sqrMagnitude > maxFlySpeed * maxFlySpeed)
					wanted = wanted.normalized * maxFlySpeed;
			}
			velocity = Vector3.Lerp(velocity, wanted, springness * dt);
			body.position += velocity * dt;
			UpdateFacing();
			yield return null;
		}
	}

	IEnumerator StepExit()
	{
		float timer = 0f;
		while (true)
		{
			float dt = Time.deltaTime;
			timer += dt;
			// Flies up and away to the side it faces.
			Vector3 away = new Vector3(cockpit.face == Agent.FACE_LEFT ? -1f : 1f, 1f, 0f).normalized * exitSpeed;
			velocity = Vector3.Lerp(velocity, away, springness * dt);
			body.position += velocity * dt;
			UpdateFacing();
			if (timer >= exitTimeout || !World.camera.IsPointVisible(body.position, 1f))
				break;
			yield return null;
		}
		mState = STATE_IDLE;
		World.current.DespawnAgent(this);
	}

	/// <summary>
	/// Faces the flight direction; the 0.1 dead zone keeps a hovering butterfly from flickering.
	/// </summary>
	void UpdateFacing()
	{
		if (Mathf.Abs(velocity.x) > 0.1f)
		{
			cockpit.UpdateDirection(velocity.x);
		}
		float faceTo = cockpit.face == Agent.FACE_LEFT ? -1f : 1f;
		if (body.localScale.x != faceTo)
		{
			body.localScale = new Vector3(faceTo, 1f, 1f);
		}
	}
}
