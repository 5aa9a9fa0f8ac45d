using UnityEngine;

namespace SoManyMe {
	/// <summary>
	/// Numbered story milestones. Values are not contiguous: gaps sit between 12 and 20, 43 and 50,
	/// 53 and 60, so new entries must not reuse an existing number.
	/// </summary>
	public static class Story {
		// static Story methods
		// 神秘力量环绕着（世界），注射魔法，打开宇宙者的心扉，召唤再造出Generi，观看世界，找到生存暗石
		public const int MOVEMENT = 1; // 获得了移动能力
		public const int POWERUP = 2; // 获得了攻击能力
		public const int TRANSFORM = 3; // 切换Fargo
		public const int RECALL = 4; // 查看任务板
		public const int ENEMIES = 5; // 遭遇敌人
		public const int MAP = 6; // 探索地图
		public const int CALL_JUMP = 7; // Skip cut map
		public const int TELEPORTER = 8; // 开启传送门
		public const int FUMEBLOOM = 9; // 召唤Generi 3
		public const int FUSION = 10; // 自动融合Fargo
		public const int CREATURE = 11; // 召唤Generi 4
		public const int DEFEAT_DOOMBLOOM = 12; // 战胜Generi 3
		public const int GLOBE_RUIN = 20; // 祖传超火箭城堡大事件开始
		public const int ME_DISAPPEAR = 21; // 世界开始消散
		public const int FIRST_ARK_SEED2 = 22; // 发现Ark Seed核心
		public const int TALENT_GEL = 23; // Talent 导师介绍未来的
		public const int WORM = 24; // 遭遇第一只Worm
		public const int CANNON = 25; // 大炮也出现了
		public const int PLUMBERRY = 26; // 修理工Plumberry提示找瓶火麒麟骨粉
		public const int BOUNCING_SHROOM = 27; // 遭遇第二只Worm
		public const int SENTRY_BOT = 28; // 开始担忧乱世
		public const int CLOUD9 = 29; // 云哥出现，打听消息，履盟不履危
		public const int JUGGERNAUT_FLEE = 30; // 百足虫逃走，让我们去追
		public const int WEIRD = 31; // 兔女郎受伤了，血条都没了
		public const int MOONLIGHT = 32; // 月读老板失踪了
		public const int GENERI = 33; // 遭遇Generi
		public const int LUNA_GEL = 34; // Luna导师遇到危险
		public const int WORM_2 = 35; // 遭遇第三只Worm
		public const int FAMEBLOOM = 36; // 召唤Generi 2
		/// <summary>
		/// TROOPERBLOCK takes 40 out of line with its neighbours; TANK, DEVIL_SKULL and
		/// DEFEAT_JUGGERNAUT hold 37 to 39.
		/// </summary>
		public const int TROOPERBLOCK = 40;
		public const int TANK = 37; // 变强了，可以拥抱大地了
		public const int DEVIL_SKULL = 38; // 开启了大招
		public const int DEFEAT_JUGGERNAUT = 39; // Generic战胜了
		public const int SILLY = 41; // 做了一个调皮的动作
		public const int QUARK_CRYSTAL = 42; // quark碎片
		public const int DEFEAT_DUFFON = 43; // 战胜龙蛋
		public const int VOLCANO_GATE = 50;
		public const int VOLCANO_GATE_2 = 51;
		public const int DEFEAT_FOBAN = 52;
		public const int ESCAPE_VOLCANO = 53;
		// 铁匠
		public const int MEET_BLACKSMITH = 60;
		public const int PASS_TUNNEL_2 = 61;
		public const int PASS_TUNNEL_3 = 62;
		public const int PASS_TUNNEL_4 = 63;
		public const int PASS_TUNNEL_5 = 64;
		public const int UNLOCK_TUNNEL_345 = 65;
		public const int UNLOCK_DEVIL_SHOP = 66;
		public const int UNLOCK_CLOCK_TOWER = 67;
		public const int MEET_SHOPKEEPER = 68;
		public const int FIRST_ARTIFACT = 69;
		public const int SAFE_AND_SOUND = 70;
		// make friend with DragBit
		public const int BECOME_DRAGOLA = 71;
		public const int BECOME_TANKIE = 72;
		public const int BECOME_BOMBER = 73;
		// join back home'
		public const int HOME_DRAGOLA = 74;
		public const int HOME_TANKIE = 75;
		public const int HOME_BOMBER = 76;

		/// <summary>
		/// Fixed capacity of 128, independent of the constants above; every milestone value must
		/// stay below it if callers size storage from this.
		/// </summary>
		public static int GetTotalStories() {
			return 128;
		}
	}

}
