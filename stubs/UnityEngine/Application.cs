// Stand-in for the Unity engine (UnityEngine): the application and its levels. Not the engine's code.
using System;
using System.IO;

namespace UnityEngine {

	public sealed class Application {

		static int sLoadedLevel = -1;
		static string sLoadedLevelName = "";

		public static int targetFrameRate = -1;
		public static bool runInBackground;

		internal static void Reset() {
			sLoadedLevel = -1;
			sLoadedLevelName = "";
			targetFrameRate = -1;
		}

		internal static void SetLoaded(string name) {
			sLoadedLevelName = name;
			sLoadedLevel = Engine.scenes.IndexOf(name);
		}

		public static bool isPlaying {
			get { return true; }
		}

		public static bool isEditor {
			get { return false; }
		}

		/// <summary>
		/// Always LinuxPlayer, whatever machine runs it. Unity reports the platform actually
		/// running.
		/// </summary>
		public static RuntimePlatform platform {
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static int loadedLevel {
			get { return sLoadedLevel; }
		}

		public static string loadedLevelName {
			get { return sLoadedLevelName; }
		}

		public static int levelCount {
			get { return Engine.scenes.Count; }
		}

		static string Check(int index) {
			if (index < 0 || index >= Engine.scenes.Count) {
				Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			return Engine.scenes[index];
		}

		static string Check(string name) {
			if (!Engine.scenes.Contains(name)) {
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			return name;
		}

		public static void LoadLevel(int index) {
			Load(Check(index));
		}

		public static void LoadLevel(string name) {
			Load(Check(name));
		}

		public static AsyncOperation LoadLevelAsync(int index) {
			return Load(Check(index));
		}

		public static AsyncOperation LoadLevelAsync(string levelName) {
			return Load(Check(levelName));
		}

		static AsyncOperation Load(string name) {
			return name == null ? null : Engine.RequestLevel(name);
		}

		public static void Quit() {
			Engine.quitRequested = true;
		}

		/// <summary>
		/// Only prints the call to the console. In Unity it calls a function in the web page that
		/// hosts the player.
		/// </summary>
		public static void ExternalCall(string functionName, params object[] args) {
			Console.WriteLine("ExternalCall: " + functionName + "(" + string.Join(", ", Array.ConvertAll(args, a => "" + a)) + ")");
		}

		/// Writes a blank 1x1 PNG where the screenshot would go.
		public static void CaptureScreenshot(string filename, int superSize) {
			File.WriteAllBytes(filename, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
		}

		public static void CaptureScreenshot(string filename) {
			CaptureScreenshot(filename, 0);
		}
	}
}
