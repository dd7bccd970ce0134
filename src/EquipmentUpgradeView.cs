/*
 * Draws a modal workshop dialog with Unity's immediate-mode GUI. It has three modes: mode 0 raises
 * an item's Weight up to its cap, mode 1 works on items already at their cap, and mode 2 pairs two
 * compatible items. Every frame, Draw goes through DrawAt. DrawAt checks the crafting timeout,
 * runs UpdateResult, drops selections that no longer match the inventory, and then calls
 * DrawDialog. Selections are kept as inventory slot indexes next to cloned snapshots.
 * RefreshRecipe asks CraftingService for a recipe, and OnActionClicked validates it before calling
 * ExecuteCraft. All state is static and persists between frames, so Open must run before a fresh
 * session.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Equipment upgrade, tier raising and conversion workshop dialog.
/// </summary>
public static class EquipmentUpgradeView
{
    /// <summary>
    /// Size of the virtual canvas in layout units; DrawDialog scales it by uiScale and centres it
    /// in the safe area.
    /// </summary>
    private const float CanvasWidth = 1100f, CanvasHeight = 640f;
    /// <summary>
    /// Index into CategoryLabels: 0 shows everything, while 1, 2 and 3 keep only Template.Category
    /// 3, 2 and 5 (see IsBagSlotVisible).
    /// </summary>
    private static int categoryFilter = 0;
    /// <summary>
    /// Created on first use in DrawText and then reused; its font, size, alignment and colour are
    /// overwritten before every label.
    /// </summary>
    private static GUIStyle labelStyle = null;
    /// <summary>
    /// Passed to PanelFrame and ItemRenderer, and divided out of the scale that DrawDialog
    /// computes.
    /// </summary>
    private const float ReferenceScale = 1.0680851f;
    /// <summary>
    /// Recomputed at the start of every DrawDialog and used when sprites are drawn inside the
    /// scaled canvas.
    /// </summary>
    private static float uiScale;
    /// <summary>
    /// Which detail popup is open: -1 none, 0 the first slot, 1 the second or result slot.
    /// </summary>
    private static int detailSlot = -1;
    /// <summary>
    /// Set when the action is pressed in mode 0 while the preview's protection flag differs from
    /// the current choice; UpdateResult clears it once the re-requested preview arrives and then
    /// executes.
    /// </summary>
    private static bool awaitingProtectionConfirm = false;
    /// <summary>
    /// -100 acts as "long ago", so DrawOutcomeEffect's elapsed time exceeds 1.6 and nothing is
    /// drawn.
    /// </summary>
    private static float outcomeTime = -100f;
    /// <summary>
    /// Snapshot of the first slot taken when a result is acknowledged; the outcome flash draws it
    /// when no first preview remains.
    /// </summary>
    private static Item outcomeItem = null;
    private static bool outcomeSuccess = false;
    private static readonly ScrollDragger statsScroller = new ScrollDragger();
    /// <summary>
    /// Reply captured when a presentation starts; DrawDialog falls back to it as the pending recipe
    /// while CraftingService.Preview is null.
    /// </summary>
    private static CraftingService.Reply presentedReply = null;
    /// <summary>
    /// -100 means no presentation; every check compares against -50 rather than testing equality.
    /// </summary>
    private static float presentStartTime = -100f;
    private static readonly ScrollDragger bagScroller = new ScrollDragger(), materialScroller = new ScrollDragger();
    /// <summary>
    /// Order matches the categoryFilter values used in IsBagSlotVisible.
    /// </summary>
    private static readonly string[] CategoryLabels = new string[] { "Tất cả", "Mũ", "Áo", "Vũ khí" };
    private static readonly Color PanelFill = new Color32(0x0E, 0x24, 0x2A, 0xFF);
    private static readonly Color PanelAccentFill = new Color32(0x1B, 0x40, 0x49, 0xFF);
    private static readonly Color AccentColor = new Color32(0x5B, 0xE7, 0xE5, 0xFF);
    private static readonly Color TextColor = new Color32(0xD3, 0xEF, 0xF2, 0xFF);
    private static readonly Color GoldColor = new Color32(0xF5, 0xC5, 0x72, 0xFF);
    private static readonly Color MutedColor = new Color32(0xAE, 0xC2, 0xCD, 0xFF);
    private static readonly Color PositiveColor = new Color32(0x87, 0xE2, 0xB5, 0xFF);
    private static readonly Color NegativeColor = new Color32(0xFF, 0xA3, 0x95, 0xFF);
    private static Vector2 statsScroll = Vector2.zero;
    private static readonly ScrollDragger detailScroller = new ScrollDragger();
    private static Vector2 detailScroll = Vector2.zero;
    /// <summary>
    /// Template id of the protection chip; it is counted across the inventory and pulled out of
    /// mode 0 material lists.
    /// </summary>
    private const int ProtectionChipId = 428;
    /// <summary>
    /// useProtection only changes in mode 0. pickingSecond marks that mode 2 is waiting for its
    /// second item.
    /// </summary>
    private static bool useProtection = false, pickingSecond = false;
    /// <summary>
    /// mode is 0 to 2. The slots are inventory indexes, where -1 means empty.
    /// </summary>
    private static int mode = 0, firstSlot = -1, secondSlot = -1;
    /// <summary>
    /// The previews are clones made by RefreshRecipe. executedFirst and executedSecond hold the
    /// previews at the moment a craft is sent, and they are shown as the "before" item while a
    /// result is displayed.
    /// </summary>
    private static Item firstPreview = null, secondPreview = null, executedFirst = null, executedSecond = null;
    /// <summary>
    /// The last reply the user dismissed or consumed; any Result that is not reference-equal to it
    /// counts as new.
    /// </summary>
    private static CraftingService.Reply acknowledgedResult = null;
    /// <summary>
    /// When non-null, DrawDialog shows a blocking popup until it is dismissed.
    /// </summary>
    private static string errorMessage = null;
    private static Vector2 bagScroll = Vector2.zero, materialScroll = Vector2.zero;
    /// <summary>
    /// Reused every frame; DrawMaterials clears it before refilling.
    /// </summary>
    private static readonly List<CraftingService.Material> materialBuffer = new List<CraftingService.Material>();
    /// <summary>
    /// Inventory indexes shown in the bag grid in display order, rebuilt by DrawBag every frame; a
    /// grid cell number maps to an inventory slot through it.
    /// </summary>
    private static readonly List<int> visibleSlots = new List<int>();

    /// <summary>
    /// Cell size and gap in canvas units; one grid step (stride) is their sum, about 79.93.
    /// </summary>
    private static float CellSize => 74.587944f;
    private static float CellSpacing => 5.3404255f;

    /// <summary>True while an upgrade request is being presented with its progress animation.</summary>
    private static bool IsPresenting => mode == 0 && presentStartTime > -50f
        && (awaitingProtectionConfirm || CraftingService.Executing || (CraftingService.HasResult && Time.unscaledTime - presentStartTime < 1f));

    /// <summary>
    /// Only mode 0 animates. The start time is kept if one is already running, so the confirm round
    /// trip (OnActionClicked, then UpdateResult) continues the same one-second animation instead of
    /// restarting it.
    /// </summary>
    private static void BeginPresentation (CraftingService.Reply reply) { if (mode == 0) { if (presentStartTime < -50f) { presentStartTime = Time.unscaledTime; } presentedReply = reply; } }

    /// <summary>
    /// Clears the popup, animation and stats/detail scrolling, but leaves the slot selections and
    /// previews untouched.
    /// </summary>
    private static void ResetPresentation ()
    {
        detailSlot = -1;
        awaitingProtectionConfirm = false;
        outcomeTime = -100f;
        outcomeItem = null;
        presentStartTime = -100f;
        presentedReply = null;
        statsScroll = Vector2.zero;
        statsScroller.Reset();
        detailScroll = Vector2.zero;
        detailScroller.Reset();
    }

    /// <summary>
    /// DrawDialog draws one mode button per entry, and DrawDetail and DrawDialog index this array
    /// by mode.
    /// </summary>
    private static string[] ModeLabels => WeaponTiers.CurrentPresentation.workshopModes;

    /// <summary>Switch mode, discard old selections, and request data from the server.</summary>
    public static void Open(int mode)
    {
        // Out-of-range arguments clamp to the nearest mode, 0 or 2.
        EquipmentUpgradeView.mode = Mathf.Clamp(mode, 0, 2);
        firstSlot = secondSlot = -1;
        useProtection = pickingSecond = false;
        executedSecond = executedFirst = secondPreview = firstPreview = null;
        acknowledgedResult = null;
        errorMessage = null;
        bagScroll = materialScroll = Vector2.zero;
        categoryFilter = 0;
        bagScroller.Reset();
        materialScroller.Reset();
        ResetPresentation();
        // Clears CraftingService's selection and query from any earlier session as well.
        CraftingService.ClearSelection();
        CraftingService.CancelQuery();
    }

    /// <summary>
    /// Tier 0 is treated as not upgradable by IsUpgradable.
    /// </summary>
    public static int GetItemTier(ItemInfo item) => WeaponTiers.GetTierId(item);
    /// <summary>
    /// Special weapons get the larger of their tier's cap and min(14, HighestMaxEnhancement). For
    /// example, a tier cap of 10 with a highest cap of 15 gives max(10, 14) = 14.
    /// </summary>
    public static int GetMaxLevel(Item e)
    {
        if (e?.Template != null && WeaponTiers.IsSpecialWeapon(e.Template)) return Math.Max(WeaponTiers.GetMaxEnhancement(GetItemTier(e.Template)), Math.Min(14, WeaponTiers.HighestMaxEnhancement));
        return WeaponTiers.GetMaxEnhancement(GetItemTier(e?.Template));
    }
    /// <summary>
    /// Returns null for a missing inventory or an out-of-range index, including -1, so an empty
    /// slot reads as no item.
    /// </summary>
    private static Item GetBagItem(int i) => Player.Inventory is { } a && i >= 0 && i < a.Length ? a[i] : null;
    /// <summary>
    /// Requires a tier above 0 and Enchant exactly 1.
    /// </summary>
    private static bool IsUpgradable(Item e) => e != null && GetItemTier(e.Template) > 0 && e.Enchant == 1;
    /// <summary>
    /// Both items must be upgradable, be distinct objects, share a category and special-weapon
    /// status, and differ in tier or Weight. Two same-tier items at +5 and +7 pass; two same-tier
    /// +5 items fail.
    /// </summary>
    private static bool CanConvert(Item a, Item b) =>
        IsUpgradable(a) && IsUpgradable(b) && !ReferenceEquals(a, b)
        && a.Template.Category == b.Template.Category && WeaponTiers.IsSpecialWeapon(a.Template) == WeaponTiers.IsSpecialWeapon(b.Template)
        && (GetItemTier(a.Template) != GetItemTier(b.Template) || a.Weight != b.Weight);

    /// <summary>
    /// Decides per mode whether an item can be picked. The bag is only read in mode 2, to look for
    /// a partner.
    /// </summary>
    private static bool IsEligible(Item e, Item[] bag)
    {
        if (!IsUpgradable(e))
        {
            return false;
        }
        int limit = GetMaxLevel(e);
        if (mode == 0)
        {
            // Example: with a cap of 10, Weight 9 is eligible and Weight 10 is not.
            return e.Weight < limit;
        }
        if (mode == 1)
        {
            // Mode 1 is the reverse of mode 0. The item must already be at or above its cap, must
            // not be a special weapon, and must have a tier below TierCount.
            return !WeaponTiers.IsSpecialWeapon(e.Template) && GetItemTier(e.Template) < WeaponTiers.TierCount && e.Weight >= limit;
        }
        // In mode 2, an item is eligible only if some other bag item can pair with it through
        // CanConvert.
        if (bag == null)
        {
            return false;
        }
        foreach (Item other in bag)
        {
            if (CanConvert(e, other))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Copies only Template and Weight, giving a snapshot that SameItem can later compare against
    /// the live inventory.
    /// </summary>
    private static Item CloneItem (Item source) => source == null ? null : new Item { Template = source.Template, Weight = source.Weight };
    /// <summary>
    /// Compares by template id and Weight rather than by reference; a null item or template never
    /// matches.
    /// </summary>
    private static bool SameItem (Item a, Item b) => a?.Template != null && b?.Template != null && a.Template.Id == b.Template.Id && a.Weight == b.Weight;

    /// <summary>
    /// Formats with "N0" under the vi-VN culture, so numbers get that culture's thousands grouping
    /// and no decimals.
    /// </summary>
    private static string FormatNumber (long value) => value.ToString("N0", CultureInfo.GetCultureInfo("vi-VN"));

    /// <summary>
    /// Produces "Title +N" for a positive Weight, the bare title at 0, and an empty string for a
    /// missing item.
    /// </summary>
    private static string FormatName (Item e) => e?.Template == null ? "" : e.Template.Title + (e.Weight > 0 ? " +" + e.Weight : "");

    private static Rect MakeRect (float x, float y, float w, float h) => new Rect(x, y, w, h);

    /// <summary>
    /// Tints the built-in white texture, so any colour, including its alpha, fills the rect.
    /// </summary>
    private static void FillRect (Rect rect, Color color) => GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, color, 0f, 0f);

    /// <summary>
    /// Rebuilds the previews from the current slots. While the selection is incomplete it clears
    /// the service selection; once complete it requests a recipe. Callers recompute pickingSecond
    /// afterwards.
    /// </summary>
    private static void RefreshRecipe ()
    {
        materialScroll = Vector2.zero;
        Item a = GetBagItem(firstSlot), b = GetBagItem(secondSlot);
        firstPreview = IsEligible(a, Player.Inventory) ? CloneItem(a) : null;
        // In mode 2, the second preview also exists when the first slot is empty and the second
        // holds an upgradable item, which keeps the second item after the first is removed.
        secondPreview = mode == 2 && (CanConvert(a, b) || (firstSlot < 0 && IsUpgradable(b))) ? CloneItem(b) : null;
        if (firstPreview == null || (mode == 2 && secondPreview == null))
        {
            CraftingService.ClearSelection();
            if (firstPreview != null)
            {
                // Set after ClearSelection, so the prompt stays visible while mode 2 waits for its
                // second item.
                CraftingService.StatusMessage = "Chọn món thứ hai để xem công thức.";
            }
            return;
        }
        // The protection flag is only sent in mode 0. The final false marks a normal query, unlike
        // the confirm request in OnActionClicked, which passes true.
        CraftingService.RequestRecipe(mode, firstSlot, mode == 2 ? secondSlot : -1, mode == 0 && useProtection, false);
    }

    /// <summary>
    /// The first slot survives a mode switch only if it is still eligible in the new mode; the
    /// second slot and all presentation state are always reset.
    /// </summary>
    private static void SwitchMode (int newMode)
    {
        if (mode == newMode)
        {
            return;
        }
        mode = newMode;
        ResetPresentation();
        if (!IsEligible(GetBagItem(firstSlot), Player.Inventory))
        {
            firstSlot = -1;
        }
        secondSlot = -1;
        pickingSecond = false;
        bagScroll = Vector2.zero;
        RefreshRecipe();
    }

    /// <summary>
    /// Used by modes 0 and 1; a normal pick replaces the first slot and clears the second.
    /// </summary>
    private static void SelectSlot (int bag)
    {
        if (pickingSecond) secondSlot = bag; else { firstSlot = bag; secondSlot = -1; }
        pickingSecond = false;
        RefreshRecipe();
    }

    /// <summary>
    /// Clicks are ignored while a request is pending, awaiting its result, or confirming
    /// protection. Mode 2 fills the first slot, then the second, and refuses further picks once
    /// both are set.
    /// </summary>
    private static void OnBagSlotClicked (int bag)
    {
        if (awaitingProtectionConfirm || CraftingService.Pending || CraftingService.AwaitingResult) { return; }
        detailSlot = -1;
        if (mode != 2) { SelectSlot(bag); return; }
        if (firstSlot < 0)
        {
            // If the first slot was emptied while the second stayed, the new first item must be
            // eligible, different from the second, and convertible with it.
            if (!IsEligible(GetBagItem(bag), Player.Inventory) || (secondSlot >= 0 && (bag == secondSlot || !CanConvert(GetBagItem(bag), GetBagItem(secondSlot)))))
            { return; }
            firstSlot = bag;
        }
        else if (secondSlot < 0)
        {
            // The second pick must be a different slot that CanConvert accepts alongside the
            // first.
            if (bag == firstSlot || !CanConvert(GetBagItem(firstSlot), GetBagItem(bag))) { return; }
            secondSlot = bag;
        }
        else
        {
            CraftingService.StatusMessage = "Bấm ô trang bị và chọn Bỏ ra để thay món khác.";
            return;
        }
        RefreshRecipe();
        // Computed after RefreshRecipe, because that call does not touch pickingSecond.
        pickingSecond = firstSlot >= 0 && secondSlot < 0;
    }
    /// <summary>
    /// Slot 0 clears the first item in any mode. Slot 1 can only be removed in mode 2, because in
    /// other modes it shows the result. Any other value does nothing.
    /// </summary>
    private static void RemoveSlot (int slot)
    {
        if (CraftingService.Pending || awaitingProtectionConfirm) { return; }
        if (slot == 0) { firstSlot = -1; }
        else if (slot == 1 && mode == 2) { secondSlot = -1; } else { return; }
        detailSlot = -1;
        RefreshRecipe();
        pickingSecond = mode == 2 && firstSlot >= 0 && secondSlot < 0;
    }
    private static void ToggleProtection ()
    {
        // Toggling only works in mode 0, while idle, and when at least one chip is owned.
        if (mode == 0 && !CraftingService.Pending && !awaitingProtectionConfirm && CountProtectionChips() > 0) { useProtection = !useProtection; }
    }

    /// <summary>
    /// Sums Enchant across every chip stack as the owned count, ignoring negative values.
    /// </summary>
    private static int CountProtectionChips ()
    {
        long total = 0;
        if (Player.Inventory != null)
        {
            foreach (Item e in Player.Inventory)
            {
                if (e?.Template != null && e.Template.Id == ProtectionChipId)
                {
                    total += Mathf.Max(0, e.Enchant);
                }
            }
        }
        // Summed in a long and capped at int.MaxValue, so many large stacks cannot overflow the
        // result.
        return (int)Math.Min(total, int.MaxValue);
    }

    /// <summary>
    /// Runs once per frame before drawing. It ends a finished presentation, consumes a new result,
    /// and carries a pending protection confirmation through to ExecuteCraft.
    /// </summary>
    private static void UpdateResult ()
    {
        CraftingService.Reply reply = CraftingService.Result;
        // Once nothing is in flight or being confirmed, the progress animation state is dropped.
        if (reply == null && !awaitingProtectionConfirm && !CraftingService.Executing)
        {
            presentStartTime = -100f;
            presentedReply = null;
        }
        if (mode == 0 && reply != null && !ReferenceEquals(reply, acknowledgedResult))
        {
            // The result is held back until the presentation has run for one second. For example,
            // if the reply arrives 0.3 s in, this returns each frame until 1 s has passed.
            if (presentStartTime > -50f && Time.unscaledTime - presentStartTime < 1f)
            {
                return;
            }
            presentStartTime = -100f;
            presentedReply = null;
            acknowledgedResult = reply;
            errorMessage = null;
            awaitingProtectionConfirm = false;
            outcomeTime = Time.unscaledTime;
            // Takes the inventory item after the craft, so the flash and popup reflect the new
            // state.
            outcomeItem = CloneItem(GetBagItem(firstSlot));
            outcomeSuccess = reply.success;
            // If the item can still be worked in this mode, a fresh recipe is requested. Otherwise
            // the preview is frozen on the current item and a "maximum level" status is shown.
            if (IsEligible(GetBagItem(firstSlot), Player.Inventory))
            {
                RefreshRecipe();
            }
            else
            {
                firstPreview = CloneItem(GetBagItem(firstSlot));
                CraftingService.ClearSelection();
                CraftingService.StatusMessage = "Trang bị đã đạt cấp nâng cấp tối đa.";
            }
        }
        // The confirmation step only continues once CraftingService is no longer Pending.
        if (!awaitingProtectionConfirm || CraftingService.Pending) { return; }
        awaitingProtectionConfirm = false;
        // The flag is already cleared here, so a result arriving later is handled by the block
        // above.
        if (CraftingService.AwaitingResult) { return; }
        CraftingService.Reply b = CraftingService.Preview;
        errorMessage = ValidateCraft(b);
        // Even when validation passes, the returned preview must carry the protection choice the
        // user currently has selected.
        if (errorMessage == null && b.protection != useProtection) { errorMessage = "Chưa xác nhận đúng lựa chọn Chip Bảo Hộ. Hãy thử lại."; }
        if (errorMessage != null) { return; }
        // The previews are captured before executing so the result view can show what was sent.
        executedFirst = firstPreview; executedSecond = secondPreview; BeginPresentation(b);
        CraftingService.ExecuteCraft();
    }

    /// <summary>
    /// Draws a 3-unit bar on the right edge, with a thumb at least 24 units tall. For a 344-unit
    /// box with 688 of content, the thumb is 172 tall; at scroll 172 it sits 172/344 × (344 − 172)
    /// = 86 below the top.
    /// </summary>
    private static void DrawScrollbar (Rect rect, float scroll, float content)
    {
        if (content <= rect.height) return;
        float h = Mathf.Max(24f, rect.height * rect.height / content);
        FillRect(MakeRect(rect.xMax - 3, rect.y, 3, rect.height), PanelAccentFill);
        FillRect(MakeRect(rect.xMax - 3, rect.y + scroll / (content - rect.height) * (rect.height - h), 3, h), AccentColor);
    }

    private static void DrawPanel (Rect rect, bool accent = false)
    {
        PanelFrame.DrawFramedPanel(rect, 1f, accent ? AccentColor : PanelFrame.DefaultBorderColor, accent ? PanelAccentFill : PanelFill, 8f, accent ? 2f : 1.5f, true, 0);
    }

    /// <summary>
    /// Every label passes through the gem-text normalizer. measured draws a shadowed label through
    /// LevelStyle instead of a plain one.
    /// </summary>
    private static void DrawText (string text, Rect rect, int size = 17, Color? color = null, TextAnchor anchor = TextAnchor.MiddleCenter, bool measured = false)
    {
        text = GemTextNormalizer.ReplaceGemWithDiamond(text);
        if (labelStyle == null) labelStyle = new GUIStyle();
        labelStyle.font = FontManager.GetUiFont(true);
        labelStyle.fontSize = size; labelStyle.alignment = anchor;
        labelStyle.normal.textColor = color ?? TextColor; labelStyle.wordWrap = true;
        labelStyle.clipping = TextClipping.Clip;
        if (measured) LevelStyle.DrawShadowedLabel(rect, new GUIContent(text ?? ""), labelStyle);
        else GUI.Label(rect, text ?? "", labelStyle);
    }

    /// <summary>
    /// Draws the disabled look by halving the alpha, then restores GUI.color. An invisible
    /// GUI.Button over the rect reports the click only when both GUI.enabled and enabled are true.
    /// </summary>
    private static bool DrawButton (string label, Rect rect, bool accent = false, bool enabled = true)
    {
        Color c = GUI.color;
        bool e = GUI.enabled && enabled;
        if (!e) GUI.color = new Color(c.r, c.g, c.b, c.a * 0.5f);
        DrawPanel(rect, accent);
        DrawText(label, rect, 18);
        GUI.color = c;
        return e && GUI.Button(rect, GUIContent.none, GUIStyle.none);
    }

    /// <summary>
    /// The frame is always drawn, even for an empty cell; the icon, sparkles and "+N" badge appear
    /// only for a real item.
    /// </summary>
    private static void DrawItemCell (Item e, Rect rect, bool selected = false)
    {
        PanelFrame.DrawPanel(rect, ReferenceScale, e != null, selected, null, LevelStyle.GetBadgeLevel(e));
        if (e?.Template == null)
        {
            return;
        }
        float p = 4.2723403f;
        ItemRenderer.DrawItemTinted(e, MakeRect(rect.x + p, rect.y + p, rect.width - p * 2, rect.height - p * 2), uiScale, ReferenceScale, false);
        LevelStyle.DrawSparkles(rect, e.Weight);
        if (e.Weight > 0) DrawText("+" + e.Weight, MakeRect(rect.x + 2, rect.y + 1, rect.width - 8, 23), 16, GoldColor, TextAnchor.UpperRight);
    }

    /// <summary>
    /// Clicking a filled slot toggles the detail popup for targetBag (0 or 1); clicking the same
    /// slot again closes it.
    /// </summary>
    private static void DrawSlot (Item e, Rect rect, string empty, string title, int targetBag)
    {
        Rect icon = MakeRect(rect.center.x - CellSize / 2f, rect.y, CellSize, CellSize);
        DrawItemCell(e, icon);
        if (e != null && GUI.enabled && !CraftingService.Pending && GUI.Button(icon, GUIContent.none, GUIStyle.none)) { detailSlot = detailSlot == targetBag ? -1 : targetBag; }
        DrawText(e == null ? empty : title, MakeRect(rect.x, rect.y + CellSize + 5, rect.width, 30), 16);
    }

    private static bool IsBagSlotVisible (int bag, Item[] items)
    {
        // Hides invalid indexes and items already placed in a slot, so nothing can be picked
        // twice.
        if (items == null || bag < 0 || bag >= items.Length || bag == firstSlot || (mode == 2 && bag == secondSlot)) return false;
        Item e = items[bag];
        // While mode 2 waits for the second item, only partners of the first are listed; otherwise
        // the normal per-mode eligibility applies.
        bool ok = mode == 2 && firstSlot >= 0 && secondSlot < 0 ? CanConvert(GetBagItem(firstSlot), e) : IsEligible(e, items);
        // With only the second slot filled, the list is narrowed to items that pair with it.
        if (!ok || (mode == 2 && firstSlot < 0 && secondSlot >= 0 && !CanConvert(e, GetBagItem(secondSlot)))) return false;
        int slot = e.Template.Category;
        // Filters 1, 2 and 3 keep categories 3, 2 and 5; filter 0 keeps everything.
        return (categoryFilter != 1 || slot == 3) && (categoryFilter != 2 || slot == 2) && (categoryFilter != 3 || slot == 5);
    }

    /// <summary>
    /// Draws the category tabs and the scrollable bag grid, and turns a click-not-drag into
    /// OnBagSlotClicked. Changing the filter resets the scroll.
    /// </summary>
    private static void DrawBag (Item selected)
    {
        DrawText(pickingSecond ? "Chọn món thứ hai" : "Trang bị", MakeRect(605, 122, 405, 30), 21, TextColor, TextAnchor.MiddleLeft);
        for (int i = 0; i < CategoryLabels.Length; i++)
        { if (DrawButton(CategoryLabels[i], MakeRect(605 + i * 104, 157, 98, 32), categoryFilter == i, true)) { categoryFilter = i; bagScroll = Vector2.zero; } }
        visibleSlots.Clear();
        Item[] bag = Player.Inventory;
        if (bag != null)
            for (int i = 0; i < bag.Length; i++)
                if (IsBagSlotVisible(i, bag)) visibleSlots.Add(i);
        Rect box = MakeRect(605, 198, 414, 344);
        float stride = CellSize + CellSpacing;
        // For example, (414 − 5 + 5.34) / 79.93 ≈ 5.18, which floors to 5 columns; at least 1
        // column is always kept.
        int columns = Mathf.Max(1, Mathf.FloorToInt((box.width - 5f + CellSpacing) / stride));
        // The content height is never below the box. For example, 12 items make 3 rows: 3 × 79.93
        // − 5.34 ≈ 234, which is raised to 344.
        float content = Mathf.Max(box.height, Mathf.CeilToInt(visibleSlots.Count / (float)columns) * stride - CellSpacing);
        if (bagScroller.HandleScroll(box, ref bagScroll, content, out Vector2 press))
        {
            // press is already in content coordinates. Example: (90, 10) gives cx 1, cy 0, k 1; 90
            // mod 79.93 ≈ 10 is below 74.59, so cell 1 is hit, while a press landing in a gap
            // fails the modulo test.
            int cx = Mathf.FloorToInt(press.x / stride), cy = Mathf.FloorToInt(press.y / stride), k = cy * columns + cx;
            if (cx >= 0 && cx < columns && k >= 0 && k < visibleSlots.Count && press.x % stride < CellSize && press.y % stride < CellSize)
                OnBagSlotClicked(visibleSlots[k]);
        }
        GUI.BeginGroup(box);
        try
        {
            // At least four rows are drawn so the grid still looks full; cells beyond visibleSlots
            // are drawn empty.
            int cells = Mathf.Max(columns * 4, Mathf.CeilToInt(visibleSlots.Count / (float)columns) * columns);
            for (int n = 0; n < cells; n++)
            {
                Rect cell = MakeRect(n % columns * stride, n / columns * stride - bagScroll.y, CellSize, CellSize);
                // Cells entirely above or below the box are skipped.
                if (cell.yMax < 0 || cell.y > box.height) continue;
                int bagIndex = n < visibleSlots.Count ? visibleSlots[n] : -1;
                DrawItemCell(bagIndex < 0 ? null : bag[bagIndex], cell, bagIndex >= 0 && (bagIndex == firstSlot || bagIndex == secondSlot));
            }
        }
        finally { GUI.EndGroup(); }
        DrawScrollbar(box, bagScroll.y, content);
        if (visibleSlots.Count == 0) DrawText("Không còn trang bị phù hợp trong túi.", MakeRect(box.x, box.yMax - 25, box.width, 25), 14, MutedColor);
    }

    /// <summary>
    /// Slot 0 shows the first bag item. Slot 1 shows the second bag item in mode 2; in other modes
    /// it builds a result item from the preview's afterId and afterLevel, or returns null if the
    /// registry has no such template.
    /// </summary>
    private static Item GetDetailItem () => detailSlot == 0 ? GetBagItem(firstSlot) : detailSlot == 1 ? mode == 2 ? GetBagItem(secondSlot) : (CraftingService.Preview is { } r && ItemRegistry.Find(r.afterId.ToString()) is { } item ? new Item { Template = item, Weight = r.afterLevel } : null) : null;
    /// <summary>
    /// Only real bag selections can be removed; the result view in modes 0 and 1 is read-only.
    /// </summary>
    private static bool CanRemoveDetail => detailSlot == 0 || (detailSlot == 1 && mode == 2);
    /// <summary>
    /// Bag items use the regular tooltip lines. The result view lists Template.Stack as the
    /// required level, followed by each preview stat's after value, and a fallback line when there
    /// are no stats.
    /// </summary>
    private static List<string> BuildDetailLines (Item equipment)
    {
        if (detailSlot == 0 || mode == 2) return ItemHelper.BuildTooltipLines(equipment, true);
        var lines = new List<string>();
        if (equipment?.Template == null) return lines;
        lines.Add("Cấp độ yêu cầu: " + equipment.Template.Stack);
        CraftingService.Stat[] stats = CraftingService.Preview?.stats;
        if (stats != null) foreach (CraftingService.Stat stat in stats)
            if (stat != null)
            {
                string n = stat.name ?? "Chỉ số";
                // A "#" in the name is replaced by the formatted value, for example "Attack +#"
                // with 1200 gives "Attack +" followed by 1200 in vi-VN grouping; without "#", the
                // value is appended after a colon.
                lines.Add(n.Contains("#") ? n.Replace("#", FormatNumber(stat.after)) : n + ": " + FormatNumber(stat.after));
            }
        if (stats == null || stats.Length == 0) lines.Add("Chưa có chỉ số kết quả từ server.");
        return lines;
    }
    private static void CloseDetail ()
    {
        detailSlot = -1;
        detailScroll = Vector2.zero;
        detailScroller.Reset();
    }
    /// <summary>
    /// Draws a dimmed overlay with the item popup. The popup closes itself if the item has
    /// vanished, and it closes on X or Escape, consuming the key event.
    /// </summary>
    private static void DrawDetail ()
    {
        Item equipment = GetDetailItem();
        if (equipment?.Template == null) { CloseDetail(); return; }
        FillRect(MakeRect(0, 0, CanvasWidth, CanvasHeight), new Color(0, 0, 0, .42f));
        DrawPanel(MakeRect(360, 160, 400, 350), true);
        DrawItemCell(equipment, MakeRect(377, 178, CellSize, CellSize));
        DrawText(FormatName(equipment), MakeRect(465, 173, 241, 76), 22, LevelStyle.PulseColor(equipment.Weight, TextColor), TextAnchor.MiddleLeft, equipment.Weight > 0);
        if (DrawButton("X", MakeRect(719, 172, 29, 29)) || (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Escape)) { if (Event.current.type == EventType.KeyDown) Event.current.Use(); CloseDetail(); return; }
        bool result = detailSlot == 1 && mode != 2;
        DrawText(result ? "Trang bị sau " + ModeLabels[mode].ToLowerInvariant() : "Thông tin trang bị", MakeRect(377, 258, 365, 25), 15, AccentColor, TextAnchor.MiddleLeft);
        List<string> lines = BuildDetailLines(equipment);
        // Socket icons come from ItemHelper and only for bag items. A value of 0 or above is a
        // sprite, -1 draws an empty ring, and any other value draws "?".
        List<int> s = result ? null : ItemHelper.GetSlotIndices(equipment);
        Rect viewport = MakeRect(378, 289, 364, 132);
        const float iconRow = 37f, lineHeight = 27f;
        // The socket row adds 37 units of height only when there is at least one socket.
        float sockets = s != null && s.Count > 0 ? iconRow : 0;
        float content = Mathf.Max(viewport.height, sockets + lines.Count * lineHeight);
        detailScroller.HandleScroll(viewport, ref detailScroll, content, out _);
        GUI.BeginGroup(viewport);
        try
        {
            if (s != null) for (int i = 0; i < s.Count; i++)
                {
                    Rect tile = MakeRect(i * iconRow, -detailScroll.y, 32, 32);
                    DrawPanel(tile);
                    if (s[i] >= 0) ItemRenderer.DrawSpriteTinted(s[i], MakeRect(tile.x + 3, tile.y + 3, 26, 26), uiScale);
                    else DrawText(s[i] == -1 ? "○" : "?", tile, 19, MutedColor);
                }
            for (int i = 0; i < lines.Count; i++)
                DrawText(lines[i], MakeRect(0, sockets + i * lineHeight - detailScroll.y, 349, lineHeight), 17, TextColor, TextAnchor.MiddleLeft);
        }
        finally { GUI.EndGroup(); }
        DrawScrollbar(viewport, detailScroll.y, content);
        DrawText(equipment.Template.Description, MakeRect(378, 425, 364, 32), 14, MutedColor, TextAnchor.MiddleLeft);
        // Removing is disabled while a request is pending or a protection confirmation is under
        // way.
        if (CanRemoveDetail) { if (DrawButton("Bỏ ra", MakeRect(378, 467, 364, 31), true, !CraftingService.Pending && !awaitingProtectionConfirm)) { RemoveSlot(detailSlot); CloseDetail(); } }
        else DrawText("Chỉ xem thông tin trang bị kết quả", MakeRect(378, 467, 364, 31), 15, MutedColor);
    }

    /// <summary>
    /// Lays out materials three per row, 145 wide and 92 tall each. In mode 0 the protection chip
    /// is taken from the reply and always added as the last cell, even when the reply has none.
    /// </summary>
    private static void DrawMaterials (CraftingService.Reply reply)
    {
        Rect area = MakeRect(104, 387, 449, 92);
        materialBuffer.Clear();
        CraftingService.Material heat = null;
        if (reply?.materials != null) foreach (CraftingService.Material mat in reply.materials)
            {
                if (mat != null)
                {
                    // In upgrade mode the protection chip always takes the last cell.
                    if (mode == 0 && mat.id == ProtectionChipId) heat = mat; else materialBuffer.Add(mat);
                }
            }
        // Because this always adds an entry in mode 0, even null, the chip cell is always shown
        // and count is never 0 in that mode.
        if (mode == 0) materialBuffer.Add(heat);
        int count = materialBuffer.Count;
        if (count == 0) { DrawText(reply == null ? "Chọn trang bị để xem nguyên liệu" : "Không cần nguyên liệu", area, 16, MutedColor); return; }
        // For example, 4 materials make 2 rows, so content is 184 and the area scrolls by 92.
        float content = Mathf.Max(92, Mathf.CeilToInt(count / 3f) * 92);
        bool hover = materialScroller.HandleScroll(area, ref materialScroll, content, out Vector2 pressed);
        GUI.BeginGroup(area);
        try
        {
            for (int i = 0; i < count; i++) {
            CraftingService.Material item = materialBuffer[i];
            // The chip cell is identified by its position, not its data, because its entry may be
            // null.
            bool protection = mode == 0 && i == count - 1;
            float column = i % 3 * 145;
            float row = i / 3 * 92 - materialScroll.y;
            Rect cell = MakeRect(column + (138f - CellSize) / 2f, row, CellSize, CellSize);
            PanelFrame.DrawPanel(cell, ReferenceScale, true, protection && useProtection, null, 0);
            int itemId = protection ? ProtectionChipId : item.id;
            ItemInfo def = ItemRegistry.Find(itemId.ToString());
            // The registry template's Width is used as the sprite id. If no template is found, the
            // material's own icon is used, or 0 to skip drawing.
            int icon = def == null ? item == null ? 0 : item.icon : def.Width;
            if (icon > 0) ItemRenderer.DrawSpriteTinted(icon, MakeRect(cell.x + 4.2723403f, row + 4.2723403f, cell.width - 8.544681f, cell.height - 8.544681f), uiScale);
                // The chip cell shows the owned count, green when above zero. Other cells show
                // have/need, green when have covers need.
                DrawText(protection ? FormatNumber(CountProtectionChips()) : FormatNumber(item.have) + "/" + FormatNumber(item.need), MakeRect(cell.x + 2, cell.yMax - 23, cell.width - 4, 23), 15, protection ? (CountProtectionChips() > 0 ? PositiveColor : NegativeColor) : item.have >= item.need ? PositiveColor : NegativeColor);
                DrawText(protection ? "Chip Bảo Hộ" : item.name ?? def?.Title, MakeRect(column, row + CellSize, 138, 17), 12);
                // pressed is in content coordinates while cell already includes the −scroll
                // offset, so scroll is subtracted before the hit test. A click-not-drag on the
                // chip cell toggles protection.
                if (protection) { DrawPanel(MakeRect(cell.xMax - 22, cell.y + 3, 19, 19), useProtection); DrawText(useProtection ? "✓" : "", MakeRect(cell.xMax - 22, cell.y + 2, 19, 19), 17, AccentColor); if (hover && cell.Contains(pressed - new Vector2(0, materialScroll.y))) ToggleProtection(); }
            }
        } finally { GUI.EndGroup(); }
        DrawScrollbar(area, materialScroll.y, content);
    }

    /// <summary>
    /// Ignored while anything is in flight. When a result is showing, the button acts as "continue"
    /// and only refreshes the recipe.
    /// </summary>
    private static void OnActionClicked (CraftingService.Reply result, CraftingService.Reply pending)
    {
        if (CraftingService.Pending || CraftingService.Executing || CraftingService.AwaitingResult || awaitingProtectionConfirm) return;
        if (result != null) { RefreshRecipe(); return; }
        // In mode 0, if the preview was built with a different protection flag, a confirming
        // recipe request (last argument true) is sent first. UpdateResult then validates and
        // executes once the request is no longer pending.
        if (mode == 0 && pending != null && pending.protection != useProtection && firstPreview != null)
        {
            BeginPresentation(pending);
            awaitingProtectionConfirm = true;
            CraftingService.RequestRecipe(mode, firstSlot, -1, useProtection, true);
        }
        else { errorMessage = ValidateCraft(pending); if (errorMessage == null) { executedFirst = firstPreview; executedSecond = secondPreview; BeginPresentation(pending); CraftingService.ExecuteCraft(); } }
    }

    /// <summary>
    /// Shows before→after stat rows in a scrollable strip, or the reply's before/after text when
    /// there are no stats, followed by the success chance.
    /// </summary>
    private static void DrawStats (CraftingService.Reply reply)
    {
        Rect area = MakeRect(106, 302, 437, 46);
        if (reply?.stats is not { Length: > 0 } rows)
        {
            DrawText(reply == null ? "Chọn trang bị để xem chỉ số" : reply.before + " → " + reply.after, area, 15, MutedColor);
        }
        else
        {
            const float compareRow = 23f;
            float content = Mathf.Max(area.height, rows.Length * compareRow);
            statsScroller.HandleScroll(area, ref statsScroll, content, out _);
            GUI.BeginGroup(area);
            try
            {
                for (int k = 0; k < rows.Length; k++)
                {
                    CraftingService.Stat stat = rows[k];
                    if (stat == null)
                        continue;
                    float y = k * compareRow - statsScroll.y;
                    // The name is cleaned for the compact row, for example "Attack: +#" becomes
                    // "Attack" after removing "#", trimming, and stripping trailing '+', ':' and
                    // spaces.
                    string name = (stat.name ?? "Chỉ số").Replace("#", "").Trim().TrimEnd('+', ':', ' ');
                    // Positive values get an explicit '+'. Negative values keep the sign from
                    // formatting, and zero has no sign.
                    string before = (stat.before > 0 ? "+" : "") + FormatNumber(stat.before);
                    string after = (stat.after > 0 ? "+" : "") + FormatNumber(stat.after);
                    DrawText(name, MakeRect(1, y, 181, 23), 16, TextColor, TextAnchor.MiddleLeft);
                    DrawText(before, MakeRect(188, y, 70, 23), 17, TextColor, TextAnchor.MiddleRight);
                    DrawText("➜", MakeRect(275, y, 38, 23), 20, AccentColor);
                    DrawText(after, MakeRect(327, y, 95, 23), 17, PositiveColor, TextAnchor.MiddleRight);
                    // A divider is drawn under every row except the last.
                    if (k < rows.Length - 1) FillRect(MakeRect(1, y + compareRow - 1f, 421, .6f), PanelAccentFill);
                }
            }
            finally { GUI.EndGroup(); }
            DrawScrollbar(area, statsScroll.y, content);
        }
        DrawText(reply == null ? "Tỉ lệ thành công: —" : "Tỉ lệ thành công: " + reply.chance + "%", MakeRect(106, 349, 437, 23), 15, PositiveColor);
    }

    /// <summary>
    /// Plays for 1.6 s after outcomeTime. During the first 0.7 s, glow rings pulse around both
    /// cells, with a sine fade that peaks at 0.35 s. The banner rises 43 units per second and stays
    /// opaque until 1.05 s, then fades to 0 by 1.6 s.
    /// </summary>
    private static void DrawOutcomeEffect ()
    {
        float t = Time.unscaledTime - outcomeTime;
        if (t < 0 || t > 1.6f) { return; }
        if (t < .7f)
        {
            float fade = Mathf.Sin(t / .7f * Mathf.PI);
            for (int i = 0; i < 2; i++)
            {
                Rect box = MakeRect((i == 0 ? 193 : 456) - CellSize / 2, 180, CellSize, CellSize);
                // The acknowledged snapshot is drawn under the glow only when the first preview is
                // gone.
                if (firstPreview == null && outcomeItem != null) DrawItemCell(outcomeItem, box);
                // Draws four nested rounded rects from outermost to innermost. The innermost (s =
                // 0) is the strongest, green-white on success and red on failure.
                for (int s = 3; s >= 0; s--)
                {
                    float grow = (4 + s * 6) * fade;
                    GUI.DrawTexture(MakeRect(box.x - grow, box.y - grow, box.width + grow * 2, box.height + grow * 2), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, outcomeSuccess ? new Color(.7f, 1, 1, fade * (s == 0 ? .7f : .1f)) : new Color(1, .18f, .12f, fade * (s == 0 ? .65f : .12f)), 0, 8f);
                }
            }
        }
        float alpha = Mathf.Clamp01((1.6f - t) / .55f);
        Rect r = MakeRect(80, 188 - t * 43, 490, 42);
        string msg = outcomeSuccess ? "Nâng cấp thành công" : "Nâng cấp thất bại";
        DrawText(msg, MakeRect(r.x + 1, r.y + 2, r.width, r.height), 27, new Color(0, 0, 0, alpha));
        DrawText(msg, r, 27, outcomeSuccess ? new Color(.6f, 1, .72f, alpha) : new Color(1, .25f, .22f, alpha));
    }

    /// <summary>
    /// Shown only while IsPresenting. The outline pulses twice per second, eight trailing dots
    /// cross between the cells about 1.3 times per second on a sine path, the bar fills over one
    /// second, and the label shows 1 to 3 dots, changing every third of a second.
    /// </summary>
    private static void DrawProgressEffect ()
    {
        if (!IsPresenting) return;

        float t = Mathf.Max(0, Time.unscaledTime - presentStartTime);
        float pulse = .5f + .5f * Mathf.Sin(t * Mathf.PI * 4f);
        for (int i = 0; i < 2; i++)
            DrawOutline(MakeRect((i == 0 ? 193 : 456) - CellSize / 2 - 3, 177, CellSize + 6, CellSize + 6), new Color(AccentColor.r, AccentColor.g, AccentColor.b, .35f + pulse * .5f), 2);

        for (int i = 0; i < 8; i++)
        {
            float x = Mathf.Repeat(t * 1.3f - i * .055f, 1f);
            float left = Mathf.Lerp(239, 407, x);
            float y = 217 + Mathf.Sin(x * Mathf.PI * 2f) * 7f;
            float d = i == 0 ? 6 : 3;
            FillRect(MakeRect(left - d / 2, y - d / 2, d, d), new Color(.65f, 1f, 1f, 1f - i / 9f));
        }

        DrawPanel(MakeRect(280, 245, 90, 7));
        // The one-second fill matches the one-second hold that UpdateResult applies before
        // consuming a result.
        FillRect(MakeRect(282, 247, 86 * Mathf.Clamp01(t / 1f), 3), AccentColor);
        DrawText("Đang nâng cấp" + new string('.', 1 + (int)(t * 3) % 3), MakeRect(260, 259, 132, 28), 16, AccentColor);
    }

    /// <summary>
    /// Draws the whole dialog in scaled canvas space. GUI matrix, colour and enabled state are
    /// reset first and restored in finally, even on an early return.
    /// </summary>
    private static void DrawDialog (float screenW, float screenH, Rect safe, int heat)
    {
        var matrix = GUI.matrix;
        var color = GUI.color;
        bool enabled = GUI.enabled;
        GUI.matrix = Matrix4x4.identity;
        GUI.color = Color.white;
        GUI.enabled = true;
        try
        {
            FillRect(MakeRect(0, 0, screenW, screenH), new Color(0, 0, 0, .7f));

            // Fits a 960×540 reference into the safe area, then applies the platform scale and
            // divides by ReferenceScale. For example, a 1920×1080 safe area at platform scale 1
            // gives 2 / 1.0680851 ≈ 1.87.
            float sx = Mathf.Min(safe.width / 960f, safe.height / 540f), s = sx * MainMenuUi.PlatformUiScale / ReferenceScale;
            uiScale = s;
            // A non-positive scale draws only the backdrop.
            if (s <= 0f) return;

            // Screen.safeArea has its origin at the bottom while GUI has its origin at the top, so
            // the vertical offset starts from screenH − safe.yMax.
            GUI.matrix = Matrix4x4.TRS(new Vector3(safe.x + (safe.width - CanvasWidth * s) / 2f,
                screenH - safe.yMax + (safe.height - CanvasHeight * s) / 2f, 0f), Quaternion.identity, new Vector3(s, s, 1f));

            // The result is hidden while the progress animation runs, so the outcome cannot appear
            // early.
            CraftingService.Reply presentation = IsPresenting ? null : CraftingService.Result;
            // When the service has no preview during a presentation, the reply captured at its
            // start is used.
            CraftingService.Reply pending = CraftingService.Preview ?? (IsPresenting ? presentedReply : null);
            // outcome is a new, unacknowledged result. failed is true whenever any popup is due
            // and blocks the main controls. busy covers execution and the animation.
            bool outcome = presentation != null && !ReferenceEquals(presentation, acknowledgedResult) && !IsPresenting, failed = outcome || errorMessage != null || detailSlot >= 0, busy = CraftingService.Executing || IsPresenting;
            PanelFrame.DrawFramedPanel(MakeRect(48f, 32f, 1004f, 576), 1f, PanelFrame.DefaultBorderColor, PanelFill, 16f, 4f, true, 0); DrawPanel(MakeRect(59f, 43, 982, 47));
            DrawText("Cường hoá trang bị", MakeRect(110, 45, 870, 42), 27, null, TextAnchor.MiddleCenter);
            // Closing is only possible when idle with no popup. It resets the shared upgrade state
            // and the service selection, then stops drawing.
            if (DrawButton("X", MakeRect(995, 50, 35, 33), false, !busy && !failed) || (!busy && !failed && Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Escape))
            { if (Event.current.type == EventType.KeyDown) Event.current.Use(); UpgradeState.ResetUpgradeState(); CraftingService.ClearSelection(); return; }
            // Disabling the GUI here also makes every ScrollDragger drop its press, so the lists
            // freeze under a popup.
            GUI.enabled = !busy && !CraftingService.AwaitingResult && !failed;

            for (int k = 0; k < ModeLabels.Length; k++) if (DrawButton(ModeLabels[k], MakeRect(68 + k * 171, 96, 166, 36), mode == k))
                SwitchMode(k);

            DrawPanel(MakeRect(68, 139, 514, 409));
            DrawPanel(MakeRect(591, 113, 441, 435));
            DrawBag(GetBagItem(firstSlot));
            // With a result showing, the left cell shows the item as it was sent (executedFirst)
            // instead of the live preview. The target template id comes from the result or the
            // pending recipe.
            Item shown = presentation == null ? firstPreview : executedFirst, result = null; int actualId = presentation == null ? pending != null ? pending.afterId : 0 : presentation.afterId;
            ItemInfo actual = actualId > 0 ? ItemRegistry.Find(actualId.ToString()) : null;
            if (actual != null) result = new Item { Template = actual, Weight = presentation == null ? pending.afterLevel : presentation.afterLevel };
            // If the result names no known template, the live bag item is shown as the result, but
            // only when it differs from what was executed.
            if (result == null && presentation != null && GetBagItem(firstSlot)?.Template != null && !SameItem(GetBagItem(firstSlot), executedFirst)) result = GetBagItem(firstSlot);
            DrawText(shown == null ? "Chọn trang bị" : FormatName(shown), MakeRect(95, 144, 459, 29), 22, LevelStyle.PulseColor(shown?.Weight ?? 0, TextColor), TextAnchor.MiddleCenter, (shown?.Weight ?? 0) > 0);
            DrawSlot(shown, MakeRect(95, 180, 196, 110), "Chọn trang bị 1", mode == 2 ? "Trang bị 1" : "Hiện tại", 0);
            DrawText("➜", MakeRect(296f, 185, 60, 60), 36, AccentColor);
            // In mode 2 the right cell is the second bag item. Otherwise it is the computed
            // result, with the pending recipe's after text as the empty label.
            DrawSlot(mode == 2 ? GetBagItem(secondSlot) : result, MakeRect(358, 180, 196, 110), mode == 2 ? "Chọn trang bị 2" : pending == null ? "Chờ công thức" : pending.after, mode == 2 ? "Trang bị 2" : presentation == null ? "Sau " + ModeLabels[mode].ToLowerInvariant() : "Kết quả", 1);
            DrawPanel(MakeRect(94f, 296f, 461f, 81f));
            if (mode == 2) { DrawText(firstSlot < 0 ? "Chọn trang bị thứ nhất trong túi" : secondSlot < 0 ? "Chọn tiếp trang bị thứ hai trong túi" : "Bấm vào ô trang bị để bỏ ra hoặc thay món khác", MakeRect(106, 302, 437, 30), 16); DrawText(pending?.other ?? "Chọn hai món cùng loại khác bậc hoặc cấp cộng.", MakeRect(106, 337, 437, 34), 14, MutedColor); }
            else DrawStats(pending);
            DrawMaterials(pending);
            if (mode == 0) DrawText(useProtection ? "✓ Sử dụng Chip Bảo Hộ" : "Bấm ô Chip Bảo Hộ để sử dụng", MakeRect(111, 481, 427, 26), 15, useProtection ? AccentColor : MutedColor);
            CurrencyUi.DrawIcon("coin", MakeRect(106, 513, 25, 25), false);
            DrawText(pending == null ? "—" : FormatNumber(pending.gold), MakeRect(139, 512, 151, 28), 18, GoldColor);
            // The label switches between busy, "continue" after a result, and the mode name. The
            // button stays disabled while a request is pending.
            if (DrawButton(busy ? "Đang xử lý…" : presentation != null ? "Tiếp tục" : ModeLabels[mode], MakeRect(309, 510, 244, 32), true, !CraftingService.Pending)) OnActionClicked(presentation, pending);
            DrawPanel(MakeRect(68f, 558, 210, 34)); DrawPanel(MakeRect(285f, 558, 210, 34));
            CurrencyUi.DrawIcon("coin", MakeRect(75, 563, 25, 25), false); CurrencyUi.DrawIcon("gem", MakeRect(292f, 563, 25, 25), false);
            DrawText(FormatNumber(GameBootstrap2.Navigator?.Gold ?? 0), MakeRect(106f, 558, 163f, 34), 16, GoldColor, TextAnchor.MiddleRight);
            DrawText(FormatNumber(GameBootstrap2.Navigator?.Gems ?? 0), MakeRect(323f, 558f, 163f, 34), 16, AccentColor, TextAnchor.MiddleRight);
            // The service status line is hidden during the animation and while a result is held.
            if (!IsPresenting && !CraftingService.HasResult) DrawText(CraftingService.StatusMessage, MakeRect(505, 554, 526, 42), 14, TextColor);
            // The failure note reflects the current choice. With protection on, the level is kept;
            // if the preview assumed protection but it is now off, a note says so; otherwise the
            // reply's failureLevel is shown.
            if (mode == 0 && pending != null) DrawText(useProtection ? "Nếu thất bại: giữ nguyên cấp" : pending.protection ? "Không dùng Chip Bảo Hộ" : "Nếu thất bại: +" + pending.failureLevel, MakeRect(100, 596, 450, 20), 12, MutedColor);
            DrawOutcomeEffect();
            DrawProgressEffect();
            // Enabled is restored here so the popups drawn below stay clickable while the main
            // controls are blocked.
            GUI.enabled = true;
            // The detail popup is drawn only when no outcome or error popup is pending.
            if (detailSlot >= 0 && !outcome && errorMessage == null) { DrawDetail(); return; }
            if (outcome || errorMessage != null)
            {
                FillRect(MakeRect(0, 0, CanvasWidth, CanvasHeight), new Color(0, 0, 0, .72f));
                DrawPanel(MakeRect(230, 199, 640, 242), true);
                // The title is success or failure for an outcome; an error-only popup gets a
                // neutral title in gold.
                DrawText(outcome ? presentation.success ? "Thành công" : "Thất bại" : "Chưa thể thực hiện", MakeRect(251, 216, 598, 43), 28, outcome && presentation.success ? PositiveColor : GoldColor);
                DrawText(outcome ? presentation.message ?? presentation.after : errorMessage, MakeRect(262, 270, 576, 90), 21);
                // Dismissing clears the error and records the shown result as acknowledged, so the
                // same reply does not trigger the popup again.
                if (DrawButton("Đóng", MakeRect(450, 383, 200, 38), true) || (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Escape))
                { if (Event.current.type == EventType.KeyDown) Event.current.Use(); errorMessage = null; acknowledgedResult = presentation; }
            }
        }
        finally { GUI.matrix = matrix; GUI.color = color; GUI.enabled = enabled; }
    }

    /// <summary>
    /// Draws four bars of thickness b along the inside edges of rect.
    /// </summary>
    private static void DrawOutline (Rect rect, Color color, float b)
    {
        FillRect(MakeRect(rect.x, rect.y, rect.width, b), color); FillRect(MakeRect(rect.x, rect.yMax - b, rect.width, b), color);
        FillRect(MakeRect(rect.x, rect.y, b, rect.height), color); FillRect(MakeRect(rect.xMax - b, rect.y, b, rect.height), color);
    }
    /// <summary>
    /// Checks in order and returns the first message, or null when the craft may run. The order is:
    /// first item chosen; second item in mode 2; a reply exists; materials and gold suffice;
    /// reply.enough; and a non-empty nonce.
    /// </summary>
    private static string ValidateCraft (CraftingService.Reply reply)
    {
        if (firstPreview == null) return "Hãy chọn trang bị trong túi.";
        if (mode == 2 && (pickingSecond || secondPreview == null)) return "Hãy chọn món thứ hai để chuyển hóa.";
        if (reply == null) return CraftingService.StatusMessage;
        if (reply.materials != null) foreach (CraftingService.Material m in reply.materials)
                if (m != null && m.have < m.need) return "Chưa đủ nguyên liệu.";
        // A missing navigator counts as zero gold, so any positive cost fails.
        if (reply.gold > (GameBootstrap2.Navigator?.Gold ?? 0)) return "Chưa đủ vàng.";
        return !reply.enough ? (!string.IsNullOrWhiteSpace(reply.message) ? reply.message : CraftingService.StatusMessage) : string.IsNullOrEmpty(reply.nonce) ? "Công thức chưa có mã xác nhận. Hãy chọn lại trang bị." : null;
    }

    /// <summary>
    /// Uses the full screen and Unity's safe area.
    /// </summary>
    public static void Draw ()
    {
        DrawAt(Screen.width, Screen.height, Screen.safeArea);
    }

    /// <summary>
    /// The order matters. Timeout and result handling run first, so the selection checks below see
    /// the state after any craft.
    /// </summary>
    public static void DrawAt (float screenW, float screenH, Rect safe)
    {
        CraftingService.CheckTimeout(); UpdateResult();
        Item left = GetBagItem(firstSlot), right = GetBagItem(secondSlot); int heat = CountProtectionChips();
        if (!CraftingService.Executing && !CraftingService.HasResult && !CraftingService.AwaitingResult)
        {
            // In mode 0, an item that just reached its cap is no longer eligible. It is kept
            // anyway while it still matches its preview snapshot.
            var current = mode == 0 && IsUpgradable(left) && SameItem(left, firstPreview);
            // The first slot is dropped if its item changed since the snapshot or is ineligible
            // and not being kept. Both slots are cleared and the recipe is refreshed.
            if (firstSlot >= 0 && (!IsEligible(left, Player.Inventory) && !current || !SameItem(left, firstPreview))) { firstSlot = secondSlot = -1; pickingSecond = false; RefreshRecipe(); }
            // The second slot is dropped if it changed or no longer pairs with the first. A lone
            // upgradable second item in mode 2 with an empty first slot is allowed to stay.
            if (secondSlot >= 0 && ((!CanConvert(left, right) && (mode != 2 || firstSlot >= 0 || !IsUpgradable(right))) || !SameItem(right, secondPreview))) { secondSlot = -1; RefreshRecipe(); }
            // Protection is switched off automatically once no chips remain.
            if (useProtection && heat == 0) useProtection = false;
        }
        DrawDialog(screenW, screenH, safe, heat);
    }

    /// <summary>Wheel and drag scrolling for a clipped area; reports a click that was not a drag.</summary>
    private sealed class ScrollDragger
    {
        /// <summary>
        /// State for one press: whether it is held, and whether it has moved far enough to count as
        /// a drag.
        /// </summary>
        private bool pressed, dragging;
        private Vector2 pressPosition;
        /// <summary>
        /// The scroll value at press time; a drag offsets from it rather than accumulating per
        /// event.
        /// </summary>
        private float pressScroll;

        public void Reset ()
        {
            pressed = dragging = false;
        }

        /// <summary>
        /// Clamps scroll to 0 through content minus height on every call. Each wheel step moves 24
        /// units. Returns true only when a press inside the area is released inside it without
        /// dragging, and press then holds the release point in content coordinates.
        /// </summary>
        public bool HandleScroll (Rect area, ref Vector2 scroll, float content, out Vector2 press)
        {
            press = Vector2.zero;
            Event e = Event.current;
            float max = Mathf.Max(0f, content - area.height);
            scroll.y = Mathf.Clamp(scroll.y, 0f, max);
            // While the GUI is disabled, any held press is dropped, so it cannot complete later as
            // a click.
            if (!GUI.enabled)
            {
                Reset();
                return false;
            }
            if (e.type == EventType.ScrollWheel && area.Contains(e.mousePosition))
            {
                scroll.y = Mathf.Clamp(scroll.y + e.delta.y * 24f, 0f, max);
                e.Use();
            }
            if (e.type == EventType.MouseDown && e.button == 0 && area.Contains(e.mousePosition))
            {
                pressed = true;
                dragging = false;
                pressPosition = e.mousePosition;
                pressScroll = scroll.y;
                e.Use();
            }
            if (pressed && e.type == EventType.MouseDrag)
            {
                // A move beyond 6 units (squared distance 36) turns the press into a drag for the
                // rest of that press.
                dragging |= (e.mousePosition - pressPosition).sqrMagnitude > 36f;
                if (dragging)
                {
                    scroll.y = Mathf.Clamp(pressScroll + pressPosition.y - e.mousePosition.y, 0f, max);
                }
                e.Use();
            }
            // An Ignore event, such as a release outside the window, ends the press but never
            // counts as a click.
            if (pressed && (e.rawType == EventType.MouseUp || e.type == EventType.Ignore))
            {
                bool clicked = !dragging && e.type != EventType.Ignore && area.Contains(e.mousePosition);
                // Converts to content coordinates by removing the area's offset and adding the
                // current scroll.
                press = e.mousePosition - area.position + scroll;
                Reset();
                e.Use();
                return clicked;
            }
            return false;
        }
    }
}
