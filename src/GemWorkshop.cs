/*
 * Runs a four-mode gem workshop window (socketing, merging, unsocketing and drilling) as static
 * state drawn and driven by an ActionMenu. Each frame, DrawWindow and Update both call Refresh,
 * which resets state when a different menu appears, advances the pending socket and drill
 * watchers, drops stale selections and rebuilds the filtered inventory grid. HandleInput turns
 * clicks, scrolling, drags and keys into selection changes or a PerformAction call. PerformAction
 * sends a server request and arms a watcher with a 20-second deadline. Server replies come back
 * through OnServerMessage, RefreshEnchant and HandleDialog, which confirm results by comparing
 * inventory snapshots or pick the matching menu option.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class GemWorkshop
{
	/// <summary>
	/// Inventory cells shown in the grid; Refresh clears and refills it on every call, so indexes
	/// into it are valid only for the current frame.
	/// </summary>
	private static readonly List<InventoryEntry> entries = new List<InventoryEntry>();

	/// <summary>
	/// Seven entries, matching the Player.GemMergeItems array built for merging.
	/// </summary>
	private static readonly Item[] selectedSlots = new Item[7];

	/// <summary>
	/// Menu the state belongs to; when Refresh sees a different menu it calls ResetState, so state
	/// does not carry over between menus.
	/// </summary>
	private static ActionMenu activeMenu;

	/// <summary>
	/// Current tab, clamped to 0..3 and used to index TabTitles and the footer hints: 0 sockets one
	/// gem, 1 merges gems, 2 unsockets, 3 drills.
	/// </summary>
	private static int mode;

	/// <summary>
	/// Main item of the operation: the equipment in modes 0, 2 and 3, and the same object as
	/// selectedSlots[0] when merging in mode 1.
	/// </summary>
	private static Item selectedItem;

	private static float inventoryScroll;

	private static float tooltipScroll;

	/// <summary>
	/// Keyboard-focused entry in entries, or -1 when nothing has focus.
	/// </summary>
	private static int focusIndex = -1;

	/// <summary>
	/// Pointer Y from the previous drag frame; each frame's scroll delta is the difference from it.
	/// </summary>
	private static float dragLastY;

	/// <summary>
	/// Total pointer travel of the current drag; more than 6 units on release counts as a scroll,
	/// not a tap.
	/// </summary>
	private static float dragDistance;

	/// <summary>
	/// Real-time limit shared by the unsocket and drill waits; Refresh, CheckDrillProgress and
	/// HandleDialog all give up once it has passed.
	/// </summary>
	private static float pendingDeadline;

	/// <summary>
	/// When set, HandleDialog answers a plain drill option by offering the fast-drill confirmation
	/// instead of starting a normal drill.
	/// </summary>
	private static bool autoConfirm;

	/// <summary>
	/// True from sending a socket request until CheckSocketResult settles it; while true, IsBusy
	/// blocks input and PerformAction.
	/// </summary>
	private static bool socketPending;

	/// <summary>
	/// Set by OnServerMessage when the success text arrives; CheckSocketResult does not compare
	/// inventory before this is set.
	/// </summary>
	private static bool socketConfirmed;

	private static Item socketTarget;

	private static int socketTargetIndex;

	private static int socketGemIndex;

	private static int socketGemId;

	/// <summary>
	/// Socket values of the target taken just before the request; CheckSocketResult compares the
	/// updated item against it.
	/// </summary>
	private static int[] socketValuesBefore;

	private static float socketDeadline;

	/// <summary>
	/// Drill watcher phase: 0 idle, 1 waiting for a drill started from idle to begin, 2 waiting for
	/// the reopened item menu, 3 waiting for the drill to finish or start.
	/// </summary>
	private static int drillStage;

	/// <summary>
	/// Slot count and signature saved by BeginDrillWatch, so CheckDrillProgress can spot unrelated
	/// changes to the item.
	/// </summary>
	private static int drillSlotCount;

	private static int fastDrillCost;

	private static string drillSignature;

	private static bool dragging;

	private static bool draggingTooltip;

	private static bool awaitingUnsocket;

	private static bool awaitingDrill;

	private static Item pendingItem;

	private static int pendingIndex;

	private const int Columns = 5;

	private const float CellSize = 69.833336f;

	private const float CellGap = 5f;

	/// <summary>
	/// Equals CellSize plus CellGap (69.833336 + 5); the draw, scroll and focus code use these
	/// numbers inline.
	/// </summary>
	private const float CellStride = 74.833336f;

	private static int subTab;

	private static readonly Rect FastDrillButtonRect = new Rect(326f, 449f, 174f, 30f);

	private static readonly Rect ClearButtonRect = new Rect(44f, 449f, 102f, 30f);

	/// <summary>
	/// Indexed by mode, so its order must match the mode numbers used in PerformAction and
	/// DrawWorkArea.
	/// </summary>
	private static readonly string[] TabTitles = new string[4] { "Đính ngọc", "Nhập ngọc", "Tháo ngọc", "Đục lỗ" };

	/// <summary>
	/// Grid viewport in virtual UI units; five columns of CellStride fill its width of 369.17.
	/// </summary>
	private static readonly Rect InventoryRect = new Rect(544f, 153f, 369.16666f, 294.33334f);

	private static readonly Rect TooltipRect = new Rect(46f, 273f, 454f, 66f);

	private static GUIStyle labelStyle;

	private static readonly Color TextColor = (Color)new Color32((byte)211, (byte)239, (byte)242, byte.MaxValue);

	private static readonly Color MutedColor = (Color)new Color32((byte)147, (byte)180, (byte)187, byte.MaxValue);

	private static readonly Color AccentColor = (Color)new Color32((byte)91, (byte)231, (byte)229, byte.MaxValue);

	private static readonly Rect CloseButtonRect = new Rect(892f, 26f, 34f, 31f);

	/// <summary>
	/// Lists one value for each part whose Kind.Id is 16 and that is not broken, in part order,
	/// turning the stored amount 65535 into -1. For example, parts with amounts 65535, 7 and 65535
	/// give [-1, 7, -1]. Returns an empty array for a null item or null Parts.
	/// </summary>
	private static int[] GetSocketValues(Item item)
	{
		List<int> list = new List<int>();
		if (item != null && item.Parts != null)
		{
			ItemSlot[] parts = item.Parts;
			foreach (ItemSlot slot in parts)
			{
				if (slot != null && slot.Kind != null && slot.Kind.Id == 16 && !slot.IsBroken)
				{
					list.Add((slot.Amount == 65535) ? (-1) : slot.Amount);
				}
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Only acts while a socket request is pending. A failure message ends the wait at once. A
	/// success text counts after trimming whitespace and trailing periods, so the same text ending
	/// in "." or "..." also matches. A success only marks the request confirmed; CheckSocketResult
	/// still checks the inventory before accepting it.
	/// </summary>
	public static void OnServerMessage(string message, bool failed)
	{
		if (socketPending)
		{
			if (failed)
			{
				socketPending = false;
				Toast.Clear();
			}
			else if (!string.IsNullOrEmpty(message) && message.Trim().TrimEnd('.') == "Đính ngọc thành công")
			{
				socketConfirmed = true;
				CheckSocketResult();
			}
		}
	}

	/// <summary>
	/// Settles a pending socket request. Leaving the workshop, leaving mode 0, losing the
	/// connection or passing the deadline cancels it. After confirmation, the item at the saved
	/// index must have the same template and the same number of socket values, and every changed
	/// value must have gone from -1 to the socketed gem id. For example, [-1, 7, -1] becoming
	/// [gemId, 7, -1] is one change and succeeds. Zero changes keeps waiting for a later refresh,
	/// and two or more changes also keeps waiting.
	/// </summary>
	private static void CheckSocketResult()
	{
		if (!socketPending)
		{
			return;
		}
		if (!IsWorkshopOpen(activeMenu) || mode != 0 || !AppState.GetInstance().IsConnected() || Time.realtimeSinceStartup > socketDeadline)
		{
			socketPending = false;
			Toast.Clear();
			return;
		}
		if (!socketConfirmed)
		{
			return;
		}
		Item[] inventory = Player.Inventory;
		// Reads by the saved index instead of the saved object, because an inventory update can
		// replace the Item instance in that slot.
		Item target = ((inventory != null && socketTargetIndex >= 0 && socketTargetIndex < inventory.Length) ? inventory[socketTargetIndex] : null);
		if (target == null || target.Template == null || target.Template.Id != socketTarget.Template.Id)
		{
			socketPending = false;
			Toast.Clear();
			return;
		}
		int[] values = GetSocketValues(target);
		if (values.Length != socketValuesBefore.Length)
		{
			socketPending = false;
			Toast.Clear();
			return;
		}
		int changed = 0;
		for (int i = 0; i < values.Length; i++)
		{
			if (values[i] != socketValuesBefore[i])
			{
				if (socketValuesBefore[i] != -1 || values[i] != socketGemId)
				{
					socketPending = false;
					Toast.Clear();
					return;
				}
				changed++;
			}
		}
		if (changed != 1)
		{
			return;
		}
		// On success the selection is rebuilt so the same equipment stays chosen and another gem
		// of the same kind is preselected for the next socketing.
		selectedItem = target;
		Array.Clear(selectedSlots, 0, selectedSlots.Length);
		Item gem = ((socketGemIndex >= 0 && socketGemIndex < inventory.Length) ? inventory[socketGemIndex] : null);
		// Prefers the gem at its old index; if that stack is gone or empty, takes the first
		// inventory stack with the same template id and a count above zero, or leaves the slot
		// empty when none exists.
		if (gem == null || gem.Template == null || gem.Template.Id != socketGemId || gem.Enchant < 1)
		{
			gem = null;
			Item[] candidates = inventory;
			foreach (Item candidate in candidates)
			{
				if (candidate != null && candidate.Template != null && candidate.Template.Id == socketGemId && candidate.Enchant > 0)
				{
					gem = candidate;
					break;
				}
			}
		}
		selectedSlots[0] = gem;
		socketPending = false;
		Toast.Clear();
	}

	public static void RefreshEnchant()
	{
		CheckSocketResult();
	}

	/// <summary>
	/// Shows the fast-drill button only in mode 3, for a selected item that is not hidden and has
	/// fewer than 5 slots.
	/// </summary>
	private static bool CanFastDrill => mode == 3 && selectedItem != null && !selectedItem.IsHidden && ItemHelper.GetSlotIndices(selectedItem).Count < 5;

	/// <summary>
	/// Builds a text fingerprint of template id, Weight, Enchant and each part other than kinds 15
	/// and 16 as "|kind=amount", for example "120|3|1|9=5". Changes to parts of kind 15 or 16
	/// therefore never change the signature, while any other change does. A null item gives an
	/// empty string.
	/// </summary>
	private static string BuildSignature(Item item)
	{
		if (item == null || item.Template == null)
		{
			return "";
		}
		string text = item.Template.Id + "|" + item.Weight + "|" + item.Enchant;
		if (item.Parts != null)
		{
			ItemSlot[] parts = item.Parts;
			foreach (ItemSlot slot in parts)
			{
				if (slot != null && slot.Kind != null && slot.Kind.Id != 15 && slot.Kind.Id != 16)
				{
					text = text + "|" + slot.Kind.Id + "=" + slot.Amount;
				}
			}
		}
		return text;
	}

	/// <summary>
	/// Captures a drill baseline from pendingItem and restarts the 20-second deadline; callers must
	/// set pendingItem and pendingIndex first.
	/// </summary>
	private static void BeginDrillWatch(int stage)
	{
		drillStage = stage;
		drillSlotCount = ItemHelper.GetSlotIndices(pendingItem).Count;
		drillSignature = BuildSignature(pendingItem);
		pendingDeadline = Time.realtimeSinceStartup + 20f;
	}

	/// <summary>
	/// Advances the drill watcher on every Refresh. A closed workshop, another mode, a lost
	/// connection, a passed deadline, a changed signature, or an open message dialog with a text
	/// other than the two drill texts resets the watcher. Stage 1 waits until the item is hidden
	/// and the in-progress dialog is shown, then closes the dialog and reopens the item menu as
	/// stage 2. Stage 3 ends once the item has started (turned hidden) or is visible again.
	/// </summary>
	private static void CheckDrillProgress()
	{
		if (drillStage == 0)
		{
			return;
		}
		if (!IsWorkshopOpen(activeMenu) || mode != 3 || !AppState.GetInstance().IsConnected() || Time.realtimeSinceStartup > pendingDeadline)
		{
			drillStage = 0;
			awaitingDrill = false;
			return;
		}
		// The item is re-read by index, so a moved or removed item yields null, gives an empty
		// signature and stops the watcher.
		Item item = ((Player.Inventory != null && pendingIndex >= 0 && pendingIndex < Player.Inventory.Length) ? Player.Inventory[pendingIndex] : null);
		if (BuildSignature(item) != drillSignature)
		{
			drillStage = 0;
			awaitingDrill = false;
			return;
		}
		int count = ItemHelper.GetSlotIndices(item).Count;
		if (GameMain.ActiveDialog is MessageDialog dialog && dialog.Lines != null)
		{
			string text = string.Join("", dialog.Lines);
			if (text != "Đang tiến hành đục lỗ" && text != "Đục lỗ thành công")
			{
				drillStage = 0;
				awaitingDrill = false;
				return;
			}
		}
		if (drillStage == 1)
		{
			// A slot count that changed before the drill was seen to start means the state no
			// longer matches what was confirmed, so the watch ends.
			if (count != drillSlotCount)
			{
				drillStage = 0;
			}
			else
			{
				if (!item.IsHidden || !(GameMain.ActiveDialog is MessageDialog progressDialog) || progressDialog.Lines == null || string.Join("", progressDialog.Lines) != "Đang tiến hành đục lỗ")
				{
					return;
				}
				GameMain.ClearDialog();
				selectedItem = (pendingItem = item);
				drillStage = 2;
				awaitingDrill = true;
				autoConfirm = true;
				// Using the bag item again brings back the item's option dialog, which
				// HandleDialog answers in stage 2 using the cost saved earlier.
				ServerMessenger.GetInstance().SendUseBagItem((sbyte)pendingIndex, 1);
			}
		}
		else if (drillStage == 3 && (item.IsHidden || count == drillSlotCount + 1))
		{
			// started is true only when the item was visible at the last capture and is hidden
			// now; on that change, or on a visible item (for example with one more slot), the
			// watcher stops. Otherwise it keeps waiting.
			bool started = !pendingItem.IsHidden && item.IsHidden;
			selectedItem = (pendingItem = item);
			if (started || !item.IsHidden)
			{
				drillStage = 0;
			}
		}
	}

	/// <summary>
	/// True only while the GUI is on, the given menu is GameMain.Menu and active, and its Mode is
	/// 19 or 20.
	/// </summary>
	public static bool IsWorkshopOpen(ActionMenu menu)
	{
		if (InterfaceRenderer.GuiEnabled && menu != null && menu == GameMain.Menu && menu.isActive)
		{
			if (menu.Mode != 19)
			{
				return menu.Mode == 20;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clears the selection, the grid, scrolling, drags and all pending flags and watchers; the
	/// mode is left alone, so callers set it afterwards.
	/// </summary>
	public static void ResetState()
	{
		activeMenu = null;
		selectedItem = null;
		Array.Clear(selectedSlots, 0, selectedSlots.Length);
		entries.Clear();
		tooltipScroll = (inventoryScroll = 0f);
		focusIndex = -1;
		subTab = 0;
		dragging = (draggingTooltip = false);
		autoConfirm = (awaitingDrill = (awaitingUnsocket = false));
		drillStage = 0;
		socketPending = false;
	}

	/// <summary>
	/// Does nothing unless the splash screen is current. Sets activeMenu before the next Refresh
	/// runs, so Refresh does not reset the state or overwrite the chosen tab with menu.SubMode. The
	/// item is preselected only if ItemHelper.CanPerformAction accepts it for that mode.
	/// </summary>
	public static void Open(int tab, Item item = null)
	{
		if (GameMain.CurrentScreen == GameMain.SplashScreen)
		{
			if (GameMain.Menu == null)
			{
				GameMain.Menu = new ActionMenu();
			}
			GameMain.SubMenu = null;
			GameMain.Menu.ShowStoreTab();
			GameMain.Menu.Enter();
			ResetState();
			activeMenu = GameMain.Menu;
			mode = Mathf.Clamp(tab, 0, 3);
			if (item != null && ItemHelper.CanPerformAction(item, mode))
			{
				selectedItem = item;
			}
		}
	}

	private static int IndexOf(Item item)
	{
		return ItemHelper.IndexOfItem(Player.Inventory, item);
	}

	/// <summary>
	/// Runs before both drawing and input, so both work from the same inventory snapshot. The
	/// watchers are advanced before the stale-selection checks, because a confirmed socket result
	/// can replace selectedItem and the first gem slot.
	/// </summary>
	private static void Refresh(ActionMenu menu)
	{
		if (menu == GameMain.Menu)
		{
			GameMain.SubMenu = null;
		}
		if (activeMenu != menu)
		{
			ResetState();
			activeMenu = menu;
			// A newly seen menu starts in mode 0 or 1 only; modes 2 and 3 are reached through Open
			// or the tab buttons.
			mode = Mathf.Clamp(menu.SubMode, 0, 1);
		}
		CheckSocketResult();
		CheckDrillProgress();
		if (selectedItem != null && IndexOf(selectedItem) < 0)
		{
			selectedItem = null;
			tooltipScroll = 0f;
		}
		for (int i = 0; i < selectedSlots.Length; i++)
		{
			// Gem slots whose stack has left the inventory or dropped to a count of zero are
			// cleared, so PerformAction never counts an empty stack.
			if (selectedSlots[i] != null && (IndexOf(selectedSlots[i]) < 0 || selectedSlots[i].Enchant <= 0))
			{
				selectedSlots[i] = null;
			}
		}
		entries.Clear();
		foreach (int index in ItemHelper.FindMatchingSlots(Player.Inventory, mode))
		{
			// Selected items are left out of the grid, so clicking a grid cell always adds an item
			// instead of toggling off one already chosen.
			if (MatchesFilter(Player.Inventory[index]) && !IsSelected(Player.Inventory[index]))
			{
				entries.Add(new InventoryEntry
				{
					inventoryIndex = index,
					item = Player.Inventory[index]
				});
			}
		}
		// Clamps again because the list may have shrunk since the last frame.
		inventoryScroll = Mathf.Clamp(inventoryScroll, 0f, MaxInventoryScroll);
		if ((awaitingUnsocket || awaitingDrill) && (!AppState.GetInstance().IsConnected() || Time.realtimeSinceStartup > pendingDeadline))
		{
			awaitingUnsocket = (awaitingDrill = false);
		}
	}

	/// <summary>
	/// Content height minus the viewport height, never negative. Example: 23 entries give 5 rows, 5
	/// × 74.83 − 5 = 369.17, and 369.17 − 294.33 leaves 74.83 units of scroll.
	/// </summary>
	private static float MaxInventoryScroll => Mathf.Max(0f, (float)Mathf.CeilToInt((float)entries.Count / 5f) * 74.833336f - 5f - InventoryRect.height);

	/// <summary>
	/// Places index i at column i % 5 and row i / 5; index 7 falls in column 2, row 1, at x = 544 +
	/// 149.67 and y = 153 + 74.83 − inventoryScroll.
	/// </summary>
	private static Rect GetCellRect(int index)
	{
		return new Rect(InventoryRect.x + (float)(index % 5) * 74.833336f, InventoryRect.y + (float)(index / 5) * 74.833336f - inventoryScroll, 69.833336f, 69.833336f);
	}

	private static bool IsCellVisible(Rect cell)
	{
		return ItemRenderer.Overlaps(cell, InventoryRect);
	}

	private static bool IsSelected(Item item)
	{
		if (selectedItem == item)
		{
			return true;
		}
		Item[] slots = selectedSlots;
		foreach (Item slot in slots)
		{
			if (slot == item)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Equipment always toggles selectedItem, and in mode 0 switches the grid to its gem sub-tab
	/// once equipment is chosen. In mode 1, selecting an item already in a slot removes it, while a
	/// new item goes to slot 0, 1 or 2 by category (12, 14, anything else), replacing whatever was
	/// there. Other modes leave slot placement to ItemHelper.ReplaceFirstSlot.
	/// </summary>
	private static void ToggleItem(Item item)
	{
		if (item == null || item.Template == null)
		{
			return;
		}
		focusIndex = -1;
		if (ItemHelper.IsEquipment(item))
		{
			selectedItem = ((selectedItem == item) ? null : item);
			tooltipScroll = 0f;
			if (mode == 0)
			{
				subTab = ((selectedItem != null) ? 1 : 0);
			}
			inventoryScroll = 0f;
			focusIndex = -1;
			return;
		}
		if (mode == 1)
		{
			for (int i = 0; i < selectedSlots.Length; i++)
			{
				if (selectedSlots[i] == item)
				{
					selectedSlots[i] = null;
					if (i == 0)
					{
						selectedItem = null;
					}
					return;
				}
			}
			int slotIndex = ((item.Template.Category == 12) ? 0 : ((item.Template.Category == 14) ? 1 : 2));
			selectedSlots[slotIndex] = item;
			if (slotIndex == 0)
			{
				selectedItem = item;
				tooltipScroll = 0f;
			}
		}
		else
		{
			ItemHelper.ReplaceFirstSlot(selectedSlots, item);
		}
	}

	/// <summary>
	/// Uses the same line-height rule as the mode 0 tooltip drawing (at least 26 units per line);
	/// this version measures text at size 20, while drawing uses 18.
	/// </summary>
	private static float GetMaxTooltipScroll()
	{
		float height = 0f;
		string[] lines = ItemHelper.BuildTooltipLines(selectedItem, true).ToArray();
		foreach (string text in lines)
		{
			height += Mathf.Max(26f, InterfaceRenderer.MeasureTextHeight(text, TooltipRect.width - 12f, 20) + 3f);
		}
		return Mathf.Max(0f, height - TooltipRect.height);
	}

	public static void DrawWindow(GuiPainter painter, ActionMenu menu)
	{
		DrawContents(painter, menu);
	}

	/// <summary>
	/// Ignored while any request or watcher is running, so only one server operation is in flight
	/// at a time. Mode 1 hands the main gem and slots 1 and 2 (only if they are still in the
	/// inventory) to GemAutoInserter. Mode 0 checks and snapshots before sending the socket
	/// request. Modes 2 and 3 arm the dialog wait and send a use request for the item.
	/// </summary>
	private static void PerformAction(ActionMenu menu, bool fast = false)
	{
		if (socketPending || drillStage != 0 || awaitingDrill || awaitingUnsocket)
		{
			return;
		}
		int index = IndexOf(selectedItem);
		if (index < 0)
		{
			GameMain.ShowMessage("Hãy chọn vật phẩm trước.");
			return;
		}
		if (mode == 1)
		{
			if (!ItemHelper.CanPerformAction(selectedItem, 1))
			{
				GameMain.ShowMessage("Cần ít nhất 5 viên ngọc chưa đạt cấp tối đa.");
				return;
			}
			Player.GemMergeItems = new Item[7];
			Player.GemMergeItems[0] = selectedItem;
			for (int i = 1; i < 3; i++)
			{
				if (IndexOf(selectedSlots[i]) >= 0)
				{
					Player.GemMergeItems[i] = selectedSlots[i];
				}
			}
			GemAutoInserter.StartAutoInsert(Player.GemMergeItems);
			return;
		}
		if (mode == 0)
		{
			// Counts how many slots reference each stack, so the same stack chosen twice needs a
			// count of at least 2.
			List<int> gemIndices = new List<int>();
			Dictionary<Item, int> counts = new Dictionary<Item, int>();
			Item[] slots = selectedSlots;
			foreach (Item gem in slots)
			{
				if (gem != null)
				{
					int gemIndex = IndexOf(gem);
					if (gemIndex < 0 || gem.Template.Category != 12)
					{
						GameMain.ShowMessage("Ngọc đã thay đổi, hãy chọn lại.");
						return;
					}
					gemIndices.Add(gemIndex);
					counts[gem] = (counts.ContainsKey(gem) ? (counts[gem] + 1) : 1);
				}
			}
			// Requires exactly one gem slot filled and at least one empty socket on the equipment.
			if (gemIndices.Count != 1 || ItemHelper.CountEmptySlots(selectedItem) < 1)
			{
				GameMain.ShowMessage("Chỉ chọn 1 viên ngọc cho mỗi lần đính.");
				return;
			}
			foreach (KeyValuePair<Item, int> pair in counts)
			{
				if (pair.Key.Enchant < pair.Value)
				{
					GameMain.ShowMessage("Không đủ số ngọc đã chọn.");
					return;
				}
			}
			// Snapshot used by CheckSocketResult; it has to be taken before the request is sent so
			// the reply can be compared with it.
			socketTarget = selectedItem;
			socketTargetIndex = index;
			socketGemIndex = gemIndices[0];
			socketGemId = Player.Inventory[socketGemIndex].Template.Id;
			socketValuesBefore = GetSocketValues(selectedItem);
			socketDeadline = Time.realtimeSinceStartup + 20f;
			socketConfirmed = false;
			socketPending = true;
			Toast.ShowStatus();
			ServerMessenger.GetInstance().SendOptionalValues(index, socketGemIndex, -1, -1);
		}
		else
		{
			if (mode == 3 && !ItemHelper.CanPerformAction(selectedItem, 3))
			{
				GameMain.ShowMessage("Trang bị đã đủ 5 lỗ.");
				return;
			}
			if (mode == 2 && !ItemHelper.CanPerformAction(selectedItem, 2))
			{
				GameMain.ShowMessage("Trang bị chưa gắn ngọc.");
				return;
			}
			if (mode == 2 || mode == 3)
			{
				// HandleDialog uses these flags to pick the next step; fast carries over as
				// autoConfirm.
				awaitingUnsocket = mode == 2;
				awaitingDrill = mode == 3;
				autoConfirm = fast;
				pendingItem = selectedItem;
				pendingIndex = index;
				pendingDeadline = Time.realtimeSinceStartup + 20f;
			}
			ServerMessenger.GetInstance().SendUseBagItem((sbyte)index, 1);
		}
	}

	/// <summary>
	/// Answers the option dialog that follows a use request, at most once per request, since both
	/// wait flags are cleared first. It returns false to let the dialog show normally when the
	/// deadline passed, the item moved, the title differs or there are no options. For drilling,
	/// only the first option is examined; for unsocketing, every option is searched by label.
	/// </summary>
	public static bool HandleDialog(string title, ObjectList options)
	{
		if (!awaitingUnsocket && !awaitingDrill)
		{
			return false;
		}
		bool wasDrilling = awaitingDrill;
		awaitingUnsocket = (awaitingDrill = false);
		if (Time.realtimeSinceStartup > pendingDeadline || IndexOf(pendingItem) != pendingIndex || title != "Bạn muốn làm gì?" || options == null)
		{
			return false;
		}
		if (wasDrilling && options.GetCount() > 0)
		{
			MenuButton first = (MenuButton)options.GetAt(0);
			bool isFastOption = first.Label.StartsWith("Đục lỗ nhanh ", StringComparison.Ordinal);
			// Stage 2 is the reopened menu after a drill started from idle. It proceeds only if
			// the first option is the finish option, or the fast option with the exact cost
			// confirmed earlier; otherwise the user is told to choose again.
			if (drillStage == 2)
			{
				drillStage = 0;
				if (first.Label == "Hoàn thành" || (isFastOption && MatchesFastDrillLabel(first.Label, fastDrillCost)))
				{
					BeginDrillWatch(3);
					ServerMessenger.GetInstance().SendCommMenu(0);
				}
				else
				{
					GameMain.ShowMessage("Giá hoặc trạng thái trang bị đã thay đổi. Hãy chọn lại.");
				}
				return true;
			}
			if (isFastOption || (autoConfirm && first.Label == "Đục lỗ"))
			{
				// The cost is read at this moment and saved in fastDrillCost, so both the
				// confirmation and the stage 2 label check use the same number.
				fastDrillCost = DrillClock.GetDrillCost(pendingItem);
				if (isFastOption && !MatchesFastDrillLabel(first.Label, fastDrillCost))
				{
					return false;
				}
				Toast.Clear();
				// The confirmation callback captures item, index and deadline, so a later change
				// to the pending fields does not change what it checks.
				GameMain.ShowConfirm("Bạn có muốn đục nhanh với giá " + fastDrillCost + " kim cương không?", new MenuButton("Đồng ý", new FastSocketAction(pendingItem, pendingIndex, pendingDeadline, first.Label == "Đục lỗ"), 1, null), new MenuButton(Strings.No(), GameMain.Menu, 1027, null));
				return true;
			}
			if (first.Label == "Đục lỗ" || first.Label == "Hoàn thành")
			{
				BeginDrillWatch(3);
				ServerMessenger.GetInstance().SendCommMenu(0);
				return true;
			}
			return false;
		}
		for (int i = 0; i < options.GetCount(); i++)
		{
			if (((MenuButton)options.GetAt(i)).Label == "Tháo ngọc")
			{
				ServerMessenger.GetInstance().SendCommMenu((sbyte)i);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Compares case-insensitively after the same gem-to-diamond text replacement DrawLabel
	/// applies, so the label must contain exactly this cost.
	/// </summary>
	private static bool MatchesFastDrillLabel(string label, int cost)
	{
		return string.Equals(GemTextNormalizer.ReplaceGemWithDiamond(label), "Đục lỗ nhanh " + cost + " kim cương", StringComparison.OrdinalIgnoreCase);
	}

	public static void Update(ActionMenu menu)
	{
		HandleInput(menu);
	}

	private static Rect GetTabRect(int index)
	{
		return new Rect(28f + (float)index * 123.75f, 76f, 118.75f, 33f);
	}

	private static Rect GetSubTabRect(int index)
	{
		return new Rect((float)(544 + index * 187), 119f, 182f, 27f);
	}

	/// <summary>
	/// Narrows from 346 to 164 units wide when the fast-drill button is shown beside it.
	/// </summary>
	private static Rect ActionButtonRect => new Rect(154f, 449f, (!CanFastDrill) ? 346 : 164, 30f);

	private static Rect MainSlotRect => new Rect((float)((mode >= 2) ? 238 : 88), 165f, 69.833336f, 69.833336f);

	private static Rect ResultSlotRect => new Rect(384f, 165f, 69.833336f, 69.833336f);

	private static Rect GetSupportSlotRect(int index)
	{
		return new Rect((float)((index == 1) ? 110 : 340), 354f, 69.833336f, 69.833336f);
	}

	private static bool IsBusy => socketPending || awaitingUnsocket || awaitingDrill || drillStage != 0;

	/// <summary>
	/// Which items the grid shows: in mode 0, equipment or category 12 gems depending on subTab; in
	/// mode 1, category 12 or the support categories 14 and 15; in modes 2 and 3, everything
	/// ItemHelper.FindMatchingSlots returned.
	/// </summary>
	private static bool MatchesFilter(Item item)
	{
		if (mode < 2)
		{
			if (mode != 0)
			{
				if (subTab != 0)
				{
					if (item.Template.Category != 14)
					{
						return item.Template.Category == 15;
					}
					return true;
				}
				return item.Template.Category == 12;
			}
			if (subTab != 0)
			{
				return item.Template.Category == 12;
			}
			return ItemHelper.IsEquipment(item);
		}
		return true;
	}

	private static void DrawFrame(Rect rect, Color fill, float radius = 8f, float border = 1.5f, Color? borderColor = default(Color?))
	{
		Rect screenRect = InterfaceRenderer.ToScreenRect(rect);
		float scale = InterfaceRenderer.GuiScale * GuiPainter.uiScale;
		Color? color = borderColor;
		PanelFrame.DrawFramedPanel(screenRect, scale, color ?? PanelFrame.DefaultBorderColor, fill, radius, border, true, 0);
	}

	/// <summary>
	/// Applies the gem-to-diamond text replacement, scales the base size by both UI scales with a
	/// floor of 10, then shrinks one point at a time until the wrapped text fits the rect's height
	/// or the floor is reached. Example: size 18 at a combined scale of 1.5 starts at 27. The
	/// single shared GUIStyle is set up again on every call.
	/// </summary>
	private static void DrawLabel(string text, Rect rect, int size = 18, Color? color = null, TextAnchor anchor = TextAnchor.MiddleLeft, bool shadow = false)
	{
		text = GemTextNormalizer.ReplaceGemWithDiamond(text);
		if (labelStyle == null)
		{
			labelStyle = new GUIStyle();
		}
		labelStyle.font = FontManager.GetUiFont(true);
		labelStyle.fontSize = Mathf.Max(10, Mathf.RoundToInt((float)size * InterfaceRenderer.GuiScale * GuiPainter.uiScale));
		labelStyle.alignment = anchor;
		labelStyle.wordWrap = true;
		labelStyle.clipping = TextClipping.Clip;
		labelStyle.normal.textColor = color ?? TextColor;
		Rect screenRect = InterfaceRenderer.ToScreenRect(rect);
		GUIContent content = new GUIContent(text ?? "");
		while (labelStyle.fontSize > 10 && labelStyle.CalcHeight(content, screenRect.width) > screenRect.height)
		{
			labelStyle.fontSize--;
		}
		if (shadow)
		{
			LevelStyle.DrawShadowedLabel(screenRect, content, labelStyle);
		}
		else
		{
			GUI.Label(screenRect, content, labelStyle);
		}
	}

	/// <summary>
	/// Disabled buttons are drawn by lowering GUI.color alpha to 45% and restoring it afterwards;
	/// they are only dimmed, and HandleInput does its own busy check.
	/// </summary>
	private static void DrawButton(string text, Rect rect, bool highlighted = false, bool enabled = true)
	{
		Color color = GUI.color;
		if (!enabled)
		{
			GUI.color = new Color(color.r, color.g, color.b, color.a * 0.45f);
		}
		DrawFrame(rect, highlighted ? new Color(0.1f, 0.29f, 0.32f) : new Color(0.045f, 0.11f, 0.13f), 7f, highlighted ? 2f : 1.5f, highlighted ? AccentColor : (Color?)null);
		DrawLabel(text, rect, 18, null, TextAnchor.MiddleCenter);
		GUI.color = color;
	}

	private static void DrawItemSlot(GuiPainter painter, Item item, Rect rect, bool showCount = false)
	{
		PanelFrame.DrawPanel(InterfaceRenderer.ToScreenRect(rect), InterfaceRenderer.GuiScale * GuiPainter.uiScale, item != null, false, null, LevelStyle.GetBadgeLevel(item));
		if (item?.Template != null)
		{
			ItemRenderer.DrawItem(painter, item, new Rect(rect.x + 4f, rect.y + 4f, rect.width - 8f, rect.height - 8f), true, false);
			LevelStyle.DrawSparkles(InterfaceRenderer.ToScreenRect(rect), LevelStyle.GetBadgeLevel(item));
			if (item.Weight > 0)
			{
				DrawLabel("+" + item.Weight, new Rect(rect.x + 2f, rect.y + 1f, rect.width - 6f, 21f), 15, new Color(1f, 0.83f, 0.31f), TextAnchor.UpperRight);
			}
			if (showCount && item.Enchant > 1)
			{
				ItemRenderer.DrawOutlinedLabel(ItemHelper.FormatCompact(item.Enchant), new Rect(rect.x + 2f, rect.yMax - 20f, rect.width - 4f, 18f), 14);
			}
		}
	}

	private static void SelectMode(int tab)
	{
		mode = Mathf.Clamp(tab, 0, 3);
		selectedItem = null;
		Array.Clear(selectedSlots, 0, selectedSlots.Length);
		tooltipScroll = (inventoryScroll = 0f);
		focusIndex = -1;
		subTab = 0;
		dragging = false;
		autoConfirm = (awaitingDrill = (awaitingUnsocket = false));
		drillStage = 0;
	}

	private static void ClearSelection()
	{
		selectedItem = null;
		Array.Clear(selectedSlots, 0, selectedSlots.Length);
		subTab = 0;
		tooltipScroll = (inventoryScroll = 0f);
		focusIndex = -1;
		autoConfirm = (awaitingDrill = (awaitingUnsocket = false));
	}

	/// <summary>
	/// Always draws five socket boxes. Entries of GetSlotIndices draw a sprite when they are zero
	/// or above, the empty-socket sprite at -1, and "?" for other negative values. Boxes past the
	/// item's slot count get an icon when an item is selected.
	/// </summary>
	private static void DrawSockets(GuiPainter painter)
	{
		List<int> sockets = ItemHelper.GetSlotIndices(selectedItem);
		for (int i = 0; i < 5; i++)
		{
			Rect rect = new Rect(62f + (float)i * 81.833336f, 354f, 69.833336f, 69.833336f);
			ItemRenderer.DrawToggle(rect, false, false);
			Rect inner = new Rect(rect.x + 4f, rect.y + 4f, rect.width - 8f, rect.height - 8f);
			if (selectedItem != null && i < sockets.Count)
			{
				if (sockets[i] >= 0)
				{
					ItemRenderer.DrawSprite(painter, sockets[i], inner, true);
				}
				else if (sockets[i] == -1)
				{
					ItemRenderer.DrawIcon(painter, ActionMenu.EmptySlotSprite, inner, true);
				}
				else
				{
					DrawLabel("?", rect, 22, null, TextAnchor.MiddleCenter);
				}
			}
			else if (selectedItem != null)
			{
				IconPainter.DrawIcon(InterfaceRenderer.ToScreenRect(new Rect(rect.center.x - 9f, rect.center.y - 12f, 18f, 24f)));
			}
			DrawLabel((i < sockets.Count) ? ((sockets[i] == -1) ? "Trống" : "Đã gắn") : ("Lỗ " + (i + 1)), new Rect(rect.x - 3f, rect.yMax + 3f, rect.width + 6f, 18f), 14, MutedColor, TextAnchor.MiddleCenter);
		}
	}

	/// <summary>
	/// Lays out the left panel for the current mode: main slot, result or gem slot, a two-line info
	/// box and, outside mode 1, the sockets. The action and clear buttons are drawn dimmed while
	/// IsBusy.
	/// </summary>
	private static void DrawWorkArea(GuiPainter painter)
	{
		DrawLabel((selectedItem == null) ? ((mode == 1) ? "Chọn ngọc cần nhập" : "Chọn trang bị") : (selectedItem.Template.Title + ((selectedItem.Weight > 0) ? (" +" + selectedItem.Weight) : "")), new Rect(44f, 124f, 458f, 30f), 22, LevelStyle.PulseColor(selectedItem?.Weight ?? 0, TextColor), TextAnchor.MiddleCenter, selectedItem?.Weight > 0);
		DrawItemSlot(painter, selectedItem, MainSlotRect, mode == 1);
		DrawLabel((mode == 1) ? "Ngọc cần nhập" : "Trang bị đã chọn", new Rect(MainSlotRect.center.x - 90f, 239f, 180f, 22f), 16, null, TextAnchor.MiddleCenter);
		if (mode < 2)
		{
			DrawLabel((mode == 0) ? ("＋") : ("➜"), new Rect(244f, 178f, 56f, 43f), 34, AccentColor, TextAnchor.MiddleCenter);
			Item result = ((mode == 0) ? selectedSlots[0] : null);
			if (mode == 1 && selectedItem?.Template != null)
			{
				// The merge preview assumes the next level of a gem has a template id 5 higher; if
				// ItemRegistry has no such id, the result slot stays empty.
				int nextId = selectedItem.Template.Id + 5;
				ItemInfo info = ItemRegistry.Find(nextId.ToString());
				if (info != null)
				{
					result = new Item
					{
						Template = info,
						Enchant = 1
					};
				}
			}
			DrawItemSlot(painter, result, ResultSlotRect, mode == 0);
			DrawLabel((mode == 0) ? (selectedSlots[0]?.Template?.Title ?? "Ngọc đã chọn") : "Sau khi nhập", new Rect(ResultSlotRect.center.x - 90f, 239f, 180f, 22f), 16, null, TextAnchor.MiddleCenter);
		}
		DrawFrame(new Rect(44f, 270f, 458f, 72f), new Color(0.035f, 0.085f, 0.1f));
		if (mode == 1)
		{
			// Base success 60% above tier 5 and 80% otherwise, plus the amounts of kind-9 parts on
			// support slot 1, shown capped at 100. Example: tier 3 with one kind-9 part of 15
			// gives 95%.
			int chance = ((selectedItem == null) ? 0 : ((selectedItem.Template.Tier > 5) ? 60 : 80));
			if (selectedSlots[1]?.Parts != null)
			{
				ItemSlot[] parts = selectedSlots[1].Parts;
				foreach (ItemSlot slot in parts)
				{
					if (slot?.Kind != null && slot.Kind.Id == 9)
					{
						chance += Mathf.Max(0, slot.Amount);
					}
				}
			}
			DrawLabel((selectedItem != null) ? ("5 viên → 1 viên cấp tiếp theo • " + Mathf.Min(100, chance) + "%") : "Chọn ít nhất 5 viên cùng loại để nhập.", new Rect(55f, 277f, 435f, 25f), 18, AccentColor, TextAnchor.MiddleCenter);
			// The cost shown is (Tier + 1) × 10000 passed through FormatUtils.FormatMilliseconds,
			// so tier 2 shows the formatting of 30000.
			DrawLabel((selectedItem == null) ? "Có thể chọn thêm vật phẩm hỗ trợ." : ("Vàng / lần: " + FormatUtils.FormatMilliseconds((selectedItem.Template.Tier + 1) * 10000)), new Rect(55f, 307f, 435f, 23f), 17, MutedColor, TextAnchor.MiddleCenter);
			for (int j = 1; j <= 2; j++)
			{
				DrawItemSlot(painter, selectedSlots[j], GetSupportSlotRect(j), true);
				DrawLabel((j == 1) ? "Tăng tỉ lệ" : "Bảo vệ", new Rect(GetSupportSlotRect(j).x - 32f, 427f, 133.83334f, 18f), 15, MutedColor, TextAnchor.MiddleCenter);
			}
		}
		else if (mode == 3)
		{
			DrawLabel((selectedItem != null) ? (selectedItem.IsHidden ? DrillClock.GetClockText(selectedItem) : ("Có " + ItemHelper.GetSlotIndices(selectedItem).Count + " / 5 lỗ • Sẵn sàng đục")) : "Chọn đồ để xem trạng thái đục lỗ.", new Rect(54f, 278f, 438f, 25f), 18, AccentColor, TextAnchor.MiddleCenter);
			DrawLabel((selectedItem != null) ? ((selectedItem.IsHidden && !selectedItem.IsEquipped) ? "Thời gian ước tính theo thông tin server." : ("Đục nhanh: " + DrillClock.GetDrillCost(selectedItem) + " kim cương • Có xác nhận trước khi dùng")) : "Đục thường hoặc đục nhanh bằng kim cương.", new Rect(54f, 308f, 438f, 22f), 15, MutedColor, TextAnchor.MiddleCenter);
		}
		else if (mode == 2)
		{
			int filled = ItemHelper.CountFilledSlots(selectedItem);
			// Cost shown is 5 per filled socket; three filled sockets show 15.
			DrawLabel((selectedItem != null) ? ("Tháo " + filled + " viên • Chi phí: " + filled * 5 + " kim cương") : "Chọn trang bị có ngọc đã gắn.", new Rect(54f, 279f, 438f, 25f), 19, AccentColor, TextAnchor.MiddleCenter);
			DrawLabel("Ngọc được trả về hành trang, giữ lại các lỗ đã đục.", new Rect(54f, 309f, 438f, 22f), 16, MutedColor, TextAnchor.MiddleCenter);
		}
		else
		{
			ItemRenderer.BeginClipRect(TooltipRect);
			try
			{
				float y = TooltipRect.y - tooltipScroll;
				string[] lines = ItemHelper.BuildTooltipLines(selectedItem, true).ToArray();
				foreach (string text in lines)
				{
					float lineHeight = Mathf.Max(26f, InterfaceRenderer.MeasureTextHeight(text, TooltipRect.width - 12f, 18) + 3f);
					DrawLabel(text, new Rect(TooltipRect.x + 5f, y, TooltipRect.width - 10f, lineHeight), 18, null, TextAnchor.MiddleLeft);
					y += lineHeight;
				}
			}
			finally
			{
				ItemRenderer.EndClipRect();
			}
			if (selectedItem == null)
			{
				DrawLabel("Chọn trang bị, sau đó chọn 1 viên ngọc để đính.", TooltipRect, 18, MutedColor, TextAnchor.MiddleCenter);
			}
		}
		if (mode != 1)
		{
			DrawSockets(painter);
		}
		string actionText = ((mode == 0) ? "Đính ngọc" : ((mode == 1) ? "Tự nhập hết" : ((mode == 2) ? "Tháo ngọc" : DrillClock.GetActionLabel(selectedItem))));
		DrawButton("Bỏ chọn", ClearButtonRect, false, !IsBusy);
		DrawButton(IsBusy ? "Đang xử lý…" : actionText, ActionButtonRect, true, selectedItem != null && !IsBusy);
		if (CanFastDrill)
		{
			DrawButton("Đục nhanh " + DrillClock.GetDrillCost(selectedItem) + " kim cương", FastDrillButtonRect, true, !IsBusy);
		}
	}

	/// <summary>
	/// Draws the whole window in virtual coordinates after Refresh. The grid loop covers at least
	/// 20 cells, so empty cells fill the viewport when few items match, and only cells overlapping
	/// the viewport are drawn.
	/// </summary>
	private static void DrawContents(GuiPainter painter, ActionMenu menu)
	{
		ItemRenderer.BeginPanel(painter);
		InterfaceRenderer.UpdateScale(MainMenuUi.PlatformUiScale);
		Refresh(menu);
		InterfaceRenderer.DrawScreenDim();
		DrawFrame(new Rect(10f, 8f, 940f, 524f), new Color(0.055f, 0.14f, 0.165f), 16f, 4f);
		DrawFrame(new Rect(22f, 20f, 916f, 44f), new Color(0.035f, 0.095f, 0.115f));
		DrawLabel("Xưởng ngọc", new Rect(70f, 22f, 820f, 40f), 27, null, TextAnchor.MiddleCenter);
		DrawButton("X", CloseButtonRect, false, !IsBusy);
		for (int i = 0; i < TabTitles.Length; i++)
		{
			DrawButton(TabTitles[i], GetTabRect(i), mode == i, !IsBusy);
		}
		DrawFrame(new Rect(28f, 118f, 490f, 372f), new Color(0.055f, 0.14f, 0.165f));
		DrawFrame(new Rect(528f, 76f, 402f, 414f), new Color(0.055f, 0.14f, 0.165f));
		DrawWorkArea(painter);
		DrawLabel("Hành trang", new Rect(544f, 85f, 250f, 28f), 22);
		DrawLabel(entries.Count + " món", new Rect(794f, 88f, 120f, 22f), 16, MutedColor, TextAnchor.MiddleRight);
		if (mode < 2)
		{
			DrawButton((mode == 0) ? "Trang bị" : "Ngọc", GetSubTabRect(0), subTab == 0, !IsBusy);
			DrawButton((mode == 0) ? "Ngọc đính" : "Hỗ trợ", GetSubTabRect(1), subTab == 1, !IsBusy);
		}
		else
		{
			DrawLabel((mode == 2) ? "Trang bị đang gắn ngọc" : "Trang bị có thể đục lỗ", new Rect(544f, 118f, 369f, 27f), 17, MutedColor);
		}
		ItemRenderer.BeginClipRect(InventoryRect);
		try
		{
			for (int j = 0; j < Mathf.Max(entries.Count, 20); j++)
			{
				Rect cell = GetCellRect(j);
				if (IsCellVisible(cell))
				{
					DrawItemSlot(painter, (j < entries.Count) ? entries[j].item : null, cell, true);
				}
			}
		}
		finally
		{
			ItemRenderer.EndClipRect();
		}
		if (entries.Count == 0)
		{
			Rect emptyRect = new Rect(InventoryRect.x + 14f, InventoryRect.center.y - 24f, InventoryRect.width - 28f, 48f);
			DrawFrame(emptyRect, new Color(0.045f, 0.11f, 0.13f));
			DrawLabel("Không có vật phẩm phù hợp", emptyRect, 18, MutedColor, TextAnchor.MiddleCenter);
		}
		if (MaxInventoryScroll > 0f)
		{
			// Thumb height is the viewport's share of the content: with 74.83 of scroll, 294.33 ×
			// 294.33 / 369.17 ≈ 234.7 units.
			float thumbHeight = InventoryRect.height * InventoryRect.height / (InventoryRect.height + MaxInventoryScroll);
			InterfaceRenderer.FillRect(new Rect(919f, InventoryRect.y, 3f, InventoryRect.height), new Color(0.025f, 0.07f, 0.08f));
			InterfaceRenderer.FillRect(new Rect(919f, InventoryRect.y + inventoryScroll / MaxInventoryScroll * (InventoryRect.height - thumbHeight), 3f, thumbHeight), AccentColor);
		}
		DrawLabel((focusIndex >= 0 && focusIndex < entries.Count) ? entries[focusIndex].item.Template.Title : "Chọn đồ để đưa vào • Bấm ô đã chọn để bỏ", new Rect(544f, 453f, 369f, 29f), 15, MutedColor, TextAnchor.MiddleCenter);
		DrawFrame(new Rect(28f, 498f, 238f, 26f), new Color(0.035f, 0.095f, 0.115f));
		DrawFrame(new Rect(274f, 498f, 244f, 26f), new Color(0.035f, 0.095f, 0.115f));
		CurrencyUi.DrawIcon("coin", InterfaceRenderer.ToScreenRect(new Rect(36f, 501f, 22f, 20f)), false);
		CurrencyUi.DrawIcon("gem", InterfaceRenderer.ToScreenRect(new Rect(282f, 501f, 22f, 20f)), false);
		// The gold and gem totals show 0 when GameBootstrap2.Navigator is null and are grouped in
		// the vi-VN number format.
		int amount = GameBootstrap2.Navigator?.Gold ?? 0;
		DrawLabel(amount.ToString("N0", CultureInfo.GetCultureInfo("vi-VN")), new Rect(63f, 498f, 192f, 26f), 16, new Color(1f, 0.83f, 0.31f), TextAnchor.MiddleRight);
		amount = GameBootstrap2.Navigator?.Gems ?? 0;
		DrawLabel(amount.ToString("N0", CultureInfo.GetCultureInfo("vi-VN")), new Rect(310f, 498f, 195f, 26f), 16, AccentColor, TextAnchor.MiddleRight);
		string[] hints = new string[4] { "Chọn 1 viên ngọc để đính vào lỗ trống", "Nhập 5 viên thành 1 viên cấp tiếp theo", "Ngọc tháo ra được trả về hành trang", "Đục nhanh có xác nhận chi phí kim cương" };
		DrawLabel(hints[mode], new Rect(534f, 498f, 396f, 25f), 15, MutedColor, TextAnchor.MiddleCenter);
	}

	/// <summary>
	/// Runs Refresh, then stops while busy or while a dialog or toast is up. Otherwise it handles
	/// at most one of close, tab change or sub-tab change per frame, then scroll, drag, keyboard
	/// focus, grid taps, slot clears and buttons. Key and touch state are cleared at the end so the
	/// same press is not read again next frame.
	/// </summary>
	private static void HandleInput(ActionMenu menu)
	{
		InterfaceRenderer.UpdateScale(MainMenuUi.PlatformUiScale);
		Refresh(menu);
		if (IsBusy || GameMain.ActiveDialog != null || Toast.IsActive)
		{
			return;
		}
		if (GameMain.KeyPressed[13] || Input.GetKeyDown(KeyCode.Escape) || ItemRenderer.IsHovered(CloseButtonRect))
		{
			menu.CloseMenu();
			menu.isActive = false;
			ItemRenderer.ResetLayout();
			return;
		}
		for (int i = 0; i < 4; i++)
		{
			if (InterfaceRenderer.IsDraggingWithin(GetTabRect(i)))
			{
				SelectMode(i);
				ItemRenderer.ResetLayout();
				return;
			}
		}
		if (mode < 2)
		{
			for (int j = 0; j < 2; j++)
			{
				if (ItemRenderer.IsHovered(GetSubTabRect(j)))
				{
					subTab = j;
					inventoryScroll = 0f;
					focusIndex = -1;
					ItemRenderer.ResetLayout();
					return;
				}
			}
		}
		Vector2 mouse = InterfaceRenderer.VirtualMousePosition;
		if (Input.mouseScrollDelta.y != 0f)
		{
			if (InventoryRect.Contains(mouse))
			{
				inventoryScroll = Mathf.Clamp(inventoryScroll - Input.mouseScrollDelta.y * 74.833336f, 0f, MaxInventoryScroll);
			}
			else if (mode == 0 && TooltipRect.Contains(mouse))
			{
				tooltipScroll = Mathf.Clamp(tooltipScroll - Input.mouseScrollDelta.y * 27f, 0f, GetMaxTooltipScroll());
			}
		}
		// A new touch inside the grid, or inside the tooltip in mode 0, starts a drag and consumes
		// the touch.
		if (GameMain.IsTouched && (InventoryRect.Contains(mouse) || (mode == 0 && TooltipRect.Contains(mouse))))
		{
			dragging = true;
			draggingTooltip = TooltipRect.Contains(mouse);
			dragLastY = mouse.y;
			dragDistance = 0f;
			GameMain.IsTouched = false;
		}
		if (dragging && GameMain.IsPointerDown)
		{
			float delta = dragLastY - mouse.y;
			dragLastY = mouse.y;
			dragDistance += Mathf.Abs(delta);
			if (draggingTooltip)
			{
				tooltipScroll = Mathf.Clamp(tooltipScroll + delta, 0f, GetMaxTooltipScroll());
			}
			else
			{
				inventoryScroll = Mathf.Clamp(inventoryScroll + delta, 0f, MaxInventoryScroll);
			}
		}
		if (dragging && GameMain.IsPointerReleased)
		{
			dragging = false;
			// A release after more than 6 units of travel ends the frame early, so a scroll
			// gesture is not also read as a tap on a cell or button.
			if (dragDistance > 6f)
			{
				ItemRenderer.ResetLayout();
				return;
			}
		}
		// Keys 4 and 6 move focus by one cell and 2 and 8 by a full row of 5; the first move from
		// no focus lands on entry 0.
		int step = (GameMain.KeyPressed[4] ? (-1) : (GameMain.KeyPressed[6] ? 1 : (GameMain.KeyPressed[2] ? (-5) : (GameMain.KeyPressed[8] ? 5 : 0))));
		if (entries.Count > 0 && step != 0)
		{
			focusIndex = ((focusIndex < 0) ? 0 : Mathf.Clamp(focusIndex + step, 0, entries.Count - 1));
			// Scrolls just enough to show the focused row. Example: focus 22 is row 4 at 299.33;
			// its bottom at 369.17 is past 294.33, so the scroll becomes 74.83.
			float rowTop = (float)(focusIndex / 5) * 74.833336f;
			if (rowTop < inventoryScroll)
			{
				inventoryScroll = rowTop;
			}
			else if (rowTop + 69.833336f > inventoryScroll + InventoryRect.height)
			{
				inventoryScroll = rowTop + 69.833336f - InventoryRect.height;
			}
		}
		if (entries.Count > 0 && focusIndex >= 0 && focusIndex < entries.Count && (GameMain.KeyPressed[5] || Input.GetKeyDown(KeyCode.Return)))
		{
			ToggleItem(entries[focusIndex].item);
		}
		for (int k = 0; k < entries.Count; k++)
		{
			// Only the first cell that ItemRenderer.IsVisibleAt accepts is handled each frame, and
			// it is toggled only if its recorded inventory index still matches where the item is
			// now.
			if (!ItemRenderer.IsVisibleAt(GetCellRect(k), InventoryRect))
			{
				continue;
			}
			InventoryEntry entry = entries[k];
			if (entry.inventoryIndex == IndexOf(entry.item))
			{
				focusIndex = k;
				ToggleItem(entry.item);
			}
			break;
		}
		// Tapping the main slot clears the main selection; in mode 1 it also clears gem slot 0,
		// which holds the same item.
		if (ItemRenderer.IsHovered(MainSlotRect))
		{
			if (mode == 1)
			{
				selectedSlots[0] = null;
			}
			selectedItem = null;
			tooltipScroll = 0f;
			subTab = 0;
			inventoryScroll = 0f;
		}
		if (mode == 0 && ItemRenderer.IsHovered(ResultSlotRect))
		{
			selectedSlots[0] = null;
		}
		if (mode == 1)
		{
			for (int l = 1; l <= 2; l++)
			{
				if (ItemRenderer.IsHovered(GetSupportSlotRect(l)))
				{
					selectedSlots[l] = null;
				}
			}
		}
		if (ItemRenderer.IsHovered(ClearButtonRect))
		{
			ClearSelection();
		}
		else if (CanFastDrill && ItemRenderer.IsHovered(FastDrillButtonRect))
		{
			PerformAction(menu, true);
		}
		else if (ItemRenderer.IsHovered(ActionButtonRect))
		{
			PerformAction(menu);
		}
		GameMain.ClearKeyState();
		if (!GameMain.IsPointerDown)
		{
			GameMain.ResetTouchState();
		}
	}

	/// <summary>
	/// Pairs a grid cell with the inventory index it had when Refresh built the list.
	/// </summary>
	private sealed class InventoryEntry
	{
		public int inventoryIndex;

		public Item item;
	}

	/// <summary>
	/// Confirmation callback for fast drilling. It checks again, when tapped, that the item has not
	/// moved, the deadline has not passed, the connection is live, the workshop is still in mode 3
	/// and the gem balance covers fastDrillCost. It then selects the first menu option and starts
	/// watching from stage 1 when the drill started from the plain option, or from stage 3
	/// otherwise.
	/// </summary>
	private sealed class FastSocketAction : IActionHandler
	{
		private readonly Item item;

		private readonly int index;

		private readonly bool startFromIdle;

		private readonly float deadline;

		public FastSocketAction(Item item, int index, float deadline, bool startFromIdle)
		{
			this.item = item;
			this.index = index;
			this.deadline = deadline;
			this.startFromIdle = startFromIdle;
		}

		public void perform(int action, object data)
		{
			// Closes the confirmation first, so a failed check shows its message on a clear
			// screen.
			GameMain.ClearDialog();
			if (IndexOf(item) != index || Time.realtimeSinceStartup > deadline || !AppState.GetInstance().IsConnected())
			{
				GameMain.ShowMessage("Trang bị hoặc thao tác đã thay đổi. Hãy chọn lại.");
				return;
			}
			if (!IsWorkshopOpen(activeMenu) || mode != 3 || GameBootstrap2.Navigator == null || GameBootstrap2.Navigator.Gems < fastDrillCost)
			{
				GameMain.ShowMessage("Không đủ kim cương hoặc giao diện đã thay đổi.");
				return;
			}
			pendingItem = item;
			pendingIndex = index;
			BeginDrillWatch(startFromIdle ? 1 : 3);
			ServerMessenger.GetInstance().SendCommMenu(0);
		}
	}
}
