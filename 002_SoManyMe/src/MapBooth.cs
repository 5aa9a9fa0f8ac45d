/*
 * Drives a chapter and level select map: six islands, each tied to a chapter key, and a strip of
 * level icons for the chosen chapter. ShowMapBooth runs OnRegister to mark unlocked islands and
 * pick a starting one, then starts StepShowMapBooth, a per-frame state machine that moves from
 * idle to island selection, then to level selection, then to a confirm dialog that loads the
 * chosen level. Gamepad input is polled inside that loop. Mouse clicks and hovers arrive through
 * the island and icon delegate callbacks, which only change the selection and the state fields the
 * loop reads on its next pass. Progress comes from the player profile, and revealing a newly
 * unlocked island marks its chapter read and commits the profile.
 */
using UnityEngine;
using System.Collections;

public class MapBooth : MonoBehaviour, MapIslandDelegate, MapLevelIconDelegate
{
	/// <summary>
	/// Number of islands GetIsland maps; every island loop runs 0..5 and calls members on each
	/// result, so all six island fields must be assigned.
	/// </summary>
	const int TOTAL_ISLANDS = 6;

	/// <summary>
	/// Keys for the held-direction repeat tracker in IsJustPressingRepeatButton; 0 in
	/// mLastButtonKey means no direction is being tracked.
	/// </summary>
	const int BUTTON_LEFT = 51;
	const int BUTTON_RIGHT = 52;
	const int BUTTON_UP = 53;
	const int BUTTON_DOWN = 54;
	
	/// <summary>
	/// Horizontal spacing between level icons, used by ShowLevelBooth to lay out and centre the
	/// strip.
	/// </summary>
	const float LEVEL_BUTTON_WIDTH = 140;
	
	/// <summary>
	/// States of the StepShowMapBooth loop, held in mState; the delegate callbacks also read and
	/// change it.
	/// </summary>
	const int STATE_IDLE = 0;
	const int STATE_SELECT_ISLAND = 21;
	const int STATE_SELECT_LEVEL = 22;
	const int STATE_SELECT_LEVEL_CONFIRM = 23;
	const int STATE_SELECT_ISLAND_CONFIRM = 24;
	
	public bool debug = false;
	
	public PauseBooth root;
	
	public MapIsland world1;
	public MapIsland world2;
	public MapIsland world3;
	public MapIsland world4;
	public MapIsland world5;
	public MapIsland home;
	public Transform world;
	
	/// <summary>
	/// Island currently highlighted; OnRegister sets it from the loaded level only while it is
	/// null, so it is kept across later shows.
	/// </summary>
	private MapIsland mSelectedIsland;

	#region Cloud Fade Out
		/// <summary>
		/// Material shared by the clouds being revealed while StepFadeOutCloud fades it; cleared
		/// when the fade ends or on the next OnRegister.
		/// </summary>
		private Material mCloudMaterial = null;
	#endregion
	
	/// <summary>
	/// Maps 0..4 to world1..world5 and 5 to home; any other index gives null.
	/// </summary>
	public MapIsland GetIsland(int index)
	{
		switch(index)
		{
			case 0: return world1;
			case 1: return world2;
			case 2: return world3;
			case 3: return world4;
			case 4: return world5;
			case 5: return home;
		}
		return null;
	}
	
	#region Level Information
		public UILabel levelLabel;
		
		public GameObject coinFound;
		public GameObject coinBlack;
		
		public GameObject costumeFound;
		public GameObject costumeBlack;
		
		public GameObject artifactFound;
		public GameObject artifactBlack;
		
		public GameObject friendFound;
		public GameObject friendBlack;
		
		public GameObject itemSlot;
		
		public ConfirmBooth confirmBooth;
		
		public Curtain curtain;
	#endregion
	
	#region Fast Button Repeat
		/// <summary>
		/// Direction being held, how many repeats it has made, and the real seconds left before the
		/// next repeat.
		/// </summary>
		private int mLastButtonKey = 0;
		private int mLastButtonCounter = 0;
		private float mLastButtonTimer = 0;
	#endregion
	
	#region Level Booth
		/// <summary>
		/// Levels the selected chapter has (8, 2 for chapter 5, 1 for home) and how many of them,
		/// counted from the first, can be picked; both are filled by
		/// ReloadSelectedIslandInformation.
		/// </summary>
		private int mTotalChapterLevels;
		private int mTotalUnlockChapterLevels;
		
		/// <summary>
		/// Needs at least eight entries, since the chapter cases fill indexes 0..7.
		/// </summary>
		public MapLevelIcon[] levelIcons;
		public Transform levelBooth;
	#endregion
	
