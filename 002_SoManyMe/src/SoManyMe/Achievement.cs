/*
 * Numbers the game's achievements from 1 to 34 within 64 slots. It maps each number to a store key
 * string and to the progress total that number needs, and it turns a typed name back into a
 * number. FindKey relies on GetSteamAchievmentKey: it walks every slot up to GetTotalAchievements
 * and compares the text with each key returned, so a number with no key can never be found by
 * name.
 */
namespace SoManyMe
{
	public static class Achievement
	{
		/// <summary>
		/// ACQUIRED is the top bit of a byte and MASK is the low seven bits, so the pair splits one
		/// byte into a flag and a value from 0 to 127.
		/// </summary>
		public const byte ACQUIRED = 0x80;
		public const byte MASK = 0x7f;

		public const int FIRST_ME = 1;
		public const int CREATE_DRAGOLA = 2;
		public const int BOSS_01 = 3;
		public const int WOODWORD = 4;
		public const int BOSS_02 = 5;
		public const int BOSS_03 = 6;
		public const int BOSS_04 = 7;
		public const int SCORE_FINAL_CHAPTER = 8;
		public const int BOSS_05 = 9;
		public const int SCORE_COLLECT_ME = 10;
		public const int SCORE_COLLECT_COSTUME = 11;
		public const int SCORE_COLLECT_ARTIFACT = 12;
		public const int SCORE_COLLECT_BONUS = 13;
		public const int SCORE_COMPLETION = 14;

		public const int BONUS_ENTER = 15;
		public const int COSTUME_DIFF = 16;

		public const int BIG_MOON = 17;
		public const int FLYING_DRAGOLA = 18;
		public const int FRUIT_DIFF = 19;

		public const int FLYING_NINJA = 20;
		public const int SCORE_BONUS_LIGHT = 21;
		public const int SCORE_STOMP = 22;
		public const int SCORE_BOMBER = 23;
		public const int BONUS_MILLIONAIRE = 24;//dragola money giver
		public const int BONUS_SPIDER_SENSE = 25;//watcher
		public const int BONUS_THE_ONE = 26;//for the one

		public const int BIG_SCORE_DRAGOLA_BATTER = 27;
		/// <summary>
		/// Each private _DATA number takes the slot right after its big-score achievement.
		/// GetSteamAchievmentKey has no case for these, so they map to null and FindKey skips them.
		/// </summary>
		private const int BIG_SCORE_DRAGOLA_BATTER_DATA = 28; //550 total catched

		public const int BIG_SCORE_TANKIE_TURRET = 29;
		private const int BIG_SCORE_TANKIE_TURRET_DATA = 30; //80 destroyed

		public const int BIG_SCORE_FLAPPY_BIRD = 31;
		private const int BIG_SCORE_FLAPPY_BIRD_DATA = 32;

		public const int DREAM_BUILD_PLAY = 33;
		public const int ROYAL_BATTLE = 34; // six royal costumes worn at once (World); no store key

		public static int GetTotalAchievements()
		{
			// FindKey scans slots 1 through this value, so an achievement numbered above 64 could
			// not be found by name.
			return 64; //total 64 space available
		}

