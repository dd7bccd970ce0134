/*
 * A dropped item that draws a flickering icon with its amount and an optional progress bar, and
 * falls under gravity until it touches terrain. Each call to Fall first removes the item with a
 * burst of effects if PendingCollect is set. It then re-checks support under the item when
 * CheckBlocked is set. While falling, the item speeds up by one pixel per call until a hit test
 * across its 14-pixel width finds ground.
 */
using System;

public class DropItem
{
    public int Value;
    public int PosX;
    public int PosY;
    public int Amount;
    public bool PendingCollect;
    public bool CheckBlocked;
    public bool IsFalling = false;
    /// <summary>
    /// Shared by all instances and loaded by the first constructor that finds it null.
    /// </summary>
    public static Texture2 Icon;
    public sbyte Progress = 0;
    /// <summary>
    /// Current downward speed in pixels per Fall call; reset to zero on landing.
    /// </summary>
    private int fallSpeed;

    public DropItem(int value, int x, int y, int amount)
    {
        this.Value = value;
        this.PosX = x;
        this.PosY = y;
        this.Amount = amount;
        new VisualEffect(x, y, 1);
        if (DropItem.Icon == null)
        {
            DropItem.Icon = GameMain.LoadImage("/eff/thuocno.png");
        }
    }

    public void Draw(GuiPainter g)
    {
        int type;
        // Frame 0 on every third frame and frame 1 otherwise, picking one of the two 15-pixel-tall
        // rows of the icon strip.
        if (GameMain.FrameCount % 3 == 0)
        {
            type = 0;
        }
        else
        {
            type = 1;
        }
        int frame = type;
        g.DrawIcon(DropItem.Icon, 0, frame * 15, 28, 15, 0, this.PosX, this.PosY, GuiPainter.AlignCenterX | GuiPainter.AlignBottom, false);
        // The amount shows only when the frame count mod 10 is 6 to 9, so 4 of every 10 frames.
        if (GameMain.FrameCount % 10 > 5)
        {
            TextStyle.YellowBold11.DrawString(g, (string.Empty + this.Amount).ToString(), this.PosX - 18, this.PosY - 10, 1, TextStyle.BlackText);
        }
        if (this.Progress != 0)
        {
            if (GameMain.FrameCount % 10 > 5)
            {
                SpriteCache.DrawSprite(g, 1698, (float)this.PosX, (float)(this.PosY + 18), 0, 3, false);
            }
            else
            {
                SpriteCache.DrawSprite(g, 1699, (float)this.PosX, (float)(this.PosY + 18), 0, 3, false);
            }
            g.SetColor(16777215);
            g.FillRect(this.PosX - 10, this.PosY + 10, 20, 5, false);
            g.SetColor(16711680);
            g.FillRect(this.PosX - 9, this.PosY + 11, 18, 3, false);
            g.SetColor(16777215);
            // Progress is treated as a percentage of the 18-pixel inner bar; for example, Progress
            // 50 gives 18*50/100 = 9 pixels of white fill.
            int currenthp = 18 * (int)this.Progress / 100;
            g.FillRect(this.PosX - 9, this.PosY + 11, currenthp, 3, false);
        }
    }

    public void Fall()
    {
        if (this.PendingCollect)
        {
            CursorController.ShakeMode = 2;
            // The seven points come back as dirty[0] for x and dirty[1] for y.
            int[][] dirty = BattleScene.BuildArcPoints(this.PosX, this.PosY, 7);
            int i = 0;
            while (i < 7)
            {
                new VisualEffect(dirty[0][i], dirty[1][i], 7);
                i++;
            }
            Clock.ljo();
            BattleScene.TimeBombs.RemoveItem(this);
        }
        if (this.CheckBlocked)
        {
            this.IsFalling = true;
            // Scans 14 columns from PosX-7 to PosX+6 at the current PosY; any hit keeps the item
            // resting, and no hit leaves it falling.
            for (int j = 0; j < 14; j++)
            {
                if (BattleScene.Map.HitTest(this.PosX - 7 + j, this.PosY))
                {
                    this.IsFalling = false;
                    this.fallSpeed = 0;
                    break;
                }
            }
            this.CheckBlocked = false;
        }
        if (!this.IsFalling)
        {
            return;
        }
        int dirtyX = this.PosX;
        int dirtyY = this.PosY;
        // Speed grows by one each call, so successive drops are 1, 2, 3... pixels.
        this.fallSpeed++;
        this.PosY += this.fallSpeed;
        for (int j = 0; j < 14; j++)
        {
            if (BattleScene.Map.HitTest(this.PosX - 7 + j, this.PosY))
            {
                this.IsFalling = false;
                this.fallSpeed = 0;
                // A null landing point breaks out and leaves the item stopped at the overshot
                // PosY; otherwise PosY snaps to the returned y.
                int[] landing = Bullet.cxl(dirtyX, dirtyY, this.PosX, this.PosY);
                if (landing == null)
                {
                    break;
                }
                this.PosY = landing[1];
                return;
            }
        }
    }
}
