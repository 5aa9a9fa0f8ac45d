/*
 * Drives one row of an options menu: it shows a label and an ON/OFF value, forwards clicks and
 * hover-enter to a delegate, and animates scale and label colour between idle, hovered and
 * selected states. Hover and selection both feed ReloadScaleAndColor, which starts at most one
 * StepLerpState coroutine at a time. A separate tint coroutine pulses the value label until a
 * newer tint id supersedes it. OnRegister snaps all of this back to idle.
 */
using System.Collections;

using UnityEngine;

public class OptionButton : MonoBehaviour
{

	[HideInInspector] public int buttonTag;
	public int optionTag;
	public UILabel label;
	public Transform body;
	public Transform chassis;

	public Transform valueChassis;
	public UILabel valueLabel;
	public OptionSlider valueSlider;
	public OptionArrow leftArrow;
	public OptionArrow rightArrow;

	private OptionButtonDelegate mDelegate;
	private bool mBoolean;

	private bool mHovered;
	private bool mSelected;

	private float mTargetScale = 1f;

	private Color mTargetColor = Color.white;
	private Color mHighlightColor = Color.green;

	private int mTargetState;
	/// <summary>
	/// State codes come from ReloadScaleAndColor: 0 idle, 1 hovered, 2 selected; mState trails
	/// mTargetState while a lerp is running.
	/// </summary>
	private int mState;

	/// <summary>
	/// Blocks a second StepLerpState; the running one reads target changes by itself.
	/// </summary>
	private bool mLerpingState;

	/// <summary>
	/// Generation counter for StepHighlightValue, wrapping 1023 to 0; a highlight loop holding an
	/// older id ends at its next check.
	/// </summary>
	private int mTintId;

	public void SetDelegate(OptionButtonDelegate value)
	{
		this.mDelegate = value;
	}

	public void SetBoolean(bool value)
	{
		this.mBoolean = value;
		if (this.mBoolean)
		{
			this.valueLabel.color = new Color(0.2f, 1f, 1f);
			this.valueLabel.text = Localized.Text("ON", "Option - On");
		}
		else
		{
			this.valueLabel.color = Color.red;
			this.valueLabel.text = Localized.Text("OFF", "Option - OFF");
		}
	}

	private void OnClick()
	{
		if (this.mDelegate != null)
		{
			this.mDelegate.OnClickOptionButton(this);
		}
	}

	private void OnHover(bool value)
	{
		this.mHovered = value;
		this.ReloadScaleAndColor();
		// Only hover-enter is reported; leaving the button just shrinks it back.
		if (this.mDelegate != null && value)
		{
			this.mDelegate.OnHoverOptionButton(this);
		}
	}

	public void SetSelected(bool value)
	{
		this.mSelected = value;
		this.ReloadScaleAndColor();
	}

	private void ReloadScaleAndColor()
	{
		// Selection outranks hover, so a selected button that is also hovered stays at 1.5 scale
		// and the highlight colour.
		if (this.mSelected)
		{
			this.mTargetState = 2;
			this.mTargetScale = 1.5f;
			this.mTargetColor = this.mHighlightColor;
		}
		else if (this.mHovered)
		{
			this.mTargetState = 1;
			this.mTargetScale = 1.2f;
			this.mTargetColor = Color.white;
		}
		else
		{
			this.mTargetState = 0;
			this.mTargetScale = 1f;
			this.mTargetColor = Color.white;
		}
		// When a lerp is already running, no coroutine is started; the running one picks up the
		// new target on its next frame.
		if (this.mState != this.mTargetState && !this.mLerpingState)
		{
			this.mLerpingState = true;
			base.StartCoroutine(this.StepLerpState());
		}
	}

