/// <summary>
/// A vertical column of animated tiles that spans the screen height, with each segment cycling
/// through three frames. Advance steps the animation every second frame and removes the sprite from
/// ShootingController.Effects once Lifetime is negative.
/// </summary>
public class SpinningSprite
{
    public int X;
    public int Y;
    public int Lifetime;
    public sbyte Phase;
    /// <summary>
    /// Sheet and texture are shared by all instances and created by the first constructor that
    /// needs them.
    /// </summary>
    private static TileSheet sheet;
    private static Texture2 texture;
    private int segmentCount;
    private int[] frames;
    private int spacing = 20;
    private RandomSource random = new RandomSource();

    public SpinningSprite(int x, int y, int lifetime)
    {
        if (SpinningSprite.texture == null)
        {
            SpinningSprite.texture = GameMain.LoadImage("/eff/locxoay.png");
        }
        this.X = x - 10;
        this.Y = y;
        this.Lifetime = lifetime;
        // Enough 20-pixel segments to cover the screen, plus two; for example, height 320 gives
        // 18.
        this.segmentCount = GameMain.ScreenHeight / this.spacing + 2;
        this.frames = new int[this.segmentCount];
        if (SpinningSprite.sheet == null)
        {
            SpinningSprite.sheet = new TileSheet(SpinningSprite.texture, 40, 32);
        }
        for (int j = 0; j < this.segmentCount; j++)
        {
            // Segment frames start staggered as 0, 1, 2, 0, 1, 2 and so on.
            this.frames[j] = j % 3;
        }
    }

    public void Draw(GuiPainter g)
    {
        if (SpinningSprite.sheet != null)
        {
            int i = 0;
            while (i < this.segmentCount)
            {
                // Segments stack upward from the bottom of the view, shifted by
                // CursorController.ViewY.
                SpinningSprite.sheet.DrawTile(this.frames[i], this.X, GameMain.ScreenHeight + CursorController.ViewY - i * this.spacing, 0, GuiPainter.AlignCenterY | GuiPainter.AlignCenterX, g, false);
                i++;
            }
        }
    }

    public void Advance()
    {
        if (this.Lifetime < 0)
        {
            ShootingController.Effects.RemoveItem(this);
        }
        if (GameMain.FrameCount % 2 != 0)
        {
            return;
        }
        // Each segment wraps from frame 2 back to 0.
        for (int j = 0; j < this.segmentCount; j++)
        {
            this.frames[j]++;
            if (this.frames[j] > 2)
            {
                this.frames[j] = 0;
            }
        }
    }
}
