using UnityEngine;

/// <summary>
/// The player's car. LevelBounds counts in insideBoundsCount the bounds triggers the car is inside
/// and calls ResetLevel when it has left the last one; the car then goes back to where it started.
/// </summary>
public class Car : MonoBehaviour
{
	public int insideBoundsCount;

	private Vector3 mStartPosition;
	private Quaternion mStartRotation;

	void Awake()
	{
		mStartPosition = transform.position;
		mStartRotation = transform.rotation;
	}

	/// <summary>
	/// Puts the car back at its start. The count starts again from zero: the bounds around the start
	/// count it in again as it lands inside them.
	/// </summary>
	public void ResetLevel()
	{
		insideBoundsCount = 0;
		transform.position = mStartPosition;
		transform.rotation = mStartRotation;
	}
}
