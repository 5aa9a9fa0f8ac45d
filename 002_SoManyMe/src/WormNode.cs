/*
 * Holds a segment's moved and rotated transforms; draws a radius-1.5 wire-sphere gizmo.
 */
using UnityEngine;

public class WormNode : MonoBehaviour
{
	public Transform body;
	public Transform clipBody;

	void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere(body.position, 1.5f);
	}
}
