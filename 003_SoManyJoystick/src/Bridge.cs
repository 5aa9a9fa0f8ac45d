/*
 * Acts as a scene-wide hub reached through the static shared reference. It holds character
 * bookkeeping, raises reload events to whoever subscribed, and keeps a registry of AmbientProxy
 * objects whose master volume it drives. Ambients join through AddAmbient, which also hands them
 * the current volume factor, so each registered proxy follows later calls to
 * SetAmbientVolumeFactor. ToNGUIText is a static helper that rewrites markup tags in a string into
 * color codes and controller-specific button tags.
 */
using UnityEngine;
using System;

public class Bridge : MonoBehaviour {

	[HideInInspector]
	public int totalFargos;
	
	[HideInInspector]
	public int[] fargoCharacterKeys;
	
	// events raised for listeners elsewhere in the game:
	public delegate void VoidEventHandler();
	public VoidEventHandler OnReloadCostumes;
	public VoidEventHandler OnReloadMods;
	
	public bool isShowingIntro;
	
	public System.Collections.Generic.List<AmbientProxy> ambients;

	/// <summary>
	/// Points at the most recently awakened instance, so a second Bridge in a scene replaces the
	/// first.
	/// </summary>
	public static Bridge shared;
	/// <summary>
	/// Keeps the last factor passed to SetAmbientVolumeFactor, starting at full volume, so ambients
	/// added later start at the same level.
	/// </summary>
	private float mAmbientVolumeFactor = 1.0f;
	
	// Use this for initialization
	void Awake () {
		shared = this;
		totalFargos = 0;
		fargoCharacterKeys = new int[32];
		ambients = new System.Collections.Generic.List<AmbientProxy>();
	}
	
	public void ReloadCostumes() {
		// Checked because invoking a delegate that has no subscribers throws a
		// NullReferenceException.
		if (OnReloadCostumes != null) {
			OnReloadCostumes();
		}
	}
	
	public void ReloadMods() {
		if (OnReloadMods != null) {
			OnReloadMods();
		}
	}
	
	public void SetAmbientVolumeFactor(float factor) {
		mAmbientVolumeFactor = factor;
		for (int i=ambients.Count-1; i>=0; --i) {
			ambients[i].SetMasterVolumeFactor(factor);
		}
	}
	
	public void RemoveAmbient(AmbientProxy ambient) {
		// The isReqistered flag keeps the list free of duplicates: removal happens only for a
		// proxy this registry added, and AddAmbient skips one that is already present.
		if (ambient.isReqistered) {
			ambient.isReqistered = false;
			ambients.Remove(ambient);
		}
	}
	
	public void AddAmbient(AmbientProxy ambient) {
		if (!ambient.isReqistered) {
			ambient.isReqistered = true;
			ambients.Add(ambient);
		}
		// Runs even for a proxy that is already registered, so adding one again brings it back in
		// sync with the current factor.
		ambient.SetMasterVolumeFactor(mAmbientVolumeFactor);
	}
	
	public void PlayAllAmbient() {
		for (int i=0; i<ambients.Count; ++i) {
			ambients[i].Play();
		}
	}
	
	public void StopAllAmbient() {
		for (int i=0; i<ambients.Count; ++i) {
			ambients[i].Stop();
		}
	}
	
	public static string ToNGUIText(string value) {
		// Color names become NGUI hex color tags before any button tag is handled; [verb] shares
		// orange's code and [task] shares cyan's.
		value = value.Replace("[red]"	,"[ff1900]");
		value = value.Replace("[green]"	,"[33ff4c]");
		value = value.Replace("[blue]"	,"[0000ff]");
		value = value.Replace("[cyan]"	,"[00ffff]");
		value = value.Replace("[purple]","[59148e]");
		value = value.Replace("[orange]","[ff9900]");
		value = value.Replace("[verb]"	,"[ff9900]");
		value = value.Replace("[task]"	,"[00ffff]");
		
		value = value.Replace("[white]"	,"[ffffff]");
		value = value.Replace("[gray]"	,"[999999]");
		
		//[button:accept]
		//[button:cancel]
		//[button:lt]
		//[button:rt]
		//[button:jump]
		//[button:clone]
		//[button:action]
		byte family = GamePad.GetControllerFamily();
		switch (family)
		{
			case GamePad.CONTROLLER_XBOX:
			value = value.Replace("[button:accept]"	,"[xbox:a]");
			value = value.Replace("[button:cancel]"	,"[xbox:b]");
			value = value.Replace("[button:lt]"		,"[xbox:lt]");
			value = value.Replace("[button:rt]"		,"[xbox:rt]");
			value = value.Replace("[button:jump]"	,"[xbox:a]");
			value = value.Replace("[button:clone]"	,"[xbox:x]");
			value = value.Replace("[button:action]"	,"[xbox:b]");
				
			value = value.Replace("[button:menu]"	,"[xbox:back]");
			value = value.Replace("[button:skip]"	,"[xbox:back]");
			break;
			case GamePad.CONTROLLER_OUYA:
			value = value.Replace("[button:accept]"	,"[ouya:o]");
			value = value.Replace("[button:cancel]"	,"[ouya:a]");
			value = value.Replace("[button:lt]"		,"[web:lt]");
			value = value.Replace("[button:rt]"		,"[web:rt]");
			value = value.Replace("[button:jump]"	,"[ouya:o]");
			value = value.Replace("[button:clone]"	,"[ouya:u]");
			value = value.Replace("[button:action]"	,"[ouya:a]");
				
			value = value.Replace("[button:menu]"	,"[ouya:home]");
			value = value.Replace("[button:skip]"	,"[ouya:a]");
			break;
			case GamePad.CONTROLLER_WEBPAD:
			value = value.Replace("[button:accept]"	,"[web:2]");
			value = value.Replace("[button:cancel]"	,"[web:3]");
			value = value.Replace("[button:lt]"		,"[web:lt]");
			value = value.Replace("[button:rt]"		,"[web:rt]");
			value = value.Replace("[button:jump]"	,"[web:2]");
			value = value.Replace("[button:clone]"	,"[web:1]");
			value = value.Replace("[button:action]"	,"[web:3]");
						
			value = value.Replace("[button:menu]"	,"[web:9]");
			value = value.Replace("[button:skip]"	,"[web:9]");
			break;
			// Any family not matched above gets keyboard tags; this branch has no entry for
			// [button:lt] or [button:rt], so those tags pass through unchanged.
			default:
			// keyboard
			value = value.Replace("[button:accept]"	,"[key:space]");
			value = value.Replace("[button:cancel]"	,"[key:tab]");
			value = value.Replace("[button:jump]"	,"[key:space]");
			value = value.Replace("[button:clone]"	,"[key:d]");
			value = value.Replace("[button:action]"	,"[key:up]");
				
			value = value.Replace("[button:menu]"	,"[key:tab]");
			value = value.Replace("[button:skip]"	,"[key:tab]");
			break;
		}
		return value;
	}
}
