/*
 * Drives one speaking character in a dialogue. It is a pooled object that spawns a costume as the
 * speaker portrait, plays show and hide animations, and prints text through its ChatBalloon. Say
 * runs Print and then waits for a button. Print shows the character if needed, hides the previous
 * speaker's balloon, prints, and records itself in the static mLastSayChat. The balloon body's
 * position is always the costume offset plus the animated offset, and both SetCostume and
 * StepSetOffset write that sum. The pool callbacks reset the showing state, despawn the costume
 * and stop coroutines.
 */
using UnityEngine;
using System.Collections;

public class ChatCharacter : MonoBehaviour, SoManyMe.ResourcePoolElement, GameObjectPoolElement {
	public ChatBalloon chatBalloon = null;
	
	public Transform chatBalloonBody = null;
	
	public Transform speakerPictureContainer = null;
	public UILabel speakerLabel = null;
	
	private CostumeController mCostume;
	
	public Animation clip = null;
	
	private bool mIsShowing = false;
	
	/// <summary>
	/// Shared by all instances: the character that last finished printing. StepPrint uses it to
	/// hide the previous speaker's balloon when a different character speaks.
	/// </summary>
	public static ChatCharacter mLastSayChat;
	
	/// <summary>
	/// Key and jelly of the spawned costume, with -1 meaning none. OnUnregister resets only the
	/// key, which is enough to make the next SetCostume miss its cache check and spawn again.
	/// </summary>
	int mLastCostumeKey=-1;
	int mLastCostumeJelly=-1;

	private bool mIsAdjustingOffset;

	/// <summary>
	/// mCostumeOffset comes from the costume's width; mCurrentOffset is the animated balloon
	/// offset, which moves toward the target mOffset.
	/// </summary>
	private Vector3 mCostumeOffset;
	private Vector3 mCurrentOffset;
	private Vector3 mOffset;
	
	void Awake() {
		ReloadClip();
	}
	
	public void SetCostume(int costumeKey) {
		SetCostume(costumeKey, 0);
	}
	
	/// <summary>
	/// Reads the saved costume for the character. For keys below 1024 it scans the world's Fargo
	/// list from the end and takes the jelly skill of the first entry with a matching characterKey.
	/// Keys of 1024 and above, or a match with no jelly, keep jelly 0.
	/// </summary>
	public void SetCharacter(int characterKey) {
		int costumeKey = SoManyMe.Preference.profile.GetCharacterCostume(characterKey);
		
		int jelly = 0;
		if (costumeKey < 1024) {
			for (int i = World.current.mFargos.Count - 1; i >= 0; --i) {
				Fargo obj = World.current.mFargos[i];
				if (obj.characterKey != characterKey) continue;
				if (obj.jelly != null) jelly = obj.jelly.jellySkill;
				break;
			}
		}
		
		SetCostume(costumeKey, jelly);
		
		speakerLabel.text = SoManyMe.Character.GetName(characterKey);
	}
	
	public void SetCostume(int costumeKey, int jelly){
		// When the same costume and jelly are already spawned, it returns early without despawning
		// or repositioning anything.
		if (mLastCostumeKey == costumeKey && mLastCostumeJelly == jelly) return;
		
		if (mCostume != null) {
			World.current.DespawnCostume(mCostume);
			mCostume=null;
		}
		
		mLastCostumeKey=costumeKey;
		mLastCostumeJelly=jelly;
		mCostume=World.current.SpawnCostume(mLastCostumeKey,mLastCostumeJelly, transform.position, Quaternion.identity);
		mCostume.SetRenderQueue(3000);

		Transform c=mCostume.transform;
		c.parent=speakerPictureContainer;
		c.localScale = Vector3.one;
		c.localPosition = Vector3.zero;
		c.localRotation = Quaternion.identity;

		// A costume wider than one unit is shifted right by half its excess width, scaled by the
		// container. For example, size.x 2 with container scale x 100 gives x = 100 * 1 / 2 = 50.
		if (mCostume.size.x > 1f) {
			mCostumeOffset.y = 0;
			mCostumeOffset.x = speakerPictureContainer.localScale.x * (mCostume.size.x - 1f) / 2f;
		} else {
			mCostumeOffset = Vector3.zero;
		}
		
		transform.localPosition = mCostumeOffset;
		
		// Refreshes the balloon here because its position depends on the costume offset, which may
		// have just changed while no offset animation is running.
		chatBalloonBody.localPosition = mCurrentOffset + mCostumeOffset;
	}

	private void ReloadClip() {
		clip["show-character"].layer=0;
		clip["hide-character"].layer=0;
		
		clip.Stop();
	}
	
	public void OnRegister(){
		mIsShowing=false;
		ReloadClip();
		chatBalloon.OnRegister();
	}
	
	public void OnUnregister(){
		if (mCostume != null) {
			World.current.DespawnCostume(mCostume);
			mCostume=null;
			mLastCostumeKey=-1;
		}
		
		clip.transform.localPosition = new Vector3(0f, -400f, 0f);
		chatBalloon.OnUnregister();
		StopAllCoroutines();
	}

