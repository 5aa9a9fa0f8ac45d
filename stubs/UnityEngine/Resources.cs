// Stand-in for the Unity engine (UnityEngine): the Resources folder, a table that the host fills. Not the engine's code.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public sealed class Resources {

		static readonly Dictionary<string, Object> sAssets = new Dictionary<string, Object>();

		/// Puts an asset at a path. A GameObject becomes a prefab: out of the scene, never awake, copied by Instantiate.
		public static void Add(string path, Object asset) {
			GameObject go = asset as GameObject;
			if (go != null) {
				Engine.MarkAsset(go);
				Engine.Unregister(go);
				foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) {
					Engine.Unregister(t.gameObject);
				}
			}
			sAssets[path] = asset;
		}

		internal static void Clear() {
			sAssets.Clear();
		}

		public static Object Load(string path) {
			Object asset;
			return sAssets.TryGetValue(path, out asset) ? asset : null;
		}

		public static Object Load(string path, Type systemTypeInstance) {
			Object asset = Load(path);
			return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
		}

		public static void UnloadUnusedAssets() {
		}
	}
}