	/// <summary>
	/// Prepares the booth on every show: hides the level strip, re-registers the islands, picks the
	/// starting island on first use, and marks which islands are unlocked.
	/// </summary>
	public void OnRegister()
	{
		if(mCloudMaterial != null)
		{
			mCloudMaterial = null; //Material does not need deleting
		}
		
		ResetRepeatButton();
		SMMTools.SetActive(levelBooth.gameObject, false);
		for(int i = 0; i < TOTAL_ISLANDS; i++)
		{
			MapIsland e = GetIsland(i);
			e.OnRegister();
		}
		
		// Chapter keys are assigned only on this first pass; later calls rely on them still being
		// set.
		if(mSelectedIsland == null)
		{
			//determine which island you should select based on current level
			string levelName = Application.loadedLevelName;
			int levelKey = SoManyMe.Level.GetLevelKey(levelName);
			// With no level key for the loaded scene, key 61 is used instead.
			if(levelKey <= 0) levelKey = 61;
			
			world1.chapterKey = SoManyMe.Level.CHAPTER_1;
			world2.chapterKey = SoManyMe.Level.CHAPTER_2;
			world3.chapterKey = SoManyMe.Level.CHAPTER_3;
			world4.chapterKey = SoManyMe.Level.CHAPTER_4;
			world5.chapterKey = SoManyMe.Level.CHAPTER_5;
			home.chapterKey = SoManyMe.Level.CHAPTER_HOME;
			
			int chapterKey = SoManyMe.Level.GetChapterKey(levelKey);
			
			// Falls back to home when no island's chapter matches the loaded level.
			MapIsland selectIsland = home; //default select home MapIsland
			for(int i = 0; i < TOTAL_ISLANDS; i++)
			{
				MapIsland e = GetIsland(i);
				if(e.chapterKey == chapterKey)
				{
					selectIsland = e;
					break;
				}
			}
			
			mSelectedIsland = selectIsland;
		}
		
		for(int i = 0; i < TOTAL_ISLANDS; i++)
		{
			MapIsland e = GetIsland(i);
			e.SetDelegate(this);
			
			// hasUnlocked is only ever set true in this method, never cleared.
			if(HasUnlockedChapter(e.chapterKey))
			{
				e.hasUnlocked = true;
			}
			
			if(e.cloud != null)
			{
				// A chapter already marked read has had its reveal played, so its cloud jumps
				// straight to the cleared state instead of animating.
				if(SoManyMe.Preference.profile.HasReadChapter(e.chapterKey)) //already unlocked
				{
					e.hasUnlocked = true;
					//revealed, so skip the cloud to speek
					e.cloud.WarpToState(1);
				}
			}
		}
	}
	
	/// <summary>
	/// Eases obj toward the target: each frame it lerps from the current position by a growing
	/// fraction, and it lands exactly on the target once timer reaches sec. Dividing deltaTime by
	/// timeScale turns it into real seconds, so a lowered timeScale does not slow the move.
	/// </summary>
	private IEnumerator StepMove(Transform obj, Vector3 localPosition, float sec)
	{
		float timer = 0;
		while(true)
		{
			timer += Time.deltaTime / Time.timeScale;
			float progress = Mathf.Clamp01(timer / sec);
			obj.localPosition = Vector3.Lerp(obj.localPosition, localPosition, progress);
			if(progress >= 1.0f) break;
			yield return null;
		}
	}
	
	/// <summary>
	/// The selection loop it starts has no exit of its own; the returned handle belongs to that
	/// loop.
	/// </summary>
	public Coroutine ShowMapBooth()
	{
		OnRegister();
		mState = STATE_IDLE;
		SMMTools.SetActive(gameObject, true);
		return StartCoroutine(StepShowMapBooth());
	}
	
	/// <summary>
	/// Starts the reveal for each unlocked island whose cloud is not yet cleared and marks that
	/// chapter read, then commits the profile once if anything changed.
	/// </summary>
	private void RevealNewIslands()
	{
		bool revealed = false;
		Material targetMaterial = null;
		for(int i = 0; i < TOTAL_ISLANDS; i++)
		{
			MapIsland e = GetIsland(i);
			if(e.hasUnlocked == false) //not available
			{
				continue;
			}
			
			if(e.cloud == null) //no cloud to reveal
			{
				continue;
			}
			
			if(e.cloud.value >= 1.0f) //checks if already revealed
			{
				continue;
			}
			
			int chapterKey = e.chapterKey;
			// Moves the cloud particles to their cleared layout over 50 real seconds, alongside
			// the alpha fade started below.
			e.cloud.LerpToState(1, 50);
			
			if(targetMaterial == null)
			{
				// Renderer.material gives this renderer its own material instance. That instance
				// is then assigned to every revealing cloud's renderers, so one fade coroutine
				// fades them all together.
				targetMaterial = e.cloud.renderers[0].material;
			}
			
			for(int j = e.cloud.renderers.Length-1; j >= 0; j--)
			{
				e.cloud.renderers[j].sharedMaterial = targetMaterial;
			}
			
			SoManyMe.Preference.profile.SetReadChapter(chapterKey, true);
			
			revealed = true;
		}
		
		//Commit
		if(revealed)
		{
			SoManyMe.Preference.profile.Commit();
		}
		
		if(targetMaterial != null)
		{
			mCloudMaterial = targetMaterial;
			StartCoroutine(StepFadeOutCloud(targetMaterial));
		}
	}
	
