// The host's side of the engine: the build order of scenes, the scene loader that builds each scene's root
// objects as the scene files would hold them, the Resources table, and --with placement. Scripts are named by
// type name, as a scene names them, so a script that is not in the build yet is left out of its scene.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Stage {

	static readonly Assembly sGame = typeof(LevelAttributes).Assembly;
	static readonly List<string> sMissing = new List<string>();

	/// The scenes in build order: the logo first, then the intro chain that the index-relative loads walk, then
	/// the scenes that the code loads by name.
	public static string[] BuildOrder() {
		List<string> names = new List<string> { "logo", "prelude", "island", "intro1", "intro4" };
		for (int chapter = 1; chapter <= 4; chapter++) {
			if (chapter > 1) {
				names.Add("level" + chapter + "-0");
			}
			for (int level = 1; level <= 8; level++) {
				names.Add("level" + chapter + "-" + level);
			}
		}
		names.AddRange(new[] { "level4-end", "level5-0", "level5-1", "level5-8", "level5-Credit", "level5-Ending", "home", "castlelobby" });
		for (int bonus = 1; bonus <= 20; bonus++) {
			names.Add("levelx-" + bonus.ToString("00"));
		}
		return names.ToArray();
	}

	/// A fresh engine with the build order, the loader and the script execution order; loads the first scene
	/// (or the named one) and places the --with components in it.
	public static void Start(string scene, params string[] with) {
		Engine.Reset();
		Engine.scenes.AddRange(BuildOrder());
		Engine.sceneLoader = Load;
		string[] first = { "Turntable", "Bridge", "LevelAttributes", "Camcorder", "World" };
		for (int i = 0; i < first.Length; i++) {
			Type t = sGame.GetType(first[i]);
			if (t != null) {
				Engine.executionOrder[t] = i - first.Length;
			}
		}
		Engine.LoadNow(scene ?? Engine.scenes[0]);
		if (with != null && with.Length > 0) {
			Place(with);
		}
	}

	public static void Frames(int count) {
		for (int i = 0; i < count && !Engine.quitRequested; i++) {
			Engine.Step();
		}
	}

	public static void Wait(float seconds) {
		Frames(Mathf.CeilToInt(seconds / Time.step - 0.001f));
	}

	/// Down for one frame, then up.
	public static void Press(KeyCode key) {
		Input.SetKey(key, true);
		Frames(1);
		Input.SetKey(key, false);
		Frames(1);
	}

	static void Load(string name) {
		Console.WriteLine("scene: " + name + " (" + Engine.scenes.IndexOf(name) + ")");
		sMissing.Clear();
		Engine.BeginBuild();
		if (name == "logo") {
			BuildLogo();
		} else {
			BuildLevel();
		}
		Engine.EndBuild();
		if (sMissing.Count > 0) {
			Console.WriteLine("not in the build yet: " + string.Join(", ", sMissing));
		}
	}

	static void BuildLogo() {
		GameObject go = new GameObject("LogoScene");
		Component logo = Add(go, "LogoScene");
		Set(logo, "logo", Add(Child(go, "logo"), "UISprite"));
	}

	static void BuildLevel() {
		Add(new GameObject("Turntable"), "Turntable");
		Add(new GameObject("Bridge"), "Bridge");
		Component level = Add(new GameObject("LevelAttributes"), "LevelAttributes");
		Set(level, "bounds", new Rect(-20f, -10f, 240f, 60f));
		GameObject camcorder = new GameObject("Camcorder");
		camcorder.transform.position = new Vector3(0f, 0f, -10f);
		Component cc = Add(camcorder, "Camcorder");
		foreach (string field in new[] { "mainCamera", "characterCamera", "foregroundCamera", "guiCamera" }) {
			GameObject cam = Child(camcorder, field);
			if (field == "mainCamera") {
				cam.tag = "MainCamera";
			}
			Set(cc, field, cam.AddComponent<Camera>());
		}
		Add(new GameObject("World"), "World");
		GameObject floor = new GameObject("Floor");
		floor.layer = 8;
		BoxCollider box = floor.AddComponent<BoxCollider>();
		box.center = new Vector3(100f, -0.5f, 0f);
		box.size = new Vector3(400f, 1f, 10f);
	}

	/// As the editor places a script: a GameObject with the component, whose empty public fields that hold engine
	/// objects get blank child objects of their types.
	static void Place(string[] types) {
		Engine.BeginBuild();
		foreach (string name in types) {
			GameObject go = new GameObject(name);
			Component c = Add(go, name);
			if (c == null) {
				Console.WriteLine("no such script: " + name);
				continue;
			}
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
				bool engineType = f.FieldType.Assembly == typeof(GameObject).Assembly;
				if (!engineType || f.GetValue(c) != null || (f.FieldType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(f.FieldType))) {
					continue;
				}
				GameObject child = Child(go, f.Name);
				f.SetValue(c, f.FieldType == typeof(GameObject) ? (object)child : f.FieldType == typeof(Transform) ? child.transform : child.AddComponent(f.FieldType));
			}
		}
		Engine.EndBuild();
	}

	static GameObject Child(GameObject parent, string name) {
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		return go;
	}

	/// Adds the named script, engine or add-on component; null (and noted) when it is not in the build.
	static Component Add(GameObject go, string type) {
		Type t = sGame.GetType(type) ?? typeof(GameObject).Assembly.GetType("UnityEngine." + type) ?? typeof(GameObject).Assembly.GetType(type);
		if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract) {
			sMissing.Add(type);
			return null;
		}
		return go.AddComponent(t);
	}

	static void Set(object target, string field, object value) {
		if (target == null || value == null) {
			return;
		}
		target.GetType().GetField(field, BindingFlags.Public | BindingFlags.Instance).SetValue(target, value);
	}
}
