/// <summary>
/// Builds item tooltips, eligibility checks and immediate-mode GUI drawing for an item panel from
/// an item's Parts list and Template. ItemHelper reads Parts in two ways: slots of kind 16 become a
/// list of sprite indices (-1 for an empty slot, -2 for an unresolved one), and the other kinds are
/// summed into stat lines, which can be compared with the item worn in the same equip slot.
/// ItemRenderer draws panels, labels, sprites and item cards; most of its methods convert virtual
/// rects with InterfaceRenderer.ToScreenRect, while the Tinted variants take rects already in
/// screen space. DrawItemCard joins the two classes by drawing an item's sprite, title and a slot
/// row built from GetSlotIndices. ColorblindFilter holds two static flags that change the color
/// codes and colors it returns.
/// </summary>
public static class ItemHelper
{
    /// <summary>
    /// In BuildCompareLines, a stat with this id counts a drop as an improvement, so the better and
    /// worse colors are swapped for it.
    /// </summary>
    private const int LowerIsBetterStatId = 14;
    /// <summary>
    /// Returns one entry per unbroken slot of kind 16, in Parts order: the resolved sprite index,
    /// -1 when the slot is empty, or -2 when its Amount names nothing in ItemRegistry. A null item
    /// or null Parts yields an empty list, never null.
    /// </summary>
    public static System.Collections.Generic.List<int> GetSlotIndices(Item item)
    {
        System.Collections.Generic.List<int> indices = new System.Collections.Generic.List<int>();
        if (item == null || item.Parts == null)
        {
            return indices;
        }
        foreach (ItemSlot slot in item.Parts)
        {
            if (slot != null && !slot.IsBroken && slot.Kind != null && slot.Kind.Id == 16)
            {
                // Both a negative Amount and 65535 mean the slot is empty, so a value stored as an
                // unsigned 16-bit maximum also counts as empty.
                bool isEmpty = slot.Amount < 0 || slot.Amount == 65535;
                // The slot's Amount is looked up as a string key, and the registry entry's Width
                // is what the slot row later draws as a sprite id.
                ItemInfo info = !isEmpty ? ItemRegistry.Find(slot.Amount.ToString()) : null;
                int index;
                if (!isEmpty)
                {
                    if (info != null)
                    {
                        index = info.Width;
                    }
                    else
                    {
                        index = -2;
                    }
                }
                else
                {
                    index = -1;
                }
                indices.Add(index);
            }
        }
        return indices;
    }
    /// <summary>
    /// Counts every slot that is not empty, so unresolved slots (-2) count as filled; for indices
    /// {-1, 5, -2} the result is 2.
    /// </summary>
    public static int CountFilledSlots(Item item)
    {
        int count = 0;
        foreach (int index in ItemHelper.GetSlotIndices(item))
        {
            if (index != -1)
            {
                count++;
            }
        }
        return count;
    }
    /// <summary>
    /// Counts only the -1 entries; together with CountFilledSlots it always adds up to the number
    /// of kind-16 slots.
    /// </summary>
    public static int CountEmptySlots(Item item)
    {
        int count = 0;
        foreach (int index in ItemHelper.GetSlotIndices(item))
        {
            if (index == -1)
            {
                count++;
            }
        }
        return count;
    }
    public static bool IsEquipment(Item item)
    {
        return item != null && item.Template != null && item.Template.IsWearable;
    }
    /// <summary>
    /// Decides per action code whether an item qualifies; a null item or template, or an Enchant of
    /// zero or less, is rejected before any action is checked.
    /// </summary>
    public static bool CanPerformAction(Item item, int action)
    {
        if (item == null || item.Template == null || item.Enchant <= 0)
        {
            return false;
        }
        int category = item.Template.Category;
        if (action == 2)
        {
            // Action 2 needs a wearable item with at least one non-empty kind-16 slot.
            return ItemHelper.IsEquipment(item) && ItemHelper.CountFilledSlots(item) > 0;
        }
        else if (action == 3)
        {
            // Action 3 allows a wearable item with fewer than 5 kind-16 slots, or any wearable
            // item that is hidden.
            return ItemHelper.IsEquipment(item) && (ItemHelper.GetSlotIndices(item).Count < 5 || item.IsHidden);
        }
        else if (action == 1)
        {
            // Action 1 is true for categories 14 and 15, and for category 12 only when Tier is
            // below 7 and Enchant is at least 5; e.g. category 12, tier 8 falls through to the
            // category==15 test and returns false.
            if (category != 12 || item.Template.Tier >= 7 || item.Enchant < 5)
            {
                if (category != 14)
                {
                    return category == 15;
                }
            }
            return true;
        }
        // Any other action code: because && binds tighter than ||, category 12 returns true even
        // for non-wearable or hidden items; otherwise the item must be wearable, not hidden and
        // have at least one empty slot.
        return ItemHelper.IsEquipment(item) && !item.IsHidden && ItemHelper.CountEmptySlots(item) > 0 || category == 12;
    }
    /// <summary>
    /// Produces plain tooltip strings: the required-level line from Template.Stack, an optional
    /// protected-item line, one label per shown part, then an amount line when requested. Slot
    /// kinds 15, 16, 17 and 28 are left out of the part lines.
    /// </summary>
    public static System.Collections.Generic.List<string> BuildTooltipLines(Item item, bool showAmount)
    {
        System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
        if (item == null || item.Template == null)
        {
            return lines;
        }
        lines.Add("Cấp độ yêu cầu: " + item.Template.Stack.ToString());
        if (item.IsProtected)
        {
            lines.Add("Vật phẩm khoá · Không thể trao đổi");
        }
        if (item.Parts != null)
        {
            foreach (ItemSlot slot in item.Parts)
            {
                if (slot != null && !slot.IsBroken && slot.Kind != null && slot.Kind.Id != 16 && slot.Kind.Id != 17 && slot.Kind.Id != 15 && slot.Kind.Id != 28)
                {
                    lines.Add(slot.Label());
                }
            }
        }
        // The amount line appears only when Enchant exceeds 1 and uses "N0", so 12345 renders with
        // group separators in the current culture.
        if (showAmount && item.Enchant > 1)
        {
            lines.Add("Số lượng: " + item.Enchant.ToString("N0"));
        }
        return lines;
    }
    /// <summary>
    /// Colored version of BuildTooltipLines that sums each stat kind and, when a different item
    /// sits in the same equipped slot, appends the difference to each stat. The level argument is
    /// compared with Template.Stack to color the first line.
    /// </summary>
    public static System.Collections.Generic.List<ItemHelper.TooltipLine> BuildCompareLines(Item item, Item[] equipped, int level)
    {
        System.Collections.Generic.List<ItemHelper.TooltipLine> lines = new System.Collections.Generic.List<ItemHelper.TooltipLine>();
        if (item == null || item.Template == null)
        {
            return lines;
        }
        UnityEngine.Color normalColor = new UnityEngine.Color(0.08f, 0.16f, 0.22f);
        UnityEngine.Color betterColor = new UnityEngine.Color(0.35f, 1f, 0.48f);
        UnityEngine.Color worseColor = new UnityEngine.Color(0.8f, 0.08f, 0.08f);
        // The required-level line turns red when the given level is below Template.Stack.
        lines.Add(new ItemHelper.TooltipLine("Cấp độ yêu cầu: " + item.Template.Stack.ToString(), level < item.Template.Stack ? worseColor : normalColor));
        if (item.IsProtected)
        {
            lines.Add(new ItemHelper.TooltipLine("Vật phẩm khoá · Không thể trao đổi", normalColor));
        }
        // Only wearable items look up a comparison item, indexed by Template.EquipSlot into the
        // equipped array.
        Item current = ItemHelper.IsEquipment(item) && equipped != null && item.Template.EquipSlot < equipped.Length ? equipped[item.Template.EquipSlot] : null;
        // Comparing an item with itself (the same reference) is treated as no comparison, so the
        // equipped item's own tooltip shows no deltas.
        bool hasComparison = current != null && !((object)current == (object)item);
        // totals holds the sum of Amount per stat id for the shown item, kinds keeps the first
        // ItemKind seen for the name template, and order keeps ids in first-seen order so lines
        // follow Parts order.
        System.Collections.Generic.Dictionary<int, long> totals = new System.Collections.Generic.Dictionary<int, long>();
        System.Collections.Generic.Dictionary<int, ItemKind> kinds = new System.Collections.Generic.Dictionary<int, ItemKind>();
        System.Collections.Generic.List<int> order = new System.Collections.Generic.List<int>();
        if (item.Parts != null)
        {
            foreach (ItemSlot slot in item.Parts)
            {
                if (slot != null && !slot.IsBroken && slot.Kind != null)
                {
                    int id = slot.Kind.Id;
                    if (id != 15 && id != 16 && id != 17 && id != 28)
                    {
                        if (!totals.ContainsKey(id))
                        {
                            totals[id] = 0L;
                            kinds[id] = slot.Kind;
                            order.Add(id);
                        }
                        // Several parts of the same kind add up; two parts of id 3 with amounts 10
                        // and 5 produce one line with total 15.
                        totals[id] += slot.Amount;
                    }
                }
            }
        }
        System.Collections.Generic.Dictionary<int, long> currentTotals = new System.Collections.Generic.Dictionary<int, long>();
        if (hasComparison && current.Parts != null)
        {
            foreach (ItemSlot slot in current.Parts)
            {
                if (slot != null && !slot.IsBroken && slot.Kind != null)
                {
                    int id = slot.Kind.Id;
                    if (id != 15 && id != 16 && id != 17 && id != 28)
                    {
                        if (!currentTotals.ContainsKey(id))
                        {
                            currentTotals[id] = 0L;
                        }
                        currentTotals[id] += slot.Amount;
                        // A stat found only on the equipped item still gets a line with a total of
                        // 0, so losing it shows as a negative delta.
                        if (!totals.ContainsKey(id))
                        {
                            totals[id] = 0L;
                            kinds[id] = slot.Kind;
                            order.Add(id);
                        }
                    }
                }
            }
        }
        foreach (int statId in order)
        {
            long currentValue = currentTotals.ContainsKey(statId) ? currentTotals[statId] : 0L;
            // delta is the shown item's total minus the equipped item's; a missing stat on either
            // side counts as 0.
            long delta = totals[statId] - currentValue;
            // The kind's Name works as a template: each "#" is replaced by the total, so a name
            // like "# atk" with total 30 becomes "30 atk".
            string text = FormatUtils.ReplaceText(kinds[statId].Name, "#", totals[statId].ToString());
            if (hasComparison)
            {
                // Only positive deltas get an explicit "+"; negatives already carry "-" from
                // ToString and zero shows as "(0)". For 30 against 45 the text gains " (-15)".
                text = text + " (" + (delta > 0L ? "+" : "") + delta.ToString() + ")";
            }
            bool lowerIsBetter = statId == LowerIsBetterStatId;
            // The normal color is used when there is no comparison or no change; otherwise a rise
            // is better, except for LowerIsBetterStatId where a fall is better.
            UnityEngine.Color color = !hasComparison || delta == 0L ? normalColor : (lowerIsBetter ? delta < 0L : delta > 0L) ? betterColor : worseColor;
            lines.Add(new ItemHelper.TooltipLine(text, color));
        }
        if (item.Enchant > 1)
        {
            lines.Add(new ItemHelper.TooltipLine("Số lượng: " + item.Enchant.ToString("N0"), normalColor));
        }
        return lines;
    }
    /// <summary>
    /// Shortens a value with integer division, so the result is truncated: 999 stays "999", 1999
    /// becomes "1k" and 2500000 becomes "2m". Negative values are always below 1000 and come back
    /// unchanged.
    /// </summary>
    public static string FormatCompact(int value)
    {
        if (value < 1000000)
        {
            if (value < 1000)
            {
                return value.ToString();
            }
            return (value / 1000).ToString() + "k";
        }
        return (value / 1000000).ToString() + "m";
    }
    /// <summary>
    /// Finds the slot holding this exact instance by reference, not by value equality; returns -1
    /// when either argument is null or no slot matches.
    /// </summary>
    public static int IndexOfItem(Item[] items, Item item)
    {
        if (items == null || item == null)
        {
            return -1;
        }
        for (int i = 0; i < items.Length; i++)
        {
            if ((object)items[i] == (object)item)
            {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Returns the indices of every entry that passes CanPerformAction for the given action; null
    /// entries never match because that check rejects them.
    /// </summary>
    public static System.Collections.Generic.List<int> FindMatchingSlots(Item[] items, int action)
    {
        System.Collections.Generic.List<int> matches = new System.Collections.Generic.List<int>();
        if (items != null)
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (ItemHelper.CanPerformAction(items[i], action))
                {
                    matches.Add(i);
                }
            }
        }
        return matches;
    }
    /// <summary>
    /// Acts as a toggle on the first slot: all slots are cleared, then slot 0 gets the item unless
    /// it already held that same instance, in which case it stays null. Calling twice with item A
    /// gives [A, null, ...] then [null, null, ...].
    /// </summary>
    public static void ReplaceFirstSlot(Item[] slots, Item item)
    {
        if (slots == null || slots.Length == 0)
        {
            return;
        }
        Item previous = slots[0];
        // The previous slot-0 value is read before clearing, since the clear would otherwise erase
        // what the toggle test compares.
        System.Array.Clear(slots, 0, slots.Length);
        slots[0] = (object)previous == (object)item ? null : item;
    }
    /// <summary>
    /// One tooltip row: text plus the color it is drawn in.
    /// </summary>
    public sealed class TooltipLine
    {
        public string Text;
        public UnityEngine.Color Color;
        public TooltipLine(string text, UnityEngine.Color color)
        {
            this.Text = text;
            this.Color = color;
        }
    }
}
public static class ItemRenderer
{
    /// <summary>
    /// Starts an interface frame on the painter and sets the interface scale to 0.8.
    /// </summary>
    public static void BeginPanel(GuiPainter painter)
    {
        InterfaceRenderer.BeginFrame(painter);
        InterfaceRenderer.UpdateScale(0.8f);
    }
    public static void DrawBox(UnityEngine.Rect rect, int style = 1, int size = 14)
    {
        InterfaceRenderer.DrawNineSlice(rect, style, size, false);
    }
    public static void DrawToggle(UnityEngine.Rect rect, bool filled, bool selected = false)
    {
        // Draws an empty panel; the frame scale is the product of the interface scale and the
        // painter's uiScale, and badge level 0 is passed.
        PanelFrame.DrawPanel(InterfaceRenderer.ToScreenRect(rect), InterfaceRenderer.GuiScale * GuiPainter.uiScale, filled, selected, default(System.Nullable<UnityEngine.Color>), 0);
    }
    /// <summary>
    /// Draws a slot panel that shows as filled when item is non-null, then adds the item's
    /// badge-level sparkles over the same screen rect.
    /// </summary>
    public static void DrawItemToggle(UnityEngine.Rect rect, Item item, bool selected = false)
    {
        UnityEngine.Rect screenRect = InterfaceRenderer.ToScreenRect(rect);
        int badgeLevel = LevelStyle.GetBadgeLevel(item);
        PanelFrame.DrawPanel(screenRect, InterfaceRenderer.GuiScale * GuiPainter.uiScale, item != null, selected, default(System.Nullable<UnityEngine.Color>), badgeLevel);
        LevelStyle.DrawSparkles(screenRect, badgeLevel);
    }
    /// <summary>
    /// Draws text left-aligned and vertically centered.
    /// </summary>
    public static void DrawCenteredLabel(string text, UnityEngine.Rect rect, int size = 20, bool light = false)
    {
        InterfaceRenderer.DrawLabel(text, rect, size, light, UnityEngine.TextAnchor.MiddleLeft);
    }
    /// <summary>
    /// Draws text centered both ways.
    /// </summary>
    public static void DrawRightLabel(string text, UnityEngine.Rect rect, int size = 20, bool light = false)
    {
        InterfaceRenderer.DrawLabel(text, rect, size, light, UnityEngine.TextAnchor.MiddleCenter);
    }
    /// <summary>
    /// Draws yellow text with a one-pixel black outline: the text is drawn eight times in black at
    /// each neighboring offset, then once in yellow on top.
    /// </summary>
    public static void DrawOutlinedLabel(string text, UnityEngine.Rect rect, int size = 17)
    {
        UnityEngine.GUIStyle style = new UnityEngine.GUIStyle(UnityEngine.GUI.skin.label);
        style.font = FontManager.GetUiFont(false);
        // The font size is scaled by the interface and painter scale but never below 10; size 17
        // at a combined scale of 0.5 gives 8.5, rounded to 8, then raised to 10.
        style.fontSize = UnityEngine.Mathf.Max(10, UnityEngine.Mathf.RoundToInt((float)(size) * InterfaceRenderer.GuiScale * GuiPainter.uiScale));
        style.alignment = UnityEngine.TextAnchor.MiddleCenter;
        UnityEngine.Rect screenRect = InterfaceRenderer.ToScreenRect(rect);
        style.normal.textColor = UnityEngine.Color.black;
        for (int dx = -1; dx <= 1; dx++)
        {
            for (int dy = -1; dy <= 1; dy++)
            {
                if (dx != 0 || dy != 0)
                {
                    UnityEngine.GUI.Label(new UnityEngine.Rect(screenRect.x + (float)(dx), screenRect.y + (float)(dy), screenRect.width, screenRect.height), text, style);
                }
            }
        }
        style.normal.textColor = UnityEngine.Color.yellow;
        UnityEngine.GUI.Label(screenRect, text, style);
    }
    public static void DrawText(string text, UnityEngine.Rect rect, bool pressed = false)
    {
        InterfaceRenderer.DrawButtonLabel(text, rect, pressed);
    }
    /// <summary>
    /// Draws a menu cell; only buttons with action id 12112 whose Payload is an object array with
    /// an int at index 1 get the special layout, all others show just their label.
    /// </summary>
    public static void DrawMessageCell(GuiPainter painter, MenuButton button, UnityEngine.Rect rect, bool selected = false)
    {
        object[] args = button.Payload as object[];
        if (button.ActionId != 12112 || args == null || args.Length < 2 || !(args[1] is int))
        {
            ItemRenderer.DrawText(button.Label, rect, selected);
            return;
        }
        // The button is drawn with empty text so the fixed label and icon can be laid over it.
        ItemRenderer.DrawText("", rect, selected);
        ItemRenderer.DrawRightLabel("Mua nhiều", new UnityEngine.Rect(rect.x + 5f, rect.y + 2f, rect.width - 34f, rect.height - 4f), 20, !selected);
        // Payload value 0 picks the money icon and any other int picks the badge texture, placed
        // in a 21-wide area at the right edge of the cell.
        ItemRenderer.DrawIcon(painter, (int)(args[1]) == 0 ? ActionMenu.IconMoney : ActionMenu.BadgeTexture, new UnityEngine.Rect(rect.xMax - 29f, rect.y + 6f, 21f, rect.height - 12f), false);
    }
    public static bool IsHovered(UnityEngine.Rect rect)
    {
        return InterfaceRenderer.IsMouseOver(rect);
    }
    public static bool Overlaps(UnityEngine.Rect first, UnityEngine.Rect second)
    {
        return first.Overlaps(second);
    }
    /// <summary>
    /// True only when the virtual mouse is inside the viewport, the rect overlaps the viewport and
    /// the mouse is over the rect, so items scrolled outside a clipped area do not react to the
    /// mouse.
    /// </summary>
    public static bool IsVisibleAt(UnityEngine.Rect rect, UnityEngine.Rect viewport)
    {
        return viewport.Contains(InterfaceRenderer.VirtualMousePosition) && ItemRenderer.Overlaps(rect, viewport) && ItemRenderer.IsHovered(rect);
    }
    /// <summary>
    /// Opens a GUI clip area over the rect; the negative scroll offset keeps content inside drawn
    /// at its usual screen coordinates. Each call needs a matching EndClipRect.
    /// </summary>
    public static void BeginClipRect(UnityEngine.Rect rect)
    {
        UnityEngine.Rect screenRect = InterfaceRenderer.ToScreenRect(rect);
        UnityEngine.GUI.BeginClip(screenRect, -screenRect.position, UnityEngine.Vector2.zero, false);
    }
    public static void EndClipRect()
    {
        UnityEngine.GUI.EndClip();
    }
    public static void ResetLayout()
    {
        InterfaceRenderer.ClearInput();
    }
    /// <summary>
    /// Scales a width x height box uniformly to fit inside rect, centered, growing or shrinking as
    /// needed. For a 100x50 rect and 20x20 content the scale is min(5, 2.5) = 2.5, giving a
    /// centered 50x50 rect; a non-positive size gives a zero-size rect at the center.
    /// </summary>
    public static UnityEngine.Rect ScaleRectToFit(UnityEngine.Rect rect, float width, float height)
    {
        if (width <= 0f || height <= 0f)
        {
            return new UnityEngine.Rect(rect.center, UnityEngine.Vector2.zero);
        }
        float scale = UnityEngine.Mathf.Min(rect.width / width, rect.height / height);
        return new UnityEngine.Rect(rect.center.x - width * scale / 2f, rect.center.y - height * scale / 2f, width * scale, height * scale);
    }
    /// <summary>
    /// Same as ScaleRectToFit but the scale is capped at 1, so content only shrinks: 20x20 content
    /// in a 100x50 rect stays 20x20 and centered.
    /// </summary>
    public static UnityEngine.Rect ScaleRectDownOnly(UnityEngine.Rect rect, float width, float height)
    {
        if (width <= 0f || height <= 0f)
        {
            return new UnityEngine.Rect(rect.center, UnityEngine.Vector2.zero);
        }
        float scale = UnityEngine.Mathf.Min(1f, UnityEngine.Mathf.Min(rect.width / width, rect.height / height));
        return new UnityEngine.Rect(rect.center.x - width * scale / 2f, rect.center.y - height * scale / 2f, width * scale, height * scale);
    }
    /// <summary>
    /// Draws a pixel region of a texture into target, preserving the region's aspect ratio.
    /// </summary>
    private static void DrawTextureRegion(UnityEngine.Texture2D texture, UnityEngine.Rect source, UnityEngine.Rect target, bool downOnly = false)
    {
        if (texture == null || source.width <= 0f || source.height <= 0f)
        {
            return;
        }
        // Point filtering keeps scaled pixel art sharp; it is set on the texture itself.
        texture.filterMode = UnityEngine.FilterMode.Point;
        // Converts the pixel region, measured from the top, into UV coordinates measured from the
        // bottom; with a 256-high texture and a region at y 16, height 32, yMax is 48 and v
        // becomes 1 - 48/256 = 0.8125.
        UnityEngine.Rect texCoords = new UnityEngine.Rect(source.x / (float)(texture.width), 1f - source.yMax / (float)(texture.height), source.width / (float)(texture.width), source.height / (float)(texture.height));
        // In down-only mode the fit is done after conversion to screen space, so the cap of 1
        // applies to real screen pixels; otherwise the fit happens in virtual space and the result
        // is converted.
        UnityEngine.GUI.DrawTextureWithTexCoords(downOnly ? ItemRenderer.ScaleRectDownOnly(InterfaceRenderer.ToScreenRect(target), source.width, source.height) : InterfaceRenderer.ToScreenRect(ItemRenderer.ScaleRectToFit(target, source.width, source.height)), texture, texCoords, true);
    }
    /// <summary>
    /// Draws a sprite by id, first from an atlas entry and otherwise from a small texture loaded on
    /// demand. Ids outside the Slots array draw nothing.
    /// </summary>
    public static void DrawSprite(GuiPainter painter, int spriteId, UnityEngine.Rect rect, bool downOnly = true)
    {
        if (spriteId < 0 || spriteId >= SpriteCache.Slots.Length)
        {
            return;
        }
        if (SpriteCache.BigTextures != null && SpriteCache.Table != null && spriteId < SpriteCache.Table.Length)
        {
            // An atlas entry holds the atlas index followed by x, y, width and height, all
            // multiplied by uiScale; entry {2, 10, 20, 16, 16} at uiScale 2 reads region (20, 40,
            // 32, 32) from atlas 2.
            int[] entry = SpriteCache.Table[spriteId];
            if (entry != null && entry.Length >= 5 && entry[0] >= 0 && entry[0] < SpriteCache.BigTextures.Length)
            {
                Texture2 atlas = SpriteCache.BigTextures[entry[0]];
                int scale = GuiPainter.uiScale;
                UnityEngine.Rect source = new UnityEngine.Rect((float)(entry[1] * scale), (float)(entry[2] * scale), (float)(entry[3] * scale), (float)(entry[4] * scale));
                // The atlas is used only when the scaled region has a positive size and lies fully
                // inside the texture; otherwise drawing falls back to the small sprite.
                if (atlas != null && atlas.Texture != null && source.x >= 0f && source.y >= 0f && source.xMax <= (float)(atlas.Texture.width) && source.yMax <= (float)(atlas.Texture.height) && source.width > 0f && source.height > 0f)
                {
                    ItemRenderer.DrawTextureRegion(atlas.Texture, source, rect, downOnly);
                    return;
                }
            }
        }
        if (SpriteCache.Slots[spriteId] == null)
        {
            SpriteCache.LoadSmall(spriteId);
        }
        SpriteSlot slot = SpriteCache.Slots[spriteId];
        // A slot holding the shared Fallback texture is skipped, so sprites that failed to load
        // draw nothing.
        if (slot != null && (object)slot.Texture != (object)SpriteCache.Fallback)
        {
            ItemRenderer.DrawIcon(painter, slot.Texture, rect, downOnly);
        }
    }
    /// <summary>
    /// Draws an item in layers: the badge-level glow under the sprite, the sprite from
    /// Template.Width, sparkles on top, then the protected badge in the bottom-left corner.
    /// </summary>
    public static void DrawItem(GuiPainter painter, Item item, UnityEngine.Rect rect, bool downOnly = true, bool showGlow = true)
    {
        if (item == null || item.Template == null)
        {
            return;
        }
        UnityEngine.Rect square = LevelStyle.SquareInside(InterfaceRenderer.ToScreenRect(rect));
        if (showGlow)
        {
            LevelStyle.DrawGlowOutline(square, LevelStyle.GetBadgeLevel(item));
        }
        ItemRenderer.DrawSprite(painter, (int)(item.Template.Width), rect, downOnly);
        if (showGlow)
        {
            LevelStyle.DrawSparkles(square, LevelStyle.GetBadgeLevel(item));
        }
        if (item.IsProtected)
        {
            ItemRenderer.DrawBadge(rect);
        }
    }
    /// <summary>
    /// Screen-space version of DrawSprite: rect is not converted, and the source size is divided by
    /// scale before the down-only fit. A 32x32 region with scale 2 is drawn at most 16x16. A scale
    /// of zero or less draws nothing.
    /// </summary>
    internal static void DrawSpriteTinted(int spriteId, UnityEngine.Rect rect, float scale)
    {
        if (spriteId < 0 || spriteId >= SpriteCache.Slots.Length || scale <= 0f)
        {
            return;
        }
        UnityEngine.Texture2D texture = null;
        UnityEngine.Rect source = default(UnityEngine.Rect);
        if (SpriteCache.BigTextures != null && SpriteCache.Table != null && spriteId < SpriteCache.Table.Length)
        {
            int[] entry = SpriteCache.Table[spriteId];
            if (entry != null && entry.Length >= 5 && entry[0] >= 0 && entry[0] < SpriteCache.BigTextures.Length)
            {
                Texture2 atlas = SpriteCache.BigTextures[entry[0]];
                int pixelScale = GuiPainter.uiScale;
                UnityEngine.Rect region = new UnityEngine.Rect((float)(entry[1] * pixelScale), (float)(entry[2] * pixelScale), (float)(entry[3] * pixelScale), (float)(entry[4] * pixelScale));
                if ((atlas != null ? atlas.Texture : null) != null && region.width > 0f && region.height > 0f && region.x >= 0f && region.y >= 0f && region.xMax <= (float)(atlas.Texture.width) && region.yMax <= (float)(atlas.Texture.height))
                {
                    texture = atlas.Texture;
                    source = region;
                }
            }
        }
        if (texture == null)
        {
            if (SpriteCache.Slots[spriteId] == null)
            {
                SpriteCache.LoadSmall(spriteId);
            }
            SpriteSlot slot = SpriteCache.Slots[spriteId];
            // Gives up when the small sprite is missing, is the shared Fallback, or has no
            // underlying texture.
            if ((slot != null ? slot.Texture : null) == null || (object)slot.Texture == (object)SpriteCache.Fallback || slot.Texture.Texture == null)
            {
                return;
            }
            texture = slot.Texture.Texture;
            // A standalone sprite uses its whole texture as the source region.
            source = new UnityEngine.Rect(0f, 0f, (float)(texture.width), (float)(texture.height));
        }
        texture.filterMode = UnityEngine.FilterMode.Point;
        UnityEngine.GUI.DrawTextureWithTexCoords(ItemRenderer.ScaleRectDownOnly(rect, source.width / scale, source.height / scale), texture, new UnityEngine.Rect(source.x / (float)(texture.width), 1f - source.yMax / (float)(texture.height), source.width / (float)(texture.width), source.height / (float)(texture.height)), true);
    }
    /// <summary>
    /// Screen-space version of DrawItem; pixel is the size of one screen pixel and scales the badge
    /// and its inset.
    /// </summary>
    internal static void DrawItemTinted(Item item, UnityEngine.Rect rect, float scale, float pixel = 1f, bool showGlow = true)
    {
        if ((item != null ? item.Template : null) == null)
        {
            return;
        }
        UnityEngine.Rect square = LevelStyle.SquareInside(rect);
        if (showGlow)
        {
            LevelStyle.DrawGlowOutline(square, LevelStyle.GetBadgeLevel(item));
        }
        ItemRenderer.DrawSpriteTinted((int)(item.Template.Width), rect, scale);
        if (showGlow)
        {
            LevelStyle.DrawSparkles(square, LevelStyle.GetBadgeLevel(item));
        }
        if (item.IsProtected)
        {
            // The badge is 30% of the rect width in pixel units, clamped to 10..16 and scaled
            // back; width 120 with pixel 2 gives 60 * 0.3 = 18, clamped to 16, so 32.
            float badgeSize = UnityEngine.Mathf.Clamp(rect.width / pixel * 0.3f, 10f, 16f) * pixel;
            IconPainter.DrawIcon(new UnityEngine.Rect(rect.x + pixel, rect.yMax - badgeSize - pixel, badgeSize, badgeSize));
        }
    }
    /// <summary>
    /// Places the protected badge in the bottom-left corner, inset by 1, sized at 30% of the width
    /// clamped to 10..16; a 40-wide rect gets a 12x12 badge.
    /// </summary>
    public static void DrawBadge(UnityEngine.Rect rect)
    {
        float size = UnityEngine.Mathf.Clamp(rect.width * 0.3f, 10f, 16f);
        IconPainter.DrawIcon(InterfaceRenderer.ToScreenRect(new UnityEngine.Rect(rect.x + 1f, rect.yMax - size - 1f, size, size)));
    }
    /// <summary>
    /// Draws an icon texture whole, or when CurrencyIndex is 0 or above hands off to the currency
    /// drawer, with "coin" for 0 and "gem" for any other index.
    /// </summary>
    public static void DrawIcon(GuiPainter painter, Texture2 icon, UnityEngine.Rect rect, bool downOnly = false)
    {
        if (icon == null || icon.Texture == null)
        {
            return;
        }
        if (icon.CurrencyIndex >= 0)
        {
            CurrencyUi.DrawIcon(icon.CurrencyIndex == 0 ? "coin" : "gem", InterfaceRenderer.ToScreenRect(rect), false);
            return;
        }
        ItemRenderer.DrawTextureRegion(icon.Texture, new UnityEngine.Rect(0f, 0f, (float)(icon.Texture.width), (float)(icon.Texture.height)), rect, downOnly);
    }
    /// <summary>
    /// Draws one cell per kind-16 slot: a sprite for resolved indices, the empty-slot sprite for
    /// -1, and "?" for unresolved ones (-2).
    /// </summary>
    public static void DrawSlotRow(GuiPainter painter, Item item, UnityEngine.Rect rect)
    {
        System.Collections.Generic.List<int> indices = ItemHelper.GetSlotIndices(item);
        // Cells share the width evenly but are capped at 44, with a gap of 4 between them; a
        // 150-wide row of 5 slots gives 30-wide steps and 26-wide cells. Max(1, …) avoids a
        // division by zero when the list is empty.
        float cellWidth = UnityEngine.Mathf.Min(44f, rect.width / (float)(UnityEngine.Mathf.Max(1, indices.Count)));
        for (int i = 0; i < indices.Count; i++)
        {
            UnityEngine.Rect cell = new UnityEngine.Rect(rect.x + (float)(i) * cellWidth, rect.y, cellWidth - 4f, rect.height);
            ItemRenderer.DrawToggle(cell, (indices[i] >= 0), false);
            if (indices[i] >= 0)
            {
                ItemRenderer.DrawSprite(painter, indices[i], cell, true);
            }
            else if (indices[i] == -1)
            {
                ItemRenderer.DrawIcon(painter, ActionMenu.EmptySlotSprite, cell, true);
            }
            else
            {
                ItemRenderer.DrawRightLabel("?", cell, 22, false);
            }
        }
    }
    /// <summary>
    /// Draws the money and gem amounts with their icons, each only when positive; when both are
    /// shown they split the width around an 18-wide "/".
    /// </summary>
    public static void DrawStatRange(GuiPainter painter, int money, int gems, UnityEngine.Rect rect)
    {
        bool both = money > 0 && gems > 0;
        // With a 200-wide rect and both amounts, each part is (200 - 18) / 2 = 91 wide: a 69-wide
        // label and an 18-wide icon starting 21 in from the part's right edge.
        float partWidth = both ? (rect.width - 18f) / 2f : rect.width;
        if (money > 0)
        {
            ItemRenderer.DrawCenteredLabel(FormatUtils.FormatMilliseconds(money), new UnityEngine.Rect(rect.x, rect.y, partWidth - 22f, rect.height), 18, false);
            ItemRenderer.DrawIcon(painter, ActionMenu.IconMoney, new UnityEngine.Rect(rect.x + partWidth - 21f, rect.y, 18f, rect.height), false);
        }
        if (both)
        {
            ItemRenderer.DrawRightLabel("/", new UnityEngine.Rect(rect.x + partWidth, rect.y, 18f, rect.height), 18, false);
        }
        if (gems > 0)
        {
            float left = rect.x + (both ? partWidth + 18f : 0f);
            ItemRenderer.DrawCenteredLabel(FormatUtils.FormatMilliseconds(gems), new UnityEngine.Rect(left, rect.y, partWidth - 22f, rect.height), 18, false);
            ItemRenderer.DrawIcon(painter, ActionMenu.BadgeTexture, new UnityEngine.Rect(left + partWidth - 21f, rect.y, 18f, rect.height), false);
        }
    }
    /// <summary>
    /// Lays out an item card: a 68x58 item image on the left, the title and an optional " +Weight"
    /// suffix to its right, a skill icon in the top-right corner, and the slot row below the title.
    /// A null item shows only a centered prompt.
    /// </summary>
    public static void DrawItemCard(GuiPainter painter, Item item, UnityEngine.Rect rect)
    {
        if (item == null || item.Template == null)
        {
            ItemRenderer.DrawRightLabel("Chọn một vật phẩm", rect, 22, false);
            return;
        }
        // When the item has a skill slot, the title area is narrowed by 34 to leave room for the
        // 30-wide skill icon.
        bool hasSkill = SkillHud.GetSkillSlot(item) >= 0;
        ItemRenderer.DrawItem(painter, item, new UnityEngine.Rect(rect.x, rect.y, 68f, 58f), true, true);
        InterfaceRenderer.DrawWrappedLabel(item.Template.Title + (item.Weight > 0 ? " +" + item.Weight.ToString() : ""), new UnityEngine.Rect(rect.x + 80f, rect.y, rect.width - 80f - (float)(hasSkill ? 34 : 0), 32f), UnityEngine.Vector2.zero, 25, false, UnityEngine.TextAnchor.MiddleLeft, new System.Nullable<UnityEngine.Color>(LevelStyle.PulseColor(item.Weight, InterfaceRenderer.LightText)), item.Weight > 0);
        SkillHud.DrawSkillIconForOwner(item, InterfaceRenderer.ToScreenRect(new UnityEngine.Rect(rect.xMax - 30f, rect.y, 30f, 30f)));
        ItemRenderer.DrawSlotRow(painter, item, new UnityEngine.Rect(rect.x + 80f, rect.y + 37f, rect.width - 80f, 38f));
    }
}
/// <summary>
/// Static switches that change colors: BlackoutMode turns every color from RemapColor black, and
/// ColorblindMode replaces selected colors while the GUI is enabled.
/// </summary>
public static class ColorblindFilter
{
    public static bool ColorblindMode;
    public static bool BlackoutMode;
    /// <summary>
    /// With ColorblindMode on and the GUI enabled, each listed integer color code maps to one of
    /// three replacement codes; any other code, or any code while the mode is off, comes back
    /// unchanged.
    /// </summary>
    public static int RemapColorCode(int color)
    {
        if (!ColorblindMode || !InterfaceRenderer.GuiEnabled)
        {
            return color;
        }
        switch (color)
        {
            case 6805896:
            case 7852020:
            case 11657202:
            case 15366185:
            case 15512379:
                return 16311746;
            case 24725:
            case 16773296:
                return 16041067;
            case 14434:
            case 218230:
                return 16047799;
            default:
                return color;
        }
    }
    /// <summary>
    /// BlackoutMode takes priority and returns black even when ColorblindMode is off.
    /// </summary>
    public static UnityEngine.Color RemapColor(UnityEngine.Color color)
    {
        if (ColorblindFilter.BlackoutMode)
        {
            return UnityEngine.Color.black;
        }
        if (!ColorblindFilter.ColorblindMode || !InterfaceRenderer.GuiEnabled)
        {
            return color;
        }
        float max = UnityEngine.Mathf.Max(color.r, UnityEngine.Mathf.Max(color.g, color.b));
        float min = UnityEngine.Mathf.Min(color.r, UnityEngine.Mathf.Min(color.g, color.b));
        // Colors with little spread between channels (max - min below 0.25) are replaced, as are
        // colors with strong red and green and little blue; (0.5, 0.45, 0.4) has spread 0.1 and
        // becomes LightText, while pure red (1, 0, 0) is kept.
        if (!(max - min < 0.25f))
        {
            if (!(color.r > 0.7f && color.g > 0.6f && color.b < 0.35f))
            {
                return color;
            }
        }
        return InterfaceRenderer.LightText;
    }
}
