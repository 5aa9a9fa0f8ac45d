/*
 * Defines integer keys for characters and maps them to costume resource names and localized
 * display names. The keys fall in two blocks, 0x01 to 0x40 with a gap and 0x65 to 0x71. Only the
 * second block has costume names, while GetName covers both. Every lookup is static and built from
 * switch tables, and unknown keys return null.
 */
using UnityEngine;

namespace SoManyMe {
   public class Character {
      #region // public static constants
      /// <summary>
      /// The first block stops after SILLY_ME at 0x06, and keys 0x07 to 0x0A are unassigned.
      /// </summary>
      public const int FILO = 0x01;
      public const int BRAINY_ME = 0x02;
      public const int ME_TOO = 0x03;
      public const int STURDY_ME = 0x04;
      public const int GENERI_ME = 0x05;
      public const int SILLY_ME = 0x06;
      /// <summary>
      /// From here keys run without a gap up to VULCAN_ME at 0x40 (64).
      /// </summary>
      public const int BASHY_ME = 0x0B;
      public const int GRUMPY_ME = 0x0C;
      public const int DREAMY_ME = 0x0D;
      public const int HAPPY_ME = 0x0E;
      public const int SLEEPY_ME = 0x0F;
      public const int SNEEZY_ME = 0x10;
      public const int SMILEY_ME = 0x11;
      public const int AWESOMELY_ME = 0x12;
      public const int BRAVELY_ME = 0x13;
      public const int COURAGY_ME = 0x14;
      public const int DAREY_ME = 0x15;
      public const int EDGY_ME = 0x16;
      public const int FEISTY_ME = 0x17;
      public const int GUSTSY_ME = 0x18;
      public const int HARDY_ME = 0x19;
      public const int INFINITY_ME = 0x1A;
      public const int JOLLY_ME = 0x1B;
      public const int KINDLY_ME = 0x1C;
      public const int LUCKY_ME = 0x1D;
      public const int MANLY_ME = 0x1E;
      public const int NEATLY_ME = 0x1F;
      public const int ODDLY_ME = 0x20;
      public const int PERKY_ME = 0x21;
      public const int QUIETLY_ME = 0x22;
      public const int RACILY_ME = 0x23;
      public const int SMARTLY_ME = 0x24;
      public const int TOUGHTLY_ME = 0x25;
      public const int UNUSALLY_ME = 0x26;
      public const int VAGARY_ME = 0x27;
      public const int WEALTHY_ME = 0x28;
      public const int YUMMY_ME = 0x29;
      public const int ZIPPY_ME = 0x2A;
      public const int ASTRO_ME = 0x2B;
      public const int BATLY_ME = 0x2C;
      public const int CATLY_ME = 0x2D;
      public const int DOCTOR_ME = 0x2E;
      public const int ELASTY_ME = 0x2F;
      public const int FLASHY_ME = 0x30;
      public const int GOKULY_ME = 0x31;
      public const int HULKY_ME = 0x32;
      public const int IRONY_ME = 0x33;
      public const int JACKJACKY_ME = 0x34;
      public const int KARATE_ME = 0x35;
      public const int LOKILY_ME = 0x36;
      public const int MYSTIQUELY_ME = 0x37;
      public const int NARUTOLY_ME = 0x38;
      public const int ORACLE_ME = 0x39;
      public const int POWER_ME = 0x3A;
      public const int QUICKSILVER_ME = 0x3B;
      public const int ROBIN_ME = 0x3C;
      public const int SUPER_ME = 0x3D;
      public const int TRANSFORM_ME = 0x3E;
      public const int ULTRA_ME = 0x3F;
      public const int VULCAN_ME = 0x40;

