/*
 * Maps named UI events to sound effects. Each wrapper hands one serialized SFX to the shared
 * SFXSet through PlaySound. WarpLevel is the exception: it plays through Turntable.shared instead.
 */
using UnityEngine;

public class UISound : MonoBehaviour {

	public SFXSet audioSource;

	public SFX messagePress;
	public SFX messageRelease;
	public SFX openMenu;
	public SFX menuOK;
	public SFX menuCancel;
	public SFX menuMove;
	public SFX menuCategory;
	public SFX menuSlideForward;
	public SFX menuSlideBack;
	public SFX menuDisabled;
	public SFX wear;
	public SFX equip;
	public SFX xioGlobeAppear;
	public SFX xioGlobeZoom;
	public SFX xioGlobeZoomOut;
	public SFX warpLevel;
	public SFX purchase;

	/// <summary>
	/// Not cached: every access reads World.current, so callers get whichever world is current at
	/// that moment.
	/// </summary>
	public static UISound Instance {
		get { return World.current.uiSound; }
	}
	
	public void PlaySound(SFX s) {
		audioSource.Play(s);
	}
	public void OpenMenu() {
		PlaySound(openMenu);
	}
	
	public void UIOk() {
		PlaySound(menuOK);
	}
	
	public void UICancel() {
		PlaySound(menuCancel);
	}
	
	public void UIMove() {
		PlaySound(menuMove);
	}
	
	public void UICategory() {
		PlaySound(menuCategory);
	}
	
	public void UIDisabled() {
		PlaySound(menuDisabled);
	}

	public void Equip() {
		PlaySound(equip);
	}
	
	public void Wear() {
		PlaySound(wear);
	}

	public void GlobeConfirm() {
		PlaySound(xioGlobeZoom);
	}

	public void GlobeCancel() {
		PlaySound(xioGlobeZoomOut);
	}

	/// <summary>
	/// Played on Turntable rather than on audioSource, so this sound does not depend on the
	/// audioSource field.
	/// </summary>
	public void WarpLevel() {
		Turntable.shared.PlaySound(warpLevel);
	}

	public void Purchase() {
		PlaySound(purchase);
	}
	
}
