/*
 * Eases a character cursor's body scale and background alpha between a selected look (scale 1,
 * alpha 1) and an unselected one (scale 0.8, alpha 0.5). OnRegister snaps it to the unselected
 * look.
 */
using UnityEngine;
public class CharacterCursor : MonoBehaviour
{
	public Transform body;
	public UISprite background;


	int mState;
	int mTargetState;
	float mTargetAlpha;
	bool mSelected;
	bool mLerpingState;

	float mTargetScale = 1f;

	public void SetSelected( bool value )
	{
		mSelected = value;
		ReloadScaleAndColor();
	}

	void ReloadScaleAndColor()
	{
		if( mSelected )
		{
			mTargetState = 2;
			mTargetScale = 1f;
			mTargetAlpha = 1f;
		}
		else
		{
			mTargetState = 0;
			mTargetScale = 0.8f;
			mTargetAlpha = 0.5f;
		}
		// Starts an ease only on a real state change and only if none is running; a running ease
		// retargets itself.
		if( mState != mTargetState && !mLerpingState )
		{
			mLerpingState = true;
			StartCoroutine( StepLerpState() );
		}
	}

	System.Collections.IEnumerator StepLerpState()
	{
		mLerpingState = true;
		float timer = 0f;
		// An inactive background is switched on at alpha 0, so it fades in instead of appearing at
		// full strength.
		if( !SMMTools.GetActive( background.gameObject ) )
		{
			background.alpha = 0f;
			SMMTools.SetActive( background.gameObject, true );
		}
		float alpha = background.alpha;
		float scale = body.localScale.x;

		float startAlpha = alpha;
		float startScale = scale;

		do
		{
			if( mState != mTargetState )
			{
				mState = mTargetState;
				timer = 0f;
				startAlpha = alpha;
				startScale = scale;
			}
			float dt = Time.deltaTime / Time.timeScale;
			timer += dt;
			// The ease takes 0.2 seconds of real time, because dividing by timeScale cancels any
			// slow-down.
			float progress = Mathf.Clamp01( timer / 0.2f );

			alpha = Mathf.Lerp( startAlpha, mTargetAlpha, progress );
			scale = Mathf.Lerp( startScale, mTargetScale, progress );
			background.alpha = alpha;
			body.localScale = new Vector3( scale, scale, scale );
			if( progress >= 1f )
			{
				break;
			}

			yield return null;
		}
		while( true );
		mLerpingState = false;
	}
	public void OnRegister()
	{
		StopAllCoroutines();
		mLerpingState = false;
		mSelected = false;

		mTargetState = 0;
		mTargetScale = 0.8f;
		mTargetAlpha = 0.5f;

		mState = mTargetState;

		body.localScale = new Vector3( mTargetScale, mTargetScale, mTargetScale );
		background.alpha = mTargetAlpha;
	}
}