	/// <summary>
	/// Fades the shared material's _Color alpha from 1 to 0 over 24 real seconds, easing from the
	/// current colour each frame the same way StepMove does.
	/// </summary>
	private IEnumerator StepFadeOutCloud(Material m)
	{
		Color inColor = Color.white;
		Color outColor = new Color(1,1,1,0);
		float timer = 0;
		while(true)
		{
			timer += Time.deltaTime / Time.timeScale;
			float progress = Mathf.Clamp01(timer / 24);
			inColor = Color.Lerp(inColor, outColor, progress);
			m.SetColor("_Color", inColor);
			
			if(progress >= 1.0f) break;
			yield return null;
		}
		
		if(mCloudMaterial != null)
		{
			mCloudMaterial = null; //Material no need deleting
		}
	}
	
	/// <summary>
	/// Highlights island and clears the highlight on the other five.
	/// </summary>
	private void SelectIsland(MapIsland island)
	{
		mSelectedIsland = island;
		
		for(int i = 0; i < TOTAL_ISLANDS; i++)
		{
			MapIsland e = GetIsland(i);
			e.SetSelected(e == mSelectedIsland);
		}
	}
	
	/// <summary>
	/// Slides the world to its shown position over 0.3 s, then starts any cloud reveals.
	/// </summary>
	private IEnumerator StepShowWorld()
	{
		yield return StartCoroutine(StepMove(world, new Vector3(0, 80, -6), 0.3f));
		RevealNewIslands();
	}
	
	private int mState = STATE_IDLE;
	
	/// <summary>
	/// mSelectedLevelIndex indexes levelIcons; mClickedIsland is set by OnClickMapIsland and
	/// consumed by the loop; mLastMousePoint is shared by both hover callbacks.
	/// </summary>
	int mSelectedLevelIndex = 0;
	bool mClickedIsland = false;
	Vector3 mLastMousePoint;
	
