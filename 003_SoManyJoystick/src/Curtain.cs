/*
 * Fades a full-screen curtain renderer by animating its material color. FadeTo activates the
 * object before the fade starts, and a fade that ends at zero alpha deactivates it. A counter
 * shared by SetColor and StepFadeTo acts as a fade token: each new fade or color change bumps it,
 * so any fade still running sees a different value and stops.
 */
using System;
using System.Collections;
using UnityEngine;

public class Curtain : MonoBehaviour {
	
	public Renderer curtain;
	public BlurEffect blur;
	public Camera curtainCamera;
	
	/// <summary>
	/// Holds the instance returned by curtain.material; OnDestroy destroys it.
	/// </summary>
	private Material mCurtainMaterial;
	private int mFadeId;
	private Color mColor = Color.clear;
	
	void Awake() {
		if (mCurtainMaterial == null) {
			mCurtainMaterial = curtain.material;
			mCurtainMaterial.color = mColor;
		}
	}
	
	void OnDestroy() {
		if (mCurtainMaterial != null) {
			UnityEngine.Object.DestroyImmediate(mCurtainMaterial);
			mCurtainMaterial = null;
		}
	}
	
	public void SetAlpha(float a) {
		if (mCurtainMaterial == null) {
			mCurtainMaterial = curtain.material;
		}

		mColor.a = a;
		mCurtainMaterial.color = mColor;
	}

	public Color GetColor() {
		return mColor;
	}
	
	public void SetColor(Color c) {
		mFadeId = (mFadeId + 1) % 1024;
		mColor = c;
		if (mCurtainMaterial == null) {
			mCurtainMaterial = curtain.material;
		}
		mCurtainMaterial.color = mColor;
	}
	
	public Coroutine FadeTo(float value, float sec) {
		SMMTools.SetActive(gameObject, true);
		return StartCoroutine(StepFadeTo(value, sec));
	}
	
	private IEnumerator StepFadeTo(float value, float sec) {
		mFadeId = (mFadeId + 1) % 1024;
		int pk = mFadeId;
		if (mCurtainMaterial == null) {
			mCurtainMaterial = curtain.material;
		}
		
		float timer = 0f;
		
		while (true) {
			if (pk != mFadeId) yield break;
			
			timer += Time.deltaTime/Time.timeScale;
			float progress = Mathf.Clamp01(timer/sec);
			
			// Lerps from the current alpha each frame rather than from a fixed start, so the
			// change eases out; at progress 1 it lands exactly on value.
			mColor.a = Mathf.Lerp(mColor.a, value, progress);
			mCurtainMaterial.color = mColor;
			
			if (progress >= 1) break;
			
			yield return null;
		}
		
		if (value <= 0f) {
			SMMTools.SetActive(gameObject, false);
		}
	}
}
