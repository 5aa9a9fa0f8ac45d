// Stand-in for the Unity engine (UnityEngine): plain physics. Rays, sphere casts and overlaps are tested against the
// axis-aligned bounds of the enabled box colliders on the layers in the mask; trigger enter, stay and exit messages
// are sent when a collider's bounds overlap a trigger's, and OnCollisionEnter when two solid colliders' bounds start to
// overlap, where the layer collision matrix lets their layers touch. No forces, no rigidbodies, no collision response.
// Not the engine's code.
using System.Collections.Generic;

namespace UnityEngine {

	public class Collider : Component {

		public bool enabled = true;
		public bool isTrigger;

		public virtual Bounds bounds {
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		internal bool Live {
			get { return enabled && !mDestroyed && gameObject.activeInHierarchy; }
		}
	}

	public class BoxCollider : Collider {

		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		/// <summary>
		/// This box is reported whether or not the collider is enabled or its object active, unlike
		/// Unity, where a disabled collider or an inactive object gives an empty bounding box.
		/// </summary>
		public override Bounds bounds {
			get {
				Matrix4x4 m = transform.localToWorldMatrix;
				Bounds b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
				for (int i = 0; i < 8; i++) {
					Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
					b.Encapsulate(m.MultiplyPoint3x4(center + Vector3.Scale(corner, size)));
				}
				return b;
			}
		}
	}

	public struct RaycastHit {
		public Collider collider;
		public float distance;
		public Vector3 point;
		public Vector3 normal;

		public Transform transform {
			get { return collider != null ? collider.transform : null; }
		}
	}

	public struct ContactPoint {
		public Vector3 point;
		public Vector3 normal;
	}

	public class Collision {
		public Collider collider;
		public ContactPoint[] contacts = new ContactPoint[0];

		public GameObject gameObject {
			get { return collider != null ? collider.gameObject : null; }
		}

		public Transform transform {
			get { return collider != null ? collider.transform : null; }
		}
	}

	public struct LayerMask {
		int mMask;

		public int value {
			get { return mMask; }
			set { mMask = value; }
		}

		public static implicit operator int(LayerMask mask) {
			return mask.mMask;
		}

		public static implicit operator LayerMask(int intVal) {
			LayerMask m = new LayerMask();
			m.mMask = intVal;
			return m;
		}

		/// <summary>
		/// Only these built-in names are known in this stub, so a user layer's name gives -1 here,
		/// whereas Unity gives the index that the project's layer settings assign to it.
		/// </summary>
		static readonly string[] sNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water" };

		public static int NameToLayer(string layerName) {
			return System.Array.IndexOf(sNames, layerName);
		}
	}

	public class Physics {

		public const int DefaultRaycastLayers = ~(1 << 2);
		static readonly HashSet<long> sTouching = new HashSet<long>();
		static readonly Dictionary<long, Collider[]> sPairs = new Dictionary<long, Collider[]>();
		static readonly HashSet<long> sIgnored = new HashSet<long>();
		static readonly HashSet<long> sColliding = new HashSet<long>();
		/// The layer collision matrix: the pairs of layers whose colliders never touch.
		static readonly bool[,] sIgnoredLayers = new bool[32, 32];

		internal static void Reset() {
			System.Array.Clear(sIgnoredLayers, 0, sIgnoredLayers.Length);
			sTouching.Clear();
			sColliding.Clear();
			sPairs.Clear();
			sIgnored.Clear();
		}

		static long Key(Collider a, Collider b) {
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
		}

