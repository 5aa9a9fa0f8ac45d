/*
 * Runs an options menu with five rows: fullscreen, screen resolution, music volume, sound volume
 * and a profile reset. ShowOptionsBooth lays out the rows, loads their values from
 * SoManyMe.Preference.config, and starts a coroutine that polls GamePad buttons, axes and the
 * scroll wheel every frame. The coroutine moves between a row-selection state and a
 * resolution-picking state until STATE_CANCEL ends it. Mouse callbacks from the delegate
 * interfaces mostly set the selected index or a click flag, and the coroutine acts on that flag in
 * a later frame. Each applied change is written to the config and committed straight away.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OptionsBooth : MonoBehaviour, IComparer<Resolution>, LabelButtonDelegate, OptionArrowDelegate, OptionButtonDelegate, OptionSliderDelegate
{
	/// <summary>
	/// Values for mState. STATE_CANCEL is 10, and the volume code also adds or subtracts it as its
	/// step size.
	/// </summary>
	const int STATE_CANCEL = 10;
	const int STATE_SCREEN_RESOLUTION = 1;
	const int STATE_SELECT_OPTION = 0;

	/// <summary>
	/// Keys for the hold-to-repeat tracker. They are nonzero because mLastButtonKey uses 0 to mean
	/// that no key is being held.
	/// </summary>
	const int BUTTON_LEFT = 51;
	const int BUTTON_RIGHT = 52;
	const int BUTTON_UP = 53;
	const int BUTTON_DOWN = 54;
	
	/// <summary>
	/// When set in the inspector, Start opens the menu by itself.
	/// </summary>
	public bool debug;
	public PauseBooth root;
	/// <summary>
	/// Row index from 0 to 4, in the order GetOptionButton uses. Keyboard moves, mouse hover and
	/// mouse clicks all write to it.
	/// </summary>
	private int mSelectedButtonIndex = 0;
	public OptionButton fullscreenButton;
	public OptionButton resolutionButton;
	public OptionButton musicButton;
	public OptionButton soundButton;
	public OptionButton resetProgress;
	public ConfirmBooth confirmBooth;
	public LabelButton applyResolutionButton;
	
	/// <summary>
	/// Must match the number of cases in GetOptionButton. Every loop over the rows uses this count.
	/// </summary>
	public int GetTotalOptionButtons()
	{
		return 5;
	}
	
	/// <summary>
	/// Maps a row index to its button. Indices outside 0..4 return null, and only
	/// SetButtonCollidersEnabled checks for that.
	/// </summary>
	public OptionButton GetOptionButton(int index)
	{
		switch (index)
		{
		case 0:
			return fullscreenButton;
		case 1:
			return resolutionButton;
		case 2:
			return musicButton;
		case 3:
			return soundButton;
		case 4:
			return resetProgress;
		}
		
		return null;
	}
	
	/// <summary>
	/// Turns true on the first mouse click on a row, arrow or label button and never goes back to
	/// false. Until then ReloadApplyResolutionButton keeps the Apply/Cancel button hidden.
	/// </summary>
	private bool mUsedMouse = false;
	/// <summary>
	/// Resolutions the player can pick from. The list is built on the first visit to the resolution
	/// row and reused afterwards. A missing current size can still be appended later.
	/// </summary>
	private List<Resolution> mResolutions;
	private int mState = STATE_SELECT_OPTION;
	private int mSelectedResolutionIndex = 0;
	/// <summary>
	/// Set by the mouse callbacks and read, then cleared, by the coroutine, so clicks are handled
	/// inside the frame loop.
	/// </summary>
	private bool mClicked = false, mClickedApplyResolution = false, mClickedCancelResolution = false;
	
	/// <summary>
	/// Runs on every ShowOptionsBooth call. It stacks the rows down from y = 70 in steps of 80 (70,
	/// -10, -90, -170, -250), tags each row with its index so click and hover callbacks can map
	/// back to it, and registers this object as delegate for the rows, sliders, arrows and the
	/// apply button.
	/// </summary>
	void OnRegister()
	{
		ResetRepeatButton();
		mSelectedButtonIndex = 0;
		for (int i = 0; i < GetTotalOptionButtons(); i++)
		{
			OptionButton optionButton = GetOptionButton(i);
			optionButton.body.localPosition = new Vector3(-70f, 70f - 80f * i);
			optionButton.buttonTag = i;
			optionButton.SetDelegate(this);
			optionButton.gameObject.SetActive(true);
		}
		
		applyResolutionButton.SetDelegate(this);
		musicButton.valueSlider.SetDelegate(this);
		soundButton.valueSlider.SetDelegate(this);

		// The arrows and apply button are shown only while a resolution is being picked.
		SMMTools.SetActive(resolutionButton.leftArrow.gameObject, false);
		SMMTools.SetActive(resolutionButton.rightArrow.gameObject, false);
		SMMTools.SetActive(applyResolutionButton.gameObject, false);
		
		SetButtonCollidersEnabled(true);
		
		resolutionButton.leftArrow.SetDelegate(this);
		resolutionButton.rightArrow.SetDelegate(this);
		resolutionButton.valueLabel.color = Color.white;
		
		ReloadConfigs();
	}
	
	/// <summary>
	/// Refreshes the row displays from the config, falling back to the live Screen values when a
	/// setting is unset.
	/// </summary>
	void ReloadConfigs()
	{
		// A stored fullScreen below 1 counts as unset, so the current Screen.fullScreen is used.
		// Otherwise the stored value is compared with Preference.ON.
		bool fullScreen = (SoManyMe.Preference.config.fullScreen < 1) ? Screen.fullScreen : (SoManyMe.Preference.config.fullScreen == SoManyMe.Preference.ON);
		// optionTag 2 means fullscreen and 1 means windowed. ReloadKeysLabel and the accept branch
		// choose which way to toggle from this tag.
		fullscreenButton.optionTag = fullScreen ? 2 : 1;
		fullscreenButton.SetBoolean(fullScreen);

		// A width or height of 0 or less in the config counts as unset, so the display shows the
		// current screen size instead.
		int screenWidth = SoManyMe.Preference.config.screenWidth > 0 ? SoManyMe.Preference.config.screenWidth : Screen.width;
		int screenHeight = SoManyMe.Preference.config.screenHeight > 0 ? SoManyMe.Preference.config.screenHeight : Screen.height;
		resolutionButton.valueLabel.text = string.Format(Localized.Text("{0}x{1}"), screenWidth, screenHeight);
		
		musicButton.valueSlider.SetValue(SoManyMe.Preference.config.musicVolume);
		soundButton.valueSlider.SetValue(SoManyMe.Preference.config.audioVolume);
	}
	
	/// <summary>
	/// Returns the coroutine so a caller can yield on it. It finishes only after mState becomes
	/// STATE_CANCEL, through the cancel button or StopAllActions.
	/// </summary>
	public Coroutine ShowOptionsBooth()
	{
		OnRegister();
		
		SMMTools.SetActive(gameObject, true);

		mState = STATE_SELECT_OPTION;
		SelectOptionByIndex(0);
		
		return StartCoroutine(StepShowOptionsBooth());
	}
	
	/// <summary>
	/// Highlights only the row at the given index and updates the key hint for it.
	/// </summary>
	void SelectOptionByIndex(int index)
	{
		mSelectedButtonIndex = index;
		
		for (int i = 0; i < GetTotalOptionButtons(); i++)
		{
			OptionButton optionButton = GetOptionButton(i);
			optionButton.SetSelected(mSelectedButtonIndex == i);
		}
		
		ReloadKeysLabel();
	}
	
	/// <summary>
	/// Clears the highlight on every row. Mouse hover and mouse clicks call this after setting
	/// mSelectedButtonIndex.
	/// </summary>
	void DeselectAllOptions()
	{
		for (int i = 0; i < GetTotalOptionButtons(); i++)
		{
			OptionButton optionButton = GetOptionButton(i);
			optionButton.SetSelected(false);
		}
	}
	
	/// <summary>
	/// Writes the hint line on the parent booth for the selected row. The fullscreen text follows
	/// optionTag, and the resolution text follows mState.
	/// </summary>
	void ReloadKeysLabel()
	{
		OptionButton optionButton = GetOptionButton(mSelectedButtonIndex);
		if (optionButton == fullscreenButton)
		{
			if (optionButton.optionTag == 2)
			{
				root.keysLabel.text = Bridge.ToNGUIText(Localized.Text("[button:accept] Switch to Windowed Mode   [button:cancel] EXIT"));
			}
			else if (optionButton.optionTag == 1)
			{
				root.keysLabel.text = Bridge.ToNGUIText(Localized.Text("[button:accept] Switch to Fullscreen   [button:cancel] EXIT"));
			}
		}
		else if (optionButton == resetProgress)
		{
			root.keysLabel.text = Bridge.ToNGUIText(Localized.Text("[button:accept] Delete Profile & Restart   [button:cancel] EXIT"));
		}
		else if (optionButton == resolutionButton)
		{
			if (mState == STATE_SCREEN_RESOLUTION)
			{
				root.keysLabel.text = Bridge.ToNGUIText(Localized.Text("[button:accept] Apply Resolution  [button:cancel] EXIT"));
			}
			else
			{
				root.keysLabel.text = Bridge.ToNGUIText(Localized.Text("[button:accept] Change Resolution   [button:cancel] EXIT"));
			}
		}
		else if (optionButton == musicButton)
		{
			root.keysLabel.text = Bridge.ToNGUIText(Localized.Text("[button:accept] Change Background Music Volume   [button:cancel] EXIT"));
		}
		else if (optionButton == soundButton)
		{
			root.keysLabel.text = Bridge.ToNGUIText(Localized.Text("[button:accept] Change Sound Effect Volume   [button:cancel] EXIT"));
		}
	}
	
	/// <summary>
	/// Sets mSelectedResolutionIndex to the configured size, or to the screen size if none is
	/// stored. If that size is not in the list, it is added and the list is re-sorted.
	/// </summary>
	void ReloadResolutions()
	{
		int selectedScreenWidth = SoManyMe.Preference.config.screenWidth > 0 ? SoManyMe.Preference.config.screenWidth : Screen.width;
		int selectedScreenHeight = SoManyMe.Preference.config.screenHeight > 0 ? SoManyMe.Preference.config.screenHeight : Screen.height;
		
		if (mResolutions == null)
		{
			mResolutions = new List<Resolution>();

			// Screen.resolutions can list the same size several times, once per refresh rate.
			// Skipping a size equal to the last one added removes back-to-back repeats only.
			int lastWidth = -1, lastHeight = -1;
			for (int i = 0; i < Screen.resolutions.Length; i++)
			{
				Resolution resolution = Screen.resolutions[i];
				
				if (resolution.width == lastWidth && resolution.height == lastHeight)
				{
					continue;
				}
				
				// Sizes 800 pixels wide or less never go into the list.
				if (resolution.width <= 800) // Hard coded
				{
					continue;
				}

				mResolutions.Add(resolution);
				
				lastWidth = resolution.width;
				lastHeight = resolution.height;
			}
		}

		// Returns at the first entry that matches the target width and height.
		for (int i = 0; i < mResolutions.Count; i++)
		{
			Resolution resolution = mResolutions[i];
			if (resolution.width == selectedScreenWidth && resolution.height == selectedScreenHeight)
			{
				mSelectedResolutionIndex = i;
				return;
			}
		}

		// A size not in the list is added with Application.targetFrameRate as its refresh rate. It
		// is then sorted by Compare. For example, a list of 1024x768 and 1280x720 with a target of
		// 1152x864 becomes 1024x768, 1152x864, 1280x720, and the index becomes 1.
		int refreshRate = Application.targetFrameRate;
		mResolutions.Add(new Resolution(){width = selectedScreenWidth, height = selectedScreenHeight, refreshRate = refreshRate});
		mResolutions.Sort(this);
		
		mSelectedResolutionIndex = 0;
		// No break here, so if several entries match, the last one wins.
		for (int i = 0; i < mResolutions.Count; i++)
		{
			Resolution resolution = mResolutions[i];
			if (resolution.width == selectedScreenWidth && resolution.height == selectedScreenHeight)
			{
				mSelectedResolutionIndex = i;
			}
		}
	}

	/// <summary>
	/// Disables the left arrow at the first entry and the right arrow at the last entry.
	/// </summary>
	void ReloadResolutionArrow()
	{
		resolutionButton.leftArrow.SetDisabled(mSelectedResolutionIndex <= 0);
		resolutionButton.rightArrow.SetDisabled(mSelectedResolutionIndex + 1 >= mResolutions.Count);
	}
	
	/// <summary>
	/// Main input loop, run once per frame. Every branch yields at least once before it loops, so a
	/// single press is not handled twice in the same frame.
	/// </summary>
	IEnumerator StepShowOptionsBooth()
	{
		while (true)
		{
			if (mState == STATE_CANCEL)
			{
				break;
			}
			else if (mState == STATE_SELECT_OPTION)
			{
				// Row-selection state. Cancel closes the menu, accept (or a flagged mouse click)
				// acts on the selected row, the vertical axis and scroll wheel move between rows,
				// and the horizontal axis changes the volume rows.
				if (GamePad.GetButtonDown(GamePad.BUTTON_CANCEL))
				{
					UISound.Instance.UICancel();
					yield return null;
					mState = STATE_CANCEL;
				}
				else if (GamePad.GetButtonDown(GamePad.BUTTON_ACCEPT) || mClicked)
				{
					UISound.Instance.UIOk();
					bool justClicked = mClicked;
					mClicked = false;
					OptionButton button = GetOptionButton(mSelectedButtonIndex);
					// Flips the stored setting using the current optionTag, applies the video
					// config, commits it, then reloads so the tag and hint show the new mode.
					if (button == fullscreenButton)
					{
						if (fullscreenButton.optionTag == 2)
						{
							SoManyMe.Preference.config.fullScreen = SoManyMe.Preference.OFF;
						}
						else
						{
							SoManyMe.Preference.config.fullScreen = SoManyMe.Preference.ON; 
						}
						World.current.ApplyVideoConfigs();
						SoManyMe.Preference.config.Commit();
						ReloadConfigs();
						ReloadKeysLabel();
						yield return null;
						continue;
					}
					else if (button == resolutionButton)
					{
						// Enters the resolution state. Row colliders are turned off so that clicks
						// on the rows do not reach OnClickOptionButton while the arrows and apply
						// button are in use.
						mState = STATE_SCREEN_RESOLUTION;
						mClickedApplyResolution = false;
						mClickedCancelResolution = false;
						ReloadResolutions();
						SetButtonCollidersEnabled(false);
						resolutionButton.SetSelected(true);
						resolutionButton.HighlightValue(Color.green);
						ReloadKeysLabel();
						resolutionButton.leftArrow.ShowArrow();
						resolutionButton.rightArrow.ShowArrow();
						ReloadResolutionArrow();
						ReloadApplyResolutionButton();
						yield return null;
					}
					else if (button == resetProgress)
					{
						yield return null;
						// Waits for the confirm booth, passing false as its fourth argument, then
						// reads resultValue.
						yield return confirmBooth.ShowConfirm(Localized.Text("Delete Everything?"),
						                                      Localized.Text("Delete", "Delete Everything? - Delete"),
						                                      Localized.Text("Cancel", "Delete Everything? - Cancel"), false);
						
						if (confirmBooth.resultValue)
						{
							// Closes the pause, puts the curtain camera at depth 90, fades to
							// opaque over 0.3 seconds, wipes and commits the profile, then loads
							// the "prelude" level.
							World.current.ExitPause();
							World.current.curtain.curtainCamera.depth = 90f;
							yield return World.current.curtain.FadeTo(1f, 0.3f);

							SoManyMe.Preference.profile.ResetData();
							SoManyMe.Preference.profile.Commit();
							World.current.LoadLevel("prelude");
							// The 100-second wait stops this coroutine from reading input again
							// after the level load has been requested.
							yield return new WaitForSeconds(100f);
						}
						continue;
					}
					else if (button == musicButton)
					{
						ReloadKeysLabel();
						yield return null;
						continue;
					}
					else if (button == soundButton)
					{
						ReloadKeysLabel();
						yield return null;
						continue;
					}
				}
				else if (GamePad.GetAxis(GamePad.AXIS_VERTICAL) > 0.2f)
				{
					// Keyboard navigation stores the cursor position so that OnHoverOptionButton
					// ignores a mouse that has not moved since.
					mLastMousePosition = Input.mousePosition;
					if (mSelectedButtonIndex > 0)
					{
						UISound.Instance.UIMove();
						SelectOptionByIndex(mSelectedButtonIndex - 1);
					}
					
					// Holds here while the direction stays pressed, until
					// IsJustPressingRepeatButton reports that the next repeat step is due.
					while (IsJustPressingRepeatButton(BUTTON_UP, Time.deltaTime))
					{
						yield return null;
					}

                    yield return null;
					continue;
				}
				else if (GamePad.GetAxis(GamePad.AXIS_VERTICAL) < -0.2f)
				{
					mLastMousePosition = Input.mousePosition;
					if (mSelectedButtonIndex + 1 < GetTotalOptionButtons())
					{
						UISound.Instance.UIMove();
						SelectOptionByIndex(mSelectedButtonIndex + 1);
					}
					
					while (IsJustPressingRepeatButton(BUTTON_DOWN, Time.deltaTime))
					{
						yield return null;
					};

                    yield return null;
					continue;
				}
				else if (GamePad.GetAxis(GamePad.AXIS_HORIZONTAL) < -0.2f)
				{
					// Left moves down 10 on the music or sound row and clamps at 0. For example, 5
					// - 10 = -5 is stored as 0. The new value is applied to the player, committed,
					// and shown again.
					OptionButton button = GetOptionButton(mSelectedButtonIndex);
					if (button == musicButton)
					{
						int volume = SoManyMe.Preference.config.musicVolume;
						// Music volume: take STATE_CANCEL (10) off and keep the result between 0
						// and 100.
						volume = Mathf.Clamp(volume - STATE_CANCEL, 0, 100);
						SoManyMe.Preference.config.musicVolume = (byte)volume;
						Turntable.shared.SetMasterVolume(SoManyMe.Preference.config.musicVolume);
						SoManyMe.Preference.config.Commit();
						ReloadConfigs();
					}
					else if (button == soundButton)
					{
						int volume = SoManyMe.Preference.config.audioVolume;
						volume = Mathf.Clamp(volume - STATE_CANCEL, 0, 100);
						SoManyMe.Preference.config.audioVolume = (byte)volume;
						World.current.audioPool.SetMasterVolume(SoManyMe.Preference.config.audioVolume);
						SoManyMe.Preference.config.Commit();
						ReloadConfigs();
						
						UISound.Instance.UIMove();
					}
					
					while (IsJustPressingRepeatButton(BUTTON_LEFT, Time.deltaTime))
					{
						yield return null;
					}

                    yield return null;
					continue;
				}
				else if (GamePad.GetAxis(GamePad.AXIS_HORIZONTAL) > 0.2f)
				{
					OptionButton button = GetOptionButton(mSelectedButtonIndex);
					if (button == musicButton)
					{
						int volume = SoManyMe.Preference.config.musicVolume;
						volume = Mathf.Clamp(volume + STATE_CANCEL, 0, 100);
						SoManyMe.Preference.config.musicVolume = (byte)volume;
						Turntable.shared.SetMasterVolume(SoManyMe.Preference.config.musicVolume);
						SoManyMe.Preference.config.Commit();
						ReloadConfigs();
					}
					else if (button == soundButton)
					{
						int volume = SoManyMe.Preference.config.audioVolume;
						int beforeClamp = volume;
						
						volume = Mathf.Clamp(volume + STATE_CANCEL, 0, 100);
						SoManyMe.Preference.config.audioVolume = (byte)volume;
						World.current.audioPool.SetMasterVolume(SoManyMe.Preference.config.audioVolume);
						SoManyMe.Preference.config.Commit();
						ReloadConfigs();
						
						// The move sound plays only if the volume was not already at 100. Going
						// from 95 gives 105, which clamps to 100 and still plays. Going from 100
						// stays at 100 and plays nothing.
						if (beforeClamp != 100)
						{
							UISound.Instance.UIMove();
						}
					}
					
					while (IsJustPressingRepeatButton(BUTTON_RIGHT, Time.deltaTime))
					{
						yield return null;
					}

                    yield return null;
					continue;
				}

				float mouseScroll = Input.GetAxisRaw("Mouse ScrollWheel");
				if (mouseScroll < 0f)
				{
					if (mSelectedButtonIndex + 1 < GetTotalOptionButtons())
					{
						UISound.Instance.UIMove();
						SelectOptionByIndex(mSelectedButtonIndex + 1);
					}
					
					yield return null;
					continue;
				}
				else if (mouseScroll > 0f)
				{
					if (mSelectedButtonIndex > 0)
					{
						UISound.Instance.UIMove();
						SelectOptionByIndex(mSelectedButtonIndex - 1);
					}
					
					yield return null;
					continue;
				}
			}
			else if (mState == STATE_SCREEN_RESOLUTION)
			{
				// Resolution-picking state. The cancel button, or the apply button while it reads
				// Cancel, leaves this state without changing the screen. The arrows and apply
				// button are hidden again, and the row colliders are turned back on.
				if (GamePad.GetButtonDown(GamePad.BUTTON_CANCEL) || mClickedCancelResolution)
				{
					UISound.Instance.UICancel();
					mClickedCancelResolution = false;
					yield return null;
					resolutionButton.StopHighlightValue();
					resolutionButton.leftArrow.HideArrow();
					resolutionButton.rightArrow.HideArrow();
					applyResolutionButton.HideLabelButton();
					SetButtonCollidersEnabled(true);
					mState = STATE_SELECT_OPTION;
					ReloadConfigs();
					continue;
				}
				else if (GamePad.GetButtonDown(GamePad.BUTTON_ACCEPT) || mClickedApplyResolution)
				{
					UISound.Instance.UIOk();
					mClickedApplyResolution = false;
					yield return null;
					
					// The current mode is recorded before any change so that a Revert can restore
					// it.
					int oldScreenWidth = Screen.width;
					int oldScreenHeight = Screen.height;
					bool oldFullScreen = Screen.fullScreen;
					
					resolutionButton.StopHighlightValue();
					resolutionButton.leftArrow.HideArrow();
					resolutionButton.rightArrow.HideArrow();
					applyResolutionButton.HideLabelButton();
					SetButtonCollidersEnabled(true);

					Resolution resolution = mResolutions[mSelectedResolutionIndex];
					// If the chosen size matches the current width and height, nothing changes and
					// nothing is saved.
					if (oldScreenWidth != resolution.width || oldScreenHeight != resolution.height)
					{
						Screen.SetResolution(resolution.width, resolution.height, oldFullScreen);
						// The new size is applied first, and then the player is asked to keep it.
						// The fourth argument is false and the fifth is 15f.
						yield return confirmBooth.ShowConfirm(Localized.Text("Keep this resolution?"), 
						                                      Localized.Text("Keep", "Keep this resolution? - Keep"), Localized.Text("Revert", "Keep this resolution? - Revert"),
						                                      false,
						                                      15f);

						// On Keep, the live Screen values are stored rather than the list entry,
						// and the fullscreen flag is saved with them.
						if (confirmBooth.resultValue)
						{
							SoManyMe.Preference.config.screenWidth = Screen.width;
							SoManyMe.Preference.config.screenHeight = Screen.height;
							SoManyMe.Preference.config.fullScreen = Screen.fullScreen ? SoManyMe.Preference.ON : SoManyMe.Preference.OFF;
							SoManyMe.Preference.config.Commit();
						}
						else
						{
							// Revert puts back the width, height and fullscreen flag recorded
							// before the change.
							Screen.SetResolution(oldScreenWidth, oldScreenHeight, oldFullScreen);
						}
					}
					
					mState = STATE_SELECT_OPTION;
					SetButtonCollidersEnabled(true);
					ReloadConfigs();
					ReloadKeysLabel();
					continue;
				}
				else if (GamePad.GetAxis(GamePad.AXIS_VERTICAL) > 0.2f)
				{
					// In this state, up and left step to a smaller resolution, and down and right
					// step to a larger one.
					SelectSmallerResolution();
					
					while (IsJustPressingRepeatButton(BUTTON_UP, Time.deltaTime))
					{
						yield return null;
					}

                    yield return null;
					continue;
				}
				else if (GamePad.GetAxis(GamePad.AXIS_VERTICAL) < -0.2f)
				{
					SelectLargerResolution();
					
					while (IsJustPressingRepeatButton(BUTTON_DOWN, Time.deltaTime))
					{
						yield return null;
					}

                    yield return null;
					continue;
				}
				else if (GamePad.GetAxis(GamePad.AXIS_HORIZONTAL) < -0.2f)
				{
					SelectSmallerResolution();
					
					while (IsJustPressingRepeatButton(BUTTON_LEFT, Time.deltaTime))
					{
						yield return null;
					}

                    yield return null;
					continue;
				}
				else if (GamePad.GetAxis(GamePad.AXIS_HORIZONTAL) > 0.2f)
				{
					SelectLargerResolution();
					
					while (IsJustPressingRepeatButton(BUTTON_RIGHT, Time.deltaTime))
					{
						yield return null;
					}

                    yield return null;
					continue;
				}
				else
				{
					// Scrolling down (a negative value) picks a larger resolution, and scrolling
					// up picks a smaller one.
					float mouseScroll = Input.GetAxisRaw("Mouse ScrollWheel");
					if (mouseScroll < 0f)
					{
						SelectLargerResolution();					
						yield return null;
						continue;
					}
					else if (mouseScroll > 0f)
					{
						SelectSmallerResolution();
						yield return null;
						continue;
					}
				}
			}
			
			yield return null;
		}
	}

	/// <summary>
	/// Turns the colliders of all rows on or off, skipping any row or collider that is missing.
	/// </summary>
	void SetButtonCollidersEnabled(bool value)
	{
		for (int i = 0; i < GetTotalOptionButtons(); i++)
		{
			OptionButton optionButton = GetOptionButton(i);
			if (optionButton == null)
				continue;
			
			Collider c = optionButton.collider;
			if (c == null)
				continue;
			
			c.enabled = value;
		}
	}

	/// <summary>
	/// In the row-selection state, a click selects the row and sets mClicked, and the coroutine
	/// then runs that row's accept action. In the resolution state, only a click on a different row
	/// leaves the picker and flags that row. Clicking the resolution row again does nothing.
	/// </summary>
	public void OnClickOptionButton(OptionButton sender)
	{
		mUsedMouse = true;
		
		if (mState == STATE_SELECT_OPTION)
		{
			mSelectedButtonIndex = sender.buttonTag;
			ReloadKeysLabel();
			DeselectAllOptions();
			
			mClicked = true;
		}
		else if (mState == STATE_SCREEN_RESOLUTION)
		{
			if (mSelectedButtonIndex != sender.buttonTag)
			{
				resolutionButton.StopHighlightValue();
				resolutionButton.leftArrow.HideArrow();
				resolutionButton.rightArrow.HideArrow();
				applyResolutionButton.HideLabelButton();
				SetButtonCollidersEnabled(true);
				mState = STATE_SELECT_OPTION;
				ReloadConfigs();
				
				mSelectedButtonIndex = sender.buttonTag;
				ReloadKeysLabel();
				DeselectAllOptions();
				
				mClicked = true;
			}
		}
	}
	
	/// <summary>
	/// Last cursor position seen. Hover is ignored unless the mouse has moved, so a still cursor
	/// over a row does not override keyboard selection.
	/// </summary>
	Vector3 mLastMousePosition;
	public void OnHoverOptionButton(OptionButton sender)
	{
		if (mLastMousePosition == Input.mousePosition)
			return;
		
		mLastMousePosition = Input.mousePosition;
		
		if (mState == STATE_SELECT_OPTION)
		{
			mSelectedButtonIndex = sender.buttonTag;
			ReloadKeysLabel();
			DeselectAllOptions();
		}
	}
	
	/// <summary>
	/// Shows nothing until the mouse has been used. After that, the button reads Cancel when the
	/// chosen size equals the current screen, and Apply otherwise.
	/// </summary>
	void ReloadApplyResolutionButton()
	{
		if (!mUsedMouse)
		{
			return;
		}
		
		int oldScreenWidth = Screen.width;
		int oldScreenHeight = Screen.height;
		
		Resolution resolution = mResolutions[mSelectedResolutionIndex];
		if (resolution.width == oldScreenWidth && resolution.height == oldScreenHeight)
		{
			applyResolutionButton.ShowLabelButton(Localized.Text("Cancel"));
		}
		else
		{
			applyResolutionButton.ShowLabelButton(Localized.Text("[ff0000]Apply[-]"));
		}
	}

	/// <summary>
	/// Steps one entry forward in the sorted list. The arrow click plays even at the last entry,
	/// but the index, label, arrows and apply button change only when a move actually happens.
	/// </summary>
	void SelectLargerResolution()
	{
		resolutionButton.rightArrow.PlayClick();
		if (mSelectedResolutionIndex + 1 < mResolutions.Count)
		{
			UISound.Instance.UIMove();
			mSelectedResolutionIndex++;
			Resolution resolution = mResolutions[mSelectedResolutionIndex];
			resolutionButton.valueLabel.text = string.Format(Localized.Text("{0}x{1}", "Screen resolution"),
			                                                 resolution.width, resolution.height);
			ReloadResolutionArrow();
			ReloadApplyResolutionButton();
		}
	}
	
	void SelectSmallerResolution()
	{
		resolutionButton.leftArrow.PlayClick();
		if (mSelectedResolutionIndex > 0)
		{
			UISound.Instance.UIMove();
			mSelectedResolutionIndex--;
			Resolution resolution = mResolutions[mSelectedResolutionIndex];
			resolutionButton.valueLabel.text = string.Format(Localized.Text("{0}x{1}", "Screen resolution"),
			                                                 resolution.width, resolution.height);
			ReloadResolutionArrow();
			ReloadApplyResolutionButton();
		}
	}
	
	/// <summary>
	/// Arrow clicks count as mouse use, so the Apply/Cancel button can appear after the first one.
	/// </summary>
	public void OnClickOptionArrow(OptionArrow arrow)
	{
		mUsedMouse = true;
		if (arrow == resolutionButton.leftArrow)
		{
			SelectSmallerResolution();
		}
		else if (arrow == resolutionButton.rightArrow)
		{
			SelectLargerResolution();
		}
	}

	/// <summary>
	/// Ends the coroutine on its next pass through the loop.
	/// </summary>
	public void StopAllActions()
	{
		mState = STATE_CANCEL;
	}
	
	/// <summary>
	/// State for hold-to-repeat: which key is held, how many repeats have run, and the seconds left
	/// until the next one.
	/// </summary>
	int mLastButtonKey = 0;
	int mLastButtonCounter = 0;
	float mLastButtonTimer = 0f;
	void ResetRepeatButton()
	{
		mLastButtonKey = 0;
	}
	
	/// <summary>
	/// Returns true while the caller should keep waiting, and false when it should act again or the
	/// direction was released. A new key returns true and sets a 0.4 s delay. After that delay,
	/// repeats 2 to 4 come every 0.1 s and later ones every 0.05 s.
	/// </summary>
	bool IsJustPressingRepeatButton(int buttonKey, float dt)
	{
		switch(buttonKey)
		{
		case BUTTON_UP:
			if (GamePad.GetAxis(GamePad.AXIS_VERTICAL) <= 0.2f)
			{
				ResetRepeatButton();
				return false;
			}
			break;
		case BUTTON_DOWN:
			if (GamePad.GetAxis(GamePad.AXIS_VERTICAL) >= -0.2f)
			{
				ResetRepeatButton();
				return false;
			}
			break;
		case BUTTON_RIGHT:
			if (GamePad.GetAxis(GamePad.AXIS_HORIZONTAL) <= 0.2f)
			{
				ResetRepeatButton();
				return false;
			}
			break;
		case BUTTON_LEFT:
			if (GamePad.GetAxis(GamePad.AXIS_HORIZONTAL) >= -0.2f)
			{
				ResetRepeatButton();
				return false;
			}
			break;
		}
		
		// The first frame a key is held counts as a fresh press. The caller has already acted on
		// it, so this only starts the initial delay.
		if (mLastButtonKey != buttonKey)
		{
			mLastButtonKey = buttonKey;
			mLastButtonCounter = 1;
			mLastButtonTimer = 0.4f;
			
			return true;
		}
		
		// Time.deltaTime is scaled by Time.timeScale, so dividing it out counts the delay in real
		// time.
		mLastButtonTimer -= dt / Time.timeScale;
		if (mLastButtonTimer <= 0f)
		{
			mLastButtonCounter ++;
			if (mLastButtonCounter > 4)
			{
				mLastButtonTimer = 0.05f;
			}
			else
			{
				mLastButtonTimer = 0.1f;
			}
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Chooses cancel or apply with the same size check that set the button's label, and leaves the
	/// coroutine to act on the flag.
	/// </summary>
	public void OnClickLabelButton(LabelButton button)
	{
		mUsedMouse = true;
		if (button == applyResolutionButton)
		{
			int oldScreenWidth = Screen.width;
			int oldScreenHeight = Screen.height;
			
			Resolution resolution = mResolutions[mSelectedResolutionIndex];
			if (resolution.width == oldScreenWidth && resolution.height == oldScreenHeight)
			{
				mClickedCancelResolution = true;
			}
			else
			{
				mClickedApplyResolution = true;
			}
		}
	}
	
	void Start()
	{
		if (debug)
		{
			ShowOptionsBooth();
		}
	}
	
	/// <summary>
	/// Sorts by width, then height, then refresh rate, all ascending. For example, 1280x720 comes
	/// before 1280x1024, which comes before 1920x1080.
	/// </summary>
	public int Compare(Resolution x, Resolution y)
	{
		if (x.width != y.width)
		{
			return x.width.CompareTo(y.width);
		}
		if (x.height != y.height)
		{
			return x.height.CompareTo(y.height);
		}
		return x.refreshRate.CompareTo(y.refreshRate);
	}

	/// <summary>
	/// Clamps the slider value to 0..100 before casting to byte, then commits the setting and
	/// pushes the new volume to the music or sound output.
	/// </summary>
	public void OnChangeOptionSlider(OptionSlider slider)
	{
		if (slider == musicButton.valueSlider)
		{
			SoManyMe.Preference.config.musicVolume = (byte)Mathf.Clamp(slider.value, 0f, 100f);
			SoManyMe.Preference.config.Commit();
			Turntable.shared.SetMasterVolume(SoManyMe.Preference.config.musicVolume);
			ReloadConfigs();
		}
		else if (slider == soundButton.valueSlider)
		{
			SoManyMe.Preference.config.audioVolume = (byte)Mathf.Clamp(slider.value, 0f, 100f);
			SoManyMe.Preference.config.Commit();
			World.current.audioPool.SetMasterVolume(SoManyMe.Preference.config.audioVolume);
			ReloadConfigs();
		}
	}
	
	/// <summary>
	/// Hovering a slider selects its row in whichever state the menu is in. Unlike row hover, it
	/// does not check whether the mouse has moved.
	/// </summary>
	public void OnHoverOptionSlider(OptionSlider slider)
	{
		if (slider == musicButton.valueSlider)
		{
			mSelectedButtonIndex = musicButton.buttonTag;
			ReloadKeysLabel();
			DeselectAllOptions();
		}
		else if (slider == soundButton.valueSlider)
		{
			mSelectedButtonIndex = soundButton.buttonTag;
			ReloadKeysLabel();
			DeselectAllOptions();
		}
	}
}
