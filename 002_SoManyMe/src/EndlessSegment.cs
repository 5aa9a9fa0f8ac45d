/*
 * A pooled piece of the endless stage: EndlessLevel sets x and tiles segments by width, while
 * cachedTransform exposes body to the pool. Its gizmo marks both edges faintly, and opaquely when
 * selected.
 */
using UnityEngine;
using SoManyMe;

public class EndlessSegment : MonoBehaviour, ResourcePoolElement, GameObjectPoolElement {

	public int poolIndex { get; set; }
	public bool isInPool { get; set; }
	public int resourceIndex { get; set; }

	/// <summary>
	/// Stage-space start set by EndlessLevel at spawn; SetOffset places body at x minus the scroll
	/// offset.
	/// </summary>
	[HideInInspector]
	public float x;

	public Transform body;
	public float width;

	public Transform cachedTransform
	{
		get
		{
			return body;
		}
	}

	private void OnDrawGizmos()
	{
		if (body == null)
			return;

		Vector3 left = body.position;
		Vector3 right = body.position + new Vector3(width, 0);

		Gizmos.color = new Color(1f, 0.75f, 0f, .2f);

		Gizmos.DrawLine(left - Vector3.up * 5f, left + Vector3.up * 19f);
		Gizmos.DrawLine(right - Vector3.up * 5f, right + Vector3.up * 19f);

	}

	private void OnDrawGizmosSelected() {

		if (body == null)
			return;
		
		Vector3 left = body.position;
		Vector3 right = body.position + new Vector3(width, 0);

		Gizmos.color = new Color(1f, 0.75f, 0f, 1f);
		
		Gizmos.DrawLine(left - Vector3.up * 5f, left + Vector3.up * 19f);
		Gizmos.DrawLine(right - Vector3.up * 5f, right + Vector3.up * 19f);

	}


}
