/*
 * Forwards an animation event to the lava ending scene's landing sound.
 */
using UnityEngine;

public class GangJumpToFloraClip : MonoBehaviour {

  public LavaEndScene scene;
  public void PlayMeLandingSound() {
    scene.PlayMeLandingSound();
  }
}
