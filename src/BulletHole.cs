/*
 * Keeps one piece of destructible terrain as an image and cuts hole shapes out of it. A piece
 * works in one of two ways. In Color32 mode, AssignTexture copies the texture's pixels, StampHole
 * edits that copy and uploads each changed rectangle straight away. In int-buffer mode,
 * InitFromTexture fills pixelData, Carve edits it, MarkDirty sets needsRefresh, and Rebuild makes
 * a new texture from the buffer. Hole shapes come from the static holeTextures, indexed by the
 * kind that ToHoleKind gives. Each shape's pixels are cached in holeMasks on first use, so
 * LoadTextures must run before any hole is made or measured.
 */
using System;
using UnityEngine;

public class BulletHole
{
	/// <summary>
	/// Hole kind indices 0 to 9 into holeTextures, holeTexturesAlt and holeMasks, matching the
	/// literal kinds returned by ToHoleKind and forced in StampHole.
	/// </summary>
	private const sbyte Hole32x26 = 0;

	private const sbyte SmallHole = 1;

	private const sbyte SmallHole2 = 2;

	private const sbyte Hole36x30 = 3;

	private const sbyte RocketHole = 4;

	private const sbyte RangeHole = 5;

	private const sbyte RangCuaHole = 6;

	private const sbyte GrenadeHole = 7;

	private const sbyte Hole14x12 = 8;

	private const sbyte Hole55x50 = 9;

	private Texture2 texture;

	/// <summary>
	/// Int-buffer pixels, row-major with the top row first: pixel (x, y) is at y * width + x.
	/// </summary>
	public int[] pixelData;

	/// <summary>
	/// pixelData enlarged by GuiPainter.uiScale, or the same array when the scale is 1; it is set
	/// to null after Rebuild and when the pixel cache is off.
	/// </summary>
	private int[] scaledPixels;

	public static Texture2 webTexture;

	public static Texture2 impactTexture;

	/// <summary>
	/// Ten shape textures filled by LoadTextures; slots 1 and 2 load the same image file.
	/// </summary>
	public static Texture2[] holeTextures = new Texture2[10];

	public static Texture2[] holeTexturesAlt = new Texture2[10];

	/// <summary>
	/// Shape pixels per kind, shared by all pieces and filled lazily by StampHole or Carve from
	/// holeTextures.
	/// </summary>
	public static int[][] holeMasks = new int[10][];

	/// <summary>
	/// Static, so each Carve call overwrites the kind for every instance.
	/// </summary>
	private static sbyte currentKind;

	private int holeWidth;

	private int holeHeight;

	public int width;

	public int height;

	/// <summary>
	/// Position of the piece; hit coordinates are made local by subtracting it, and Draw passes it
	/// as the drawing position.
	/// </summary>
	public int centerX;

	public int centerY;

	public bool fromBitmap;

	/// <summary>
	/// Key for MapManager's special land ids and for the map image that Rebuild must not destroy.
	/// </summary>
	public int landId;

	/// <summary>
	/// needsReload and hasWarned are set together only the first time InitFromTexture finds the
	/// pixel cache disabled.
	/// </summary>
	public static bool needsReload = true;

	public static bool hasWarned;

	public bool needsRefresh;

	public int variant;

	/// <summary>
	/// Color32-mode pixels, stored with the bottom row first, so local row r is at (height - 1 - r)
	/// * width.
	/// </summary>
	private Color32[] colorPixels;

	/// <summary>
	/// Copied from Clock.pixelCacheEnabled on every InitFromTexture call.
	/// </summary>
	public static bool IsAvailable = true;

	/// <summary>
	/// Needs a texture with an image. It then passes in Color32 mode, or for a piece not built from
	/// a bitmap. Otherwise pixelData must match the size exactly: a 4x3 bitmap piece needs 12
	/// entries.
	/// </summary>
	public bool IsValid
	{
		get
		{
			return this.texture != null && this.texture.image != null && (this.colorPixels != null || !this.fromBitmap || (this.width > 0 && this.height > 0 && this.pixelData != null && this.pixelData.Length == this.width * this.height));
		}
	}

	/// <summary>
	/// Switches the piece to Color32 mode by reading all pixels once; later StampHole calls edit
	/// this copy.
	/// </summary>
	public void AssignTexture(Texture2 source)
	{
		this.texture = source;
		this.width = source.GetWidth();
		this.height = source.GetHeight();
		this.colorPixels = source.image.GetPixels32();
	}

