/*
 * Moves a worm along a looping track and places its body segments behind the head. Each frame the
 * head distance `value` advances by runSpeed times the frame time and wraps into [0, track
 * length). Each node is then placed nodeDelay further back along the track. The frame ends by
 * computing the worm's front and back edges as track progress values, and it keeps the previous
 * frame's edges as well. Update depends on mTrackLength, which Awake fills through ReloadData.
 */
using UnityEngine;

public class Worm : Agent
{
	public WormTrack track;
	public WormNode[] nodes;

	private float mTrackLength;

	public float startLength;
	public float endLength;

	public float lastStartProgress;
	public float lastEndProgress;
	
	public float startProgress;
	public float endProgress;

	public SFXSet sound;

	public float value;
	public float runSpeed = 6;
	public float nodeDelay = 2;

	void Awake()
	{
		ReloadData();
	}

	public void ReloadData()
	{
		// The length is cached, so ClampLength keeps using this value until ReloadData runs again.
		mTrackLength = track.GetLength();
	}

	void UpdatePilot(float dt)
	{
		float h = GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, cockpit.gamePadIndex);
		cockpit.direction = new Vector3(h, 0f, 0f);
	}

    Quaternion FromToRotation(Vector3 a, Vector3 b)
    {
        // Rotation about z by the difference between the two xy-plane angles; z components are
        // ignored.
        float angleA = Mathf.Atan2(a.y, a.x);
        float angleB = Mathf.Atan2(b.y, b.x);
        float angle = angleB - angleA;

        return Quaternion.Euler(0.0f, 0.0f, angle * Mathf.Rad2Deg);
    }

	Quaternion FromRightToRotation(Vector3 b)
	{
		float angleB = Mathf.Atan2(b.y, b.x);

		return Quaternion.Euler(0.0f, 0.0f, angleB * Mathf.Rad2Deg);
	}

	Quaternion FromUpToRotation(Vector3 b)
	{
		float angleB = Mathf.Atan2(b.y, b.x);
		
		// Subtracting 90 degrees turns local up, rather than right, toward b; for example, b = (1,
		// 0) gives -90.
		return Quaternion.Euler(0.0f, 0.0f, angleB * Mathf.Rad2Deg - 90.0f);
	}

	private float ClampLength(float current)
	{
		// Super negative, pull up to positive
		if (current < 0)
		{
			// Only one track length is added; with length 100, -3 becomes 97.
			current += mTrackLength;
		}

		// Super high positive, pull back down
		while (current >= mTrackLength)
		{
			// With length 100, 205 becomes 5 after two passes.
			current -= mTrackLength;
		}

		return current;
	}

	void Update()
	{
		float dt = Time.deltaTime;

		if (pilot)
		{
			UpdatePilot(dt);
		}

		value = ClampLength(value + runSpeed * dt);

        // Move nodes
        float currentNodeValue = value;
        for(int i = 0; i < nodes.Length; i++)
        {
            WormNode node = nodes[i];
            // Distance is converted to track progress, which both the rotation and the point
            // lookups take.
            float progress = track.GetProgress(currentNodeValue);
            Quaternion rotation = track.GetRotation(progress);
            Vector3 point = track.GetPoint(progress, rotation);

            node.body.position = point;

			if (node.clipBody != null)
				node.clipBody.localRotation = rotation;

			// After the last node this value is one nodeDelay behind it, and endLength uses it.
			currentNodeValue = ClampLength(currentNodeValue - nodeDelay);
        }

		// The old edges are saved before they are overwritten.
		lastStartProgress = startProgress;
		lastEndProgress = endProgress;

		// With nodeDelay 2, value 10 and three nodes at 10, 8 and 6, the loop leaves 4, so start
		// is 11.5 and end is 4.5.
		startLength = ClampLength(value + nodeDelay / 2 + 0.5f);
		endLength = ClampLength(currentNodeValue + nodeDelay / 2 - 0.5f);

		startProgress = track.GetProgress(startLength);
		endProgress = track.GetProgress(endLength);
		
		DebugDrawEdge(startProgress);
		DebugDrawEdge(endProgress);
	}

	void DebugDrawEdge(float progress)
	{
		Quaternion rotation = track.GetRotation(progress);
		Vector3 point = track.GetPoint(progress, rotation);
		Vector3 right = rotation * Vector3.right;

		// Draws a scene-view line across the track between the ceiling and floor offsets, along
		// the rotated right axis.
		Debug.DrawLine(point + right * track.ceilingOffset, 
		               point + right * track.floorOffset);
	}
}
