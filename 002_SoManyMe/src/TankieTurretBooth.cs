/*
 * Shows a score label between two monster sprites and counts the shown score toward the target one
 * point per step, with an expanding, fading copy of each new value. mDisplayScore holds what the
 * label shows and score the target; mSettingScore keeps more than one counting coroutine from
 * starting.
 */
using UnityEngine;
using System.Collections;

public class TankieTurretBooth : MonoBehaviour {
	public UILabel scoreLabel;
	public UILabel scoreEffectLabel;
	public Transform scoreLabelBody;
	public Transform scoreEffectBody;
	
	public Animation clip;

	public Transform leftMonster;
	public Transform rightMonster;
	
	public int score = 0;
	
	bool mSettingScore = false;
	/// <summary>
	/// -1 matches no non-negative score, so the first SetScore always updates the label.
	/// </summary>
	int mDisplayScore = -1;
	
	public void ShowBooth() {
		// Ignored while already visible so the show animation is not restarted; a booth still
		// hiding, its show clip playing backwards, is shown again.
		if (SMMTools.GetActive(gameObject) && clip["show"].speed > 0) return;
		
		SMMTools.SetActive(gameObject, true);
		
		AnimationState show = clip["show"];
		if (show.time < 0) {
			show.time = 0;
		}
		show.speed = 1;
		
		clip.Stop();
		clip.Play();
	}
	
	/// <summary>
	/// An animated hide plays the show clip backwards and deactivates after a second unless
	/// ShowBooth reversed it again; an unanimated hide samples the clip and deactivates at once.
	/// </summary>
	public void HideBooth(bool animated) {
		if (SMMTools.GetActive(gameObject) == false) return;
		
		if (animated) {
			AnimationState show = clip["show"];
			if (show.time > show.length) {
				show.time = show.length;
			}
			show.speed = -1;
			
			clip.Play();
			
			StartCoroutine(StepHide());
		} else {
			clip.Stop();
			clip.Play();
			
			clip.Sample();
			
			clip.Stop();
			
			SMMTools.SetActive(gameObject, false);
		}
	}
	
	IEnumerator StepHide() {
		yield return new WaitForSeconds(1);
		
		if (clip["show"].speed < 0) SMMTools.SetActive(gameObject, false);
	}
	
	void OnDisable() {
		// Deactivation stops coroutines, so the counting coroutine is no longer running.
		mSettingScore = false;
	}
	
	/// <summary>
	/// score always takes the new value, so a running count picks it up on its next step.
	/// </summary>
	public void SetScore(int value, bool animated) {
		score = value;
		
		if (mDisplayScore == value) return;
		
		if (!animated) {
			SetDisplayScore(value);
		}
		else if (mSettingScore == false) {
			mSettingScore = true;
			StartCoroutine(StepSetScore());
		}
	}
	
	void SetDisplayScore(int value) {
		mDisplayScore = value;
		scoreLabel.text = mDisplayScore.ToString();
		
		float offset = scoreLabel.relativeSize.x * scoreLabelBody.localScale.x;
		
		Vector3 leftPosition = leftMonster.localPosition;
		Vector3 rightPosition = rightMonster.localPosition;
		
		// Spreads the monsters by score size: below 99 they sit at ±90, below 999 at ±120, below
		// 9999 at ±150, otherwise ±180.
		if (score < 99) {
			offset = 90;
		}
		else if (score < 999) {
			offset = 120;
		}
		else if (score < 9999) {
			offset = 150;
		}
		else {
			offset = 180;
		}

		leftPosition.x = -offset;
		rightPosition.x = offset;
		
		leftMonster.localPosition = leftPosition;
		rightMonster.localPosition = rightPosition;
	}

	/// <summary>
	/// Each step raises the shown value by one, or drops straight to score if that is lower, and
	/// moves on after 0.15 s while values remain; the final value's effect runs its full 0.3 s,
	/// growing from scale 1 to 2 as alpha falls from 1 to 0.
	/// </summary>
	IEnumerator StepSetScore() {
		mSettingScore = true;
		while (true) {
			int value = mDisplayScore;
			if (value == score) break;
			
			if (value < score) {
				++value;
			}
			else if (value > score) {
				value = score;
			}
			
			scoreEffectLabel.text = value.ToString();
			SMMTools.SetActive(scoreEffectBody.gameObject, true);
			
			SetDisplayScore(value);
			
			float timer = 0;
			while (true) {
				timer += Time.deltaTime;
				
				if (value != score && timer >= 0.15f) break;
				
				float progress = Mathf.Clamp01(timer / 0.3f);
				
				float scale = 1 + progress;
				scoreEffectLabel.alpha = 1 - progress;
				scoreEffectBody.localScale = new Vector3(scale, scale, 1);

				if (progress >= 1) {
					break;
				}
				
				yield return null;
			}
		}
		mSettingScore = false;
	}
}
