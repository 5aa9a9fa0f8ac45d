/*
 * Builds a flat circular triangle-fan mesh in Awake, then lets Shine reshape it into a beam that
 * stops at obstacles. Awake fills a centre vertex plus a ring of unit-circle vertices, with the
 * vertex count chosen by platform. Shine then casts one ray per ring vertex across the angle from
 * rightEdge to leftEdge and shortens each vertex to the first hit. Awake must run before Shine,
 * because it sets mFilter and mTotalVertices.
 */
using UnityEngine;

public class TrooperBeam : MonoBehaviour {
  const float TWO_PI = 6.2831855f;

  public bool debug = false;

  public Transform leftEdge;
  public Transform rightEdge;
  public LayerMask collisionMask;

  public int lowVertices = 400;
  public int highVertices = 800;

  public float scale = 8.0f;
  public float radius = 8.0f;

  public Transform body;

  int mTotalVertices = 0;

  MeshFilter mFilter;



  public Vector3 origin {
    get {
      return body.position;
    }
  }


  /// <summary>
  /// Returns false only for the NaCl and web player platforms; every other platform gets
  /// highVertices.
  /// </summary>
  bool IsHighPerformanceDevice () {
    if (Application.platform == RuntimePlatform.NaCl || Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer) {
      return false;
    }

    if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor) {
      return true;
    }

    // We are ok on these platforms
    return true;
  }


  public void SetScale (float value) {
    scale = value;
    // Tying radius to scale means an unblocked ray, divided by scale in Shine, lands exactly one
    // unit from the centre.
    radius = value;

    if (body == null) {
      body = transform;
    }

    Vector3 localScale = body.localScale;
    localScale.x = radius;
    localScale.y = radius;
    body.localScale = localScale;
  }


  void Awake () {
    mTotalVertices = IsHighPerformanceDevice() ? highVertices : lowVertices;
    SetScale(scale);

    Mesh mesh = new Mesh();

    mFilter = GetComponent<MeshFilter>();
    mFilter.mesh = mesh;

    Vector3[] vertices = new Vector3[mTotalVertices+1];
    Vector2[] uv = new Vector2[mTotalVertices+1];
    // A fan with N ring vertices gets N-1 triangles, so 400 vertices give 399*3 = 1197 indices.
    int[] triangles = new int[mTotalVertices * 3 - 3];
    Vector3[] normals = new Vector3[mTotalVertices+1];

    int index = 0;

    // The negative z angle walks the ring clockwise; with 400 vertices each step is 0.9 degrees.
    Quaternion step = Quaternion.Euler(0.0f, 0.0f, -360.0f / (float)mTotalVertices);
    Vector3 normal = new Vector3(0.0f, 0.0f, -1.0f);

    uv[index] = new Vector2(0.5f, 0.5f);
    normals[index] = normal;
    vertices[index] = Vector3.zero;
    index++;

    Vector3 cursor = Vector3.right;
    while (index <= mTotalVertices) {
      vertices[index] = cursor;
      // Maps the unit circle into the 0..1 texture square, centred at (0.5, 0.5).
      uv[index] = new Vector2(0.5f + cursor.x / 2.0f, 0.5f + cursor.y / 2.0f);
      normals[index] = normal;

      index++;

      cursor = step * cursor;
    }

    index = 0;
    for (int a = 2; a <= mTotalVertices; a++) {
      triangles[index] = 0;
      triangles[index+1] = a-1;
      triangles[index+2] = a;
      index += 3;
    }

    mesh.vertices = vertices;
    mesh.normals = normals;
    mesh.uv = uv;
    mesh.triangles = triangles;
  }


  public void Shine () {
    Mesh mesh = mFilter.mesh;
    Vector3[] vertices = mesh.vertices;
    Vector2[] uv = mesh.uv;

    RaycastHit hit;
    float distance = 0.0f;
    float maxDistance = radius;
    Vector3 origin = body.position;
    origin.z = 0.0f;
    Vector3 a = leftEdge.position - origin;
    Vector3 b = rightEdge.position - origin;
    a.z = 0.0f;
    b.z = 0.0f;
    float aAngle = Mathf.Atan2(a.y, a.x);
    float bAngle = Mathf.Atan2(b.y, b.x);
    // This is the signed angle from b to a in degrees, wrapped to -180..180. For example, a at 90°
    // and b at 0° give 90°, so with 400 vertices each step is 0.225°, starting at b.
    float deltaAngle = Mathf.DeltaAngle(0.0f, (aAngle-bAngle) * Mathf.Rad2Deg);
    Quaternion step = Quaternion.Euler(0.0f, 0.0f, deltaAngle / (float)mTotalVertices);

    int index = 1;
    Vector3 cursor;
    Vector3 direction = b.normalized;
    while (index <= mTotalVertices) {
      distance = maxDistance;
      // A radius of zero or less skips the raycast and leaves the vertex at the centre.
      if (distance > 0.0f && Physics.Raycast(origin, direction, out hit, distance, (int)collisionMask)) {
        distance = hit.distance;

        // Only hits on the Default layer are pushed 0.1 past the surface, and the push is capped
        // at the radius.
        if (hit.collider.gameObject.layer == 0) {
          // Default
          // nudge out away from the surface a bit
          distance += 0.1f;

          // Maximize range
          if (distance > maxDistance) {
            distance = maxDistance;
          }
        }
      }

      // Converts the world distance into mesh units. With scale 8, a hit at 4 puts the vertex 0.5
      // from the centre.
      float scaled = distance / scale;
      cursor = direction * scaled;

      vertices[index] = cursor;
      uv[index] = new Vector2(0.5f + cursor.x / 2.0f, 0.5f + cursor.y / 2.0f);

      index++;

      direction = step * direction;
    }

    mesh.vertices = vertices;
    mesh.uv = uv;
  }


  /// <summary>
  /// Draws each edge direction flattened to z = 0 with the given length. It measures from this
  /// transform rather than body.
  /// </summary>
  public void DrawGizmos (float radius) {
    if (leftEdge == null) {
      return;
    }

    if (rightEdge == null) {
      return;
    }

    Vector3 origin = transform.position;
    origin.z = 0.0f;
    Vector3 a = leftEdge.position - origin;
    Vector3 b = rightEdge.position - origin;
    a.z = 0.0f;
    b.z = 0.0f;

    Gizmos.DrawLine(origin, origin + (a.normalized * radius));
    Gizmos.DrawLine(origin, origin + (b.normalized * radius));
  }

	void OnDrawGizmos () {
    if (!debug) {
      return;
    }

    Gizmos.color = Color.red;

		DrawGizmos(radius);
	}
}
