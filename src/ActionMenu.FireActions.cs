/*
 * Draws the action menu's frames, status bar, player card and wrapped text, and turns a confirmed
 * row into a context menu of actions. UpdateMenu runs every frame, smooths the drag offset and
 * counts fireDelay down. When fireDelay reaches zero it picks a DoFire handler by Mode and
 * SubMode. Each handler reads the shared selectedIndex, checks it against RowCount, and fills
 * actionMenu with MenuButtons. Those buttons carry command ids back to this object or to another
 * screen through perform. Helpers such as OpenMenuTab, OpenMenuByIndex and SelectEquipSlot set
 * Mode, sub-tab and selection first, then fire a handler directly without waiting for fireDelay.
 */
using UnityEngine;

public partial class ActionMenu : IActionHandler
{
	/// <summary>
	/// Draws a rounded panel in one of three ways: through InterfaceRenderer when the GUI is on, as
	/// a hand-built outlined box when not framed, or as a tiled 10-pixel border when framed.
	/// </summary>
	public static void DrawFrame(GuiPainter painter, int x, int y, int width, int height, int color, bool framed)
	{
		if (InterfaceRenderer.GuiEnabled)
		{
			// Style index is 2 for framed color 1, 3 for other framed colors and 1 when unframed.
			// The corner radius is half the smaller side, capped at 7, so a 40x10 frame gets
			// radius 5.
			InterfaceRenderer.DrawFrameAt(painter, x, y, width, height, framed ? ((color == 1) ? 2 : 3) : 1, Mathf.Min(7, Mathf.Min(width, height) / 2), false);
			return;
		}
		// The unframed box paints a slightly larger black cross of two rects as an outline, then
		// the colored cross inset by one pixel. It then stamps 7x6 corner pieces from IconSlot9,
		// using a different transform index for each corner.
		if (!framed)
		{
			painter.SetColor(0);
			painter.FillRect(x + 6, y, width - 14 + 1, height, false);
			painter.FillRect(x, y + 6, width, height - 12 + 1, false);
			painter.SetColor(color);
			painter.FillRect(x + 6, y + 1, width - 12, height - 2, false);
			painter.FillRect(x + 1, y + 6, width - 2, height - 12, false);
			painter.DrawIcon(IconSlot9, 0, 0, 7, 6, 0, x, y, 0, false);
			painter.DrawIcon(IconSlot9, 0, 0, 7, 6, 2, x + width - 7, y, 0, false);
			painter.DrawIcon(IconSlot9, 0, 0, 7, 6, 6, x, y + height, 0, false);
			painter.DrawIcon(IconSlot9, 0, 0, 7, 6, 3, x + width - 7, y + height - 6, 0, false);
			return;
		}
		// Framed borders take 10x10 tiles from one vertical strip. Corners come from source y 0,
		// 20, 50 and 70, the top edge from 10, the left from 30, the bottom from 60 and the right
		// from 40.
		Texture2 frame = ((color != 1) ? IconFrameLarge : IconFrameSmall);
		painter.DrawIcon(frame, 0, 0, 10, 10, 0, x, y, 0, false);
		painter.DrawIcon(frame, 0, 20, 10, 10, 0, x + width - 10, y, 0, false);
		painter.DrawIcon(frame, 0, 50, 10, 10, 0, x, y + height - 10, 0, false);
		painter.DrawIcon(frame, 0, 70, 10, 10, 0, x + width - 10, y + height - 10, 0, false);
		// Edge tile counts round up so the edges always reach the far corner. Width 45 leaves a
		// 25-pixel span, which takes 3 tiles; width 40 leaves 20, which takes exactly 2.
		int columns = ((width - 20) % 10 != 0) ? ((width - 20) / 10 + 1) : ((width - 20) / 10);
		int rows = ((height - 20) % 10 != 0) ? ((height - 20) / 10 + 1) : ((height - 20) / 10);
		for (int i = 0; i < columns; i++)
		{
			painter.DrawIcon(frame, 0, 10, 10, 10, 0, x + 10 + i * 10, y, 0, false);
		}
		for (int j = 0; j < rows; j++)
		{
			painter.DrawIcon(frame, 0, 30, 10, 10, 0, x, y + 10 + j * 10, 0, false);
		}
		for (int k = 0; k < columns; k++)
		{
			painter.DrawIcon(frame, 0, 60, 10, 10, 0, x + 10 + k * 10, y + height - 10, 0, false);
		}
		for (int l = 0; l < rows; l++)
		{
			painter.DrawIcon(frame, 0, 40, 10, 10, 0, x + width - 10, y + 10 + l * 10, 0, false);
		}
		// The interior fill is drawn last, inside the 10-pixel border, with a fill color that
		// depends on color.
		painter.SetColor((color != 1) ? 15512379 : 15366185);
		painter.FillRect(x + 10, y + 10, width - 20, height - 20, false);
	}

	private void DrawStatusBar(GuiPainter painter)
	{
		// Mode 8 has no status bar. Every other mode gets a 19-pixel strip just above ListBottom
		// showing the money and badge values.
		if (Mode != 8)
		{
			painter.SetColor(218230);
			painter.FillRect(OffsetX + 1, ListBottom - 20, PanelWidth - 2, 19, false);
			painter.DrawIconAt(IconMoney, OffsetX + 21, ListBottom - 10, 3, false);
			painter.DrawIconAt(BadgeTexture, OffsetX + 110, ListBottom - 11, 3, false);
			// Text is vertically centred on ListBottom by subtracting half the font height, then
			// nudged by Clock.liu.
			TextStyle.SmallBlack.DrawString(painter, GameBootstrap2.Navigator.MoneyText, OffsetX + 34, ListBottom - TextStyle.SmallBlack.GetHeight() / 2 - Clock.liu, TextStyle.AlignLeft);
			TextStyle.SmallBlack.DrawString(painter, GameBootstrap2.Navigator.BadgeText, OffsetX + 123, ListBottom - TextStyle.SmallBlack.GetHeight() / 2 - Clock.liu, TextStyle.AlignLeft);
		}
	}

	private void DrawInfoPanel(GuiPainter painter)
	{
		// Four fixed lines at y 4, 16, 27 and 38, all left-aligned at x 60 with outline styles.
		TextStyle.YellowBold11.DrawString(painter, "Chức năng", 60, 4, TextStyle.AlignLeft, TextStyle.BlackText);
		TextStyle.YellowValue.DrawString(painter, "Ngọc rồng online", 60, 16, TextStyle.AlignLeft, TextStyle.BlackListText);
		TextStyle.YellowValue.DrawString(painter, "Phiên bản: 1.2.0", 60, 27, TextStyle.AlignLeft, TextStyle.BlackListText);
		TextStyle.YellowValue.DrawString(painter, "Tài khoản: player_demo", 60, 38, TextStyle.AlignLeft, TextStyle.BlackListText);
	}

