/*
 * Keeps the battle's fighters in the static Players array and secondary units in Minions, with
 * shared static sort and snapshot buffers sized by MaxPlayers. AllocateBuffers must run before
 * InitializeRound, UpdateTurn or CopySnapshot, since those index the buffers, and Players must
 * already be allocated before most methods are called. Each frame, UpdateTurn advances every
 * fighter and collects those with emr into the sort buffers. Once shooting has stopped and no
 * fighter is busy, it reports the shot result and the hole map to the server. Turn changes go
 * through SwitchToPlayer, which resets the new fighter's per-turn state and sets ActiveSlot, while
 * RenderPlayers and DrawTargetMarkers draw fighters relative to the current view.
 */
using System;
using UnityEngine;

public class PlayerManager
{
    public static int SpareCounter;

    /// <summary>
    /// Fighter slots indexed by slot number; empty slots are null and every loop here skips them.
    /// After InitializeRound, even slots are team 0 and odd slots team 1.
    /// </summary>
    public static Player[] Players;

    /// <summary>
    /// Secondary units, updated and drawn apart from Players; only GetSelectedObject and
    /// SetObjectTarget check it for null, so the other loops assume it exists.
    /// </summary>
    public static Player[] Minions;

    /// <summary>
    /// SortedX, SortedY and SortedIndex are parallel arrays: entry k holds the position and slot of
    /// the k-th fighter with emr set during the last UpdateTurn.
    /// </summary>
    public static int[] SortedX;

    public static int[] SortedY;

    public static int[] SortedIndex;

    /// <summary>
    /// Slot of the fighter whose turn it is; set by SwitchToPlayer and compared against OwnerSlot
    /// and BattleScene.LocalSlot.
    /// </summary>
    public static sbyte ActiveSlot;

    /// <summary>
    /// Slot or minion index being processed, set just before each per-entry update call, so
    /// IsCurrentSlotLocal reflects the entry being updated.
    /// </summary>
    public static int CurrentSlot;

    /// <summary>
    /// Positions captured by CopySnapshot, cast to short; empty slots hold -1 in both arrays.
    /// </summary>
    public static short[] SnapshotX;

    public static short[] SnapshotY;

    /// <summary>
    /// Number of fighters present, counted by InitializeRound and raised by AddPlayer. TotalPlayers
    /// starts equal to it, and SyncRoster adds the boss menu's count.
    /// </summary>
    public int PlayerCount;

    public int TotalPlayers;

    /// <summary>
    /// BlinkTick and BlinkOffset form a triangle wave that UpdateBlink advances on every second
    /// frame.
    /// </summary>
    public static int BlinkTick;

    public static int BlinkOffset;

    /// <summary>
    /// Index into markerFrames, advanced once per DrawTargetMarkers call.
    /// </summary>
    private int markerFrame;

    /// <summary>
    /// Frames left to show the turn arrow; SwitchToPlayer sets it to 100 and UpdateTurn counts it
    /// down while no intro is playing.
    /// </summary>
    public int TurnTimer;

    /// <summary>
    /// Vertical bob of the turn arrow, 0 to 5, wrapping to 0 once it passes 5. UpdateTurn and
    /// UpdateObjects both advance it, so it moves twice as fast on frames where both run.
    /// </summary>
    public static int BobOffset;

    /// <summary>
    /// Whether YourTurn has already been shown for a repeated local turn this round;
    /// InitializeRound clears it.
    /// </summary>
    private bool turnBannerShown;

    /// <summary>
    /// Length of every sort and snapshot buffer and the bound of AddPlayer's search; it only takes
    /// effect on buffers allocated after it changes.
    /// </summary>
    public static int MaxPlayers = 100;

    /// <summary>
    /// Loaded by the static field initializer, so the image load happens the first time the class
    /// is used.
    /// </summary>
    public static Texture2 TargetTexture = GameMain.LoadImage("/gui/target.png");

    /// <summary>
    /// Replaces all five shared buffers with fresh MaxPlayers-length arrays, so calling it again
    /// discards their previous contents.
    /// </summary>
    public void AllocateBuffers()
    {
        PlayerManager.SortedX = new int[PlayerManager.MaxPlayers];
        PlayerManager.SortedY = new int[PlayerManager.MaxPlayers];
        PlayerManager.SortedIndex = new int[PlayerManager.MaxPlayers];
        PlayerManager.SnapshotX = new short[PlayerManager.MaxPlayers];
        PlayerManager.SnapshotY = new short[PlayerManager.MaxPlayers];
    }

