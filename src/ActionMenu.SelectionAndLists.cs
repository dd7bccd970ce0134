/*
 * Backs a multi-mode list panel: it sets row counts, dispatches a row selection to a handler
 * chosen by Mode and SubMode, animates the panel each frame and draws it. UpdateAnimation eases
 * two pairs of fields: CurrentIndex toward TargetIndex for the horizontal slide, and ScrollOffset
 * toward the scrollOffset target for vertical scrolling. Dragging past either end of a paged list
 * sends a page request to the server. Draw either hands the whole panel to an external window that
 * claims it, or draws the frame, header and tabs and then the body chosen by Mode and SubMode.
 * DrawScaled reuses the same body switch inside an arbitrary rectangle by temporarily overwriting
 * the layout fields. Selection state (selectedIndex, actionMenu, ActionLabels, DragOffset,
 * IsEditing) is shared by the selection methods and the row drawers, and RowCount must be set
 * before SelectIndex will accept an index.
 */
using System;
using UnityEngine;

public partial class ActionMenu : IActionHandler
{
    /// <summary>
    /// Sets RowCount from the entry array that the current SubMode shows, then resets scrolling.
    /// Any SubMode above 1 gets seven fixed rows plus one per inventory item, so an inventory of 5
    /// gives 12 rows.
    /// </summary>
    private void RefreshItemCount()
    {
        if (SubMode == 0)
            RowCount = Player.PrimaryEntries.Length;
        else if (SubMode == 1)
            RowCount = Player.SecondaryEntries.Length;
        else
            RowCount = 7 + Player.Inventory.Length;
        ResetScroll();
    }
    /// <summary>
    /// Unlike RefreshItemCount, SubMode 0 here gets a fixed four rows, and every other SubMode,
    /// including 1, gets seven plus the inventory length.
    /// </summary>
    private void ResetItemCount()
    {
        if (SubMode == 0)
            RowCount = 4;
        else
            RowCount = 7 + Player.Inventory.Length;
        ResetScroll();
    }
    /// <summary>
    /// Rebuilds the chat list view from ActionMenu2 and resets the view to its first message and to
    /// the top of the scroll.
    /// </summary>
    public void LoadChatMessages()
    {
        ChatStartIndex = 0;
        // An empty message list gets one placeholder entry with sender id -9999, a fixed sender
        // name and empty text, so the list has a row to show.
        if (ActionMenu2.GetCount() == 0)
        {
            ChatMessage message = new ChatMessage();
            message.SenderId = -9999;
            message.SenderName = "Chat thế giới";
            message.Text = string.Empty;
            ActionMenu2.Add(message);
        }
        // RowCount counts every entry in ActionMenu2, the placeholder included.
        RowCount = ActionMenu2.GetCount();
        ResetScroll();
        if (ActionMenu2.GetCount() > 0)
        {
            // ItemNames runs parallel to ActionMenu2, one preview string per message index.
            ItemNames = new string[ActionMenu2.GetCount()];
            for (int i = 0; i < ActionMenu2.GetCount(); i++)
            {
                // Index 0 gets an empty preview whatever it holds. Every other message is wrapped
                // at ItemCellWidth - 10 and only its first line is kept, so a 200-pixel cell wraps
                // at 190.
                string[] lines = i != 0 ? TextStyle.Bright.SplitLines(((ChatMessage)ActionMenu2.GetAt(i)).Text, ItemCellWidth - 10) : new string[] { string.Empty };
                ItemNames[i] = lines[0];
            }
        }
    }
    private void Refresh()
    {
        ResetScroll();
    }
    /// <summary>
    /// Called once per frame. It turns overscroll into page requests, advances the slide and scroll
    /// easing, and records the scroll position for the current tab.
    /// </summary>
    public void UpdateAnimation()
    {
        // Clan shop paging works only with more than one page, while no toast is showing and while
        // CanNavigate is set. Clearing CanNavigate before sending stops the same overscroll from
        // sending a request on every frame.
        if (MaxLevel > 1 && CanNavigate && !Toast.IsActive)
        {
            if (ScrollOffset < -50)
            {
                CanNavigate = false;
                // Dragging more than 50 pixels above the top requests the previous page and wraps
                // around: with MaxLevel 4 and CurrentIndex2 0, page 3 is requested.
                if (CurrentIndex2 <= 0)
                    ServerMessenger.GetInstance().SendClanShopPage((sbyte)(MaxLevel - 1));
                else
                    ServerMessenger.GetInstance().SendClanShopPage((sbyte)(CurrentIndex2 - 1));
            }
            else if (ScrollOffset > maxScroll + 50)
            {
                CanNavigate = false;
                // Dragging more than 50 pixels past maxScroll requests the next page, and from the
                // last page (MaxLevel - 1) it wraps to page 0.
                if (CurrentIndex2 >= MaxLevel - 1)
                    ServerMessenger.GetInstance().SendClanShopPage(0);
                else
                    ServerMessenger.GetInstance().SendClanShopPage((sbyte)(CurrentIndex2 + 1));
            }
        }
        // The same overscroll paging for shop tabs, used only in Mode 0 when this instance is
        // GameMain.Menu. Each tab keeps its own current and maximum page, and every request
        // carries that tab's character id.
        if (Mode == 0 && CanNavigate && Equals(GameMain.Menu))
        {
            // SubMode < ShopTabs.Length keeps the index inside the per-tab arrays and leaves out
            // the extra tab at SubMode == ShopTabs.Length. No paging happens while editing.
            if (SubMode < Player.ShopTabs.Length && MaxLevels[SubMode] > 1 && !Toast.IsActive && MaxLevels[SubMode] > 1 && !IsEditing)
            {
                if (ScrollOffset < -50)
                {
                    CanNavigate = false;
                    if (CurrentLevels[SubMode] <= 0)
                        ServerMessenger.GetInstance().SendRequestTab((sbyte)CharacterIds[SubMode], (sbyte)(MaxLevels[SubMode] - 1));
                    else
                        ServerMessenger.GetInstance().SendRequestTab((sbyte)CharacterIds[SubMode], (sbyte)(CurrentLevels[SubMode] - 1));
                }
                else if (ScrollOffset > maxScroll + 50)
                {
                    CanNavigate = false;
                    if (CurrentLevels[SubMode] >= MaxLevels[SubMode] - 1)
                        ServerMessenger.GetInstance().SendRequestTab((sbyte)CharacterIds[SubMode], 0);
                    else
                        ServerMessenger.GetInstance().SendRequestTab((sbyte)CharacterIds[SubMode], (sbyte)(CurrentLevels[SubMode] + 1));
                }
            }
        }
        // Fixed-point easing of the slide. Shift binds looser than subtraction, so the step is
        // (TargetIndex - CurrentIndex) * 4, added into anchorY, and anchorY >> 3 moves the
        // position about half the gap per frame. A gap of 100 gives 400, so the position moves 50.
        // A gap of 5 gives 20, so it moves 2 and anchorY keeps 4 for the next frame.
        if (CurrentIndex != TargetIndex && !isActive2)
        {
            anchorX = TargetIndex - CurrentIndex << 2;
            anchorY += anchorX;
            CurrentIndex += anchorY >> 3;
            anchorY &= 15;
        }
        // Snaps to the target once within 10, so the easing does not crawl through the last few
        // pixels.
        if (MathHelper.Abs(TargetIndex - CurrentIndex) < 10)
            CurrentIndex = TargetIndex;
        // A pending select sets the slide target to ContentWidth. Once both target and position
        // are within 10 of it and repeatCount is zero, the block below deactivates the panel.
        if (HasPendingSelect)
        {
            HasPendingSelect = false;
            TargetIndex = ContentWidth;
        }
        if (TargetIndex >= ContentWidth - 10 && CurrentIndex >= ContentWidth - 10 && repeatCount == 0)
        {
            // Deactivates the panel. Mode 7 also unloads its item icons before OnAnimationEnd
            // runs.
            isActive = false;
            if (Mode == 7)
                UnloadItemIcons();
            OnAnimationEnd();
        }
        // Fling scrolling. Each frame moves the scroll target by ScrollMomentum / 100, truncated,
        // and clamps it to 0..maxScroll. ScrollOffset is copied directly only when no clamp
        // happened; otherwise the easing block below catches it up.
        if (ScrollMomentum != 0 && !isActive2)
        {
            scrollOffset += ScrollMomentum / 100;
            if (scrollOffset < 0)
                scrollOffset = 0;
            else if (scrollOffset > maxScroll)
                scrollOffset = maxScroll;
            else
                ScrollOffset = scrollOffset;
            // Momentum decays by a tenth per frame, for example 250, 225, 202, 181. Once it falls
            // inside ±100 it is zeroed, because dividing by 100 would move nothing.
            ScrollMomentum = ScrollMomentum * 9 / 10;
            if (ScrollMomentum < 100 && ScrollMomentum > -100)
                ScrollMomentum = 0;
        }
        // Eases the shown ScrollOffset toward the scrollOffset target, a quarter of the gap per
        // frame, with the low four bits kept in dragStartX as a carry. A gap of 40 gives 160, so
        // the offset moves 10.
        if (ScrollOffset != scrollOffset && !isActive2)
        {
            dragStartY = scrollOffset - ScrollOffset << 2;
            dragStartX += dragStartY;
            ScrollOffset += dragStartX >> 4;
            dragStartX &= 15;
        }
        // Records the current offset for the active tab every frame, indexed by SubMode.
        SavedScrollOffsets[SubMode] = ScrollOffset;
    }
    private void OnAnimationEnd()
    {
    }
    public bool IsPopupOpen
    {
        get
        {
            // True only while a dialog exists and reports isScrolling. Draw uses the same
            // condition to draw that dialog on top.
            return activeDialog != null && activeDialog.isScrolling;
        }
    }
    /// <summary>
    /// Drops the selection: no selected row, no action list or labels, no pending fire delay, and
    /// no expanded-row drag or scroll position.
    /// </summary>
    public void ClearSelection()
    {
        selectedIndex = -1;
        IsEditing = false;
        actionMenu = null;
        ActionLabels = null;
        fireDelay = 0;
        DragOffset = ScrollPosition = 0;
    }
    public int SelectedIndex
    {
        get
        {
            return selectedIndex;
        }
    }
    public int VisibleItemCount
    {
        get
        {
            return RowCount;
        }
    }
    internal Player OwnerMenu
    {
        get
        {
            return PreviewPlayer;
        }
    }
    internal void ReloadItems()
    {
        DoFirePlayerInfo();
    }
    public string[] ActionLabelsList
    {
        get
        {
            return ActionLabels;
        }
    }
    /// <summary>
    /// SelectIndex replaces this with a new empty list and ClearSelection or SelectSubTab set it to
    /// null, so callers must handle null.
    /// </summary>
    public ObjectList SelectedEntries
    {
        get
        {
            return actionMenu;
        }
    }
    internal int TabCount
    {
        get
        {
            // Zero when no tab labels are loaded.
            return TabLabels?.Length ?? 0;
        }
    }
    public string[][] DetailRows
    {
        get
        {
            // Detail rows exist only for row 0 of the first tab in Mode 21. SelectIndex returns
            // early for that same case, so selecting that row shows these rows instead of running
            // a handler.
            if (Mode != 21 || SubMode != 0 || selectedIndex != 0)
                return null;
            return DetailLines;
        }
    }
    /// <summary>
    /// Ignores the call unless detail rows are showing and row is inside DetailLines. It then
    /// passes the row to HandleSelection through FocusIndex and ends any pending fire delay or
    /// edit.
    /// </summary>
    public void SelectDetailRow(int row)
    {
        if (DetailRows == null || row < 0 || row >= DetailLines.Length)
            return;
        FocusIndex = row;
        HandleSelection();
        fireDelay = 0;
        IsEditing = false;
    }
    internal void SetItemCountAndSelect(int index, int count)
    {
        // RowCount is set first because SelectIndex rejects any index at or past it. FocusIndex -1
        // means no sub-row is focused.
        RowCount = count;
        FocusIndex = -1;
        SelectIndex(index);
    }
    internal void TryOpenSelection(int index, ChatBubble bubble, bool accept)
    {
        // Acts only on the first tab of an interactive menu, for a current player in a clan with
        // ClanRole 0, and for a bubble of Kind 2 with exactly two Extra values. The bubble must
        // also sit at index - 2 in ChatBubble.Messages, so menu indices run two ahead of that
        // list.
        if (SubMode != 0 || !IsInteractive || Player.Current == null || Player.Current.Clan == null || Player.Current.ClanRole != 0 || bubble == null || bubble.Kind != 2 || bubble.Extra == null || bubble.Extra.Length != 2 || ChatBubble.Messages.GetAt(index - 2) != bubble)
            return;
        selectedIndex = index;
        // Accept maps to focus row 0 and decline to row 1. The selection is cleared once
        // HandleSelection has run.
        FocusIndex = accept ? 0 : 1;
        HandleSelection();
        ClearSelection();
    }
    internal ObjectList ActiveList
    {
        get
        {
            // Uses SecondaryList only when the current partner's Index equals the current player's
            // clan Index. With no clan or no partner it falls back to PrimaryList.
            return Player.Current?.Clan != null && CurrentPartner?.Index == Player.Current.Clan.Index ? SecondaryList : PrimaryList;
        }
    }
    internal void SetParty(ProfileRecord partner)
    {
        CurrentPartner = partner;
        HasPartner = true;
        // Partner mode takes its row count from SecondaryList, or 0 when that list is null.
        // HasPartner switches DrawMemberList to its partner branch.
        RowCount = SecondaryList?.GetCount() ?? 0;
        ClearSelection();
    }
    /// <summary>
    /// Out-of-range indices are ignored. Otherwise the row is selected with a new empty action list
    /// and a handler is chosen by Mode and then SubMode; modes with no case, and SubModes a case
    /// does not test, only reset state.
    /// </summary>
    public void SelectIndex(int index)
    {
        if (index < 0 || index >= RowCount)
            return;
        selectedIndex = index;
        actionMenu = new ObjectList();
        ActionLabels = null;
        fireDelay = 0;
        ScrollPosition = DragOffset = 0;
        // Returns before the closing reset, so IsEditing keeps its earlier value for the Mode 21
        // detail row.
        if (Mode == 21 && SubMode == 0 && index == 0)
            return;
        switch (Mode)
        {
            case 21:
                if (SubMode == 0)
                    HandleSelection();
                if (SubMode == 1)
                    DoFireExchange();
                if (SubMode == 2)
                    DoFireItem(true);
                if (SubMode == 3)
                    DoFireShopItem();
                break;
            case 18:
                DoFireRanking();
                break;
            case 0:
            case 1:
                // The tab just past the shop tabs is the equipment tab, which Draw also shows with
                // DrawUnitCards.
                if (SubMode == Player.ShopTabs.Length)
                    DoFireEquip();
                else
                    DoFireShopBuy();
                break;
            case 4:
                DoFireEquip();
                break;
            case 5:
                if (SubMode == 0)
                    DoFireInventory();
                else if (SubMode == 1)
                    DoFireBag();
                else
                    DoFireEquip();
                break;
            case 2:
                if (SubMode == 1)
                    DoFireInventory();
                else if (SubMode == 2)
                    DoFireBag();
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
                    DoFireBag();
                else
                    DoFireEquipSubmenu();
                break;
            case 20:
                if (SubMode == 0)
                    DoFireGemSocket();
                if (SubMode == 1)
                    DoFireGemInput();
                if (SubMode == 2)
                    DoFireEquip();
                break;
            case 19:
                if (SubMode == 0)
                    DoFireGemSocket();
                if (SubMode == 1)
                    DoFireGemInput();
                break;
            case 22:
                ShowQuestDetail();
                break;
            case 23:
                if (SubMode != 0)
                {
                    if (SubMode == 1)
                        DoFireEquip();
                    else if (SubMode == 2)
                        DoFireBag();
                    else if (SubMode == 3)
                        DoFireInventory();
                    else
                        DoFireSystemMenu();
                }
                break;
            case 24:
                HandleSelect();
                break;
            case 25:
                CommitSelection();
                break;
            default:
                break;
        }
        // Runs after the handler, so any editing, delay or drag state the handler left is cleared
        // again.
        IsEditing = false;
        fireDelay = 0;
        ScrollPosition = DragOffset = 0;
    }
    public void SelectSubTab(int tab)
    {
        // Ignores tabs outside TabLabels.
        if (tab < 0 || tab >= TabLabels.Length)
            return;
        // Sits before the same-tab check, so tapping the already active team-item tab of Mode 21
        // still asks the server for a refresh when the player's clan Index is not -1.
        if (Mode == 21 && tab == 3 && Player.Current.Clan != null && Player.Current.Clan.Index != -1)
            ServerMessenger.GetInstance().SendClanShopRefresh();
        if (tab == SubMode)
            return;
        SubMode = tab;
        // Remembers the tab per Mode and clears the row selection before new content loads.
        LastSubTabs[Mode] = tab;
        selectedIndex = -1;
        IsEditing = false;
        actionMenu = null;
        ActionLabels = null;
        if (Mode == 21)
        {
            // Leaving any Mode 21 tab ends partner mode before the new tab's list is loaded.
            HasPartner = false;
            if (tab == 0)
                ResetToHome();
            else if (tab == 1)
                ShowLentList2();
            else if (tab == 2)
                ShowLentList();
            else
                ShowLentItems();
        }
        else if (Mode == 18)
            ShowTopList();
        // Setting both the shown offset and its target to zero jumps to the top with no easing.
        ScrollOffset = scrollOffset = 0;
    }
    /// <summary>
    /// Draws the list body inside area instead of the normal panel. Every layout field it touches
    /// is saved first and restored in finally, even if a drawer throws.
    /// </summary>
    public void DrawScaled(GuiPainter painter, Rect area, float scroll)
    {
        int savedX = OffsetX;
        int savedY = OffsetY;
        int savedWidth = PanelWidth;
        int savedBottom = ListBottom;
        int savedOriginX = originX;
        int savedOriginY = originY;
        int savedContentWidth = ContentWidth;
        int savedContentHeight = ContentHeight;
        int savedRowHeight = RowHeight;
        int savedCellWidth = ItemCellWidth;
        int savedScroll = ScrollOffset;
        int savedDrag = DragOffset;
        int savedIndex = CurrentIndex;
        int savedSelectedHeight = SelectedRowHeight;
        bool savedEditing = IsEditing;
        Rect? savedClamp = painter.clampRect;
        bool savedColorblind = ColorblindFilter.ColorblindMode;
        try
        {
            OffsetX = 0;
            // A 60-pixel header band is kept above the content and falls outside area. For area y
            // 100 and height 200: OffsetY 40, ListBottom 260, originY 60, ContentHeight 200, so
            // content starts exactly at y 100.
            OffsetY = Mathf.RoundToInt(area.y) - 60;
            // The row drawers shift by -CurrentIndex, so storing -area.x here moves the drawing
            // right by area.x.
            CurrentIndex = -Mathf.RoundToInt(area.x);
            PanelWidth = ItemCellWidth = Mathf.RoundToInt(area.width);
            ListBottom = Mathf.RoundToInt(area.height) + 60;
            originX = 2;
            originY = 60;
            // Content starts at originX 2 and is 4 pixels narrower than the area.
            ContentWidth = PanelWidth - 4;
            ContentHeight = ListBottom - 60;
            RowHeight = LobbyMenuView.GetRowHeight(this);
            SelectedRowHeight = RowHeight - 1;
            ScrollOffset = Mathf.RoundToInt(scroll);
            DragOffset = 0;
            IsEditing = false;
            // Colorblind mode is forced on while drawing here.
            ColorblindFilter.ColorblindMode = true;
            // clampRect is in scaled screen pixels, so the area is multiplied by uiScale. The
            // painter's clip below is set in unscaled units.
            painter.clampRect = new Rect?(new Rect(area.x * GuiPainter.uiScale, area.y * GuiPainter.uiScale, area.width * GuiPainter.uiScale, area.height * GuiPainter.uiScale));
            // Clears the painter's translation before applying this view's own offset.
            painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
            painter.AddOffset(-CurrentIndex, OffsetY);
            painter.SetClip(originX, originY, ContentWidth, ContentHeight);
            // Same body dispatch as Draw; a new Mode or SubMode needs adding to both switches.
            switch (Mode)
            {
                case 0:
                case 1:
                    if (SubMode == Player.ShopTabs.Length)
                    {
                        DrawUnitCards(painter);
                        break;
                    }
                    DrawUnitStats(painter);
                    break;
                case 2:
                    if (SubMode == 0)
                    {
                        DrawEquipmentSlots(painter);
                        break;
                    }
                    DrawInventory(painter);
                    break;
                case 4:
                    DrawUnitCards(painter);
                    break;
                case 5:
                    if (SubMode == 0)
                    {
                        DrawEquipmentSlots(painter);
                        break;
                    }
                    if (SubMode == 1)
                    {
                        DrawInventory(painter);
                        break;
                    }
                    if (SubMode == 2)
                    {
                        DrawUnitCards(painter);
                        break;
                    }
                    break;
                case 6:
                    DrawTeamRows(painter);
                    break;
                case 7:
                    DrawStatRows(painter);
                    break;
                case 8:
                    DrawRoomList(painter);
                    break;
                case 9:
                case 10:
                    DrawFriendList(painter);
                    break;
                case 28:
                    DrawPreviewPlayer(painter);
                    break;
                case 29:
                    DrawPlayerCard(painter);
                    break;
                case 30:
                    DrawPlayerDetail(painter);
                    break;
                case 11:
                    DrawPlaceholderD(painter);
                    break;
                case 12:
                    DrawPlaceholderA(painter);
                    break;
                case 13:
                    DrawPlaceholderB(painter);
                    break;
                case 14:
                    DrawPlaceholderC(painter);
                    break;
                case 15:
                    DrawEntryRows(painter);
                    break;
                case 16:
                    if (SubMode == 0)
                    {
                        DrawInventory(painter);
                        break;
                    }
                    DrawLabels(painter);
                    break;
                case 17:
                    DrawBossRows(painter);
                    break;
                case 26:
                    DrawBossList(painter);
                    break;
                case 27:
                    DrawBossNames(painter);
                    break;
                case 18:
                    DrawTeamMembers(painter);
                    break;
                case 19:
                    if (SubMode == 0)
                        DrawShopItems(painter);
                    if (SubMode == 1)
                    {
                        DrawUnitSlots(painter);
                        break;
                    }
                    break;
                case 20:
                    if (SubMode == 0)
                        DrawShopItems(painter);
                    if (SubMode == 1)
                        DrawUnitSlots(painter);
                    if (SubMode == 2)
                    {
                        DrawUnitCards(painter);
                        break;
                    }
                    break;
                case 21:
                    if (SubMode == 0)
                    {
                        if (DetailLines == null)
                            DrawMemberList(painter);
                        else
                            DrawMainRows(painter);
                    }
                    if (SubMode == 1)
                        DrawMemberList(painter);
                    if (SubMode == 2)
                        DrawSlotList(painter);
                    if (SubMode == 3)
                    {
                        DrawTeamItems(painter);
                        break;
                    }
                    break;
                case 22:
                    DrawItemRows(painter);
                    break;
                case 23:
                    switch (SubMode)
                    {
                        case 0:
                            DrawPageLines(painter);
                            break;
                        case 1:
                            DrawUnitCards(painter);
                            break;
                        case 2:
                            DrawInventory(painter);
                            break;
                        case 3:
                            DrawEquipmentSlots(painter);
                            break;
                        case 4:
                            DrawLabels(painter);
                            break;
                    }
                    break;
                case 24:
                    if (SubMode == 0)
                    {
                        if (Equals(GameMain.Menu))
                            DrawUnitCards(painter);
                        else
                            DrawListRows(painter, false);
                    }
                    if (SubMode == 1)
                        DrawListRows(painter, true);
                    if (SubMode == 2)
                    {
                        DrawListRows(painter, false);
                        break;
                    }
                    break;
                case 25:
                    DrawSlotRows(painter);
                    break;
            }
        }
        finally
        {
            // Restores every saved field. The painter's translation is zeroed and its clip reset
            // to the full screen, not to its earlier values.
            OffsetX = savedX;
            OffsetY = savedY;
            PanelWidth = savedWidth;
            ListBottom = savedBottom;
            originX = savedOriginX;
            originY = savedOriginY;
            ContentWidth = savedContentWidth;
            ContentHeight = savedContentHeight;
            RowHeight = savedRowHeight;
            ItemCellWidth = savedCellWidth;
            ScrollOffset = savedScroll;
            DragOffset = savedDrag;
            CurrentIndex = savedIndex;
            SelectedRowHeight = savedSelectedHeight;
            painter.clampRect = savedClamp;
            IsEditing = savedEditing;
            ColorblindFilter.ColorblindMode = savedColorblind;
            painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
            painter.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
        }
    }
    /// <summary>
    /// The first external view that claims this menu (trade, lobby, shop, gem workshop, main menu)
    /// draws it instead, in that order. Otherwise the panel is drawn here.
    /// </summary>
    public void Draw(GuiPainter painter)
    {
        if (TradeWindow.IsTradeActive(this))
        {
            TradeWindow.Draw(painter, this);
        }
        else if (LobbyMenuView.IsPanelAvailable(this))
        {
            LobbyMenuView.Draw(painter, this);
        }
        else if (ShopWindow.ShouldShowShop(this))
        {
            ShopWindow.DrawShop(painter, this);
        }
        else if (GemWorkshop.IsWorkshopOpen(this))
        {
            GemWorkshop.DrawWindow(painter, this);
        }
        else if (MainMenuUi.IsMenuTargetValid(this))
        {
            MainMenuUi.DrawMenu(painter, this);
        }
        else
        {
            // Colorblind mode follows GuiEnabled while the panel draws. It and the painter's clamp
            // rect are restored in finally.
            bool colorblind = ColorblindFilter.ColorblindMode;
            ColorblindFilter.ColorblindMode = InterfaceRenderer.GuiEnabled;
            Rect? clamp = painter.clampRect;
            try
            {
                // Rebuilds the translation from zero: base Y offset, then -CurrentIndex so the
                // slide animation moves the panel sideways, then the panel's own position.
                painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY() + GuiPainter.baseYOffset);
                painter.AddOffset(-CurrentIndex, 0);
                painter.AddOffset(OffsetX, OffsetY);
                // Until GameMain.Pages reports isDone, its own Draw replaces the whole panel.
                if (GameMain.Pages.isDone)
                {
                    // A wide clip keeps the frame, header, status bar and tabs from being cut off.
                    painter.SetClip(-1000, -1000, 2000, 2000);
                    DrawFrame(OffsetX, OffsetY, PanelWidth, ListBottom, painter);
                    // The painter offset after the frame is kept so the overlay frame can be
                    // redrawn at the same spot later.
                    int frameOffsetX = painter.GetOffsetX();
                    int frameOffsetY = painter.GetOffsetY();
                    DrawHeaderTitle(painter);
                    DrawStatusBar(painter);
                    DrawTabs(painter);
                    // With GuiEnabled the body is clipped to the frame's inside: from OffsetX + 3
                    // and y 58, PanelWidth - 6 wide, and ListBottom - 79 tall, floored at 0.
                    // ListBottom 300 gives 221. The clamp rect holds the same box in scaled
                    // pixels.
                    if (InterfaceRenderer.GuiEnabled)
                    {
                        int scale = GuiPainter.uiScale;
                        painter.clampRect = new Rect?(new Rect((float)((frameOffsetX + OffsetX + 3) * scale), (float)((frameOffsetY + 58) * scale), (float)((PanelWidth - 6) * scale), (float)(Mathf.Max(0, ListBottom - 79) * scale)));
                        painter.SetClip(OffsetX + 3, 58, PanelWidth - 6, Mathf.Max(0, ListBottom - 79));
                    }
                    switch (Mode)
                    {
                        case 0:
                        case 1:
                            if (SubMode == Player.ShopTabs.Length)
                            {
                                DrawUnitCards(painter);
                                break;
                            }
                            DrawUnitStats(painter);
                            break;
                        case 2:
                            if (SubMode == 0)
                            {
                                DrawEquipmentSlots(painter);
                                break;
                            }
                            DrawInventory(painter);
                            break;
                        case 4:
                            DrawUnitCards(painter);
                            break;
                        case 5:
                            if (SubMode == 0)
                            {
                                DrawEquipmentSlots(painter);
                                break;
                            }
                            if (SubMode == 1)
                            {
                                DrawInventory(painter);
                                break;
                            }
                            if (SubMode == 2)
                            {
                                DrawUnitCards(painter);
                                break;
                            }
                            break;
                        case 6:
                            DrawTeamRows(painter);
                            break;
                        case 7:
                            DrawStatRows(painter);
                            break;
                        case 8:
                            DrawRoomList(painter);
                            break;
                        case 9:
                        case 10:
                            DrawFriendList(painter);
                            break;
                        case 28:
                            DrawPreviewPlayer(painter);
                            break;
                        case 29:
                            DrawPlayerCard(painter);
                            break;
                        case 30:
                            DrawPlayerDetail(painter);
                            break;
                        case 11:
                            DrawPlaceholderD(painter);
                            break;
                        case 12:
                            DrawPlaceholderA(painter);
                            break;
                        case 13:
                            DrawPlaceholderB(painter);
                            break;
                        case 14:
                            DrawPlaceholderC(painter);
                            break;
                        case 15:
                            DrawEntryRows(painter);
                            break;
                        case 16:
                            if (SubMode == 0)
                            {
                                DrawInventory(painter);
                                break;
                            }
                            DrawLabels(painter);
                            break;
                        case 17:
                            DrawBossRows(painter);
                            break;
                        case 26:
                            DrawBossList(painter);
                            break;
                        case 27:
                            DrawBossNames(painter);
                            break;
                        case 18:
                            DrawTeamMembers(painter);
                            break;
                        case 19:
                            if (SubMode == 0)
                                DrawShopItems(painter);
                            if (SubMode == 1)
                            {
                                DrawUnitSlots(painter);
                                break;
                            }
                            break;
                        case 20:
                            if (SubMode == 0)
                                DrawShopItems(painter);
                            if (SubMode == 1)
                                DrawUnitSlots(painter);
                            if (SubMode == 2)
                            {
                                DrawUnitCards(painter);
                                break;
                            }
                            break;
                        case 21:
                            if (SubMode == 0)
                            {
                                if (DetailLines == null)
                                    DrawMemberList(painter);
                                else
                                    DrawMainRows(painter);
                            }
                            if (SubMode == 1)
                                DrawMemberList(painter);
                            if (SubMode == 2)
                                DrawSlotList(painter);
                            if (SubMode == 3)
                            {
                                DrawTeamItems(painter);
                                break;
                            }
                            break;
                        case 22:
                            DrawItemRows(painter);
                            break;
                        case 23:
                            switch (SubMode)
                            {
                                case 0:
                                    DrawPageLines(painter);
                                    break;
                                case 1:
                                    DrawUnitCards(painter);
                                    break;
                                case 2:
                                    DrawInventory(painter);
                                    break;
                                case 3:
                                    DrawEquipmentSlots(painter);
                                    break;
                                case 4:
                                    DrawLabels(painter);
                                    break;
                            }
                            break;
                        case 24:
                            if (SubMode == 0)
                            {
                                if (Equals(GameMain.Menu))
                                    DrawUnitCards(painter);
                                else
                                    DrawListRows(painter, false);
                            }
                            if (SubMode == 1)
                                DrawListRows(painter, true);
                            if (SubMode == 2)
                            {
                                DrawListRows(painter, false);
                                break;
                            }
                            break;
                        case 25:
                            DrawSlotRows(painter);
                            break;
                    }
                    // The body clamp is dropped before anything outside the body is drawn.
                    painter.clampRect = clamp;
                    if (InterfaceRenderer.GuiEnabled)
                    {
                        // With GuiEnabled the frame is drawn a second time over the body, back at
                        // the saved frame offset.
                        painter.AddOffset(-painter.GetOffsetX() + frameOffsetX, -painter.GetOffsetY() + frameOffsetY);
                        painter.SetClip(-1000, -1000, 2000, 2000);
                        InterfaceRenderer.DrawFrameAt(painter, OffsetX, OffsetY, PanelWidth, ListBottom, 0, 9f, true);
                    }
                    GameMain.ResetTranslation(painter);
                    OnDraw(painter);
                    painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
                    // The highlight overlay appears only once the slide has finished.
                    if (CurrentIndex == TargetIndex)
                        HighlightOverlay.Draw(painter);
                    // The scrolling dialog draws last, so it is on top of everything.
                    if (activeDialog != null && activeDialog.isScrolling)
                        activeDialog.Draw(painter);
                }
                else
                    GameMain.Pages.Draw(painter);
            }
            finally
            {
                painter.clampRect = clamp;
                ColorblindFilter.ColorblindMode = colorblind;
            }
        }
    }
    /// <summary>
    /// Draws the current quest on page 0: centred title lines, one line per step in a style that
    /// shows its progress, then footer hints. Lines are 12 pixels apart and moved up by
    /// ScrollOffset.
    /// </summary>
    private void DrawPageLines(GuiPainter painter)
    {
        StaticWidthA = originX + 5;
        StaticWidthB = originY + 14;
        CurrentLineY = StaticWidthB;
        // The clip is 15 pixels shorter than the content area.
        painter.SetClip(originX, originY, ContentWidth, ContentHeight - 15);
        painter.AddOffset(0, -ScrollOffset);
        // RenderedLineCount counts title, non-null step and footer lines; the repeated lines drawn
        // for null steps are not counted.
        RenderedLineCount = 0;
        if (DetailPage != 0)
            return;
        bool highlighted = false;
        if (GameBootstrap2.Navigator.Quest != null)
        {
            // Title line i is drawn at CurrentLineY - 5 + i * 12. Moving CurrentLineY on by (n -
            // 1) * 12 puts the first step 17 pixels below the last title line.
            for (int index = 0; index < GameBootstrap2.Navigator.Quest.TitleLines.Length; ++index)
            {
                TextStyle.Normal.DrawString(painter, GameBootstrap2.Navigator.Quest.TitleLines[index], originX + ContentWidth / 2, CurrentLineY - 5 + index * 12, TextStyle.AlignCenter);
                ++RenderedLineCount;
            }
            CurrentLineY += (GameBootstrap2.Navigator.Quest.TitleLines.Length - 1) * 12;
            int lastStep = 0;
            string line = string.Empty;
            for (int index = 0; index < GameBootstrap2.Navigator.Quest.Steps.Length; ++index)
            {
                // StepCounts of -1 means the step has no counter. Otherwise a count of 1 shows no
                // numbers and larger counts show progress.
                if (GameBootstrap2.Navigator.Quest.Steps[index] != null)
                {
                    lastStep = index;
                    line = "- " + GameBootstrap2.Navigator.Quest.Steps[index];
                    if (GameBootstrap2.Navigator.Quest.StepCounts[index] != -1)
                    {
                        // The current step shows "(Progress/Count)" and turns Completed once
                        // Progress reaches the count. Until then, only the first unfinished step
                        // blinks and later ones draw as "- ...".
                        if (GameBootstrap2.Navigator.Quest.CurrentStep == index)
                        {
                            if (GameBootstrap2.Navigator.Quest.StepCounts[index] != 1)
                                line = line + " (" + GameBootstrap2.Navigator.Quest.Progress + "/" + GameBootstrap2.Navigator.Quest.StepCounts[index] + ")";
                            if (GameBootstrap2.Navigator.Quest.Progress == GameBootstrap2.Navigator.Quest.StepCounts[index])
                            {
                                TextStyle.Completed.DrawString(painter, line, StaticWidthA + 5, CurrentLineY += 12);
                            }
                            else
                            {
                                TextStyle style = TextStyle.Normal;
                                if (!highlighted)
                                {
                                    highlighted = true;
                                    style = TextStyle.Blinking;
                                    // During the second half of each 20-frame cycle, FrameCount %
                                    // 4 / 2 nudges the blinking line by 0 or 1 pixel. The "- ..."
                                    // lines use Normal style, so their offset stays 0.
                                    style.DrawString(painter, line, StaticWidthA + 5 + (style == TextStyle.Blinking && GameMain.FrameCount % 20 > 10 ? GameMain.FrameCount % 4 / 2 : 0), CurrentLineY += 12);
                                }
                                else
                                    style.DrawString(painter, "- ...", StaticWidthA + 5 + (style == TextStyle.Blinking && GameMain.FrameCount % 20 > 10 ? GameMain.FrameCount % 4 / 2 : 0), CurrentLineY += 12);
                            }
                        }
                        else if (GameBootstrap2.Navigator.Quest.CurrentStep > index)
                        {
                            // Finished steps show a full count, such as 5/5, in Faded style.
                            if (GameBootstrap2.Navigator.Quest.StepCounts[index] != 1)
                                line = line + " (" + GameBootstrap2.Navigator.Quest.StepCounts[index] + "/" + GameBootstrap2.Navigator.Quest.StepCounts[index] + ")";
                            TextStyle.Faded.DrawString(painter, line, StaticWidthA + 5, CurrentLineY += 12);
                        }
                        else
                        {
                            // Steps not yet reached show " 0/count"; the first unfinished one
                            // blinks and the rest collapse to "- ...".
                            if (GameBootstrap2.Navigator.Quest.StepCounts[index] != 1)
                                line += " 0/" + GameBootstrap2.Navigator.Quest.StepCounts[index];
                            TextStyle style = TextStyle.Normal;
                            if (!highlighted)
                            {
                                highlighted = true;
                                style = TextStyle.Blinking;
                                style.DrawString(painter, line, StaticWidthA + 5 + (style == TextStyle.Blinking && GameMain.FrameCount % 20 > 10 ? GameMain.FrameCount % 4 / 2 : 0), CurrentLineY += 12);
                            }
                            else
                                style.DrawString(painter, "- ...", StaticWidthA + 5 + (style == TextStyle.Blinking && GameMain.FrameCount % 20 > 10 ? GameMain.FrameCount % 4 / 2 : 0), CurrentLineY += 12);
                        }
                    }
                    else if (GameBootstrap2.Navigator.Quest.CurrentStep > index)
                    {
                        TextStyle.Faded.DrawString(painter, line, StaticWidthA + 5, CurrentLineY += 12);
                    }
                    else
                    {
                        TextStyle style = TextStyle.Normal;
                        if (!highlighted)
                        {
                            highlighted = true;
                            style = TextStyle.Blinking;
                            style.DrawString(painter, line, StaticWidthA + 5 + (style == TextStyle.Blinking && GameMain.FrameCount % 20 > 10 ? GameMain.FrameCount % 4 / 2 : 0), CurrentLineY += 12);
                        }
                        else
                            style.DrawString(painter, "- ...", StaticWidthA + 5 + (style == TextStyle.Blinking && GameMain.FrameCount % 20 > 10 ? GameMain.FrameCount % 4 / 2 : 0), CurrentLineY += 12);
                    }
                    ++RenderedLineCount;
                }
                else if (GameBootstrap2.Navigator.Quest.CurrentStep <= index)
                {
                    // A null step at or after the current one repeats the text of the last
                    // non-null step before it, which is index 0 if none was seen. Unlike the other
                    // branches, this text is drawn even after the blinking slot is used.
                    line = "- " + GameBootstrap2.Navigator.Quest.Steps[lastStep];
                    TextStyle style = TextStyle.Normal;
                    if (!highlighted)
                    {
                        highlighted = true;
                        style = TextStyle.Blinking;
                    }
                    style.DrawString(painter, line, StaticWidthA + 5 + (style == TextStyle.Blinking && GameMain.FrameCount % 20 > 10 ? GameMain.FrameCount % 4 / 2 : 0), CurrentLineY += 12);
                }
            }
            // The footer hints start 5 pixels below the last step line.
            CurrentLineY += 5;
            for (int index = 0; index < GameBootstrap2.Navigator.Quest.FooterLines.Length; ++index)
            {
                TextStyle.Hint.DrawString(painter, GameBootstrap2.Navigator.Quest.FooterLines[index], StaticWidthA + 5, CurrentLineY += 12);
                ++RenderedLineCount;
            }
        }
    }
    /// <summary>
    /// Draws the team item rows from BagItems, or a fixed hint text centred in the area when there
    /// are no rows. When BagItems is set it must hold at least RowCount entries, because every row
    /// reads its own entry.
    /// </summary>
    private void DrawTeamItems(GuiPainter painter)
    {
        painter.SetClip(originX, originY, ContentWidth, ContentHeight);
        if (RowCount == 0)
        {
            TextStyle.Hint.DrawString(painter, "Chưa có item đội", originX + ContentWidth / 2, originY + ContentHeight / 2 - TextStyle.Completed.GetHeight() / 2, 2);
        }
        else
        {
            painter.AddOffset(0, -ScrollOffset);
            painter.SetColor(0);
            GameUtil.Log("currList lent= " + RowCount);
            for (int row = 0; row < RowCount; ++row)
            {
                int iconX = originX;
                int iconY = originY + row * RowHeight;
                int iconWidth = 32;
                int iconHeight = RowHeight - 1;
                int textX = originX + iconWidth;
                int textY = originY + row * RowHeight;
                int rowHeight = RowHeight - 1;
                TextStyle style = TextStyle.Normal;
                // The selected row uses SelectedRowHeight and clips to its own band plus
                // DragOffset, so the expanded area under it can grow as DragOffset grows.
                if (row == selectedIndex)
                {
                    rowHeight = SelectedRowHeight;
                    style = TextStyle.Bright;
                    painter.SetClip(2 + OffsetX, textY, ContentWidth, iconHeight + DragOffset);
                }
                // Rows below the selection move down by DragOffset, so the expanded selection
                // pushes them aside.
                if (row > selectedIndex)
                {
                    iconY = iconY + DragOffset;
                    textY = textY + DragOffset;
                }
                painter.SetColor(row != selectedIndex ? 11657202 : 24725);
                painter.FillRect(2 + OffsetX, textY, ItemCellWidth, rowHeight, true);
                if (BagItems != null)
                {
                    // Items with Enchant above 1 have their icon moved 5 pixels left. Category 5
                    // titles are indented 7 pixels, and a positive Weight adds " +Weight" to the
                    // title.
                    SpriteCache.DrawUnit(painter, BagItems[row], iconX + iconWidth / 2 - (BagItems[row].Enchant > 1 ? 5 : 0), iconY + iconHeight / 2, 0, 3, true);
                    int indent = BagItems[row].Template.Category == 5 ? 7 : 0;
                    style.DrawString(painter, BagItems[row].Template.Title + (BagItems[row].Weight <= 0 ? string.Empty : " +" + BagItems[row].Weight + string.Empty), textX + indent, textY);
                    if (BagItems[row].Parts != null)
                    {
                        TextStyle partStyle = TextStyle.Blinking;
                        // The second line shows the label of Parts[1], so a non-null Parts needs
                        // at least two entries.
                        string partText = BagItems[row].Parts[1].Label();
                        partStyle.DrawString(painter, partText, textX + indent, textY + 11);
                    }
                }
                // After the selected row's bar is drawn, the painter's translation and clip are
                // rebuilt from zero as in Draw, so the narrow clip for the selected row does not
                // clip the rows that follow.
                if (row == selectedIndex)
                {
                    DrawHeaderBar(painter, 2 + OffsetX, textY + RowHeight - 1);
                    painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
                    painter.AddOffset(-CurrentIndex, 0);
                    painter.AddOffset(OffsetX, OffsetY);
                    painter.SetClip(-1000, -1000, 2000, 2000);
                    painter.SetClip(originX, originY, ContentWidth, ContentHeight);
                    painter.AddOffset(0, -ScrollOffset);
                }
            }
        }
    }
    /// <summary>
    /// Draws the clan shop item rows from SlotItems. Touch devices with more than one page get
    /// overscroll hints drawn before the scroll shift, so the hints stay fixed.
    /// </summary>
    private void DrawSlotList(GuiPainter painter)
    {
        painter.SetClip(originX, originY, ContentWidth, ContentHeight);
        if (MaxLevel > 1 && GameMain.IsTouchDevice)
        {
            // The thresholds match UpdateAnimation: past 50 pixels the cursor shows that a page
            // request will fire, and below that a text hint names the previous or next page.
            if (ScrollOffset < -50)
                GameMain.DrawCursor(originX + ContentWidth / 2, originY + 30, painter);
            else if (ScrollOffset < 0)
            {
                TextStyle.Normal.DrawString(painter, Strings.PreviousPageHint(), originX + ContentWidth / 2, originY + 15, 2);
            }
            else if (maxScroll >= 0)
            {
                if (ScrollOffset > maxScroll + 50)
                    GameMain.DrawCursor(originX + ContentWidth / 2, originY + ContentHeight - 30, painter);
                else if (ScrollOffset > maxScroll)
                {
                    TextStyle.Normal.DrawString(painter, Strings.NextPageHint(), originX + ContentWidth / 2, originY + ContentHeight - 25, 2);
                }
            }
        }
        painter.AddOffset(0, -ScrollOffset);
        painter.SetColor(0);
        // With no SlotItems an empty-list hint is shown. Rows past the end of SlotItems, or
        // holding no item or template, get only their background fill.
        if (SlotItems == null)
        {
            TextStyle.Hint.DrawString(painter, Strings.EmptyListText(), originX + ContentWidth / 2, originY + ContentHeight / 2 - TextStyle.Completed.GetHeight() / 2, 2);
        }
        else
        {
            for (int row = 0; row < RowCount; ++row)
            {
                int iconX = originX;
                int iconY = originY + row * RowHeight;
                int iconWidth = 28;
                int iconHeight = RowHeight - 1;
                int textX = originX + iconWidth;
                int textY = originY + row * RowHeight;
                int textWidth = ContentWidth - iconWidth;
                int rowHeight = RowHeight - 1;
                TextStyle style = TextStyle.Normal;
                if (row == selectedIndex)
                {
                    rowHeight = SelectedRowHeight;
                    style = TextStyle.Selected;
                    painter.SetClip(2 + OffsetX, textY, ContentWidth, iconHeight + DragOffset);
                }
                if (row > selectedIndex)
                {
                    iconY = iconY + DragOffset;
                    textY = textY + DragOffset;
                }
                painter.SetColor(row != selectedIndex ? 11657202 : 24725);
                painter.FillRect(2 + OffsetX, textY, ItemCellWidth, rowHeight, true);
                if (row < SlotItems.Length)
                {
                    Item item = SlotItems[row];
                    if (item != null && item.Template != null)
                    {
                        // The enchant shift is 8 pixels here, not the 5 used in DrawTeamItems.
                        SpriteCache.DrawUnit(painter, item, iconX + iconWidth / 2 - (item.Enchant > 1 ? 8 : 0), iconY + iconHeight / 2, 0, 3, true);
                        int indent = item.Template.Category == 5 ? 7 : 0;
                        style.DrawString(painter, SlotItems[row].Template.Title + (SlotItems[row].Weight <= 0 ? string.Empty : " +" + SlotItems[row].Weight + string.Empty), textX + indent, textY);
                        if (SlotItems[row].Parts != null)
                        {
                            TextStyle partStyle = TextStyle.Blinking;
                            string partText = SlotItems[row].Parts[1].Label();
                            partStyle.DrawString(painter, partText, textX + indent, textY + 11);
                        }
                        // When Ammo is positive, Prefix is drawn right-aligned next to the money
                        // icon, and Suffix with the badge is added below only on the selected row.
                        // Otherwise a positive MaxAmmo shows Suffix in Alert style on the first
                        // line.
                        if (item.Ammo > 0)
                        {
                            TextStyle.Selected.DrawString(painter, item.Prefix, textX + textWidth - 22, textY + 7, 1, TextStyle.Normal);
                            painter.DrawIconAt(IconMoney, textX + textWidth - 19, textY + 5, 0, true);
                            if (item.MaxAmmo > 0 && selectedIndex == row)
                            {
                                TextStyle.Selected.DrawString(painter, item.Suffix, textX + textWidth - 22, textY + 22, 1, TextStyle.Normal);
                                painter.DrawIconAt(BadgeTexture, textX + textWidth - 19, textY + 21, 0, true);
                            }
                        }
                        else if (item.MaxAmmo > 0)
                        {
                            TextStyle.Alert.DrawString(painter, item.Suffix, textX + textWidth - 22, textY + 7, 1, TextStyle.Normal);
                            painter.DrawIconAt(BadgeTexture, textX + textWidth - 19, textY + 6, 0, true);
                        }
                    }
                }
                // Same painter rebuild as in DrawTeamItems.
                if (row == selectedIndex)
                {
                    DrawHeaderBar(painter, 2 + OffsetX, textY + RowHeight - 1);
                    painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
                    painter.AddOffset(-CurrentIndex, 0);
                    painter.AddOffset(OffsetX, OffsetY);
                    painter.SetClip(-1000, -1000, 2000, 2000);
                    painter.SetClip(originX, originY, ContentWidth, ContentHeight);
                    painter.AddOffset(0, -ScrollOffset);
                }
            }
        }
    }
    /// <summary>
    /// Draws one of two lists. Outside partner mode the rows come from the PartyMembers array; in
    /// partner mode they are DialogText entries from PrimaryList, or from SecondaryList when
    /// PrimaryList is null.
    /// </summary>
    private void DrawMemberList(GuiPainter painter)
    {
        painter.SetClip(originX, originY, ContentWidth, ContentHeight);
        painter.AddOffset(0, -ScrollOffset);
        painter.SetColor(0);
        // The empty hint shows when PartyMembers is null outside partner mode, or when
        // PartyMembers is empty in either mode.
        if (PartyMembers == null && !HasPartner || PartyMembers != null && PartyMembers.Length == 0)
        {
            TextStyle.Hint.DrawString(painter, Strings.EmptyListText(), originX + ContentWidth / 2, originY + ContentHeight / 2 - TextStyle.Completed.GetHeight() / 2, 2);
        }
        else if (PrimaryList == null && HasPartner)
        {
            TextStyle.Hint.DrawString(painter, Strings.EmptyListText(), originX + ContentWidth / 2, originY + ContentHeight / 2 - TextStyle.Completed.GetHeight() / 2, 2);
        }
        else
        {
            for (int row = 0; row < RowCount; ++row)
            {
                int iconX = originX;
                int iconY = originY + row * RowHeight;
                int iconWidth = 24;
                int iconHeight = RowHeight - 1;
                int textX = originX + iconWidth;
                int textY = originY + row * RowHeight;
                int textWidth = ContentWidth - iconWidth;
                int rowHeight = RowHeight - 1;
                // Rows outside the visible band are skipped, using positions before the DragOffset
                // shift. With originY 60, RowHeight 30, ContentHeight 200 and ScrollOffset 90, row
                // 1 lands at 0, below the lower limit of 30, and is skipped. Row 2 lands at 30 and
                // is drawn.
                if (textY - ScrollOffset <= originY + ContentHeight && textY - ScrollOffset >= originY - RowHeight)
                {
                    TextStyle bodyStyle = TextStyle.Normal;
                    TextStyle nameStyle = TextStyle.Header;
                    if (row == selectedIndex)
                    {
                        rowHeight = SelectedRowHeight;
                        bodyStyle = TextStyle.Selected;
                        nameStyle = TextStyle.BrightAlt;
                        painter.SetClip(2 + OffsetX, textY, ContentWidth, iconHeight + DragOffset);
                    }
                    if (row > selectedIndex)
                    {
                        iconY = iconY + DragOffset;
                        textY = textY + DragOffset;
                    }
                    // Outside partner mode, the player's own clan row gets its own colour and the
                    // first three rows another. Partner mode overrides this with the plain
                    // two-colour scheme, and PartyMembers[row] is read only outside it.
                    int rowColor = row == selectedIndex ? 24725 : HasPartner || Player.Current.Clan == null || PartyMembers[row].Index != Player.Current.Clan.Index ? (row >= 3 ? 11657202 : 16759377) : 5373951;
                    if (HasPartner)
                        rowColor = row != selectedIndex ? 11657202 : 24725;
                    painter.SetColor(rowColor);
                    painter.FillRect(2 + OffsetX, textY, ItemCellWidth, rowHeight, true);
                    if (!HasPartner)
                    {
                        if (PartyMembers != null)
                        {
                            if (PartyMembers.Length == 0)
                                continue;
                            // A non-negative Kind is a sprite id. A negative Kind indexes
                            // ColorPalette at -Kind: Kind -3 uses entry 3, drawn as a 12x6 swatch
                            // inside a 14x8 border that is white when that entry is 0 and black
                            // otherwise.
                            if (PartyMembers[row].Kind >= 0)
                            {
                                SpriteCache.DrawSprite(painter, PartyMembers[row].Kind, iconX + iconWidth / 2, iconY + iconHeight / 2, 0, 3, true);
                            }
                            else
                            {
                                painter.SetColor(0);
                                if (PagedItemPanel.ColorPalette[-PartyMembers[row].Kind] == 0)
                                    painter.SetColor(16777215);
                                painter.FillRect(iconX + iconWidth / 2 - 7 - 1, textY - 1 + 8, 14, 8, true);
                                painter.SetColor(PagedItemPanel.ColorPalette[-PartyMembers[row].Kind]);
                                painter.FillRect(iconX + iconWidth / 2 - 7, textY + 8, 12, 6, true);
                            }
                            // The first line is "Rarity.Name". The second holds the tooltip with
                            // "..." and, right-aligned, the level label followed by Slot+Tier%.
                            nameStyle.DrawString(painter, PartyMembers[row].Rarity + (string.Empty + "." + PartyMembers[row].Name), textX + 5, textY);
                            bodyStyle.DrawString(painter, PartyMembers[row].Tooltip + "...", textX + 5, textY + 11);
                            bodyStyle.DrawString(painter, Strings.LevelLabel() + (string.Empty + PartyMembers[row].Slot + "+" + PartyMembers[row].Tier + "%"), textX + textWidth - 5, textY + 11, TextStyle.AlignRight);
                        }
                    }
                    else
                    {
                        DialogText entry = PrimaryList == null ? (DialogText)SecondaryList.GetAt(row) : (DialogText)PrimaryList.GetAt(row);
                        AvatarManager.DrawSlot(painter, entry.Id, entry.Level, iconX, iconY + 1, 24f, -1);
                        TextStyle titleStyle = TextStyle.Header;
                        // Entry types 0, 1 and 2 each get their own title style, switching to
                        // Bright when selected. Other types keep Header.
                        if (entry.Type == 0)
                        {
                            titleStyle = row == selectedIndex ? TextStyle.Bright : TextStyle.Accent;
                        }
                        else if (entry.Type == 1)
                        {
                            titleStyle = row == selectedIndex ? TextStyle.Bright : TextStyle.Emphasis;
                        }
                        else if (entry.Type == 2)
                        {
                            titleStyle = row == selectedIndex ? TextStyle.Bright : TextStyle.Special;
                        }
                        titleStyle.DrawString(painter, entry.Title, textX + 5, textY);
                        bodyStyle.DrawString(painter, entry.Body, textX + 5, textY + 11);
                        // The cost and currency label are drawn on the first line, 3 pixels in
                        // from the right edge.
                        bodyStyle.DrawString(painter, entry.Cost + string.Empty + " " + Strings.CurrencyLabel(), textX + textWidth - 3, textY, 1);
                    }
                    // Same painter rebuild after the selected row as in DrawTeamItems.
                    if (row == selectedIndex)
                    {
                        DrawHeaderBar(painter, 2 + OffsetX, textY + RowHeight - 1);
                        painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
                        painter.AddOffset(-CurrentIndex, 0);
                        painter.AddOffset(OffsetX, OffsetY);
                        painter.SetClip(-1000, -1000, 2000, 2000);
                        painter.SetClip(originX, originY, ContentWidth, ContentHeight);
                        painter.AddOffset(0, -ScrollOffset);
                    }
                }
            }
        }
    }
}
