/*
 * Shows a chat popup box as a queued effect, centred near the bottom of the screen or just above
 * an open scene. The static Open overloads build the popup, store it in Current, size it from the
 * screen and the text, wrap the text into rows and add it to EffectBase.PendingEffects. Each
 * frame, Update places the box and counts down its timers, and Draw renders the frame, the icon
 * and the marked-up rows. HandleInput routes key and touch presses to up to three dialog buttons,
 * which DrawOverlay draws. A non-null static Session switches the popup into a scrolling mode
 * driven by that scroller.
 */
using System;
using UnityEngine;

public class ChatPopup : EffectBase, IActionHandler
{
    /// <summary>
    /// Frames left to live; Update lowers it by one each frame and stops at zero.
    /// </summary>
    public int Lifetime;

    /// <summary>
    /// Vertical shift added to every drawn row; Update lowers it each frame while it is above 1, so
    /// a larger starting value slides the text up.
    /// </summary>
    public int Offset;

    public string[] Lines;

    public int PosX;

    public int PosY;

    public int Height;

    /// <summary>
    /// Starting value only; Open always overwrites it.
    /// </summary>
    public int Width = 100;

    public int Gap;

    public int Padding;

    private bool extraFlag;

    private int extraValue;

    private string[] extraLines;

    public MenuButton PrimaryDialog;

    public MenuButton SecondaryDialog;

    public MenuButton TertiaryDialog;

    /// <summary>
    /// The popup made by the latest Open call; the Npc overload writes its role index into it.
    /// </summary>
    public static ChatPopup Current;

    public static ChatPopup Pending;

    public static string LastMessage;

    public bool IsPinned;

    /// <summary>
    /// When set, Update steps it instead of placing the box, Draw clips and scrolls the rows by it,
    /// and HandleInput moves it from held keys.
    /// </summary>
    public static ListScroller Session;

    public static bool IsBlocked;

    public int ScrollDelta;

    /// <summary>
    /// Shared countdown; every live popup's Update lowers it by one each frame.
    /// </summary>
    public static int CooldownFrames;

    /// <summary>
    /// Stays -1 unless the Npc overload of Open sets it; Draw asks MilitaryNpcs to draw an icon for
    /// it.
    /// </summary>
    private int roleIndex = -1;

    /// <summary>
    /// Static sprite index for the icon, with -1 meaning none; the plain Open resets it, so the
    /// other overloads set it after calling Open.
    /// </summary>
    public static int IconIndex;

    public int Rows;

    public int Columns;

    public Item Portrait;

    /// <summary>
    /// Either 0 or 5, set by Update; Draw lifts each text row by this amount when buttons sit at
    /// the bottom.
    /// </summary>
    public int ButtonOffset;

    /// <summary>
    /// Width rules apply in order, each overriding the one before: the screen width less 30 (and
    /// less the scene's StartX when a scene is open), capped at 320; then 60 for text under ten
    /// characters; then 128 on a 128-pixel-wide screen. On a 480-wide screen with no scene, 450 is
    /// capped to 320.
    /// </summary>
    public static void Open(string text, int lifetime, int x, int y)
    {
        // Replaces Current and drops any scroll session left from an earlier popup.
        ChatPopup popup = Current = new ChatPopup();
        Session = null;
        popup.Width = GameMain.ScreenWidth - 30 - (GameMain.Scene.IsOpen ? GameMain.Scene.StartX : 0);
        if (popup.Width > 320)
        {
            popup.Width = 320;
        }
        if (text.Length < 10)
        {
            popup.Width = 60;
        }
        if (GameMain.ScreenWidth == 128)
        {
            popup.Width = 128;
        }
        popup.Lines = TextStyle.ChatPopupWhite.SplitLines(text, popup.Width - 10);
        popup.Lifetime = lifetime;
        // A new popup has Offset 0, so the height is 25 plus 12 per row; three rows give 61.
        popup.Height = 15 - popup.Offset + popup.Lines.Length * 12 + 10;
        EffectBase.PendingEffects.Add(popup);
        // Reset here, which is why the icon overload assigns IconIndex only after this call
        // returns.
        IconIndex = -1;
    }

    public static void Open(int iconIndex, string text, int lifetime, int x, int y)
    {
        Open(text, lifetime, x, y);
        IconIndex = iconIndex;
    }

    public static void Open(Npc npc, string text, int lifetime, int x, int y)
    {
        Open(npc.AvatarId, RewriteGreeting(text), lifetime, x, y);
        // Set after Open, because Open has just replaced Current with the new popup.
        Current.roleIndex = MilitaryNpcs.GetRoleIndex(npc);
    }

