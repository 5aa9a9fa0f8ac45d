/*
 * Shows a controller-specific button prompt and later hides it. Show turns on only the icon that
 * matches the current controller family, scales the prompt up and starts StepShow, which polls
 * mNeedHide each frame. Hide only sets that flag, so the scale-down and deactivation happen inside
 * the coroutine.
 */
using UnityEngine;
using System.Collections;

public class DragolaBatterButton : MonoBehaviour
{
	Transform mBody;
	private bool mIsShowing;
	private bool mNeedHide;
	
	//Animation
	public Animation clip;
	
	public Transform body;
	public Transform  button;
	
	public GameObject ouyaButton;
	public GameObject keyboardButton;
	public GameObject xboxButton;
	public GameObject webButton;
	
	//Monobehaviour
	void Awake()
	{
		mBody = transform;
		// ClampForever holds the last frame of scale-up, so the prompt stays at full size until
		// scale-down plays.
		clip["scale-up"].wrapMode = WrapMode.ClampForever;
		clip["scale-down"].wrapMode = WrapMode.Once;
		clip.Stop();
	}
	
	//Function
	public void Show()
	{
		if(mIsShowing) return;
		mIsShowing = true;
		mNeedHide = false;
		byte family = GamePad.GetControllerFamily();
		SMMTools.SetActive(webButton,family == GamePad.CONTROLLER_WEBPAD);
		SMMTools.SetActive(xboxButton,family == GamePad.CONTROLLER_XBOX);
		SMMTools.SetActive(keyboardButton,family == GamePad.CONTROLLER_KEYBOARD);
		SMMTools.SetActive(ouyaButton,family == GamePad.CONTROLLER_OUYA);
		
		SMMTools.SetActive(gameObject,true);
		clip.Play("scale-up");
		// A StepShow left over from an earlier Hide may still be in its 0.2 second wait; stopping
		// it keeps that wait from deactivating the prompt that was just shown.
		StopAllCoroutines();
		StartCoroutine(StepShow());
	}
	
	//Corotine
	IEnumerator StepShow()
	{
		while(!mNeedHide)
		{
			yield return null;
		}
		clip.Play("scale-down");
		// Cleared before the 0.2 second wait so that Show can restart the prompt while it is still
		// scaling down.
		mIsShowing = false;
		yield return new WaitForSeconds(0.2f);
		SMMTools.SetActive(gameObject,false);
	}
	
	public void Hide()
	{
		mNeedHide = true;
	}
	
	//MonoBehaviour
	public void Update()
	{
		body.rotation = Quaternion.identity;
	}
}
