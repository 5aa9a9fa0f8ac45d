/*
 * Gate that, on the first button press, opens and warps to the ending level. Opening and closing
 * both play the "open" clip, forward or at speed -1, with the clip time clamped first so the
 * reversal starts from the nearer end. StepWarp starts a cut scene, takes camera control, opens
 * the gate and loads "level4-end" after 0.3s.
 */
using System.Collections;
using UnityEngine;

public class DuffonTopGate : MonoBehaviour
{
	public ButtonTrigger button;
	public SFXSet sound;
	public SFX openSound;
	AnimationState mOpenClip;
	bool mHasPress;
	
	void Awake()
	{
		button.mOnPressButton = OnPressButton;
		ReloadClip();
	}
	
	void ReloadClip()
	{
		mOpenClip = clip["open"];
		// ClampForever holds the end frame so the gate stays open, and the negative speed leaves
		// it at the closed start.
		mOpenClip.wrapMode = WrapMode.ClampForever;
		mOpenClip.speed = -1;
	}
	
	void OnPressButton()
	{		
		// Only the first press counts.
		if(mHasPress)
			return;
		mHasPress = true;
		StartCoroutine(StepPlay());
	}
	
	IEnumerator StepPlay()
	{
		yield return StartCoroutine(StepWarp());
	}
	
	public Transform body;
	public Animation clip;
	bool mOpened;
	
	public Coroutine Warp()
	{
		return StartCoroutine(StepWarp());
	}
	
	public void OpenGate()
	{
		if(mOpened)
			return;
		mOpened = true;
		// Clamping the time into the clip's range makes forward playback start from the nearer
		// end.
		if(mOpenClip.time < 0)
			mOpenClip.time = 0;
		mOpenClip.speed = 1;
		clip.Play("open");
		sound.Play(openSound);
		sound.RemoveAllSources(2);
	}
	
	public void CloseGate()
	{
		mOpened = false;
		if(mOpenClip.time > mOpenClip.length)
			mOpenClip.time = mOpenClip.length;
		mOpenClip.speed = -1;
		clip.Play("open");
	}
	
	IEnumerator StepWarp()
	{
		GamePad.StartCutScene();
		World.camera.BeginControlCamera();
		OpenGate();
		yield return new WaitForSeconds(0.3f);
		World.current.LoadLevel("level4-end");
		yield return null;
	}
}
