/*
 * Builds a fan-shaped mesh once in Awake, then on each Shine call bends its rim to fit a cone
 * clipped by physics. Awake makes a centre vertex at the origin and mTotalVertices rim vertices on
 * a unit circle. Shine reuses those same rim slots: it sweeps rays from the right edge to the left
 * edge and puts each rim vertex where its ray stops. SetScale keeps scale and radius equal, which
 * Shine relies on so that an unblocked ray maps back to length one.
 */
using UnityEngine;


public class JuggernautBeam : MonoBehaviour {
	private const float TWO_PI = (2.0f * Mathf.PI);

	public bool debug = false;
	public Transform leftEdge;
	public Transform rightEdge;
	public LayerMask collisionMask;

	public int lowVertices = 400;
	public int highVertices = 800;
	public Transform body;	// sphere's origin

	public Vector3 origin {
		get {
			return body.position;
		}
	}

	public MeshFilter meshFilter;
	private int mTotalVertices;

	private bool IsHighPerformanceDevice() {
		// Web player and NaCl builds get lowVertices; the editor and every other platform get
		// highVertices.
		if (Application.platform == RuntimePlatform.NaCl || Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer) {
			return false;
		} else if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor) {
			return true;
		}
        return true;
	}
	
	public float scale = 8f;
	public float radius = 8f;
	
	public void SetScale(float value) {
		scale = value;
		radius = value;
		
		Vector3 localScale = body.localScale;
		localScale.x = radius;
		localScale.y = radius;
		body.localScale = localScale;
	}
	
	void Awake() {
		// Shine loops over this same count, so the mesh arrays must be sized from it.
		mTotalVertices = (IsHighPerformanceDevice()) ? highVertices : lowVertices;
		SetScale(scale);

		Mesh mesh = new Mesh();
		meshFilter.mesh = mesh;

		Vector3[] vertices = new Vector3[mTotalVertices + 1];
		Vector2[] uv = new Vector2[mTotalVertices + 1];
		// A fan over rim vertices 1..n joins n-1 neighbouring pairs, hence n*3-3 indices: 400
		// vertices give 399 triangles and 1197 indices.
		int[] triangles = new int[mTotalVertices * 3 - 3];
		Vector3[] normals = new Vector3[mTotalVertices + 1];
		
		int count = 0;
		// A negative z angle steps clockwise from +x; with 400 vertices each step is -0.9 degrees.
		Quaternion rotation = Quaternion.Euler(0f, 0f, -360f / mTotalVertices);
		Vector3 normal = new Vector3(0, 0, -1);
		
		uv[count] = new Vector2(0.5f, 0.5f);
		normals[count] = normal;
		vertices[count] = Vector3.zero;
		count++;
		
		Vector3 p = Vector3.right;
		while (count <= mTotalVertices) {
			vertices[count] = p;
			// Maps the unit circle into the 0..1 texture square, with the centre at (0.5, 0.5).
			uv[count] = new Vector2(0.5f + p.x / 2f, 0.5f + p.y / 2f);
			normals[count] = normal;
			count++;
			
			p = rotation * p;
		}
		
		count = 0;
		for (int i = 2; i <= mTotalVertices; i++) {
			triangles[count] = 0;
			triangles[count + 1] = i - 1;
			triangles[count + 2] = i;
			count += 3;
		}
		
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = uv;
		mesh.triangles = triangles;
	}

	public void Shine() {
		Mesh mesh = meshFilter.mesh;
		Vector3[] vertices = mesh.vertices;
		Vector2[] uv = mesh.uv;

		RaycastHit hit;
		float distance = 0;
		float maxDistance = radius;

		Vector3 position = body.position;
		position.z = 0f;
		Vector3 localPosition = body.localPosition;
		localPosition.z = 0f;

		Vector3 left = leftEdge.localPosition - localPosition;
		Vector3 right = rightEdge.localPosition - localPosition;
		left.z = 0f;
		right.z = 0f;

		// sweep from the right edge to the left edge
		float leftAngle = Mathf.Atan2(left.y, left.x);
		float rightAngle = Mathf.Atan2(right.y, right.x);
		// DeltaAngle wraps the difference into -180..180, so the sweep takes the shorter way: with
		// right at 170 and left at -170 degrees, the raw -340 becomes a +20 degree sweep.
		float angle = Mathf.DeltaAngle(0f, (leftAngle - rightAngle) * Mathf.Rad2Deg);
		Quaternion rotation = Quaternion.Euler(0f, 0f, angle / mTotalVertices);

		int count = 1;
		Vector3 delta;
		Vector3 direction = right.normalized;
		while (count <= mTotalVertices) {
			// clamp vertex position by raycast
			distance = maxDistance;
			// When radius is zero or below, no ray is cast and the rim collapses to the centre.
			if (distance > 0f && Physics.Raycast(position, direction, out hit, distance, (int) collisionMask)) {
				distance = hit.distance;
				
				GameObject go = hit.collider.gameObject;
				if (go.layer == 0) {
					// Hits on layer 0 are pushed 0.1 further so the rim reaches just past the
					// surface, but never beyond radius.
					distance += 0.1f;
					if (distance > maxDistance) {
						distance = maxDistance;
					}
				}
			}
			
			// With no hit, distance equals radius, and SetScale makes radius equal scale, so len
			// is 1, the same unit circle Awake built.
			float len = distance / scale;
			
			// apply ray distance to direction to get final position
			delta = direction * len;
			vertices[count] = delta;
			uv[count] = new Vector2(0.5f + delta.x / 2f, 0.5f + delta.y / 2f);
			count++;

			// Direction advances after each use, so the last vertex sits one step short of the
			// left edge.
			direction = rotation * direction;
		}
		
		mesh.vertices = vertices;
		mesh.uv = uv;
	}

	/// <summary>
	/// Draws both edge directions from this transform, each radius long, flattened to z = 0.
	/// </summary>
	public void DrawGizmos(float radius) {
		if (leftEdge == null) {
			return;
		}
		
		if (rightEdge == null) {
			return;
		}
		
		Vector3 position = transform.position;
		position.z = 0f;
		
		Vector3 toLeftEdge = leftEdge.position - position;
		Vector3 toRightEdge = rightEdge.position - position;
		toLeftEdge.z = 0f;
		toRightEdge.z = 0f;
		
		Gizmos.DrawLine(position, position + toLeftEdge.normalized * radius);
		Gizmos.DrawLine(position, position + toRightEdge.normalized * radius);
	}

	void OnDrawGizmos() {
		if (!debug) {
			return;
		}

		Gizmos.color = Color.red;
		DrawGizmos(radius);
	}
}
