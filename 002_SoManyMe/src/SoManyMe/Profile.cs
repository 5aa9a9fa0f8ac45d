/*
 * Keeps one player's save state: coin totals, minigame scores, lumos-pole and secret-coin
 * bitmasks, and six BytesStorage tables of per-key status bytes for artifacts, costumes, stories,
 * levels, character costumes and achievements. Every mutator that changes stored data sets dirty;
 * Commit hands the profile to Preference.WriteProfile only while dirty is set, and Revert reloads
 * it through Preference.RestoreProfile. WriteData and RestoreData define the stored layout and
 * list fields in the same order, with RestoreData skipping fields by version. GetProgress and the
 * Count methods read the packed level bits to compute completion, and achievement updates are
 * stored locally and also forwarded to SteamGameObject.
 */
using UnityEngine;
using System.IO;

namespace SoManyMe
{
	public class Profile
	{
		/// <summary>
		/// Bit layout of one level byte: bit 0 is unlocked, bits 1 to 3 are the three friends, and
		/// bits 4 to 7 are the four coins. Chapter keys use the same table, holding
		/// FLAG_READ_CHAPTER and a leader index in the low six bits.
		/// </summary>
		private const byte FLAG_READ_CHAPTER	= 0x40;
		private const byte FLAG_UNLOCK			= 0x01;
		private const byte FLAG_EARN_FRIEND		= 0x02;
		private const byte FLAG_EARN_FRIEND_2	= 0x04;
		private const byte FLAG_EARN_FRIEND_3	= 0x08;
		private const byte FLAG_EARN_COIN		= 0x10;
		private const byte FLAG_EARN_COIN_2		= 0x20;
		private const byte FLAG_EARN_COIN_3		= 0x40;
		private const byte FLAG_EARN_COIN_4		= 0x80;

		public int coins;
		public int earnedCoins;
		public int secretCoins;
		public int lastLevelKey;
		public int selectedArtifact;
		public string profileKey;

		private BytesStorage mArtifacts;
		private BytesStorage mCostumes;
		private BytesStorage mStories;
		private BytesStorage mLevels;
		private BytesStorage mCharacterCostumes;
		private BytesStorage mAchievements;
		public int bestTankieTurretScore;
		public int bestFlappyBomberScore;
		public int bestDragolaBatterScore;
		public int previousTankieTurretScore;
		public int previousFlappyBomberScore;
		public int previousDragolaBatterScore;
		public int lumosPoles;
		/// <summary>
		/// Every mutator that changes stored data sets this. Commit writes only while it is true,
		/// and Preference clears it after writing or loading a record.
		/// </summary>
		public bool dirty;

		/// <summary>
		/// Copied from coins at the end of RestoreData and zeroed by ResetData; nothing else here
		/// changes it, and it is not saved.
		/// </summary>
		public int shownCoins;

		public Profile()
		{
			coins = 0;
			earnedCoins = 0;
			lastLevelKey = 0;
			selectedArtifact = 0;
			secretCoins = 0;

			// Table sizes come from the other types' totals; the artifact, costume and achievement
			// tables each get one extra slot.
			mArtifacts = new BytesStorage(Artifact.GetTotalArtifacts()+1);
			mCostumes = new BytesStorage(Costume.GetTotalCostumes()+1);
			mStories = new BytesStorage(Story.GetTotalStories());
			mLevels = new BytesStorage(Level.GetTotalBytes());
			mCharacterCostumes = new BytesStorage(Character.GetTotalCharacters());
			mAchievements = new BytesStorage(Achievement.GetTotalAchievements()+1);
		}