	/// <summary>
	/// Does nothing unless in Color32 mode. It destroys the Unity image and drops both references,
	/// so IsValid becomes false and Draw skips the piece.
	/// </summary>
	public void Release()
	{
		if (this.colorPixels == null)
		{
			return;
		}
		UnityEngine.Object.Destroy(this.texture.image);
		this.texture = null;
		this.colorPixels = null;
	}

	/// <summary>
	/// Mode 2 forces kind 6, mode 1 forces kind 8, and any other mode maps bulletType.
	/// </summary>
	public void StampHole(int x, int y, int bulletType, int mode)
	{
		sbyte chosenKind;
		if (mode != 2)
		{
			if (mode != 1)
			{
				chosenKind = BulletHole.ToHoleKind(bulletType);
			}
			else
			{
				chosenKind = 8;
			}
		}
		else
		{
			chosenKind = 6;
		}
		sbyte kind = chosenKind;
		Texture2 holeTexture = BulletHole.holeTextures[(int)kind];
		int maskWidth = holeTexture.GetWidth();
		int maskHeight = holeTexture.GetHeight();
		if (BulletHole.holeMasks[(int)kind] == null)
		{
			BulletHole.holeMasks[(int)kind] = new int[maskWidth * maskHeight];
			holeTexture.GetRGB(ref BulletHole.holeMasks[(int)kind], 0, maskWidth, 0, 0, maskWidth, maskHeight);
		}
		// Centres the mask on the hit in local coordinates. A hit at x=100 with centerX=40 and a
		// mask 14 wide gives left=53, covering columns 53 to 66.
		int left = x - this.centerX - (int)((float)maskWidth / 2f);
		int top = y - this.centerY - (int)((float)maskHeight / 2f);
		// Clips the mask to the image. For example, left=-5 with width 14 gives startX 0 and endX
		// 9.
		int startX = Math.Max(0, left);
		int startY = Math.Max(0, top);
		int endX = Math.Min(this.width, left + maskWidth);
		int endY = Math.Min(this.height, top + maskHeight);
		// With no overlap, it returns before a zero-sized region could reach SetPixels32.
		if (startX >= endX || startY >= endY)
		{
			return;
		}
		int regionWidth = endX - startX;
		int regionHeight = endY - startY;
		Color32[] region = new Color32[regionWidth * regionHeight];
		for (int row = startY; row < endY; row++)
		{
			for (int col = startX; col < endX; col++)
			{
				// The local row is flipped because colorPixels holds the bottom row first.
				int index = (this.height - 1 - row) * this.width + col;
				int mask = BulletHole.holeMasks[(int)kind][(row - top) * maskWidth + col - left];
				// A mask value of 0 makes the pixel transparent. The value 16711680 blackens only
				// pixels that are not already transparent, and any other value leaves the pixel as
				// it is.
				if (mask == 0)
				{
					this.colorPixels[index] = new Color32(0, 0, 0, 0);
				}
				else if (mask == 16711680 && this.colorPixels[index].a != 0)
				{
					this.colorPixels[index] = new Color32(0, 0, 0, byte.MaxValue);
				}
				// Region rows are also stored bottom-up, so region row 0 is endY - 1, matching the
				// y origin height - endY passed to SetPixels32.
				region[(endY - 1 - row) * regionWidth + col - startX] = this.colorPixels[index];
			}
		}
		// Only the touched rectangle is uploaded. Apply skips mipmaps and keeps the texture
		// readable for later stamps.
		this.texture.image.SetPixels32(startX, this.height - endY, regionWidth, regionHeight, region);
		this.texture.image.Apply(false, false);
	}

	public BulletHole()
	{
	}

	/// <summary>
	/// With a null source, only position, id and mode are stored. fromBitmap builds the int buffer,
	/// and otherwise the texture is only kept for drawing.
	/// </summary>
	public BulletHole(int landId, int x, int y, Texture2 source, bool fromBitmap)
	{
		this.centerX = x;
		this.centerY = y;
		this.landId = landId;
		this.fromBitmap = fromBitmap;
		if (source == null)
		{
			return;
		}
		if (fromBitmap)
		{
			this.InitFromTexture(source);
		}
		else
		{
			this.texture = source;
		}
	}

