/*
 * Plays the end-of-level summary. RecordStartProfile snapshots progress and the costume, artifact,
 * coin and friend status. ShowSummary reloads that status, shows the icons as they were at the
 * snapshot, and runs a coroutine that fires a firework for each item newly completed and counts
 * the percentage up to its new value. A parallel coroutine watches for a key press, which triples
 * the time scale and later cuts the closing wait short. The booth then plays its show clip
 * backwards and deactivates, so RecordStartProfile must run before the level changes the profile
 * or nothing appears as new.
 */
using UnityEngine;
using System.Collections;
using SoManyMe;

public class SummaryBooth : MonoBehaviour {
	public bool debug = false;
	
	float mProgress = 0;
	bool mFoundCostume = false;
	bool mFoundArtifact = false;
	int mTotalFoundFriends = 0;
	int mTotalFoundCoins = 0;
	
	/// <summary>
	/// Snapshot taken by RecordStartProfile; the summary animates from these values to the current
	/// ones.
	/// </summary>
	float mStartProgress = 0;
	bool mStartFoundCostume = false;
	bool mStartFoundArtifact = false;
	int mStartTotalFoundFriends = 0;
	int mStartTotalFoundCoins = 0;
	
	public Animation clip;
	
	public UILabel levelLabel;
	public GameObject coinFound;
	public GameObject coinBlack;
	public GameObject costumeFound;
	public GameObject costumeBlack;
	public GameObject artifactFound;
	public GameObject artifactBlack;
	public GameObject friendFound;
	public GameObject friendBlack;
	public UILabel completionLabel;
	
	public ParticleSystem costumeFirework;
	public ParticleSystem friendFirework;
	public ParticleSystem artifactFirework;
	
	bool mHasPressAnyKey = false;
	
	public SFXSet sound;
	public SFX fireworkSound;
	public SFX percentSound;
	
	/// <summary>
	/// Fills the current-status fields from the saved profile for the current level; items the
	/// level lacks read as not found or zero.
	/// </summary>
	void ReloadProfile() {
		int chapterKey = World.current.chapterKey;
		int levelKey = World.current.levelKey;
		
		mProgress = Preference.profile.GetProgress();
		
		//
		// Has Artifact
		//
		var artifactKey = Level.GetArtifactKey(levelKey);
		if (artifactKey > 0) {
			mFoundArtifact = (Preference.profile.GetArtifactStatus(artifactKey & 1023) & Artifact.ACQUIRED) > 0;
		}
		else {
			mFoundArtifact = false;
		}
		
		//
		// Has Coins
		//
		var totalCoins = Level.GetTotalCoins(levelKey);
		if (totalCoins > 0) {
			mTotalFoundCoins = Preference.profile.CountAcquiredLevelCoins(levelKey);
		}
		else {
			mTotalFoundCoins = 0;
		}
		
		var costumeKey = Level.GetCostumeKey(levelKey, 0);
		
		if (costumeKey > 0) {
			mFoundCostume = (Preference.profile.GetCostumeStatus(costumeKey) & Costume.IN_INVENTORY) > 0;
		}
		else {
			mFoundCostume = false;
		}
		
		var totalFirends = Level.GetTotalFriends(levelKey);
		if (totalFirends > 0) {
			mTotalFoundFriends = Preference.profile.CountAcquiredLevelFriends(levelKey);
		}
		else {
			mTotalFoundFriends = 0;
		}
	}
	
	public void RecordStartProfile() {
		ReloadProfile();
		mStartProgress = mProgress;
		mStartFoundCostume = mFoundCostume;
		mStartFoundArtifact = mFoundArtifact;
		mStartTotalFoundCoins = mTotalFoundCoins;
		mStartTotalFoundFriends = mTotalFoundFriends;
	}
	
	void SetProgress(float value) {
		completionLabel.text = " " + string.Format(Localized.Text("{0:n2}%", "Percent of Progress Profile"), value);
	}
	
