/*
 * Runs a repeated gem-combining loop as a state machine: 0 idle, 4 ready to send, 1 waiting for
 * the confirmation prompt, 2 waiting for the result text, and 3 result counted and waiting to go
 * again. StartAutoInsert records the chosen template ids. UpdateAutoInsert is polled to send each
 * attempt and to time out states 1 to 3 after 20 seconds. The Handle methods advance the state
 * when the expected dialog or text arrives. An unexpected dialog or message stops the loop
 * silently, while the stop button, Escape, a timeout or missing material stop it with a summary of
 * the counts.
 */
using System;
using UnityEngine;

public static class GemAutoInserter
{
    private static int state;

    private static int attempts;

    private static int successes;

    private static float deadline;

    private static float nextAttemptAt;

    private static int[] selectedIds;

    private static bool nextRequested;

    public static void StartAutoInsert(Item[] items)
    {
        if (state != 0)
        {
            return;
        }
        // Seven slots: slot i holds the template id of items[i], or -1 when that entry or its
        // template is absent.
        selectedIds = new int[7];
        bool hasGem = false;
        for (int i = 0; i < selectedIds.Length; i++)
        {
            Item item = ((items != null && i < items.Length) ? items[i] : null);
            selectedIds[i] = ((item != null && item.Template != null) ? item.Template.Id : (-1));
            // Only the first category-12 item is kept and any later one becomes -1, so each
            // attempt carries at most one such item.
            if (item != null && item.Template != null && item.Template.Category == 12)
            {
                if (hasGem)
                {
                    selectedIds[i] = -1;
                }
                hasGem = true;
            }
        }
        if (!hasGem)
        {
            GameMain.ShowMessage("Hãy chọn ngọc cần nhập.");
            return;
        }
        attempts = (successes = 0);
        // Entering state 4 with nextAttemptAt set to now lets the next update send the first
        // attempt at once.
        state = 4;
        nextAttemptAt = Time.realtimeSinceStartup;
        ShowProgress();
    }

    private static void ShowProgress()
    {
        GameMain.ShowMessageWithButton("Đang tự nhập ngọc đã chọn...\nĐã nhập " + attempts + " lần, thành công " + successes + " lần.", new MenuButton("Dừng", GameMain.Menu, 12121));
    }

    private static void Stop(string message, bool showSummary)
    {
        if (state != 0)
        {
            state = 0;
            GameMain.ClearDialog();
            if (showSummary)
            {
                GameMain.ShowMessage(message + "\nĐã nhập " + attempts + " lần, thành công " + successes + " lần.");
            }
        }
    }

    public static void Cancel()
    {
        Stop("", true);
    }

    public static void UpdateAutoInsert()
    {
        if (state == 0)
        {
            return;
        }
        if (!AppState.GetInstance().IsConnected())
        {
            Stop("", false);
            return;
        }
        if (Input.GetKeyDown(KeyCode.Escape) || GameMain.KeyPressed[13])
        {
            Cancel();
            return;
        }
        float now = Time.realtimeSinceStartup;
        // States 1 to 3 only wait here, and once the deadline has passed the run ends with a
        // summary.
        if (state != 4)
        {
            if (now > deadline)
            {
                Stop("", true);
            }
            return;
        }
        if (now < nextAttemptAt)
        {
            return;
        }
        // The slots are rebuilt from the inventory on every attempt, taking the first item with
        // the chosen id and an Enchant above zero. A missing item, or a category-12 item below
        // Enchant 5, ends the run.
        Item[] slots = new Item[7];
        for (int i = 0; i < selectedIds.Length; i++)
        {
            if (selectedIds[i] < 0)
            {
                continue;
            }
            if (Player.Inventory != null)
            {
                Item[] inventory = Player.Inventory;
                foreach (Item item in inventory)
                {
                    if (item != null && item.Template != null && item.Template.Id == selectedIds[i] && item.Enchant > 0)
                    {
                        slots[i] = item;
                        break;
                    }
                }
            }
            if (slots[i] == null)
            {
                Stop("", true);
                return;
            }
            if (slots[i].Template.Category == 12 && slots[i].Enchant < 5)
            {
                Stop("", true);
                return;
            }
        }
        state = 1;
        nextRequested = false;
        deadline = now + 20f;
        ServerMessenger.GetInstance().SendCombineSlots(slots);
    }

    public static bool HandleConfirmDialog(string text, ObjectList buttons)
    {
        if (state == 0)
        {
            return false;
        }
        // Only the expected two-button prompt in state 1 is consumed. Any other dialog while
        // active stops the run and returns false, so the caller still shows it.
        if (state == 1 && text != null && text.StartsWith("Bạn có muốn ép 5 viên ", StringComparison.Ordinal) && buttons != null && buttons.GetCount() == 2 && ((MenuButton)buttons.GetAt(0)).Label == "Đồng ý")
        {
            state = 2;
            nextRequested = false;
            deadline = Time.realtimeSinceStartup + 20f;
            ServerMessenger.GetInstance().SendCommMenu(0);
            Toast.Clear();
            return true;
        }
        Stop("", false);
        return false;
    }

    public static bool HandleResultMessage(string text)
    {
        if (state == 0)
        {
            return false;
        }
        if (state == 2 && (text == "Thành công" || text == "Thất bại"))
        {
            attempts++;
            if (text == "Thành công")
            {
                successes++;
            }
            state = 3;
            deadline = Time.realtimeSinceStartup + 20f;
            ShowProgress();
            // A request that arrived during state 2 is honoured now and moves the loop straight to
            // state 4.
            if (nextRequested)
            {
                RequestNextAttempt();
            }
            return true;
        }
        Stop("", false);
        return false;
    }

    public static void RequestNextAttempt()
    {
        if (state == 2)
        {
            nextRequested = true;
        }
        else if (state == 3)
        {
            state = 4;
            // Schedules the next send 0.35 seconds later. Calls in states 0, 1 and 4 are ignored.
            nextAttemptAt = Time.realtimeSinceStartup + 0.35f;
        }
    }

    public static bool TryHandleResult(string text)
    {
        if (state != 2)
        {
            return false;
        }
        // Whitespace and trailing '.' or '!' are stripped, so "Thành công!" matches. Unlike
        // HandleResultMessage, text that doesn't match returns false without stopping the run.
        string trimmed = ((text == null) ? "" : text.Trim().TrimEnd('.', '!'));
        if (trimmed != "Thành công" && trimmed != "Thất bại")
        {
            return false;
        }
        return HandleResultMessage(trimmed);
    }

    public static void Abort()
    {
        Stop("", false);
    }
}