	/// <summary>
	/// Shapes in holeTexturesAlt come from a second folder and share the same kind indices as
	/// holeTextures.
	/// </summary>
	public static void LoadTextures()
	{
		BulletHole.impactTexture = GameMain.LoadImageFile("/hole/bullrua.png");
		BulletHole.webTexture = GameMain.LoadImageFile("/hole/mangnhen.png");
		BulletHole.holeTextures[0] = GameMain.LoadImageFile("/hole/h32x26.png");
		BulletHole.holeTextures[1] = GameMain.LoadImageFile("/hole/smallhole.png");
		BulletHole.holeTextures[2] = GameMain.LoadImageFile("/hole/smallhole.png");
		BulletHole.holeTextures[3] = GameMain.LoadImageFile("/hole/h36x30.png");
		BulletHole.holeTextures[4] = GameMain.LoadImageFile("/hole/rocket.png");
		BulletHole.holeTextures[5] = GameMain.LoadImageFile("/hole/rangehole.png");
		BulletHole.holeTextures[6] = GameMain.LoadImageFile("/hole/hrangcua.png");
		BulletHole.holeTextures[7] = GameMain.LoadImageFile("/hole/hgrenade.png");
		BulletHole.holeTextures[8] = GameMain.LoadImageFile("/hole/h14x12.png");
		BulletHole.holeTextures[9] = GameMain.LoadImageFile("/hole/h55x50.png");
		BulletHole.holeTexturesAlt[0] = GameMain.LoadImageFile("/hole2/h32x26.png");
		BulletHole.holeTexturesAlt[1] = GameMain.LoadImageFile("/hole2/smallhole.png");
		BulletHole.holeTexturesAlt[2] = GameMain.LoadImageFile("/hole2/smallhole.png");
		BulletHole.holeTexturesAlt[3] = GameMain.LoadImageFile("/hole2/h36x30.png");
		BulletHole.holeTexturesAlt[4] = GameMain.LoadImageFile("/hole2/rocket.png");
		BulletHole.holeTexturesAlt[5] = GameMain.LoadImageFile("/hole2/rangehole.png");
		BulletHole.holeTexturesAlt[6] = GameMain.LoadImageFile("/hole2/hrangcua.png");
		BulletHole.holeTexturesAlt[7] = GameMain.LoadImageFile("/hole2/hgrenade.png");
		BulletHole.holeTexturesAlt[8] = GameMain.LoadImageFile("/hole2/h14x12.png");
		BulletHole.holeTexturesAlt[9] = GameMain.LoadImageFile("/hole2/h55x50.png");
	}

	/// <summary>
	/// Any bullet type not listed, negatives included, falls to kind 0; for example, 27 gives kind
	/// 1 and 3 gives kind 9.
	/// </summary>
	public static sbyte ToHoleKind(int bulletType)
	{
		switch (bulletType)
		{
		case 0:
		case 24:
		case 32:
		case 48:
		case 52:
			return 3;
		case 1:
		case 27:
			return 1;
		case 3:
			return 9;
		case 6:
		case 12:
			return 6;
		case 7:
		case 25:
		case 31:
		case 37:
		case 47:
			return 8;
		case 9:
			return 5;
		case 10:
			return 4;
		case 11:
		case 17:
		case 18:
		case 19:
		case 21:
		case 44:
		case 58:
			return 2;
		case 15:
		case 22:
		case 42:
		case 43:
		case 45:
		case 57:
			return 7;
		default:
			return 0;
		}
	}

