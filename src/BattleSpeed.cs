/// <summary>
/// Keeps a battle speed from 1 to 10 in Storage, defaulting to 3, and turns it into a multiplier
/// where 3 equals 1.0. SpeedTicker converts that multiplier into whole steps per call and carries
/// the fraction forward. TrySetSpeed validates text from the dialog that ShowSpeedDialog opens.
/// </summary>
public static class BattleSpeed {
    public sealed class SpeedTicker {
        private float accumulator;
        /// <summary>
        /// At speed 4 the multiplier is 1.333, so three calls return 1, 1 and 2.
        /// </summary>
        public int Advance() { accumulator += SpeedMultiplier; int a = (int) accumulator; accumulator -= a; return a; }
        public void Reset() => accumulator = 0f;
    }
    public static int Speed => speed;
    public static float SpeedMultiplier => speed / 3f;
    private static int speed = LoadSpeed();
    private static int LoadSpeed() { int a = Storage.LoadInt("battleSpeed"); return a < 1 || a > 10 ? 3 : a; }
    public static bool TrySetSpeed(string a) {
        // Non-numeric text or a value outside 1..10 leaves the speed unchanged.
        if (!int.TryParse(a, out int b) || b < 1 || b > 10) return false;
        speed = b;
        Storage.SaveInt("battleSpeed", b);
        return true;
    }
    public static void ShowSpeedDialog() {
        GameMain.Scene.Close();
        GameMain.CardEntry = new CardEntryDialog();
        GameMain.CardEntry.SetupSerialEntry("Speed game: nhập từ 1–10", new MenuButton("OK", ShotSettingsDialog.Instance, 7, null), new MenuButton("Hủy", ShotSettingsDialog.Instance, 8, null), ArtSprite.InputIcon, false);
        GameMain.CardEntry.PrimaryField.SetInputType(2);
        GameMain.CardEntry.PrimaryField.SetText(speed.ToString());
        GameMain.CardEntry.SwitchToMe();
    }
}
