/*
 * Drives an arrow key button's look. Disabled, hovered or normal picks a target scale and tint,
 * which is either snapped or eased, and PlayClick adds a short press bounce. Clicks go to the
 * delegate set with SetDelegate, and OnRegister restores the neutral white look.
 */
using UnityEngine;
public class BoothArrow : MonoBehaviour
{
	public UISprite background;
	public UILabel keyLabel;
	public UISprite arrow;

	public Transform body;
	public Transform chassis;

	BoothArrowDelegate mDelegate;

	Color mDisabledColor = new Color( 0.3f, 0.3f, 0.3f );
	bool mDisabled;
	bool mHovered;
	Color mTargetColor = Color.white;
	float mTargetScale = 1f;
	Color mHighlightColor = new Color( 0.6f, 1f, 0.5921569f );
	/// <summary>
	/// State codes: 0 normal, 1 hovered, 3 disabled. mState is the state last animated toward.
	/// </summary>
	int mTargetState;
	int mState;
	bool mLerpingState;

	public void SetDelegate( BoothArrowDelegate sender )
	{
		mDelegate = sender;
	}

	void OnClick()
	{
		if( mDelegate != null )
		{
			mDelegate.OnClickBoothArrow( this );
		}
	}

	public void SetDisabled( bool value )
	{
		if( mDisabled == value )
		{
			return;
		}
		mDisabled = value;
		// The key label switches colour at once; only the background and arrow are eased.
		keyLabel.color = mDisabled ? mDisabledColor : Color.white;
		ReloadScaleAndColor( true );
	}

	public void OnHover( bool value )
	{
		mHovered = value;
		ReloadScaleAndColor( true );
	}

	void SetTintColor( Color color )
	{
		background.color = color;
		arrow.color = color;
	}

	void ReloadScaleAndColor( bool animated )
	{
		// Disabled wins over hovered, so hovering a disabled arrow keeps it grey at scale 1.
		if( mDisabled )
		{
			mTargetState = 3;
			mTargetScale = 1f;
			mTargetColor = mDisabledColor;
		}
		else if( mHovered )
		{
			mTargetState = 1;
			mTargetScale = 1.2f;
			mTargetColor = mHighlightColor;
		}
		else
		{
			mTargetState = 0;
			mTargetScale = 1f;
			mTargetColor = Color.white;
		}
		if( animated )
		{
			// A new state restarts the ease from the current scale and colour; an unchanged state
			// leaves any running animation alone.
			if( mState != mTargetState )
			{
				mState = mTargetState;
				StopAllCoroutines();
				StartCoroutine( StepLerpState() );
			}
		}
		else
		{
			StopAllCoroutines();
			mState = mTargetState;
			chassis.localScale = new Vector3( mTargetScale, mTargetScale, 1f );
			SetTintColor( mTargetColor );
		}
	}
	System.Collections.IEnumerator StepLerpState()
	{
		mLerpingState = true;
		float timer = 0f;

		float scale = chassis.localScale.x;
		Color color = background.color;

		float startScale = scale;
		Color startColor = color;

		do
		{
			if( mState != mTargetState )
			{
				mState = mTargetState;
				startColor = color;
				startScale = scale;
				timer = 0f;
			}
			// Dividing by timeScale makes the 0.3 second ease run in real time even when game time
			// is slowed.
			timer += Time.deltaTime / Time.timeScale;
			float progress = Mathf.Clamp01( timer / 0.3f );

			// Lerps from the last frame's value, so the change is fast at first and exact once
			// progress reaches 1.
			scale = Mathf.Lerp( scale, mTargetScale, progress );
			chassis.localScale = new Vector3( scale, scale, 1f );
			color = Color.Lerp( color, mTargetColor, progress );
			SetTintColor( color );

			if( progress >= 1f )
			{
				break;
			}
			yield return null;
		}
		while( true );
		mLerpingState = false;
	}

	public void PlayClick()
	{
		if( mDisabled )
		{
			return;
		}
		// Cancels any running ease, because the press animation writes the same scale and colour.
		StopAllCoroutines();
		mLerpingState = false;
		StartCoroutine( StepPlayClick() );
	}
	System.Collections.IEnumerator StepPlayClick()
	{
		float timer = 0f;

		float scale = chassis.localScale.x;
		Color color = background.color;

		float startScale = scale;
		Color startColor = color;

		float scale1 = 0.8f;
		float scale2 = 1.0f;
		// The press dips to 0.8 and returns to 1.0, or when hovered dips to 1.0 and returns to the
		// 1.2 hover scale; each half takes 0.1 seconds.
		if( mHovered )
		{
			scale1 = 1f;
			scale2 = 1.2f;
		}

		do
		{
			timer = 0f;
			mTargetScale = scale1;
			startScale = scale;
			startColor = color;

			do
			{
				timer += Time.deltaTime / Time.timeScale;
				float progress = Mathf.Clamp01( timer / 0.1f );

				scale = Mathf.Lerp( startScale, mTargetScale, progress );
				chassis.localScale = new Vector3( scale, scale, 1f );
				// Colour eases toward the current target tint in both halves, which finishes any
				// tint change a hover or disable had started.
				color = Color.Lerp( startColor, mTargetColor, progress );
				SetTintColor( color );

				if( progress >= 1f )
				{
					break;
				}
				yield return null;
			}
			while( true );
			timer = 0f;
			mTargetScale = scale2;
			startScale = scale;
			startColor = color;

			do
			{
				timer += Time.deltaTime / Time.timeScale;
				float progress = Mathf.Clamp01( timer / 0.1f );

				scale = Mathf.Lerp( startScale, mTargetScale, progress );
				chassis.localScale = new Vector3( scale, scale, 1f );
				color = Color.Lerp( startColor, mTargetColor, progress );
				SetTintColor( color );

				if( progress >= 1f )
				{
					break;
				}
				yield return null;
			}
			while( true );
			break;
		}
		while( true );
	}

	/// <summary>
	/// mHovered is not cleared here.
	/// </summary>
	public void OnRegister()
	{
		StopAllCoroutines();
		mDisabled = false;
		mLerpingState = false;
		mTargetScale = 1f;
		mTargetColor = Color.white;
		mTargetState = 0;
		mState = 0;
		chassis.localScale = Vector3.one;
		keyLabel.color = Color.white;
		SetTintColor( Color.white );
	}
}
