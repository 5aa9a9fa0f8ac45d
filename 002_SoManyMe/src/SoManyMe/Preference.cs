/*
 * Holds the game's display, camera-effect, audio and profile-key settings and persists them,
 * together with the player's Profile, either as files under a per-platform root folder or as
 * Base64 strings in PlayerPrefs, chosen by Settings.CanUseFileSystem. RestorePreference builds the
 * single static config once, reads it from whichever store is active, then calls ReloadProfile,
 * which creates the static profile and fills it through RestoreProfile. Both kinds of record share
 * one framing: an Int32 version followed by the fields in WriteData order, and every writer here
 * stamps version 8. RestoreData branches on the stored version so older records still load, while
 * Commit and WriteProfile always write the current layout back.
 */
using UnityEngine;
using System;
using System.IO;

namespace SoManyMe
{
	public class Preference
	{
		// Preference properties
		public byte fullScreen;
		public byte verticalSync;
		public byte antiAliasing;
		public byte musicVolume;
		public byte audioVolume;
		public string profileKey;
		public byte cameraColorEffect;
		public byte cameraVignettingEffect;
		public byte cameraBlurEffect;
		public byte cameraFishEyeEffect;
		public byte cameraBloomEffect;
		public byte cameraNoiseEffect;
		public int screenWidth;
		public int screenHeight;
		public int targetFrameRate;
		/// <summary>
		/// Tri-state switch values; because DEFAULT is 0, a freshly constructed or zeroed byte
		/// field reads as default rather than off.
		/// </summary>
		public const byte DEFAULT = 0;
		public const byte OFF = 1;
		public const byte ON = 2;
		public const byte NOT_PURCHASED = 0;
		public const byte PURCHASED = 1;
		/// <summary>
		/// Process-wide instances: config is set once by RestorePreference and profile once by
		/// ReloadProfile, and later calls reuse them.
		/// </summary>
		public static Preference config;
		public static Profile profile;

		public byte ouyaPurchased;

		/// <summary>
		/// Only the non-zero defaults are set here; every other field starts at zero, which matches
		/// what ResetData gives the switches, the screen size and the purchase flag.
		/// </summary>
		public Preference()
		{
			musicVolume = 100;
			audioVolume = 100;
			profileKey = "default";
			targetFrameRate = 60;
		}

		/// <summary>
		/// RestoreData calls this first, so fields that an older record does not store still end up
		/// with defined values.
		/// </summary>
		public void ResetData()
		{
			fullScreen = DEFAULT;
			verticalSync = DEFAULT;
			screenWidth = 0;
			screenHeight = 0;
			antiAliasing = DEFAULT;
			musicVolume = 100;
			audioVolume = 100;
			profileKey = "default";
			cameraColorEffect = DEFAULT;
			cameraVignettingEffect = DEFAULT;
			cameraBlurEffect = DEFAULT;
			cameraFishEyeEffect = DEFAULT;
			cameraBloomEffect = DEFAULT;
			cameraNoiseEffect = DEFAULT;
			targetFrameRate = 60;
			ouyaPurchased = NOT_PURCHASED;
		}

		/// <summary>
		/// The order here must match the version-8 path of RestoreData exactly, because the stream
		/// carries no field names; the bytes and ints are fixed width, and profileKey is written
		/// length-prefixed for ReadString to read back.
		/// </summary>
		public void WriteData(BinaryWriter writer)
		{
			writer.Write(fullScreen);
			writer.Write(verticalSync);
			writer.Write(screenWidth);
			writer.Write(screenHeight);
			writer.Write(antiAliasing);
			writer.Write(cameraColorEffect);
			writer.Write(cameraVignettingEffect);
			writer.Write(cameraBlurEffect);
			writer.Write(cameraFishEyeEffect);
			writer.Write(cameraBloomEffect);
			writer.Write(cameraNoiseEffect);
			writer.Write(targetFrameRate);
			writer.Write(musicVolume);
			writer.Write(audioVolume);
			writer.Write(profileKey);
			writer.Write(ouyaPurchased);
		}

		/// <summary>
		/// Returns true only when the stored value actually changes: setting PURCHASED over
		/// NOT_PURCHASED returns true, and a second identical call returns false. Nothing is saved
		/// until Commit is called.
		/// </summary>
		public bool SetOuyaPurchased(byte value)
		{
			if (ouyaPurchased != value)
			{
				ouyaPurchased = value;
				return true;
			}
			return false;
		}

		public bool HasOuyaPurchased()
		{
			return ouyaPurchased == PURCHASED;
		}

		/// <summary>
		/// DEFAULT maps to "default" and ON to "on"; OFF and any other byte both print "off".
		/// </summary>
		private String GetOptionName(byte value) {
			return value == DEFAULT ? "default" : (value == ON ? "on" : "off");
		}
		
