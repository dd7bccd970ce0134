/*
 * Base for game screens, plus shared static helpers for drawing and input. It holds a screen's
 * three soft buttons, the screen size, and scroll fields that AnimateScroll eases toward
 * TargetPosition. Input goes through GameMain's KeyPressed slots and pointer flags: HandleInput
 * and IsHovered turn a key press, or a pointer release over a bottom-bar area, into a call to the
 * button's Execute. Panels are drawn by InterfaceRenderer when GuiEnabled is set; otherwise they
 * are tiled from 22-pixel popup images loaded by LoadImages. SwitchToMe clears key and direction
 * state and then makes a screen current.
 */
using System;

/// <summary>
/// Subclasses override Draw, Update, HandleInput and the key and pointer hooks. The static members
/// are shared across all screens.
/// </summary>
public abstract class Screen2 {
    public const sbyte AlignLeft = 0;
    public const sbyte AlignRight = 1;
    public const sbyte AlignCenter = 2;
    public static int ScreenWidth;
    public static int ScreenHeight;
    public static int ScreenDensity;
    public MenuButton LeftButton;
    public MenuButton CenterButton;
    public MenuButton RightButton;
    public bool IsPressed = false;
    /// <summary>
    /// AnimateScroll moves ScrollPosition toward TargetPosition, using ScrollVelocity and
    /// ScrollDelta as working values.
    /// </summary>
    public int TargetPosition = 0;
    public int ScrollPosition = 0;
    public int ScrollVelocity = 0;
    public int ScrollDelta = 0;
    public int ScrollLimit = 0;
    public static Texture2 UnusedImage = null;
    public static Texture2 CupImage = null;
    public static Texture2 CommandImage = null;
    public static Texture2 SpareImage = null;
    public static Texture2 PopupTopLeft = null;
    public static Texture2 PopupTopEdge = null;
    public static Texture2 PopupTopRight = null;
    public static Texture2 PopupLeftEdge = null;
    public static Texture2 PopupRightEdge = null;
    public static Texture2 PopupBottomRight = null;
    public static Texture2 PopupBottomEdge = null;
    public static Texture2 PopupBottomLeft = null;
    public static Texture2 AltPopupTopLeft = null;
    public static Texture2 AltPopupTopEdge = null;
    public static Texture2 AltPopupTopRight = null;
    public static Texture2 AltPopupLeftEdge = null;
    public static Texture2 AltPopupRightEdge = null;
    public static Texture2 AltPopupBottomRight = null;
    public static Texture2 AltPopupBottomEdge = null;
    public static Texture2 AltPopupBottomLeft = null;
    public int RowHeight = 32;
    public static bool DebugOverlay = false;
    public static bool SoundMuted = false;
    public static bool TouchLocked = false;
    /// <summary>
    /// Set only by the SwitchToMe overload that takes the former screen.
    /// </summary>
    public static Screen2 PreviousScreen = null;
    public static int LastTapTick;
    public static bool LeftKeyDown = false;
    public static bool RightKeyDown = false;
    public static bool UpKeyDown = false;
    public static bool DownKeyDown = false;
    public static bool ActionKeyDown = false;
    /// <summary>
    /// These sizes give the bottom-bar button hit areas that IsTapped and IsHovered build.
    /// </summary>
    public static int ButtonWidth = 76;
    public static int ButtonHeight = 25;
    /// <summary>
    /// The bottom-bar slot under the pointer: 0 left, 1 center, 2 right, or -1 for none. IsHovered
    /// sets it, and button handlers reset it.
    /// </summary>
    public static int HoveredButton = -1;
    public static void LoadImages() {
        // Any exception stops the loading and is only logged. Images after the failing one keep
        // their earlier values, which is null on a first call.
        try {
            CupImage = GameMain.LoadImage("/cup.png");
            CommandImage = GameMain.LoadImage("/gui/cmd.png");
            PopupTopLeft = GameMain.LoadImage("/gui/popup00.png");
            PopupTopEdge = GameMain.LoadImage("/gui/popup01.png");
            PopupTopRight = GameMain.LoadImage("/gui/popup02.png");
            PopupLeftEdge = GameMain.LoadImage("/gui/popup03.png");
            PopupRightEdge = GameMain.LoadImage("/gui/popup04.png");
            PopupBottomRight = GameMain.LoadImage("/gui/popup05.png");
            PopupBottomEdge = GameMain.LoadImage("/gui/popup06.png");
            PopupBottomLeft = GameMain.LoadImage("/gui/popup07.png");
            AltPopupTopLeft = GameMain.LoadImage("/gui/popup10.png");
            AltPopupTopEdge = GameMain.LoadImage("/gui/popup11.png");
            AltPopupTopRight = GameMain.LoadImage("/gui/popup12.png");
            AltPopupLeftEdge = GameMain.LoadImage("/gui/popup13.png");
            AltPopupRightEdge = GameMain.LoadImage("/gui/popup14.png");
            AltPopupBottomRight = GameMain.LoadImage("/gui/popup15.png");
            AltPopupBottomEdge = GameMain.LoadImage("/gui/popup16.png");
            AltPopupBottomLeft = GameMain.LoadImage("/gui/popup17.png");
        } catch (Exception) {
            Logger.LogError("loadImage cscreen");
        }
    }