	private void DrawPlayerCard(GuiPainter painter)
	{
		// The card is laid out relative to originX and originY. Every stat row below top+81 is an
		// icon at left+6 with its value at left+27, and each row is 17 pixels below the last.
		int left = originX + 42;
		Player player = GameBootstrap2.Navigator;
		int top = originY - 30;
		TextStyle.WhitePanelText.DrawString(painter, player.TitleText, left + 50, top + 40, 2);
		SpriteCache.DrawSprite(painter, (int)player.RankIcon, left + 5, top + 45, 0, 0, false);
		MainMenu.DrawHealthBar(painter, left + 25, top + 55);
		painter.DrawIconAt(MainMenu.AvengerIcon, left + 4, top + 61, 0, false);
		MainMenu.DrawEnergyBar(painter, left + 25, top + 68);
		TextStyle style = TextStyle.YellowValue;
		TextStyle outline = TextStyle.BlackListText;
		int lineY = top + 81;
		painter.DrawIcon(MainMenu.ItemIcon, 0, 0, 16, 16, 0, left + 6, lineY, 0, false);
		style.DrawString(painter, player.ItemCount + string.Empty, left + 27, lineY + 2, 0, outline);
		lineY += 17;
		painter.DrawIconAt(MainMenu.KillAssistIcon, left + 6, lineY, 0, false);
		style.DrawString(painter, player.KillAssistCount + string.Empty, left + 27, lineY + 2, 0, outline);
		lineY += 17;
		painter.DrawIconAt(IconMoney, left + 6, lineY, 0, false);
		style.DrawString(painter, GameBootstrap2.Navigator.MoneyText, left + 27, lineY + 2, 0, outline);
		lineY += 17;
		painter.DrawIconAt(BadgeTexture, left + 6, lineY, 0, false);
		style.DrawString(painter, GameBootstrap2.Navigator.BadgeText, left + 27, lineY + 2, 0, outline);
		lineY += 17;
		painter.DrawIconAt(IconScroll, left + 6, lineY, 0, false);
		// The scroll row shows the static Player.ScrollCount over Player.ScrollMax, for example
		// 3/10.
		style.DrawString(painter, Player.ScrollCount + "/" + Player.ScrollMax, left + 27, lineY + 2, 0, outline);
	}

	private void DrawEmpty(GuiPainter painter)
	{
	}

	public void DrawTextLines(GuiPainter painter, TextStyle style, string[] lines, string text, int x, int y, int anchor)
	{
		// Lines starting with c0, c1 or c2 have the two-character tag removed and switch the
		// style. The style variable is reused, so the new style stays in effect for every later
		// line until another tag appears. Any other line starting with c is drawn unchanged.
		for (int i = 0; i < lines.Length; i++)
		{
			string line = lines[i];
			if (line.StartsWith("c"))
			{
				if (line.StartsWith("c0"))
				{
					line = line.Substring(2);
					style = TextStyle.BlackText;
				}
				else if (line.StartsWith("c1"))
				{
					line = line.Substring(2);
					style = TextStyle.YellowSelected;
				}
				else if (line.StartsWith("c2"))
				{
					line = line.Substring(2);
					style = TextStyle.BrightGreen;
				}
			}
			// The first line is drawn at y and is not counted. Every later line moves y down 12
			// pixels and adds to CurrentLineY and RenderedLineCount, even when it is not drawn.
			if (i == 0)
			{
				style.DrawString(painter, line, x, y, anchor);
				continue;
			}
			// Only lines within 29 rows of NoSelection are drawn; lines further away only advance
			// y, which keeps long texts cheap to draw.
			if (i < NoSelection + 30 && i > NoSelection - 30)
			{
				style.DrawString(painter, line, x, y += 12, anchor);
			}
			else
			{
				y += 12;
			}
			CurrentLineY += 12;
			RenderedLineCount++;
		}
	}

	public void DrawTextLines(GuiPainter painter, TextStyle style, string text, int x, int y, int anchor)
	{
		// The wider margin applies only when GameMain.IsTouchDevice is set and the screen is at least 320
		// wide.
		int margin = ((!GameMain.IsTouchDevice || GameMain.ScreenWidth < 320) ? 10 : 20);
		// Wraps the text to StaticCapF minus the margin, then applies the same first-line and
		// 12-pixel stepping as the array overload, with a narrower window of 14 rows around
		// NoSelection.
		string[] lines = style.SplitLines(text, StaticCapF - margin);
		for (int i = 0; i < lines.Length; i++)
		{
			if (i == 0)
			{
				style.DrawString(painter, lines[i], x, y, anchor);
				continue;
			}
			if (i < NoSelection + 15 && i > NoSelection - 15)
			{
				style.DrawString(painter, lines[i], x, y += 12, anchor);
			}
			else
			{
				y += 12;
			}
			CurrentLineY += 12;
			RenderedLineCount++;
		}
	}

	public void SetStatusLine(int current, int total)
	{
		// Overwrites the last entry of Tooltip.Lines, so the array must not be empty.
		Tooltip.Lines[Tooltip.Lines.Length - 1] = Strings.AlreadyRead() + " " + current + "/" + total;
	}

	public void CloseMenu()
	{
		// Haptic feedback plays only when closing the main menu, not the sub menu.
		if (this == GameMain.Menu)
		{
			Haptics.Play(Haptics.lld, 10f);
		}
		if (GameMain.CurrentScreen is BossRoomScreen)
		{
			GameMain.BossRoom.IsListMode = false;
		}
		if (this == GameMain.SubMenu)
		{
			GameMain.SubMenu = null;
		}
		// Setting HasPendingSelect to true stops UpdateMenu's external-panel checks from returning
		// early on later frames.
		GameMain.IsPointerDown = false;
		HasPendingSelect = true;
		GameMain.ResetTouchState();
		// Clears the drag tracking so the next touch starts a fresh drag.
		dragFrames = (dragOriginY = 0);
		isActive2 = false;
		// Closing the partner detail in mode 21, sub-tab 1, goes back to the lent list with scroll
		// reset instead of closing. The row becomes -1 when GameMain.IsTouchDevice is set, else 0.
		if (Mode == 21 && SubMode == 1 && HasPartner)
		{
			HasPartner = false;
			// Goes back to the lent list inside the same menu; the menu stays open.
			ShowLentList2();
			ScrollOffset = (scrollOffset = 0);
			selectedIndex = ((!GameMain.IsTouchDevice) ? 0 : (-1));
		}
		else
		{
			GameMain.IsPointerDown = false;
			HasPendingSelect = true;
			// The GUI list panel (zones, friends, ...) has no slide-out: UpdateMenu stops animating it.
			if (LobbyMenuView.IsPanelAvailable(this))
			{
				isActive = false;
			}
		}
	}

