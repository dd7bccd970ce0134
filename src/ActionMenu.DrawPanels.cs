/*
 * Draws the contents of a paged action menu: scrollable lists (rooms, rankings, friends, items,
 * labels), single-player detail panels, and the title strip and tab strip chosen by Mode and
 * SubMode. The list methods share one shape. They clip to the content area and shift the painter
 * up by ScrollOffset. Each row's y comes from its index times RowHeight, and rows after
 * selectedIndex move down by DragOffset to make room for the taller selected row. After the
 * selected row's own content, the painter offset and clip are rebuilt so later rows draw under the
 * list transform again. DrawSlotExtras does that rebuild for the three item lists.
 */
using System;
using System.Globalization;


public partial class ActionMenu : IActionHandler
{
    /// <summary>
    /// Draws only the rows that can fall inside the visible window. BlackoutMode is switched on for
    /// the whole pass and turned off in the finally block, so it is cleared even if a row throws.
    /// </summary>
    private void DrawRoomList(GuiPainter painter)
    {
        ColorblindFilter.BlackoutMode = true;
        try
        {
            // The visible range comes from the scroll position. With RowHeight 20, ScrollOffset 45
            // and ContentHeight 100, first = 2 and last = 145 / 20 + 1 = 8. The +1 covers a partly
            // shown bottom row. Both bounds are then clamped to 0 and the room count.
            int first = ScrollOffset / RowHeight;
            int last = (ScrollOffset + ContentHeight) / RowHeight + 1;
            if (first < 0)
            {
                first = 0;
            }
            if (last > RoomList.GetCount())
            {
                last = RoomList.GetCount();
            }
            // Row y values below are absolute (originY + i * RowHeight), so the negative scroll
            // offset is what moves them into the window.
            painter.SetClip(originX, originY, ContentWidth, ContentHeight);
            painter.AddOffset(0, -ScrollOffset);
            for (int i = first; i < last; i++)
            {
                ItemState room = (ItemState)RoomList.GetAt(i);
                int rowX = originX;
                int rowTop = originY + i * RowHeight;
                int iconWidth = 32;
                int rowInner = RowHeight - 1;
                int textX = originX + iconWidth;
                int rowY = originY + i * RowHeight;
                int textWidth = ContentWidth - iconWidth;
                int rowHeight = RowHeight - 1;
                TextStyle textStyle = TextStyle.BlackListText;
                // The selected row is drawn SelectedRowHeight tall with the white text style. Its
                // clip is narrowed to the row plus DragOffset so its expanded content cannot spill
                // over the rows below.
                if (i == selectedIndex)
                {
                    rowHeight = SelectedRowHeight;
                    textStyle = TextStyle.WhitePanelText;
                    painter.SetClip(2 + OffsetX, rowY, ContentWidth, rowInner + DragOffset);
                }
                // Rows after the selected one are pushed down by DragOffset so they start below
                // the expanded selected row. Rows before it keep their normal y.
                if (i > selectedIndex)
                {
                    rowTop += DragOffset;
                    rowY += DragOffset;
                }
                // Rows with Level -1 keep the unselected background even when selected, so only a
                // selected room with another level gets the highlight color.
                painter.SetColor((i != selectedIndex || room.Level == -1) ? 11657202 : 24725);
                painter.FillRect(2 + OffsetX, rowY, ItemCellWidth, rowHeight, true);
                // A Level -1 row shows only its title in the yellow style, with no icon, note or
                // value. Row 0 is excluded from this, so a Level -1 first row still takes the full
                // branch.
                if (room.Level == -1 && i != 0)
                {
                    TextStyle.YellowRowTitle.DrawString(painter, room.Title, originX + 5, rowY + 5, 0);
                }
                else
                {
                    try
                    {
                        // The icon sheet is cut into 14 px frames, so height / 14 is the frame
                        // count. Subtracting Depth picks a frame from the bottom. With a 70 px
                        // sheet (5 frames) and Depth 2, frame is 3 and the source y is 14 * 2 =
                        // 28.
                        int frame = GuiPainter.GetIconHeight(IconApp) / 14 - room.Depth;
                        painter.DrawIcon(IconApp, 0, 14 * (frame - 1), 12, 14, 0, rowX + 10, rowTop + 11, 3, true);
                    }
                    catch (Exception)
                    {
                        // If picking the frame throws, the row falls back to the first frame at
                        // source y 0.
                        Texture2 icon = IconApp;
                        painter.DrawIcon(icon, 0, 0, 12, 14, 0, rowX + 10, rowTop + 11, 3, true);
                    }
                    // Note and title are drawn left-aligned (alignment 0). The title starts 8 px
                    // past the 32 px icon column.
                    TextStyle.GrayNote.DrawString(painter, room.Note, rowX + 21, rowY + 5, 0);
                    textStyle.DrawString(painter, room.Title, textX + 8, rowY + 5, 0);
                    if (room.Level != -1)
                    {
                        // Appending string.Empty turns Extra into text. It is drawn right-aligned
                        // (alignment 1) 5 px inside the right edge, with BlackListText passed as a
                        // second style.
                        TextStyle.YellowValue.DrawString(painter, room.Extra + string.Empty, originX + ContentWidth - 5, rowY + 5, 1, TextStyle.BlackListText);
                    }
                }
                if (i == selectedIndex)
                {
                    // After the selected row, the header bar is drawn under it. The current
                    // painter offset is then cancelled by subtracting itself, and the transform is
                    // rebuilt from CurrentIndex, OffsetX and OffsetY. The clip is widened, then
                    // set back to the list area, and the scroll shift is applied again, so the
                    // rows after this one draw under the list clip rather than the selected row's
                    // narrow clip.
                    DrawHeaderBar(painter, 2 + OffsetX, rowY + RowHeight - 1);
                    painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
                    painter.AddOffset(-CurrentIndex, 0);
                    painter.AddOffset(OffsetX, OffsetY);
                    painter.SetClip(-1000, -1000, 2000, 2000);
                    painter.SetClip(originX, originY, ContentWidth, ContentHeight);
                    painter.AddOffset(0, -ScrollOffset);
                }
            }
        }
        finally
        {
            ColorblindFilter.BlackoutMode = false;
        }
    }
    
