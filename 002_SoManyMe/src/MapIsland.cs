/*
 * Drives one selectable island on the map. Selection switches it between a resting look (state 0,
 * scale 1, grey tint) and a selected look (state 2, scale 1.2), and hover or click events go to a
 * delegate. ReloadScaleAndColor sets the targets and then either snaps the chassis scale and
 * material tint at once or hands off to StepLerpState, which eases the scale. StepHighlightColor
 * pulses the tint for as long as the island stays selected. Both coroutines read the shared target
 * fields every frame, so a change made mid-animation is picked up without restarting them.
 */
using UnityEngine;
using System.Collections;

public class MapIsland : MonoBehaviour
{
    [HideInInspector]
    public int chapterKey;
    public bool hasUnlocked;

    public Transform body;
    public MapIsland top, top2, left, left2, right, right2, bottom, bottom2;
    public MapCloud cloud;
    public Transform chassis;

    private bool mSelected = false;
    /// <summary>
    /// mTargetState is the most recently requested state (0 or 2); mState is the one the scale
    /// animation last committed to.
    /// </summary>
    private int mTargetState;
    private int mState;

    /// <summary>
    /// Guards against starting a second StepLerpState while one runs; the running one follows
    /// target changes by itself.
    /// </summary>
    private bool mLerpingState;

    public Renderer bodyRenderer;
    private Material mMaterial;
    private Color mTargetColor = Color.white;
    private Color mHighlightColor = Color.white;
    private Color mDefaultColor = new Color(0.8f, 0.8f, 0.8f);
    private float mTargetScale = 1f;

    private Color mTintColor = Color.white;
    private int mTintId;

    private MapIslandDelegate mDelegate;

    public void OnRegister()
    {
        // Stopping coroutines first ends any pulse or lerp left from earlier use, so nothing
        // overwrites the snapped values on the next frame.
        StopAllCoroutines();
        mLerpingState = false;
        mSelected = false;
        SetTintColor(mDefaultColor);    
        ReloadScaleAndColor(false);
    }

    public void SetSelected(bool value)
    {
        mSelected = value;
        ReloadScaleAndColor(true);
    }

    public void ReloadScaleAndColor(bool animated)
    {
        if(mSelected)
        {
            mTargetState = 2;
            mTargetScale = 1.2f;
            mTargetColor = mHighlightColor;          

            if(animated)
                HighlightColor(mTargetColor);
        }
        else
        {
            mTargetState = 0;
            mTargetColor = mDefaultColor;
            mTargetScale = 1f;
        }

                
        // Coroutines are only started while the object is active; otherwise, or when not animated,
        // scale and tint are applied at once.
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
            
            SetTintColor(mTargetColor);
            chassis.localScale = new Vector3(mTargetScale, mTargetScale, mTargetScale);
        }        
    }

    IEnumerator StepLerpState()
    {
        mLerpingState = true;
        float timer = 0f;
        float scale = chassis.localScale.x;
        
        float startScale = scale;
        
        while(true) 
        { 
            // A target change mid-lerp restarts the 0.2 s ramp from the current scale, e.g.
            // deselecting at scale 1.1 eases from 1.1 back to 1.
            if(mState != mTargetState)
            {
                mState = mTargetState;
                timer = 0f;
                startScale = scale;
            }

            // Dividing by timeScale undoes the scaling of deltaTime, so the ramp lasts 0.2 s of
            // real time even when the game runs slowed, e.g. at timeScale 0.5.
            timer += Time.deltaTime / Time.timeScale;
            // Progress runs 0 to 1 over 0.2 s; at 0.1 s a 1 to 1.2 lerp gives 1.1.
            float progress = Mathf.Clamp01(timer / 0.2f);

            scale = Mathf.Lerp(startScale, mTargetScale, progress);
            chassis.localScale = new Vector3(scale, scale, scale);
            
            if(progress >= 1f)               
                break;
            
            yield return null;
        }

        mLerpingState = false;
    }
    
    private void SetTintColor(Color color)
    {
        // The renderer's material instance is fetched once on first use and reused after that.
        if(mMaterial == null)
            mMaterial = bodyRenderer.material;

        // Kept so that a new highlight pulse starts from the tint currently shown.
        mTintColor = color;
        mMaterial.SetColor("_Color", color);
    }

    IEnumerator StepHighlightColor(Color targetColor)
    {
        // Each call takes a new id. An older pulse sees the id changed and ends, but only at the
        // top of its loop, after it finishes its current highlight-and-restore cycle.
        mTintId = (mTintId + 1) % 1024;
        int pk = mTintId;

        Color c = mTintColor;       
        float timer = 0f;
        
        while(true)
        {
            if(pk != mTintId)
                break;

            // Deselection also ends the pulse only after a full cycle, which leaves the tint near
            // the default color.
            if(!mSelected)
                break;

            timer = 0f;
                     
            // Highlight
            while(true) 
            { 
                float dt = Time.deltaTime / Time.timeScale;
                timer += dt;
                float progress = Mathf.Clamp01(timer / 0.2f);
                // Each frame moves a fraction 8·dt of the remaining gap rather than interpolating
                // from a fixed start. At 60 fps that is about 13% per frame, so 0.2 s (about 12
                // frames) covers roughly 82% of the way to the target.
                c = Color.Lerp(c, targetColor, 8f * dt);
                SetTintColor(c);                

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
                SetTintColor(c);
                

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

    public void OnHover(bool value)
    {
        // Locked islands ignore hover, and only the hover-enter call (value true) reaches the
        // delegate.
        if(!hasUnlocked)
            return;
        
        if(value)
        {
            if(mDelegate != null)
                mDelegate.OnMouseOverMapIsland(this);
        }
    }

    public void OnClick()
    {        
        // Unlike OnHover, clicks are forwarded whether or not the island is unlocked.
        if(mDelegate != null)
            mDelegate.OnClickMapIsland(this);
    }

    public void SetDelegate(MapIslandDelegate value)
    {
        mDelegate = value;
    }
}
