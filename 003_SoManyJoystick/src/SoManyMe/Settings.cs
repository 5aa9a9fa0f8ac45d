/*
 * Collects game-wide constants in one static class: build and save version tags, physics layer
 * indices, timing values, jelly and shop identifiers, render defaults and a platform check for
 * file access.
 */
using UnityEngine;

namespace SoManyMe {
	public static class Settings {
		
		/// <summary>
		/// Unlike the consts below, VERSION and the developer ID are static fields, so they can be
		/// reassigned at run time.
		/// </summary>
		public static string VERSION = "0.7.20131216-Chrome";
		public static string OUYA_DEVELOPER_ID = "YOUR_OUYA_DEVELOPER_ID";
		
		// sync when store the data
		public const int SAVE_VERSION = 8;
		
		/// <summary>
		/// These are Unity layer indices, which range from 0 to 31.
		/// </summary>
		public const int LAYER_DEFAULT = 0;
		public const int LAYER_WATER = 3;
		public const int LAYER_FARGO = 10;
		public const int LAYER_FARGO_FOLLOWER = 11;
		public const int LAYER_DINOSAUR = 12;
		public const int LAYER_TANKIE = 13;
		public const int LAYER_ALLY_DETECTOR = 14;
		public const int LAYER_ATTRIBUTED_PLATFORM = 8;
		public const int LAYER_TANKIE_DETECTOR = 17;
		public const int LAYER_MONSTER = 9;
		/// <summary>
		/// Block, spring and moon stones share layer 21 with this one, so a layer check alone
		/// cannot tell them apart; balloon and passing stones each have their own layer.
		/// </summary>
		public const int LAYER_STONE = 21;
		public const int LAYER_BLOCK_STONE = 21;
		public const int LAYER_SPRING_STONE = 21;
		public const int LAYER_MOON_STONE = 21;
		public const int LAYER_BALLOON_STONE = 23;
		public const int LAYER_PASSING_STONE = 22;
		public const int LAYER_BREAKABLE_BLOCK = 27;
		public const int LAYER_BULLET_DETECTOR = 16;
		public const int LAYER_BULLET = 24;
		public const int LAYER_SPIKE = 25;
		public const int LAYER_FOREGROUND = 31;
		
		// should be used when searching ray, since it might misbehave when the target
		// object gets destroy
		public const int FARGO_LOG_PLATFORM_FRAMES = 8;
		
		public const float FARGO_LOG_TIME = 10f;
		public const float FARGO_MAGNETIZE_TIME = 0.6f;
		public const float FARGO_FOLLOW_DELAY = 0.2f;
		public const float FARGO_CALLBACK_FIRST_DELAY = 0.4f;
		public const float FARGO_CALLBACK_DELAY = 0.2f;
		public const float FARGO_GROUND_DELAY = 0.085f;
		public const float FARGO_STONE_DELAY = 0.3f;
		public const float FARGO_JUMP_DELAY = 0.1f;
		public const float FARGO_SMASH_JUMP_HEIGHT = 2f;
		public const float DRAGOLA_JUMP_DELAY = 0.1f;
		public const float RUNNER_GROUND_DELAY = 0.085f;
		public const float JUGGERNAUT_JUMP_DELAY = 1f;
		
		public const byte DIRECTION_LEFT = 0;
		public const byte DIRECTION_RIGHT = 1;
		
		public const float SOUND_BOUNDARY_EXTEND = 1.2f;
		public const float JOYSTICK_SCAN_TIME = 5f;
		
		/// <summary>
		/// As consts, these flags are copied into each calling assembly at build time, so flipping
		/// one requires rebuilding the callers, not just this class.
		/// </summary>
		public const bool DEMO_PAUSE_CHEAT = false;
		public const bool DEMO_UNLOCK_ALL_CHAPTERS = false;
		
		public const int JELLY_BLOCK = 0;
		public const int JELLY_SPRING = 1;
		public const int JELLY_MOON = 2;
		public const int JELLY_BALLOON= 3;
		public const int JELLY_STATIC = 4;
		
		public const bool DINOSAUR_STORE_JELLIES = false;
		public const bool REPLAY_CUTSCENE = false;
		
		public const int SHOP_BLACKSMITH = 1;
		public const int SHOP_DEMON = 2;
		
		/// <summary>
		/// A 1280 by 720 target, which is a 16:9 aspect ratio.
		/// </summary>
		public const int RENDER_WIDTH  = 1280;
		public const int RENDER_HEIGHT = 720;
		public const bool RENDER_FULLSCREEN = true;
		
		public const int PREFER_REFRESH_RATE = 60;
		
		public const float FALL_OFF_SCREEN_Y = -7f;
		
		/// <summary>
		/// True only on the Windows, macOS and Linux standalone players and the Windows and macOS
		/// editors; every other platform, including NaCl and the web players, gets false.
		/// </summary>
		public static bool CanUseFileSystem {
			get {
				if (Application.platform == RuntimePlatform.WindowsEditor
					||	Application.platform == RuntimePlatform.WindowsPlayer
					||	Application.platform == RuntimePlatform.OSXEditor
					||	Application.platform == RuntimePlatform.OSXPlayer
					||	Application.platform == RuntimePlatform.LinuxPlayer) {
					return true;
				}
				else if (Application.platform == RuntimePlatform.NaCl
					||	Application.platform == RuntimePlatform.OSXWebPlayer
					||  Application.platform == RuntimePlatform.WindowsWebPlayer) {
					return false;
				}
				else {
					return false;
				}
			}
		}
		
		// debug tools
		public const bool DEBUG_TOOLS = true;
		
		// audio param
		public const int CURVE_ALWAYS_HEARD = 1;
		public const int CURVE_POSITIONAL = 2;
	}
}
