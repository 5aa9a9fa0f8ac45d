// Stand-in for the Unity engine (UnityEngine): the camera. Nothing is rendered; it keeps its state and does the projection maths.
using System;

namespace UnityEngine {
	public enum TransparencySortMode { Default = 0, Perspective = 1, Orthographic = 2 }

	public class Camera : Behaviour {
		float mAspect = -1f;
		public float depth { get; set; }
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public int cullingMask { get; set; } = -1;
		public TransparencySortMode transparencySortMode { get; set; }
		public float aspect {
			get { return mAspect > 0f ? mAspect : (float)Screen.width / Screen.height; }
			set { mAspect = value; }
		}
		public void ResetAspect() { mAspect = -1f; }

		public static Camera main {
			get {
				foreach (Object o in Object.FindObjectsOfType(typeof(Camera))) {
					Camera c = o as Camera;
					if (c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
				}
				return null;
			}
		}

		public Matrix4x4 worldToCameraMatrix {
			get { return Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix; }
		}
		public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }
		public Matrix4x4 projectionMatrix {
			get {
				if (orthographic) {
					float w = orthographicSize * aspect;
					return Matrix4x4.Ortho(-w, w, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
				}
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
		}

		static Vector4 Point(Vector3 p) { return new Vector4(p.x, p.y, p.z, 1f); }

		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector4 view = worldToCameraMatrix * Point(position);
			Vector4 clip = projectionMatrix * view;
			float w = clip.w != 0f ? clip.w : 1f;
			return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position) {
			Matrix4x4 inv = projectionMatrix.inverse;
			float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
			Vector4 a = inv * new Vector4(x, y, -1f, 1f), b = inv * new Vector4(x, y, 1f, 1f);
			Vector3 near = new Vector3(a.x, a.y, a.z) / a.w, far = new Vector3(b.x, b.y, b.z) / b.w;
			float t = far.z != near.z ? (-position.z - near.z) / (far.z - near.z) : 0f;
			Vector3 view = near + (far - near) * t;
			Vector4 world = cameraToWorldMatrix * Point(view);
			return new Vector3(world.x, world.y, world.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) {
			return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
		}
		public Ray ViewportPointToRay(Vector3 position) {
			Vector3 a = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 b = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
			return new Ray(a, (b - a).normalized);
		}
		public Ray ScreenPointToRay(Vector3 position) {
			return ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
		}
	}
}
