/*
 * Builds an endlessly scrolling stage from pooled segments placed end to end along x. SetOffset
 * moves the live segments by the scroll offset, then ReloadStage drops segments that have scrolled
 * fully off the left and appends new ones until the covered span reaches offset plus stageWidth.
 * The next template is drawn from a seeded generator, so ResetStage, which restores startSeed,
 * replays the same sequence.
 */
using UnityEngine;
using System.Collections.Generic;

public class EndlessLevel : MonoBehaviour {

	public float stageOffset;
	public int page;
	public Transform	body;
	public EndlessSegment[] segments;

	public int startSeed = 66047;
	private GameObjectPool<EndlessSegment> mPool;
	private List<EndlessSegment> mStageSegments;
	/// <summary>
	/// These hold the stage-space left edge of the first live segment and the right edge of the
	/// last; both are reset to 0 along with the segment list.
	/// </summary>
	private float mStageLeftMost;
	private float mStageRightMost;
	private int mSeed;

	public float stageWidth = 100;

	private Vector3 mOrigin;

	public void ResetStage()
	{
		mStageLeftMost = 0;
		mStageRightMost = 0;

		for (int i = mStageSegments.Count - 1; i >= 0; i --)
		{
			EndlessSegment e = mStageSegments[i];
			SMMTools.SetActive(e.gameObject, false);
			mPool.Despawn(e);
		}
		mStageSegments.Clear();

		stageOffset = 0;
		page = 0;
		mSeed = startSeed;
	}
	
	 void Awake () {

		mOrigin = body.position;

		mStageSegments = new List<EndlessSegment>();

		mPool = new GameObjectPool<EndlessSegment>(8, LoadSegment);
		for (int i = segments.Length - 1; i >= 0; i --)
		{
			EndlessSegment e = segments[i];
			e.poolIndex = i;
			SMMTools.SetActive(e.gameObject, false);
			mPool.Despawn(e);
		}

		// ResetStage leaves the stage empty. SetOffset returns early when the offset is unchanged,
		// so calling SetOffset(0) right after a reset does not refill the stage, but ReloadStage
		// does.
		ResetStage();
	}
	
	private GameObject LoadSegment(int poolId)
	{
		return mPool.GetPool(poolId).FindUsedItem().gameObject;
	}

	private int Rand()
	{
		// int multiplication wraps on overflow and the mask clears the sign bit, so the result and
		// Rand() % segments.Length are never negative.
		mSeed = (mSeed * 153151 + 37589) & 0x7FFFFFFF;
		return mSeed;
	}
	
	private int GetSegmentId(int pageNumber)
	{
		return Rand() % segments.Length;
	}

	public void SetOffset(float value)
	{
		if (this.stageOffset == value)
		{
			return;
		}
		this.stageOffset = value;

		float stageOffset = this.stageOffset;
		Vector3 origin = body.position;
		
		for (int i = mStageSegments.Count - 1; i >= 0; i--)
		{
			EndlessSegment e = mStageSegments[i];

			e.body.position = origin + new Vector3(e.x - stageOffset, 0f);
		}

		ReloadStage();
	}

	public void ReloadStage()
	{
		float stageLeft = this.stageOffset;
		float stageRight = this.stageOffset + stageWidth;
		
		while (mStageSegments.Count > 0)
		{
			EndlessSegment top = mStageSegments[0];
			float theStageRight = mStageLeftMost + top.width;

			// With offset 30, a first segment of width 20 starting at 0 ends at 20 and is removed,
			// and leftmost becomes 20; a next segment of width 20 ends at 40 and stays.
			if (theStageRight >= stageLeft)
				break;

			mStageLeftMost = theStageRight;

			mStageSegments.RemoveAt(0);
			SMMTools.SetActive(top.gameObject, false);
			mPool.Despawn(top);
		}
		
		while (mStageRightMost < stageRight)
		{
			int segmentId = GetSegmentId(page);
			page ++;
			
			float d = mStageRightMost;
			
			Vector3 at = mOrigin + new Vector3(d - stageOffset, 0f);
			
			EndlessSegment segment = mPool.Spawn(segmentId, at, Quaternion.identity);
			segment.x = d;
			SMMTools.SetActive(segment.gameObject, true);
			
			mStageSegments.Add(segment);
			
			mStageRightMost += segment.width;
		}
		
	}

	private void OnDrawGizmos()
	{
		if (body == null)
			return;

		Vector3 left = body.position;
		Vector3 right = body.position + new Vector3(stageWidth, 0);

		Gizmos.color = new Color(1f, 0f, 0f, 1f);
		Gizmos.DrawLine(left - Vector3.up * 5f, left + Vector3.up * 19f);
		Gizmos.DrawLine(right - Vector3.up * 5f, right + Vector3.up * 19f);

	}

}