    /// <summary>
    /// Nulls every slot but keeps the array and its length; a null array is skipped.
    /// BossRoomScreen.BossType is reset to 0 in both cases.
    /// </summary>
    public static void ClearPlayers()
    {
        if (PlayerManager.Players != null)
        {
            Array.Clear(PlayerManager.Players, 0, PlayerManager.Players.Length);
        }
        BossRoomScreen.BossType = 0;
    }

    /// <summary>
    /// Builds the round from five parallel per-slot arrays, each needing at least eight entries.
    /// Surviving fighters are initialized in place, counted into PlayerCount, and given OwnerSlot
    /// equal to their slot index.
    /// </summary>
    public void InitializeRound(short[] xs, short[] ys, int[] kinds, int[] hps, short[] values)
    {
        this.turnBannerShown = false;
        this.PlayerCount = 0;
        this.TotalPlayers = 0;
        // Only the first eight slots are processed, whatever the length of Players.
        int slotCount = 8;
        for (int i = 0; i < slotCount; i++)
        {
            // A slot is emptied when its kind is not positive, its x is -1, or the fighter already
            // there has Id -1.
            if ((kinds[i] <= 0 || xs[i] == -1) || (PlayerManager.Players[i] != null && PlayerManager.Players[i].Id == -1))
            {
                PlayerManager.Players[i] = null;
            }
            if (PlayerManager.Players[i] != null && kinds[i] != 0)
            {
                // A fighter counts as computer-controlled when its Id differs from the local
                // navigator's Id.
                bool isCom = PlayerManager.Players[i].Id != GameBootstrap2.Navigator.Id;
                // Even slots pass 2 and odd slots pass 0 as the fourth argument, matching the team
                // split set below.
                PlayerManager.Players[i].Initialize((int)xs[i], (int)ys[i], isCom, (i % 2 == 0) ? 2 : 0, (int)kinds[i], (int)values[i]);
                PlayerManager.Players[i].Hp = (int)hps[i];
                // Integer scaling gives 25 at full health: Hp 600 of MaxHp 800 gives 600*100/800 =
                // 75, then 75*25/100 = 18. A MaxHp of 0 throws DivideByZeroException.
                PlayerManager.Players[i].HpBarPercent = PlayerManager.Players[i].Hp * 100 / PlayerManager.Players[i].MaxHp * 25 / 100;
                GameUtil.Log("o day gan hp = " + PlayerManager.Players[i].Hp.ToString() + "---------------------------------------------------------------");
                PlayerManager.Players[i].OwnerSlot = (sbyte)i;
                PlayerManager.Players[i].Team = (sbyte)((i % 2 != 0) ? 1 : 0);
                PlayerManager.Players[i].eop = false;
                GameUtil.Log(string.Concat(new string[]
                {
                    "px thu ",
                    i.ToString(),
                    " = ",
                    PlayerManager.Players[i].PosX.ToString(),
                    " px next= ",
                    PlayerManager.Players[i].DestX.ToString(),
                    " iscom= ",
                    isCom.ToString(),
                    "-----------------------------------------------------------------------------------"
                }));
                this.PlayerCount++;
            }
        }
        GameUtil.Log("PLAYER COUNT= " + this.PlayerCount.ToString());
        this.TotalPlayers = this.PlayerCount;
        // Resets the first eight sort entries to -1 positions and identity slot indices until
        // UpdateTurn refills them.
        for (int j = 0; j < slotCount; j++)
        {
            PlayerManager.SortedX[j] = -1;
            PlayerManager.SortedY[j] = -1;
            PlayerManager.SortedIndex[j] = j;
        }
    }