	/// <summary>
	/// Runs every frame. It first lets external panels that claim this menu take over, then
	/// animates the drag, then runs the delayed fire that sends the selection to a DoFire handler.
	/// </summary>
	public void UpdateMenu()
	{
		// Each of the four checks below applies only when no select is pending. It cancels any
		// queued fire and editing so the external panel alone handles input. The trade and shop or
		// workshop checks also detach GameMain.SubMenu.
		if (LobbyMenuView.IsPanelAvailable(this) && !HasPendingSelect)
		{
			fireDelay = 0;
			IsEditing = false;
			return;
		}
		if (TradeWindow.IsTradeActive(this) && !HasPendingSelect)
		{
			GameMain.SubMenu = null;
			fireDelay = 0;
			IsEditing = false;
			return;
		}
		if (ShopWindow.ShouldShowShop(this) || GemWorkshop.IsWorkshopOpen(this))
		{
			if (!HasPendingSelect)
			{
				GameMain.SubMenu = null;
				fireDelay = 0;
				IsEditing = false;
				return;
			}
		}
		if (MainMenuUi.IsMenuTargetValid(this) && !HasPendingSelect)
		{
			fireDelay = 0;
			IsEditing = false;
			return;
		}
		// No selected row means no expanded row, so both drag values snap to 0.
		if (selectedIndex == -1)
		{
			DragOffset = (ScrollPosition = 0);
		}
		else if (IsEditing && DragOffset != ScrollPosition)
		{
			// Easing with a 4-bit fractional remainder. With ScrollPosition 10 and DragOffset 0,
			// the gap times 4 is 40. That moves DragOffset by 40>>4=2 and keeps 8 in hoverSub,
			// which carries into the next frame, so the offset covers about a quarter of the
			// remaining gap each frame.
			hoverIndex = ScrollPosition - DragOffset << 2;
			hoverSub += hoverIndex;
			DragOffset += hoverSub >> 4;
			hoverSub &= 0xF;
		}
		// On touch devices, the button cursor stays focused only while cursorTimer runs; when it
		// reaches 0, focus is cleared to -1.
		if (GameMain.IsTouchDevice)
		{
			if (cursorTimer > 0)
			{
				cursorTimer--;
			}
			else
			{
				cursorState = -1;
			}
		}
		UpdateAnimation();
		// Mode 28 pins editing on row 0 every frame and never fires.
		if (Mode == 28)
		{
			IsEditing = true;
			selectedIndex = 0;
			return;
		}
		// An active Toast pauses all fire handling.
		if (Toast.IsActive)
		{
			return;
		}
		if (activeDialog != null && activeDialog.isScrolling)
		{
			activeDialog.UpdateScroll();
		}
		else
		{
			// A fire happens only on the frame fireDelay goes from 1 to 0. A value of 0 or less
			// means nothing is queued, so fireDelay 3 fires on the third update.
			if (fireDelay <= 0)
			{
				return;
			}
			fireDelay--;
			if (fireDelay != 0)
			{
				return;
			}
			// Remembers the confirmed row for the current sub-tab before the handler runs.
			SavedSelections[SubMode] = selectedIndex;
			GameUtil.Log("DO FIRE AT " + selectedIndex);
			switch (Mode)
			{
			// Mode 21 tests SubMode with separate if statements rather than else-if, so every
			// matching test runs in order.
			case 21:
				if (SubMode == 0)
				{
					HandleSelection();
				}
				if (SubMode == 1)
				{
					DoFireExchange();
				}
				if (SubMode == 2)
				{
					DoFireItem();
				}
				if (SubMode == 3)
				{
					DoFireShopItem();
				}
				break;
			case 18:
				DoFireRanking();
				break;
			case 0:
			case 1:
				// A SubMode one past the last shop tab is the equipment tab. Any other value
				// indexes Player.ShopTabs in DoFireShopBuy.
				if (SubMode == Player.ShopTabs.Length)
				{
					DoFireEquip();
				}
				else
				{
					DoFireShopBuy();
				}
				break;
			case 4:
				DoFireEquip();
				break;
			case 5:
				if (SubMode == 0)
				{
					DoFireInventory();
				}
				else if (SubMode == 1)
				{
					DoFireBag();
				}
				else
				{
					DoFireEquip();
				}
				break;
			case 2:
				if (SubMode == 1)
				{
					DoFireInventory();
				}
				else if (SubMode == 2)
				{
					DoFireBag();
				}
				break;
			case 6:
				DoFireMail();
				break;
			case 7:
				DoFireLevel();
				break;
			case 8:
				DoFireSkill();
				break;
			case 9:
				DoFireFriend();
				break;
			case 10:
				DoFireRankingItem();
				break;
			// Modes 11 and 13 call handlers with empty bodies, so confirming a row there does
			// nothing.
			case 11:
				DoFireNoop();
				break;
			case 14:
				DoFireMoney();
				break;
			case 17:
				DoFireMap();
				break;
			case 26:
				DoFireTeleport();
				break;
			case 27:
				DoFireRespawn();
				break;
			case 13:
				DoFireNone();
				break;
			case 15:
				DoFirePairEquip();
				break;
			case 16:
				if (SubMode == 0)
				{
					DoFireBag();
				}
				else
				{
					DoFireEquipSubmenu();
				}
				break;
			case 20:
				if (SubMode == 0)
				{
					DoFireGemSocket();
				}
				if (SubMode == 1)
				{
					DoFireGemInput();
				}
				if (SubMode == 2)
				{
					DoFireEquip();
				}
				break;
			case 19:
				if (SubMode == 0)
				{
					DoFireGemSocket();
				}
				if (SubMode == 1)
				{
					DoFireGemInput();
				}
				break;
			case 22:
				ShowQuestDetail();
				break;
			case 23:
				// In mode 23, sub-tab 0 has no fire action. Sub-tabs 1 to 3 reuse the equipment,
				// bag and storage handlers, and any higher sub-tab is the system menu.
				if (SubMode == 0)
				{
				}
				else if (SubMode == 1)
				{
					DoFireEquip();
				}
				else if (SubMode == 2)
				{
					DoFireBag();
				}
				else if (SubMode == 3)
				{
					DoFireInventory();
				}
				else
				{
					DoFireSystemMenu();
				}
				break;
			case 24:
				HandleSelect();
				break;
			case 25:
				CommitSelection();
				break;
			}
			// After firing, scrolls so the expanded row fits on screen. With RowHeight 20,
			// SelectedRowHeight 60, row 5, ScrollOffset 0 and ContentHeight 100, the row ends at
			// 160, so scrollOffset becomes 60. The second check then aligns a row above the view
			// to its top.
			if (selectedIndex != -1 && IsEditing)
			{
				if (selectedIndex * RowHeight + SelectedRowHeight > ScrollOffset + ContentHeight)
				{
					scrollOffset = ScrollOffset + (selectedIndex * RowHeight + SelectedRowHeight - ScrollOffset - ContentHeight);
				}
				if (selectedIndex * RowHeight < ScrollOffset)
				{
					scrollOffset = ScrollOffset + (selectedIndex * RowHeight - ScrollOffset);
				}
			}
		}
	}

