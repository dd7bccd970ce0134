/*
 * Runs the inventory and player-to-player trade screen from static state shared by Draw and Tick.
 * Tab 0 shows the player's inventory as pane 0; tab 1 shows the player's offer, pane 1, from
 * actor.BackpackItems, beside the other side's offer, pane 2, from actor.ChestItems. Tick turns
 * taps into a selection that Draw shows in a detail panel, whose button either opens a
 * QuantityDialog that adds an offer through AddOffer or withdraws an offer. Locking, confirming
 * and closing send trade actions to the server, and CloseTrade clears both the menu and this
 * state.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Inventory and player-to-player trade window.</summary>
public static class TradeWindow
{
    private static int g_Tab;
    private static float g_ItemDetailScroll;
    private static float g_ItemDetailMaxScroll;
    private static float g_PanelPressY;
    /// <summary>
    /// Pixels moved since the current press; under 6 on release counts as a tap rather than a drag.
    /// </summary>
    private static float g_PanelMoved;
    private static Item g_Selected;
    private static int g_SelectedPane = -1;
    private static int g_SelectedIndex = -1;
    /// <summary>
    /// Drag target: -1 none, 0 to 2 a pane, 3 the detail panel.
    /// </summary>
    private static int g_Drag = -1;
    /// <summary>
    /// Vertical scroll offset in pixels for each pane, indexed by pane number.
    /// </summary>
    private static readonly float[] g_Row = new float[3];
    private static readonly Rect InventoryTab = new Rect(30f, 24f, 442f, 39f);
    private static readonly Rect TradeTab = new Rect(488f, 24f, 442f, 39f);
    private static readonly Rect CloseButton = new Rect(36f, 477f, 180f, 39f);
    private static readonly Rect LockButton = new Rect(526f, 477f, 180f, 39f);
    private static readonly Rect ConfirmButton = new Rect(722f, 477f, 202f, 39f);
    private static Rect[] Panes
    {
        get
        {
            // Panes 0 and 1 share a position and only one is shown per tab; the inventory pane is
            // twice as wide on tab 0.
            float leftWidth = g_Tab == 0 ? 568f : 284f;
            return new[]
            {
                new Rect(36,146,leftWidth,288), new Rect(36,146,284,288),
                new Rect(640,146,284,288)
            };
        }
    }
    private static Rect DetailPane { get { return g_Tab == 0 ? new Rect(644,238,272,150) : new Rect(346,238,268,150); } }
    private static Rect DetailButton { get { return g_Tab == 0 ? new Rect(664,390,232,38) : new Rect(360,390,240,38); } }

    public static bool IsTradeActive(ActionMenu value) { return value != null && value == GameMain.Menu && value.isActive && value.Mode == 24; }
    public static void Reset()
    {
        for (int i = 0; i < 3; i++) g_Row[i] = 0f;
        g_Drag = -1;
        g_Selected = null;
        g_Tab = 0;
        g_SelectedPane = g_SelectedIndex = -1;
        g_ItemDetailScroll = 0f;
    }
    private static int Total(ActionMenu actor, int pane) { switch (pane) { case 1: return actor.BackpackItems.GetCount(); case 0: return Player.Inventory != null ? Player.Inventory.Length : 0; default: return actor.ChestItems.GetCount(); } }
    private static Item ItemAt(ActionMenu actor, int pane, int index) { switch (pane) { case 1: return (Item)actor.BackpackItems.GetAt(index); case 0: return Player.Inventory[index]; default: return (Item)actor.ChestItems.GetAt(index); } }
    /// <summary>
    /// Eight 70-pixel columns fill the wide inventory pane; four fill each narrow pane.
    /// </summary>
    private static int Columns(int pane) { return g_Tab != 0 || pane != 0 ? 4 : 8; }
    /// <summary>
    /// Rows are 68 pixels high: 50 items in 8 columns make 7 rows, 476 pixels, so the 288-pixel
    /// pane scrolls up to 188.
    /// </summary>
    private static float MaxScroll(ActionMenu actor, int pane) { return Mathf.Max(0f, Mathf.Ceil((float)Total(actor, pane) / Columns(pane)) * 68f - Panes[pane].height); }

    private static Rect PaneSlot(int pane, int index)
    {
        Rect r = Panes[pane];
        // Index 9 in the 8-column pane lands in column 1, row 1, at x 110 and y 214 minus the
        // scroll.
        int col = index % Columns(pane); int row = index / Columns(pane);
        return new Rect(r.x + 4 + col * 70, r.y + row * 68 - g_Row[pane], 62, 62);
    }
    private static void Pane(Rect r, bool hot = false) { PanelFrame.DrawFramedPanel(InterfaceRenderer.ToScreenRect(r), InterfaceRenderer.GuiScale * GuiPainter.uiScale, PanelFrame.DefaultBorderColor, hot ? new Color(.13f, .34f, .39f) : new Color(.10f, .23f, .27f), 10, 2, true, 0); }
    public static void Draw(GuiPainter painter, ActionMenu actor)
    {
        GameMain.SubMenu = null;
        InterfaceRenderer.BeginFrame(painter);
        InterfaceRenderer.DrawScreenDim();
        Pane(new Rect(10,8,940,524));
        ItemRenderer.DrawText("Hành trang", InventoryTab, g_Tab == 0);
        ItemRenderer.DrawText("Trao đổi", TradeTab, g_Tab == 1);
        foreach (int pane in g_Tab==0 ? new[]{0} : new[]{1,2})
        {
            Rect tab = Panes[pane];
            Pane(new Rect(tab.x-8, 80, tab.width+16, 364), false);
            string title = pane==1 ? "Bạn gửi" : pane==0 ? "Hành trang của bạn" : "Đối phương gửi";
            ItemRenderer.DrawRightLabel(title, new Rect(tab.x, 86, tab.width, 27), 21, true);
            string status = pane==1 ? (actor.IsLocked2 ? "Đã xác nhận · Đang chờ" : actor.IsLocked ? "Đã khóa" : "Chưa khóa") : (pane==0 ? "Chọn đồ để xem thông tin" : actor.previousScreen?.NameText + " · " + (actor.IsReady ? "Đã khóa" : "Chưa khóa"));
            ItemRenderer.DrawRightLabel(status, new Rect(tab.x,116,tab.width,22), 14, true);
            // Clamped every frame because item counts can shrink after the offset was set.
            g_Row[pane] = Mathf.Clamp(g_Row[pane], 0f, MaxScroll(actor, pane));
            ItemRenderer.BeginClipRect(tab);
            try
            {
            for (int index = 0; index < Total(actor, pane); index++)
            {
                Rect slot = PaneSlot(pane, index);
                // Slots wholly outside the pane are skipped; partly visible ones are trimmed by
                // the clip rect, which the finally block always ends.
                if (!slot.Overlaps(tab)) continue;
                Item item = ItemAt(actor, pane, index);
                ItemRenderer.DrawItemToggle(slot, item, item != null && ReferenceEquals(item, g_Selected));
                if (item == null) continue;
                ItemRenderer.DrawItem(painter, item, new Rect(slot.x+6,slot.y+3,50,44), true, false);
                ItemRenderer.DrawOutlinedLabel(item.Enchant.ToString(), new Rect(slot.x+3,slot.yMax-19,56,18), 14);
                // Flags protected items and slots whose index is already offered.
                if (pane == 0 && (item.IsProtected || IsOffered(actor,index))) ItemRenderer.DrawRightLabel(item.IsProtected ? "Khóa" : "Đã đưa", new Rect(slot.x,slot.y,62,20), 11, true);
            }
            }
            finally { ItemRenderer.EndClipRect(); }
            float maxRow = MaxScroll(actor, pane);
            if (maxRow > 0f)
            {
                // The thumb shrinks with the scroll range: a 288-pixel pane with 188 to scroll
                // gets about 174 pixels, placed in proportion to the offset.
                float barH = tab.height*tab.height/(tab.height+maxRow);
                InterfaceRenderer.FillRoundedRect(new Rect(tab.xMax-3,tab.y+g_Row[pane]/maxRow*(tab.height-barH),3,barH), new Color(.25f,.88f,.94f), 2f);
            }
        }
        float left = g_Tab==0 ? 636 : 338;
        Pane(new Rect(left, 80, 292, 364));
        ItemRenderer.DrawRightLabel("Thông tin vật phẩm", new Rect(left+8, 87, 276, 27), 20, true);
        if (g_Selected?.Template != null)
        {
            ItemRenderer.DrawRightLabel("Đang xem: " + (g_SelectedPane == 2 ? "Đối phương" : g_SelectedPane == 1 ? "Bạn gửi" : "Hành trang"), new Rect(left+10,118,272,22), 14, true);
            ItemRenderer.DrawItemToggle(new Rect(left+18,151,62,62), g_Selected, false);
            ItemRenderer.DrawItem(painter, g_Selected, new Rect(left+23,156,52,52), true, false);
            ItemRenderer.DrawCenteredLabel(g_Selected.Template.Title + (g_Selected.Weight > 0 ? " +" + g_Selected.Weight : ""), new Rect(left+90,151,186,58), 18, true);
            List<string> lines = ItemHelper.BuildTooltipLines(g_Selected, true);
            lines.Add("Số lượng: " + g_Selected.Enchant.ToString("N0"));
            if (!string.IsNullOrEmpty(g_Selected.Title)) lines.Add(g_Selected.Title);
            Rect detail = DetailPane;
            float height = 0f;
            // Each line is at least 24 pixels tall; the total minus the panel height sets the
            // range Tick also clamps against.
            for (int index = 0; index < lines.Count; index++) height += Mathf.Max(24f, InterfaceRenderer.MeasureTextHeight(lines[index],detail.width,15));
            g_ItemDetailMaxScroll = Mathf.Max(0f, height-detail.height);
            g_ItemDetailScroll = Mathf.Clamp(g_ItemDetailScroll, 0f, g_ItemDetailMaxScroll);
            ItemRenderer.BeginClipRect(detail);
            try
            {
                float line = detail.y - g_ItemDetailScroll;
                for (int index = 0; index < lines.Count; index++)
                {
                    float h = Mathf.Max(24f,InterfaceRenderer.MeasureTextHeight(lines[index],detail.width,15));
                    ItemRenderer.DrawCenteredLabel(lines[index],new Rect(detail.x,line,detail.width,h),15,true);
                    line += h;
                }
            }
            finally { ItemRenderer.EndClipRect(); }
            // Hidden while locked or when viewing the other side's offer.
            if (!actor.IsLocked && g_SelectedPane != 2)
                ItemRenderer.DrawText(g_Tab == 0 ? "Chọn" : "Bỏ khỏi trao đổi", DetailButton, true);
        }
        else
        {
            ItemRenderer.DrawRightLabel("Chọn vật phẩm để xem chi tiết", new Rect(left+16,156,260,210), 17, true);
        }
        ItemRenderer.DrawText("Đóng", CloseButton, false);
        if (g_Tab==1)
        {
            ItemRenderer.DrawText(actor.IsLocked ? "Đã khóa" : "Khóa trao đổi", LockButton, !actor.IsLocked);
            var oldColor = GUI.color;
            // Dimmed unless the conditions Tick requires hold: locked, other side ready, not yet
            // confirmed.
            if (!actor.IsLocked || !actor.IsReady || actor.IsLocked2) GUI.color = new Color(1f,1f,1f,.45f);
            ItemRenderer.DrawText(actor.IsLocked2 ? "Đang chờ…" : "Xác nhận trao đổi", ConfirmButton, true);
            GUI.color = oldColor;
            return;
        }
        ItemRenderer.DrawRightLabel("Chọn đồ rồi chuyển sang tab Trao đổi để khóa và xác nhận.", new Rect(250,477,674,39), 15, true);
    }

    private static bool IsOffered(ActionMenu actor, int slot)
    {
        // Offer items keep their source inventory slot in Level, so a match means that slot is
        // already offered.
        for (int index = 0; index < actor.BackpackItems.GetCount(); index++)
            if (((Item)actor.BackpackItems.GetAt(index)).Level == slot) return true;
        return false;
    }
    private static void AddOffer(ActionMenu actor, int slot, Item source, int amount)
    {
        // Runs later as the QuantityDialog callback, so it checks again that the trade is active
        // and unlocked, the slot not yet offered, the same item still there and the stack large
        // enough.
        if (!IsTradeActive(actor) || actor.IsLocked || IsOffered(actor, slot) || Player.Inventory == null || slot >= Player.Inventory.Length || !ReferenceEquals(Player.Inventory[slot], source) || source.Enchant < amount) return;
        // The offer is a new Item copying the source, with Level set to the source slot and
        // Enchant to the chosen amount; it is added locally before the server is told.
        Item part = new Item();
        part.Template = source.Template; part.Parts = source.Parts; part.Level = slot; part.Enchant = amount; part.Weight = source.Weight; part.Variant = source.Variant; part.Title = source.Title; part.Description = source.Description;
        actor.BackpackItems.Add(part);
        ServerMessenger.GetInstance().SendTradeAction(2, -1, (sbyte)slot, amount);
    }
    private static void Select(ActionMenu actor, Vector2 point)
    {
        // Takes the first slot under the point; an empty slot selects null, which the detail panel
        // shows as nothing selected.
        foreach (int pane in g_Tab==0 ? new[]{0} : new[]{1,2}) if (Panes[pane].Contains(point))
        {
            for (int index = 0; index < Total(actor, pane); index++)
            {
                if (PaneSlot(pane,index).Contains(point))
                {
                    g_Selected = ItemAt(actor,pane,index);
                    g_SelectedPane = pane;
                    g_SelectedIndex = index;
                    g_ItemDetailScroll = 0f;
                    return;
                }
            }
        }
    }
    private static void UseSelected(ActionMenu actor)
    {
        if (g_Selected == null || actor.IsLocked || g_SelectedPane == 2) return;
        if (g_Tab == 0 && g_SelectedPane == 0)
        {
            Item item = g_Selected;
            int index = g_SelectedIndex;
            // Protected, hidden or ranged items are refused with a message, and an already offered
            // slot is ignored.
            if (item.IsProtected || item.IsHidden || item.IsRanged) { GameMain.ShowMessage("Vật phẩm này không thể trao đổi."); return; }
            if (IsOffered(actor, index)) return;
            // The callback captures item and slot now, so AddOffer can notice if the inventory
            // changed while the dialog was open.
            QuantityDialog.OpenForTrade(item, index, amount => AddOffer(actor, index, item, amount));
            return;
        }
        if (g_Tab == 1 && g_SelectedPane == 1)
        {
            // Withdrawing removes the local copy and sends its source slot, read from Level.
            actor.BackpackItems.RemoveItem(g_Selected);
            ServerMessenger.GetInstance().SendTradeAction(4, -1, (sbyte)g_Selected.Level, -1);
            g_Selected = null;
        }
    }
    public static void Tick(ActionMenu actor)
    {
        InterfaceRenderer.UpdateScale(1f);
        // While a dialog such as QuantityDialog is open it gets the input and this window does
        // nothing.
        if (GameMain.ActiveDialog != null) return;
        // Handled before the Toast check, so closing works even while a toast is shown.
        if (GameMain.KeyPressed[13] || Input.GetKeyDown(KeyCode.Escape) || InterfaceRenderer.IsDraggingWithin(CloseButton)) { ServerMessenger.GetInstance().SendTradeAction(3, -1, -1, -1); CloseTrade(); InterfaceRenderer.ClearInput(); return; }
        if (Toast.IsActive) return;
        if (InterfaceRenderer.IsDraggingWithin(InventoryTab) || InterfaceRenderer.IsDraggingWithin(TradeTab))
        {
            // Switching tabs drops selection and drag, since pane and index no longer match what
            // is shown.
            g_Tab = InterfaceRenderer.IsDraggingWithin(InventoryTab) ? 0 : 1;
            g_Selected = null;
            g_Drag = -1;
            g_ItemDetailScroll = 0f;
            InterfaceRenderer.ClearInput();
            return;
        }
        if (InterfaceRenderer.IsDraggingWithin(DetailButton)) { UseSelected(actor); InterfaceRenderer.ClearInput(); return; }
        if (g_Tab == 1 && InterfaceRenderer.IsDraggingWithin(LockButton) && !actor.IsLocked)
        {
            // Within this class only CloseTrade clears IsLocked again.
            actor.IsLocked = true;
            ServerMessenger.GetInstance().SendTradeAction(5, -1, -1, -1);
            InterfaceRenderer.ClearInput();
            return;
        }
        if (g_Tab == 1 && InterfaceRenderer.IsDraggingWithin(ConfirmButton) && actor.IsLocked && actor.IsReady && !actor.IsLocked2)
        {
            actor.IsLocked2 = true;
            ServerMessenger.GetInstance().SendTradeAction(7, -1, -1, -1);
            InterfaceRenderer.ClearInput();
            return;
        }
        Vector2 point = InterfaceRenderer.VirtualMousePosition;
        // Wheel scrolling moves panes 44 pixels per notch and the detail text 30, using the range
        // from the last Draw.
        foreach (int pane in g_Tab==0 ? new[]{0} : new[]{1,2})
            if (Panes[pane].Contains(point) && Input.mouseScrollDelta.y != 0f) g_Row[pane] = Mathf.Clamp(g_Row[pane]-Input.mouseScrollDelta.y*44f, 0f, MaxScroll(actor, pane));
        if (DetailPane.Contains(point) && Input.mouseScrollDelta.y != 0f) g_ItemDetailScroll = Mathf.Clamp(g_ItemDetailScroll-Input.mouseScrollDelta.y*30f, 0f, g_ItemDetailMaxScroll);
        // A new touch starts a drag on the pane or detail panel under it and is consumed so it is
        // handled once.
        if (GameMain.IsTouched) { foreach(int pane in g_Tab==0 ? new[]{0} : new[]{1,2}) if (Panes[pane].Contains(point)) { g_Drag = pane; g_PanelPressY = point.y; g_PanelMoved = 0f; break; } if (DetailPane.Contains(point)) { g_Drag = 3; g_PanelPressY = point.y; g_PanelMoved = 0f; } GameMain.IsTouched = false; }
        if (g_Drag >= 0 && (GameMain.IsPointerDown || GameMain.IsPointerReleased)) {
            // Moving the pointer up gives a positive delta and scrolls the content down; absolute
            // moves are summed to tell a tap from a drag.
            float previous = g_PanelPressY - point.y;
            g_PanelPressY = point.y;
            g_PanelMoved += Mathf.Abs(previous);
            if (g_Drag == 3) g_ItemDetailScroll = Mathf.Clamp(g_ItemDetailScroll + previous, 0f, g_ItemDetailMaxScroll);
            else g_Row[g_Drag] = Mathf.Clamp(g_Row[g_Drag] + previous, 0f, MaxScroll(actor, g_Drag));
            if (GameMain.IsPointerReleased) { if (g_PanelMoved < 6f) Select(actor, point); g_Drag = -1; InterfaceRenderer.ClearInput(); return; }
        }
        GameMain.ClearKeyState();
        if (!GameMain.IsPointerDown) GameMain.ResetTouchState();
    }
    private static void CloseTrade()
    {
        Toast.Clear();
        // Closes any open QuantityDialog so its offer callback cannot run after the trade ends.
        if (GameMain.ActiveDialog is QuantityDialog) GameMain.ClearDialog();
        if (GameMain.Menu?.Mode == 24)
        {
            GameMain.Menu.CloseMenu();
            GameMain.Menu.isActive = false;
            // Flags and both offer lists are cleared so a later trade starts empty.
            GameMain.Menu.IsLocked2 = GameMain.Menu.IsLocked = GameMain.Menu.IsReady = false;
            GameMain.Menu.BackpackItems.ClearAll();
            GameMain.Menu.ChestItems.ClearAll();
        }
        if (GameMain.SubMenu?.Mode == 24)
        {
            GameMain.SubMenu.CloseMenu();
            GameMain.SubMenu = null;
        }
        Reset();
    }
    public static void Leave(int result)
    {
        CloseTrade();
        // Results outside 0 to 2 close the trade without a banner.
        if (result >= 0 && result <= 2) NotificationBanner.ShowTradeResult(result);
    }
}
