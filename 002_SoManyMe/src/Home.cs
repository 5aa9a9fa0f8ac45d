/*
 * Sets up the home hub on load, then plays any pending story scenes based on the saved profile.
 * Awake picks the day or night props, disables the tunnel gate colliders and spawns the player at
 * the gate or tower matching the last saved location. Start opens purchases, restores what earlier
 * scenes revealed, unlocks gates and awaits each qualifying scene in a fixed order, so no two
 * overlap. Each scene's debug flag both forces that scene to play and skips restoring its result
 * beforehand.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SoManyMe;

public class Home : MonoBehaviour {
	public TunnelGate[] gates;
	public ClockTower clockTower;
	public GameObject onlyDay;
	public GameObject onlyNight;
	public MeDisappearScene meDisappearScene;
	public UnlockTunnel345Scene unlock345Scene;
	public ShopScene shopScene;
	public ClockTowerScene clockTowerScene;
	public HomeDragolaScene homeDragolaScene;
	public HomeBomberScene homeBomberScene;
	public HomeTankieScene homeTankieScene;

	void Awake () {
		int cp = Preference.profile.CountTouchedLumosPoles();
		// The night set is used from 15 touched poles upward; 14 or fewer keep the day set.
		if (cp >= 15) {
			SMMTools.SetActive(onlyDay.gameObject, false);
			SMMTools.SetActive(onlyNight.gameObject, true);
		} else {
			SMMTools.SetActive(onlyDay.gameObject, true);
			SMMTools.SetActive(onlyNight.gameObject, false);
		}
		for (int i=gates.Length-1; i>=0; --i) {
			gates[i].collider.enabled = false;
		}
		// The last location name becomes a chapter key. Keys 10 through 50 pick gates[0] to
		// gates[4], and 100 spawns at the clock tower; for example, 30 uses gates[2]. Any other
		// key, or no saved key, falls through to gates[0].
		if (PlayerPrefs.HasKey("Location.Last")) {
			string name = PlayerPrefs.GetString("Location.Last");
			int levelKey = Level.GetLevelKey(name);
			int chapterKey = Level.GetChapterKey(levelKey);
			if (chapterKey==1*10) {
				SpawnFargoAtTunnelGate(gates[0]);
				return;
			} else if (chapterKey==2*10) {
				SpawnFargoAtTunnelGate(gates[1]);
				return;
			} else if (chapterKey==3*10) {
				SpawnFargoAtTunnelGate(gates[2]);
				return;
			} else if (chapterKey==4*10) {
				SpawnFargoAtTunnelGate(gates[3]);
				return;
			} else if (chapterKey==5*10) {
				SpawnFargoAtTunnelGate(gates[4]);
				return;
			} else if (chapterKey==100) {
				// Same steps as SpawnFargoAtTunnelGate, applied to the clock tower, whose
				// CloseGate takes no argument.
				clockTower.OpenGate();
				clockTower.clip["open"].time = clockTower.clip["open"].length;
				clockTower.CloseGate();
				Vector3 p = clockTower.body.position;
				World.camera.WarpToPoint(p + World.camera.targetOffset);
				World.current.SpawnAgent(Family.FARGO, p, Quaternion.identity);
				return;
			}
		}
		SpawnFargoAtTunnelGate(gates[0]);
	}

	/// <summary>
	/// Jumps the gate's open animation to its last frame and closes the gate. It then warps the
	/// camera to the gate body plus the camera's target offset and spawns the player at the body.
	/// </summary>
	private void SpawnFargoAtTunnelGate (TunnelGate gate) {
		gate.OpenGate();
		gate.clip["open"].time = gate.clip["open"].length;
		gate.CloseGate(false);
		Vector3 p = gate.body.position;
		World.camera.WarpToPoint(p + World.camera.targetOffset);
		World.current.SpawnAgent(Family.FARGO, p, Quaternion.identity);
	}
	
	private IEnumerator Start () {
		// Purchase entries are registered on every load; the second group is added only when both
		// DEFEAT_DUFFON and DEFEAT_JUGGERNAUT are earned.
		Preference.profile.MakeArtifactPurchasableAt(Artifact.NINTH_RIFLE, 8);
		Preference.profile.MakeArtifactPurchasableAt(Artifact.TULIP_ESSENCE, 8);
		Preference.profile.MakeCostumePurchasableAt(Costume.PANDA, 8);
		Preference.profile.MakeCostumePurchasableAt(Costume.FLYINGHAWK, 8);
		Preference.profile.MakeCostumePurchasableAt(Costume.BEAR, 8);
		Preference.profile.MakeCostumePurchasableAt(Costume.MONKEY, 8);
		Preference.profile.MakeCostumePurchasableAt(Costume.RABBIT, 8);
		if (Preference.profile.HasEarnStory(Story.DEFEAT_DUFFON) && Preference.profile.HasEarnStory(Story.DEFEAT_JUGGERNAUT)) {
			Preference.profile.MakeArtifactPurchasableAt(Artifact.FILUMINA, 8);
			Preference.profile.MakeArtifactPurchasableAt(Artifact.NINTH_HELMET, 8);
			Preference.profile.MakeCostumePurchasableAt(Costume.MUSHROOM, 8);
			Preference.profile.MakeCostumePurchasableAt(Costume.PIRATE, 8);
			Preference.profile.MakeCostumePurchasableAt(Costume.PIKEMAN, 8);
			Preference.profile.MakeCostumePurchasableAt(Costume.PIXEL, 8);
			Preference.profile.MakeCostumePurchasableAt(Costume.FLOWER, 8);
		}
		Preference.profile.Commit();
		// Restores the lasting results of scenes already seen, except for any scene in debug,
		// which then plays from its starting look.
		if (!shopScene.debug && Preference.profile.HasEarnStory(Story.UNLOCK_DEVIL_SHOP)) {
			SMMTools.SetActive(shopScene.shop, true);
		}
		if (!clockTowerScene.debug && Preference.profile.HasEarnStory(Story.UNLOCK_CLOCK_TOWER)) {
			clockTower.UnlockGate();
			clockTower.PlayAmbient();
		}
		if (!homeDragolaScene.debug && Preference.profile.HasEarnStory(Story.HOME_DRAGOLA)) {
			SMMTools.SetActive(homeDragolaScene.transformer, true);
		}
		if (!homeTankieScene.debug && Preference.profile.HasEarnStory(Story.HOME_TANKIE)) {
			SMMTools.SetActive(homeTankieScene.transformer, true);
		}
		if (!homeBomberScene.debug && Preference.profile.HasEarnStory(Story.HOME_BOMBER)) {
			SMMTools.SetActive(homeBomberScene.transformer, true);
		}
		// gates[0] is always unlocked, and gates[1] is unlocked once BlacksmithScene has saved
		// FIRST_ARTIFACT.
		gates[0].UnlockGate();
		if (Preference.profile.HasEarnStory(Story.FIRST_ARTIFACT)) {
			gates[1].UnlockGate();
		}
		if (meDisappearScene.debug || !Preference.profile.HasEarnStory(Story.ME_DISAPPEAR)) {
			yield return meDisappearScene.Play();
		}
		// When the 3-4-5 scene plays, these gates are not unlocked here. They are unlocked
		// directly only once UNLOCK_TUNNEL_345 is already saved.
		if (unlock345Scene.debug || (!Preference.profile.HasEarnStory(Story.UNLOCK_TUNNEL_345) && Preference.profile.HasEarnStory(Story.JUGGERNAUT_FLEE))) {
			yield return unlock345Scene.Play();
		} else if (Preference.profile.HasEarnStory(Story.UNLOCK_TUNNEL_345)) {
			gates[2].UnlockGate();
			gates[3].UnlockGate();
			gates[4].UnlockGate();
		}
		if (shopScene.debug || (!Preference.profile.HasEarnStory(Story.UNLOCK_DEVIL_SHOP) && (
			Preference.profile.HasEarnStory(Story.DEFEAT_DUFFON) || Preference.profile.HasEarnStory(Story.DEFEAT_JUGGERNAUT)))) {
			yield return shopScene.Play();
		}
		if (clockTowerScene.debug || (!Preference.profile.HasEarnStory(Story.UNLOCK_CLOCK_TOWER) && (
			Preference.profile.HasEarnStory(Story.JUGGERNAUT_FLEE) || Preference.profile.HasEarnStory(Story.DEFEAT_DUFFON) || Preference.profile.HasEarnStory(Story.DEFEAT_JUGGERNAUT)))) {
			yield return clockTowerScene.Play();
		}

		// One-time reward after ESCAPE_VOLCANO that adds IN_INVENTORY to SIR's costume status,
		// reports achievements and shows the costume. The status is set before
		// CountAcquiredCostumes runs, so the reported count is taken after SIR changes.
		if (!Preference.profile.HasEarnStory(Story.SAFE_AND_SOUND) && Preference.profile.HasEarnStory(Story.ESCAPE_VOLCANO)) {
			byte sirStatus = Preference.profile.GetCostumeStatus(Costume.SIR);
			sirStatus |= Costume.IN_INVENTORY;
			Preference.profile.EarnStory(Story.SAFE_AND_SOUND);
			Preference.profile.SetCostumeStatus(Costume.SIR, sirStatus);
			Preference.profile.ReportAchievement(Achievement.BOSS_05);
	        Preference.profile.ReportAchievementScore(
				Achievement.SCORE_COLLECT_COSTUME, (byte)Preference.profile.CountAcquiredCostumes());
	        Preference.profile.ReportCompletionAchievementScore();
			Preference.profile.Commit();
			World.current.gui.ShowCostume(Costume.SIR);
		}

		// Also needs FIRST_ARTIFACT. A player who already has BECOME_DRAGOLA when first earning
		// the artifact sees the Dragola in BlacksmithScene's gate reveal, which saves HOME_DRAGOLA
		// so this scene does not play.
		if (homeDragolaScene.debug || (!Preference.profile.HasEarnStory(Story.HOME_DRAGOLA) && (
			Preference.profile.HasEarnStory(Story.BECOME_DRAGOLA) && Preference.profile.HasEarnStory(Story.FIRST_ARTIFACT)))) {
			yield return homeDragolaScene.Play();
		}
		if (homeTankieScene.debug || (!Preference.profile.HasEarnStory(Story.HOME_TANKIE) && (
			Preference.profile.HasEarnStory(Story.BECOME_TANKIE)))) {
			yield return homeTankieScene.Play();
		}
		if (homeBomberScene.debug || (!Preference.profile.HasEarnStory(Story.HOME_BOMBER) && (
			Preference.profile.HasEarnStory(Story.BECOME_BOMBER)))) {
			yield return homeBomberScene.Play();
		}

		World.camera.Resume();
	}
}