	/// <summary>
	/// Runs once per frame until a level is loaded and acts on the state in mState. The delegate
	/// callbacks only change fields, so every mouse and gamepad choice is carried out here.
	/// </summary>
	private IEnumerator StepShowMapBooth()
	{
		RevealNewIslands();
		root.screenLabel.text = Localized.Text("Chapter Select");
		root.keysLabel.text = Bridge.ToNGUIText(Localized.Text("[button:accept] SELECT   [button:cancel] EXIT"));
		while(true)
		{
			// STATE IDLE
			if(mState == STATE_IDLE)
			{
				// A click from idle passes through here. Because continue skips the frame yield
				// and the flag stays set, the island branch below then opens the clicked island's
				// levels in the same frame.
				if(mClickedIsland) //after OnClickMapIsland
				{
					mState = STATE_SELECT_ISLAND;
					root.OnEnterBooth();
					continue;
				}
				
			// STATE SELECT ISLAND
			}else if(mState == STATE_SELECT_ISLAND)
			{
				if(GamePad.GetButtonDown(GamePad.BUTTON_CANCEL))
				{
					UISound.Instance.UICancel();
					// Waits one frame before handing control back to root.
					yield return null;
					root.OnExitBooth();
					mState = STATE_IDLE;
					continue;
				}else
				if(GamePad.GetButtonDown(GamePad.BUTTON_ACCEPT) || mClickedIsland)
				{
					UISound.Instance.UIOk();
					mClickedIsland = false;
					
					ReloadSelectedIslandInformation();
					// With at most one pickable level the strip is skipped, and the confirm dialog
					// asks about that level directly.
					if(mTotalUnlockChapterLevels <= 1) //no need for level booth since its the first level
					{
						mState = STATE_SELECT_ISLAND_CONFIRM;
						root.screenLabel.text = SoManyMe.Level.GetLevelName(levelIcons[mSelectedLevelIndex].levelKey);
					}else
					{
						UISound.Instance.GlobeConfirm();
						root.screenLabel.text = Localized.Text("Level Select");
						ShowLevelBooth();
						mState = STATE_SELECT_LEVEL;
						root.screenLabel.text = SoManyMe.Level.GetChapterName(mSelectedIsland.chapterKey);
					}
					
				}else
				if(GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, 0) < -0.2f)
				{
					// Tries the direct neighbour first, then the alternate link, skipping any
					// locked island.
					if(mSelectedIsland.left != null && mSelectedIsland.left.hasUnlocked)
					{
						UISound.Instance.UIMove();
						SelectIsland(mSelectedIsland.left);
						root.screenLabel.text = SoManyMe.Level.GetChapterName(mSelectedIsland.chapterKey);
					}else
					if(mSelectedIsland.left2 != null && mSelectedIsland.left2.hasUnlocked)
					{
						UISound.Instance.UIMove();
						SelectIsland(mSelectedIsland.left2);
						root.screenLabel.text = SoManyMe.Level.GetChapterName(mSelectedIsland.chapterKey);
					}
					// Holds here while the direction stays pressed. When the repeat delay runs out
					// the loop moves again on its next pass, and releasing the direction ends the
					// wait at once.
					while(IsJustPressingRepeatButton(BUTTON_LEFT, Time.deltaTime))
					{
						yield return null;
					}
				}else
				if(GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, 0) > 0.2f)
				{
					if(mSelectedIsland.right != null && mSelectedIsland.right.hasUnlocked)
					{
						UISound.Instance.UIMove();
						SelectIsland(mSelectedIsland.right);
						root.screenLabel.text = SoManyMe.Level.GetChapterName(mSelectedIsland.chapterKey);
					}else
					if(mSelectedIsland.right2 != null && mSelectedIsland.right2.hasUnlocked)
					{
						UISound.Instance.UIMove();
						SelectIsland(mSelectedIsland.right2);
						root.screenLabel.text = SoManyMe.Level.GetChapterName(mSelectedIsland.chapterKey);
					}
					while(IsJustPressingRepeatButton(BUTTON_RIGHT, Time.deltaTime))
					{
						yield return null;
					}
				}else
				if(GamePad.GetAxis(GamePad.AXIS_VERTICAL, 0) > 0.2f)
				{
					if(mSelectedIsland.top != null && mSelectedIsland.top.hasUnlocked)
					{
						UISound.Instance.UIMove();
						SelectIsland(mSelectedIsland.top);
						root.screenLabel.text = SoManyMe.Level.GetChapterName(mSelectedIsland.chapterKey);
					}else
					if(mSelectedIsland.top2 != null && mSelectedIsland.top2.hasUnlocked)
					{
						UISound.Instance.UIMove();
						SelectIsland(mSelectedIsland.top2);
						root.screenLabel.text = SoManyMe.Level.GetChapterName(mSelectedIsland.chapterKey);
					}
					while(IsJustPressingRepeatButton(BUTTON_UP, Time.deltaTime))
					{
						yield return null;
					}
				}else
				if(GamePad.GetAxis(GamePad.AXIS_VERTICAL, 0) < -0.2f)
				{
					if(mSelectedIsland.bottom != null && mSelectedIsland.bottom.hasUnlocked)
					{
						UISound.Instance.UIMove();
						SelectIsland(mSelectedIsland.bottom);
						root.screenLabel.text = SoManyMe.Level.GetChapterName(mSelectedIsland.chapterKey);
					}else
					if(mSelectedIsland.bottom2 != null && mSelectedIsland.bottom2.hasUnlocked)
					{
						UISound.Instance.UIMove();
						SelectIsland(mSelectedIsland.bottom2);
						root.screenLabel.text = SoManyMe.Level.GetChapterName(mSelectedIsland.chapterKey);
					}
					while(IsJustPressingRepeatButton(BUTTON_DOWN, Time.deltaTime))
					{
						yield return null;
					}
				}
				
			// STATE SELECT LEVEL
			}else if(mState == STATE_SELECT_LEVEL)
			{
				// Left-clicking where no UI element is under the pointer backs out like cancel.
				if(Input.GetMouseButton(0) && UICamera.hoveredObject == null)
				{
					UISound.Instance.UICancel();
					// Reselecting restores the island highlight that ShowLevelBooth cleared.
					SelectIsland(mSelectedIsland);
					StartCoroutine(StepHideLevelBooth());
					mState = STATE_SELECT_ISLAND;
					root.screenLabel.text = SoManyMe.Level.GetChapterName(mSelectedIsland.chapterKey);
				}else
				if(GamePad.GetButtonDown(GamePad.BUTTON_ACCEPT))
				{
					UISound.Instance.UIOk();
					mState = STATE_SELECT_LEVEL_CONFIRM;
				}else
				if(GamePad.GetButtonDown(GamePad.BUTTON_CANCEL))
				{
					UISound.Instance.UICancel();
					SelectIsland(mSelectedIsland);
					StartCoroutine(StepHideLevelBooth());
					mState = STATE_SELECT_ISLAND;
					root.screenLabel.text = SoManyMe.Level.GetChapterName(mSelectedIsland.chapterKey);
				}else
				if(GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, 0) < -0.2f)
				{
					if(mSelectedLevelIndex > 0)
					{
						UISound.Instance.UIMove();
						SelectLevelIconByIndex(mSelectedLevelIndex-1);
					}
					while(IsJustPressingRepeatButton(BUTTON_LEFT, Time.deltaTime))
					{
						yield return null;
					}
				}else
				if(GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, 0) > 0.2f)
				{
					// Only the first mTotalUnlockChapterLevels icons can be selected.
					if(mSelectedLevelIndex+1 < mTotalUnlockChapterLevels)
					{
						UISound.Instance.UIMove();
						SelectLevelIconByIndex(mSelectedLevelIndex+1);
					}
					while(IsJustPressingRepeatButton(BUTTON_RIGHT, Time.deltaTime))
					{
						yield return null;
					}
				}else
				{
					// Wheel down moves right and wheel up moves left, one step for each frame the
					// wheel reports movement.
					float mouseScroll = Input.GetAxisRaw("Mouse ScrollWheel");
					if(mouseScroll < 0.0f)
					{
						if(mSelectedLevelIndex+1 < mTotalUnlockChapterLevels)
						{
							UISound.Instance.UIMove();
							SelectLevelIconByIndex(mSelectedLevelIndex+1);
						}
					}else
					if(mouseScroll > 0.0f)
					{
						if(mSelectedLevelIndex > 0)
						{
							UISound.Instance.UIMove();
							SelectLevelIconByIndex(mSelectedLevelIndex-1);
						}
					}
				}
				
			// STATE SELECT LEVEL CONFIRM and STATE SELECT ISLAND CONFIRM
			}else if(mState == STATE_SELECT_LEVEL_CONFIRM || mState == STATE_SELECT_ISLAND_CONFIRM)
			{
				// In island confirm this is the single pickable level found by
				// ReloadSelectedIslandInformation.
				int levelKey = levelIcons[mSelectedLevelIndex].levelKey;
				
				string question;
				if(levelKey == SoManyMe.Level.LVL_HOME)
					question = string.Format(Localized.Text("Visit {0}?"), SoManyMe.Level.GetLevelName(levelKey));
				else
					question = string.Format(Localized.Text("Play {0}?"), SoManyMe.Level.GetLevelName(levelKey));
				
				yield return confirmBooth.ShowConfirm(
					question,
					Localized.Text("Go!", "Play Level? - Confirm"), Localized.Text("Cancel", "Play Level? - Cancel"),
					true
				);
				
				if(confirmBooth.resultValue)
			    {
					UISound.Instance.WarpLevel();
					World.current.ExitPause();
					
					// A higher depth makes the curtain camera render after cameras with lower
					// depth, so the fade covers the map.
					World.current.curtain.curtainCamera.depth = 90;
					yield return World.current.curtain.FadeTo(1, 0.3f);
					
			        World.current.LoadLevel(SoManyMe.Level.GetResourceName(levelKey));
					// Keeps the loop from resuming while the level loads.
					yield return new WaitForSeconds(100);
			    }else
				{
					// Declining returns to the state the dialog was opened from.
					if(mState == STATE_SELECT_LEVEL_CONFIRM)
					{
						mState = STATE_SELECT_LEVEL;
					}else
					if(mState == STATE_SELECT_ISLAND_CONFIRM)
					{
						mState = STATE_SELECT_ISLAND;
					}
				}
			}
			
			yield return null;
		}
	}
	
	private void ResetRepeatButton()
	{
		mLastButtonKey = 0;
	}
	
	/// <summary>
	/// Called each frame while the caller waits after a move. Returns false when the direction is
	/// released, which also resets tracking, or when the repeat delay expires, which lets the
	/// caller move again; otherwise returns true. The delays are 0.4 s after the first move, 0.1 s
	/// for the next three repeats, then 0.05 s, so holding right moves at about 0, 0.4, 0.5, 0.6,
	/// 0.7 and 0.75 s, and then every 0.05 s.
	/// </summary>
	private bool IsJustPressingRepeatButton(int buttonKey, float dt)
	{
		switch(buttonKey)
		{
			case BUTTON_UP:
			{
				if(GamePad.GetAxis(GamePad.AXIS_VERTICAL, 0) > 0.2f)
				{
				}else
				{
					ResetRepeatButton();
					return false;
				}
				break;
			}
			case BUTTON_DOWN:
			{
				if(GamePad.GetAxis(GamePad.AXIS_VERTICAL, 0) < -0.2f)
				{
				}else
				{
					ResetRepeatButton();
					return false;
				}
				break;
			}
			case BUTTON_RIGHT:
			{
				if(GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, 0) > 0.2f)
				{
				}else
				{
					ResetRepeatButton();
					return false;
				}
				break;
			}
			case BUTTON_LEFT:
			{
				if(GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, 0) < -0.2f)
				{
				}else
				{
					ResetRepeatButton();
					return false;
				}
				break;
			}
		}
		
		if(mLastButtonKey != buttonKey)
		{
			mLastButtonKey = buttonKey;
			mLastButtonCounter = 1;
			mLastButtonTimer = 0.4f;
			return true;
		}else
		{
			// Dividing by timeScale makes the delays count in real seconds.
			mLastButtonTimer -= dt / Time.timeScale;
			if(mLastButtonTimer <= 0)
			{
				mLastButtonCounter ++;
				if(mLastButtonCounter > 4)
				{
					mLastButtonTimer = 0.05f;
				}else
				{
					mLastButtonTimer = 0.1f;
				}
				return false;
			}
			return true;
		}
	}
	
	/// <summary>
	/// Home and chapter 5 check their own specific levels. Any other chapter counts as unlocked if
	/// any of the eight level keys right after its chapter key is unlocked: chapter key K checks
	/// K+1 through K+8.
	/// </summary>
	public bool HasUnlockedChapter(int chapterKey)
	{
		int k_totalLevelChapter = 8;
		switch(chapterKey)
		{
			case SoManyMe.Level.CHAPTER_HOME: //home island
			{
				return SoManyMe.Preference.profile.HasUnlockedLevel(SoManyMe.Level.LVL_HOME);
			}
			case SoManyMe.Level.CHAPTER_5: //crystal rock island
			{
				return SoManyMe.Preference.profile.HasUnlockedLevel(SoManyMe.Level.LVL_5_1) || SoManyMe.Preference.profile.HasUnlockedLevel(SoManyMe.Level.LVL_5_8);
			}
			default:
			{
				int levelKey = chapterKey;
				for(int i = 1; i <= k_totalLevelChapter; i++)
				{
					levelKey++;
					if(SoManyMe.Preference.profile.HasUnlockedLevel(levelKey))
					{
						return true;
					}
				}
				break;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Fills the level icons for the selected island's chapter, then computes the level counts and
	/// the starting index.
	/// </summary>
	private void ReloadSelectedIslandInformation()
	{
		int chapterKey = mSelectedIsland.chapterKey;
		
		mTotalChapterLevels = 8;
		mTotalUnlockChapterLevels = 0;
		switch(chapterKey)
		{
			case SoManyMe.Level.CHAPTER_HOME: //home island
			{
				mTotalChapterLevels = 1;
				
				levelIcons[0].levelKey = SoManyMe.Level.LVL_HOME;
					
				break;
			}
			case SoManyMe.Level.CHAPTER_1: //grass hills
			{
				mTotalChapterLevels = 8;
				
				levelIcons[0].levelKey = SoManyMe.Level.LVL_1_1;
				levelIcons[1].levelKey = SoManyMe.Level.LVL_1_2;
				levelIcons[2].levelKey = SoManyMe.Level.LVL_1_3;
				levelIcons[3].levelKey = SoManyMe.Level.LVL_1_4;
				levelIcons[4].levelKey = SoManyMe.Level.LVL_1_5;
				levelIcons[5].levelKey = SoManyMe.Level.LVL_1_6;
				levelIcons[6].levelKey = SoManyMe.Level.LVL_1_7;
				levelIcons[7].levelKey = SoManyMe.Level.LVL_1_8;
				
				break;
			}
			case SoManyMe.Level.CHAPTER_2: //volcano
			{
				mTotalChapterLevels = 8;
				
				levelIcons[0].levelKey = SoManyMe.Level.LVL_2_1;
				levelIcons[1].levelKey = SoManyMe.Level.LVL_2_2;
				levelIcons[2].levelKey = SoManyMe.Level.LVL_2_3;
				levelIcons[3].levelKey = SoManyMe.Level.LVL_2_4;
				levelIcons[4].levelKey = SoManyMe.Level.LVL_2_5;
				levelIcons[5].levelKey = SoManyMe.Level.LVL_2_6;
				levelIcons[6].levelKey = SoManyMe.Level.LVL_2_7;
				levelIcons[7].levelKey = SoManyMe.Level.LVL_2_8;
				
				break;
			}
			case SoManyMe.Level.CHAPTER_3: //candy mountain
			{
				mTotalChapterLevels = 8;
				
				levelIcons[0].levelKey = SoManyMe.Level.LVL_3_1;
				levelIcons[1].levelKey = SoManyMe.Level.LVL_3_2;
				levelIcons[2].levelKey = SoManyMe.Level.LVL_3_3;
				levelIcons[3].levelKey = SoManyMe.Level.LVL_3_4;
				levelIcons[4].levelKey = SoManyMe.Level.LVL_3_5;
				levelIcons[5].levelKey = SoManyMe.Level.LVL_3_6;
				levelIcons[6].levelKey = SoManyMe.Level.LVL_3_7;
				levelIcons[7].levelKey = SoManyMe.Level.LVL_3_8;
				
				break;
			}
			case SoManyMe.Level.CHAPTER_4: //lava castle
			{
				mTotalChapterLevels = 8;
				
				levelIcons[0].levelKey = SoManyMe.Level.LVL_4_1;
				levelIcons[1].levelKey = SoManyMe.Level.LVL_4_2;
				levelIcons[2].levelKey = SoManyMe.Level.LVL_4_3;
				levelIcons[3].levelKey = SoManyMe.Level.LVL_4_4;
				levelIcons[4].levelKey = SoManyMe.Level.LVL_4_5;
				levelIcons[5].levelKey = SoManyMe.Level.LVL_4_6;
				levelIcons[6].levelKey = SoManyMe.Level.LVL_4_7;
				levelIcons[7].levelKey = SoManyMe.Level.LVL_4_8;
				
				break;
			}
			case SoManyMe.Level.CHAPTER_5: //butterfruit isle
			{
				mTotalChapterLevels = 2;
				
				levelIcons[0].levelKey = SoManyMe.Level.LVL_5_1;
				levelIcons[1].levelKey = SoManyMe.Level.LVL_5_8;
				
				break;
			}
		}
		
		//setup butterfruit boss icon
		if(chapterKey == SoManyMe.Level.CHAPTER_5)
		{
			// The second icon gets a different sprite for chapter 5, whose second level is
			// LVL_5_8; every other chapter resets it.
			levelIcons[1].sprite.spriteName = "mapicon8";
		}else
		{
			levelIcons[1].sprite.spriteName = "mapicon1";
		}
		
		int totalUnlockChapterLevels = 0;
		for(int i = 0; i < mTotalChapterLevels; i++)
		{
			int levelKey = levelIcons[i].levelKey;
			if(SoManyMe.Preference.profile.HasUnlockedLevel(levelKey))
			{
				// Counts up to the last unlocked level, so gaps are included: with only levels 1,
				// 2 and 4 unlocked the count is 4.
				totalUnlockChapterLevels = i + 1;
			}
		}
		
		//Atleast show one level, could be secret/locked level doesn't matter
		mTotalUnlockChapterLevels = totalUnlockChapterLevels;
		
		if(mTotalUnlockChapterLevels <= 0)
		{
			mTotalUnlockChapterLevels = 1;
		}

		mSelectedLevelIndex = 0;
		
		//Select the currently level
		string levelName = Application.loadedLevelName;
		int currentLevelKey = SoManyMe.Level.GetLevelKey(levelName);
		
		for(int i = 0; i < levelIcons.Length; i++)
		{
			MapLevelIcon e = levelIcons[i];
			e.SetDelegate(this);
			e.buttonTag = i;
			
			
			if(i < mTotalChapterLevels)
			{
				// The loaded level becomes the starting selection if it belongs to this chapter;
				// otherwise the selection stays at index 0.
				if(currentLevelKey == e.levelKey)
				{
					mSelectedLevelIndex = i;
				}
				
				// Icons past the chapter count are not updated here; ShowLevelBooth hides them.
				e.SetUnlocked(i < mTotalUnlockChapterLevels);
			}
		}
		
	}

	/// <summary>
	/// Starts the strip off-screen at y -1000 and slides it to y -200 over 0.3 s.
	/// </summary>
	private void ShowLevelBooth()
	{
		DeselectAllIslands();
		
		levelBooth.localPosition = new Vector3(0, -1000.0f, 0.0f);
		SMMTools.SetActive(levelBooth.gameObject, true);
		
		for(int i = 0; i < levelIcons.Length; i++)
		{
			levelIcons[i].OnRegister();
		}
		
		StartCoroutine(StepMove(levelBooth, new Vector3(0, -200.0f), 0.3f));
		
		// Centres the used icons on x 0. With 8 levels the start is -490, giving -490, -350, ...,
		// 490; with 2 levels the icons sit at -70 and 70; with 1 level the icon sits at 0.
		float startPosition = -(mTotalChapterLevels - 1) * LEVEL_BUTTON_WIDTH / 2;
		
		for(int i = 0; i < levelIcons.Length; i++)
		{
			MapLevelIcon e = levelIcons[i];
			if(i < mTotalChapterLevels)
			{
				e.body.localPosition = new Vector3(startPosition, 0.0f, 0.0f);
				startPosition += LEVEL_BUTTON_WIDTH;
				SMMTools.SetActive(e.gameObject, true);
				e.ReloadScaleAndColor(false);
			}else
			{
				SMMTools.SetActive(e.gameObject, false);
			}
		}
		
		SelectLevelIconByIndex(mSelectedLevelIndex);
	}
	
	/// <summary>
	/// Highlights one icon, shows its level name, and sets the collectible indicators for that
	/// level.
	/// </summary>
	private void SelectLevelIconByIndex(int index)
	{
		mSelectedLevelIndex = index;
		
		for(int i = levelIcons.Length-1; i >= 0; i--)
		{
			MapLevelIcon e = levelIcons[i];
			e.SetSelected(i == index);
		}
		
		int levelKey = levelIcons[mSelectedLevelIndex].levelKey;
		levelLabel.text = SoManyMe.Level.GetLevelName(levelKey);
		
		if(!SoManyMe.Level.ShowPauseItemSlot(levelKey))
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
		}else
		{
			int artifactKey = SoManyMe.Level.GetArtifactKey(levelKey);
			
			int costumeKey = SoManyMe.Level.GetCostumeKey(levelKey, 0);
			
			int totalCoins = SoManyMe.Level.GetTotalCoins(levelKey);
			int totalFriends = SoManyMe.Level.GetTotalFriends(levelKey);
			
			// An artifact takes the coin indicator's place: coins are hidden whenever the level
			// has an artifact.
			if(artifactKey > 0) //Artifact Stuff
			{
				SMMTools.SetActive(coinFound, false);
				SMMTools.SetActive(coinBlack, false);
				
				// The low 10 bits of the artifact key are passed as the artifact id, and the bits
				// above them give the item type; both found branches show the same icon.
				bool hasAcquiredCostume = (SoManyMe.Preference.profile.GetArtifactStatus(artifactKey & 1023) & SoManyMe.Artifact.ACQUIRED) > 0;
				int itemType = artifactKey >> 10;
				if(hasAcquiredCostume)
				{
					SMMTools.SetActive(artifactBlack, false);
					if(itemType == 1 || itemType == 2)
					{
						SMMTools.SetActive(artifactFound, true);
					}else
					{
						Debug.LogWarning("Not Implemented!");
						SMMTools.SetActive(artifactFound, true);
					}
				}else
				{
					SMMTools.SetActive(artifactBlack, true);
					SMMTools.SetActive(artifactFound, false);
				}
			}else
			if(totalCoins > 0) //Checks if coin is available
			{
				SMMTools.SetActive(artifactBlack, false);
				SMMTools.SetActive(artifactFound, false);
				
				// Shown as found only once all of the level's coins are acquired.
				int acquiredLevelCoins = SoManyMe.Preference.profile.CountAcquiredLevelCoins(levelKey);
				if(acquiredLevelCoins >= totalCoins)
				{
					SMMTools.SetActive(coinBlack, false);
					SMMTools.SetActive(coinFound, true);
				}else
				{
					SMMTools.SetActive(coinBlack, true);
					SMMTools.SetActive(coinFound, false);
				}
			}else
			{
				SMMTools.SetActive(coinBlack, false);
				SMMTools.SetActive(coinFound, false);
				
				SMMTools.SetActive(artifactBlack, false);
				SMMTools.SetActive(artifactFound, false);
			}
			
			//Costume Slot
			if(costumeKey > 0)
			{
				bool hasAcquiredCostume = (SoManyMe.Preference.profile.GetCostumeStatus(costumeKey) & SoManyMe.Costume.IN_INVENTORY) > 0;
				if(hasAcquiredCostume)
				{
					SMMTools.SetActive(costumeFound, true);
					SMMTools.SetActive(costumeBlack, false);
				}else
				{
					SMMTools.SetActive(costumeFound, false);
					SMMTools.SetActive(costumeBlack, true);
				}
			}else
			{
				SMMTools.SetActive(costumeFound, false);
				SMMTools.SetActive(costumeBlack, false);
			}
			
			//Friends
			if(totalFriends > 0)
			{
				int acquiredLevelFriends = SoManyMe.Preference.profile.CountAcquiredLevelFriends(levelKey);
				bool hasAllFriends = acquiredLevelFriends >= totalFriends;
				
				if(hasAllFriends)
				{
					SMMTools.SetActive(friendFound, true);
					SMMTools.SetActive(friendBlack, false);
				}else
				{
					SMMTools.SetActive(friendFound, false);
					SMMTools.SetActive(friendBlack, true);
				}
			}else
			{
				SMMTools.SetActive(friendFound, false);
				SMMTools.SetActive(friendBlack, false);
			}
			
			//show or hide item slot
			SMMTools.SetActive(itemSlot, totalFriends > 0 || totalCoins > 0 || artifactKey > 0 || costumeKey > 0);
		}
	}
	
	private void DeselectAllIslands()
	{
		for(int i = 0; i < TOTAL_ISLANDS; i++)
		{
			MapIsland island = GetIsland(i);
			island.SetSelected(false);
		}
	}
	
	/// <summary>
	/// Slides the strip back off-screen, then deactivates it.
	/// </summary>
	private IEnumerator StepHideLevelBooth()
	{
		yield return StartCoroutine(StepMove(levelBooth, new Vector3(0, -1000.0f), 0.3f));
		// A level booth shown again during the slide-out stays.
		if(mState != STATE_SELECT_LEVEL && mState != STATE_SELECT_LEVEL_CONFIRM)
			SMMTools.SetActive(levelBooth.gameObject, false);
	}
	
	#region MapIslandDelegate
		/// <summary>
		/// Ignores locked islands. Otherwise, in idle or island selection only, it highlights the
		/// island and sets mClickedIsland for the loop to act on.
		/// </summary>
		public void OnClickMapIsland(MapIsland island)
		{
			if(island.hasUnlocked == false)
			{
				return;
			}
			if(mState == STATE_SELECT_ISLAND || mState == STATE_IDLE) //during state select island
			{
				SelectIsland(island);
				mClickedIsland = true;
			}
		}
		
		/// <summary>
		/// Skips calls while the pointer has not moved, so a resting pointer does not take the
		/// highlight back after a gamepad move.
		/// </summary>
		public void OnMouseOverMapIsland(MapIsland island)
		{
			if(mLastMousePoint == Input.mousePosition)
			{
				return;
			}
			mLastMousePoint = Input.mousePosition;
			if(mState == STATE_SELECT_ISLAND || mState == STATE_IDLE) //during state select island
			{
				if(island != mSelectedIsland && island.hasUnlocked)
				{
					SelectIsland(island);
					root.screenLabel.text = SoManyMe.Level.GetChapterName(mSelectedIsland.chapterKey);
				}
			}
		}
	#endregion
	
	#region MapLevelIconDelegate
		/// <summary>
		/// Picks the clicked icon and goes straight to confirm; buttonTag is the icon's index, set
		/// in ReloadSelectedIslandInformation.
		/// </summary>
		public void OnClickMapLevelIcon(MapLevelIcon icon)
		{
			if(mState == STATE_SELECT_LEVEL)
			{
				UISound.Instance.UIOk();
				SelectLevelIconByIndex(icon.buttonTag);
				mState = STATE_SELECT_LEVEL_CONFIRM;
			}
		}
		
		/// <summary>
		/// Uses the same stationary-pointer check as the island hover, sharing mLastMousePoint with
		/// it.
		/// </summary>
		public void OnMouseOverMapLevelIcon(MapLevelIcon icon)
		{
			if(mLastMousePoint == Input.mousePosition)
			{
				return;
			}
			mLastMousePoint = Input.mousePosition;
			
			if(mState == STATE_SELECT_LEVEL)
			{
				if(mSelectedLevelIndex != icon.buttonTag)
				{
					UISound.Instance.UIMove();
					SelectLevelIconByIndex(icon.buttonTag);
				}
			}
		}
	#endregion
	
	/// <summary>
	/// Enters island selection from idle without a click and highlights the current island.
	/// </summary>
	public void Play()
	{
		if(mState == STATE_IDLE)
		{
			mState = STATE_SELECT_ISLAND;
			SelectIsland(mSelectedIsland);
			root.screenLabel.text = SoManyMe.Level.GetChapterName(mSelectedIsland.chapterKey);
		}
	}
	#region Unity Messages
		
		/// <summary>
		/// With debug set, the booth shows itself on start.
		/// </summary>
		void Start()
		{
			if(debug)
			{
				ShowMapBooth();
			}
		}
	#endregion
}