		public static string GetSteamAchievmentKey(int achievementKey)
		{
			// Store keys do not always match the constant names: SCORE_FINAL_CHAPTER gives
			// "FINAL_CHAPTER", and the three BONUS_ constants give BONUS_10, BONUS_12 and
			// BONUS_11. Any number without a case, such as 0 or ROYAL_BATTLE, gives null.
			switch(achievementKey)
			{
				case FIRST_ME:
					return "FIRST_ME";

				case CREATE_DRAGOLA:
					return "CREATE_DRAGOLA";

				case BOSS_01:
					return "BOSS_01";

				case WOODWORD:
					return "WOODWORD";

				case BOSS_02:
					return "BOSS_02";

				case BOSS_03:
					return "BOSS_03";

				case BOSS_04:
					return "BOSS_04";

				case SCORE_FINAL_CHAPTER:
					return "FINAL_CHAPTER";

				case BOSS_05:
					return "BOSS_05";

				case SCORE_COLLECT_ME:
					return "COLLECT_ME";
				
				case SCORE_COLLECT_COSTUME:
					return "COLLECT_COSTUME";
								
				case SCORE_COLLECT_ARTIFACT:
					return "COLLECT_ARTIFACT";
				
				case SCORE_COLLECT_BONUS:
					return "COLLECT_BONUS";
				
				case SCORE_COMPLETION:
					return "COMPLETION";
				
				case BONUS_ENTER:
					return "BONUS_ENTER";
				
				case COSTUME_DIFF:
					return "COSTUME_DIFF";
				
				case BIG_MOON:
					return "BIG_MOON";
				
				case FLYING_DRAGOLA:
					return "FLYING_DRAGOLA";
				
				case FRUIT_DIFF:
					return "FRUIT_DIFF";
				
				case FLYING_NINJA:
					return "FLYING_NINJA";
				
				case SCORE_BONUS_LIGHT:
					return "BONUS_LIGHT";
				
				case SCORE_STOMP:
					return "STOMP";
				
				case SCORE_BOMBER:
					return "BOMBER";
				
				case BONUS_MILLIONAIRE:
					return "BONUS_10";
				
				case BONUS_SPIDER_SENSE:
					return "BONUS_12";
				
				case BONUS_THE_ONE:
					return "BONUS_11";
				
				case BIG_SCORE_DRAGOLA_BATTER:
					return "BONUS_13";

				case BIG_SCORE_TANKIE_TURRET:
					return "BONUS_14";

				case BIG_SCORE_FLAPPY_BIRD:
					return "BONUS_15";

				case DREAM_BUILD_PLAY:
					return "DREAM_BUILD_PLAY";

				default:
					return null;
			}
		}

		public static int GetRequiredAchievementScore(int achievementKey)
		{
			// Numbers without a case return 0. Some cases return another constant's value:
			// SCORE_COLLECT_ME and SCORE_COLLECT_BONUS return 30, SCORE_BONUS_LIGHT returns 15,
			// and SCORE_BOMBER returns 10. The two collection totals are read from Costume and
			// Artifact at call time.
			switch(achievementKey)
			{					
				case SCORE_FINAL_CHAPTER:
					return 2;
				
				case SCORE_COLLECT_ME:
					return BIG_SCORE_TANKIE_TURRET_DATA;
				
				case SCORE_COLLECT_COSTUME:
					return Costume.GetTotalPauseCostumes() - 1; //ignore default costume as collected
				
				case SCORE_COLLECT_ARTIFACT:
					return Artifact.GetTotalPauseArtifacts() - 1; //ignore default artifact as collected
				
				case SCORE_COLLECT_BONUS:
					return BIG_SCORE_TANKIE_TURRET_DATA;
				
				case SCORE_BONUS_LIGHT:
					return BONUS_ENTER;
				
				case SCORE_BOMBER:
					return SCORE_COLLECT_ME;
				
				case SCORE_COMPLETION:
					return 100;

				case BIG_SCORE_DRAGOLA_BATTER:
					return 550;
				
				case BIG_SCORE_TANKIE_TURRET:
					return 80;
				
				case BIG_SCORE_FLAPPY_BIRD:
					return 50;

				default:
					return 0; //default
			}
		}

		public static int FindKey(string text)
		{
			// Spaces are removed and case is ignored, but underscores are kept. So "Bonus_10"
			// matches 24 and "first_me" matches 1, while "First Me" matches nothing. A null text
			// throws here.
			string key = text.Replace(" ", string.Empty).ToLower();

			int total = GetTotalAchievements();

			for(int i=1;i<=total;i++)
			{
				string lp = GetSteamAchievmentKey(i);

				if(lp == null)
					continue;

				if(key == lp.ToLower())
				{
					return i;
				}
			}

			// 0 means no match; no achievement uses that number.
			return 0;
		}
	}
}
