/*
 * A clickable text button that scales with its state and forwards clicks to a delegate. Hover and
 * disable changes go through ReloadScaleAndColor, which sets a target state and scale. The target
 * is 0 and 1.0 for normal, 1 and 1.1 for hovered, and 3 and 1.0 for disabled. StepLerpState eases
 * the chassis toward that scale. PlayClick instead runs a two-phase squash that cancels any
 * running lerp. ShowLabelButton resets everything through OnRegister the first time the button is
 * activated.
 */
using UnityEngine;
using System.Collections;

public class LabelButton : MonoBehaviour
{
	public UILabel label;
	public int buttonTag;
	public Transform body;
	public Transform chassis;

	private Color mDisabledColor = new Color(0.3f, 0.3f, 0.3f);
	private float mTargetScale = 1f;
	private Color mHighlightColor = new Color(0.6f, 1.0f, 0.5921569f);

	private LabelButtonDelegate mDelegate;
	private bool mDisabled;
	private bool mHovered;

	private int mTargetState;
	private int mState;
	private bool mLerpingState;

	public void SetDelegate(LabelButtonDelegate sender)
	{
		mDelegate = sender;
	}

	private void OnClick()
	{
		if (mDisabled) {
			return;
		}

		if (mDelegate != null) {
			mDelegate.OnClickLabelButton(this);
		}
	}

	public void SetDisabled(bool value)
	{
		if (mDisabled == value) {
			return;
		}
		mDisabled = value;
		ReloadScaleAndColor(true);
	}

	public void OnHover(bool value)
	{
		mHovered = value;
		ReloadScaleAndColor(true);
	}

	private void SetTintColor(Color color)
	{
		label.color = color;
	}

	/// <summary>
	/// When animated, a lerp starts only if the state actually changes. When not animated, the
	/// chassis snaps to the target scale at once.
	/// </summary>
	private void ReloadScaleAndColor(bool animated)
	{
		if (mDisabled) {
			mTargetState = 3;
			mTargetScale = 1f;
		} else if (mHovered) {
			mTargetState = 1;
			mTargetScale = 1.1f;
		} else {
			mTargetState = 0;
			mTargetScale = 1f;
		}

		if (animated) {
			if (mState != mTargetState) {
				mState = mTargetState;
				StopAllCoroutines();
				StartCoroutine(StepLerpState());
			}
		} else {
			StopAllCoroutines();
			mState = mTargetState;
			chassis.localScale = new Vector3(mTargetScale, mTargetScale, 1f);
		}
	}

	private IEnumerator StepLerpState()
	{
		mLerpingState = true;
		float timer = 0f;
		// The chassis's current scale is the starting point, so an interrupted click squash blends
		// smoothly back.
		float scale = chassis.localScale.x;
		float startScale = scale;
		while(true) {
			// A state change mid-lerp restarts the 0.3 s timer.
			if (mState != mTargetState) {
				mState = mTargetState;
				startScale = scale;
				timer = 0f;
			}

			timer += Time.deltaTime / Time.timeScale;
			float progress = Mathf.Clamp01(timer / 0.300f);

			// This interpolates from the current scale rather than startScale, so each frame
			// closes a growing share of the gap. It lands exactly on the target when progress
			// reaches 1.
			scale = Mathf.Lerp(scale, mTargetScale, progress);
			chassis.localScale = new Vector3(scale, scale, 1f);
			if (progress >= 1f) {
				break;
			}
			yield return null;
		}
		mLerpingState = false;
	}

	public void PlayClick()
	{
		if (mDisabled) {
			return;
		}

		StopAllCoroutines();
		mLerpingState = false;

		StartCoroutine(StepPlayClick());
	}

	/// <summary>
	/// Scales to scale1 over 0.1 s, then to scale2 over 0.1 s, in real time. When not hovered the
	/// path is 0.5 then 1; when hovered it is 1 then 1.5. mTargetScale is left at scale2.
	/// </summary>
	private IEnumerator StepPlayClick()
	{
		float timer = 0f;
		float scale = chassis.localScale.x;
		float startScale = scale;

		float scale1 = 0.5f;
		float scale2 = 1f;
		if (mHovered) {
			scale1 = 1f;
			scale2 = 1.5f;
		}

		timer = 0f;
		mTargetScale = scale1;
		startScale = scale;
		while(true) {
			timer += Time.deltaTime / Time.timeScale;
			float progress = Mathf.Clamp01(timer / 0.1f);
			scale = Mathf.Lerp(startScale, mTargetScale, progress);
			chassis.localScale = new Vector3(scale, scale, 1f);
			if (progress >= 1f) {
				break;
			}
			yield return null;
		}

		timer = 0f;
		mTargetScale = scale2;
		startScale = scale;
		while(true) {
			timer += Time.deltaTime / Time.timeScale;
			float progress = Mathf.Clamp01(timer / 0.1f);
			scale = Mathf.Lerp(startScale, mTargetScale, progress);
			chassis.localScale = new Vector3(scale, scale, 1f);
			if (progress >= 1f) {
				break;
			}
			yield return null;
		}
	}

	public void ShowLabelButton(string text)
	{
		label.text = text;
		// The text always updates, but state is reset only when the button was inactive.
		if (SMMTools.GetActive(gameObject)) {
			return;
		}
		OnRegister();
		SMMTools.SetActive(gameObject, true);
	}

	public void HideLabelButton()
	{
		SMMTools.SetActive(gameObject, false);
	}

	public void OnRegister()
	{
		StopAllCoroutines();
		mDisabled = false;
		mLerpingState = false;
		mTargetScale = 1f;
		// Starts in the disabled state, 3, at scale 1. The first hover or normal reload therefore
		// starts a lerp.
		mTargetState = 3;
		mState = 3;
		chassis.localScale = Vector3.one;
	}
}
