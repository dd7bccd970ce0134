/*
 * Tile grid for a fixed 50x20 map of 24 px tiles. Load reads one integer per cell from a resource
 * file into tileData and derives a collision code for each cell. IsBlocked and IsBlockedAbove
 * query those codes by pixel position, and DrawTiles and DrawItems paint the cells in the
 * ViewStart to ViewEnd range. Map and view sizes are static, so every TileMap instance shares
 * them. LoadAssets must have loaded BaseTile and ItemIcons before drawing.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class TileMap
{
	public const int TileSize = 24;
	
	public const int TileNone = 0;
	
	public const int TileSolid = 1;
	
	public const int TileWater = 2;
	
	public const int TileFire = 3;
	
	public const int TileSpike = 4;
	
	public const int TileMarker = 5;
	
	public static Texture2 BaseTile = null;
	
	public static int ViewStartX;
	
	public static int ViewStartY;
	
	public static int ViewEndX;
	
	public static int ViewEndY;
	
	public static int MapWidth;
	
	public static int MapHeight;

	public static int PixelWidth;
	
	public static int PixelHeight;
	
	private sbyte[] tileData;
	
	public int[] CollisionMap;
	
	public static Texture2[] ItemIcons = null;

	public static void LoadAssets()
	{
		if (TileMap.BaseTile == null)
		{
			TileMap.BaseTile = GameMain.LoadImage("/map/t0.png");
		}
		if (!BackgroundRenderer.IsDisabled && TileMap.ItemIcons == null)
		{
			TileMap.ItemIcons = new Texture2[27];
			for (int i = 0; i < TileMap.ItemIcons.Length; i++)
			{
				TileMap.ItemIcons[i] = GameMain.LoadImage("/itemrpg/" + (i + 1).ToString() + ".png");
			}
		}
	}

	public int GetTileAt(int a, int b)
	{
		try
		{
			// Converts pixels to a cell by integer division. An index outside the array returns
			// 1000.
			return this.CollisionMap[b / 24 * TileMap.MapWidth + a / 24];
		}
		catch (Exception)
		{
			return 1000;
		}
	}

	public bool IsBlocked(int a, int b)
	{
		int num = a / 24;
		int num2 = b / 24;
		// Cells past the right or bottom edge count as blocked. Only codes 2, 3 and 4 block, and
		// Load writes only 4 (for tiles 1 to 3) and 5 (for tile 9).
		if (num > TileMap.MapWidth - 1 || num2 > TileMap.MapHeight - 1)
		{
			return true;
		}
		int num3 = this.CollisionMap[num2 * TileMap.MapWidth + num];
		return num3 == 4 || num3 == 2 || num3 == 3;
	}

	public bool IsBlockedAbove(int a, int b)
	{
		int num = a / 24;
		// Checks the cell one row above, clamping row -1 to row 0. Codes 2, 3 and 5 count, so a
		// tile 9 in the row above reports true.
		int num2 = b / 24 - 1;
		if (num > TileMap.MapWidth - 1 || num2 > TileMap.MapHeight - 1)
		{
			return true;
		}
		if (num2 < 0)
		{
			num2 = 0;
		}
		int num3 = this.CollisionMap[num2 * TileMap.MapWidth + num];
		return num3 == 2 || num3 == 3 || num3 == 5;
	}

	public void Load(string a)
	{
		TileMap.ViewStartX = 0;
		TileMap.ViewStartY = 0;
		TileMap.MapWidth = 50;
		TileMap.MapHeight = 20;
		TileMap.ViewEndX = TileMap.MapWidth;
		TileMap.ViewEndY = TileMap.MapHeight;
		TileMap.PixelWidth = TileMap.MapWidth * 24;
		TileMap.PixelHeight = TileMap.MapHeight * 24;
		AssetReader reader = null;
		try
		{
			reader = ResourceLoader.LoadFile("/rpg/" + a);
			this.tileData = new sbyte[TileMap.MapWidth * TileMap.MapHeight];
			this.CollisionMap = new int[TileMap.MapWidth * TileMap.MapHeight];
			for (int i = 0; i < TileMap.MapWidth * TileMap.MapHeight; i++)
			{
				this.tileData[i] = (sbyte)reader.ReadInt();
				// Tiles 1 to 3 become collision code 4 and tile 9 becomes 5; every other cell
				// stays 0.
				if (this.tileData[i] > 0 && this.tileData[i] < 4)
				{
					this.CollisionMap[i] = 4;
				}
				else if (this.tileData[i] == 9)
				{
					this.CollisionMap[i] = 5;
				}
			}
		}
		catch (Exception e)
		{
			e.StackTrace.ToString();
		}
	}

	public void DrawTiles(GuiPainter a)
	{
		if (this.tileData == null)
		{
			return;
		}
		try
		{
			for (int i = TileMap.ViewStartX; i < TileMap.ViewEndX; i++)
			{
				for (int j = TileMap.ViewStartY; j < TileMap.ViewEndY; j++)
				{
					// A tile value v draws the 24x24 frame at y = (v-1)*24 in the BaseTile strip.
					// A value of 0 draws nothing.
					int num = this.tileData[j * TileMap.MapWidth + i] - 1;
					if (num != -1)
					{
						a.DrawIcon(TileMap.BaseTile, 0, num * 24, 24, 24, 0, i * 24, j * 24, 0, false);
					}
				}
			}
		}
		catch (Exception)
		{
		}
	}

	public void DrawItems(GuiPainter a)
	{
		for (int i = TileMap.ViewStartX; i < TileMap.ViewEndX; i++)
		{
			for (int j = TileMap.ViewStartY; j < TileMap.ViewEndY; j++)
			{
				int num = this.tileData[j * TileMap.MapWidth + i] - 1;
				// Only values of 2 and above get an item icon. Values 10 to 13 are remapped to
				// icons 27, 9, 7 and 10, and other values use their own number, so tile 5 draws
				// ItemIcons[4] and tile 10 draws ItemIcons[26].
				if (num != -1 && num - 1 >= 0)
				{
					int num2 = num + 1;
					switch (num2)
					{
					case 10:
						num2 = 27;
						break;
					case 11:
						num2 = 9;
						break;
					case 12:
						num2 = 7;
						break;
					case 13:
						num2 = 10;
						break;
					}
					a.DrawIconAt(TileMap.ItemIcons[num2 - 1], i * 24, j * 24 + 24, GuiPainter.AlignBottom | GuiPainter.AlignStretch, false);
				}
			}
		}
	}

	public void Unload()
	{
		// The static textures are cleared as well, so the next LoadAssets call loads them again.
		TileMap.BaseTile = null;
		if (TileMap.ItemIcons != null)
		{
			for (int i = 0; i < TileMap.ItemIcons.Length; i++)
			{
				TileMap.ItemIcons[i] = null;
			}
		}
		TileMap.ItemIcons = null;
		this.tileData = null;
		this.CollisionMap = null;
	}
}
