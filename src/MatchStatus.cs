/*
 * Reads a player's match status from a server packet, along with any timers that follow it.
 * TryRead checks a version byte, reads the world id, six stats and the score fields, and rejects
 * negative or out-of-range values and a world id that isn't the player's. It then reads an
 * optional expiry trailer and, if bytes remain, the timer block. TryReadTimers turns each timer's
 * server end time into a local end time on a Stopwatch clock, replacing the shared PendingTimers
 * and ActiveGroup only after the whole block has been read. SecondsRemaining and FormatDuration
 * turn those end times into short text.
 */
using System;
using UnityEngine;
using System.Diagnostics;

public sealed class MatchStatus
{
    /// <summary>
    /// Seconds on the monotonic Stopwatch clock, so changes to the system clock don't move timer
    /// end times.
    /// </summary>
    private static double Now => (double)Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency;

    public int WorldId;

    public int TimeLeft;

    public int Rank;

    public int Score;

    public int Flags;

    public int Percent;

    public int[] Stats;

    /// <summary>
    /// Stays -1 when the trailer is absent; HasExpiry is set only from a non-negative trailer
    /// value.
    /// </summary>
    public long ExpiryTicks = -1L;

    public bool IsActive = true;

    public bool HasExpiry;

    /// <summary>
    /// Timers from the last block read; starts empty and is always replaced as a whole.
    /// </summary>
    public static TimedEntry[] PendingTimers = new TimedEntry[0];

    /// <summary>
    /// Player id from the last timer block read; -1 until a block arrives.
    /// </summary>
    public static int ActiveGroup = -1;

    /// <summary>
    /// All-or-nothing: player.Status is assigned only after every check passes, and any read exception
    /// returns false.
    /// </summary>
    public static bool TryRead(ByteReader reader, Player player)
    {
        try
        {
            if (reader.ReadByte() != 1)
            {
                return false;
            }
            MatchStatus status = new MatchStatus();
            status.WorldId = reader.ReadInt();
            status.Stats = new int[6];
            // Every stat must be non-negative; a single bad value rejects the packet.
            for (int i = 0; i < 6; i++)
            {
                status.Stats[i] = reader.ReadInt();
                if (status.Stats[i] < 0)
                {
                    return false;
                }
            }
            status.TimeLeft = reader.ReadInt();
            status.Rank = reader.ReadInt();
            status.Score = reader.ReadInt();
            status.Flags = reader.ReadShort();
            status.Percent = reader.ReadByte();
            if (player == null || status.WorldId != player.Id || status.TimeLeft < 0 || status.Rank < 0 || status.Score < 0 || status.Percent > 100)
            {
                return false;
            }
            // The optional trailer needs 11 bytes: a 2-byte marker, an 8-byte expiry and a 1-byte
            // flag. Without its marker, the reader goes back to where the timer block starts.
            reader.Mark(2);
            if (reader.Remaining() >= 11 && reader.ReadUShort() == 17232)
            {
                status.ExpiryTicks = reader.ReadLong();
                status.IsActive = reader.ReadFlag();
                status.HasExpiry = status.ExpiryTicks >= 0;
            }
            else
            {
                reader.Reset();
            }
            // The timer block's result is ignored, so a bad timer block still leaves the status
            // accepted.
            if (reader.Remaining() >= 2)
            {
                TryReadTimers(reader, player);
            }
            player.Status = status;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static int SecondsRemaining(TimedEntry entry)
    {
        // Rounds up and clamps between 0 and int.MaxValue: 2.1 seconds left gives 3, and an end
        // time already past gives 0.
        return (int)Math.Max(0, Math.Min(2147483647, Math.Ceiling(entry.EndTime - Now)));
    }

    /// <summary>
    /// Shows only the two largest units: 90061 gives "1d1h", 3725 gives "1h2m", 125 gives "2m5s",
    /// and negative input gives "0s".
    /// </summary>
    public static string FormatDuration(int seconds)
    {
        seconds = Math.Max(0, seconds);
        if (seconds >= 86400)
        {
            return (seconds / 86400).ToString() + "d" + (seconds % 86400 / 3600).ToString() + "h";
        }
        else if (seconds >= 3600)
        {
            return (seconds / 3600).ToString() + "h" + (seconds % 3600 / 60).ToString() + "m";
        }
        else if (seconds >= 60)
        {
            return (seconds / 60).ToString() + "m" + (seconds % 60).ToString() + "s";
        }
        return (seconds).ToString() + "s";
    }

    public static bool TryReadTimers(ByteReader reader, Player player)
    {
        try
        {
            if (reader.ReadUShort() != 16981 || reader.ReadByte() != 1)
            {
                return false;
            }
            int groupId = reader.ReadInt();
            long serverTime = reader.ReadLong();
            int count = reader.ReadByte();
            // Each entry takes 11 bytes: a 2-byte id, a 1-byte level and an 8-byte end time.
            if (reader.Remaining() < count * 11 || player == null || player.Id != groupId)
            {
                return false;
            }
            TimedEntry[] entries = new TimedEntry[count];
            double now = Now;
            for (int i = 0; i < count; i++)
            {
                int id = reader.ReadUShort();
                int level = reader.ReadByte();
                long endTime = reader.ReadLong();
                // Only the gap between the end time and the server time is used, taken as seconds
                // and clamped between 0 and int.MaxValue; a server time of 1000 and an end of 1090
                // give an end 90 seconds from now.
                entries[i] = new TimedEntry
                {
                    Id = id,
                    Level = level,
                    EndTime = now + Math.Max(0, Math.Min(2147483647, (double)endTime - (double)serverTime))
                };
            }
            // Shared state changes only here, after every entry has been read, so a failed read
            // keeps the earlier timers.
            ActiveGroup = groupId;
            PendingTimers = entries;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public sealed class TimedEntry
    {
        public int Id;

        public int Level;

        /// <summary>
        /// Seconds on the same clock as Now.
        /// </summary>
        public double EndTime;
    }
}
