using UnityEngine;

public class HealthIcon : MonoBehaviour
{
	public UISprite crossIcon;
	public UISprite deathIcon;
	public Animation clip;

	private bool mDamaged;

	public void SetDamaged(bool value)
	{
		// Repeated calls with the same value would restart the animation, so they are ignored.
		if (mDamaged == value) {
			return;
		}

		mDamaged = value;
		if (mDamaged) {
			clip.Play();
		} else {
			// Stop, Play and Sample snap the clip to its first frame, which Stop leaves it at, before
			// both icons are cleared.
			clip.Stop();
			clip.Play();
			clip.Sample();
			clip.Stop();
			crossIcon.alpha = 0;
			deathIcon.alpha = 0;
		}
	}

	public void Hide()
	{
		clip.Stop();
		// Hide freezes the icons at a still state: fully shown if damaged, cleared otherwise.
		if (mDamaged) {
			crossIcon.alpha = 1;
			deathIcon.alpha = 1;
		} else {
			crossIcon.alpha = 0;
			deathIcon.alpha = 0;
		}
	}
}