    /// <summary>
    /// Linear search returning the first matching fighter's NameText, or an empty string when no
    /// slot has that Id.
    /// </summary>
    public string GetPlayerName(int id)
    {
        for (int i = 0; i < PlayerManager.Players.Length; i++)
        {
            if (PlayerManager.Players[i] != null && PlayerManager.Players[i].Id == id)
            {
                return PlayerManager.Players[i].NameText;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Adds the boss menu's entry count to TotalPlayers before clearing that menu; clearing first
    /// would lose the count.
    /// </summary>
    public void SyncRoster(short[] xs, short[] ys)
    {
        GameUtil.Log("HERE 6");
        this.TotalPlayers += GameMain.BossRoom.BossInfoMenu.GetCount();
        GameUtil.Log("HERE 7");
        GameMain.BossRoom.BossInfoMenu.ClearAll();
        for (int i = 0; i < PlayerManager.Players.Length; i++)
        {
            if (PlayerManager.Players[i] != null)
            {
                GameUtil.Log("i player= " + i.ToString());
            }
        }
    }

    /// <summary>
    /// Requires SnapshotX and SnapshotY to be at least as long as Players; positions outside the
    /// short range wrap when cast.
    /// </summary>
    public static void CopySnapshot()
    {
        for (int i = 0; i < PlayerManager.Players.Length; i++)
        {
            if (PlayerManager.Players[i] != null)
            {
                PlayerManager.SnapshotX[i] = (short)PlayerManager.Players[i].PosX;
                PlayerManager.SnapshotY[i] = (short)PlayerManager.Players[i].PosY;
            }
            else
            {
                PlayerManager.SnapshotX[i] = -1;
                PlayerManager.SnapshotY[i] = -1;
            }
        }
    }

    /// <summary>
    /// Returns the first slot holding that Id, or -1 if none does.
    /// </summary>
    public static int FindPlayerSlot(int id)
    {
        for (int i = 0; i < PlayerManager.Players.Length; i++)
        {
            Player player = PlayerManager.Players[i];
            if (player != null && player.Id == id)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// ActiveSlot must be a valid index; a negative or out-of-range value throws instead of
    /// returning null.
    /// </summary>
    public static Player GetActivePlayer()
    {
        if (PlayerManager.Players[PlayerManager.ActiveSlot] != null)
        {
            return PlayerManager.Players[PlayerManager.ActiveSlot];
        }
        return null;
    }

    /// <summary>
    /// Returns whatever sits in the local slot, which may be null.
    /// </summary>
    public static Player GetCurrentPlayer()
    {
        return PlayerManager.Players[BattleScene.LocalSlot];
    }

    /// <summary>
    /// Any exception, such as an out-of-range index or a null array, is swallowed and null is
    /// returned.
    /// </summary>
    public static Player GetPlayerAt(int index)
    {
        try
        {
            return PlayerManager.Players[index];
        }
        catch (Exception)
        {
        }
        return null;
    }

    /// <summary>
    /// Same as GetPlayerAt but over Minions, with the same swallowing of exceptions.
    /// </summary>
    public static Player GetObjectAt(int index)
    {
        try
        {
            return PlayerManager.Minions[index];
        }
        catch (Exception)
        {
        }
        return null;
    }

    public static Player FindPlayerById(int id)
    {
        for (int i = 0; i < PlayerManager.Players.Length; i++)
        {
            if (PlayerManager.Players[i] != null && PlayerManager.Players[i].Id == id)
            {
                return PlayerManager.Players[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Matches on each fighter's OwnerSlot field rather than its array position, returning the
    /// first match or null.
    /// </summary>
    public static Player FindPlayerByIndex(int slot)
    {
        for (int i = 0; i < PlayerManager.Players.Length; i++)
        {
            if (PlayerManager.Players[i] != null && PlayerManager.Players[i].OwnerSlot == slot)
            {
                return PlayerManager.Players[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Throws if the local slot is empty.
    /// </summary>
    public void ActCurrentPlayer()
    {
        PlayerManager.Players[BattleScene.LocalSlot].ProcessBattleInput();
    }

    /// <summary>
    /// From BlinkTick 0 and BlinkOffset 0, ticks 1 to 5 raise the offset to 5 and ticks 6 to 9
    /// lower it to 1. At tick 10 both reset to 0 and the same call raises the offset to 1 at tick
    /// 0. After that the offset repeats 1,2,3,4,5,6,5,4,3,2 every ten even frames.
    /// </summary>
    public void UpdateBlink()
    {
        if (GameMain.FrameCount % 2 == 0)
        {
            PlayerManager.BlinkTick++;
            if (PlayerManager.BlinkTick == 10)
            {
                PlayerManager.BlinkOffset = 0;
                PlayerManager.BlinkTick = 0;
            }
            if (PlayerManager.BlinkTick <= 5)
            {
                PlayerManager.BlinkOffset++;
            }
            else
            {
                PlayerManager.BlinkOffset--;
            }
        }
    }

    public void UpdatePlayers()
    {
        for (int i = 0; i < PlayerManager.Players.Length; i++)
        {
            if (PlayerManager.Players[i] != null)
            {
                PlayerManager.CurrentSlot = i;
                PlayerManager.Players[i].PlayIdleFrames();
            }
        }
    }

    public void UpdateTurn()
    {
        // The turn countdown and the arrow bob both pause while the intro plays.
        if (this.TurnTimer > 0 && !GameMain.GameScreenView.IsIntroPlaying)
        {
            this.TurnTimer--;
            if (GameMain.FrameCount % 2 == 0)
            {
                PlayerManager.BobOffset++;
                if (PlayerManager.BobOffset > 5)
                {
                    PlayerManager.BobOffset = 0;
                }
            }
        }
        // The sort buffers are refilled from index 0 on each call; entries past sortedCount keep
        // values from earlier calls.
        sbyte sortedCount = 0;
        bool busy = false;
        for (int i = 0; i < PlayerManager.Players.Length; i++)
        {
            if (PlayerManager.Players[i] != null)
            {
                PlayerManager.CurrentSlot = i;
                // UpdateWithTrail runs before emr and emd are read, so both flags reflect this
                // frame's update.
                PlayerManager.Players[i].UpdateWithTrail();
                if (PlayerManager.Players[i].emr)
                {
                    PlayerManager.SortedIndex[(int)sortedCount] = i;
                    PlayerManager.SortedX[(int)sortedCount] = (int)PlayerManager.Players[i].PosX;
                    PlayerManager.SortedY[(int)sortedCount] = (int)PlayerManager.Players[i].PosY;
                    sortedCount += 1;
                }
                // A fighter with emd set keeps the shot from finishing unless it is in State 5.
                if (PlayerManager.Players[i].emd && PlayerManager.Players[i].State != 5)
                {
                    busy = true;
                }
            }
        }
        this.UpdateBlink();
        // IsStopped is cleared after reporting, so the result and hole map are sent once per
        // stopped shot. The hole map is sent after the shot result. GetActivePlayer must return a
        // fighter here or the HasFired write throws.
        if (ShootingController.IsStopped && !busy)
        {
            ServerMessenger.GetInstance().SendShootResult();
            Player.IsShotPending = false;
            PlayerManager.GetActivePlayer().HasFired = false;
            ShootingController.IsStopped = false;
            ServerMessenger.GetInstance().SendHoleMap(MapManager.TerrainCache);
        }
    }

    /// <summary>
    /// Puts the fighter in the first null slot below MaxPlayers. If every slot is taken, the
    /// fighter is dropped and PlayerCount is unchanged. Players needs at least MaxPlayers entries
    /// or the search runs past its end.
    /// </summary>
    public void AddPlayer(Player player)
    {
        for (int i = 0; i < PlayerManager.MaxPlayers; i++)
        {
            if (PlayerManager.Players[i] == null)
            {
                PlayerManager.Players[i] = player;
                this.PlayerCount++;
                break;
            }
        }
    }

    /// <summary>
    /// Advances BobOffset as UpdateTurn does, then moves each minion, setting CurrentSlot to the
    /// minion index first.
    /// </summary>
    public void UpdateObjects()
    {
        if (GameMain.FrameCount % 2 == 0)
        {
            PlayerManager.BobOffset++;
            if (PlayerManager.BobOffset > 5)
            {
                PlayerManager.BobOffset = 0;
            }
        }
        for (int i = 0; i < PlayerManager.Minions.Length; i++)
        {
            if (PlayerManager.Minions[i] != null)
            {
                PlayerManager.CurrentSlot = i;
                PlayerManager.Minions[i].UpdateMovement();
            }
        }
    }

    /// <summary>
    /// With debug visible, each minion's status icon is drawn 17 left of and 67 above its position.
    /// </summary>
    public void DrawObjects(GuiPainter painter)
    {
        for (int i = 0; i < PlayerManager.Minions.Length; i++)
        {
            if (PlayerManager.Minions[i] != null)
            {
                PlayerManager.Minions[i].DrawOverlay(painter);
                if (BattleScene.IsDebugVisible)
                {
                    PlayerManager.Minions[i].DrawStatusIcon(painter, PlayerManager.Minions[i].PosX - 17, PlayerManager.Minions[i].PosY - 67);
                }
            }
        }
    }

    public static int FindObjectSlot(int id)
    {
        for (int i = 0; i < PlayerManager.Minions.Length; i++)
        {
            Player player = PlayerManager.Minions[i];
            if (player != null && player.Id == id)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Uses MainScene.LastItemIndex as the selected minion index; a null array or out-of-range
    /// index gives null instead of throwing.
    /// </summary>
    public static Player GetSelectedObject()
    {
        if (PlayerManager.Minions == null || MainScene.LastItemIndex < 0 || MainScene.LastItemIndex >= PlayerManager.Minions.Length)
        {
            return null;
        }
        return PlayerManager.Minions[MainScene.LastItemIndex];
    }

    public static Player FindObjectById(int id)
    {
        for (int i = 0; i < PlayerManager.Minions.Length; i++)
        {
            if (PlayerManager.Minions[i] != null && PlayerManager.Minions[i].Id == id)
            {
                return PlayerManager.Minions[i];
            }
        }
        return null;
    }

    /// <summary>
    /// True only when the slot holds a fighter and the map hit test succeeds at its position.
    /// </summary>
    public static bool IsPlayerVisible(sbyte slot)
    {
        Player player = PlayerManager.GetPlayerAt(slot);
        return player != null && BattleScene.Map.HitTest(player.PosX, player.PosY);
    }

    /// <summary>
    /// Draws in passes so that layers stack: heal pulses for all fighters first, then bodies and
    /// turn arrows, then the local HUD. Fighters the marker reports as current, or that the screen
    /// view already holds, are skipped in the first two passes.
    /// </summary>
    internal void RenderPlayers(GuiPainter painter, TargetMarker marker)
    {
        // Uses the zoomed view rectangle while scaling is active, otherwise the camera origin and
        // screen size.
        Rect rect = (!MapZoom.IsScalingActive) ? new Rect((float)CursorController.ViewX, (float)CursorController.ViewY, (float)Screen2.ScreenWidth, (float)Screen2.ScreenHeight) : MapZoom.ScaledViewRect;
        for (int i = 0; i < PlayerManager.Players.Length; i++)
        {
            if (PlayerManager.Players[i] != null)
            {
                if (marker == null || !marker.IsCurrent(PlayerManager.Players[i]))
                {
                    if (!GameMain.GameScreenView.ContainsActor(PlayerManager.Players[i]))
                    {
                        // Horizontal culling only, with a 75-unit margin: with xMin 200, a fighter
                        // at x 130 is drawn (130+75 = 205 > 200) but one at x 120 is not (195).
                        if ((float)(PlayerManager.Players[i].PosX + 75) > rect.xMin && (float)(PlayerManager.Players[i].PosX - 75) < rect.xMax)
                        {
                            // While blinded, only the local fighter is drawn.
                            if (BattleScene.IsBlinded)
                            {
                                if (i == BattleScene.LocalSlot)
                                {
                                    PlayerManager.Players[i].DrawHealPulse(painter);
                                }
                            }
                            else
                            {
                                PlayerManager.Players[i].DrawHealPulse(painter);
                            }
                        }
                    }
                }
            }
        }
        for (int j = 0; j < PlayerManager.Players.Length; j++)
        {
            if (PlayerManager.Players[j] != null)
            {
                if (marker == null || !marker.IsCurrent(PlayerManager.Players[j]))
                {
                    if (!GameMain.GameScreenView.ContainsActor(PlayerManager.Players[j]))
                    {
                        if ((float)(PlayerManager.Players[j].PosX + 75) > rect.xMin && (float)(PlayerManager.Players[j].PosX - 75) < rect.xMax)
                        {
                            if (BattleScene.IsBlinded)
                            {
                                if (j == BattleScene.LocalSlot)
                                {
                                    PlayerManager.Players[j].OnDraw(painter);
                                    if (BattleScene.IsDebugVisible)
                                    {
                                        PlayerManager.Players[j].DrawStatusIcon(painter, PlayerManager.Players[j].PosX - 17, PlayerManager.Players[j].PosY - 67);
                                    }
                                }
                            }
                            else
                            {
                                PlayerManager.Players[j].OnDraw(painter);
                                if (BattleScene.IsDebugVisible)
                                {
                                    PlayerManager.Players[j].DrawStatusIcon(painter, PlayerManager.Players[j].PosX - 17, PlayerManager.Players[j].PosY - 67);
                                }
                            }
                        }
                        // The turn arrow is outside the culling and blind checks, so it shows for
                        // the active fighter whenever the timer runs and no intro plays; it sits
                        // 71 above the position, shifted by BobOffset.
                        if (PlayerManager.Players[j].OwnerSlot == PlayerManager.ActiveSlot && !GameMain.GameScreenView.IsIntroPlaying && this.TurnTimer > 0)
                        {
                            painter.DrawIconAt(BattleScene.MenuIconImage, PlayerManager.Players[j].PosX, PlayerManager.Players[j].PosY - 71 + PlayerManager.BobOffset, 3, false);
                        }
                    }
                }
            }
        }
        // With a marker given, the HUD pass is skipped.
        if (marker != null)
        {
            return;
        }
        for (int k = 0; k < PlayerManager.Players.Length; k++)
        {
            if (PlayerManager.Players[k] != null && BattleScene.LocalSlot == (int)PlayerManager.Players[k].OwnerSlot)
            {
                // The HUD shows when cached guides exist, or when the active player is local and
                // this fighter is not in State 8.
                if (GuideRenderer.HasCachedGuides || (BattleScene.MatchModel.IsActivePlayerLocal() && PlayerManager.Players[k].State != 8))
                {
                    PlayerManager.Players[k].DrawHud(painter);
                }
            }
        }
    }

    /// <summary>
    /// Marks fighters that lie outside a safe area of the view, clamping each marker to that area's
    /// edge. The safe area spans ViewX+5 to ViewX+width-10 across and ViewY+20 to ViewY+height-30
    /// down.
    /// </summary>
    public void DrawTargetMarkers(GuiPainter painter)
    {
        // Wraps by the array length, so the frame value cycles 0,1,2,1.
        this.markerFrame++;
        if (this.markerFrame > this.markerFrames.Length - 1)
        {
            this.markerFrame = 0;
        }
        for (int i = 0; i < PlayerManager.Players.Length; i++)
        {
            if (PlayerManager.Players[i] != null && !GameMain.GameScreenView.ContainsActor(PlayerManager.Players[i]) && PlayerManager.Players[i].State != 5 && !PlayerManager.Players[i].IsHiddenFromEnemies)
            {
                // offScreen is cleared only when the coordinate not being clamped is inside its
                // range. With ViewX 0 and width 800, a marker x of 900 is clamped to 790 and stays
                // marked, because 790 fails the strict < 790 test in the second block.
                bool offScreen = true;
                int markerX = (int)PlayerManager.Players[i].PosX;
                // The marker aims at mid-body, half of BodyHeight above PosY.
                int markerY = (int)(PlayerManager.Players[i].PosY - Player.BodyHeight / 2);
                if (markerX < CursorController.ViewX + 5)
                {
                    markerX = CursorController.ViewX + 5;
                }
                else if (markerX > CursorController.ViewX + Screen2.ScreenWidth - 10)
                {
                    markerX = CursorController.ViewX + Screen2.ScreenWidth - 10;
                }
                else if (markerY > CursorController.ViewY + 20 && markerY < CursorController.ViewY + Screen2.ScreenHeight - 30)
                {
                    offScreen = false;
                }
                if (markerY < CursorController.ViewY + 20)
                {
                    markerY = CursorController.ViewY + 20;
                }
                else if (markerY > CursorController.ViewY + Screen2.ScreenHeight - 30)
                {
                    markerY = CursorController.ViewY + Screen2.ScreenHeight - 30;
                }
                else if (markerX > CursorController.ViewX + 5 && markerX < CursorController.ViewX + Screen2.ScreenWidth - 10)
                {
                    offScreen = false;
                }
                if (offScreen)
                {
                    painter.DrawIcon(PlayerManager.TargetTexture, 0, 9 * this.markerFrames[this.markerFrame], 9, 9, 0, markerX, markerY, 3, false);
                }
            }
        }
    }

    public bool IsActivePlayerLocal()
    {
        return (int)PlayerManager.ActiveSlot == BattleScene.LocalSlot;
    }

    public bool IsCurrentSlotLocal()
    {
        return PlayerManager.CurrentSlot == BattleScene.LocalSlot;
    }

    /// <summary>
    /// TurnTimer and IsActionBlocked are set before the early return below, so they change even when no switch
    /// happens.
    /// </summary>
    public void SwitchToPlayer(sbyte slot, int x, int y)
    {
        Player.IsActionBlocked = false;
        this.TurnTimer = 100;
        GameUtil.Log(string.Concat(new string[]
        {
            "SET NEXT PLAYER ",
            slot.ToString(),
            "X= ",
            x.ToString(),
            " Y= ",
            y.ToString(),
            "------------------------------------"
        }));
        // Slot must be a valid index even for this check; a negative sbyte throws.
        if (BattleScene.ResultText != string.Empty || PlayerManager.Players[(int)slot] == null)
        {
            return;
        }
        PlayerManager.Players[(int)slot].HasTurn = true;
        // ChooseAimFrame runs only for fighters not in State 8, and State is set to 0 further down
        // in every case.
        if (PlayerManager.Players[(int)slot].State != 8)
        {
            PlayerManager.Players[(int)slot].State = 0;
            PlayerManager.Players[(int)slot].ChooseAimFrame();
        }
        PlayerManager.Players[(int)slot].StaminaUsed = 0f;
        PlayerManager.Players[(int)slot].PendingItem = -1;
        PlayerManager.Players[(int)slot].emi = 0L;
        PlayerManager.Players[(int)slot].emv = false;
        PlayerManager.Players[(int)slot].IsFireHeld = false;
        PlayerManager.Players[(int)slot].State = 0;
        PlayerManager.Players[(int)slot].ShotPower = 0f;
        PlayerManager.Players[(int)slot].SecondShotPower = 0f;
        PlayerManager.Players[(int)slot].emv = false;
        PlayerManager.Players[(int)slot].PosX = x;
        PlayerManager.Players[(int)slot].PosY = y;
        // The charge is restored from the fighter's SkillEnergy.
        PlayerManager.Players[(int)slot].SetCharge(PlayerManager.Players[(int)slot].SkillEnergy);
        // Touch devices start the turn with IsWalkingToTarget false; other devices start with it
        // true.
        if (GameMain.IsTouchDevice)
        {
            PlayerManager.Players[(int)slot].IsWalkingToTarget = false;
        }
        else
        {
            PlayerManager.Players[(int)slot].IsWalkingToTarget = true;
        }
        // The local fighter's ItemUsed is cleared even when another slot gets the turn.
        if (PlayerManager.Players[BattleScene.LocalSlot] != null)
        {
            PlayerManager.Players[BattleScene.LocalSlot].ItemUsed = false;
        }
        if (PlayerManager.Players[(int)slot].ItemUsed)
        {
            PlayerManager.Players[(int)slot].ItemUsed = false;
        }
        // Every fighter's HasFired is cleared. emr is kept only for fighters in State 5, so only those
        // stay in the sort buffers.
        for (int i = 0; i < PlayerManager.Players.Length; i++)
        {
            if (PlayerManager.Players[i] != null)
            {
                PlayerManager.Players[i].HasFired = false;
                PlayerManager.Players[i].CanAct = i == slot;
                if (PlayerManager.Players[i].State != 5)
                {
                    PlayerManager.Players[i].emr = false;
                }
                ShootingController.NodeCount = 0;
                // AimTargetSent makes the local fighter send its aim target at most once.
                if (i == BattleScene.LocalSlot && !PlayerManager.Players[i].AimTargetSent)
                {
                    ServerMessenger.GetInstance().SendAimTarget((short)PlayerManager.Players[i].PosX, (short)PlayerManager.Players[i].PosY);
                    PlayerManager.Players[i].AimTargetSent = true;
                }
            }
        }
        BossAutoController.ClearState(false);
        BattleScene.CameraTarget.Update();
        // If the same local slot gets the turn again, the first time shows YourTurn and later times
        // show ExtraTurn, until InitializeRound resets the flag.
        if (PlayerManager.ActiveSlot == slot && (int)PlayerManager.ActiveSlot == BattleScene.LocalSlot)
        {
            if (this.turnBannerShown)
            {
                GameMain.GameScreenView.BannerSubtext = Strings.ExtraTurn();
            }
            else
            {
                GameMain.GameScreenView.BannerSubtext = Strings.YourTurn();
                this.turnBannerShown = true;
            }
            GameMain.GameScreenView.IsBannerShowing = true;
            PlayerManager.ActiveSlot = slot;
        }
        else
        {
            PlayerManager.ActiveSlot = slot;
            if (BattleScene.MatchModel.IsActivePlayerLocal())
            {
                GameMain.GameScreenView.BannerSubtext = Strings.YourTurn();
                GameMain.GameScreenView.IsBannerShowing = true;
            }
        }
        BattleScene.ActorCommands.SelectUnit((int)slot);
        // gem and the four Has...Power flags are reset only when the active player is local.
        if (BattleScene.MatchModel.IsActivePlayerLocal())
        {
            BattleScene.IsItemChoiceVisible = true;
            PlayerManager.Players[(int)slot].HasTargetPower = false;
            PlayerManager.Players[(int)slot].HasClonePower = false;
            PlayerManager.Players[(int)slot].HasLightningPower = false;
            PlayerManager.Players[(int)slot].HasDisguisePower = false;
        }
        else
        {
            BattleScene.IsItemChoiceVisible = false;
        }
        GameUtil.Log("Next Player");
        if (GameMain.Scene.IsOpen)
        {
            GameMain.Scene.IsOpen = false;
        }
    }

    /// <summary>
    /// Players[p] must be non-null; unlike SetObjectTarget there are no bounds or null checks.
    /// </summary>
    public void SetPlayerTarget(int p, short px, short py)
    {
        Player player = PlayerManager.Players[p];
        // A repeat request is ignored while the fighter is already walking with the default look
        // toward this exact target.
        if (player.IsDefaultLook && player.IsWalking && player.TargetX == px && player.TargetY == py)
        {
            return;
        }
        player.TargetX = px;
        player.TargetY = py;
        // The target is stored before this check, so a fighter already standing on it records the
        // target but starts no walk unless it is in a default-look walk.
        if (player.PosX == px && player.PosY == py && (!player.IsDefaultLook || !player.IsWalking))
        {
            return;
        }
        GameUtil.Log(string.Concat(new string[]
        {
            "LAST X= ",
            PlayerManager.Players[p].PosX.ToString(),
            "nexx=  ",
            px.ToString(),
            " Last y= ",
            PlayerManager.Players[p].PosY.ToString(),
            "next y= ",
            py.ToString()
        }));
        PlayerManager.Players[p].DestX = px;
        PlayerManager.Players[p].DestY = py;
        PlayerManager.Players[p].IsWalking = true;
        PlayerManager.Players[p].MoveMarkerTicks = 0;
        // Only the local fighter's spawn point follows the new destination.
        if (p == BattleScene.LocalSlot)
        {
            PlayerManager.Players[p].SetSpawnPoint((int)px, (int)py);
        }
    }

    /// <summary>
    /// Checks bounds and null, and has no repeat check, so each call restarts the walk with
    /// MoveMarkerTicks 0. The spawn point follows only for the minion at LastItemIndex.
    /// </summary>
    public void SetObjectTarget(int p, short px, short py)
    {
        if (PlayerManager.Minions == null || p < 0 || p >= PlayerManager.Minions.Length)
        {
            return;
        }
        Player player = PlayerManager.Minions[p];
        if (player == null)
        {
            return;
        }
        player.DestX = px;
        player.DestY = py;
        player.IsWalking = true;
        player.MoveMarkerTicks = 0;
        if (p == MainScene.LastItemIndex)
        {
            player.SetSpawnPoint((int)px, (int)py);
        }
    }

    /// <summary>
    /// Hands the move to the fighter's BeginLeap with no bounds or null check.
    /// </summary>
    public void ApplyPlayerMove(int p, short px, short py)
    {
        PlayerManager.Players[p].BeginLeap(px, py);
    }

    /// <summary>
    /// Position, destination and move coordinates all get the same point, and the local fighter's
    /// spawn point moves with them.
    /// </summary>
    public void TeleportPlayer(int p, short px, short py)
    {
        PlayerManager.Players[p].PosX = px;
        PlayerManager.Players[p].PosY = py;
        PlayerManager.Players[p].DestX = px;
        PlayerManager.Players[p].MoveX = px;
        PlayerManager.Players[p].DestY = py;
        PlayerManager.Players[p].MoveY = py;
        if (p == BattleScene.LocalSlot)
        {
            PlayerManager.Players[p].SetSpawnPoint((int)px, (int)py);
        }
    }

    /// <summary>
    /// Only fighters with Hp above 0 are checked. MarkDying runs when eix and isWin both equal eiv,
    /// or both equal eiw. HasTurn is cleared for every fighter.
    /// </summary>
    public void ResolveWinners(bool isWin)
    {
        for (int i = 0; i < PlayerManager.Players.Length; i++)
        {
            if (PlayerManager.Players[i] != null)
            {
                PlayerManager.Players[i].HasTurn = false;
                if (PlayerManager.Players[i].Hp > 0)
                {
                    if (PlayerManager.Players[i].Side == Player.SideA && isWin == Player.SideA)
                    {
                        PlayerManager.Players[i].MarkDying();
                    }
                    else if (PlayerManager.Players[i].Side == Player.SideB && isWin == Player.SideB)
                    {
                        PlayerManager.Players[i].MarkDying();
                    }
                    if (i == BattleScene.LocalSlot)
                    {
                        GameUtil.Log("After Set Win");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears HasTurn on every fighter without the Hp and Side checks that ResolveWinners makes.
    /// </summary>
    public void ClearTurnFlags()
    {
        for (int i = 0; i < PlayerManager.Players.Length; i++)
        {
            if (PlayerManager.Players[i] != null)
            {
                PlayerManager.Players[i].HasTurn = false;
                if (i == BattleScene.LocalSlot)
                {
                    GameUtil.Log("After Draw");
                }
            }
        }
    }

    /// <summary>
    /// Frame values for the target marker, read in order by DrawTargetMarkers so the animation runs
    /// forward and back.
    /// </summary>
    private int[] markerFrames = new int[]
    {
        0,
        1,
        2,
        1
    };
}