	private void DoFireShopItem()
	{
		// Each handler that indexes a list checks selectedIndex against -1 and RowCount first, so
		// a stale selection from a shorter list does nothing.
		if (selectedIndex == -1 || selectedIndex >= RowCount)
		{
			return;
		}
		actionMenu = new ObjectList("cmd do fire shop");
		selectedItem = BagItems[selectedIndex];
		if (selectedItem != null)
		{
			// The Close button (8000) appears only for a real item, but the tooltip is built even
			// when the slot is empty.
			actionMenu.Add(new MenuButton(Strings.Close(), this, 8000, selectedItem));
		}
		BuildItemTooltip(selectedItem);
		// Without GameMain.IsTouchDevice the cursor starts on the first button; with it, no button is
		// focused.
		if (!GameMain.IsTouchDevice)
		{
			cursorState = 0;
		}
		else
		{
			cursorState = -1;
		}
	}

	private void DoFireItem(bool showTooltip = true)
	{
		if (selectedIndex == -1 || selectedIndex >= RowCount)
		{
			return;
		}
		actionMenu = new ObjectList("cmd do fire shop");
		selectedItem = SlotItems[selectedIndex];
		if (selectedItem != null)
		{
			// Ammo and MaxAmmo act as the currency and diamond prices. An item with both gets both
			// buy buttons, 6000 and 6001.
			if (selectedItem.Ammo > 0)
			{
				actionMenu.Add(new MenuButton(Strings.Buy() + " " + Strings.CurrencyLabel(), this, 6000, selectedItem));
			}
			if (selectedItem.MaxAmmo > 0)
			{
				actionMenu.Add(new MenuButton(Strings.Buy() + " " + Strings.DiamondLabel(), this, 6001, selectedItem));
			}
		}
		if (showTooltip && selectedItem?.Template != null)
		{
			BuildItemTooltip(selectedItem);
		}
		if (!GameMain.IsTouchDevice)
		{
			cursorState = 0;
		}
		else
		{
			cursorState = -1;
		}
	}

	private void DoFireExchange()
	{
		if (selectedIndex == -1 || selectedIndex >= RowCount)
		{
			return;
		}
		// Without a chosen partner, the row is a lent member and gets Details, Select and Close.
		// Once a partner is chosen, the rows are that partner's entries.
		if (!HasPartner)
		{
			CurrentPartner = GetLentMember();
			if (CurrentPartner != null)
			{
				actionMenu = new ObjectList(string.Empty);
				actionMenu.Add(new MenuButton(Strings.Details(), this, 4001, CurrentPartner));
				// Command 4004 is offered only when Player.Current.Clan is null or its Index is -1.
				if (Player.Current.Clan == null || Player.Current.Clan.Index == -1)
				{
					actionMenu.Add(new MenuButton(Strings.Select(), this, 4004, CurrentPartner));
				}
				actionMenu.Add(new MenuButton(Strings.Close(), this, 8000, null));
				ShowMemberDetail(CurrentPartner);
			}
			return;
		}
		craftResult = GetQuestEntry();
		if (craftResult == null)
		{
			actionMenu = null;
			return;
		}
		// Builds a temporary Player with only the Id and name so the ranking actions can be reused
		// for the entry.
		Player player = new Player();
		player.Id = craftResult.Id;
		player.NameText = craftResult.Title;
		ShowPlayerActions(player);
		ShowEntryDetail(craftResult);
	}

	private void DoFireGemInput()
	{
		if (selectedIndex != -1 && selectedIndex < RowCount && Player.GemMergeItems[selectedIndex] != null)
		{
			actionMenu = new ObjectList(string.Empty);
			actionMenu.Add(new MenuButton("Nhập ngọc", this, 2002));
			actionMenu.Add(new MenuButton("Hủy nhập", this, 2003));
			ShowItemDetail(Player.GemMergeItems[selectedIndex]);
		}
	}

	private void DoFireMap()
	{
		if (selectedIndex != -1)
		{
			actionMenu = new ObjectList("cmd do fire map");
			actionMenu.Add(new MenuButton(Strings.Ok(), this, 1092));
			ActionLabels = null;
			BuildMenuTexts();
			// With one Ok button the expanded row is 54 + 33 + RowHeight high, so RowHeight 20
			// gives 107. Setting DragOffset to 0 and ScrollPosition to 88 lets UpdateMenu's easing
			// animate the row open.
			SelectedRowHeight = 54 + ((actionMenu.GetCount() > 0) ? 33 : 0) + RowHeight;
			DragOffset = 0;
			ScrollPosition = SelectedRowHeight - (RowHeight - 1);
		}
	}

	private void DoFireTeleport()
	{
		if (selectedIndex != -1)
		{
			// Teleport and respawn skip the context menu and run their commands at once.
			perform(1200, null);
		}
	}

	private void DoFireRespawn()
	{
		if (selectedIndex != -1)
		{
			perform(1201, null);
		}
	}

	private void OnFireEmpty(MapInfo map)
	{
	}

	private void DoFireNone()
	{
	}

	private void DoFireNoop()
	{
	}

	private void DoFireMoney()
	{
		if (selectedIndex != -1)
		{
			actionMenu = new ObjectList("command fire money");
			// Row 3 gets a different label but still uses command 1084, the same command as every
			// other row.
			if (selectedIndex == 3)
			{
				actionMenu.Add(new MenuButton("Đổi", this, 1084));
			}
			else
			{
				actionMenu.Add(new MenuButton("Nạp tiền", this, 1084));
			}
			ShowText(string.Empty);
		}
	}

	private void OnFireEnum(ProfileRecord record)
	{
	}

