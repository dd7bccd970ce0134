/*
 * Draws the scrolling list rows of an action menu for each of its display modes, one Draw* method
 * per mode. Nearly every list method clips to the content rectangle, shifts the painter up by
 * ScrollOffset and lays rows out at originY plus index times RowHeight. Each row gets one fill
 * value when selected and another otherwise, and rows after the selected one are pushed down by
 * DragOffset so the selected row can grow to SelectedRowHeight. Most modes then call DrawHeaderBar
 * under the selected row to draw its expanded action panel and rebuild the painter's offset and
 * clip before later rows; DrawUnitSlots and DrawUnitCards call DrawSlotExtras instead.
 * DrawHeaderBar and DrawTabButtons share the entryTopY and entryGap fields, and DrawHeaderBar also
 * writes clipRect.
 */
using System;
public partial class ActionMenu : IActionHandler
{
	/// <summary>
	/// Rows 0 and 1 are fixed rows (a tab strip and a header bar). Each row j from 2 on shows data
	/// item j - 2, taken from entryList, a dialog list or the chat bubble messages, depending on
	/// allowMulti, ShowDetail and IsInteractive.
	/// </summary>
	private void DrawMainRows(GuiPainter painter)
	{
		painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
		// The painter is moved left by CurrentIndex and up by ScrollOffset, so every row position
		// below is computed in unscrolled list space.
		painter.AddOffset(-this.CurrentIndex, -this.ScrollOffset);
		painter.SetColor(0);
		// Centres the tab strip: with ContentWidth 200, three DetailLines and ItemSpacing 40, tabX
		// = originX + 100 - 60 = originX + 40.
		int tabX = this.originX + this.ContentWidth / 2 - this.DetailLines.Length * this.ItemSpacing / 2;
		// A RowCount of 2 means only the two fixed rows exist and there are no data rows, so
		// status text is drawn centred in the content area instead.
		if (this.RowCount == 2)
		{
			TextStyle.Large.Draw(painter, this.StatusText, this.originX + this.ContentWidth / 2, this.originY + 24 + this.ContentHeight / 2 - TextStyle.Small.GetHeight() / 2, 2);
			if (this.IsInteractive && this.SecondaryList.GetCount() == 1)
			{
				for (int i = 0; i < Strings.GetEmptyHintLines().Length; i++)
				{
					// Hint lines are stacked 12 px apart around the vertical centre; with three
					// lines the first one starts 18 px above it.
					TextStyle.Label.Draw(painter, Strings.GetEmptyHintLines()[i], this.originX + this.ContentWidth / 2, this.originY + 24 + this.ContentHeight / 2 - Strings.GetEmptyHintLines().Length * 12 / 2 + i * 12, TextStyle.AlignCenter);
				}
			}
		}
		for (int j = 0; j < this.RowCount; j++)
		{
			int cellX = this.originX;
			int cellY = this.originY + j * this.RowHeight;
			int iconSize = 24;
			int cellHeight = this.RowHeight - 1;
			int textX = this.originX + iconSize;
			int rowY = this.originY + j * this.RowHeight;
			int textWidth = this.ContentWidth - iconSize;
			int rowHeight = this.RowHeight - 1;
			// Culls rows that lie fully outside the viewport: rows below the content bottom, or
			// more than one row above the top, once ScrollOffset is taken off. The test uses rowY
			// before any DragOffset shift.
			if (rowY - this.ScrollOffset > this.originY + this.ContentHeight || rowY - this.ScrollOffset < this.originY - this.RowHeight)
			{
				continue;
			}
			switch (j)
			{
			// Row 0 draws one tab per DetailLines entry. The focused tab gets the highlight fill
			// and style only while row 0 itself is the selected row.
			case 0:
				for (int i = 0; i < this.DetailLines.Length; i++)
				{
					painter.SetColor((i != this.FocusIndex || j != this.selectedIndex) ? 11657202 : 24725);
					painter.FillRect(tabX + i * this.ItemSpacing, rowY, this.ItemSpacing - 1, 23, true);
					// Each string in DetailLines[i] is one text line, 11 px apart and measured
					// from originY, centred in its tab.
					for (int k = 0; k < this.DetailLines[i].Length; k++)
					{
						((i != this.FocusIndex || j != this.selectedIndex) ? TextStyle.Normal : TextStyle.Highlight).Draw(painter, this.DetailLines[i][k], tabX + i * this.ItemSpacing + this.ItemSpacing / 2, this.originY + k * 11, TextStyle.AlignCenter);
					}
				}
				break;
			// Row 1 shows headerText on the left and, when ShowDetail is set, the detail label
			// right-aligned, both 5 px in from the edges.
			case 1:
				painter.SetColor((j != this.selectedIndex) ? 11657202 : 24725);
				painter.FillRect(this.originX, rowY, this.ContentWidth, rowHeight, true);
				if (this.headerText != null)
				{
					((j != this.selectedIndex) ? TextStyle.Label : TextStyle.Selected).Draw(painter, this.headerText, this.originX + 5, rowY + 6, TextStyle.AlignLeft);
				}
				if (this.ShowDetail)
				{
					((j != this.selectedIndex) ? TextStyle.Label : TextStyle.Selected).Draw(painter, Strings.GetDetailLabel(), this.originX + this.ContentWidth - 5, rowY + 6, TextStyle.AlignRight);
				}
				break;
			default:
			{
				TextStyle style = TextStyle.Normal;
				// The selected row uses SelectedRowHeight and a clip limited to its cell plus
				// DragOffset, so its expanded content cannot spill over the rows pushed below it.
				if (j == this.selectedIndex)
				{
					rowHeight = this.SelectedRowHeight;
					style = TextStyle.Bright;
					painter.SetClip(2 + this.OffsetX, rowY, this.ContentWidth, cellHeight + this.DragOffset);
				}
				// Only rows after the selected one move down, which opens a DragOffset-high gap
				// for the expanded panel.
				if (j > this.selectedIndex)
				{
					cellY += this.DragOffset;
					rowY += this.DragOffset;
				}
				painter.SetColor((j != this.selectedIndex) ? 11657202 : 24725);
				painter.FillRect(2 + this.OffsetX, rowY, ActionMenu.ItemCellWidth, rowHeight, true);
				// The data sources are checked in a fixed order: entryList when allowMulti is set,
				// then the dialog list when ShowDetail is set, then chat bubbles when interactive
				// and messages exist.
				if (this.allowMulti)
				{
					if (this.entryList != null)
					{
						if (this.entryList.Length == 0)
						{
							// An empty entryList skips the rest of this row, including the
							// selected-row panel and painter reset further down.
							continue;
						}
						ProfileRecord record = this.entryList[j - 2];
						if (record != null)
						{
							// A non-negative Kind is drawn as a sprite. A negative Kind indexes
							// ColorPalette by its negation; for example Kind -3 uses
							// ColorPalette[3] and is drawn as a 14x8 border with a 12x6 swatch
							// inset by one pixel.
							if (record.Kind >= 0)
							{
								SpriteCache.DrawSprite(painter, record.Kind, cellX + iconSize / 2, cellY + cellHeight / 2, 0, 3, true);
							}
							else
							{
								painter.SetColor(0);
								// When the palette entry itself is 0 the border switches to
								// 16777215, so the border and the swatch never share the same
								// value.
								if (PagedItemPanel.ColorPalette[-record.Kind] == 0)
								{
									painter.SetColor(16777215);
								}
								painter.FillRect(cellX + iconSize / 2 - 8, rowY + 7, 14, 8, true);
								painter.SetColor(PagedItemPanel.ColorPalette[-record.Kind]);
								painter.FillRect(cellX + iconSize / 2 - 7, rowY + 8, 12, 6, true);
							}
							style.Draw(painter, record.Name, textX + 5, rowY, 0);
							style.Draw(painter, record.Icon, textX + 5, rowY + 11, 0);
							// Cost and Weight are joined as "Cost/Weight" and right-aligned 5 px
							// from the text area's edge.
							style.Draw(painter, record.Cost + "/" + record.Weight, textX + textWidth - 5, rowY, TextStyle.AlignRight);
						}
					}
				}
				else if (this.ShowDetail)
				{
					// PrimaryList wins whenever it is non-null, and SecondaryList is used only as
					// the fallback. Both are indexed by j - 2.
					DialogText dialog = (this.PrimaryList == null) ? ((DialogText)this.SecondaryList.GetAt(j - 2)) : ((DialogText)this.PrimaryList.GetAt(j - 2));
					AvatarManager.DrawSlot(painter, dialog.Id, dialog.Level, cellX, cellY + 1, 24f, -1);
					TextStyle titleStyle = TextStyle.Label;
					// Type 0, 1 and 2 give a green, red or blue title on unselected rows, and the
					// selected row uses Selected for all three. Any other Type keeps Label whether
					// selected or not.
					if (dialog.Type == 0)
					{
						titleStyle = ((j != this.selectedIndex) ? TextStyle.Green : TextStyle.Selected);
					}
					else if (dialog.Type == 1)
					{
						titleStyle = ((j != this.selectedIndex) ? TextStyle.Red : TextStyle.Selected);
					}
					else if (dialog.Type == 2)
					{
						titleStyle = ((j != this.selectedIndex) ? TextStyle.Blue : TextStyle.Selected);
					}
					titleStyle.Draw(painter, dialog.Title, textX + 5, rowY, 0);
					style.Draw(painter, Strings.GetBodyLabel() + ": " + dialog.Body, textX + 5, rowY + 11, 0);
					// The cost is drawn in compact form with align code 1, the same code
					// DrawHeaderBar places at the right edge.
					style.Draw(painter, GameUtil.FormatCompactNumber(dialog.Cost), textX + textWidth - 3, rowY, 1);
				}
				else if (this.IsInteractive && ChatBubble.Messages.GetCount() != 0)
				{
					// Bubbles come from the static ChatBubble.Messages collection, not from this
					// menu's own lists, and the row index maps to message j - 2.
					ChatBubble bubble = (ChatBubble)ChatBubble.Messages.GetAt(j - 2);
					bubble.Draw(painter, cellX, cellY, j == this.selectedIndex);
					if (bubble.Extra != null)
					{
						// The extra buttons are 40 px wide and packed against the right edge. With
						// two extras and ContentWidth 200, buttonX = originX + 118, and the button
						// centres are 20 px into each slot.
						int buttonX = this.originX + this.ContentWidth - 2 - bubble.Extra.Length * 40;
						for (int l = 0; l < bubble.Extra.Length; l++)
						{
							// RightButtonImage marks the focused button, and only on the selected
							// row. Every other button uses LeftButtonImage.
							if (j == this.selectedIndex)
							{
								if (l == this.FocusIndex)
								{
									painter.DrawIconAt(BattleScene.RightButtonImage, buttonX + l * 40 + 20, rowY + rowHeight / 2, 3, true);
									TextStyle.Normal.Draw(painter, bubble.Extra[l], buttonX + l * 40 + 20, rowY + 6, TextStyle.AlignCenter);
								}
								else
								{
									painter.DrawIconAt(BattleScene.LeftButtonImage, buttonX + l * 40 + 20, rowY + rowHeight / 2, 3, true);
									TextStyle.Normal.Draw(painter, bubble.Extra[l], buttonX + l * 40 + 20, rowY + 6, TextStyle.AlignCenter);
								}
							}
							else
							{
								painter.DrawIconAt(BattleScene.LeftButtonImage, buttonX + l * 40 + 20, rowY + rowHeight / 2, 3, true);
								TextStyle.Normal.Draw(painter, bubble.Extra[l], buttonX + l * 40 + 20, rowY + 6, TextStyle.AlignCenter);
							}
						}
					}
				}
				// After the selected row, its header bar is drawn just below the row. The painter
				// is then rebuilt: the offset is zeroed, -CurrentIndex is reapplied along with
				// OffsetX and OffsetY, the clip goes wide and then back to the content rectangle,
				// and the scroll is reapplied. This undoes the narrow selected-row clip before
				// later rows are drawn.
				if (j == this.selectedIndex)
				{
					this.DrawHeaderBar(painter, 2 + this.OffsetX, rowY + this.RowHeight - 1);
					painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
					painter.AddOffset(-this.CurrentIndex, 0);
					painter.AddOffset(this.OffsetX, this.OffsetY);
					painter.SetClip(-1000, -1000, 2000, 2000);
					painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
					painter.AddOffset(0, -this.ScrollOffset);
				}
				break;
			}
			}
		}
		// Leaves the painter with its offset returned to zero for the caller.
		this.DrawOverlay(painter);
	}
	private void DrawOverlay(GuiPainter painter)
	{
		// Adding the negation of the current offset cancels it, whatever it was.
		painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
	}
	/// <summary>
	/// Draws one row per Player.Equipped slot whatever RowCount is, with a 32 px icon column. The
	/// selected row gets DrawSlotExtras, and no painter reset follows it here.
	/// </summary>
	private void DrawUnitSlots(GuiPainter painter)
	{
		painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
		painter.AddOffset(0, -this.ScrollOffset);
		painter.SetColor(0);
		for (int i = 0; i < Player.Equipped.Length; i++)
		{
			int cellX = this.originX;
			int cellY = this.originY + i * this.RowHeight;
			int iconSize = 32;
			int cellHeight = this.RowHeight - 1;
			int textX = this.originX + iconSize;
			int rowY = this.originY + i * this.RowHeight;
			int rowHeight = this.RowHeight - 1;
			TextStyle style = TextStyle.Normal;
			if (i == this.selectedIndex)
			{
				rowHeight = this.SelectedRowHeight;
				style = TextStyle.Selected;
				painter.SetClip(2 + this.OffsetX, rowY, this.ContentWidth, cellHeight + this.DragOffset);
			}
			if (i > this.selectedIndex)
			{
				cellY += this.DragOffset;
				rowY += this.DragOffset;
			}
			painter.SetColor((i != this.selectedIndex) ? 11657202 : 24725);
			painter.FillRect(2 + this.OffsetX, rowY, ActionMenu.ItemCellWidth, rowHeight, true);
			Item item = Player.Equipped[i];
			if (item != null)
			{
				SpriteCache.DrawUnit(painter, item, cellX + iconSize / 2, cellY + cellHeight / 2, 0, 3, true);
				// Category 5 items push their name text 7 px further right.
				int nameShift = (item.Template.Category != 5) ? 0 : 7;
				// A positive Weight is appended to the title, so Weight 3 gives "Title +3". Zero
				// or negative adds nothing.
				style.Draw(painter, item.Template.Title + ((item.Weight <= 0) ? string.Empty : (" +" + item.Weight)), textX + 5 + nameShift, rowY + 3, 0);
				// The enchant count is shown only above 1, so a count of 1 draws no badge.
				if (item.Enchant > 1)
				{
					ActionMenu.DrawCount(painter, item.Enchant, cellX + 21, cellY + 10);
				}
				string text = string.Empty;
				// Builds the parts line: the first part's label, unless its Kind.Id is 16; then,
				// for items outside category 5, part index 1 after a comma, giving for example
				// "A,B". The loop covers only index 1.
				if (!Equals(item.Parts, null))
				{
					if (item.Parts.Length > 0 && item.Parts[0] != null && item.Parts[0].Kind.Id != 16)
					{
						text += item.Parts[0].Label();
					}
					TextStyle partStyle = TextStyle.Purple;
					// Items with a negative RegistryId outside category 5 show their parts in gray
					// instead of purple.
					if (item.RegistryId < 0 && item.Template.Category != 5)
					{
						partStyle = TextStyle.Gray;
					}
					if (item.Parts.Length > 1 && item.Template.Category != 5)
					{
						for (int j = 1; j < 2; j++)
						{
							if (item.Parts[j] != null && item.Parts[j].Kind.Id != 16)
							{
								text = text + "," + item.Parts[j].Label();
							}
						}
					}
					// The parts line is hidden on the selected row.
					if (i != this.selectedIndex)
					{
						partStyle.Draw(painter, text, textX + 5 + nameShift, rowY + 13, TextStyle.AlignLeft);
					}
				}
			}
			if (i == this.selectedIndex)
			{
				this.DrawSlotExtras(painter, rowY, item);
			}
		}
	}
	/// <summary>
	/// Draws map rows from MapManager.MapFiles, with the size shown on the right and the header bar
	/// panel on the selected row.
	/// </summary>
	private void DrawBossRows(GuiPainter painter)
	{
		painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
		painter.AddOffset(0, -this.ScrollOffset);
		painter.SetColor(0);
		for (int i = 0; i < this.RowCount; i++)
		{
			int cellHeight = this.RowHeight - 1;
			int rowY = this.originY + i * this.RowHeight;
			int rowHeight = this.RowHeight - 1;
			TextStyle style = TextStyle.Normal;
			if (i == this.selectedIndex)
			{
				rowHeight = this.SelectedRowHeight;
				style = TextStyle.Bright;
				painter.SetClip(2 + this.OffsetX, rowY, this.ContentWidth, cellHeight + this.DragOffset);
			}
			if (i > this.selectedIndex)
			{
				rowY += this.DragOffset;
			}
			painter.SetColor((i != this.selectedIndex) ? 11657202 : 24725);
			painter.FillRect(2 + this.OffsetX, rowY, ActionMenu.ItemCellWidth, rowHeight, true);
			int bossCount = 0;
			// Counts the maps whose names start with "Boss". The count is repeated for every row.
			for (int j = 0; j < MapManager.MapFiles.GetCount(); j++)
			{
				if (((MapInfo)MapManager.MapFiles.GetAt(j)).MapName.StartsWith("Boss"))
				{
					bossCount++;
				}
			}
			// When BossType is 4, rows map onto the last bossCount files. For example, with 10
			// files and 3 boss maps, row i shows file 7 + i; otherwise row i shows file i.
			MapInfo map = (MapInfo)MapManager.MapFiles.GetAt((BossRoomScreen.BossType != 4) ? i : (MapManager.MapFiles.GetCount() - bossCount + i));
			style.Draw(painter, map.MapName, this.originX + 5, rowY + 5, 0);
			// Size text is "Wm xHm", right-aligned 5 px in from the content edge.
			style.Draw(painter, map.Width + "m x" + map.Height + "m", this.originX + this.ContentWidth - 5, rowY + 5, 1);
			if (i == this.selectedIndex)
			{
				this.DrawHeaderBar(painter, 2 + this.OffsetX, rowY + this.RowHeight - 1);
				painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
				painter.AddOffset(-this.CurrentIndex, 0);
				painter.AddOffset(this.OffsetX, this.OffsetY);
				painter.SetClip(-1000, -1000, 2000, 2000);
				painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
				painter.AddOffset(0, -this.ScrollOffset);
			}
		}
	}
	/// <summary>
	/// Map list without row expansion: the selected row keeps its normal height and gets no header
	/// bar or clip change. Maps marked IsReady get an icon, and all names are indented to originX +
	/// 20 so they line up.
	/// </summary>
	private void DrawBossList(GuiPainter painter)
	{
		painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
		painter.AddOffset(0, -this.ScrollOffset);
		painter.SetColor(0);
		for (int i = 0; i < this.RowCount; i++)
		{
			int cellX = this.originX;
			int cellY = this.originY + i * this.RowHeight;
			int rowY = this.originY + i * this.RowHeight;
			int rowHeight = this.RowHeight - 1;
			TextStyle style = TextStyle.Normal;
			if (i == this.selectedIndex)
			{
				style = TextStyle.Bright;
			}
			if (i > this.selectedIndex)
			{
				cellY += this.DragOffset;
				rowY += this.DragOffset;
			}
			painter.SetColor((i != this.selectedIndex) ? 11657202 : 24725);
			painter.FillRect(2 + this.OffsetX, rowY, ActionMenu.ItemCellWidth, rowHeight, true);
			MapInfo map = (MapInfo)MapManager.MapFiles.GetAt(i);
			if (map.IsReady)
			{
				painter.DrawIcon(ActionMenu.IconApp, 0, 0, 12, 14, 0, cellX + 10, cellY + 11, 3, true);
			}
			style.Draw(painter, map.MapName, this.originX + 20, rowY + 5, 0);
			style.Draw(painter, map.Width + "m x" + map.Height + "m", this.originX + this.ContentWidth - 5, rowY + 5, 1);
		}
	}
	/// <summary>
	/// Same layout as DrawBossList, but the icon follows ToggleStates[i] and the label is
	/// PriceRanges[i].
	/// </summary>
	private void DrawBossNames(GuiPainter painter)
	{
		painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
		painter.AddOffset(0, -this.ScrollOffset);
		painter.SetColor(0);
		for (int i = 0; i < this.RowCount; i++)
		{
			int cellX = this.originX;
			int cellY = this.originY + i * this.RowHeight;
			int rowY = this.originY + i * this.RowHeight;
			int rowHeight = this.RowHeight - 1;
			TextStyle style = TextStyle.Normal;
			if (i == this.selectedIndex)
			{
				style = TextStyle.Bright;
			}
			if (i > this.selectedIndex)
			{
				cellY += this.DragOffset;
				rowY += this.DragOffset;
			}
			painter.SetColor((i != this.selectedIndex) ? 11657202 : 24725);
			painter.FillRect(2 + this.OffsetX, rowY, ActionMenu.ItemCellWidth, rowHeight, true);
			if (this.ToggleStates[i])
			{
				painter.DrawIcon(ActionMenu.IconApp, 0, 0, 12, 14, 0, cellX + 10, cellY + 11, 3, true);
			}
			style.Draw(painter, ActionMenu.PriceRanges[i], this.originX + 20, rowY + 5, 0);
		}
	}
	/// <summary>
	/// Spreads count buttons, each 42 px wide, across PanelWidth with equal gaps. With PanelWidth
	/// 200 and 3 buttons, entryGap = (200 - 126) / 4 = 18 and the buttons start at 18, 78 and 138.
	/// The buttons are drawn at entryTopY.
	/// </summary>
	private void DrawTabButtons(GuiPainter painter, int x, int y)
	{
		if (this.actionMenu == null)
		{
			return;
		}
		int count = this.actionMenu.GetCount();
		if (count == 0)
		{
			return;
		}
		// Stores entryGap on the instance, so this call overwrites any gap an earlier layout left
		// there.
		this.entryGap = (this.PanelWidth - count * 42) / (count + 1);
		int buttonX = this.entryGap;
		for (int i = 0; i < count; i++)
		{
			if (i == this.activeSlot)
			{
				painter.DrawIconAt(ActionMenu.IconSlot2, buttonX, this.entryTopY, 0, false);
			}
			else
			{
				painter.DrawIconAt(ActionMenu.IconHeart, buttonX, this.entryTopY, 0, false);
			}
			// A single-line label sits 8 px into the button. Longer labels stack 10 px apart from
			// 2 px down, centred at buttonX + 21, which is half of 42.
			if (this.entryLabels[i].Length == 1)
			{
				TextStyle.Small.Draw(painter, this.entryLabels[i][0], buttonX + 21, this.entryTopY + 8, 2);
			}
			else
			{
				for (int j = 0; j < this.entryLabels[i].Length; j++)
				{
					TextStyle.Small.Draw(painter, this.entryLabels[i][j], buttonX + 21, this.entryTopY + j * 10 + 2, 2);
				}
			}
			buttonX = buttonX + this.entryGap + 42;
		}
	}
	/// <summary>
	/// Draws the expanded panel below the selected row, and only while IsEditing. Mode 11 draws
	/// nothing, mode 17 draws a map preview with tab buttons, and every other mode draws
	/// ActionLabels followed by the actionMenu buttons.
	/// </summary>
	private void DrawHeaderBar(GuiPainter painter, int x, int y)
	{
		// The 10 px shift is applied before the IsEditing check, but it only matters when drawing
		// goes ahead.
		if (this.hasExtraLine)
		{
			y += 10;
		}
		if (!this.IsEditing)
		{
			return;
		}
		int mode = this.Mode;
		if (mode != 11)
		{
			if (mode != 17)
			{
				if (this.ActionLabels == null)
				{
					return;
				}
				int top = y;
				int width = this.menuWidth + 2;
				// The panel is skipped unless both x and top are positive.
				if (x <= 0 || top <= 0)
				{
					return;
				}
				int padding = 3;
				int lastColor = -1;
				float scale = GuiPainter.uiScale;
				// clipRect is in screen pixels: panel coordinates plus the painter offset, times
				// uiScale. It is a 20x20 box 24 px in from the menu's right edge; with scale 2 and
				// a summed x of 150, its left edge is 300.
				this.clipRect = new UnityEngine.Rect((float)(x + this.menuWidth - 24 + painter.GetOffsetX()) * scale, (float)(y + 2 + painter.GetOffsetY()) * scale, 20f * scale, 20f * scale);
				SkillHud.DrawSkillIconForOwner(this.clipTarget, this.clipRect);
				// Each label takes one 12 px line. A label starting with "--" becomes a 1 px
				// divider across the panel, inset 10 px on each side.
				for (int i = 0; i < this.ActionLabels.Length; i++)
				{
					if (this.ActionLabels[i].StartsWith("--"))
					{
						painter.SetColor(16777215);
						painter.FillRect(x + 10, top + padding + i * 12 + 6, width - 20, 1, true);
					}
					else
					{
						TextStyle style = TextStyle.Small;
						int align = 2;
						string text = this.ActionLabels[i];
						int color;
						// Labels starting with "|" carry fields: with three parts, parts[1] is the
						// colour and parts[2] the text; with four parts, parts[2] is also the
						// alignment and parts[3] the text. The colour is kept in lastColor, so the
						// plain lines that follow inherit it.
						if (this.ActionLabels[i].StartsWith("|"))
						{
							string[] parts = GameUtil.SplitString(this.ActionLabels[i], "|", 0);
							if (parts.Length == 3)
							{
								text = parts[2];
							}
							if (parts.Length == 4)
							{
								text = parts[3];
								align = int.Parse(parts[2]);
							}
							// The colour field must be an integer, since int.Parse throws on
							// anything else.
							color = int.Parse(parts[1]);
							lastColor = color;
						}
						else
						{
							color = lastColor;
						}
						// Colour codes -1 and 0 to 5 and 7 pick a style. Code 6 and any other
						// value keep Small.
						switch (color)
						{
						case -1:
							style = TextStyle.Small;
							break;
						case 0:
							style = TextStyle.Highlight;
							break;
						case 1:
							style = TextStyle.Red;
							break;
						case 2:
							style = TextStyle.Yellow;
							break;
						case 3:
							style = TextStyle.Bright;
							break;
						case 4:
							style = TextStyle.Orange;
							break;
						case 5:
							style = TextStyle.Purple;
							break;
						case 7:
							style = TextStyle.Green;
							break;
						}
						int shift = 0;
						// Align 1 anchors at menuWidth - 10, align 2 centres at menuWidth / 2, and
						// any other value draws from x + 10.
						if (align != 1)
						{
							if (align != 2)
							{
								style.Draw(painter, text, x + 10, y + padding + i * 12 - shift, align);
							}
							else
							{
								style.Draw(painter, text, x + this.menuWidth / 2, y + padding + i * 12 - shift, align);
							}
						}
						else
						{
							style.Draw(painter, text, x + this.menuWidth - 10, y + padding + i * 12 - shift, align);
						}
					}
				}
				// The buttons start 8 px below the last label line, and entryTopY is saved for any
				// later use of the same layout.
				this.entryTopY = y + this.ActionLabels.Length * 12 + 8;
				int count = this.actionMenu.GetCount();
				// Uses the same gap formula as DrawTabButtons, but over menuWidth + 2 and starting
				// from x instead of 0.
				this.entryGap = (width - count * 42) / (count + 1);
				int buttonX = x + this.entryGap;
				for (int i = 0; i < count; i++)
				{
					// In mode 22, while IsWaiting, every button shows IconSlot3 regardless of
					// activeSlot.
					if (this.Mode == 22)
					{
						if (this.IsWaiting)
						{
							painter.DrawIconAt(ActionMenu.IconSlot3, buttonX, this.entryTopY, 0, true);
						}
						else if (i == this.activeSlot)
						{
							painter.DrawIconAt(ActionMenu.IconSlot2, buttonX, this.entryTopY, 0, true);
						}
						else
						{
							painter.DrawIconAt(ActionMenu.IconHeart, buttonX, this.entryTopY, 0, true);
						}
					}
					else if (i == this.activeSlot)
					{
						painter.DrawIconAt(ActionMenu.IconSlot2, buttonX, this.entryTopY, 0, true);
					}
					else
					{
						painter.DrawIconAt(ActionMenu.IconHeart, buttonX, this.entryTopY, 0, true);
					}
					// Buttons without a label entry are still drawn, just without text.
					if (this.entryLabels != null && i < this.entryLabels.Length && this.entryLabels[i] != null)
					{
						if (this.entryLabels[i].Length == 1)
						{
							TextStyle.Small.Draw(painter, this.entryLabels[i][0], buttonX + 21, this.entryTopY + 8, 2);
						}
						else
						{
							for (int j = 0; j < this.entryLabels[i].Length; j++)
							{
								TextStyle.Small.Draw(painter, this.entryLabels[i][j], buttonX + 21, this.entryTopY + j * 10 + 2, 2);
							}
						}
					}
					buttonX = buttonX + this.entryGap + 42;
				}
			}
			else
			{
				// Mode 17 preview: picks the map with the same boss-index rule as DrawBossRows,
				// but using selectedIndex. It frames a 100x50 box centred on PanelWidth, clips the
				// sprite to the inner 96x46 area, then restores a content clip shifted by
				// ScrollOffset.
				int bossCount = 0;
				for (int i = 0; i < MapManager.MapFiles.GetCount(); i++)
				{
					if (((MapInfo)MapManager.MapFiles.GetAt(i)).MapName.StartsWith("Boss"))
					{
						bossCount++;
					}
				}
				MapInfo map = (MapInfo)MapManager.MapFiles.GetAt((BossRoomScreen.BossType != 4) ? this.selectedIndex : (MapManager.MapFiles.GetCount() - bossCount + this.selectedIndex));
				ActionMenu.DrawFrame(painter, x + (this.PanelWidth >> 1) - 50, y, 100, 50, 16777215, false);
				painter.SetClip(x + (this.PanelWidth >> 1) - 48, y + 2, 96, 46);
				SpriteCache.DrawSprite(painter, (int)map.StartFlags, x + (this.PanelWidth >> 1), y + 25, 0, 3, false);
				painter.SetClip(this.originX, this.originY + this.ScrollOffset, this.ContentWidth, this.ContentHeight);
				// The tab buttons go 62 px below the panel top, which clears the 50 px preview
				// frame.
				this.entryTopY = y + 62;
				this.DrawTabButtons(painter, x, this.entryTopY);
				return;
			}
		}
		else
		{
			return;
		}
	}
	/// <summary>
	/// Draws the items of shop tab SubMode. Touch-device overscroll hints come first and are drawn
	/// before the scroll offset, so they stay fixed on screen.
	/// </summary>
	private void DrawUnitStats(GuiPainter painter)
	{
		painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
		// The hints show only when this menu is GameMain.Menu, the tab's MaxLevels entry is above
		// 1, and the device is touch.
		if (Equals(GameMain.Menu) && ActionMenu.MaxLevels[this.SubMode] > 1 && GameMain.IsTouchDevice)
		{
			// Pulling more than 50 px past the top shows a cursor, for example ScrollOffset -60.
			// Anything between 0 and -50 shows the previous-page text instead, and the bottom
			// works the same way past maxScroll.
			if (this.ScrollOffset < -50)
			{
				GameMain.DrawCursor(this.originX + this.ContentWidth / 2, this.originY + 30, painter);
			}
			else if (this.ScrollOffset < 0)
			{
				TextStyle.Normal.Draw(painter, Strings.PreviousPageHint(), this.originX + this.ContentWidth / 2, this.originY + 15, 2);
			}
			else if (this.maxScroll >= 0)
			{
				if (this.ScrollOffset > this.maxScroll + 50)
				{
					GameMain.DrawCursor(this.originX + this.ContentWidth / 2, this.originY + this.ContentHeight - 30, painter);
				}
				else if (this.ScrollOffset > this.maxScroll)
				{
					TextStyle.Normal.Draw(painter, Strings.NextPageHint(), this.originX + this.ContentWidth / 2, this.originY + this.ContentHeight - 25, 2);
				}
			}
		}
		painter.AddOffset(0, -this.ScrollOffset);
		painter.SetColor(0);
		// A null or empty tab returns before any row, so not even the row backgrounds are drawn.
		if (Player.ShopTabs[this.SubMode] == null || Player.ShopTabs[this.SubMode].Length == 0)
		{
			return;
		}
		for (int i = 0; i < this.RowCount; i++)
		{
			int cellX = this.originX;
			int cellY = this.originY + i * this.RowHeight;
			int iconSize = 28;
			int cellHeight = this.RowHeight - 1;
			int textX = this.originX + iconSize;
			int rowY = this.originY + i * this.RowHeight;
			int textWidth = this.ContentWidth - iconSize;
			int rowHeight = this.RowHeight - 1;
			TextStyle style = TextStyle.Normal;
			if (i == this.selectedIndex)
			{
				rowHeight = this.SelectedRowHeight;
				style = TextStyle.Bright;
				painter.SetClip(2 + this.OffsetX, rowY, this.ContentWidth, cellHeight + this.DragOffset);
			}
			if (i > this.selectedIndex)
			{
				cellY += this.DragOffset;
				rowY += this.DragOffset;
			}
			painter.SetColor((i != this.selectedIndex) ? 11657202 : 24725);
			painter.FillRect(2 + this.OffsetX, rowY, ActionMenu.ItemCellWidth, rowHeight, true);
			// Rows past the tab's length get only their background.
			if (i < Player.ShopTabs[this.SubMode].Length)
			{
				Item item = Player.ShopTabs[this.SubMode][i];
				if (item != null && item.Template != null)
				{
					// Category 5 items shift the icon 5 px right and the name and parts text 12 px
					// (7 + 5).
					SpriteCache.DrawUnit(painter, item, cellX + iconSize / 2 + ((item.Template.Category != 5) ? 0 : 5), cellY + cellHeight / 2, 0, 3, true);
					int nameShift = (item.Template.Category != 5) ? 0 : 7;
					style.Draw(painter, item.Template.Title, textX + 5 + nameShift + ((item.Template.Category != 5) ? 0 : 5), rowY + 3, 0);
					if (item.Enchant > 0)
					{
						ActionMenu.DrawCount(painter, item.Enchant, cellX + 23, cellY + 10);
					}
					// A positive Ammo shows Prefix with a money icon, and adds Suffix with a badge
					// on the selected row when MaxAmmo is positive. Without Ammo, a positive
					// MaxAmmo shows Suffix alone in cyan.
					if (item.Ammo > 0)
					{
						TextStyle.Bright.Draw(painter, item.Prefix, textX + textWidth - 22, rowY + 7, 1, TextStyle.Normal);
						painter.DrawIconAt(ActionMenu.IconMoney, textX + textWidth - 19, rowY + 5, 0, true);
						if (item.MaxAmmo > 0 && this.selectedIndex == i)
						{
							TextStyle.Bright.Draw(painter, item.Suffix, textX + textWidth - 22, rowY + 22, 1, TextStyle.Normal);
							painter.DrawIconAt(ActionMenu.BadgeTexture, textX + textWidth - 19, rowY + 21, 0, true);
						}
					}
					else if (item.MaxAmmo > 0)
					{
						TextStyle.Cyan.Draw(painter, item.Suffix, textX + textWidth - 22, rowY + 7, 1, TextStyle.Normal);
						painter.DrawIconAt(ActionMenu.BadgeTexture, textX + textWidth - 19, rowY + 6, 0, true);
					}
					string text = string.Empty;
					if (item.Parts != null)
					{
						if (item.Parts.Length > 0 && item.Parts[0] != null && item.Parts[0].Kind.Id != 16)
						{
							text += item.Parts[0].Label();
						}
						TextStyle partStyle = TextStyle.Purple;
						if (item.RegistryId < 0 && item.Template.Category != 5)
						{
							partStyle = TextStyle.Gray;
						}
						if (item.Parts.Length > 1 && item.Template.Category != 5)
						{
							for (int j = 1; j < 2; j++)
							{
								if (item.Parts[j] != null && item.Parts[j].Kind.Id != 16)
								{
									text = text + "," + item.Parts[j].Label();
								}
							}
						}
						if (i != this.selectedIndex)
						{
							partStyle.Draw(painter, text, textX + 5 + nameShift + ((item.Template.Category != 5) ? 0 : 5), rowY + 13, TextStyle.AlignLeft);
						}
					}
					// The header bar needs a valid item, but the painter reset below runs for the
					// selected row either way.
					if (i == this.selectedIndex)
					{
						this.DrawHeaderBar(painter, 2 + this.OffsetX, rowY + this.RowHeight - 1);
					}
				}
			}
			if (i == this.selectedIndex)
			{
				painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
				painter.AddOffset(-this.CurrentIndex, 0);
				painter.AddOffset(this.OffsetX, this.OffsetY);
				painter.SetClip(-1000, -1000, 2000, 2000);
				painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
				painter.AddOffset(0, -this.ScrollOffset);
			}
		}
	}
	/// <summary>
	/// Alternates two icons every 6 frames: frames 0 to 5 of each 12 show IconKey, and frames 6 to
	/// 11 show IconScroll moved by (-10, +8).
	/// </summary>
	private void DrawCursor(GuiPainter painter, int x, int y)
	{
		if (GameMain.FrameCount % 12 < 6)
		{
			painter.DrawIconAt(ActionMenu.IconKey, x, y, 0, true);
		}
		else
		{
			painter.DrawIconAt(ActionMenu.IconScroll, x - 10, y + 8, 0, true);
		}
	}
	/// <summary>
	/// Rows 0 to 6 are equipped slots, null past Equipped's length; rows from 7 show
	/// Player.Inventory[i - 7].
	/// </summary>
	private void DrawUnitCards(GuiPainter painter)
	{
		painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
		painter.AddOffset(0, -this.ScrollOffset);
		painter.SetColor(0);
		for (int i = 0; i < this.RowCount; i++)
		{
			int cellX = this.originX;
			int cellY = this.originY + i * this.RowHeight;
			int iconSize = 32;
			int cellHeight = this.RowHeight - 1;
			int textX = this.originX + iconSize;
			int rowY = this.originY + i * this.RowHeight;
			int textWidth = this.ContentWidth - iconSize;
			int rowHeight = this.RowHeight - 1;
			TextStyle style = TextStyle.Normal;
			if (i == this.selectedIndex)
			{
				rowHeight = this.SelectedRowHeight;
				style = TextStyle.Bright;
				painter.SetClip(2 + this.OffsetX, rowY, this.ContentWidth, cellHeight + this.DragOffset);
			}
			Item item = (i < 7) ? ((i <= Player.Equipped.Length - 1) ? Player.Equipped[i] : null) : Player.Inventory[i - 7];
			if (i > this.selectedIndex)
			{
				cellY += this.DragOffset;
				rowY += this.DragOffset;
			}
			// Fill priority: the selected row first, then the equipped rows, then ranged inventory
			// items, then marked items while the main menu is in mode 19 or 20.
			int rowColor = 11657202;
			if (i == this.selectedIndex)
			{
				rowColor = 24725;
			}
			else if (i < 7)
			{
				rowColor = 14281983;
			}
			else if (Player.Inventory[i - 7] != null)
			{
				if (Player.Inventory[i - 7].IsRanged)
				{
					rowColor = 16755251;
				}
				else if (!Equals(GameMain.Menu, null) && (GameMain.Menu.Mode == 19 || GameMain.Menu.Mode == 20) && Player.Inventory[i - 7].IsMarked)
				{
					rowColor = 8967679;
				}
			}
			painter.SetColor(rowColor);
			painter.FillRect(2 + this.OffsetX, rowY, ActionMenu.ItemCellWidth, rowHeight, true);
			if (item != null && item.Template != null)
			{
				// Icon x moves +5 for category 5 and -5 for categories 10 and 12.
				int iconX = cellX + iconSize / 2 + ((item.Template.Category != 5) ? 0 : 5) + ((item.Template.Category != 10 && item.Template.Category != 12) ? 0 : -5);
				int iconY = cellY + cellHeight / 2;
				SpriteCache.DrawUnit(painter, item, iconX, iconY, 0, 3, true);
				this.DrawPlaceholder(iconX, iconY, 20, 20, item.Weight, painter);
				// Hidden items get the blinking cursor at the right edge plus DrillClock status
				// text, highlighted on the selected row.
				if (item.IsHidden)
				{
					this.DrawCursor(painter, this.OffsetX + this.ContentWidth - 13, cellY + 2);
					if (i == this.selectedIndex)
					{
						TextStyle.Highlight.Draw(painter, DrillClock.GetStatusText(item), this.OffsetX + this.ContentWidth - 24, rowY + 5, 1);
					}
					else
					{
						TextStyle.Normal.Draw(painter, DrillClock.GetStatusText(item), this.OffsetX + this.ContentWidth - 24, rowY + 5, 1);
					}
				}
			}
			if (item != null && item.Template != null)
			{
				int nameShift = (item.Template.Category != 5) ? 0 : 7;
				style.Draw(painter, item.Template.Title + ((item.Weight <= 0) ? string.Empty : (" +" + item.Weight)), textX + 5 + nameShift + ((item.Template.Category != 5) ? 0 : 5), rowY + 3, 0);
				string text = string.Empty;
				if (!Equals(item.Parts, null))
				{
					if (item.Parts.Length > 0 && item.Parts[0] != null && item.Parts[0].Kind.Id != 16)
					{
						text += item.Parts[0].Label();
					}
					TextStyle partStyle = TextStyle.Purple;
					if (item.RegistryId < 0 && item.Template.Category != 5)
					{
						partStyle = TextStyle.Gray;
					}
					if (item.Parts.Length > 1 && item.Template.Category != 5)
					{
						for (int j = 1; j < 2; j++)
						{
							if (item.Parts[j] != null && item.Parts[j].Kind.Id != 16)
							{
								text = text + "," + item.Parts[j].Label();
							}
						}
					}
					if (i != this.selectedIndex)
					{
						partStyle.Draw(painter, text, textX + 5 + nameShift + ((item.Template.Category != 5) ? 0 : 5), rowY + 13, TextStyle.AlignLeft);
					}
				}
				if (item.Enchant > 1)
				{
					ActionMenu.DrawCount(painter, item.Enchant, cellX + 23, cellY + 10);
				}
				// Maps Variant to a 15 px tall frame in FrameTexture: Variant 0 gives 5, which is
				// clamped to 4; Variant 30 gives 4; Variant 100 gives 0. The icon is anchored by
				// its bottom-right corner just past the row.
				int frame = 5 - item.Variant / 20;
				if (frame == 5)
				{
					frame = 4;
				}
				painter.DrawIcon(ActionMenu.FrameTexture, 0, frame * 15, 15, 15, 0, textX + textWidth + 3, rowY + rowHeight + 3, GuiPainter.AlignRight | GuiPainter.AlignBottom, true);
			}
			if (i == this.selectedIndex)
			{
				this.DrawSlotExtras(painter, rowY, item);
			}
		}
	}
	/// <summary>
	/// Draws ServerRecord rows from detailList. A positive Amount shows with a money icon, and
	/// otherwise a positive Count shows with a badge.
	/// </summary>
	private void DrawEntryRows(GuiPainter painter)
	{
		painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
		painter.AddOffset(0, -this.ScrollOffset);
		painter.SetColor(0);
		for (int i = 0; i < this.RowCount; i++)
		{
			int iconSize = 28;
			int cellHeight = this.RowHeight - 1;
			int textX = this.originX + iconSize;
			int rowY = this.originY + i * this.RowHeight;
			int textWidth = this.ContentWidth - iconSize;
			int rowHeight = this.RowHeight - 1;
			TextStyle style = TextStyle.Normal;
			if (i == this.selectedIndex)
			{
				rowHeight = this.SelectedRowHeight;
				style = TextStyle.Bright;
				painter.SetClip(2 + this.OffsetX, rowY, this.ContentWidth, cellHeight + this.DragOffset);
			}
			if (i > this.selectedIndex)
			{
				rowY += this.DragOffset;
			}
			painter.SetColor((i != this.selectedIndex) ? 11657202 : 24725);
			painter.FillRect(2 + this.OffsetX, rowY, ActionMenu.ItemCellWidth, rowHeight, true);
			ServerRecord record = (ServerRecord)this.detailList.GetAt(i);
			style.Draw(painter, record.Label, this.originX + 5, rowY + 5, 0);
			if (record.Amount > 0)
			{
				TextStyle.Gold.Draw(painter, record.Amount + string.Empty, textX + textWidth - 22, rowY + 7, 1);
				painter.DrawIconAt(ActionMenu.IconMoney, textX + textWidth - 19, rowY + 5, 0, true);
			}
			else if (record.Count > 0)
			{
				TextStyle.Gold.Draw(painter, record.Count + string.Empty, textX + textWidth - 22, rowY + 7, 1);
				painter.DrawIconAt(ActionMenu.BadgeTexture, textX + textWidth - 19, rowY + 6, 0, true);
			}
			if (i == this.selectedIndex)
			{
				this.DrawHeaderBar(painter, 2 + this.OffsetX, rowY + this.RowHeight - 1);
				painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
				painter.AddOffset(-this.CurrentIndex, 0);
				painter.AddOffset(this.OffsetX, this.OffsetY);
				painter.SetClip(-1000, -1000, 2000, 2000);
				painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
				painter.AddOffset(0, -this.ScrollOffset);
			}
		}
	}
	/// <summary>
	/// Draws chat message rows from ActionMenu2, with nothing drawn when it is empty. Row 0 also
	/// carries a potion icon and a fixed "10" with a badge, so its text is indented to 30 px and
	/// dropped to 5 px down.
	/// </summary>
	private void DrawTeamRows(GuiPainter painter)
	{
		painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
		painter.AddOffset(0, -this.ScrollOffset);
		if (this.ActionMenu2.GetCount() == 0)
		{
			return;
		}
		for (int i = 0; i < this.ActionMenu2.GetCount(); i++)
		{
			int cellX = this.originX;
			int cellY = this.originY + i * this.RowHeight;
			int cellHeight = this.RowHeight - 1;
			int rowY = this.originY + i * this.RowHeight;
			int rowHeight = this.RowHeight - 1;
			TextStyle style = TextStyle.Normal;
			if (i == this.selectedIndex)
			{
				rowHeight = this.SelectedRowHeight;
				style = TextStyle.Highlight;
				painter.SetClip(2 + this.OffsetX, rowY, this.ContentWidth, cellHeight + this.DragOffset);
			}
			if (i > this.selectedIndex)
			{
				cellY += this.DragOffset;
				rowY += this.DragOffset;
			}
			painter.SetColor((i != this.selectedIndex) ? 11657202 : 24725);
			painter.FillRect(2 + this.OffsetX, rowY, ActionMenu.ItemCellWidth, rowHeight, true);
			if (this.ActionMenu2.GetCount() > 0)
			{
				if (i == 0)
				{
					painter.DrawIconAt(ActionMenu.IconPotion, cellX + 2, cellY + 2, 0, true);
					TextStyle.Bright.Draw(painter, "10", this.originX + ActionMenu.ItemCellWidth - 30, cellY + 5, 0, TextStyle.Normal);
					painter.DrawIconAt(ActionMenu.BadgeTexture, this.originX + ActionMenu.ItemCellWidth - 21, cellY + 6, 0, true);
				}
				ChatMessage message = (ChatMessage)this.ActionMenu2.GetAt(i);
				style.Draw(painter, message.Text, cellX + ((i != 0) ? 5 : 30), rowY + ((i != 0) ? 1 : 5), 0);
				// The second line from ItemNames is hidden only on the selected row while editing,
				// where the header bar panel is shown.
				if (i != this.selectedIndex || !this.IsEditing)
				{
					style.Draw(painter, this.ItemNames[i] + string.Empty, cellX + ((i != 0) ? 5 : 30), rowY + 11, 0);
				}
			}
			if (i == this.selectedIndex)
			{
				this.DrawHeaderBar(painter, 2 + this.OffsetX, rowY + this.RowHeight - 1);
				painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
				painter.AddOffset(-this.CurrentIndex, 0);
				painter.AddOffset(this.OffsetX, this.OffsetY);
				painter.SetClip(-1000, -1000, 2000, 2000);
				painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
				painter.AddOffset(0, -this.ScrollOffset);
			}
		}
	}
	/// <summary>
	/// Draws one stat row per optionLabels entry. The total is right-aligned at PanelWidth - 5 with
	/// any positive increment appended, so a total of 12 with increment 3 shows "12 (+3)". A
	/// positive StatLevels entry appears in gray as "+N".
	/// </summary>
	private void DrawStatRows(GuiPainter painter)
	{
		painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
		painter.AddOffset(0, -this.ScrollOffset);
		for (int i = 0; i < this.optionLabels.Length; i++)
		{
			int cellX = this.originX;
			int cellY = this.originY + i * this.RowHeight;
			int iconSize = 32;
			int cellHeight = this.RowHeight - 1;
			int textX = this.originX + iconSize;
			int rowY = this.originY + i * this.RowHeight;
			int rowHeight = this.RowHeight - 1;
			TextStyle style = TextStyle.Normal;
			TextStyle valueStyle = TextStyle.Normal;
			if (i == this.selectedIndex)
			{
				rowHeight = this.SelectedRowHeight;
				style = (valueStyle = TextStyle.Selected);
				painter.SetClip(2 + this.OffsetX, rowY, this.ContentWidth, cellHeight + this.DragOffset);
			}
			if (i > this.selectedIndex)
			{
				cellY += this.DragOffset;
				rowY += this.DragOffset;
			}
			painter.SetColor((i != this.selectedIndex) ? 11657202 : 24725);
			painter.FillRect(2 + this.OffsetX, rowY, ActionMenu.ItemCellWidth, rowHeight, true);
			// Row icons are optional, both as a whole array and per row.
			if (ActionMenu.ItemIcons != null && ActionMenu.ItemIcons[i] != null)
			{
				painter.DrawIconAt(ActionMenu.ItemIcons[i], cellX + 15, cellY + 11, 3, true);
			}
			style.Draw(painter, this.optionLabels[i], textX + 5, rowY + 5, 0);
			valueStyle.Draw(painter, this.StatTotals[i] + ((this.StatIncrements[i] <= 0) ? string.Empty : (" (+" + this.StatIncrements[i] + ")")), this.PanelWidth - 5, rowY + 5, 1);
			if (this.StatLevels[i] > 0)
			{
				TextStyle.Gray.Draw(painter, "+" + this.StatLevels[i], textX + 56, rowY + 5, 0);
			}
			if (i == this.selectedIndex)
			{
				this.DrawHeaderBar(painter, 2 + this.OffsetX, rowY + this.RowHeight - 1);
				painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
				painter.AddOffset(-this.CurrentIndex, 0);
				painter.AddOffset(this.OffsetX, this.OffsetY);
				painter.SetClip(-1000, -1000, 2000, 2000);
				painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
				painter.AddOffset(0, -this.ScrollOffset);
			}
		}
	}
}