    /// <summary>
    /// Draws the ranking group picked by SubMode. A panel with no tab labels draws nothing, not
    /// even the clip.
    /// </summary>
    private void DrawTeamMembers(GuiPainter painter)
    {
        if (TabLabels.Length == 0)
        {
            return;
        }
        painter.SetClip(originX, originY, ContentWidth, ContentHeight);
        painter.AddOffset(0, -ScrollOffset);
        // Every member of the current SubMode group is drawn, not just the visible range. SubMode
        // must index Player.Rankings.
        for (int i = 0; i < Player.Rankings[SubMode].Length; i++)
        {
            Player member = Player.Rankings[SubMode][i];
            int rowX = originX;
            int rowTop = originY + i * RowHeight;
            int iconWidth = 32;
            int rowInner = RowHeight - 1;
            int textX = originX + iconWidth;
            int rowY = originY + i * RowHeight;
            int textWidth = ContentWidth - iconWidth;
            int rowHeight = RowHeight - 1;
            TextStyle textStyle = TextStyle.BlackListText;
            if (i == selectedIndex)
            {
                rowHeight = SelectedRowHeight;
                textStyle = TextStyle.WhitePanelText;
                painter.SetClip(2 + OffsetX, rowY, ContentWidth, rowInner + DragOffset);
            }
            if (i > selectedIndex)
            {
                rowTop += DragOffset;
                rowY += DragOffset;
            }
            // Background priority: the selected row comes first, then the row whose Id matches the
            // Navigator, then the first three rows, then all other rows.
            int color = ((i == selectedIndex) ? 24725 : ((member.Id != GameBootstrap2.Navigator.Id) ? ((i < 3) ? 16759377 : 11657202) : 5373951));
            painter.SetColor(color);
            painter.FillRect(2 + OffsetX, rowY, ItemCellWidth, rowHeight, true);
            // The selected row shows the full player sprite, facing Direction 0, only while
            // IsEditing is true. In every other case the row shows the level badge.
            if (i != selectedIndex)
            {
                member.DrawLevelBadge(painter, rowX + 15, rowTop + 11);
            }
            else if (IsEditing)
            {
                member.Direction = 0;
                member.DrawPlayerSprite(painter, rowX + 15, rowTop + 35);
            }
            else
            {
                member.DrawLevelBadge(painter, rowX + 15, rowTop + 11);
            }
            ((i != selectedIndex) ? TextStyle.WhiteLabel : TextStyle.YellowSelected).DrawString(painter, member.Rank.ToString() + ". " + member.NameText, textX + 15, rowY + 1, 0);
            // A member whose Clan has a nonzero Kind gets a status icon at ContentWidth - 28. The
            // ranking value then moves left, to a 40 px margin instead of 25, to leave room for
            // it.
            int rightMargin = 25;
            if (member.Clan != null && member.Clan.Kind != 0)
            {
                rightMargin = 40;
            }
            // The ranking value is right-aligned at the margin. The level name is left-aligned
            // under the rank-and-name line at y + 12.
            textStyle.DrawString(painter, member.RankingValueText, textX + textWidth - rightMargin, rowY + 12, 1);
            textStyle.DrawString(painter, member.GetLevelName(), textX + 5, rowY + 12, 0);
            // OnlineStatus selects an arrow frame in a 7 px strip: 0 uses y 0, 1 uses y 14 and 2 uses y 7.
            // Any other value draws no arrow.
            if (member.OnlineStatus == 0)
            {
                painter.DrawIcon(ArrowSprite, 0, 0, 7, 7, 0, rowX + iconWidth + 5, rowY + 3, 0, true);
            }
            if (member.OnlineStatus == 1)
            {
                painter.DrawIcon(ArrowSprite, 0, 14, 7, 7, 0, rowX + iconWidth + 5, rowY + 3, 0, true);
            }
            if (member.OnlineStatus == 2)
            {
                painter.DrawIcon(ArrowSprite, 0, 7, 7, 7, 0, rowX + iconWidth + 5, rowY + 3, 0, true);
            }
            // The rank icon is drawn near the right edge and centered vertically on the row's
            // inner height (rowInner / 2).
            SpriteCache.DrawSprite(painter, (int)member.RankIcon, ContentWidth - 10, rowY + rowInner / 2, 0, 3, true);
            if (member.Clan != null && member.Clan.Kind != 0)
            {
                member.DrawOnlineStatus(painter, ContentWidth - 28, rowY + rowInner / 2);
            }
            // Same transform and clip rebuild as in DrawRoomList, so the rows below the selected
            // member use the list clip again.
            if (i == selectedIndex)
            {
                DrawHeaderBar(painter, 2 + OffsetX, rowY + RowHeight - 1);
                painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
                painter.AddOffset(-CurrentIndex, 0);
                painter.AddOffset(OffsetX, OffsetY);
                painter.SetClip(-1000, -1000, 2000, 2000);
                painter.SetClip(originX, originY, ContentWidth, ContentHeight);
                painter.AddOffset(0, -ScrollOffset);
            }
        }
    }
    
    /// <summary>
    /// Draws one row per index below RowCount, not per entry in FriendList. Each index is read with
    /// GetAt and cast to Player, so RowCount has to stay within the friend count.
    /// </summary>
    private void DrawFriendList(GuiPainter painter)
    {
        painter.SetClip(originX, originY, ContentWidth, ContentHeight);
        painter.AddOffset(0, -ScrollOffset);
        // An empty friend list shows two centered hint lines (alignment 2), 10 px above and below
        // the middle, and returns. The clip and scroll offset set above stay on the painter.
        if (FriendList.GetCount() == 0)
        {
            TextStyle.BlackListText.DrawString(painter, "Bạn có thể kết bạn bằng cách chọn", originX + ContentWidth / 2, originY + ContentHeight / 2 - 10, 2);
            TextStyle.BlackListText.DrawString(painter, "menu Kết bạn trong phòng chờ", originX + ContentWidth / 2, originY + ContentHeight / 2 + 10, 2);
            return;
        }
        for (int i = 0; i < RowCount; i++)
        {
            Player friend = (Player)FriendList.GetAt(i);
            int rowX = originX;
            int rowTop = originY + i * RowHeight;
            int iconWidth = 32;
            int rowInner = RowHeight - 1;
            int textX = originX + iconWidth;
            int rowY = originY + i * RowHeight;
            int textWidth = ContentWidth - iconWidth;
            int rowHeight = RowHeight - 1;
            TextStyle textStyle = TextStyle.BlackListText;
            // Selection, drag shift, background and the badge-or-sprite choice follow the same
            // rules as DrawTeamMembers. The difference is that friend rows have no special color
            // for the top three or for the Navigator.
            if (i == selectedIndex)
            {
                rowHeight = SelectedRowHeight;
                textStyle = TextStyle.WhitePanelText;
                painter.SetClip(2 + OffsetX, rowY, ContentWidth, rowInner + DragOffset);
            }
            if (i > selectedIndex)
            {
                rowTop += DragOffset;
                rowY += DragOffset;
            }
            painter.SetColor((i == selectedIndex) ? 24725 : 11657202);
            painter.FillRect(2 + OffsetX, rowY, ItemCellWidth, rowHeight, true);
            if (i != selectedIndex)
            {
                friend.DrawLevelBadge(painter, rowX + 15, rowTop + 11);
            }
            else if (IsEditing)
            {
                friend.Direction = 0;
                friend.DrawPlayerSprite(painter, rowX + 15, rowTop + 35);
            }
            else
            {
                friend.DrawLevelBadge(painter, rowX + 15, rowTop + 11);
            }
            ((i != selectedIndex) ? TextStyle.WhiteLabel : TextStyle.YellowSelected).DrawString(painter, friend.NameText, textX + 15, rowY + 1, 0);
            textStyle.DrawString(painter, friend.GetLevelName(), textX + 5, rowY + 12, 0);
            // The arrow frame is chosen from OnlineStatus by the same mapping as in
            // DrawTeamMembers.
            if (friend.OnlineStatus == 0)
            {
                painter.DrawIcon(ArrowSprite, 0, 0, 7, 7, 0, rowX + iconWidth + 5, rowY + 3, 0, true);
            }
            if (friend.OnlineStatus == 1)
            {
                painter.DrawIcon(ArrowSprite, 0, 14, 7, 7, 0, rowX + iconWidth + 5, rowY + 3, 0, true);
            }
            if (friend.OnlineStatus == 2)
            {
                painter.DrawIcon(ArrowSprite, 0, 7, 7, 7, 0, rowX + iconWidth + 5, rowY + 3, 0, true);
            }
            SpriteCache.DrawSprite(painter, (int)friend.RankIcon, ContentWidth - 10, rowY + rowInner / 2, 0, 3, true);
            if (friend.Clan != null && friend.Clan.Kind != 0)
            {
                friend.DrawOnlineStatus(painter, ContentWidth - 28, rowY + rowInner / 2);
            }
            // Same rebuild of transform and clip after the selected row as in the other lists.
            if (i == selectedIndex)
            {
                DrawHeaderBar(painter, 2 + OffsetX, rowY + RowHeight - 1);
                painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
                painter.AddOffset(-CurrentIndex, 0);
                painter.AddOffset(OffsetX, OffsetY);
                painter.SetClip(-1000, -1000, 2000, 2000);
                painter.SetClip(originX, originY, ContentWidth, ContentHeight);
                painter.AddOffset(0, -ScrollOffset);
            }
        }
    }
    
