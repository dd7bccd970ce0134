/*
 * Keeps the five most recent chat and system messages, forwarding each to BattleChatPanel and
 * rebuilding BattleScene.ChatLog from the list after every change. Player messages carry a source
 * name. Plain system messages that look like experience notices and arrive within a second of each
 * other are merged into one entry.
 */
using System.Collections.Generic;
using UnityEngine;

public static class MessageLog
{
    public sealed class LogEntry
    {
        public string Source;
        public string Text;
        public bool IsPlainText;
        public float Time;
    }

    private static readonly List<LogEntry> entries = new List<LogEntry>(5);

    /// <summary>
    /// A read-only wrapper over the live list, not a copy.
    /// </summary>
    public static IList<LogEntry> Entries => entries.AsReadOnly();
    public static int Count => entries.Count;

    public static void Clear()
    {
        BattleChatPanel.ResetChat();
        entries.Clear();
    }

    /// <summary>
    /// Drops carriage returns, trims each line, skips blank lines and joins the rest with " · ";
    /// null gives an empty string. Example: "a\r\n  \n b " becomes "a · b".
    /// </summary>
    public static string NormalizeText(string text)
    {
        var parts = (text ?? "").Replace("\r", "").Split('\n');
        var lines = new List<string>();
        foreach (var raw in parts)
        {
            var line = raw.Trim();
            if (line.Length > 0) lines.Add(line);
        }
        return string.Join(" · ", lines.ToArray());
    }

    /// <summary>
    /// Case-insensitive substring checks, so any text containing one of the three markers anywhere
    /// counts.
    /// </summary>
    private static bool IsExperienceText(string text)
    {
        return text.IndexOf("XP", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
               text.IndexOf("exp", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
               text.IndexOf("Tổng cộng", System.StringComparison.OrdinalIgnoreCase) >= 0;
    }

    public static void Add(string source, string text)
    {
        // The panel receives the raw text, while the log keeps the normalised text.
        BattleChatPanel.AddPlayerMessage(source, text);
        Append(new LogEntry { Source = source ?? "", Text = NormalizeText(text), IsPlainText = false, Time = Time.realtimeSinceStartup });
    }

    public static void AddMessage(string message)
    {
        var text = NormalizeText(message);
        var now = Time.realtimeSinceStartup;
        BattleChatPanel.AddSystemMessage(text);
        var last = entries.Count > 0 ? entries[entries.Count - 1] : null;
        // Merging requires the last entry to be plain, both texts to match the experience check,
        // and less than a second since that entry was last updated. Updating Time lets a quick run
        // of notices keep chaining.
        if (last != null && last.IsPlainText && IsExperienceText(last.Text) && IsExperienceText(text) &&
            now - last.Time < 1f)
        {
            last.Text += " · " + text;
            last.Time = now;
            Refresh();
            return;
        }
        Append(new LogEntry { Text = text, IsPlainText = true, Time = now });
    }

    private static void Append(LogEntry entry)
    {
        // Text that is empty after normalisation is not stored, although the panel has already
        // received it.
        if (entry.Text.Length == 0) return;
        // After adding, the oldest entries are dropped until at most five remain.
        entries.Add(entry);
        while (entries.Count > 5) entries.RemoveAt(0);
        Refresh();
    }

    private static void Refresh()
    {
        BattleScene.ChatLog.ClearAll();
        // A full rebuild each time; player entries appear as "Source: Text".
        foreach (var entry in entries) BattleScene.ChatLog.Add(entry.IsPlainText ? entry.Text : entry.Source + ": " + entry.Text);
    }
}