	public Coroutine ShowSummary() {
		// Rewinds and samples the show clip at time zero so the booth starts from its first frame
		// before anything plays.
		clip["show"].time = 0;
		clip.Rewind();
		clip.Sample();
		clip.Stop();

		ReloadProfile();
		
		int chapterKey = World.current.chapterKey;
		int levelKey = World.current.levelKey;		
		
		var artifactKey = Level.GetArtifactKey(levelKey);
		var costumeKey = Level.GetCostumeKey(levelKey, 0);
		var totalCoins = Level.GetTotalCoins(levelKey);
		var totalFriends = Level.GetTotalFriends(levelKey);
		
		levelLabel.text = Level.GetLevelName(levelKey);
		
		// For chapter 100 the item icons are left as they are; only the label, fireworks and
		// progress are reset.
		if (chapterKey == 100) {
			// none
		}
		else {
			// Debug mode fakes a run that found everything: start values are cleared and progress
			// starts 2 points below the current value.
			if (debug) {
				mStartFoundArtifact = false;
				mStartFoundCostume = false;
				mStartProgress = mProgress - 2;
				mStartTotalFoundCoins = 0;
				mStartTotalFoundFriends = 0;
				
				mFoundArtifact = artifactKey > 0;
				mFoundCostume = costumeKey > 0;
				mTotalFoundCoins = totalCoins;
				mTotalFoundFriends = totalFriends;
			}

			// Coins and artifact share one slot, so a level with an artifact shows only the
			// artifact icon, otherwise the coin icon if it has coins; found versus black shows the
			// starting state.
			if (artifactKey > 0) {
				SMMTools.SetActive(coinBlack, false);
				SMMTools.SetActive(coinFound, false);
				SMMTools.SetActive(artifactFound, mStartFoundArtifact);
				SMMTools.SetActive(artifactBlack, mStartFoundArtifact == false);
			}
			else if (totalCoins > 0) {
				SMMTools.SetActive(artifactFound, false);
				SMMTools.SetActive(artifactBlack, false);
				SMMTools.SetActive(coinFound, mStartTotalFoundCoins >= totalCoins);
				SMMTools.SetActive(coinBlack, (mStartTotalFoundCoins >= totalCoins) == false);
			}
			else {
				SMMTools.SetActive(coinBlack, false);
				SMMTools.SetActive(coinFound, false);
				SMMTools.SetActive(artifactFound, false);
				SMMTools.SetActive(artifactBlack, false);
			}

			if (costumeKey > 0) {
				SMMTools.SetActive(costumeFound, mStartFoundCostume);
				SMMTools.SetActive(costumeBlack, mStartFoundCostume == false);
			}
			else {
				SMMTools.SetActive(costumeFound, false);
				SMMTools.SetActive(costumeBlack, false);
			}
			
			if (totalFriends > 0) {
				SMMTools.SetActive(friendFound, mStartTotalFoundFriends >= totalFriends);
				SMMTools.SetActive(friendBlack, (mStartTotalFoundFriends >= totalFriends) == false);
			} else {
				SMMTools.SetActive(friendFound, false);
				SMMTools.SetActive(friendBlack, false);
			}			
		}
		
		costumeFirework.Clear();
		artifactFirework.Clear();
		friendFirework.Clear();

		SetProgress(mStartProgress);
		
		SMMTools.SetActive(gameObject, true);
		
		mHasPressAnyKey = false;
		// Both coroutines run side by side; StepPressAnyKey only sets mHasPressAnyKey and the time
		// scale, which StepShowSummary reads.
		StartCoroutine(StepPressAnyKey());
		
		return StartCoroutine(StepShowSummary());
	}
	
