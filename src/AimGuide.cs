/// <summary>
/// Keeps aim-guide and shot-force settings. Guide appearance is stored as JSON in PlayerPrefs for
/// each gun slot and mode, clamped to valid ranges and cached on first load. The line-guide and
/// force-limit settings are two-slot arrays indexed by whether the battle HUD uses its default
/// theme, so each theme keeps its own values. These arrays are read from Storage when the type
/// initializes and written back only by SaveShotSettings. ShowShotMenu opens a menu whose buttons
/// send codes 3, 4, 5 and 10 to ShotSettingsDialog.
/// </summary>
public static class AimGuide {
    /// <summary>
    /// For example, gun slot 2 in mode 1 gives "battleGuide.v1.2.1".
    /// </summary>
    internal static string BuildPrefsKey(Player a) => "battleGuide.v1." + a.GunSlot + "." + a.Mode;
    internal static GuideAppearance LoadAppearance(Player a) {
        string b = BuildPrefsKey(a);
        GuideAppearance c;
        // GuideAppearance is a class, so a cache hit returns the same object that earlier callers
        // received.
        if (appearanceCache.TryGetValue(b, out c)) return c;
        string e = UnityEngine.PlayerPrefs.GetString(b);
        // JSON that makes FromJson throw ArgumentException leaves c null, and the next line then
        // uses the defaults.
        if (!string.IsNullOrEmpty(e)) try { c = UnityEngine.JsonUtility.FromJson<GuideAppearance>(e); } catch (System.ArgumentException) { }
        c = c ?? new GuideAppearance();
        // Length 50 becomes 100, and Red 300 becomes 255.
        c.Length = UnityEngine.Mathf.Clamp(c.Length, 100, 3200);
        c.Thickness = UnityEngine.Mathf.Clamp(c.Thickness, 0, 12);
        c.Red = UnityEngine.Mathf.Clamp(c.Red, 0, 255);
        c.Green = UnityEngine.Mathf.Clamp(c.Green, 0, 255);
        c.Blue = UnityEngine.Mathf.Clamp(c.Blue, 0, 255);
        appearanceCache[b] = c;
        return c;
    }
    /// <summary>
    /// Does not touch appearanceCache; a is the key that is written.
    /// </summary>
    internal static void SaveAppearance(string a, GuideAppearance b) {
        UnityEngine.PlayerPrefs.SetString(a, UnityEngine.JsonUtility.ToJson(b));
        UnityEngine.PlayerPrefs.Save();
    }
    private static int ThemeIndex => BattleHud.IsDefaultTheme ? 1 : 0;
    private static int ReadForce(string a) {
        int b = Storage.LoadInt(a);
        // A stored 0 or 31 reads as 30.
        return b < 1 || b > 30 ? 30 : b;
    }
    public static void ToggleModernAim() { modernAimStyle = !modernAimStyle; Storage.SaveInt("modernAimStyle", modernAimStyle ? 1 : 0); }
    public static bool LineGuideEnabled { get => lineGuideFlags[ThemeIndex]; set => lineGuideFlags[ThemeIndex] = value; }
    public static bool ForceLimitEnabled { get => forceLimitFlags[ThemeIndex]; set => forceLimitFlags[ThemeIndex] = value; }
    public static int ForceLowerBound { get => lowerBounds[ThemeIndex]; set => lowerBounds[ThemeIndex] = value; }
    public static int ForceUpperBound { get => upperBounds[ThemeIndex]; set => upperBounds[ThemeIndex] = value; }
    /// <summary>
    /// Without the limit the cap is 30; a chooses the upper bound rather than the lower.
    /// </summary>
    public static int GetForceCap(bool a) => !ForceLimitEnabled ? 30 : a ? ForceUpperBound : ForceLowerBound;
    public static void SaveShotSettings() {
        int a = ThemeIndex;
        // The line guide is stored inverted: "shotLineOff" plus the theme index holds 1 when the
        // guide is off.
        Storage.SaveInt("shotLineOff" + a, LineGuideEnabled ? 0 : 1);
        Storage.SaveInt("shotLimitOn" + a, ForceLimitEnabled ? 1 : 0);
        Storage.SaveInt("shotForce1" + a, ForceLowerBound);
        Storage.SaveInt("shotForce2" + a, ForceUpperBound);
    }
    public static void ShowShotMenu() {
        ObjectList a = new ObjectList();
        a.Add(new MenuButton(LineGuideEnabled ? "Tắt kẻ góc" : "Bật kẻ góc", ShotSettingsDialog.Instance, 3, null));
        a.Add(new MenuButton(ForceLimitEnabled ? "Tắt giới hạn lực" : "Bật giới hạn lực", ShotSettingsDialog.Instance, 4, null));
        a.Add(new MenuButton("Cài lực", ShotSettingsDialog.Instance, 5, null));
        a.Add(new MenuButton("Độ dài, độ dày và màu đường kẻ", ShotSettingsDialog.Instance, 10, null));
        GameMain.Scene.Initialize(a, 0);
    }
    private static readonly System.Collections.Generic.Dictionary<string, GuideAppearance> appearanceCache = new System.Collections.Generic.Dictionary<string, GuideAppearance>();
    /// <summary>
    /// Index 0 holds the non-default theme and index 1 the default theme, matching ThemeIndex.
    /// </summary>
    private static bool[] lineGuideFlags = { Storage.LoadInt("shotLineOff0") != 1, Storage.LoadInt("shotLineOff1") != 1 };
    private static bool[] forceLimitFlags = { Storage.LoadInt("shotLimitOn0") == 1, Storage.LoadInt("shotLimitOn1") == 1 };
    private static int[] lowerBounds = { ReadForce("shotForce10"), ReadForce("shotForce11") };
    private static int[] upperBounds = { ReadForce("shotForce20"), ReadForce("shotForce21") };
    public static bool modernAimStyle = Storage.LoadInt("modernAimStyle") == 1;
    [System.Serializable] internal sealed class GuideAppearance {
        /// <summary>
        /// The clamped ints convert to bytes, and alpha is always full.
        /// </summary>
        public UnityEngine.Color Color => new UnityEngine.Color32((byte) Red, (byte) Green, (byte) Blue, 255);
        public int Length = 3200; public int Thickness; public bool CustomColor; public int Red = 31, Green = 240, Blue = 255;
    }
}
