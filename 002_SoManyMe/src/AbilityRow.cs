/*
 * A single pooled row in the ability list: it passes NGUI click and hover events to its delegate
 * and animates its own selection highlight. The booth assigns rowIndex and artifactKey and calls
 * SetSelected. StepLerping then grows the chassis to 1.2 and turns the label green when the row is
 * selected, and returns it to 1 and white otherwise.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;

public class AbilityRow : MonoBehaviour, ResourcePoolElement, GameObjectPoolElement
{
	public int rowIndex; // Index to the Ability Booth's list of artifacts
	public Transform body;
	public UILabel nameLabel;
	public Transform chassis;


	public int artifactKey;
	private AbilityRowDelegate mDelegate;

	private bool mLerping, mSelected;

	#region PoolElement

	public int poolIndex {
		set;
		get;
	}

	public bool isInPool {
		set;
		get;
	}

	public int resourceIndex {
		set;
		get;
	}
		
	public Transform cachedTransform {
		get {
			return body;
		}
	}

	#endregion

	#region NGUI Callbacks

	public void OnClick()
	{
		if (mDelegate != null)
		{
			mDelegate.OnClickAbilityRow (this);
		}
	}

	public void OnHover(bool value)
	{
		if (value && mDelegate != null)
		{
			mDelegate.OnMouseOverAbilityRow (this);
		}
	}
	#endregion

	public void SetDelegate (AbilityRowDelegate value)
	{
		mDelegate = value;
	}

	public void OnRegister ()
	{
		StopAllCoroutines ();
		mLerping = false;
		mSelected = false;
		chassis.localScale = Vector3.one;
		nameLabel.color = Color.white;
	}

	public void SetSelected (bool value)
	{
		// If the coroutine is already running, it picks up the new target on its next frame and
		// restarts its timer from the current look.
		if (mSelected == value) {
			return;
		}
		mSelected = value;
		if (!mLerping) {
			mLerping = true;
			StartCoroutine (StepLerping ());
		}
	}

	private IEnumerator StepLerping ()
	{
		mLerping = true;

		float timer = 0;
		// highlighted starts opposite to mSelected, so the first pass takes the current target.
		// Each step lerps from the current value over 0.2 s of real time, so the change slows as
		// it closes in and lands exactly at progress 1.
		bool highlighted = !mSelected;
		Color color = nameLabel.color;
		float scale = chassis.localScale.x;
		Color startColor = color;
		float startScale = scale;
		while (true) {

			if (highlighted != mSelected) {
				highlighted = mSelected;
				timer = 0;
				startColor = color;
				startScale = scale;
			}

			timer += Time.deltaTime / Time.timeScale;
			float progress = Mathf.Clamp01 (timer / 0.2f);

			if (highlighted) {
				scale = Mathf.Lerp(scale, 1.2f, progress);
				color = Color.Lerp (color, Color.green, progress);
			} else {
				scale = Mathf.Lerp(scale, 1f, progress);
				color = Color.Lerp (color, Color.white, progress);
			}
			chassis.localScale = new Vector3 (scale, scale, 1);
			nameLabel.color = color;

			if (progress >= 1) {
				break;
			}

			yield return null;
		}

		mLerping = false;
	}
}
