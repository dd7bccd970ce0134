/*
 * Moves one shared camera view (ViewX, ViewY) each frame according to the mode held in
 * CurrentMode. Callers such as SelectUnit, FocusTarget, SlideTo or PanTo pick a mode and a goal.
 * UpdateView then moves the view part of the way toward that goal with EaseTowards, adds any
 * screen shake and clamps the view to the map. While the map is zoomed in, BeginBlend and
 * TryBlendTo start a timed two-phase ease, which StepBlend runs in place of the mode logic.
 * Position and mode are static, so all instances share one view.
 */
using UnityEngine;
using System;

public class CursorController {
    /// <summary>
    /// Constants for the camera mode.
    /// </summary>
    public const sbyte ModeIdle = 0;
    public const sbyte ModeUnit = 1;
    const sbyte ModeTarget = 2;
    const sbyte ModeBeam = 3;
    const sbyte ModePoint = 4;
    const sbyte ModePan = 5;
    const sbyte ModeFollow = 6;
    const sbyte ModeSecondary = 7;
    const sbyte ModeAim = 8;
    public const sbyte ModeLocked = 9;
    public const sbyte ModeTrack = 10;
    /// <summary>
    /// This is static, so every instance sees the same mode; ResetMode sets it back to 0
    /// (ModeIdle).
    /// </summary>
    public static sbyte CurrentMode;

