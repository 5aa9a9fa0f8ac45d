/*
 * Moves the object's world position onto z = 0 once, on Awake.
 */
using UnityEngine;

public class ZeroZ : MonoBehaviour
{
	// ----------------------------------------------------
	void Awake()
	{
		var point = transform.position;
		point.z = 0.0f;
		transform.position = point;
	}
}
