/*
 * Runs a scrolling shop list. ShowShopBooth builds the item list from saved artifact and costume
 * status bits, sizes the scroll area, then starts a coroutine that freezes game time and reads
 * gamepad and mouse input until cancel. Each item is an int: the low ten bits hold the key, and
 * bit 2048 marks a costume. Rows exist only inside the visible window plus one row of margin, and
 * LayoutRows runs every frame to return off-screen rows to a pool and spawn their neighbours. The
 * selected row drives the highlights, the description label and one pooled preview model, and a
 * purchase writes status bits and coins back to the profile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SoManyMe;

/// <summary>
/// Callbacks that a ShopRow forwards from its UI events; ShopBooth turns them into selection
/// changes and purchase requests.
/// </summary>
public interface ShopRowDelegate
{
	void OnClickShopRow(ShopRow sender);
	void OnMouseOverShopRow(ShopRow sender);
	void OnHighlightShopRow(ShopRow sender);
}

public class ShopBooth : MonoBehaviour, ShopRowDelegate
{
	/// <summary>
	/// Keeps the low ten bits of an item entry, which hold the key. For example, costume key 5 is
	/// stored as 2053, and 2053 &amp; 1023 gives 5 back.
	/// </summary>
	const int ITEM_MASK = 1023;
	/// <summary>
	/// Set only on costume entries, so 2053 &amp; 2048 is nonzero and the entry is read as a
	/// costume. Artifact entries keep this bit clear.
	/// </summary>
	const int COSTUME_FLAG = 2048;

	/// <summary>
	/// ScrollToRow and LayoutRows both work out the visible window from these three values and the
	/// parent's y offset.
	/// </summary>
	const float ROW_HEIGHT = 95f;
	const float TABLE_OFFSET = 205f;
	const float TABLE_HEIGHT = 490f;

	#region debug
	public bool debug = false;
	/// <summary>
	/// Rows already placed in the scene. On first show they are pushed into the row pool and
	/// hidden, so the pool hands them out before it creates new ones.
	/// </summary>
	public ShopRow[] rows;
	#endregion
	
	private ArtifactPool mArtifactPool;
	private CostumePool mCostumePool;
	private GameObjectPool<ShopRow> mShopRowPool;
	/// <summary>
	/// Item entries in display order; a row's rowIndex indexes this list.
	/// </summary>
	private List<int> mItems;
	/// <summary>
	/// Spawned rows, sorted by ascending rowIndex with no gaps. LayoutRows relies on this when it
	/// extends the set from its first and last entries.
	/// </summary>
	private List<ShopRow> mShopRows;
	/// <summary>
	/// -1 means no row is selected. It is reset on each show so that SelectRow(0) is not skipped by
	/// its equality check.
	/// </summary>
	private int mSelectedRowIndex = -1;
	#region ui
	public Transform padder;
	public Transform rowContainer;
	public Transform rowContainerParent;
	public SpringPanel springPanel;
	public UILabel keysLabel;
	public UILabel descriptionLabel;
	public Transform artifactPlaceHolder;
	public Transform costumePlaceHolder;
	private CostumeController mCostumeController;
	private ArtifactController mArtifactController;
	#endregion
	public ConfirmBooth confirmBooth;
	public GameObject emptyLabel;
	public UILabel walletLabel;
	public int shopId = 16;
	/// <summary>
	/// Set by a row click. The input loop in StepShowShopBooth clears it on its next pass and
	/// starts a purchase.
	/// </summary>
	private bool mClicked = false;
	/// <summary>
	/// Mouse position at the last hover-driven selection. It lets hovers that arrive without mouse
	/// movement be ignored.
	/// </summary>
	private Vector3 mLastMousePoint;
	
	

	#region unity
	private void Update()
	{
		if (Input.GetMouseButtonUp(0)) {
			springPanel.SendMessage("Press", false);
		}
		// Runs every frame because the panel can scroll at any time, and the set of spawned rows
		// has to follow the parent's y.
		LayoutRows();
	}
	#endregion
	
	#region private
	private void ReloadRows()
	{
		// The padder's height sets the scrollable extent. For example, 10 items make it 950 units
		// tall.
		padder.localScale = new Vector3(700f, ROW_HEIGHT * mItems.Count, 1f);
		LayoutRows();
	}

	public void ScrollToRow(int rowIndex)
	{
		ScrollToRow(rowIndex, true);
	}
	
	public void ScrollToRow(int rowIndex, bool animated)
	{
		float padding = 20f;
		// With the parent at y 0, upper is 205 - 20 = 185 and lower is 185 - 490 + 95 = -210. Rows
		// 0 to 2 (y 0, -95, -190) are already in view, so they cause no scroll.
		float upperPosition = -rowContainerParent.localPosition.y + TABLE_OFFSET - padding;
		float lowerPosition = upperPosition - TABLE_HEIGHT + ROW_HEIGHT;
		float rowPosition = -rowIndex * ROW_HEIGHT;
		if (lowerPosition <= rowPosition && rowPosition <= upperPosition) {
			return;
		}
		
		// Row 3 at y -285 lies below the window. lower becomes -285 and upper becomes -285 + 490 -
		// 95 - 40 = 70, so the target y is 205 - 20 - 70 = 115. A row above the window only moves
		// upper to its own position.
		if (rowPosition < lowerPosition) {
			lowerPosition = rowPosition;
			upperPosition = lowerPosition + TABLE_HEIGHT - ROW_HEIGHT - padding - padding;
		} else if (upperPosition < rowPosition) {
			upperPosition = rowPosition;
		}

		// A strength of 35 animates the scroll; float.MaxValue makes the spring jump to the target
		// at once.
		if (animated) {
			SpringPanel.Begin(springPanel.gameObject, new Vector3(350f, TABLE_OFFSET - padding - upperPosition), 35f);
		} else {
			SpringPanel.Begin(springPanel.gameObject, new Vector3(350f, TABLE_OFFSET - padding - upperPosition), float.MaxValue);
		}
	}
	
	private void LayoutRows()
	{
		float upperPosition = -rowContainerParent.localPosition.y + TABLE_OFFSET;
		float lowerPosition = upperPosition - TABLE_HEIGHT + ROW_HEIGHT;

		// The window is widened by one row on each side so rows exist before they scroll in. With
		// the parent at y 0 it spans -285 to 300, so rows 0 to 3 are spawned.
		float buffer = ROW_HEIGHT;

		upperPosition += buffer;
		lowerPosition -= buffer;

		int rowCount = mItems.Count;
		
		// Walks backward so RemoveAt does not shift entries still to be visited. Rows whose index
		// is past the end of the list are always dropped.
		for (int i = mShopRows.Count - 1; i >= 0; i--) {
			ShopRow row = mShopRows[i];
			if (row.rowIndex < rowCount) {
				float rowPosition = -row.rowIndex * ROW_HEIGHT;
				if (lowerPosition <= rowPosition && rowPosition <= upperPosition) {
					continue;
				}
			}
			
			mShopRowPool.Despawn(row);
			mShopRows.RemoveAt(i);
			SMMTools.SetActive(row.gameObject, false);
		}

		// If no rows were kept, the rows are rebuilt in ascending order. Otherwise the contiguous
		// run is grown from both ends, one row at a time, until a neighbour falls outside the
		// window.
		if (mShopRows.Count <= 0) {
			for (int i = 0; i < rowCount; i++) {
				float rowPosition = -i * ROW_HEIGHT;
				if (lowerPosition <= rowPosition && rowPosition <= upperPosition) {
					mShopRows.Add(SpawnRow(i));
				}
			}

		} else {
			ShopRow row = mShopRows[0];
			while (row != null && row.rowIndex > 0) {
				float rowPosition = -(row.rowIndex - 1) * ROW_HEIGHT;
				if (lowerPosition <= rowPosition && rowPosition <= upperPosition) {
					row = SpawnRow(row.rowIndex - 1);
					// Inserting at index 0 keeps the list sorted, and the new row becomes the next
					// starting point for extending upward.
					mShopRows.Insert(0, row);
				} else {
					break;
				}
			}
			
			row = mShopRows[mShopRows.Count - 1];
			while (row != null && row.rowIndex + 1 < rowCount) {
				float rowPosition = -(row.rowIndex + 1) * ROW_HEIGHT;
				if (lowerPosition <= rowPosition && rowPosition <= upperPosition) {
					row = SpawnRow(row.rowIndex + 1);
					mShopRows.Add(row);
				} else {
					break;
				}
			}
		}
	}
	#endregion
	
	#region public
	
	/// <summary>
	/// Returns the coroutine that handles input, so a caller can yield on it until the booth
	/// closes.
	/// </summary>
	public Coroutine ShowShopBooth()
	{
		UISound.Instance.OpenMenu();
		
		// Pools and lists are created on the first show only; later shows reuse them.
		if (mItems == null) {
			mItems = new List<int>();
			mShopRowPool = new GameObjectPool<ShopRow>(8, null);
			mShopRows = new List<ShopRow>();
			mArtifactPool = new ArtifactPool(8);
			mCostumePool = new CostumePool(8);

			for (int i = rows.Length - 1; i >= 0; i--) {
				ShopRow row = rows[i];
				mShopRowPool.Despawn(row);
				SMMTools.SetActive(row.gameObject, false);
			}
		} 

		mSelectedRowIndex = -1;

		// LoadItems must fill mItems before ReloadRows, because the padder height and the row
		// layout both read its count.
		LoadItems();
		
		// The coroutine sets this shop input flag again, and clears it when the booth closes.
		GamePad.level |= GamePad.LEVEL_SHOP;
		keysLabel.text = Bridge.ToNGUIText("[button:accept] NEXT   [button:cancel] EXIT");
		
		ReloadWallet();
		ReloadRows();
		ReloadAllRowContent();
		SMMTools.SetActive(gameObject, true);
		return StartCoroutine(StepShowShopBooth());
	}

	/// <summary>
	/// Rows that are not spawned yet get their highlight in SpawnRow, so only the spawned rows are
	/// updated here.
	/// </summary>
	public void SelectRow(int value)
	{
		if (mSelectedRowIndex == value)
			return;
		
		mSelectedRowIndex = value;
		
		for (int i = mShopRows.Count - 1; i >= 0; i--) {
			ShopRow row = mShopRows[i];
			row.SetHighlighted(row.rowIndex == mSelectedRowIndex);
		}

		ReloadSelectedItem();
	}

	private void ReloadSelectedItem()
	{
		if (mItems == null)
			return;
		
		int totalRows = mItems.Count;
		// An empty list hides and returns both preview models and clears the description.
		if (totalRows <= 0) {
			if (mArtifactController != null) {
				SMMTools.SetActive(mArtifactController.gameObject, false);
				mArtifactPool.Despawn(mArtifactController);
				mArtifactController = null;
			}
			if (mCostumeController != null) {
				SMMTools.SetActive(mCostumeController.gameObject, false);
				mCostumePool.Despawn(mCostumeController);
				mCostumeController = null;
			}
			descriptionLabel.text = string.Empty;

			return;
		}
		
		if (mSelectedRowIndex >= totalRows)
			return;
		
		int item = mItems[mSelectedRowIndex];
		// Only one preview exists at a time: a costume entry despawns the artifact preview, and
		// the reverse happens below. A preview for the same key is kept instead of being
		// respawned.
		if ((item & COSTUME_FLAG) > 0) {
			int costumeKey = item & ITEM_MASK;
			descriptionLabel.text = Costume.GetShopDescription(costumeKey, (byte)shopId);
			if (mArtifactController != null) {
				SMMTools.SetActive(mArtifactController.gameObject, false);
				mArtifactPool.Despawn(mArtifactController);
				mArtifactController = null;
			}
			if (mCostumeController != null && mCostumeController.costumeKey != costumeKey) {
				SMMTools.SetActive(mCostumeController.gameObject, false);
				mCostumePool.Despawn(mCostumeController);
				mCostumeController = null;
			}
			if (mCostumeController == null) {
				mCostumeController = mCostumePool.Spawn(costumeKey, costumePlaceHolder.position, Quaternion.identity);
				Transform um = mCostumeController.body;
				um.parent = costumePlaceHolder;
				um.localPosition = Vector3.zero;
				um.localScale = Vector3.one;
				um.localRotation = Quaternion.identity;
			}
			SMMTools.SetActive(mCostumeController.gameObject, true);

		} else {
			int artifactKey = item & ITEM_MASK;
			descriptionLabel.text = Artifact.GetShopDescription(artifactKey, (byte)shopId);
			if (mCostumeController != null) {
				SMMTools.SetActive(mCostumeController.gameObject, false);
				mCostumePool.Despawn(mCostumeController);
				mCostumeController = null;
			}
			// In shop 8 the preview is requested with key -1 rather than the row's key. The
			// description above still uses the real key.
			if (shopId == 8) {
				artifactKey = -1;
			}
			if (mArtifactController != null && mArtifactController.artifactKey != artifactKey) {
				SMMTools.SetActive(mArtifactController.gameObject, false);
				mArtifactPool.Despawn(mArtifactController);
				mArtifactController = null;
			}
			if (mArtifactController == null) {
				mArtifactController = mArtifactPool.Spawn(artifactKey, artifactPlaceHolder.position, Quaternion.identity);
				Transform artifactTransform = mArtifactController.transform;
				artifactTransform.parent = artifactPlaceHolder;
				artifactTransform.localPosition = Vector3.zero;
				artifactTransform.localScale = Vector3.one;
				artifactTransform.localRotation = Quaternion.identity;
			}
			SMMTools.SetActive(mArtifactController.gameObject, true);
		}
	}

	private void ReloadAllRowContent()
	{
		for (int i = mShopRows.Count - 1; i >= 0; i--) {
			ReloadRowContent(mShopRows[i]);
		}
	}

	/// <summary>
	/// Greys out rows already acquired. Other rows show the price: green when the profile's coins
	/// cover it, red otherwise.
	/// </summary>
	private void ReloadRowContent(ShopRow row)
	{
		if (mItems == null)
			return;
		
		int totalRows = mItems.Count;
		if (totalRows <= 0)
			return;

		if (row.rowIndex >= totalRows)
			return;
		
		int item = mItems[row.rowIndex];
		if ((item & COSTUME_FLAG) > 0) {
			int costumeKey = item & ITEM_MASK;

			// For costumes, "acquired" means the IN_INVENTORY status bit is set.
			int costumeStatus = Preference.profile.GetCostumeStatus(costumeKey);
			bool isAcquired = ((costumeStatus & Costume.IN_INVENTORY) > 0);
			
			row.nameLabel.text = Costume.GetShopName(costumeKey, (byte)shopId);
			
			if (isAcquired) {
				SMMTools.SetActive(row.disabledBackground, true);
				SMMTools.SetActive(row.enabledBackground, false);
				SMMTools.SetActive(row.priceContainer, false);
				row.priceLabel.color = new Color(25f / 255f, 184f / 255f, 203f / 255f);
				row.nameLabel.color = new Color(80f / 255f, 80f / 255f, 80f / 255f);
				
			} else {
				SMMTools.SetActive(row.disabledBackground, false);
				SMMTools.SetActive(row.enabledBackground, true);
				SMMTools.SetActive(row.priceContainer, true);

				int price = Costume.GetShopPrice(costumeKey, (byte)shopId);

				row.nameLabel.color = Color.white;
				if (Preference.profile.coins >= price) {
					row.priceLabel.color = Color.green;
				} else {
					row.priceLabel.color = new Color(1f, 0f, 0f);
				}
				if (price == 0) {
					row.priceLabel.text = "0";
				} else {
					row.priceLabel.text = string.Empty + price;
				}
			}
			
		} else {
			int artifactKey = item & ITEM_MASK;

			int artifactStatus = Preference.profile.GetArtifactStatus(artifactKey);
			bool isAcquired = false;
			// In shop 16 an artifact counts as acquired when it has IN_INVENTORY, and in shop 8
			// when it has IN_BLACKSMITH. In any other shop it is never greyed out.
			if (shopId == 16) {
				isAcquired = ((artifactStatus & Artifact.IN_INVENTORY) > 0);	
			} else if (shopId == 8) {
				isAcquired = ((artifactStatus & Artifact.IN_BLACKSMITH) > 0);	
			}
			
			row.nameLabel.text = Artifact.GetShopName(artifactKey, (byte)shopId);
			if (isAcquired) {
				SMMTools.SetActive(row.disabledBackground, true);
				SMMTools.SetActive(row.enabledBackground, false);
				SMMTools.SetActive(row.priceContainer, false);
				row.priceLabel.color = new Color(25f / 255f, 184f / 255f, 203f / 255f);
				row.nameLabel.color = new Color(80f / 255f, 80f / 255f, 80f / 255f);
				
			} else {
				SMMTools.SetActive(row.disabledBackground, false);
				SMMTools.SetActive(row.enabledBackground, true);
				SMMTools.SetActive(row.priceContainer, true);

				row.nameLabel.color = Color.white;
				int price = Artifact.GetShopPrice(artifactKey, (byte)shopId);

				if (Preference.profile.coins >= price) {
					row.priceLabel.color = Color.green;
				} else {
					row.priceLabel.color = new Color(1f, 0f, 0f);
				}
				if (price == 0) {
					row.priceLabel.text = "0";
				} else {
					row.priceLabel.text = string.Empty + price;
				}
			}
		}
	}

	/// <summary>
	/// Places row 3 at local y -285. The row may come from the pool still showing an earlier index,
	/// so its content and highlight are reapplied.
	/// </summary>
	public ShopRow SpawnRow(int rowIndex)
	{
		ShopRow row = mShopRowPool.Spawn(0, rowContainer.position, Quaternion.identity);
		row.rowIndex = rowIndex;
		row.body.parent = rowContainer;
		row.body.localScale = Vector3.one;
		row.body.localPosition = new Vector3(0f, -rowIndex * ROW_HEIGHT, 0f);
		row.SetDelegate(this);
		ReloadRowContent(row);
		SMMTools.SetActive(row.gameObject, true);

		row.SetHighlighted(rowIndex == mSelectedRowIndex);

		return row;
	}

	/// <summary>
	/// Returns false at either end of the list, which stops the move sound from playing.
	/// </summary>
	private bool SelectAndScrollToRelativeRow(int direction)
	{
		if (direction > 0) {
			if (mSelectedRowIndex + 1 < mItems.Count) {
				SelectRow(mSelectedRowIndex + 1);
				ScrollToRow(mSelectedRowIndex);
				return true;
			}
		} else {
			if (mSelectedRowIndex > 0) {
				SelectRow(mSelectedRowIndex - 1);
				ScrollToRow(mSelectedRowIndex);
				return true;
			}
		}
		return false;
	}

	private System.Collections.IEnumerator StepTryPurchase(int rowIndex)
	{
		// Purchases are rejected here when the index is past the list, and below when the item is
		// already owned or cannot be afforded.
		if (rowIndex >= mItems.Count) {
			UISound.Instance.UIDisabled();
			yield break;
		}
		
		int itemKey = mItems[rowIndex];
		if ((itemKey & COSTUME_FLAG) > 0) {
			int costumeKey = itemKey & ITEM_MASK;
			int price = Costume.GetShopPrice(costumeKey, (byte)shopId);
			int costumeStatus = Preference.profile.GetCostumeStatus(costumeKey);
			
			if ((costumeStatus & Costume.IN_INVENTORY) > 0) {
				UISound.Instance.UIDisabled();
				yield break;
			}
			
			if (Preference.profile.coins >= price) {
				UISound.Instance.UIOk();
				yield return confirmBooth.ShowConfirm(string.Format("Buy {0}?", Costume.GetShopName(costumeKey, (byte)shopId)), "Buy", "No", true);
				if (confirmBooth.resultValue) {
					UISound.Instance.Purchase();
					// The status is saved as a byte after READ is cleared and IN_INVENTORY is set.
					// Coins, achievements and the status are then committed together.
					costumeStatus &= ~Costume.READ;
					costumeStatus |= Costume.IN_INVENTORY;
					
					Preference.profile.AddCoins(-price);
					Preference.profile.SetCostumeStatus(costumeKey, (byte)costumeStatus);
					Preference.profile.ReportAchievementScore(Achievement.SCORE_COLLECT_COSTUME, (byte)Preference.profile.CountAcquiredCostumes());
					Preference.profile.ReportCompletionAchievementScore();
					Preference.profile.dirty = true;
					Preference.profile.Commit();
					
					World.current.gui.ShowCostume(costumeKey);

					// Bought items stay in mItems until the next show and appear greyed out,
					// because ReloadRowContent now sees the new status bits.
					ReloadAllRowContent();
					ReloadWallet();

					// Waits out frames where accept still reads as newly pressed, so the outer
					// loop does not treat the same press as another purchase.
					while (GamePad.GetButtonDown(GamePad.BUTTON_ACCEPT)) {
						yield return null;
					}
					
				} else {
					while (GamePad.GetButtonDown(GamePad.BUTTON_CANCEL)) {
						yield return null;
					}
				}
			} else {
				UISound.Instance.UIDisabled();
			}
		} else {
			int artifactKey = itemKey & ITEM_MASK;
			int price = Artifact.GetShopPrice(artifactKey, (byte)shopId);
			int artifactStatus = Preference.profile.GetArtifactStatus(artifactKey);
			if (shopId == 16) {
				if ((artifactStatus & Artifact.IN_INVENTORY) > 0) {
					UISound.Instance.UIDisabled();
					yield break;
				}
			} else if (shopId == 8) {
				if ((artifactStatus & Artifact.IN_INVENTORY) > 0) {
					UISound.Instance.UIDisabled();
					yield break;
				}
				if ((artifactStatus & Artifact.IN_BLACKSMITH) > 0) {
					UISound.Instance.UIDisabled();
					yield break;
				}
			}

			if (Preference.profile.coins >= price) {
				UISound.Instance.UIOk();
				yield return confirmBooth.ShowConfirm(string.Format("Buy {0}?", Artifact.GetShopName(artifactKey, (byte)shopId)), "Buy", "No", true);
				if (confirmBooth.resultValue) {
					UISound.Instance.Purchase();

					// A shop 16 purchase moves the artifact from the blacksmith state into the
					// inventory, switches it on, selects it and reloads mods.
					if (shopId == 16) {
						artifactStatus &= ~Artifact.READ;
						artifactStatus &= ~Artifact.IN_BLACKSMITH;
						artifactStatus |= Artifact.IN_INVENTORY;
						artifactStatus |= Artifact.ON;
						artifactStatus |= Artifact.HAS_FORGED;

						Preference.profile.AddCoins(-price);
						Preference.profile.SetArtifactStatus(artifactKey, (byte)artifactStatus);
						Preference.profile.ReportAchievementScore(Achievement.SCORE_COLLECT_ARTIFACT, (byte)Preference.profile.CountCraftedArtifacts());
						Preference.profile.ReportCompletionAchievementScore();

						Preference.profile.selectedArtifact = artifactKey;
						Preference.profile.dirty = true;
						Preference.profile.Commit();
						Bridge.shared.ReloadMods();

					} else if (shopId == 8) {
						artifactStatus &= ~Artifact.READ;
						artifactStatus &= ~Artifact.IN_SHOP;
						artifactStatus |= Artifact.IN_BLACKSMITH;
						artifactStatus |= Artifact.HAS_PURCHASED;

						Preference.profile.AddCoins(-price);
						Preference.profile.SetArtifactStatus(artifactKey, (byte)artifactStatus);

						Preference.profile.selectedArtifact = artifactKey;
						Preference.profile.dirty = true;
						Preference.profile.Commit();
					}

					ReloadAllRowContent();
					ReloadWallet();
					
					while (GamePad.GetButtonDown(GamePad.BUTTON_ACCEPT)) {
						yield return null;
					}
					
				} else {
					while (GamePad.GetButtonDown(GamePad.BUTTON_CANCEL)) {
						yield return null;
					}
				}
				
			} else {
				UISound.Instance.UIDisabled();
			}
		}
	}

	private System.Collections.IEnumerator StepShowShopBooth()
	{
		GamePad.level |= GamePad.LEVEL_SHOP;
		World.current.curtain.FadeTo(0.5f, 0.8f);

		float savedTimeScale = Time.timeScale;
		// Game time is nearly frozen. Hold-to-repeat divides deltaTime by timeScale to get back
		// roughly real seconds.
		Time.timeScale = 0.0000001f;

		int totalArtifacts = mItems.Count;

		// Waits one frame before selecting row 0 and jumping the scroll with no animation.
		yield return null;
		SelectRow(0);
		ScrollToRow(0, false);

		while (true) {
			if (GamePad.GetButtonDown(GamePad.BUTTON_ACCEPT) || mClicked) {
				mClicked = false;
				yield return StartCoroutine(StepTryPurchase(mSelectedRowIndex));
				
			} else if (GamePad.GetButtonDown(GamePad.BUTTON_CANCEL)) {
				UISound.Instance.UICancel();
				yield return null;
				
				// The saved time scale is restored only on exit through cancel.
				Time.timeScale = savedTimeScale;
				GamePad.level &= ~GamePad.LEVEL_SHOP;
				World.current.curtain.FadeTo(0f, 0.8f);
				SMMTools.SetActive(gameObject, false);
				yield break;
			}

			float yy = GamePad.GetAxis(GamePad.AXIS_VERTICAL, 0);
			
			// Pushing the stick down moves to the next index. Holding it repeats after 0.4 s, then
			// every 0.1 s for counts 2 to 4, every 0.05 s for 5 to 8, and every 0.025 s after
			// that.
			if (yy < -0.2f) {
				if (SelectAndScrollToRelativeRow(1)) {
					UISound.Instance.UIMove();
				}
				
				int counter = 1;
				float timer = 0.4f;
				
				while (GamePad.GetAxis(GamePad.AXIS_VERTICAL, 0) < -0.2f) {
					float dt = Time.deltaTime / Time.timeScale;
					timer -= dt;
					
					if (timer <= 0f) {
						counter++;
						if (counter > 8) {
							timer = 0.025f;
						} else if (counter > 4) {
							timer = 0.05f;
						} else {
							timer = 0.1f;
						}
						if (SelectAndScrollToRelativeRow(1)) {
							UISound.Instance.UIMove();
						}
					}
					
					yield return null;
				}
				
			} else if (yy > 0.2f) {
				if (SelectAndScrollToRelativeRow(-1)) {
					UISound.Instance.UIMove();
				}
				
				int counter = 1;
				float timer = 0.4f;
				
				while (GamePad.GetAxis(GamePad.AXIS_VERTICAL, 0) > 0.2f) {
					float dt = Time.deltaTime / Time.timeScale;
					timer -= dt;
					
					if (timer <= 0f) {
						counter++;
						if (counter > 8) {
							timer = 0.025f;
						} else if (counter > 4) {
							timer = 0.05f;
						} else {
							timer = 0.1f;
						}
						if (SelectAndScrollToRelativeRow(-1)) {
							UISound.Instance.UIMove();
						}
					}
					
					yield return null;
				}
			}
			
			yield return null;
		}
	}

	/// <summary>
	/// Also copies the coins into shownCoins. Values below 10 get a leading zero (7 gives "07");
	/// larger ones use group separators (12345 gives "12,345" in an English culture).
	/// </summary>
	private void ReloadWallet()
	{
		int coins = Preference.profile.coins;
		Preference.profile.shownCoins = coins;
		if (coins < 10) {
			walletLabel.text = string.Format("0{0}", coins);
		} else {
			walletLabel.text = string.Format("{0:n0}", coins);
		}
	}
	#endregion

	#region unity
	private void Awake()
	{
		// Debug mode opens the booth at once, and LoadItems then lists every shop item whatever
		// its status.
		if (debug) {
			ShowShopBooth();
		}
	}
	#endregion
	
	#region public
	/// <summary>
	/// Shop 16 lists artifacts that are IN_BLACKSMITH and have neither HAS_FORGED nor IN_INVENTORY.
	/// Shop 8 lists artifacts and costumes that are IN_SHOP and have none of HAS_PURCHASED,
	/// IN_INVENTORY or IN_BLACKSMITH. For any other shopId, mItems is left as it was.
	/// </summary>
	private void LoadItems()
	{
		if (shopId == 16) {
			mItems.Clear();

			int totalShopArtifacts = Artifact.GetTotalShopArtifacts();
			for (int i = 0; i < totalShopArtifacts; i++) {
				int item = Artifact.GetShopArtifactKey(i);
				int artifactStatus = Preference.profile.GetArtifactStatus(item);
				if (!debug) {
					if ((artifactStatus & Artifact.HAS_FORGED) > 0)
						continue;
					if ((artifactStatus & Artifact.IN_INVENTORY) > 0)
						continue;
					if ((artifactStatus & Artifact.IN_BLACKSMITH) <= 0)
						continue;
				}

				mItems.Add(item);

				// Every listed item is marked READ, and the final Commit saves these flags.
				if ((artifactStatus & Artifact.READ) <= 0) {
					Preference.profile.SetArtifactStatus(item, (byte) (artifactStatus | Artifact.READ));
				}
			}

		} else if (shopId == 8) {
			mItems.Clear();
			
			int totalShopArtifacts = Artifact.GetTotalShopArtifacts();
			for (int i = 0; i < totalShopArtifacts; i++) {
				int item = Artifact.GetShopArtifactKey(i);
				int artifactStatus = Preference.profile.GetArtifactStatus(item);
				if (!debug) {
					if ((artifactStatus & Artifact.HAS_PURCHASED) > 0)
						continue;
					if ((artifactStatus & Artifact.IN_INVENTORY) > 0)
						continue;
					if ((artifactStatus & Artifact.IN_BLACKSMITH) > 0)
						continue;
					if ((artifactStatus & Artifact.IN_SHOP) <= 0)
						continue;
				}
				
				mItems.Add(item);
				
				if ((artifactStatus & Artifact.READ) <= 0) {
					Preference.profile.SetArtifactStatus(item, (byte) (artifactStatus | Artifact.READ));
				}
			}

			int totalShopCostumes = Costume.GetTotalShopCostumes();
			for (int i = 0; i < totalShopCostumes; i++) {
				int item = Costume.GetShopCostumeKey(i);
				int costumeStatus = Preference.profile.GetCostumeStatus(item);
				if (!debug) {
					if ((costumeStatus & Costume.HAS_PURCHASED) > 0)
						continue;
					if ((costumeStatus & Costume.IN_INVENTORY) > 0)
						continue;
					if ((costumeStatus & Costume.IN_BLACKSMITH) > 0)
						continue;
					if ((costumeStatus & Costume.IN_SHOP) <= 0)
						continue;
				}
				
				// Costume keys get COSTUME_FLAG so that later code can tell them apart from
				// artifacts in the same list.
				mItems.Add(item | COSTUME_FLAG);
				
				if ((costumeStatus & Costume.READ) <= 0) {
					Preference.profile.SetCostumeStatus(item, (byte) (costumeStatus | Costume.READ));
				}
			}
		}
		SMMTools.SetActive(emptyLabel, mItems.Count <= 0);
		Preference.profile.Commit();
	}
	#endregion
	
	#region ShopRowDelegate
	public void OnClickShopRow(ShopRow sender)
	{
		mClicked = true;
		SelectRow(sender.rowIndex);
		ScrollToRow(mSelectedRowIndex);
	}
	
	public void OnMouseOverShopRow(ShopRow sender)
	{
		UISound.Instance.UIMove();
	}
	
	public void OnHighlightShopRow(ShopRow sender)
	{
		// A hover that arrives while the mouse is still does not change the selection, and it
		// removes the highlight from any row other than the selected one.
		if (mLastMousePoint == Input.mousePosition) {
			if (sender.rowIndex != mSelectedRowIndex) {
				sender.SetHighlighted(false);
			}
			return;
		}
		mLastMousePoint = Input.mousePosition;
		
		SelectRow(sender.rowIndex);
	}
	#endregion
}
