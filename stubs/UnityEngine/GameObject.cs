// Stand-in for the Unity engine (UnityEngine): game objects. Not the engine's code.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public sealed class GameObject : Object {

		internal readonly List<Component> mComponents = new List<Component>();
		internal bool mActiveSelf = true;
		internal bool mAsset;
		internal bool mKeepOnLoad;
		bool mDying;
		Transform mTransform;

		/// <summary>
		/// This is a plain field that takes any int, whereas Unity's layer property rejects values
		/// outside 0 to 31.
		/// </summary>
		public int layer;
		public bool isStatic;
		/// <summary>
		/// Any string is taken here, whereas Unity rejects a tag not defined in the tag manager.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") {
		}

		public GameObject(string name, params Type[] components) {
			this.name = name;
			mTransform = new Transform();
			Attach(mTransform);
			Engine.Register(this);
			foreach (Type t in components) {
				AddComponent(t);
			}
		}

		public Transform transform {
			get { return mTransform; }
		}

		public GameObject gameObject {
			get { return this; }
		}

		public AudioSource audio {
			get { return GetComponent<AudioSource>(); }
		}

		public bool activeSelf {
			get { return mActiveSelf; }
		}

		public bool activeInHierarchy {
			get {
				if (mDestroyed || mDying || mAsset || !mActiveSelf) {
					return false;
				}
				Transform parent = mTransform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value) {
			if (value == mActiveSelf) {
				return;
			}
			bool was = activeInHierarchy;
			mActiveSelf = value;
			if (was != activeInHierarchy) {
				Engine.ActivationChanged(this, !was);
			}
		}

		void Attach(Component c) {
			c.mGameObject = this;
			mComponents.Add(c);
		}

		/// <summary>
		/// Unlike Unity, this stub does not also add the components that a RequireComponent
		/// attribute on the type asks for.
		/// </summary>
		public Component AddComponent(Type componentType) {
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Cloning.FillSerialized(c, 0);
			Attach(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type) {
			foreach (Component c in mComponents) {
				if (type.IsInstanceOfType(c)) {
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>() where T : Component {
			return GetComponent(typeof(T)) as T;
		}

		public Component GetComponent(string type) {
			foreach (Component c in mComponents) {
				for (Type t = c.GetType(); t != null; t = t.BaseType) {
					if (t.Name == type) {
						return c;
					}
				}
			}
			return null;
		}

		public Component[] GetComponents(Type type) {
			return mComponents.FindAll(c => type.IsInstanceOfType(c)).ToArray();
		}

		public T[] GetComponents<T>() where T : Component {
			return Array.ConvertAll(GetComponents(typeof(T)), c => (T)c);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive) {
			List<Component> found = new List<Component>();
			Collect(type, includeInactive, found);
			return found.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type) {
			return GetComponentsInChildren(type, false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component {
			return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)c);
		}

		public T[] GetComponentsInChildren<T>() where T : Component {
			return GetComponentsInChildren<T>(false);
		}

		public T GetComponentInChildren<T>() where T : Component {
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : null;
		}

		void Collect(Type type, bool includeInactive, List<Component> found) {
			if (!includeInactive && !activeInHierarchy && !mTransform.root.gameObject.mAsset) {
				return;
			}
			foreach (Component c in mComponents) {
				if (type.IsInstanceOfType(c)) {
					found.Add(c);
				}
			}
			foreach (Transform child in mTransform.mChildren) {
				child.gameObject.Collect(type, includeInactive, found);
			}
		}

		public void SendMessage(string methodName) {
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value) {
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options) {
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			if (!activeInHierarchy) {
				return;
			}
			bool received = false;
			foreach (Component c in mComponents.ToArray()) {
				if (c is MonoBehaviour && !c.mDestroyed) {
					received |= Engine.SendMessageTo(c, methodName, value, true);
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public static GameObject Find(string name) {
			string[] path = name.TrimStart('/').Split('/');
			foreach (GameObject go in Engine.SceneObjects()) {
				if (go.name != path[0] || !go.activeInHierarchy) {
					continue;
				}
				if (path.Length == 1) {
					return go;
				}
				if (go.transform.parent != null) {
					continue;
				}
				Transform t = go.transform.Find(string.Join("/", path, 1, path.Length - 1));
				if (t != null && t.gameObject.activeInHierarchy) {
					return t.gameObject;
				}
			}
			return null;
		}

		internal GameObject CloneTree(Transform parent, Dictionary<Object, Object> map) {
			GameObject copy = new GameObject(name);
			copy.mActiveSelf = mActiveSelf;
			copy.layer = layer;
			copy.tag = tag;
			copy.isStatic = isStatic;
			map[this] = copy;
			map[mTransform] = copy.mTransform;
			copy.mTransform.mParent = parent;
			if (parent != null) {
				parent.mChildren.Add(copy.mTransform);
			}
			copy.mTransform.CopyLocal(mTransform);
			foreach (Component c in mComponents) {
				if (c is Transform) {
					continue;
				}
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.Attach(cc);
				if (c is Behaviour) {
					((Behaviour)cc).mEnabled = ((Behaviour)c).mEnabled;
				}
				map[c] = cc;
			}
			foreach (Transform child in mTransform.mChildren) {
				child.gameObject.CloneTree(copy.mTransform, map);
			}
			return copy;
		}

		internal override void DestroyNow() {
			if (mDestroyed || mDying) {
				return;
			}
			if (activeInHierarchy) {
				Engine.ActivationChanged(this, false);
			}
			mDying = true;
			foreach (Transform child in mTransform.mChildren.ToArray()) {
				child.gameObject.DestroyNow();
			}
			foreach (Component c in mComponents.ToArray()) {
				Engine.ComponentDestroyed(c);
			}
			if (mTransform.mParent != null) {
				mTransform.mParent.mChildren.Remove(mTransform);
			}
			mDestroyed = true;
			Engine.Unregister(this);
		}
	}
}
