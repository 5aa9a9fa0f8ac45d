/*
 * Configures an Agent's legacy Animation on Awake: idle and appear on layer 0, disappear held at
 * its end on layer 1 and fade on layer 2, then it stops all playback; a missing Animation skips
 * setup.
 */
using UnityEngine;

public class Asimov : Agent
{
    public Animation clip;

    void Awake()
    {
        ReloadClip();
    }

    public void ReloadClip()
    {
        if (clip == null)
        {
            return;
        }

        clip["idle"].layer = 0;
        clip["idle"].wrapMode = WrapMode.Loop;

        clip["appear"].layer = 0;
        clip["appear"].wrapMode = WrapMode.Once;

        clip["disappear"].layer = 1;
        clip["disappear"].wrapMode = WrapMode.ClampForever;

        clip["fade"].layer = 2;
        clip["fade"].wrapMode = WrapMode.Once;

        clip.Stop();
    }
}
