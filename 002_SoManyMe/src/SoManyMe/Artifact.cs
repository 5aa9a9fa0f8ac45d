/*
 * Maps artifact keys to resource names, localized names and descriptions, kinds, shop prices and
 * one fixed display order for the shop and pause screens. It also defines the byte flag values for
 * an artifact's state. Everything is static and built from switch tables, so a new artifact needs
 * a constant plus a case in each lookup that should know it. GetKey and FindKey turn strings into
 * keys, and GetResourceName, GetName and the description methods turn keys back into text. The
 * shop methods take a shop byte whose cases 0x08 and 0x10 equal IN_SHOP and IN_BLACKSMITH.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SoManyMe {
   public static class Artifact {
      /// <summary>
      /// State flags are separate bits that can be combined in one byte. NOT_FOUND (zero) is also
      /// the empty state and the miss result of the int lookups below.
      /// </summary>
      public const byte NOT_FOUND = 0x00;
      public const byte READ = 0x01;
      public const byte ON = 0x04;
      public const byte IN_INVENTORY = 0x02;
      /// <summary>
      /// A combination of two flags: 0x02 | 0x04 = 0x06.
      /// </summary>
      public const byte IN_INVENTORY_ON = IN_INVENTORY | ON;
      public const byte IN_SHOP = 0x08;
      public const byte IN_BLACKSMITH = 0x10;
      public const byte HAS_PURCHASED = 0x20;
      public const byte HAS_FORGED = 0x40;
      /// <summary>
      /// Also a combination rather than a bit of its own: IN_INVENTORY | IN_BLACKSMITH, 0x02 | 0x10
      /// = 0x12.
      /// </summary>
      public const byte ACQUIRED = 0x12;
      
      /// <summary>
      /// Values returned by GetKind. They reuse the numbers 0x01 and 0x02 but form a set apart from
      /// the state flags.
      /// </summary>
      public const byte KIND_COLLECTABLE = 0x01;
      public const byte KIND_MOD = 0x02;
      
      #region Keys
      /// <summary>
      /// These negative keys lie outside the range 1 to GetTotalArtifacts, so FindKey never returns
      /// them. Only GetResourceName knows them.
      /// </summary>
      public const int BLUEPRINT = -1;
      public const int BLUEPRINT_LOCKED = -2;
      
      /// <summary>
      /// Keys 13 to 20 have no constant, so the name, resource and description lookups return null
      /// for them.
      /// </summary>
      public const int WALLET = 1;
      public const int SPRING_FIBER = 2;
      public const int CHILI_POWDER = 3;
      public const int TULIP_ESSENCE = 4;
      public const int ABYSS_PREDATOR = 5;
      public const int UNSTABLE_BODY = 6;
      public const int RED_BARON = 7;
      public const int ETHERIZER = 8;
      public const int NINTH_RIFLE = 9;
      public const int NINTH_HELMET = 10;
      public const int FILUMINA = 11;
      public const int STONE_CALLBACK = 12;
      
      public const int VOLCANO_KEY = 21;
      public const int VOLCANO_KEY_2 = 22;
      
      public const int DIMENSIONAL_GATE = 23;
      public const int MAP = 24;
      public const int RELIC = 25;
      public const int RELIC_2 = 26;
      public const int RELIC_3 = 27;
      public const int RELIC_4 = 28;
      public const int RELIC_5 = 29;
      public const int RELIC_6 = 30;
      public const int RELIC_7 = 31;
      public const int RELIC_8 = 32;
      public const int RELIC_9 = 33;
      public const int RELIC_10 = 34;
      public const int RELIC_11 = 35;
      public const int RELIC_12 = 36;
      public const int QUARK_CRYSTAL = 37;
      public const int RAINBOW_BRIDGE = 38;
      public const int RAINBOW_KEY = 39;
      #endregion
      
      private static Dictionary<string, int> vx;

      #region // public methods
      /// <summary>
      /// Returns the highest key, 39, and not a count. Only 31 keys from 1 to 39 are defined, so a
      /// loop up to this value meets keys with no name, which FindKey skips.
      /// </summary>
      public static int GetTotalArtifacts () {
         return RAINBOW_KEY;
      }
      
      /// <summary>
      /// Exact, case-sensitive match on the resource name. Any other string, including null and the
      /// two blueprint names, returns NOT_FOUND (0). FindKey handles input with spaces or different
      /// casing.
      /// </summary>
      public static int GetKey (string resourceName) {
         switch (resourceName) {
            case "Wallet" : return WALLET;
            case "SpringFiber" : return SPRING_FIBER;
            case "ChiliPowder" : return CHILI_POWDER;
            case "TulipEssence" : return TULIP_ESSENCE;
            case "AbyssPredator" : return ABYSS_PREDATOR;
            case "UnstableBody" : return UNSTABLE_BODY;
            case "RedBaron" : return RED_BARON;
            case "Etherizer" : return ETHERIZER;
            case "NinthRifle" : return NINTH_RIFLE;
            case "NinthHelmet" : return NINTH_HELMET;
            case "Filumina" : return FILUMINA;
            case "StoneCallback" : return STONE_CALLBACK;
            case "VolcanoKey" : return VOLCANO_KEY;
            case "VolcanoKey2" : return VOLCANO_KEY_2;
            case "DimensionalGate" : return DIMENSIONAL_GATE;
            case "Map" : return MAP;
            case "Relic" : return RELIC;
            case "Relic2" : return RELIC_2;
            case "Relic3" : return RELIC_3;
            case "Relic4" : return RELIC_4;
            case "Relic5" : return RELIC_5;
            case "Relic6" : return RELIC_6;
            case "Relic7" : return RELIC_7;
            case "Relic8" : return RELIC_8;
            case "Relic9" : return RELIC_9;
            case "Relic10" : return RELIC_10;
            case "Relic11" : return RELIC_11;
            case "Relic12" : return RELIC_12;
            case "QuarkCrystal" : return QUARK_CRYSTAL;
            case "RainbowBridge" : return RAINBOW_BRIDGE;
            case "RainbowKey" : return RAINBOW_KEY;
         }

         return NOT_FOUND;
      }
      
      /// <summary>
      /// The shop argument is matched exactly against 0x01, 0x02, 0x08 and 0x10, the values of
      /// READ, IN_INVENTORY, IN_SHOP and IN_BLACKSMITH. Any of these gives the blueprint name
      /// whatever the key is. Other values fall through to the key's own name. For example,
      /// (ETHERIZER, 0x08) gives "Blueprint", while (ETHERIZER, 0x06), which is IN_INVENTORY_ON,
      /// gives "Etherizer".
      /// </summary>
      public static string GetResourceName (int key, int shop) {
         switch (shop) {
            case 0x01:
            case 0x02:
            case 0x08:
            case 0x10: return GetResourceName(BLUEPRINT);
         }
         return GetResourceName(key);
      }
      
      /// <summary>
      /// Inverse of GetKey, plus the two blueprint keys. Any key without a case returns null.
      /// </summary>
      public static string GetResourceName (int key) {
         switch (key) {
            case BLUEPRINT : return "Blueprint";
            case BLUEPRINT_LOCKED : return "BlueprintLocked";
            case WALLET : return "Wallet";
            case SPRING_FIBER : return "SpringFiber";
            case CHILI_POWDER : return "ChiliPowder";
            case TULIP_ESSENCE : return "TulipEssence";
            case ABYSS_PREDATOR : return "AbyssPredator";
            case UNSTABLE_BODY : return "UnstableBody";
            case RED_BARON : return "RedBaron";
            case ETHERIZER : return "Etherizer";
            case NINTH_RIFLE : return "NinthRifle";
            case NINTH_HELMET : return "NinthHelmet";
            case FILUMINA : return "Filumina";
            case STONE_CALLBACK : return "StoneCallback";
            case VOLCANO_KEY : return "VolcanoKey";
            case VOLCANO_KEY_2 : return "VolcanoKey2";
            case DIMENSIONAL_GATE : return "DimensionalGate";
            case MAP : return "Map";
            case RELIC : return "Relic";
            case RELIC_2 : return "Relic2";
            case RELIC_3 : return "Relic3";
            case RELIC_4 : return "Relic4";
            case RELIC_5 : return "Relic5";
            case RELIC_6 : return "Relic6";
            case RELIC_7 : return "Relic7";
            case RELIC_8 : return "Relic8";
            case RELIC_9 : return "Relic9";
            case RELIC_10 : return "Relic10";
            case RELIC_11 : return "Relic11";
            case RELIC_12 : return "Relic12";
            case QUARK_CRYSTAL : return "QuarkCrystal";
            case RAINBOW_BRIDGE : return "RainbowBridge";
            case RAINBOW_KEY : return "RainbowKey";
         }
         
         return null;
      }
      
      /// <summary>
      /// Loose lookup that strips spaces, lowercases the text and compares it with each lowercased
      /// resource name from 1 to 39. For example, "Volcano Key 2" becomes "volcanokey2" and matches
      /// key 22. Blueprint keys are never returned, a null text throws on Replace, and no match
      /// returns NOT_FOUND.
      /// </summary>
      public static int FindKey (string text) {
         string text2 = text.Replace(" ", string.Empty).ToLower();
         int total = GetTotalArtifacts();
         for (int i=1; i<=total; i++) {
            string resourceName = GetResourceName(i);
            // Keys 13 to 20 have no resource name and are skipped.
            if (resourceName == null) {
               continue;
            }
            if (text2 == resourceName.ToLower()) {
               return i;
            }
         }
         return NOT_FOUND;
      }
      #endregion

      #region // public virtual methods
      /// <summary>
      /// Localized display name, or null for keys without a case, including both blueprint keys.
      /// WALLET and RELIC pass the same text.
      /// </summary>
      public static string GetName (int key) {
         switch (key) {
            case WALLET : return Localized.Text("Pieces of the Ancient Relic");
            case SPRING_FIBER : return Localized.Text("Spring Fiber");
            case CHILI_POWDER : return Localized.Text("Chili Powder");
            case TULIP_ESSENCE : return Localized.Text("Tulip Essence");
            case ABYSS_PREDATOR : return Localized.Text("Abyss Predator");
            case UNSTABLE_BODY : return Localized.Text("Unstable Body");
            case RED_BARON : return Localized.Text("Red Baron");
            case ETHERIZER : return Localized.Text("Etherizer");
            case NINTH_RIFLE : return Localized.Text("The 9th Rifle");
            case NINTH_HELMET : return Localized.Text("The 9th Helmet");
            case FILUMINA : return Localized.Text("Filumina");
            case STONE_CALLBACK : return Localized.Text("Friend In Need");
            case VOLCANO_KEY : return Localized.Text("Volcano Key");
            case VOLCANO_KEY_2 : return Localized.Text("Volcano Key II");
            case DIMENSIONAL_GATE : return Localized.Text("Dimensional Gate");
            case MAP : return Localized.Text("Xio Globe");
            case RELIC : return Localized.Text("Pieces of the Ancient Relic");
            case RELIC_2 : return Localized.Text("Pieces of the Ancient Relic II");
            case RELIC_3 : return Localized.Text("Pieces of the Ancient Relic III");
            case RELIC_4 : return Localized.Text("Pieces of the Ancient Relic IV");
            case RELIC_5 : return Localized.Text("Pieces of the Ancient Relic V");
            case RELIC_6 : return Localized.Text("Pieces of the Ancient Relic VI");
            case RELIC_7 : return Localized.Text("Pieces of the Ancient Relic VII");
            case RELIC_8 : return Localized.Text("Pieces of the Ancient Relic VIII");
            case RELIC_9 : return Localized.Text("Pieces of the Ancient Relic IX");
            case RELIC_10 : return Localized.Text("Pieces of the Ancient Relic X");
            case RELIC_11 : return Localized.Text("Pieces of the Ancient Relic XI");
            case RELIC_12 : return Localized.Text("Pieces of the Ancient Relic XII");
            case QUARK_CRYSTAL : return Localized.Text("Quark Crystal");
            case RAINBOW_BRIDGE : return Localized.Text("Rainbow Bridge");
            case RAINBOW_KEY : return Localized.Text("Rainbow Key");
         }
         
         return null;
      }
      
      /// <summary>
      /// WALLET and the relic keys get shorter text. Every other key, unknown ones included, falls
      /// back to GetName and so can also return null.
      /// </summary>
      public static string GetShortName (int key) {
         switch (key) {
            case WALLET : return Localized.Text("Ancient Relic");
            case RELIC : return Localized.Text("Ancient Relic");
            case RELIC_2 : return Localized.Text("Ancient Relic II");
            case RELIC_3 : return Localized.Text("Ancient Relic III");
            case RELIC_4 : return Localized.Text("Ancient Relic IV");
            case RELIC_5 : return Localized.Text("Ancient Relic V");
            case RELIC_6 : return Localized.Text("Ancient Relic VI");
            case RELIC_7 : return Localized.Text("Ancient Relic VII");
            case RELIC_8 : return Localized.Text("Ancient Relic VIII");
            case RELIC_9 : return Localized.Text("Ancient Relic IX");
            case RELIC_10 : return Localized.Text("Ancient Relic X");
            case RELIC_11 : return Localized.Text("Ancient Relic XI");
            case RELIC_12 : return Localized.Text("Ancient Relic XII");
            default : return GetName(key);
         }
      }
      
      /// <summary>
      /// Unknown keys return null. WALLET, DIMENSIONAL_GATE, QUARK_CRYSTAL, RAINBOW_BRIDGE and
      /// RAINBOW_KEY pass their own name as the description.
      /// </summary>
      public static string GetDescription (int key) {
         switch (key) {
            case WALLET : return Localized.Text("Wallet");
            case SPRING_FIBER : return Localized.Text("Filo and the ME now have an urge to roll when they jump.");
            case CHILI_POWDER : return Localized.Text("Replace Jellosaur's tail whip attack with its hot breath.");
            case TULIP_ESSENCE : return Localized.Text("Attract the butterfly to journey alongside you, guiding you to the nearest treasure.");
            case ABYSS_PREDATOR : return Localized.Text("Equip Jellophant this mighty tank suit. Replace that typical cannon with powerful laser beam.");
            case UNSTABLE_BODY : return Localized.Text("Stone blocks become unstable. Make them explode and damage nearby enemies when recalled.");
            case RED_BARON : return Localized.Text("Equip BalloonBird a goggle helmet, protect its head from those deadly spikes.");
            case ETHERIZER : return Localized.Text("Filo and the ME become ethereal. All cannon fire now pass through them.");
            case NINTH_RIFLE : return Localized.Text("We know this game is too casual for you guys.");
            case NINTH_HELMET : return Localized.Text("We know this game is too casual for you guys.");
            case FILUMINA : return Localized.Text("May it be a light for you in dark places, when all other lights go out.");
            case STONE_CALLBACK : return Localized.Text("Automatic wake up last ME when everybody has turned into the stone.");
            case VOLCANO_KEY : return Localized.Text("???");
            case VOLCANO_KEY_2 : return Localized.Text("???");
            case DIMENSIONAL_GATE : return Localized.Text("Dimensional Gate");
            case MAP : return Localized.Text("Xio Map allow Filo to travel around the world.");
            case RELIC : return Localized.Text("Long time ago, people used these mysterious pieces of stone to trade things they want.");
            case RELIC_2 : return Localized.Text("Long time ago, people used these mysterious pieces of stone to trade things they want.");
            case RELIC_3 : return Localized.Text("Long time ago, people used these mysterious pieces of stone to trade things they want.");
            case RELIC_4 : return Localized.Text("Long time ago, people used these mysterious pieces of stone to trade things they want.");
            case RELIC_5 : return Localized.Text("Long time ago, people used these mysterious pieces of stone to trade things they want.");
            case RELIC_6 : return Localized.Text("Long time ago, people used these mysterious pieces of stone to trade things they want.");
            case RELIC_7 : return Localized.Text("Long time ago, people used these mysterious pieces of stone to trade things they want.");
            case RELIC_8 : return Localized.Text("Long time ago, people used these mysterious pieces of stone to trade things they want.");
            case RELIC_9 : return Localized.Text("Long time ago, people used these mysterious pieces of stone to trade things they want.");
            case RELIC_10 : return Localized.Text("Long time ago, people used these mysterious pieces of stone to trade things they want.");
            case RELIC_11 : return Localized.Text("Long time ago, people used these mysterious pieces of stone to trade things they want.");
            case RELIC_12 : return Localized.Text("Long time ago, people used these mysterious pieces of stone to trade things they want.");
            case QUARK_CRYSTAL : return Localized.Text("Quark Crystal");
            case RAINBOW_BRIDGE : return Localized.Text("Rainbow Bridge");
            case RAINBOW_KEY : return Localized.Text("Rainbow Key");
         }
         
         return null;
      }
      
      /// <summary>
      /// Returns exactly what GetDescription returns for the same key.
      /// </summary>
      public static string GetShortDescription (int key) {
         return GetDescription(key);
      }
      
      /// <summary>
      /// The eleven keys SPRING_FIBER through STONE_CALLBACK (2 to 12) are mods. Every other int is
      /// reported as collectable, including WALLET, the relics, unused keys and negative keys.
      /// </summary>
      public static byte GetKind (int key) {
         switch (key) {
            case SPRING_FIBER:
            case CHILI_POWDER:
            case TULIP_ESSENCE:
            case ABYSS_PREDATOR:
            case UNSTABLE_BODY:
            case RED_BARON:
            case ETHERIZER:
            case NINTH_RIFLE:
            case NINTH_HELMET:
            case FILUMINA:
            case STONE_CALLBACK: return KIND_MOD;
         }
         
         return KIND_COLLECTABLE;
      }
      #endregion
      
      #region // public shop methods
      /// <summary>
      /// Shop 0x08 (IN_SHOP) prices only the rifle, helmet, tulip and Filumina, while shop 0x10
      /// (IN_BLACKSMITH) prices all eleven mods. Any key without a case, and any other shop value,
      /// reaches the default of 3. For example, ETHERIZER costs 5 at 0x10 but 3 at 0x08, and
      /// TULIP_ESSENCE costs 1 at 0x08 but 3 at 0x10.
      /// </summary>
      public static int GetShopPrice (int key, byte shop) {
         switch (shop) {
            case 0x08:
               switch (key) {
                  case NINTH_RIFLE:
                  case NINTH_HELMET:
                     return 1;
                  case TULIP_ESSENCE:
                     return 1;
                  case FILUMINA:
                     return 5;
               }
               // Leaves the outer switch so that unlisted keys get the default price.
               break;
               
            case 0x10:  // in blacksmith 
               switch (key) {
                  case SPRING_FIBER :
                     return 1;
                  case CHILI_POWDER:
                  case TULIP_ESSENCE:
                  case ABYSS_PREDATOR:
                  case UNSTABLE_BODY:
                  case RED_BARON:
                     return 3;
                  case ETHERIZER:
                     return 5;
                  case NINTH_RIFLE:
                  case NINTH_HELMET:
                     return 1;
                  case FILUMINA:
                     return 5;
                  case STONE_CALLBACK:
                     return 2;
               }
               break;
         }
         
         return 3;
      }
      
      /// <summary>
      /// Every branch returns the plain description, so the shop value does not change the result.
      /// </summary>
      public static string GetShopDescription (int key, byte shop) {
         switch (shop) {
            case 0x08: return GetDescription(key);
            case 0x10: return GetDescription(key);
         }
         return GetDescription(key);
      }
      
      /// <summary>
      /// At 0x08 the short name gets an unlocalized " Core" suffix; CHILI_POWDER becomes the
      /// localized "Chili Powder" followed by " Core". string.Format renders a null short name as
      /// empty, so an unknown key gives " Core" at 0x08 but null for other shop values.
      /// </summary>
      public static string GetShopName (int key, byte shop) {
         switch (shop) {
            case 0x08: return string.Format("{0} Core", GetShortName(key));
            case 0x10: return GetShortName(key);
         }
         return GetShortName(key);
      }

      /// <summary>
      /// The shop layout reuses the pause layout, so these two methods forward to the pause
      /// versions.
      /// </summary>
      public static int GetTotalShopArtifacts () {
         return GetTotalPauseArtifacts();
      }
      
      public static int GetShopArtifactKey (int displayKey) {
         return GetPauseArtifactKey(displayKey);
      }
      #endregion
      
      #region // public shop layout helpers
      /// <summary>
      /// Returns 11, the number of slots in GetPauseArtifactKey. It equals FILUMINA's key only in
      /// number, and it has to stay equal to the size of that table.
      /// </summary>
      public static int GetTotalPauseArtifacts () {
         return FILUMINA;
      }
      
      /// <summary>
      /// Maps a display slot from 0 to 10 to a mod key, each of the eleven mods appearing once.
      /// Slots outside that range return NOT_FOUND (0), which has no resource name.
      /// </summary>
      public static int GetPauseArtifactKey (int displayKey) {
         switch (displayKey) {
            case 0 : return ABYSS_PREDATOR;
            case 1 : return CHILI_POWDER;
            case 2 : return ETHERIZER;
            case 3 : return FILUMINA;
            case 4 : return NINTH_RIFLE;
            case 5 : return NINTH_HELMET;
            case 6 : return RED_BARON;
            case 7 : return SPRING_FIBER;
            case 8 : return TULIP_ESSENCE;
            case 9 : return UNSTABLE_BODY;
            case 10 : return STONE_CALLBACK;
         }
         
         return NOT_FOUND;
      }
      #endregion
   }
}
