/*
 * A selectable character button that hosts a costume model from a CostumePool under its
 * placeholder, and scales its chassis for hover and selection. The pool-element properties store
 * pool bookkeeping. OnRegister clears selection and hover and snaps the scale.
 */
using UnityEngine;
public class CharacterButton : MonoBehaviour, SoManyMe.ResourcePoolElement, GameObjectPoolElement
{
	public int buttonTag;
	public Transform placeholder;
	public Transform body;
	public Transform chassis;

	bool mHover;
	bool mSelected;
	CharacterButtonDelegate mDelegate;
	CostumeController mCostume;

	int mTargetState;
	int mState;
	bool mLerpingState;

	/// <summary>
	/// -1 means no costume is spawned; SpawnCostume skips all work when asked for the key already
	/// shown.
	/// </summary>
	int mCostumeKey = -1;

	float mTargetScale = 1f;

	public void OnClick()
	{
		if( mDelegate != null )
		{
			mDelegate.OnClickCharacterButton( this );
		}
	}
	public void OnHover( bool value )
	{
		mHover = value;
		ReloadScale( true );
	}

	public void SetSelected( bool value )
	{
		mSelected = value;
		ReloadScale( true );
	}

	public void SetDelegate( CharacterButtonDelegate value )
	{
		mDelegate = value;
	}

	public void SpawnCostume( int costumeKey, CostumePool mCostumePool )
	{
		if( mCostumeKey == costumeKey )
		{
			return;
		}
		mCostumeKey = costumeKey;
		if( mCostume != null )
		{
			// The old costume goes back to the pool and is deactivated before any new one is
			// spawned.
			mCostumePool.Despawn( mCostume );
			SMMTools.SetActive( mCostume.gameObject, false );
			mCostume = null;
		}
		if( costumeKey >= 0 )
		{
			mCostume = mCostumePool.Spawn( costumeKey, placeholder.position, Quaternion.identity );
			Transform t = mCostume.body;
			// Parents the costume to the placeholder and resets its local transform, so it sits
			// exactly there at unit scale.
			t.parent = placeholder;
			t.localScale = Vector3.one;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			SMMTools.SetActive( mCostume.gameObject, true );
		}
	}

	public void DespawnCostume( CostumePool mCostumePool )
	{
		SpawnCostume( -1, mCostumePool );
	}

	public void ReloadScale( bool animated )
	{
		if( mSelected )
		{
			// Selected outranks hover: scales 2, 1.4 and 1 go with states 2, 1 and 0.
			mTargetState = 2;
			mTargetScale = 2f;
		}
		else if( mHover )
		{
			mTargetState = 1;
			mTargetScale = 1.4f;
		}
		else
		{
			mTargetState = 0;
			mTargetScale = 1f;
		}

		// Coroutines cannot run on an inactive object, so in that case the scale is snapped
		// instead.
		if( animated && SMMTools.GetActive( gameObject ) )
		{
			// A running ease isn't restarted; it picks up the new target on its next frame and
			// eases on from the scale it had reached.
			if( mState != mTargetState && !mLerpingState )
			{
				mLerpingState = true;
				StartCoroutine( StepLerpState() );
			}
		}
		else
		{
			StopAllCoroutines();
			mState = mTargetState;
			chassis.localScale = new Vector3( mTargetScale, mTargetScale, mTargetScale );
		}
	}
	public void OnRegister()
	{
		StopAllCoroutines();
		mLerpingState = false;
		mSelected = false;
		mHover = false;
		mState = 1000;
		ReloadScale( false );
	}

	System.Collections.IEnumerator StepLerpState()
	{
		mLerpingState = true;
		float timer = 0f;

		float scale = chassis.localScale.x;

		float startScale = scale;

		do
		{
			if( mState != mTargetState )
			{
				mState = mTargetState;
				timer = 0f;
				startScale = scale;
			}
			timer += Time.deltaTime / Time.timeScale;

			float progress = Mathf.Clamp01( timer / 0.2f );

			scale = Mathf.Lerp( startScale, mTargetScale, progress );
			chassis.localScale = new Vector3( scale, scale, scale );

			if( progress >= 1f )
			{
				break;
			}
			yield return null;
		}
		while( true );
		mLerpingState = false;
	}

	public int poolIndex
	{
		get;
		set;
	}

	public bool isInPool
	{
		get;
		set;
	}

	public int resourceIndex
	{
		get;
		set;
	}

	public Transform cachedTransform
	{
		get
		{
			// Pool code moves the button through body.
			return body;
		}
	}
}