		/// <summary>
		/// Builds one "key: value" line per setting, 14 in all; antiAliasing and the purchase flag
		/// are not included.
		/// </summary>
		public String[] GetDescriptions() {
			return new String[] {
				"cam.fullscreen: " + GetOptionName(fullScreen),
				"cam.vsync: " + GetOptionName(verticalSync),
				"cam.screenWidth: " + screenWidth,
				"cam.screenHeight: " + screenHeight,
				"cam.color: " + GetOptionName(cameraColorEffect),
				"cam.vignet: " + GetOptionName(cameraVignettingEffect),
				"cam.blur: " + GetOptionName(cameraBlurEffect),
				"cam.fisheye: " + GetOptionName(cameraFishEyeEffect),
				"cam.bloom: " + GetOptionName(cameraBloomEffect),
				"cam.noise: " + GetOptionName(cameraNoiseEffect),
				"cam.targetFrameRate: " + targetFrameRate,
				"audio.musicVolume: " + musicVolume,
				"audio.audioVolume: " + audioVolume,
				"profile.key: " + profileKey,
			};
		}

		/// <summary>
		/// The version is the Int32 the caller has already read. Records below version 4 hold two
		/// booleans where the fullscreen and vsync bytes now sit; these are read only to advance
		/// the stream, and the fields keep ResetData's DEFAULT.
		/// </summary>
		public void RestoreData(BinaryReader reader, int version)
		{
			ResetData();
			if (version >= 4)
			{
				fullScreen = reader.ReadByte();
				verticalSync = reader.ReadByte();
			}
			else
			{
				reader.ReadBoolean();
				reader.ReadBoolean();
			}
			screenWidth = reader.ReadInt32();
			screenHeight = reader.ReadInt32();
			antiAliasing = reader.ReadByte();
			if (version >= 4)
			{
				cameraColorEffect = reader.ReadByte();
				cameraVignettingEffect = reader.ReadByte();
				cameraBlurEffect = reader.ReadByte();
				cameraFishEyeEffect = reader.ReadByte();
				cameraBloomEffect = reader.ReadByte();
				cameraNoiseEffect = reader.ReadByte();
				targetFrameRate = reader.ReadInt32();
			}
			else
			{
				// For pre-4 records, a stored 800 by 600 size becomes 0 by 0, the value ResetData
				// uses. The camera effects and frame rate keep their reset values because those
				// records do not contain them.
				if (screenWidth == 800 && screenHeight == 600)
				{
					screenWidth = 0;
					screenHeight = 0;
				}
			}
			musicVolume = reader.ReadByte();
			audioVolume = reader.ReadByte();
			profileKey = reader.ReadString();
			// Records before version 8 end after profileKey, so no purchase byte is read for them.
			if (version >= 8)
			{
				ouyaPurchased = reader.ReadByte();
			}
			else
			{
				ouyaPurchased = NOT_PURCHASED;
			}
		}

		public static byte[] GetBytes(string str)
		{
			return Convert.FromBase64String(str);
		}

		public static string GetString(byte[] bytes)
		{
			return Convert.ToBase64String(bytes);
		}

		/// <summary>
		/// A non-null config makes this return at once, so a second call neither rereads storage
		/// nor reloads the profile.
		/// </summary>
		public static void RestorePreference()
		{
			if (config != null)
			{
				return;
			}
			config = new Preference();
			if (SoManyMe.Settings.CanUseFileSystem)
			{
				string root = GetRootDirectory();
				string path = Path.Combine(root, GetPreferencePath());
				// A missing file, or an empty PlayerPrefs entry, leaves the ResetData defaults in
				// place; nothing is written until Commit.
				if (File.Exists(path))
				{
					using (BinaryReader reader = new BinaryReader(File.Open(path, FileMode.Open)))
					{
						int version = reader.ReadInt32();
						config.RestoreData(reader, version);
					}
				}
				else
				{
					config.ResetData();
				}
			} else
			{
				string base64str = PlayerPrefs.GetString(GetPreferencePath());
				if (base64str != null && base64str.Length > 0)
				{
					byte[] bytes = GetBytes(base64str);
					MemoryStream stream = new MemoryStream(bytes);

					using (BinaryReader reader = new BinaryReader(stream))
					{
						int version = reader.ReadInt32();
						config.RestoreData(reader, version);
					}
				} else
				{
					config.ResetData();
				}
			}
			// This runs after whichever branch loaded the settings, so the profile is restored
			// under the profileKey just read.
			config.ReloadProfile();
		}

