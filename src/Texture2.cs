using System;
using UnityEngine;

/// <summary>
/// The game's image: a Texture2D with its size in pixels. Frame sizes are the pixel sizes divided
/// by uiScale, the units that the painter multiplies back. CurrencyType 0 or above makes the
/// painter draw the coin (0) or gem icon instead.
/// </summary>
public class Texture2
{
	public Texture2D Texture;

	public int Width;

	public int Height;

	public int CurrencyType = -1;

	public Color Tint = Color.white;

	public Texture2D Image => this.Texture;

	public Texture2D image => this.Texture;

	public Texture2D NativeTexture => this.Texture;

	public int CurrencyIndex => this.CurrencyType;

	public static Texture2 FromTexture(Texture2D texture)
	{
		return new Texture2 { Texture = texture, Width = texture.width, Height = texture.height };
	}

	public static Texture2 Create(int width, int height)
	{
		return Texture2.FromTexture(new Texture2D(width, height, TextureFormat.RGBA32, false));
	}

	/// <summary>
	/// Throws when the resource is missing, so callers fall back to stored bytes.
	/// </summary>
	public static Texture2 CreateImage(string path)
	{
		Texture2D texture = Resources.Load<Texture2D>(path);
		if (texture == null)
		{
			throw new Exception("Image not found: " + path);
		}
		Texture2.PrepareTexture(texture);
		return Texture2.FromTexture(texture);
	}

	public static Texture2 Create(string path) => Texture2.CreateImage(path);

	public static Texture2 CreateImage(sbyte[] data, int offset, int length)
	{
		byte[] bytes = new byte[length];
		Buffer.BlockCopy(data, offset, bytes, 0, length);
		Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
		if (!ImageConversion.LoadImage(texture, bytes, false))
		{
			UnityEngine.Object.Destroy(texture);
			throw new Exception("Bad image data");
		}
		Texture2.PrepareTexture(texture);
		return Texture2.FromTexture(texture);
	}

	public static Texture2 Create(sbyte[] data, int offset, int length) => Texture2.CreateImage(data, offset, length);

	/// <summary>
	/// Pixels are 0xAARRGGBB, top row first; without alpha every pixel is opaque.
	/// </summary>
	public static Texture2 CreateRGBImage(int[] argb, int width, int height, bool alpha)
	{
		Texture2 result = Texture2.Create(width, height);
		Color32[] pixels = new Color32[width * height];
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				int c = argb[y * width + x];
				pixels[(height - 1 - y) * width + x] = new Color32((byte)(c >> 16), (byte)(c >> 8), (byte)c, alpha ? (byte)(c >> 24) : (byte)255);
			}
		}
		result.Texture.SetPixels32(pixels);
		Texture2.PrepareTexture(result.Texture);
		result.Texture.Apply();
		return result;
	}

	/// <summary>
	/// A region of the source turned by a J2ME transform: 1 mirror+180, 2 mirror, 3 180, 4
	/// mirror+270, 5 90, 6 270, 7 mirror+90.
	/// </summary>
	public static Texture2 Create(Texture2 source, int x, int y, int width, int height, int transform)
	{
		int[] region = new int[width * height];
		source.GetRGB(ref region, 0, width, x, y, width, height);
		bool turned = transform >= 4;
		int outWidth = turned ? height : width;
		int outHeight = turned ? width : height;
		int[] result = new int[width * height];
		for (int j = 0; j < height; j++)
		{
			for (int i = 0; i < width; i++)
			{
				int ox = transform switch { 2 or 3 => width - 1 - i, 5 or 7 => height - 1 - j, 4 or 6 => j, _ => i };
				int oy = transform switch { 1 or 3 => height - 1 - j, 5 or 4 => i, 6 or 7 => width - 1 - i, _ => j };
				result[oy * outWidth + ox] = region[j * width + i];
			}
		}
		return Texture2.CreateRGBImage(result, outWidth, outHeight, true);
	}

	public static void PrepareTexture(Texture2D texture)
	{
		texture.wrapMode = TextureWrapMode.Clamp;
		texture.filterMode = FilterMode.Point;
	}

	public static Color ColorFromInt(int rgb)
	{
		return new Color((float)(rgb >> 16 & 255) / 255f, (float)(rgb >> 8 & 255) / 255f, (float)(rgb & 255) / 255f);
	}

	/// <summary>
	/// Copies a region as 0xAARRGGBB into data at offset with the given row stride, top row first.
	/// </summary>
	public void GetRGB(ref int[] data, int offset, int stride, int x, int y, int width, int height)
	{
		Color32[] pixels = this.Texture.GetPixels32();
		int textureWidth = this.Texture.width;
		int textureHeight = this.Texture.height;
		for (int j = 0; j < height; j++)
		{
			for (int i = 0; i < width; i++)
			{
				Color32 c = pixels[(textureHeight - 1 - (y + j)) * textureWidth + x + i];
				data[offset + j * stride + i] = c.a << 24 | c.r << 16 | c.g << 8 | c.b;
			}
		}
	}

	public int GetWidth() => this.Width;

	public int GetHeight() => this.Height;

	public int GetPixelWidth() => this.Width;

	public int GetPixelHeight() => this.Height;

	public int GetFrameWidth() => this.Width / GuiPainter.uiScale;

	public int GetFrameHeight() => this.Height / GuiPainter.uiScale;
}
