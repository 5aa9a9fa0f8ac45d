// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI and gizmos. Nothing is drawn; GUILayout.Label prints changed texts to the console.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIStyle {
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; }
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) {
			fontSize = other.fontSize;
			alignment = other.alignment;
		}
	}

	public class GUISkin : ScriptableObject {
		public GUIStyle label { get; set; } = new GUIStyle();
		public GUIStyle box { get; set; } = new GUIStyle();
		public GUIStyle button { get; set; } = new GUIStyle();
	}

	public sealed class GUILayoutOption {
		internal readonly string kind;
		internal readonly object value;
		internal GUILayoutOption(string kind, object value) {
			this.kind = kind;
			this.value = value;
		}
	}

	public class GUI {
		public static Color color { get; set; } = Color.white;
		static GUISkin mSkin;
		public static GUISkin skin {
			get { return mSkin ?? (mSkin = new GUISkin()); }
			set { mSkin = value; }
		}
		internal static void NewFrame() { GUILayout.NewFrame(); }
	}

	public class GUILayout {
		static readonly List<string> printed = new List<string>();
		static int callIndex;

		internal static void NewFrame() { callIndex = 0; }

		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		/// <summary>
		/// Always false in this stub, so no click ever registers; Unity returns true in the frame
		/// the button is clicked.
		/// </summary>
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		/// <summary>
		/// Draws nothing, unlike Unity; it prints the text only when it differs from the text given
		/// by the same call in the previous frame.
		/// </summary>
		public static void Label(string text, params GUILayoutOption[] options) {
			int i = callIndex++;
			if (i < printed.Count && printed[i] == text) return;
			if (i < printed.Count) printed[i] = text;
			else printed.Add(text);
			Console.WriteLine(text);
		}
	}

	public class Gizmos {
		public static Color color { get; set; } = Color.white;
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawIcon(Vector3 center, string name) { }
		public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
	}
}
