/*
 * Latches value to true the first time any collider enters its trigger; nothing here sets it back.
 * Its gizmo is a box resting on its position, filled once triggered.
 */
using UnityEngine;

public class Detector : MonoBehaviour
{
	public bool value;
	void OnTriggerEnter(Collider collider)
	{
		value = true;
	}
     void OnDrawGizmos()
	{
		Gizmos.color = new Color(1f, 0.5f, 0, 1);
		Gizmos.DrawIcon(transform.position + Vector3.up, "finish.png");
     	// The box is raised by half its height, so the object's position sits on its bottom face.
     	Gizmos.DrawWireCube(transform.position + Vector3.up * transform.localScale.y / 2, transform.localScale);
		if(value)
		{
			Gizmos.color = new Color(1f, 0.5f, 0, 0.5f);
			Gizmos.DrawCube(transform.position + Vector3.up * transform.localScale.y / 2 , transform.localScale);
		}
	}
}
