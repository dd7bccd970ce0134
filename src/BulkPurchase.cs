/*
 * Splits a large shop purchase into server requests of at most 127 items each and runs them one
 * batch at a time. StartBulkPurchase checks the connection, category, price, funds and inventory
 * space, stores the order in static fields, then sends the first batch. Each batch then waits for
 * a reply. TryConfirmBatch counts it only when the server's success text matches exactly, while
 * HandleServerRefusal ends the run. SendNextBatch sends the following batch only when called
 * again, and it also stops the run after 20 seconds without a reply.
 */
using UnityEngine;

public static class BulkPurchase {
    private static bool isRunning;
    private static bool isAwaitingReply;
    private static short itemId;
    private static sbyte currencyType;
    private static string itemName;
    private static int totalQuantity;
    private static int boughtQuantity;
    private static int batchQuantity;
    private static float replyDeadline;
    private static float nextSendTime;

    public static void StartBulkPurchase(Item item, sbyte currency, int quantity) {
        if (isRunning) {
            GameMain.ShowMessage("Đang có lượt mua chờ xử lý.");
            return;
        }
        if (item == null || item.Template == null || quantity < 1 || currency < 0 || currency > 1) return;
        if (!AppState.GetInstance().IsConnected()) {
            GameMain.ShowMessage("Chưa kết nối với máy chủ.");
            return;
        }
        if (item.Template.Category < 0 || item.Template.Category == 16) {
            GameMain.ShowMessage("Vật phẩm này không hỗ trợ lượt mua nhiều.");
            return;
        }
        if (Player.Inventory == null) {
            GameMain.ShowMessage("Chưa tải xong hành trang.");
            return;
        }
        // Currency 0 (gold) takes its unit price from Ammo, and currency 1 (gems) takes it from
        // MaxAmmo.
        int price = currency == 0 ? item.Ammo : item.MaxAmmo;
        if (price <= 0) {
            GameMain.ShowMessage("Vật phẩm này không hỗ trợ mua nhiều bằng tiền đã chọn.");
            return;
        }
        // Widening to long keeps the total from overflowing int. For example, 50,000 × 50,000 =
        // 2,500,000,000, which is above int.MaxValue.
        if (GameBootstrap2.Navigator == null || (long)price * quantity > (currency == 0 ? GameBootstrap2.Navigator.Gold : GameBootstrap2.Navigator.Gems)) {
            GameMain.ShowMessage(currency == 0 ? "Không đủ vàng để mua toàn bộ số lượng đã nhập." : "Không đủ kim cương để mua toàn bộ số lượng đã nhập.");
            return;
        }
        int freeSlots = 0;
        Item existing = null;
        foreach (Item slot in Player.Inventory) {
            if (slot == null) freeSlots++;
            else if (existing == null && slot.Template != null && slot.Template.Id == item.Template.Id) existing = slot;
        }
        bool isNonStackable = item.Template.IsWearable;
        // Wearable items need one free slot per unit. Stackable items need one free slot only when
        // no stack with the same template Id is already in the inventory.
        int neededSlots = isNonStackable ? quantity : (existing == null ? 1 : 0);
        if (freeSlots < neededSlots) {
            GameMain.ShowMessage("Không đủ ô hành trang. Cần " + neededSlots + " ô trống, hiện có " + freeSlots + " ô.");
            return;
        }
        if (!isNonStackable && existing != null && (existing.Enchant < 0 || (long)existing.Enchant + quantity > int.MaxValue)) {
            GameMain.ShowMessage("Số lượng mua vượt giới hạn cộng dồn của vật phẩm.");
            return;
        }
        itemId = item.Template.Id;
        itemName = item.Template.Title;
        currencyType = currency;
        totalQuantity = quantity;
        boughtQuantity = batchQuantity = 0;
        isAwaitingReply = false;
        isRunning = true;
        nextSendTime = UnityEngine.Time.realtimeSinceStartup;
        Toast.ShowStatus();
        SendNextBatch();
    }

    private static void Stop(string message) {
        // The reported count covers confirmed batches only, so a batch still awaiting a reply is
        // not included.
        isRunning = isAwaitingReply = false;
        Toast.Clear();
        GameMain.ShowMessage(message + "\nĐã mua " + boughtQuantity + " / " + totalQuantity + " " + itemName + ".");
    }

    public static void SendNextBatch() {
        if (!isRunning) return;
        if (!AppState.GetInstance().IsConnected()) {
            Stop("Mất kết nối. Lượt đang chờ chưa xác nhận kết quả.");
            return;
        }
        float now = UnityEngine.Time.realtimeSinceStartup;
        if (isAwaitingReply) {
            if (now > replyDeadline) Stop("Server chưa phản hồi. Đã dừng, lượt cuối chưa xác nhận kết quả.");
            return;
        }
        if (now < nextSendTime) return;
        // 127 is the largest sbyte value, the type the request sends. A total of 300 goes out as
        // batches of 127, 127 and 46.
        batchQuantity = System.Math.Min(127, totalQuantity - boughtQuantity);
        isAwaitingReply = true;
        replyDeadline = now + 20f;
        ServerMessenger.GetInstance().SendBuyItem(currencyType, itemId, (sbyte)batchQuantity);
    }

    public static bool TryConfirmBatch(string message) {
        if (!isRunning || !isAwaitingReply) return false;
        // The text must match exactly, built from this batch's size and the item title. Any other
        // message stops the run without counting the batch.
        if (message != "Bạn mua thành công " + batchQuantity + " " + itemName) {
            Stop("Đã dừng vì nhận được thông báo khác từ server.");
            return false;
        }
        boughtQuantity += batchQuantity;
        isAwaitingReply = false;
        if (boughtQuantity == totalQuantity) Stop("Mua thành công.");
        else nextSendTime = UnityEngine.Time.realtimeSinceStartup;
        return true;
    }

    public static bool HandleServerRefusal(string message) {
        if (!isRunning) return false;
        // The run stops here whether or not a reply was being awaited.
        Stop(string.IsNullOrEmpty(message) ? "Server từ chối lượt mua." : "Đã dừng mua. " + message);
        return true;
    }
}
