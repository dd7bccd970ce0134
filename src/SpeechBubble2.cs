/*
 * A speech bubble entity that shows wrapped text either at a fixed point or above a player. ShowAt
 * and Place lay the text out through Layout and register the bubble, while ShowAnchored ties it to
 * a player with a five-second real-time limit. OnSpawn moves an anchored bubble along with its
 * player and removes the bubble when its time runs out. Render passes the text and position to
 * SpeechBubble.DrawSpeechBubble.
 */
using UnityEngine;

public class SpeechBubble2 : Entity
{
    /// <summary>
    /// Frames left before removal; a value of zero or less at the start means the countdown never
    /// removes the bubble.
    /// </summary>
    public int FramesLeft;

    public int Left;

    public int Top;

    public int X;

    public int Y;

    public int TextHeight;

    public int BubbleWidth = 60;

    /// <summary>
    /// Set once from BattleScene.ChatBackground when the class is first used.
    /// </summary>
    public static Texture2 DefaultStyle = BattleScene.ChatBackground;

    private string[] lines;

    private Player anchor;

    private bool anchored;

    /// <summary>
    /// Set only for anchored bubbles; Render uses it in preference to the wrapped lines.
    /// </summary>
    private string message;

    /// <summary>
    /// Real-time deadline, set to five seconds after ShowAnchored.
    /// </summary>
    private float expireTime;

    public void ShowAt(int frames, int x, int y, string text)
    {
        // Clears anchoring so that OnSpawn counts frames instead of following a player.
        anchored = false;
        Layout(frames, x, y, text);
        Register();
    }

    public void ShowAnchored(int frames, Player target, string text)
    {
        anchor = target;
        message = text;
        expireTime = Time.realtimeSinceStartup + 5f;
        anchored = true;
        lines = TextStyle.SmallBlack.SplitLines((text), BubbleWidth - 10);
        // Ten pixels per row plus four: three rows give 34.
        TextHeight = 10 * lines.Length + 4;
        Left = X - 2;
        Top = Y - 4;
        X = Left - BubbleWidth / 2;
        Y = Top - TextHeight;
        FramesLeft = frames;
        Register();
    }

    /// <summary>
    /// Places the box above the point, centred on x less 2, then nudges it one pixel at a time
    /// until it sits at least 10 pixels inside each screen edge. With the default width of 60 and x
    /// of 5, X starts at -27 and is raised to 10.
    /// </summary>
    private void Layout(int frames, int x, int y, string text)
    {
        lines = TextStyle.SmallBlack.SplitLines((text), BubbleWidth - 10);
        TextHeight = 10 * lines.Length + 4;
        Left = x - 2;
        Top = y - 4;
        X = Left - BubbleWidth / 2;
        Y = Top - TextHeight;
        while (X < 10)
        {
            X++;
        }
        while (X + BubbleWidth > GameMain.ScreenWidth - 10)
        {
            X--;
        }
        FramesLeft = frames;
    }

    /// <summary>
    /// Lays out an already registered bubble again and refreshes its registration instead of
    /// registering it a second time.
    /// </summary>
    public void Place(int frames, int x, int y, string text)
    {
        Layout(frames, x, y, text);
        RefreshRegistration();
    }

    public override void OnSpawn()
    {
        // Re-centres the box 40 pixels above the player on every call.
        if (anchored && anchor != null)
        {
            X = anchor.PosX;
            Y = anchor.PosY - 40;
            Left = X - 2;
            Top = Y - 4;
            X = Left - (BubbleWidth >> 1);
            Y = Top - TextHeight;
        }

        // With chat enabled, an anchored bubble ignores FramesLeft and is removed only once the
        // real-time deadline has passed.
        if (anchored && ChatPanel.IsChatEnabled)
        {
            if (Time.realtimeSinceStartup >= expireTime)
            {
                GameMain.Layers.RemoveItem(this);
            }
            return;
        }

        if (FramesLeft > 0)
        {
            FramesLeft--;
            // A bubble started with a count of 1 is removed on the first call.
            if (FramesLeft == 0)
            {
                GameMain.Layers.RemoveItem(this);
                return;
            }
        }
    }

    public override void Render(GuiPainter painter)
    {
        // Anchored bubbles are drawn 57 pixels above the player, and others at the box centre. The
        // text is message when set; otherwise it is the wrapped rows joined by spaces.
        SpeechBubble.DrawSpeechBubble((message ?? (lines == null ? "" : string.Join(" ", lines))), anchored && anchor != null ? anchor.PosX : X + BubbleWidth / 2, anchored && anchor != null ? anchor.PosY - 57 : Y, painter.GetOffsetX(), painter.GetOffsetY(), GuiPainter.uiScale);
    }

    /// <summary>
    /// Sets the GUI scale to 1 and the offsets to 0 for this draw, then restores them in finally.
    /// The width is the text width divided by uiScale plus 18, clamped between 84 and 210.
    /// </summary>
    private void DrawWrappedBubble(GuiPainter painter)
    {
        float savedScale = InterfaceRenderer.GuiScale;
        float savedOffsetX = InterfaceRenderer.GuiOffsetX;
        float savedOffsetY = InterfaceRenderer.GuiOffsetY;
        try
        {
            InterfaceRenderer.GuiScale = 1f;
            InterfaceRenderer.GuiOffsetX = (InterfaceRenderer.GuiOffsetY = 0f);
            GUIStyle style = new GUIStyle(LobbyHud.GetLabelStyle(13, false, new Color(0.09f, 0.12f, 0.15f), TextAnchor.MiddleLeft));
            style.wordWrap = true;
            style.alignment = TextAnchor.MiddleCenter;
            float scale = GuiPainter.uiScale;
            float width = Mathf.Clamp(style.CalcSize(new GUIContent(message)).x / scale + 18f, 84f, 210f);
            float height = LobbyHud.MeasureTextHeight(message, width);
            float centerX = (float)anchor.PosX + painter.GetOffsetX();
            float bottomY = (float)anchor.PosY - 57f + painter.GetOffsetY();
            LobbyHud.DrawTooltipBubble(new Rect(centerX - width / 2f, bottomY - height, width, height), message);
        }
        finally
        {
            InterfaceRenderer.GuiScale = savedScale;
            InterfaceRenderer.GuiOffsetX = savedOffsetX;
            InterfaceRenderer.GuiOffsetY = savedOffsetY;
        }
    }
}
