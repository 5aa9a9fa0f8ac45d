/*
 * Gives each kind of game object, effect, projectile, NPC and emoticon an integer family code, and
 * maps some of those codes to prefab path strings. Codes are grouped by hundreds: entities and
 * items from 1 to 29, effects in the 100s, weapons and projectiles in the 200s, NPCs in the 300s,
 * emoticons in the 400s, and NOTHING at 1000. GetResourceName takes one of these codes and returns
 * a path under Prefab/, or null for a code that has no case.
 */
using UnityEngine;

public static class Family
{
	/// <summary>
	/// Every value must stay distinct across all groups, because GetResourceName switches on them
	/// and two equal case labels would not compile. Entity codes run from 1 to 29 with no gaps.
	/// </summary>
	public const int FARGO = 1;
	public const int DRAGOLA = 2;
	public const int BOMBER = 3;
	public const int TANKIE = 4;
	public const int SHADOW = 5;
	public const int GHOST = 6;
	public const int JUGGERNAUT = 7;
	public const int BIG_MOON = 8;
	public const int DUFFON = 9;
	public const int DUFFLING = 10;
	public const int BLOCK_STONE = 11;
	public const int SPRING_STONE = 12;
	public const int MOON_STONE = 13;
	public const int BALLOON_STONE = 14;
	public const int FOBAN = 15;
	public const int SHADY_PLANT = 16;
	public const int MOONY_PLANT = 17;
	public const int BREAKABLE_BLOCK = 18;
	public const int TURRET_TANKIE = 19;
	public const int BATTER_DRAGOLA = 20;
	public const int FLAPPY_BOMBER = 21;
	public const int BATTER_BALL = 22;
	public const int FIRE_DRAGOLA = 23;
	public const int BUTTERFLY = 24;
	public const int TRACKER_BUTTERFLY = 25;
	public const int ARMOR_TANKIE = 26;
	public const int UNSTABLE_STONE = 27;
	public const int MAGIC_WAND = 28;
	public const int ETHEREAL_SUIT = 29;

	//Effects
	public const int FX_FARGO_DEAD = 101;
	/// <summary>
	/// Effect codes span 101–124, and their prefab paths use the ZZ- prefix. Codes 105, 106,
	/// 115–118, 120 and 124 have no case in GetResourceName, so they resolve to null.
	/// </summary>
	public const int FX_ROCKET_IMPACT = 102;
	public const int FX_SMOKE_BOMB = 103;
	public const int FX_ROCK_BOMB = 104;
	public const int FX_DOOBLOOM_ROCKET_EXPLODE = 105;
	public const int FX_DOOBLOOM_STAB_EXPLODE = 106;
	public const int FX_EGG_BOMB = 107;
	public const int FX_EGG_BOMB_ISLAND = 108;
	public const int FX_SHOT_EXPLODE = 109;
	public const int FX_FIREWORK = 110;
	public const int FX_WHOOOP = 111;
	public const int FX_MAGIC_POOF = 112;
	public const int FX_HIT = 113;
	public const int FX_SMOKE_PUFF = 114;
	public const int FX_FIREBALL_REFLECT = 115;
	public const int FX_CAVE_EXPLOSION_LARGE = 116;
	public const int FX_CAVE_EXPLOSION_MEDIUM = 117;
	public const int FX_CAVE_EXPLOSION_SMALL = 118;
	public const int FX_UNSTABLE_STONE_BOMB = 119;
	public const int FX_DUFFON_IMPACT = 120;
	public const int FX_FARGO_BUBBLE = 121;
	public const int FX_BALLOON_BOMB = 122;
	public const int FX_BIG_BOMB = 123;
	public const int FX_RESPAWN_SIGNAL = 124; // pool cleared by World.RevertToCheckpoint; no prefab

	//Weapons
	public const int SMALL_ROCKET = 201;
	/// <summary>
	/// Weapon codes span 201–211 and also use ZZ- paths. Only 201, 203, 204, 208 and 209 have a
	/// case, so the rest return null.
	/// </summary>
	public const int DOOMBLOOM_ROCKET = 202;
	public const int COMMANDO_BULLET = 203;
	public const int JUGGERNAUT_ROCKET = 204;
	public const int JUGGERNAUT_CRATE = 205;
	public const int JUGGERNAUT_MISSILE = 206;
	public const int JUGGERNAUT_CABLE = 207;
	public const int BOMBER_ROCKET = 208;
	public const int FOBAN_FIREBALL = 209;
	public const int TANKIE_TURRET_ROCKET = 210;
	public const int GORILLA_ROCKET = 211; // rocket Duffon ignores; no such rocket in this build

	// NPCs
	public const int TROOPER = 301;
	/// <summary>
	/// No NPC code from 301 to 309 has a case in GetResourceName, so each of them returns null
	/// there.
	/// </summary>
	public const int VILLAGER = 302;
	public const int HOUND = 303;
	public const int FLORA = 304;
	public const int COMMANDO = 305;
	public const int BLACKSMITH = 306;
	public const int ADMIRAL = 307;
	public const int SHOPKEEPER = 308;
	public const int WATCHER = 309;

