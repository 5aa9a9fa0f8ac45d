/*
 * Animates a lock-on cursor that follows a target point with spring-like smoothing. ShowCursor
 * activates the object and snaps it to the point. If the cursor is already shown, ShowCursor
 * instead sends any reversing show or fade clip forward again and queues the idle loop.
 * ScaleOutCursor and FadeOutCursor hide it by playing the show or fade clip backwards at speed -1
 * from its current time, and a coroutine deactivates the object one second later. A new ShowCursor
 * cancels that pending hide.
 */
using UnityEngine;
using System.Collections;

public class TankieMissileLock : MonoBehaviour
{
    public Transform body;
    public Animation clip;

    AnimationState mShow;
    AnimationState mFade;

    void Awake()
    {
        mShow = clip["Missile_lock_show"];
        mFade = clip["Missile_lock_fade"];
    }

    Vector3 mPoint;
    bool mHasTarget = false;
    Vector3 mTargetPoint;

    public float springness = 10f;

    /// <summary>
    /// Set by ShowCursor and cleared by either hide call, so a second hide before the next show
    /// does nothing.
    /// </summary>
    bool mIsShowing = false;
    public void ShowCursor(Vector3 point)
    {
        // Cancels a pending StepHide so a cursor that is fading out is not switched off while it
        // has a new target.
        StopAllCoroutines();
        mIsShowing = true;
        mHasTarget = true;
        mTargetPoint = point;

        if (SMMTools.GetActive(gameObject))
        {
            // Reverse playback can leave a clip's time below zero, so it is moved back to the
            // start before the clip runs forward.
            if (mFade.time < 0f)
            {
                mFade.time = 0f;
            }
            
            if (mShow.time < 0f)
            {
                mShow.time = 0f;
            }

            if(mShow.speed < 0f)
            {
                mShow.speed = 1f;
                clip.Play("Missile_lock_show");
                clip.CrossFadeQueued("Missile_lock_idle");
            }
            else if (mFade.speed < 0f)
            {
                // A reversing fade is jumped to its end and disabled so it stops affecting the
                // pose, then show plays forward.
                mFade.time = mFade.length;
                mFade.speed = 1f;
                mFade.enabled = false;
                mShow.speed = 1f;
                clip.Play("Missile_lock_show");
                clip.CrossFadeQueued("Missile_lock_idle");
            }
        }
        else
        {
            SMMTools.SetActive(gameObject, true);

            // Position is snapped rather than eased when the cursor first appears.
            mPoint = point;
            body.position = point;

            clip.Stop();
            mShow.time = 0f;
            mShow.speed = 1f;
            clip.Play("Missile_lock_show");
            clip.CrossFadeQueued("Missile_lock_idle");
        }
    }

    public void ScaleOutCursor()
    {
        if (mIsShowing == false)
        {
            return;
        }
        mIsShowing = false;

        // From idle, the show clip is rewound from its end. If show or fade is still running, that
        // clip is reversed from its current time, clamped to its length.
        if(clip.IsPlaying("Missile_lock_idle"))
        {
            mShow.time = mShow.length;
            mShow.speed = -1f;
            clip.Play("Missile_lock_show");
        }
        else if(clip.IsPlaying("Missile_lock_fade"))
        {
            clip.Play("Missile_lock_fade");
            if(mFade.time > mFade.length)
            {
                mFade.time = mFade.length;
            }
            mFade.speed = -1f;
        }
        else
        {
            clip.Play("Missile_lock_show");
            if(mShow.time > mShow.length)
            {
                mShow.time = mShow.length;
            }
            mShow.speed = -1f;
        }

        StartCoroutine(StepHide());
    }

    public void FadeOutCursor()
    {
        if (mIsShowing == false)
        {
            return;
        }
        mIsShowing = false;

        // Same pattern as ScaleOutCursor, except that from idle it is the fade clip that is
        // reversed from its end.
        if(clip.IsPlaying("Missile_lock_idle"))
        {
            mFade.time = mFade.length;
            mFade.speed = -1f;
            clip.Play("Missile_lock_fade");
        }
        else if(clip.IsPlaying("Missile_lock_show"))
        {
            clip.Play("Missile_lock_show");
            if(mShow.time > mShow.length)
            {
                mShow.time = mShow.length;
            }
            mShow.speed = -1f;
        }
        else
        {
            clip.Play("Missile_lock_fade");
            if(mFade.time > mFade.length)
            {
                mFade.time = mFade.length;
            }
            mFade.speed = -1f;
        }

        StartCoroutine(StepHide());
    }

    IEnumerator StepHide()
    {
        yield return new WaitForSeconds(1f);
        StopAllActions();
    }

    public void StopAllActions()
    {
        clip.Stop();
        mHasTarget = false;
        mIsShowing = false;
        SMMTools.SetActive(gameObject, false);
        StopAllCoroutines();
    }

    void Update()
    {
        if (mHasTarget)
        {
            float dt = Time.deltaTime;
            // The lerp factor is springness * dt, so with 10 and a 0.016 s frame the cursor covers
            // 16% of the remaining gap. Once the product reaches 1 it lands on the target.
            mPoint = Vector3.Lerp(mPoint, mTargetPoint, springness * dt);
            body.position = mPoint;
        }
    }
}