	private void DoFireLevel()
	{
		if (selectedIndex == -1 || selectedIndex >= RowCount)
		{
			return;
		}
		// With no potential points left, the player gets a message and the previous actionMenu
		// stays.
		if (AvailablePoints <= 0)
		{
			GameMain.ShowMessage("Bạn hãy tiếp tục chiến đấu để có thêm điểm tiềm năng.");
			return;
		}
		actionMenu = new ObjectList("cmd dofire level");
		if (AvailablePoints > 0)
		{
			actionMenu.Add(new MenuButton("Tăng", this, 1060));
			// The bulk-increase button passes the row index so its handler knows which stat to
			// raise.
			actionMenu.Add(new MenuButton("Tăng nhiều", this, 1061, selectedIndex));
		}
		if (!GameMain.IsTouchDevice)
		{
			cursorState = 0;
		}
		else
		{
			cursorState = -1;
		}
		if (AvailablePoints > 0)
		{
			ShowText(string.Empty);
		}
	}

	private void DoFireSkill()
	{
		BattleScene.IsTrainingMode = false;
		IsEditing = false;
		// Leaves editing, clamps the scroll and collapses the expanded row before anything else,
		// so the list resets even when nothing is selected.
		if (scrollOffset > maxScroll)
		{
			scrollOffset = maxScroll;
		}
		DragOffset = (ScrollPosition = 0);
		if (selectedIndex == -1)
		{
			return;
		}
		// Row 0 is a fixed entry that runs command 1094; area rows start at 1.
		if (selectedIndex == 0)
		{
			perform(1094, null);
			return;
		}
		ItemState state = (ItemState)RoomList.GetAt(selectedIndex);
		// A Level of -1 marks a row with nothing to join. A Spare of -1 asks the server for an
		// empty room at Depth; any other Spare sends the room settings directly. BossRoomScreen's
		// mode and boss type are set before the status toast is shown.
		if (state.Level != -1)
		{
			if (state.Spare == -1)
			{
				ServerMessenger.GetInstance().SendEmptyRoomRequest(1, state.Depth, null);
			}
			StatusText2 = Strings.Area() + " " + state.Spare;
			BossRoomScreen.ModeIndex = state.Level;
			BossRoomScreen.BossType = state.Depth;
			if (state.Spare != -1)
			{
				ServerMessenger.GetInstance().SendRoomSettings(state.Level, state.Spare, string.Empty);
			}
			Toast.ShowStatus();
		}
	}

	private void DoFireFriend()
	{
		if (selectedIndex != -1)
		{
			actionMenu = new ObjectList("cmd do fire friend");
			// The menu buttons carry the friend object, so their handlers act on this entry rather
			// than on the current selection.
			Player friend = (Player)FriendList.GetAt(selectedIndex);
			actionMenu.Add(new MenuButton("Chat", this, 1073, friend));
			actionMenu.Add(new MenuButton(Strings.RemoveFriend(), this, 1070, friend));
			friend = (Player)FriendList.GetAt(selectedIndex);
			ShowText("|1|" + friend.TitleText);
		}
	}

	private void DoFirePlayerInfo()
	{
		if (PreviewPlayer != null)
		{
			actionMenu = new ObjectList("cmd do fire player info");
			actionMenu.Add(new MenuButton("Chat", this, 1073, PreviewPlayer));
			ShowText("|1|" + PreviewPlayer.TitleText);
		}
	}

	private void ShowPlayerActions(Player player)
	{
		actionMenu = new ObjectList("ranking player actions");
		// actionMenu is always replaced, so a null player leaves an empty menu and no detail text.
		// Command 9 goes to GameMain.SplashScreen, not to this menu.
		if (player != null)
		{
			actionMenu.Add(new MenuButton("Xem thông tin", GameMain.SplashScreen, 9, player));
			actionMenu.Add(new MenuButton("Thành tích", this, 12090, player));
			ShowText(string.Empty);
		}
	}

	private void DoFireRanking()
	{
		Player[][] ranking = Player.Rankings;
		// Checks both array levels before indexing. Any row or tab out of range clears actionMenu,
		// so no stale buttons remain.
		if (ranking != null && SubMode >= 0 && SubMode < ranking.Length && ranking[SubMode] != null && selectedIndex >= 0 && selectedIndex < ranking[SubMode].Length)
		{
			ShowPlayerActions(ranking[SubMode][selectedIndex]);
		}
		else
		{
			actionMenu = null;
		}
	}

	private void DoFireRankingItem()
	{
		DoFireRanking();
	}

	private void DoFireInventory()
	{
		if (selectedIndex != -1 && selectedIndex < RowCount && Player.StorageItems[selectedIndex] != null)
		{
			actionMenu = new ObjectList("cmd do fire inventory");
			actionMenu.Add(new MenuButton("Lấy ra", this, 1053));
			ShowItemDetail(Player.StorageItems[selectedIndex]);
		}
	}

	private void DoFireBag()
	{
		if (selectedIndex != -1 && selectedIndex < RowCount && Player.Items[selectedIndex] != null)
		{
			actionMenu = new ObjectList("cmd do fire balo");
			// In a BattleScene a bag item can be used (1057); anywhere else it can only be deleted
			// (1056).
			if (GameMain.CurrentScreen is BattleScene)
			{
				actionMenu.Add(new MenuButton("Sử dụng", this, 1057));
			}
			else
			{
				actionMenu.Add(new MenuButton("Xóa", this, 1056));
			}
			ShowItemDetail(Player.Items[selectedIndex]);
		}
	}

	private void DoFireGemSocket()
	{
		if (selectedIndex != -1 && selectedIndex < RowCount && Player.GemSocketItems[selectedIndex] != null)
		{
			actionMenu = new ObjectList(string.Empty);
			actionMenu.Add(new MenuButton("Đính ngọc", this, 1098));
			actionMenu.Add(new MenuButton("Hủy đính", this, 1099));
			ShowItemDetail(Player.GemSocketItems[selectedIndex]);
		}
	}

