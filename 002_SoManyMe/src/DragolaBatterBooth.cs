/*
 * HUD for a batting minigame: a score label with a pop effect, a charge bar, and a distance label
 * flanked by two monsters. ShowBooth plays both "show" clips forward. HideBooth and HideCharge
 * either play them backward or snap them to their start pose. An animated HideBooth deactivates
 * the object after 1 s. SetScore stores the target and either shows it at once or starts a single
 * StepSetScore coroutine that chases it.
 */
using UnityEngine;
using System.Collections;

public class DragolaBatterBooth : MonoBehaviour {
	public UILabel scoreLabel;
	public UILabel scoreEffectLabel;
	
	public Transform scoreLabelBody;
	public Transform scoreEffectBody;
	
	public Animation scoreClip;
	public Animation chargeClip;
	
	public Transform chargeBar;
	
	public Transform leftMonster;
	public Transform rightMonster;
	
	/// <summary>
	/// The score currently on screen. It starts at -1 so the first SetScore always updates the
	/// label.
	/// </summary>
	private int mDisplayScore=-1;
	
	public int score=0;
	
	public UILabel distanceLabel;
	public Transform distanceLabelBody;

	private bool mSettingScore;
	
	public Transform barContainer;
	public Transform barSprite;
	
	public void ShowBooth() {
		StopAllCoroutines();
		
		SMMTools.SetActive(gameObject, true);
		
		// Negative time is clamped to 0 and speed is set to 1, undoing any earlier backward play.
		AnimationState state=scoreClip["show"];
		if(state.time < 0) state.time = 0;
		state.speed=1;
		
		scoreClip.Stop();
		scoreClip.Play();
		
		state=chargeClip["show"];
		if(state.time < 0) state.time = 0;
		state.speed=1;

		chargeClip.Stop();
		chargeClip.Play();
	}
	
	public void HideCharge(bool animated) {
		if(!SMMTools.GetActive(gameObject)) return;

		if (animated) {
			AnimationState state=chargeClip["show"];
			// Reverse play: time is clamped to the clip length and speed is set to -1, so the
			// animation runs back toward its start.
			if (state.time > state.length) state.time = state.length;
			state.speed=-1;
			chargeClip.Play();
		} else {
			// Stop rewinds the clip, and Play followed by Sample applies its start pose in the
			// same frame. The final Stop halts playback.
			chargeClip.Stop();
			
			chargeClip.Play();
			chargeClip.Sample();
			
			chargeClip.Stop();
		}
	}

	public void HideBooth(bool animated) {
		if(!SMMTools.GetActive(gameObject)) return;

		if (animated) {
			AnimationState state=scoreClip["show"];
			if (state.time > state.length) state.time = state.length;
			state.speed=-1;
			scoreClip.Play();
			
			state=chargeClip["show"];
			if (state.time > state.length) state.time = state.length;
			state.speed=-1;
			chargeClip.Play();
			
			StartCoroutine(StepHide());
		} else {
			scoreClip.Stop();
			
			scoreClip.Play();
			scoreClip.Sample();
			
			scoreClip.Stop();
			
			chargeClip.Stop();
			
			chargeClip.Play();
			chargeClip.Sample();
			
			chargeClip.Stop();
			
			SMMTools.SetActive(gameObject, false);
		}
	}
	
	IEnumerator StepHide() {
		yield return new WaitForSeconds(1f);
		
		SMMTools.SetActive(gameObject, false);
	}
	
	public void SetScore(int value, bool animated) {
		score=value;
		
		// Returns early when the value is already displayed, but score has still been updated.
		if (mDisplayScore == value)return;

		if (!animated) {
			SetDisplayScore(value);
		} else if (!mSettingScore) {
			mSettingScore=true;
			StartCoroutine(StepSetScore());
		}
	}
	
	public void SetDistance(int value) {
		float x=distanceLabel.relativeSize.x * distanceLabelBody.localScale.x;
		distanceLabel.text=string.Format("{0}m", value);
		
		Vector3 lp=leftMonster.localPosition;
		Vector3 rp=rightMonster.localPosition;
		
		// Places the monsters symmetrically according to the number's size. For example, 150 falls
		// in the "< 999" bracket: 120 + 30 = 150, so the left monster goes to x -150 and the right
		// to x 150.
		if (value < 99) {
			x = 90;
		}else if (value < 999) {
			x = 120;
		} else if (value < 9999) {
			x = 150f;
		} else {
			x = 180f;
		}

		x += 30;
		
		lp.x=-x;
		rp.x=x;
		
		leftMonster.localPosition=lp;
		rightMonster.localPosition=rp;
	}
	
	void SetDisplayScore(int value) {
		mDisplayScore = value;
		scoreLabel.text = mDisplayScore.ToString();
	}
	
	private IEnumerator StepSetScore() {
		mSettingScore = true;
		
		while (true) {
			// Each pass jumps the display straight to the latest score and plays a 0.3 s pop that
			// scales from 1 to 2 and fades from 1 to 0. If the score changes again, the pop is cut
			// off after 0.15 s and a new pass begins.
			int s = mDisplayScore;
			
			if (s == score) {
				break;
			}

			
			s = score;
			
			scoreEffectLabel.text=s.ToString();
			SMMTools.SetActive(scoreEffectBody.gameObject, true);
			
			SetDisplayScore(s);
			
			float timer=0;
			
			while(true) {
				timer += Time.deltaTime;

				if (s != score && timer >= 0.15f) {
					break;
				}
				
				float progress=Mathf.Clamp01(timer / 0.3f);
				
				
				
				float scale=1f + progress;
				
				scoreEffectLabel.alpha=1f - progress;
				scoreEffectBody.localScale = new Vector3(scale, scale, 1f);
				if (progress >= 1f) {
					break;
				}

				yield return null;
			}
		}
		
		mSettingScore=false;
	}
	
	/// <summary>
	/// Above 0.2 the sprite width is value * 480, so 0.5 gives 240. At or below 0.2 the sprite
	/// stays 96 wide (0.2 * 480) and the container scales by value / 0.2. For 0.1 that is 96 * 0.5
	/// = 48, the same as 0.1 * 480, so the bar's width stays continuous.
	/// </summary>
	public void SetProgress(float value) {
		if (value > 0.2f) {
			barContainer.localScale = Vector3.one;
			barSprite.localScale = new Vector3(value * 480f, 52f, 1f);
		} else {
			barContainer.localScale = new Vector3(value / 0.2f, 1f, 1f);
			barSprite.localScale = new Vector3(96f, 52f, 1f);
		}
	}
}
