/*
 * Runs a modal shop screen for the active ActionMenu in modes 0, 1 and 15. Mode 15 shows server
 * records in a four-column grid, and other modes show items or the player's inventory in a
 * seven-column grid. UpdateShop and DrawShop each call SyncState first, so the cached static
 * selection, scroll, velocity and action-button state always match the menu's current sub-mode and
 * page. Input handling runs in a fixed order: dialogs block it, then tooltip, close, tabs, wheel
 * and drag scrolling with momentum, keyboard moves, paging and the action buttons. Key and touch
 * state is cleared at the end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ShopWindow
{
	/// <summary>
	/// Menu whose state is cached here; when another menu arrives, SyncState resets everything.
	/// </summary>
	private static ActionMenu currentMenu;

	/// <summary>
	/// Zero-based page of the action buttons, four per page, clamped against the button count when
	/// drawing.
	/// </summary>
	private static int actionPage;

	/// <summary>
	/// Pixel offset of the grid content, kept between 0 and GetMaxScroll.
	/// </summary>
	private static float gridScroll;

	private static float detailScroll;

	private static float lastDragY;

	private static float dragDistance;

	private static bool isDragging;

	private static bool isDraggingDetail;

	/// <summary>
	/// Accumulates drag distance pushed past either end of the grid; it resets to zero once the
	/// drag is back in range.
	/// </summary>
	private static float overscroll;

	/// <summary>
	/// Momentum in pixels per second, applied only while not dragging and decayed each frame.
	/// </summary>
	private static float gridVelocity;

	private static float detailVelocity;

	/// <summary>
	/// Unscaled time of the last momentum step, used to derive deltaTime.
	/// </summary>
	private static float lastFrameTime;

	/// <summary>
	/// Entry object the action buttons were built for; a change of identity forces a rebuild.
	/// </summary>
	private static object selectedObject;

	private static ObjectList actionButtons;

	/// <summary>
	/// PageLabel seen last; a different label signals that the menu moved to another page.
	/// </summary>
	private static string lastPageLabel;

	/// <summary>
	/// Sign of the last successful page move: -1 makes SyncState select the last entry of the new
	/// page, 1 or 0 the first.
	/// </summary>
	private static int pageDirection;

	/// <summary>
	/// Clears all cached selection and scroll state, so the next SyncState rebuilds from scratch.
	/// </summary>
	public static void ResetState()
	{
		ShopWindow.currentMenu = null;
		ShopWindow.selectedObject = null;
		ShopWindow.actionButtons = null;
		ShopWindow.selectedIndex = (ShopWindow.currentSubMode = -1);
		ShopWindow.gridScroll = (ShopWindow.detailScroll = 0f);
		ShopWindow.isDragging = false;
		ShopWindow.gridVelocity = (ShopWindow.detailVelocity = 0f);
		ShopWindow.lastPageLabel = null;
		ShopWindow.pageDirection = 0;
	}

	/// <summary>
	/// True only for the menu that is GameMain.Menu, while it is active, the GUI is enabled and the
	/// mode is 0, 1 or 15.
	/// </summary>
	public static bool ShouldShowShop(ActionMenu menu)
	{
		return InterfaceRenderer.GuiEnabled && menu != null && menu == GameMain.Menu && menu.isActive && (menu.Mode == 0 || menu.Mode == 1 || menu.Mode == 15);
	}

	/// <summary>
	/// A sub-mode at or past the last shop tab shows the player's inventory instead of shop items.
	/// </summary>
	private static bool IsInventoryMode(ActionMenu menu)
	{
		return (menu.Mode == 0 || menu.Mode == 1) && Player.ShopTabs != null && menu.SubMode >= Player.ShopTabs.Length;
	}

	/// <summary>
	/// Counts records in mode 15, inventory slots in inventory mode, and CurrentItems otherwise; a
	/// missing list counts as 0.
	/// </summary>
	private static int GetEntryCount(ActionMenu menu)
	{
		if (menu.Mode == 15)
		{
			return (menu.DetailList == null) ? 0 : menu.DetailList.GetCount();
		}
		if (IsInventoryMode(menu))
		{
			return (Player.Inventory != null) ? Player.Inventory.Length : 0;
		}
		return (menu.CurrentItems != null) ? menu.CurrentItems.Length : 0;
	}

	/// <summary>
	/// Always returns null in mode 15, so grid drawing falls back to record toggles there.
	/// </summary>
	private static Item GetItem(ActionMenu menu, int index)
	{
		if (menu.Mode == 15)
		{
			return null;
		}
		Item[] items = IsInventoryMode(menu) ? Player.Inventory : menu.CurrentItems;
		if (items == null || index < 0 || index >= items.Length)
		{
			return null;
		}
		return items[index];
	}

	/// <summary>
	/// Bounds-checked lookup; an index of -1 returns null.
	/// </summary>
	private static ServerRecord GetRecord(ActionMenu menu, int index)
	{
		if (menu.DetailList == null || index < 0 || index >= menu.DetailList.GetCount())
		{
			return null;
		}
		return (ServerRecord)menu.DetailList.GetAt(index);
	}

	private static object GetEntry(ActionMenu menu, int index)
	{
		if (menu.Mode == 15)
		{
			return ShopWindow.GetRecord(menu, index);
		}
		return ShopWindow.GetItem(menu, index);
	}

	/// <summary>
	/// Runs at the start of both draw and update. Its order matters: the full reset sets
	/// lastPageLabel, so the page-change branch cannot also fire on a fresh menu.
	/// </summary>
	private static void SyncState(ActionMenu menu)
	{
		if (menu == GameMain.Menu)
		{
			// Clears GameMain.SubMenu whenever this menu is the main one.
			GameMain.SubMenu = null;
		}
		if (ShopWindow.currentMenu != menu || ShopWindow.currentSubMode != menu.SubMode)
		{
			ShopWindow.currentMenu = menu;
			ShopWindow.currentSubMode = menu.SubMode;
			ShopWindow.gridScroll = (ShopWindow.detailScroll = 0f);
			ShopWindow.gridVelocity = (ShopWindow.detailVelocity = 0f);
			ShopWindow.isDragging = false;
			ShopWindow.selectedIndex = -1;
			ShopWindow.selectedObject = null;
			ShopWindow.actionButtons = null;
			ShopWindow.actionPage = 0;
			ShopWindow.lastPageLabel = menu.PageLabel;
			ShopWindow.pageDirection = 0;
		}
		if (ShopWindow.lastPageLabel != menu.PageLabel)
		{
			ShopWindow.lastPageLabel = menu.PageLabel;
			// After a page move, backing up (-1) lands on the last entry and scrolls to the
			// bottom, and any other move lands on entry 0. An empty page gives -1.
			ShopWindow.selectedIndex = ((ShopWindow.GetEntryCount(menu) > 0) ? ((ShopWindow.pageDirection < 0) ? (ShopWindow.GetEntryCount(menu) - 1) : 0) : -1);
			ShopWindow.gridScroll = ((ShopWindow.pageDirection < 0) ? ShopWindow.GetMaxScroll(menu) : 0f);
			ShopWindow.detailScroll = 0f;
			ShopWindow.selectedObject = null;
			ShopWindow.actionButtons = null;
			ShopWindow.actionPage = 0;
			ShopWindow.pageDirection = 0;
		}
		// Drops a selection left pointing past the end after the list shrank.
		if (ShopWindow.selectedIndex >= ShopWindow.GetEntryCount(menu))
		{
			ShopWindow.selectedIndex = -1;
			ShopWindow.selectedObject = null;
			ShopWindow.actionButtons = null;
		}
		object entry = ShopWindow.GetEntry(menu, ShopWindow.selectedIndex);
		if (entry != ShopWindow.selectedObject)
		{
			ShopWindow.selectedObject = entry;
			ShopWindow.actionButtons = null;
			ShopWindow.detailScroll = 0f;
			ShopWindow.actionPage = 0;
		}
		// Buttons are built lazily, once per selected entry: SelectDetail for records,
		// BuildItemMenu(1, …) for inventory, SelectItem for shop items.
		if (entry != null && ShopWindow.actionButtons == null)
		{
			ShopWindow.actionButtons = ((menu.Mode == 15) ? menu.SelectDetail(ShopWindow.selectedIndex, (ServerRecord)entry) : (ShopWindow.IsInventoryMode(menu) ? menu.BuildItemMenu(1, ShopWindow.selectedIndex) : menu.SelectItem(ShopWindow.selectedIndex, (Item)entry)));
		}
	}

	/// <summary>
	/// Depends on currentMenu, so it is only correct after SyncState has run.
	/// </summary>
	private static int Columns
	{
		get
		{
			return (ShopWindow.currentMenu == null || ShopWindow.currentMenu.Mode != 15) ? 7 : 4;
		}
	}

	private static float CellWidth
	{
		get
		{
			// Horizontal pitch between cells; the drawn cell is narrower, 128 or 72, which leaves
			// the gaps.
			return (float)((ShopWindow.Columns == 4) ? 136 : 76);
		}
	}

	private static float RowHeight
	{
		get
		{
			return (float)((ShopWindow.Columns == 4) ? 110 : 76);
		}
	}

	/// <summary>
	/// Fixed seven-column layout at the grid origin, 76 px pitch and 72 px cells; index 9 gives x =
	/// 42 + 2·76 = 194, y = 132 + 76 − scroll.
	/// </summary>
	public static Rect GetCellRect(int index, float scroll)
	{
		return new Rect((float)(42 + index % 7 * 76), (float)(132 + index / 7 * 76) - scroll, 72f, 72f);
	}

	private static Rect GetEntryRect(int index)
	{
		if (ShopWindow.Columns != 7)
		{
			// Four-column layout for mode 15: index 5 sits at column 1, row 1, so x = 42 + 136 and
			// y = 132 + 110 − scroll.
			return new Rect(ShopWindow.GridArea.x + (float)(index % 4 * 136), ShopWindow.GridArea.y + (float)(index / 4 * 110) - ShopWindow.gridScroll, 128f, 103f);
		}
		return ShopWindow.GetCellRect(index, ShopWindow.gridScroll);
	}

	/// <summary>
	/// Rows times row height minus the visible height. Example: 30 items in 7 columns make 5 rows,
	/// 5·76 = 380, minus 330 gives 50.
	/// </summary>
	private static float GetMaxScroll(ActionMenu menu)
	{
		return Mathf.Max(0f, Mathf.Ceil((float)ShopWindow.GetEntryCount(menu) / (float)ShopWindow.Columns) * ShopWindow.RowHeight - ShopWindow.GridArea.height);
	}

	/// <summary>
	/// Inventory has no pages. The page direction is recorded only when MoveSelection succeeds, and
	/// SyncState consumes it on the next label change.
	/// </summary>
	private static bool TryChangePage(ActionMenu menu, int direction)
	{
		if (ShopWindow.IsInventoryMode(menu) || !menu.MoveSelection(direction))
		{
			return false;
		}
		ShopWindow.pageDirection = direction;
		return true;
	}

	/// <summary>
	/// Two columns of action buttons, 141 px apart and 37 px per row, indexed 0–3 within the
	/// current page.
	/// </summary>
	private static Rect GetActionRect(int index)
	{
		return new Rect((float)(630 + index % 2 * 141), (float)(421 + index / 2 * 37), 133f, 33f);
	}

	private static bool IsInGrid(Rect rect)
	{
		return ItemRenderer.Overlaps(rect, ShopWindow.GridArea);
	}

	/// <summary>
	/// Mode 15 lists fixed record fields. Items use ItemHelper tooltip lines plus the template
	/// description when one is present.
	/// </summary>
	private static List<string> GetDetailLines(ActionMenu menu)
	{
		if (menu.Mode == 15)
		{
			ServerRecord record = ShopWindow.GetRecord(menu, ShopWindow.selectedIndex);
			if (record != null)
			{
				return new List<string>
				{
					"Cấp độ yêu cầu: " + record.Quality.ToString(),
					"Thời hạn: " + record.Flags.ToString(),
					"Vật phẩm hỗ trợ biệt đội"
				};
			}
			return new List<string>();
		}
		else
		{
			Item item = ShopWindow.GetItem(menu, ShopWindow.selectedIndex);
			List<string> lines = ItemHelper.BuildTooltipLines(item, ShopWindow.IsInventoryMode(menu));
			if (item != null && item.Template != null && !string.IsNullOrEmpty(item.Template.Description))
			{
				lines.Add(item.Template.Description);
			}
			return lines;
		}
	}

	/// <summary>
	/// Must measure lines exactly as DrawShop's detail loop does, at width − 14 with a 29 px
	/// minimum, or scrolling will not match what is drawn.
	/// </summary>
	private static float GetMaxDetailScroll(ActionMenu menu)
	{
		float totalHeight = 0f;
		foreach (string text in ShopWindow.GetDetailLines(menu))
		{
			totalHeight += Mathf.Max(29f, InterfaceRenderer.MeasureTextHeight(text, ShopWindow.DetailArea.width - 14f, 20) + 4f);
		}
		return Mathf.Max(0f, totalHeight - ShopWindow.DetailArea.height);
	}

	public static void DrawShop(GuiPainter painter, ActionMenu menu)
	{
		ItemRenderer.BeginPanel(painter);
		// Called before any layout, so Columns and the selection reflect the current page.
		ShopWindow.SyncState(menu);
		InterfaceRenderer.DrawScreenDim();
		ItemRenderer.DrawBox(new Rect(10f, 8f, 940f, 524f), 0, 20);
		ItemRenderer.DrawCenteredLabel((menu.Mode == 15) ? "Cửa hàng biệt đội" : "Cửa hàng", new Rect(48f, 27f, 730f, 40f), 30, true);
		ItemRenderer.DrawText("X", new Rect(882f, 29f, 44f, 38f), false);
		string[] tabs = menu.TextLines;
		int tabCount = Mathf.Min(tabs.Length, 6);
		// Up to six tabs share 858 px, capped at 152 each: six tabs get 143 px, three get 152.
		float tabWidth = (tabCount > 0) ? Mathf.Min(152f, 858f / (float)tabCount) : 152f;
		for (int i = 0; i < tabCount; i++)
		{
			ItemRenderer.DrawText(tabs[i], new Rect(26f + (float)i * tabWidth, 72f, tabWidth - 4f, 34f), i == menu.SubMode);
		}
		ItemRenderer.DrawBox(new Rect(28f, 112f, 570f, 400f), 1, 14);
		ItemRenderer.DrawBox(new Rect(610f, 112f, 320f, 400f), 1, 14);
		int entryCount = ShopWindow.GetEntryCount(menu);
		// Clamps the grid scroll again in case the entry count dropped since the last update.
		ShopWindow.gridScroll = Mathf.Clamp(ShopWindow.gridScroll, 0f, ShopWindow.GetMaxScroll(menu));
		ItemRenderer.BeginClipRect(ShopWindow.GridArea);
		// The try/finally keeps the clip rect balanced even if drawing an entry throws.
		try
		{
			for (int j = 0; j < entryCount; j++)
			{
				Rect rect = ShopWindow.GetEntryRect(j);
				// Only entries overlapping the grid area are drawn.
				if (ShopWindow.IsInGrid(rect))
				{
					Item item = ShopWindow.GetItem(menu, j);
					ServerRecord record = (menu.Mode == 15) ? ShopWindow.GetRecord(menu, j) : null;
					if (item != null)
					{
						ItemRenderer.DrawItemToggle(rect, item, j == ShopWindow.selectedIndex);
					}
					else
					{
						ItemRenderer.DrawToggle(rect, record != null, j == ShopWindow.selectedIndex);
					}
					if (item != null && item.Template != null)
					{
						ItemRenderer.DrawItem(painter, item, new Rect(rect.x + 6f, rect.y + 6f, rect.width - 12f, rect.height - 12f), true, false);
					}
					else if (record != null)
					{
						ItemRenderer.DrawRightLabel(record.Label, new Rect(rect.x + 8f, rect.y + 9f, rect.width - 16f, 53f), 18, j != ShopWindow.selectedIndex);
						ItemRenderer.DrawBox(new Rect(rect.x + 4f, rect.y + 77f, rect.width - 8f, 23f), 1, 5);
						ItemRenderer.DrawStatRange(painter, Mathf.Max(0, record.Amount), Mathf.Max(0, record.Count), new Rect(rect.x + 8f, rect.y + 78f, rect.width - 16f, 20f));
					}
				}
			}
		}
		finally
		{
			ItemRenderer.EndClipRect();
		}
		if (ShopWindow.GetMaxScroll(menu) > 0f)
		{
			// The thumb is proportional to the visible fraction. With a max scroll of 50,
			// 330·330/380 ≈ 287 px, and it moves through the remaining track as scroll goes 0→max.
			float thumbHeight = ShopWindow.GridArea.height * ShopWindow.GridArea.height / (ShopWindow.GridArea.height + ShopWindow.GetMaxScroll(menu));
			InterfaceRenderer.FillRect(new Rect(589f, ShopWindow.GridArea.y, 4f, ShopWindow.GridArea.height), new Color(0.25f, 0.33f, 0.36f));
			InterfaceRenderer.FillRect(new Rect(588f, ShopWindow.GridArea.y + ShopWindow.gridScroll / ShopWindow.GetMaxScroll(menu) * (ShopWindow.GridArea.height - thumbHeight), 6f, thumbHeight), new Color(1f, 0.73f, 0.2f));
		}
		// Page arrows appear only when the label is not "1 / 1".
		if (menu.PageLabel != "1 / 1")
		{
			ItemRenderer.DrawText("<", new Rect(48f, 474f, 51f, 27f), false);
			ItemRenderer.DrawRightLabel(menu.PageLabel, new Rect(105f, 474f, 407f, 27f), 18, false);
			ItemRenderer.DrawText(">", new Rect(525f, 474f, 51f, 27f), false);
		}
		Item selectedItem = ShopWindow.GetItem(menu, ShopWindow.selectedIndex);
		if (ShopWindow.selectedObject == null)
		{
			ItemRenderer.DrawRightLabel("Chọn một vật phẩm", new Rect(631f, 245f, 278f, 60f), 23, false);
		}
		else
		{
			if (menu.Mode == 15)
			{
				ItemRenderer.DrawCenteredLabel(((ServerRecord)ShopWindow.selectedObject).Label, new Rect(632f, 135f, 272f, 70f), 25, false);
			}
			else
			{
				ItemRenderer.DrawItemCard(painter, selectedItem, new Rect(629f, 132f, 276f, 73f));
			}
			Rect detailRect = InterfaceRenderer.ToScreenRect(ShopWindow.DetailArea);
			GUI.BeginGroup(detailRect);
			// Lines are laid out from the area's top minus detailScroll. The group offset is
			// passed to DrawWrappedLabel for positioning inside the group.
			float lineY = ShopWindow.DetailArea.y - ShopWindow.detailScroll;
			foreach (string text in ShopWindow.GetDetailLines(menu))
			{
				float lineHeight = Mathf.Max(29f, InterfaceRenderer.MeasureTextHeight(text, ShopWindow.DetailArea.width - 14f, 20) + 4f);
				InterfaceRenderer.DrawWrappedLabel(text, new Rect(ShopWindow.DetailArea.x, lineY, ShopWindow.DetailArea.width - 14f, lineHeight), detailRect.position, 20, false, TextAnchor.MiddleLeft, null, false);
				lineY += lineHeight;
			}
			GUI.EndGroup();
			// The Ammo/MaxAmmo stat range is shown only for shop items, not for inventory.
			if (selectedItem != null && !ShopWindow.IsInventoryMode(menu))
			{
				ItemRenderer.DrawStatRange(painter, selectedItem.Ammo, selectedItem.MaxAmmo, new Rect(632f, 391f, 270f, 25f));
			}
			int buttonCount = (ShopWindow.actionButtons == null) ? 0 : ShopWindow.actionButtons.GetCount();
			// Four buttons per page, rounded up: 5 buttons give 2 pages, and 0 buttons still give
			// 1 page.
			int pageCount = Mathf.Max(1, (buttonCount + 3) / 4);
			ShopWindow.actionPage = Mathf.Clamp(ShopWindow.actionPage, 0, pageCount - 1);
			for (int k = 0; k < 4; k++)
			{
				int buttonIndex = ShopWindow.actionPage * 4 + k;
				if (buttonIndex >= buttonCount)
				{
					break;
				}
				ItemRenderer.DrawMessageCell(painter, (MenuButton)ShopWindow.actionButtons.GetAt(buttonIndex), ShopWindow.GetActionRect(k), k == 0);
			}
			if (pageCount > 1)
			{
				ItemRenderer.DrawText("<", new Rect(632f, 497f, 35f, 22f), false);
				ItemRenderer.DrawRightLabel(ShopWindow.actionPage + 1 + " / " + pageCount, new Rect(670f, 497f, 196f, 22f), 15, false);
				ItemRenderer.DrawText(">", new Rect(870f, 497f, 35f, 22f), false);
			}
		}
	}

	public static void UpdateShop(ActionMenu menu)
	{
		// Sets interface scale 0.8 before any hit-testing, then syncs state exactly as drawing
		// does.
		InterfaceRenderer.UpdateScale(0.8f);
		ShopWindow.SyncState(menu);
		// Any dialog, toast or open scene blocks input here, and momentum is zeroed so nothing
		// keeps gliding underneath.
		if (GameMain.ActiveDialog != null || Toast.IsActive || (GameMain.Scene != null && GameMain.Scene.IsOpen))
		{
			ShopWindow.gridVelocity = (ShopWindow.detailVelocity = 0f);
			ShopWindow.isDragging = false;
			return;
		}
		// A handled skill tooltip consumes the frame's input.
		if (menu.Mode != 15 && SkillHud.HandleSkillTooltip(ShopWindow.GetItem(menu, ShopWindow.selectedIndex), InterfaceRenderer.ToScreenRect(new Rect(875f, 132f, 30f, 30f))))
		{
			return;
		}
		// Key slot 13, Escape or a hit on the X closes the menu; ResetLayout follows every action
		// that changes the screen.
		if (GameMain.KeyPressed[13] || Input.GetKeyDown(KeyCode.Escape) || ItemRenderer.IsHovered(new Rect(882f, 29f, 44f, 38f)))
		{
			menu.CloseMenu();
			menu.isActive = false;
			ItemRenderer.ResetLayout();
			return;
		}
		int tabCount = Mathf.Min(menu.TextLines.Length, 6);
		float tabWidth = (tabCount > 0) ? Mathf.Min(152f, 858f / (float)tabCount) : 152f;
		for (int i = 0; i < tabCount; i++)
		{
			if (InterfaceRenderer.IsDraggingWithin(new Rect(26f + (float)i * tabWidth, 72f, tabWidth - 4f, 34f)))
			{
				menu.SelectTab(i);
				ItemRenderer.ResetLayout();
				return;
			}
		}
		Vector2 pointer = InterfaceRenderer.VirtualMousePosition;
		bool overGrid = ShopWindow.GridArea.Contains(pointer);
		bool overDetail = ShopWindow.DetailArea.Contains(pointer);
		// Frame time is clamped to 1–50 ms, so a hitch cannot fling the scroll far.
		float deltaTime = Mathf.Clamp(Time.unscaledTime - ShopWindow.lastFrameTime, 0.001f, 0.05f);
		// Momentum is stepped once per rendered frame even if UpdateShop runs more often.
		if (ShopWindow.lastFrame != Time.frameCount)
		{
			ShopWindow.lastFrame = Time.frameCount;
			ShopWindow.lastFrameTime = Time.unscaledTime;
			if (!ShopWindow.isDragging)
			{
				float previousScroll = ShopWindow.gridScroll;
				// Hitting either bound stops grid momentum at once. Otherwise it decays by
				// e^(−7·dt), about 0.70 per 50 ms frame, and is zeroed below 3 px/s.
				ShopWindow.gridScroll = Mathf.Clamp(ShopWindow.gridScroll + ShopWindow.gridVelocity * deltaTime, 0f, ShopWindow.GetMaxScroll(menu));
				if (ShopWindow.gridScroll == previousScroll)
				{
					ShopWindow.gridVelocity = 0f;
				}
				else
				{
					ShopWindow.gridVelocity *= Mathf.Exp(-7f * deltaTime);
				}
				ShopWindow.detailScroll = Mathf.Clamp(ShopWindow.detailScroll + ShopWindow.detailVelocity * deltaTime, 0f, ShopWindow.GetMaxDetailScroll(menu));
				ShopWindow.detailVelocity *= Mathf.Exp(-7f * deltaTime);
				if (Mathf.Abs(ShopWindow.gridVelocity) < 3f)
				{
					ShopWindow.gridVelocity = 0f;
				}
				if (Mathf.Abs(ShopWindow.detailVelocity) < 3f)
				{
					ShopWindow.detailVelocity = 0f;
				}
			}
		}
		if (Input.mouseScrollDelta.y != 0f)
		{
			if (overGrid)
			{
				// Each wheel notch jumps 38 px immediately and also sets 650 px/s of glide in the
				// same direction; the detail pane moves 29 px with no glide.
				ShopWindow.gridVelocity = -Input.mouseScrollDelta.y * 650f;
				ShopWindow.gridScroll = Mathf.Clamp(ShopWindow.gridScroll - Input.mouseScrollDelta.y * 38f, 0f, ShopWindow.GetMaxScroll(menu));
			}
			else if (overDetail)
			{
				ShopWindow.detailScroll = Mathf.Clamp(ShopWindow.detailScroll - Input.mouseScrollDelta.y * 29f, 0f, ShopWindow.GetMaxDetailScroll(menu));
			}
		}
		// A fresh touch inside either pane starts a drag and clears all momentum. IsTouched is
		// consumed so later checks in this frame do not see it.
		if (GameMain.IsTouched && (overGrid || overDetail))
		{
			ShopWindow.isDragging = true;
			ShopWindow.isDraggingDetail = overDetail;
			ShopWindow.lastDragY = pointer.y;
			ShopWindow.dragDistance = 0f;
			ShopWindow.overscroll = 0f;
			ShopWindow.gridVelocity = (ShopWindow.detailVelocity = 0f);
			GameMain.IsTouched = false;
		}
		if (ShopWindow.isDragging && (GameMain.IsPointerDown || GameMain.IsPointerReleased))
		{
			// Positive delta means the pointer moved up, which scrolls content down.
			float dragDelta = ShopWindow.lastDragY - pointer.y;
			ShopWindow.lastDragY = pointer.y;
			ShopWindow.dragDistance += Mathf.Abs(dragDelta);
			if (ShopWindow.isDraggingDetail)
			{
				ShopWindow.detailScroll = Mathf.Clamp(ShopWindow.detailScroll + dragDelta, 0f, ShopWindow.GetMaxDetailScroll(menu));
				if (Mathf.Abs(dragDelta) > 0.01f)
				{
					// Velocity is smoothed halfway toward the instantaneous drag speed, so one
					// jittery frame does not dominate the fling.
					ShopWindow.detailVelocity = Mathf.Lerp(ShopWindow.detailVelocity, dragDelta / deltaTime, 0.5f);
				}
			}
			else
			{
				float newScroll = ShopWindow.gridScroll + dragDelta;
				float maxScroll = ShopWindow.GetMaxScroll(menu);
				if (newScroll < 0f || newScroll > maxScroll)
				{
					ShopWindow.overscroll += dragDelta;
				}
				else
				{
					ShopWindow.overscroll = 0f;
				}
				ShopWindow.gridScroll = Mathf.Clamp(newScroll, 0f, maxScroll);
				if (Mathf.Abs(dragDelta) > 0.01f)
				{
					// Grid fling speed is capped at ±2600 px/s.
					ShopWindow.gridVelocity = Mathf.Clamp(Mathf.Lerp(ShopWindow.gridVelocity, dragDelta / deltaTime, 0.5f), -2600f, 2600f);
				}
			}
		}
		if (ShopWindow.isDragging && GameMain.IsPointerReleased)
		{
			ShopWindow.isDragging = false;
			ShopWindow.gridScroll = Mathf.Clamp(ShopWindow.gridScroll, 0f, ShopWindow.GetMaxScroll(menu));
			// Releasing after more than 6 px of movement counts as a scroll. Returning here keeps
			// the release from also selecting or pressing anything.
			if (ShopWindow.dragDistance > 6f)
			{
				ItemRenderer.ResetLayout();
				return;
			}
		}
		// Key slots 4/6 move by one entry and 2/8 by a full row, so steps are ±1 or ±Columns.
		int step = GameMain.KeyPressed[4] ? -1 : (GameMain.KeyPressed[6] ? 1 : ((!GameMain.KeyPressed[2]) ? (GameMain.KeyPressed[8] ? ShopWindow.Columns : 0) : (-ShopWindow.Columns)));
		if (step != 0 && ShopWindow.GetEntryCount(menu) > 0)
		{
			// With nothing selected, any move selects entry 0. Moving past either end tries to
			// turn the page, and SyncState then picks the first or last entry.
			int target = (ShopWindow.selectedIndex < 0) ? 0 : (ShopWindow.selectedIndex + step);
			if ((target < 0 || target >= ShopWindow.GetEntryCount(menu)) && ShopWindow.TryChangePage(menu, (target < 0) ? -1 : 1))
			{
				ItemRenderer.ResetLayout();
				return;
			}
			ShopWindow.gridVelocity = 0f;
			// If no page move happened, the target is clamped into range.
			ShopWindow.selectedIndex = Mathf.Clamp(target, 0, ShopWindow.GetEntryCount(menu) - 1);
			float rowTop = (float)(ShopWindow.selectedIndex / ShopWindow.Columns) * ShopWindow.RowHeight;
			// Scrolls just enough to bring the selected row into view. Example: index 30 in 7
			// columns is row 4, rowTop 304, so scroll is kept within [50, 304].
			ShopWindow.gridScroll = Mathf.Clamp(ShopWindow.gridScroll, Mathf.Max(0f, rowTop + ShopWindow.RowHeight - ShopWindow.GridArea.height), rowTop);
		}
		// The first entry for which IsVisibleAt reports true within the grid area becomes the
		// selection, and the loop stops there.
		for (int i = 0; i < ShopWindow.GetEntryCount(menu); i++)
		{
			if (ItemRenderer.IsVisibleAt(ShopWindow.GetEntryRect(i), ShopWindow.GridArea))
			{
				ShopWindow.selectedIndex = i;
				break;
			}
		}
		if (menu.PageLabel != "1 / 1" && ItemRenderer.IsHovered(new Rect(48f, 474f, 51f, 27f)))
		{
			ShopWindow.TryChangePage(menu, -1);
		}
		if (menu.PageLabel != "1 / 1" && ItemRenderer.IsHovered(new Rect(525f, 474f, 51f, 27f)))
		{
			ShopWindow.TryChangePage(menu, 1);
		}
		if (ItemRenderer.IsHovered(new Rect(632f, 497f, 35f, 22f)))
		{
			// Lower page bound only; the upper bound is applied by the clamp in DrawShop.
			ShopWindow.actionPage = Mathf.Max(0, ShopWindow.actionPage - 1);
		}
		if (ItemRenderer.IsHovered(new Rect(870f, 497f, 35f, 22f)))
		{
			ShopWindow.actionPage++;
		}
		if (ShopWindow.actionButtons != null)
		{
			for (int j = 0; j < 4; j++)
			{
				// Stops at the last existing button on a partial page.
				if (ShopWindow.actionPage * 4 + j >= ShopWindow.actionButtons.GetCount())
				{
					break;
				}
				if (ItemRenderer.IsHovered(ShopWindow.GetActionRect(j)))
				{
					MenuButton button = (MenuButton)ShopWindow.actionButtons.GetAt(ShopWindow.actionPage * 4 + j);
					if (menu.Mode == 15)
					{
						// For records, the button runs only if SelectDetail still returns a list
						// for the current selection.
						if (menu.SelectDetail(ShopWindow.selectedIndex, (ServerRecord)ShopWindow.selectedObject) != null)
						{
							button.Execute();
						}
					}
					else
					{
						Item item = (Item)ShopWindow.selectedObject;
						// Inventory buttons go through ConfirmItemAction with the same mode 1 used
						// to build them; shop buttons go through ConfirmItemSelection.
						if (ShopWindow.IsInventoryMode(menu))
						{
							menu.ConfirmItemAction(button, 1, ShopWindow.selectedIndex, item);
						}
						else
						{
							menu.ConfirmItemSelection(button, ShopWindow.selectedIndex, item);
						}
					}
					break;
				}
			}
		}
		// Key presses are cleared every frame, and touch state is cleared once the pointer is up,
		// so none carry over.
		GameMain.ClearKeyState();
		if (!GameMain.IsPointerDown)
		{
			GameMain.ResetTouchState();
		}
	}

	/// <summary>
	/// Visible grid viewport in virtual coordinates. Its origin matches the offsets used in
	/// GetCellRect.
	/// </summary>
	private static readonly Rect GridArea = new Rect(42f, 132f, 544f, 330f);

	private static readonly Rect DetailArea = new Rect(630f, 226f, 274f, 160f);

	/// <summary>
	/// Starts at -1, so the first SyncState sees a change and performs a full reset.
	/// </summary>
	private static int currentSubMode = -1;

	/// <summary>
	/// -1 means nothing is selected; GetEntry then returns null.
	/// </summary>
	private static int selectedIndex = -1;

	/// <summary>
	/// Frame number of the last momentum step, starting at -1 so the first update always steps.
	/// </summary>
	private static int lastFrame = -1;
}
