/// <summary>
/// Formats player names and health-style percentages. LoadLevels fills a per-slot table of maximum
/// values from a tagged block. FormatPercent turns a value into the percentage left of that slot's
/// maximum, and for the local slot it falls back to navigator stats.
/// </summary>
public static class CharacterDisplay {
    private static readonly int[] levelTable = new int[100];
    public static bool IsNamed(Player a) => a != null && (a.TypeId != -1 || a.IsClone);
    public static string GetDisplayName(Player a) {
        if (a == null) return "";
        // A non-clone without a name is shown by prefix plus owner slot.
        if (!a.IsClone) return string.IsNullOrEmpty(a.NameText) ? "Nhân vật " + a.OwnerSlot : a.NameText;
        int b = a.SourceIndex;
        // A clone takes the name of its source player when SourceIndex is valid, and its own name
        // otherwise.
        string c = PlayerManager.Players != null && b >= 0 && b < PlayerManager.Players.Length && PlayerManager.Players[b] != null ? PlayerManager.Players[b].NameText : a.NameText;
        return "Bản sao " + (string.IsNullOrEmpty(c) ? "Ultron" : c);
    }
    public static void ClearLevels() => System.Array.Clear(levelTable, 0, levelTable.Length);
    /// <summary>
    /// With a=30 and b=120 the result is 90*100/120 = 75. A negative a counts as 0, an a above b
    /// gives 0, and a b of 0 or less gives -1.
    /// </summary>
    public static int GetPercent(int a, int b) => b > 0 ? (int) (System.Math.Max(0L, b - System.Math.Max(0L, a)) * 100L / b) : -1;
    public static string FormatPercent(int a, int b) {
        int c = a >= 0 && a < levelTable.Length ? levelTable[a] : 0;
        if (c <= 0 && a == BattleScene.LocalSlot && GameBootstrap2.Navigator != null && GameBootstrap2.Navigator.Status != null) c = GameBootstrap2.Navigator.Status.Stats[2];
        int e = GetPercent(b, c);
        // With no usable maximum, a value of 0 shows "100%" and anything else shows a dash.
        return e >= 0 ? e + "%" : b == 0 ? "100%" : "—";
    }
    public static void LoadLevels(ByteReader a) {
        ClearLevels();
        // Without the block, the reader goes back to where it was, for the blocks after it.
        a.Mark(3);
        // Needs tag 21068 followed by version byte 1.
        if (a.Remaining() < 4 || a.ReadUShort() != 21068 || a.ReadByte() != 1) { a.Reset(); return; }
        int b = a.ReadByte();
        // More than 100 entries, or fewer than 5 bytes per entry, stops here and leaves the table
        // cleared.
        if (b > 100 || a.Remaining() < b * 5) return;
        // Slots of 100 or more and values of 0 or less are skipped, so those slots keep 0.
        for (int c = 0; c < b; c++) { int e = a.ReadByte(), f = a.ReadInt(); if (e < levelTable.Length && f > 0) levelTable[e] = f; }
    }
}
