/*
 * Scales one pause-menu button's chassis: 1.5 when selected, 1.1 when only hovered, otherwise 1,
 * with clicks passed to the delegate. Scale changes go through SetChassisScale, which records the
 * target and starts StepLerping only if no lerp is running. A running lerp picks up new targets by
 * itself.
 */
using UnityEngine;
using System.Collections;

public class MenuButton : MonoBehaviour 
{
    public int buttonTag;
    public UILabel label;
    public Transform body;
    public Transform chassis;

    private MenuButtonDelegate mDelegate;
    private bool mSelected;
    private bool mHovered;
    private bool mLerping;

    private float mScale = 1f;

    public void SetDelegate(MenuButtonDelegate value)
    {
        mDelegate = value;
    }

    public void OnClick()
    {
        if(mDelegate != null)
            mDelegate.OnClickMenuButton(this);
    }

    public void OnRegister()
    {
        // Stops any lerp and snaps the chassis to scale 1 with all flags cleared, so the button
        // starts from a known state.
        StopAllCoroutines();
        mLerping = false;
        mSelected = false;
        mHovered = false;
        mScale = 1f;
        chassis.localScale = Vector3.one;
    }

    public void SetSelected(bool value)
    {
        mSelected = value;
        ReloadScale();
    }

    public void OnHover(bool value)
    {
        mHovered = value;
        ReloadScale();
    }

    void ReloadScale()
    {
        // Selection takes priority over hover, so hovering the selected button keeps it at 1.5.
        if(mSelected)
        {
            SetChassisScale(1.5f);        
        }
        else
            if(mHovered)
            {
                SetChassisScale(1.1f);
            }
            else
            {
                SetChassisScale(1f);
            }
    }

    void SetChassisScale(float value)
    {
        // Equal targets are ignored, so repeated hover or select calls do not restart the
        // animation.
        if(mScale == value)
            return;

        mScale = value;

        if(!mLerping)
        {
            mLerping = true;            
            StartCoroutine(StepLerping());
        }
    }

    IEnumerator StepLerping()
    {
        mLerping = true;

        float lerpTimer = 0f;
        float scale = chassis.localScale.x;
        float startScale = scale;
        float targetScale = mScale;
        
        while(true) 
        {
            // A new target mid-lerp restarts the 0.1 s timer from the current scale.
            if(targetScale != mScale)
            {
                lerpTimer = 0f;
                targetScale = mScale;
                startScale = scale;
            }

            lerpTimer += Time.deltaTime / Time.timeScale;
            float progress = Mathf.Clamp01(lerpTimer / 0.1f);
            
            // Lerps from the current scale with a growing progress, so the chassis reaches mScale
            // exactly after 0.1 s of real time.
            scale = Mathf.Lerp(scale, mScale, progress);
            chassis.localScale = new Vector3(scale, scale, 1f);
            
            if(progress >= 1f)
                break;
            
            yield return null;
        }
                
        mLerping = false;
    }
}
