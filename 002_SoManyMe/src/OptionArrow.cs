/*
 * Draws one option arrow whose background color and chassis scale show three states: disabled (3,
 * dark grey, scale 1), hovered (1, light green, scale 1.5) and normal (0, green, scale 1). Clicks
 * are forwarded only while the arrow is enabled. State changes from SetDisabled and OnHover
 * restart StepLerpState, which eases scale and color over 0.3 s of real time. PlayClick replaces
 * any running animation with a short shrink-and-grow pulse. OnRegister, also called by ShowArrow,
 * snaps the arrow to disabled, where it stays until SetDisabled(false).
 */
using UnityEngine;
using System.Collections;

public class OptionArrow : MonoBehaviour 
{
    public UISprite background;
    public Transform body;
    public Transform chassis;

    private OptionArrowDelegate mDelegate;
    
    private bool mDisabled;
    private bool mHovered;

    private Color mTargetColor;
    private Color mDisabledColor = new Color(0.3f, 0.3f, 0.3f);
    private Color mHighlightColor = new Color(0.6f, 1f, 0.5921569f);

    private float mTargetScale = 1f;
    private int mTargetState;
    private int mState;
    private bool mLerpingState;

    public void SetDelegate(OptionArrowDelegate sender)
    {
        mDelegate = sender;
    }

    void OnClick()
    {
        if(mDisabled)
            return;
        
        if(mDelegate != null)
            mDelegate.OnClickOptionArrow(this);      
    }

    public void SetDisabled(bool value)
    {
        // Unchanged values return early so no animation restarts.
        if(mDisabled == value)
            return;

        mDisabled = value;
        ReloadScaleAndColor(true);
    }

    public void OnHover(bool value)
    {
        mHovered = value;
        ReloadScaleAndColor(true);
    }

    void SetTintColor(Color color)
    {
        background.color = color;
    }

    void ReloadScaleAndColor(bool animated)
    {
        // Disabled takes priority over hover, so hovering a disabled arrow changes nothing
        // visible.
        if(mDisabled)
        {
            mTargetState = 3;
            mTargetScale = 1;
            mTargetColor = mDisabledColor;
        }
        else
            if(mHovered)
            {
                mTargetState = 1;
                mTargetScale = 1.5f;
                mTargetColor = mHighlightColor;
            }
            else
            {
                mTargetState = 0;
                mTargetScale = 1f;
                mTargetColor = Color.green;
            }
        
        
        if(animated)
        {            
            // mState is committed before the coroutine starts, so each state change gets a fresh
            // coroutine beginning from the current scale and color.
            if(mState != mTargetState)
            {
                mState = mTargetState;
                StopAllCoroutines();
                StartCoroutine(StepLerpState());
            }
        }
        else
        {
            StopAllCoroutines();
            mState = mTargetState;
            chassis.localScale = new Vector3(mTargetScale, mTargetScale, 1f);
            SetTintColor(mTargetColor);
        }
    }

    IEnumerator StepLerpState()
    {
        mLerpingState = true;
        float timer = 0f;
        float scale = chassis.localScale.x;
        Color color = background.color;
        float startScale = scale;
        Color startColor = color;

        while(true) 
        { 
            if(mState != mTargetState)
            {
                mState = mTargetState;
                startColor = color;
                startScale = scale;
                timer = 0f;
            }

            timer += Time.deltaTime / Time.timeScale;
            float progress = Mathf.Clamp01(timer / 0.3f);

            // Each frame moves from the current value by a growing progress, reaching the target
            // exactly after 0.3 s.
            scale = Mathf.Lerp(scale, mTargetScale, progress);
            chassis.localScale = new Vector3(scale, scale, 1f);
            
            color = Color.Lerp(color, mTargetColor, progress);
            SetTintColor(color);
            
            if(progress >= 1f)
                break;
            
            yield return null;
        }

        mLerpingState = false;
    }

    public void PlayClick()
    {
        if(mDisabled)
            return;

        // Ends any state lerp so it cannot compete with the pulse over the scale.
        StopAllCoroutines();
        mLerpingState = false;
        StartCoroutine(StepPlayClick());            
    }

    IEnumerator StepPlayClick()
    {        
        float timer = 0f;
        float scale = chassis.localScale.x;
        Color color = background.color;
        float startScale = scale;
        Color startColor = color;

        float scale1 = 0.5f;
        float scale2 = 1.0f;

        // A hovered arrow pulses 1 then 1.5 (its hovered scale) and a normal one 0.5 then 1, so
        // both end at their resting scale.
        if(mHovered)
        {
            scale1 = 1f;
            scale2 = 1.5f;
        }



        timer = 0f;
        // mTargetScale is left at scale2 after the pulse, which equals the scale of the current
        // state.
        mTargetScale = scale1;
        startScale = scale;
        startColor = color;
        
        while(true) 
        { 
            timer += Time.deltaTime / Time.timeScale;
            float progress = Mathf.Clamp01(timer / 0.1f);
            
            scale = Mathf.Lerp(startScale, mTargetScale, progress);
            chassis.localScale = new Vector3(scale, scale, 1f);
            
            // During both phases the color eases toward the current target color; the state itself
            // does not change.
            color = Color.Lerp(startColor, mTargetColor, progress);
            SetTintColor(color);
            
            if(progress >= 1f)
                break;
            
            yield return null;
        }

        timer = 0f;
        mTargetScale = scale2;
        startScale = scale;
        startColor = color;
        
        while(true) 
        { 
            timer += Time.deltaTime / Time.timeScale;
            float progress = Mathf.Clamp01(timer / 0.1f);
            
            scale = Mathf.Lerp(startScale, mTargetScale, progress);
            chassis.localScale = new Vector3(scale, scale, 1f);
            
            color = Color.Lerp(startColor, mTargetColor, progress);
            SetTintColor(color);
            
            if(progress >= 1f)
                break;
            
            yield return null;
        }

    }


    public void OnRegister()
    {
        StopAllCoroutines();
        // Arrows start disabled with the state already committed to 3, so a later
        // SetDisabled(false) counts as a change and animates in.
        mDisabled = true;
        mLerpingState = false;
        
        mTargetScale = 1;
        mTargetColor = mDisabledColor;
        mTargetState = 3;

        mState = 3;
        chassis.localScale = Vector3.one;
        SetTintColor(mDisabledColor);

    }

    public void ShowArrow()
    {
        // Resetting before activation means a reshown arrow does not keep its previous look.
        OnRegister();
        SMMTools.SetActive(gameObject, true);
    }

    public void HideArrow()
    {
        SMMTools.SetActive(gameObject, false);
    }
}