	public void InitFromTexture(Texture2 source)
	{
		// Refreshed on every call, so the last piece initialised decides the shared value.
		BulletHole.IsAvailable = Clock.pixelCacheEnabled;
		this.texture = source;
		this.width = source.GetWidth();
		this.height = source.GetHeight();
		// Special land copies its ids from MapManager instead of reading the texture's pixels;
		// both ways produce width * height entries.
		if (!MapManager.HasSpecialLand(this.landId))
		{
			this.pixelData = new int[this.width * this.height];
			source.GetRGB(ref this.pixelData, 0, this.width, 0, 0, this.width, this.height);
		}
		else
		{
			this.pixelData = new int[this.width * this.height];
			Clock.ArrayCopy(MapManager.GetSpecialIds(this.landId), 0, this.pixelData, 0, this.width * this.height);
		}
		// At scale 1 the two buffers share one array. Other scales off Windows Phone enlarge the
		// pixels and swap in a texture uiScale times larger. Windows Phone keeps the source
		// texture.
		if (GuiPainter.uiScale == 1)
		{
			this.scaledPixels = this.pixelData;
		}
		else if (!Platform.isWindowsPhone)
		{
			this.scaledPixels = PixelHelper.ScaleBuffer(GuiPainter.uiScale, this.pixelData, this.width, this.height);
			this.texture = Texture2.CreateRGBImage(this.scaledPixels, this.width * GuiPainter.uiScale, this.height * GuiPainter.uiScale, true);
		}
		// With the pixel cache off, the enlarged buffer is dropped, and the reload flags are
		// raised only once across all pieces.
		if (!BulletHole.IsAvailable)
		{
			if (!BulletHole.hasWarned)
			{
				BulletHole.needsReload = true;
				BulletHole.hasWarned = true;
			}
			this.scaledPixels = null;
		}
	}

	public void Draw(GuiPainter painter)
	{
		// Release and a null source both leave the texture null, so nothing is drawn.
		if (this.texture == null)
		{
			return;
		}
		// Color32 mode and Windows Phone draw the texture flipped with the piece's own size; other
		// int-buffer pieces draw as an icon.
		if (this.colorPixels != null)
		{
			painter.DrawFlippedTexture(this.texture, this.centerX, this.centerY, this.width, this.height, 0, false);
		}
		else if (!Platform.isWindowsPhone)
		{
			painter.DrawIconAt(this.texture, this.centerX, this.centerY, 0, false);
		}
		else
		{
			painter.DrawFlippedTexture(this.texture, this.centerX, this.centerY, this.width, this.height, 0, false);
		}
	}

	public void Rebuild()
	{
		// Only a piece flagged by MarkDirty gets a new texture built from pixelData, enlarged when
		// uiScale is not 1 off Windows Phone.
		if (this.needsRefresh)
		{
			// The map's cached land image may be the first texture and stays; one made here is destroyed.
			Texture2 previous = this.texture;
			if (GuiPainter.uiScale == 1)
			{
				this.texture = Texture2.CreateRGBImage(this.pixelData, this.width, this.height, true);
			}
			else if (!Platform.isWindowsPhone)
			{
				this.scaledPixels = PixelHelper.ScaleBuffer(GuiPainter.uiScale, this.pixelData, this.width, this.height);
				this.texture = Texture2.CreateRGBImage(this.scaledPixels, this.width * GuiPainter.uiScale, this.height * GuiPainter.uiScale, true);
			}
			else
			{
				this.texture = Texture2.CreateRGBImage(this.pixelData, this.width, this.height, true);
			}
			// Compares against the map's image for this landId so that image stays alive.
			if (previous != null && previous != BattleScene.Map.GetImage(this.landId))
			{
				UnityEngine.Object.Destroy(previous.image);
			}
			this.scaledPixels = null;
		}
		// Cleared whether or not a rebuild happened.
		this.needsRefresh = false;
	}

