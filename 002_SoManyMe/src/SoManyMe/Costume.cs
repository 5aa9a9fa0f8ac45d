/*
 * Maps integer costume keys to resource names, localized display names, sprite offsets, and shop
 * or pause-menu slots. Keys 1 to 44 form one contiguous catalogue, and 0 is the not-found value.
 * Most lookups are switches over those keys. GetKey turns an exact resource name back into its
 * key, and FindKey does the same for text with other casing or spaces. The byte constants at the
 * top are state bit flags, ASSET masks a key out of a packed value, and GetShopCostumeKey and
 * GetPauseCostumeKey turn menu slot indexes into keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoManyMe
{
	public static class Costume
	{
		/// <summary>
		/// The flags are the powers of two 1, 2, 8, 16, 32 and 64, so several can be combined in
		/// one byte with |. NOT_FOUND (0) also serves as the no-key result of GetKey, FindKey and
		/// GetPauseCostumeKey.
		/// </summary>
		public const byte NOT_FOUND = 0;
		public const byte READ = 1;
		public const byte IN_INVENTORY = 2;
		public const byte IN_SHOP = 8;
		public const byte IN_BLACKSMITH = 16;
		public const byte HAS_PURCHASED = 32;
		public const byte HAS_FORGED = 64;
		/// <summary>
		/// ACQUIRED has the same value as IN_INVENTORY, so testing (state &amp; ACQUIRED) != 0 is
		/// true exactly when the IN_INVENTORY bit is set.
		/// </summary>
		public const byte ACQUIRED = 2;
		/// <summary>Low 10 bits of a costume pool key (World.SpawnCostume packs the jelly above).</summary>
		public const int ASSET = 0x3FF;

		/// <summary>
		/// Keys start at 1 because 0 is NOT_FOUND. They must stay at or below 1023 to survive the
		/// ASSET mask; for example, 0x80B &amp; 0x3FF gives 11, which is FEZ.
		/// </summary>
		public const int DAVE = 1;
		public const int AFRO = 2;
		public const int ANGEL = 3;
		public const int BEAR = 4;
		public const int CAT = 5;
		public const int CLOUD9 = 6;
		public const int CUTE = 7;
		public const int DARUMA = 8;
		public const int DEMON = 9;
		public const int DINO = 10;
		public const int FEZ = 11;
		public const int FROGGY = 12;
		public const int METAL = 13;
		public const int MINER = 14;
		public const int MONKEY = 15;
		public const int MUMMY = 16;
		public const int MUSHROOM = 17;
		public const int NERD = 18;
		public const int NINJA = 19;
		public const int PANDA = 20;
		public const int PIKEMAN = 21;
		public const int PIRATE = 22;
		public const int PIXEL = 23;
		public const int PURPLE = 24;
		public const int RABBIT = 25;
		public const int ROCK = 26;
		public const int SIR = 27;
		public const int SUCKER = 28;
		public const int TECHNO = 29;
		public const int TWEETER = 30;
		public const int WIZARD = 31;
		public const int FRANKEN = 32;
		public const int FLOWER = 33;
		public const int ASIMOV = 34;
		public const int ARES = 35;
		public const int MATTER = 36;
		public const int DUST = 37;
		public const int MOON = 38;
		public const int SAMURAI = 39;
		public const int WEAPON = 40;
		public const int FLYINGHAWK = 41;
		public const int TANKO = 42;
		public const int GRIMM = 43;
		public const int HUNTER = 44;
		// Royal costumes checked by World's RoyalBattle achievement; not in this build's catalogue
		// (past GetTotalCostumes), so no Fargo can wear them yet.
		public const int ARZEL = 45, TESTU = 46, TERASU = 47, MIMI = 48, PAINA = 49, NOA = 50;

		static Dictionary<string, int> costumeCodes;

		/// <summary>
		/// Returns 44, and FindKey uses it as the inclusive upper bound of its scan. A key above it
		/// is therefore never matched there.
		/// </summary>
		public static int GetTotalCostumes()
		{
			return HUNTER; // hard coded to avoid issues with how this works!
		}

		#region Tools
		/// <summary>
		/// Matches exactly and case-sensitively against the names GetResourceName(int) returns, so
		/// GetKey(GetResourceName(k)) == k for every k from 1 to 44. Input such as "cat",
		/// "Cat-Blue" or a royal name gives NOT_FOUND.
		/// </summary>
		public static int GetKey(string resourceName)
		{
			switch (resourceName)
			{
				case "Dave": return DAVE;
				case "Afro": return AFRO;
				case "Angel": return ANGEL;
				case "Bear": return BEAR;
				case "Cat": return CAT;
				case "Cloud9": return CLOUD9;
				case "Cute": return CUTE;
				case "Daruma": return DARUMA;
				case "Demon": return DEMON;
				case "Dino": return DINO;
				case "Fez": return FEZ;
				case "Franken": return FRANKEN;
				case "Froggy": return FROGGY;
				case "Metal": return METAL;
				case "Miner": return MINER;
				case "Monkey": return MONKEY;
				case "Mummy": return MUMMY;
				case "Mushroom": return MUSHROOM;
				case "Nerd": return NERD;
				case "Ninja": return NINJA;
				case "Panda": return PANDA;
				case "Pikeman": return PIKEMAN;
				case "Pirate": return PIRATE;
				case "Pixel": return PIXEL;
				case "Purple": return PURPLE;
				case "Rabbit": return RABBIT;
				case "Rock": return ROCK;
				case "Sir": return SIR;
				case "Sucker": return SUCKER;
				case "Techno": return TECHNO;
				case "Tweeter": return TWEETER;
				case "Wizard": return WIZARD;
				case "Asimov": return ASIMOV;
				case "Flower": return FLOWER;
				case "Ares": return ARES;
				case "Matter": return MATTER;
				case "Dust": return DUST;
				case "Moon": return MOON;
				case "Samurai": return SAMURAI;
				case "Weapon": return WEAPON;
				case "FlyingHawk": return FLYINGHAWK;
				case "Tanko": return TANKO;
				case "Grimm": return GRIMM;
				case "Hunter": return HUNTER;
				default: return NOT_FOUND;
			}
		}

		/// <summary>
		/// Builds a coloured variant name from the base name: jelly 1, 2 and 3 append -Red, -Yellow
		/// and -Blue, and jelly 4 selects the Static/ version. For CAT, jelly 3 gives "Cat-Blue"
		/// and jelly 4 gives "Static/Cat-Static". Any other jelly value, 0 included, gives the
		/// plain "Cat".
		/// </summary>
		public static string GetResourceName(int key, int jelly)
		{
			switch (jelly)
			{
				case 3: return string.Format("{0}-Blue", GetResourceName(key));
				case 2: return string.Format("{0}-Yellow", GetResourceName(key));
				case 1: return string.Format("{0}-Red", GetResourceName(key));
				case 4: return string.Format("Static/{0}-Static", GetResourceName(key));
			}
			return GetResourceName(key);
		}

		/// <summary>
		/// NOT_FOUND and DAVE both yield "Dave", so a key of 0 still resolves to a real costume
		/// name.
		/// </summary>
		public static string GetResourceName(int key)
		{
			switch (key)
			{
				case NOT_FOUND: return "Dave";
				case DAVE: return "Dave";
				case AFRO: return "Afro";
				case ANGEL: return "Angel";
				case BEAR: return "Bear";
				case CAT: return "Cat";
				case CLOUD9: return "Cloud9";
				case CUTE: return "Cute";
				case DARUMA: return "Daruma";
				case DEMON: return "Demon";
				case DINO: return "Dino";
				case FEZ: return "Fez";
				case FRANKEN: return "Franken";
				case FROGGY: return "Froggy";
				case METAL: return "Metal";
				case MINER: return "Miner";
				case MONKEY: return "Monkey";
				case MUMMY: return "Mummy";
				case MUSHROOM: return "Mushroom";
				case NERD: return "Nerd";
				case NINJA: return "Ninja";
				case PANDA: return "Panda";
				case PIKEMAN: return "Pikeman";
				case PIRATE: return "Pirate";
				case PIXEL: return "Pixel";
				case PURPLE: return "Purple";
				case RABBIT: return "Rabbit";
				case ROCK: return "Rock";
				case SIR: return "Sir";
				case SUCKER: return "Sucker";
				case TECHNO: return "Techno";
				case TWEETER: return "Tweeter";
				case WIZARD: return "Wizard";
				case ASIMOV: return "Asimov";
				case FLOWER: return "Flower";
				case ARES: return "Ares";
				case MATTER: return "Matter";
				case DUST: return "Dust";
				case MOON: return "Moon";
				case SAMURAI: return "Samurai";
				case WEAPON: return "Weapon";
				case FLYINGHAWK: return "FlyingHawk";
				case TANKO: return "Tanko";
				case GRIMM: return "Grimm";
				case HUNTER: return "Hunter";
			}
			// Reached for every key without a case above, including the royal keys 45–50, and the
			// name then comes from Character.
			return Character.GetCostumeResourceName(key);
		}

		/// <summary>
		/// Removes spaces and lowercases the text, then compares it with each lowercased resource
		/// name from key 1 upward, returning the first match. For example, "Flying Hawk" becomes
		/// "flyinghawk" and returns 41. The display name "Jelly Cat" becomes "jellycat" and returns
		/// NOT_FOUND, because only resource names are compared. text must not be null.
		/// </summary>
		public static int FindKey(string text)
		{
			string compressed = text.Replace(" ", string.Empty).ToLower();
			int totalCostumes = GetTotalCostumes();
			// Starting at 1 matters: key 0 also resolves to "Dave", so a scan from 0 would return
			// NOT_FOUND for "dave" instead of DAVE.
			for (int i = 1; i <= totalCostumes; ++i)
			{
				if (compressed == GetResourceName(i).ToLower()) return i;
			}
			return NOT_FOUND;
		}

		/// <summary>
		/// Display strings go through Localized.Text, and 0 and DAVE share "Filo". Any key outside
		/// 0–44, the royal keys included, returns null rather than a string.
		/// </summary>
		public static string GetName(int key)
		{
			switch (key)
			{
				case NOT_FOUND:
				case DAVE:
					return Localized.Text("Filo");
				case AFRO: return Localized.Text("Afro Filo");
				case ANGEL: return Localized.Text("Angel Wing");
				case BEAR: return Localized.Text("Grizzly Bear");
				case CAT: return Localized.Text("Jelly Cat");
				case CLOUD9: return Localized.Text("Cloud9 Suit");
				case CUTE: return Localized.Text("Ferret Trick");
				case DARUMA: return Localized.Text("Darumasan");
				case DEMON: return Localized.Text("Demonic Possesion");
				case DINO: return Localized.Text("Stackosaurus");
				case FEZ: return Localized.Text("Fez Hat");
				case FRANKEN: return Localized.Text("Mr. Franky");
				case FROGGY: return Localized.Text("Mr. Amazing");
				case METAL: return Localized.Text("Metal Skin");
				case MINER: return Localized.Text("Miner Goggles");
				case MONKEY: return Localized.Text("Monkey Magic");
				case MUMMY: return Localized.Text("Mummamiya");
				case MUSHROOM: return Localized.Text("Mushroom Head");
				case NERD: return Localized.Text("Dexter Jr.");
				case NINJA: return Localized.Text("Nin Nin Nin");
				case PANDA: return Localized.Text("Little Panda");
				case PIKEMAN: return Localized.Text("Pikeman Commander");
				case PIRATE: return Localized.Text("Pirate of Xio");
				case PIXEL: return Localized.Text("Pixel Perfect");
				case PURPLE: return Localized.Text("Purple Mouth");
				case RABBIT: return Localized.Text("Pinky Rabbit");
				case ROCK: return Localized.Text("Rock Skin");
				case SIR: return Localized.Text("Like A Sir");
				case SUCKER: return Localized.Text("Baby Blink");
				case TECHNO: return Localized.Text("Techno Skin");
				case TWEETER: return Localized.Text("Green Bird");
				case WIZARD: return Localized.Text("White Wizard");
				case ASIMOV: return Localized.Text("Asimov's Wig");
				case FLOWER: return Localized.Text("Flower Head");
				case ARES: return Localized.Text("A.R.E.S. Helmet");
				case MATTER: return Localized.Text("Tetro Me");
				case DUST: return Localized.Text("Ahrah Wielder");
				case MOON: return Localized.Text("Lumi");
				case SAMURAI: return Localized.Text("Dead Samurai Dishwasher");
				case WEAPON: return Localized.Text("Weapon Of Choice");
				case FLYINGHAWK: return Localized.Text("Flying Hawk Native Mask");
				case TANKO: return Localized.Text("Tiny Tanko");
				case GRIMM: return Localized.Text("gRIMM");
				case HUNTER: return Localized.Text("Akaneiro");
				default: return null;
			}
		}
		#endregion

		#region Sprites
		/// <summary>
		/// Sprite names equal the base resource name with no jelly suffix, so they keep its
		/// 0-to-"Dave" mapping and its Character fallback.
		/// </summary>
		public static string GetSpriteName(int costumeKey)
		{
			return GetResourceName(costumeKey);
		}

		/// <summary>
		/// Costumes without a case, and key 0, get Vector3.zero. DUST is the only costume with a
		/// vertical shift, and z is always 0 because the two-argument Vector3 constructor sets it
		/// to zero.
		/// </summary>
		public static Vector3 GetSpriteOffset(int costumeKey)
		{
			switch (costumeKey)
			{
				case TWEETER: return new Vector3(-4, 0);
				case SIR: return new Vector3(5, 0);
				case ANGEL: return new Vector3(-4, 0);
				case DINO: return new Vector3(-11, 0);
				case PIRATE: return new Vector3(2, 0);
				case MONKEY: return new Vector3(-2, 0);
				case ASIMOV: return new Vector3(-9, 0);
				case WIZARD: return new Vector3(-3, 0);
				case PIKEMAN: return new Vector3(12, 0);
				case ROCK: return new Vector3(1, 0);
				case NERD: return new Vector3(3, 0);
				case CAT: return new Vector3(3, 0);
				case DEMON: return new Vector3(3, 0);
				case NINJA: return new Vector3(-4, 0);
				case AFRO: return new Vector3(-4, 0);
				case MINER: return new Vector3(2, 0);
				case MATTER: return new Vector3(11, 0);
				case DUST: return new Vector3(-16, -6);
				case MOON: return new Vector3(-22, 0);
				case WEAPON: return new Vector3(-10, 0);
				case FLYINGHAWK: return new Vector3(-10, 0);
				case TANKO: return new Vector3(10, 0);
				case GRIMM: return new Vector3(3, 0);
				case HUNTER: return new Vector3(7, 0);
			}
			return Vector3.zero;
		}
		#endregion

		#region Costume shop
		/// <summary>
		/// Covers exactly the ten keys that GetShopCostumeKey can return. Any other key gets
		/// string.Empty, not null.
		/// </summary>
		public static string GetShopDescription(int key, byte shop)
		{
			switch (key)
			{
				case PANDA: return Localized.Text("Panda! Panda!");
				case PIRATE: return Localized.Text("Me's a Pirate.");
				case FLOWER: return Localized.Text("Flower Head.");
				case MUSHROOM: return Localized.Text("Mushroom Head");
				case BEAR: return Localized.Text("Bravely Bear");
				case MONKEY: return Localized.Text("Monkey Magic");
				case PIKEMAN: return Localized.Text("Pikeman");
				case RABBIT: return Localized.Text("Pinky Rabbit");
				case PIXEL: return Localized.Text("Pixel Perfect");
				case FLYINGHAWK: return Localized.Text("This mask can help you commune with nature and hear the Whispering of the Willows");
				default: return string.Empty;
			}
		}

		/// <summary>
		/// Shop names are the ordinary display names, so a 0 from an out-of-range shop slot shows
		/// as "Filo".
		/// </summary>
		public static string GetShopName(int key, byte shop)
		{
			return GetName(key);
		}

		/// <summary>
		/// Translates shop slots 0–9 into costume keys. A slot outside that range returns 0, which
		/// equals NOT_FOUND.
		/// </summary>
		public static int GetShopCostumeKey(int displayKey)
		{
			switch (displayKey)
			{
				case 0: return PANDA;
				case 1: return PIRATE;
				case 2: return FLOWER;
				case 3: return MUSHROOM;
				case 4: return BEAR;
				case 5: return MONKEY;
				case 6: return PIKEMAN;
				case 7: return RABBIT;
				case 8: return PIXEL;
				case 9: return FLYINGHAWK;
			}
			return 0;
		}

		/// <summary>
		/// FLYINGHAWK costs 3, and every other key costs 2, listed or not, because the default also
		/// returns 2.
		/// </summary>
		public static int GetShopPrice(int costumeKey, byte shopId)
		{
			switch (costumeKey)
			{
				case PANDA: return 2;
				case PIRATE: return 2;
				case FLOWER: return 2;
				case MUSHROOM: return 2;
				case BEAR: return 2;
				case MONKEY: return 2;
				case PIKEMAN: return 2;
				case RABBIT: return 2;
				case PIXEL: return 2;
				case FLYINGHAWK: return 3;
				default: return 2;
			}
		}

		public static int GetTotalShopCostumes()
		{
			// DINO is used for its value, 10, which equals the number of shop slots (0–9) that
			// GetShopCostumeKey maps. Dino itself is not one of them.
			return DINO;	// hard coded to avoid issues with how this works!
		}

		public static int GetTotalPauseCostumes()
		{
			// GRIMM is used for its value, 43, which equals the number of pause slots (0–42) in
			// GetPauseCostumeKey.
			return GRIMM;	// hard coded to avoid issues with how this works!
		}

		/// <summary>
		/// Pause-menu order differs from key order. Slots 0–42 cover every key from 1 to 44 except
		/// CAT, each once, and any other slot returns NOT_FOUND.
		/// </summary>
		public static int GetPauseCostumeKey(int displayKey)
		{
			switch (displayKey)
			{
				case 0: return DAVE;
				case 1: return CUTE;
				case 2: return PURPLE;
				case 3: return MUSHROOM;
				case 4: return SUCKER;
				case 5: return FEZ;
				case 6: return MOON;
				case 7: return AFRO;
				case 8: return MINER;
				case 9: return ASIMOV;
				case 10: return CLOUD9;
				case 11: return SIR;
				case 12: return WIZARD;
				case 13: return PIRATE;
				case 14: return ANGEL;
				case 15: return FLYINGHAWK;
				case 16: return NERD;
				case 17: return TECHNO;
				case 18: return PIXEL;
				case 19: return WEAPON;
				case 20: return ARES;
				case 21: return METAL;
				case 22: return ROCK;
				case 23: return MATTER;
				case 24: return DINO;
				case 25: return TANKO;
				case 26: return TWEETER;
				case 27: return FLOWER;
				case 28: return RABBIT;
				case 29: return FROGGY;
				case 30: return MONKEY;
				case 31: return BEAR;
				case 32: return PANDA;
				case 33: return PIKEMAN;
				case 34: return NINJA;
				case 35: return DUST;
				case 36: return DARUMA;
				case 37: return FRANKEN;
				case 38: return MUMMY;
				case 39: return DEMON;
				case 40: return GRIMM;
				case 41: return HUNTER;
				case 42: return SAMURAI;
			}
			return NOT_FOUND;
		}
		#endregion
	}
}
