/*
 * Keeps a static pool of Gun objects found by Id, plus static per-id timing that works as a
 * cooldown with a use count. Register puts an id in the active set and stamps its first use.
 * FindReady walks the active ids: for each one whose 3000 ms cooldown has passed it stamps a new
 * use and calls back, or returns the id once it has reached ChargeLimit uses. Unregister drops the
 * id from the active set and timing table; ResetAll clears both but not the pool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Debug = System.Diagnostics.Debug;

public class Gun {
    internal const int CooldownMs = 3000;
    internal const int ChargeLimit = 3;

    public short Id;

    public Texture2 Info;

    public sbyte Level;

    private static readonly HashSet<short> activeIds = new HashSet<short>();
    private static readonly Dictionary<short, Entry2> entries = new Dictionary<short, Entry2>();
    /// <summary>
    /// Mirrors activeIds.Count and is refreshed whenever the set changes.
    /// </summary>
    public static int ActiveCount;

    private sealed class Entry2 {
        public long LastTime;
        public int Uses;
    }
    /// <summary>
    /// Converts Stopwatch ticks to milliseconds; for example, 5,000,000 ticks at a frequency of
    /// 10,000,000 give 500.
    /// </summary>
    private static long NowMs {
        get { return (long) (Stopwatch.GetTimestamp()*1000d/Stopwatch.Frequency); }
    }
    public static void ResetAll() {
        activeIds.Clear();
        entries.Clear();
        ActiveCount = 0;
    }

    public static bool Register(short id, bool active = true) {
        return Register(id, active, NowMs);
    }

    /// <summary>
    /// Refuses negative ids and ids already in the pool; this overload lets callers supply the
    /// clock value.
    /// </summary>
    internal static bool Register(short id, bool active, long time) {
        if (id < 0 || Exists(id)) { return false; }
        if (active) { activeIds.Add(id); }
        ActiveCount = activeIds.Count;
        if (entries.ContainsKey(id)) { return false; }
        entries.Add(id, new Entry2 { LastTime = time, Uses = 1 });
        return true;
    }
    public static short FindReady(Action<short> onReady) {
        return FindReady(NowMs, onReady);
    }
    internal static short FindReady(long now, Action<short> onReady) {
        if (activeIds.Count == 0) { return -1; }
        // Iterates a copy of activeIds, so the set may change inside onReady.
        foreach (short id in new List<short>(activeIds)) {
            Entry2 entry;
            // For example, a last use at 1000 and a now of 4000 means 3000 ms have passed, so the
            // entry is ready; at 3999 it is not.
            if (entries.TryGetValue(id, out entry) && now - entry.LastTime >= CooldownMs) {
                // An id that already has ChargeLimit uses is returned at once, which ends the scan
                // without calling onReady. Since Uses starts at 1, an id gets two callbacks before
                // it is returned.
                if (entry.Uses >= ChargeLimit) {
                    return id;
                }
                entry.LastTime = now;
                entry.Uses++;
                onReady(id);
            }
        }
        return -1;
    }
    public static void Unregister(Gun gun) {
        if (gun == null || gun.Id < 0) { return; }
        for (int index = pool.GetCount() - 1; index >= 0; index--) {
            if (((Gun) pool.GetAt(index)).Id == gun.Id) {
                pool.RemoveAt(index);
            }
        }
        pool.Add(gun);
        activeIds.Remove(gun.Id);
        entries.Remove(gun.Id);
        ActiveCount = activeIds.Count;
    }
    public Gun(short id, Texture2 info, sbyte level) {
        GameUtil.Log("gun id create " + id);
        Id = id;
        Info = info;
        Level = level;
    }

    /// <summary>
    /// Searches linearly and returns the first match, or null for negative or unknown ids.
    /// </summary>
    public static Gun FindById(int id) {
        if (id < 0) { return null; }
        for (int index = 0; index < pool.GetCount(); index++) {
            var gun = (Gun) pool.GetAt(index);
            if (gun.Id == id) { return gun; }
        }
        return null;
    }

    public static bool Exists(int id) {
        for (var index = 0; index < pool.GetCount(); index++) {
            if (((Gun) pool.GetAt(index)).Id == id) { return true; }
        }
        return false;
    }

    public static ObjectList pool = new ObjectList();
}
