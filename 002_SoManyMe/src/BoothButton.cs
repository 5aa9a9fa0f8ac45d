/*
 * Animates a selectable booth button through three independent eases. Selection cross-fades the
 * highlight background in place of the normal one and grows the filo bar, focus or hover scales
 * the chassis to 1.1, and hover tints the background. Each setter stores a target and starts its
 * coroutine only if none is running. A running coroutine notices a changed target and restarts its
 * timer from the value it has reached. OnRegister stops everything and resets selection, focus and
 * visuals.
 */
using UnityEngine;

public class BoothButton : MonoBehaviour
{
	public int buttonTag;
	public Transform body;
	public Transform chassis;
	public UISprite background;
	public UISprite highlightBackground;
	public Transform filo;
	public UILabel newLabel;

	bool mSelected;
	BoothButtonDelegate mDelegate;

	bool mHovered;
	bool mFocus;

	Color mHighlightColor = new Color( 0.6f, 1f, 0.5921569f );

	Color mTargetColor = Color.white;

	/// <summary>
	/// Marks that the matching coroutine is running, so setters don't start a second one.
	/// </summary>
	bool mLerpingColor;

	bool mLerpingAlpha;
	float mTargetAlpha;

	float mTargetScale = 1f;

	bool mLerpingScale;

	public void SetSelected( bool value )
	{
		if( mSelected == value )
		{
			return;
		}
		mSelected = value;
		ReloadScaleAndColor();
	}

	public void SetDelegate( BoothButtonDelegate value )
	{
		mDelegate = value;
	}

	public void OnClick()
	{
		if( mDelegate != null )
		{
			mDelegate.OnClickBoothButton( this );
		}
	}

	public void OnHover( bool value )
	{
		mHovered = value;
		ReloadScaleAndColor();
	}

	void ReloadScaleAndColor()
	{
		if( mSelected )
		{
			SetHighlightedBackgroundAlpha( 1f );
		}
		else
		{
			SetHighlightedBackgroundAlpha( 0f );
		}

		// Focus and hover both give 1.1; only with neither does the scale return to 1.
		if( mFocus )
		{
			SetChassisScale( 1.1f );
		}
		else if( mHovered )
		{
			SetChassisScale( 1.1f );
		}
		else
		{
			SetChassisScale( 1f );
		}

		if( mHovered )
		{
			SetColor( mHighlightColor );
		}
		else
		{
			SetColor( Color.white );
		}
	}

	public void SetFocus( bool value )
	{
		mFocus = value;
		ReloadScaleAndColor();
	}

	void SetColor( Color value )
	{
		// Equal targets return early, so repeated hovers don't restart an ease.
		if( mTargetColor == value )
		{
			return;
		}
		mTargetColor = value;

		if( !mLerpingColor )
		{
			mLerpingColor = true;
			StartCoroutine( StepLerpColor() );
		}
	}

	System.Collections.IEnumerator StepLerpColor()
	{
		mLerpingColor = true;
		float timer = 0f;
		Color color = background.color;
		Color startColor = color;
		Color targetColor = mTargetColor;

		while( true )
		{
			// Retargeting mid-ease restarts the 0.3 second timer from the colour reached so far.
			if( targetColor != mTargetColor )
			{
				timer = 0;
				startColor = color;
				targetColor = mTargetColor;
			}
			timer += Time.deltaTime / Time.timeScale;
			float progress = Mathf.Clamp01( timer / 0.3f );

			color = Color.Lerp( startColor, targetColor, progress );
			// Keeps the background's current alpha, which the alpha ease controls.
			color.a = background.color.a;
			background.color = color;
			if( progress >= 1f )
			{
				break;
			}
			yield return null;
		}
		mLerpingColor = false;
	}

	void SetHighlightedBackgroundAlpha( float value )
	{
		if( mTargetAlpha == value )
		{
			return;
		}
		mTargetAlpha = value;

		if( !mLerpingAlpha )
		{
			mLerpingAlpha = true;
			StartCoroutine( StepLerpAlpha() );
		}
	}