	/// <summary>
	/// Int-buffer counterpart of StampHole. It edits pixelData only; the texture changes after
	/// MarkDirty and Rebuild.
	/// </summary>
	public void Carve(int x, int y, int bulletType)
	{
		GameUtil.Log(string.Concat(new string[]
		{
			"bx= ",
			x.ToString(),
			" by=",
			y.ToString()
		}));
		BulletHole.currentKind = BulletHole.ToHoleKind(bulletType);
		this.holeWidth = BulletHole.holeTextures[(int)BulletHole.currentKind].GetWidth();
		this.holeHeight = BulletHole.holeTextures[(int)BulletHole.currentKind].GetHeight();
		if (BulletHole.holeMasks[(int)BulletHole.currentKind] == null)
		{
			BulletHole.holeMasks[(int)BulletHole.currentKind] = new int[this.holeWidth * this.holeHeight];
			BulletHole.holeTextures[(int)BulletHole.currentKind].GetRGB(ref BulletHole.holeMasks[(int)BulletHole.currentKind], 0, this.holeWidth, 0, 0, this.holeWidth, this.holeHeight);
		}
		int originX = this.centerX;
		int originY = this.centerY;
		// startX and startY are in world space, unlike the offsets below.
		int startX = x - (int)(this.holeWidth / 2);
		int startY = y - this.holeHeight / 2;
		int fromX = 0;
		int toX = 0;
		int fromY = 0;
		int toY = 0;
		// Picks the mask columns that can fall inside the piece. With x=45, centerX=50 and
		// holeWidth 14, startX is 38, fromX 12 and toX 14, so only mask columns 12 and 13 are
		// used.
		if (startX < originX)
		{
			fromX = originX - startX;
			toX = this.holeWidth;
			if (toX - fromX > this.width)
			{
				toX = fromX + this.width;
			}
		}
		else
		{
			fromX = 0;
			toX = fromX + this.width - startX + originX;
			if (toX > this.holeWidth)
			{
				toX = this.holeWidth;
			}
		}
		if (startY < originY)
		{
			fromY = originY - startY;
			toY = this.holeHeight;
			if (toY - fromY > this.height)
			{
				toY = fromY + this.height;
			}
		}
		else
		{
			fromY = 0;
			toY = fromY + this.height - startY + originY;
			if (toY > this.holeHeight)
			{
				toY = this.holeHeight;
			}
		}
		int offsetX = 0;
		int offsetY = 0;
		// Local position of mask column 0. In the same example, 45 - 50 - 7 gives -12, so column
		// 12 lands on local x 0.
		offsetX = x - this.centerX - (int)(this.holeWidth / 2);
		offsetY = y - this.centerY - this.holeHeight / 2;
		try
		{
			for (int row = fromY; row < toY; row++)
			{
				for (int col = fromX; col < toX; col++)
				{
					// Any pixel still outside the image is skipped, which also keeps GetPixel's
					// unchecked index in range.
					if (GameUtil.PointInRect(offsetX + col, offsetY + row, 0, 0, this.width, this.height))
					{
						// The mask value 16711680 over an opaque pixel writes 0, a mask value of 0
						// writes Clock.holeColor, and other values leave the pixel.
						if (BulletHole.holeMasks[(int)BulletHole.currentKind][row * this.holeWidth + col] == 16711680 && GameUtil.IsOpaqueColor(this.GetPixel(offsetX + col, offsetY + row)))
						{
							this.pixelData[(offsetY + row) * this.width + offsetX + col] = 0;
						}
						else if (BulletHole.holeMasks[(int)BulletHole.currentKind][row * this.holeWidth + col] == 0)
						{
							this.pixelData[(offsetY + row) * this.width + offsetX + col] = Clock.holeColor;
						}
					}
				}
			}
		}
		catch (Exception exception)
		{
			// An exception ends the carve; pixels already written stay changed.
			Logger.LogError("try:  " + exception.StackTrace.ToString());
		}
	}

	public void MarkDirty(int x, int y, int bulletType)
	{
		// Only flags the piece so that the next Rebuild recreates its texture.
		this.needsRefresh = true;
	}

	/// <summary>
	/// Shape size for a bullet type; GetAtlasWidth and GetAtlasHeight measure the holeTexturesAlt
	/// set instead.
	/// </summary>
	public static int GetWidth(int bulletType)
	{
		return BulletHole.holeTextures[(int)BulletHole.ToHoleKind(bulletType)].GetWidth();
	}

	public static int GetHeight(int bulletType)
	{
		return BulletHole.holeTextures[(int)BulletHole.ToHoleKind(bulletType)].GetHeight();
	}

	public static int GetAtlasWidth(int bulletType)
	{
		return BulletHole.holeTexturesAlt[(int)BulletHole.ToHoleKind(bulletType)].GetWidth();
	}

	public static int GetAtlasHeight(int bulletType)
	{
		return BulletHole.holeTexturesAlt[(int)BulletHole.ToHoleKind(bulletType)].GetHeight();
	}

	/// <summary>
	/// Callers must pass in-range coordinates. Color32 mode returns 16777215 for a transparent
	/// pixel and 0 otherwise, with the row flipped. Int-buffer mode returns the stored value.
	/// </summary>
	public int GetPixel(int x, int y)
	{
		if (this.colorPixels != null)
		{
			if (this.colorPixels[(this.height - 1 - y) * this.width + x].a == 0)
			{
				return 16777215;
			}
			return 0;
		}
		return this.pixelData[y * this.width + x];
	}

	public static void ResetCache()
	{
	}
}
