/*
 * Tracks per-item countdown deadlines on the monotonic Stopwatch clock and turns them into labels.
 * An item's StartTick holds the absolute deadline, and IsEquipped marks whether the deadline came
 * from a loaded trailer or from a local estimate. Only items with IsHidden set are timed.
 * StartTimer sets an estimate from an hour count, LoadClockState replaces estimates with deadlines
 * read from a trailer, and the text methods read the time that remains.
 */
using System;
using System.IO;

public static class DrillClock {
    public const int ClockMagic = 1146244145;

    public static long NowMilliseconds {
        get { return (long)(global::System.Diagnostics.Stopwatch.GetTimestamp() * 1000d / global::System.Diagnostics.Stopwatch.Frequency); }
    }

    public static void SetDeadline(Item item, long duration, long now, bool confirmed) {
        // Negative durations clamp to zero, so the deadline is never earlier than now.
        item.StartTick = now + global::System.Math.Max(0L, duration);
        item.IsEquipped = confirmed;
    }

    public static void StartTimer(Item item, int n) {
        // Only the low 16 bits of n are used, sign-extended, so 65535 becomes -1 and gives a zero
        // duration. Otherwise one hour is added: n = 2 gives 3 hours, or 10800000 ms.
        int hours = (short)n;
        SetDeadline(item, (hours < 0) ? 0L : ((long)hours + 1L) * 3600000L, NowMilliseconds, false);
    }

    public static long RemainingMs(Item item, long now) {
        if (item != null && item.IsHidden && item.StartTick >= 0L) {
            return global::System.Math.Max(0L, item.StartTick - now);
        }

        return 0L;
    }

    public static string FormatDuration(long n) {
        // Milliseconds round up to whole seconds, so 00:00:00 shows only at zero and 1 ms shows
        // 00:00:01. Example: 90061000 ms is 90061 s, which gives 1 day and then 01:01:01.
        long seconds = (global::System.Math.Max(0L, n) + 999L) / 1000L;
        long days = seconds / 86400L;
        seconds %= 86400L;
        return ((days > 0L) ? (days + " ngày ") : "") + (seconds / 3600L).ToString("00") + ":" + (seconds / 60L % 60L).ToString("00") +
               ":" + (seconds % 60L).ToString("00");
    }

    public static string GetClockText(Item item) {
        if (item == null || !item.IsHidden) {
            return "";
        }

        long remaining = RemainingMs(item, NowMilliseconds);
        // A confirmed deadline that has passed gets a fixed message instead of a time.
        if (item.IsEquipped && remaining == 0L) {
            return "\u0110\u00e3 h\u1ebft th\u1eddi gian \u2022 B\u1ea5m Ho\u00e0n th\u00e0nh";
        }

        return ((item.IsEquipped) ? "C\u00f2n: " : "Ư\u1edbc t\u00ednh c\u00f2n: ") + FormatDuration(remaining);
    }

    public static string GetStatusText(Item item) {
        if (item == null || !item.IsHidden) {
            return "";
        }

        long remaining = RemainingMs(item, NowMilliseconds);
        // A passed deadline shows one fixed text while unconfirmed and another once confirmed.
        if (remaining == 0L) {
            if (!item.IsEquipped) {
                return "Ch\u1edd x\u00e1c nh\u1eadn";
            }

            return "Ho\u00e0n th\u00e0nh";
        }

        // Unconfirmed times carry a leading ~.
        return ((!item.IsEquipped) ? "~" : "") + FormatDuration(remaining);
    }

    public static int GetDrillCost(Item item) {
        // The cost is ten per slot index with a minimum of 1: three slots cost 30, and none costs
        // 1.
        return global::System.Math.Max(1, ItemHelper.GetSlotIndices(item).Count * 10);
    }

    public static bool IsDone(Item item) {
        return item != null && item.IsHidden && item.IsEquipped && RemainingMs(item, NowMilliseconds) == 0L;
    }

    public static string GetActionLabel(Item item) {
        if (item != null && item.IsHidden) {
            if (!IsDone(item)) {
                return "\u0110\u1ee5c l\u1ed7 nhanh " + GetDrillCost(item) + " kim c\u01b0\u01a1ng";
            }

            return "Ho\u00e0n th\u00e0nh";
        }

        return "\u0110\u1ee5c l\u1ed7";
    }

    public static void LoadClockState(ByteReader reader, Item[] array) {
        // With fewer than 14 bytes, or a first int other than the ClockMagic value, the items are
        // left unchanged and nothing is thrown.
        if (reader.Remaining() < 14) {
            return;
        }

        if (reader.ReadInt() != 1146244145) {
            return;
        }

        long baseTime = reader.ReadLong();
        int count = reader.ReadUShort();
        // Each entry takes 9 bytes, an index byte and a deadline long. The count must fit both the
        // array and the bytes left, or an IOException is thrown.
        if (count < 0 || count > ((array != null) ? array.Length : 0) || reader.Remaining() < count * 9) {
            throw new IOException("Invalid drilling clock trailer");
        }

        long now = DrillClock.NowMilliseconds;
        for (int i = 0; i < count; i++) {
            int index = reader.ReadByte();
            long deadline = reader.ReadLong();
            if (index >= ((array != null) ? array.Length : 0) || array[index] == null || !array[index].IsHidden) {
                throw new IOException("Invalid drilling item index");
            }

            // Stored deadlines are made relative to the trailer's base time and re-anchored to
            // this process's clock. Example: base 1000 and deadline 61000 give 60 seconds from
            // now, and a deadline at or before base gives zero. An exception partway through
            // leaves the earlier entries already updated.
            SetDeadline(array[index], (deadline > baseTime) ? (deadline - baseTime) : 0L, now, true);
        }
    }
}
