/*
 * Places the player when the lobby loads: it warps the camera and spawns the protagonist at the
 * gate whose levelName matches the saved "Location.Last", or at spawnPoint otherwise. It then
 * locks or unlocks each gate by comparing the acquired friend count with that level's requirement.
 */
using UnityEngine;
using SoManyMe;

public class CastleLobby : MonoBehaviour
{
	public Transform spawnPoint;
	public BonusGate[] gates;
	
	void Awake () {
		BonusGate visitedGate = null;
		if (PlayerPrefs.HasKey("Location.Last")) {
			string lastLevel = PlayerPrefs.GetString("Location.Last");
			// The scan runs from the end, so if two gates share a level name, the higher-index
			// gate is used.
			for (int i = gates.Length-1; i >= 0; --i) {
				BonusGate gate = gates[i];
				if (gate.levelName == lastLevel) {
					visitedGate = gate;
					break;
				}
			}
		}
		Vector3 pos;
		if (visitedGate != null) {
			pos = visitedGate.body.position;
		} else {
			pos = spawnPoint.position;
		}
		
		World.camera.WarpToPoint(pos + World.camera.targetOffset);
		World.current.SpawnAgent(
			(int)AgentTypes.Proagonist,
			pos,
			Quaternion.identity);
		
		int n = Preference.profile.CountAcquiredFriends();
		for (int i = gates.Length-1; i >= 0; --i) {
			BonusGate gate = gates[i];
			int levelKey = Level.GetLevelKey(gate.levelName);
			int require = Level.GetRequiredFriendsToUnlockLevel(levelKey);
			// A gate requiring 3 friends unlocks when exactly 3 are acquired.
			if (require <= n) {
				gate.UnlockGate();
			} else {
				gate.LockGate();
			}
		}
	}
}
