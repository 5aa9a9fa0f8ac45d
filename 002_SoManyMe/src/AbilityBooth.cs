/*
 * Runs the pause-menu screen where the player examines pause artifacts and switches their
 * abilities on or off. ShowAbilityBooth calls OnRegister to build the artifact key list and pick a
 * starting row, then starts a coroutine that draws labels and, once Play moves the booth from idle
 * to play, turns pad, wheel and mouse input into row selection and toggling. The list is virtual:
 * Update calls LayoutRows, which keeps AbilityRow objects only near the visible window, taking
 * them from and returning them to a pool. Row index i maps to mArtifacts[i], and the profile's
 * status byte for each artifact decides the row text and the side panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AbilityBooth : MonoBehaviour, AbilityRowDelegate
{
	/// <summary>
	/// In idle state rows get no highlight and the coroutine ignores input. Play is the only way
	/// into play state; ShowAbilityBooth and the cancel handler set it back to idle.
	/// </summary>
	const int STATE_IDLE = 0;
	const int STATE_PLAY = 1;

	/// <summary>
	/// Rows sit 80 units apart, with row i at local y = -80 * i. The visible table spans 400 units
	/// and starts 150 above the scroll origin.
	/// </summary>
	const float ROW_HEIGHT = 80;
	const float TABLE_OFFSET = 150;
	const float TABLE_HEIGHT = 400;

	/// <summary>
	/// Bit flags in the profile's per-artifact status byte: seen, unlocked (the ability can be
	/// equipped), and switched on.
	/// </summary>
	const int STATUS_SEEN = 1;
	const int STATUS_EQUIP_ABILITY = 2;
	const int STATUS_ON = 4;

	public bool debug;
	public PauseBooth root;
	/// <summary>
	/// Rows already placed in the scene. OnRegister puts them all into the row pool, and SpawnRow
	/// draws from that pool.
	/// </summary>
	public AbilityRow[] rows;

	private ArtifactPool mArtifactPool;
	private GameObjectPool<AbilityRow> mAbilityRowPool;

	// reference to all artifacts that we want to draw
	private List<int> mArtifacts; // artifactKey
	// index for mArtifacts that represent which ones are currently selected
	private int mSelectedRowIndex = -1;

	// ability rows which is the content of the scroll view
	private List<AbilityRow> mAbilityRows;
	/// <summary>
	/// padder is stretched to 80 units per artifact in ReloadRows to size the scroll area.
	/// </summary>
	public Transform padder;
	public Transform rowContainer;
	public Transform rowContainerParent;
	public SpringPanel springPanel;

	// variables for displaying actual ability information
	public UILabel descriptionLabel;
	public Transform artifactPlaceHolder;
	private ArtifactController mArtifactController;

	private int mState;
	/// <summary>
	/// Mouse position recorded on each wheel, stick or hover selection. OnMouseOverAbilityRow
	/// compares against it to tell a real mouse move from a row sliding under a still cursor.
	/// </summary>
	private Vector3 mLastMousePoint;

	void Update ()
	{
		LayoutRows ();
	}

	/// <summary>
	/// Only the first call after showing changes anything; later calls while playing do nothing.
	/// Selecting the stored row is what first highlights it and fills the artifact panel.
	/// </summary>
	public void Play ()
	{
		if (mState == STATE_IDLE) {
			mState = STATE_PLAY;
			SelectRow (mSelectedRowIndex);
			root.screenLabel.text = Localized.Text ("Select Ability");
		}
	}

	// Is called every time the AbilityBooth is shown up
	void ReloadRows ()
	{
		// The scroll area
		padder.localScale = new Vector3 (800, ROW_HEIGHT * mArtifacts.Count, 1);

		// Reloading the 'contents'

		LayoutRows ();
	}

	/// <summary>
	/// Eases the scroll panel so the given row lands at a fixed place in the table.
	/// </summary>
	public void ScrollToRow (int rowIndex)
	{
		float marginDuplicate = 160;
		float yMax = -rowContainerParent.localPosition.y + TABLE_OFFSET - marginDuplicate;
		// With these constants the band collapses: yMin = yMax - 400 + 80 + 320 = yMax. A row
		// passes the early test only when its y equals yMax exactly, and both branches then set
		// yMax to delta. The spring target is therefore 150 - 160 + 80 * rowIndex; for row 3 that
		// is y = 230.
		float yMin = yMax - TABLE_HEIGHT + ROW_HEIGHT + marginDuplicate + marginDuplicate;
		float delta = -rowIndex * ROW_HEIGHT;
		if (yMin <= delta && delta <= yMax) {
			return;
		}
		if (delta < yMin) {
			yMin = delta;
			yMax = yMin + TABLE_HEIGHT - ROW_HEIGHT - marginDuplicate - marginDuplicate;
		}
		if (yMax < delta) {
			yMax = delta;
		}
		// SpringPanel moves the panel toward the target with strength 10 instead of jumping there.
		// x is kept, and z becomes 0.
		SpringPanel.Begin (springPanel.gameObject, new Vector3 (springPanel.transform.localPosition.x, TABLE_OFFSET - marginDuplicate - yMax), 10);
	}

	/// <summary>
	/// Keeps mAbilityRows a contiguous run sorted by rowIndex that covers the visible band plus one
	/// row of margin on each side. Example: with the parent at y 0 the band runs from 150 down to
	/// -170, widened to 230 and -250, so rows 0–3 (y 0, -80, -160, -240) exist. With the parent at
	/// y 320 the band is -90 to -570, so rows 2–7 exist.
	/// </summary>
	void LayoutRows ()
	{
		// recycle out of bounds rows back into the pool

		float yMax = -rowContainerParent.localPosition.y + TABLE_OFFSET;
		float yMin = yMax - TABLE_HEIGHT + ROW_HEIGHT;
		float margin = ROW_HEIGHT;
		yMax = yMax + margin;
		yMin = yMin - margin;
		// Walks backwards so RemoveAt does not shift rows that have not been checked yet. Each
		// dropped row goes back to the pool and is hidden.
		for (int i = mAbilityRows.Count - 1; i >= 0; --i) {
			AbilityRow abilityRow = mAbilityRows [i];
			float row_y = -abilityRow.rowIndex * ROW_HEIGHT;
			if (yMin <= row_y && row_y <= yMax) {
				continue;
			}
			mAbilityRowPool.Despawn (abilityRow);
			mAbilityRows.RemoveAt (i);
			SMMTools.SetActive (abilityRow.gameObject, false);
		}

		// Add row objects
		int totalRows = mArtifacts.Count;
		// With no live rows (first layout, or a scroll that removed all of them), every index
		// inside the band is spawned in ascending order.
		if (mAbilityRows.Count <= 0) {
			// scenario 1
			for (int rowIndex = 0; rowIndex < totalRows; ++rowIndex) {
				float row_y = -rowIndex * ROW_HEIGHT;
				if (yMin <= row_y && row_y <= yMax) {
					mAbilityRows.Add (SpawnRow (rowIndex));
				}
			}
		} else {
			// Otherwise the run only grows at its ends. It prepends rows above the first and
			// appends rows below the last while they fall inside the band, stopping at index 0 and
			// at the last artifact. This works because the surviving rows are contiguous.
			AbilityRow header = mAbilityRows [0];
			while (true) {
				if (header == null) {
					break;		
				}
				if (header.rowIndex <= 0) {
					break;
				}
				float row_y = -(header.rowIndex - 1) * ROW_HEIGHT;
				if (yMin <= row_y && row_y <= yMax) {
					header = SpawnRow (header.rowIndex - 1);
					mAbilityRows.Insert (0, header);
				} else {
					break;
				}
			}
			AbilityRow last = mAbilityRows [mAbilityRows.Count - 1];
			while (true) {
				if (last == null) {
					break;
				}
				if (last.rowIndex + 1 >= totalRows) {
					break;
				}
				float row_y = -(last.rowIndex + 1) * ROW_HEIGHT;
				if (yMin <= row_y && row_y <= yMax) {
					last = SpawnRow (last.rowIndex + 1);
					mAbilityRows.Add (last);
				} else {
					break;
				}
			}
		}
	}

	#region AbilityBooth

	/*
	 * Being called everytime ShowAbilityBooth() is being called. This method should be safe to call
	 * multiple times.
	 */
	public void OnRegister ()
	{
		// Lists and pools are created on the first call only; later calls reuse them.
		if (mArtifacts == null) {
			mArtifacts = new List<int> ();
			mAbilityRowPool = new GameObjectPool<AbilityRow> (8, null);
			mAbilityRows = new List<AbilityRow> ();


			mArtifactPool = new ArtifactPool (8);

			// Every scene-placed row is reset, pooled and hidden before any row is spawned.
			for (int i = rows.Length - 1; i >= 0; --i) {
				AbilityRow row = rows [i];
				row.OnRegister ();
				mAbilityRowPool.Despawn (row);
				SMMTools.SetActive (row.gameObject, false);
			}
		}

		LoadArtifacts ();

		// Picks the starting row. lastUnlockedIndex drops to the first unlocked index before the
		// last index, and the loop stops at the selected artifact if that artifact is unlocked. If
		// no such unlocked row was seen, row 0 is used. Example: with rows 2 and 5 unlocked and
		// the selected artifact at 5, the result is 5; if the selected artifact is locked, the
		// result is 2.
		int totalArtifacts = mArtifacts.Count;
		int lastUnlockedIndex = totalArtifacts - 1;
		bool unlocked = false;
		for (int i = 0; i < totalArtifacts; ++i) {
			int artKey = mArtifacts [i];
			int artMask = SoManyMe.Preference.profile.GetArtifactStatus (artKey);
			if ((artMask & STATUS_EQUIP_ABILITY) <= 0) {
				continue;
			}
			if (lastUnlockedIndex > i) {
				lastUnlockedIndex = i;
				unlocked = true;
			}
			if (artKey == SoManyMe.Preference.profile.selectedArtifact) {
				lastUnlockedIndex = i;
				break;
			}
		}
		if (!unlocked) {
			lastUnlockedIndex = 0;
		}
		mSelectedRowIndex = lastUnlockedIndex;
	}
	#endregion

	#region ShowAbilityBooth

	/// <summary>
	/// Every showing re-runs OnRegister and resets to idle. It activates the object before
	/// StartCoroutine because Unity cannot start coroutines on an inactive object. Play must be
	/// called afterwards before input is handled.
	/// </summary>
	public Coroutine ShowAbilityBooth ()
	{
		OnRegister ();
		mState = STATE_IDLE;
		SMMTools.SetActive (gameObject, true);
		return StartCoroutine (StepShowAbilityBooth ());
	}

	#endregion

	#region Selecting abilities

	/*
	 * This will change the actual artifact panel to match the given rowIndex.
	 * All AbilityRow object within its bound will be set to proper selection state.
	 */
	public void SelectRow (int value)
	{
		// Only live rows change here; rows spawned later get their highlight in SpawnRow. value
		// must be a valid index into mArtifacts, which ReloadSelectedArtifact reads directly.
		mSelectedRowIndex = value;
		for (int i = mAbilityRows.Count - 1; i >= 0; --i) {
			AbilityRow ar = mAbilityRows [i];
			ar.SetSelected (ar.rowIndex == mSelectedRowIndex);
		}
		ReloadSelectedArtifact ();
	}

	/**
		Deselect all row. No artifact info should be showed.
	 */
	public void DeselectAllRows ()
	{
		// Leaves mSelectedRowIndex and the artifact panel unchanged; only the row highlights are
		// cleared.
		for (int i = mAbilityRows.Count - 1; i >= 0; --i) {
			AbilityRow ar = mAbilityRows [i];
			ar.SetSelected (false);
		}
	}

	/// <summary>
	/// For an unlocked artifact, the current controller is kept if its key matches. Otherwise the
	/// old controller is hidden and returned to the pool, and a new one is spawned under
	/// artifactPlaceHolder with its local transform reset. The key hint offers turning the ability
	/// off or on, depending on the on bit.
	/// </summary>
	private void ReloadSelectedArtifact ()
	{
		int artKey = mArtifacts [mSelectedRowIndex];
		byte statusMask = SoManyMe.Preference.profile.GetArtifactStatus (artKey);
		if ((statusMask & STATUS_EQUIP_ABILITY) > 0) {
			// launch artifact & display description if applicable
			if (mArtifactController != null && mArtifactController.artifactKey != artKey) {
				SMMTools.SetActive (mArtifactController.gameObject, false);
				mArtifactPool.Despawn (mArtifactController);
				mArtifactController = null;
			}
			if (mArtifactController == null) {
				mArtifactController = mArtifactPool.Spawn (artKey, artifactPlaceHolder.position, Quaternion.identity);
				Transform body = mArtifactController.transform;
				body.parent = artifactPlaceHolder;
				body.localPosition = Vector3.zero;
				body.localScale = Vector3.one;
				body.localRotation = Quaternion.identity;
			}
			SMMTools.SetActive (mArtifactController.gameObject, true);
			descriptionLabel.text = SoManyMe.Artifact.GetDescription (artKey);

			// Setup control options
			if ((statusMask & STATUS_ON) > 0) {
				root.keysLabel.text = Bridge.ToNGUIText (Localized.Text ("[button:accept] TURN OFF   [button:cancel] EXIT"));
			} else {
				root.keysLabel.text = Bridge.ToNGUIText (Localized.Text ("[button:accept] TURN ON   [button:cancel] EXIT"));
			}
		} else {
			// Display locked artifact instead
			if (mArtifactController != null && mArtifactController.artifactKey != artKey) {
				SMMTools.SetActive (mArtifactController.gameObject, false);
				mArtifactPool.Despawn (mArtifactController);
				mArtifactController = null;
			}
			// A locked artifact hides its description and offers only exit. A controller showing a
			// different artifact is returned to the pool first.
			descriptionLabel.text = Localized.Text ("?????");
			root.keysLabel.text = Bridge.ToNGUIText (Localized.Text ("[button:cancel] EXIT"));
		}
	}

	private void ReloadAllRowContent ()
	{
		for (int i = mAbilityRows.Count - 1; i >= 0; --i) {
			ReloadRowContent (mAbilityRows [i]);
		}
	}

	/// <summary>
	/// Sets the row text from the status bits. A locked artifact shows grey question marks; an
	/// unlocked one shows its name followed by a cyan "on" or a red "off", using NGUI hex colour
	/// tags. The key is stored on the row so a click can toggle it.
	/// </summary>
	private void ReloadRowContent (AbilityRow row)
	{
		int artKey = mArtifacts [row.rowIndex];
		int artMask = SoManyMe.Preference.profile.GetArtifactStatus (artKey);
		row.artifactKey = artKey;
		// Setup name labels & text color
		if ((artMask & STATUS_EQUIP_ABILITY) <= 0) {
			row.nameLabel.text = Localized.Text ("[999999]?????");
		} else if ((artMask & STATUS_ON) > 0) {
			row.nameLabel.text = string.Format (Localized.Text ("{0} [ffffff]: [33ffff]on"), SoManyMe.Artifact.GetName (artKey));
		} else {
			row.nameLabel.text = string.Format (Localized.Text ("{0} [ffffff]: [ff0000]off"), SoManyMe.Artifact.GetName (artKey));
		}
	}

	#endregion

	#region AbilityRowDelegate methods & Artifact toggling

	/* Instantiate and input data into a new index */

	public AbilityRow SpawnRow (int rowIndex)
	{
		// Parents a pooled row under rowContainer at y = -80 * rowIndex and resets its scale and
		// visual state before filling the text. In idle state no row is highlighted; in play state
		// only the selected index is.
		AbilityRow retValue = mAbilityRowPool.Spawn (0, rowContainer.position, Quaternion.identity);
		retValue.rowIndex = rowIndex;
		retValue.body.parent = rowContainer;
		retValue.body.localScale = Vector3.one;
		retValue.body.localPosition = new Vector3 (0, -rowIndex * ROW_HEIGHT, 0);
		retValue.chassis.localScale = Vector3.one;
		retValue.SetDelegate (this);
		retValue.OnRegister ();
		ReloadRowContent (retValue);
		SMMTools.SetActive (retValue.gameObject, true);
		if (mState == STATE_IDLE) {
			retValue.SetSelected (false);
		} else {
			retValue.SetSelected (rowIndex == mSelectedRowIndex);
		}

		return retValue;
	}

	/// <summary>
	/// A positive direction moves to the next row down, anything else to the previous row. At
	/// either end of the list nothing happens and the method returns false, with no sound.
	/// </summary>
	private bool SelectAndScrollToRelativeRow (int direction)
	{
		if (direction > 0) {
			if (mSelectedRowIndex + 1 < mArtifacts.Count) {
				UISound.Instance.UIMove ();
				SelectRow (mSelectedRowIndex + 1);
				ScrollToRow (mSelectedRowIndex);
				return true;
			} else {
				return false;
			}
		} else {
			if (mSelectedRowIndex > 0) {
				UISound.Instance.UIMove ();
				SelectRow (mSelectedRowIndex - 1);
				ScrollToRow (mSelectedRowIndex);
				return true;
			} else {
				return false;
			}
		}
	}

	#endregion

	#region IEnumerator
	/// <summary>
	/// Never ends on its own. It yields every frame and handles input only in play state.
	/// </summary>
	private IEnumerator StepShowAbilityBooth ()
	{
		root.screenLabel.text = Localized.Text ("Examine and toggle artifact ability");
		root.keysLabel.text = Bridge.ToNGUIText (Localized.Text ("[button:accept] SELECT   [button:cancel] EXIT"));
		ReloadRows ();
		ScrollToRow (mSelectedRowIndex);
		if (mState == STATE_IDLE) {
			DeselectAllRows ();
		} else {
			SelectRow (mSelectedRowIndex);
		}

		int totalArtifacts = mArtifacts.Count;

		while (true) {

			if (mState == STATE_PLAY) {
				// Accept toggles the selected artifact, then refreshes all live rows and the panel
				// to show the new status.
				if (GamePad.GetButtonDown (GamePad.BUTTON_ACCEPT)) {
					ToggleArtifact (mArtifacts [mSelectedRowIndex]);
					ReloadAllRowContent ();
					ReloadSelectedArtifact ();
					yield return null;
					continue;
				} else if (GamePad.GetButtonDown (GamePad.BUTTON_CANCEL)) {
					UISound.Instance.UICancel ();
					yield return null;
					root.OnExitBooth ();
					mState = STATE_IDLE;
					continue;
				} else {
					// Scrolling the wheel down (negative) moves to the next row and up moves to
					// the previous row, one row per frame of scrolling. Recording the mouse
					// position first keeps the hover handler from treating the moving list as a
					// mouse move.
					float mouseScroll = Input.GetAxisRaw ("Mouse ScrollWheel");
					if (mouseScroll < 0) {
						mLastMousePoint = Input.mousePosition;
						SelectAndScrollToRelativeRow (1);
						yield return null;
						continue;
					} else if (mouseScroll > 0) {
						mLastMousePoint = Input.mousePosition;
						SelectAndScrollToRelativeRow (-1);
						yield return null;
						continue;
					} else {
						// Stick input with a 0.2 dead zone; pushing down (negative) selects the
						// next row. Holding auto-repeats: the second step comes after 0.4 s, the
						// next three 0.1 s apart, the next four 0.05 s apart, then 0.025 s apart.
						// Accept and cancel are not read while the stick is held.
						float yy = GamePad.GetAxis (GamePad.AXIS_VERTICAL);
						if (yy < -0.2f) {
							mLastMousePoint = Input.mousePosition;
							SelectAndScrollToRelativeRow (1);
							int counter = 1;
							float timer = 0.4f;

							while (GamePad.GetAxis (GamePad.AXIS_VERTICAL) < -0.2f) {
								// Dividing by Time.timeScale turns scaled frame time back into
								// real seconds, so repeat timing does not follow the game's time
								// scale.
								float duration = Time.deltaTime / Time.timeScale;
								timer -= duration;

								if (timer <= 0) {
									++counter;
									if (counter > 8) {
										timer = 0.025f;
									} else if (counter > 4) {
										timer = 0.05f;
									} else {
										timer = 0.1f;
									}
									mLastMousePoint = Input.mousePosition;
									SelectAndScrollToRelativeRow (1);
								}
								yield return null;
							}
						} else if (yy > 0.2f) {
							mLastMousePoint = Input.mousePosition;
							SelectAndScrollToRelativeRow (-1);
							int counter = 1;
							float timer = 0.4f;

							while (GamePad.GetAxis (GamePad.AXIS_VERTICAL) > 0.2f) {
								float duration = Time.deltaTime / Time.timeScale;
								timer -= duration;

								if (timer <= 0) {
									++counter;
									if (counter > 8) {
										timer = 0.025f;
									} else if (counter > 4) {
										timer = 0.05f;
									} else {
										timer = 0.1f;
									}
									mLastMousePoint = Input.mousePosition;
									SelectAndScrollToRelativeRow (-1);
								}

								yield return null;
							}
						}
					}
				}
			}
			yield return null;
		}
	}
	#endregion
	#region Artifact loading & toggling 

	/// <summary>
	/// Rebuilds the key list in the order SoManyMe.Artifact lists pause artifacts. Unlocked
	/// artifacts that are not yet seen get the seen bit, and the profile is committed once at the
	/// end, only if something changed.
	/// </summary>
	private void LoadArtifacts ()
	{
		mArtifacts.Clear ();
		int totalArtifacts = SoManyMe.Artifact.GetTotalPauseArtifacts ();

		bool somethingChanged = false;

		for (int i = 0; i < totalArtifacts; ++i) {
			int artKey = SoManyMe.Artifact.GetPauseArtifactKey (i);
			int artMask = SoManyMe.Preference.profile.GetArtifactStatus (artKey);
			mArtifacts.Add (artKey);

			if ((artMask & STATUS_EQUIP_ABILITY) > 0 && (artMask & STATUS_SEEN) <= 0) {
				SoManyMe.Preference.profile.SetArtifactStatus (artKey, (byte)(artMask | STATUS_SEEN));
				somethingChanged = true;
			}
		}
		if (somethingChanged) {
			SoManyMe.Preference.profile.Commit ();
		}
	}

	/// <summary>
	/// For an unlocked artifact this flips the on bit. Subtracting 4 clears the bit only because it
	/// was just tested as set. It then makes the artifact the profile's selected one, commits the
	/// profile, and reloads mods through Bridge and root. A locked artifact only plays the disabled
	/// sound.
	/// </summary>
	public void ToggleArtifact (int artifactKey)
	{
		byte mask = SoManyMe.Preference.profile.GetArtifactStatus (artifactKey);
		if ((mask & STATUS_EQUIP_ABILITY) > 0) {
			if ((mask & STATUS_ON) > 0) {
				UISound.Instance.UIOk ();
				mask -= STATUS_ON;
			} else { 
				UISound.Instance.Equip ();
				mask |= STATUS_ON;
			}
			SoManyMe.Preference.profile.selectedArtifact = artifactKey;
			SoManyMe.Preference.profile.SetArtifactStatus (artifactKey, mask);
			SoManyMe.Preference.profile.dirty = true;
			SoManyMe.Preference.profile.Commit ();
			Bridge.shared.ReloadMods ();
			root.ReloadMods ();
		} else {
			UISound.Instance.UIDisabled ();
		}
	}

	#endregion

	#region AbilityRowDelegate

	/// <summary>
	/// A click both selects and toggles. Only the clicked row's text is refreshed, since that is
	/// the only status that changed.
	/// </summary>
	public void OnClickAbilityRow (AbilityRow sender)
	{
		SelectRow (sender.rowIndex);
		ToggleArtifact (sender.artifactKey);
		ReloadRowContent (sender);
		ReloadSelectedArtifact ();
	}

	/// <summary>
	/// Hovering selects a row only when the mouse has moved since the last recorded point. If the
	/// cursor is still, as when a row scrolls under it, an unselected hovered row just stays
	/// unhighlighted.
	/// </summary>
	public void OnMouseOverAbilityRow (AbilityRow sender)
	{
		if (mLastMousePoint == Input.mousePosition) {
			if (sender.rowIndex != mSelectedRowIndex) {
				sender.SetSelected (false);
			}
		} else {
			mLastMousePoint = Input.mousePosition;
			SelectRow (sender.rowIndex);
		}
	}
	#endregion

	#region Unity messages

	void Start ()
	{
		// With debug set, the booth shows itself at scene start without any caller.
		if (debug) {
			ShowAbilityBooth ();
		}
	}
	#endregion
}
