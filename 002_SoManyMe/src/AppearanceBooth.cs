/*
 * Builds and drives a menu for picking each character's costume. OnRegister fills mCharacters from
 * the world's live characters, or else from the current chapter's roster starting at its leader,
 * and lays the costume buttons out in a grid. ShowAppearanceBooth runs OnRegister and selects the
 * first character. It then starts StepLoadCostumes, which fills in costume keys and icons, and
 * StepShowAppearanceBooth, an endless gamepad and scroll-wheel loop over three states: idle,
 * choosing a character, choosing a costume. Mouse clicks arrive through the delegate callbacks and
 * move between the same states. Wearing an owned costume writes it to the profile, commits,
 * respawns that character's preview and calls Bridge.shared.ReloadCostumes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// Menu pra selecionar roupinha nova
public class AppearanceBooth : MonoBehaviour, CharacterButtonDelegate, CostumeButtonDelegate {
	/// <summary>
	/// mState holds one of these three values; only the click callbacks, Play, ShowAppearanceBooth
	/// and the input loop change it.
	/// </summary>
	public const int STATE_IDLE = 0;
	public const int STATE_SELECT_CHARACTER = 11;
	public const int STATE_SELECT_COSTUME = 12;
	
	/// <summary>
	/// Grid size for the costume buttons; COSTUMES_PER_ROW also bounds left/right and up/down
	/// navigation and sets how many icons StepLoadCostumes spawns per frame.
	/// </summary>
	private const int COSTUMES_PER_ROW = 15;
	private const float COSTUME_BUTTON_WIDTH = 112f;
	private const float COSTUME_BUTTON_HEIGHT = 104f;
	/// <summary>
	/// Keys used only by the repeat tracker, compared with mLastButtonKey, where 0 means no
	/// direction is being repeated.
	/// </summary>
	private const int BUTTON_LEFT = 51;
	private const int BUTTON_RIGHT = 52;
	private const int BUTTON_UP = 53;
	private const int BUTTON_DOWN = 54;
	
	public bool debug = false;
	public PauseBooth root;
	public CharacterCursor characterCursor;

	/// <summary>
	/// Created with 8 on the first OnRegister only, then reused for every character preview.
	/// </summary>
	CostumePool mCostumePool;
	public CharacterButton[] characterButtons;
	public CostumeButton[] costumeButtons;

	/// <summary>
	/// Character keys in on-screen order; an index into this list equals a CharacterButton's
	/// buttonTag and mSelectedCharacterIndex.
	/// </summary>
	List<int> mCharacters;
	
	int mState = STATE_IDLE;
	/// <summary>
	/// -1 means nothing selected; SelectCharacterButton ignores the current index, so resetting to
	/// -1 makes the next call refresh the label and highlight.
	/// </summary>
	int mSelectedCharacterIndex = -1;
	int mSelectedCostumeIndex = -1;
	
	public UILabel characterLabel;
	/// <summary>
	/// Repeat-tracker state, shared by IsJustPressingRepeatButton and ResetRepeatButton.
	/// </summary>
	int mLastButtonKey;
	int mLastButtonCounter;
	float mLastButtonTimer;

	public void OnRegister() {
		ResetRepeatButton();
		characterCursor.OnRegister();
		
		if (mCharacters == null) {
			mCharacters = new List<int>();
			mCostumePool = new CostumePool(8);
		}
		mCharacters.Clear();
		
		int charactersCount = 0;
		int charactersPerPage = characterButtons.Length;
		// Live world characters take priority, capped to the number of character buttons.
		if (World.current.fargo != null && World.current.mFargos.Count > 0) {
			charactersCount = World.current.mFargos.Count;
			if (charactersCount > charactersPerPage) {
				charactersCount = charactersPerPage;
			}
			for (int i = 0; i < charactersCount; i++) {
				Fargo fargo = World.current.mFargos[i];
				mCharacters.Add(fargo.characterKey);
			}
		} else {
			string levelName = Application.loadedLevelName;
			int levelKey = SoManyMe.Level.GetLevelKey(levelName);
			int chapterKey = SoManyMe.Level.GetChapterKey(levelKey);
			// Fallback roster: one more than the chapter's acquired friends, capped to the button
			// count.
			charactersCount = SoManyMe.Preference.profile.CountAcquiredChapterFriends(chapterKey) + 1;
			if (charactersCount > charactersPerPage) {
				charactersCount = charactersPerPage;
			}
			int leader = SoManyMe.Preference.profile.GetChapterLeader(chapterKey);

			for (int n = 0; n < charactersCount; n++) {
					// Rotates the roster so the leader comes first, e.g. leader 2 with 3
					// characters visits chapter indices 2, 0, 1; the modulo uses the capped count.
					int i = (leader + n) % charactersCount;
					int chapterCharacter = SoManyMe.Level.GetChapterCharacter(chapterKey, i);
					mCharacters.Add(chapterCharacter);
			}
		}

		for (int i=0; i<charactersCount; i++) {
			int characterKey = mCharacters[i];
			int costumeKey = SoManyMe.Preference.profile.GetCharacterCostume(characterKey);
			
			CharacterButton characterButton = characterButtons[i];
			// The tag lets OnClickCharacterButton map a click back to an index into mCharacters.
			characterButton.buttonTag = i;
			characterButton.OnRegister();
			characterButton.SetDelegate(this);
			characterButton.SpawnCostume(costumeKey, mCostumePool);
			
			SMMTools.SetActive(characterButton.gameObject, true);
		}

		// Buttons beyond the roster are hidden, not destroyed.
		for (int i=charactersCount; i<charactersPerPage; i++) {
			SMMTools.SetActive(characterButtons[i].gameObject, false);
		}

		mSelectedCharacterIndex = -1;
		
		// Puts DAVE in the inventory if it is missing, because SelectCostume falls back to DAVE
		// for keys of 0 or below.
		if ((SoManyMe.Preference.profile.GetCostumeStatus(SoManyMe.Costume.DAVE) & SoManyMe.Costume.IN_INVENTORY) <= 0) {
			SoManyMe.Preference.profile.SetCostumeStatus(SoManyMe.Costume.DAVE, SoManyMe.Costume.IN_INVENTORY);
			SoManyMe.Preference.profile.Commit();
		}
		
		// Rows start at x = -784 and advance 112 per button, so 15 buttons span -784 to 784; e.g.
		// index 16 lands in row 1, column 1 at (-672, -144).
		float x = -1568f;
		x /= 2f;
		int totalCostumes = SoManyMe.Costume.GetTotalPauseCostumes();
		float ox = x;
		float oy = -120f / 3f;
		int row = 0;
		int column = 0;
		int costumeButtonsLength = costumeButtons.Length;
		// costumeButtons must hold at least as many entries as there are pause costumes, or this
		// indexing throws.
		for (int i=0; i<totalCostumes; i++) {
			int costumeKey = SoManyMe.Costume.GetPauseCostumeKey(i);
			
			CostumeButton costumeButton = costumeButtons[i];
			costumeButton.buttonTag = i;
			costumeButton.row = row;
			costumeButton.column = column;
			costumeButton.SetDelegate(this);
			
			SMMTools.SetActive(costumeButton.gameObject, true);

			costumeButton.body.localPosition = new Vector3(ox, oy, 0f);
			column++;
			if (column >= COSTUMES_PER_ROW) {
				column = 0;
				row++;
				oy -= COSTUME_BUTTON_HEIGHT;
				ox = x;
			} else {
				ox += COSTUME_BUTTON_WIDTH;
			}
		}

		for (int i=totalCostumes; i<costumeButtonsLength; i++) {
			SMMTools.SetActive(costumeButtons[i].gameObject, false);
		}
	}

	/// <summary>
	/// Everything before the first yield (at i = 0 of the second loop) runs inside StartCoroutine,
	/// so costume keys are set as soon as ShowAppearanceBooth starts this.
	/// </summary>
	IEnumerator StepLoadCostumes() {
	
		int totalCostumes = SoManyMe.Costume.GetTotalPauseCostumes();
		bool hasChanged = false;

		for (int i=0; i<totalCostumes; i++) {
			int costumeKey = SoManyMe.Costume.GetPauseCostumeKey(i);
			CostumeButton button = costumeButtons[i];
			button.OnRegister();
			button.costumeKey = costumeKey;
			
			byte status = SoManyMe.Preference.profile.GetCostumeStatus(costumeKey);
			// Costumes without the IN_INVENTORY bit show a question mark.
			bool isLocked = (status & SoManyMe.Costume.IN_INVENTORY) <= 0;
			SMMTools.SetActive(button.questionMark, isLocked);

			// Owned but unread costumes get the READ bit added; the profile is committed once
			// after the loop, not per costume.
			if ((status & SoManyMe.Costume.IN_INVENTORY) > 0
					&& (status & SoManyMe.Costume.READ) <= 0) {
				SoManyMe.Preference.profile.SetCostumeStatus(costumeKey, (byte)(status | SoManyMe.Costume.READ));
				hasChanged = true;
			}
		}

		if (hasChanged) {
			SoManyMe.Preference.profile.Commit();
		}

		for (int i=0; i<totalCostumes; i++) {
			// Yields once per row (i = 0, 15, 30, ...), spawning one row of icons per frame
			// starting from the next frame.
			if (i % COSTUMES_PER_ROW == 0) {
				yield return null;
			}
			CostumeButton button = costumeButtons[i];
			int costumeKey = button.costumeKey;
			
			bool isLocked = (SoManyMe.Preference.profile.GetCostumeStatus(costumeKey) & SoManyMe.Costume.IN_INVENTORY) <= 0;

			button.SpawnCostume(costumeKey, isLocked);
			SMMTools.SetActive(button.sprite.gameObject, true);
			
			// Scale is reset to one before ScaleOut so every button starts its animation from the
			// same size.
			button.placeholder.localScale = Vector3.one;
			button.ScaleOut();
		}
	}
	
	/// <summary>
	/// Click callback: from idle it notifies root first; from idle or costume selection it switches
	/// to character selection, and in character selection it only moves the highlight.
	/// </summary>
	public void OnClickCharacterButton(CharacterButton button) {
		UISound.Instance.UIOk();
		if (mState == STATE_IDLE) {
			root.OnEnterBooth();
		}
		SelectCharacterButton(button.buttonTag);
		if (mState == STATE_SELECT_COSTUME || mState == STATE_IDLE) {
			mState = STATE_SELECT_CHARACTER;
			characterCursor.SetSelected(true);
			DeselectAllCostumes();
			int characterKey = mCharacters[mSelectedCharacterIndex];
			root.screenLabel.text = string.Format(Localized.Text("Select Outfit for {0}"), SoManyMe.Character.GetName(characterKey));
		}
	}

	/// <summary>
	/// Only acts from idle; other states are left unchanged.
	/// </summary>
	public void Play() {
		if (mState == STATE_IDLE) {
			mState = STATE_SELECT_CHARACTER;
			characterCursor.SetSelected(true);
			root.screenLabel.text = Localized.Text("Select Character");
		}
	}
	
	public void OnClickCostumeButton(CostumeButton button) {
		int costumeKey = button.costumeKey;

		// Unowned costumes only play the disabled sound and change nothing.
		if ((SoManyMe.Preference.profile.GetCostumeStatus(costumeKey) & SoManyMe.Costume.IN_INVENTORY) <= 0) {
			UISound.Instance.UIDisabled();
			return;
		}
		UISound.Instance.Wear();
		if (mState == STATE_IDLE) {
			root.OnEnterBooth();
		}
		// Applies the costume to the currently selected character.
		if (mCharacters.Count > 0) {
			int characterKey = mCharacters[mSelectedCharacterIndex];
			SoManyMe.Preference.profile.SetCharacterCostume(characterKey, costumeKey);
			SoManyMe.Preference.profile.Commit();
	
			characterButtons[mSelectedCharacterIndex].SpawnCostume(costumeKey, mCostumePool);
			
			Bridge.shared.ReloadCostumes();
	
			mState = STATE_SELECT_COSTUME;
			characterCursor.SetSelected(false);
			// Also moves mSelectedCostumeIndex to the clicked costume's button.
			SelectCostume(costumeKey);
		}
	}
	
	/// <summary>
	/// Runs until the coroutine is stopped from outside; each branch usually yields before continue
	/// so each frame handles one input.
	/// </summary>
	IEnumerator StepShowAppearanceBooth() {
		root.screenLabel.text = Localized.Text("Change Filo's outfit for maximum cuteness");
		root.keysLabel.text = Bridge.ToNGUIText(Localized.Text("[button:accept] SELECT   [button:cancel] EXIT"));
		
		int totalCharacters = mCharacters.Count;
		int totalCostumes = SoManyMe.Costume.GetTotalPauseCostumes();
		
		while (true) {
			if (mState == STATE_SELECT_COSTUME) {
				if (GamePad.GetButtonDown(GamePad.BUTTON_CANCEL)) {
					// With one character there is nothing to go back to, so cancel leaves the
					// booth instead.
					if (totalCharacters <= 1) {
						UISound.Instance.UICancel();
						yield return null;
						root.OnExitBooth();
						mState = STATE_IDLE;
						continue;
					}
					UISound.Instance.UICancel();
					mState = STATE_SELECT_CHARACTER;
					characterCursor.SetSelected(true);
					root.screenLabel.text = Localized.Text("Select Character");
					DeselectAllCostumes();
					ResetRepeatButton();
					yield return null;
					continue;
				} 
				
				else if (GamePad.GetButtonDown(GamePad.BUTTON_ACCEPT)) { // OK
					// Accept wears the highlighted costume if owned and returns to character
					// selection; otherwise it plays the disabled sound and stays.
					int characterKey = mCharacters[mSelectedCharacterIndex];
					CostumeButton button = costumeButtons[mSelectedCostumeIndex];
					int costumeKey = button.costumeKey;
					
					if ((SoManyMe.Preference.profile.GetCostumeStatus(costumeKey) & SoManyMe.Costume.IN_INVENTORY) > 0) {
						UISound.Instance.Wear();
						SoManyMe.Preference.profile.SetCharacterCostume(characterKey, costumeKey);
						SoManyMe.Preference.profile.Commit();
				
						characterButtons[mSelectedCharacterIndex].SpawnCostume(costumeKey, mCostumePool);
						
						Bridge.shared.ReloadCostumes();
				
						mState = STATE_SELECT_CHARACTER;
						characterCursor.SetSelected(true);
						
						root.screenLabel.text = Localized.Text("Select Character");
						DeselectAllCostumes();
						ResetRepeatButton();
					} else {
						UISound.Instance.UIDisabled();
					}
					yield return null;
					continue;
				}
				
				else if (GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, 0) < -0.2f) {
					CostumeButton button = costumeButtons[mSelectedCostumeIndex];
					// Left moves only within the row; column 0 blocks it.
					if (button.column > 0) {
						UISound.Instance.UIMove();
						SelectCostumeButton(mSelectedCostumeIndex - 1);
					}
					
					// While the direction is held this waits, then falls back to the top and steps
					// again: first repeat after 0.4 s, next three 0.1 s apart, then every 0.05 s.
					while (IsJustPressingRepeatButton(BUTTON_LEFT, Time.deltaTime)) {
						yield return null;
					}
					
					yield return null;
					continue;
				} else if (GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, 0) > 0.2f) {
					CostumeButton button = costumeButtons[mSelectedCostumeIndex];
					// Right stops at the row's last column and at the last costume.
					if (button.column + 1 < COSTUMES_PER_ROW && mSelectedCostumeIndex + 1 < totalCostumes) {
						UISound.Instance.UIMove();
						SelectCostumeButton(mSelectedCostumeIndex + 1);
					}

					while (IsJustPressingRepeatButton(BUTTON_RIGHT, Time.deltaTime)) {
						yield return null;
					}
					
					yield return null;
					continue;
				} else if (GamePad.GetAxis(GamePad.AXIS_VERTICAL, 0) > 0.2f) {
					CostumeButton button = costumeButtons[mSelectedCostumeIndex];
					// Positive vertical axis moves one row up, blocked on the first row.
					if (mSelectedCostumeIndex - COSTUMES_PER_ROW >= 0) {
						UISound.Instance.UIMove();
						SelectCostumeButton(mSelectedCostumeIndex - COSTUMES_PER_ROW);
					}
					
					while (IsJustPressingRepeatButton(BUTTON_UP, Time.deltaTime)) {
						yield return null;
					}
					
					yield return null;
					continue;
				} else if (GamePad.GetAxis(GamePad.AXIS_VERTICAL, 0) < -0.2f) {
					CostumeButton button = costumeButtons[mSelectedCostumeIndex];
					// Moves one row down only if a costume exists at that index.
					if (mSelectedCostumeIndex + COSTUMES_PER_ROW < totalCostumes) {
						UISound.Instance.UIMove();
						SelectCostumeButton(mSelectedCostumeIndex + COSTUMES_PER_ROW);
					}

					while (IsJustPressingRepeatButton(BUTTON_DOWN, Time.deltaTime)) {
						yield return null;
					}
					yield return null;
					continue;
				} else {
					float mouseScroll = Input.GetAxisRaw("Mouse ScrollWheel");
					if (mouseScroll != 0f) {
						// Scrolling over the upper half switches to character selection; the
						// continue skips the yield, so the same frame's scroll then moves the
						// character highlight.
						if (Input.mousePosition.y > Screen.height / 2f) {
							mState = STATE_SELECT_CHARACTER;
							characterCursor.SetSelected(true);
							root.screenLabel.text = Localized.Text("Select Character");
							DeselectAllCostumes();
							ResetRepeatButton();
							continue;
						}
					}
					// Scroll down moves to the next costume (buttonTag equals its index) and wears
					// it at once if owned.
					if (mouseScroll < 0f) {
						CostumeButton button = costumeButtons[mSelectedCostumeIndex];
						if (button.buttonTag + 1 < totalCostumes) {
							UISound.Instance.UIMove();
							SelectCostumeButton(mSelectedCostumeIndex + 1);
							
							int characterKey = mCharacters[mSelectedCharacterIndex];
							button = costumeButtons[mSelectedCostumeIndex];
							int costumeKey = button.costumeKey;						
							if ((SoManyMe.Preference.profile.GetCostumeStatus(costumeKey) & SoManyMe.Costume.IN_INVENTORY) > 0) {
								SoManyMe.Preference.profile.SetCharacterCostume(characterKey, costumeKey);
								SoManyMe.Preference.profile.Commit();
						
								characterButtons[mSelectedCharacterIndex].SpawnCostume(costumeKey, mCostumePool);
								
								Bridge.shared.ReloadCostumes();
							}
						}
						yield return null;
						continue;
					} else if (mouseScroll > 0f) {
						CostumeButton button = costumeButtons[mSelectedCostumeIndex];
						// Scroll up mirrors scroll down toward index 0.
						if (button.buttonTag > 0) {
							SelectCostumeButton(mSelectedCostumeIndex - 1);
							UISound.Instance.UIMove();
							
							int characterKey = mCharacters[mSelectedCharacterIndex];
							button = costumeButtons[mSelectedCostumeIndex];
							int costumeKey = button.costumeKey;						
							if ((SoManyMe.Preference.profile.GetCostumeStatus(costumeKey) & SoManyMe.Costume.IN_INVENTORY) > 0) {
								SoManyMe.Preference.profile.SetCharacterCostume(characterKey, costumeKey);
								SoManyMe.Preference.profile.Commit();
						
								characterButtons[mSelectedCharacterIndex].SpawnCostume(costumeKey, mCostumePool);
								
								Bridge.shared.ReloadCostumes();
							}
						}
						yield return null;
						continue;
					}
				}
			} else if (mState == STATE_SELECT_CHARACTER) {
				float axis = GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, 0);

				// With one character, any stick direction jumps straight to costume selection.
				if (totalCharacters <= 1) {
					float y = GamePad.GetAxis(GamePad.AXIS_VERTICAL, 0);
					if (axis < -0.2f || axis > 0.2f || y < -0.2f || y > 0.2f) {
						mState = STATE_SELECT_COSTUME;
						characterCursor.SetSelected(false);
	
						int characterKey = mCharacters[mSelectedCharacterIndex];
						int costumeKey = SoManyMe.Preference.profile.GetCharacterCostume(characterKey);
						SelectCostume(costumeKey);
						root.screenLabel.text = string.Format(Localized.Text("Select Outfit for {0}"), SoManyMe.Character.GetName(characterKey));
						ResetRepeatButton();
						yield return null;
						continue;
					}
				}

				if (GamePad.GetButtonDown(GamePad.BUTTON_CANCEL)) {
					UISound.Instance.UICancel();
					yield return null;
					root.OnExitBooth();
					mState = STATE_IDLE;
					continue;
				} 
				
				else if (GamePad.GetButtonDown(GamePad.BUTTON_ACCEPT, 0)) {
					UISound.Instance.UIOk();
					mState = STATE_SELECT_COSTUME;
					characterCursor.SetSelected(false);

					int characterKey = mCharacters[mSelectedCharacterIndex];
					int costumeKey = SoManyMe.Preference.profile.GetCharacterCostume(characterKey);
					SelectCostume(costumeKey);
					ResetRepeatButton();
					root.screenLabel.text = string.Format(Localized.Text("Select Outfit for {0}"), SoManyMe.Character.GetName(characterKey));
					yield return null;
					continue;
				}
				
				else if (axis < -0.2f) {
					if (mSelectedCharacterIndex > 0) {
						UISound.Instance.UIMove();
						SelectCharacterButton(mSelectedCharacterIndex - 1);
					}
					
					while (IsJustPressingRepeatButton(BUTTON_LEFT, Time.deltaTime)) {
						yield return null;
					}
					
					yield return null;
					continue;
				} else if (axis > 0.2f) {
					if (mSelectedCharacterIndex + 1 < totalCharacters) {
						UISound.Instance.UIMove();
						SelectCharacterButton(mSelectedCharacterIndex + 1);
					}

					while (IsJustPressingRepeatButton(BUTTON_RIGHT, Time.deltaTime)) {
						yield return null;
					}
					
					yield return null;
					continue;
				} else {
					float mouseScroll = Input.GetAxisRaw("Mouse ScrollWheel");
					
					if (mouseScroll != 0f) {
						// Scrolling over the lower half switches to costume selection; as above,
						// the continue skips the yield.
						if (Input.mousePosition.y < Screen.height / 2f) {
							mState = STATE_SELECT_COSTUME;
							characterCursor.SetSelected(false);
		
							int characterKey = mCharacters[mSelectedCharacterIndex];
							int costumeKey = SoManyMe.Preference.profile.GetCharacterCostume(characterKey);
							SelectCostume(costumeKey);
							ResetRepeatButton();
							root.screenLabel.text = string.Format(Localized.Text("Select Outfit for {0}"), SoManyMe.Character.GetName(characterKey));
							continue;
						}
					}

					if (mouseScroll < 0f) {
						if (mSelectedCharacterIndex + 1 < totalCharacters) {
							UISound.Instance.UIMove();
							SelectCharacterButton(mSelectedCharacterIndex + 1);
						}
						yield return null;
						continue;
					} else if (mouseScroll > 0f) {
						if (mSelectedCharacterIndex > 0) {
							UISound.Instance.UIMove();
							SelectCharacterButton(mSelectedCharacterIndex - 1);
						}
						yield return null;
						continue;
					}
				}
			}
			// No input matched this frame, so the next press counts as new and gets the full 0.4 s
			// delay.
			ResetRepeatButton();
			yield return null;
		}
	}

	/// <summary>
	/// Places every button, hidden ones included, at (index - selected) * 120 with an extra 80 gap
	/// on each side of the selected one; e.g. with 1 selected, button 0 sits at -200 and button 3
	/// at 320.
	/// </summary>
	void LayoutCharacterButtons(bool animated, float dt) {
		int totalCharacterButtons = characterButtons.Length;
		for (int i=0; i<totalCharacterButtons; i++) {
			float x = 0f;
			int dist = i - mSelectedCharacterIndex;
			x = dist * 120f;
			if (x < 0f) {
				x -= 80f;
			} else if (x > 0f) {
				x += 80f; 
			}
			CharacterButton button = characterButtons[i];
			if (animated) {
				// Lerp factor 20*dt moves about a third of the remaining distance per frame at 60
				// fps; Lerp clamps it to 1 on long frames.
				float a = 20f * dt;
				float cx = button.body.localPosition.x;
				float cz = button.body.localPosition.z;
				if (!Mathf.Approximately(cx, x)) {
					cx = Mathf.Lerp(cx, x, a);
					button.body.localPosition = new Vector3(cx, 0f, cz);
				}
			} else {
				// The unanimated path snaps x and also sets z to 0.
				button.body.localPosition = new Vector3(x, 0f);
			}
		}
	}
	
	/// <summary>
	/// Index must be valid in mCharacters; repeating the current index does nothing.
	/// </summary>
	public void SelectCharacterButton(int index) {
		if (mSelectedCharacterIndex == index) {
			return;
		}
		mSelectedCharacterIndex = index;
		int characterKey = mCharacters[index];
		characterLabel.text = SoManyMe.Character.GetName(characterKey);
		for (int i=characterButtons.Length-1; i>=0;  i--) {
			CharacterButton button = characterButtons[i];
			button.SetSelected(i == mSelectedCharacterIndex);
		}
	}
	
	public void SelectCostumeButton(int index) {
		if (mSelectedCostumeIndex == index) {
			return;
		}
		mSelectedCostumeIndex = index;
		for (int i=SoManyMe.Costume.GetTotalPauseCostumes()-1; i>=0; i--) {
			CostumeButton button = costumeButtons[i];
			if (i == mSelectedCostumeIndex) {
				button.SetSelected(true);
			} else {
				button.SetSelected(false);
			}
		}
		int costumeKey = costumeButtons[mSelectedCostumeIndex].costumeKey;
		// Unowned costumes show a placeholder name instead of their real one.
		if ((SoManyMe.Preference.profile.GetCostumeStatus(costumeKey) & SoManyMe.Costume.IN_INVENTORY) > 0) {
			root.screenLabel.text = SoManyMe.Costume.GetName(costumeKey);
		} else {
			root.screenLabel.text = Localized.Text("????");
		}
	}
	
	/// <summary>
	/// Keys of 0 or below map to DAVE; if no button matches, mSelectedCostumeIndex keeps its old
	/// value while every highlight is cleared.
	/// </summary>
	public void SelectCostume(int costumeKey) {
		if (costumeKey <= 0) {
			costumeKey = SoManyMe.Costume.DAVE;
		}
		for (int i=SoManyMe.Costume.GetTotalPauseCostumes()-1; i>=0; i--) {
			CostumeButton button = costumeButtons[i];
			if (button.costumeKey == costumeKey) {
				mSelectedCostumeIndex = i;
				button.SetSelected(true);
			} else {
				button.SetSelected(false);
			}
		}
	}
	
	/// <summary>
	/// Index -1 means no costume highlighted, used while in character selection.
	/// </summary>
	public void DeselectAllCostumes() {
		mSelectedCostumeIndex = -1;
		for (int i=SoManyMe.Costume.GetTotalPauseCostumes()-1; i>=0; i--) {
			CostumeButton button = costumeButtons[i];
			button.SetSelected(false);
		}
	}

	/// <summary>
	/// OnRegister must run before SelectCharacterButton(0) because that reads mCharacters; the -1
	/// reset keeps that call from being skipped. Returns the input loop's coroutine.
	/// </summary>
	public Coroutine ShowAppearanceBooth() {
		OnRegister();
		mState = STATE_IDLE;
		SMMTools.SetActive(gameObject, true);
		mSelectedCharacterIndex = -1;
		SelectCharacterButton(0);
		LayoutCharacterButtons(false, 0f);
		DeselectAllCostumes();
		StartCoroutine(StepLoadCostumes());
		return StartCoroutine(StepShowAppearanceBooth());
	}

	/// <summary>
	/// Lets the booth open on its own in a scene for testing.
	/// </summary>
	void Start() {
		if (debug) {
			ShowAppearanceBooth();
		}
	}
	
	void Update() {
		// Divides by timeScale so the slide keeps a normal speed when time is scaled;
		// LayoutCharacterButtons runs every frame.
		float dt = Time.deltaTime / Time.timeScale;
		LayoutCharacterButtons(true, dt);
	}
	
	void ResetRepeatButton() {
		mLastButtonKey = 0;
	}
	
	/// <summary>
	/// Returns true while the caller should keep waiting, false once the direction is released or
	/// the repeat timer runs out, which signals the next step.
	/// </summary>
	bool IsJustPressingRepeatButton(int buttonKey, float dt) {
		switch (buttonKey) {
		case BUTTON_UP:
			if (GamePad.GetAxis(GamePad.AXIS_VERTICAL, 0) <= 0.2f) {
				ResetRepeatButton();
				return false;
			}
			break;
		case BUTTON_DOWN:
			if (GamePad.GetAxis(GamePad.AXIS_VERTICAL, 0) >= -0.2f) {
				ResetRepeatButton();
				return false;
			}
			break;
		case BUTTON_RIGHT:
			if (GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, 0) <= 0.2f) {
				ResetRepeatButton();
				return false;
			}
			break;
		case BUTTON_LEFT:
			if (GamePad.GetAxis(GamePad.AXIS_HORIZONTAL, 0) >= -0.2f) {
				ResetRepeatButton();
				return false;
			}
			break;
		}
		// A new direction starts the 0.4 s initial delay; the step for that press has already been
		// taken by the caller.
		if (mLastButtonKey != buttonKey) {
			mLastButtonKey = buttonKey;
			mLastButtonCounter = 1;
			mLastButtonTimer = 0.4f;
			return true;
		} else {
			// Timer counts in unscaled time, since dt is divided by timeScale; counter 2 to 4 set
			// 0.1 s, above 4 set 0.05 s.
			mLastButtonTimer -= dt / Time.timeScale;
			if (mLastButtonTimer <= 0f) {
				mLastButtonCounter++;
				if (mLastButtonCounter > 4) {
					mLastButtonTimer = 0.05f;
				} else {
					mLastButtonTimer = 0.1f;
				}
				return false;
			}
		}
		return true;
	}
}
