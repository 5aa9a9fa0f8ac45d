/*
 * Runs the pause screen: it fills in coin, completion and per-level collectible indicators, then
 * drives a coroutine that lets the player move between four booth tabs (menu, map, appearance,
 * ability) and hands control to the chosen booth. ShowPauseBooth calls OnRegister to refresh the
 * display and map availability, activates the object and starts StepShowPauseBooth. That coroutine
 * polls GamePad once per frame in one of two modes: choosing a tab, or playing the shown booth.
 * Delegate callbacks and public methods change mState or set click flags, and the loop reads these
 * on its next pass. Reaching STATE_STOP ends the loop and deactivates the object.
 */
using System.Collections;
using UnityEngine;
using SoManyMe;


public class PauseBooth : MonoBehaviour, BoothArrowDelegate, BoothButtonDelegate
{
	/// <summary>
	/// STATE_STOP ends the StepShowPauseBooth loop; the other two decide which input set the loop
	/// polls each frame.
	/// </summary>
	public const int STATE_STOP					= 3;
	public const int STATE_SELECT_BOOTH_BUTTONS = 0;
	public const int STATE_PLAY_BOOTH = 1;
	
	
	/// <summary>
	/// Keys passed to IsJustPressingRepeatButton; they only need to differ from each other and from
	/// 0, which ResetRepeatButton uses to mean no key held.
	/// </summary>
	private const int BUTTON_LEFT = 51;
	private const int BUTTON_RIGHT = 52;
	private const int BUTTON_UP = 53;
	private const int BUTTON_DOWN = 54;
	private const int TOTAL_BOOTH_BUTTONS = 4;

	/// <summary>
	/// Booth indices; they double as BoothButton tags and as arrow positions, so the order 0 to 3
	/// is the tab order.
	/// </summary>
	public const int MENU = 0;
	public const int MAP = 1;
	public const int APPEARANCE = 2;
	public const int ABILITY = 3;

	public bool debug;
	public GameObject coinFound;
	public GameObject coinBlack;
	public GameObject costumeFound;
	public GameObject costumeBlack;
	public GameObject artifactFound;
	public GameObject artifactBlack;
	public GameObject friendFound;
	public GameObject friendBlack;
	public GameObject itemSlot;
	public UILabel titleLabel;
	public UILabel coinLabel;
	public UILabel completionLabel;
	public Transform coinTitleBody;
	public Transform completionTitleBody;
	public UILabel keysLabel;

	public UILabel screenLabel;
	public BoothArrow leftArrow;
	public BoothArrow rightArrow;
	public Collider mapButtonCollider;
	public GameObject mapButtonLabel;
	public GameObject mapLockSprite;
	public PauseButterfly pauseButterfly;

	
	private int mState;
	/// <summary>
	/// Key-repeat state for stick navigation: the direction being held, how many steps it has
	/// produced, and the seconds left until the next step.
	/// </summary>
	private int mLastButtonKey;
	private int mLastButtonCounter;
	private float mLastButtonTimer;

	public MenuBooth menuBooth;
	public MapBooth mapBooth;
	public AppearanceBooth appearanceBooth;
	public AbilityBooth abilityBooth;

	/// <summary>
	/// -1 means no booth has been shown yet, which forces ShowSelectedBooth to activate one on its
	/// first call.
	/// </summary>
	private int mShowingBoothIndex = -1;
	private int mSelectedBoothIndex;
	private Vector3 mLastMousePoint;
	private bool mInitialized;
	/// <summary>
	/// Set by OnRegister from the map artifact; when false, every tab step skips index MAP.
	/// </summary>
	private bool mHasMap;

	public BoothButton menuButton;
	public BoothButton mapButton;
	public BoothButton appearanceButton;
	public BoothButton abilityButton;

	/// <summary>
	/// Set by OnClickBoothArrow and consumed by the coroutine loop, so arrow clicks follow the same
	/// path as the bumper buttons.
	/// </summary>
	private bool mClickedLeftArrow;
	private bool mClickedRightArrow;
	
	
	/// <summary>
	/// Clearing the key makes the next call treat the direction as a fresh press.
	/// </summary>
	private void ResetRepeatButton()
	{
		mLastButtonKey = 0;
	}
	