      /// <summary>
      /// The second block starts at 0x65 (101), after an unassigned range from 0x41 to 0x64, and
      /// runs without a gap to UNKNOWN at 0x71 (113).
      /// </summary>
      public const int ASIMOV = 0x65;
      public const int FLORA = 0x66;
      /// <summary>
      /// Its own key and costume resource, but GetName gives it the same text as FLORA.
      /// </summary>
      public const int FLORA_HIDDEN = 0x67;
      public const int WOODWORD = 0x68;
      public const int COMMANDO = 0x69;
      public const int JUGGERNAUT = 0x6A;
      public const int BLACKSMITH = 0x6B;
      public const int JUGGERNAUT_RADIO = 0x6C;
      public const int DUFFON = 0x6D;
      public const int ADMIRAL = 0x6E;
      public const int FOBAN = 0x6F;
      public const int SHOPKEEPER = 0x70;
      public const int UNKNOWN = 0x71;
      #endregion

      /// <summary>
      /// Every member is static, so an instance carries no state.
      /// </summary>
      public Character() {}

      /// <summary>
      /// Returns 128 (0x7F + 1). This is a bound above the highest key, 0x71, and not the number of
      /// defined characters, which is 73 (6 + 54 in the first block, 13 in the second).
      /// </summary>
      public static int GetTotalCharacters () {
         return 0x7F + 1;
      }

      /// <summary>
      /// Only the 13 keys from 0x65 to 0x71 have costume resource names. FILO, every ME key and any
      /// other value return null. The resource string does not always follow the constant; for
      /// example, ASIMOV maps to "Dad" and JUGGERNAUT_RADIO to "Radio".
      /// </summary>
      public static string GetCostumeResourceName (int key) {
         switch (key) {
            case ASIMOV: return "Dad";
            case FLORA : return "Flora";
            case FLORA_HIDDEN : return "HiddenFlora";
            case WOODWORD: return "Woodword";
            case COMMANDO: return "Commando";
            case BLACKSMITH: return "Blacksmith";
            case SHOPKEEPER: return "Shopkeeper";
            case JUGGERNAUT: return "Juggernaut";
            case JUGGERNAUT_RADIO: return "Radio";
            case DUFFON: return "Duffon";
            case FOBAN: return "Foban";
            case ADMIRAL: return "Admiral";
            case UNKNOWN: return "Unknown";
         }
         return null;
      }
      
