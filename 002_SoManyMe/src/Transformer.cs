/*
 * Spawns a dinosaur at the gate once every checker's value is true. Start maps the chosen Dinosaur
 * to a Family id and preloads it together with the smoke effect. OnCheckerActive waits until all
 * checkers are on; 0.1 seconds later OnAllCheckersActive replaces any active dinosaur of that kind
 * and spawns the new one. On the way it applies profile upgrades and records story and achievement
 * progress.
 */
using UnityEngine;
using System.Collections;

public class Transformer : MonoBehaviour {
  public enum Dinosaur {
    Dragola,
    Bomber,
    Tankie
  }

  public SFXSet sound;
  public SFX transformSound;
  public SFX checkerSound;

  int mDinosaurFamily = 0;
  public Dinosaur dinosaur;
  public TransformerChecker[] checkers;
  public Transform gate;

  void Start() {
    switch (dinosaur) {
    case Dinosaur.Dragola: mDinosaurFamily = Family.DRAGOLA; break;
    case Dinosaur.Bomber: mDinosaurFamily = Family.BOMBER; break;
    case Dinosaur.Tankie: mDinosaurFamily = Family.TANKIE; break;
    }

    World.current.LoadAgent(Family.FX_SMOKE_BOMB);
    World.current.LoadAgent(mDinosaurFamily);
  }

  // called when Trigger triggered
  public void OnCheckerActive(TransformerChecker checker) {
    // Any checker still off stops here; with an empty checkers array the spawn starts at once.
    for (int i = checkers.Length - 1; i >= 0; i--) {
      if (!checkers[i].value) { return; }
    }

    // all triggers are on, spawn a dinosaur
    StartCoroutine(StepSpawnDinosaur());
  }

  IEnumerator StepSpawnDinosaur() {
    yield return new WaitForSeconds(0.1f);
    OnAllCheckersActive();
  }

  void OnAllCheckersActive() {
    // Checked after the 0.1 second wait, so the spawn goes ahead only if Fargo is the player and
    // no level reset is running.
    if (World.current.fargo != World.current.player) { return; }
    if (World.current.isResettingLevel) { return; }
    sound.Play(transformSound);
    sound.RemoveAllSources(4.0f);
    World.current.SpawnAgent(Family.FX_SMOKE_BOMB, gate.position, Quaternion.identity);
    Agent original = null;
    int family = mDinosaurFamily;
    if (family == Family.DRAGOLA) {
      original = World.current.dragola;
      // Artifact mods swap only the spawned family; the dinosaur to replace is still looked up by
      // the base kind.
      if (SoManyMe.Preference.profile.Mod(SoManyMe.Artifact.CHILI_POWDER)) {
        family = Family.FIRE_DRAGOLA;
      }
      // The profile is committed only when EarnStory or ReportAchievement returns true.
      if (SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.BECOME_DRAGOLA)) {
        SoManyMe.Preference.profile.Commit();
      }
      if (SoManyMe.Preference.profile.ReportAchievement(SoManyMe.Achievement.CREATE_DRAGOLA)) {
        SoManyMe.Preference.profile.Commit();
      }
    } else if (family == Family.TANKIE) {
      original = World.current.tankie;
      if (SoManyMe.Preference.profile.Mod(SoManyMe.Artifact.ABYSS_PREDATOR)) {
        family = Family.ARMOR_TANKIE;
      }
      if (SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.BECOME_TANKIE)) {
        SoManyMe.Preference.profile.Commit();
      }
    } else if (family == Family.BOMBER) {
      original = World.current.bomber;
      if (SoManyMe.Preference.profile.EarnStory(SoManyMe.Story.BECOME_BOMBER)) {
        SoManyMe.Preference.profile.Commit();
      }
    }
    // An active dinosaur of the same kind is removed in a smoke puff, so the new one replaces it.
    if (original != null && SMMTools.GetActive(original.gameObject)) {
      World.current.SpawnAgent(Family.FX_SMOKE_BOMB, original.body.position, Quaternion.identity);
      World.current.DespawnAgent(original);
    }
    World.current.SpawnDinosaur(family, gate.position, gate.rotation);
  }

  public void CheckerSound() {
    sound.Play(checkerSound);
    sound.RemoveAllSources(2.0f);
  }

}
