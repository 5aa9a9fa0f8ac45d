/*
 * Shows and hides a boss health panel with its show-health and hide-health animations, and marks
 * health icons as damaged.
 */
using UnityEngine;
using System.Collections;
public class BossBooth : MonoBehaviour
{
	public HealthIcon[] icons;
	public Animation clip;

	bool mIsShowing;
	public void ShowHealth()
	{
		if( mIsShowing )
		{
			return;
		}
		mIsShowing = true;

		StopAllCoroutines();
		SMMTools.SetActive( gameObject, true );
		clip.Play( "show-health" );
	}

	public void HideHealth()
	{
		mIsShowing = false;
		clip.Play( "hide-health" );
		if( SMMTools.GetActive( gameObject ) )
		{
			// The object is deactivated one second later, once the hide animation has played;
			// StopAllCoroutines in ShowHealth cancels this if the panel reopens first.
			StartCoroutine( StepHideHealth() );
		}
	}
	public void HideHealth( bool animated )
	{
		mIsShowing = false;
		if( animated )
		{
			clip.Play( "hide-health" );
			if( SMMTools.GetActive( gameObject ) )
			{
				StartCoroutine( StepHideHealth() );
			}
		}
		else
		{
			clip.Stop();
			// Sampling the show clip at its start applies its first pose before the object is
			// turned off.
			clip.Play( "show-health" );
			clip.Sample();
			SMMTools.SetActive( gameObject, false );
			for( var i = 0; i < icons.Length; i++ )
			{
				icons[i].Hide();
			}
		}
	}

	IEnumerator StepHideHealth()
	{
		yield return new WaitForSeconds( 1 );
		SMMTools.SetActive( gameObject, false );
	}

	public void SetDamages( int value )
	{
		for( var i = 0; i < icons.Length; i++ )
		{
			// For example, value 2 marks icons 0 and 1 damaged and leaves the rest undamaged.
			icons[i].SetDamaged( ( ( i < value ) ? true : false ) );
		}
	}

}