    int marginX = 15;
    int marginY = 15;
    int selectedUnit;
    Bullet target;
    /// <summary>
    /// Counts the frames UpdateView has run since the current shake began, and goes back to 0 when
    /// the shake ends.
    /// </summary>
    int shakeTicks;
    /// <summary>
    /// Holds the signed gap between view and goal that EaseTowards found on the last frame that
    /// axis moved.
    /// </summary>
    public int LastDeltaX;
    public int LastDeltaY;
    /// <summary>
    /// A one-frame nudge that UpdateView adds to the view in modes 0 and 9 and then clears;
    /// ResetMode and several focus methods also zero it.
    /// </summary>
    public static int VelX;
    public static int VelY;
    /// <summary>
    /// This frame's goal for the view's top-left corner; UpdateView sets it to 0,0 before the mode
    /// case picks a new goal.
    /// </summary>
    int targetX;
    int targetY;
    /// <summary>
    /// Goal set by SlideTo, PanTo and BeginDrag: the given point minus half the screen size, so
    /// that the point ends up centered.
    /// </summary>
    int pointX;
    int pointY;
    /// <summary>
    /// Size of the vertical bounce for shake modes 3 and 4. It drops by 1 on every other tick,
    /// stops at 0, and is set back to 20 when the shake ends.
    /// </summary>
    int shakeAmplitude = 20;
    /// <summary>
    /// Moment (<see cref="Time.unscaledTime"/>) when the camera started to slowly easing to its target,
    /// or <c>-1f</c> when easing is not in progress.
    /// </summary>
    float blendStart = -1f;
    /// <summary>
    /// Length in unscaled seconds of the first blend phase, followed by the second phase.
    /// </summary>
    const float BlendInDuration = 0.3f;
    const float BlendOutDuration = 0.35f;
    /// <summary>
    /// True from BeginBlend until StepBlend finishes or cancels the blend, but false whenever mode
    /// 9 is active.
    /// </summary>
    internal bool IsBlending {
        get {
            return blendStart >= 0f && CurrentMode != 9;
        }
    }
    /// <summary>
    /// 0 means no shake. Modes 1 and 2 jitter both axes by up to 5 and 20 pixels, and modes 3 and 4
    /// bounce vertically; UpdateView sets it back to 0 when the shake runs out.
    /// </summary>
    public static int ShakeMode;
    public static int ViewX;
    public static int ViewY;
    /// <summary>
    /// View position at the start of the last UpdateView pass; the blend code and LerpToView set it
    /// equal to the view.
    /// </summary>
    public static int PrevX;
    public static int PrevY;
    /// <summary>
    /// Start and goal of the first blend phase; the second phase eases from blendTo toward a
    /// clamped copy of it.
    /// </summary>
    int blendFromX;
    int blendFromY;
    int blendToX;
    int blendToY;
    /// <summary>
    /// Bullet that DrawBlend paints sliding toward blendEnd during the first phase; TryBlendTo sets
    /// both.
    /// </summary>
    Bullet blendBullet;
    Vector2 blendEnd;
    /// <summary>
    /// Starts an ease from the current view to a view centered on x,y, and does nothing unless the
    /// map is zoomed in. It clears target and calls BeginDrag, so mode 4 is already aiming at the
    /// same point when the blend ends.
    /// </summary>
    internal void BeginBlend(int x, int y) {
        if (!MapZoom.IsZoomedIn) {
            return;
        }
        blendBullet = null;
        blendStart = Time.unscaledTime;
        blendFromX = ViewX;
        blendFromY = ViewY;
        // The goal is the top-left corner that puts x,y in the middle of the screen; for example,
        // x=500 with HalfWidth 160 gives 340.
        blendToX = x - GameMain.HalfWidth;
        blendToY = y - GameMain.HalfHeight;
        target = null;
        BeginDrag(x, y);
    }
    /// <summary>
    /// Eases away from a bullet that has left the map and draws the bullet sliding out. It returns
    /// false and changes nothing unless the map is zoomed in, the mode is 2 and the bullet's cpq is
    /// not greater than MapHeight.
    /// </summary>
    internal bool TryBlendTo(Bullet bullet) {
        if (!MapZoom.IsZoomedIn || CurrentMode != 2 || bullet.cpq > MapManager.MapHeight) { return false; }
        int prevIndex = bullet.ctm - 1;
        // rising holds when cpq is below 0 and smaller than the previous entry of ctl; the index
        // checks keep prevIndex inside ctl.
        bool rising = bullet.cpq < 0 && prevIndex >= 0 && bullet.ctl != null && prevIndex < bullet.ctl.Length && bullet.cpq < bullet.ctl[prevIndex];
        // When not rising, the bullet's cpp must lie outside 0..MapWidth, or nothing is done.
        if (!rising && bullet.cpp >= 0 && bullet.cpp <= MapManager.MapWidth) { return false; }
        Rect view = MapZoom.ScaledViewRect;
        // The slide ends 12 units past the edge of the scaled view: above its top when rising,
        // otherwise past whichever side the bullet left by. If the bullet is already farther out,
        // its own coordinate is kept.
        blendEnd = rising ? new Vector2(bullet.cpp, Mathf.Min(bullet.cpq, view.yMin - 12f))
            : new Vector2(bullet.cpp < 0 ? Mathf.Min(bullet.cpp, view.xMin - 12f) : Mathf.Max((float) bullet.cpp, view.xMax + 12f), bullet.cpq);
        BeginBlend(bullet.cpp, bullet.cpq);
        // BeginBlend aimed the view at the bullet; setting the goal back to the start keeps the
        // view still during phase one, so phase two only clamps it.
        blendToX = blendFromX;
        blendToY = blendFromY;
        blendBullet = bullet;
        return true;
    }
    /// <summary>
    /// Draws blendBullet via cxj at a point moved linearly from its position to blendEnd over
    /// BlendInDuration. It draws nothing once phase one is over or when no bullet blend is running.
    /// </summary>
    internal void DrawBlend(GuiPainter painter) {
        if (blendBullet == null || !IsBlending || !MapZoom.IsZoomedIn || IsFollowingTarget) { return; }
        // For example, 0.15 s after the start the progress is 0.5, and the bullet is drawn halfway
        // to blendEnd.
        float progress = (Time.unscaledTime - blendStart)/BlendInDuration;
        if (progress >= 1f) { return; }
        blendBullet.cxj(painter, Mathf.RoundToInt(Mathf.Lerp(blendBullet.cpp, blendEnd.x, progress)), Mathf.RoundToInt(Mathf.Lerp(blendBullet.cpq, blendEnd.y, progress)));
    }

