/// <summary>
/// Queues incoming ColorBlock actions and applies them through IConfirmable.Apply only when the
/// battle screen allows it. A block stays queued during a shot, while the screen has pending
/// actors, or for a short settle window while local move blocks arrive. On the battle screen,
/// blocks of kinds 97 and -51 go to a deferred list, which ProcessQueue releases later. Damage
/// amounts are also tracked per player: effects loaded by LoadRecords are applied by turn into open
/// popups or pending totals, and the same amounts become credits that ConsumeCredit later
/// subtracts. Reset clears all of this static state.
/// </summary>
public static class ActionScheduler {
    /// <summary>
    /// IsSettling uses these unscaled-time limits: each change in the count of queued local moves
    /// restarts a 0.5 s wait, but the wait never runs past 4.5 s after the first check.
    /// </summary>
    private static float deferredReleaseTime; private static bool releaseRequested; private const float SettleDelay = .5f, MaxSettleDelay = 4.5f;
    private static bool InBattleScreen => GameMain.GameScreenView != null && GameMain.CurrentScreen == GameMain.GameScreenView;
    /// <summary>
    /// Off the battle screen every block is applied at once; on it, the two deferred kinds are set
    /// aside instead.
    /// </summary>
    private static void Dispatch(ColorBlock a, IConfirmable b) {
        // These kinds turn pending damage totals into popups before the block takes effect; during
        // a shot FlushDeferred does nothing.
        if (a.Kind == 24 || a.Kind == 50 || a.Kind == 22 || a.Kind == 84) FlushDeferred();
        // Each deferred block moves the release time to one second from now, so a run of them is
        // released together about a second after the last.
        if (InBattleScreen && (a.Kind == 97 || a.Kind == -51)) { deferredBlocks.Add(a); deferredReleaseTime = UnityEngine.Time.unscaledTime + 1f; return; }
        b.Apply(a);
        // A block applied during a shot flags the deferred list, and ProcessQueue releases it once
        // nothing is busy.
        if (IsShooting && deferredBlocks.Count > 0) releaseRequested = true;
    }
    /// <summary>
    /// Reads one effect list for each key array in b, in b's order, so the data must follow that
    /// same order.
    /// </summary>
    internal static void LoadRecords(ByteReader a, short[][] b) {
        ClearAll();
        // A short buffer or a different tag leaves records empty, because ClearAll has already
        // run.
        if (a.Remaining() < 2 || a.ReadUShort() != 17488) return;
        foreach (short[] f in b) {
            // A zero count stores no list, so GetRecords returns null for that key.
            int g = a.ReadUShort(); if (g == 0) continue;
            var m = new System.Collections.Generic.List<PendingEffect>(g);
            // Each effect takes 9 bytes: turn (2), flag byte (1), slot (1), amount (4) and
            // condition byte (1). Bit 0 of the flag byte sets RequiresCondition and bit 1 sets
            // Immediate, so a flag of 3 sets both.
            for (int n = 0; n < g; n++) { int p = a.ReadUShort(); int r = a.ReadByte(); m.Add(new PendingEffect { RequiredTurn = p, RequiresCondition = (r & 1) != 0, Immediate = (r & 2) != 0, TargetSlot = a.ReadByte(), Amount = a.ReadInt(), ConditionFlag = a.ReadSByteAlias() != 0 }); }
            records.Add(f, m);
        }
    }
    /// <summary>
    /// During a shot the totals wait. On the battle screen each total becomes one popup, which is
    /// kept in activePopups so later amounts add to it. Off the screen the totals are dropped.
    /// </summary>
    internal static void FlushDeferred() {
        if (IsShooting || pendingAmounts.Count == 0) return;
        if (InBattleScreen) foreach (var b in pendingAmounts) activePopups[b.Key] = DamagePopups.Spawn(b.Key, b.Value, pendingFlags.Contains(b.Key), false);
        pendingAmounts.Clear(); pendingFlags.Clear();
    }
    internal static void ClearAll() { records.Clear(); activePopups.Clear(); credits.Clear(); pendingAmounts.Clear(); pendingFlags.Clear(); }
    /// <summary>
    /// Keys compare by array reference, so only the same array object passed to LoadRecords finds
    /// its list.
    /// </summary>
    internal static System.Collections.Generic.List<PendingEffect> GetRecords(short[] a) { records.TryGetValue(a, out var b); return b; }
    /// <summary>
    /// b is the current turn and c says whether the condition holds. An effect with RequiredTurn 3
    /// fires on turn 3 or any later turn, and only once. Its slot must name an existing player and
    /// its amount must be positive.
    /// </summary>
    internal static void ApplyRecordEffects(System.Collections.Generic.List<PendingEffect> a, int b, bool c) {
        if (!InBattleScreen || a == null || PlayerManager.Players == null) return;
        foreach (PendingEffect f in a) if (!f.IsApplied && f.RequiredTurn <= b && (!f.RequiresCondition || c) && f.TargetSlot < PlayerManager.Players.Length && f.Amount > 0 && PlayerManager.Players[f.TargetSlot] is { } g) {
            f.IsApplied = true;
            AccumulateEffect(g, f.Amount, f.ConditionFlag, f.Immediate);
            // The same amount is added to the player's credit for ConsumeCredit.
            credits.TryGetValue(g, out long m); credits[g] = m + f.Amount;
        }
    }
    internal static void AccumulateEffect(Player a, int b, bool? c = null, bool e = false) {
        if (b <= 0) return;
        if (!DamagePopups.IsEnabled) { DamagePopups.Spawn(a, b, c, e); return; }
        // An explicit c wins; otherwise DamagePopups.IsTracked chooses the flag.
        bool f = c ?? DamagePopups.IsTracked(a);
        if (activePopups.TryGetValue(a, out DamagePopups.DamagePopup g)) g.AddAmount(b, f);
        else { pendingAmounts.TryGetValue(a, out long m); pendingAmounts[a] = m + b; if (f) pendingFlags.Add(a); }
    }
    /// <summary>
    /// Returns the part of b left uncovered and reduces the stored credit. With credit 30 and b 50,
    /// the credit is removed and 20 is returned. With credit 80, the credit drops to 30 and 0 is
    /// returned.
    /// </summary>
    internal static int ConsumeCredit(Player a, int b) {
        if (b <= 0 || !credits.TryGetValue(a, out long c)) return b;
        int e = (int) System.Math.Min(b, c);
        if (e == c) credits.Remove(a); else credits[a] = c - e;
        return b - e;
    }
    private static readonly System.Collections.Generic.List<ColorBlock> deferredBlocks = new System.Collections.Generic.List<ColorBlock>();
    /// <summary>
    /// A value of -1 means no settle window is running.
    /// </summary>
    private static float settleUntil = -1f;
    private static readonly System.Collections.Generic.Dictionary<short[], System.Collections.Generic.List<PendingEffect>> records = new System.Collections.Generic.Dictionary<short[], System.Collections.Generic.List<PendingEffect>>();
    /// <summary>
    /// These maps hold long sums of int amounts.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<Player, long> credits = new System.Collections.Generic.Dictionary<Player, long>(), pendingAmounts = new System.Collections.Generic.Dictionary<Player, long>();
    private static readonly System.Collections.Generic.HashSet<Player> pendingFlags = new System.Collections.Generic.HashSet<Player>();
    private static readonly System.Collections.Generic.Dictionary<Player, DamagePopups.DamagePopup> activePopups = new System.Collections.Generic.Dictionary<Player, DamagePopups.DamagePopup>();
    private static bool IsShooting => InBattleScreen && ShootingController.IsActive;
    private static bool IsBusy => IsShooting || InBattleScreen && GameMain.GameScreenView.HasPendingActors;
    /// <summary>
    /// Returning true keeps the head block in the queue. With pending actors, only a kind -63 block
    /// with more than 3 unread bytes passes, and only while the view is waiting for finish.
    /// </summary>
    private static bool ShouldHold(ColorBlock a) {
        if (IsShooting) return true;
        if (!InBattleScreen) return false;
        if (!GameMain.GameScreenView.HasPendingActors) return ShouldHoldIdle(a);
        return a.Kind != -63 || (a.GetReader()?.Remaining() ?? 0) <= 3 || !GameMain.GameScreenView.IsWaitingForFinish;
    }
    /// <summary>
    /// Moves and kind-24 blocks are held when their actor is unknown or not default-look. Otherwise
    /// they wait while that actor can act, and a move waits only if its position differs from the
    /// actor's.
    /// </summary>
    private static bool ShouldHoldIdle(ColorBlock a) {
        if (MatchReconnectHandler.IsInActiveMatch || !HasReadyLocalActor()) return false;
        if (a.Kind == 25) return false;
        if (!IsMoveBlock(a) && a.Kind != 24) return true;
        Player b = ReadActor(a);
        if (b == null || !b.IsDefaultLook) return true;
        return b.CanAct && (!IsMoveBlock(a) || !IsSamePosition(a, b));
    }
    private static bool HasReadyLocalActor() {
        if (PlayerManager.Players == null) return false;
        foreach (Player c in PlayerManager.Players) if (c != null && c.ControlType == 0 && c.IsDefaultLook && c.CanAct) return true;
        return false;
    }
    private static bool IsMoveBlock(ColorBlock a) => a.Kind == 21 || a.Kind == -64;
    private static bool IsLocalMove(ColorBlock a) => InBattleScreen && IsMoveBlock(a) && (ReadActor(a)?.IsDefaultLook ?? false);
    private static Player ReadActor(ColorBlock a) {
        ByteReader b = a.GetReader(); if (PlayerManager.Players == null || b == null || b.Remaining() == 0) return null;
        // Peeks the signed actor byte, then Reset rewinds the reader so the block can still be
        // read in full.
        b.Mark(1); int c = b.ReadSByteAlias(); b.Reset();
        return c < 0 || c >= PlayerManager.Players.Length ? null : PlayerManager.Players[c];
    }
    private static bool IsSamePosition(ColorBlock a, Player b) {
        ByteReader c = a.GetReader(); if (c == null || c.Remaining() < 5) return false;
        // Reads the actor byte and then two shorts, x and y, which needs 5 bytes.
        c.Mark(5); c.ReadSByteAlias(); short f = c.ReadShort(), e = c.ReadShort(); c.Reset();
        return f == b.PosX && e == b.PosY;
    }
    /// <summary>
    /// Each queued block must be a local move, kind 25, or kind 24 of a default-look actor; any
    /// other block ends the wait. For example, a first call at t=10 sets the deadline to 14.5 and
    /// the window to 10.5. A count change at 10.4 moves the window to 10.9, but it never moves past
    /// 14.5.
    /// </summary>
    private static bool IsSettling(ObjectList a) {
        int b = 0;
        for (int e = 0; e < a.GetCount(); e++) { ColorBlock f = (ColorBlock) a.GetAt(e); if (f == null) return false; if (IsLocalMove(f)) b++; else if (!(f.Kind == 25 || f.Kind == 24 && ReadActor(f)?.IsDefaultLook == true)) return false; }
        float c = UnityEngine.Time.unscaledTime; if (settleUntil < 0f) settleDeadline = c + MaxSettleDelay;
        if (settleUntil < 0f || b != lastReadyCount) settleUntil = UnityEngine.Mathf.Min(c + SettleDelay, settleDeadline);
        lastReadyCount = b;
        return c < settleUntil;
    }
    private static float settleDeadline; private static int lastReadyCount;
    /// <summary>
    /// Any other block is appended under the list's lock.
    /// </summary>
    public static void Enqueue(ColorBlock a, ObjectList b, IConfirmable c, bool e) {
        bool f;
        lock (b) { f = b.GetCount() == 0; }
        if (e && f && !GameConnection.IsReady && !IsLocalMove(a) && !ShouldHold(a)) Dispatch(a, c);
        else lock (b) b.Add(a);
    }
    public static void Reset() { deferredBlocks.Clear(); releaseRequested = false; deferredReleaseTime = 0f; settleUntil = -1f; lastReadyCount = 0; ClearAll(); }
    public static void ProcessQueue(ObjectList a, IConfirmable b) {
        if (!InBattleScreen) FlushDeferred();
        if (deferredBlocks.Count > 0 && (!InBattleScreen || (!IsBusy && (releaseRequested || (a.GetCount() == 0 && UnityEngine.Time.unscaledTime >= deferredReleaseTime))))) {
            foreach (ColorBlock f in deferredBlocks) b.Apply(f);
            deferredBlocks.Clear(); releaseRequested = false;
        }
        bool c = false;
        while (!GameConnection.IsReady) {
            ColorBlock g;
            lock (a) {
                if (a.GetCount() == 0) break;
                g = (ColorBlock) a.GetAt(0); if (g != null && ShouldHold(g)) break;
                // Once one local move has left the queue in this call, later ones skip the settle
                // check, so a settled batch drains together.
                if (g != null && IsLocalMove(g) && !MatchReconnectHandler.IsInActiveMatch) { if (!c && !HasReadyLocalActor() && IsSettling(a)) break; c = true; }
                // Every dequeue ends the settle window, so the next local move starts a fresh one.
                settleUntil = -1f; a.RemoveAt(0);
            }
            // A null head is removed, but it stops the loop.
            if (g == null) break;
            Dispatch(g, b);
        }
    }
    internal sealed class PendingEffect {
        public int RequiredTurn;
        public int TargetSlot;
        public int Amount;
        public bool RequiresCondition;
        public bool ConditionFlag;
        public bool Immediate;
        public bool IsApplied;
    }
}
