/// <summary>
/// Holds one sprite image with its id, drawing it trimmed when TextureTrimmer returns a trimmed
/// copy; HitCount and LastHit change only outside GameScreenView, through Draw and Tick.
/// </summary>
public class SpriteSlot
{
    public Texture2 Texture;

    public int Id;

    public int HitCount;

    public int LastHit;

    public SpriteSlot(Texture2 texture, int id)
    {
        this.Texture = texture;
        this.Id = id;
        this.HitCount = 0;
        this.LastHit = 0;
    }

    public void Draw(GuiPainter painter, int transform, float x, float y, int anchor, bool option)
    {
        Texture2 image = this.Texture;
        Texture2 trimmed = TextureTrimmer.TrimBorder(image, 0, 0, 0, 0);
        if (trimmed != null)
        {
            image = trimmed;
        }
        painter.DrawIcon(image, 0, 0, GuiPainter.GetIconWidth(image), GuiPainter.GetIconHeight(image), transform, x, y, anchor, option);
        // Only when drawn on a frame that is a multiple of 1500 does HitCount rise, with LastHit
        // set equal to it.
        if (GameMain.CurrentScreen != GameMain.GameScreenView && GameMain.FrameCount % 1500 == 0)
        {
            this.HitCount++;
            this.LastHit = this.HitCount;
        }
    }

    public void Tick()
    {
        if (GameMain.CurrentScreen != GameMain.GameScreenView)
        {
            this.LastHit++;
        }
    }
}
