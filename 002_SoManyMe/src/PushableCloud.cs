/*
 * Cloud that rises when a Stone, or a Fargo for which IsStickingWithBalloon is true, touches its
 * forward trigger. Each touch extends a 0.2s lift window; StepFlyUp accelerates at 10 units/s²
 * during it, capped at speed, then decelerates and ends when the upward speed goes negative. All
 * movement goes through Move, which clamps height at pushLimit, or, when pushLimit is 0, raycasts
 * ahead from several points and stops short of obstacles. When resettable, the level reset returns
 * it to its spawn point.
 */
using UnityEngine;
using System.Collections;

public class PushableCloud : MonoBehaviour, IResettable
{
	public bool debug;
	public bool resettable;
	Vector3 mSpawnPoint;
	public Transform body;
	public float speed = 5.0f;
	public float floorGrid = 1.0f;
	public LayerMask collisionMask;
	bool mRunning;
	Stone mLastStone;
	Collider mLastCollider;
	Fargo mLastFargo;
	internal RaycastHit lastLinecastHit;
	public Collider boxCollider;
	/// <summary>
	/// Time when lift ends; -10 leaves it expired from the start.
	/// </summary>
	float mFlyTimer = -10;
	public float pushLimit;
	
	void Awake()
	{
		if(resettable)
		{
			World.current.AddResettable(this);
			// The spawn point is recorded only for resettable clouds, as only they are reset.
			mSpawnPoint = body.position;
		}
	}
	public void FlyUp()
	{
		mFlyTimer = Time.time + 0.2f;
		if(!mRunning)
		{
			mRunning = true;
			StartCoroutine(StepFlyUp());
		}
	}
	IEnumerator StepFlyUp()
	{
		float vy = 0;
		mRunning = true;
		while(true)
		{
			float dt = Time.deltaTime;
			if(Time.time < mFlyTimer)
			{
				vy += 10.0f * dt;
			}
			else
			{
				vy -= 10.0f * dt;
				// Downward speed is never applied; the cloud stops rising once its speed reaches
				// zero.
				if(vy < 0)
					break;
			}
			if(vy > speed)
				vy = speed;
			// A blocked move zeroes the speed, so it builds up again from rest.
			if(!Move(Vector3.up, vy * dt))
				vy = 0;
			yield return null;
		}
		mRunning = false;
	}
	void OnHit(Collider collider)
	{
		// Component lookups are cached per collider because trigger stay fires every physics step.
		if(mLastCollider != collider)
		{
			mLastCollider = collider;
			mLastStone = null;
			mLastFargo = null;
			
			GameObject game = collider.gameObject;
			int layer = game.layer;
			if(layer == World.BLOCK_OBSERVE_LAYER)
			{
				mLastStone = game.GetComponent<Stone>();
			}
			else if(layer == 10)
			{
				mLastFargo = game.GetComponent<Fargo>();
			}
		}
		if(mLastStone != null)
		{
			FlyUp();
		}
		else if(mLastFargo != null && mLastFargo.IsStickingWithBalloon())
		{
			FlyUp();
		}
	}
	
	public void OnForwardTriggerEnter(Collider collider)
	{
		OnHit(collider);
	}
	
	public void OnForwardTriggerStay(Collider collider)
	{
		OnHit(collider);
	}
	public bool Linecast(Vector3 center, Vector3 direction, float length)
	{
		if(Physics.Raycast(center, direction, out lastLinecastHit, length, collisionMask))
		{
			if(debug)
				Debug.DrawLine(center, center + direction * lastLinecastHit.distance, Color.red);
			return true;
		}
		else
		{
			if(debug)
				Debug.DrawLine(center, center + direction * length, Color.green);
			return false;
		}
	}
	public float CheckMove(Vector3 direction, float length)
	{
		// The cloud's own collider is disabled so the rays cannot hit it.
		boxCollider.enabled = false;
		float realLength = length;
		float radius = 0.5f;
		// With floorGrid 1, rays start at x offsets -1, 0 and 1; a smaller grid adds more rays.
		for(float i = -1; i <= 1; i += floorGrid)
		{
			if(Linecast(body.position + Vector3.right * i , direction, length + radius))
			{
				// Stops radius 0.5 short of the nearest hit; e.g. a hit at 0.8 allows a move of
				// 0.3.
				realLength = Mathf.Min(realLength, lastLinecastHit.distance - radius);
			}
		}
		boxCollider.enabled = true;
		return realLength;
	}
	
	
	public bool RawMove(Vector3 direction, float length)
	{
		float realLength = CheckMove(direction, length);
		body.position +=  direction * realLength;
		// True only if the full requested distance was free.
		return realLength == length;
	}
	
	public bool Move(Vector3 direction, float length)
	{
		// pushLimit 0 means no height limit, so collision checking is used instead.
		if(pushLimit == 0)
			return RawMove(direction, length);
		Vector3 newPosition = body.position + direction * length;
		// With a limit, no raycasts are done; the cloud stops at pushLimit and reports false.
		if(newPosition.y > pushLimit)
		{
			newPosition.y = pushLimit;
			body.position = newPosition;
			return false;
		}
		body.position = newPosition;
		return true;
	}

	public void OnResetLevel()
	{
		StopAllCoroutines();
		mRunning = false;
		body.position = mSpawnPoint;
		mFlyTimer = -10;
	}
	void OnDrawGizmos()
   {
		// Yellow marks collision-checked clouds, and cyan marks clouds with a height limit.
		if(pushLimit == 0)
		{
			Color color = Color.yellow;
			color.a = 0.5f;
			Gizmos.color = color;
			Gizmos.DrawCube(transform.position - 0.5f * Vector3.up , new Vector3(3, 2, 0));

		}
		else
		{
			Color color = new Color(0, 1, 1);
			color.a = 0.5f;
			Gizmos.color = color;
			Gizmos.DrawCube(transform.position - 0.5f * Vector3.up , new Vector3(3, 2, 0));
		}
   }
	void OnDrawGizmosSelected()
	{
		Color color = new Color(0, 1, 1);
		Gizmos.color = color;
		Vector3 front = transform.position;
		// A selected cloud with a limit shows a line up to it and outlines at the top position.
		if(pushLimit != 0)
		{
			front.y = pushLimit;
			Gizmos.DrawLine(transform.position, front);
			color.a = 0.2f;
			Gizmos.color = color;
			Gizmos.DrawWireCube(front, new Vector3(3,1,0));
			Gizmos.DrawWireCube(front - 0.5f * Vector3.up , new Vector3(3, 2, 0));
			Gizmos.DrawWireCube(transform.position, new Vector3(3,1,1));
		}	
	}
}