	/// <summary>
	/// First waits for a frame with no new key press, so the press that opened the summary is not
	/// counted, then on the next press sets the flag and runs time three times faster.
	/// </summary>
	IEnumerator StepPressAnyKey() {
		while (true) {
			if (Input.anyKeyDown == false) {
				break;
			}
			yield return null;
		}
		
		while (true) {
			if (Input.anyKeyDown) {
				mHasPressAnyKey = true;
				Time.timeScale = 3;
				break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Clamps the show state's time into the clip and plays it forward; HideBooth does the same
	/// backwards, so either can reverse the other midway.
	/// </summary>
	void ShowBooth() {
		AnimationState show = clip["show"];
		if (show.time < 0) {
			show.time = 0;
		}
		if (show.time > show.length) {
			show.time = show.length;
		}
		show.speed = 1;
		
		clip.Play();		
	}
	
	void HideBooth() {
		AnimationState show = clip["show"];
		if (show.time < 0) {
			show.time = 0;
		}
		if (show.time > show.length) {
			show.time = show.length;
		}
		show.speed = -1;
		
		clip.Play();
	}
	
	IEnumerator StepShowSummary() {
		ShowBooth();
		World.current.curtain.FadeTo(0.3f, 1);
		// Waits are in scaled time, so a key press that set timeScale to 3 makes them three times
		// shorter.
		yield return new WaitForSeconds(0.5f);
		
		int chapterKey = World.current.chapterKey;
		int levelKey = World.current.levelKey;

		var totalCoins = Level.GetTotalCoins(levelKey);
		var totalFriends = Level.GetTotalFriends(levelKey);
		
		// Each item found now but not at the snapshot gets a sound, a firework and an icon swap,
		// 0.3 s apart.
		if (mFoundCostume && mStartFoundCostume == false) {
			sound.Play(fireworkSound);
			costumeFirework.Play(true);
			SMMTools.SetActive(costumeBlack, false);
			SMMTools.SetActive(costumeFound, true);
			yield return new WaitForSeconds(0.3f);
		}
		
		if (totalFriends > 0 && mTotalFoundFriends >= totalFriends && mStartTotalFoundFriends < totalFriends) {
			sound.Play(fireworkSound);
			friendFirework.Play(true);
			SMMTools.SetActive(friendBlack, false);
			SMMTools.SetActive(friendFound, true);
			yield return new WaitForSeconds(0.3f);
		}
		
		if (mFoundArtifact && mStartFoundArtifact == false) {
			sound.Play(fireworkSound);
			artifactFirework.Play(true);
			SMMTools.SetActive(artifactBlack, false);
			SMMTools.SetActive(artifactFound, true);
			yield return new WaitForSeconds(0.3f);
		}
		
		if (totalCoins > 0 && mTotalFoundCoins >= totalCoins && mStartTotalFoundCoins < totalCoins) {
			sound.Play(fireworkSound);
			artifactFirework.Play(true);
			SMMTools.SetActive(coinBlack, false);
			SMMTools.SetActive(coinFound, true);
			yield return new WaitForSeconds(0.3f);
		}
		
		// Counts up by the largest step of 9, 0.9, 0.09 or 0.01 that stays below the target, e.g.
		// 10 to 12.5 goes 10.9, 11.8, then 0.09 steps to 12.43, then 0.01 steps to 12.5.
		float t = mStartProgress;
		while (t < mProgress) {
			if (t + 9 < mProgress) {
				t += 9;
			}
			else if (t + 0.9f < mProgress) {
				t += 0.9f;
			}
			else if (t + 0.09f < mProgress) {
				t += 0.09f;
			}
			else {
				t += 0.01f;
			}
			
			// The last step is clamped so the label never overshoots, and it plays no tick sound.
			if (t >= mProgress) {
				t = mProgress;
				SetProgress(t);
				break;
			}
			
			SetProgress(t);
			sound.Play(percentSound);
			yield return new WaitForSeconds(0.01f);
		}
		
		// A press during counting only sped things up; the watcher restarts so a fresh press is
		// needed to skip the closing wait.
		if (mHasPressAnyKey) {
			mHasPressAnyKey = false;
			StartCoroutine(StepPressAnyKey());
		}
		
		Time.timeScale = 1;
		
		float timer = 2;
		while (true) {
			if (mHasPressAnyKey) {
				break;
			}
			timer -= Time.deltaTime;
			if (timer < 0) {
				break;
			}
			yield return null;
		}
		
		// Reset again because the watcher may have set the time scale to 3 during the wait.
		Time.timeScale = 1;
		StopAllCoroutines();
		StartCoroutine(StepHideBooth());
	}
	
	IEnumerator StepHideBooth() {
		HideBooth();
		// Waits 3 scaled seconds for the reverse animation, then deactivates the booth.
		yield return new WaitForSeconds(3);
		
		SMMTools.SetActive(gameObject, false);
	}
}
