// Stands in for the Unity engine: textures with real pixels, image decoding (StbImageSharp), Graphics and GL (draw nothing).
using System;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }

	public abstract class Texture : Object
	{
		public abstract int width { get; }
		public abstract int height { get; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public float mipMapBias { get; set; }
		public bool isReadable { get; protected set; } = true;
	}

	/// <summary>Pixels are kept row by row from the bottom row up, as Unity keeps them.</summary>
	public sealed class Texture2D : Texture
	{
		public const int PlaceholderSize = 64;
		Color32[] pixels;
		int w, h;
		readonly bool mipChain;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.mipChain = mipChain; Reinitialize(width, height); }
		public override int width => w;
		public override int height => h;
		public int mipmapCount => mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(w, h), 2)) : 1;
		static Texture2D Solid(Color32 c, string name) { Texture2D t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name }; Array.Fill(t.pixels, c); return t; }
		static Texture2D white, black;
		public static Texture2D whiteTexture => white ? white : white = Solid(new Color32(255, 255, 255, 255), "UnityWhite");
		public static Texture2D blackTexture => black ? black : black = Solid(new Color32(0, 0, 0, 255), "UnityBlack");
		/// <summary>The blank, transparent texture that stands where an art file is missing; like an art file that Unity
		/// imports without Read/Write, its pixels are not readable.</summary>
		internal static Texture2D Placeholder(string name) => new Texture2D(PlaceholderSize, PlaceholderSize, TextureFormat.RGBA32, false) { name = name, isReadable = false };
		internal static Texture2D FromFile(string path, string name) { Texture2D t = new Texture2D(2, 2) { name = name }; return t.LoadImage(File.ReadAllBytes(path)) ? t : Placeholder(name); }

		void Reinitialize(int width, int height) { w = Math.Max(1, width); h = Math.Max(1, height); pixels = new Color32[w * h]; }
		int Index(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Repeat) { x = ((x % w) + w) % w; y = ((y % h) + h) % h; }
			else { x = Mathf.Clamp(x, 0, w - 1); y = Mathf.Clamp(y, 0, h - 1); }
			return y * w + x;
		}
		Color GetPixel(int x, int y) => pixels[Index(x, y)];
		public Color GetPixelBilinear(float u, float v)
		{
			Readable();
			float x = u * w - 0.5f, y = v * h - 0.5f; int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y); float fx = x - x0, fy = y - y0;
			return Color.Lerp(Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx), Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx), fy);
		}
		Color32[] Readable() => isReadable ? pixels : throw new UnityException("Texture '" + name + "' is not readable");
		public Color[] GetPixels() { Color32[] pixels = Readable(); Color[] r = new Color[pixels.Length]; for (int i = 0; i < r.Length; i++) r[i] = pixels[i]; return r; }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color32[] pixels = Readable(); Color[] r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = pixels[(y + j) * w + x + i];
			return r;
		}
		public Color32[] GetPixels32() => (Color32[])Readable().Clone();
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color; }
		public void SetPixels(Color[] colors) { for (int i = 0; i < pixels.Length && i < colors.Length; i++) pixels[i] = colors[i]; }
		public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
		{
			for (int j = 0; j < blockHeight; j++) Array.Copy(colors, j * blockWidth, pixels, (y + j) * w + x, blockWidth);
		}
		/// <summary>
		/// Empty, as pixels are read straight from the array and nothing is uploaded; only the
		/// makeNoLongerReadable overload has an effect.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) isReadable = false; }

		/// <summary>Decodes PNG or JPEG data into the texture (resized to the image); false when the data is no image.</summary>
		public bool LoadImage(byte[] data) => LoadImage(data, false);
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			isReadable = !markNonReadable;
			ImageResult img;
			try { img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); } catch (Exception) { return false; }
			if (img == null || img.Width <= 0 || img.Height <= 0) return false;
			Reinitialize(img.Width, img.Height);
			for (int y = 0; y < h; y++)
			{
				int src = (h - 1 - y) * w * 4;
				for (int x = 0; x < w; x++, src += 4) pixels[y * w + x] = new Color32(img.Data[src], img.Data[src + 1], img.Data[src + 2], img.Data[src + 3]);
			}
			return true;
		}
	}

	public static class ImageConversion
	{
		public static bool LoadImage(Texture2D tex, byte[] data) => tex.LoadImage(data, false);
		public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data, markNonReadable);
	}

	public static class Graphics
	{
		/// <summary>
		/// Every DrawTexture overload and DrawMeshNow are empty, so nothing is drawn, unlike Unity.
		/// </summary>
		public static void DrawTexture(Rect screenRect, Texture texture) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
		public static void DrawTexture(Rect screenRect, Texture texture, int leftBorder, int rightBorder, int topBorder, int bottomBorder) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Material mat) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color, Material mat) { }
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
	}

	public static class GL
	{
		public const int LINES = 1;
		static readonly System.Collections.Generic.Stack<Matrix4x4> stack = new System.Collections.Generic.Stack<Matrix4x4>();
		public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;
		public static void PushMatrix() => stack.Push(modelview);
		public static void PopMatrix() { if (stack.Count > 0) modelview = stack.Pop(); }
		/// <summary>
		/// The modelview matrix is left unchanged, unlike Unity, which sets up a pixel-space
		/// projection; Begin, End, Color and Vertex likewise record nothing.
		/// </summary>
		public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex(Vector3 v) { }
	}
}
