/*
 * Sets up the talk, surprise and greeting clips to move only from the torso down, before the base
 * setup runs.
 */
using UnityEngine;

public class Blacksmith : Villager {
  public override int family { get { return Family.BLACKSMITH; } }

  public Transform torso;

  protected override void ReloadClip () {
    clip["talk"].layer = 10;
    clip["talk"].AddMixingTransform(torso);
    
    clip["surprise"].layer = 4;
    clip["surprise"].AddMixingTransform(torso);
    clip["greeting"].layer = 4;
    clip["greeting"].AddMixingTransform(torso);
    
    base.ReloadClip();
  }
}
