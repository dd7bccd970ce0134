/*
 * Draws the battle HUD and turns pointer and touch input into unit actions: hold buttons, taps,
 * force bounds, item slots, a zoom slider, drag-aiming and a minimap. Every rect is laid out in a
 * 1024×576 reference space. UpdateLayout fits that space into the screen's safe area, ToScreenRect
 * maps layout rects to GUI pixels, and PointerPosition maps the pointer back into layout units, so
 * UpdateLayout must run before either conversion. Each input handler returns true when it takes
 * the pointer and then calls ConsumeInput, which clears GameMain's touch flags so later handlers
 * in the same frame see no touch. Hold, press, zoom and panel state lives in static fields and
 * carries over from frame to frame; ResetAll clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Application = UnityEngine.Device.Application;
using Screen = UnityEngine.Device.Screen;

/// <summary>
/// All state is static, so there is one overlay for the whole process, and every caller shares the
/// same hold, zoom and panel flags.
/// </summary>
static class BattleOverlay
{
    /// <summary>
    /// Set on every touch to whether that touch landed on button 8. A release on button 8 fires
    /// only if the press also began there.
    /// </summary>
    static bool specialPressed;
    static Texture2D panelTexture;
    static Texture2D meterTexture;
    static Texture2D angleTexture;
    static GUIStyle forceFieldStyle;
    static GUIStyle labelStyle;
    /// <summary>
    /// Unscaled time before which a held rotate button on PC does not step again. On other
    /// platforms it is set to the current time, so rotation steps every frame.
    /// </summary>
    static float nextRotateTime;
    /// <summary>
    /// Set when a touch falls through every control. ProcessInput promotes it to longPressActive
    /// once the pointer moves while still down.
    /// </summary>
    static bool pressStarted;
    /// <summary>
    /// While true, ProcessMultiTouch lets a second finger step the force bounds. Drag-aiming and
    /// the Player.elr guard clear it.
    /// </summary>
    static bool longPressActive;
    /// <summary>
    /// True between a touch on the current unit's icon and its release. ProcessDragInput keeps
    /// IsDraggingAim on the unit in step with it.
    /// </summary>
    static bool draggingUnit;
    static bool itemPanelOpen;
    static bool chatExpanded;
    static bool chatPending;
    static float holdTime;
    static float dragElapsed;
    static Vector2 dragStart;
    static int dragCount;
    static GUIStyle buttonStyle;
    static bool minimapPressed;
    /// <summary>
    /// Equals the literal 5 that State is compared with in IsValidTargetFor, CanControlUnit, CanAct
    /// and the move-send path.
    /// </summary>
    public const int DisabledStateCode = 5;
    /// <summary>
    /// Layout-to-GUI factor before uiScale, set by UpdateLayout. The two offsets that follow are
    /// likewise in pre-uiScale units and centre the reference space in the safe area.
    /// </summary>
    static float layoutScale;
    static float layoutOffsetX;
    static float layoutOffsetY;
    /// <summary>
    /// Zoom slider state: open means the slider is shown; interacting means the current press
    /// belongs to the zoom controls; dragging means the thumb follows the pointer until release.
    /// </summary>
    static bool zoomSliderOpen;
    static bool zoomInteracting;
    static bool zoomDragging;
    /// <summary>
    /// Built once on first use by DrawCompass via CreateCompassTexture and kept for the life of the
    /// process.
    /// </summary>
    static Texture2D compassRing;
    static Texture2D compassDot;

    /// <summary>
    /// Text buffers for the two force fields: index 0 holds the lower bound and index 1 the upper
    /// bound. DrawForceSlot refills an entry from AimGuide whenever its field is not focused.
    /// </summary>
    static readonly string[] forceTexts = new string[2] { "", "" };
    /// <summary>
    /// Index of the button held down since the press began, or -1 for none. Only buttons 3–7 start
    /// a hold.
    /// </summary>
    static int heldButton = -1;
    /// <summary>
    /// Maps each finger id to the unscaled time at which its held force button steps again. Fingers
    /// no longer on a force button are removed each call.
    /// </summary>
    static readonly Dictionary<int, float> touchRepeatTimes = new Dictionary<int, float>();
    /// <summary>
    /// Last PlayerManager.ActiveSlot that ProcessInput saw. It starts at -1, so the first call
    /// records the current slot.
    /// </summary>
    static int lastPlayerId = -1;
    /// <summary>
    /// Layout-unit rects. The dot area MinimapRect lies inside the frame, and HomeButtonRect sits
    /// in the frame's lower strip below it.
    /// </summary>
    static readonly Rect MinimapFrameRect = new Rect(810f, 160f, 208f, 134f);
    static readonly Rect MinimapRect = new Rect(822f, 187f, 184f, 75f);

    static readonly Rect[] IconAtlasRects = new Rect[]
    {
        new Rect(52f, 29f, 165f, 154f),
        new Rect(303f, 29f, 167f, 154f),
        new Rect(557f, 29f, 167f, 154f),
        new Rect(816f, 30f, 161f, 153f),
        new Rect(1073f, 30f, 160f, 153f),
        new Rect(1327f, 30f, 161f, 153f),
        new Rect(1583f, 30f, 162f, 153f),
        new Rect(1816f, 7f, 204f, 194f),
        new Rect(48f, 226f, 172f, 161f),
        new Rect(300f, 225f, 173f, 161f),
        new Rect(554f, 225f, 174f, 161f),
        new Rect(815f, 225f, 163f, 161f),
        new Rect(1071f, 225f, 163f, 161f),
        new Rect(1326f, 225f, 163f, 161f),
        new Rect(1581f, 225f, 164f, 161f),
        new Rect(1811f, 205f, 209f, 201f),
        new Rect(52f, 426f, 156f, 154f),
        new Rect(305f, 425f, 157f, 154f),
        new Rect(557f, 421f, 168f, 160f),
        new Rect(807f, 436f, 175f, 127f),
        new Rect(1067f, 436f, 177f, 127f),
        new Rect(1349f, 424f, 122f, 153f),
        new Rect(1604f, 423f, 122f, 154f),
        new Rect(1826f, 415f, 176f, 170f),
        new Rect(50f, 591f, 160f, 158f),
        new Rect(302f, 589f, 165f, 161f),
        new Rect(556f, 574f, 169f, 176f),
        new Rect(802f, 603f, 184f, 131f),
        new Rect(1065f, 603f, 186f, 131f),
        new Rect(1349f, 592f, 124f, 152f),
        new Rect(1600f, 592f, 127f, 157f),
        new Rect(1825f, 590f, 178f, 168f)
    };

    /// <summary>
    /// Desktop layout rects for buttons 0–15, indexed by button id. The array length bounds
    /// ProcessInput's hit loop. GetBaseButtonRect overrides ids 0–2, and GetLayoutButtonRect scales
    /// the rest for iPhone.
    /// </summary>
    static readonly Rect[] ButtonRects = new Rect[]
    {
        new Rect(12f, 5f, 46f, 42f),
        new Rect(65f, 5f, 46f, 42f),
        new Rect(118f, 5f, 46f, 42f),
        new Rect(67f, 397f, 58f, 58f),
        new Rect(13f, 450f, 58f, 58f),
        new Rect(121f, 450f, 58f, 58f),
        new Rect(67f, 503f, 58f, 58f),
        new Rect(876f, 454f, 104f, 104f),
        new Rect(901f, 380f, 58f, 58f),
        new Rect(831f, 441f, 58f, 58f),
        new Rect(238f, 453f, 49f, 48f),
        new Rect(326f, 453f, 49f, 48f),
        new Rect(748f, 467f, 30f, 30f),
        new Rect(668f, 467f, 30f, 30f),
        new Rect(748f, 521f, 30f, 30f),
        new Rect(668f, 521f, 30f, 30f)
    };

    /// <summary>
    /// Chooses the larger phone variants of several rects throughout the class.
    /// </summary>
    static bool IsIPhone => Application.platform == RuntimePlatform.IPhonePlayer;

    internal static bool IsPanelExpanded => itemPanelOpen;

    static Rect CompactToggleRect
    {
        get
        {
            if (!IsIPhone)
            {
                return new Rect(239f, 50f, 40f, 24f);
            }
            else
            {
                return new Rect(235f, 66f, 48f, 28.8f);
            }
        }
    }

    /// <summary>
    /// Width is 390 when expanded and 276 otherwise. Height is 316 or 310 when expanded and 36 or
    /// 30 when collapsed, for iPhone and other platforms respectively.
    /// </summary>
    static Rect ChatBoxRect => new Rect(8f, IsIPhone ? 64 : 47, chatExpanded ? 390 : 276, (float) (chatExpanded ? IsIPhone ? 316 : 310 : IsIPhone ? 36 : 30));

    /// <summary>
    /// Requires the battle screen view to be the current screen and BattleScene.ShowChat to be set.
    /// </summary>
    static bool IsOnBattleScreen => GameMain.GameScreenView != null && GameMain.CurrentScreen == GameMain.GameScreenView && BattleScene.ShowChat;

    /// <summary>
    /// Clears only the chat and drag fields; hold, zoom and panel state is cleared separately by
    /// ResetAll.
    /// </summary>
    public static void ResetState()
    {
        chatExpanded = false;
        chatPending = false;
        dragStart = Vector2.zero;
        dragElapsed = 0f;
        dragCount = 0;
    }

    /// <summary>
    /// Input counts as locked exactly while BattleChatPanel.ShouldShow() is true.
    /// </summary>
    public static bool IsInputLocked()
    {
        return BattleChatPanel.ShouldShow();
    }

    /// <summary>
    /// Passes ToScreenRect as the converter, so the chat panel is placed in the same layout space
    /// as the rest of the HUD.
    /// </summary>
    public static void ApplyLayoutTransform()
    {
        UnitRenderer.DrawChatPanel(ToScreenRect);
    }

    /// <summary>
    /// Lies inside MinimapFrameRect and below MinimapRect: the frame spans y 160–294 and the home
    /// button y 266–290 on desktop. A release there is tested before the dot area.
    /// </summary>
    static Rect HomeButtonRect
    {
        get
        {
            if (!IsIPhone)
            {
                return new Rect(873f, 266f, 83f, 24f);
            }
            else
            {
                return new Rect(864.7f, 263.6f, 99.6f, 28.8f);
            }
        }
    }

    /// <summary>
    /// Maps map coordinates to a point inside MinimapRect. Max(1, …) avoids division by zero, and
    /// Clamp01 keeps off-map units on the edge. Example: x=500 with width 1000 gives 822 + 0.5·184
    /// = 914.
    /// </summary>
    public static Vector2 ToMinimapPoint(int x, int y, int width, int height)
    {
        return new Vector2(MinimapRect.x + Mathf.Clamp01((float) x / Mathf.Max(1, width)) * MinimapRect.width, MinimapRect.y + Mathf.Clamp01((float) y / Mathf.Max(1, height)) * MinimapRect.height);
    }

    public static bool IsValidTargetFor(Player unit, Player viewer)
    {
        // Needs a living unit that is not in state 5. Units with IsHiddenFromEnemies are shown only to themselves
        // and to viewers with the same epi.
        return unit != null && viewer != null && unit.Hp > 0 && unit.State != 5 && (!unit.IsHiddenFromEnemies || unit == viewer || unit.Team == viewer.Team);
    }

    /// <summary>
    /// Returns false, without consuming, unless a press began on the minimap frame while force can
    /// be adjusted. From then on every frame is consumed. A release on the home button selects the
    /// local slot; a release in the dot area selects the nearest visible enemy.
    /// </summary>
    static bool ProcessMinimapInput(Player player)
    {
        if (ShootingController.IsActive || !CanAdjustForce(player))
        {
            minimapPressed = false;
            return false;
        }
        if (GameMain.IsTouched && IsPointerIn(MinimapFrameRect))
            minimapPressed = true;
        if (!minimapPressed)
            return false;
        if (GameMain.IsPointerReleased)
        {
            if (IsPointerIn(HomeButtonRect))
            {
                BattleScene.ActorCommands.SelectUnit(BattleScene.LocalSlot);
            }
            else if (IsPointerIn(MinimapRect) && PlayerManager.Players != null)
            {
                Player nearest = null;
                // Squared distance limit: only enemies whose dot lies within 18 layout units (18²
                // = 324) of the release point are candidates.
                float best = 324f;
                foreach (Player other in PlayerManager.Players)
                {
                    // Skips the viewer, teammates and units that IsValidTargetFor hides, so only
                    // visible enemies can be chosen.
                    if (IsValidTargetFor(other, player) && other != player && other.Team != player.Team)
                    {
                        float distance = (ToMinimapPoint(other.PosX, other.PosY, MapManager.MapWidth, MapManager.MapHeight) - PointerPosition).sqrMagnitude;
                        if (distance < best)
                        {
                            best = distance;
                            nearest = other;
                        }
                    }
                }
                if (nearest != null)
                    BattleScene.ActorCommands.SelectUnit(nearest.OwnerSlot);
            }
            minimapPressed = false;
        }
        else if (!GameMain.IsPointerDown)
        {
            // A pointer that is no longer down without a release event also ends the gesture,
            // without selecting anything.
            minimapPressed = false;
        }
        // Called on every frame of the gesture so no other handler acts on it.
        ConsumeInput();
        return true;
    }

    /// <summary>
    /// Tints the white texture to draw a solid rect, then restores GUI.color so later draws are not
    /// tinted.
    /// </summary>
    static void FillRect(Rect r, Color color)
    {
        Color saved = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(ToScreenRect(r), Texture2D.whiteTexture);
        GUI.color = saved;
    }

    /// <summary>
    /// Draws the frame, a dark background, a translucent rect for the visible view, one 6×6 dot per
    /// visible unit (yellow for self, cyan for teammates, red for others) and the home button.
    /// </summary>
    static void DrawMinimap(Player player)
    {
        if (!CanAdjustForce(player) || ShootingController.IsActive || PlayerManager.Players == null)
            return;
        DrawNineSlice(new Rect(964f, 57f, 773f, 230f), MinimapFrameRect, 7f);
        DrawLabel("Vị trí địch • chạm để xem", new Rect(816f, 163f, 196f, 21f), 12);
        FillRect(MinimapRect, new Color(0.02f, 0.08f, 0.13f, 0.85f));
        // Floor and ceil widen the view to whole map units; ToMinimapPoint's clamping keeps the
        // rect inside the minimap.
        Rect view = MapZoom.ScaledViewRect;
        Vector2 min = ToMinimapPoint(Mathf.FloorToInt(view.xMin), Mathf.FloorToInt(view.yMin), MapManager.MapWidth, MapManager.MapHeight);
        Vector2 max = ToMinimapPoint(Mathf.CeilToInt(view.xMax), Mathf.CeilToInt(view.yMax), MapManager.MapWidth, MapManager.MapHeight);
        FillRect(Rect.MinMaxRect(min.x, min.y, max.x, max.y), new Color(0.4f, 0.7f, 0.9f, 0.18f));
        foreach (Player unit in PlayerManager.Players)
        {
            if (IsValidTargetFor(unit, player))
            {
                Vector2 p = ToMinimapPoint(unit.PosX, unit.PosY, MapManager.MapWidth, MapManager.MapHeight);
                Color color = unit == player ? Color.yellow : unit.Team == player.Team ? Color.cyan : new Color(1f, 0.25f, 0.2f);
                FillRect(new Rect(p.x - 3f, p.y - 3f, 6f, 6f), color);
            }
        }
        DrawIconButton(10, HomeButtonRect, true);
        DrawLabel("Về tôi", HomeButtonRect, 13);
    }

    /// <summary>
    /// Placement id 17 applies the HUD's per-button position and scale to the item-panel toggle.
    /// </summary>
    internal static Rect ForceToggleRect
    {
        get
        {
            return BattleHud.ApplyPlacement(17, IsIPhone ? new Rect(704f, 371f, 54f, 54f) : new Rect(694f, 393f, 45f, 45f));
        }
    }

    public static bool IsSupported => true;

    /// <summary>
    /// Base rect, then for 10 and 11 a mapping into panel 27's placement, then for 12–15 a mapping
    /// into panel 28 or 29, and finally the button's own placement. Example: index 15 uses panel 28
    /// + (15−12)/2 = 29.
    /// </summary>
    internal static Rect GetButtonRect(int index)
    {
        Rect rect = GetBaseButtonRect(index);
        if (index == 10 || index == 11)
            rect = BattleHud.MapRectToPlacement(27, rect);
        if (index >= 12)
            rect = BattleHud.MapRectToPlacement(28 + (index - 12) / 2, rect);
        return BattleHud.ApplyPlacement(index, rect);
    }

    /// <summary>
    /// Buttons 0–2 use fixed rects on every platform. Buttons 8 and 9 are repositioned relative to
    /// button 7's base rect; that call returns without further recursion because 7 is neither 8 nor
    /// 9.
    /// </summary>
    internal static Rect GetBaseButtonRect(int index)
    {
        if (index == 0)
            return new Rect(12f, 5f, 42f, 42f);
        if (index == 1)
            return new Rect(976f, 86f, 42f, 42f);
        if (index == 2)
            return new Rect(64f, 5f, 42f, 42f);
        Rect rect = BattleHud.ScaleForButton(index, GetLayoutButtonRect(index, IsIPhone));
        if (index != 8 && index != 9)
            return rect;
        return BattleHud.PlaceNearAngle(index, rect, GetBaseButtonRect(7));
    }

    /// <summary>
    /// On phones, rects grow by 1.2×. Buttons 0–2 scale around (12,5); 3–6 are rebuilt as a cross;
    /// 7–9 scale around the bottom-right anchor (1010,561); 10 and 11 get fixed rects; 12 and up
    /// scale around their own centre.
    /// </summary>
    public static Rect GetLayoutButtonRect(int index, bool phone)
    {
        Rect rect = ButtonRects[index];
        if (!phone)
            return rect;
        if (index < 3)
            return new Rect(12f + (rect.x - 12f) * 1.2f, 5f + (rect.y - 5f) * 1.2f, rect.width * 1.2f, rect.height * 1.2f);
        if (index <= 6)
        {
            // Cross layout: size 69.6 (58·1.2), step 71.6, and top row dy = 561 − (143.2 + 69.6) =
            // 348.2, so button 6's bottom edge lands exactly at 561. Button 3 is top, 4 left at
            // x=13, 5 right at x=156.2, and 6 bottom.
            var sx = 69.600006f;
            var step = sx + 2f;
            var dy = 561f - (step * 2f + sx);
            switch (index)
            {
                case 6:
                    return new Rect(13f + step, dy + step * 2f, sx, sx);
                case 3:
                    return new Rect(13f + step, dy, sx, sx);
                default:
                    return new Rect(index == 4 ? 13f : 13f + step * 2f, dy + step, sx, sx);
            }
        }
        if (index <= 9)
            return new Rect(1010f + (rect.x - 1010f) * 1.2f, 561f + (rect.y - 561f) * 1.2f, rect.width * 1.2f, rect.height * 1.2f);
        if (index == 10)
            return new Rect(229f, 448.2f, 58.8f, 57.6f);
        if (index == 11)
            return new Rect(337f, 448.2f, 58.8f, 57.6f);
        // Example: button 12 at (748,467,30,30) has centre (763,482) and becomes (745,464,36,36).
        return new Rect(rect.center.x - rect.width * 0.6f, rect.center.y - rect.height * 0.6f, rect.width * 1.2f, rect.height * 1.2f);
    }

    static Rect ZoomButtonRect
    {
        get
        {
            return GetButtonRect(2);
        }
    }

    static Rect ZoomSliderRect
    {
        get
        {
            return BattleHud.GetPlacedRect(30);
        }
    }

    /// <summary>
    /// Takes a point in GUI pixels and closes the zoom slider unless the point lies on the slider
    /// or the zoom button. It does nothing while the thumb is being dragged. UpdateLayout runs
    /// first because the rects are converted with ToScreenRect.
    /// </summary>
    internal static void CancelAimOnOutsideTap(Vector2 point)
    {
        if (!zoomSliderOpen || zoomDragging)
            return;
        UpdateLayout();
        if (ToScreenRect(ZoomSliderRect).Contains(point) || ToScreenRect(ZoomButtonRect).Contains(point))
            return;
        zoomSliderOpen = zoomInteracting = false;
    }

    /// <summary>
    /// A touch on the zoom button toggles the slider. On the open slider, the horizontal fraction
    /// picks the action: below 0.15 zooms out 0.1, above 0.85 resets zoom to 0, above 0.71 zooms in
    /// 0.1, and anything else starts a drag. The &gt; 0.85 test must come before &gt; 0.71. Once
    /// interacting, every frame until release is consumed.
    /// </summary>
    public static bool ProcessAimInput()
    {
        if (!IsSupported || !MapZoom.CanZoom)
        {
            bool off = false;
            zoomDragging = off;
            zoomInteracting = off;
            zoomSliderOpen = off;
            return false;
        }
        if (BattleChatPanel.ShouldShow() || GameMain.ActiveDialog != null || GameMain.Scene.IsOpen || GameMain.Menu.isActive)
        {
            zoomInteracting = zoomDragging = false;
            return false;
        }
        UpdateLayout();
        // Any touch outside the slider and button closes the slider, even when a later handler
        // takes that touch.
        if (GameMain.IsTouched && zoomSliderOpen && !zoomDragging && !IsPointerIn(ZoomSliderRect) && !IsHit(2, ZoomButtonRect, PointerPosition))
            zoomSliderOpen = zoomInteracting = false;
        Player player = PlayerManager.GetCurrentPlayer();
        // Yields while another gesture owns the pointer: a held button, a unit drag, a long press,
        // Player.els, or fire or aim held on the unit.
        if (heldButton >= 0 || draggingUnit || longPressActive || Player.els || player != null && (player.IsFireHeld || player.IsDraggingAim))
            return false;
        if (GameMain.IsTouched)
        {
            if (IsHit(2, ZoomButtonRect, PointerPosition) || zoomSliderOpen && !BattleHud.IsButtonHidden(30) && IsPointerIn(ZoomSliderRect))
            {
                zoomInteracting = true;
                pressStarted = false;
                // Opens the slider only if placement 30 is not hidden; otherwise the tap just
                // closes it.
                if (IsHit(2, ZoomButtonRect, PointerPosition))
                    zoomSliderOpen = !BattleHud.IsButtonHidden(30) && !zoomSliderOpen;
                else if ((PointerPosition.x - ZoomSliderRect.x) / ZoomSliderRect.width < 0.15f)
                    MapZoom.SetZoom(MapZoom.CurrentZoom - 0.1f);
                else if ((PointerPosition.x - ZoomSliderRect.x) / ZoomSliderRect.width > 0.85f)
                    MapZoom.SetZoom(0f);
                else if ((PointerPosition.x - ZoomSliderRect.x) / ZoomSliderRect.width > 0.71f)
                    MapZoom.SetZoom(MapZoom.CurrentZoom + 0.1f);
                else
                    zoomDragging = true;
            }
        }
        if (!zoomInteracting)
            return false;
        // The draggable span runs from 18% to 69% of the slider width, and InverseLerp clamps it
        // to 0–1. Example: slider x=0, width 200 gives x=36→0, x=87→0.5, x=138→1.
        if (zoomDragging)
            MapZoom.SetZoom(Mathf.InverseLerp(ZoomSliderRect.x + ZoomSliderRect.width * 0.18f, ZoomSliderRect.x + ZoomSliderRect.width * 0.69f, PointerPosition.x));
        // Either a release or a pointer that is no longer down ends the interaction after this
        // frame's zoom update.
        if (!GameMain.IsPointerDown || GameMain.IsPointerReleased)
            zoomInteracting = zoomDragging = false;
        ConsumeInput();
        return true;
    }

    static void DrawZoomControls()
    {
        DrawButton(2, ZoomButtonRect, true, false);
        if (MapZoom.CanZoom && zoomSliderOpen && !BattleHud.IsButtonHidden(30))
        {
            Color saved = BattleHud.TintButton(30);
            EnhanceSlider.DrawSlider(ToScreenRect(ZoomSliderRect), MapZoom.CurrentZoom, MapZoom.EffectiveScale * 100f);
            GUI.color = saved;
        }
    }

    /// <summary>
    /// Fits 1024×576 into the safe area while keeping the aspect ratio, and centres it. Dividing by
    /// uiScale keeps the values in pre-uiScale units, because ToScreenRect multiplies by uiScale at
    /// the end. Example: safe area 2400×1080 at x=0 with uiScale 1 gives scale min(2.34, 1.875) =
    /// 1.875 and offsetX 1200 − 960 = 240.
    /// </summary>
    static void UpdateLayout()
    {
        Rect area = Screen.safeArea;
        float zoom = GuiPainter.uiScale;
        layoutScale = Mathf.Min(area.width / 1024f, area.height / 576f) / zoom;
        layoutOffsetX = (area.x + area.width / 2f) / zoom - 512f * layoutScale;
        // Screen.safeArea has its origin at the bottom, so Screen.height − yMax is the top inset
        // used for the GUI's top-down y.
        layoutOffsetY = (Screen.height - area.yMax + area.height / 2f) / zoom - 288f * layoutScale;
    }

    /// <summary>
    /// Every component is multiplied by uiScale after the layout transform, giving GUI pixels.
    /// </summary>
    public static Rect ToScreenRect(Rect r)
    {
        float zoom = GuiPainter.uiScale;
        return new Rect((layoutOffsetX + r.x * layoutScale) * zoom, (layoutOffsetY + r.y * layoutScale) * zoom, r.width * layoutScale * zoom, r.height * layoutScale * zoom);
    }

    /// <summary>
    /// Undoes the offset and scale of ToScreenRect, treating MapZoom.RenderSize as a point in
    /// pre-uiScale units, which gives the pointer in layout units.
    /// </summary>
    static Vector2 PointerPosition
    {
        get
        {
            return new Vector2((MapZoom.RenderSize.x - layoutOffsetX) / layoutScale, (MapZoom.RenderSize.y - layoutOffsetY) / layoutScale);
        }
    }

    static bool IsPointerIn(Rect r)
    {
        return r.Contains(PointerPosition);
    }

    /// <summary>
    /// Clears the touch, release and still flags, so handlers that run later this frame see no
    /// touch.
    /// </summary>
    static void ConsumeInput()
    {
        GameMain.IsPointerStill = false;
        GameMain.IsTouched = false;
        GameMain.IsPointerReleased = false;
    }

    /// <summary>
    /// Input.mousePosition has its origin at the bottom, so y is flipped before testing. A pointer
    /// held down inside the rect also counts as hover.
    /// </summary>
    static bool IsHovered(Rect r)
    {
        Vector2 p = Input.mousePosition;
        return ToScreenRect(r).Contains(new Vector2(p.x, Screen.height - p.y)) || GameMain.IsPointerDown && IsPointerIn(r);
    }

    /// <summary>
    /// The section is in texture pixels from the top-left corner. UV y is 1 − yMax/height because
    /// UVs start at the bottom. Example: height 1024 with section y=29, height 154 gives v = 1 −
    /// 183/1024. A null texture draws nothing.
    /// </summary>
    static void DrawAtlasRegion(Texture2D texture, Rect section, Rect target)
    {
        if (texture == null)
            return;
        GUI.DrawTextureWithTexCoords(ToScreenRect(target), texture, new Rect(section.x / texture.width, 1f - section.yMax / texture.height, section.width / texture.width, section.height / texture.height), true);
    }

    /// <summary>
    /// Splits the source into 28-pixel corners and edges with a stretched centre, and draws them as
    /// 9 pieces. Destination corners are margin layout units wide. It always samples panelTexture.
    /// </summary>
    static void DrawNineSlice(Rect source, Rect target, float margin = 10f)
    {
        for (int y = 0; y < 3; y++)
        {
            for (int x = 0; x < 3; x++)
            {
                float sx = source.x + (x == 0 ? 0f : x == 1 ? 28f : source.width - 28f);
                float sy = source.y + (y == 0 ? 0f : y == 1 ? 28f : source.height - 28f);
                float sw = x == 1 ? source.width - 56f : 28f;
                float sh = y == 1 ? source.height - 56f : 28f;
                float dx = target.x + (x == 0 ? 0f : x == 1 ? margin : target.width - margin);
                float dy = target.y + (y == 0 ? 0f : y == 1 ? margin : target.height - margin);
                DrawAtlasRegion(panelTexture, new Rect(sx, sy, sw, sh), new Rect(dx, dy, x == 1 ? target.width - 2f * margin : margin, y == 1 ? target.height - 2f * margin : margin));
            }
        }
    }

    /// <summary>
    /// Compared with CanAct, this needs an empty ResultText, but not a present screen view, a
    /// finished intro or a clear IsActionBlocked. ProcessInput uses it to decide whether buttons 3
    /// and up respond at all.
    /// </summary>
    public static bool CanControlUnit(Player u)
    {
        return String.IsNullOrEmpty(BattleScene.ResultText) && u != null && BattleScene.MatchModel != null && BattleScene.MatchModel.IsActivePlayerLocal() && u.HasTurn && u.State != 5 && !Player.IsShotPending && !ShootingController.IsActive && CursorController.CurrentMode != 0;
    }

    static void DrawIconButton(int icon, Rect r, bool enabled = true)
    {
        ButtonSkin.DrawNumberedButton(icon, ToScreenRect(r), enabled);
    }

    /// <summary>
    /// Converts a top-down pixel point to layout units by subtracting the reference space's screen
    /// origin and dividing by the combined scale.
    /// </summary>
    static Vector2 ToLayoutPoint(Vector2 sp)
    {
        Rect r = ToScreenRect(new Rect(0f, 0f, 1024f, 576f));
        return (sp - r.position) / (layoutScale * GuiPainter.uiScale);
    }

    static bool IsHit(int button, Rect r, Vector2 sp)
    {
        return BattleHud.IsButtonHit(button, r, sp, false);
    }

    /// <summary>
    /// Hidden placements draw nothing. The tint from TintButton applies only to this button,
    /// because the previous GUI.color is restored afterwards.
    /// </summary>
    static void DrawButton(int button, Rect r, bool enabled = true, bool active = false)
    {
        if (BattleHud.IsButtonHidden(button))
            return;
        Color saved = BattleHud.TintButton(button);
        DrawButtonContent(button, r, enabled, active);
        GUI.color = saved;
    }

    /// <summary>
    /// Icon index mapping: button 17 shows icon 6 when active and 3 otherwise; 19 and up show icon
    /// 10; 10–16 and 18 show button+1 (11 → 12); 0–9 show their own index. Buttons 12–15 are framed
    /// labels: even ids show "+" and odd ids "−", matching StepForceValue's sign.
    /// </summary>
    internal static void DrawButtonContent(int button, Rect r, bool enabled = true, bool active = false)
    {
        UpdateLayout();
        if (button == 2)
        {
            ButtonSkin.DrawButton("zoom-toggle", ToScreenRect(r), false);
            return;
        }
        if (button >= 12 && button <= 15)
        {
            Color oldColor = GUI.color;
            if (!enabled)
                GUI.color = oldColor * new Color(1f, 1f, 1f, 0.4f);
            ButtonSkin.DrawLabeledFrame(button % 2 == 0 ? "+" : "−", ToScreenRect(r));
            GUI.color = oldColor;
            return;
        }
        DrawIconButton(button == 17 ? (active ? 6 : 3) : button >= 19 ? 10 : button >= 10 ? button + 1 : button, r, enabled);
    }

    /// <summary>
    /// Draws a black copy offset by one pixel first, then the coloured text on top, for a drop
    /// shadow. The font size scales with the layout and never goes below 10.
    /// </summary>
    static void DrawLabel(string text, Rect r, int sz = 17, Color? color = null, TextAnchor align = TextAnchor.MiddleCenter)
    {
        if (labelStyle == null)
            labelStyle = new GUIStyle(GUI.skin.label);
        labelStyle.font = FontManager.GetUiFont(false);
        labelStyle.fontSize = Mathf.Max(10, Mathf.RoundToInt(sz * layoutScale * GuiPainter.uiScale));
        labelStyle.alignment = align;
        labelStyle.wordWrap = false;
        labelStyle.clipping = TextClipping.Clip;
        labelStyle.padding = new RectOffset();
        Rect br = ToScreenRect(r);
        labelStyle.normal.textColor = Color.black;
        GUI.Label(new Rect(br.x + 1f, br.y + 1f, br.width, br.height), text, labelStyle);
        labelStyle.normal.textColor = color ?? Color.white;
        GUI.Label(br, text, labelStyle);
    }

    static bool CanAct(Player u)
    {
        return u != null && BattleScene.MatchModel != null && BattleScene.MatchModel.IsActivePlayerLocal() && CursorController.CurrentMode != 0 && GameMain.GameScreenView != null && !GameMain.GameScreenView.IsIntroPlaying && u.HasTurn && u.State != 5 && !Player.IsShotPending && !ShootingController.IsActive && !Player.IsActionBlocked;
    }

    /// <summary>
    /// Adds to CanAct that no item was used this turn and that neither shot power has started
    /// charging.
    /// </summary>
    static bool CanUseItem(Player u)
    {
        return CanAct(u) && !u.ItemUsed && u.ShotPower == 0f && u.SecondShotPower == 0f;
    }

    static bool CanAdjustForce(Player u)
    {
        // Also requires that IsFireHeld is cleared and that emx and emy are both zero.
        return CanControlUnit(u) && !u.IsFireHeld && u.ShotPower == 0f && u.SecondShotPower == 0f;
    }

    /// <summary>
    /// Also drops keyboard focus, so a focused force text field stops taking keystrokes.
    /// </summary>
    public static void ResetAll()
    {
        heldButton = -1;
        nextRotateTime = 0f;
        draggingUnit = false;
        minimapPressed = false;
        pressStarted = false;
        longPressActive = false;
        touchRepeatTimes.Clear();
        itemPanelOpen = false;
        zoomDragging = zoomInteracting = zoomSliderOpen = false;
        GUIUtility.keyboardControl = 0;
    }

    public static bool IsLongPressActive => longPressActive;

    /// <summary>
    /// Clears only the two long-press flags, leaving holds, zoom and panel state unchanged.
    /// </summary>
    public static void ClearPressState()
    {
        longPressActive = false;
        pressStarted = false;
    }

    /// <summary>
    /// Lets a second finger step the force bounds while a long press is active. Fingers that
    /// BattleScene treats as active, and touches whose phase is Ended or Canceled, are skipped.
    /// Only buttons 12–13 are tested, or 12–15 with two force slots. The first contact steps at
    /// once, the next step comes after 0.32 s, and later steps every 0.18 s.
    /// </summary>
    public static void ProcessMultiTouch()
    {
        if (!longPressActive || !CanAdjustForce(PlayerManager.GetCurrentPlayer()) || Input.touchCount < 2)
            return;
        UpdateLayout();
        HashSet<int> active = new HashSet<int>();
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            if (BattleScene.IsActiveFinger(touch.fingerId) || touch.phase >= TouchPhase.Ended)
                continue;
            Vector2 p = ToLayoutPoint(new Vector2(touch.position.x, Screen.height - touch.position.y));
            int hit = -1;
            for (int j = 12; j < (HasTwoForceSlots(PlayerManager.GetCurrentPlayer()) ? 16 : 14); j++)
            {
                if (IsHit(j, GetButtonRect(j), p))
                {
                    hit = j;
                    break;
                }
            }
            if (hit < 0)
                continue;
            active.Add(touch.fingerId);
            float next;
            if (touch.phase == TouchPhase.Began || !touchRepeatTimes.TryGetValue(touch.fingerId, out next))
            {
                // Ids 14 and up change the upper bound, and even ids add one. Example: 13 lowers
                // the lower bound by 1; 14 raises the upper bound by 1.
                StepForceValue(hit >= 14, hit % 2 == 0 ? 1 : -1);
                touchRepeatTimes[touch.fingerId] = Time.unscaledTime + 0.32f;
            }
            else if (touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved)
            {
                if (Time.unscaledTime >= next)
                {
                    StepForceValue(hit >= 14, hit % 2 == 0 ? 1 : -1);
                    touchRepeatTimes[touch.fingerId] = Time.unscaledTime + 0.18f;
                }
            }
        }
        // Stale finger ids are collected first and removed afterwards, because the dictionary
        // cannot be modified while it is being enumerated.
        List<int> stale = new List<int>();
        foreach (KeyValuePair<int, float> pair in touchRepeatTimes)
        {
            if (!active.Contains(pair.Key))
                stale.Add(pair.Key);
        }
        for (int i = 0; i < stale.Count; i++)
            touchRepeatTimes.Remove(stale[i]);
    }

    /// <summary>
    /// An aim-locked unit has one slot. Gun levels 6 and 8 give two. With no gun found for GunSlot,
    /// the answer comes from Bullet.UsesSecondForce.
    /// </summary>
    public static bool HasTwoForceSlots(Player u)
    {
        if (u == null || u.IsAimLocked)
            return false;
        Gun gun = Gun.FindById(u.GunSlot);
        if (gun == null)
            return Bullet.UsesSecondForce(u.eoe);
        return gun.Level == 6 || gun.Level == 8;
    }

    /// <summary>
    /// Units in State 1 are not rotated. When Direction is 2 the sign flips, so increase subtracts
    /// one. The angle is then normalised and the aim frame chosen again.
    /// </summary>
    public static void RotateUnit(Player u, bool increase)
    {
        if (u == null || u.State == 1)
            return;
        u.Angle += (increase ? 1 : -1) * (u.Direction == 2 ? -1 : 1);
        u.NormalizeAngle();
        u.ChooseAimFrame();
    }

    /// <summary>
    /// Accepts only whole numbers from 1 to 30. Anything else, such as "", "0" or "31", returns
    /// false and leaves both bounds unchanged; "07" is accepted as 7. On success the limit is
    /// enabled and the settings are saved.
    /// </summary>
    public static bool TrySetForceValue(bool high, string value)
    {
        int number;
        if (!Int32.TryParse(value, out number) || number < 1 || number > 30)
            return false;
        if (high)
            AimGuide.ForceUpperBound = number;
        else
            AimGuide.ForceLowerBound = number;
        AimGuide.ForceLimitEnabled = true;
        AimGuide.SaveShotSettings();
        return true;
    }

    /// <summary>
    /// While dragging, the unit aims at the pointer each frame and input is consumed. The drag
    /// ends, clearing IsDraggingAim, on release, on lift, or when the unit can no longer act. A
    /// drag starts only on a fresh touch over the unit's icon, tested in world coordinates (touch
    /// plus view offset).
    /// </summary>
    public static bool ProcessDragInput()
    {
        if (!IsSupported)
            return false;
        Player mainUnit = PlayerManager.GetCurrentPlayer();
        UpdateLayout();
        if (draggingUnit)
        {
            if (mainUnit == null || !CanAct(mainUnit) || !GameMain.IsPointerDown || GameMain.IsPointerReleased)
            {
                draggingUnit = false;
                if (mainUnit != null)
                    mainUnit.IsDraggingAim = false;
                ConsumeInput();
                return true;
            }
            BattleHud.AimAtTarget(mainUnit);
            ConsumeInput();
            return true;
        }
        if (mainUnit == null || !CanAct(mainUnit) || heldButton >= 0 || GameMain.ActiveDialog != null || GameMain.Scene.IsOpen || GameMain.Menu != null && GameMain.Menu.isActive || !GameMain.IsTouched)
            return false;
        if (!mainUnit.IsPointOverIcon(GameMain.TouchX + CursorController.ViewX, GameMain.TouchY + CursorController.ViewY))
            return false;
        draggingUnit = true;
        mainUnit.IsDraggingAim = true;
        // Clears long-press state so the same touch cannot also start a long press in
        // ProcessInput.
        pressStarted = longPressActive = false;
        ConsumeInput();
        return true;
    }

    /// <summary>
    /// Order of checks: special-press tracking, guards, closing the item panel on a slot change,
    /// dialog checks, the Player.elr area, continuation of a held button, the button hit loop,
    /// force fields, the item toggle, item slots, and finally long-press tracking for touches that
    /// hit nothing.
    /// </summary>
    public static bool ProcessInput()
    {
        UpdateLayout();
        // Runs before the guards so specialPressed reflects where every touch began, even one that
        // later returns early.
        if (GameMain.IsTouched)
            specialPressed = IsHit(8, GetButtonRect(8), PointerPosition);
        if (!IsSupported || CursorController.CurrentMode == 0 || !string.IsNullOrEmpty(BattleScene.ResultText))
            return false;
        UpdateLayout();
        Player mainUnit = PlayerManager.GetCurrentPlayer();
        // The item panel closes whenever PlayerManager.ActiveSlot changes.
        if (lastPlayerId != PlayerManager.ActiveSlot)
        {
            itemPanelOpen = false;
            lastPlayerId = PlayerManager.ActiveSlot;
        }
        if (GameMain.ActiveDialog != null || GameMain.Scene.IsOpen || GameMain.Menu.isActive)
        {
            heldButton = -1;
            return false;
        }
        bool tap = GameMain.IsPointerReleased;
        // With Player.elr set, Player.els or a touch in a 25×25 area beside the unit that hits no
        // HUD control ends processing. The area is 18 to the right of PosX when Direction is not 0
        // and 42 to the left otherwise, and 15 above PosY.
        if (Player.elr && mainUnit != null)
        {
            if (Player.els || GameMain.IsTouched && (GameMain.IsTouchInArea(mainUnit.PosX - CursorController.ViewX + (mainUnit.Direction != 0 ? 18 : -42), mainUnit.PosY - 15 - CursorController.ViewY, 25, 25) && !BattleHud.IsAnyControlHit()))
            {
                pressStarted = longPressActive = false;
                return false;
            }
        }
        // A held button acts every frame until release, lift, or CanAct failing. Releasing button
        // 7 may fire, and releasing a move stops walking and sends the final position. While still
        // held, 7 charges, 4 and 5 move, and 3 and 6 rotate.
        if (heldButton >= 0)
        {
            if (tap || !GameMain.IsPointerDown || !CanAct(mainUnit))
            {
                int button = heldButton;
                heldButton = -1;
                if (mainUnit != null)
                {
                    // Releasing button 7 fires only if IsFireHeld was set and the unit can still act.
                    if (button == 7 && mainUnit.IsFireHeld)
                    {
                        mainUnit.IsFireHeld = false;
                        if (CanAct(mainUnit))
                            mainUnit.ReleaseShot();
                    }
                    // A unit in State 1 returns to State 0. The position is sent to the server as
                    // shorts only when the active player is local and the unit is not in State 5.
                    if (mainUnit.IsMoveHeld)
                    {
                        mainUnit.IsMoveHeld = false;
                        if (mainUnit.State == 1)
                        {
                            mainUnit.State = 0;
                            mainUnit.ChooseAimFrame();
                        }
                        if (BattleScene.MatchModel.IsActivePlayerLocal() && mainUnit.State != 5)
                        {
                            ServerMessenger.GetInstance().SendMove((short) mainUnit.PosX, (short) mainUnit.PosY);
                        }
                    }
                }
            }
            else if (heldButton == 7)
            {
                mainUnit.ChargeShot();
            }
            else if (heldButton == 4 || heldButton == 5)
            {
                mainUnit.OnDirectionInput(heldButton == 4 ? 2 : 0);
            }
            else if (heldButton == 3 || heldButton == 6)
            {
                // On PC, rotation repeats every 0.18 s after the first 0.32 s delay set when the
                // hold began. On other platforms it steps every frame.
                if (!Platform.isPC || Time.unscaledTime >= nextRotateTime)
                {
                    RotateUnit(mainUnit, heldButton == 3);
                    nextRotateTime = Time.unscaledTime + (Platform.isPC ? 0.18f : 0f);
                }
            }
            ConsumeInput();
            return true;
        }
        // Button 2 is skipped here because ProcessAimInput handles zoom. Buttons 3 and up need
        // CanControlUnit, and 14–15 also need two force slots.
        for (int i = 0; i < ButtonRects.Length; i++)
        {
            if (i != 2 && IsHit(i, GetButtonRect(i), PointerPosition))
            {
                if ((i < 3 || CanControlUnit(mainUnit)) && (i < 14 || HasTwoForceSlots(mainUnit)))
                {
                    // Buttons 3–7 start a hold on touch and take their first step at once. All
                    // other buttons act only on release.
                    if (i >= 3 && i <= 7 && CanAct(mainUnit) && GameMain.IsTouched)
                    {
                        heldButton = i;
                        if (i == 3 || i == 6)
                        {
                            RotateUnit(mainUnit, i == 3);
                            nextRotateTime = Time.unscaledTime + (Platform.isPC ? 0.32f : 0f);
                        }
                        if (i == 4 || i == 5)
                        {
                            mainUnit.OnDirectionInput(i == 4 ? 2 : 0);
                        }
                        ConsumeInput();
                        return true;
                    }
                    // A release on a button always consumes input, even when its action's
                    // conditions fail.
                    if (tap)
                    {
                        if (i == 0)
                        {
                            GameMain.Menu.ShowMenuTab();
                            GameMain.Menu.Enter();
                        }
                        else if (i == 1)
                        {
                            BattleChatPanel.Toggle();
                        }
                        else if (i == 8 && specialPressed && CanAct(mainUnit) && mainUnit.ShotPower == 0f && mainUnit.SecondShotPower == 0f)
                        {
                            // Fires only if the press began on button 8 (specialPressed) and no
                            // shot power has been charged.
                            GameMain.GameScreenView.perform(1004, null);
                        }
                        else if (i == 9 && CanUseItem(mainUnit) && mainUnit.SkillEnergy == 100)
                        {
                            // Needs SkillEnergy to equal exactly 100.
                            GameMain.GameScreenView.perform(1002, null);
                        }
                        else if (i >= 10 && i <= 11 && CanAct(mainUnit))
                        {
                            RotateUnit(mainUnit, i == 11);
                        }
                        else if (i >= 12 && CanAdjustForce(mainUnit))
                        {
                            StepForceValue(i >= 14, i % 2 == 0 ? 1 : -1);
                        }
                        ConsumeInput();
                        return true;
                    }
                    // A press that is still down over a button is consumed so it cannot reach the
                    // map behind it.
                    if (GameMain.IsPointerDown || GameMain.IsTouched)
                    {
                        ConsumeInput();
                        return true;
                    }
                }
            }
        }
        // Presses and releases on the force text fields are consumed so the map does not react.
        // Focus itself is handled by the GUI text field.
        if (IsPointOnForceInput(PointerPosition, mainUnit) && (GameMain.IsPointerDown || tap))
        {
            ConsumeInput();
            return true;
        }
        // A release on the toggle opens or closes the item panel. A press that is still down is
        // only consumed.
        if (CanControlUnit(mainUnit) && IsHit(17, ForceToggleRect, PointerPosition) && (GameMain.IsPointerDown || tap))
        {
            if (tap)
                itemPanelOpen = !itemPanelOpen;
            ConsumeInput();
            return true;
        }
        // The loop runs only while the panel is open and the unit can be controlled.
        for (int i = 0; i < 5 && (itemPanelOpen && CanControlUnit(mainUnit)); i++)
        {
            if (IsHit(19 + i, GetForceSlotRect(i), PointerPosition) && tap)
            {
                // The slot index is bounds-checked against Player.Items and sent as an sbyte. Slots
                // 0–4 fit.
                if (tap && CanUseItem(mainUnit) && Player.Items != null && i < Player.Items.Length && Player.Items[i] != null)
                {
                    ServerMessenger.GetInstance().TryUseItem((sbyte) i);
                }
                ConsumeInput();
                return true;
            }
        }
        // A release that hit nothing ends any pending long press without consuming.
        if (tap)
        {
            pressStarted = false;
            return false;
        }
        if (GameMain.IsTouched)
            pressStarted = true;
        // A long press begins once the pointer moves while down, and stays active until cleared
        // elsewhere.
        if (pressStarted && GameMain.IsPointerDown && !GameMain.IsPointerStill)
            longPressActive = true;
        return false;
    }

    /// <summary>
    /// Bounds are clamped to 1–30; stepping the upper bound up from 30 leaves it at 30. The field's
    /// cached text is cleared, and DrawForceSlot refills it from AimGuide while the field is not
    /// focused.
    /// </summary>
    public static void StepForceValue(bool high, int delta)
    {
        if (high)
            AimGuide.ForceUpperBound = Mathf.Clamp(AimGuide.ForceUpperBound + delta, 1, 30);
        else
            AimGuide.ForceLowerBound = Mathf.Clamp(AimGuide.ForceLowerBound + delta, 1, 30);
        AimGuide.ForceLimitEnabled = true;
        AimGuide.SaveShotSettings();
        forceTexts[high ? 1 : 0] = "";
    }

    /// <summary>
    /// Slots sit in one row at x = 310 + 76·slot on iPhone and 354 + 65·slot elsewhere, using
    /// placements 19–23. Example: desktop slot 4 starts at x=614.
    /// </summary>
    internal static Rect GetForceSlotRect(int slot)
    {
        return BattleHud.ApplyPlacement(19 + slot, IsIPhone ? new Rect((float) (310 + slot * 76), 371f, 68.4f, 68.4f) : new Rect((float) (354 + slot * 65), 393f, 57f, 57f));
    }

    /// <summary>
    /// Resets the painter's offset and clip to the full screen, loads the textures on first use,
    /// and draws nothing without a current player. The finally block restores GUI.color even if a
    /// draw throws.
    /// </summary>
    public static void DrawOverlay(GuiPainter g)
    {
        UpdateLayout();
        g.AddOffset(-g.GetOffsetX(), -g.GetOffsetY());
        g.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
        if (panelTexture == null)
            panelTexture = UiTextures.LoadTexture("res/gui/battle/panels");
        if (meterTexture == null)
            meterTexture = UiTextures.LoadTexture("res/gui/battle/meters");
        if (angleTexture == null)
            angleTexture = UiTextures.LoadTexture("res/gui/battle/angle");
        Player mainUnit = PlayerManager.GetCurrentPlayer();
        if (mainUnit == null)
            return;
        Color saved = GUI.color;
        GUI.color = Color.white;
        try
        {
            UnitRenderer.DrawUnitsFiltered(ToScreenRect, mainUnit);
            DrawZoomControls();
            DrawButton(0, GetButtonRect(0), true, false);
            if (CanControlUnit(mainUnit))
            {
                if (!BattleHud.IsButtonHidden(27))
                {
                    Color tray = BattleHud.TintButton(27);
                    DrawForcePanel(mainUnit);
                    GUI.color = tray;
                }
                // Draws buttons 3–11. Button 9 is enabled only with full skill energy and an item
                // usable; the others follow CanAct.
                for (int i = 3; i < 12; i++)
                    DrawButton(i, GetButtonRect(i), i == 9 ? CanUseItem(mainUnit) && mainUnit.SkillEnergy == 100 : CanAct(mainUnit), false);
                if (!BattleHud.IsButtonHidden(9))
                {
                    Color end = BattleHud.TintButton(9);
                    Rect r = GetButtonRect(9);
                    // The label value is clamped to 0–100, while the yellow colour checks the raw
                    // SkillEnergy.
                    int pct = Mathf.Clamp((int) mainUnit.SkillEnergy, 0, 100);
                    DrawLabel(pct.ToString() + "%", new Rect(r.x - 6f, r.yMax + 1f, r.width + 12f, 21f), 14, mainUnit.SkillEnergy >= 100 ? Color.yellow : Color.white);
                    GUI.color = end;
                }
                // Draws one force row, or two with two slots. Each row draws its panel (28 + row)
                // and buttons 12 + 2·row and 13 + 2·row.
                for (int row = 0; row < (HasTwoForceSlots(mainUnit) ? 2 : 1); row++)
                {
                    int panel = 28 + row;
                    if (!BattleHud.IsButtonHidden(panel))
                    {
                        Color pp = BattleHud.TintButton(panel);
                        DrawForceSlot(row, mainUnit, false);
                        GUI.color = pp;
                    }
                    for (int col = 0; col < 2; col++)
                    {
                        int a = 12 + row * 2 + col;
                        DrawButton(a, GetButtonRect(a), CanAdjustForce(mainUnit), false);
                    }
                }
                DrawButton(17, ForceToggleRect, true, itemPanelOpen);
                for (int i = 0; i < 5 && itemPanelOpen; i++)
                {
                    if (!BattleHud.IsButtonHidden(19 + i))
                    {
                        Color prior = BattleHud.TintButton(19 + i);
                        Rect button = GetForceSlotRect(i);
                        Item item = BattleHud.GetItemAt(i);
                        // A disabled slot is drawn at 55% alpha and shows no hover highlight.
                        bool enabled = CanUseItem(mainUnit);
                        Color oldM = GUI.color;
                        if (!enabled)
                            GUI.color = new Color(oldM.r, oldM.g, oldM.b, oldM.a * 0.55f);
                        PanelFrame.DrawPanel(ToScreenRect(button), layoutScale * GuiPainter.uiScale, item != null, enabled && IsHovered(button), null, 0);
                        GUI.color = oldM;
                        BattleHud.DrawItemSlot(item, button);
                        GUI.color = prior;
                    }
                }
            }
            ApplyLayoutTransform();
        }
        finally
        {
            GUI.color = saved;
        }
    }

    static void DrawCompass()
    {
        if (compassRing == null)
        {
            compassRing = CreateCompassTexture(true);
            compassDot = CreateCompassTexture(false);
        }
        // Converts the safe area's top inset into layout units and adds 2, so the compass stays
        // just inside the top edge of the safe area.
        float top = ((Screen.height - Screen.safeArea.yMax) / GuiPainter.uiScale - layoutOffsetY) / layoutScale + 2f;
        Rect d = new Rect(484f, top, 56f, 56f);
        Color saved = GUI.color;
        GUI.color = Color.white;
        GUI.DrawTexture(ToScreenRect(d), compassRing);
        // Atan2 of wind y over x places the dot on a circle of radius 22 layout units around the
        // compass centre.
        float angle = Mathf.Atan2((float) BattleScene.WindY, (float) BattleScene.WindX);
        GUI.DrawTexture(ToScreenRect(new Rect(d.center.x + Mathf.Cos(angle) * 22f - 2.5f, d.center.y + Mathf.Sin(angle) * 22f - 2.5f, 5f, 5f)), compassDot);
        // Shows two digits of the camera target's Seconds, or 00 when there is no target.
        DrawLabel((BattleScene.CameraTarget == null ? 0 : BattleScene.CameraTarget.Seconds).ToString("00"), new Rect(490f, top + 12f, 44f, 32f), 24, Color.white);
        GUI.color = saved;
    }

    /// <summary>
    /// Builds a 128×128 texture. The disc's alpha fades over one pixel at radius 63, giving a
    /// smooth edge. The ring variant blends in a bright band centred on radius 59 that fades out
    /// 2.5 pixels either side. The dot variant is the plain disc in a pale colour.
    /// </summary>
    static Texture2D CreateCompassTexture(bool ring)
    {
        Texture2D texture = new Texture2D(128, 128, TextureFormat.RGBA32, false);
        texture.filterMode = FilterMode.Bilinear;
        texture.wrapMode = TextureWrapMode.Clamp;
        Color[] c = new Color[16384];
        for (int y = 0; y < 128; y++)
        {
            for (int x = 0; x < 128; x++)
            {
                var d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(64, 64));
                var disc = Mathf.Clamp01(63f - d);
                var ticks = Mathf.Clamp01(2.5f - Mathf.Abs(d - 59f));
                c[y * 128 + x] = ring ?
                                     Color.Lerp(new Color(0.025f, 0.1f, 0.15f, 0.26f * disc), new Color(0.45f, 0.9f, 1f, 0.72f), ticks) :
                                     new Color(0.85f, 1f, 1f, disc);
            }
        }
        texture.SetPixels(c);
        texture.Apply();
        return texture;
    }

    /// <summary>
    /// Draws the full bar at 25% brightness as a track, then the fill on top. Source and target
    /// widths are both scaled by norm, so the fill is cropped, not squeezed. Example: norm 0.5 uses
    /// 834 of the 1668 source pixels over half the rect.
    /// </summary>
    static void DrawMeter(Rect r, int kind, float norm)
    {
        Rect atlas = new Rect(55, kind == 0 ? 174 : 397, 1668, 103);
        Color oldColor = GUI.color;
        GUI.color = oldColor * new Color(0.25f, 0.25f, 0.25f);
        DrawAtlasRegion(meterTexture, atlas, r);
        GUI.color = oldColor;
        norm = Mathf.Clamp01(norm);
        atlas.width *= norm;
        r.width *= norm;
        if (norm > 0)
            DrawAtlasRegion(meterTexture, atlas, r);
    }

    /// <summary>
    /// Places a rect given in panel 27's base layout into that panel's current placement.
    /// </summary>
    static Rect ToPanelRect(Rect r)
    {
        return BattleHud.MapRectToPlacement(27, r);
    }

    static void DrawPanelMeter(Rect r, int kind, float norm)
    {
        DrawMeter(ToPanelRect(r), kind, norm);
    }

    /// <summary>
    /// Scales the font size by the same placement scale as the rect.
    /// </summary>
    static void DrawPanelLabel(string text, Rect r, int sz, Color? color = null)
    {
        DrawLabel(text, ToPanelRect(r), Mathf.RoundToInt(sz * BattleHud.GetPlacementScale(27)), color);
    }

    internal static void DrawForcePanel(Player u)
    {
        UpdateLayout();
        if (panelTexture == null)
            panelTexture = UiTextures.LoadTexture("res/gui/battle/panels");
        if (meterTexture == null)
            meterTexture = UiTextures.LoadTexture("res/gui/battle/meters");
        if (angleTexture == null)
            angleTexture = UiTextures.LoadTexture("res/gui/battle/angle");
        DrawNineSlice(new Rect(24f, 72f, 909f, 225f), BattleHud.GetPlacedRect(27), 10f);
        if (u == null)
            return;
        // Converts the normalised angle to elevation from the horizontal: 90 − |a − 90|, taken as
        // an absolute value. Example: 120 gives 60°, and 30 gives 30°.
        DrawPanelLabel(Mathf.RoundToInt(Mathf.Abs(90 - Mathf.Abs(GameUtil.NormalizeAngle(u.Angle) - 90))).ToString() + "°", IsIPhone ? new Rect(291f, 455f, 42f, 41f) : new Rect(282f, 455f, 47f, 41f), 24);
        Rect dial = IsIPhone ? new Rect(402f, 463f, 235f, 30f) : new Rect(376, 463, 261, 30);
        DrawAtlasRegion(angleTexture, new Rect(0f, 170f, 2172, 125), ToPanelRect(dial));
        // An aim-locked unit maps the normalised angle from 360 onto the 0–90 scale. Otherwise
        // angles past 90 are mirrored and the result is clamped to 0–90. Example: desktop dial at
        // x=376, width 261, deg 45 places the marker at 376 + 2 + 0.5·235 = 495.5.
        float deg = u.IsAimLocked ? GameUtil.NormalizeAngle(u.Angle) / 360f * 90f : Mathf.Clamp(u.Angle <= 90 ? u.Angle : 180 - u.Angle, 0, 90);
        DrawAtlasRegion(angleTexture, new Rect(975f, 433f, 222f, 222f), ToPanelRect(new Rect(dial.x + 2f + deg / 90f * (dial.width - 26f), 473f, 21f, 21f)));
        bool pair = HasTwoForceSlots(u);
        // Row positions depend on slot count: one force bar at y=503 and stamina at 532, or two
        // bars at 497 and 519 with stamina at 541.
        DrawForceMeter("Lực 1", u.ShotPower, pair ? 497 : 503);
        if (pair)
            DrawForceMeter("Lực 2", u.SecondShotPower, 519);
        int rows = pair ? 541 : 532;
        // Shows the remaining stamina fraction; a MaxStamina of zero or less gives 0 instead of
        // dividing by zero.
        DrawPanelMeter(new Rect(320, rows, 270, 16), 1, u.MaxStamina <= 0 ? 0f : 1f - u.StaminaUsed / u.MaxStamina);
        DrawPanelLabel("Di chuyển", new Rect(239f, (float) (rows - 4), 80f, 25f), 16, Color.yellow);
        DrawPanelLabel(Mathf.RoundToInt((u.MaxStamina <= 0 ? 0f : 1f - u.StaminaUsed / u.MaxStamina) * 100f).ToString() + "%", new Rect(590f, (float) (rows - 4), 58f, 25f), 18, Color.cyan);
    }

    /// <summary>
    /// Force is shown as a share of 30: 15 gives 50%. DrawMeter clamps the bar to 0–1, while the
    /// label shows the raw ratio.
    /// </summary>
    static void DrawForceMeter(string label, float force, int y)
    {
        DrawPanelMeter(new Rect(320, y, 270, 17), 0, force / 30f);
        DrawPanelLabel(label, new Rect(239f, y - 5f, 74f, 25f), 16, Color.yellow);
        DrawPanelLabel(Mathf.RoundToInt(force / 30f * 100f).ToString() + "%", new Rect(590f, y - 5f, 58f, 25f), 18, Color.yellow);
    }

    /// <summary>
    /// The field sits at x=701, 16 units below the row panel's base top, and is then mapped into
    /// that panel's placement.
    /// </summary>
    static Rect GetForceFieldRect(int row)
    {
        int panel = 28 + row;
        return BattleHud.MapRectToPlacement(panel, new Rect(701f, BattleHud.GetBaseRect(panel).y + 16f, 44f, 30f));
    }

    /// <summary>
    /// Counts only visible rows, and only when force can be adjusted, so hidden or locked fields do
    /// not take input.
    /// </summary>
    internal static bool IsPointOnForceInput(Vector2 p, Player u)
    {
        if (!CanAdjustForce(u))
            return false;
        for (int row = 0; row < (HasTwoForceSlots(u) ? 2 : 1); row++)
        {
            if (!BattleHud.IsButtonHidden(28 + row) && GetForceFieldRect(row).Contains(p))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Row 0 edits the lower bound and row 1 the upper. With measure set, the value is drawn as a
    /// plain label with no text field. Otherwise a named text field edits it, and valid edits take
    /// effect at once.
    /// </summary>
    internal static void DrawForceSlot(int row, Player u, bool measure = false)
    {
        UpdateLayout();
        int panel = 28 + row;
        if (panelTexture == null)
            panelTexture = UiTextures.LoadTexture("res/gui/battle/panels");
        Rect a = BattleHud.GetBaseRect(panel);
        DrawNineSlice(new Rect(964f, 57f, 773f, 230f), BattleHud.GetPlacedRect(panel), 7f);
        float s = BattleHud.GetPlacementScale(panel);
        DrawLabel("Lực " + (row + 1), BattleHud.MapRectToPlacement(panel, new Rect(a.x, a.y + 1f, 130f, 17f)), Mathf.RoundToInt(14f * s), Color.yellow);
        Rect n = GetForceFieldRect(row);
        int f = row == 0 ? AimGuide.ForceLowerBound : AimGuide.ForceUpperBound;
        if (measure)
        {
            DrawLabel(f.ToString(), n, Mathf.RoundToInt(20f * s));
            return;
        }
        string field = "battle-force-" + row;
        // Created once with every background removed, so only the text shows over the nine-slice
        // panel.
        if (forceFieldStyle == null)
        {
            forceFieldStyle = new GUIStyle(GUI.skin.textField);
            forceFieldStyle.normal.background = null;
            forceFieldStyle.focused.background = null;
            forceFieldStyle.hover.background = null;
            forceFieldStyle.active.background = null;
        }
        forceFieldStyle.font = FontManager.GetUiFont(false);
        forceFieldStyle.fontSize = Mathf.Max(12, Mathf.RoundToInt(20f * s * layoutScale * GuiPainter.uiScale));
        forceFieldStyle.normal.textColor = Color.white;
        forceFieldStyle.focused.textColor = Color.cyan;
        forceFieldStyle.alignment = TextAnchor.MiddleCenter;
        forceFieldStyle.padding = new RectOffset();
        // While the field is focused the user's text is kept as typed; otherwise it shows the
        // current bound.
        if (GUI.GetNameOfFocusedControl() != field)
            forceTexts[row] = f.ToString();
        bool was = GUI.enabled;
        // The field is disabled while force cannot be adjusted; the previous GUI.enabled is
        // restored right after.
        GUI.enabled = CanAdjustForce(u);
        GUI.SetNextControlName(field);
        // Accepts at most two characters, which covers the 1–30 range.
        string value = GUI.TextField(ToScreenRect(n), forceTexts[row], 2, forceFieldStyle);
        GUI.enabled = was;
        // Keeps every change in the buffer, but applies it only when TrySetForceValue accepts it,
        // so invalid text stays visible until focus leaves the field.
        if (value != forceTexts[row])
        {
            forceTexts[row] = value;
            if (CanAdjustForce(u))
                TrySetForceValue(row == 1, value);
        }
    }
}
