/*
 * Configures a Villager subtype's legacy animation clips and plays its command gesture. ReloadClip
 * extends the base setup: it puts the command and arh clips on layer 2 in Blend mode and the death
 * clip on layer 3, held at its last frame. PlayCommand runs a short coroutine, and StopAllActions
 * cancels it before the base class stops its own actions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Admiral : Villager
{
    public override int family
    {
        get { return Family.ADMIRAL; }
    }

    protected override void ReloadClip()
    {
        base.ReloadClip();

        clip["command"].layer = 2;
        clip["command"].wrapMode = WrapMode.Once;
        clip["command"].blendMode = AnimationBlendMode.Blend;

        clip["command_repeat"].layer = 2;
        clip["command_repeat"].wrapMode = WrapMode.Loop;
        clip["command_repeat"].blendMode = AnimationBlendMode.Blend;

        clip["arh"].layer = 2;
        clip["arh"].wrapMode = WrapMode.Loop;
        clip["arh"].blendMode = AnimationBlendMode.Blend;

        clip["arh_2"].layer = 2;
        clip["arh_2"].wrapMode = WrapMode.Loop;
        clip["arh_2"].blendMode = AnimationBlendMode.Blend;
        
        clip["die"].wrapMode = WrapMode.ClampForever;
        clip["die"].layer = 3;
    }

    public Coroutine PlayCommand()
    {
        return StartCoroutine(StepPlayCommand());
    }

    IEnumerator StepPlayCommand()
    {
        // Fades toward the looping command clip for 0.2 s, then a zero-length CrossFade snaps it
        // to full weight.
        clip.CrossFade("command_repeat", 1f);
        yield return new WaitForSeconds(0.2f);
        clip.CrossFade("command_repeat", 0f);
    }

    public override void StopAllActions()
    {
        StopAllCoroutines();
        base.StopAllActions();
    }
}
