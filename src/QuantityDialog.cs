/*
 * Asks for a stack quantity and then uses, sells or hands over that many of one inventory item. A
 * static opener builds the dialog and either confirms a one-item stack at once or makes it the
 * active dialog. Update routes keys and pointer releases, and Draw renders the panel and copies
 * the typed text into draft. Confirm checks draft, re-checks that the stack is unchanged, and then
 * acts once per dialog, guarded by submitted.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public sealed class QuantityDialog : ButtonScreen
{
    private readonly int itemIndex;
    private readonly int maxQuantity;
    /// <summary>
    /// Captured at construction; Confirm compares the live item against these and aborts if either
    /// differs.
    /// </summary>
    private readonly int expectedQuantity;
    private readonly int expectedId;
    private readonly Item itemRef;
    private readonly bool sell;
    private readonly Action<int> chooser;
    private string draft = "1";
    private string error = "";
    private GUIStyle quantityStyle;
    private bool submitted;
    private static readonly Rect kPanel = new Rect(230f, 112f, 500f, 322f);
    private static readonly Rect kMinus = new Rect(285f, 260f, 52f, 48f);
    private static readonly Rect kField = new Rect(347f, 260f, 170f, 48f);
    private static readonly Rect kPlus = new Rect(527f, 260f, 52f, 48f);
    private static readonly Rect kMax = new Rect(589f, 260f, 86f, 48f);
    private static readonly Rect kCancel = new Rect(285f, 363f, 178f, 44f);
    private static readonly Rect kConfirm = new Rect(481f, 363f, 194f, 44f);
    private static readonly Rect kClose = new Rect(675f, 130f, 34f, 32f);

    public QuantityDialog(Item item, int index, bool sellMode, Action<int> choose = null)
    {
        chooser = choose;
        itemRef = item;
        itemIndex = index;
        sell = sellMode;
        // Enchant is treated as the stack size; a stack of 0 still allows choosing 1.
        maxQuantity = Math.Max(1, item.Enchant);
        expectedQuantity = item.Enchant;
        expectedId = item.Template.Id;
    }
    /// <summary>
    /// A stack of 1 makes the default draft valid, so it confirms immediately and no dialog
    /// appears.
    /// </summary>
    public static void OpenForUse(int index, bool sellMode) { Item[] pitBags = Player.Inventory; if (pitBags == null || index < 0 || index >= pitBags.Length || pitBags[index]?.Template == null) return; QuantityDialog prompt = new QuantityDialog(pitBags[index], index, sellMode); if (pitBags[index].Enchant == 1) { prompt.Confirm(); return; } prompt.SwitchToMe(); }
    /// <summary>
    /// The slot is not checked here, but Confirm still compares it with Player.Inventory before
    /// calling chooser.
    /// </summary>
    public static void OpenForTrade(Item item, int index, Action<int> chooser) { QuantityDialog prompt = new QuantityDialog(item, index, false, chooser); if (item.Enchant == 1) { prompt.Confirm(); return; } prompt.SwitchToMe(); }
    public override void SwitchToMe() { if (GameMain.Scene != null) GameMain.Scene.Close(); InterfaceRenderer.ClearInput(); GameMain.ActiveDialog = this; }
    /// <summary>
    /// Lenient reading for the step buttons: unparsable or empty text counts as 1 and values clamp
    /// to 1..maxQuantity, so 999 with a stack of 40 gives 40.
    /// </summary>
    private int requested { get { int value; return !int.TryParse(draft, out value) ? 1 : Mathf.Clamp(value, 1, maxQuantity); } }
    /// <summary>
    /// Clears the dialog only if it is still the active one, so it never removes a dialog that
    /// replaced it.
    /// </summary>
    private void close() { if (GameMain.ActiveDialog == this) GameMain.ClearDialog(); InterfaceRenderer.ClearInput(); }
    /// <summary>
    /// Out-of-range text sets an error and keeps the dialog open. With a chooser the amount goes
    /// only to it; otherwise sell mode moves the item with the expected id and count, and use mode
    /// uses the slot.
    /// </summary>
    private void Confirm() { if (submitted) return; int amount; if (!int.TryParse(draft, out amount) || amount < 1 || amount > maxQuantity) { error = "Nhập số lượng từ 1 đến " + maxQuantity + "."; return; } Item[] pitBags = Player.Inventory; if (pitBags == null || itemIndex < 0 || itemIndex >= pitBags.Length || !ReferenceEquals(pitBags[itemIndex], itemRef) || itemRef.Enchant != expectedQuantity || itemRef.Template.Id != expectedId) { close(); GameMain.ShowMessage("Chồng vật phẩm đã thay đổi. Vui lòng chọn lại."); return; } submitted = true; close(); if (chooser != null) { chooser(amount); return; } if (sell) ServerMessenger.GetInstance().SendMoveItem((sbyte)itemIndex, amount, expectedId, expectedQuantity); else ServerMessenger.GetInstance().SendUseBagItem((sbyte)itemIndex, amount); }
    private static Rect button(int i) { return new Rect(285 + i * 80, 320, 70, 30); }
    /// <summary>
    /// Steps use long arithmetic so a maxQuantity near int.MaxValue cannot overflow. The 1/2 button
    /// gives (max+1)/2, so 7 yields 4; the ±10/±50 buttons clamp, so 30 plus 50 with max 40 gives
    /// 40.
    /// </summary>
    public void HandleClick(Vector2 p) { if (kCancel.Contains(p) || kClose.Contains(p)) { close(); return; } else if (kMinus.Contains(p)) draft = Math.Max(1, requested - 1).ToString(); else if (kPlus.Contains(p)) draft = Math.Min(maxQuantity, requested + 1L).ToString(); else if (kMax.Contains(p)) draft = maxQuantity.ToString(); else if (kConfirm.Contains(p)) { Confirm(); return; } else { int b = -1; for (int i = 0; i < 5; i++) if (button(i).Contains(p)) { b = i; break; } if (b < 0) return; if (b == 4) draft = ((maxQuantity + 1L) / 2L).ToString(); else { int[] values = { -10, -50, 10, 50 }; draft = Math.Max(1L, Math.Min(maxQuantity, (long)requested + values[b])).ToString(); } } GUI.FocusControl(null); }
    /// <summary>
    /// Input is cleared every frame so none reaches the screens beneath.
    /// </summary>
    public override void Update() { InterfaceRenderer.UpdateScale(1f); if (Input.GetKeyDown(KeyCode.Escape) || GameMain.KeyPressed[13]) close(); else if (Input.GetKeyDown(KeyCode.Return) || GameMain.KeyPressed[5]) Confirm(); else if (GameMain.IsPointerReleased) HandleClick(InterfaceRenderer.VirtualMousePosition); InterfaceRenderer.ClearInput(); }
    /// <summary>
    /// The field takes up to 10 characters and non-digits are stripped each frame, so draft may be
    /// empty or beyond int range, which Confirm reports as an error. Font size and colours are
    /// reset per frame so scale changes apply.
    /// </summary>
    public override void Draw(GuiPainter painter) { InterfaceRenderer.BeginFrame(painter); InterfaceRenderer.DrawScreenDim(); ItemRenderer.DrawBox(kPanel, 0, 16); ItemRenderer.DrawCenteredLabel(chooser != null ? "Đưa vật phẩm trao đổi" : (sell ? "Bán vật phẩm" : "Sử dụng vật phẩm"), new Rect(258, 128, 400, 34), 26, true); ItemRenderer.DrawText("X", kClose, false); ItemRenderer.DrawToggle(new Rect(281, 181, 62, 62), true, false); ItemRenderer.DrawItem(painter, itemRef, new Rect(286, 186, 52, 52), true, true); ItemRenderer.DrawCenteredLabel(itemRef.Template.Title, new Rect(359, 183, 320, 28), 21, true); ItemRenderer.DrawCenteredLabel("Đang có: " + maxQuantity.ToString("N0"), new Rect(359, 214, 320, 24), 17, true); ItemRenderer.DrawText("−", kMinus, false); ItemRenderer.DrawText("+", kPlus, false); ItemRenderer.DrawText("Max", kMax, false); ItemRenderer.DrawBox(kField, 1, 9); if (quantityStyle == null) { quantityStyle = new GUIStyle(GUI.skin.textField) { font = FontManager.GetUiFont(false), fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, padding = new RectOffset(), margin = new RectOffset() }; } quantityStyle.fontSize = Mathf.Max(12, Mathf.RoundToInt(25f * InterfaceRenderer.GuiScale * GuiPainter.uiScale)); Color c = new Color(1f, 0.9f, 0.55f); quantityStyle.normal.textColor = c; quantityStyle.focused.textColor = c; GUI.SetNextControlName("Item quantity"); string typed = GUI.TextField(InterfaceRenderer.ToScreenRect(new Rect(kField.x + 5, kField.y + 3, kField.width - 10, kField.height - 6)), draft, 10, quantityStyle); draft = Regex.Replace(typed, "[^0-9]", ""); string[] labels = { "−10", "−50", "+10", "+50", "1/2" }; for (int i = 0; i < labels.Length; i++) ItemRenderer.DrawText(labels[i], button(i), false); if (error.Length > 0) ItemRenderer.DrawRightLabel(error, new Rect(270, 409, 420, 19), 12, true); ItemRenderer.DrawText("Đóng", kCancel, false); ItemRenderer.DrawText(chooser != null ? "Đưa vào" : (sell ? "Bán" : "Sử dụng"), kConfirm, true); }
}
