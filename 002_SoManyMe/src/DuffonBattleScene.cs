/*
 * Holds the references for a fight against a Duffon and tears that fight down in StopAllActions,
 * which also hides the wall and the Duffon.
 */
using UnityEngine;

public class DuffonBattleScene : MonoBehaviour {
	public Room room;

	public DuffonBattleTrack[] tracks;

	public GameObject wall;

	public Duffon duffon;

	public DuffonPath path;

	public Transform victoryCheckpoint;

	public DuffonBattleArm leftArm;

	public DuffonBattleArm rightArm;

	public float standbyTime = 1;

	public float waypointTime = 1;

	public float diveTime = 1;

	/// <summary>
	/// Turns the up axis toward b: for b = (0, 1) the angle is 90 - 90 = 0, giving identity; for b
	/// = (1, 0) it gives -90 degrees about z, facing +x.
	/// </summary>
	Quaternion FromUpToRotation(Vector3 b) {
		float a = Mathf.Atan2(b.y, b.x);
		return Quaternion.Euler(0, 0, a * Mathf.Rad2Deg - 90);
	}

	public void StopAllActions() {
		path.StopAllActions();
		duffon.StopAllActions();
		duffon.SetTintColor(Color.white);
		leftArm.StopAllActions();
		rightArm.StopAllActions();
		World.current.ExitRoom(room);
		SMMTools.SetActive(wall, false);
		SMMTools.SetActive(duffon.gameObject, false);
	}
}