    /// <summary>
    /// Draws Navigator.Partner as one fixed panel with no clip, scroll shift or row loop. Partner
    /// has to be non-null.
    /// </summary>
    private void DrawPlayerDetail(GuiPainter painter)
    {
        Player partner = GameBootstrap2.Navigator.Partner;
        int left = originX;
        int top = originY;
        int iconWidth = 32;
        int rowInner = RowHeight - 1;
        int textX = originX + iconWidth;
        int rowY = originY;
        int textWidth = ContentWidth - iconWidth;
        TextStyle textStyle = TextStyle.BlackListText;
        painter.SetColor(11657202);
        // One background block covers from the panel top down to ListBottom, 4 px narrower than a
        // list row.
        painter.FillRect(2 + OffsetX, rowY, ItemCellWidth - 4, ListBottom - rowY, true);
        // Direction and enm are set on the partner before its sprite and character are drawn, so
        // those draws see these values.
        partner.Direction = 0;
        partner.enm = -1;
        SpriteCache.DrawSprite(painter, (int)partner.RankIcon, left + 5, top + 75, 0, 0, false);
        MainMenu.DrawHealthBar(painter, left + 25, top + 85);
        partner.DrawCharacter(painter, left + 45, top + 75);
        // Substring(1) drops the first character of both the name and the level name. Each string
        // must have at least one character, or Substring throws.
        TextStyle.YellowRowTitle.DrawString(painter, partner.NameText.Substring(1), textX, rowY + 20, 0);
        textStyle.DrawString(painter, partner.GetLevelName().Substring(1), textX, rowY + 31, 0);
        // The arrow always uses the frame at source y 14 here, whatever the partner's
        // OnlineStatus.
        painter.DrawIcon(ArrowSprite, 0, 14, 7, 7, 0, left + iconWidth - 13, rowY + 23, 0, true);
        SpriteCache.DrawSprite(painter, (int)partner.RankIcon, ContentWidth - 10, rowY + rowInner / 2, 0, 3, true);
        if (partner.Clan != null && partner.Clan.Kind != 0)
        {
            partner.DrawOnlineStatus(painter, ContentWidth - 28, rowY + rowInner / 2);
        }
        // The header bar sits 50 px below the panel top. No transform rebuild follows, because
        // this panel changed neither clip nor offset.
        DrawHeaderBar(painter, 2 + OffsetX, rowY + 50);
    }

    /// <summary>
    /// Draws PreviewPlayer as a single panel laid out like DrawPlayerDetail. Nothing at all is
    /// drawn when PreviewPlayer is null.
    /// </summary>
    private void DrawPreviewPlayer(GuiPainter painter)
    {
        if (PreviewPlayer != null)
        {
            Player player = PreviewPlayer;
            int left = originX;
            int top = originY;
            int iconWidth = 32;
            int rowInner = RowHeight - 1;
            int textX = originX + iconWidth;
            int rowY = originY;
            int textWidth = ContentWidth - iconWidth;
            TextStyle textStyle = TextStyle.BlackListText;
            painter.SetColor(11657202);
            painter.FillRect(2 + OffsetX, rowY, ItemCellWidth - 4, ListBottom - rowY, true);
            // Direction is reset to 0 before the sprite is drawn, so the preview always faces the
            // same way.
            player.Direction = 0;
            player.DrawPlayerSprite(painter, left + 15, top + 45);
            TextStyle.YellowSelected.DrawString(painter, player.NameText, textX + 25, rowY + 1, 0);
            textStyle.DrawString(painter, player.GetLevelName(), textX + 15, rowY + 12, 0);
            // A negative Power shows the hidden-value text. Otherwise Power is formatted with "N0"
            // in the vi-VN culture: no decimals, with that culture's group separator. For example,
            // 1234567 becomes 1.234.567.
            string text = ((player.Power < 0) ? "Lực chiến: Ẩn" : ("Lực chiến: " + player.Power.ToString("N0", CultureInfo.GetCultureInfo("vi-VN"))));
            textStyle.DrawString(painter, text, textX + 15, rowY + 26, 0);
            // Same OnlineStatus-to-arrow mapping as the list rows, drawn 5 px right of the icon
            // column.
            if (player.OnlineStatus == 0)
            {
                painter.DrawIcon(ArrowSprite, 0, 0, 7, 7, 0, left + iconWidth + 5, rowY + 3, 0, true);
            }
            if (player.OnlineStatus == 1)
            {
                painter.DrawIcon(ArrowSprite, 0, 14, 7, 7, 0, left + iconWidth + 5, rowY + 3, 0, true);
            }
            if (player.OnlineStatus == 2)
            {
                painter.DrawIcon(ArrowSprite, 0, 7, 7, 7, 0, left + iconWidth + 5, rowY + 3, 0, true);
            }
            SpriteCache.DrawSprite(painter, (int)player.RankIcon, ContentWidth - 10, rowY + rowInner / 2, 0, 3, true);
            if (player.Clan != null && player.Clan.Kind != 0)
            {
                player.DrawOnlineStatus(painter, ContentWidth - 28, rowY + rowInner / 2);
            }
            DrawHeaderBar(painter, 2 + OffsetX, rowY + 50);
        }
    }

    private void DrawPlaceholderA(GuiPainter painter)
    {
    }

    private void DrawPlaceholderB(GuiPainter painter)
    {
    }

    private void DrawPlaceholderC(GuiPainter painter)
    {
    }

    private void DrawPlaceholderD(GuiPainter painter)
    {
    }

