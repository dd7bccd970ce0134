/*
 * Draws and drives a clan window on top of an ActionMenu. Draw renders the frame, tabs, a
 * scrolling entry list, a detail pane and, when open, an emblem picker overlay. HandleInput turns
 * taps, drags, wheel turns and key presses into calls on the same menu. Both entry points begin
 * with SyncState, which works out the active tab and its backing list from the menu's flags and
 * drops the selection whenever the menu, tab or list object changes. All state lives in static
 * fields shared by every caller, and Reset clears it when the window closes. Two ScrollState
 * instances give the list and the detail text drag, wheel, inertia and animated scrolling, all
 * measured in virtual layout units that InterfaceRenderer maps to the screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class ClanPanel
{
    /// <summary>
    /// Passed to InterfaceRenderer.UpdateScale at the start of both Draw and HandleInput, so
    /// drawing and hit testing use the same mapping.
    /// </summary>
    private const float UiScale = 0.91f;
    /// <summary>
    /// Vertical pitch of one list row. Rows are drawn 54 units tall, which leaves a 6-unit gap. The
    /// same pitch drives row layout, hit testing, maximum scroll and keyboard scroll steps.
    /// </summary>
    private const float RowHeight = 60f;

    /// <summary>
    /// The menu seen on the previous SyncState. A different menu counts as a change and resets the
    /// list and selection. ToMenuIndex also reads this menu's SubMode.
    /// </summary>
    private static ActionMenu lastMenu;
    private static ClanTab currentTab;
    /// <summary>
    /// Backing list for the current tab, either an Array or an ObjectList. SyncState compares it by
    /// reference.
    /// </summary>
    private static object currentList;
    /// <summary>
    /// The object at selectedIndex when it was chosen. SyncState and OnDetailButton compare it with
    /// the entry now at that index, so a list refilled in place drops or ignores a stale selection.
    /// </summary>
    private static object selectedEntry;
    /// <summary>
    /// Entry under the touch origin. A release selects a row only when it lands on this same
    /// object, so pressing one row and releasing on another selects nothing.
    /// </summary>
    private static object pressedEntry;
    /// <summary>
    /// Selection at press time. Detail buttons react only if the selection is unchanged at release,
    /// so the tap that selects a new row cannot also trigger a button of the new detail pane.
    /// </summary>
    private static object pressedSelection;
    /// <summary>
    /// The menu's DetailLines array at press time. Action buttons fire only when the array
    /// reference is still the same at release.
    /// </summary>
    private static string[][] pressedDetailLines;
    /// <summary>
    /// Written by DrawDetail from measured text heights and read by HandleInput. It stays 0 after a
    /// selection change until the next Draw.
    /// </summary>
    private static float detailMaxScroll;
    /// <summary>
    /// Pointer y and time of the last applied drag step. If the pointer holds still for more than
    /// 0.1 s, inertia is cleared so the release does not fling.
    /// </summary>
    private static float lastDragY;
    private static float lastDragTime;
    /// <summary>
    /// Set at touch start from whichever rect contains the touch origin, and cleared once the
    /// pointer is up.
    /// </summary>
    private static bool draggingList;
    private static bool draggingDetail;

    /// <summary>
    /// Fixed layout rects in virtual units. The list and detail panels sit side by side below the
    /// tab row.
    /// </summary>
    private static readonly Rect FrameRect = new Rect(12f, 8f, 936f, 524f);
    private static readonly Rect CloseRect = new Rect(879f, 25f, 43f, 43f);
    private static readonly Rect ListPanelRect = new Rect(35f, 142f, 516f, 334f);
    private static readonly Rect DetailPanelRect = new Rect(567f, 142f, 358f, 334f);
    private static readonly Rect PrevPageRect = new Rect(51f, 490f, 42f, 30f);
    private static readonly Rect NextPageRect = new Rect(192f, 490f, 42f, 30f);
    /// <summary>
    /// Labels for the first four sub-modes. GetTabCount never draws more tabs than this array
    /// holds.
    /// </summary>
    private static readonly string[] TabLabels = new string[] { "Biệt đội", "Top đội", "Cửa hàng", "Trạng thái" };
    /// <summary>
    /// Icon names indexed by sub-mode. Index 0 is drawn by LobbyHud instead of a loaded texture.
    /// </summary>
    private static readonly string[] ShortcutIcons = new string[] { "clan", "leaderboard", "store", "benefits", "friends" };
    /// <summary>
    /// Lazily filled cache parallel to ShortcutIcons. An entry stays null until a load succeeds.
    /// </summary>
    private static readonly Texture2D[] ShortcutTextures = new Texture2D[ShortcutIcons.Length];
    private static readonly Color BackgroundColor = new Color(0.049f, 0.103f, 0.141f);
    private static readonly Color BorderColor = new Color(0.2f, 0.36f, 0.42f);
    private static readonly Color ButtonColor = new Color(0.086f, 0.166f, 0.213f);
    private static readonly Color SelectedColor = new Color(0.1f, 0.27f, 0.32f);
    private static readonly Color AccentColor = new Color(0.35f, 0.9f, 0.94f);
    private static readonly Color HighlightColor = new Color(1f, 0.8f, 0.43f);
    private static readonly Color MutedColor = new Color(0.7f, 0.79f, 0.83f);
    /// <summary>
    /// -1 means nothing is selected.
    /// </summary>
    private static int selectedIndex = -1;
    /// <summary>
    /// Frame of the last scroll animation and wheel pass, so extra HandleInput calls in one frame
    /// do not animate twice.
    /// </summary>
    private static int lastInputFrame = -1;
    private static readonly ScrollState listScroll = new ScrollState();
    private static readonly ScrollState detailScroll = new ScrollState();
    /// <summary>
    /// Layout of the emblem picker overlay, shared by DrawEmblemPicker and HandleEmblemInput.
    /// </summary>
    private static readonly Rect EmblemCloseRect = new Rect(771f, 65f, 38f, 36f);
    private static readonly Rect EmblemConfirmRect = new Rect(590f, 439f, 219f, 39f);
    private static readonly Rect EmblemPrevRect = new Rect(151f, 439f, 45f, 39f);
    private static readonly Rect EmblemNextRect = new Rect(320f, 439f, 45f, 39f);

    private static ProfileRecord MyClan
    {
        // Null when there is no current player.
        get { return Player.Current?.Clan; }
    }

    private static bool HasClan
    {
        // A record whose Index is -1 counts as having no clan.
        get { return MyClan != null && MyClan.Index != -1; }
    }

    /// <summary>
    /// Clears all per-session state. Because lastMenu becomes null, the next SyncState always sees
    /// a change and rebuilds the tab, list and selection.
    /// </summary>
    public static void Reset()
    {
        lastMenu = null;
        currentList = null;
        pressedSelection = null;
        pressedEntry = null;
        selectedEntry = null;
        pressedDetailLines = null;
        selectedIndex = -1;
        lastInputFrame = -1;
        detailMaxScroll = 0f;
        listScroll.Reset();
        detailScroll.Reset();
        draggingList = draggingDetail = false;
    }

    /// <summary>
    /// Maps menu flags to a tab. SubMode 1 gives RankedMembers when a partner clan is set and
    /// Ranking otherwise. SubMode 0 with ShowDetail false and allowMulti true gives Search. Any
    /// SubMode other than 1 to 3 falls to the default branch.
    /// </summary>
    private static ClanTab GetTab(ActionMenu menu)
    {
        switch (menu.SubMode)
        {
            case 1:
                return menu.HasPartner ? ClanTab.RankedMembers : ClanTab.Ranking;
            case 2:
                return ClanTab.Shop;
            case 3:
                return ClanTab.Status;
            default:
                if (menu.ShowDetail)
                    return ClanTab.Members;
                return menu.allowMulti ? ClanTab.Search : ClanTab.Messages;
        }
    }

    /// <summary>
    /// Shop and Status return null without a clan, which makes EntryCount 0 and shows the join
    /// prompt. The default Messages tab reads the global ChatBubble.Messages.
    /// </summary>
    private static object GetListFor(ActionMenu menu)
    {
        switch (currentTab)
        {
            case ClanTab.Members:
                return menu.PrimaryList ?? menu.SecondaryList;
            case ClanTab.Search:
                return menu.entryList;
            case ClanTab.Ranking:
                return menu.PartyMembers;
            case ClanTab.RankedMembers:
                return menu.ActiveList;
            case ClanTab.Shop:
                return HasClan ? menu.SlotItems : null;
            case ClanTab.Status:
                return HasClan ? menu.BagItems : null;
            default:
                return ChatBubble.Messages;
        }
    }

    /// <summary>
    /// Only an Array or an ObjectList is counted. Null or any other object gives 0.
    /// </summary>
    private static int EntryCount
    {
        get
        {
            Array array = currentList as Array;
            if (array == null)
                return (currentList as ObjectList)?.GetCount() ?? 0;
            return array.Length;
        }
    }

    /// <summary>
    /// Returns null outside 0..EntryCount-1, so callers can pass -1 freely.
    /// </summary>
    private static object GetEntry(int index)
    {
        if (index < 0 || index >= EntryCount)
            return null;
        Array array = currentList as Array;
        if (array == null)
            return ((ObjectList)currentList).GetAt(index);
        return array.GetValue(index);
    }

    /// <summary>
    /// On SubMode 0 the menu's row index is the list index plus two, so list entry 3 becomes menu
    /// row 5. Other modes pass the index through unchanged.
    /// </summary>
    private static int ToMenuIndex(int index)
    {
        if (lastMenu.SubMode != 0)
            return index;
        return index + 2;
    }

    /// <summary>
    /// Entry count with the same shift, so 7 entries on SubMode 0 gives 9.
    /// </summary>
    private static int TotalRowCount
    {
        get { return ToMenuIndex(EntryCount); }
    }

    /// <summary>
    /// Also clears the menu's own selection so the two stay in step.
    /// </summary>
    private static void ClearSelection(ActionMenu menu)
    {
        selectedIndex = -1;
        selectedEntry = null;
        detailMaxScroll = 0f;
        detailScroll.Reset();
        menu.ClearSelection();
    }

    /// <summary>
    /// Runs first in both Draw and HandleInput. A new menu, tab or list reference causes a full
    /// reset of scroll, drag and selection. Otherwise only a selection whose entry moved is
    /// dropped.
    /// </summary>
    private static void SyncState(ActionMenu menu)
    {
        ClanTab tab = GetTab(menu);
        // Computed before lastMenu and currentTab are overwritten.
        bool changed = lastMenu != menu || currentTab != tab;
        lastMenu = menu;
        currentTab = tab;
        // GetListFor switches on currentTab, so it must come after the assignment above.
        object list = GetListFor(menu);
        if (changed || currentList != list)
        {
            currentList = list;
            listScroll.Reset();
            draggingList = draggingDetail = false;
            pressedEntry = null;
            ClearSelection(menu);
        }
        else if (selectedIndex >= 0 && selectedEntry != GetEntry(selectedIndex))
        {
            ClearSelection(menu);
        }
        // Cleared on every sync while this panel is driven.
        GameMain.SubMenu = null;
    }

    /// <summary>
    /// Null entries and Items without a Template are skipped, using the same test as DrawRow and
    /// keyboard navigation. Clan and member rows are passed to the menu with the shifted index.
    /// Shop items go to SelectItem. Messages and status items are selected here only.
    /// </summary>
    private static void SelectEntry(ActionMenu menu, int index)
    {
        object entry = GetEntry(index);
        if (entry == null || (entry is Item pending && pending.Template == null))
            return;
        selectedIndex = index;
        selectedEntry = entry;
        detailMaxScroll = 0f;
        detailScroll.Reset();
        menu.ClearSelection();
        if (entry is ProfileRecord || entry is DialogText)
        {
            menu.SetItemCountAndSelect(ToMenuIndex(index), TotalRowCount);
            return;
        }
        if (currentTab == ClanTab.Shop)
            menu.SelectItem(index, (Item)entry);
    }

    /// <summary>
    /// For example, a menu reporting 6 tabs still draws 4.
    /// </summary>
    private static int GetTabCount(ActionMenu menu)
    {
        return Mathf.Min(TabLabels.Length, menu.TabCount);
    }

    /// <summary>
    /// Splits 900 units evenly. With 4 tabs each slot is 225 wide and drawn 215 wide, so tab 2
    /// starts at x 485.
    /// </summary>
    private static Rect GetTabRect(int index, int count)
    {
        float width = 900f / count;
        return new Rect(35f + index * width, 83f, width - 10f, 44f);
    }

    /// <summary>
    /// The top is 230 on SubMode 0 and RankedMembers to leave room for the action button row at y
    /// 185, and 200 otherwise. The bottom is fixed at 463.
    /// </summary>
    private static Rect GetListRect(ActionMenu menu)
    {
        return Rect.MinMaxRect(49f, menu.SubMode == 0 || currentTab == ClanTab.RankedMembers ? 230f : 200f, 535f, 463f);
    }

    /// <summary>
    /// Row i sits at list.y + i*60 - offset. The 9 units cut from the width keep rows clear of the
    /// scrollbar at the right edge.
    /// </summary>
    private static Rect GetRowRect(Rect list, int index)
    {
        return new Rect(list.x, list.y + index * RowHeight - listScroll.Offset, list.width - 9f, 54f);
    }

    /// <summary>
    /// With 10 entries and a 233-tall list, the maximum is 600 - 233 = 367. It is 0 when everything
    /// fits.
    /// </summary>
    private static float GetMaxListScroll(Rect list)
    {
        return Mathf.Max(0f, EntryCount * RowHeight - list.height);
    }

    /// <summary>
    /// Shares 490 units across the buttons, treating count as at least 1. Three buttons get about
    /// 163 units each and are drawn about 155 wide.
    /// </summary>
    private static Rect GetActionRect(int index, int count)
    {
        float width = 490f / Mathf.Max(1, count);
        return new Rect(49f + index * width, 185f, width - 8f, 37f);
    }

    /// <summary>
    /// Two columns 164 units apart. With one or two buttons they share a single row at y 425. With
    /// more, rows start at 383 and step by 42, so button 2 of 4 lands at x 583, y 425.
    /// </summary>
    private static Rect GetDetailButtonRect(int index, int count)
    {
        return new Rect(583 + index % 2 * 164, count > 2 ? 383 + index / 2 * 42 : 425, 155f, 37f);
    }

    /// <summary>
    /// The text area ends at 460 with no buttons, at 416 for one row and at 374 for two rows,
    /// matching GetDetailButtonRect.
    /// </summary>
    private static Rect GetDetailTextRect(int buttonCount)
    {
        return Rect.MinMaxRect(587f, 254f, 900f, buttonCount == 0 ? 460 : buttonCount <= 2 ? 416 : 374);
    }

    /// <summary>
    /// Reuses the first slot of a two-slot action row.
    /// </summary>
    private static Rect BackToRankingRect
    {
        get { return GetActionRect(0, 2); }
    }

    /// <summary>
    /// Needs a clan and ClanRole 0, and applies only on the Members and Messages tabs.
    /// </summary>
    private static bool CanDisband
    {
        get { return MyClan != null && Player.Current.ClanRole == 0 && (currentTab == ClanTab.Members || currentTab == ClanTab.Messages); }
    }

    /// <summary>
    /// Adds one button after the detail-line buttons for one of three cases: disband, refresh on
    /// Search, or back to the clan list when a member list is shown without an own clan.
    /// </summary>
    private static bool HasExtraAction(ActionMenu menu)
    {
        return CanDisband || currentTab == ClanTab.Search || currentTab == ClanTab.Members && menu.PrimaryList != null && MyClan == null;
    }

    /// <summary>
    /// Detail-line buttons plus the optional extra one. Both Draw and the release handler use this
    /// count to lay out and hit-test the row.
    /// </summary>
    private static int GetActionCount(ActionMenu menu)
    {
        return (menu.DetailLines?.Length ?? 0) + (HasExtraAction(menu) ? 1 : 0);
    }

    /// <summary>
    /// Draws the border colour over the whole rect, then the fill one unit inside it with a radius
    /// one smaller.
    /// </summary>
    private static void DrawPanel(Rect rect, Color fill, Color border, float radius = 8f)
    {
        InterfaceRenderer.FillRoundedRect(rect, border, radius);
        InterfaceRenderer.FillRoundedRect(Rect.MinMaxRect(rect.x + 1f, rect.y + 1f, rect.xMax - 1f, rect.yMax - 1f), fill, radius - 1f);
    }

    /// <summary>
    /// Converts the virtual rect to screen space. Null text is drawn as empty. Unwrapped text is
    /// shortened to the screen width with an ellipsis.
    /// </summary>
    private static void DrawLabel(string text, Rect rect, int size = 15, bool bold = false, Color? color = null, TextAnchor anchor = TextAnchor.MiddleLeft, bool wrap = false)
    {
        GUIStyle style = LobbyHud.GetLabelStyle(size, bold, color, anchor);
        style.wordWrap = wrap;
        Rect screenRect = InterfaceRenderer.ToScreenRect(rect);
        text = text ?? "";
        if (!wrap)
            text = Ellipsize(text, screenRect.width, style);
        GUI.Label(screenRect, text, style);
    }

    /// <summary>
    /// Line breaks become spaces first. Text that fits is returned as is. Otherwise a binary search
    /// finds the longest prefix that still fits with "…" appended.
    /// </summary>
    private static string Ellipsize(string text, float maxWidth, GUIStyle style)
    {
        text = text.Replace('\r', ' ').Replace('\n', ' ');
        if (style.CalcSize(new GUIContent(text)).x <= maxWidth)
            return text;
        int low = 0;
        int high = text.Length;
        while (low < high)
        {
            // Rounding mid up guarantees progress when low = mid, and the loop ends with low ==
            // high at the longest fitting prefix.
            int mid = (low + high + 1) / 2;
            if (style.CalcSize(new GUIContent(text.Substring(0, mid) + "…")).x <= maxWidth)
                low = mid;
            else
                high = mid - 1;
        }
        // Keeps a surrogate pair whole by dropping a trailing high surrogate.
        if (low > 0 && char.IsHighSurrogate(text[low - 1]))
            low--;
        // If not even one character fits, the result is the ellipsis alone.
        return text.Substring(0, low).TrimEnd() + "…";
    }

    private static void DrawButton(string label, Rect rect, bool selected = false, bool enabled = true)
    {
        DrawPanel(rect, selected ? SelectedColor : ButtonColor, selected ? AccentColor : BorderColor, 8f);
        // Disabled buttons get a dimmed muted colour, selected ones the accent, and others null so
        // the style's own colour applies. The enabled flag only changes colour here.
        Color? color = !enabled ? (Color?)(MutedColor * 0.75f) : selected ? AccentColor : (Color?)null;
        DrawLabel(label, rect, 14, true, color, TextAnchor.MiddleCenter, false);
    }

    /// <summary>
    /// Index 0 is drawn by LobbyHud. Other icons load once into the cache. A failed load is retried
    /// on the next call and draws nothing meanwhile.
    /// </summary>
    private static void DrawShortcutIcon(int index, Rect rect)
    {
        if (index == 0)
        {
            LobbyHud.DrawClanShortcut(InterfaceRenderer.ToScreenRect(rect));
            return;
        }
        if (ShortcutTextures[index] == null)
            ShortcutTextures[index] = AssetLoader.Load<Texture2D>("res/gui/lobby-hud/shortcuts/" + ShortcutIcons[index]);
        if (ShortcutTextures[index] != null)
            GUI.DrawTexture(InterfaceRenderer.ToScreenRect(rect), ShortcutTextures[index], ScaleMode.ScaleToFit, true);
    }

    /// <summary>
    /// A positive Kind draws a sprite. A negative Kind within the palette draws a colour bar from
    /// entry -Kind. Zero or an out-of-range value falls back to the default clan icon.
    /// </summary>
    private static void DrawClanIcon(GuiPainter painter, ProfileRecord clan, Rect rect)
    {
        if (clan != null && clan.Kind > 0)
        {
            ItemRenderer.DrawSprite(painter, clan.Kind, rect, false);
            return;
        }
        if (clan != null && clan.Kind < 0 && -clan.Kind < PagedItemPanel.ColorPalette.Length)
        {
            int rgb = PagedItemPanel.ColorPalette[-clan.Kind];
            // Unpacks a 0xRRGGBB int, so 0x336699 gives bytes 0x33, 0x66 and 0x99 with full alpha.
            Color32 color = new Color32((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 255);
            DrawPanel(new Rect(rect.x + 4f, rect.center.y - 7f, rect.width - 8f, 14f), color, MutedColor, 4f);
            return;
        }
        DrawShortcutIcon(0, rect);
    }

    /// <summary>
    /// The coin amount is drawn in the highlight colour and any other icon in the accent colour.
    /// </summary>
    private static void DrawCurrency(string icon, int amount, Rect rect)
    {
        LobbyHud.DrawButton(icon, new Rect(rect.x, rect.center.y - 9f, 20f, 18f), false, 1f);
        DrawLabel(FormatUtils.FormatMilliseconds(amount), new Rect(rect.x + 25f, rect.y, rect.width - 25f, rect.height), 14, true, icon == "coin" ? HighlightColor : AccentColor, TextAnchor.MiddleLeft, false);
    }

    /// <summary>
    /// Type 1 uses the leader string. Every other type goes through DialogText.LabelFor.
    /// </summary>
    private static string GetMemberRole(DialogText member)
    {
        if (member.Type != 1)
            return DialogText.LabelFor(member.Type);
        return Strings.LeaderRole();
    }

    /// <summary>
    /// A positive Weight is appended as a plus level, so Weight 3 gives "Title +3".
    /// </summary>
    private static string GetItemName(Item item)
    {
        return item.Template.Title + (item.Weight > 0 ? " +" + item.Weight.ToString() : "");
    }

    private static string GetTabTitle()
    {
        switch (currentTab)
        {
            case ClanTab.Members:
            case ClanTab.RankedMembers:
                return "Thành viên";
            case ClanTab.Search:
                return "Tìm biệt đội";
            case ClanTab.Ranking:
                return "Bảng xếp hạng";
            case ClanTab.Shop:
                return "Vật phẩm biệt đội";
            case ClanTab.Status:
                return "Vật phẩm đang dùng";
            default:
                return "Tin nhắn biệt đội";
        }
    }

    /// <summary>
    /// Search has two fixed labels, and Members without a clan has one. On Messages, only index 0
    /// of a two-line menu gets the compose label. With an own clan, index 0 is messages. With 2
    /// lines, index 1 is leave. With 4 lines, 1 is leave, 2 is slogan and 3 is emblem. With 3
    /// lines, 1 is slogan and 2 is emblem.
    /// </summary>
    private static string GetActionLabel(ActionMenu menu, int index)
    {
        if (currentTab == ClanTab.Search)
            return index != 0 ? "Tạo biệt đội" : "Tìm theo tên";
        if (currentTab == ClanTab.Members && MyClan == null)
            return "Xin gia nhập";
        if (currentTab == ClanTab.Messages)
            return menu.DetailLines.Length != 2 || index != 0 ? "Thành viên" : "Soạn tin";
        if (index == 0)
            return "Tin nhắn";
        if (menu.DetailLines.Length == 2 || menu.DetailLines.Length == 4 && index == 1)
            return "Rời đội";
        if (index != menu.DetailLines.Length - 1)
            return "Đổi khẩu hiệu";
        return "Đổi biểu tượng";
    }

    /// <summary>
    /// Chooses the icon, title, subtitle and right-hand info by entry type. Null entries and Items
    /// without a Template draw nothing and leave a blank slot.
    /// </summary>
    private static void DrawRow(GuiPainter painter, object entry, int index, Rect rect)
    {
        if (entry == null || (entry is Item pending && pending.Template == null))
            return;
        bool selected = index == selectedIndex;
        DrawPanel(rect, selected ? SelectedColor : ButtonColor, selected ? AccentColor : BorderColor, 7f);
        Rect iconRect = new Rect(rect.x + 10f, rect.y + 8f, 39f, 38f);
        string title, subtitle;
        string info = "";
        if (entry is ProfileRecord clan)
        {
            DrawClanIcon(painter, clan, iconRect);
            title = clan.Name;
            subtitle = string.IsNullOrWhiteSpace(clan.Icon) ? "Chưa có khẩu hiệu" : clan.Icon;
            // The Ranking tab shows Rarity as rank and Slot as level. Other tabs show Cost out of
            // Weight as a headcount.
            info = currentTab == ClanTab.Ranking
                ? "#" + clan.Rarity.ToString() + "  ·  Cấp " + clan.Slot.ToString()
                : clan.Cost.ToString() + "/" + clan.Weight.ToString() + " người";
        }
        else if (entry is DialogText member)
        {
            AvatarManager.DrawAvatarById(member.Id, member.Level, InterfaceRenderer.ToScreenRect(iconRect));
            title = member.Title;
            subtitle = GetMemberRole(member) + (string.IsNullOrEmpty(member.Body) ? "" : "  ·  " + member.Body);
            info = member.Cost.ToString() + " điểm";
        }
        else if (entry is ChatBubble message)
        {
            AvatarManager.DrawAvatarById(message.Time, message.Color, InterfaceRenderer.ToScreenRect(iconRect));
            title = message.Sender;
            subtitle = message.Kind == 2 ? "Xin gia nhập biệt đội"
                : message.Kind == 1 ? "Yêu cầu hỗ trợ"
                : message.Lines != null && message.Lines.Length != 0 ? message.Lines[0] : "";
            if (message.Kind == 2)
                info = "Đơn gia nhập";
        }
        else
        {
            // Any entry that is not one of the three types above is treated as an Item.
            Item item = (Item)entry;
            ItemRenderer.DrawItem(painter, item, iconRect, false, true);
            title = GetItemName(item);
            subtitle = "Yêu cầu cấp " + item.Template.Stack.ToString();
            if (currentTab == ClanTab.Shop)
            {
                if (item.Ammo > 0)
                    DrawCurrency("coin", item.Ammo, new Rect(rect.xMax - 128f, rect.y + 5f, 122f, 21f));
                if (item.MaxAmmo > 0)
                    DrawCurrency("gem", item.MaxAmmo, new Rect(rect.xMax - 128f, rect.y + 28f, 122f, 21f));
            }
            else
            {
                info = "Đang dùng";
            }
        }
        // Text narrows when the right side holds info or shop prices. A 507-wide row gives 309
        // units instead of 437.
        float textWidth = rect.width - (info.Length > 0 || currentTab == ClanTab.Shop ? 198 : 70);
        DrawLabel(title, new Rect(rect.x + 59f, rect.y + 5f, textWidth, 24f), 16, true, null, TextAnchor.MiddleLeft, false);
        DrawLabel(subtitle, new Rect(rect.x + 59f, rect.y + 28f, textWidth, 20f), 13, false, MutedColor, TextAnchor.MiddleLeft, false);
        DrawLabel(info, new Rect(rect.xMax - 139f, rect.y, 126f, rect.height), 13, true, HighlightColor, TextAnchor.MiddleRight, false);
    }

    /// <summary>
    /// True only for a Kind 2 message with exactly two Extra values, while the player has a clan
    /// with ClanRole 0.
    /// </summary>
    private static bool IsPendingJoinRequest(ChatBubble message)
    {
        if (message.Kind == 2 && message.Extra?.Length == 2 && MyClan != null)
            return Player.Current.ClanRole == 0;
        return false;
    }

    private static bool IsOwnClan(ProfileRecord clan)
    {
        return MyClan != null && clan.Index == MyClan.Index;
    }

    /// <summary>
    /// Pending join requests get two buttons with ids 0 and 1, and OnDetailButton treats id 0 as
    /// accept. Otherwise the MenuButtons in menu.SelectedEntries are copied, except ActionId 8000.
    /// Nothing is returned without a selection.
    /// </summary>
    private static List<MenuButton> GetDetailButtons(ActionMenu menu)
    {
        List<MenuButton> buttons = new List<MenuButton>(4);
        if (selectedEntry is ChatBubble message && IsPendingJoinRequest(message))
        {
            buttons.Add(new MenuButton("Chấp nhận", (IActionHandler)null, 0, (object)null));
            buttons.Add(new MenuButton("Từ chối", (IActionHandler)null, 1, (object)null));
        }
        else if (selectedEntry != null && menu.SelectedEntries != null)
        {
            for (int i = 0; i < menu.SelectedEntries.GetCount(); i++)
            {
                if (menu.SelectedEntries.GetAt(i) is MenuButton button && button.ActionId != 8000)
                    buttons.Add(button);
            }
        }
        return buttons;
    }

    /// <summary>
    /// Known action ids get local labels. Any other id keeps the button's own label.
    /// </summary>
    private static string GetButtonLabel(MenuButton button)
    {
        switch (button.ActionId)
        {
            case 4001:
                return "Xem thành viên";
            case 4004:
                return "Xin gia nhập";
            case 5001:
                return "Chuyển đội trưởng";
            case 5002:
                return "Phong đội phó";
            case 5003:
                return "Bỏ quyền đội phó";
            case 5004:
                return "Mời ra khỏi đội";
            case 6000:
                return "Mua bằng vàng";
            case 6001:
                return "Mua bằng kim cương";
            default:
                return button.Label;
        }
    }

    /// <summary>
    /// Besides drawing, this sets detailMaxScroll for HandleInput. With no selection it shows an
    /// overview of a clan, or a placeholder when there is none.
    /// </summary>
    private static void DrawDetail(GuiPainter painter, ActionMenu menu, List<MenuButton> buttons)
    {
        DrawLabel(selectedEntry == null ? "TỔNG QUAN" : "CHI TIẾT", new Rect(586f, 151f, 310f, 23f), 13, true, AccentColor, TextAnchor.MiddleLeft, false);
        Rect iconRect = new Rect(587f, 187f, 53f, 53f);
        List<string> lines = new List<string>();
        string title, subtitle;
        ProfileRecord clan = selectedEntry as ProfileRecord;
        if (selectedEntry == null)
            clan = currentTab == ClanTab.RankedMembers || currentTab == ClanTab.Members && menu.PrimaryList != null ? menu.CurrentPartner : MyClan;
        if (clan != null)
        {
            DrawClanIcon(painter, clan, iconRect);
            title = clan.Name;
            // A selected entry on Ranking shows rank and level. Otherwise a positive Slot shows
            // level with Tier as a percentage, and Slot 0 shows a generic profile subtitle.
            subtitle = currentTab == ClanTab.Ranking && selectedEntry != null
                ? "Hạng " + clan.Rarity.ToString() + "  ·  Cấp " + clan.Slot.ToString()
                : clan.Slot > 0 ? "Cấp " + clan.Slot.ToString() + "  ·  " + clan.Tier.ToString() + "% kinh nghiệm" : "Hồ sơ biệt đội";
            if (!string.IsNullOrWhiteSpace(clan.Icon))
                lines.Add(clan.Icon);
            if (!string.IsNullOrWhiteSpace(clan.Description))
                lines.Add("Đội trưởng  •  " + clan.Description);
            lines.Add("Thành viên  •  " + clan.Cost.ToString() + "/" + clan.Weight.ToString());
            if (!string.IsNullOrWhiteSpace(clan.Title))
                lines.Add("Lực chiến  •  " + clan.Title);
            if (clan.Group > 0)
                lines.Add("Thành lập  •  " + FormatUtils.FormatDate(clan.Group));
        }
        else if (selectedEntry is DialogText member)
        {
            AvatarManager.DrawAvatarById(member.Id, member.Level, InterfaceRenderer.ToScreenRect(iconRect));
            title = member.Title;
            subtitle = GetMemberRole(member);
            if (!string.IsNullOrWhiteSpace(member.Body))
                lines.Add("Lực chiến  •  " + member.Body);
            lines.Add("Điểm biệt đội  •  " + member.Cost.ToString());
            if (!string.IsNullOrWhiteSpace(member.Note))
                lines.Add("Ngày tham gia  •  " + member.Note);
        }
        else if (selectedEntry is ChatBubble message)
        {
            AvatarManager.DrawAvatarById(message.Time, message.Color, InterfaceRenderer.ToScreenRect(iconRect));
            title = message.Sender;
            subtitle = message.Kind == 2 ? "Đơn xin gia nhập" : message.Kind == 1 ? "Yêu cầu hỗ trợ" : "Tin nhắn";
            if (message.Kind == 2)
                lines.Add("Người chơi này muốn tham gia biệt đội.");
            if (message.Kind == 1 && message.MaxReads > 0)
                lines.Add("Đã nhận  •  " + message.ReadCount.ToString() + "/" + message.MaxReads.ToString());
            if (message.Lines != null)
                lines.AddRange(message.Lines);
        }
        else if (selectedEntry is Item item)
        {
            ItemRenderer.DrawItem(painter, item, iconRect, false, true);
            title = GetItemName(item);
            subtitle = currentTab == ClanTab.Status ? "Đang hỗ trợ biệt đội" : "Vật phẩm trong cửa hàng đội";
            lines.AddRange(ItemHelper.BuildTooltipLines(item, false));
            if (!string.IsNullOrWhiteSpace(item.Template.Description))
                lines.Add(item.Template.Description);
            if (currentTab == ClanTab.Shop && item.Ammo > 0)
                lines.Add("Giá vàng  •  " + FormatUtils.FormatMilliseconds(item.Ammo));
            if (currentTab == ClanTab.Shop && item.MaxAmmo > 0)
                lines.Add("Giá kim cương  •  " + FormatUtils.FormatMilliseconds(item.MaxAmmo));
        }
        else
        {
            DrawShortcutIcon(menu.SubMode, iconRect);
            title = menu.SubMode == 0 ? "Chưa tham gia đội" : GetTabTitle();
            subtitle = "BIỆT ĐỘI";
            lines.Add(currentTab == ClanTab.Search
                ? "Tìm theo tên để xem đội trưởng, quân số và gửi đơn gia nhập. Bạn cũng có thể tạo biệt đội riêng."
                : currentTab == ClanTab.Ranking
                    ? "Chọn một biệt đội để xem hồ sơ và danh sách thành viên."
                    : "Bạn cần tham gia biệt đội để sử dụng tính năng này.");
        }
        DrawLabel(title, new Rect(652f, 183f, 254f, 36f), 19, true, null, TextAnchor.MiddleLeft, true);
        DrawLabel(subtitle, new Rect(652f, 221f, 254f, 20f), 13, true, HighlightColor, TextAnchor.MiddleLeft, false);
        Rect textRect = GetDetailTextRect(buttons.Count);
        // The "pick an item" hint is added only to a clan overview when the list has entries.
        if (selectedEntry == null && clan != null && EntryCount > 0)
            lines.Add("Chọn một mục trong danh sách để xem chi tiết.");
        List<float> heights = new List<float>(lines.Count);
        float totalHeight = 0f;
        GUIStyle style = LobbyHud.GetLabelStyle(15, false, MutedColor, TextAnchor.MiddleLeft);
        style.wordWrap = true;
        foreach (string line in lines)
        {
            // Heights are measured at screen scale and divided back into virtual units, with 10
            // units of padding and a minimum of 25. Text measuring 40 units tall takes 50.
            float scale = InterfaceRenderer.GuiScale * GuiPainter.uiScale;
            float height = Mathf.Max(25f, style.CalcHeight(new GUIContent(line ?? ""), (textRect.width - 9f) * scale) / scale + 10f);
            heights.Add(height);
            totalHeight += height;
        }
        // For example, 300 units of lines in a 206-tall area give a maximum scroll of 94.
        detailMaxScroll = Mathf.Max(0f, totalHeight - textRect.height);
        // Content can shrink between frames, so the offset is re-clamped before drawing.
        detailScroll.ClampOffset(detailMaxScroll);
        ItemRenderer.BeginClipRect(textRect);
        try
        {
            float y = textRect.y - detailScroll.Offset;
            for (int i = 0; i < lines.Count; i++)
            {
                // Each line is drawn 4 units shorter than its slot, and lines wholly outside the
                // clip are skipped.
                Rect lineRect = new Rect(textRect.x, y, textRect.width - 9f, heights[i] - 4f);
                if (lineRect.Overlaps(textRect))
                    DrawLabel(lines[i], lineRect, 15, false, MutedColor, TextAnchor.MiddleLeft, true);
                y += heights[i];
            }
        }
        finally
        {
            ItemRenderer.EndClipRect();
        }
        DrawScrollbar(textRect, detailScroll.Offset, detailMaxScroll);
        for (int i = 0; i < buttons.Count; i++)
            DrawButton(GetButtonLabel(buttons[i]), GetDetailButtonRect(i, buttons.Count), i == 0, true);
    }

    /// <summary>
    /// The thumb height is proportional to the visible share, with a minimum of 17. A 233-tall rect
    /// with max 367 gives 233*233/600 ≈ 90, and offset/max places it along the remaining 143 units.
    /// </summary>
    private static void DrawScrollbar(Rect rect, float offset, float maxScroll)
    {
        if (maxScroll <= 0f)
            return;
        float thumbHeight = Mathf.Max(17f, rect.height * rect.height / (rect.height + maxScroll));
        InterfaceRenderer.FillRect(new Rect(rect.xMax - 4f, rect.y, 3f, rect.height), BorderColor);
        InterfaceRenderer.FillRect(new Rect(rect.xMax - 4f, rect.y + offset / maxScroll * (rect.height - thumbHeight), 3f, thumbHeight), AccentColor);
    }

    /// <summary>
    /// Messages distinguishes a one-member clan from an empty inbox. Search prefers the menu's
    /// status text. Shop and Ranking tell a list still loading (null) from an empty one.
    /// </summary>
    private static string GetEmptyText(ActionMenu menu)
    {
        switch (currentTab)
        {
            case ClanTab.Messages:
                if (menu.SecondaryList?.GetCount() == 1)
                    return "Đội hiện có một thành viên. Chọn một người chơi ở sảnh để mời vào đội.";
                return "Chưa có tin nhắn hoặc đơn xin gia nhập.";
            case ClanTab.Search:
                if (!string.IsNullOrWhiteSpace(menu.StatusText))
                    return menu.StatusText;
                return "Chưa tìm thấy biệt đội.";
            case ClanTab.Ranking:
                if (currentList != null)
                    return "Chưa có đội trên bảng xếp hạng.";
                return "Đang tải bảng xếp hạng…";
            case ClanTab.Shop:
                if (HasClan)
                    return currentList != null ? "Trang này chưa có vật phẩm." : "Đang tải cửa hàng…";
                return "Tham gia biệt đội để mở cửa hàng.";
            case ClanTab.Status:
                if (HasClan)
                    return "Chưa có vật phẩm hỗ trợ đang dùng.";
                return "Tham gia biệt đội để xem vật phẩm hỗ trợ.";
            default:
                return "Chưa có dữ liệu thành viên.";
        }
    }

    /// <summary>
    /// The order matters. SyncState runs before anything reads currentTab. The list offset is
    /// clamped before rows are placed. DrawDetail runs after the list and refreshes
    /// detailMaxScroll. The emblem picker comes last so it covers the rest.
    /// </summary>
    public static void Draw(GuiPainter painter, ActionMenu menu)
    {
        InterfaceRenderer.BeginFrame(painter);
        InterfaceRenderer.UpdateScale(UiScale);
        SyncState(menu);
        InterfaceRenderer.DrawScreenDim();
        ItemRenderer.DrawBox(FrameRect, 0, 14);
        InterfaceRenderer.FillRoundedRect(new Rect(24f, 19f, 912f, 502f), BackgroundColor, 11f);
        DrawShortcutIcon(0, new Rect(39f, 27f, 43f, 43f));
        DrawLabel("Biệt đội", new Rect(94f, 24f, 340f, 31f), 26, true, null, TextAnchor.MiddleLeft, false);
        DrawLabel(MyClan?.Name ?? "Trung tâm biệt đội", new Rect(95f, 54f, 600f, 20f), 13, false, MutedColor, TextAnchor.MiddleLeft, false);
        DrawPanel(CloseRect, ButtonColor, BorderColor, 8f);
        DrawLabel("×", CloseRect, 23, true, null, TextAnchor.MiddleCenter, false);

        int tabCount = GetTabCount(menu);
        for (int i = 0; i < tabCount; i++)
        {
            Rect tabRect = GetTabRect(i, tabCount);
            bool active = menu.SubMode == i;
            DrawPanel(tabRect, active ? SelectedColor : ButtonColor, active ? AccentColor : BorderColor, 8f);
            DrawShortcutIcon(i, new Rect(tabRect.x + 13f, tabRect.y + 9f, 27f, 26f));
            DrawLabel(TabLabels[i], new Rect(tabRect.x + 48f, tabRect.y, tabRect.width - 57f, tabRect.height), 16, true, active ? AccentColor : (Color?)null, TextAnchor.MiddleLeft, false);
        }

        DrawPanel(ListPanelRect, BackgroundColor, BorderColor, 8f);
        DrawPanel(DetailPanelRect, BackgroundColor, BorderColor, 8f);
        DrawLabel(GetTabTitle(), new Rect(49f, 150f, 348f, 29f), 18, true, null, TextAnchor.MiddleLeft, false);
        DrawLabel(EntryCount.ToString() + " mục", new Rect(416f, 150f, 119f, 29f), 13, true, MutedColor, TextAnchor.MiddleRight, false);

        // The action button row exists only on SubMode 0. Detail-line buttons come first, and the
        // optional extra button takes the last slot.
        if (menu.SubMode == 0)
        {
            int lineCount = menu.DetailLines?.Length ?? 0;
            int actionCount = GetActionCount(menu);
            for (int i = 0; i < lineCount; i++)
                DrawButton(GetActionLabel(menu, i), GetActionRect(i, actionCount), i == 0, true);
            if (HasExtraAction(menu))
                DrawButton(CanDisband ? "Giải tán đội" : currentTab == ClanTab.Search ? "Làm mới" : "‹  Về danh sách đội", GetActionRect(lineCount, actionCount), false, true);
        }
        if (currentTab == ClanTab.RankedMembers)
            DrawButton("‹  Về bảng xếp hạng", BackToRankingRect, false, true);

        Rect listRect = GetListRect(menu);
        // The entry count can drop between frames, so the offset is clamped every draw.
        listScroll.ClampOffset(GetMaxListScroll(listRect));
        if (EntryCount == 0)
        {
            DrawShortcutIcon(menu.SubMode, new Rect(listRect.center.x - 24f, listRect.center.y - 61f, 48f, 47f));
            DrawLabel(GetEmptyText(menu), new Rect(listRect.x + 29f, listRect.center.y - 7f, listRect.width - 58f, 76f), 16, false, MutedColor, TextAnchor.UpperCenter, true);
        }
        ItemRenderer.BeginClipRect(listRect);
        try
        {
            // Starts at the first visible row, so offset 130 begins at row 2, and stops at the
            // first row whose top is below the list.
            for (int i = Mathf.FloorToInt(listScroll.Offset / RowHeight); i < EntryCount; i++)
            {
                Rect rowRect = GetRowRect(listRect, i);
                if (rowRect.y >= listRect.yMax)
                    break;
                DrawRow(painter, GetEntry(i), i, rowRect);
            }
        }
        finally
        {
            ItemRenderer.EndClipRect();
        }
        DrawScrollbar(listRect, listScroll.Offset, GetMaxListScroll(listRect));
        DrawDetail(painter, menu, GetDetailButtons(menu));

        // Page arrows appear only in the shop with a clan and more than one page. Otherwise a
        // scroll hint appears when either area can scroll.
        if (currentTab == ClanTab.Shop && HasClan && menu.MaxLevel > 1)
        {
            DrawButton("‹", PrevPageRect, false, menu.CurrentIndex2 > 0);
            DrawLabel(menu.PageLabel, new Rect(97f, 490f, 91f, 30f), 14, true, MutedColor, TextAnchor.MiddleCenter, false);
            DrawButton("›", NextPageRect, false, menu.CurrentIndex2 + 1 < menu.MaxLevel);
        }
        else if (GetMaxListScroll(listRect) > 0f || detailMaxScroll > 0f)
        {
            DrawLabel("Lăn chuột, kéo hoặc dùng ↑ ↓", new Rect(51f, 487f, 440f, 31f), 13, false, MutedColor, TextAnchor.MiddleLeft, false);
        }

        // Currency comes from the Navigator player when one is set, else the current player.
        Player player = GameBootstrap2.Navigator ?? Player.Current;
        if (player != null)
        {
            DrawCurrency("coin", player.Gold, new Rect(589f, 488f, 151f, 30f));
            DrawCurrency("gem", player.Gems, new Rect(751f, 488f, 151f, 30f));
        }
        if (menu.activeDialog?.isScrolling ?? false)
            DrawEmblemPicker(painter, menu.activeDialog);
    }

    private static Rect GetEmblemRect(int index, int count)
    {
        // Four columns 166 apart. Row height is 310 divided by the row count, capped at 94. 10
        // emblems make 3 rows and hit the cap, while 20 make 5 rows of 62.
        int rows = Mathf.Max(1, Mathf.CeilToInt(count / 4f));
        float height = Mathf.Min(94f, 310f / rows);
        return new Rect(151 + index % 4 * 166, 117f + index / 4 * height, 158f, height - 8f);
    }

    private static void DrawEmblemPicker(GuiPainter painter, PagedItemPanel picker)
    {
        InterfaceRenderer.DrawScreenDim();
        ItemRenderer.DrawBox(new Rect(130f, 49f, 700f, 446f), 0, 14);
        DrawPanel(new Rect(141f, 60f, 678f, 424f), BackgroundColor, BorderColor, 10f);
        DrawLabel("Chọn biểu tượng biệt đội", new Rect(158f, 65f, 590f, 36f), 22, true, null, TextAnchor.MiddleLeft, false);
        DrawButton("×", EmblemCloseRect, false, true);
        int count = ClanEmblem.ClanImages.GetCount();
        for (int i = 0; i < count; i++)
        {
            ClanEmblem emblem = (ClanEmblem)ClanEmblem.ClanImages.GetAt(i);
            Rect rect = GetEmblemRect(i, count);
            bool highlighted = picker.HighlightIndex == i;
            DrawPanel(rect, highlighted ? SelectedColor : ButtonColor, highlighted ? AccentColor : BorderColor, 8f);
            Rect iconRect = new Rect(rect.x + 10f, rect.y + 7f, 37f, rect.height - 14f);
            if (emblem.ClanId >= 0)
            {
                ItemRenderer.DrawSprite(painter, emblem.ClanId, iconRect, false);
            }
            else
            {
                // The palette index is clamped, so out-of-range values reuse the first or last
                // colour.
                int rgb = PagedItemPanel.ColorPalette[Mathf.Clamp(-emblem.ClanId, 0, PagedItemPanel.ColorPalette.Length - 1)];
                DrawPanel(new Rect(iconRect.x, iconRect.center.y - 7f, 34f, 14f), new Color32((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 255), MutedColor, 3f);
            }
            string name = emblem.ClanName ?? "Biểu tượng " + (i + 1).ToString();
            DrawLabel(name, new Rect(rect.x + 54f, rect.y + 4f, 97f, (rect.height - 8f) / 2f), 13, true, highlighted ? AccentColor : (Color?)null, TextAnchor.MiddleLeft, false);
            DrawLabel(emblem.Mark > 0 ? FormatUtils.FormatMilliseconds(emblem.Mark) + " vàng"
                    : emblem.Rank > 0 ? FormatUtils.FormatMilliseconds(emblem.Rank) + " KC" : "Miễn phí",
                new Rect(rect.x + 54f, rect.center.y, 97f, (rect.height - 8f) / 2f), 12, false, HighlightColor, TextAnchor.MiddleLeft, false);
        }
        DrawButton("‹", EmblemPrevRect, false, PagedItemPanel.pageCount > 1);
        // The page shown is one-based, and the total never displays below 1.
        DrawLabel((PagedItemPanel.currentPage + 1).ToString() + " / " + Mathf.Max(1, (int)PagedItemPanel.pageCount).ToString(), new Rect(202f, 439f, 112f, 39f), 15, true, MutedColor, TextAnchor.MiddleCenter, false);
        DrawButton("›", EmblemNextRect, false, PagedItemPanel.pageCount > 1);
        // Confirm looks enabled only while the highlight points at an existing emblem.
        DrawButton("Chọn biểu tượng", EmblemConfirmRect, true, picker.HighlightIndex >= 0 && picker.HighlightIndex < count);
        if (count == 0)
            DrawLabel("Chưa có biểu tượng", new Rect(151f, 200f, 658f, 100f), 18, false, MutedColor, TextAnchor.MiddleCenter, false);
    }

    /// <summary>
    /// Performs one action per call in priority order: close, previous page, next page, confirm,
    /// and otherwise highlight by tap or keys. Key hold and layout are reset afterwards in every
    /// case.
    /// </summary>
    private static void HandleEmblemInput(PagedItemPanel picker)
    {
        if (GameMain.KeyPressed[13] || Input.GetKeyDown(KeyCode.Escape) || InterfaceRenderer.IsDraggingWithin(EmblemCloseRect))
        {
            picker.ClearScroller();
        }
        else if (InterfaceRenderer.IsDraggingWithin(EmblemPrevRect))
        {
            picker.ChangePageBy(-1);
        }
        else if (InterfaceRenderer.IsDraggingWithin(EmblemNextRect))
        {
            picker.ChangePageBy(1);
        }
        else if (InterfaceRenderer.IsDraggingWithin(EmblemConfirmRect) || GameMain.KeyPressed[5] || GameMain.KeyPressed[12])
        {
            picker.perform(1, null);
        }
        else
        {
            int count = ClanEmblem.ClanImages.GetCount();
            for (int i = 0; i < count; i++)
            {
                if (InterfaceRenderer.IsDraggingWithin(GetEmblemRect(i, count)))
                    picker.HighlightIndex = i;
            }
            // Keys 2 and 8 move by one row of the four-column grid (±4). Keys 4 and 6 move by one
            // (±1).
            int step = GameMain.KeyPressed[2] ? -4 : GameMain.KeyPressed[8] ? 4 : GameMain.KeyPressed[4] ? -1 : GameMain.KeyPressed[6] ? 1 : 0;
            if (step != 0 && count > 0)
                picker.HighlightIndex = Mathf.Clamp(picker.HighlightIndex + step, 0, count - 1);
        }
        GameMain.ClearKeyHold();
        ItemRenderer.ResetLayout();
    }

    /// <summary>
    /// Does nothing if the entry at selectedIndex is no longer the selected object. Messages go to
    /// TryOpenSelection with an accept flag for button id 0. Shop items go to ConfirmItemSelection
    /// and keep the selection. Other buttons execute, and every path except the shop clears the
    /// selection.
    /// </summary>
    private static void OnDetailButton(ActionMenu menu, MenuButton button)
    {
        if (selectedEntry != GetEntry(selectedIndex))
            return;
        if (selectedEntry is ChatBubble message)
        {
            menu.TryOpenSelection(ToMenuIndex(selectedIndex), message, button.ActionId == 0);
        }
        else
        {
            if (currentTab == ClanTab.Shop)
            {
                menu.ConfirmItemSelection(button, selectedIndex, (Item)selectedEntry);
                return;
            }
            button.Execute();
            if (currentTab == ClanTab.Ranking && button.ActionId == 4001)
            {
                // After 4001 on a Ranking row for the player's own clan, the menu's party is also
                // set to that clan.
                if (selectedEntry is ProfileRecord clan && IsOwnClan(clan))
                    menu.SetParty(clan);
            }
        }
        ClearSelection(menu);
    }

    /// <summary>
    /// Indices below the detail-line count select menu row 0 and then that detail row. The extra
    /// slot disbands, refreshes Search, or leaves the viewed member list for home. The selection is
    /// cleared afterwards.
    /// </summary>
    private static void OnActionButton(ActionMenu menu, int index)
    {
        int lineCount = menu.DetailLines?.Length ?? 0;
        if (index < lineCount)
        {
            menu.SetItemCountAndSelect(0, TotalRowCount);
            menu.SelectDetailRow(index);
        }
        else if (CanDisband)
        {
            // The yes button carries action 1203 and the clan index. The no button carries 1026.
            GameMain.ShowConfirm("Giải tán biệt đội sẽ xoá đội và toàn bộ buff đang dùng. Bạn có chắc chắn?",
                new MenuButton(Strings.Yes(), menu, 1203, MyClan.Index),
                new MenuButton(Strings.No(), menu, 1026, null));
        }
        else if (currentTab == ClanTab.Search)
        {
            menu.SetItemCountAndSelect(1, TotalRowCount);
        }
        else
        {
            menu.PrimaryList = null;
            menu.ResetToHome();
        }
        ClearSelection(menu);
    }

    /// <summary>
    /// The index comes from y alone. An entry is returned only if the point lies inside the list
    /// and the row's drawn 54-unit part. With offset 0 and the list top at 230, y 287 maps to row 0
    /// but lands in the gap after 284, so the result is null.
    /// </summary>
    private static object HitTestRow(Rect list, Vector2 point, out int index)
    {
        index = Mathf.FloorToInt((point.y - list.y + listScroll.Offset) / RowHeight);
        if (!list.Contains(point) || !GetRowRect(list, index).Contains(point))
            return null;
        return GetEntry(index);
    }

    /// <summary>
    /// Input.mousePosition counts y from the bottom, so y is flipped with Screen.height. Then
    /// uiScale, offset and GuiScale are removed to get virtual units, as used for wheel and key
    /// hover tests.
    /// </summary>
    private static Vector2 GetMousePosition()
    {
        Vector3 mouse = Input.mousePosition;
        float scale = GuiPainter.uiScale;
        return new Vector2((mouse.x / scale - InterfaceRenderer.GuiOffsetX) / InterfaceRenderer.GuiScale,
            ((Screen.height - mouse.y) / scale - InterfaceRenderer.GuiOffsetY) / InterfaceRenderer.GuiScale);
    }

    /// <summary>
    /// Runs in this order: sync, the emblem overlay handled exclusively, a blocked state while a
    /// dialog, toast or scene is up, close, tabs, back to ranking, then scrolling, touch start,
    /// drag, tap release and keyboard. Key state is cleared at the end.
    /// </summary>
    public static void HandleInput(ActionMenu menu)
    {
        InterfaceRenderer.UpdateScale(UiScale);
        SyncState(menu);
        if (menu.activeDialog?.isScrolling ?? false)
        {
            if (GameMain.ActiveDialog == null && !Toast.IsActive)
                HandleEmblemInput(menu.activeDialog);
            return;
        }
        if (GameMain.ActiveDialog != null || Toast.IsActive || (GameMain.Scene?.IsOpen ?? false))
        {
            // While blocked, drags end and inertia stops, so scrolling does not resume on its own
            // after the dialog closes.
            draggingList = draggingDetail = false;
            listScroll.ClearMotion();
            detailScroll.ClearMotion();
            return;
        }
        if (GameMain.KeyPressed[13] || Input.GetKeyDown(KeyCode.Escape) || InterfaceRenderer.IsDraggingWithin(CloseRect))
        {
            // Closing deactivates the menu and resets all panel state before returning.
            menu.CloseMenu();
            menu.isActive = false;
            Reset();
            ItemRenderer.ResetLayout();
            return;
        }

        int tabCount = GetTabCount(menu);
        for (int i = 0; i < tabCount; i++)
        {
            if (InterfaceRenderer.IsDraggingWithin(GetTabRect(i, tabCount)))
            {
                menu.SelectSubTab(i);
                ItemRenderer.ResetLayout();
                return;
            }
        }
        if (currentTab == ClanTab.RankedMembers && InterfaceRenderer.IsDraggingWithin(BackToRankingRect))
        {
            menu.HasPartner = false;
            menu.ShowLentList2();
            ItemRenderer.ResetLayout();
            return;
        }

        List<MenuButton> buttons = GetDetailButtons(menu);
        Vector2 pointer = InterfaceRenderer.VirtualMousePosition;
        Rect listRect = GetListRect(menu);
        Rect textRect = GetDetailTextRect(buttons.Count);
        float maxListScroll = GetMaxListScroll(listRect);
        // Clamping the frame time keeps long frames from jumping and short ones from inflating
        // drag velocity, which divides by it.
        float deltaTime = Mathf.Clamp(Time.unscaledDeltaTime, 0.012f, 0.05f);

        // Animation and wheel handling run once per frame.
        if (lastInputFrame != Time.frameCount)
        {
            lastInputFrame = Time.frameCount;
            // No animation while the pointer is down or just released, because then the drag
            // controls the offset directly.
            if (!GameMain.IsPointerDown && !GameMain.IsPointerReleased)
            {
                listScroll.Animate(deltaTime, maxListScroll);
                detailScroll.Animate(deltaTime, detailMaxScroll);
                // The sign is flipped, so scrolling the wheel up moves towards the top.
                float wheel = -Input.mouseScrollDelta.y;
                if (wheel != 0f)
                {
                    Vector2 mouse = GetMousePosition();
                    if (listRect.Contains(mouse))
                        listScroll.Wheel(wheel, maxListScroll);
                    if (textRect.Contains(mouse))
                        detailScroll.Wheel(wheel, detailMaxScroll);
                }
            }
        }

        // Touch start: stop inertia, record the press context, convert the touch origin to virtual
        // units and decide which area is being dragged. IsTouched is cleared so this runs once per
        // touch.
        if (GameMain.IsTouched)
        {
            listScroll.ClearMotion();
            detailScroll.ClearMotion();
            pressedDetailLines = menu.DetailLines;
            pressedSelection = selectedEntry;
            Vector2 start = new Vector2((GameMain.TouchOriginX - InterfaceRenderer.GuiOffsetX) / InterfaceRenderer.GuiScale,
                (GameMain.TouchOriginY - InterfaceRenderer.GuiOffsetY) / InterfaceRenderer.GuiScale);
            pressedEntry = HitTestRow(listRect, start, out _);
            draggingList = listRect.Contains(start);
            draggingDetail = textRect.Contains(start);
            lastDragY = start.y;
            lastDragTime = Time.unscaledTime;
            GameMain.IsTouched = false;
        }

        if (GameMain.IsPointerDown || GameMain.IsPointerReleased)
        {
            if (GameMain.HasDragged)
            {
                // Moving the finger up gives a positive delta, which increases the offset and
                // reveals lower content.
                float delta = lastDragY - pointer.y;
                if (Mathf.Abs(delta) > 0.01f)
                {
                    if (draggingList)
                        listScroll.Drag(delta, deltaTime, maxListScroll);
                    if (draggingDetail)
                        detailScroll.Drag(delta, deltaTime, detailMaxScroll);
                    lastDragY = pointer.y;
                    lastDragTime = Time.unscaledTime;
                }
                else if (Time.unscaledTime - lastDragTime > 0.1f)
                {
                    if (draggingList)
                        listScroll.ClearMotion();
                    if (draggingDetail)
                        detailScroll.ClearMotion();
                }
            }
        }

        // A tap is a release without a drag. Row selection happens first and may change
        // selectedEntry before the detail button check below.
        if (GameMain.IsPointerReleased && !GameMain.HasDragged)
        {
            int rowIndex;
            object released = HitTestRow(listRect, pointer, out rowIndex);
            if (released != null && released == pressedEntry)
                SelectEntry(menu, rowIndex);
            // Action buttons respond only on SubMode 0, and only if the same DetailLines array
            // existed at press time.
            if (menu.SubMode == 0 && pressedDetailLines == menu.DetailLines)
            {
                for (int i = 0; i < GetActionCount(menu); i++)
                {
                    if (InterfaceRenderer.IsDraggingWithin(GetActionRect(i, GetActionCount(menu))))
                    {
                        OnActionButton(menu, i);
                        break;
                    }
                }
            }
            if (pressedSelection == selectedEntry)
            {
                for (int i = 0; i < buttons.Count; i++)
                {
                    if (InterfaceRenderer.IsDraggingWithin(GetDetailButtonRect(i, buttons.Count)))
                    {
                        OnDetailButton(menu, buttons[i]);
                        break;
                    }
                }
            }
            if (currentTab == ClanTab.Shop && HasClan && menu.MaxLevel > 1)
            {
                if (InterfaceRenderer.IsDraggingWithin(PrevPageRect))
                    menu.MoveSelection(-1);
                if (InterfaceRenderer.IsDraggingWithin(NextPageRect))
                    menu.MoveSelection(1);
            }
        }

        // Keys 2 and 8 scroll the detail text by one row when the mouse is over it and it can
        // scroll. Otherwise they move the selection.
        int step = GameMain.KeyPressed[2] ? -1 : GameMain.KeyPressed[8] ? 1 : 0;
        if (step != 0 && detailMaxScroll > 0f && textRect.Contains(GetMousePosition()))
        {
            detailScroll.NudgeTarget(step * RowHeight, detailMaxScroll);
        }
        else if (step != 0 && EntryCount > 0)
        {
            // With nothing selected, search starts at entry 0 in either direction. Null entries
            // and template-less Items are skipped in the step direction. Running off either end
            // leaves the selection as it is.
            int next = selectedIndex < 0 ? 0 : selectedIndex + step;
            while (next >= 0 && next < EntryCount)
            {
                object entry = GetEntry(next);
                if (entry != null && !(entry is Item item && item.Template == null))
                    break;
                next += step;
            }
            if (next >= 0 && next < EntryCount)
            {
                SelectEntry(menu, next);
                // Animates the list just enough to bring the newly selected row fully into view.
                listScroll.ScrollTo(next * RowHeight, RowHeight, listRect.height, maxListScroll);
            }
        }

        GameMain.ClearKeyState();
        // Once the pointer is up, drag flags end and the touch state is reset for the next
        // gesture.
        if (!GameMain.IsPointerDown)
        {
            draggingList = draggingDetail = false;
            GameMain.ResetTouchState();
        }
    }

    /// <summary>
    /// Holds a scroll offset with a velocity and an optional target. Animate either eases towards
    /// the target or lets the velocity decay as inertia. Drag and Wheel move the offset at once and
    /// feed the velocity.
    /// </summary>
    private sealed class ScrollState
    {
        /// <summary>
        /// Exponential decay rate per second for inertia. MaxVelocity caps speed in units per
        /// second.
        /// </summary>
        private const float Friction = 4.8f;
        private const float MaxVelocity = 3200f;
        private float velocity;
        private float? target;

        public float Offset { get; private set; }

        public void ClearMotion()
        {
            velocity = 0f;
            target = null;
        }

        public void Reset()
        {
            Offset = 0f;
            ClearMotion();
        }

        public void ClampOffset(float maxScroll)
        {
            Offset = Mathf.Clamp(Offset, 0f, maxScroll);
        }

        public void Drag(float delta, float deltaTime, float maxScroll)
        {
            Offset += delta;
            ClampOffset(maxScroll);
            // Velocity moves 70% of the way to the latest drag speed, capped at ±3200. A 12-unit
            // move in 0.016 s is 750, so from rest it becomes 525.
            velocity = Mathf.Lerp(velocity, Mathf.Clamp(delta / deltaTime, -MaxVelocity, MaxVelocity), 0.7f);
        }

        /// <summary>
        /// Each wheel unit moves 28 immediately and adds 480 of velocity. Turning the wheel against
        /// the current motion first zeroes the velocity, and any pending target is dropped.
        /// </summary>
        public void Wheel(float amount, float maxScroll)
        {
            target = null;
            if (amount * velocity < 0f)
                velocity = 0f;
            Offset += amount * 28f;
            ClampOffset(maxScroll);
            velocity = Mathf.Clamp(velocity + amount * 480f, -MaxVelocity, MaxVelocity);
        }

        /// <summary>
        /// Moves as little as needed to show [position, position + size]. For row 5 (position 300,
        /// size 60) in a 233 viewport from offset 0, the target is Clamp(0, 127, 300) = 127.
        /// </summary>
        public void ScrollTo(float position, float size, float viewport, float maxScroll)
        {
            float current = target ?? Offset;
            target = Mathf.Clamp(Mathf.Clamp(current, position + size - viewport, position), 0f, maxScroll);
        }

        /// <summary>
        /// Builds on a pending target, so repeated key presses add up before the animation catches
        /// up.
        /// </summary>
        public void NudgeTarget(float amount, float maxScroll)
        {
            target = Mathf.Clamp((target ?? Offset) + amount, 0f, maxScroll);
        }

        public void Animate(float deltaTime, float maxScroll)
        {
            // A target takes priority over inertia and is re-clamped in case maxScroll has shrunk
            // since it was set.
            if (target.HasValue)
            {
                float goal = Mathf.Clamp(target.Value, 0f, maxScroll);
                Offset = Mathf.SmoothDamp(Offset, goal, ref velocity, 0.24f, MaxVelocity, deltaTime);
                // Within 0.4 units the offset snaps to the goal and all motion clears.
                if (Mathf.Abs(goal - Offset) < 0.4f)
                {
                    Offset = goal;
                    ClearMotion();
                }
            }
            else if (Mathf.Abs(velocity) >= 3f)
            {
                // The exact distance under exponential decay is v(1−e^(−k·dt))/k. At v 600 and dt
                // 0.016 the decay is about 0.926 and the move about 9.2 units.
                float decay = Mathf.Exp(-Friction * deltaTime);
                float next = Offset + velocity * (1f - decay) / Friction;
                Offset = Mathf.Clamp(next, 0f, maxScroll);
                // If the clamp hit an edge, the velocity is zeroed so it does not push against the
                // bound.
                velocity = next == Offset ? velocity * decay : 0f;
            }
            ClampOffset(maxScroll);
        }
    }

    /// <summary>
    /// The tab values that GetTab derives from the menu's SubMode, HasPartner, ShowDetail and
    /// allowMulti flags.
    /// </summary>
    private enum ClanTab
    {
        Messages = 0,
        Members = 1,
        Search = 2,
        Ranking = 3,
        RankedMembers = 4,
        Shop = 5,
        Status = 6,
    }
}
