/// <summary>
/// Counts a turn timer down in whole seconds from the monotonic Stopwatch clock and draws it near
/// the top of the view. When the count reaches zero for a local player who can still act, it blocks
/// further actions and sends a skip-turn message. SetSeconds arms the timer with an explicit value;
/// otherwise Update restarts it from the base set by SetBase. Advance must be called regularly to
/// move the count. Stop or Expire halt it until the next SetSeconds or Update.
/// </summary>
public class Countdown {
    private int baseSeconds = 0;
    public int Seconds;
    private long lastTick;
    private long currentTick;
    private bool secondsSet = false;

    private static long NowMilliseconds {
        // Ticks are scaled to milliseconds with double math, so the value does not depend on the
        // machine's tick frequency.
        get { return (long)(global::System.Diagnostics.Stopwatch.GetTimestamp() * 1000d / global::System.Diagnostics.Stopwatch.Frequency); }
    }

    public void SetSeconds(int seconds) {
        this.baseSeconds = seconds;
        this.Seconds = seconds;
        this.lastTick = NowMilliseconds;
        this.secondsSet = true;
        this.isRunning = true;
    }

    private bool isRunning = true;

    public Countdown() {
        this.lastTick = (this.currentTick = NowMilliseconds);
    }

    public void SetBase(sbyte seconds) {
        this.baseSeconds = seconds;
    }

    public void Update() {
        // A value from SetSeconds is kept for exactly one Update. Without one, the count resets to
        // baseSeconds and the clock restarts.
        if (!this.secondsSet) {
            this.Seconds = this.baseSeconds;
            this.lastTick = NowMilliseconds;
        }

        this.secondsSet = false;
        this.Advance();
        GameUtil.Log("second= " + this.Seconds.ToString());
        this.isRunning = true;
    }

    public void Expire() {
        // Only the local active player's turn is given up; otherwise the timer keeps running.
        if (BattleScene.MatchModel.IsActivePlayerLocal()) {
            PlayerManager.GetCurrentPlayer().CanAct = false;
            ServerMessenger.GetInstance().SendSkipTurn();
            this.isRunning = false;
        }
    }

    public void Advance() {
        if (!this.isRunning) {
            return;
        }

        this.currentTick = NowMilliseconds;
        // Only whole seconds are counted, and lastTick moves forward by the seconds used. Example:
        // 2500 ms since lastTick gives 2, lastTick advances by 2000, and the leftover 500 ms
        // counts toward the next second.
        long elapsed = (this.currentTick - this.lastTick) / 1000L;
        if (elapsed <= 0L) {
            return;
        }

        // The count is floored at -10.
        this.Seconds = (int)global::System.Math.Max(-10L, (long)this.Seconds - elapsed);
        this.lastTick += elapsed * 1000L;
        // Time is up: a local fighter that has not fired yet gives up the turn.
        if (this.Seconds <= 0 && BattleScene.MatchModel.IsActivePlayerLocal() && PlayerManager.GetCurrentPlayer().CanAct) {
            this.Expire();
        }
    }

    public void Draw(GuiPainter g) {
        // The count is drawn only while running on the game screen, at the view's horizontal
        // middle and 40 pixels down.
        if (this.isRunning && GameMain.CurrentScreen == GameMain.GameScreenView) {
            if (this.Seconds > 10 || !BattleScene.MatchModel.IsActivePlayerLocal()) {
                TextStyle.Normal.DrawString(g, this.Seconds.ToString() + string.Empty, CursorController.ViewX + GameMain.HalfWidth, CursorController.ViewY + 40, 2, TextStyle.Outline);
                return;
            }

            // At 10 seconds or less on the local turn, the alert style shows only while FrameCount
            // % 10 is 6 to 9, which makes the count blink.
            if (GameMain.FrameCount % 10 > 5) {
                TextStyle.Alert.DrawString(g, this.Seconds.ToString() + string.Empty, CursorController.ViewX + GameMain.HalfWidth, CursorController.ViewY + 40, 2, TextStyle.Outline);
            }
        }
    }

    public void Stop() {
        this.isRunning = false;
    }
}