	// Emoticons
	public const int EMOTICON_PANIC = 401;
	/// <summary>
	/// Each emoticon code from 401 to 409 maps to a Prefab/Emoticon-&lt;Name&gt; path.
	/// </summary>
	public const int EMOTICON_ANGRY = 402;
	public const int EMOTICON_ASK = 403;
	public const int EMOTICON_HAPPY = 404;
	public const int EMOTICON_HEART = 405;
	public const int EMOTICON_LIKE = 406;
	public const int EMOTICON_ME = 407;
	public const int EMOTICON_OK = 408;
	public const int EMOTICON_WAIT = 409;

	// Misc
	public const int NOTHING = 1000;

	/// <summary>
	/// For example, GetResourceName(FIRE_DRAGOLA), which is 23, returns "Prefab/Dragola-Fire".
	/// GHOST or NOTHING falls through to null, so a caller has to handle null before using the
	/// path.
	/// </summary>
	public static string GetResourceName(int family)
	{
		switch (family)
		{
			// Entity codes 6–10, 15–20, 22 and 25 have no case here. Variants such as FIRE_DRAGOLA
			// and ARMOR_TANKIE add a hyphenated suffix to the base prefab name.
			case FARGO: return "Prefab/Fargo";
			case SHADOW: return "Prefab/Shadow";
			case BLOCK_STONE: return "Prefab/BlockStone";
			case SPRING_STONE: return "Prefab/SpringStone";
			case MOON_STONE: return "Prefab/MoonStone";
			case BALLOON_STONE: return "Prefab/BalloonStone";
			case UNSTABLE_STONE: return "Prefab/UnstableStone";
			case DRAGOLA: return "Prefab/Dragola";
			case FIRE_DRAGOLA: return "Prefab/Dragola-Fire";
			case BOMBER: return "Prefab/Bomber";
			case FLAPPY_BOMBER: return "Prefab/FlappyBomber";
			case TANKIE: return "Prefab/Tankie";
			case ARMOR_TANKIE: return "Prefab/Tankie-Armor";
			case BUTTERFLY: return "Prefab/Butterfly";
			case MAGIC_WAND: return "Prefab/MagicWand";
			case ETHEREAL_SUIT: return "Prefab/EtherealSuit";

			case FX_FARGO_DEAD: return "Prefab/ZZ-FargoDead";
			case FX_ROCKET_IMPACT: return "Prefab/ZZ-RocketImpact";
			case FX_SMOKE_BOMB: return "Prefab/ZZ-SmokeBomb";
			case FX_ROCK_BOMB: return "Prefab/ZZ-RockBomb";
			case FX_EGG_BOMB: return "Prefab/ZZ-EggBomb";
			case FX_EGG_BOMB_ISLAND: return "Prefab/ZZ-EggBomb-Island";
			case FX_SHOT_EXPLODE: return "Prefab/ZZ-ShotExplode";
			case FX_FIREWORK: return "Prefab/ZZ-Firework";
			case FX_WHOOOP: return "Prefab/ZZ-Whooop";
			case FX_MAGIC_POOF: return "Prefab/ZZ-MagicPoof";
			case FX_HIT: return "Prefab/ZZ-Hit";
			case FX_SMOKE_PUFF: return "Prefab/ZZ-SmokePuff";
			case FX_UNSTABLE_STONE_BOMB: return "Prefab/ZZ-UnstableStoneBomb";
			case FX_FARGO_BUBBLE: return "Prefab/ZZ-FargoBubble";
			case FX_BALLOON_BOMB: return "Prefab/ZZ-BalloonBomb";
			case FX_BIG_BOMB: return "Prefab/ZZ-BigBomb";

			case SMALL_ROCKET: return "Prefab/ZZ-SmallRocket";
			case COMMANDO_BULLET: return "Prefab/ZZ-CommandoBullet";
			case BOMBER_ROCKET: return "Prefab/ZZ-BomberRocket";
			case JUGGERNAUT_ROCKET: return "Prefab/ZZ-JuggernautRocket";
			case FOBAN_FIREBALL: return "Prefab/ZZ-FobanFireBall";

			case EMOTICON_PANIC: return "Prefab/Emoticon-Panic";
			case EMOTICON_ANGRY: return "Prefab/Emoticon-Angry";
			case EMOTICON_ASK: return "Prefab/Emoticon-Ask";
			case EMOTICON_HAPPY: return "Prefab/Emoticon-Happy";
			case EMOTICON_HEART: return "Prefab/Emoticon-Heart";
			case EMOTICON_LIKE: return "Prefab/Emoticon-Like";
			case EMOTICON_ME: return "Prefab/Emoticon-Me";
			case EMOTICON_OK: return "Prefab/Emoticon-Ok";
			case EMOTICON_WAIT: return "Prefab/Emoticon-Wait";
		}
		// Reached for every code without a case above, including all NPCs, NOTHING and integers
		// outside the defined constants.
		return null;
	}
}
