using UnityEngine;

public class Blacksmith : Villager {
  public override int family { get { return Family.Blacksmith; } }

  public Transform torso;

  /// <summary>
  /// Talk, surprise and greeting play only on the torso and its children, on higher layers, over
  /// the base animation.
  /// </summary>
  protected override void ReloadClip () {
    clip["talk"].layer = Layer.Higher;
    clip["talk"].AddMixingTransform(torso);
    
    clip["surprise"].layer = Layer.Surprise;
    clip["surprise"].AddMixingTransform(torso);
    clip["greeting"].layer = Layer.Surprise;
    clip["greeting"].AddMixingTransform(torso);
    
    // Base setup runs after these layers and mixing transforms are assigned.
    base.ReloadClip();
  }
}
