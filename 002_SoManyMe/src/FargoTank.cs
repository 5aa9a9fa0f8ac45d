/*
 * Runs a glass tank holding prisoners. Awake restores intact glass and the idle clip, and gives
 * each prisoner its render queue. BreakOut swaps in the broken glass, plays the break clip and
 * sound, and 0.4 s later starts every prisoner's break-out. BreakOutImmediately sets the broken
 * end state at once and despawns the prisoners.
 */
using UnityEngine;
using System.Collections;

public class FargoTank : MonoBehaviour
{
    public Animation clip;
    public GameObject[] normalGlasses;
    public GameObject[] brokenGlasses;
    public GameObject[] colliders;
    public FargoTankPrisoner[] prisoners;
    public AmbientProxy capsuleAmbient;
    
	public SFX breakoutSound;
	public SFXSet sound;

    void Awake()
    {
        ReloadClip();

        for (int k = prisoners.Length - 1; k >= 0; --k)
        {
            // Each prisoner gets a distinct queue counting down from 3480 (prisoner 0 gets 3480,
            // prisoner 2 gets 3478), which fixes their draw order.
            prisoners[k].SetRenderQueue(3480 - k);
        }
    }

    public void SetCollidersEnable(bool value)
    {
        SetActive(colliders, value);
    }

    void SetActive(GameObject[] list, bool value)
    {
        for (int i = list.Length - 1; i >= 0; --i)
        {
            SMMTools.SetActive(list[i], value);
        }
    }

    public void ReloadClip()
    {
        SetActive(normalGlasses, true);
        SetActive(brokenGlasses, false);
        clip.Stop();
        clip.Play("idle");
    }

    public Coroutine BreakOut()
    {
        return StartCoroutine(StepBreakOut());
    }

    IEnumerator StepBreakOut()
    {
        capsuleAmbient.Stop();

        SetActive(brokenGlasses, true);
        SetActive(normalGlasses, false);
        clip.Play("break");
        clip.PlayQueued("idle_broken");

        sound.Play(breakoutSound);
        
        yield return new WaitForSeconds(0.4f);

        for (int k = prisoners.Length - 1; k >= 0; --k)
        {
            // The prisoner coroutines run on the tank's component, so stopping the tank's
            // coroutines also stops them.
            StartCoroutine(prisoners[k].StepBreakOut());
        }
    }

    public void BreakOutImmediately()
    {
        SetActive(brokenGlasses, true);
        SetActive(normalGlasses, false);
        capsuleAmbient.Stop();
        clip.Play("idle_broken");
        for (int k = prisoners.Length - 1; k >= 0; --k)
        {
            World.current.DespawnAgent(prisoners[k]);
        }
    }
}