      /// <summary>
      /// Covers all 73 defined keys, and anything else, including the unassigned gaps, returns
      /// null. The text passed to Localized.Text is the spelling shown to players, which can differ
      /// from the constant, such as JACKJACKY_ME as "Jack Jacky Me".
      /// </summary>
      public static string GetName (int characterKey) {
         switch (characterKey) {
            case FILO: return Localized.Text("Filo");
            case BRAINY_ME: return Localized.Text("Brainy Me");
            case ME_TOO: return Localized.Text("Me Too");
            case STURDY_ME: return Localized.Text("Sturdy Me");
            case GENERI_ME: return Localized.Text("Generi Me");
            case SILLY_ME: return Localized.Text("Silly Me");
            
            case BASHY_ME: return Localized.Text("Bashy Me");
            case GRUMPY_ME: return Localized.Text("Grumpy Me");
            case DREAMY_ME: return Localized.Text("Dreamy Me");
            case HAPPY_ME: return Localized.Text("Happy Me");
            case SLEEPY_ME: return Localized.Text("Sleepy Me");
            case SNEEZY_ME: return Localized.Text("Sneezy Me");
            case SMILEY_ME: return Localized.Text("Smiley Me");
            case AWESOMELY_ME: return Localized.Text("Awesomely Me");
            case BRAVELY_ME: return Localized.Text("Bravely Me");
            case COURAGY_ME: return Localized.Text("Couragy Me");
            
            case DAREY_ME: return Localized.Text("Darey Me");
            case EDGY_ME: return Localized.Text("Edgy Me");
            case FEISTY_ME: return Localized.Text("Feisty Me");
            case GUSTSY_ME: return Localized.Text("Gustsy Me");
            case HARDY_ME: return Localized.Text("Hardy Me");
            case INFINITY_ME: return Localized.Text("Infinity Me");
            case JOLLY_ME: return Localized.Text("Jolly Me");
            case KINDLY_ME: return Localized.Text("Kindly Me");
            case LUCKY_ME: return Localized.Text("Lucky Me");
            case MANLY_ME: return Localized.Text("Manly Me");
            
            case NEATLY_ME: return Localized.Text("Neatly Me");
            case ODDLY_ME: return Localized.Text("Oddly Me");
            case PERKY_ME: return Localized.Text("Perky Me");
            case QUIETLY_ME: return Localized.Text("Quietly Me");
            case RACILY_ME: return Localized.Text("Racily Me");
            case SMARTLY_ME: return Localized.Text("Smartly Me");
            case TOUGHTLY_ME: return Localized.Text("Toughtly Me");
            case UNUSALLY_ME: return Localized.Text("Unusally Me");
            case VAGARY_ME: return Localized.Text("Vagary Me");
            case WEALTHY_ME: return Localized.Text("Wealthy Me");
            
            case YUMMY_ME: return Localized.Text("Yummy Me");
            case ZIPPY_ME: return Localized.Text("Zippy Me");
            case ASTRO_ME: return Localized.Text("Astro Me");
            case BATLY_ME: return Localized.Text("Batly Me");
            case CATLY_ME: return Localized.Text("Catly Me");
            case DOCTOR_ME: return Localized.Text("Doctor Me");
            case ELASTY_ME: return Localized.Text("Elasty Me");
            case FLASHY_ME: return Localized.Text("Flashy Me");
            case GOKULY_ME: return Localized.Text("Gokuly Me");
            case HULKY_ME: return Localized.Text("Hulky Me");
            
            case IRONY_ME: return Localized.Text("Irony Me");
            case JACKJACKY_ME: return Localized.Text("Jack Jacky Me");
            case KARATE_ME: return Localized.Text("Karate Me");
            case LOKILY_ME: return Localized.Text("Lokily Me");
            case MYSTIQUELY_ME: return Localized.Text("Mystiquely Me");
            case NARUTOLY_ME: return Localized.Text("Narutoly Me");
            case ORACLE_ME: return Localized.Text("Oracle Me");
            case POWER_ME: return Localized.Text("Power Me");
            case QUICKSILVER_ME: return Localized.Text("Quicksilver Me");
            case ROBIN_ME: return Localized.Text("Robin Me");
            case SUPER_ME: return Localized.Text("Super Me");
            case TRANSFORM_ME: return Localized.Text("Transform Me");
            case ULTRA_ME: return Localized.Text("Ultra Me");
            case VULCAN_ME: return Localized.Text("Vulcan Me");
            
            // Several of these display names differ from the constant. COMMANDO shows as "Squad
            // Leader", ADMIRAL as "Foban Commander", FOBAN as "Last Foban", BLACKSMITH as
            // "Roktarh" and SHOPKEEPER as "Kohdrof".
            case ASIMOV: return Localized.Text("Asimov");
            case FLORA: return Localized.Text("Flora");
            // Same text as FLORA, so the two keys can't be told apart by name.
            case FLORA_HIDDEN: return Localized.Text("Flora");
            case WOODWORD: return Localized.Text("Woodword");
            case COMMANDO: return Localized.Text("Squad Leader");
            case BLACKSMITH: return Localized.Text("Roktarh");
            case SHOPKEEPER: return Localized.Text("Kohdrof");
            case JUGGERNAUT: return Localized.Text("Juggernaut Captain");
            case JUGGERNAUT_RADIO: return Localized.Text("Mk2 Radio");
            case DUFFON: return Localized.Text("Duffon");
            case ADMIRAL: return Localized.Text("Foban Commander");
            case FOBAN: return Localized.Text("Last Foban");
            // UNKNOWN passes "???" as its name.
            case UNKNOWN: return Localized.Text("???");
         }
         
         return null;
      }
   }
}
