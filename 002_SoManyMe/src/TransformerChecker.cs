/*
 * Handles a checkpoint pad that a `Transformer` listens to, with two looped animations blended on
 * separate layers. `Start` runs a delayed demo loop. Anything staying in the trigger activates the
 * checker and keeps pushing its deadline forward. A countdown coroutine deactivates it once the
 * deadline passes.
 */
using UnityEngine;
using System.Collections;

using SoManyMe;

public class TransformerChecker : MonoBehaviour
{
    private Animation mClip;
    
    public Transformer transformer;
    public ParticleEmitter emitter;
    public float demo = 0;
    public float delay = 0;
    private float mTimer = 0;
    private bool mDemo = false;
    private bool mIsActivated = false;

    void Awake()
    {
        mClip = animation;
        
        // The demo clip lives on layer 0 and the active clip on layer 1, both blending, so the
        // active animation can fade in and out over the demo.
        mClip["demo"].layer = 0;
        mClip["demo"].wrapMode = WrapMode.Loop;
        mClip["demo"].blendMode = AnimationBlendMode.Blend;
        
        mClip["active"].layer = 1;
        mClip["active"].wrapMode = WrapMode.Loop;
        mClip["active"].blendMode = AnimationBlendMode.Blend;
        
        mClip.Stop();
        mClip["demo"].weight = 1;
    }

    void OnEnable()
    {
        // Only after the demo has started once does re-enabling fade out `active`, clear the
        // activation and restart the demo sequence from the beginning.
        if (mDemo)
        {
            mClip.Blend("active", 0);
            mIsActivated = false;
            StopAllCoroutines();
            StartCoroutine(StepDemo());
        }
    }

    void Start()
    {
        StartCoroutine(StepDemo());
    }

    IEnumerator StepDemo()
    {
        mIsActivated = false;
        mDemo = true;
        // The demo clip is enabled after 2 seconds plus the `demo` delay.
        yield return new WaitForSeconds(2);
        yield return new WaitForSeconds(demo);
        mClip["demo"].enabled = true;
    }

    void OnTriggerEnter(Collider collider)
    {
        transformer.CheckerSound();
        emitter.Emit();
    }

    void OnTriggerStay(Collider collider)
    {
        // Called each physics step while something is inside, so the deadline keeps moving to
        // `delay` seconds past the latest contact; only the first contact starts a countdown.
        mTimer = Time.time + delay;
        if (!mIsActivated)
        {
            mIsActivated = true;
            StartCoroutine(StepCountDown());
        }
    }

    public bool value
    {
        get { return mIsActivated; }
    }

    IEnumerator StepCountDown()
    {
        mIsActivated = true;
        transformer.OnCheckerActive(this);
        mClip.Play("active");
        // The loop sleeps until the deadline, then rechecks it because it may have moved. With
        // delay 0.5 and a last contact at time 3, it finishes at about 3.5.
        for (;;)
        {
            float dt = mTimer - Time.time;
            if (dt <= 0) break;
            yield return new WaitForSeconds(dt);
        }
        mClip.Blend("active", 0);
        mIsActivated = false;
    }
}
