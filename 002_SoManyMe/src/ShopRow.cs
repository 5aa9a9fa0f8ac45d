/*
 * A pooled list row that passes NGUI-style click and hover messages to a ShopRowDelegate.
 * SetHighlighted triggers the same hover path with a flag set, so a highlight made in code reaches
 * the delegate without the mouse-over sound.
 */
using UnityEngine;
using SoManyMe;

public class ShopRow : MonoBehaviour, ResourcePoolElement, GameObjectPoolElement
{
	public int rowIndex;

	public Transform body;
	public GameObject disabledBackground;
	public GameObject enabledBackground;
	public UILabel priceLabel;
	public UILabel nameLabel;
	public GameObject priceContainer;
	public UIButton button;
	
	private ShopRowDelegate mDelegate;
	private bool mIsHighlighting = false;
	private bool mHighlighted = false;
	
	/// <summary>
	/// Clears and reapplies a stored highlight, because SetHighlighted returns early when the value
	/// has not changed.
	/// </summary>
	private void OnEnable()
	{
		if (mHighlighted) {
			mHighlighted = false;
			SetHighlighted(true);
		}
	}
	
	public void SetHighlighted(bool value)
	{
		if (mHighlighted == value)
			return;
		
		mHighlighted = value;
		mIsHighlighting = true;
		// Sends OnHover to every component on this object, including this class's own OnHover.
		SendMessage("OnHover", value, SendMessageOptions.DontRequireReceiver);
		mIsHighlighting = false;
	}
	
	#region UI Events
	public void OnClick()
	{
		if (mDelegate != null) {
			mDelegate.OnClickShopRow(this);
		}
	}

	public void OnHover(bool value)
	{
		if (value) {
			mHighlighted = value;
			if (mDelegate != null) {
				// Hovers started from SetHighlighted skip the mouse-over callback but still report
				// the highlight.
				if (!mIsHighlighting) {
					mDelegate.OnMouseOverShopRow(this);
				}
				mDelegate.OnHighlightShopRow(this);
			}
		}
	}
	#endregion
	
	#region internal
	public void SetDelegate(ShopRowDelegate value)
	{
		mDelegate = value;
	}
	#endregion

	#region GameObjectPoolElement
	public int poolIndex { get; set; }
	public bool isInPool { get; set; }
	public int resourceIndex { get; set; }
	#endregion

	public Transform cachedTransform
	{
		get { return body; }
	}
}
