/*
 * Copies alpha onto widget every frame, so animating alpha drives it.
 */
using UnityEngine;

public class WidgetAlpha: MonoBehaviour {
	public UIWidget widget;
	public float alpha = 1;
	
	void Update() {
		widget.alpha = alpha;
	}
}
