// Stand-in for SteamGameObject, the game's glue to Steamworks: no Steam is here (state 2, "dll not found"); reports are kept and printed to the console.
using System;
using System.Collections.Generic;

public static class SteamGameObject {
	/// As the terminal's /steam reads it: 0 idle, 1 require restart, 2 dll not found, 3 init failed, 10 ok.
	public static int state = 2;
	/// The achievement keys reported, and the last score reported for each key.
	public static readonly HashSet<int> achievements = new HashSet<int>();
	public static readonly Dictionary<int, int> scores = new Dictionary<int, int>();

	public static void ReportAchievement(int achievementKey) {
		achievements.Add(achievementKey);
		Console.WriteLine("steam: achievement " + achievementKey);
	}

	public static void ReportAchievementScore(int achievementKey, int score, int required) {
		scores[achievementKey] = score;
		Console.WriteLine("steam: achievement " + achievementKey + " " + score + "/" + required);
	}

	public static void StoreStats() {
		Console.WriteLine("steam: store stats");
	}

	public static void ResetAllStats() {
		achievements.Clear();
		scores.Clear();
		Console.WriteLine("steam: reset all stats");
	}

	public static void ActivateGameOverlay(string dialog) {
		Console.WriteLine("steam: overlay " + dialog);
	}

	public static void Shutdown() {
		Console.WriteLine("steam: shutdown");
	}
}