    /// <summary>
    /// Moves the view one frame along the blend and returns true while it runs, which makes
    /// UpdateView skip its mode logic. It cancels the blend and returns false when not blending,
    /// not zoomed in or following a target.
    /// </summary>
    private bool StepBlend() {
        if (!IsBlending || !MapZoom.IsZoomedIn || IsFollowingTarget) {
            blendStart = -1f;
            blendBullet = null;
            return false;
        }
        float elapsed = Time.unscaledTime - blendStart;
        bool firstPhase = elapsed < BlendInDuration;
        // Phase one aims at the raw goal. Phase two eases from that goal to MapZoom.ClampOffset of
        // it.
        Vector2Int destination = elapsed < BlendInDuration ? new Vector2Int(blendToX, blendToY) : MapZoom.ClampOffset(blendToX, blendToY);
        // For example, at 0.45 s phase two has run 0.15 of its 0.35 s, which gives a progress of
        // about 0.43.
        float progress = firstPhase ? elapsed / BlendInDuration : (elapsed - BlendInDuration)/BlendOutDuration;
        float eased = Mathf.SmoothStep(0f, 1f, progress);
        // PrevX is set together with ViewX, so the two stay equal while a blend runs.
        ViewX = PrevX = Mathf.RoundToInt(Mathf.Lerp(firstPhase ? blendFromX : blendToX, destination.x, eased));
        ViewY = PrevY = Mathf.RoundToInt(Mathf.Lerp(firstPhase ? blendFromY : blendToY, destination.y, eased));
        // Only phase two can reach 1, because phase one ends as soon as elapsed reaches
        // BlendInDuration.
        if (progress >= 1f) {
            blendStart = -1f;
            blendBullet = null;
        }
        return true;
    }

    /// <summary>
    /// Resets PrevX, PrevY, the shake and the mode, but leaves the static ViewX and ViewY as they
    /// were.
    /// </summary>
    public CursorController() {
        PrevX = 0;
        PrevY = 0;
        ResetShake();
        ResetMode();
    }
    /// <summary>
    /// Places the view at x,y with PrevX and PrevY equal to it, clears the shake and goes idle.
    /// </summary>
    public CursorController(int x, int y) {
        ResetShake();
        SetView(x, y);
        PrevX = x;
        PrevY = y;
        ResetMode();
    }

    public static void ResetShake() {
        ShakeMode = 0;
    }
    public void SetView(int x, int y) {
        ViewX = x;
        ViewY = y;
    }

    #pragma warning disable CA1822
    /// <summary>
    /// Returns to idle (mode 0) and drops any pending nudge; it touches only static fields.
    /// </summary>
    public void ResetMode() {
        CurrentMode = 0;
        VelX = 0;
        VelY = 0;
    }

