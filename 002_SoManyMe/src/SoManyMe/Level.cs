/*
 * Translates integer level keys into scene resource names, display names, chapter keys and
 * per-level rules such as camera panning, summary booths, pause item slots, friend and coin
 * counts, costumes and unlock requirements. Each chapter key is a multiple of ten and its levels
 * follow it, so chapter 3 is 30 and its levels run 31 to 38; the X chapter is 100 with levels 101
 * to 120, and the castle lobby is 121. GetLevelKey and GetResourceName are inverse tables for
 * scene names, and FindKey searches the same names by scanning keys. Every query is a pure switch
 * that reads no shared state, so methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoManyMe
{
    public class Level
    {
        /// <summary>
        /// Key layout matters to the arithmetic below: GetChapterKey divides by CHAPTER_1 (10) to
        /// recover a chapter from a level below 100, and treats everything at or above CHAPTER_X
        /// (100) as chapter X. LVL_5_8 is 52, so it still lands in chapter 5 by that division.
        /// AT_BLACKSMITH (1024) and AT_SHOP (2048) lie outside the range FindKey scans, have no
        /// resource name, and GetChapterKey maps them to CHAPTER_X.
        /// </summary>
        public const int 
            CHAPTER_INTRO = 0,
                LVL_PRELUDE = 1,

            CHAPTER_1 = 10,
                LVL_1_1 = 11,
                LVL_1_2 = 12,
                LVL_1_3 = 13,
                LVL_1_4 = 14,
                LVL_1_5 = 15,
                LVL_1_6 = 16,
                LVL_1_7 = 17,
                LVL_1_8 = 18,

            CHAPTER_2 = 20,
                LVL_2_1 = 21,
                LVL_2_2 = 22,
                LVL_2_3 = 23,
                LVL_2_4 = 24,
                LVL_2_5 = 25,
                LVL_2_6 = 26,
                LVL_2_7 = 27,
                LVL_2_8 = 28,

            CHAPTER_3 = 30,
                LVL_3_1 = 31,
                LVL_3_2 = 32,
                LVL_3_3 = 33,
                LVL_3_4 = 34,
                LVL_3_5 = 35,
                LVL_3_6 = 36,
                LVL_3_7 = 37,
                LVL_3_8 = 38,

            CHAPTER_4 = 40,
                LVL_4_1 = 41,
                LVL_4_2 = 42,
                LVL_4_3 = 43,
                LVL_4_4 = 44,
                LVL_4_5 = 45,
                LVL_4_6 = 46,
                LVL_4_7 = 47,
                LVL_4_8 = 48,

            CHAPTER_5 = 50,
                LVL_5_1 = 51,
                LVL_5_8 = 52,

            CHAPTER_HOME = 60,
                LVL_HOME = 61,

            CHAPTER_X = 100,
                LVL_X_01 = 101,
                LVL_X_02 = 102,
                LVL_X_03 = 103,
                LVL_X_04 = 104,
                LVL_X_05 = 105,
                LVL_X_06 = 106,
                LVL_X_07 = 107,
                LVL_X_08 = 108,
                LVL_X_09 = 109,
                LVL_X_10 = 110,
                LVL_X_11 = 111,
                LVL_X_12 = 112,
                LVL_X_13 = 113,
                LVL_X_14 = 114,
                LVL_X_15 = 115,
                LVL_X_16 = 116,
                LVL_X_17 = 117,
                LVL_X_18 = 118,
                LVL_X_19 = 119,
                LVL_X_20 = 120,

            LVL_CASTLE_LOBBY = 121,

            AT_BLACKSMITH = 1024,
            AT_SHOP = 2048
        ;

        static private Dictionary<string, int> wa = null;

        // ========================================================================================
        public static int
        GetTotalBytes() { return LVL_CASTLE_LOBBY + 29; }

        // ========================================================================================
        public static bool
        AllowCameraPan(int levelKey)
        {
            // Camera panning is switched off for a fixed set of X levels, every chapter-ending
            // level, and the home level.
            switch (levelKey)
            {
                case LVL_X_10:
                case LVL_X_13:
                case LVL_X_14:
                case LVL_X_15:
                case LVL_X_03:
                case LVL_X_05:
                case LVL_1_8:
                case LVL_2_8:
                case LVL_3_8:
                case LVL_4_8:
                case LVL_5_8:
                case LVL_HOME:
                    return false;
            }

            // Any key not listed, including chapter keys, unknown keys and the AT_ keys, allows
            // panning.
            return true;
        }

        // ========================================================================================
        public static bool
        IsStartableLevel(int levelKey)
        {
            // Acts as a whitelist: only the keys listed here return true, and everything else
            // falls through to false. LVL_PRELUDE is not listed, so the prelude is not startable,
            // and neither is any chapter key.
            switch (levelKey)
            {
                // Listing CHAPTER_INTRO here gives the same result as the default at the end of
                // the switch.
                case CHAPTER_INTRO: return false;

                case LVL_1_1: return true;
                case LVL_1_2: return true;
                case LVL_1_3: return true;
                case LVL_1_4: return true;
                case LVL_1_5: return true;
                case LVL_1_6: return true;
                case LVL_1_7: return true;
                case LVL_1_8: return true;

                case LVL_2_1: return true;
                case LVL_2_2: return true;
                case LVL_2_3: return true;
                case LVL_2_4: return true;
                case LVL_2_5: return true;
                case LVL_2_6: return true;
                case LVL_2_7: return true;
                case LVL_2_8: return true;

                case LVL_3_1: return true;
                case LVL_3_2: return true;
                case LVL_3_3: return true;
                case LVL_3_4: return true;
                case LVL_3_5: return true;
                case LVL_3_6: return true;
                case LVL_3_7: return true;
                case LVL_3_8: return true;

                case LVL_4_1: return true;
                case LVL_4_2: return true;
                case LVL_4_3: return true;
                case LVL_4_4: return true;
                case LVL_4_5: return true;
                case LVL_4_6: return true;
                case LVL_4_7: return true;
                case LVL_4_8: return true;

                case LVL_5_1: return true;
                case LVL_5_8: return true;

                // The home level is startable even though several other methods in this class
                // treat it as a special case.
                case LVL_HOME: return true;
                    
                case LVL_X_01: return true;
                case LVL_X_02: return true;
                case LVL_X_03: return true;
                case LVL_X_04: return true;
                case LVL_X_05: return true;
                case LVL_X_06: return true;
                case LVL_X_07: return true;
                case LVL_X_08: return true;
                case LVL_X_09: return true;
                case LVL_X_10: return true;
                case LVL_X_11: return true;
                case LVL_X_12: return true;
                case LVL_X_13: return true;
                case LVL_X_14: return true;
                case LVL_X_15: return true;
                case LVL_X_16: return true;
                case LVL_X_17: return true;
                case LVL_X_18: return true;
                case LVL_X_19: return true;
                case LVL_X_20: return true;

                // The castle lobby (121) is startable although it has no entry in the costume,
                // friend-unlock or artifact tables.
                case LVL_CASTLE_LOBBY: return true;
            }

            // Chapter keys, LVL_PRELUDE, the AT_ keys and any unknown value end up here.
            return false;
        }

        // ========================================================================================
        public static bool
        ShowSummaryBooth(int levelKey)
        {
            // The summary booth is hidden on the four x-8 levels of chapters 1 to 4, on both
            // chapter 5 levels, and on home. Every other key, unknown ones included, shows it.
            switch (levelKey)
            {
                case LVL_4_8:
                case LVL_5_1:
                case LVL_5_8:
                case LVL_1_8:
                case LVL_2_8:
                case LVL_3_8:
                case LVL_HOME:
                    return false;
            }
    
            return true;
        }

        // ========================================================================================
        public static bool
        ShowPauseItemSlot(int levelKey)
        {
            // The pause item slot is hidden on all twenty X levels and on the chapter 5 and home
            // levels.
            switch (levelKey)
            {
                case LVL_X_01:
                case LVL_X_02:
                case LVL_X_03:
                case LVL_X_04:
                case LVL_X_05:
                case LVL_X_06:
                case LVL_X_07:
                case LVL_X_08:
                case LVL_X_09:
                case LVL_X_10:
                case LVL_X_11:
                case LVL_X_12:
                case LVL_X_13:
                case LVL_X_14:
                case LVL_X_15:
                case LVL_X_16:
                case LVL_X_17:
                case LVL_X_18:
                case LVL_X_19:
                case LVL_X_20:

                case LVL_5_1:
                case LVL_5_8:
                case LVL_HOME:
                    return false;
            }

            // Everything else shows the slot, including the castle lobby, even though the lobby's
            // key sits right after the X levels.
            return true;
        }

        // ========================================================================================
        public static int
        GetLevelKey(string loadedLevelName)
        {
            // The match is exact and case-sensitive, so "Level1-1" or "level1-1 " finds nothing.
            // Use FindKey for input that is spaced or mixed-case. Each name here is the same
            // string GetResourceName returns for that key.
            switch (loadedLevelName)
            {
                case "prelude": return LVL_PRELUDE;

                case "level1-1": return LVL_1_1;
                case "level1-2": return LVL_1_2;
                case "level1-3": return LVL_1_3;
                case "level1-4": return LVL_1_4;
                case "level1-5": return LVL_1_5;
                case "level1-6": return LVL_1_6;
                case "level1-7": return LVL_1_7;
                case "level1-8": return LVL_1_8;
                                
                case "level2-1": return LVL_2_1;
                case "level2-2": return LVL_2_2;
                case "level2-3": return LVL_2_3;
                case "level2-4": return LVL_2_4;
                case "level2-5": return LVL_2_5;
                case "level2-6": return LVL_2_6;
                case "level2-7": return LVL_2_7;
                case "level2-8": return LVL_2_8;
                                
                case "level3-1": return LVL_3_1;
                case "level3-2": return LVL_3_2;
                case "level3-3": return LVL_3_3;
                case "level3-4": return LVL_3_4;
                case "level3-5": return LVL_3_5;
                case "level3-6": return LVL_3_6;
                case "level3-7": return LVL_3_7;
                case "level3-8": return LVL_3_8;
                                
                case "level4-1": return LVL_4_1;
                case "level4-2": return LVL_4_2;
                case "level4-3": return LVL_4_3;
                case "level4-4": return LVL_4_4;
                case "level4-5": return LVL_4_5;
                case "level4-6": return LVL_4_6;
                case "level4-7": return LVL_4_7;
                case "level4-8": return LVL_4_8;
                                
                case "level5-1": return LVL_5_1;
                case "level5-8": return LVL_5_8;
                                
                case "home": return LVL_HOME;
                                
                case "castlelobby": return LVL_CASTLE_LOBBY;
                                
                case "levelx-01": return LVL_X_01;
                case "levelx-02": return LVL_X_02;
                case "levelx-03": return LVL_X_03;
                case "levelx-04": return LVL_X_04;
                case "levelx-05": return LVL_X_05;
                case "levelx-06": return LVL_X_06;
                case "levelx-07": return LVL_X_07;
                case "levelx-08": return LVL_X_08;
                case "levelx-09": return LVL_X_09;
                case "levelx-10": return LVL_X_10;
                case "levelx-11": return LVL_X_11;
                case "levelx-12": return LVL_X_12;
                case "levelx-13": return LVL_X_13;
                case "levelx-14": return LVL_X_14;
                case "levelx-15": return LVL_X_15;
                case "levelx-16": return LVL_X_16;
                case "levelx-17": return LVL_X_17;
                case "levelx-18": return LVL_X_18;
                case "levelx-19": return LVL_X_19;
                case "levelx-20": return LVL_X_20;
            }

            // A name that does not match returns 0, which is the same value as CHAPTER_INTRO. A
            // caller therefore cannot tell an unknown scene from the intro key by the result
            // alone.
            return CHAPTER_INTRO;
        }

        // ========================================================================================
        public static string
        GetResourceName(int levelKey)
        {
            // This is the reverse of GetLevelKey, and the two tables must be kept in step. FindKey
            // finds levels only through this method, so a key added to GetLevelKey but not here
            // can never be found by FindKey.
            switch (levelKey)
            {
                case LVL_PRELUDE: return "prelude";

                case LVL_1_1: return "level1-1";
                case LVL_1_2: return "level1-2";
                case LVL_1_3: return "level1-3";
                case LVL_1_4: return "level1-4";
                case LVL_1_5: return "level1-5";
                case LVL_1_6: return "level1-6";
                case LVL_1_7: return "level1-7";
                case LVL_1_8: return "level1-8";

                case LVL_2_1: return "level2-1";
                case LVL_2_2: return "level2-2";
                case LVL_2_3: return "level2-3";
                case LVL_2_4: return "level2-4";
                case LVL_2_5: return "level2-5";
                case LVL_2_6: return "level2-6";
                case LVL_2_7: return "level2-7";
                case LVL_2_8: return "level2-8";
                
                case LVL_3_1: return "level3-1";
                case LVL_3_2: return "level3-2";
                case LVL_3_3: return "level3-3";
                case LVL_3_4: return "level3-4";
                case LVL_3_5: return "level3-5";
                case LVL_3_6: return "level3-6";
                case LVL_3_7: return "level3-7";
                case LVL_3_8: return "level3-8";
                
                case LVL_4_1: return "level4-1";
                case LVL_4_2: return "level4-2";
                case LVL_4_3: return "level4-3";
                case LVL_4_4: return "level4-4";
                case LVL_4_5: return "level4-5";
                case LVL_4_6: return "level4-6";
                case LVL_4_7: return "level4-7";
                case LVL_4_8: return "level4-8";

                case LVL_5_1: return "level5-1";
                case LVL_5_8: return "level5-8";

                case LVL_HOME: return "home";

                case LVL_CASTLE_LOBBY: return "castlelobby";

                case LVL_X_01: return "levelx-01";
                case LVL_X_02: return "levelx-02";
                case LVL_X_03: return "levelx-03";
                case LVL_X_04: return "levelx-04";
                case LVL_X_05: return "levelx-05";
                case LVL_X_06: return "levelx-06";
                case LVL_X_07: return "levelx-07";
                case LVL_X_08: return "levelx-08";
                case LVL_X_09: return "levelx-09";
                case LVL_X_10: return "levelx-10";
                case LVL_X_11: return "levelx-11";
                case LVL_X_12: return "levelx-12";
                case LVL_X_13: return "levelx-13";
                case LVL_X_14: return "levelx-14";
                case LVL_X_15: return "levelx-15";
                case LVL_X_16: return "levelx-16";
                case LVL_X_17: return "levelx-17";
                case LVL_X_18: return "levelx-18";
                case LVL_X_19: return "levelx-19";
                case LVL_X_20: return "levelx-20";
            }

            // Chapter keys, CHAPTER_INTRO, the AT_ keys and unknown values have no resource name.
            // FindKey skips a key when this returns null.
            return null;
        }

        // ========================================================================================
        public static string
        GetChapterName(int chapterKey)
        {
            // Expects a chapter key, not a level key, so pass a level through GetChapterKey first.
            // Localized.Text returns its argument unchanged, so these English strings are what
            // gets shown.
            switch(chapterKey)
            {
                case CHAPTER_HOME:
                    return Localized.Text("Horizon Ruin");

                case CHAPTER_1:
                    return Localized.Text("Dark Forest");

                case CHAPTER_2:
                    return Localized.Text("Outskirts");

                case CHAPTER_3:
                    return Localized.Text("The Mine");

                case CHAPTER_4:
                    return Localized.Text("Skyraft");

                case CHAPTER_5:
                    return Localized.Text("Volcano");

                case CHAPTER_X:
                    return Localized.Text("Chrono Castle");
            }

            // CHAPTER_INTRO and any other unlisted value return null. GetLevelName returns a
            // fallback string in the same situation instead.
            return null;
        }

        // ========================================================================================
        public static string
        GetLevelName(int levelKey)
        {
            // LVL_HOME and LVL_CASTLE_LOBBY share their display names with CHAPTER_HOME and
            // CHAPTER_X in GetChapterName. None of these display names can be fed back into
            // FindKey, because it compares against resource names only.
            switch (levelKey)
            {
                case LVL_PRELUDE:
                    return Localized.Text("Fountain of Life");

                case LVL_1_1: return Localized.Text("Dark Forest I");
                case LVL_1_2: return Localized.Text("Dark Forest II");
                case LVL_1_3: return Localized.Text("Dark Forest III");
                case LVL_1_4: return Localized.Text("Dark Forest IV");
                case LVL_1_5: return Localized.Text("Dark Forest V");
                case LVL_1_6: return Localized.Text("Dark Forest VI");
                case LVL_1_7: return Localized.Text("Dark Forest VII");
                case LVL_1_8: return Localized.Text("Dark Forest VIII");

                case LVL_2_1: return Localized.Text("Outskirts I");
                case LVL_2_2: return Localized.Text("Outskirts II");
                case LVL_2_3: return Localized.Text("Outskirts III");
                case LVL_2_4: return Localized.Text("Outskirts IV");
                case LVL_2_5: return Localized.Text("Outskirts V");
                case LVL_2_6: return Localized.Text("Outskirts VI");
                case LVL_2_7: return Localized.Text("Outskirts VII");
                case LVL_2_8: return Localized.Text("Outskirts VIII");

                case LVL_3_1: return Localized.Text("The Mine I");
                case LVL_3_2: return Localized.Text("The Mine II");
                case LVL_3_3: return Localized.Text("The Mine III");
                case LVL_3_4: return Localized.Text("The Mine IV");
                case LVL_3_5: return Localized.Text("The Mine V");
                case LVL_3_6: return Localized.Text("The Mine VI");
                case LVL_3_7: return Localized.Text("The Mine VII");
                case LVL_3_8: return Localized.Text("The Mine VIII");

                case LVL_4_1: return Localized.Text("Skyraft I");
                case LVL_4_2: return Localized.Text("Skyraft II");
                case LVL_4_3: return Localized.Text("Skyraft III");
                case LVL_4_4: return Localized.Text("Skyraft IV");
                case LVL_4_5: return Localized.Text("Skyraft V");
                case LVL_4_6: return Localized.Text("Skyraft VI");
                case LVL_4_7: return Localized.Text("Skyraft VII");
                case LVL_4_8: return Localized.Text("Skyraft VIII");

                case LVL_5_1: return Localized.Text("Volcano Gate");
                case LVL_5_8: return Localized.Text("Volcano Depth");

                case LVL_HOME: return Localized.Text("Horizon Ruin");
                
                case LVL_CASTLE_LOBBY: return Localized.Text("Chrono Castle");

                case LVL_X_01: return Localized.Text("Chrono Castle I");
                case LVL_X_02: return Localized.Text("Chrono Castle II");
                case LVL_X_03: return Localized.Text("Chrono Castle III");
                case LVL_X_04: return Localized.Text("Chrono Castle IV");
                case LVL_X_05: return Localized.Text("Chrono Castle V");
                case LVL_X_06: return Localized.Text("Chrono Castle VI");
                case LVL_X_07: return Localized.Text("Chrono Castle VII");
                case LVL_X_08: return Localized.Text("Chrono Castle VIII");
                case LVL_X_09: return Localized.Text("Chrono Castle IX");
                case LVL_X_10: return Localized.Text("Chrono Castle X");
                case LVL_X_11: return Localized.Text("Chrono Castle XI");
                case LVL_X_12: return Localized.Text("Chrono Castle XII");
                case LVL_X_13: return Localized.Text("Chrono Castle XIII");
                case LVL_X_14: return Localized.Text("Chrono Castle XIV");
                case LVL_X_15: return Localized.Text("Chrono Castle XV");
                case LVL_X_16: return Localized.Text("Chrono Castle XVI");
                case LVL_X_17: return Localized.Text("Chrono Castle XVII");
                case LVL_X_18: return Localized.Text("Chrono Castle XVIII");
                case LVL_X_19: return Localized.Text("Chrono Castle XIX");
                case LVL_X_20: return Localized.Text("Chrono Castle XX");
            }

            // Every unmatched key gets this same fallback name, never null. That includes chapter
            // keys, 0 and the AT_ keys.
            return Localized.Text("Neverland I");
        }

        // ========================================================================================
        public static int
        FindKey(string text)
        {
            // Strips every space and lowercases the text, so "Level 1-1" becomes "level1-1". The
            // method calls Replace directly on text, so a null argument throws
            // NullReferenceException.
            string filteredKey = text.Replace(" ", string.Empty).ToLower();
            // The bound is 121 + 29 = 150, so the loop tries keys 0 through 149. That covers every
            // key that has a resource name (the highest is 121) and excludes AT_BLACKSMITH and
            // AT_SHOP.
            int N = GetTotalBytes();

            for (int i = 0; i < N; i++)
            {
                // A key with no resource name, such as a chapter key or a gap between level
                // numbers, yields null here and is skipped.
                string imsi = GetResourceName(i);
                if (imsi == null)
                    continue;

                // The resource names are already lowercase, so lowercasing here only matters if a
                // mixed-case name is added to GetResourceName. Hyphens are not stripped, so
                // "level1 1" does not match "level1-1".
                if (filteredKey != imsi.ToLower())
                    continue;

                // Each resource name belongs to exactly one key, so the first match is the only
                // one. For example, "home" returns 61.
                return i;
            }


            // A miss returns 0, the same as GetLevelKey does. A display name such as "Dark Forest
            // I" normalizes to "darkforesti" and misses here.
            return 0;    
        }

        // ========================================================================================
        public static int
        GetChapterKey(int levelKey)
        {
            // Every key of 100 or more maps to chapter X. That includes CHAPTER_X itself, the
            // castle lobby (121), and AT_BLACKSMITH and AT_SHOP.
            if (levelKey >= CHAPTER_X)
                return CHAPTER_X;

            // Home is checked by name here. Plain division would also give 61 / 10 * 10 = 60,
            // which is CHAPTER_HOME.
            if (levelKey == LVL_HOME)
                return CHAPTER_HOME;

            // Integer division drops the level digit. For example, 34 / 10 = 3, and 3 * 10 = 30
            // (CHAPTER_3). LVL_5_8 (52) gives 50, LVL_PRELUDE (1) gives 0, which is CHAPTER_INTRO,
            // and a chapter key maps to itself.
            return (levelKey / CHAPTER_1) * CHAPTER_1;
        }

        // ========================================================================================
        public static int
        GetArtifactKey(int levelKey)
        {
            // Only these seven levels have a nonzero artifact key, and the values are returned as
            // they stand. GetTotalCoins only tests whether the result is greater than 0.
            switch (levelKey)
            {
                case LVL_HOME: return 1026;
                case LVL_2_4: return 1036;
                case LVL_2_7: return 1032;
                case LVL_3_4: return 1029;
                case LVL_3_7: return 1027;
                case LVL_4_4: return 1031;
                case LVL_4_7: return 1030;
            }

            return 0;
        }

        // ========================================================================================
        public static int
        GetTotalFriends(int levelKey)
        {
            // Home, the prelude and every x-8 level hold no friends, and LVL_5_1 holds two. These
            // cases are checked before the range test below.
            switch (levelKey)
            {
                case LVL_HOME:
                case LVL_PRELUDE:
                case LVL_1_8:
                case LVL_2_8:
                case LVL_3_8:
                case LVL_4_8:
                case LVL_5_8:
                    return 0;

                case LVL_5_1:
                    return 2;
            }

            // X levels, the castle lobby and the AT_ keys hold none. CHAPTER_X (100) is not
            // greater than 100, so it falls through to 1.
            if (levelKey > CHAPTER_X)
                return 0;

            // One friend is the default for all remaining keys, which includes chapter keys and
            // values that are not levels at all.
            return 1;
        }

        // ========================================================================================
        public static int
        GetTotalCoins(int levelKey)
        {
            // The zero-coin list matches the zero-friend list in GetTotalFriends, except that
            // LVL_5_1 is not special-cased here.
            switch (levelKey)
            {
                case LVL_HOME:
                case LVL_PRELUDE:
                case LVL_1_8:
                case LVL_2_8:
                case LVL_3_8:
                case LVL_4_8:
                case LVL_5_8:
                    return 0;
            }

            // Keys above 100 get two coins. This check comes before the artifact test, but no
            // artifact key is assigned above 100 anyway.
            if (levelKey > CHAPTER_X)
                return 2;

            // A level that holds an artifact holds no coin. For example, LVL_2_4 has artifact
            // 1036, which is greater than 0, so it returns 0, while LVL_2_5 has artifact 0 and
            // returns 1. LVL_HOME has an artifact but already returned 0 in the switch.
            if (GetArtifactKey(levelKey) > 0)
                return 0;
                
            return 1;
        }

        // ========================================================================================
        public static int
        GetLevelRewardCostumeKey(int levelKey)
        {
            // Returns 0 for every key; levelKey is never read.
            return 0;
        }

        // ========================================================================================
        public static int
        GetCostumeKey(int levelKey, int costumeIndex)
        {
            // A result of 0 means no costume.
            switch (levelKey)
            {
                // For chapters 1 to 4, levels 1 to 7 each map to one costume and level 8 maps to
                // none. costumeIndex is ignored for all of these.
                case LVL_1_1: return Costume.FEZ;
                case LVL_1_2: return Costume.FRANKEN;
                case LVL_1_3: return Costume.NERD;
                case LVL_1_4: return Costume.CUTE;
                case LVL_1_5: return Costume.GRIMM;
                case LVL_1_6: return Costume.SUCKER;
                case LVL_1_7: return Costume.ROCK;
                case LVL_1_8: return 0;

                case LVL_2_1: return Costume.AFRO;
                case LVL_2_2: return Costume.PURPLE;
                case LVL_2_3: return Costume.FROGGY;
                case LVL_2_4: return Costume.WEAPON;
                case LVL_2_5: return Costume.NINJA;
                case LVL_2_6: return Costume.ASIMOV;
                case LVL_2_7: return Costume.ARES;
                case LVL_2_8: return 0;

                case LVL_3_1: return Costume.CLOUD9;
                case LVL_3_2: return Costume.METAL;
                case LVL_3_3: return Costume.DEMON;
                case LVL_3_4: return Costume.MOON;
                case LVL_3_5: return Costume.WIZARD;
                case LVL_3_6: return Costume.ANGEL;
                case LVL_3_7: return Costume.MATTER;
                case LVL_3_8: return 0;

                case LVL_4_1: return Costume.MUMMY;
                case LVL_4_2: return Costume.MINER;
                case LVL_4_3: return Costume.HUNTER;
                case LVL_4_4: return Costume.SAMURAI;
                case LVL_4_5: return Costume.DARUMA;
                case LVL_4_6: return Costume.TECHNO;
                case LVL_4_7: return Costume.DUST;
                case LVL_4_8: return 0;

                // Neither chapter 5 level offers a costume.
                case LVL_5_1: return 0;
                case LVL_5_8: return 0;

                case LVL_HOME:
                {
                    // Only home reads costumeIndex. Indexes 0, 1 and 2 pick three different
                    // costumes, and any other index, negative ones included, gives 0.
                    switch (costumeIndex)
                    {
                        case 0: return Costume.DINO;
                        case 1: return Costume.TANKO;
                        case 2: return Costume.TWEETER;
                        default: return 0;
                    }
                }
            }

            // X levels, the prelude, the castle lobby, chapter keys and unknown keys all give 0.
            return 0;
        }

        // ========================================================================================
        public static int
        GetRequiredFriendsToUnlockLevel(int levelKey)
        {
            // The requirement is twice the X level number. For example, LVL_X_07 needs 7 * 2 = 14.
            // X_16 to X_20, and every key outside chapter X, need 0.
            switch (levelKey)
            {
                case LVL_X_01: return 2;
                case LVL_X_02: return 4;
                case LVL_X_03: return 6;
                case LVL_X_04: return 8;
                case LVL_X_05: return 10;
                case LVL_X_06: return 12;
                case LVL_X_07: return 14;
                case LVL_X_08: return 16;
                case LVL_X_09: return 18;

                case LVL_X_10: return 20;
                case LVL_X_11: return 22;
                case LVL_X_12: return 24;
                case LVL_X_13: return 26;
                case LVL_X_14: return 28;

                case LVL_X_15: return 30;
            }

            return 0;
        }

        // ========================================================================================
        public static int
        GetChapterCharacter(int chapterKey, int friendIndex)
        {
            // Takes a chapter key, not a level key. Each chapter table covers friend indexes 0 to
            // 7, and index 0 is Character.FILO in every one of them.
            switch (chapterKey)
            {
                case CHAPTER_1:
                {
                    switch (friendIndex)
                    {
                        case 0: return Character.FILO;
                        case 1: return Character.ME_TOO;
                        case 2: return Character.STURDY_ME;
                        case 3: return Character.BRAINY_ME;
                        case 4: return Character.AWESOMELY_ME;
                        case 5: return Character.BRAVELY_ME;
                        case 6: return Character.COURAGY_ME;
                        case 7: return Character.DAREY_ME;
                    }
                    // An index outside 0 to 7 breaks out of the inner switch and falls through to
                    // the shared cycle below, rather than returning a chapter-specific character.
                    break;
                }

                case CHAPTER_2:
                {
                    switch (friendIndex)
                    {
                        case 0: return Character.FILO;
                        case 1: return Character.BRAINY_ME;
                        case 2: return Character.STURDY_ME;
                        case 3: return Character.ME_TOO;
                        case 4: return Character.EDGY_ME;
                        case 5: return Character.FEISTY_ME;
                        case 6: return Character.GUSTSY_ME;
                        case 7: return Character.HARDY_ME;
                    }
                    break;
                }

                case CHAPTER_3:
                {
                    switch (friendIndex)
                    {
                        case 0: return Character.FILO;
                        case 1: return Character.GENERI_ME;
                        case 2: return Character.INFINITY_ME;
                        case 3: return Character.JOLLY_ME;
                        case 4: return Character.KINDLY_ME;
                        case 5: return Character.LUCKY_ME;
                        case 6: return Character.MANLY_ME;
                        case 7: return Character.NEATLY_ME;
                    }
                    break;
                }
                
                case CHAPTER_4:
                {
                    switch (friendIndex)
                    {
                        case 0: return Character.FILO;
                        case 1: return Character.SILLY_ME;
                        case 2: return Character.PERKY_ME;
                        case 3: return Character.QUIETLY_ME;
                        case 4: return Character.RACILY_ME;
                        case 5: return Character.SMARTLY_ME;
                        case 6: return Character.TOUGHTLY_ME;
                        case 7: return Character.UNUSALLY_ME;
                    }
                    break;
                }

                case CHAPTER_5:
                {
                    switch (friendIndex)
                    {
                        case 0: return Character.FILO;
                        case 1: return Character.VAGARY_ME;
                        case 2: return Character.WEALTHY_ME;
                        case 3: return Character.STURDY_ME;
                        case 4: return Character.BRAINY_ME;
                        case 5: return Character.ME_TOO;
                        case 6: return Character.YUMMY_ME;
                        case 7: return Character.ZIPPY_ME;
                    }
                    break;
                }

                case CHAPTER_X:
                {
                    switch (friendIndex)
                    {
                        case 0: return Character.FILO;
                        case 1: return Character.ASTRO_ME;
                        case 2: return Character.BATLY_ME;
                        case 3: return Character.CATLY_ME;
                        case 4: return Character.DOCTOR_ME;
                        case 5: return Character.ELASTY_ME;
                        case 6: return Character.FLASHY_ME;
                        case 7: return Character.GOKULY_ME;
                    }
                    break;
                }

                case CHAPTER_HOME:
                {
                    switch (friendIndex)
                    {
                        case 0: return Character.FILO;
                        case 1: return Character.HULKY_ME;
                        case 2: return Character.IRONY_ME;
                        case 3: return Character.JACKJACKY_ME;
                        case 4: return Character.KARATE_ME;
                        case 5: return Character.LOKILY_ME;
                        case 6: return Character.MYSTIQUELY_ME;
                        case 7: return Character.NARUTOLY_ME;
                    }
                    break;
                }
            }

            // This point is reached only for chapters without a table, such as CHAPTER_INTRO or a
            // level key passed by mistake, or for an out-of-range index. Index 0 can only arrive
            // here from a chapter without a table.
            if (friendIndex == 0)
                return Character.FILO;

            // Indexes beyond a chapter's table cycle through eight shared characters. For example,
            // 9 % 8 = 1 gives POWER_ME, and 8 % 8 = 0 gives ORACLE_ME. C# keeps the sign of the
            // remainder, so -3 % 8 = -3, which matches no case and takes the default.
            switch (friendIndex % 8)
            {
                case 0: return Character.ORACLE_ME;
                case 1: return Character.POWER_ME;
                case 2: return Character.QUICKSILVER_ME;
                case 3: return Character.ROBIN_ME;
                case 4: return Character.SUPER_ME;
                case 5: return Character.TRANSFORM_ME;
                case 6: return Character.ULTRA_ME;
                default: return Character.VULCAN_ME;
            }
        }
    }
}
