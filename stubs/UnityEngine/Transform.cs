// Stand-in for the Unity engine (UnityEngine): the transform hierarchy. Not the engine's code.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

	public enum Space {
		World = 0,
		Self = 1
	}

	public class Transform : Component, IEnumerable {

		internal Transform mParent;
		internal readonly List<Transform> mChildren = new List<Transform>();
		Vector3 mLocalPosition = Vector3.zero;
		Quaternion mLocalRotation = Quaternion.identity;
		Vector3 mLocalScale = Vector3.one;

		internal void CopyLocal(Transform other) {
			mLocalPosition = other.mLocalPosition;
			mLocalRotation = other.mLocalRotation;
			mLocalScale = other.mLocalScale;
		}

		public Transform parent {
			get { return mParent; }
			set {
				Vector3 p = position;
				Quaternion r = rotation;
				Vector3 s = lossyScale;
				bool was = gameObject.activeInHierarchy;
				if (mParent != null) {
					mParent.mChildren.Remove(this);
				}
				mParent = value;
				if (value != null) {
					value.mChildren.Add(this);
				}
				position = p;
				rotation = r;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				mLocalScale = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
				if (was != gameObject.activeInHierarchy) {
					Engine.ActivationChanged(gameObject, !was);
				}
			}
		}

		static float Div(float a, float b) {
			return b == 0f ? a : a / b;
		}

		public Transform root {
			get { return mParent == null ? this : mParent.root; }
		}

		public int childCount {
			get { return mChildren.Count; }
		}

		/// <summary>
		/// Out of range, this throws the list's ArgumentOutOfRangeException, where Unity throws a
		/// UnityException saying the child is out of bounds.
		/// </summary>
		public Transform GetChild(int index) {
			return mChildren[index];
		}

		public IEnumerator GetEnumerator() {
			return mChildren.ToArray().GetEnumerator();
		}

		public Vector3 localPosition {
			get { return mLocalPosition; }
			set { mLocalPosition = value; }
		}

		public Quaternion localRotation {
			get { return mLocalRotation; }
			set { mLocalRotation = value; }
		}

		public Vector3 localScale {
			get { return mLocalScale; }
			set { mLocalScale = value; }
		}

		public Vector3 localEulerAngles {
			get { return mLocalRotation.eulerAngles; }
			set { mLocalRotation = Quaternion.Euler(value); }
		}

		public Vector3 position {
			get { return mParent == null ? mLocalPosition : mParent.localToWorldMatrix.MultiplyPoint3x4(mLocalPosition); }
			set { mLocalPosition = mParent == null ? value : mParent.worldToLocalMatrix.MultiplyPoint3x4(value); }
		}

		public Quaternion rotation {
			get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
			set { mLocalRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale {
			get { return mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); }
		}

		public Vector3 right {
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up {
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Vector3 forward {
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Matrix4x4 localToWorldMatrix {
			get {
				Matrix4x4 local = Matrix4x4.TRS(mLocalPosition, mLocalRotation, mLocalScale);
				return mParent == null ? local : mParent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix {
			get { return localToWorldMatrix.inverse; }
		}

		public Vector3 TransformPoint(Vector3 position) {
			return localToWorldMatrix.MultiplyPoint3x4(position);
		}

		public Vector3 InverseTransformPoint(Vector3 position) {
			return worldToLocalMatrix.MultiplyPoint3x4(position);
		}

		public Vector3 TransformDirection(Vector3 direction) {
			return rotation * direction;
		}

		public Vector3 InverseTransformDirection(Vector3 direction) {
			return Quaternion.Inverse(rotation) * direction;
		}

		public Transform Find(string name) {
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform next = null;
				foreach (Transform child in t.mChildren) {
					if (child.name == part) {
						next = child;
						break;
					}
				}
				if (next == null) {
					return null;
				}
				t = next;
			}
			return t;
		}

		public bool IsChildOf(Transform parent) {
			for (Transform t = this; t != null; t = t.mParent) {
				if (t == parent) {
					return true;
				}
			}
			return false;
		}

		public void Rotate(float xAngle, float yAngle, float zAngle) {
			mLocalRotation = mLocalRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
		}

		public void Rotate(Vector3 eulerAngles) {
			Rotate(eulerAngles.x, eulerAngles.y, eulerAngles.z);
		}

		public void Rotate(Vector3 axis, float angle) {
			mLocalRotation = mLocalRotation * Quaternion.AngleAxis(angle, axis);
		}

		public void Translate(Vector3 translation) {
			position += TransformDirection(translation);
		}

		public void Translate(Vector3 translation, Space relativeTo) {
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		}

		public void LookAt(Vector3 worldPosition) {
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0f) {
				rotation = Quaternion.LookRotation(dir, worldUp);
			}
		}

		public void LookAt(Transform target) {
			LookAt(target.position);
		}
	}
}
