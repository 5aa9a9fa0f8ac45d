// Stand-in for the Unity engine (UnityEngine): math helpers and random numbers. Not the engine's code.
using System;

namespace UnityEngine {
	/// <summary>
	/// Wraps System.Math in float helpers; Lerp, InverseLerp and SmoothStep clamp t to 0..1, and
	/// DeltaAngle goes through Repeat so its result lies in (-180, 180].
	/// </summary>
	public struct Mathf {
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float NegativeInfinity = float.NegativeInfinity;
		public const float Deg2Rad = PI * 2f / 360f;
		public const float Rad2Deg = 1f / Deg2Rad;
		public const float Epsilon = float.Epsilon;

		public static bool Approximately(float a, float b) {
			return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
		}

		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }
		public static float Acos(float f) { return (float)Math.Acos(f); }
		public static float Asin(float f) { return (float)Math.Asin(f); }
		public static float Atan(float f) { return (float)Math.Atan(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Tan(float f) { return (float)Math.Tan(f); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Exp(float power) { return (float)Math.Exp(power); }
		public static float Log(float f) { return (float)Math.Log(f); }
		public static float Log(float f, float p) { return (float)Math.Log(f, p); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

		public static float Clamp(float value, float min, float max) {
			if (value < min) {
				return min;
			}
			return value > max ? max : value;
		}

		public static int Clamp(int value, int min, int max) {
			if (value < min) {
				return min;
			}
			return value > max ? max : value;
		}

		public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }

		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		public static float Min(params float[] values) {
			if (values.Length == 0) {
				return 0f;
			}
			float m = values[0];
			for (int i = 1; i < values.Length; i++) {
				if (values[i] < m) {
					m = values[i];
				}
			}
			return m;
		}

		public static int Min(params int[] values) {
			if (values.Length == 0) {
				return 0;
			}
			int m = values[0];
			for (int i = 1; i < values.Length; i++) {
				if (values[i] < m) {
					m = values[i];
				}
			}
			return m;
		}

		public static float Max(params float[] values) {
			if (values.Length == 0) {
				return 0f;
			}
			float m = values[0];
			for (int i = 1; i < values.Length; i++) {
				if (values[i] > m) {
					m = values[i];
				}
			}
			return m;
		}

		public static int Max(params int[] values) {
			if (values.Length == 0) {
				return 0;
			}
			int m = values[0];
			for (int i = 1; i < values.Length; i++) {
				if (values[i] > m) {
					m = values[i];
				}
			}
			return m;
		}

		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

		public static float InverseLerp(float a, float b, float value) {
			if (a == b) {
				return 0f;
			}
			return Clamp01((value - a) / (b - a));
		}

		public static float Repeat(float t, float length) { return t - Floor(t / length) * length; }

		public static float PingPong(float t, float length) {
			t = Repeat(t, length * 2f);
			return length - Abs(t - length);
		}

		public static float DeltaAngle(float current, float target) {
			float d = Repeat(target - current, 360f);
			if (d > 180f) {
				d -= 360f;
			}
			return d;
		}

		public static float LerpAngle(float a, float b, float t) {
			return a + DeltaAngle(a, b) * Clamp01(t);
		}

		public static float MoveTowards(float current, float target, float maxDelta) {
			if (Abs(target - current) <= maxDelta) {
				return target;
			}
			return current + Sign(target - current) * maxDelta;
		}

		public static float SmoothStep(float from, float to, float t) {
			t = Clamp01(t);
			t = -2f * t * t * t + 3f * t * t;
			return to * t + from * (1f - t);
		}
	}

	/// <summary>
	/// Draws every value from one System.Random seeded from the tick count or from seed, so a seed
	/// gives its own sequence, not the one Unity's generator gives for that seed.
	/// </summary>
	public sealed class Random {
		private static int currentSeed = Environment.TickCount;
		private static System.Random rng = new System.Random(currentSeed);

		public static int seed {
			get { return currentSeed; }
			set {
				currentSeed = value;
				rng = new System.Random(value);
			}
		}

		public static float value {
			get { return (float)(rng.Next() / (double)(int.MaxValue - 1)); }
		}

		public static float Range(float min, float max) { return min + (max - min) * value; }

		public static int Range(int min, int max) {
			if (max <= min) {
				return min;
			}
			return rng.Next(min, max);
		}

		public static Vector2 insideUnitCircle {
			get {
				double angle = rng.NextDouble() * Math.PI * 2.0;
				double r = Math.Sqrt(rng.NextDouble());
				return new Vector2((float)(Math.Cos(angle) * r), (float)(Math.Sin(angle) * r));
			}
		}

		public static Vector3 onUnitSphere {
			get {
				double z = rng.NextDouble() * 2.0 - 1.0;
				double angle = rng.NextDouble() * Math.PI * 2.0;
				double r = Math.Sqrt(1.0 - z * z);
				return new Vector3((float)(Math.Cos(angle) * r), (float)(Math.Sin(angle) * r), (float)z);
			}
		}

		public static Vector3 insideUnitSphere {
			get { return onUnitSphere * (float)Math.Pow(rng.NextDouble(), 1.0 / 3.0); }
		}
	}
}