	/// <summary>
	/// Returns true while the caller should keep waiting, and false when the next repeat step is
	/// due or the stick has left the direction. The timer after each call to step reads counter 1
	/// -&gt; 0.4 s, 2 -&gt; 0.1, 3 -&gt; 0.1, 4 -&gt; 0.1, 5 and on -&gt; 0.05. The 0.2 threshold
	/// ignores small stick drift.
	/// </summary>
	private bool IsJustPressingRepeatButton(int buttonKey, float dt)
	{
		switch(buttonKey)
		{
		case BUTTON_UP:
			if(!(GamePad.GetAxis(GamePad.AXIS_VERTICAL, 0) > 0.2f))
			{
				ResetRepeatButton();
				return false;
			}
			break;

		case BUTTON_DOWN:
			if(!(GamePad.GetAxis(GamePad.AXIS_VERTICAL, 0) < -0.2f))
			{
				ResetRepeatButton();
				return false;
			}
			break;

		case BUTTON_RIGHT:
			if(!(GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, 0) > 0.2f))
			{
				ResetRepeatButton();
				return false;
			}
			break;

		case BUTTON_LEFT:
			if(!(GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, 0) < -0.2f))
			{
				ResetRepeatButton();
				return false;
			}
			break;
		}

		
		// A new direction returns true, so the caller waits out the initial 0.4 s before the first
		// repeat.
		if(mLastButtonKey != buttonKey)
		{
			mLastButtonKey = buttonKey;
			mLastButtonCounter = 1;
			mLastButtonTimer = 0.4f;
			return true;
		}
		
		// Dividing by timeScale turns the scaled frame time back into real seconds, so the repeat
		// rate does not follow the game's time scale.
		mLastButtonTimer -= dt / Time.timeScale;
		
		// Expired: reload the timer for the next step and return false, which ends the caller's
		// wait loop so the selection moves once more.
		if(mLastButtonTimer <= 0.0f)
		{
			mLastButtonCounter ++;
			if(mLastButtonCounter > 4)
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
	/// Stops the loop at its next check; the coroutine then deactivates the object.
	/// </summary>
	public void CancelPause()
	{
		mState = STATE_STOP;
	}
	
	/// <summary>
	/// A negative index opens in tab selection with the menu highlighted; any other index opens
	/// that booth straight into play, with MAP falling back to MENU when the map is locked.
	/// OnRegister must run first because it sets mHasMap.
	/// </summary>
	IEnumerator StepShowPauseBooth(int boothIndex)
	{
		if(boothIndex < 0)
		{
			mState = STATE_SELECT_BOOTH_BUTTONS;
			mSelectedBoothIndex = 0;
			SelectBoothButtonByIndex(mSelectedBoothIndex);
			
			ShowSelectedBooth(false);
			SetSelectedBoothButtonFocus(true);
		}
		else
		{
			if(boothIndex == MAP && !mHasMap)
			{
				boothIndex = MENU;
			}

			mState = STATE_PLAY_BOOTH;
			mSelectedBoothIndex = boothIndex;
			SelectBoothButtonByIndex(mSelectedBoothIndex);
			
			ShowSelectedBooth(true);
			SetSelectedBoothButtonFocus(false);
		}

		// Polls input once per frame until mState becomes STATE_STOP, which may be set here or by
		// OnExitBooth and CancelPause from outside.
		while(true)
		{
			if(mState == STATE_STOP)
			{
				break;
			}
			
			if(mState == STATE_SELECT_BOOTH_BUTTONS)
			{
				if(GamePad.GetButtonDown(GamePad.BUTTON_ACCEPT))
				{
					mState = STATE_PLAY_BOOTH;
					// Waits a frame before playing the booth, so the accept press that chose it is
					// no longer in its down frame.
					yield return null;
					ShowSelectedBooth(true);
					SetSelectedBoothButtonFocus(false);
					continue;
				}
				else if(GamePad.GetButtonDown(GamePad.BUTTON_CANCEL))
				{
					OnExitBooth();
					yield return null;
					break;
				}
				else if(GamePad.GetButtonDown(GamePad.BUTTON_SYSTEM) || GamePad.GetButtonDown(GamePad.BUTTON_PAUSE))
				{
					OnExitBooth();
					yield return null;
					break;
				}
				else if(GamePad.GetButton(GamePad.BUTTON_MENU_LEFT) || mClickedLeftArrow)
				{
					mClickedLeftArrow = false;
					leftArrow.PlayClick();
					if(mSelectedBoothIndex > 0)
					{
						UISound.Instance.UICategory();
						int newBoothIndex = mSelectedBoothIndex - 1;
						// Skips the locked map: from APPEARANCE (2) the step lands on MAP (1) and
						// is pushed on to MENU (0).
						if(newBoothIndex == MAP && !mHasMap)
						{
							newBoothIndex --;
						}
						SelectBoothButtonByIndex(newBoothIndex);
						ShowSelectedBooth(true);
						SetSelectedBoothButtonFocus(false);
						mState = STATE_PLAY_BOOTH;
					}
					
					// Waits for release, so a held bumper moves exactly one tab.
					while(GamePad.GetButton(GamePad.BUTTON_MENU_LEFT))
					{
						yield return null;
					}
					continue;
				}
				else if(GamePad.GetButton(GamePad.BUTTON_MENU_RIGHT) || mClickedRightArrow)
				{
					mClickedRightArrow = false;
					rightArrow.PlayClick();
					if(mSelectedBoothIndex + 1 < TOTAL_BOOTH_BUTTONS)
					{
						UISound.Instance.UICategory();
						int newBoothIndex = mSelectedBoothIndex + 1;
						// From MENU (0), the step to MAP (1) becomes APPEARANCE (2) when the map
						// is locked.
						if(newBoothIndex == MAP && !mHasMap)
						{
							newBoothIndex ++;
						}
						SelectBoothButtonByIndex(newBoothIndex);
						ShowSelectedBooth(true);
						SetSelectedBoothButtonFocus(false);
						mState = STATE_PLAY_BOOTH;
					}

					while(GamePad.GetButton(GamePad.BUTTON_MENU_RIGHT))
					{
						yield return null;
					}
					continue;
				}
				else if(GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, 0) < -0.2f)
				{
					if(mSelectedBoothIndex > 0)
					{
						int newBoothIndex = mSelectedBoothIndex - 1;
						if(newBoothIndex == MAP && !mHasMap)
						{
							newBoothIndex --;
						}
						SelectBoothButtonByIndex(newBoothIndex);
						ShowSelectedBooth(false);
						SetSelectedBoothButtonFocus(true);
					}
					
					while(IsJustPressingRepeatButton(BUTTON_LEFT, Time.deltaTime))
					{
						yield return null;
					}
					
					yield return null;
					continue;
				}
				else if(GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, 0) > 0.2f)
				{
					if(mSelectedBoothIndex + 1 < TOTAL_BOOTH_BUTTONS)
					{
						int newBoothIndex = mSelectedBoothIndex + 1;
						if(newBoothIndex == MAP && !mHasMap)
						{
							newBoothIndex ++;
						}
						SelectBoothButtonByIndex(newBoothIndex);
						ShowSelectedBooth(false);
						SetSelectedBoothButtonFocus(true);
					}
					
					while(IsJustPressingRepeatButton(BUTTON_RIGHT, Time.deltaTime))
					{
						yield return null;
					}
					
					yield return null;
					continue;
				}
			}
			else if(mState == STATE_PLAY_BOOTH)
			{
				// While menuBooth.confirmBooth is active, the loop reads no input and only waits.
				if(SMMTools.GetActive(menuBooth.confirmBooth.gameObject))
				{
					yield return null;
					continue;
				}
				else if(!GamePad.GetButtonDown(GamePad.BUTTON_CANCEL) && (GamePad.GetButtonDown(GamePad.BUTTON_SYSTEM) || GamePad.GetButtonDown(GamePad.BUTTON_PAUSE)))
				{
					OnExitBooth();
					yield return null;
					break;
				}

				// Same tab stepping as in selection mode, except the state is already
				// STATE_PLAY_BOOTH.
				if(GamePad.GetButton(GamePad.BUTTON_MENU_LEFT) || mClickedLeftArrow)
				{
					mClickedLeftArrow = false;
					leftArrow.PlayClick();
					if(mSelectedBoothIndex > 0)
					{
						UISound.Instance.UICategory();
						int newBoothIndex = mSelectedBoothIndex - 1;
						if(newBoothIndex == MAP && !mHasMap)
						{
							newBoothIndex --;
						}
						SelectBoothButtonByIndex(newBoothIndex);
						ShowSelectedBooth(true);
						SetSelectedBoothButtonFocus(false);
					}
					
					while(GamePad.GetButton(GamePad.BUTTON_MENU_LEFT))
					{
						yield return null;
					}
					continue;
				}
				else if(GamePad.GetButton(GamePad.BUTTON_MENU_RIGHT) || mClickedRightArrow)
				{
					mClickedRightArrow = false;
					rightArrow.PlayClick();
					if(mSelectedBoothIndex + 1 < TOTAL_BOOTH_BUTTONS)
					{
						UISound.Instance.UICategory();
						int newBoothIndex = mSelectedBoothIndex + 1;
						if(newBoothIndex == MAP && !mHasMap)
						{
							newBoothIndex ++;
						}
						SelectBoothButtonByIndex(newBoothIndex);
						ShowSelectedBooth(true);
						SetSelectedBoothButtonFocus(false);
					}

					while(GamePad.GetButton(GamePad.BUTTON_MENU_RIGHT))
					{
						yield return null;
					}
					continue;
				}
			}
			yield return null;
		}
		
		// Hides the pause screen whichever path ended the loop.
		SMMTools.SetActive(gameObject, false);
	}

	/// <summary>
	/// Marks one button selected and the rest not, and disables the arrow at either end. In the
	/// prelude, or with TULIP_ESSENCE modded, it flies the butterfly to 50 units right of the
	/// chosen button. It changes only mSelectedBoothIndex, not which booth is shown.
	/// </summary>
	private void SelectBoothButtonByIndex(int index)
	{
		mSelectedBoothIndex = index;

		for(int i=0; i<TOTAL_BOOTH_BUTTONS; i++)
		{
			BoothButton button = GetBoothButton(i);
			button.SetSelected((i == index));
		}

		BoothButton selectedButton = GetBoothButton(index);
		
		leftArrow.SetDisabled(mSelectedBoothIndex <= 0);
		rightArrow.SetDisabled(mSelectedBoothIndex >= TOTAL_BOOTH_BUTTONS - 1);

		if(World.current.levelKey == Level.LVL_PRELUDE || Preference.profile.Mod(Artifact.TULIP_ESSENCE))
		{
			SMMTools.SetActive(pauseButterfly.gameObject, true);
			pauseButterfly.FlyTo(selectedButton.body.localPosition + Vector3.right * 50.0f);
		}
	}

	/// <summary>
	/// Focus goes only to the selected button; passing false clears it on all four.
	/// </summary>
	private void SetSelectedBoothButtonFocus(bool value)
	{
		for(int i=0; i<TOTAL_BOOTH_BUTTONS; i++)
		{
			BoothButton button = GetBoothButton(i);
			button.SetFocus((i == mSelectedBoothIndex)? value : false);
		}
	}

	/// <summary>
	/// Switches the visible booth only when the selection changed: the others are deactivated, then
	/// the new booth's Show method runs. Play runs every time play is true, even if the booth was
	/// already showing, which is how entering from selection mode starts it.
	/// </summary>
	public void ShowSelectedBooth(bool play)
	{
		if(mShowingBoothIndex != mSelectedBoothIndex)
		{
			mShowingBoothIndex = mSelectedBoothIndex;

			if(mShowingBoothIndex != MENU)
			{
				SMMTools.SetActive(menuBooth.gameObject, false);
			}
			if(mShowingBoothIndex != MAP)
			{
				SMMTools.SetActive(mapBooth.gameObject, false);
			}
			if(mShowingBoothIndex != APPEARANCE)
			{
				SMMTools.SetActive(appearanceBooth.gameObject, false);
			}
			if(mShowingBoothIndex != ABILITY)
			{
				SMMTools.SetActive(abilityBooth.gameObject, false);
			}

			if(mShowingBoothIndex == MENU)
			{
				menuBooth.ShowMenuBooth();
			}
			else if(mShowingBoothIndex == MAP)
			{
				mapBooth.ShowMapBooth();
			}
			else if(mShowingBoothIndex == APPEARANCE)
			{
				appearanceBooth.ShowAppearanceBooth();
			}
			else if(mShowingBoothIndex == ABILITY)
			{
				abilityBooth.ShowAbilityBooth();
			}
		}

		if(play)
		{
			if(mShowingBoothIndex == MENU)
			{
				menuBooth.Play();
			}
			else if(mShowingBoothIndex == MAP)
			{
				mapBooth.Play();
			}
			else if(mShowingBoothIndex == APPEARANCE)
			{
				appearanceBooth.Play();
			}
			else if(mShowingBoothIndex == ABILITY)
			{
				abilityBooth.Play();
			}
		}
	}

	/// <summary>
	/// Scans pause artifacts from last to first and returns true at the first one that is in the
	/// inventory with its READ flag unset; ones not in the inventory are skipped.
	/// </summary>
	private bool HasUnreadArtifacts()
	{
		int totalArtifacts = Artifact.GetTotalPauseArtifacts();

		for(int artifactIndex = totalArtifacts - 1; artifactIndex >= 0; artifactIndex --)
		{
			int artifactKey = Artifact.GetPauseArtifactKey(artifactIndex);
			int status = Preference.profile.GetArtifactStatus(artifactKey);

			if((status & Artifact.IN_INVENTORY) <= 0)
			{
				continue;
			}
			else if((status & Artifact.READ) <= 0)
			{
				return true;
			}
		}

		return false;
	}

	private bool HasUnreadCostumes()
	{
		int totalCostume = Costume.GetTotalPauseCostumes();

		// The loop stops at index 1, so the costume at pause index 0 never counts as unread.
		for(int costumeIndex = totalCostume - 1; costumeIndex >= 1; costumeIndex --)
		{
			int costumeKey = Costume.GetPauseCostumeKey(costumeIndex);

			int status = Preference.profile.GetCostumeStatus(costumeKey);
			
			if((status & Costume.IN_INVENTORY) <= 0)
			{
				continue;
			}
			else if((status & Costume.READ) <= 0)
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Refreshes everything on the pause screen from Preference.profile and the loaded level, and
	/// resets the selection so each opening starts fresh. Arrow delegates are attached only once,
	/// but the arrows' own OnRegister runs on every call.
	/// </summary>
	private void OnRegister()
	{
		if(!mInitialized)
		{
			mInitialized = true;
			leftArrow.SetDelegate(this);
			rightArrow.SetDelegate(this);
		}

		leftArrow.OnRegister();
		rightArrow.OnRegister();

		// -1 makes the next ShowSelectedBooth reactivate a booth even if the same index was shown
		// last time.
		mShowingBoothIndex = -1;
		mSelectedBoothIndex = 0;

		mClickedLeftArrow = false;
		mClickedRightArrow = false;

		// n0 adds group separators and no decimals: 12345 coins reads x12,345 with the current
		// culture's separator.
		coinLabel.text = string.Format("x{0:n0}", Preference.profile.coins);
		// Places the title left of the label by the label's width: a relativeSize.x of 3 gives
		// -104 - 180 = -284.
		coinTitleBody.localPosition = new Vector3(-104 - coinLabel.relativeSize.x * 60, -83, 0);

		// Two decimals: a progress of 45.5 reads " 45.50%".
		completionLabel.text = string.Format(" {0:n2}%", Preference.profile.GetProgress());
		completionTitleBody.localPosition = new Vector3(-104 - completionLabel.relativeSize.x * 60, -148, 0);

		for(int i=0; i<TOTAL_BOOTH_BUTTONS; i++)
		{
			BoothButton button = GetBoothButton(i);
			// Tags map each button back to its booth index for OnClickBoothButton.
			button.buttonTag = i;
			button.SetDelegate(this);
			button.OnRegister();
		}

		// Sets the arrows' key hints for the detected controller; other families keep whatever
		// text the labels already had.
		switch(GamePad.GetControllerFamily())
		{
		case GamePad.CONTROLLER_KEYBOARD:
			leftArrow.keyLabel.text = "Q";
			rightArrow.keyLabel.text = "E";
			break;
			
		case GamePad.CONTROLLER_XBOX:
			leftArrow.keyLabel.text = "LT";
			rightArrow.keyLabel.text = "RT";
			break;
			
		case GamePad.CONTROLLER_OUYA:
			leftArrow.keyLabel.text = "LB";
			rightArrow.keyLabel.text = "RB";
			break;
			
		case GamePad.CONTROLLER_WEBPAD:
			leftArrow.keyLabel.text = "LT";
			rightArrow.keyLabel.text = "RT";
			break;
		}
		
		string currentLevelName = Application.loadedLevelName;
		int currentLevelKey = Level.GetLevelKey(currentLevelName);
		titleLabel.text = Level.GetLevelName(currentLevelKey);
		
		int artifactKey = Level.GetArtifactKey(currentLevelKey);
		int costumeKey = Level.GetCostumeKey(currentLevelKey, 0);
		int totalCoins = Level.GetTotalCoins(currentLevelKey);
		int totalFriends = Level.GetTotalFriends(currentLevelKey);
		
		// Levels without a pause item slot hide the slot and all of its found and black icons.
		if(!Level.ShowPauseItemSlot(currentLevelKey))
		{
			SMMTools.SetActive(itemSlot, false);
			SMMTools.SetActive(coinBlack, false);
			SMMTools.SetActive(coinFound, false);
			SMMTools.SetActive(artifactBlack, false);
			SMMTools.SetActive(artifactFound, false);
			SMMTools.SetActive(costumeFound, false);
			SMMTools.SetActive(costumeBlack, false);
			SMMTools.SetActive(friendFound, false);
			SMMTools.SetActive(friendBlack, false);
		}
		else
		{
			// An artifact in the level takes the coin icon's place; coins show only when the level
			// has no artifact.
			if(artifactKey > 0)
			{
				SMMTools.SetActive(coinFound, false);
				SMMTools.SetActive(coinBlack, false);

				// The key packs an artifact key in its low 10 bits and a type above them: 0x805
				// gives key 5 and type 2.
				int status = Preference.profile.GetArtifactStatus(artifactKey & 0x3FF);
				bool isAcquired = (status & Artifact.ACQUIRED) > 0;

				int type = artifactKey >> 10;
				if(isAcquired)
				{
					SMMTools.SetActive(artifactBlack, false);
					if(type == 1 || type == 2)
					{
						SMMTools.SetActive(artifactFound, true);
					}
					else
					{
						Debug.LogWarning("Not Implemented!");
						SMMTools.SetActive(artifactFound, true);
					}
				}
				else
				{
					SMMTools.SetActive(artifactBlack, true);
					SMMTools.SetActive(artifactFound, false);
				}
			}
			else if(totalCoins > 0)
			{
				SMMTools.SetActive(artifactBlack, false);
				SMMTools.SetActive(artifactFound, false);

				int foundCoins = Preference.profile.CountAcquiredLevelCoins(currentLevelKey);
				
				// The coin icon shows as found only once every coin in the level is acquired.
				if(foundCoins >= totalCoins)
				{
					SMMTools.SetActive(coinBlack, false);
					SMMTools.SetActive(coinFound, true);
				}
				else
				{
					SMMTools.SetActive(coinBlack, true);
					SMMTools.SetActive(coinFound, false);
				}
			}
			else
			{
				SMMTools.SetActive(coinBlack, false);
				SMMTools.SetActive(coinFound, false);
				SMMTools.SetActive(artifactBlack, false);
				SMMTools.SetActive(artifactFound, false);
			}
			
			if(costumeKey > 0)
			{
				// A costume counts as found once it is in the inventory; only the level's costume
				// at index 0 is checked.
				bool isAcquired = (Preference.profile.GetCostumeStatus(costumeKey) & Costume.IN_INVENTORY) > 0;
				if(isAcquired)
				{
					SMMTools.SetActive(costumeFound, true);
					SMMTools.SetActive(costumeBlack, false);
				}
				else
				{
					SMMTools.SetActive(costumeFound, false);
					SMMTools.SetActive(costumeBlack, true);
				}
			}
			else
			{
				SMMTools.SetActive(costumeFound, false);
				SMMTools.SetActive(costumeBlack, false);
			}
			
			if(totalFriends > 0)
			{
				bool isAcquired = Preference.profile.CountAcquiredLevelFriends(currentLevelKey) >= totalFriends;
				
				if(isAcquired)
				{
					SMMTools.SetActive(friendFound, true);
					SMMTools.SetActive(friendBlack, false);
				}
				else
				{
					SMMTools.SetActive(friendFound, false);
					SMMTools.SetActive(friendBlack, true);
				}
			}
			else
			{
				SMMTools.SetActive(friendFound, false);
				SMMTools.SetActive(friendBlack, false);
			}
			
			// The slot frame shows whenever the level has any kind of collectible.
			SMMTools.SetActive(itemSlot, totalFriends > 0 || totalCoins > 0 || artifactKey > 0 || costumeKey > 0);
		}

		if(!(World.current.levelKey == Level.LVL_PRELUDE || Preference.profile.Mod(Artifact.TULIP_ESSENCE)))
		{
			// Without the butterfly mod, the butterfly is parked at (1200, 36), the same point
			// ReloadMods sends it to when the mod is off.
			pauseButterfly.body.localPosition = new Vector3(1200, 36);
		}
		
		// With the map locked, the disabled collider blocks clicks on its tab, and mHasMap false
		// makes bumper, arrow and stick steps skip it.
		if((Preference.profile.GetArtifactStatus(Artifact.MAP) & Artifact.IN_INVENTORY) > 0)
		{
			mHasMap = true;
			mapButtonCollider.enabled = true;
			SMMTools.SetActive(mapButtonLabel, true);
			SMMTools.SetActive(mapLockSprite, false);
		}
		else
		{
			mHasMap = false;
			mapButtonCollider.enabled = false;
			SMMTools.SetActive(mapButtonLabel, false);
			SMMTools.SetActive(mapLockSprite, true);
		}

		// The new labels light up when any owned costume or artifact is still unread.
		SMMTools.SetActive(appearanceButton.newLabel.gameObject, HasUnreadCostumes());
		SMMTools.SetActive(abilityButton.newLabel.gameObject, HasUnreadArtifacts());
	}

	/// <summary>
	/// OnRegister runs before the coroutine so mHasMap and the indices are ready. The object is
	/// activated before StartCoroutine because Unity cannot start a coroutine on an inactive
	/// object. The caller can yield on the returned Coroutine to wait until the pause screen
	/// closes.
	/// </summary>
	public Coroutine ShowPauseBooth(int boothIndex)
	{
		UISound.Instance.OpenMenu();
		OnRegister();
		SMMTools.SetActive(gameObject, true);
		return StartCoroutine(StepShowPauseBooth(boothIndex));
	}
	
	/// <summary>
	/// Returns null for any index outside 0 to 3.
	/// </summary>
	public BoothButton GetBoothButton(int index)
	{
		switch(index)
		{
		case MENU:			return menuButton;
		case MAP:			return mapButton;
		case APPEARANCE:	return appearanceButton;
		case ABILITY:		return abilityButton;
		}
		return null;
	}

	/// <summary>
	/// Acts only in selection mode; in play mode the booth is already entered.
	/// </summary>
	public void OnEnterBooth()
	{
		if(mState == STATE_SELECT_BOOTH_BUTTONS)
		{
			mState = STATE_PLAY_BOOTH;
			ShowSelectedBooth(true);
			SetSelectedBoothButtonFocus(false);
		}
	}

	public void OnExitBooth()
	{
		mState = STATE_STOP;
	}
	
	/// <summary>
	/// A click selects and plays the booth from either state, without going through the loop's
	/// input checks.
	/// </summary>
	public void OnClickBoothButton(BoothButton button)
	{
		UISound.Instance.UICategory();
		SelectBoothButtonByIndex(button.buttonTag);
		ShowSelectedBooth(true);
		SetSelectedBoothButtonFocus(false);
		mState = STATE_PLAY_BOOTH;
	}
	
	/// <summary>
	/// Only records the click; the coroutine acts on it on its next pass, as if the bumper had been
	/// pressed.
	/// </summary>
	public void OnClickBoothArrow(BoothArrow sender)
	{
		if(sender == leftArrow)
		{
			mClickedLeftArrow = true;
		}
		else if(sender == rightArrow)
		{
			mClickedRightArrow = true;
		}
	}

	/// <summary>
	/// Re-evaluates the butterfly mod: it flies beside the ability button when the mod applies,
	/// otherwise to the parked point.
	/// </summary>
	public void ReloadMods()
	{
		if(World.current.levelKey == Level.LVL_PRELUDE || Preference.profile.Mod(Artifact.TULIP_ESSENCE))
		{
			pauseButterfly.FlyTo(abilityButton.body.localPosition + Vector3.right * 50.0f);
		}
		else
		{
			pauseButterfly.FlyTo(new Vector3(1200, 36));
		}
	}

	/// <summary>
	/// With debug set, opens the pause screen on the menu booth at startup.
	/// </summary>
	private void Start()
	{
		if(debug)
		{
			ShowPauseBooth(MENU);
		}
	}
}