    /// <summary>
    /// Swaps a few fixed greetings for other lines. The match ignores surrounding spaces, trailing
    /// '?', '.' or '!', and letter case; any other text, including null, comes back unchanged.
    /// </summary>
    private static string RewriteGreeting(string text)
    {
        switch (text?.Trim().TrimEnd(new char[] { '?', '.', '!' }).ToLowerInvariant())
        {
            case "đồng chí cần gì không":
                return "Đừng có đi cày quên trâu";

            case "máy chủ openbeta":
            case "máy chủ open beta":
                return "Sẵn sàng quyết chiến";

            case "đồng chí cần tìm thông tin gì":
                return "Biết địch biết ta, trăm trận trăm thắng";

            case "ta có thể giúp gì cho bạn":
                return "Đừng bao giờ bỏ mặc đồng đội";

            default:
                return text;
        }
    }

    public override void Update()
    {
        // With a session, the position is left as it is and only the scroller advances.
        if (Session != null)
        {
            Session.Step();
        }
        else if (GameMain.Scene.IsOpen)
        {
            ButtonOffset = 0;
            // Centres the box horizontally: a 480-wide screen and a 320-wide box give PosX 79. The
            // box's bottom edge sits on the scene's BaseY.
            PosX = GameMain.ScreenWidth / 2 - Width / 2 - 1;
            PosY = GameMain.Scene.BaseY - Height;
        }
        else
        {
            ButtonOffset = 0;
            // Any soft button or dialog button raises the box to 20 pixels above the screen bottom
            // instead of 5, and lifts the text by ButtonOffset.
            if (GameMain.CurrentScreen.RightButton != null || GameMain.CurrentScreen.LeftButton != null || GameMain.CurrentScreen.CenterButton != null || PrimaryDialog != null || SecondaryDialog != null)
            {
                ButtonOffset = 5;
                PosX = GameMain.ScreenWidth / 2 - Width / 2 - 1;
                PosY = GameMain.ScreenHeight - 20 - Height;
            }
            else
            {
                PosX = GameMain.ScreenWidth / 2 - Width / 2 - 1;
                PosY = GameMain.ScreenHeight - 5 - Height;
            }
        }

        if (Lifetime > 0)
        {
            Lifetime--;
        }
        if (CooldownFrames > 0)
        {
            CooldownFrames--;
        }
        if (Offset > 1)
        {
            Offset--;
        }
    }

    public override void Draw(GuiPainter painter)
    {
        GameMain.ResetTranslation(painter);
        int x = PosX;
        int y = PosY;
        int width = Width + 2;
        int height = Height;
        // PosY starts at 0, so nothing is drawn until Update has placed the popup.
        if (y <= 0)
        {
            return;
        }
        ActionMenu.DrawFrame(painter, x, y, width, height, 16777215, false);
        // The NPC role icon takes priority; the sprite icon is drawn only when DrawNpcIcon reports
        // that it drew nothing and an IconIndex is set.
        if (!MilitaryNpcs.DrawNpcIcon(roleIndex, painter, PosX + 14, PosY, 48f) && IconIndex != -1)
        {
            SpriteCache.DrawSprite(painter, IconIndex, PosX + 14, PosY, 0, GameUtil.FlagSetE, false);
        }
        if (Portrait != null)
        {
            Item.DrawIcon(painter, (Portrait.Kind), PosX + 18, PosY);
        }
        if (Session != null)
        {
            // In scroll mode, the bottom 16 pixels are kept outside the clip and the rows shift up
            // by the scroller's SmoothX.
            painter.SetClip(x, y, width, height - 16);
            painter.AddOffset(0, -Session.SmoothX);
        }
        // Style of the last marked row, which plain rows reuse; -1 means no style yet and maps to
        // WhiteText.
        int lastStyle = -1;
        if (Lines == null)
        {
            return;
        }

        for (int i = 0; i < Lines.Length; i++)
        {
            // A row starting with "--" is drawn as a one-pixel rule, inset 10 pixels on each side,
            // instead of as text.
            if (Lines[i].StartsWith("--"))
            {
                painter.SetColor(0);
                painter.FillRect(x + 10, PosY + Offset + i * 12 + 6, width - 20, 1, false);
            }
            else
            {
                TextStyle style = TextStyle.WhiteText;
                int align = 2;
                string text = Lines[i];
                int styleIndex = 0;
                // Markup rows look like "|style|text" or "|style|align|text", so the split gives
                // three or four parts; with three parts the alignment stays 2.
                if (Lines[i].StartsWith("|"))
                {
                    string[] parts = GameUtil.SplitString(Lines[i], "|", 0);
                    if (parts.Length == 3)
                    {
                        text = parts[2];
                    }

                    if (parts.Length == 4)
                    {
                        text = parts[3];
                        align = int.Parse(parts[2]);
                    }

                    styleIndex = int.Parse(parts[1]);
                    lastStyle = styleIndex;
                }
                else
                {
                    styleIndex = lastStyle;
                }

                // Indexes not listed here, such as 6, keep the WhiteText default.
                switch (styleIndex)
                {
                    case -1:
                        style = TextStyle.WhiteText;
                        break;

                    case 0:
                        style = TextStyle.BlackText;
                        break;

                    case 1:
                        style = TextStyle.BrightGreen;
                        break;

                    case 2:
                        style = TextStyle.YellowRowTitle;
                        break;

                    case 3:
                        style = TextStyle.LightRed;
                        break;

                    case 4:
                        style = TextStyle.LightBlue;
                        break;

                    case 5:
                        style = TextStyle.GrayNote;
                        break;

                    case 7:
                        style = TextStyle.ChatPopupWhite;
                        break;
                }

                // Alignment 2 anchors the text at the box's horizontal middle, and 1 anchors it
                // five pixels in from the right edge; any other value draws no text for that row.
                if (align == 2)
                {
                    style.DrawString(painter, text, x + Width / 2, PosY + Offset + i * 12 - ButtonOffset + 12, align);
                }

                if (align == 1)
                {
                    style.DrawString(painter, text, x + Width - 5, PosY + Offset + i * 12 - ButtonOffset + 12, align);
                }
            }
        }
    }