    /// <summary>
    /// Lists Player.StorageItems one slot per row. The selected row gets DrawSlotExtras in place of
    /// the part text, and that call also rebuilds the painter transform.
    /// </summary>
    private void DrawEquipmentSlots(GuiPainter painter)
    {
        painter.SetClip(originX, originY, ContentWidth, ContentHeight);
        painter.AddOffset(0, -ScrollOffset);
        painter.SetColor(0);
        for (int i = 0; i < RowCount; i++)
        {
            int rowX = originX;
            int rowTop = originY + i * RowHeight;
            int iconWidth = 32;
            int rowInner = RowHeight - 1;
            int textX = originX + iconWidth;
            int rowY = originY + i * RowHeight;
            int textWidth = ContentWidth - iconWidth;
            int rowHeight = RowHeight - 1;
            TextStyle textStyle = TextStyle.BlackListText;
            // Selected item rows use YellowBold11 for the title; other rows use BlackListText.
            if (i == selectedIndex)
            {
                rowHeight = SelectedRowHeight;
                textStyle = TextStyle.YellowBold11;
                painter.SetClip(2 + OffsetX, rowY, ContentWidth, rowInner + DragOffset);
            }
            if (i > selectedIndex)
            {
                rowTop += DragOffset;
                rowY += DragOffset;
            }
            painter.SetColor((i == selectedIndex) ? 24725 : 11657202);
            painter.FillRect(2 + OffsetX, rowY, ItemCellWidth, rowHeight, true);
            // Slots are indexed by row, so RowCount must not exceed Player.StorageItems.Length. An empty
            // slot draws only its background, plus the extras if it is selected.
            Item item = Player.StorageItems[i];
            if (item != null)
            {
                // The icon is centered in the 32 px icon column, then moved 5 px right for
                // Category 5, or 5 px left for Category 10 or 12. With originX 0 that gives x 16,
                // 21 or 11.
                int iconX = rowX + iconWidth / 2 + ((item.Template.Category == 5) ? 5 : 0) + ((item.Template.Category == 10 || item.Template.Category == 12) ? (-5) : 0);
                int iconY = rowTop + rowInner / 2;
                SpriteCache.DrawUnit(painter, item, iconX, iconY, 0, 3, true);
                // Category 5 items get a 7 px indent plus another 5 px below. Their title and part
                // text therefore start 12 px further right than for other items (textX + 17
                // instead of textX + 5).
                int indent = ((item.Template.Category != 5) ? 0 : 7);
                // The title gets " +Weight" appended only when Weight is positive. Zero and
                // negative weights show the bare title.
                textStyle.DrawString(painter, item.Template.Title + ((item.Weight <= 0) ? string.Empty : (" +" + item.Weight)), textX + 5 + indent + ((item.Template.Category == 5) ? 5 : 0), rowY + 3, 0);
                string text = string.Empty;
                // Part labels are built only when Parts is not null. The first part is used unless
                // it is null or has Kind.Id 16. The loop reads only index 1, and only for items
                // that are not Category 5. Labels are joined with commas.
                if (item.Parts != null)
                {
                    if (item.Parts.Length != 0 && item.Parts[0] != null && item.Parts[0].Kind.Id != 16)
                    {
                        text += item.Parts[0].Label();
                    }
                    TextStyle partsStyle = TextStyle.GrayNote;
                    // A negative RegistryId switches to the LightRed style, except for hhv 5 items.
                    if (item.RegistryId < 0 && item.Template.Category != 5)
                    {
                        partsStyle = TextStyle.LightRed;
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
                    // Part text is drawn only on unselected rows. The selected row uses that space
                    // for DrawSlotExtras.
                    if (i != selectedIndex)
                    {
                        partsStyle.DrawString(painter, text, textX + 5 + indent + ((Player.StorageItems[i].Template.Category == 5) ? 5 : 0), rowY + 13, TextStyle.AlignLeft);
                    }
                }
                // A count is drawn at the icon's corner only when Enchant is above 1, so a value
                // of 1 shows nothing.
                if (item.Enchant > 1)
                {
                    DrawCount(painter, item.Enchant, rowX + 23, rowTop + 10);
                }
            }
            // DrawSlotExtras runs for the selected row even when the slot is empty. It is also
            // what restores the list transform for the rows after it.
            if (i == selectedIndex)
            {
                DrawSlotExtras(painter, rowY, item);
            }
        }
    }

    /// <summary>
    /// Draws one centered text row for each index below RowCount. Labels has to hold at least
    /// RowCount entries.
    /// </summary>
    private void DrawLabels(GuiPainter painter)
    {
        painter.SetClip(originX, originY, ContentWidth, ContentHeight);
        painter.AddOffset(0, -ScrollOffset);
        painter.SetColor(0);
        // The clip and scroll offset are applied before the empty check, so an empty Labels array
        // leaves them set on the painter.
        if (Labels.Length == 0)
        {
            return;
        }
        for (int i = 0; i < RowCount; i++)
        {
            int rowTop = originY + i * RowHeight;
            int iconWidth = 32;
            int rowInner = RowHeight - 1;
            int rowY = originY + i * RowHeight;
            int rowHeight = RowHeight - 1;
            TextStyle textStyle = TextStyle.BlackText;
            if (i == selectedIndex)
            {
                rowHeight = SelectedRowHeight;
                textStyle = TextStyle.YellowBold11;
                painter.SetClip(2 + OffsetX, rowY, ContentWidth, rowInner + DragOffset);
            }
            if (i > selectedIndex)
            {
                rowTop += DragOffset;
                rowY += DragOffset;
            }
            painter.SetColor((i == selectedIndex) ? 24725 : 11657202);
            painter.FillRect(2 + OffsetX, rowY, ItemCellWidth, rowHeight, true);
            // Each label is centered (alignment 2) on half the content width (ContentWidth >> 1).
            // Unlike the item rows, selected rows here get only the header bar and the rebuild,
            // with no extras.
            textStyle.DrawString(painter, Labels[i], originX + (ContentWidth >> 1), rowY + 5, 2);
            if (i == selectedIndex)
            {
                DrawHeaderBar(painter, 2 + OffsetX, rowY + RowHeight - 1);
                painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
                painter.AddOffset(-CurrentIndex, 0);
                painter.AddOffset(OffsetX, OffsetY);
                painter.SetClip(-1000, -1000, 2000, 2000);
                painter.SetClip(originX, originY, ContentWidth, ContentHeight);
                painter.AddOffset(0, -ScrollOffset);
            }
        }
    }
    
    /// <summary>
    /// Lists Player.Items with the same row layout as DrawEquipmentSlots.
    /// </summary>
    private void DrawInventory(GuiPainter painter)
    {
        painter.SetClip(originX, originY, ContentWidth, ContentHeight);
        painter.AddOffset(0, -ScrollOffset);
        painter.SetColor(0);
        // An empty backpack array shows a fixed message instead of rows. RowCount must not exceed
        // Player.Items.Length.
        if (Player.Items.Length == 0)
        {
            TextStyle.BlackListText.DrawString(painter, "Balô bị hỏng", originX + 5, originY + 5, 0);
            return;
        }
        for (int i = 0; i < RowCount; i++)
        {
            int rowX = originX;
            int rowTop = originY + i * RowHeight;
            int iconWidth = 32;
            int rowInner = RowHeight - 1;
            int textX = originX + iconWidth;
            int rowY = originY + i * RowHeight;
            int textWidth = ContentWidth - iconWidth;
            int rowHeight = RowHeight - 1;
            TextStyle textStyle = TextStyle.BlackListText;
            if (i == selectedIndex)
            {
                rowHeight = SelectedRowHeight;
                textStyle = TextStyle.YellowBold11;
                painter.SetClip(2 + OffsetX, rowY, ContentWidth, rowInner + DragOffset);
            }
            if (i > selectedIndex)
            {
                rowTop += DragOffset;
                rowY += DragOffset;
            }
            painter.SetColor((i == selectedIndex) ? 24725 : 11657202);
            painter.FillRect(2 + OffsetX, rowY, ItemCellWidth, rowHeight, true);
            Item item = Player.Items[i];
            if (item != null)
            {
                int iconX = rowX + iconWidth / 2 + ((item.Template.Category == 5) ? 5 : 0) + ((item.Template.Category == 10 || item.Template.Category == 12) ? (-5) : 0);
                int iconY = rowTop + rowInner / 2;
                SpriteCache.DrawUnit(painter, item, iconX, iconY, 0, 3, true);
                int indent = ((item.Template.Category != 5) ? 0 : 7);
                textStyle.DrawString(painter, item.Template.Title + ((item.Weight <= 0) ? string.Empty : (" +" + item.Weight)), textX + 5 + indent + ((item.Template.Category == 5) ? 5 : 0), rowY + 3, 0);
                // Here the count is drawn before the part labels are built. The order does not
                // change the result, because the two draw in separate places.
                if (item.Enchant > 1)
                {
                    DrawCount(painter, item.Enchant, rowX + 23, rowTop + 10);
                }
                string text = string.Empty;
                if (item.Parts != null)
                {
                    if (item.Parts.Length != 0 && item.Parts[0] != null && item.Parts[0].Kind.Id != 16)
                    {
                        text += item.Parts[0].Label();
                    }
                    // The style rule, first part and one extra part follow the same logic as in
                    // DrawEquipmentSlots.
                    TextStyle partsStyle = TextStyle.GrayNote;
                    if (item.RegistryId < 0 && item.Template.Category != 5)
                    {
                        partsStyle = TextStyle.LightRed;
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
                    if (i != selectedIndex)
                    {
                        partsStyle.DrawString(painter, text, textX + 5 + indent + ((item.Template.Category == 5) ? 5 : 0), rowY + 13, TextStyle.AlignLeft);
                    }
                }
            }
            // The selected row passes the item straight from Player.Items, which may be null.
            // DrawSlotExtras checks for null before reading it.
            if (i == selectedIndex)
            {
                DrawSlotExtras(painter, rowY, Player.Items[i]);
            }
        }
    }
    
    /// <summary>
    /// Lists Player.GemSocketItems with the shared row layout, the same part-label rules, and
    /// DrawSlotExtras for the selected row.
    /// </summary>
    private void DrawShopItems(GuiPainter painter)
    {
        painter.SetClip(originX, originY, ContentWidth, ContentHeight);
        painter.AddOffset(0, -ScrollOffset);
        painter.SetColor(0);
        for (int i = 0; i < RowCount; i++)
        {
            int rowX = originX;
            int rowTop = originY + i * RowHeight;
            int iconWidth = 32;
            int rowInner = RowHeight - 1;
            int textX = originX + iconWidth;
            int rowY = originY + i * RowHeight;
            int textWidth = ContentWidth - iconWidth;
            int rowHeight = RowHeight - 1;
            TextStyle textStyle = TextStyle.BlackListText;
            if (i == selectedIndex)
            {
                rowHeight = SelectedRowHeight;
                textStyle = TextStyle.YellowBold11;
                painter.SetClip(2 + OffsetX, rowY, ContentWidth, rowInner + DragOffset);
            }
            if (i > selectedIndex)
            {
                rowTop += DragOffset;
                rowY += DragOffset;
            }
            painter.SetColor((i == selectedIndex) ? 24725 : 11657202);
            painter.FillRect(2 + OffsetX, rowY, ItemCellWidth, rowHeight, true);
            // Shop rows use no per-type icon shift and only the 7 px text indent for hhv 5.
            // RowCount must not exceed Player.GemSocketItems.Length.
            Item item = Player.GemSocketItems[i];
            if (item != null)
            {
                // The icon is centered in the 32 px column with no per-category shift.
                SpriteCache.DrawUnit(painter, item, rowX + iconWidth / 2, rowTop + rowInner / 2, 0, 3, true);
                int indent = ((item.Template.Category != 5) ? 0 : 7);
                textStyle.DrawString(painter, item.Template.Title + ((item.Weight <= 0) ? string.Empty : (" +" + item.Weight)), textX + 5 + indent, rowY + 3, 0);
                string text = string.Empty;
                if (item.Parts != null)
                {
                    if (item.Parts.Length != 0 && item.Parts[0] != null && item.Parts[0].Kind.Id != 16)
                    {
                        text += item.Parts[0].Label();
                    }
                    TextStyle partsStyle = TextStyle.GrayNote;
                    if (item.RegistryId < 0 && item.Template.Category != 5)
                    {
                        partsStyle = TextStyle.LightRed;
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
                    if (i != selectedIndex)
                    {
                        partsStyle.DrawString(painter, text, textX + 5 + indent, rowY + 13, TextStyle.AlignLeft);
                    }
                }
            }
            if (i == selectedIndex)
            {
                DrawSlotExtras(painter, rowY, item);
            }
        }
    }
    
    /// <summary>
    /// Used for the selected row of each item list. While IsEditing and the item has a positive
    /// Damage, it draws Damage slot icons 14 px apart, starting at OffsetX + 45 and 18 px below the
    /// row top. The first slots show the item's Gems and the rest show EmptySlotSprite. For
    /// example, Damage 3 with one gem gives a gem at +45 and empty slots at +59 and +73.
    /// </summary>
    private void DrawSlotExtras(GuiPainter painter, int y, Item item)
    {
        int x = OffsetX + 45;
        if (IsEditing && item != null && item.Damage > 0)
        {
            for (int i = 0; i < item.Damage; i++)
            {
                if (i < item.Gems.GetCount())
                {
                    // Each gem entry is turned into text and parsed as an int sprite id. An entry
                    // whose text is not an integer makes int.Parse throw a FormatException.
                    int spriteId = int.Parse(item.Gems.GetAt(i).ToString());
                    SpriteCache.DrawSprite(painter, spriteId, x, y + 18, 0, 0, true);
                }
                else
                {
                    painter.DrawIconAt(EmptySlotSprite, x, y + 18, 0, false);
                }
                x += 14;
            }
        }
        // After the header bar, the painter offset is cancelled and rebuilt from CurrentIndex,
        // OffsetX and OffsetY. The list clip and scroll shift are then set again. This restores
        // the transform the item lists expect for their remaining rows.
        DrawHeaderBar(painter, 2 + OffsetX, y + RowHeight - 1);
        painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
        painter.AddOffset(-CurrentIndex, 0);
        painter.AddOffset(OffsetX, OffsetY);
        painter.SetClip(originX, originY, ContentWidth, ContentHeight);
        painter.AddOffset(0, -ScrollOffset);
    }
    
    /// <summary>
    /// With the GUI renderer enabled, it draws an outer frame and an inner frame. The inner one is
    /// inset 3 px on each side, starts 30 px down and is 51 px shorter. For nh 200, the inner frame
    /// is 149 tall and ends 21 px above the outer bottom. Without the renderer, it draws three
    /// filled rectangles, each inset 1 px more than the last.
    /// </summary>
    private void DrawFrame(int nx, int ny, int nw, int nh, GuiPainter gi)
    {
        if (InterfaceRenderer.GuiEnabled)
        {
            InterfaceRenderer.DrawFrameAt(gi, nx, ny, nw, nh, 0, 9f, false);
            InterfaceRenderer.DrawFrameAt(gi, nx + 3, ny + 30, nw - 6, nh - 51, 1, 7f, false);
            return;
        }
        gi.SetColor(16498);
        gi.FillRect(nx, ny, nw, nh, false);
        gi.SetColor(29357);
        gi.FillRect(nx + 1, ny + 1, nw - 2, nh - 2, false);
        gi.SetColor(7852020);
        gi.FillRect(nx + 2, ny + 2, nw - 4, nh - 4, false);
    }

    private void DrawPartnerPanel(GuiPainter painter)
    {
        // Draws only for SubMode 0. Without a Clan on the current player, it shows the no-partner
        // message and stops there.
        if (SubMode != 0)
        {
            return;
        }
        if (Player.Current.Clan == null)
        {
            TextStyle.YellowBold11.DrawString(painter, Strings.NoPartnerYetForPanel(), ContentWidth / 2, 36, TextStyle.AlignCenter);
            return;
        }
        // When not interactive, the panel shows either the clan name with its scrolling Icon text,
        // or, with ShowDetail on, the full profile of CurrentPartner (falling back to the Clan).
        // When interactive, selectedIndex values 2 to RowCount - 1 draw the chat message at
        // selectedIndex - 2. Rows 0 and 1 draw nothing.
        if (!IsInteractive)
        {
            if (!ShowDetail)
            {
                ProfileRecord profile = Player.Current.Clan;
                if (profile != null)
                {
                    TextStyle.YellowBold11.DrawString(painter, profile.Name, PanelWidth / 2, 32, TextStyle.AlignCenter);
                    ScrollingText.DrawScrollingText(painter, profile.Icon, 0, 44, ContentWidth - 5, RowHeight, TextStyle.WhitePanelText);
                    return;
                }
            }
            else
            {
                ProfileRecord profile = ((CurrentPartner != null) ? CurrentPartner : Player.Current.Clan);
                TextStyle.YellowBold11.DrawString(painter, profile.Name, 5, 32, TextStyle.AlignLeft);
                // Level and cost are right-aligned 5 px from the panel's right edge, on the same
                // lines as the left-aligned name and description.
                TextStyle.WhitePanelText.DrawString(painter, Strings.Level() + " " + profile.Slot, PanelWidth - 5, 32, TextStyle.AlignRight);
                TextStyle.WhitePanelText.DrawString(painter, Strings.Description() + ": " + profile.Description, 5, 44, TextStyle.AlignLeft);
                TextStyle.YellowValue.DrawString(painter, profile.Cost + "/" + profile.Weight, PanelWidth - 5, 44, TextStyle.AlignRight);
                return;
            }
        }
        else if (selectedIndex >= 2 && selectedIndex <= RowCount - 1)
        {
            ((ChatBubble)ChatBubble.Messages.GetAt(selectedIndex - 2)).Draw(painter, 5, 32, true);
        }
    }
    
    private void DrawTextPlaceholder(string idx, GuiPainter gi)
    {
    }

    /// <summary>
    /// Fills the 28 px title strip at y 30, then picks the title from Mode. Most titles are
    /// centered (alignment 2) at y 38 on the panel's middle, OffsetX + PanelWidth / 2. Modes not
    /// listed get only the filled strip.
    /// </summary>
    private void DrawHeaderTitle(GuiPainter painter)
    {
        painter.SetColor(40416);
        painter.FillRect(OffsetX + 1, 30, PanelWidth - 2, 28, false);
        switch (Mode)
        {
            default:
                return;
            // Mode 23 shows the area title for SubMode 4 and a fixed task title for SubMode 0.
            // Other SubModes show only the strip.
            case 23:
                if (SubMode == 4)
                {
                    TextStyle.WhitePanelText.DrawString(painter, Strings.Area() + " " + MainScene.LastSkillIndex, OffsetX + (PanelWidth >> 1), 38, 2);
                }
                if (SubMode == 0)
                {
                    TextStyle.WhitePanelText.DrawString(painter, "Nhiệm Vụ", OffsetX + (PanelWidth >> 1), 38, 2);
                }
                return;
            case 24:
                // Help text is drawn only when this menu equals GameMain.Menu and SubMode is 0 or
                // 1.
                if ((SubMode == 0 || SubMode == 1) && Equals(GameMain.Menu))
                {
                    DrawHelpText(painter);
                }
                return;
            // Mode 21 hands the strip to one of the three partner panels, chosen by SubMode 0, 1
            // or 2.
            case 21:
                if (SubMode == 0)
                {
                    DrawPartnerPanel(painter);
                }
                if (SubMode == 1)
                {
                    DrawPartnerInfo(painter);
                }
                if (SubMode == 2)
                {
                    DrawPartnerStats(painter);
                }
                return;
            case 16:
                if (SubMode == 0)
                {
                    TextStyle.WhitePanelText.DrawString(painter, "Chọn một vật phẩm", OffsetX + (PanelWidth >> 1), 38, 2);
                }
                if (SubMode == 1)
                {
                    // SubMode 1 shows the boss room's WinCount and LossCount joined by a dash,
                    // such as "3-1" after the room label.
                    TextStyle.WhitePanelText.DrawString(painter, Strings.Room() + " " + GameMain.BossRoom.WinCount + "-" + GameMain.BossRoom.LossCount, OffsetX + (PanelWidth >> 1), 38, 2);
                }
                return;
            case 0:
            case 1:
                // Within the item groups, the title shows paging only when there is more than one
                // page. CurrentLevels is 0-based, so CurrentLevels 1 with MaxLevels 3 reads
                // "(Trang 2/3)". MaxLevels and CurrentLevels must be at least as long as
                // Player.ShopTabs. A SubMode past the last group shows the equipment title.
                if (SubMode <= Player.ShopTabs.Length - 1)
                {
                    string title = "Chọn một vật phẩm";
                    if (MaxLevels[SubMode] > 1)
                    {
                        string text = title;
                        title = text + " (Trang " + (CurrentLevels[SubMode] + 1) + "/" + MaxLevels[SubMode] + ")";
                    }
                    TextStyle.WhitePanelText.DrawString(painter, title, OffsetX + (PanelWidth >> 1), 38, 2);
                }
                else
                {
                    TextStyle.WhitePanelText.DrawString(painter, "Trang bị", OffsetX + (PanelWidth >> 1), 38, 2);
                }
                return;
            case 7:
                TextStyle.WhitePanelText.DrawString(painter, "Chọn tiềm năng", OffsetX + (PanelWidth >> 1), 38, 2);
                return;
            case 2:
            case 4:
            case 5:
                TextStyle.WhitePanelText.DrawString(painter, "Chọn một vật phẩm", OffsetX + (PanelWidth >> 1), 38, 2);
                return;
            case 8:
                TextStyle.WhitePanelText.DrawString(painter, "Chọn phòng để chơi", OffsetX + (PanelWidth >> 1), 38, 2);
                return;
            case 9:
                // The friend-list title depends on whether FriendList is empty, matching the
                // empty-list hint drawn in DrawFriendList.
                if (FriendList.GetCount() == 0)
                {
                    TextStyle.WhitePanelText.DrawString(painter, "Chưa có bạn bè", OffsetX + (PanelWidth >> 1), 38, 2);
                }
                else
                {
                    TextStyle.WhitePanelText.DrawString(painter, "Chọn người chơi", OffsetX + (PanelWidth >> 1), 38, 2);
                }
                return;
            case 28:
                if (PreviewPlayer != null)
                {
                    TextStyle.WhitePanelText.DrawString(painter, PreviewPlayer.NameText, OffsetX + (PanelWidth >> 1), 38, 2);
                }
                return;
            case 29:
                TextStyle.WhitePanelText.DrawString(painter, GameBootstrap2.Navigator.NameText, OffsetX + (PanelWidth >> 1), 38, 2);
                return;
            case 30:
                // Like DrawPlayerDetail, this drops the first character of the partner's name, so
                // the name must not be empty.
                TextStyle.WhitePanelText.DrawString(painter, GameBootstrap2.Navigator.Partner.NameText.Substring(1), OffsetX + (PanelWidth >> 1), 38, 2);
                return;
            case 10:
                TextStyle.WhitePanelText.DrawString(painter, "Chọn người chơi", OffsetX + (PanelWidth >> 1), 38, 2);
                return;
            case 12:
                TextStyle.WhitePanelText.DrawString(painter, "Chọn đội", OffsetX + (PanelWidth >> 1), 38, 2);
                return;
            case 13:
                // Mode 13 centers on PanelWidth >> 1 without adding OffsetX, so this title does
                // not follow a horizontal panel offset.
                TextStyle.WhitePanelText.DrawString(painter, "Chọn thành viên", PanelWidth >> 1, 38, 2);
                return;
            case 11:
                TextStyle.WhitePanelText.DrawString(painter, "Chọn nhiệm vụ", OffsetX + (PanelWidth >> 1), 38, 2);
                return;
            case 14:
                TextStyle.WhitePanelText.DrawString(painter, "Chọn mệnh giá", OffsetX + (PanelWidth >> 1), 38, 2);
                return;
            case 17:
            case 26:
                TextStyle.WhitePanelText.DrawString(painter, "Chọn bản đồ chiến đấu", OffsetX + (PanelWidth >> 1), 38, 2);
                return;
            case 27:
                TextStyle.WhitePanelText.DrawString(painter, "Chọn tiền cược", OffsetX + (PanelWidth >> 1), 38, 2);
                return;
            case 18:
                TextStyle.WhitePanelText.DrawString(painter, "Bảng xếp hạng", OffsetX + (PanelWidth >> 1), 38, 2);
                return;
            case 22:
                TextStyle.WhitePanelText.DrawString(painter, "Hoàn thành nhiệm vụ để nhận thưởng", OffsetX + (PanelWidth >> 1), 38, 2);
                return;
            case 25:
                // Mode 25 leaves the switch and draws the area-choice title below, but only for
                // SubMode 0.
                break;
        }
        if (SubMode == 0)
        {
            TextStyle.WhitePanelText.DrawString(painter, "Chọn khu vực", OffsetX + (PanelWidth >> 1), 38, 2);
        }
    }
    
    /// <summary>
    /// With no BagItems, it shows two left-aligned lines saying support items must be bought.
    /// Otherwise it shows one centered heading.
    /// </summary>
    private void DrawSupportHeader(GuiPainter painter)
    {
        if (BagItems == null)
        {
            TextStyle.YellowBold11.DrawString(painter, "Vật phẩm hỗ trợ đội", 5, 32, TextStyle.AlignLeft);
            TextStyle.WhitePanelText.DrawString(painter, "Vui lòng mua tại cửa hàng", 5, 44, TextStyle.AlignLeft);
        }
        else
        {
            TextStyle.YellowBold11.DrawString(painter, "Vật phẩm hỗ trợ đang dùng", PanelWidth / 2, 35, TextStyle.AlignCenter);
        }
    }
    
    /// <summary>
    /// Player.Current.Clan must be non-null here. The page is shown 1-based as CurrentIndex2 + 1 out of
    /// MaxLevel.
    /// </summary>
    private void DrawPartnerStats(GuiPainter painter)
    {
        TextStyle.YellowBold11.DrawString(painter, Player.Current.Clan.Name, 5, 32, TextStyle.AlignLeft);
        TextStyle.WhitePanelText.DrawString(painter, Strings.Level() + ": " + Player.Current.Clan.Slot, 5, 44, TextStyle.AlignLeft);
        TextStyle.YellowValue.DrawString(painter, Strings.Page() + " " + (CurrentIndex2 + 1) + "/" + MaxLevel, PanelWidth - 5, 44, TextStyle.AlignRight);
    }

    /// <summary>
    /// Reads CurrentPartner without a null check once HasPartner is true, so CurrentPartner must be
    /// set whenever HasPartner is.
    /// </summary>
    private void DrawPartnerInfo(GuiPainter painter)
    {
        if (!HasPartner)
        {
            TextStyle.YellowBold11.DrawString(painter, Strings.NoPartnerYetForInfo(), PanelWidth / 2, 37, TextStyle.AlignCenter);
            return;
        }
        ProfileRecord profile = CurrentPartner;
        TextStyle.YellowBold11.DrawString(painter, profile.Name, 5, 32, TextStyle.AlignLeft);
        TextStyle.WhitePanelText.DrawString(painter, Strings.Description() + ": " + profile.Description, 5, 44, TextStyle.AlignLeft);
        TextStyle.YellowValue.DrawString(painter, profile.Cost + "/" + profile.Weight, PanelWidth - 5, 44, TextStyle.AlignRight);
    }

    /// <summary>
    /// Draws the top tab strip in one of two ways. The GUI renderer path is used when it is enabled
    /// and there are at least two tab labels. Otherwise the strip is drawn with painter icons and
    /// text chosen by Mode.
    /// </summary>
    private void DrawTabs(GuiPainter painter)
    {
        int tabX;
        // In the GUI path, each tab is an ItemSpacing-wide frame and the tabs are TabGap apart.
        // With TabGap 4 and ItemSpacing 60, tabs start at x 4, 68 and 132. The current SubMode tab
        // uses frame style 2 and the others style 3. The label joins the tab's text parts with
        // spaces, and Trim removes the trailing space left by an empty second part.
        if (InterfaceRenderer.GuiEnabled && TabLabels != null && TabLabels.Length > 1)
        {
            tabX = TabGap;
            for (int i = 0; i < TabLabels.Length; i++)
            {
                InterfaceRenderer.DrawFrameAt(painter, tabX, 2f, ItemSpacing, 26f, (i != SubMode) ? 3 : 2, 5f, false);
                InterfaceRenderer.DrawTextAt(painter, string.Join(" ", TabLabels[i]).Trim(), new UnityEngine.Rect((float)tabX + 2f, 3f, (float)ItemSpacing - 4f, 24f), 12, i != SubMode, UnityEngine.TextAnchor.MiddleCenter);
                tabX += TabGap + ItemSpacing;
            }
            return;
        }
        // Fallback path: it fills the 30 px strip first, so Modes outside the switch show only
        // that fill.
        painter.SetColor(14434);
        painter.FillRect(OffsetX + 1, 0, PanelWidth - 2, 30, false);
        switch (Mode)
        {
            default:
                return;
            case 0:
            case 1:
            case 2:
            case 5:
            case 16:
            case 18:
            case 19:
            case 20:
            case 21:
            case 23:
            case 24:
                {
                    int tabLeft = TabGap;
                    // This loop reads TabLabels without a null check, so the Modes listed above
                    // need it set. Each entry needs at least two parts.
                    for (int j = 0; j < TabLabels.Length; j++)
                    {
                        painter.SetColor((j != SubMode) ? 16773296 : 6805896);
                        // The selected tab blinks. FrameCount % 8 > 1 holds on 6 of every 8
                        // frames, which show the selected icon; on the other 2 it shows the normal
                        // icon. Having more than four tabs switches to the narrower icon pair.
                        if (j == SubMode && GameMain.FrameCount % 8 > 1)
                        {
                            if (TabLabels.Length > 4)
                            {
                                painter.DrawIconAt(IconSlot7, tabLeft, 2, 0, false);
                            }
                            else
                            {
                                painter.DrawIconAt(IconSlot2, tabLeft, 2, 0, false);
                            }
                        }
                        else if (TabLabels.Length > 4)
                        {
                            painter.DrawIconAt(IconSlot6, tabLeft, 2, 0, false);
                        }
                        else
                        {
                            painter.DrawIconAt(IconHeart, tabLeft, 2, 0, false);
                        }
                        TextStyle tabStyle = ((j != SubMode) ? TextStyle.WhiteText : TextStyle.WhiteText);
                        // A tab with a non-empty second part gets two centered lines at y 4 and y
                        // 15. Otherwise its single line is centered at y 10.
                        if (!TabLabels[j][1].Equals(string.Empty))
                        {
                            tabStyle.DrawString(painter, TabLabels[j][0], tabLeft + ItemSpacing / 2, 4, TextStyle.AlignCenter);
                            tabStyle.DrawString(painter, TabLabels[j][1], tabLeft + ItemSpacing / 2, 15, TextStyle.AlignCenter);
                        }
                        else
                        {
                            tabStyle.DrawString(painter, TabLabels[j][0], tabLeft + ItemSpacing / 2, 10, TextStyle.AlignCenter);
                        }
                        tabLeft = tabLeft + TabGap + ItemSpacing;
                    }
                    return;
                }
            case 4:
                // Single-title Modes center a bold title at y 10 on half of ItemCellWidth, offset
                // by OffsetX.
                TextStyle.WhiteBoldPanelTitle.DrawString(painter, "Hành trang", OffsetX + (ItemCellWidth >> 1), 10, TextStyle.AlignCenter);
                return;
            case 6:
                TextStyle.WhiteBoldPanelTitle.DrawString(painter, Strings.LabelClan(), OffsetX + (ItemCellWidth >> 1), 10, TextStyle.AlignCenter);
                return;
            case 7:
                // The Mode 7 title embeds AvailablePoints, so it changes as points are spent.
                TextStyle.WhiteBoldPanelTitle.DrawString(painter, "Tiềm năng: " + AvailablePoints + " điểm", OffsetX + (ItemCellWidth >> 1), 10, TextStyle.AlignCenter);
                return;
            case 8:
                TextStyle.WhiteBoldPanelTitle.DrawString(painter, "Danh sách phòng", OffsetX + (ItemCellWidth >> 1), 10, TextStyle.AlignCenter);
                return;
            case 9:
                TextStyle.WhiteBoldPanelTitle.DrawString(painter, "Bạn bè", OffsetX + (ItemCellWidth >> 1), 10, TextStyle.AlignCenter);
                return;
            case 28:
            case 29:
                TextStyle.WhiteBoldPanelTitle.DrawString(painter, "Thông tin cá nhân", OffsetX + (ItemCellWidth >> 1), 10, TextStyle.AlignCenter);
                return;
            case 30:
                TextStyle.WhiteBoldPanelTitle.DrawString(painter, "Thông tin cộng sự", OffsetX + (ItemCellWidth >> 1), 10, TextStyle.AlignCenter);
                return;
            case 10:
                TextStyle.WhiteBoldPanelTitle.DrawString(painter, "Bảng xếp hạng", OffsetX + (ItemCellWidth >> 1), 10, TextStyle.AlignCenter);
                return;
            case 11:
                TextStyle.WhiteBoldPanelTitle.DrawString(painter, "Nhiệm vụ", OffsetX + (ItemCellWidth >> 1), 10, TextStyle.AlignCenter);
                return;
            case 14:
                TextStyle.WhiteBoldPanelTitle.DrawString(painter, "Nạp tiền", OffsetX + (ItemCellWidth >> 1), 10, TextStyle.AlignCenter);
                return;
            case 17:
                TextStyle.WhiteBoldPanelTitle.DrawString(painter, "Chọn map", OffsetX + (ItemCellWidth >> 1), 10, TextStyle.AlignCenter);
                return;
            case 26:
                TextStyle.WhiteBoldPanelTitle.DrawString(painter, "Chọn chiến trường", OffsetX + (ItemCellWidth >> 1), 10, TextStyle.AlignCenter);
                return;
            case 27:
                TextStyle.WhiteBoldPanelTitle.DrawString(painter, "Tiền cược", OffsetX + (ItemCellWidth >> 1), 10, TextStyle.AlignCenter);
                return;
            case 15:
                TextStyle.WhiteBoldPanelTitle.DrawString(painter, "Biệt đội", OffsetX + (ItemCellWidth >> 1), 10, TextStyle.AlignCenter);
                return;
            case 22:
                TextStyle.WhiteBoldPanelTitle.DrawString(painter, "Thành tích", OffsetX + (ItemCellWidth >> 1), 10, TextStyle.AlignCenter);
                return;
            case 25:
                break;
        }
        // Reached only by Mode 25, which titles the strip with the area label and
        // MainScene.LastSkillIndex.
        TextStyle.WhiteBoldPanelTitle.DrawString(painter, Strings.Area() + " " + MainScene.LastSkillIndex, OffsetX + (ItemCellWidth >> 1), 10, TextStyle.AlignCenter);
    }
}
