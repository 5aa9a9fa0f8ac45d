// Stand-in for the Unity engine (UnityEngine): the console log. Not the engine's code.
using System;

namespace UnityEngine {

	public sealed class Debug {

		public static bool isDebugBuild = true;

		public static void Log(object message) {
			Console.WriteLine(message);
		}

		public static void Log(object message, Object context) {
			Log(message);
		}

		public static void LogWarning(object message) {
			Console.WriteLine("Warning: " + message);
		}

		public static void LogWarning(object message, Object context) {
			LogWarning(message);
		}

		public static void LogError(object message) {
			Console.WriteLine("Error: " + message);
		}

		public static void LogError(object message, Object context) {
			LogError(message);
		}

		public static void LogException(Exception exception) {
			Engine.LogException(exception);
		}

		/// <summary>
		/// Draws nothing in this stub; Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) {
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color) {
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) {
		}

		public static void DrawRay(Vector3 start, Vector3 dir) {
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color) {
		}

		/// <summary>
		/// Does nothing in this stub; Unity pauses the editor.
		/// </summary>
		public static void Break() {
		}
	}
}
