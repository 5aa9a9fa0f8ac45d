/*
 * Horizontal value slider: the knob's local x runs from 0 to width inside body and maps linearly
 * onto minValue to maxValue. Dragging sets the value from the pointer, and a click without a drag
 * steps it by a tenth of the range toward the clicked half. Each user change is rounded and
 * reported to the delegate, whereas SetValue alone does not notify.
 */
using UnityEngine;

public class OptionSlider : MonoBehaviour
{

	public float width;
	public Transform body;
	public Transform slider;
	public float value;
	public float minValue;
	public float maxValue = 100f;

	private float mDragOffset;
	private bool mDragged;

	private OptionSliderDelegate mDelegate;

	public void SetValue(float v)
	{
		this.value = v;
		this.ReloadSliderPosition();
	}

	public void OnDrag(Vector2 delta)
	{
		this.mDragged = true;
		float localXPos = this.GetMouseX() + this.mDragOffset;
		// Example: width 200, pointer plus offset at 50, range 0 to 100 gives 0.25, so the value
		// is 25.
		float target = Mathf.Clamp01(Mathf.InverseLerp(0f, this.width, localXPos));
		this.SetValue(Mathf.Round(Mathf.Lerp(this.minValue, this.maxValue, target)));
		this.NotifyChangeValue();
	}

	public void OnHover(bool value)
	{
		if (this.mDelegate != null)
		{
			this.mDelegate.OnHoverOptionSlider(this);
		}
	}

	private float GetMouseX()
	{
		return this.body.InverseTransformPoint(UICamera.lastHit.point).x;
	}

	public void OnPress(bool pressed)
	{
		if (pressed)
		{
			// Storing knob x minus pointer x makes a drag move the knob by the pointer's motion
			// instead of jumping it under the pointer.
			this.mDragOffset = this.slider.localPosition.x - this.GetMouseX();
			this.mDragged = false;
			return;
		}
	}

	public void OnClick()
	{
		// mDragged, cleared on press and set by OnDrag, skips the step when the press included a
		// drag.
		if (!this.mDragged)
		{
			float mx = this.GetMouseX();
			if (mx < this.width / 2f)
			{
				// Example: range 0 to 100 with value 50 gives 0.5 - 0.1 = 0.4, so the value
				// becomes 40; at the ends the clamp holds it.
				float left = Mathf.Clamp01(Mathf.InverseLerp(this.minValue, this.maxValue, this.value) - 0.1f);
				this.SetValue(Mathf.Round(Mathf.Lerp(this.minValue, this.maxValue, left)));
				this.NotifyChangeValue();
			}
			else
			{
				float right = Mathf.Clamp01(Mathf.InverseLerp(this.minValue, this.maxValue, this.value) + 0.1f);
				this.SetValue(Mathf.Round(Mathf.Lerp(this.minValue, this.maxValue, right)));
				this.NotifyChangeValue();
			}
		}
	}

	public void ReloadSliderPosition()
	{
		// InverseLerp clamps to 0..1, so values outside the range pin the knob to an end.
		float a = Mathf.InverseLerp(this.minValue, this.maxValue, this.value);
		float x = Mathf.Lerp(0f, this.width, a);
		this.slider.localPosition = new Vector3(x, 0f);
	}

	private void NotifyChangeValue()
	{
		if (this.mDelegate != null)
		{
			this.mDelegate.OnChangeOptionSlider(this);
		}
	}

	public void SetDelegate(OptionSliderDelegate value)
	{
		this.mDelegate = value;
	}
}
