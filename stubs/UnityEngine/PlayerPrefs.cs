// Stand-in for the Unity engine (UnityEngine): player preferences, kept in a file under the user's home
// ($HOME/.config/unity3d/prefs, or the file that UNITY_PLAYERPREFS names), written by Save. Not the engine's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine {

	public sealed class PlayerPrefs {

		static Dictionary<string, object> sValues;

		static string FilePath {
			get {
				string path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
				if (!string.IsNullOrEmpty(path)) {
					return path;
				}
				string home = Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				return Path.Combine(home, ".config", "unity3d", "prefs");
			}
		}

		internal static void Reset() {
			sValues = null;
		}

		static Dictionary<string, object> Values {
			get {
				if (sValues == null) {
					sValues = new Dictionary<string, object>();
					if (File.Exists(FilePath)) {
						foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8)) {
							string[] part = line.Split('\t');
							if (part.Length != 3) {
								continue;
							}
							string key = Uri.UnescapeDataString(part[1]);
							if (part[0] == "i") {
								sValues[key] = int.Parse(part[2], CultureInfo.InvariantCulture);
							} else if (part[0] == "f") {
								sValues[key] = float.Parse(part[2], CultureInfo.InvariantCulture);
							} else {
								sValues[key] = Uri.UnescapeDataString(part[2]);
							}
						}
					}
				}
				return sValues;
			}
		}

		public static bool HasKey(string key) {
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key) {
			Values.Remove(key);
		}

		public static void DeleteAll() {
			Values.Clear();
		}

		public static int GetInt(string key, int defaultValue) {
			object v;
			return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static int GetInt(string key) {
			return GetInt(key, 0);
		}

		public static float GetFloat(string key, float defaultValue) {
			object v;
			return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
		}

		public static float GetFloat(string key) {
			return GetFloat(key, 0f);
		}

		public static string GetString(string key, string defaultValue) {
			object v;
			return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		public static string GetString(string key) {
			return GetString(key, "");
		}

		public static void SetInt(string key, int value) {
			Values[key] = value;
		}

		public static void SetFloat(string key, float value) {
			Values[key] = value;
		}

		public static void SetString(string key, string value) {
			Values[key] = value ?? "";
		}

		/// <summary>
		/// Unity also writes the preferences on quit; this class writes the file only here.
		/// </summary>
		public static void Save() {
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> p in Values) {
				string type = p.Value is int ? "i" : p.Value is float ? "f" : "s";
				string value = p.Value is string ? Uri.EscapeDataString((string)p.Value) : Convert.ToString(p.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Uri.EscapeDataString(p.Key)).Append('\t').Append(value).Append('\n');
			}
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
		}
	}
}
