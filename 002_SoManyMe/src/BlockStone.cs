/*
 * On register, plays the solid animation once, then idles.
 */
using UnityEngine;

public class BlockStone : Stone {
  public override int family { get { return Family.BLOCK_STONE; } }

  public Animation clip;
  public override void OnRegister () {
    base.OnRegister();

    clip.Play("solid");
    clip.PlayQueued("idle");
  }
}
