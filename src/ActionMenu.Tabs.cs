public partial class ActionMenu : IActionHandler
{
    /// <summary>
    /// Recounts the rows from PrimaryList and resets the header, scroll and selection. When
    /// PrimaryList is null it sets zero rows and returns early, so headerText, the scroll offsets
    /// and selectedIndex keep their previous values.
    /// </summary>
    public void ResetList()
    {
        if (PrimaryList == null)
        {
            RowCount = 0;
            return;
        }

        RowCount = PrimaryList.GetCount();
        // When CurrentPartner is null, Player.Current.Clan must be non-null for the header.
        headerText = Strings.Partner() + " " + ((CurrentPartner == null ? Player.Current.Clan.Name : CurrentPartner.Name));
        // The public ScrollOffset and the private scrollOffset are always assigned together in
        // this class so the two never disagree after a reset.
        ScrollOffset = scrollOffset = 0;
        // On GameMain.IsTouchDevice the list opens with no row selected; otherwise row 0 is selected.
        selectedIndex = GameMain.IsTouchDevice ? -1 : 0;
        // ResetScroll is called last, after RowCount and both offsets hold their new values.
        ResetScroll();
    }

    /// <summary>
    /// Clears isActive2 and then drops the touch state, the pressed keys and the held keys in
    /// GameMain, so input from before this point does not carry into the next frame's handling.
    /// </summary>
    private void ClearFlags()
    {
        isActive2 = false;
        GameMain.ResetTouchState();
        GameMain.ClearKeyState();
        GameMain.ClearKeyHold();
    }

    /// <summary>
    /// Chooses the first argument of SendBuyItem from the item: 0 when Ammo is positive, and 1 when
    /// Ammo is not positive but MaxAmmo is. If both are zero or below, nothing is sent, but the
    /// dialog is still cleared.
    /// </summary>
    private void UseItem(Item item, int amount)
    {
        if (item.Ammo > 0)
        {
            // The cast to sbyte wraps in the default unchecked context, so an amount of 200 would
            // be sent as -56.
            ServerMessenger.GetInstance().SendBuyItem(0, item.Template.Id, (sbyte)amount);
        }
        else if (item.MaxAmmo > 0)
        {
            ServerMessenger.GetInstance().SendBuyItem(1, item.Template.Id, (sbyte)amount);
        }

        GameMain.ClearDialog();
    }

    /// <summary>
    /// Takes a snapshot of PotentialPoints and the first six entries of ownedIndices. ownedIndices
    /// must have at least six elements. A new array is built on each call, so anyone holding the
    /// old StatTotals keeps the old numbers.
    /// </summary>
    private void SaveStats()
    {
        AvailablePoints = GameBootstrap2.Navigator.PotentialPoints;
        StatTotals = new int[6];
        for (int i = 0; i < 6; i++)
        {
            StatTotals[i] = ownedIndices[i];
        }
    }

    /// <summary>
    /// An IActionHandler callback with an empty body. Calling it has no effect.
    /// </summary>
    public void OnNoopPair(string first, string second)
    {
    }

    /// <summary>
    /// An IActionHandler callback with an empty body. Calling it has no effect.
    /// </summary>
    public void OnNoop()
    {
    }

    /// <summary>
    /// Stores the sort kind before switching to Mode 0, so Open(0) and ResetTab run with the new
    /// entryKind already in place.
    /// </summary>
    public void SetSortMode(sbyte kind)
    {
        entryKind = kind;
        Mode = 0;
        Open(0);
        ResetTab();
    }

    /// <summary>
    /// Before opening, checks the remembered sub tab for Mode 18 against ModeLabels[18]. If
    /// ModeLabels[18] has 3 labels and LastSubTabs[18] is 3, the value is reset to -1. The check
    /// runs before Open(0) is called.
    /// </summary>
    public void ShowLevelTab()
    {
        Mode = 18;
        if (LastSubTabs[Mode] >= ModeLabels[Mode].Length)
        {
            LastSubTabs[Mode] = -1;
        }

        RankingWindow.Reset();
        Open(0);
        ShowTopList();
    }

    /// <summary>
    /// Row height is set to 24 before the row count, so any scroll range computed afterwards uses
    /// 24-pixel rows.
    /// </summary>
    private void ShowTopList()
    {
        RowHeight = 24;
        // With no tabs, rows and all scroll values go to 0, so Player.Rankings is not indexed.
        if (TabLabels.Length == 0)
        {
            RowCount = 0;
            ScrollOffset = scrollOffset = maxScroll = 0;
            return;
        }

        // SubMode must be a valid index into Player.Rankings. The row count is the length of that
        // ranking array.
        RowCount = Player.Rankings[SubMode].Length;
        GameUtil.Log(">>>> n top " + SubMode.ToString() + " = " + RowCount.ToString());
        ResetScroll();
    }

    /// <summary>
    /// Switches to Mode 2 and fills it through ShowShopList after Open(0).
    /// </summary>
    public void ShowMailTab()
    {
        Mode = 2;
        Open(0);
        ShowShopList();
    }

    /// <summary>
    /// Switches to Mode 5 and refreshes the item count after Open(0).
    /// </summary>
    public void ShowRankTab()
    {
        Mode = 5;
        Open(0);
        RefreshItemCount();
    }

    /// <summary>
    /// Opens Mode 20 and starts with an empty merge selection. Every GemMergeItems slot is nulled,
    /// and IsMarked is cleared on each inventory item. Null inventory slots are skipped.
    /// </summary>
    public void ShowInventoryTab()
    {
        Mode = 20;
        Open(0);
        ResetItemCount();
        for (int i = 0; i < Player.GemMergeItems.Length; i++) 
        {
            Player.GemMergeItems[i] = null;
        }

        for (int j = 0; j < Player.Inventory.Length; j++)
        {
            if (Player.Inventory[j] != null)
            {
                Player.Inventory[j].IsMarked = false;
            }
        }
    }

    /// <summary>
    /// Does the same merge-selection reset as ShowInventoryTab but for Mode 19, and fills the list
    /// with ShowFixedList before clearing.
    /// </summary>
    public void ShowStoreTab()
    {
        Mode = 19;
        Open(0);
        ShowFixedList();
        for (int i = 0; i < Player.GemMergeItems.Length; i++) 
        {
            Player.GemMergeItems[i] = null;
        }

        for (int j = 0; j < Player.Inventory.Length; j++)
        {
            if (Player.Inventory[j] != null)
            {
                Player.Inventory[j].IsMarked = false;
            }
        }
    }

    /// <summary>
    /// Builds the in-match menu. Four flags are reset and at most one is set from the local
    /// player's Mode and powers. That flag adds a leading label, five fixed entries are put in
    /// front of the list, and Mode 16 is opened.
    /// </summary>
    public void ShowMenuTab()
    {
        dialogOpen = false;
        confirmPending = false;
        cancelPending = false;
        closeRequested = false;
        // The power checks only happen when the active player is local. Otherwise all four flags
        // stay false and the plain label list is used.
        if (BattleScene.MatchModel.IsActivePlayerLocal())
        {
            // Player Mode 4 with HasDisguisePower sets dialogOpen. The checks after it test Modes
            // 7, 8 and 3, and each test calls GetCurrentPlayer again.
            if (PlayerManager.GetCurrentPlayer().Mode == 4 && PlayerManager.GetCurrentPlayer().HasDisguisePower)
            {
                dialogOpen = true;
            }

            if (PlayerManager.GetCurrentPlayer().Mode == 7)
            {
                if (PlayerManager.GetCurrentPlayer().HasTargetPower)
                {
                    confirmPending = true;
                }
            }
            else if (PlayerManager.GetCurrentPlayer().Mode == 8)
            {
                if (PlayerManager.GetCurrentPlayer().HasClonePower)
                {
                    cancelPending = true;
                }
            }
            else if (PlayerManager.GetCurrentPlayer().Mode == 3 && PlayerManager.GetCurrentPlayer().HasLightningPower)
            {
                closeRequested = true;
            }
        }

        // The flags are tested in this order. Each special branch differs from the plain list only
        // by one extra first label, so the plain list has 4 labels and the special ones have 5.
        if (dialogOpen)
        {
            // The toggle labels show the current state: the icon text follows
            // BattleScene.IsDebugVisible, the aim text follows AimGuide.modernAimStyle, and the
            // chat text follows BattleScene.ShowChat.
            Labels = new string[] { "Giả dạng", ((!BattleScene.IsDebugVisible ? "Bật" : "Tắt")) + " icon", "Căn góc: " + (AimGuide.modernAimStyle ? "Mới" : "Cũ — tia xanh to"), ((BattleScene.ShowChat ? "Tắt" : "Bật")) + " tán gẫu", "Thoát" };
        }
        else if (confirmPending)
        {
            Labels = new string[] { "Chọn mục tiêu", ((!BattleScene.IsDebugVisible ? "Bật" : "Tắt")) + " icon", "Căn góc: " + (AimGuide.modernAimStyle ? "Mới" : "Cũ — tia xanh to"), ((BattleScene.ShowChat ? "Tắt" : "Bật")) + " tán gẫu", "Thoát" };
        }
        else if (cancelPending)
        {
            Labels = new string[] { "Nhân bản", ((!BattleScene.IsDebugVisible ? "Bật" : "Tắt")) + " icon", "Căn góc: " + (AimGuide.modernAimStyle ? "Mới" : "Cũ — tia xanh to"), ((BattleScene.ShowChat ? "Tắt" : "Bật")) + " tán gẫu", "Thoát" };
        }
        else if (closeRequested)
        {
            Labels = new string[] { "Sấm sét", ((!BattleScene.IsDebugVisible ? "Bật" : "Tắt")) + " icon", "Căn góc: " + (AimGuide.modernAimStyle ? "Mới" : "Cũ — tia xanh to"), ((BattleScene.ShowChat ? "Tắt" : "Bật")) + " tán gẫu", "Thoát" };
        }
        else
        {
            Labels = new string[] { ((!BattleScene.IsDebugVisible ? "Bật" : "Tắt")) + " icon", "Căn góc: " + (AimGuide.modernAimStyle ? "Mới" : "Cũ — tia xanh to"), ((BattleScene.ShowChat ? "Tắt" : "Bật")) + " tán gẫu", "Thoát" };
        }

        // The new array has five more slots for the fixed entries. With 4 labels it has 9
        // elements, and the old labels are copied into indices 5 to 8.
        string[] labels = new string[Labels.Length + 5];
        labels[0] = "Menu kẻ góc";
        labels[1] = "Speed game: x" + BattleSpeed.Speed.ToString();
        labels[2] = "Giao diện: " + BattleHud.ThemeName;
        labels[3] = "Bố cục HUD trong trận";
        // The fifth fixed entry comes from GetDamageModeText, so its text is decided each time the
        // menu is rebuilt.
        labels[4] = GetDamageModeText();
        System.Array.Copy((System.Array)Labels, 0, (System.Array)labels, 5, Labels.Length);
        Labels = labels;
        // Mode is set only after Labels is fully built, and then the tab is opened.
        Mode = 16;
        Open(0);
        // SubMode 0 lists Player.Items rather than these labels, so RowCount follows that array.
        if (SubMode == 0)
        {
            RowCount = Player.Items.Length;
        }
        else
        {
            RowCount = Labels.Length;
        }

        ResetScroll();
    }

    public void ShowSettingsTab()
    {
        // The eight settings labels are built before opening. The icon and chat entries read the
        // current BattleScene toggles.
        Labels = new string[] { "Tin nhắn", "Thông tin", "Cộng sự", ((!BattleScene.IsDebugVisible ? "Bật" : "Tắt")) + " icon", "Đổi khu vực", "Chức năng", ((BattleScene.ShowChat ? "Tắt" : "Bật")) + " tán gẫu", "Đổi tài khoản" };
        Mode = 23;
        Open(0);
        // The row count depends on the SubMode left after Open(0). Sub tab 2 counts Player.Items,
        // and any other sub tab counts the labels.
        if (SubMode == 1)
        {
            Item[] items = Player.Inventory;
            // Sub tab 1 shows 7 fixed rows plus one per item in Player.Inventory.
            RowCount = 7 + items.Length;
        }
        else if (SubMode == 2)
        {
            RowCount = Player.Items.Length;
        }
        else
        {
            RowCount = Labels.Length;
        }

        ResetScroll();
    }

    /// <summary>
    /// Opens Mode 6 and loads the chat messages into it.
    /// </summary>
    public void ShowClanTab()
    {
        Mode = 6;
        Open(0);
        LoadChatMessages();
    }

    /// <summary>
    /// This tab opens with Open(1), while the other tabs in this file pass 0, and then fills
    /// through ShowEquipmentList.
    /// </summary>
    public void ShowGuildTab()
    {
        Mode = 4;
        Open(1);
        ShowEquipmentList();
    }

    /// <summary>
    /// An empty callback. Calling it has no effect.
    /// </summary>
    public void OnEmpty1()
    {
    }

    /// <summary>
    /// Counts the map files whose MapName starts with "Boss". Each entry is cast to MapInfo, so an
    /// element of another type throws InvalidCastException.
    /// </summary>
    public void ShowBossTab()
    {
        Mode = 17;
        Open(0);
        int bossCount = 0;
        for (int i = 0; i < MapManager.MapFiles.GetCount(); i++)
        {
            if (((MapInfo)MapManager.MapFiles.GetAt(i)).MapName.StartsWith("Boss"))
            {
                bossCount++;
            }
        }

        // BossType 4 lists only the boss maps, and any other BossType lists the rest. With 12 maps
        // of which 3 are boss maps, this gives 3 rows for type 4 and 9 rows otherwise.
        if (BossRoomScreen.BossType != 4)
        {
            RowCount = MapManager.MapFiles.GetCount() - bossCount;
        }
        else
        {
            RowCount = bossCount;
        }

        ResetScroll();
    }

    /// <summary>
    /// Gives one row per map file with no filtering, unlike ShowBossTab.
    /// </summary>
    public void ShowMemberTab()
    {
        Mode = 26;
        Open(0);
        RowCount = MapManager.MapFiles.GetCount();
        ResetScroll();
    }

    /// <summary>
    /// Gives one row per element of PriceRanges.
    /// </summary>
    public void ShowAlertTab()
    {
        Mode = 27;
        Open(0);
        RowCount = PriceRanges.Length;
        ResetScroll();
    }

    /// <summary>
    /// Gives one row per RoomList entry.
    /// </summary>
    public void ShowFriendTab()
    {
        Mode = 8;
        Open(0);
        RowCount = RoomList.GetCount();
        ResetScroll();
    }

    /// <summary>
    /// friends must be non-null, because its count is logged and used before anything else runs.
    /// The list is stored in FriendList for the Mode 9 view.
    /// </summary>
    public void SetFriendList(ObjectList friends)
    {
        FriendList = friends;
        GameUtil.Log("set friend size= " + friends.GetCount().ToString());
        Mode = 9;
        Open(0);
        RowCount = friends.GetCount();
        ResetScroll();
    }

    /// <summary>
    /// Opens Mode 30 without setting RowCount, so the previous row count is kept.
    /// </summary>
    public void ShowEventTab()
    {
        Mode = 30;
        Open(0);
        ResetScroll();
    }

    /// <summary>
    /// Shows a single row for the given player. selectedIndex is set to 0 after DoFirePlayerInfo,
    /// so whatever selection the earlier calls leave is replaced by row 0.
    /// </summary>
    public void SetRoom(Player player)
    {
        PreviewPlayer = player;
        Mode = 28;
        Open(0);
        RowCount = 1;
        IsEditing = true;
        DoFirePlayerInfo();
        selectedIndex = 0;
    }

    /// <summary>
    /// Opens Mode 29 with zero rows.
    /// </summary>
    public void ShowHistoryTab()
    {
        Mode = 29;
        Open(0);
        RowCount = 0;
    }

    /// <summary>
    /// An empty callback. Calling it has no effect.
    /// </summary>
    public void OnEmpty2()
    {
    }

    /// <summary>
    /// A friend request is sent each time. The clan shop refresh and page 0 are requested only when
    /// the player's clan exists and its Index is not -1.
    /// </summary>
    public void ShowHomeTab()
    {
        Mode = 21;
        ServerMessenger.GetInstance().SendRequestFriends();
        if (Player.Current.Clan != null && Player.Current.Clan.Index != -1)
        {
            ServerMessenger.GetInstance().SendClanShopRefresh();
            ServerMessenger.GetInstance().SendClanShopPage(0);
        }

        Open(0);
        // SubMode is forced to 0 after Open(0), so ResetToHome always starts from the first sub
        // tab.
        SubMode = 0;
        ResetToHome();
        Toast.ShowStatus();
    }

    /// <summary>
    /// Rows 0 and 1 are fixed action rows and entries start at row 2. With 3 entries, rows 2, 3 and
    /// 4 map to entryList[0..2], and row 5 returns null. entryList must be non-null once
    /// selectedIndex reaches 2.
    /// </summary>
    public ProfileRecord GetSelectedMember()
    {
        if (selectedIndex < 2)
        {
            return null;
        }

        if (selectedIndex > entryList.Length + 1)
        {
            return null;
        }

        return entryList[selectedIndex - 2];
    }

    /// <summary>
    /// Indexes PartyMembers directly with no fixed rows. -1 and indices past the end return null.
    /// PartyMembers must be non-null when selectedIndex is 0 or more.
    /// </summary>
    public ProfileRecord GetLentMember()
    {
        if (selectedIndex < 0)
        {
            return null;
        }

        if (selectedIndex > PartyMembers.Length - 1)
        {
            return null;
        }

        return PartyMembers[selectedIndex];
    }

    /// <summary>
    /// Uses the same offset of 2 as GetSelectedMember. PrimaryList is used when it is set and
    /// SecondaryList otherwise, for both the bounds check and the fetch, so the two always use the
    /// same list.
    /// </summary>
    public DialogText GetClanEntry()
    {
        if (selectedIndex < 2)
        {
            return null;
        }

        if (selectedIndex > (PrimaryList == null ? SecondaryList.GetCount() : PrimaryList.GetCount()) + 1)
        {
            return null;
        }

        if (PrimaryList != null)
        {
            return (DialogText)PrimaryList.GetAt(selectedIndex - 2);
        }

        return (DialogText)SecondaryList.GetAt(selectedIndex - 2);
    }

    /// <summary>
    /// Uses selectedIndex with no offset. A null ActiveList, or an element that is not a
    /// DialogText, yields null.
    /// </summary>
    public DialogText GetQuestEntry()
    {
        return ActiveList?.GetAt(selectedIndex) as DialogText;
    }

    /// <summary>
    /// Builds the detail text as lines that start with |n|...| prefixes. The type line uses "|0|1|"
    /// for Type 2 and "|1|1|" for every other type. The body, a "--" separator and the note follow.
    /// </summary>
    public void ShowEntryDetail(DialogText entry)
    {
        string text = "|0|1|" + entry.Title;
        string typePrefix = "\n|1|1|";
        if (entry.Type == 0) {
            typePrefix = "\n|1|1|";
        }
        if (entry.Type == 1) {
            typePrefix = "\n|1|1|";
        }
        if (entry.Type == 2) {
            typePrefix = "\n|0|1|";
        }
        text = text + typePrefix + DialogText.LabelFor(entry.Type);

        text = text + "\n|3|1|" + entry.Body;
        text += "\n--";
        string previous = text;
        text = previous + "\n|3|" + Strings.Note() + ": " + entry.Note;
        ShowText(text, null);
        // Keeps the entry's Level, Job and Rank in pendingIds and clears any selected item, so the
        // detail view that follows refers to this entry only.
        pendingIds = new int[] { entry.Level, entry.Job, entry.Rank };
        selectedItem = null;
        itemIndex = null;
    }

    /// <summary>
    /// Builds the sender and tone header, then looks in SecondaryList for the entry whose Id equals
    /// bubble.Time. Only the first match adds a price line and sets pendingIds. With no match,
    /// pendingIds keeps its earlier value.
    /// </summary>
    public void ShowMessageDetail(ChatBubble bubble)
    {
        string text = "|0|" + bubble.Sender;
        text = text + "\n|1|" + DialogText.LabelFor(bubble.Tone);
        for (int i = 0; i < SecondaryList.GetCount(); i++)
        {
            DialogText entry = (DialogText)SecondaryList.GetAt(i);
            if (bubble.Time == entry.Id)
            {
                string previous = text;
                text = previous + "\n|3|" + Strings.Price() + ": " + entry.Cost.ToString();
                pendingIds = new int[] { entry.Level, entry.Job, entry.Rank };
                break;
            }
        }

        text += "\n--";
        // Each line of the bubble is added after the separator without splitting it. Wrapping
        // happens later in ShowText.
        for (int j = 0; j < bubble.Lines.Length; j++)
        {
            text = text + "\n" + bubble.Lines[j];
        }

        ShowText(text, null);
        itemIndex = null;
    }

    /// <summary>
    /// Handles a tap or confirm on the current row. pendingIds and itemIndex are cleared first, so
    /// only a detail view opened during this call can set them again. Row 0 acts on FocusIndex, row
    /// 1 starts a clan search, and rows from 2 up are list entries.
    /// </summary>
    private void HandleSelection()
    {
        pendingIds = null;
        itemIndex = null;
        // Without a clan, row 0 cancels and deselects before acting on FocusIndex. When
        // GameMain.Menu.ShowDetail is set, only FocusIndex 0 acts, by sending action 4004 for
        // CurrentPartner.
        if (Player.Current.Clan == null)
        {
            if (selectedIndex == 0)
            {
                GameUtil.Log("2");
                Cancel();
                selectedIndex = -1;
                if (GameMain.Menu.ShowDetail)
                {
                    if (FocusIndex == 0)
                    {
                        perform(4004, CurrentPartner);
                    }
                }
                else if (FocusIndex == 0)
                {
                    ConfirmDisband();
                }
                else if (FocusIndex == 1)
                {
                    Toast.ShowStatus();
                    ConfirmReset();
                }
            }
            else if (selectedIndex != -1)
            {
                // Row 1 only searches, with an empty query, while the member-search view
                // (allowMulti) is active. In the other views row 1 does nothing.
                if (selectedIndex == 1)
                {
                    if (allowMulti)
                    {
                        ServerMessenger.GetInstance().SendSearchClan(string.Empty);
                    }
                }
                else if (allowMulti)
                {
                    // Outside a clan, a picked member gets two buttons, 4004 and 4001. Inside a
                    // clan (below) only 4001 is offered.
                    CurrentPartner = GetSelectedMember();
                    if (CurrentPartner != null)
                    {
                        actionMenu = new ObjectList(string.Empty);
                        actionMenu.Add(new MenuButton(Strings.Select(), this, 4004, (object)CurrentPartner));
                        actionMenu.Add(new MenuButton(Strings.Details(), this, 4001, (object)CurrentPartner));
                        ShowMemberDetail(CurrentPartner);
                    }
                }
                else if (ShowDetail)
                {
                    // The Close button here carries CurrentPartner rather than the chosen entry.
                    craftResult = GetClanEntry();
                    if (craftResult != null)
                    {
                        actionMenu = new ObjectList(string.Empty);
                        actionMenu.Add(new MenuButton(Strings.Close(), this, 8000, (object)CurrentPartner));
                        ShowEntryDetail(craftResult);
                    }
                }
            }
        }
        else if (selectedIndex == 0)
        {
            Cancel();
            if (IsInteractive)
            {
                GameUtil.Log("isMessage");
                if (FocusIndex == 0)
                {
                    // In the message view, FocusIndex 0 opens the ConfirmKick prompt only when the
                    // team has more than one member. Otherwise it switches to the member view, the
                    // same way FocusIndex 1 does.
                    if (SecondaryList.GetCount() > 1)
                    {
                        ConfirmKick();
                    }
                    else
                    {
                        // Switching to the member view nulls PrimaryList so GetClanEntry reads
                        // SecondaryList. UpdateTabs then recomputes the row count from the new
                        // flags.
                        PrimaryList = null;
                        allowMulti = false;
                        ShowDetail = true;
                        IsInteractive = false;
                        RowCount = SecondaryList.GetCount() + 2;
                        UpdateTabs();
                    }
                }

                // FocusIndex is not changed by the branch above, so only one of these separate
                // checks can run in a call.
                if (FocusIndex == 1)
                {
                    PrimaryList = null;
                    allowMulti = false;
                    ShowDetail = true;
                    IsInteractive = false;
                    RowCount = SecondaryList.GetCount() + 2;
                    UpdateTabs();
                }
            }
            else if (ShowDetail)
            {
                GameUtil.Log("isMember cSelect= "+FocusIndex);
                if (FocusIndex == 0)
                {
                    // FocusIndex 0 in the member view switches back to the message view, with one
                    // row per chat message plus the two fixed rows.
                    allowMulti = false;
                    ShowDetail = false;
                    IsInteractive = true;
                    RowCount = ChatBubble.Messages.GetCount() + 2;
                    UpdateTabs();
                }

                if (FocusIndex == 1)
                {
                    // Only when MemberRole > 0 or the team has more than one member does the player get a
                    // yes/no prompt first. Otherwise the leave confirmation shows directly.
                    if (Player.Current.MemberRole > 0 || SecondaryList.GetCount() > 1)
                    {
                        // Yes sends action 1202 and No sends action 1026 back to this handler.
                        GameMain.ShowConfirm("Bạn có muốn rời đội không?", new MenuButton(Strings.Yes(), this, 1202, (object)null), new MenuButton(Strings.No(), this, 1026, (object)null));
                    }
                    else
                    {
                        ConfirmLeaveTeam();
                    }
                }

                // FocusIndex 2 opens the ConfirmLeaveTeam prompt when there is more than one
                // member. With a single member it sends clan update 3 directly, which is also what
                // FocusIndex 3 sends.
                if (FocusIndex == 2)
                {
                    if (SecondaryList.GetCount() > 1)
                    {
                        ConfirmLeaveTeam();
                    }
                    else
                    {
                        ServerMessenger.GetInstance().SendClanUpdate(3, -1, null, 0);
                    }
                }

                if (FocusIndex == 3)
                {
                    ServerMessenger.GetInstance().SendClanUpdate(3, -1, null, 0);
                }
            }
        }
        else if (selectedIndex == 1)
        {
            if (allowMulti)
            {
                ServerMessenger.GetInstance().SendSearchClan(string.Empty);
            }
        }
        else if (allowMulti)
        {
            CurrentPartner = GetSelectedMember();
            if (CurrentPartner != null)
            {
                actionMenu = new ObjectList(string.Empty);
                actionMenu.Add(new MenuButton(Strings.Details(), this, 4001, (object)CurrentPartner));
                ShowMemberDetail(GetSelectedMember());
            }
        }
        else if (ShowDetail)
        {
            GameUtil.Log("TOI DAY 1");

            craftResult = GetClanEntry();
            if (craftResult != null)
            {
                actionMenu = new ObjectList(string.Empty);
                GameUtil.Log("TOI DAY 2");
                // While PrimaryList is set, the detail gets only a Close button with no payload.
                // The role-based buttons below are built only for SecondaryList entries.
                if (PrimaryList != null)
                {
                    actionMenu.Add(new MenuButton(Strings.Close(), this, 8000, (object)null));
                    GameUtil.Log("TOI DAY 3");
                }
                else if (SecondaryList != null)
                {
                    GameUtil.Log("TOI DAY 4");
                    GameUtil.Log("my role= "+Player.Current.MemberRole);
                    // Rule for building buttons: your own entry, or any entry when MemberRole is 2, gets
                    // action 8000.
                    if (Player.Current.Id == craftResult.Id || Player.Current.MemberRole == 2)
                    {
                        actionMenu.Add(new MenuButton(Strings.Close(), this, 8000, (object)craftResult));
                    }

                    // Below MemberRole 2 and on someone else's entry, the buttons depend on the entry
                    // Type. Types 0 and 1 get 8000, and type 2 gets 5002.
                    if (Player.Current.MemberRole < 2 && Player.Current.Id != craftResult.Id)
                    {
                        if (craftResult.Type == 0 || craftResult.Type == 1)
                        {
                            actionMenu.Add(new MenuButton(Strings.Close(), this, 8000, (object)craftResult));
                        }

                        if (craftResult.Type == 2) {
                            GameUtil.Log("Phong phó bang");
                            actionMenu.Add(new MenuButton(Strings.PromoteToViceLeader(), this, 5002, (object)craftResult));
                        }

                        // Only MemberRole 0 adds 5001, plus 5003 for Type 1 entries.
                        if (Player.Current.MemberRole == 0)
                        {
                            actionMenu.Add(new MenuButton(Strings.HandOverLeader(), this, 5001, (object)craftResult));
                            if (craftResult.Type == 1)
                            {
                                actionMenu.Add(new MenuButton(Strings.RemoveViceLeader(), this, 5003, (object)craftResult));
                            }
                        }
                    }

                    // 5004 is offered whenever MemberRole is below the entry's Type.
                    if (Player.Current.MemberRole < craftResult.Type)
                    {
                        actionMenu.Add(new MenuButton(Strings.KickFromClan(), this, 5004, (object)craftResult));
                    }
                }

                // Worked example of the rules above: role 0 viewing another member's Type 1 entry
                // gets 8000, 5001, 5003 and 5004. Role 1 viewing another's Type 2 entry gets 5002
                // and 5004. Role 2 viewing another's Type 2 entry gets only 8000.
                ShowEntryDetail(craftResult);
            }
        }
        else if (IsInteractive)
        {
            // In the message view, Kind 0 gets a Close button, and the detail text is shown only
            // when Extra is null. Kind 2 with Extra set answers a join request with 1 for
            // FocusIndex 0 and 0 for FocusIndex 1, then deselects. Other kinds do nothing.
            currentMessage = GetSelectedRecipe();
            if (currentMessage != null)
            {
                GameUtil.Log("curr Mess type= "+currentMessage.Kind);
                if (currentMessage.Kind == 0)
                {
                    actionMenu = new ObjectList(string.Empty);
                    actionMenu.Add(new MenuButton(Strings.Close(), this, 8000, (object)currentMessage));
                    if (currentMessage.Extra == null)
                    {
                        ShowMessageDetail(currentMessage);
                    }
                }
                else if (currentMessage.Kind == 2)
                {
                    if (currentMessage.Extra != null)
                    {
                        if (FocusIndex == 0)
                        {
                            ServerMessenger.GetInstance().SendJoinClan(currentMessage.MessageId, 1);
                            Cancel();
                            selectedIndex = -1;
                        }
                        else if (FocusIndex == 1)
                        {
                            ServerMessenger.GetInstance().SendJoinClan(currentMessage.MessageId, 0);
                            Cancel();
                            selectedIndex = -1;
                        }
                    }
                }
            }
        }

        // UpdateFilter runs at the end of every path, including those where nothing was selected.
        UpdateFilter();
    }

    /// <summary>
    /// The OK payload is read from PrimaryField.GetText() while the arguments are evaluated, which
    /// is before SetupSerialEntry runs. It therefore holds the field's text from before this prompt
    /// opens. OK sends 2006 and Close sends 2005.
    /// </summary>
    private void ConfirmDisband()
    {
        GameMain.CardEntry.SetupSerialEntry(Strings.PromptClanSearchName(), new MenuButton(Strings.Ok(), this, 2006, GameMain.CardEntry.PrimaryField.GetText()), new MenuButton(Strings.Close(), this, 2005, null), ArtSprite.AnyText, false);
        GameMain.CardEntry.PrimaryField.IsFocused = true;
        GameMain.CardEntry.SwitchToMe();
        // Only on touch devices with GuiPainter.uiScale above 1 does the on-screen keyboard open
        // right away. The same rule is used by the three prompts below.
        if (GameMain.IsTouchDevice)
        {
            if (GuiPainter.uiScale > 1)
            {
                GameMain.CardEntry.PrimaryField.OpenKeyboard(false);
            }
        }
    }

    /// <summary>
    /// Sets up the prompt with OK as 2004 and No as 2005. Both carry a null payload.
    /// </summary>
    private void ConfirmLeaveTeam()
    {
        GameMain.CardEntry.SetupSerialEntry(Strings.ConfirmLeaveClan(), new MenuButton(Strings.Ok(), this, 2004, null), new MenuButton(Strings.No(), this, 2005, null), ArtSprite.AnyText, false);
        GameMain.CardEntry.PrimaryField.IsFocused = true;
        GameMain.CardEntry.SwitchToMe();
        if (GameMain.IsTouchDevice)
        {
            if (GuiPainter.uiScale > 1)
            {
                GameMain.CardEntry.PrimaryField.OpenKeyboard(false);
            }
        }
    }

    /// <summary>
    /// Sets up the message prompt with OK as 2007 and Close as 2005.
    /// </summary>
    private void ConfirmKick()
    {
        GameMain.CardEntry.SetupSerialEntry(Strings.PromptMessage(), new MenuButton(Strings.Ok(), this, 2007, null), new MenuButton(Strings.Close(), this, 2005, null), ArtSprite.AnyText, false);
        GameMain.CardEntry.PrimaryField.IsFocused = true;
        GameMain.CardEntry.SwitchToMe();
        if (GameMain.IsTouchDevice)
        {
            if (GuiPainter.uiScale > 1)
            {
                GameMain.CardEntry.PrimaryField.OpenKeyboard(false);
            }
        }
    }

    /// <summary>
    /// Both buttons here have empty labels and send 1006 and 1007. Unlike the other prompts,
    /// PrimaryField.IsFocused is not set.
    /// </summary>
    private void ConfirmReset()
    {
        GameMain.CardEntry.SetupSerialEntry(Strings.PromptClanName(), new MenuButton(string.Empty, this, 1006, null), new MenuButton(string.Empty, this, 1007, null), ArtSprite.AnyText, false);
        GameMain.CardEntry.SwitchToMe();
        if (GameMain.IsTouchDevice)
        {
            if (GuiPainter.uiScale > 1)
            {
                GameMain.CardEntry.PrimaryField.OpenKeyboard(false);
            }
        }
    }

    /// <summary>
    /// With a null PartyMembers the list is left at zero rows and the scroll is not reset.
    /// </summary>
    public void ShowLentList2()
    {
        HasPartner = false;
        RowCount = 0;
        if (PartyMembers != null)
        {
            RowCount = PartyMembers.Length;
            ResetScroll();
        }
    }

    /// <summary>
    /// When BagItems is set, clears focus and selection and calls ResetScroll. Both offsets are
    /// then zeroed through the menu reference to this instance, so the list always opens at the
    /// top. A null BagItems leaves zero rows.
    /// </summary>
    public void ShowLentItems()
    {
        HasPartner = false;
        RowCount = 0;
        if (BagItems != null)
        {
            RowCount = BagItems.Length;
            string prefix = "currListLent= ";
            int count = BagItems.Length;
            GameUtil.Log(prefix + count.ToString());
            FocusIndex = -1;
            selectedIndex = -1;
            ResetScroll();
            ActionMenu menu = this;
            scrollOffset = count = 0;
            menu.ScrollOffset = count;
        }
    }

    /// <summary>
    /// Sets the home view to two fixed rows at 24 pixels. A clan member gets the message view, and
    /// a player with no clan gets the member-search view along with a search using an empty query.
    /// </summary>
    public void ResetToHome()
    {
        BattleScene.HasClanNotice = false;
        RowHeight = 24;
        RowCount = 2;
        if (Player.Current.Clan != null)
        {
            IsInteractive = true;
            ShowDetail = false;
            allowMulti = false;
        }
        else
        {
            IsInteractive = false;
            ShowDetail = false;
            allowMulti = true;
        }

        if (Player.Current.Clan != null)
        {
            // One row per chat message plus the two fixed rows. UpdateTabs recomputes the same
            // count for IsInteractive.
            RowCount = ChatBubble.Messages.GetCount() + 2;
        }

        UpdateTabs();
        // Focus and selection are cleared after UpdateTabs, so no row or action is highlighted
        // when the home tab opens.
        FocusIndex = -1;
        if (Player.Current.Clan == null)
        {
            StatusText = Strings.Searching();
            ServerMessenger.GetInstance().SendSearchClan(string.Empty);
        }

        selectedIndex = -1;
    }

    /// <summary>
    /// Sets the header and row count from the first view flag that is set, checking allowMulti,
    /// ShowDetail and IsInteractive in that order. If none is set, RowCount is left unchanged.
    /// DetailLines is then chosen from the clan state, and the scroll is clamped.
    /// </summary>
    public void UpdateTabs()
    {
        if (allowMulti)
        {
            // The two fixed rows are always counted. A null entryList gives 2 rows.
            RowCount = entryList != null ? entryList.Length + 2 : 2;
            headerText = Strings.ChoosePartner();
        }
        else if (ShowDetail)
        {
            StatusText = string.Empty;
            RowCount = SecondaryList != null ? SecondaryList.GetCount() + 2 : 2;
            headerText = Strings.Partner();
        }
        else if (IsInteractive)
        {
            RowCount = ChatBubble.Messages.GetCount() + 2;
            headerText = Strings.Messages();
            StatusText = string.Empty;
        }

        if (Player.Current.Clan == null)
        {
            DetailLines = new string[][] { Strings.SearchLines(), Strings.CreateNewLines() };
        }
        else if (!ShowDetail)
        {
            // When Player.Current.Clan is non-null, SecondaryList must be non-null here.
            if (SecondaryList.GetCount() > 1)
            {
                DetailLines = new string[][] { Strings.MembersLines(), Strings.MessagesLines() };
            }
            else
            {
                DetailLines = new string[][] { Strings.MessagesLines() };
            }
        }
        else if (Player.Current.MemberRole > 0)
        {
            DetailLines = new string[][] { Strings.InfoLines(), Strings.LeaveClanLines() };
        }
        else if (SecondaryList.GetCount() > 1)
        {
            DetailLines = new string[][] { Strings.InfoLines(), Strings.LeaveClanLines(), Strings.RenameLines(), Strings.DisbandLines() };
        }
        else
        {
            DetailLines = new string[][] { Strings.InfoLines(), Strings.RenameLines(), Strings.DisbandLines() };
        }

        // Worked example: 10 rows of 24 pixels with ContentHeight 180 give maxScroll 60. With
        // ContentHeight 300 the result is -60 and is raised to 0.
        maxScroll = RowCount * RowHeight - ContentHeight;
        if (maxScroll < 0)
        {
            maxScroll = 0;
        }

        // A saved offset for the current SubMode is restored only when the index is inside
        // SavedScrollOffsets. It is then clamped, so a saved 100 with maxScroll 60 becomes 60.
        if (SavedScrollOffsets != null && SubMode <= SavedScrollOffsets.Length - 1)
        {
            ScrollOffset = scrollOffset = SavedScrollOffsets[SubMode];
        }

        if (ScrollOffset < 0)
        {
            ScrollOffset = scrollOffset = 0;
        }

        if (ScrollOffset > maxScroll)
        {
            ScrollOffset = scrollOffset = maxScroll;
        }
    }

    /// <summary>
    /// Rebuilds the member header from PrimaryList and picks DetailLines with the same role rules
    /// as UpdateTabs. With a clan and MemberRole 0, PrimaryList must be non-null. Scroll and
    /// selection are then reset as in ResetList.
    /// </summary>
    public void InitClanTabs()
    {
        GameUtil.Log("init tab clans for home less");

        StatusText = string.Empty;
        RowCount = PrimaryList != null ? PrimaryList.GetCount() + 2 : 2;
        headerText = Strings.Partner();

        if (Player.Current.Clan == null)
        {
            DetailLines = new string[][] { Strings.ListLines() };
        }
        else if (Player.Current.MemberRole > 0)
        {
            DetailLines = new string[][] { Strings.InfoLines(), Strings.LeaveClanLines() };
        }
        else if (PrimaryList.GetCount() > 1)
        {
            DetailLines = new string[][] { Strings.InfoLines(), Strings.LeaveClanLines(), Strings.RenameLines(), Strings.DisbandLines() };
        }
        else
        {
            DetailLines = new string[][] { Strings.InfoLines(), Strings.RenameLines(), Strings.DisbandLines() };
        }

        ScrollOffset = scrollOffset = 0;
        selectedIndex = GameMain.IsTouchDevice ? -1 : 0;
        ResetScroll();
    }

    /// <summary>
    /// An empty callback. Calling it has no effect.
    /// </summary>
    public void OnEmpty3()
    {
    }

    /// <summary>
    /// An empty callback. Calling it has no effect.
    /// </summary>
    public void OnEmpty4()
    {
    }

    /// <summary>
    /// Loads icons and snapshots the points and six stat totals, as SaveStats does. It notes
    /// whether the menu is switching into Mode 7 from another mode.
    /// </summary>
    public void ShowQuestTab()
    {
        LoadItemIcons();
        AvailablePoints = GameBootstrap2.Navigator.PotentialPoints;
        StatTotals = new int[6];
        bool tabChanged;
        for (int i = 0; i < 6; i++)
        {
            StatTotals[i] = ownedIndices[i];
        }

        tabChanged = false;
        if (Mode != 7)
        {
            tabChanged = true;
        }

        Mode = 7;
        RowCount = optionLabels.Length;
        // When the menu is not active, it is opened, refreshed and every StatLevels entry is
        // zeroed, and the method returns early without the scroll reset below.
        if (!isActive)
        {
            Open(0);
            Refresh();
            for (int j = 0; j < StatLevels.Length; j++) 
            {
                StatLevels[j] = 0;
            }

            return;
        }

        // While active, the scroll is reset only on arrival from another mode, so calling this
        // again on Mode 7 keeps the scroll position.
        if (tabChanged)
        {
            ResetScroll();
        }
    }

    /// <summary>
    /// Opens Mode 15 and then hands the given list to SetList.
    /// </summary>
    public void ShowListTab(ObjectList list)
    {
        Mode = 15;
        Open(0);
        SetList(list);
    }

    /// <summary>
    /// Shows the message as a single "|0|1|" line with no item attached.
    /// </summary>
    public void ShowLog(ChatMessage message)
    {
        string text = "|0|1|" + message.Text;
        ShowText(text, null);
    }

    /// <summary>
    /// Merges with the first equipped item that has the same Template.Category where both items
    /// have Parts, and returns true. Later matches are not looked at. The merged list replaces
    /// item.Parts.
    /// </summary>
    private bool TryMergeItemStats(Item item)
    {
        for (int i = 0; i < Player.Equipped.Length; i++)
        {
            if (Player.Equipped[i] != null && Player.Equipped[i].Template.Category == item.Template.Category && item.Parts != null && Player.Equipped[i].Parts != null)
            {
                item.Parts = MergeStatLists(item.Parts, Player.Equipped[i].Parts);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Computes how each stat of current differs from other, then adds the stats that only other
    /// has. Both passes read Kind.Id, and slots with a null entry or null Kind are skipped in the
    /// comparisons.
    /// </summary>
    private ItemSlot[] MergeStatLists(ItemSlot[] current, ItemSlot[] other)
    {
        for (int i = 0; i < current.Length; i++)
        {
            for (int j = 0; j < other.Length; j++)
            {
                if (current[i] != null && other[j] != null && current[i].Kind != null && other[j].Kind != null)
                {
                    if (current[i].Kind.Id == other[j].Kind.Id)
                    {
                        // Example: current Attack 50 against other Attack 30 gives Modifier 20. A
                        // stat with no match in other gets its own Amount as Modifier, so Defense
                        // 10 gives 10.
                        current[i].Modifier = current[i].Amount - other[j].Amount;
                        break;
                    }
                    else if (j == other.Length - 1)
                    {
                        current[i].Modifier = current[i].Amount;
                    }
                }
            }
        }

        ItemSlot[] merged = CloneStats(current);
        for (int i = 0; i < other.Length; i++)
        {
            if (other[i] != null && other[i].Kind != null)
            {
                int kind = other[i].Kind.Id;
                // Other's stats of Kind 15, 16 and 17 are never appended.
                if (kind == 15 || kind == 16 || kind == 17)
                {
                    continue;
                }
            }

            for (int j = 0; j < current.Length; j++)
            {
                if (current[j] != null && other[i] != null && current[j].Kind != null && other[i].Kind != null)
                {
                    if (other[i].Kind.Id == current[j].Kind.Id)
                    {
                        break;
                    }
                    else if (j == current.Length - 1)
                    {
                        // A stat that only other has is added as a broken slot with a negative
                        // modifier. Speed 5 becomes Amount 5, Modifier -5, IsBroken true. When
                        // current is empty the inner loop has no iterations, so nothing is
                        // appended.
                        ItemSlot slot = new ItemSlot();
                        slot.Kind = other[i].Kind;
                        slot.Amount = other[i].Amount;
                        slot.Modifier = -1 * other[i].Amount;
                        slot.IsBroken = true;
                        merged = AppendStat(merged, slot);
                    }
                }
            }
        }

        current = null;
        // The result is a fresh copy of the ItemSlot objects. Kind objects stay shared with the
        // inputs.
        current = CloneStats(merged);
        return current;
    }

    /// <summary>
    /// Copies every existing slot into a new ItemSlot and puts extra at the end as the same object.
    /// Every element of slots must be non-null.
    /// </summary>
    private ItemSlot[] AppendStat(ItemSlot[] slots, ItemSlot extra)
    {
        ItemSlot[] result = new ItemSlot[slots.Length + 1];
        for (int i = 0; i < slots.Length; i++)
        {
            result[i] = new ItemSlot();
            result[i].Kind = slots[i].Kind;
            result[i].Amount = slots[i].Amount;
            result[i].Modifier = slots[i].Modifier;
            result[i].IsBroken = slots[i].IsBroken;
        }

        result[result.Length - 1] = extra;
        return result;
    }

    /// <summary>
    /// Finds the first slot whose Kind is the same object as target.Kind, by reference rather than
    /// by Id. If there is no match, the input array itself is returned.
    /// </summary>
    private ItemSlot[] RemoveStat(ItemSlot[] slots, ItemSlot target)
    {
        int index = 0;
        for (int i = 0; i < slots.Length; i++)
        {
            if ((object)slots[i].Kind == (object)target.Kind)
            {
                index = i;
                break;
            }
            else if (i == slots.Length - 1)
            {
                return slots;
            }
        }

        // Example: 4 slots with the match at index 1 give [0, 2, 3]. The remaining slot objects
        // are reused, not copied.
        ItemSlot[] result = new ItemSlot[slots.Length - 1];
        for (int i = 0; i < result.Length; i++)
        {
            if (i < index)
            {
                result[i] = slots[i];
            }
            else
            {
                result[i] = slots[i + 1];
            }
        }

        return result;
    }

    /// <summary>
    /// Creates a new ItemSlot for each entry, copying Kind, Amount, Modifier and IsBroken. Kind is
    /// shared, and every entry must be non-null.
    /// </summary>
    private ItemSlot[] CloneStats(ItemSlot[] slots)
    {
        ItemSlot[] copy = new ItemSlot[slots.Length];
        for (int i = 0; i < slots.Length; i++)
        {
            copy[i] = new ItemSlot();
            copy[i].Kind = slots[i].Kind;
            copy[i].Amount = slots[i].Amount;
            copy[i].Modifier = slots[i].Modifier;
            copy[i].IsBroken = slots[i].IsBroken;
        }

        return copy;
    }

    /// <summary>
    /// Builds the stat list, the required level and the description for an item, marking each stat
    /// against the equipped item of the same category when there is one.
    /// </summary>
    public void ShowItemDetail(Item item)
    {
        string label = string.Empty;
        string text = string.Empty;
        if (item.Parts != null)
        {
            ItemSlot[] slots = CloneStats(item.Parts);
            // MergeStatLists appends IsBroken slots, and its result is stored back into
            // item.Parts. Removing such slots first (except Kinds 15, 16 and 17) means showing the
            // same item again starts from the unmerged list.
            for (int i = 0; i < item.Parts.Length; i++)
            {
                if (item.Parts[i].Kind.Id != 15 && item.Parts[i].Kind.Id != 16 && item.Parts[i].Kind.Id != 17 && item.Parts[i].IsBroken)
                {
                    slots = RemoveStat(slots, item.Parts[i]);
                }
            }

            item.Parts = CloneStats(slots);
            // merged is false when no owned item in Player.Equipped shares this template's hhv. In that
            // case plain labels are shown with no modifiers.
            bool merged = TryMergeItemStats(item);
            for (int j = 0; j < item.Parts.Length; j++)
            {
                if (item.Parts[j].Kind.Id != 15 && item.Parts[j].Kind.Id != 16 && item.Parts[j].Kind.Id != 17)
                {
                    if (!merged)
                    {
                        label = item.Parts[j].Label();
                        if (!label.Equals(string.Empty))
                        {
                            if (j != 0)
                            {
                                text += "\n";
                            }

                            text = text + "|0|0|" + label;
                        }
                    }
                    else
                    {
                        // Broken slots use NameWithModifier. A zero modifier shows the plain
                        // label, and any other modifier is added in brackets, such as " (+20)" or
                        // " (-5)".
                        label = item.Parts[j].IsBroken ? item.Parts[j].NameWithModifier() : item.Parts[j].Modifier == 0 ? item.Parts[j].Label() : item.Parts[j].Label() + " (" + ((item.Parts[j].Modifier > 0 ? "+" : string.Empty)) + item.Parts[j].Modifier.ToString() + ")";
                        if (!label.Equals(string.Empty))
                        {
                            if (j != 0)
                            {
                                text += "\n";
                            }

                            // The line prefix follows the sign of the modifier: positive uses
                            // "|1|0|", zero uses "|0|0|" and negative uses "|7|0|".
                            text = ((item.Parts[j].Modifier > 0 ? text + "|1|0|" + label : (item.Parts[j].Modifier >= 0 ? text + "|0|0|" + label : text + "|7|0|" + label)));
                        }
                    }
                }
            }
        }

        // The required-level line shows Template.Stack and is added even when the item has no
        // Parts.
        text = text + "\n|0|0| Cấp độ yêu cầu: " + item.Template.Stack.ToString();
        text += "\n--";
        text = text + "\n|3|" + item.Template.Description;
        ShowText(text, item);
    }

    /// <summary>
    /// Lists the same stats as ShowItemDetail but without stripping or merging, so every stat line
    /// uses the "|0|0|" prefix and no modifier is shown.
    /// </summary>
    public void ShowItemBrief(Item item)
    {
        string label = string.Empty;
        string text = string.Empty;
        if (item.Parts != null)
        {
            for (int i = 0; i < item.Parts.Length; i++)
            {
                if (item.Parts[i].Kind.Id != 15 && item.Parts[i].Kind.Id != 16 && item.Parts[i].Kind.Id != 17)
                {
                    label = item.Parts[i].Label();
                    if (!label.Equals(string.Empty))
                    {
                        text = ((i != 0 ? text + "\n|0|0|" + label : text + "|0|0|" + label));
                    }
                }
            }
        }

        text = text + "\n|0|0| Cấp độ yêu cầu: " + item.Template.Stack.ToString();
        text += "\n--";
        text = text + "\n|3|" + item.Template.Description;
        ShowText(text, item);
    }

    /// <summary>
    /// Wraps member.Icon in the LightBlue style to ContentWidth - 60 and prefixes each wrapped line
    /// with "|1|". It then adds the description, Cost/Weight and the date formatted from
    /// member.Group.
    /// </summary>
    public void ShowMemberDetail(ProfileRecord member)
    {
        string text = "|0|" + member.Name;
        string[] lines = TextStyle.LightBlue.SplitLines(member.Icon, ContentWidth - 60);
        for (int i = 0; i < lines.Length; i++)
        {
            text = text + "\n|1|" + lines[i];
        }

        text += "\n--";
        string previous = text;
        text = previous + "\n|0|" + Strings.Description() + ": " + member.Description;
        previous = text;
        text = previous + "\n|0|" + Strings.Partner() + ": " + member.Cost.ToString() + "/" + member.Weight.ToString();
        previous = text;
        text = previous + "\n|3|" + Strings.Date() + ": " + FormatUtils.FormatDate(member.Group);
        GameUtil.Log("chat= " + text);
        ShowText(text, null);
    }

    /// <summary>
    /// Wraps the text into ActionLabels and sizes the expanded row from the line count. actionMenu
    /// must already be set, because its count decides the height, and callers build it before
    /// calling this.
    /// </summary>
    public void ShowText(string text, Item item = null)
    {
        clipTarget = item;
        clipRect = default (UnityEngine.Rect);
        // The wrap width is menuWidth - 36 when SkillHud finds a slot for the item, and menuWidth
        // - 10 otherwise.
        ActionLabels = TextStyle.WhiteText.SplitLines(text, menuWidth - ((SkillHud.GetSkillSlot(item) >= 0 ? 36 : 10)));
        if (actionMenu.GetCount() > 0)
        {
            // Example: 5 wrapped lines, a non-empty action menu and RowHeight 24 give 5 × 12 + 33
            // + 24 = 117. An item with Damage above 0 adds 10 more.
            SelectedRowHeight = ActionLabels.Length * 12 + 33 + RowHeight;
        }
        else
        {
            SelectedRowHeight = ActionLabels.Length * 12 + RowHeight;
        }

        if (item != null)
        {
            if (item.Damage > 0)
            {
                SelectedRowHeight += 10;
                hasExtraLine = true;
            }
            else
            {
                hasExtraLine = false;
            }
        }
        else
        {
            hasExtraLine = false;
        }

        BuildMenuTexts();
        DragOffset = 0;
        // With SelectedRowHeight 117 and RowHeight 24, ScrollPosition becomes 117 - 23 = 94.
        ScrollPosition = SelectedRowHeight - (RowHeight - 1);
    }

    /// <summary>
    /// Has an empty body, so this handler draws nothing.
    /// </summary>
    public void OnDraw(GuiPainter painter)
    {
    }

    /// <summary>
    /// Returns 0 for every item, whatever is passed.
    /// </summary>
    public int GetItemValue(Item item)
    {
        return 0;
    }

    /// <summary>
    /// Uses a non-empty name for both the title and the status. A null or empty name falls back to
    /// the id, so id 7 sets StatusText2 to "7".
    /// </summary>
    public static void SetStatus(int id, string name)
    {
        if (name != null && !name.Equals(string.Empty))
        {
            ScreenTitle = Strings.Area() + " " + name;
            StatusText2 = name;
            return;
        }

        ScreenTitle = Strings.Area() + " " + id.ToString();
        StatusText2 = id.ToString() + string.Empty;
    }

    /// <summary>
    /// Casts the RoomList element at index to ItemState and replaces its Title. index must be
    /// within RoomList.
    /// </summary>
    public void SetFriendNote(int index, string note)
    {
        ((ItemState)RoomList.GetAt(index)).Title = note;
    }

    /// <summary>
    /// Has an empty body, so nothing is drawn here.
    /// </summary>
    private void DrawPlaceholder(int x, int y, int width, int height, int frame, GuiPainter painter)
    {
    }

    /// <summary>
    /// A trapezoid wave with a cycle of 4 × period: it stays at 0, rises, holds at period and then
    /// falls. With period 10, the values 5, 15, 25 and 35 give 0, 5, 10 and 5. A period of 0 throws
    /// DivideByZeroException, and C# % keeps the sign, so -3 with period 10 returns 13.
    /// </summary>
    private int TriangleUp(int value, int period)
    {
        int phase = value % (4 * period);
        if (0 <= phase && phase < period)
        {
            return 0;
        }

        if (period <= phase && phase < period * 2)
        {
            return phase % period;
        }

        if (period * 2 <= phase && phase < period * 3)
        {
            return period;
        }

        return period - (phase % period);
    }

    /// <summary>
    /// The same wave as TriangleUp, one period ahead: rising, holding, falling and then 0. With
    /// period 10, the values 5, 15, 25 and 35 give 5, 10, 5 and 0, which equals TriangleUp(value +
    /// 10).
    /// </summary>
    private int TriangleDown(int value, int period)
    {
        int phase = value % (4 * period);
        if (0 <= phase && phase < period)
        {
            return phase % period;
        }

        if (period <= phase && phase < period * 2)
        {
            return period;
        }

        if (period * 2 <= phase && phase < period * 3)
        {
            return period - (phase % period);
        }

        return 0;
    }

    /// <summary>
    /// Starts with an empty action menu and IsWaiting set. A missing ItemList, an index out of
    /// range or an element that is not a TaskProgress returns early and leaves that empty state.
    /// </summary>
    private void ShowQuestDetail()
    {
        actionMenu = new ObjectList();
        ActionLabels = null;
        IsWaiting = true;
        if (ItemList == null || selectedIndex < 0 || selectedIndex >= ItemList.GetCount())
        {
            return;
        }

        TaskProgress task = ItemList.GetAt(selectedIndex) as TaskProgress;
        if (task == null)
        {
            return;
        }

        ActionLabels = new string[] { task.Name, task.Description, "Tiến độ: " + task.Progress.ToString() + "/" + task.Goal.ToString(), task.StatusText, "Phần thưởng: " + task.Cost.ToString() + " kim cương" };
        if (task.CanClaim)
        {
            // Only a claimable task gets the 70001 button carrying the task, and only then is
            // IsWaiting cleared.
            actionMenu.Add(new MenuButton(Strings.ClaimReward(), this, 70001, (object)task));
            IsWaiting = false;
        }

        // The five lines are joined and passed to ShowText, which wraps them again and overwrites
        // ActionLabels.
        ShowText(string.Join("\n", ActionLabels), null);
    }

    public void ShowQuestList()
    {
        Mode = 22;
        Open(0);
        // Row height 50 is set after Open(0). ItemList must be non-null because its count becomes
        // the row count.
        RowHeight = 50;
        RowCount = ItemList.GetCount();
        ResetScroll();
    }

    /// <summary>
    /// Draws the first fill pixels of a width-pixel bar from 15-pixel tiles. Middle tiles go at
    /// offsets 15, 30 and so on, then a remainder tile, then the left cap at 0 and the right cap at
    /// width - 15. Each tile is cut so nothing passes fill.
    /// </summary>
    public void DrawBar(Texture2 left, Texture2 middle, Texture2 right, float x, float y, int width, int fill, GuiPainter painter)
    {
        int offset = 0;
        // Example for width 100 and fill 40: the loop visits offsets 15, 30, 45 and 60. It draws
        // 15 pixels at 15 and 10 pixels at 30, and the later offsets are not below 40.
        for (int step = 15; step <= width - 30; step += 15)
        {
            offset += 15;
            if (offset < fill)
            {
                int pieceWidth = fill - offset <= 15 ? fill - offset : 15;
                painter.DrawIcon(middle, 0, 0, pieceWidth, 7, 0, x + offset, y, 0, true);
            }
        }

        // When width is not a multiple of 15, the remainder tile sits just before the right cap.
        // For width 100 that is 10 pixels at offset 75.
        int remainder = width % 15;
        if (remainder > 0)
        {
            // When middle is BattleScene.LineBack1, this odd-width tile is drawn 8 high instead of 7.
            if ((object)middle == (object)BattleScene.LineBack1)
            {
                offset = width - 15 - remainder;
                if (offset < fill)
                {
                    int pieceWidth = fill - offset <= remainder ? fill - offset : remainder;
                    painter.DrawIcon(middle, 0, 0, pieceWidth, 8, 0, x + offset, y, 0, true);
                }
            }
            else
            {
                offset = width - 15 - remainder;
                if (offset < fill)
                {
                    int pieceWidth = fill - offset <= remainder ? fill - offset : remainder;
                    painter.DrawIcon(middle, 0, 0, pieceWidth, 7, 0, x + offset, y, 0, true);
                }
            }
        }

        offset = 0;
        if (offset < fill)
        {
            int pieceWidth = fill - offset <= 15 ? fill - offset : 15;
            painter.DrawIcon(left, 0, 0, pieceWidth, 7, 0, x + offset, y, 0, true);
        }

        offset = width - 15;
        if (offset < fill)
        {
            int pieceWidth = fill - offset <= 15 ? fill - offset : 15;
            painter.DrawIcon(right, 0, 0, pieceWidth, 7, 0, x + offset, y, 0, true);
        }
    }

    /// <summary>
    /// Draws a 100-pixel frame and fills it with value pixels, so value works as a percentage.
    /// Values of 0 or below draw no fill, and values above 100 draw the full bar.
    /// </summary>
    public void DrawProgress(GuiPainter painter, int x, int y, int value)
    {
        BattleScene.DrawBorderBar(BattleScene.LineBack0, BattleScene.LineBack1, BattleScene.LineBack2, (float)x, (float)y, 100, painter);
        DrawBar(BattleScene.LineColor20, BattleScene.LineColor21, BattleScene.LineColor22, (float)x, (float)y, 100, value, painter);
    }
}