    public void HandleInput()
    {
        if (Session != null)
        {
            if (GameMain.IsTouchDevice)
            {
                Session.Update();
            }

            // Held keys move the scroll target 12 pixels per frame, clamped to the range 0 to
            // Session.MaxX.
            if (GameMain.KeyHeld[2])
            {
                Session.TargetX -= 12;
                if (Session.TargetX < 0)
                {
                    Session.TargetX = 0;
                }
            }

            if (GameMain.KeyHeld[8])
            {
                // Clears the press flag so this press counts only as scrolling.
                GameMain.KeyPressed[8] = false;
                Session.TargetX += 12;
                if (Session.TargetX > Session.MaxX)
                {
                    Session.TargetX = Session.MaxX;
                }
            }
        }

        // A confirm press, or a tap on the screen's centre button, runs only the first dialog that
        // is present, checked in the order Primary, Secondary, Tertiary.
        if (GameMain.KeyPressed[5] || Screen2.IsHovered(GameMain.CurrentScreen.CenterButton))
        {
            GameMain.KeyPressed[5] = false;
            Screen2.HoveredButton = -1;
            if (PrimaryDialog != null)
            {
                PrimaryDialog.Execute();
            }
            else if (SecondaryDialog != null)
            {
                SecondaryDialog.Execute();
            }
            else if (TertiaryDialog != null)
            {
                TertiaryDialog.Execute();
            }
        }

        // Dialog buttons are ignored while the scroller is being dragged, so a drag that ends over
        // a button doesn't press it.
        if (Session == null || !Session.IsDragging)
        {
            if (SecondaryDialog != null && (GameMain.KeyPressed[12] || GameMain.KeyPressed[5] || Screen2.IsHovered(SecondaryDialog)))
            {
                // Clearing the key flags and the pointer state keeps the same press from firing
                // another action.
                GameMain.KeyPressed[12] = false;
                GameMain.KeyPressed[5] = false;
                GameMain.IsPointerStill = false;
                GameMain.IsPointerReleased = false;
                SecondaryDialog.Execute();
                Screen2.HoveredButton = -1;
            }

            if (TertiaryDialog != null && (GameMain.KeyPressed[13] || Screen2.IsHovered(TertiaryDialog)))
            {
                GameMain.KeyPressed[13] = false;
                GameMain.IsPointerStill = false;
                GameMain.IsPointerReleased = false;
                TertiaryDialog.Execute();
                Screen2.HoveredButton = -1;
            }
        }
    }

    public void DrawOverlay(GuiPainter painter)
    {
        // Adding the negated current offset brings the painter back to zero offset, and the
        // full-screen clip replaces the clip that Draw set in scroll mode.
        painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
        painter.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
        if (PrimaryDialog != null)
        {
            // Primary goes in the middle of the three button slots; Secondary and Tertiary take
            // the outer two.
            GameMain.Hud.DrawButtons(painter, null, PrimaryDialog, null);
        }

        if (SecondaryDialog != null)
        {
            GameMain.Hud.DrawButtons(painter, SecondaryDialog, null, TertiaryDialog);
        }
    }

    /// <summary>
    /// Action 1000 treats obj as a URL string and opens it, logging any failure, then exits the app
    /// and clears the dialog whether or not the open worked. Action 1001 drops the scroll session
    /// and Current. Any other code does nothing.
    /// </summary>
    public void perform(int what, object obj)
    {
        if (what == 1000)
        {
            try
            {
                GameBootstrap2.Instance.OpenPlatformUrl((string)obj);
            }
            catch (Exception ex)
            {
                Logger.LogError("ChatpopupNR " + (ex.StackTrace).ToString());
            }

            GameBootstrap2.Instance.ExitApp();
            GameMain.ClearDialog();
        }

        if (what == 1001)
        {
            Session = null;
            Current = null;
        }
    }
}