	private void DoFireSystemMenu()
	{
		if (selectedIndex == -1 || selectedIndex >= RowCount)
		{
			return;
		}
		// Cases follow the row order of MenuItems, so a new row needs both lists changed together.
		switch (selectedIndex)
		{
		case 0:
			ShowClanTab();
			break;
		case 1:
			ShowHistoryTab();
			break;
		case 2:
			ServerMessenger.GetInstance().SendCancelRequest();
			break;
		case 3:
			// Flips the icon setting, collapses the list and closes the menu; the MenuItems label
			// picks up the new state.
			BattleScene.IsDebugVisible = !BattleScene.IsDebugVisible;
			IsEditing = false;
			if (scrollOffset > maxScroll)
			{
				scrollOffset = maxScroll;
			}
			DragOffset = (ScrollPosition = 0);
			CloseMenu();
			break;
		case 4:
			ServerMessenger.GetInstance().SendTradeAccept();
			break;
		case 5:
		{
			// Builds the settings list in GameMain.Scene. The graphics label depends on whether
			// the stored "graphic" value is 1, and the entries route to SplashScreen commands 26
			// to 28, apart from the GiftCode entry.
			bool highGraphics = Storage.LoadInt("graphic") == 1;
			ObjectList menu = new ObjectList("menu rpg");
			menu.Add(new MenuButton(highGraphics ? "Đồ họa cao" : "Đồ họa thấp", GameMain.SplashScreen, 28));
			// The sound toggle is listed only when Clock.CurrentLevel differs from Clock.LevelLow.
			if (Clock.CurrentLevel != Clock.LevelLow)
			{
				menu.Add(new MenuButton(Clock.SoundDisabled ? "Tắt âm thanh" : "Bật âm thanh", GameMain.SplashScreen, 27));
			}
			menu.Add(new MenuButton("GiftCode", this, 12000));
			menu.Add(new MenuButton("Diễn đàn", GameMain.SplashScreen, 26));
			GameMain.Scene.Initialize(menu, 0);
			Cancel();
			break;
		}
		case 6:
			BattleScene.ShowChat = !BattleScene.ShowChat;
			// Stores "drawchat" as 0 while chat is shown and 1 while it is hidden.
			GameUtil.SaveInt("drawchat", BattleScene.ShowChat ? 0 : 1);
			Cancel();
			CloseMenu();
			break;
		case 7:
			// Row 7 calls OpenSettingsPanel, which only resets the session through FormatUtils.
			OpenSettingsPanel();
			break;
		}
	}

	private void OpenSettingsPanel()
	{
		FormatUtils.ResetSession();
	}

	/// <summary>
	/// Provides the label for row 4 of the equipment submenu, read again after each toggle so the
	/// label tracks DamagePopups.IsEnabled.
	/// </summary>
	private static string GetDamageModeText()
	{
		if (!DamagePopups.IsEnabled)
		{
			return "Sát thương: Từng viên";
		}
		return "Sát thương: Gộp mục tiêu";
	}

	private void DoFireEquipSubmenu()
	{
		if (selectedIndex < 0 || selectedIndex >= RowCount)
		{
			return;
		}
		// Rows 0 to 3 close this menu before opening their own screens. Rows 2 and 3 also clear
		// isActive so this panel stops drawing behind them.
		if (selectedIndex == 0)
		{
			CloseMenu();
			AimGuide.ShowShotMenu();
			return;
		}
		if (selectedIndex == 1)
		{
			CloseMenu();
			BattleSpeed.ShowSpeedDialog();
			return;
		}
		if (selectedIndex == 2)
		{
			CloseMenu();
			isActive = false;
			BattleHud.ShowThemeMenu();
			return;
		}
		if (selectedIndex == 3)
		{
			CloseMenu();
			isActive = false;
			BattleHud.OpenLayoutEditor();
			return;
		}
		if (selectedIndex == 4)
		{
			// Toggling the damage mode keeps the menu open and only rewrites its label.
			DamagePopups.ToggleEnabled();
			Labels[4] = GetDamageModeText();
			return;
		}
		// Rows from 5 up are shifted down by 5 for DoFireSubmenuAction. The finally block restores
		// the real row even if the action throws.
		int savedIndex = selectedIndex;
		selectedIndex -= 5;
		try
		{
			DoFireSubmenuAction();
		}
		finally
		{
			selectedIndex = savedIndex;
		}
	}

	private void DoFireSubmenuAction()
	{
		if (selectedIndex == -1 || selectedIndex >= RowCount)
		{
			return;
		}
		// Four extra rows mean the layout without the leading pending-action row, so row 0 starts
		// at command 1003. Otherwise row 0 is the pending-action row and the other actions move
		// down by one.
		if (Labels.Length - 5 == 4)
		{
			switch (selectedIndex)
			{
			case 0:
				GameMain.GameScreenView.perform(1003, null);
				IsEditing = false;
				if (scrollOffset > maxScroll)
				{
					scrollOffset = maxScroll;
				}
				DragOffset = (ScrollPosition = 0);
				CloseMenu();
				break;
			case 1:
				AimGuide.ToggleModernAim();
				IsEditing = false;
				if (scrollOffset > maxScroll)
				{
					scrollOffset = maxScroll;
				}
				DragOffset = (ScrollPosition = 0);
				CloseMenu();
				break;
			case 2:
				BattleScene.ShowChat = !BattleScene.ShowChat;
				GameUtil.SaveInt("drawchat", BattleScene.ShowChat ? 0 : 1);
				Cancel();
				CloseMenu();
				break;
			case 3:
				GameMain.GameScreenView.perform(1005, null);
				IsEditing = false;
				if (scrollOffset > maxScroll)
				{
					scrollOffset = maxScroll;
				}
				DragOffset = (ScrollPosition = 0);
				CloseMenu();
				break;
			}
			return;
		}
		switch (selectedIndex)
		{
		case 0:
			// Only the first flag that is set, in this order, sends a command with the current
			// player. If none is set, the row only closes the menu.
			if (dialogOpen)
			{
				GameMain.GameScreenView.perform(15000, PlayerManager.GetCurrentPlayer());
			}
			else if (confirmPending)
			{
				GameMain.GameScreenView.perform(15002, PlayerManager.GetCurrentPlayer());
			}
			else if (cancelPending)
			{
				GameMain.GameScreenView.perform(15004, PlayerManager.GetCurrentPlayer());
			}
			else if (closeRequested)
			{
				GameMain.GameScreenView.perform(15005, PlayerManager.GetCurrentPlayer());
			}
			// Each branch here ends the same way: leave editing, clamp the scroll, collapse the
			// expanded row and close the menu.
			IsEditing = false;
			if (scrollOffset > maxScroll)
			{
				scrollOffset = maxScroll;
			}
			DragOffset = (ScrollPosition = 0);
			CloseMenu();
			break;
		case 1:
			GameMain.GameScreenView.perform(1003, null);
			IsEditing = false;
			if (scrollOffset > maxScroll)
			{
				scrollOffset = maxScroll;
			}
			DragOffset = (ScrollPosition = 0);
			CloseMenu();
			break;
		case 2:
			AimGuide.ToggleModernAim();
			IsEditing = false;
			if (scrollOffset > maxScroll)
			{
				scrollOffset = maxScroll;
			}
			DragOffset = (ScrollPosition = 0);
			CloseMenu();
			break;
		case 3:
			BattleScene.ShowChat = !BattleScene.ShowChat;
			GameUtil.SaveInt("drawchat", BattleScene.ShowChat ? 0 : 1);
			Cancel();
			CloseMenu();
			break;
		case 4:
			GameMain.GameScreenView.perform(1005, null);
			IsEditing = false;
			if (scrollOffset > maxScroll)
			{
				scrollOffset = maxScroll;
			}
			DragOffset = (ScrollPosition = 0);
			CloseMenu();
			break;
		}
	}

