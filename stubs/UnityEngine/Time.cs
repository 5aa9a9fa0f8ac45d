// Stand-in for the Unity engine (UnityEngine): game time, advanced by a fixed step a frame. Not the engine's code.
namespace UnityEngine {

	public sealed class Time {

		/// The unscaled length of one frame; the host may change it.
		public static float step = 1f / 60f;
		static float sTimeScale = 1f;
		static float sDeltaTime;
		static float sTime;
		static float sFixedTime;
		static float sRealTime;
		static int sFrameCount;
		static bool sInFixedStep;

		public static float fixedDeltaTime = 0.02f;
		public static float maximumDeltaTime = 1f / 3f;

		internal static void Reset() {
			step = 1f / 60f;
			sTimeScale = 1f;
			sDeltaTime = sTime = sFixedTime = sRealTime = 0f;
			sFrameCount = 0;
			sInFixedStep = false;
			fixedDeltaTime = 0.02f;
		}

		internal static void Advance() {
			sFrameCount++;
			sDeltaTime = step * sTimeScale;
			sTime += sDeltaTime;
			sRealTime += step;
		}

		internal static bool BeginFixedStep() {
			if (sTime - sFixedTime > maximumDeltaTime) {
				sFixedTime = sTime - maximumDeltaTime;
			}
			if (fixedDeltaTime <= 0f || sFixedTime + fixedDeltaTime > sTime) {
				return false;
			}
			sFixedTime += fixedDeltaTime;
			sInFixedStep = true;
			return true;
		}

		internal static void EndFixedStep() {
			sInFixedStep = false;
		}

		public static float time {
			get { return sInFixedStep ? sFixedTime : sTime; }
		}

		public static float deltaTime {
			get { return sInFixedStep ? fixedDeltaTime : sDeltaTime; }
		}

		/// <summary>
		/// Unity smooths this over frames; here it is the raw scaled frame time.
		/// </summary>
		public static float smoothDeltaTime {
			get { return sDeltaTime; }
		}

		public static float unscaledDeltaTime {
			get { return step; }
		}

		public static float fixedTime {
			get { return sFixedTime; }
		}

		/// <summary>
		/// Grows by step each frame here, not by wall-clock time as in Unity.
		/// </summary>
		public static float realtimeSinceStartup {
			get { return sRealTime; }
		}

		public static int frameCount {
			get { return sFrameCount; }
		}

		public static float timeScale {
			get { return sTimeScale; }
			set { sTimeScale = value < 0f ? 0f : value; }
		}
	}
}
