// Stand-in for the Unity engine (UnityEngine): screen and quality settings. There is no window; they keep their state.
using System;

namespace UnityEngine {
	public struct Resolution {
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public sealed class Screen {
		/// <summary>
		/// A fixed list here, where Unity lists the resolutions the monitor supports.
		/// </summary>
		static readonly int[,] sizes = { { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };
		static int mRefresh = 60;
		/// <summary>
		/// Settable here, though read-only in Unity.
		/// </summary>
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static bool fullScreen { get; set; }
		public static bool showCursor { get; set; } = true;
		public static Resolution[] resolutions {
			get {
				Resolution[] r = new Resolution[sizes.GetLength(0)];
				for (int i = 0; i < r.Length; i++) r[i] = new Resolution { width = sizes[i, 0], height = sizes[i, 1], refreshRate = 60 };
				return r;
			}
		}
		public static Resolution currentResolution {
			get { return new Resolution { width = width, height = height, refreshRate = mRefresh }; }
		}
		public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) {
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
			mRefresh = preferredRefreshRate > 0 ? preferredRefreshRate : 60;
		}
	}

	public sealed class QualitySettings {
		public static int vSyncCount { get; set; } = 1;
	}
}