		static List<Collider> Colliders(int layerMask) {
			List<Collider> list = new List<Collider>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider))) {
				Collider c = (Collider)o;
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0) {
					list.Add(c);
				}
			}
			return list;
		}

		static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask) {
			List<RaycastHit> hits = new List<RaycastHit>();
			Ray ray = new Ray(origin, direction);
			foreach (Collider c in Colliders(layerMask)) {
				Bounds b = c.bounds;
				// Expand grows the size by its argument, so each face moves out by the radius. The
				// sphere is therefore swept against a box with square corners and edges, not the
				// rounded shape that Unity's sphere cast tests against.
				b.Expand(radius * 2f);
				float d;
				if (b.Contains(origin) || !b.IntersectRay(ray, out d) || d > distance) {
					continue;
				}
				RaycastHit hit = new RaycastHit();
				hit.collider = c;
				hit.distance = d;
				Vector3 touch = ray.GetPoint(d);
				hit.normal = Normal(b, touch);
				hit.point = touch - hit.normal * radius;
				hits.Add(hit);
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		static Vector3 Normal(Bounds b, Vector3 p) {
			Vector3 d = p - b.center, e = b.extents;
			float x = Mathf.Abs(Mathf.Abs(d.x) - e.x), y = Mathf.Abs(Mathf.Abs(d.y) - e.y), z = Mathf.Abs(Mathf.Abs(d.z) - e.z);
			if (x <= y && x <= z) {
				return new Vector3(Mathf.Sign(d.x), 0f, 0f);
			}
			return y <= z ? new Vector3(0f, Mathf.Sign(d.y), 0f) : new Vector3(0f, 0f, Mathf.Sign(d.z));
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask) {
			RaycastHit hit;
			return Raycast(origin, direction, out hit, distance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask) {
			List<RaycastHit> hits = Cast(origin, 0f, direction, distance, layerMask);
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance) {
			return Raycast(origin, direction, out hitInfo, distance, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) {
			return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask) {
			List<RaycastHit> hits = Cast(origin, radius, direction, distance, layerMask);
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask) {
			return Cast(origin, radius, direction, distance, layerMask).ToArray();
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) {
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Colliders(layerMask)) {
				if (c.bounds.SqrDistance(position) <= radius * radius) {
					found.Add(c);
				}
			}
			return found.ToArray();
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2) {
			IgnoreCollision(collider1, collider2, true);
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore) {
			if (ignore) {
				sIgnored.Add(Key(collider1, collider2));
			} else {
				sIgnored.Remove(Key(collider1, collider2));
			}
		}

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore) {
			sIgnoredLayers[layer1, layer2] = sIgnoredLayers[layer2, layer1] = ignore;
		}

		/// The contact messages of one fixed step, from one look at the scene's colliders.
		internal static void UpdateContacts() {
			List<Collider> all = Colliders(~0);
			UpdateTriggers(all);
			UpdateCollisions(all);
		}

		/// Sends OnTriggerEnter, OnTriggerStay and OnTriggerExit for the colliders that touch a trigger.
		static void UpdateTriggers(List<Collider> all) {
			HashSet<long> now = new HashSet<long>();
			foreach (Collider trigger in all) {
				if (!trigger.isTrigger) {
					continue;
				}
				Bounds tb = trigger.bounds;
				foreach (Collider other in all) {
					// Static scenery (a floor, a wall) and other trigger volumes never set off a trigger, as no rigidbody
					// moves them.
					if (other == trigger || other.gameObject == trigger.gameObject || other.gameObject.isStatic || other.isTrigger) {
						continue;
					}
					long key = Key(trigger, other);
					if (sIgnored.Contains(key) || sIgnoredLayers[trigger.gameObject.layer, other.gameObject.layer] || !tb.Intersects(other.bounds)) {
						continue;
					}
					now.Add(key);
					sPairs[key] = new Collider[] { trigger, other };
				}
			}
			foreach (long key in now) {
				Collider[] pair = sPairs[key];
				string message = sTouching.Contains(key) ? "OnTriggerStay" : "OnTriggerEnter";
				Send(pair[0], pair[1], message);
			}
			foreach (long key in sTouching) {
				if (!now.Contains(key)) {
					Collider[] pair = sPairs[key];
					if (pair[0] && pair[1]) {
						Send(pair[0], pair[1], "OnTriggerExit");
					}
					sPairs.Remove(key);
				}
			}
			sTouching.Clear();
			sTouching.UnionWith(now);
		}

		/// Sends OnCollisionEnter to both objects when two solid colliders start to touch and one of them is not static
		/// (no rigidbody moves a static one); the collision holds the other collider and one contact point on the overlap.
		static void UpdateCollisions(List<Collider> all) {
			// A trigger's handler may have switched a collider off since the look.
			List<Collider> solid = all.FindAll(c => !c.isTrigger && c.Live);
			Bounds[] bounds = solid.ConvertAll(c => c.bounds).ToArray();
			HashSet<long> now = new HashSet<long>();
			List<Collision> entered = new List<Collision>();
			for (int i = 0; i < solid.Count; i++) {
				for (int j = i + 1; j < solid.Count; j++) {
					Collider a = solid[i], b = solid[j];
					long key = Key(a, b);
					if (a.gameObject == b.gameObject || a.gameObject.isStatic && b.gameObject.isStatic || sIgnored.Contains(key)
						|| sIgnoredLayers[a.gameObject.layer, b.gameObject.layer] || !bounds[i].Intersects(bounds[j])) {
						continue;
					}
					now.Add(key);
					if (!sColliding.Contains(key)) {
						// The contact's normal is left at zero and its point is the middle of the
						// two bounds' overlap, unlike Unity, which reports the real touching
						// points and surface normals of the colliders.
						ContactPoint contact = new ContactPoint();
						contact.point = (Vector3.Max(bounds[i].min, bounds[j].min) + Vector3.Min(bounds[i].max, bounds[j].max)) * 0.5f;
						// What each of the two is told: the other collider.
						entered.Add(new Collision { collider = b, contacts = new[] { contact } });
						entered.Add(new Collision { collider = a, contacts = new[] { contact } });
					}
				}
			}
			sColliding.Clear();
			sColliding.UnionWith(now);
			for (int i = 0; i < entered.Count; i++) {
				Collider receiver = entered[i ^ 1].collider;
				if (receiver && entered[i].collider) {
					receiver.gameObject.SendMessage("OnCollisionEnter", entered[i], SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		static void Send(Collider trigger, Collider other, string message) {
			if (trigger && trigger.gameObject.activeInHierarchy) {
				trigger.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
			}
			if (other && other.gameObject.activeInHierarchy) {
				other.gameObject.SendMessage(message, trigger, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
