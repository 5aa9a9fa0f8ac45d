/*
 * Sags the three columns of a cloud platform under whatever touches its trigger. OnHit picks the
 * left, middle or right column from the toucher's horizontal offset and sets that column's target
 * to -1. A single StepRun coroutine eases each column toward target * height while the targets
 * drift back to 0. It stops once all targets are zero and every column is within 0.05 of rest,
 * then clears mRunning so the next hit starts it again.
 */
using UnityEngine;
using System.Collections;

public class CloudPlatform : MonoBehaviour
{
	public float springness = 4;
	public float height = 0.25f;
	public Transform body;
	public Transform leftColumn;
	public Transform middleColumn;
	public Transform rightColumn;
	/// <summary>
	/// Rest local positions captured in Awake; each column's y is measured relative to these.
	/// </summary>
	Vector3 mLeftColumnOffset;
	Vector3 mMiddleColumnOffset;
	Vector3 mRightColumnOffset;
	float mLeft;
	float mMid;
	float mRight;
	Collider mLastCollider;
	Transform mLastBody;
	bool mRunning;
	
	void Awake()
	{
		mLeftColumnOffset = leftColumn.localPosition;
		mRightColumnOffset = rightColumn.localPosition;
		mMiddleColumnOffset = middleColumn.localPosition;
	}

	void OnTriggerEnter(Collider collider)
	{
		OnHit(collider);
	}
	void OnTriggerStay(Collider collider)
	{
		OnHit(collider);
	}
	void OnHit(Collider collider)
	{
		// The transform is re-read only when the collider changes, because OnTriggerStay fires
		// every physics step.
		if(mLastCollider != collider)
		{
			mLastCollider = collider;
			mLastBody = collider.transform;
		}
		// Example: a toucher 0.7 right of the platform body presses the right column, and anything
		// within ±0.5 presses the middle one.
		float dx = mLastBody.position.x - body.position.x;
		if(dx < -0.5f)
			mLeft = -1;
		else if(dx > 0.5f)
			mRight = -1;
		else
			mMid = -1;
		if(!mRunning)
		{
			mRunning = true;
			StartCoroutine(StepRun());
		}
	}
	IEnumerator StepRun()
	{
		mRunning = true;
		float restoreSpeed = 2;
		while(true)
		{
			float dt = Time.deltaTime;
			// Lerp fraction per frame; e.g. springness 4 at 60 fps closes about 6.7% of the
			// remaining gap each frame.
			float rate = springness * dt;
			ApplyColumn(leftColumn, mLeft * height, rate, mLeftColumnOffset);
			ApplyColumn(rightColumn, mRight * height, rate, mRightColumnOffset);
			ApplyColumn(middleColumn, mMid * height, rate, mMiddleColumnOffset);
			
			// clear back
			float restoreDistance = restoreSpeed * dt;
			if(mLeft < 0)
				mLeft = Mathf.Min(0, mLeft + restoreDistance);
			if(mRight < 0)
				mRight = Mathf.Min(0, mRight + restoreDistance);
			if(mMid < 0)
				mMid = Mathf.Min(0, mMid + restoreDistance);
			
			// check run
			if(mLeft == 0 && mRight == 0 && mMid == 0)
			{
				if(leftColumn.localPosition.y - mLeftColumnOffset.y > -0.05f)
				{
					if(rightColumn.localPosition.y - mRightColumnOffset.y > -0.05f)
					{
						if(middleColumn.localPosition.y - mMiddleColumnOffset.y > -0.05f)
							break;
					}
				}
			}
			yield return null;
		}
		mRunning = false;
	}
	void ApplyColumn(Transform column, float targetY, float rate, Vector3 offset) 
	{
		float y = column.localPosition.y - offset.y;
		// Exact equality skips the write once Lerp has landed on the target.
		if(y == targetY) 
			return;
		y = Mathf.Lerp(y, targetY, rate);
		// x and z are forced back to the rest offset; only y moves.
		column.localPosition = new Vector3(0,y,0) + offset;
	}
}
