/// <summary>
/// A centered vertical popup list of MenuButtons. Open must run before Update or Draw because it
/// stores the entries and derives the size and position from them. Update runs per frame: keys move
/// the selection with wraparound, confirm keys or taps close the popup and execute the selected
/// entry, and on touch a tap first selects a row and a second tap on the same row executes it.
/// Update also clears Screen2 input at the end of each call. Draw paints the panel and highlights
/// the selected row.
/// </summary>
public class PopupMenu2
{
    public bool IsOpen;
    public ObjectList Entries;
    public int SelectedIndex;
    public int LeftX;
    public int TopY;
    public int MenuWidth;
    public int MenuHeight;
    public int ScrollY;
    public void Open(ObjectList entries)
    {
        // Rows are 24 pixels high, or 30 on touch devices. For example, three entries on touch
        // give a height of 90 + 4 = 94.
        int rowHeight = (!GameMain.IsTouchDevice) ? 24 : 30;
        this.Entries = entries;
        this.MenuWidth = 0;
        this.MenuHeight = 0;
        for (int i = 0; i < entries.GetCount(); i++)
        {
            MenuButton button = (MenuButton)entries.GetAt(i);
            int labelWidth = TextStyle.WhiteMenuLabel.MeasureWidth(button.Label);
            if (labelWidth > this.MenuWidth)
            {
                this.MenuWidth = labelWidth;
            }
            this.MenuHeight += rowHeight;
        }
        // Width is the widest label plus 10, with a floor of 100. A widest label of 70 gives 80,
        // which is raised to 100.
        this.MenuWidth += 10;
        if (this.MenuWidth < 100)
        {
            this.MenuWidth = 100;
        }
        this.MenuHeight += 4;
        this.LeftX = (GameMain.ScreenWidth >> 1) - (this.MenuWidth >> 1);
        // Shift binds looser than minus, so this is (ScreenHeight - MenuHeight) / 2. For example,
        // 240 - 94 = 146, giving TopY 73.
        this.TopY = GameMain.ScreenHeight - this.MenuHeight >> 1;
        this.ScrollY = GameMain.ScreenHeight - 24;
        this.IsOpen = true;
        this.SelectedIndex = 0;
    }
    public void Update()
    {
        // Key 2 or left moves up, wrapping from 0 to the last entry. Key 8 or right moves down,
        // wrapping from the last entry back to 0.
        if (GameMain.KeyPressed[2] || Screen2.LeftKeyDown)
        {
            this.SelectedIndex--;
            if (this.SelectedIndex < 0)
            {
                this.SelectedIndex = this.Entries.GetCount() - 1;
            }
        }
        else if (GameMain.KeyPressed[8] || Screen2.RightKeyDown)
        {
            this.SelectedIndex++;
            if (this.SelectedIndex > this.Entries.GetCount() - 1)
            {
                this.SelectedIndex = 0;
            }
        }
        else if (GameMain.KeyPressed[5] || GameMain.KeyPressed[12] || GameMain.KeyPressed[13] || Screen2.IsTapped(2) || Screen2.IsTapped(0) || Screen2.IsTapped(1))
        {
            this.IsOpen = false;
            // The guard skips execution when there are no entries, but the popup still closes.
            if (this.Entries.GetCount() > 0)
            {
                ((MenuButton)this.Entries.GetAt(this.SelectedIndex)).Execute();
            }
        }
        if (GameMain.IsPointerStill && GameMain.IsTouchInArea(0, this.TopY, GameMain.ScreenWidth, this.MenuHeight - 4))
        {
            // Maps the touch to a row. With TopY 73 and 30-pixel rows, TouchY 110 gives (110 - 73)
            // / 30 = 1.
            int touchedIndex = (GameMain.TouchY - this.TopY) / ((!GameMain.IsTouchDevice) ? 24 : 30);
            if (this.SelectedIndex != touchedIndex)
            {
                this.SelectedIndex = touchedIndex;
            }
            else
            {
                this.IsOpen = false;
                if (this.Entries.GetCount() > 0)
                {
                    ((MenuButton)this.Entries.GetAt(this.SelectedIndex)).Execute();
                }
            }
        }
        Screen2.ClearInputState();
    }
    public void Draw(GuiPainter painter)
    {
        painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
        painter.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
        Screen2.DrawTitledPanel(painter, this.TopY - 25, 4, this.MenuHeight + 25, string.Empty);
        int rowHeight = (!GameMain.IsTouchDevice) ? 24 : 30;
        for (int i = 0; i < this.Entries.GetCount(); i++)
        {
            painter.SetColor(0);
            if (i == this.SelectedIndex)
            {
                painter.SetColor(16767817);
                // The highlight is a fixed 170-pixel bar centered on the screen, not sized to
                // MenuWidth.
                painter.FillRect(GameMain.ScreenWidth / 2 - 85, this.TopY + i * rowHeight - 1, 170, 24, false);
            }
            TextStyle.WhiteMenuLabel.DrawString(painter, ((MenuButton)this.Entries.GetAt(i)).Label, GameMain.HalfWidth, this.TopY + i * rowHeight, 2);
        }
    }
    /// <summary>
    /// Always leaves ScrollY equal to TopY when it returns.
    /// </summary>
    public void ClampScroll()
    {
        if (this.ScrollY > this.TopY)
        {
            int step = this.ScrollY - this.TopY >> 1;
            if (step < 1)
            {
                step = 1;
            }
            this.ScrollY -= step;
        }
        this.ScrollY = this.TopY;
    }
}
