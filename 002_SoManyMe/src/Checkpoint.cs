/*
 * Trigger that saves a respawn point with World whenever something enters, and can commit the
 * profile first.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour 
{
	public Transform spawnPoint;
	public bool autoCommit;

	void OnTriggerEnter (Collider other) 
	{
		if (autoCommit) 
		{
			SoManyMe.Preference.profile.Commit();
		} 
		
		// Without a spawnPoint, the trigger's own position is saved.
		if (spawnPoint == null)
		{
			World.current.SaveCheckpoint(transform.position);
		}
		else
		{
			World.current.SaveCheckpoint(spawnPoint.position);
		}
	}
	
	void OnDrawGizmos ()
	{
		string icon = "checkpoint";
		// Checkpoints on the tank-trigger layer get a tank icon in the editor.
		if (gameObject.layer == World.TANK_TRIGGER_LAYER)
		{
			icon = "tank";
		}
		
		Gizmos.color = new Color(1, 1, 0, 0.1f);
		Gizmos.DrawCube(transform.position + Vector3.up * transform.localScale.y / 2, transform.localScale);
		if (spawnPoint == null)
		{
			Gizmos.DrawIcon(transform.position + Vector3.up / 2, icon);
		}
		else
		{
			Gizmos.DrawIcon(spawnPoint.position + Vector3.up / 2, icon);
		}
	}
}