	private IEnumerator StepLerpState()
	{
		this.mLerpingState = true;
		// Real time keeps the animation moving even when Time.timeScale is zero.
		float startTime = Time.realtimeSinceStartup;

		Color color = this.label.color;
		float scale = this.chassis.localScale.x;
		Color startColor = color;
		float startScale = this.chassis.localScale.x;
		while (true)
		{
			// A changed target restarts the 0.2 s ease from the current colour and scale, so the
			// button never jumps mid-animation.
			if (this.mState != this.mTargetState)
			{
				this.mState = this.mTargetState;
				startTime = Time.realtimeSinceStartup;
				startColor = color;
				startScale = scale;
			}
			float timer = Time.realtimeSinceStartup - startTime;
			float progress = Mathf.Clamp01(timer / 0.2f);
			color = Color.Lerp(startColor, this.mTargetColor, progress);
			scale = Mathf.Lerp(startScale, this.mTargetScale, progress);
			this.label.color = color;
			this.chassis.localScale = new Vector3(scale, scale, 1f);
			// The value column scales together with the label chassis.
			this.valueChassis.localScale = new Vector3(scale, scale, 1f);
			if (progress >= 1f)
			{
				break;
			}
			yield return null;
		}
		this.mLerpingState = false;
		yield break;
	}

	private IEnumerator StepHighlightValue(Color targetColor)
	{
		this.mTintId = (this.mTintId + 1) % 1024;
		int pk = this.mTintId;
		Color c = this.valueLabel.color;
		// The pulse's low point lies halfway between white and the target colour.
		Color mid = Color.Lerp(Color.white, targetColor, 0.5f);
		float timer = 0f;
		for (;;)
		{
			if (pk != this.mTintId)
			{
				break;
			}
			timer = 0f;
			for (;;)
			{
				if (pk != this.mTintId)
				{
					break;
				}
				// Dividing by timeScale undoes game-speed scaling, so the pulse keeps real-time
				// pace.
				float dt = Time.deltaTime / Time.timeScale;
				timer += dt;
				float progress = Mathf.Clamp01(timer / 0.2f);
				// Lerping from the already-moved colour each frame gives an ease-out that lands
				// exactly on the target when progress reaches 1.
				c = Color.Lerp(c, targetColor, progress);
				this.valueLabel.color = c;
				if (progress >= 1f)
				{
					break;
				}
				yield return null;
			}
			timer = 0f;
			// This fade back to the midpoint has no id check, so a superseded pulse finishes it
			// before the outer check ends the loop.
			for (;;)
			{
				float dt = Time.deltaTime / Time.timeScale;
				timer += dt;
				float progress = Mathf.Clamp01(timer / 0.2f);
				c = Color.Lerp(c, mid, progress);
				this.valueLabel.color = c;
				if (progress >= 1f)
				{
					break;
				}
				yield return null;
			}
			yield return null;
		}
	}

	public Coroutine HighlightValue(Color targetColor)
	{
		return base.StartCoroutine(this.StepHighlightValue(targetColor));
	}

	/// <summary>
	/// Every coroutine on this component is stopped, so a running state lerp is started again.
	/// </summary>
	public void StopHighlightValue()
	{
		base.StopAllCoroutines();
		if (this.mLerpingState)
		{
			base.StartCoroutine(this.StepLerpState());
		}
		this.valueLabel.color = Color.white;
		this.mTintId = (this.mTintId + 1) % 1024;
	}

	public void OnRegister()
	{
		// Unlike hover and selection changes, this snaps straight to idle with no lerp and hides
		// both arrows.
		base.StopAllCoroutines();
		this.mLerpingState = false;
		this.mHovered = false;
		this.mSelected = false;
		this.mState = 0;
		this.mTargetState = 0;
		this.mTargetScale = 1f;
		this.mTargetColor = Color.white;
		this.label.color = Color.white;
		this.chassis.localScale = Vector3.one;
		this.valueChassis.localScale = Vector3.one;
		if (this.leftArrow != null)
		{
			SMMTools.SetActive(this.leftArrow.gameObject, false);
			this.leftArrow.OnRegister();
		}
		if (this.rightArrow != null)
		{
			SMMTools.SetActive(this.rightArrow.gameObject, false);
			this.rightArrow.OnRegister();
		}
	}
}
