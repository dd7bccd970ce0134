/*
 * Shows a modal reward summary: experience, gold and gem totals in fixed rows, then item icons
 * with counts in a paged grid. The constructor sorts the incoming parallel arrays into items and
 * currency totals and fixes the whole layout from the screen size once. Update turns the glow,
 * Draw paints everything each frame, and perform handles the OK and next-page buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RewardDialog : ButtonScreen, IActionHandler
{
    /// <summary>
    /// Index-aligned with itemCounts and itemLevels; entry k of each describes the same item.
    /// </summary>
    private readonly short[] itemIds;

    private readonly int[] itemCounts;

    private readonly int[] itemLevels;

    private readonly long goldReward;

    private readonly long expReward;

    private readonly long gemReward;

    private readonly Texture2 backgroundTile;

    private readonly Texture2 glowTexture;

    private readonly Texture2 expIcon;

    private readonly Action onClose;

    private int pageIndex;

    private int glowAngle;

    private readonly int columns;

    private readonly int itemsPerPage;

    private readonly int panelWidth;

    private readonly int panelHeight;

    private readonly int panelTop;

    private GUIStyle titleStyle;

    public RewardDialog(string title, short[] ids, string[] names, int[] counts, Action onClosed = null)
    {
        onClose = onClosed;
        List<short> idList = new List<short>();
        List<int> countList = new List<int>();
        List<int> levelList = new List<int>();
        // Expects ids, names and counts to be the same length. A non-negative id is an item; a
        // negative id is matched by name to a currency, and a negative id that matches none is
        // dropped.
        for (int k = 0; k < ids.Length; k++)
        {
            if (ids[k] >= 0)
            {
                idList.Add(ids[k]);
                countList.Add(counts[k]);
                levelList.Add(LevelStyle.ParseLevelSuffix(ids[k], names[k]));
                continue;
            }
            if (names[k] == "EXP")
            {
                expReward += counts[k];
                continue;
            }
            if (names[k] == "V\u00E0ng")
            {
                goldReward += counts[k];
                continue;
            }
            // Several gem entries add up into one total, like the experience and gold cases above.
            if (GemTextNormalizer.IsGemCurrency(names[k]))
            {
                gemReward += counts[k];
            }
        }
        itemIds = idList.ToArray();
        itemCounts = countList.ToArray();
        itemLevels = levelList.ToArray();
        backgroundTile = BattleScene.ShadeImage ?? GameMain.LoadImage("/gui/black.png");
        glowTexture = BattleScene.FlashImage ?? GameMain.LoadImage("/gui/fl.png");
        expIcon = BattleScene.ExpImage ?? GameMain.LoadImage("/exp.png");
        // Up to six columns of 30 px, never more than the item count and at least 1 even with no
        // items. With a width of 240, (240-40)/30 = 6, so 10 items give 6 columns.
        columns = Math.Max(1, Math.Min(6, Math.Min(itemIds.Length, (GameMain.ScreenWidth - 40) / 30)));
        panelWidth = Math.Max(100, columns * 30 + 10);
        // With a height of 320, (320-195)/34 = 3 rows, so a page holds 6*3 = 18 items.
        int rowsPerPage = Math.Max(1, Math.Min(3, (GameMain.ScreenHeight - 195) / 34));
        itemsPerPage = columns * rowsPerPage;
        // Rows used by the first page, by ceiling division. With 10 items: (10+5)/6 = 2 rows, so
        // the panel height is 80+68 = 148, plus 14 when a page indicator is needed.
        int rowCount = (itemIds.Length == 0 ? 0 : (Math.Min(itemsPerPage, itemIds.Length) + columns - 1) / columns);
        panelHeight = 80 + rowCount * 34 + (itemIds.Length > itemsPerPage ? 14 : 0);
        int centeredTop = Math.Max(28, (GameMain.ScreenHeight - (panelHeight + 100)) / 2 + 25);
        // Moves the centered top down by 50 but keeps 35 px below the panel for the buttons. With
        // the numbers above: centeredTop = (320-248)/2+25 = 61, then min(111, 137) = 111.
        panelTop = Math.Max(42, Math.Min(centeredTop + 50, GameMain.ScreenHeight - panelHeight - 35));
        CenterButton = new MenuButton(Strings.Ok(), this, 1);
        CenterButton.PosX = GameMain.HalfWidth - 38;
        CenterButton.PosY = panelTop + panelHeight + 6;
        // The next-page button exists only when items overflow one page, and then the OK button
        // shifts left so the two sit side by side.
        if (itemIds.Length > itemsPerPage)
        {
            RightButton = new MenuButton("Ti\u1EBFp", this, 2);
            CenterButton.PosX = GameMain.HalfWidth - 79;
            RightButton.PosX = GameMain.HalfWidth + 3;
            RightButton.PosY = CenterButton.PosY;
        }
    }

    public override void SwitchToMe()
    {
        // Clears pending touch and key state before registering this screen as the active dialog.
        GameMain.ResetTouchState();
        GameMain.ClearKeyState();
        GameMain.ActiveDialog = this;
    }

    public override void Update()
    {
        // Turns the glow 2 degrees per update, one full turn every 180 updates.
        glowAngle = (glowAngle + 2) % 360;
        base.Update();
    }

    public void perform(int a, object b)
    {
        if (a == 1)
        {
            GameMain.ClearDialog();
            if (onClose != null)
            {
                onClose();
            }
        }
        else if (a == 2)
        {
            // Advances one page, wrapping to the first after the last; the page count is a ceiling
            // division, so 20 items at 18 per page give 2 pages.
            pageIndex = (pageIndex + 1) % ((itemIds.Length + itemsPerPage - 1) / itemsPerPage);
        }
    }

    public override void Draw(GuiPainter painter)
    {
        // Cancels any offset left on the painter so all coordinates below are absolute screen
        // positions.
        painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
        painter.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
        int titleY = Math.Max(20, panelTop - 50);
        // With the background disabled or its tile missing, draws black lines on every other row
        // instead of tiling the image in 24 px steps.
        if (BackgroundRenderer.IsDisabled || backgroundTile == null)
        {
            painter.SetColor(0);
            for (int i = 0; i < GameMain.ScreenHeight; i += 2)
            {
                painter.FillRect(0, i, GameMain.ScreenWidth, 1, false);
            }
        }
        else
        {
            for (int j = 0; j < GameMain.ScreenWidth; j += 24)
            {
                for (int k = 0; k < GameMain.ScreenHeight; k += 24)
                {
                    painter.DrawIconAt(backgroundTile, j, k, 0, false);
                }
            }
            if (glowTexture != null)
            {
                if (Clock.CanRotate)
                {
                    GuiPainter.DrawRotatedIcon(glowTexture, glowAngle, painter, GameMain.HalfWidth, titleY, true);
                }
                else
                {
                    painter.DrawIconAt(glowTexture, GameMain.HalfWidth, titleY, 3, false);
                }
            }
        }
        DrawTitle(painter, titleY);
        int panelLeft = GameMain.HalfWidth - panelWidth / 2;
        Screen2.DrawFramedPanel(painter, panelLeft, panelTop, panelWidth, panelHeight);
        int rowX = GameMain.HalfWidth - 50;
        int rowY = panelTop + 10;
        painter.DrawIconAt(expIcon, rowX + 20, rowY, 0, false);
        TextStyle.YellowValue.DrawString(painter, "+" + expReward, rowX + 50, rowY + 2, 0, TextStyle.BlackListText);
        rowY += 22;
        painter.DrawIconAt(ActionMenu.IconMoney, rowX + 20, rowY, 0, false);
        TextStyle.YellowValue.DrawString(painter, "+" + goldReward, rowX + 50, rowY + 2, 0, TextStyle.BlackListText);
        rowY += 22;
        painter.DrawIconAt(ActionMenu.BadgeTexture, rowX + 20, rowY, 0, false);
        TextStyle.YellowValue.DrawString(painter, "+" + gemReward, rowX + 50, rowY + 2, 0, TextStyle.BlackListText);
        rowY += 22;
        // The last page may hold fewer items than a full page.
        int shownCount = Math.Min(itemsPerPage, itemIds.Length - pageIndex * itemsPerPage);
        for (int l = 0; l < shownCount; l++)
        {
            int itemIndex = pageIndex * itemsPerPage + l;
            int row = l / columns;
            int rowItems = Math.Min(columns, shownCount - row * columns);
            // Centers each row on its own item count. A row of 4 sits at offsets -45, -15, 15 and
            // 45 around the middle.
            int x = GameMain.HalfWidth - (rowItems - 1) * 15 + l % columns * 30;
            int y = rowY + row * 34;
            SpriteCache.DrawWithShadow(painter, itemIds[itemIndex], x, y, 0, GuiPainter.AlignMiddle | GuiPainter.AlignCenterX, false, itemLevels[itemIndex]);
            TextStyle.YellowValue.DrawString(painter, "x" + itemCounts[itemIndex], x, y + 20, 2, TextStyle.BlackListText);
        }
        if (RightButton != null)
        {
            TextStyle.YellowValue.DrawString(painter, (pageIndex + 1) + "/" + ((itemIds.Length + itemsPerPage - 1) / itemsPerPage), GameMain.HalfWidth, panelTop + panelHeight - 14, 2);
        }
        CenterButton.Draw(painter);
        if (RightButton != null)
        {
            RightButton.Draw(painter);
        }
    }

    private void DrawTitle(GuiPainter painter, int titleY)
    {
        if (titleStyle == null)
        {
            titleStyle = new GUIStyle(GUI.skin.label);
            titleStyle.font = TextStyle.YellowSelected.UiFont;
            titleStyle.fontStyle = FontStyle.Normal;
            // Size in logical units, at most 27, multiplied by the UI scale and capped at 90.
            titleStyle.fontSize = Math.Min(90, Math.Min(27, (GameMain.ScreenWidth - 20) / 6) * GuiPainter.uiScale);
            titleStyle.alignment = TextAnchor.UpperLeft;
            titleStyle.padding = new RectOffset(0, 0, 0, 0);
        }
        // The measured width is in scaled pixels, so it is divided by the UI scale before halving
        // to center the text in logical units.
        int x = GameMain.HalfWidth - (int)(titleStyle.CalcSize(new GUIContent("CH\u00DAC M\u1EEANG")).x / (float)GuiPainter.uiScale) / 2;
        int y = titleY - 18;
        titleStyle.normal.textColor = new Color(0.35f, 0.13f, 0.01f);
        // The dark outline uses the 37 offsets within a radius of √10, drawn one pixel lower to
        // add a shadow, before the bright 3×3 ring and the final center pass.
        for (int i = -3; i <= 3; i++)
        {
            for (int j = -3; j <= 3; j++)
            {
                if (i * i + j * j <= 10)
                {
                    painter.DrawLabel("CH\u00DAC M\u1EEANG", x + i, y + j + 1, titleStyle);
                }
            }
        }
        titleStyle.normal.textColor = new Color(1f, 0.85f, 0.2f);
        for (int k = -1; k <= 1; k++)
        {
            for (int l = -1; l <= 1; l++)
            {
                painter.DrawLabel("CH\u00DAC M\u1EEANG", x + k, y + l, titleStyle);
            }
        }
        titleStyle.normal.textColor = new Color(1f, 0.57f, 0.02f);
        painter.DrawLabel("CH\u00DAC M\u1EEANG", x, y, titleStyle);
    }
}