    public static void DrawCommandBar(GuiPainter g) {
        // Tiles the command image every 50 pixels along the bottom 20 pixels, with one extra tile
        // to cover any remainder. Example: a width of 240 draws 5 tiles.
        for (int i = 0; i < ScreenWidth / 50 + 1; i++) {
            g.DrawIconAt(CommandImage, i * 50, ScreenHeight - 20, 0, false);
        }
    }

    public virtual void Draw(GuiPainter graphics) {
        graphics.AddOffset(-graphics.GetOffsetX(), -graphics.GetOffsetY());
        graphics.SetClip(0, 0, ScreenWidth, ScreenHeight);
        // The buttons are skipped while a dialog is active or the scene is open.
        if (GameMain.ActiveDialog == null && !GameMain.Scene.IsOpen) {
            GameMain.Hud.DrawButtons(graphics, LeftButton, CenterButton, RightButton);
        }
    }

    public static void DrawNothing(GuiPainter g) {
    }

    public virtual void Update() {
    }

    public bool IsActiveScreen() {
        return GameMain.CurrentScreen == this;
    }

    public virtual void AnimateScroll() {
        // Eases toward the target with a fixed-point velocity. The gap times 4 is added to the
        // velocity, the position moves by velocity / 8, and only the low 4 bits of the velocity
        // carry over. Example: position 0, target 10 and velocity 0 give velocity 40, position 5
        // and then velocity 8. On the next frame, gap 5 adds 20 to make 28, the position becomes
        // 8, and the velocity becomes 12.
        if (ScrollPosition != TargetPosition) {
            ScrollDelta = (TargetPosition - ScrollPosition) << 2;
            ScrollVelocity += ScrollDelta;
            ScrollPosition += ScrollVelocity >> 3;
            ScrollVelocity &= 15;
        }
    }

    public virtual void HandleInput() {
        // The hover test uses GameMain.CurrentScreen's button while Execute uses this screen's;
        // they are the same when this screen is current. A hit clears its slot, the hover index
        // and the release flag, so the checks below do not fire on the same input.
        if (GameMain.KeyPressed[5] || IsHovered(GameMain.CurrentScreen.CenterButton)) {
            GameMain.KeyPressed[5] = false;
            HoveredButton = -1;
            GameMain.IsPointerReleased = false;
            if (CenterButton != null) {
                CenterButton.Execute();
            }
        }

        if (GameMain.KeyPressed[12] || IsHovered(GameMain.CurrentScreen.LeftButton)) {
            GameMain.KeyPressed[12] = false;
            HoveredButton = -1;
            GameMain.IsPointerReleased = false;
            if (LeftButton != null) {
                LeftButton.Execute();
            }
        }

        if (GameMain.KeyPressed[13] || IsHovered(GameMain.CurrentScreen.RightButton)) {
            GameMain.KeyPressed[13] = false;
            HoveredButton = -1;
            GameMain.IsPointerReleased = false;
            if (RightButton != null) {
                RightButton.Execute();
            }
        }
    }