		/// <summary>
		/// Every platform roots under MyDocuments, Linux under the home folder. macOS adds
		/// "Documents/SoManyMe", Linux a hidden ".somanyme" folder, and all others "SoManyMe".
		/// </summary>
		public static String GetRootDirectory()
		{
			var platform = UnityEngine.Application.platform;
			switch (platform)
			{
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
					return Path.Combine(Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments), "Documents/SoManyMe");
				case RuntimePlatform.LinuxPlayer:
					return Path.Combine(Environment.GetFolderPath (Environment.SpecialFolder.UserProfile), ".somanyme");
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
				default:
					return Path.Combine(Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments), "SoManyMe");
			}
		}

		private static String GetPreferencePath()
		{
			return "somanyme.preference";
		}

		/// <summary>
		/// Each profile key gets its own record; key "default" maps to "default.playerprofile",
		/// used both as a file name under the root and as a PlayerPrefs key.
		/// </summary>
		public static String GetProfilePath(string profileKey) {
			return profileKey + ".playerprofile";
		}

		/// <summary>
		/// The profile object is created only on the first call and takes this instance's
		/// profileKey at that point. Later calls reload the same object under the key it already
		/// has, overwriting any unsaved changes in it.
		/// </summary>
		public void ReloadProfile()
		{
			if (profile == null)
			{
				profile = new Profile();
				profile.profileKey = profileKey;
			}
			RestoreProfile(profile);
		}

		/// <summary>
		/// Writes the version stamp 8 before the fields, so RestoreData takes all its newest
		/// branches on the next load; FileMode.Create replaces any previous file.
		/// </summary>
		public void Commit()
		{
			if (SoManyMe.Settings.CanUseFileSystem)
			{
				string root = GetRootDirectory();
				if (!Directory.Exists(root))
				{
					Directory.CreateDirectory(root);
				}
				string path = Path.Combine(root, GetPreferencePath());
				using (BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.Create)))
				{
					writer.Write(8);
					WriteData(writer);
				}
			} else
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (BinaryWriter writer = new BinaryWriter(memoryStream))
					{
						writer.Write(8);
						WriteData(writer);
					}
					// ToArray is read after the writer has been disposed; MemoryStream.ToArray
					// still returns the contents of a closed stream.
					string base64Str = GetString(memoryStream.ToArray());
					PlayerPrefs.SetString(GetPreferencePath(), base64Str);
					PlayerPrefs.Save();
				}
			}
		}

		/// <summary>
		/// Uses the same version-8 framing as Commit, but with the profile's own WriteData. dirty
		/// is cleared only after the record is written, so an exception during the write leaves the
		/// profile marked for saving.
		/// </summary>
		public static void WriteProfile(Profile sender)
		{
			if (SoManyMe.Settings.CanUseFileSystem)
			{
				string root = GetRootDirectory();
				string path = Path.Combine(root, GetProfilePath(sender.profileKey));
				string directory = Path.GetDirectoryName(path);
				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}
				using (BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.Create)))
				{
					writer.Write(8);
					sender.WriteData(writer);
				}
			} else
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (BinaryWriter writer = new BinaryWriter(memoryStream))
					{
						writer.Write(8);
						sender.WriteData(writer);
					}
					string base64Str = GetString(memoryStream.ToArray());
					PlayerPrefs.SetString(GetProfilePath(sender.profileKey), base64Str);
					PlayerPrefs.Save();
				}
			}
			sender.dirty = false;
		}

		/// <summary>
		/// The profile is not reset before RestoreData, so fields an older record lacks keep their
		/// current values. When no record exists, the profile is reset and marked dirty so the next
		/// Profile.Commit writes it out; a loaded profile is marked clean.
		/// </summary>
		public static void RestoreProfile(Profile sender)
		{
			if (SoManyMe.Settings.CanUseFileSystem)
			{
				string root = GetRootDirectory();
				string path = Path.Combine(root, GetProfilePath(sender.profileKey));
				if (File.Exists(path))
				{
					using (BinaryReader reader = new BinaryReader(File.Open(path, FileMode.Open)))
					{
						int version = reader.ReadInt32();
						sender.RestoreData(reader, version);
					}
					sender.dirty = false;
				}
				else
				{
					sender.ResetData();
					sender.dirty = true;
				}
			} else
			{
				string base64str = PlayerPrefs.GetString(GetProfilePath(sender.profileKey));
				if (base64str != null && base64str.Length > 0)
				{
					byte[] bytes = GetBytes(base64str);
					MemoryStream stream = new MemoryStream(bytes);

					using (BinaryReader reader = new BinaryReader(stream))
					{
						int version = reader.ReadInt32();
						sender.RestoreData(reader, version);
					}
					sender.dirty = false;
				} else
				{
					sender.ResetData();
					sender.dirty = true;
				}
			}
		}
	}
}