	System.Collections.IEnumerator StepLerpAlpha()
	{
		mLerpingAlpha = true;

		// When the highlight is hidden, it starts transparent with a flat filo, so it fades and
		// grows in rather than popping.
		if( !SMMTools.GetActive( highlightBackground.gameObject ) )
		{
			highlightBackground.alpha = 0f;
			filo.localScale = new Vector3( 142f, 0f, 1f );

			SMMTools.SetActive( highlightBackground.gameObject, true );
			SMMTools.SetActive( filo.gameObject, true );
		}

		if( !SMMTools.GetActive( background.gameObject ) )
		{
			background.alpha = 0;
			SMMTools.SetActive( background.gameObject, true );
		}

		float timer = 0f;
		float alpha = highlightBackground.alpha;
		float startAlpha = alpha;
		float targetAlpha = mTargetAlpha;

		while( true )
		{
			if( targetAlpha != mTargetAlpha )
			{
				timer = 0;
				targetAlpha = mTargetAlpha;
				startAlpha = alpha;
			}
			timer += Time.deltaTime / Time.timeScale;
			float progress = Mathf.Clamp01( timer / 0.3f );

			// Cross-fade: halfway through a 0.3 second select, alpha is 0.5, both backgrounds are
			// half visible, and filo is 142 by 37.5.
			alpha = Mathf.Lerp( startAlpha, targetAlpha, progress );
			highlightBackground.alpha = alpha;
			background.alpha = 1f - alpha;

			filo.localScale = new Vector3( 142f, 75f * alpha, 1f );
			if( progress >= 1f )
			{
				break;
			}
			yield return null;
		}
		// After the fade, hides whichever layer ended fully transparent: the highlight and filo at
		// target 0, the background at target 1.
		if( mTargetAlpha > 0f )
		{
			SMMTools.SetActive( highlightBackground.gameObject, true );
			SMMTools.SetActive( filo.gameObject, true );
		}
		else
		{
			SMMTools.SetActive( highlightBackground.gameObject, false );
			SMMTools.SetActive( filo.gameObject, false );
		}

		SMMTools.SetActive( background.gameObject, ( mTargetAlpha < 1f ) );
		mLerpingAlpha = false;
	}

	void SetChassisScale( float value )
	{
		if( mTargetScale == value )
		{
			return;
		}
		mTargetScale = value;

		if( !mLerpingScale )
		{
			mLerpingScale = true;
			StartCoroutine( StepLerpScale() );
		}
	}

	System.Collections.IEnumerator StepLerpScale()
	{
		mLerpingScale = true;
		float timer = 0f;

		float scale = chassis.localScale.x;

		float startScale = scale;

		float targetScale = mTargetScale;

		do
		{
			if( targetScale != mTargetScale )
			{
				timer = 0;
				targetScale = mTargetScale;
				startScale = scale;
			}
			timer += Time.deltaTime / Time.timeScale;

			// Scale eases faster than colour and alpha, over 0.1 seconds.
			float progress = Mathf.Clamp01( timer / 0.1f );

			scale = Mathf.Lerp( startScale, targetScale, progress );
			chassis.localScale = new Vector3( scale, scale, 1f );

			if( progress >= 1f )
			{
				break;
			}
			yield return null;
		}
		while( true );
		mLerpingScale = false;
	}

	/// <summary>
	/// mHovered and mTargetColor are left as they were.
	/// </summary>
	public void OnRegister()
	{
		StopAllCoroutines();
		mLerpingAlpha = false;
		mLerpingColor = false;
		mLerpingScale = false;

		mSelected = false;
		mFocus = false;

		mTargetScale = 1f;
		mTargetAlpha = 0f;

		highlightBackground.color = Color.white;
		background.color = Color.white;
		SMMTools.SetActive( background.gameObject, true );
		SMMTools.SetActive( highlightBackground.gameObject, false );
		SMMTools.SetActive( filo.gameObject, false );

		chassis.localScale = Vector3.one;
	}
}
