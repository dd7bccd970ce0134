/// <summary>
/// Stores per-slot action status for up to 100 slots, filled by Assign, SetStatus or LoadStatuses
/// and read as kind, readiness, gauge and status text. Slots outside 0..99 are ignored on write and
/// fall back to defaults on read. ClearAll resets only the presence and ready flags; the other
/// arrays keep their values until they are overwritten.
/// </summary>
public static class UnitActionStatus {
    private static readonly int[] actionKinds = new int[100], shotCounts = new int[100], statusModes = new int[100];
    private static readonly bool[] hasStatus = new bool[100], readyFlags = new bool[100];
    public static void ClearAll() { System.Array.Clear(hasStatus, 0, hasStatus.Length); System.Array.Clear(readyFlags, 0, readyFlags.Length); }
    /// <summary>
    /// With no stored status the kind comes from Mode: 7 gives 1, 8 gives 2, 3 gives 3, 4 gives 5,
    /// and any other mode gives -1.
    /// </summary>
    public static int GetActionKind(Player a) => a == null ? -1 : a.OwnerSlot >= 0 && a.OwnerSlot < hasStatus.Length && hasStatus[a.OwnerSlot] ? actionKinds[a.OwnerSlot] : a.Mode == 7 ? 1 : a.Mode == 8 ? 2 : a.Mode == 3 ? 3 : a.Mode == 4 ? 5 : -1;
    public static bool IsReady(Player a) => a != null && a.OwnerSlot >= 0 && a.OwnerSlot < hasStatus.Length && hasStatus[a.OwnerSlot] && readyFlags[a.OwnerSlot];
    public static float GetGaugeFraction(Player a) {
        if (IsReady(a)) return 0f;
        int b = a?.OwnerSlot ?? -1;
        if (b < 0 || b >= hasStatus.Length || !hasStatus[b]) return 1f;
        // Mode 1 measures HP above half: a full bar at full HP and the 0.02 floor at half or
        // below. For example, 75 of 100 HP gives 0.5.
        if (statusModes[b] == 1) return a.MaxHp <= 0 ? 1f : (float) System.Math.Max(.02, System.Math.Min(1d, (a.Hp * 2d - a.MaxHp) / a.MaxHp));
        // Kinds 1 and 5 need 3 shots, kind 2 needs 2 and the rest need 4, so 2 shots of kind 1
        // give 0.667.
        int c = actionKinds[b] == 1 || actionKinds[b] == 5 ? 3 : actionKinds[b] == 2 ? 2 : 4;
        return (float) System.Math.Max(.02, System.Math.Min(1d, (double) shotCounts[b] / c));
    }
    public static string GetStatusText(Player a) {
        if (IsReady(a)) return "Sẵn sàng";
        int b = a?.OwnerSlot ?? -1;
        if (b < 0 || b >= hasStatus.Length || !hasStatus[b]) return "Chờ lượt";
        if (actionKinds[b] == 5 && statusModes[b] == 2) return "Sao chép: " + shotCounts[b] + " phát";
        if (actionKinds[b] == 5 && statusModes[b] == 3) return "Hồi chiêu: " + shotCounts[b] + " phát";
        return statusModes[b] == 1 ? "HP ≤ 50%" : shotCounts[b] <= 0 ? "Chờ lượt" : "Còn " + shotCounts[b] + " phát";
    }
    /// <summary>
    /// Marks the slot ready and restarts its shot count at 0.
    /// </summary>
    public static void Assign(int a, int b) { if (a < 0 || a >= hasStatus.Length) return; hasStatus[a] = readyFlags[a] = true; actionKinds[a] = b; shotCounts[a] = 0; }
    public static void SetStatus(int a, int b, bool c, int e, int f) { if (a < 0 || a >= hasStatus.Length) return; hasStatus[a] = true; actionKinds[a] = b; readyFlags[a] = c; statusModes[a] = e; shotCounts[a] = System.Math.Max(0, f); }
    public static void ClearReady(Player a) { if (a != null && a.OwnerSlot >= 0 && a.OwnerSlot < readyFlags.Length) readyFlags[a.OwnerSlot] = false; }
    public static void LoadStatuses(ByteReader a) {
        // Needs tag 21323 followed by version byte 1.
        if (a.Remaining() < 4 || a.ReadUShort() != 21323 || a.ReadByte() != 1) return;
        int b = a.ReadByte();
        if (b > 100 || a.Remaining() < b * 8) return;
        // Each 8-byte entry holds slot, signed kind, ready byte (1 means ready), mode and count.
        // Negative counts become 0.
        for (int c = 0; c < b; c++) { int e = a.ReadByte(), f = a.ReadSByteAlias(), g = a.ReadByte(), m = a.ReadByte(), n = a.ReadInt(); if (e < hasStatus.Length) { hasStatus[e] = true; actionKinds[e] = f; readyFlags[e] = g == 1; statusModes[e] = m; shotCounts[e] = System.Math.Max(0, n); } }
    }
}
