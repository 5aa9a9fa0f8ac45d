/*
 * Powers a Battery while anything stays in the plate's trigger, and for delay seconds after the
 * last contact. Each enter or stay pushes mTurnOffTime forward. A single CountDown coroutine,
 * guarded by mCountingDown, switches power, animation and sound on, waits out the moving deadline,
 * then switches them off. Colliders on block layers are treated as stones and eased toward the
 * plate's height.
 */
using UnityEngine;
using System.Collections;

public class PressurePlate : MonoBehaviour {
	
	public Battery battery;
	public SFXSet sound;
	public SFX turnOnSound;
	public SFX turnOffSound;
	
	public Transform body;
	public Animation clip;
	
	public float delay = 0.3f;
	public bool stoneSnap = true;
	public Transform stoneTarget;
		
	private float mTurnOffTime;
	
	private bool mCountingDown;
	private bool mLastFollower;
	private Collider mLastCollider;
	private Transform mLastStone;
	
	void Awake ()
	{
		battery.SetPower(false);
		clip.Play("PUZ_button_up");
	}
	
	void OnTriggerEnter (Collider collider) 
	{
		OnTriggerStay(collider);
	}
	
	void OnTriggerStay (Collider collider) 
	{
		// The layer lookup and stone detection run only when the collider changes.
		if (mLastCollider != collider)
		{
			mLastCollider = collider;
			mLastStone = null;
			int layer = mLastCollider.gameObject.layer;
			if (layer == World.BLOCK_LAYER ||
				layer == World.BLOCK_HITAREA_LAYER)
			{	
				mLastStone = mLastCollider.transform;
			}
		}
		
		if (mLastCollider.gameObject.layer == 11)
		{
			return;
		}

		if (mLastStone != null)
		{
			Vector3 stonePosition = mLastStone.position;
			if (stoneSnap)
			{
				Vector3 stoneTargetPosition = stoneTarget.position + body.up * 0.5f;
				if (World.current.player != null)
				{
					float playerY = World.current.player.body.position.y;
					// While the player stands between the stone and the target height, the stone's
					// height is kept. x is always kept too, so only y is eased, by 10*deltaTime of
					// the gap each frame (about a sixth at 60 fps).
					if (stonePosition.y <= playerY && playerY <= stoneTargetPosition.y)
					{
						stoneTargetPosition.y = stonePosition.y;
					}
				}
				
				stoneTargetPosition.x = stonePosition.x;

				stonePosition = Vector3.Lerp(stonePosition, stoneTargetPosition, 10 * Time.deltaTime);
				mLastStone.position = stonePosition;
			}
			else
			{
				mLastStone.position = stonePosition;
			}
		}
		
		mTurnOffTime = Time.time + delay;
		
		if (!mCountingDown)
		{
			mCountingDown = true;
			StartCoroutine(CountDown());
		}
	}
	
	IEnumerator CountDown ()
	{
		battery.SetPower(true);

		clip.CrossFade("PUZ_button_down");

		if (!World.current.isResettingLevel)
		{
			sound.Play(turnOnSound);
		}
		
		while (true)
		{
			float dt = mTurnOffTime - Time.time;
			if (dt <= 0)
			{
				break;
			}
			
			// Loops because contacts during the wait may have pushed the deadline later.
			yield return new WaitForSeconds(dt);
		}
		
		battery.SetPower(false);
		
		clip.CrossFade("PUZ_button_up");

		mCountingDown = false;
		
		if (!World.current.isResettingLevel)
		{
			sound.Play(turnOffSound);
		}
	}
	
	void OnDrawGizmos()
	{
		if (battery == null)
		{
			return;
		}
		
		if (battery.output == null && battery.negativeOutput == null)
		{
			Color color = Color.red;
			color.a = 0.5f;
			Gizmos.color = color;
			Gizmos.DrawCube(transform.position + Vector3.up * 1, new Vector3(3, 2, 1));
		}
	}
}