	public void DoFireMail()
	{
		if (selectedIndex == -1)
		{
			return;
		}
		ChatMessage message = (ChatMessage)ActionMenu2.GetAt(selectedIndex);
		actionMenu = new ObjectList("cmd do fire mail");
		// Row 0 is the chat entry and gets only Chat (1035). Mail rows get delete, delete all and
		// reply, plus add friend unless the sender is "ADMIN".
		if (selectedIndex > 0)
		{
			actionMenu.Add(new MenuButton(Strings.Delete(), this, 1030));
			actionMenu.Add(new MenuButton(Strings.DeleteAll(), this, 1031));
			actionMenu.Add(new MenuButton(Strings.Reply(), this, 1032, message));
			if (!message.SenderName.Equals("ADMIN"))
			{
				actionMenu.Add(new MenuButton(Strings.AddFriend(), this, 1033, message));
			}
		}
		else
		{
			actionMenu.Add(new MenuButton("Chat", this, 1035));
		}
		// The message is marked read before it is shown.
		message.IsRead = true;
		ShowLog(message);
	}

	private void BuildMenuTexts()
	{
		// Wraps each button label to 36 pixels, one entry per actionMenu button, so entryLabels
		// must be rebuilt whenever actionMenu changes.
		entryLabels = new string[actionMenu.GetCount()][];
		for (int i = 0; i < actionMenu.GetCount(); i++)
		{
			MenuButton button = (MenuButton)actionMenu.GetAt(i);
			entryLabels[i] = TextStyle.WhiteText.SplitLines(button.Label, 36);
		}
	}

	private void DoFireShopBuy()
	{
		if (selectedIndex == -1 || selectedIndex >= RowCount)
		{
			return;
		}
		actionMenu = new ObjectList("cmd do fire shop");
		selectedItem = Player.ShopTabs[SubMode][selectedIndex];
		// Both entry kinds show two buy buttons, currency (1101) and diamond (1102), when both
		// prices are set. Otherwise kind 1 offers quantities 1, 10 and 50 (1020 to 1022) and kind
		// 0 a single buy.
		if (entryKind == 1 && selectedItem != null)
		{
			if (selectedItem.Ammo > 0 && selectedItem.MaxAmmo > 0)
			{
				actionMenu.Add(new MenuButton(Strings.Buy() + " " + Strings.CurrencyLabel(), this, 1101, selectedItem));
				actionMenu.Add(new MenuButton(Strings.Buy() + " " + Strings.DiamondLabel(), this, 1102, selectedItem));
			}
			else
			{
				actionMenu.Add(new MenuButton(Strings.Buy() + " 1", this, 1020, selectedItem));
				actionMenu.Add(new MenuButton(Strings.Buy() + " 10", this, 1021, selectedItem));
				actionMenu.Add(new MenuButton(Strings.Buy() + " 50", this, 1022, selectedItem));
			}
		}
		if (entryKind == 0 && selectedItem != null)
		{
			if (selectedItem.Ammo > 0 && selectedItem.MaxAmmo > 0)
			{
				actionMenu.Add(new MenuButton(Strings.Buy() + " " + Strings.CurrencyLabel(), this, 1101, selectedItem));
				actionMenu.Add(new MenuButton(Strings.Buy() + " " + Strings.DiamondLabel(), this, 1102, selectedItem));
			}
			else
			{
				actionMenu.Add(new MenuButton(Strings.Buy(), this, 1020, selectedItem));
			}
		}
		// Bulk buy (12112) carries the item with 0 for currency or 1 for diamond, one button for
		// each price that is set. Items in category 16 are left out.
		if (selectedItem != null && selectedItem.Template.Category != 16)
		{
			if (selectedItem.Ammo > 0)
			{
				actionMenu.Add(new MenuButton("Mua nhiều", this, 12112, new object[] { selectedItem, 0 }));
			}
			if (selectedItem.MaxAmmo > 0)
			{
				actionMenu.Add(new MenuButton("Mua nhiều", this, 12112, new object[] { selectedItem, 1 }));
			}
		}
		BuildItemTooltip(selectedItem);
		if (!GameMain.IsTouchDevice)
		{
			cursorState = 0;
		}
		else
		{
			cursorState = -1;
		}
	}

	public void DoFirePairEquip()
	{
		if (selectedIndex != -1)
		{
			actionMenu = new ObjectList("cmd do fire biet doi");
			ServerRecord record = (ServerRecord)detailList.GetAt(selectedIndex);
			// Amount takes priority over Count. If both are -1 the menu stays empty, but the
			// tooltip is still built.
			if (record.Amount != -1)
			{
				actionMenu.Add(new MenuButton(Strings.Buy(), this, 1090, record));
			}
			else if (record.Count != -1)
			{
				actionMenu.Add(new MenuButton(Strings.Buy(), this, 1091, record));
			}
			BuildChatTooltip(record);
		}
	}