    public static void ClearInputState() {
        // KeyHeld is cleared over KeyPressed's length as well.
        for (int i = 0; i < GameMain.KeyPressed.Length; i++) {
            GameMain.KeyPressed[i] = GameMain.KeyHeld[i] = false;
        }

        LeftKeyDown = false;
        RightKeyDown = false;
        UpKeyDown = false;
        DownKeyDown = false;
    }

    /// <summary>
    /// Keys and touch state are cleared before the screen becomes current, so input made on the
    /// previous screen is not acted on here.
    /// </summary>
    public virtual void SwitchToMe() {
        ClearInputState();
        GameMain.ResetTouchState();
        GameMain.CurrentScreen = this;
        String screenName = GameMain.CurrentScreen.ToString();
        Logger.LogTrace("======Cur scr: " + screenName);
    }

    /// <summary>
    /// Unlike the parameterless form, this overload records the former screen and leaves touch
    /// state alone. It is not virtual, so subclass overrides of SwitchToMe do not run.
    /// </summary>
    public void SwitchToMe(Screen2 gFormer) {
        Screen2.PreviousScreen = gFormer;
        ClearInputState();
        GameMain.CurrentScreen = this;
    }

    /// <summary>
    /// The first parameter is used as the y coordinate and the second as x. The border starts one
    /// pixel up and to the left of the fill.
    /// </summary>
    public static void DrawOutlinedRect(GuiPainter g, int y, int x, int width, int height) {
        g.SetColor(16777215);
        g.FillRect(x, y, width, height, false);
        g.SetColor(0);
        g.DrawBorder(x - 1, y - 1, width + 1, height + 1, false);
    }

    public virtual void OnKeyDown(int n) {
    }

    public virtual void OnPointerPressed(int n) {
    }

    /// <summary>
    /// Tests for a press in progress over a bottom-bar slot: 0 is left, 1 is right, and any other
    /// value is center. Example: ScreenWidth 240 puts the center area at x 82, 76 pixels wide.
    /// </summary>
    public static bool IsTapped(sbyte button) {
        if (GameMain.IsPointerDown) {
            switch (button) {
            case 0: {
                if (GameMain.IsTouchInArea(0, ScreenHeight - ButtonHeight, ButtonWidth, ButtonHeight)) {
                    return true;
                }

                break;
            }

            case 1: {
                if (GameMain.IsTouchInArea(ScreenWidth - ButtonWidth, ScreenHeight - ButtonHeight, ButtonWidth, ButtonHeight)) {
                    return true;
                }

                break;
            }

            default: {
                if (GameMain.IsTouchInArea((ScreenWidth - ButtonWidth) >> 1, ScreenHeight - ButtonHeight, ButtonWidth, ButtonHeight)) {
                    return true;
                }

                break;
            }
            }
        }

        return false;
    }