    #pragma warning restore CA1822
    /// <summary>
    /// True when a hidden player is within 2 units horizontally and 80 vertically of x,y; SlideTo
    /// and PanTo then refuse to move there.
    /// </summary>
    static bool IsNearHiddenPlayer(int x, int y) {
        if (PlayerManager.Players == null) { return false; }
        foreach (Player player in PlayerManager.Players) {
            if (player != null && player.IsHidden && Math.Abs(player.PosX - x) <= 2 && Math.Abs(player.PosY - y) <= 80) { return true; }
        }
        return false;
    }
    /// <summary>
    /// True while shooting is active, the mode is 2, 6, 7 or 8, and target's ctm indexes both cti
    /// and ctl. SelectUnit, SlideTo, PanTo and StepBlend all check it.
    /// </summary>
    internal bool IsFollowingTarget {
        get {
            if (ShootingController.IsActive) {
                if (CurrentMode == 2 || CurrentMode == 6 || CurrentMode == 7 || CurrentMode == 8) {
                    if (target != null && target.cti != null && target.ctl != null && target.ctm >= 0 && target.ctm < target.cti.Length) {
                        return target.ctm < target.ctl.Length;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Point camera at a player.
    /// </summary>
    public void SelectUnit(int unit) {
        // A unit that is gone (dead, hidden, fallen) has nothing to follow, so the camera goes idle.
        if (Player.IsPlayerGone(unit)) {
            ResetMode();
            return;
        }
        // Apart from a followed target, mode 9 blocks selection only while the HUD is enabled.
        if (IsFollowingTarget || CurrentMode == 9 && BattleHud.IsHudEnabled) {
            return;
        }
        CurrentMode = 1;
        selectedUnit = unit;
    }

    /// <summary>
    /// Compares by reference, so a different bullet instance is never focused, and null never is.
    /// </summary>
    public bool IsFocused(Bullet bullet) {
        return bullet != null && ReferenceEquals(target, bullet);
    }

    /// <summary>
    /// Enters mode 2 on the bullet and cancels any nudge; nothing happens during a charged shot.
    /// Unlike the other focus methods, an active shot or force also overrides mode 9.
    /// </summary>
    public void FocusTarget(Bullet bullet, bool force = false) {
        if (ShootingController.IsActive && ShootingController.IsCharged) {
            return;
        }
        if (ShootingController.IsActive | force || GameMain.GameScreenView.IsIntroPlaying || CurrentMode != 9) {
            CurrentMode = 2;
            VelX = VelY = 0;
            target = bullet;
        }
    }
    /// <summary>
    /// Mode 7 uses the same placement as mode 6. Like the other setters, this is skipped during a
    /// charged shot, and mode 9 is kept unless the intro is playing.
    /// </summary>
    public void FocusSecondary(Bullet bullet) {
        if (ShootingController.IsActive && ShootingController.IsCharged) {
            return;
        }
        if (GameMain.GameScreenView.IsIntroPlaying || CurrentMode != 9) {
            CurrentMode = 7;
            target = bullet;
        }
    }

    /// <summary>
    /// Mode 3 aims each frame at ShootingController.BeamX and BeamY, placing the beam a quarter of
    /// the screen from the left.
    /// </summary>
    public void CenterOnCursor() {
        if (ShootingController.IsActive && ShootingController.IsCharged) {
            return;
        }
        if (GameMain.GameScreenView.IsIntroPlaying || CurrentMode != 9) { CurrentMode = 3; }
    }
    /// <summary>
    /// Mode 6 keeps the target a third of the screen from the top rather than centered, and eases
    /// at shift 1.
    /// </summary>
    public void FollowTarget(Bullet bullet) {
        if (ShootingController.IsActive && ShootingController.IsCharged) {
            return;
        }
        if (GameMain.GameScreenView.IsIntroPlaying || CurrentMode != 9) {
            CurrentMode = 6;
            target = bullet;
        }
    }
    /// <summary>
    /// Mode 8 takes x from the active player and y from the target; UpdateView ends it if there is
    /// no active player.
    /// </summary>
    public void AimAt(Bullet bullet) {
        if (ShootingController.IsActive && ShootingController.IsCharged) {
            return;
        }
        if (GameMain.GameScreenView.IsIntroPlaying || CurrentMode != 9) {
            CurrentMode = 8;
            target = bullet;
        }
    }
    /// <summary>
    /// Sets mode 4 toward a view centered on x,y without any of SlideTo's checks, and stops any
    /// nudge.
    /// </summary>
    internal void BeginDrag(int x, int y) {
        CurrentMode = 4;//показать позицию
        VelX = VelY = 0;
        pointX = x - Screen2.ScreenWidth/2;
        pointY = y - Screen2.ScreenHeight/2;
    }
    /// <summary>
    /// Jumps the view t of the way from fromX,fromY toward the clamped view centered on x,y, while
    /// mode 4 keeps aiming at the unclamped point.
    /// </summary>
    internal void LerpToView(int x, int y, int fromX, int fromY, float t) {
        BeginDrag(x, y);
        int maxX = MapManager.MapWidth - Screen2.ScreenWidth;
        int maxY = MapManager.MapHeight - Screen2.ScreenHeight;
        // If the map is narrower than the screen, maxX is negative and half of it centers the map;
        // for example, MapWidth 300 and ScreenWidth 400 give maxX -100 and x -50.
        int clampedX = maxX < 0 ? maxX/2 : Mathf.Clamp(pointX, 0, maxX);
        // Vertically the view may reach 1000 above the map top, the same bound UpdateView passes
        // to ClampView.
        int clampedY = Mathf.Clamp(pointY, -1000, maxY);
        ViewX = Mathf.RoundToInt(Mathf.Lerp(fromX, clampedX, t));
        ViewY = Mathf.RoundToInt(Mathf.Lerp(fromY, clampedY, t));
        MapZoom.ClampScrollOffset();
        PrevX = ViewX;
        PrevY = ViewY;
    }
    /// <summary>
    /// Eases to x,y at shift 2. It is refused during a charged shot or near a hidden player, and
    /// while a target is followed only a target with ctf 49 lets it through.
    /// </summary>
    public void SlideTo(int x, int y) {
        if (ShootingController.IsActive && ShootingController.IsCharged || IsNearHiddenPlayer(x, y)) {
            return;
        }
        if (IsFollowingTarget && target.ctf != 49) {
            return;
        }
        if (GameMain.GameScreenView.IsIntroPlaying || CurrentMode != 9) {
            CurrentMode = 4;//показать позицию
            pointX = x - Screen2.ScreenWidth/2;
            pointY = y - Screen2.ScreenHeight/2;
        }
    }

    /// <summary>
    /// Works like SlideTo but uses mode 5: slower easing at shift 3, no ctf exception, and
    /// UpdateView skips ClampView in this mode.
    /// </summary>
    public void PanTo(int x, int y) {
        if (ShootingController.IsActive && ShootingController.IsCharged || IsNearHiddenPlayer(x, y)) {
            return;
        }
        if (IsFollowingTarget) {
            return;
        }
        if (GameMain.GameScreenView.IsIntroPlaying || CurrentMode != 9) {
            CurrentMode = 5;
            pointX = x - Screen2.ScreenWidth/2;
            pointY = y - Screen2.ScreenHeight/2;
        }
    }

    /// <summary>
    /// Runs once per frame: cancels on a bad state, runs any blend, checks that the target is still
    /// usable, moves the view for the mode, then adds shake and clamps.
    /// </summary>
    public void UpdateView() {
        // A charged shot or a selected unit that is gone ends any mode before blending is stepped.
        if (ShootingController.IsActive && ShootingController.IsCharged || CurrentMode == 1 && Player.IsPlayerGone(selectedUnit)) {
            ResetMode();
            return;
        }
        if (StepBlend()) {
            return;
        }
        if (CurrentMode == 2 || CurrentMode == 6 || CurrentMode == 7 || CurrentMode == 8) {
            // A target mode whose target or ctm index is no longer valid, or mode 8 without an
            // active player, drops the target and goes idle. The array reads in the switch below
            // rely on this check.
            if (target == null || target.cti == null || target.ctl == null || target.ctm < 0 || target.ctm >= target.cti.Length ||
                                                 target.ctm >= target.ctl.Length || CurrentMode == 8 && PlayerManager.GetActivePlayer() == null) {
                target = null;
                ResetMode();
                return;
            }
        }
        // The view moves only when the current screen is not the game screen, or, on the game
        // screen, while ResultText is empty.
        if (!ReferenceEquals(GameMain.CurrentScreen, GameMain.GameScreenView) || BattleScene.ResultText.Equals(String.Empty)) {
            PrevX = ViewX;
            PrevY = ViewY;
            targetX = 0;
            targetY = 0;
            switch (CurrentMode) {
                case 0:
                case 9:
                    // Idle and locked modes only apply the one-frame nudge.
                    ViewX += VelX;
                    if (VelX != 0) {
                        VelX = 0;
                    }
                    ViewY += VelY;
                    if (VelY != 0) {
                        VelY = 0;
                    }
                    break;
                case 1:
                    if (PlayerManager.Players[selectedUnit] != null) {
                        // When Player.els is set, the whole update stops here, so shake and
                        // clamping are skipped too.
                        if (Player.els) {
                            return;
                        }
                        targetX = PlayerManager.Players[selectedUnit].PosX - GameMain.HalfWidth;
                        // The goal places the unit 12 pixels above the screen center.
                        targetY = PlayerManager.Players[selectedUnit].PosY - GameMain.HalfHeight - 12;
                        EaseTowards(3);
                    }
                    break;
                case 2:
                    // When ctf is 37, the view holds still while the ctl value is -50 or less, and
                    // otherwise eases at shift 1 instead of 2.
                    if (target.ctf != 37 || target.ctl[target.ctm] > -50) {
                        targetX = target.cti[target.ctm] - GameMain.HalfWidth;
                        targetY = target.ctl[target.ctm] - GameMain.HalfHeight;
                        if (target.ctf != 37) {
                            EaseTowards(2);
                        } else {
                            EaseTowards(1);
                        }
                    }
                    break;
                case 3:
                    targetX = ShootingController.BeamX - Screen2.ScreenWidth/4;
                    targetY = ShootingController.BeamY - GameMain.HalfHeight;
                    EaseTowards(2);
                    break;
                case 6:
                case 7:
                    targetX = target.cti[target.ctm] - GameMain.HalfWidth;
                    targetY = target.ctl[target.ctm] - Screen2.ScreenHeight/3;
                    EaseTowards(1);
                    break;
                case 8:
                    targetX = PlayerManager.GetActivePlayer().PosX - GameMain.HalfWidth;
                    targetY = target.ctl[target.ctm] - GameMain.HalfHeight;
                    EaseTowards(2);
                    break;
                case 4:
                    targetX = pointX;
                    targetY = pointY;
                    EaseTowards(2);
                    break;
                case 5:
                    targetX = pointX;
                    targetY = pointY;
                    EaseTowards(3);
                    break;
                case 10:
                    if (PlayerManager.GetSelectedObject() != null) {
                        targetX = PlayerManager.GetSelectedObject().PosX - GameMain.HalfWidth;
                        // On screens under 200 pixels tall, the object sits 40 pixels below the
                        // screen center.
                        targetY = PlayerManager.GetSelectedObject().PosY - GameMain.HalfHeight - (GameMain.ScreenHeight < 200 ? 40 : 0);
                        // State 1 snaps the view straight to the goal, which leaves EaseTowards
                        // nothing to do.
                        if (PlayerManager.GetSelectedObject().State == 1) {
                            ViewX = PlayerManager.GetSelectedObject().PosX - GameMain.HalfWidth;
                            ViewY = PlayerManager.GetSelectedObject().PosY - GameMain.HalfHeight - (GameMain.ScreenHeight < 200 ? 40 : 0);
                        }
                        EaseTowards(3);
                    }
                    break;
            }
            if (ShakeMode != 0) {
                if (ShakeMode == 1) {
                    ViewX += GameUtil.RandomRange(-5, 5);
                    ViewY += GameUtil.RandomRange(-5, 5);
                }
                else if (ShakeMode == 2) {
                    ViewX += GameUtil.RandomRange(-20, 20);
                    ViewY += GameUtil.RandomRange(-20, 20);
                }
                else if (ShakeMode == 3 || ShakeMode == 4) {
                    // Each frame where FrameCount is divisible by 3 adds shakeAmplitude to ViewY,
                    // and every other frame subtracts it.
                    if (GameMain.FrameCount % 3 == 0) {
                        ViewY += shakeAmplitude;
                    } else {
                        ViewY -= shakeAmplitude;
                    }
                    if (shakeTicks % 2 == 0) {
                        shakeAmplitude--;
                    }
                    if (shakeAmplitude < 0) {
                        shakeAmplitude = 0;
                    }
                }
                shakeTicks++;
                // The shake lasts 5 ticks for modes other than 3 and 4, 10 for mode 3 and 30 for
                // mode 4, doubled at a high frame rate; for example, mode 4 at a high rate ends
                // once the count passes 60.
                if (shakeTicks > (ShakeMode != 3 && ShakeMode != 4 ? 5 : ShakeMode != 4 ? 10 : 30)*(!Screen2.HasHighFrameRate() ? 1 : 2)) {
                    shakeAmplitude = 20;
                    ShakeMode = 0;
                    shakeTicks = 0;
                }
            }
            // Mode 5 may pan outside the map. Other modes stay within 0..MapWidth horizontally and
            // from 1000 above the map down to MapHeight.
            if (ReferenceEquals(GameMain.CurrentScreen, GameMain.GameScreenView) && CurrentMode != 5) {
                ClampView(0, MapManager.MapWidth, -1000, MapManager.MapHeight);
            }
        }
    }
    /// <summary>
    /// Moves each axis by its gap shifted right by shift, which is 1/2, 1/4 or 1/8 of the gap. For
    /// example, view 100, goal 20 and shift 2 give a gap of 80, a step of 20 and a new view of 80.
    /// A positive gap under 2^shift gives a step of 0, while a negative one still steps by at least
    /// 1.
    /// </summary>
    void EaseTowards(int shift) {
        if (ViewX != targetX) {
            LastDeltaX = ViewX - targetX;
            ViewX -= LastDeltaX >> (shift & 31);
        }
        if (ViewY != targetY) {
            LastDeltaY = ViewY - targetY;
            ViewY -= LastDeltaY >> (shift & 31);
        }
    }
    /// <summary>
    /// Keeps the top-left corner such that a full screen fits inside the bounds. It does nothing
    /// while the zoom overlay is active, and defers to MapZoom.ClampScrollOffset when zoom is
    /// possible and the effective scale is below 1.
    /// </summary>
    public static void ClampView(int minX, int maxX, int minY, int maxY) {
        if (MapZoom.IsOverlayActive) {
            return;
        }
        if (MapZoom.CanZoom && MapZoom.EffectiveScale < 0.99999f) {
            MapZoom.ClampScrollOffset();
            return;
        }
        if (ViewY < minY) {
            ViewY = minY;
        }
        // The max checks run after the min checks, so on a map smaller than the screen the max
        // bound wins.
        if (ViewY > maxY - Screen2.ScreenHeight) {
            ViewY = maxY - Screen2.ScreenHeight;
            PrevY = ViewY;
        }
        if (ViewX < minX) {
            ViewX = minX;
        }
        if (ViewX > maxX - Screen2.ScreenWidth) {
            ViewX = maxX - Screen2.ScreenWidth;
        }
    }
    /// <summary>
    /// Shifts painting by the view position so that world coordinates are drawn relative to the
    /// view; RestoreViewOffset undoes it.
    /// </summary>
    public static void ApplyViewOffset(GuiPainter painter) {
        painter.AddOffset(-ViewX, -ViewY);
    }
    public static void RestoreViewOffset(GuiPainter painter) {
        // Subtracts the painter's whole current offset, which brings it back to zero, not just the
        // view part.
        painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
    }
    /// <summary>
    /// Mode 10 follows PlayerManager.GetSelectedObject; this setter is static and skips every check
    /// the other mode setters make.
    /// </summary>
    public static void TrackUnit() {
        CurrentMode = 10;
    }
}
