// Stand-in for the Unity engine (UnityEngine): the base of every engine object. Not the engine's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	/// <summary>
	/// Gives every object an id from a shared counter and treats destroyed ones as null in ==, !=
	/// and bool; Instantiate copies a GameObject tree, then Cloning copies serialized fields with
	/// references inside the tree pointed at the copies, and the copy is then awakened.
	/// </summary>
	public class Object {

		static int sNextId = 1;

		readonly int mInstanceId = sNextId++;
		string mName = "";
		internal bool mDestroyed;

		public virtual string name {
			get { return mName; }
			set { mName = value ?? ""; }
		}

		public int GetInstanceID() {
			return mInstanceId;
		}

		public override string ToString() {
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other) {
			return this == other as Object;
		}

		public override int GetHashCode() {
			return mInstanceId;
		}

		static bool IsNull(Object o) {
			return (object)o == null || o.mDestroyed;
		}

		public static bool operator ==(Object x, Object y) {
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull) {
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) {
			return !(x == y);
		}

		public static implicit operator bool(Object exists) {
			return !IsNull(exists);
		}

		public static void Destroy(Object obj) {
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t) {
			if (IsNull(obj)) {
				return;
			}
			Engine.QueueDestroy(obj, Time.time + t);
		}

		public static void DestroyImmediate(Object obj) {
			if (IsNull(obj)) {
				return;
			}
			obj.DestroyNow();
		}

		internal virtual void DestroyNow() {
			mDestroyed = true;
		}

		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject;
			if (go == null && target is Component) {
				go = ((Component)target).gameObject;
			}
			if (go != null) {
				go.transform.root.gameObject.mKeepOnLoad = true;
			}
		}

		public static Object FindObjectOfType(Type type) {
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static Object[] FindObjectsOfType(Type type) {
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.SceneObjects()) {
				if (!go.activeInHierarchy) {
					continue;
				}
				if (type.IsAssignableFrom(typeof(GameObject))) {
					found.Add(go);
					continue;
				}
				foreach (Component c in go.mComponents) {
					if (type.IsInstanceOfType(c)) {
						found.Add(c);
					}
				}
			}
			// As the engine does, the array is of the type asked for (callers cast it: "as Keycard[]").
			Object[] typed = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(typed);
			return typed;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			Object copy = Clone(original, true, position, rotation);
			return copy;
		}

		public static Object Instantiate(Object original) {
			return Clone(original, false, Vector3.zero, Quaternion.identity);
		}

		static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation) {
			if (IsNull(original)) {
				throw new ArgumentException("The thing you want to instantiate is null.");
			}
			GameObject sourceObject = original as GameObject;
			if (sourceObject == null && original is Component) {
				sourceObject = ((Component)original).gameObject;
			}
			if (sourceObject == null) {
				// An object that is neither GameObject nor Component is copied shallowly here, so
				// the copy shares arrays, lists and other reference fields with the original,
				// while Unity's Instantiate copies serialized fields.
				Object asset = (Object)original.MemberwiseClone();
				typeof(Object).GetField("mInstanceId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(asset, sNextId++);
				asset.name = original.name + "(Clone)";
				return asset;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = sourceObject.CloneTree(null, map);
			copy.name = sourceObject.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (pair.Key is Component) {
					Cloning.CopyFields((Component)pair.Key, (Component)pair.Value, map);
				}
			}
			if (place) {
				copy.transform.position = position;
				copy.transform.rotation = rotation;
			} else if (sourceObject.transform.parent == null) {
				copy.transform.localPosition = sourceObject.transform.localPosition;
			}
			Engine.AwakeTree(copy);
			return original is Component ? map[original] : copy;
		}
	}

	/// Copies the serialized state of a component onto its clone, pointing references inside the tree at the copies.
	static class Cloning {

		static readonly Dictionary<Type, List<FieldInfo>> sFields = new Dictionary<Type, List<FieldInfo>>();

		static bool IsEngineBookkeeping(Type t) {
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
		}

		static List<FieldInfo> Fields(Type type) {
			List<FieldInfo> list;
			if (sFields.TryGetValue(type, out list)) {
				return list;
			}
			list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsEngineBookkeeping(t); t = t.BaseType) {
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (engine ? (f.Attributes & FieldAttributes.NotSerialized) == 0 : IsSerialized(f)) {
						list.Add(f);
					}
				}
			}
			sFields[type] = list;
			return list;
		}

		static bool IsSerialized(FieldInfo f) {
			if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) {
				return false;
			}
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		/// As the engine's serializer leaves a new component: empty strings, arrays and lists, and new instances of
		/// [Serializable] classes, where the field holds nothing yet.
		internal static void FillSerialized(object target, int depth) {
			foreach (FieldInfo f in Fields(target.GetType())) {
				Type t = f.FieldType;
				if (f.GetValue(target) != null || typeof(Object).IsAssignableFrom(t)) {
					continue;
				}
				if (t == typeof(string)) {
					f.SetValue(target, "");
				} else if (t.IsArray) {
					f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
				} else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
					f.SetValue(target, Activator.CreateInstance(t));
				} else if (depth < 4 && t.IsClass && !t.IsAbstract && t.Assembly != typeof(Object).Assembly && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null) {
					object value = Activator.CreateInstance(t);
					FillSerialized(value, depth + 1);
					f.SetValue(target, value);
				}
			}
		}

		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
			foreach (FieldInfo f in Fields(from.GetType())) {
				f.SetValue(to, Map(f.GetValue(from), map, 0));
			}
		}

		static object Map(object value, Dictionary<Object, Object> map, int depth) {
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) {
				return value;
			}
			Object o = value as Object;
			if (o != null) {
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : value;
			}
			if (depth > 8) {
				return value;
			}
			Array array = value as Array;
			if (array != null) {
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) {
					copy.SetValue(Map(array.GetValue(i), map, depth + 1), i);
				}
				return copy;
			}
			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) {
					list.Add(Map(item, map, depth + 1));
				}
				return list;
			}
			if (type.IsValueType || !type.IsDefined(typeof(SerializableAttribute), false) || type.Assembly == typeof(Object).Assembly || (type.Namespace ?? "").StartsWith("System")) {
				return value;
			}
			object clone = Activator.CreateInstance(type, true);
			CopyFields(value, clone, map);
			return clone;
		}
	}

	public class ScriptableObject : Object {

		public static T CreateInstance<T>() where T : ScriptableObject {
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type) {
			ScriptableObject o = (ScriptableObject)Activator.CreateInstance(type, true);
			Cloning.FillSerialized(o, 0);
			o.name = type.Name;
			Engine.SendMessageTo(o, "Awake", null, false);
			Engine.SendMessageTo(o, "OnEnable", null, false);
			return o;
		}
	}
}