    /// <summary>
    /// Uses the same areas as IsTapped but checks for a release inside them while IsPointerDown is
    /// still set.
    /// </summary>
    public static bool IsHovered(sbyte button) {
        if (GameMain.IsPointerDown) {
            switch (button) {
            case 0: {
                if (GameMain.IsTouchReleasedInArea(0, ScreenHeight - ButtonHeight, ButtonWidth, ButtonHeight)) {
                    return true;
                }

                break;
            }

            case 1: {
                if (GameMain.IsTouchReleasedInArea(ScreenWidth - ButtonWidth, ScreenHeight - ButtonHeight, ButtonWidth, ButtonHeight)) {
                    return true;
                }

                break;
            }

            default: {
                if (GameMain.IsTouchReleasedInArea((ScreenWidth - ButtonWidth) >> 1, ScreenHeight - ButtonHeight, ButtonWidth, ButtonHeight)) {
                    return true;
                }

                break;
            }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true for a completed click on the given button, and records the hovered slot along
    /// the way. A null button gives false.
    /// </summary>
    public static bool IsHovered(MenuButton button) {
        if (button == null) {
            return false;
        }

        // A button with both PosX and PosY nonzero has its own position and decides the click
        // itself. A button at zero on either axis is treated as a bottom-bar button.
        if (button.PosX != 0 && button.PosY != 0) {
            return button.TryHandleClick();
        }

        // With a dialog open, the dialog's buttons are tested instead of the screen's. Each area
        // starts 5 pixels above ButtonHeight and is 10 pixels taller, and a click needs a release
        // with the pointer still. HoveredButton is set whenever the pointer is over a slot that
        // has a button, even if that is not the button being asked about.
        if (GameMain.ActiveDialog != null) {
            if (GameMain.ActiveDialog.CenterButton != null && GameMain.IsPointerInArea((GameMain.ScreenWidth - ButtonWidth) >> 1, GameMain.ScreenHeight - ButtonHeight - 5, ButtonWidth, ButtonHeight + 10)) {
                HoveredButton = 1;
                if (button == GameMain.ActiveDialog.CenterButton && GameMain.IsPointerReleased && GameMain.IsPointerStill) {
                    return true;
                }
            }

            if (GameMain.ActiveDialog.LeftButton != null && GameMain.IsPointerInArea(0, GameMain.ScreenHeight - ButtonHeight - 5, ButtonWidth, ButtonHeight + 10)) {
                HoveredButton = 0;
                if (button == GameMain.ActiveDialog.LeftButton && GameMain.IsPointerReleased && GameMain.IsPointerStill) {
                    return true;
                }
            }

            if (GameMain.ActiveDialog.RightButton != null && GameMain.IsPointerInArea(GameMain.ScreenWidth - ButtonWidth, GameMain.ScreenHeight - ButtonHeight - 5, ButtonWidth, ButtonHeight + 10)) {
                HoveredButton = 2;
                if (button == GameMain.ActiveDialog.RightButton && GameMain.IsPointerReleased && GameMain.IsPointerStill) {
                    return true;
                }
            }
        } else {
            // Without a dialog, only the slot matching the given button is considered. Here center
            // is 1 and right is 2, unlike the sbyte overloads, where right is 1.
            if (button == GameMain.CurrentScreen.LeftButton && GameMain.IsPointerInArea(0, GameMain.ScreenHeight - ButtonHeight - 5, ButtonWidth, ButtonHeight + 10)) {
                HoveredButton = 0;
                if (GameMain.IsPointerReleased && GameMain.IsPointerStill) {
                    return true;
                }
            }

            if (button == GameMain.CurrentScreen.RightButton && GameMain.IsPointerInArea(GameMain.ScreenWidth - ButtonWidth, GameMain.ScreenHeight - ButtonHeight - 5, ButtonWidth, ButtonHeight + 10)) {
                HoveredButton = 2;
                if (GameMain.IsPointerReleased && GameMain.IsPointerStill) {
                    return true;
                }
            }

            if (button == GameMain.CurrentScreen.CenterButton && GameMain.IsPointerInArea((GameMain.ScreenWidth - ButtonWidth) >> 1, GameMain.ScreenHeight - ButtonHeight - 5, ButtonWidth, ButtonHeight + 10)) {
                HoveredButton = 1;
                if (GameMain.IsPointerReleased && GameMain.IsPointerStill) {
                    return true;
                }
            }
        }

        return false;
    }

    public static void DrawTitledPanel(GuiPainter g, int y, int columns, int height, String title) {
        if (InterfaceRenderer.GuiEnabled) {
            // Width is 32 pixels per column plus 56, so 5 columns give 216, centered on the
            // screen.
            int panelWidth = columns * 32 + 56;
            int panelX = GameMain.ScreenWidth / 2 - panelWidth / 2;
            InterfaceRenderer.DrawFrameAt(g, panelX, y, panelWidth, height, 1, 8.0f, false);
            if (!String.IsNullOrEmpty(title)) {
                InterfaceRenderer.DrawTextAt(g, title, new UnityEngine.Rect(panelX + 8, y + 3, panelWidth - 16, 20.0f), 13, false,
                       UnityEngine.TextAnchor.MiddleCenter);
            }

            return;
        }

        int width;
        int left;
        width = columns * 32 + 56;
        left = GameMain.ScreenWidth / 2 - width / 2;
        // The frame is centered using Screen2.ScreenWidth, while the title bar below uses left,
        // which comes from GameMain.ScreenWidth.
        DrawFramedPanel(g, (ScreenWidth - width) >> 1, y, width, height);
        if (title != null && title != string.Empty) {
            g.SetColor(12965614);
            int titleWidth = TextStyle.Normal.GetWidth(title);
            // The title sits on a filled bar 10 pixels wider than the text and centered on the
            // panel, with a border one pixel shorter than the fill.
            g.FillRect(left + width / 2 - titleWidth / 2 - 5, y + 1, titleWidth + 10, 18, false);
            g.SetColor(6985149);
            g.DrawBorder(left + width / 2 - titleWidth / 2 - 5, y + 1, titleWidth + 10, 17, false);
            TextStyle.Normal.DrawString(g, title, left + width / 2, y + 3, 2);
        }
    }

    public static void DrawPopupBox(GuiPainter g, int x, int y, int rows) {
        if (InterfaceRenderer.GuiEnabled) {
            // Width is fixed at 96, and height is 26 pixels per row plus 20, so 3 rows give 98.
            InterfaceRenderer.DrawFrameAt(g, x, y, 96.0f, rows * 26 + 20, 1, 8.0f, false);
            return;
        }

        int width = 96;
        // With width 96 this gives 3 edge tiles at x+22, x+44 and x+66, and the right corner at
        // x+74 overlaps the last one.
        int columns = width / 22 - 1;
        int height = rows * 26 + 20;
        int rowCount = height / 22 - 1;
        g.DrawIconAt(PopupTopLeft, x, y, 0, false);
        for (int i = 0; i < columns; i++) {
            g.DrawIconAt(PopupTopEdge, x + 22 + i * 22, y, 0, false);
            g.DrawIconAt(PopupBottomEdge, x + 22 + i * 22, y + height - 22, 0, false);
        }

        g.DrawIconAt(PopupTopRight, x + width - 22, y, 0, false);
        // Side tiles step down 22 pixels at a time, but the last one is pinned at height - 44 so
        // it meets the bottom corner at any height. Example: height 98 gives rowCount 3 and sides
        // at y+22, y+44 and y+54.
        for (int j = 0; j < rowCount; j++) {
            int offset = 0;
            if (j == rowCount - 1) {
                offset = height - 44;
                g.DrawIconAt(PopupLeftEdge, x, y + offset, 0, false);
                g.DrawIconAt(PopupRightEdge, x + width - 22, y + offset, 0, false);
            } else {
                g.DrawIconAt(PopupLeftEdge, x, y + 22 + j * 22, 0, false);
                g.DrawIconAt(PopupRightEdge, x + width - 22, y + 22 + j * 22, 0, false);
            }
        }

        g.DrawIconAt(PopupBottomLeft, x, y + height - 22, 0, false);
        g.DrawIconAt(PopupBottomRight, x + width - 22, y + height - 22, 0, false);
        g.SetColor(40416);
        // The inside is filled after the frame, inset 22 pixels on each side.
        g.FillRect(x + 22, y + 22, width - 44, height - 44, false);
    }

    public static void DrawFramedPanel(GuiPainter g, int x, int y, int width, int height) {
        if (InterfaceRenderer.GuiEnabled) {
            InterfaceRenderer.DrawFrameAt(g, x, y, width, height, 1, 8.0f, false);
            return;
        }

        int columns = width / 22 - 1;
        int rowCount = height / 22 - 1;
        g.DrawIconAt(PopupTopLeft, x, y, 0, false);
        // Draws one edge tile fewer than columns, then one more pinned at width - 44, so the top
        // and bottom edges end flush with the right corner at any width. Example: width 100 gives
        // columns 3, with tiles at x+22, x+44 and x+56.
        for (int i = 0; i < columns - 1; i++) {
            g.DrawIconAt(PopupTopEdge, x + 22 + i * 22, y, 0, false);
            g.DrawIconAt(PopupBottomEdge, x + 22 + i * 22, y + height - 22, 0, false);
        }

        g.DrawIconAt(PopupTopEdge, x + width - 44, y, 0, false);
        g.DrawIconAt(PopupBottomEdge, x + width - 44, y + height - 22, 0, false);
        g.DrawIconAt(PopupTopRight, x + width - 22, y, 0, false);
        for (int j = 0; j < rowCount; j++) {
            int offset = 0;
            if (j == rowCount - 1) {
                offset = height - 44;
                g.DrawIconAt(PopupLeftEdge, x, y + offset, 0, false);
                g.DrawIconAt(PopupRightEdge, x + width - 22, y + offset, 0, false);
            } else {
                g.DrawIconAt(PopupLeftEdge, x, y + 22 + j * 22, 0, false);
                g.DrawIconAt(PopupRightEdge, x + width - 22, y + 22 + j * 22, 0, false);
            }
        }

        g.DrawIconAt(PopupBottomLeft, x, y + height - 22, 0, false);
        g.DrawIconAt(PopupBottomRight, x + width - 22, y + height - 22, 0, false);
        g.SetColor(40416);
        g.FillRect(x + 22, y + 22, width - 44, height - 44, false);
    }

    /// <summary>
    /// Same layout as DrawFramedPanel, but with the alternate image set and a different fill color.
    /// </summary>
    public static void DrawAltFramedPanel(GuiPainter g, int x, int y, int width, int height) {
        if (InterfaceRenderer.GuiEnabled) {
            InterfaceRenderer.DrawFrameAt(g, x, y, width, height, 1, 8.0f, false);
            return;
        }

        int columns = width / 22 - 1;
        int rowCount = height / 22 - 1;
        g.DrawIconAt(AltPopupTopLeft, x, y, 0, false);
        for (int i = 0; i < columns - 1; i++) {
            g.DrawIconAt(AltPopupTopEdge, x + 22 + i * 22, y, 0, false);
            g.DrawIconAt(AltPopupBottomEdge, x + 22 + i * 22, y + height - 22, 0, false);
        }

        g.DrawIconAt(AltPopupTopEdge, x + width - 44, y, 0, false);
        g.DrawIconAt(AltPopupBottomEdge, x + width - 44, y + height - 22, 0, false);
        g.DrawIconAt(AltPopupTopRight, x + width - 22, y, 0, false);
        for (int j = 0; j < rowCount; j++) {
            int offset = 0;
            if (j == rowCount - 1) {
                offset = height - 44;
                g.DrawIconAt(AltPopupLeftEdge, x, y + offset, 0, false);
                g.DrawIconAt(AltPopupRightEdge, x + width - 22, y + offset, 0, false);
            } else {
                g.DrawIconAt(AltPopupLeftEdge, x, y + 22 + j * 22, 0, false);
                g.DrawIconAt(AltPopupRightEdge, x + width - 22, y + 22 + j * 22, 0, false);
            }
        }

        g.DrawIconAt(AltPopupBottomLeft, x, y + height - 22, 0, false);
        g.DrawIconAt(AltPopupBottomRight, x + width - 22, y + height - 22, 0, false);
        g.SetColor(16769464);
        g.FillRect(x + 22, y + 22, width - 44, height - 44, false);
    }

    public static bool HasHighFrameRate() {
        // True at 48 frames per second or more.
        if (Platform.FPS >= 48) {
            return true;
        }

        return false;
    }

    public static bool IsBlinkFrame() {
        // True on even frames when the frame rate is at least 48. Effect.Update skips these
        // frames.
        if (Platform.FPS >= 48 && GameMain.FrameCount % 2 == 0) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same as DrawFramedPanel, with the painter passed last.
    /// </summary>
    public static void DrawPanelAt(int x, int y, int width, int height, GuiPainter g) {
        DrawFramedPanel(g, x, y, width, height);
    }
}