		/// <summary>
		/// Returns a completion percentage from seven weighted parts whose weights sum to 100:
		/// stories 10, levels 20, friends 12, costumes 12, coins 14, craftedArtifacts 12 and
		/// modArtifacts 20. For example, 5 stories and 35 unlocked levels alone give 10 + 20 = 30.
		/// </summary>
		public float GetProgress()
		{
			int stories = 0;
			if (HasEarnStory(Story.DEFEAT_DOOMBLOOM)) { stories++; }
			if (HasEarnStory(Story.JUGGERNAUT_FLEE)) { stories++; }
			if (HasEarnStory(Story.DEFEAT_JUGGERNAUT)) { stories++; }
			if (HasEarnStory(Story.DEFEAT_DUFFON)) { stories++; }
			if (HasEarnStory(Story.SAFE_AND_SOUND)) { stories++; }

			int levels = 0;
			if (HasUnlockedLevel(Level.LVL_PRELUDE)) { levels++; }

			if (HasUnlockedLevel(Level.LVL_1_1)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_1_2)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_1_3)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_1_4)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_1_5)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_1_6)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_1_7)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_1_8)) { levels++; }

			if (HasUnlockedLevel(Level.LVL_2_1)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_2_2)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_2_3)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_2_4)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_2_5)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_2_6)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_2_7)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_2_8)) { levels++; }

			if (HasUnlockedLevel(Level.LVL_3_1)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_3_2)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_3_3)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_3_4)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_3_5)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_3_6)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_3_7)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_3_8)) { levels++; }

			if (HasUnlockedLevel(Level.LVL_4_1)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_4_2)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_4_3)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_4_4)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_4_5)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_4_6)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_4_7)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_4_8)) { levels++; }

			if (HasUnlockedLevel(Level.LVL_5_1)) { levels++; }
			if (HasUnlockedLevel(Level.LVL_5_8)) { levels++; }

			int pauseArtifactCount = Artifact.GetTotalPauseArtifacts();
			int craftedArtifacts = 0;
			int modArtifacts = 0;

			byte modflags = 66;
			byte craftflags = 18;

			// An artifact counts toward modArtifacts if its status has any bit of modflags, and
			// toward craftedArtifacts if it has any bit of craftflags; one artifact can count
			// toward both.
			for (int i = pauseArtifactCount - 1; i >= 0; i--)
			{
				int artifactKey = Artifact.GetPauseArtifactKey(i);
				int status = GetArtifactStatus(artifactKey);

				if ((status & modflags) > 0) { modArtifacts++; }
				if ((status & craftflags) > 0) { craftedArtifacts++; }
			}

			int costumes = CountAcquiredCostumes();

			int chapterStars = 0;
			int chapterCoins = 0;
			// Chapters are keyed 10, 20, 30, 40 and 50, and their levels are the keys that follow:
			// eight per chapter, but two for chapter 50. That gives 11 to 18 and so on up to 51
			// and 52, 34 levels in all, each worth up to three friends and four coins.
			for (int chapterKey = 10; chapterKey <= 50; chapterKey += 10)
			{
				int levelCount = (chapterKey < 50) ? 8 : 2;
				for (int levelKey = chapterKey + levelCount; levelKey > chapterKey; levelKey--)
				{
					chapterStars += CountAcquiredLevelFriends(levelKey);
					chapterCoins += CountAcquiredLevelCoins(levelKey);
				}
			}
			chapterCoins += CountAcquiredBonusCoins();
			chapterCoins += CountAcquiredSecretCoins();

			// luckyTouch equals the number of costume indexes CountAcquiredCostumes visits, since
			// it skips index 0. mostCoins is 52 plus the 7 secret coins, so 59.
			int luckyTouch = Costume.GetTotalPauseCostumes() - 1;
			int mostCoins = 52 + GetTotalSecretCoins();

			// Meeting every target returns exactly 100. Otherwise each part is its count times its
			// weight over its target; for example, 15 friends give 15 × 12 / 30 = 6.
			if ((stories >= 5) && (levels >= 35) && (chapterStars >= 30) && (chapterCoins >= mostCoins) && (costumes >= luckyTouch) && (craftedArtifacts >= pauseArtifactCount) && (modArtifacts >= pauseArtifactCount)) { return 100.0f; }
			return (stories * 10.0f / 5.0f) + (levels * 20.0f / 35.0f) + (chapterStars * 12.0f / 30.0f) + (costumes * 12.0f / luckyTouch) + (chapterCoins * 14.0f / mostCoins) + (craftedArtifacts * 12.0f / pauseArtifactCount) + (modArtifacts * 20.0f / pauseArtifactCount);
		}

		public void ResetAchievements()
		{
			dirty = true;
			mAchievements.ResetData();
		}

		public void ResetStory()
		{
			dirty = true;
			mStories.ResetData();
		}

		/// <summary>
		/// Clears the counters, scores, bitmasks and all six tables; earnedCoins is not touched.
		/// </summary>
		public void ResetData()
		{
			dirty = true;
			coins = 0;
			lastLevelKey = 0;
			shownCoins = 0;
			selectedArtifact = 0;
			bestTankieTurretScore = 0;
			bestFlappyBomberScore = 0;
			bestDragolaBatterScore = 0;
			previousTankieTurretScore = 0;
			previousFlappyBomberScore = 0;
			previousDragolaBatterScore = 0;
			lumosPoles = 0;
			secretCoins = 0;
			mArtifacts.ResetData();
			mCostumes.ResetData();
			mStories.ResetData();
			mLevels.ResetData();
			mCharacterCostumes.ResetData();
			mAchievements.ResetData();
		}

		/// <summary>
		/// Skips the write when nothing has changed since the last load or save.
		/// </summary>
		public void Commit()
		{
			if (!dirty) { return; }

			Preference.WriteProfile(this);
		}

		/// <summary>
		/// Discards in-memory changes by reloading from storage; if no record exists, the profile
		/// is reset and marked dirty instead.
		/// </summary>
		public void Revert()
		{
			Preference.RestoreProfile(this);
		}

		/// <summary>
		/// The field order must match RestoreData for the newest version; Preference writes the
		/// version number before this.
		/// </summary>
		public void WriteData(BinaryWriter writer)
		{
			writer.Write(coins);
			writer.Write(earnedCoins);
			writer.Write(lastLevelKey);
			writer.Write(selectedArtifact);
			mArtifacts.WriteData(writer);
			mCostumes.WriteData(writer);
			mStories.WriteData(writer);
			mLevels.WriteData(writer);
			mCharacterCostumes.WriteData(writer);
			writer.Write(bestTankieTurretScore);
			writer.Write(bestFlappyBomberScore);
			writer.Write(bestDragolaBatterScore);
			writer.Write(previousTankieTurretScore);
			writer.Write(previousFlappyBomberScore);
			writer.Write(previousDragolaBatterScore);
			writer.Write(lumosPoles);
			mAchievements.WriteData(writer);
			writer.Write(secretCoins);
		}

		/// <summary>
		/// Each version check guards a field added in that version. Fields skipped for an older
		/// record keep whatever value the object already had, because no reset happens first:
		/// earnedCoins below version 3, selectedArtifact below 2, the previous scores below 5 and
		/// the achievements table below 6.
		/// </summary>
		public void RestoreData(BinaryReader reader, int version)
		{
			coins = reader.ReadInt32();
			if (version >= 3)
			{
				earnedCoins = reader.ReadInt32();
			}
			lastLevelKey = reader.ReadInt32();
			if (version >= 2)
			{
				selectedArtifact = reader.ReadInt32();
			}
			mArtifacts.RestoreData(reader, version);
			mCostumes.RestoreData(reader, version);
			mStories.RestoreData(reader, version);
			mLevels.RestoreData(reader, version);
			mCharacterCostumes.RestoreData(reader, version);
			if (version >= 5)
			{
				bestTankieTurretScore = reader.ReadInt32();
				bestFlappyBomberScore = reader.ReadInt32();
				bestDragolaBatterScore = reader.ReadInt32();
				previousTankieTurretScore = reader.ReadInt32();
				previousFlappyBomberScore = reader.ReadInt32();
				previousDragolaBatterScore = reader.ReadInt32();
			}
			else
			{
				bestTankieTurretScore = 0;
				bestFlappyBomberScore = 0;
				bestDragolaBatterScore = 0;
			}
			if (version >= 6)
			{
				lumosPoles = reader.ReadInt32();
				mAchievements.RestoreData(reader, version);
			}
			else
			{
				lumosPoles = 0;
			}
			if (version >= 7)
			{
				secretCoins = reader.ReadInt32();
			}
			else
			{
				secretCoins = 0;
			}
			shownCoins = coins;
		}

		/// <summary>
		/// Positive amounts also add to earnedCoins. If the wallet artifact has none of the
		/// ACQUIRED bits, its status is set to IN_INVENTORY. Negative amounts only lower coins, and
		/// the profile becomes dirty in every case, even for zero.
		/// </summary>
		public void AddCoins(int value)
		{
			if (value > 0)
			{
				if ((GetArtifactStatus(Artifact.WALLET) & Artifact.ACQUIRED) <= 0)
				{
					SetArtifactStatus(Artifact.WALLET, Artifact.IN_INVENTORY);
				}
				earnedCoins += value;
			}
			coins += value;
			dirty = true;
		}

		public void SetLastLevelKey(int level)
		{
			if (lastLevelKey == level) { return; }
			lastLevelKey = level;
			dirty = true;
		}

		/// <summary>
		/// Only the low 10 bits of the key select the slot, so keys 0x401 and 1 share one status.
		/// </summary>
		public byte GetArtifactStatus(int artifactKey)
		{
			return mArtifacts.GetValue(artifactKey & 0x3ff);
		}

		public bool Mod(int artifactKey)
		{
			return (GetArtifactStatus(artifactKey) & Artifact.IN_INVENTORY_ON) == Artifact.IN_INVENTORY_ON;
		}

		public int CountCraftedArtifacts()
		{
			int pauseArtifactCount = Artifact.GetTotalPauseArtifacts();
			int craftedArtifacts = 0;

			byte craftflags = 66;

			for (int i = pauseArtifactCount - 1; i >= 0; i--)
			{
				int artifactKey = Artifact.GetPauseArtifactKey(i);
				int status = GetArtifactStatus(artifactKey);

				if ((status & craftflags) > 0) { craftedArtifacts++; }
			}

			return craftedArtifacts;
		}

		/// <summary>
		/// Applies the same 10-bit mask as GetArtifactStatus, so reads and writes address the same
		/// slot.
		/// </summary>
		public bool SetArtifactStatus(int artifactKey, byte status)
		{
			artifactKey &= 0x3ff;
			if (mArtifacts.SetValue(artifactKey, status))
			{
				dirty = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only shop values 16 and 8 do anything: 16 is added unless HAS_FORGED is already set, and
		/// 8 unless HAS_PURCHASED is. An artifact already IN_INVENTORY, or any other shop value,
		/// returns false. The shop value is ORed into the existing status, keeping its other bits.
		/// </summary>
		public bool MakeArtifactPurchasableAt(int artifactKey, byte shop)
		{
			byte status = GetArtifactStatus(artifactKey);
			if ((status & Artifact.IN_INVENTORY) > 0) { return false; }
			if (shop == 16)
			{
				if ((status & Artifact.HAS_FORGED) == 0)
				{
					status |= shop;
					return SetArtifactStatus(artifactKey, status);
				}
			}
			else if (shop == 8)
			{
				if ((status & Artifact.HAS_PURCHASED) == 0)
				{
					status |= shop;
					return SetArtifactStatus(artifactKey, status);
				}
			}
			return false;
		}

		/// <summary>
		/// Follows the same rules as MakeArtifactPurchasableAt, applied to the costume table with
		/// Costume's flags.
		/// </summary>
		public bool MakeCostumePurchasableAt(int costumeKey, byte shop)
		{
			byte status = GetCostumeStatus(costumeKey);
			if ((status & Costume.IN_INVENTORY) > 0) { return false; }
			if (shop == 16)
			{
				if ((status & Costume.HAS_FORGED) == 0)
				{
					status |= shop;
					return SetCostumeStatus(costumeKey, status);
				}
			}
			else if (shop == 8)
			{
				if ((status & Costume.HAS_PURCHASED) == 0)
				{
					status |= shop;
					return SetCostumeStatus(costumeKey, status);
				}
			}
			return false;
		}

		public byte GetCostumeStatus(int costumeKey)
		{
			return mCostumes.GetValue(costumeKey);
		}

		public bool SetCostumeStatus(int costumeKey, byte status)
		{
			if (mCostumes.SetValue(costumeKey, status))
			{
				dirty = true;
				return true;
			}
			return false;
		}

		public byte GetStory(int story)
		{
			return mStories.GetValue(story);
		}

		public bool SetStory(int story, byte value)
		{
			if (mStories.SetValue(story, value))
			{
				dirty = true;
				return true;
			}
			return false;
		}

		public bool HasEarnStory(int story)
		{
			return GetStory(story) > 0;
		}

		/// <summary>
		/// Any non-zero story value counts as earned, and earning stores 1. The call returns false
		/// when the value was already stored as 1.
		/// </summary>
		public bool EarnStory(int story)
		{
			return SetStory(story, 0x01);
		}

		/// <summary>
		/// ORs the flag into the level byte so earlier bits stay; dirty is set only when the byte
		/// actually changes.
		/// </summary>
		private void SetLevelFlag(int levelKey, byte flag)
		{
			byte value = mLevels.GetValue(levelKey);
			value |= flag;
			if (mLevels.SetValue(levelKey, value))
			{
				dirty = true;
			}
		}

		public void UnlockLevel(int levelKey)
		{
			SetLevelFlag(levelKey, FLAG_UNLOCK);
		}

		public bool HasUnlockedLevel(int levelKey)
		{
			return ((mLevels.GetValue(levelKey) & FLAG_UNLOCK) > 0);
		}

		/// <summary>
		/// Index 0 to 2 selects friend bits 0x02, 0x04 and 0x08; the cast to byte drops any bits
		/// shifted past bit 7.
		/// </summary>
		public void AcquireLevelFriend(int levelKey, int index)
		{
			SetLevelFlag(levelKey, (byte)((FLAG_EARN_FRIEND<<index)));
		}

		public bool HasAcquiredLevelFriend(int levelKey, int index)
		{
			return ((mLevels.GetValue(levelKey) & (FLAG_EARN_FRIEND<<index)) > 0);
		}

		public int CountAcquiredLevelFriends(int levelKey)
		{
			int count = 0;
			byte value = mLevels.GetValue(levelKey);
			if ((value & FLAG_EARN_FRIEND) > 0) { count++; }
			if ((value & FLAG_EARN_FRIEND_2) > 0) { count++; }
			if ((value & FLAG_EARN_FRIEND_3) > 0) { count++; }
			return count;
		}

		/// <summary>
		/// Chapter 5 has two levels and the others eight; the loop walks from chapterKey +
		/// levelCount down to chapterKey + 1.
		/// </summary>
		public int CountAcquiredChapterFriends(int chapterKey)
		{
			int count = 0;
			int levelCount = 8;
			if (chapterKey == Level.CHAPTER_5) { levelCount = 2; }
			for (int levelKey = chapterKey + levelCount; levelKey > chapterKey; levelKey--)
			{
				count += CountAcquiredLevelFriends(levelKey);
			}
			return count;
		}

		public int CountAcquiredFriends()
		{
			int count = 0;
			for (int chapterKey = 10; chapterKey <= 50; chapterKey += 10)
			{
				int levelCount = (chapterKey < 50) ? 8 : 2;
				for (int levelKey = chapterKey + levelCount; levelKey > chapterKey; levelKey--)
				{
					count += CountAcquiredLevelFriends(levelKey);
				}
			}
			return count;
		}

		/// <summary>
		/// Adds one coin only on the first pickup of a given coin and returns false on repeats; for
		/// example, index 2 sets 0x10 &lt;&lt; 2 = 0x40.
		/// </summary>
		public bool AcquireLevelCoin(int levelKey, int index)
		{
			if (HasAcquiredLevelCoin(levelKey, index))
			{
				return false;
			}
			AddCoins(1);
			SetLevelFlag(levelKey, (byte)((FLAG_EARN_COIN<<index)));
			return true;
		}

		public bool HasAcquiredLevelCoin(int levelKey, int index)
		{
			return (mLevels.GetValue(levelKey) & (FLAG_EARN_COIN<<index)) > 0;
		}

		public int CountAcquiredLevelCoins(int levelKey)
		{
			int count = 0;
			byte value = mLevels.GetValue(levelKey);
			if ((value & FLAG_EARN_COIN) > 0) { count++; }
			if ((value & FLAG_EARN_COIN_2) > 0) { count++; }
			if ((value & FLAG_EARN_COIN_3) > 0) { count++; }
			if ((value & FLAG_EARN_COIN_4) > 0) { count++; }
			return count;
		}

		/// <summary>
		/// Sums the eight keys after chapterKey, e.g. 21 to 28 for chapter 20.
		/// </summary>
		public int CountAcquiredChapterCoins(int chapterKey)
		{
			int coins = 0;
			int levelKey = chapterKey;
			for (int level = 1; level <= 8; level++)
			{
				levelKey++;
				coins += CountAcquiredLevelCoins(levelKey);
			}
			return coins;
		}

		/// <summary>
		/// Bonus levels are keys 101 to 120; their coins count toward the coin part of GetProgress.
		/// </summary>
		public int CountAcquiredBonusCoins()
		{
			int coins = 0;
			for (int levelKey = 101; levelKey <= 120; levelKey++)
			{
				coins += CountAcquiredLevelCoins(levelKey);
			}
			return coins;
		}

		/// <summary>
		/// The leader index is the chapter byte modulo 64, which is its low six bits.
		/// </summary>
		public int GetChapterLeader(int chapterKey)
		{
			return (int)mLevels.GetValue(chapterKey) % 64;
		}

		/// <summary>
		/// Keeps the bits worth 64 and above and replaces the low six: a stored 70 with friendIndex
		/// 3 gives 70 - 6 + 3 = 67. Indexes of 64 or more wrap modulo 64.
		/// </summary>
		public void SetChapterLeader(int chapterKey, int friendIndex)
		{
			int value = mLevels.GetValue(chapterKey);
			value -= (value % 64);
			value += friendIndex % 64;
			if (mLevels.SetValue(chapterKey, (byte)value))
			{
				dirty = true;
			}
		}

		public bool HasReadChapter(int chapterKey)
		{
			return ((mLevels.GetValue(chapterKey) & FLAG_READ_CHAPTER) > 0);
		}

		public void SetReadChapter(int chapterKey, bool value)
		{
			byte bits = mLevels.GetValue(chapterKey);
			bits |= FLAG_READ_CHAPTER;
			if (mLevels.SetValue(chapterKey, bits))
			{
				dirty = true;
			}
		}

		/// <summary>
		/// Keys above 100 are returned unchanged rather than looked up; other keys return the
		/// stored costume byte.
		/// </summary>
		public int GetCharacterCostume(int characterKey)
		{
			if (characterKey > 100)
			{
				return characterKey;
			}
			return mCharacterCostumes.GetValue(characterKey);
		}

		/// <summary>
		/// costumeKey is cast to byte, so only values 0 to 255 are stored as given.
		/// </summary>
		public void SetCharacterCostume(int characterKey, int costumeKey)
		{
			if (mCharacterCostumes.SetValue(characterKey, (byte)costumeKey))
			{
				dirty = true;
			}
		}

		/// <summary>
		/// The next character is the one at place friends + 1 in the chapter's order; with 3
		/// friends acquired, it asks Level for place 4.
		/// </summary>
		public int GetNextChapterCharacter(int chapterKey)
		{
			int chapterFriendsCount = CountAcquiredChapterFriends(chapterKey);
			return Level.GetChapterCharacter(chapterKey, chapterFriendsCount+1);
		}

		/// <summary>
		/// A character counts as acquired when it occupies one of places 1 through the acquired
		/// friend count in that chapter's order.
		/// </summary>
		public bool HasAcquiredChapterCharacter(int chapterKey, int characterKey)
		{
			int chapterFriendsCount = CountAcquiredChapterFriends(chapterKey);
			for (int place = 1; place <= chapterFriendsCount; place++)
			{
				if (Level.GetChapterCharacter(chapterKey, place) == characterKey)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Index 0 of the pause costume list is skipped, and a costume counts when any IN_INVENTORY
		/// bit is set.
		/// </summary>
		public int CountAcquiredCostumes()
		{
			int costumeKeysCount = Costume.GetTotalPauseCostumes();
			int costumesCounter = 0;
			for (int i = costumeKeysCount - 1; i >= 1; i--)
			{
				int costumeKey = Costume.GetPauseCostumeKey(i);
				int costumeStatus = GetCostumeStatus(costumeKey);
				if ((costumeStatus & Costume.IN_INVENTORY) <= 0) { continue; }
				
				costumesCounter++;
			}
			return costumesCounter;
		}

		public bool HasAcquiredAchievement(int achievementKey)
		{
			return ((GetAchievementStatus(achievementKey) & Achievement.ACQUIRED) > 0);
		}

		public void SetAchievementStatus(int achievementKey, byte status)
		{
			if (mAchievements.SetValue(achievementKey, status))
			{
				dirty = true;
			}
		}

		public byte GetAchievementStatus(int achievementKey)
		{
			return mAchievements.GetValue(achievementKey);
		}

		/// <summary>
		/// Returns false without reporting when the achievement is already acquired, so
		/// SteamGameObject is told only when the ACQUIRED bit is first set.
		/// </summary>
		public bool ReportAchievement(int achievementKey)
		{
			byte status = GetAchievementStatus(achievementKey);
			if ((status & Achievement.ACQUIRED) > 0) { return false; }

			Debug.Log(string.Format("profile:achievement {0}", Achievement.GetSteamAchievmentKey(achievementKey)));
			status |= Achievement.ACQUIRED;
			SetAchievementStatus(achievementKey, status);
			ExternalReportAchievement(achievementKey);
			return true;
		}

		/// <summary>
		/// Progress is floored before it is stored, so 73.9 is reported as 73; reaching 100 reports
		/// 100.
		/// </summary>
		public bool ReportCompletionAchievementScore()
		{
			float f = GetProgress();
			if (f >= 100) { return ReportAchievementScore(Achievement.SCORE_COMPLETION, 100); }
			return ReportAchievementScore(Achievement.SCORE_COMPLETION, (byte)Mathf.FloorToInt(f));
		}

		/// <summary>
		/// Spreads a large score over two slots: the key holds score % 100 plus the ACQUIRED bit,
		/// and key + 1 holds score / 100 capped at 100. A score of 1234 stores 34 and 12, read back
		/// as 12 × 100 + 34. Scores that are not higher than the stored one, and achievements
		/// already acquired, are ignored.
		/// </summary>
		public bool ReportAchievementBigScore(int achievementKey, int score)
		{
			byte status = GetAchievementStatus(achievementKey);
			if((status & Achievement.ACQUIRED) > 0){ return false; }
			
			byte status2 = GetAchievementStatus(achievementKey+1);
			int checkScore = status2*100 + status;
			if(checkScore >= score){ return false; }
			
			status = (byte)(score % 100);
			status2 = (byte)Mathf.Min(100, score/100);
			int requiredFinal = Achievement.GetRequiredAchievementScore(achievementKey);
			if (score >= requiredFinal) { status |= Achievement.ACQUIRED; }
			Debug.Log(string.Format("profile:achievement {0}: {1} -> {2}/{3}", Achievement.GetSteamAchievmentKey(achievementKey), checkScore, score, requiredFinal));
			SetAchievementStatus(achievementKey, status);
			SetAchievementStatus(achievementKey+1, status2);
			ExternalReportAchievementScore(achievementKey, score, requiredFinal);
			return true;
		}

		/// <summary>
		/// Stores the score capped at 100 and adds ACQUIRED once the score reaches the required
		/// value. For example, 40 of 50 stores 40, and a later 30 returns false because it is not
		/// higher.
		/// </summary>
		public bool ReportAchievementScore(int achievementKey, byte score)
		{
			byte status = GetAchievementStatus(achievementKey);
			if ((status & Achievement.ACQUIRED) > 0) { return false; }
			if (status >= score) { return false; }

			int requiredFinal = Achievement.GetRequiredAchievementScore(achievementKey);
			status = (byte)Mathf.Min(score, 100);
			if (score >= requiredFinal) { status |= Achievement.ACQUIRED; }
			Debug.Log(string.Format("profile:achievement {0} {1}/{2}", Achievement.GetSteamAchievmentKey(achievementKey), score, requiredFinal));
			SetAchievementStatus(achievementKey, status);
			ExternalReportAchievementScore(achievementKey, score, requiredFinal);
			return true;
		}

		public void ExternalReportAchievement(int achievementKey)
		{
			global::SteamGameObject.ReportAchievement(achievementKey);
		}

		public void ExternalReportAchievementScore(int achievementKey, int score, int required)
		{
			global::SteamGameObject.ReportAchievementScore(achievementKey, score, required);
		}

		/// <summary>
		/// Bonus levels 101 to 120 map to bits 0 to 19 of lumosPoles, so 105 maps to bit 4 (mask
		/// 16); any other key returns false.
		/// </summary>
		public bool HasTouchedLumosPole(int levelKey)
		{
			if ((101 <= levelKey) && (levelKey <= 120))
			{
				int shift = levelKey - 101;
				return ((lumosPoles & (1<<shift)) > 0);
			}
			return false;
		}

		public int CountTouchedLumosPoles()
		{
			int count = 0;
			for (int levelKey = 101; levelKey <= 120; levelKey++)
			{
				count += HasTouchedLumosPole(levelKey) ? 1 : 0;
			}
			return count;
		}

		/// <summary>
		/// Returns true only the first time a pole is touched; keys outside 101 to 120 change
		/// nothing.
		/// </summary>
		public bool TouchLumosPole(int levelKey)
		{
			if ((101 <= levelKey) && (levelKey <= 120))
			{
				int shift = levelKey - 101;
				int mask = 1 << shift;
				if ((lumosPoles & mask) > 0) { return false; }
				lumosPoles |= mask;
				dirty = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The index is masked to 0 to 31 before shifting. HasAcquiredSecretCoin's plain shift
		/// gives the same bit, because C# uses only the low five bits of an int shift count.
		/// </summary>
		public bool AcquireSecretCoin(int index)
		{
			if (HasAcquiredSecretCoin(index))
			{
				return false;
			}
			AddCoins(1);
			secretCoins |= (1 << (index & 0x1f));
			dirty = true;
			return true;
		}

		public bool HasAcquiredSecretCoin(int index)
		{
			return (secretCoins & (1 << index)) > 0;
		}

		/// <summary>
		/// Seven secret coins, indexes 0 to 6, are counted here and added to GetProgress's coin
		/// target.
		/// </summary>
		public int GetTotalSecretCoins()
		{
			return 7;
		}

		public int CountAcquiredSecretCoins()
		{
			int count = 0;
			for (int index = GetTotalSecretCoins() - 1; index >= 0; index--)
			{
				if (HasAcquiredSecretCoin(index))
				{
					count++;
				}
			}
			return count;
		}
	}
}
