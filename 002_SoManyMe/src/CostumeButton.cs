/*
 * A pooled grid button for choosing a costume. It shows the costume's sprite, forwards clicks to a
 * delegate, and animates between idle, hover and selected looks. OnHover and SetSelected choose a
 * target in ReloadScaleAndColor, where selected outranks hover. StepLerpState runs as a single
 * coroutine guarded by mLerpingState and restarts its 0.2 s blend whenever the target changes.
 * OnRegister restores the idle look when the button is reused from the pool.
 */
using UnityEngine;
using System.Collections;

public class CostumeButton : MonoBehaviour, SoManyMe.ResourcePoolElement, GameObjectPoolElement {
	#region Play Maker Variables
	public int buttonTag;
	
	public Transform placeholder;
	public Transform body;
	
	public int row;
	public int column;
	
	public UISprite sprite;
	
	public Transform spriteBody;
	
	public GameObject questionMark;
	
	public UISprite selectedBackground;
	public UISprite background;
	#endregion
	
	#region components
	
	private bool mHovered;
	private CostumeButtonDelegate mDelegate;
	private bool mSelected;
	private int mState;			// 0: idle, 1:hover, 2:selected
	private int mTargetState;
	
	private float mTargetScale=1f;
	private Color mTargetColor=Color.white;
	private float mTargetAlpha;
	
	private bool mLerpingState;
	
	private Color mHighlightColor=new Color(0.6f, 1.0f, 0.592156862745098f);
	#endregion
	
	public int costumeKey=-1;
	
	/// <summary>
	/// Last key and lock flag passed to SpawnCostume, kept so repeated calls with the same
	/// arguments skip the sprite update. -1 means none.
	/// </summary>
	public int spawnedCostumeKey=-1;
	private bool spawnedCostumeLocked;
	
	private CostumeController mCostume;

	#region interface implementation
	public void OnClick () {
		if (mDelegate!=null) {
			mDelegate.OnClickCostumeButton(this);
		}
	}
	
	public void OnHover (bool value) {
		mHovered=value;
		ReloadScaleAndColor();
	}
	#endregion
	
	public void SetDelegate(CostumeButtonDelegate value) {
		mDelegate=value;
	}
	
	public void SetSelected(bool value) {
		mSelected=value;
		ReloadScaleAndColor();
	}

	/// <summary>
	/// Selected gives scale 1.2 with the selected background fully shown; hover gives scale 1.2
	/// with a tinted background; otherwise it is scale 1 and white. A blend already running picks
	/// up the new target itself, so a second one is never started.
	/// </summary>
	private void ReloadScaleAndColor() {
		if (mSelected) {
			mTargetState = 2;
			mTargetScale = 1.2f;
			mTargetAlpha = 1.0f;
			mTargetColor = Color.white;
		}
		else if (mHovered) {
			mTargetState = 1;
			mTargetScale = 1.2f;
			mTargetAlpha = 0.0f;
			mTargetColor = mHighlightColor;
		} else {
			mTargetState = 0;
			mTargetScale = 1.0f;
			mTargetAlpha = 0.0f;
			mTargetColor = Color.white;
		}
		
		if (mState != mTargetState && !mLerpingState) {
			mLerpingState = true;
			StartCoroutine(StepLerpState());
		}
	}
	
	IEnumerator StepLerpState() {
		mLerpingState=true;
		float timer=0;
		
		// Any inactive background is enabled at alpha 0 so the crossfade can run. The unused one
		// is disabled again when the blend ends.
		if (!SMMTools.GetActive(background.gameObject)) {
			background.alpha=0;
			SMMTools.SetActive(background.gameObject, true);
		}
		
		if (!SMMTools.GetActive(selectedBackground.gameObject)) {
			selectedBackground.alpha=0;
			SMMTools.SetActive(selectedBackground.gameObject, true);
		}

		float alpha = selectedBackground.alpha;
		float scale = body.localScale.x;
		Color color = background.color;
		
		float startAlpha=alpha;
		float startScale=scale;
		Color startColor=color;
		
		while (true) {
			// When the target changes mid-blend, the timer restarts from the current interpolated
			// values, so the look never jumps.
			if (mState != mTargetState) {
				mState = mTargetState;
				
				timer = 0;
				
				startAlpha=alpha;
				startScale=scale;
				startColor=color;
			}

			// Uses unscaled time with a 0.2 s duration. At 60 fps the blend completes after 12
			// frames.
			float dt=Time.deltaTime / Time.timeScale;
			timer += dt;
			
			float progress = Mathf.Clamp01(timer / 0.2f);
			
			alpha = Mathf.Lerp(startAlpha, mTargetAlpha, progress);
			scale = Mathf.Lerp(startScale, mTargetScale, progress);
			color = Color.Lerp(startColor, mTargetColor, progress);
			
			background.color = color;
			
			selectedBackground.alpha = alpha;
			// The two backgrounds crossfade: the selected one gets alpha a and the normal one gets
			// 1 - a.
			background.alpha = 1 - alpha;
			
			body.localScale = new Vector3(scale, scale, scale);
			
			// At the end, only the background whose alpha is above one half stays active.
			if (progress >= 1f) {
				SMMTools.SetActive(selectedBackground.gameObject, alpha > 0.5f);
				SMMTools.SetActive(background.gameObject, alpha < 0.5f);
				break;
			}
			
			yield return null;
		}
		
		mLerpingState=false;
	}
	
	/// <summary>
	/// Locked costumes use the sprite name with a "_Black" suffix. The per-costume offset and
	/// MakePixelPerfect then place and size the sprite.
	/// </summary>
	public void SpawnCostume(int key, bool locked) {
		if (spawnedCostumeKey == key && spawnedCostumeLocked == locked) {
			return;
		}

		spawnedCostumeKey=key;
		spawnedCostumeLocked = locked;
		
		if (locked) {
			sprite.spriteName=string.Format("{0}_Black",SoManyMe.Costume.GetSpriteName(key));
		} else {
			sprite.spriteName=SoManyMe.Costume.GetSpriteName(key);
		}
		
		spriteBody.localPosition = SoManyMe.Costume.GetSpriteOffset(key);
		
		sprite.MakePixelPerfect();
	}
	
	/// <summary>
	/// Cancels any blend and runs StepLerpState toward the current targets, even if the state has
	/// not changed.
	/// </summary>
	public void ScaleOut() {
		StopAllCoroutines();
		
		mLerpingState=true;
		StartCoroutine(StepLerpState());
	}
	
	public void OnRegister() {
		StopAllCoroutines();
		mLerpingState=false;
		
		mHovered=false;
		mSelected=false;
		
		mTargetAlpha=0;
		mTargetScale=1f;
		mTargetColor=Color.white;
		
		mState=0;
		mTargetState=0;
		
		body.localScale=Vector3.one;

		background.color = Color.white;
		background.alpha = 1f;
		
		selectedBackground.alpha = 0f;
		SMMTools.SetActive(selectedBackground.gameObject, false);
		SMMTools.SetActive(background.gameObject, true);
	}

	#region PoolElement implementation
	
	public int poolIndex {get; set;}
	public bool isInPool {get; set;}
	public int resourceIndex {get; set;}

	/// <summary>
	/// The pool positions the inner body rather than the root transform.
	/// </summary>
	public Transform cachedTransform {
		get{return body;}
	}
	#endregion
}
