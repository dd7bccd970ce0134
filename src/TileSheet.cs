/// <summary>
/// Cuts a texture into a vertical strip of equal tiles and draws one of them. The constructor reads
/// the image height through GuiPainter.GetIconHeight, divides it by sh and stores each tile's top y
/// in frameCoor; a 96-pixel-tall image with sh 32 gives three tiles at 0, 32 and 64, and any
/// leftover rows are ignored. Both DrawTile overloads return silently for an index outside 0 to
/// tileCount-1. The private iCenter flag is never set in this class, so DrawTile takes the strip
/// path. DrawTileAt treats tiles as squares of the image width, at row src_width*src_height+index.
/// Release drops the image and the offsets.
/// </summary>
public class TileSheet
{
	public int tileWidth;

	public int tileHeight;

	public int tileCount;

	private Texture2 image;

	private int[] frameCoor;

	private int imgW;

	private bool iCenter;

	public TileSheet(Texture2 i, int sw, int sh)
	{
		this.image = i;
		this.tileWidth = sw;
		this.tileHeight = sh;
		this.imgW = GuiPainter.GetIconHeight(this.image);
		this.tileCount = this.imgW / sh;
		this.frameCoor = new int[this.tileCount];
		for (int i2 = 0; i2 < this.tileCount; i2++)
		{
			this.frameCoor[i2] = i2 * sh;
		}
	}

	public void DrawTileAt(int index, int x, int y, int anchor, int trans, GuiPainter g, int src_width, int src_height)
	{
		g.DrawIcon(this.image, 0, (src_width * src_height + index) * GuiPainter.GetIconWidth(this.image), GuiPainter.GetIconWidth(this.image), GuiPainter.GetIconWidth(this.image), trans, x, y, anchor, false);
	}

	public void DrawTile(int index, int x, int y, int anchor, int trans, GuiPainter g, bool rot)
	{
		if (!this.iCenter)
		{
			if (index < 0 || index >= this.tileCount)
			{
				return;
			}
			g.DrawIcon(this.image, 0, this.frameCoor[index], this.tileWidth, this.tileHeight, trans, x, y, anchor, rot);
		}
		else
		{
			if (index < 0 || index >= this.tileCount)
			{
				return;
			}
			int num = index * (360 / this.tileCount);
			switch (num)
			{
			case 0:
				g.DrawIconAt(this.image, x, y, 3, rot);
				break;
			case 90:
				g.DrawIcon(this.image, 0, 0, this.tileWidth, this.tileHeight, 5, x, y, anchor, rot);
				break;
			case 270:
				g.DrawIcon(this.image, 0, 0, this.tileWidth, this.tileHeight, 6, x, y, anchor, rot);
				break;
			case 180:
				g.DrawIcon(this.image, 0, 0, this.tileWidth, this.tileHeight, 3, x, y, anchor, rot);
				break;
			}
		}
	}

	public void DrawTile(int index, float x, float y, int anchor, int trans, GuiPainter g, bool rot)
	{
		if (!this.iCenter)
		{
			if (index < 0 || index >= this.tileCount)
			{
				return;
			}
			g.DrawIcon(this.image, 0, this.frameCoor[index], this.tileWidth, this.tileHeight, trans, x, y, anchor, rot);
		}
		else
		{
			if (index < 0 || index >= this.tileCount)
			{
				return;
			}
			int num = index * (360 / this.tileCount);
			switch (num)
			{
			case 0:
				g.DrawIconAt(this.image, x, y, 3, rot);
				break;
			case 90:
				g.DrawIcon(this.image, 0, 0, this.tileWidth, this.tileHeight, 5, x, y, anchor, rot);
				break;
			case 270:
				g.DrawIcon(this.image, 0, 0, this.tileWidth, this.tileHeight, 6, x, y, anchor, rot);
				break;
			case 180:
				g.DrawIcon(this.image, 0, 0, this.tileWidth, this.tileHeight, 3, x, y, anchor, rot);
				break;
			}
		}
	}

	public void Release()
	{
		this.image = null;
		this.frameCoor = null;
	}
}