	public void DoFireEquip()
	{
		if (selectedIndex == -1 || selectedIndex >= RowCount)
		{
			return;
		}
		// Rows 0–6 map to worn slots in Player.Equipped. Later rows map to Player.Inventory shifted by 7, so
		// row 9 reads ewx[2].
		if (selectedIndex < 7)
		{
			// An empty worn slot leaves actionMenu unchanged.
			if (Player.Equipped[selectedIndex] != null)
			{
				actionMenu = new ObjectList("cmd o fire my equip");
				actionMenu.Add(new MenuButton("Tháo ra", this, 1050));
				actionMenu.Add(new MenuButton("Sử dụng", this, 1093));
				ShowItemBrief(Player.Equipped[selectedIndex]);
				return;
			}
		}
		else
		{
			if (Player.Inventory[selectedIndex - 7] == null)
			{
				return;
			}
			actionMenu = new ObjectList("cmd do fire my equip");
			// While the gem menus (modes 19 and 20) are open, inventory rows offer equip, gem
			// input or use, and socket actions instead of the usual list.
			if (GameMain.Menu != null && (GameMain.Menu.Mode == 19 || GameMain.Menu.Mode == 20))
			{
				Item gemItem = Player.Inventory[selectedIndex - 7];
				if (!gemItem.IsMarked)
				{
					if (gemItem.Template.Category != 12)
					{
						actionMenu.Add(new MenuButton("Trang bị", this, 1051));
					}
					// Categories 12, 14 and 15 get gem input (2000); every other item gets use
					// (1059).
					if (gemItem.Template.Category == 12 || gemItem.Template.Category == 14 || gemItem.Template.Category == 15)
					{
						actionMenu.Add(new MenuButton("Nhập ngọc", this, 2000, gemItem));
					}
					else
					{
						actionMenu.Add(new MenuButton("Sử dụng", this, 1059));
					}
				}
				// A gem already socketed is matched by reference against the four socket slots in
				// Player.GemSocketItems and offered only the unsocket command.
				if (gemItem == Player.GemSocketItems[0])
				{
					actionMenu.Add(new MenuButton("Hủy đính", this, 1100, gemItem));
				}
				else if (gemItem == Player.GemSocketItems[1])
				{
					actionMenu.Add(new MenuButton("Hủy đính", this, 1100, gemItem));
				}
				else if (gemItem == Player.GemSocketItems[2])
				{
					actionMenu.Add(new MenuButton("Hủy đính", this, 1100, gemItem));
				}
				else if (gemItem == Player.GemSocketItems[3])
				{
					actionMenu.Add(new MenuButton("Hủy đính", this, 1100, gemItem));
				}
				else if (!gemItem.IsHidden && gemItem.Template.Category != 10)
				{
					if (gemItem.IsMarked)
					{
						actionMenu.Add(new MenuButton("Đóng", this, 2001));
					}
					else if (gemItem.Damage - gemItem.Gems.GetCount() > 0 || gemItem.Template.Category == 12)
					{
						actionMenu.Add(new MenuButton("Đính ngọc", this, 1097, Player.Inventory[selectedIndex - 7]));
					}
				}
			}
			else if (GameMain.Menu != null && GameMain.Menu.Mode == 24)
			{
				actionMenu.Add(new MenuButton(Strings.AddToTrade, this, 7000, Player.Inventory[selectedIndex - 7]));
			}
			else
			{
				Item item = Player.Inventory[selectedIndex - 7];
				if (item.Template.Category == 10)
				{
					// Category 10 items offer no equip, only a move to the bag (1054). Category 5
					// items get equip plus that bag option. The bag option appears only when the
					// item is not ranged or is template 220 or 221, and fewer than 2 of that
					// template are already held.
					if ((!item.IsRanged || item.Template.Id == 220 || item.Template.Id == 221) && CountItemsOfKind(item.Template.Id) < 2)
					{
						actionMenu.Add(new MenuButton("Cất vào balô", this, 1054));
					}
				}
				else if (item.Template.Category == 5)
				{
					actionMenu.Add(new MenuButton("Trang bị", this, 1051));
					if ((!item.IsRanged || item.Template.Id == 220 || item.Template.Id == 221) && CountItemsOfKind(item.Template.Id) < 2)
					{
						actionMenu.Add(new MenuButton("Cất vào balô", this, 1054));
					}
				}
				else
				{
					actionMenu.Add(new MenuButton("Trang bị", this, 1051));
				}
				actionMenu.Add(new MenuButton("Cất vào rương", this, 1052));
				// The shop modes 0 and 1 offer sell (1058) in place of use (1059).
				if (GameMain.Menu.Mode == 1 || GameMain.Menu.Mode == 0)
				{
					actionMenu.Add(new MenuButton("Bán", this, 1058));
				}
				else
				{
					actionMenu.Add(new MenuButton("Sử dụng", this, 1059));
				}
			}
			ShowItemDetail(Player.Inventory[selectedIndex - 7]);
		}
	}

	public void SelectEquipSlot(int slot, bool showActions)
	{
		// Uses the same slot numbering as DoFireEquip, so slot 9 is Player.Inventory[2]. An empty
		// or out-of-range slot is ignored.
		Item[] items = ((slot < 7) ? Player.Equipped : Player.Inventory);
		int index = ((slot < 7) ? slot : (slot - 7));
		if (items != null && index >= 0 && index < items.Length && items[index] != null)
		{
			selectedIndex = slot;
			if (showActions)
			{
				IsEditing = true;
				// Sets RowCount to 7 plus the inventory length so DoFireEquip's bounds check
				// accepts any inventory slot.
				RowCount = 7 + ((Player.Inventory != null) ? Player.Inventory.Length : 0);
				DoFireEquip();
			}
			else
			{
				// Without the menu, a worn slot is unequipped (1050) and an inventory slot
				// equipped (1051) at once.
				perform((slot < 7) ? 1050 : 1051, null);
			}
		}
	}

	public void ReturnToMainMenu()
	{
		IsEditing = false;
		// From the mode 23 menu, goes back to its sub-tab 3 (storage) with the row count set to
		// the storage size and the scroll reset; any other mode returns to mode 5, sub-tab 0.
		if (Mode == 23)
		{
			LastSubTabs[Mode] = 3;
			ShowSettingsTab();
			RowCount = Player.StorageItems.Length;
			ResetScroll();
			return;
		}
		Mode = 5;
		LastSubTabs[Mode] = 0;
		Open(layoutSide);
	}

	public void OpenMainMenu()
	{
		Mode = 5;
		LastSubTabs[Mode] = 2;
		Open(0);
		RefreshItemCount();
		IsEditing = false;
		// Clears any fire queued by the previous view so it cannot fire into the new tab.
		fireDelay = 0;
		Enter();
	}

	public void OpenMenuTab(int tab)
	{
		Mode = 23;
		// The tab is clamped to 0 to 4, so 7 opens tab 4 and -1 opens tab 0.
		LastSubTabs[Mode] = Mathf.Clamp(tab, 0, 4);
		ShowSettingsTab();
		IsEditing = false;
		fireDelay = 0;
	}

	/// <summary>
	/// A new array is built on each read, so the labels at rows 3 and 6 always match the current
	/// toggles. The order matches the cases in DoFireSystemMenu.
	/// </summary>
	public string[] MenuItems => new string[8]
	{
		"Tin nhắn", "Thông tin", "Cộng sự", BattleScene.IsDebugVisible ? "Tắt icon" : "Bật icon", "Đổi khu vực", "Cài đặt", BattleScene.ShowChat ? "Tắt tán gẫu" : "Bật tán gẫu", "Đổi tài khoản"
	};

	public void OpenMenuByIndex(int index)
	{
		// Opens tab 4, selects the row and fires it at once, bypassing fireDelay. RowCount 8
		// matches MenuItems, and indexes outside 0 to 7 are ignored.
		if (index >= 0 && index < 8)
		{
			OpenMenuTab(4);
			selectedIndex = index;
			RowCount = 8;
			DoFireSystemMenu();
		}
	}
}
