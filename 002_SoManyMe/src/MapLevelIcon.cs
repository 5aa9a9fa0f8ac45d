/*
 * Drives one level icon on the map, switching its sprite color and chassis scale between three
 * looks: locked (state 3, black), selected (state 2, scale 1.3 with a pulsing tint) and resting
 * (state 0, scale 1, grey). Hover and click reach the delegate only when the icon is unlocked.
 * ReloadScaleAndColor picks the targets and either snaps them or starts StepLerpState, which eases
 * the x and y scale over 0.2 s and follows later target changes. StepHighlightColor pulses the
 * sprite color while the icon is selected.
 */
using UnityEngine;
using System.Collections;

public class MapLevelIcon : MonoBehaviour 
{
    public Transform body;
    public Transform chassis;
    public UISprite sprite;
    public int levelKey;
    public int buttonTag;

    private bool mUnlocked;
    private bool mSelected;

    private int mTargetState;
    private int mState;
    private bool mLerpingState;

    private MapLevelIconDelegate mDelegate;

    private Color mTargetColor = Color.white;
    private Color mHighlightColor = Color.white;
    private Color mDefaultColor = new Color(0.8f, 0.8f, 0.8f);
    private float mTargetScale = 1f;
    /// <summary>
    /// Incremented by each HighlightColor call so older pulses can tell they have been replaced.
    /// </summary>
    private int mTintId;

    public void OnRegister()
    {
        StopAllCoroutines();
        mLerpingState = false;
        mSelected = false;
        ReloadScaleAndColor(false);
    }

    public void SetUnlocked(bool value)
    {
        // Only stores the flag; OnClick and OnHover see it at once, but the look changes only on
        // the next OnRegister, SetSelected or ReloadScaleAndColor.
        mUnlocked = value;
    }

    public void SetSelected(bool value)
    {
        mSelected = value;
        ReloadScaleAndColor(true);
    }

    public void OnClick()
    {        
        if(!mUnlocked)
            return;
        
        if(mDelegate != null)
            mDelegate.OnClickMapLevelIcon(this);
    }

    public void OnHover(bool value)
    {
        if(!mUnlocked)
            return;
            
        if(value)
        {
            if(mDelegate != null)
                mDelegate.OnMouseOverMapLevelIcon(this);
        }        
    }

    public void ReloadScaleAndColor(bool animated)
    {        
        // Locked icons always snap because animated is forced false: they go black at once and
        // keep a 1.2 scale when selected, 1 otherwise.
        if(!mUnlocked)
        {
            mTargetState = 3;
            mTargetScale = mSelected ? 1.2f : 1f;

            mTargetColor = Color.black;
            animated = false;
        }
        else
            if(mSelected)
            {
                mTargetState = 2;
                mTargetScale = 1.3f;
                mTargetColor = mHighlightColor;
           
                // The pulse starts even when animated is false. In that case the snap branch below
                // runs StopAllCoroutines and ends it again, leaving the sprite at mTargetColor.
                HighlightColor(mTargetColor);
            }
            else
            {
                mTargetState = 0;
                mTargetScale = 1f;
                mTargetColor = mDefaultColor;
            }
                
        // Scale animation needs an active object; otherwise, or when not animated, scale and color
        // are applied at once.
        if(animated && SMMTools.GetActive(gameObject))
        {            
            if(mState != mTargetState && !mLerpingState)
            {
                mLerpingState = true;
                StartCoroutine(StepLerpState());
            }
        }
        else
        {
            StopAllCoroutines();
            mLerpingState = false;
            mState = mTargetState;
            
            sprite.color = mTargetColor;
            // Only x and y are scaled; z stays 1.
            chassis.localScale = new Vector3(mTargetScale, mTargetScale, 1f);
        }        
    }

    IEnumerator StepHighlightColor(Color targetColor)
    {
        // Wraps at 1024 to keep the id small. A pulse compares its saved copy pk once per cycle
        // and stops after another call has changed the id.
        mTintId = (mTintId + 1) % 1024;
        int pk = mTintId;

        // Starts from whatever color the sprite shows, so a pulse begun mid-fade continues from
        // there.
        Color c = sprite.color;       
        float timer = 0f;
        
        while(true)
        {
            if(pk != mTintId)
                break;

            if(!mSelected)
                break;

            timer = 0f;
                     
            // Highlight
            while(true) 
            { 
                float dt = Time.deltaTime / Time.timeScale;
                timer += dt;
                float progress = Mathf.Clamp01(timer / 0.2f);
                // Exponential ease: each frame closes 8·dt of the remaining gap, about 13% at 60
                // fps, so the 0.2 s phase stops short of the exact target.
                c = Color.Lerp(c, targetColor, 8f * dt);
                sprite.color = c;
                

                if(progress >= 1f)               
                    break;               
                
                yield return null;
            }
            
            timer = 0f;
            
            // Restore
            while(true) 
            { 
                float dt = Time.deltaTime / Time.timeScale;
                timer += dt;
                float progress = Mathf.Clamp01(timer / 0.2f);
                c = Color.Lerp(c, mDefaultColor, 8f * dt);
                sprite.color = c;
                

                if(progress >= 1f)
                {
                    break;
                }
                
                yield return null;
            }
            
            yield return null;
        }
    }

    public Coroutine HighlightColor(Color targetColor)
    {
        return StartCoroutine(StepHighlightColor(targetColor));
    }

    IEnumerator StepLerpState()
    {
        mLerpingState = true;
        float timer = 0f;
        float scale = chassis.localScale.x;
        
        float startScale = scale;
        
        while(true) 
        { 
            // A target change mid-lerp restarts the 0.2 s ramp from the current scale, e.g. easing
            // from 1.3 toward 1 when selection is removed halfway.
            if(mState != mTargetState)
            {
                mState = mTargetState;
                timer = 0f;
                startScale = scale;
            }

            // Scaled delta divided by timeScale gives real elapsed time, so the animation speed
            // does not follow game slowdown.
            timer += Time.deltaTime / Time.timeScale;
            float progress = Mathf.Clamp01(timer / 0.2f);

            scale = Mathf.Lerp(startScale, mTargetScale, progress);
            chassis.localScale = new Vector3(scale, scale, 1f);
            
            if(progress >= 1f)
            {                
                break;
            }
            
            yield return null;
        }

        // Cleared so that the next ReloadScaleAndColor may start a new lerp.
        mLerpingState = false;
    }
    
    public void SetDelegate(MapLevelIconDelegate sender)
    {
        mDelegate = sender;
    }
}