	/// <summary>
	/// Plays the show animation only when the character is not already showing. A caller yielding
	/// on this resumes 0.15 s later.
	/// </summary>
	private IEnumerator StepShowCharacter(){
		if (!mIsShowing) {
			mIsShowing = true;
			
			clip.Play("show-character");
			yield return new WaitForSeconds(0.15f);
		}
	}

	public Coroutine ShowCharacter() {
		return StartCoroutine(StepShowCharacter());
	}

	private IEnumerator StepPrint(string text){
		// Targets a zero balloon offset; a lerp starts only if the current offset differs from it.
		SetOffset(Vector3.zero);
		
		if (!mIsShowing) {
			mIsShowing = true;
			
			clip.Play("show-character");
			yield return new WaitForSeconds(0.15f);
		}
		
		// The previous speaker hides its balloon only if both it and its balloon are still showing
		// (see OnShowNewChat).
		if (mLastSayChat != null && mLastSayChat != this) {
			mLastSayChat.OnShowNewChat(this);
		}

		yield return chatBalloon.Print(text);

		// This is assigned only after printing completes, so while the text prints, mLastSayChat
		// still refers to the previous speaker.
		mLastSayChat = this;

		yield return new WaitForSeconds(0.15f);
	}
	
	public Coroutine Print(string text) {
		return StartCoroutine(StepPrint(text));
	}
	
	private IEnumerator StepSay(string text){
		yield return Print(text);
		yield return WaitForButton();		
	}

	/// <summary>
	/// With a voice, the show step runs first so the voice starts after the show animation.
	/// StepPrint's own show check is then skipped because mIsShowing is already true.
	/// </summary>
	private IEnumerator StepSay(string text, AudioClip voice){
		if (voice != null) {
			if (!mIsShowing) {
				yield return StepShowCharacter();
			}
			World.current.PlayVoice(voice);
		}

		yield return StartCoroutine(StepPrint(text));
		yield return WaitForButton();		
	}

	/// <summary>
	/// Same sequence as the voice overload, but it plays an SFX through World.current.PlayVoice.
	/// </summary>
	private IEnumerator StepSay(string text, SFX sfx){
		if (sfx != null) {
			if (!mIsShowing) {
				yield return StepShowCharacter();
			}
			World.current.PlayVoice(sfx);
		}

		yield return StartCoroutine(StepPrint(text));
		yield return WaitForButton();		
	}
	
	public Coroutine WaitForButton() {
		return StartCoroutine(chatBalloon.StepWaitForButton());
	}

	public Coroutine Say(string text) {
		return StartCoroutine(StepSay(text));	
	}

	public Coroutine Say(string text, AudioClip voice) {
		return StartCoroutine(StepSay(text, voice));	
	}

	public Coroutine Say(string text, SFX voice) {
		return StartCoroutine(StepSay(text, voice));	
	}

	/// <summary>
	/// Records the target. A new lerp starts only when the target differs from the current offset.
	/// </summary>
	private void SetOffset(Vector3 m) {
		mOffset = m;
		if (mOffset == mCurrentOffset) return;
		if (mIsAdjustingOffset) return;
		
		StartCoroutine(StepSetOffset());
	}
	
	/// <summary>
	/// Each frame moves mCurrentOffset dt*10 of the remaining way to mOffset, which is about a
	/// sixth per frame at 60 fps. It snaps to the target once the squared distance drops below
	/// 0.01, meaning a distance under 0.1.
	/// </summary>
	private IEnumerator StepSetOffset() {
		while (true) {
			float dt = Time.deltaTime;
			mCurrentOffset = Vector3.Lerp(mCurrentOffset, mOffset, dt * 10f);
			Vector3 diff = mCurrentOffset - mOffset;
			
			if (diff.sqrMagnitude < 0.01f) {
				mCurrentOffset = mOffset;
				chatBalloonBody.localPosition = mCurrentOffset + mCostumeOffset;
				break;
			}
			
			chatBalloonBody.localPosition = mCurrentOffset + mCostumeOffset;
			
			yield return null;
		}
		
	}

	private void OnShowNewChat(ChatCharacter newChat) {
		if (!IsShowing()) return;
		if (!chatBalloon.IsShowing()) return;
		
		chatBalloon.HideBalloon();
	}

	/// <summary>
	/// mIsShowing is cleared before waiting on the balloon, so a second call made during the hide
	/// ends immediately.
	/// </summary>
	private IEnumerator StepHideCharacter() {
		if (!mIsShowing) yield break;
		
		mIsShowing = false;

		if (chatBalloon.IsShowing()) {
			yield return chatBalloon.HideBalloon();
		}
		
		clip.Play("hide-character");
		yield return new WaitForSeconds(0.15f);
		
	}

	/// <summary>
	/// Hides only the balloon and leaves mIsShowing unchanged, so the character stays shown.
	/// </summary>
	public Coroutine HideChatBalloon() {
		return chatBalloon.HideBalloon();
	}

	public bool IsShowing() {
		return mIsShowing;
	}

	public Coroutine HideCharacter() {
		return StartCoroutine(StepHideCharacter());
	}

	#region PoolElement implementation
	
	public int poolIndex {get; set;}
	public bool isInPool {get; set;}
	public int resourceIndex {get; set;}

	public Transform cachedTransform {
		get{return transform;}
	}
	#endregion	
}
