/*
 * Draws the animated lobby backdrop: sky gradient, drifting clouds, the scene image and a waving
 * flag mesh. EnsureInitialized loads everything once; if only the scene image loads, DrawScene
 * shows it still, and animationReady is set only when clouds, flag and foreground load as well.
 * Setup copies the foreground image's alpha into part of the scene so the sky and clouds drawn
 * first show through, cuts six cloud shapes from a 3 by 2 sheet, and turns the flag's opaque area
 * into the UV rect of a 64-segment strip mesh whose vertices move on each repaint.
 */
using System;
using System.IO;
using UnityEngine;

public static class LobbyScene
{
	private static Texture2D LoadTexture(string path, bool readable)
	{
		string fullPath = RemoteContent.GetStreamPath(path);
		if (!File.Exists(fullPath))
		{
			return null;
		}
		Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
		// readable true passes markNonReadable false, keeping the pixels on the CPU for the scans
		// in EnsureInitialized, which call Apply(false, true) themselves once done.
		if (!ImageConversion.LoadImage(texture, File.ReadAllBytes(fullPath), !readable))
		{
			global::UnityEngine.Object.Destroy(texture);
			return null;
		}
		texture.filterMode = FilterMode.Bilinear;
		texture.wrapMode = TextureWrapMode.Clamp;
		return texture;
	}

	public static void EnsureInitialized()
	{
		if (initialized)
		{
			return;
		}
		// Set before loading, so failed loads are not retried.
		initialized = true;
		sceneTexture = LoadTexture("lobby-extended-scene.png", true);
		if (sceneTexture == null)
		{
			return;
		}
		cloudTexture = LoadTexture("lobby-animation/clouds.png", true);
		skyTexture = CreateSkyGradient();
		flagTexture = LoadTexture("lobby-animation/flag.png", true);
		Texture2D foreground = LoadTexture("lobby-animation/foreground.png", true);
		// If any of these is missing, animationReady stays false and the scene is drawn unmodified
		// and without animation.
		if (cloudTexture == null || flagTexture == null || foreground == null)
		{
			return;
		}
		ComputeCloudRects();
		Color32[] scenePixels = sceneTexture.GetPixels32();
		Color32[] foregroundPixels = foreground.GetPixels32();
		for (int y = 0; y < sceneTexture.height; y++)
		{
			for (int x = 0; x < sceneTexture.width; x++)
			{
				int foregroundX = x * foreground.width / sceneTexture.width;
				int foregroundY = y * foreground.height / sceneTexture.height;
				int index = y * sceneTexture.width + x;
				Color32 pixel = scenePixels[index];
				// Pixel rows count from the bottom: rows in the bottom 51% stay opaque, and higher
				// rows take the alpha of the foreground pixel at the same relative position,
				// sampled nearest-neighbour.
				pixel.a = ((y < sceneTexture.height * 0.51f) ? byte.MaxValue : foregroundPixels[foregroundY * foreground.width + foregroundX].a);
				scenePixels[index] = pixel;
			}
		}
		sceneTexture.SetPixels32(scenePixels);
		sceneTexture.Apply(false, true);
		// The foreground only supplies alpha and is destroyed once copied.
		global::UnityEngine.Object.Destroy(foreground);
		Color32[] flagPixels = flagTexture.GetPixels32();
		int minX = flagTexture.width;
		int minY = flagTexture.height;
		int maxX = 0;
		int maxY = 0;
		for (int y = 0; y < flagTexture.height; y++)
		{
			for (int x = 0; x < flagTexture.width; x++)
			{
				// Pixels with alpha 9 or more count toward the flag's bounding box, which becomes
				// flagUv for both the mesh and the flat fallback.
				if (flagPixels[y * flagTexture.width + x].a > 8)
				{
					minX = Math.Min(minX, x);
					maxX = Math.Max(maxX, x);
					minY = Math.Min(minY, y);
					maxY = Math.Max(maxY, y);
				}
			}
		}
		flagUv = new Rect((float)minX / (float)flagTexture.width, (float)minY / (float)flagTexture.height, (float)(maxX - minX + 1) / (float)flagTexture.width, (float)(maxY - minY + 1) / (float)flagTexture.height);
		flagTexture.Apply(false, true);
		CreateFlagMesh();
		animationReady = true;
	}

	/// <summary>
	/// Builds a 2x256 vertical gradient: row i uses (1 - i/255) * 1.5 clamped to 1, so rows 0..85
	/// get the lighter second color and higher rows fade to the darker first color by row 255.
	/// </summary>
	private static Texture2D CreateSkyGradient()
	{
		Texture2D texture = new Texture2D(2, 256, TextureFormat.RGBA32, false);
		Color[] pixels = new Color[512];
		for (int i = 0; i < 256; i++)
		{
			float height = 1f - (float)i / 255f;
			Color color = Color.Lerp(new Color(0.005f, 0.36f, 0.93f), new Color(0.035f, 0.68f, 1f), Mathf.Clamp01(height * 1.5f));
			pixels[i * 2] = color;
			pixels[i * 2 + 1] = color;
		}
		texture.SetPixels(pixels);
		texture.Apply(false, true);
		texture.filterMode = FilterMode.Bilinear;
		texture.wrapMode = TextureWrapMode.Clamp;
		return texture;
	}

	/// <summary>
	/// Splits the cloud sheet into three columns and two rows: indices 0..2 use pixel rows height/2
	/// up to height, and 3..5 the rows below. Each cell's box of pixels with alpha above 3 is
	/// padded by 2 px but kept inside the cell; with width 300, cell 1 spans x 100..199.
	/// </summary>
	private static void ComputeCloudRects()
	{
		Color32[] pixels = cloudTexture.GetPixels32();
		int width = cloudTexture.width;
		int height = cloudTexture.height;
		for (int i = 0; i < 6; i++)
		{
			int cellLeft = i % 3 * width / 3;
			int cellRight = (i % 3 + 1) * width / 3;
			int cellTop = (1 - i / 3) * height / 2;
			int cellBottom = (2 - i / 3) * height / 2;
			int minX = cellRight;
			int minY = cellBottom;
			int maxX = cellLeft;
			int maxY = cellTop;
			for (int y = cellTop; y < cellBottom; y++)
			{
				for (int x = cellLeft; x < cellRight; x++)
				{
					if (pixels[y * width + x].a > 3)
					{
						minX = Math.Min(minX, x);
						minY = Math.Min(minY, y);
						maxX = Math.Max(maxX, x);
						maxY = Math.Max(maxY, y);
					}
				}
			}
			minX = Math.Max(cellLeft, minX - 2);
			minY = Math.Max(cellTop, minY - 2);
			maxX = Math.Min(cellRight - 1, maxX + 2);
			maxY = Math.Min(cellBottom - 1, maxY + 2);
			cloudRects[i] = new Rect((float)minX / (float)width, (float)minY / (float)height, (float)(maxX - minX + 1) / (float)width, (float)(maxY - minY + 1) / (float)height);
			// Width over height of the padded box, used to size each cloud from its width;
			// Math.Max keeps the divisor at least 1.
			cloudAspects[i] = (float)(maxX - minX + 1) / (float)Math.Max(1, maxY - minY + 1);
		}
		cloudTexture.Apply(false, true);
	}

	/// <summary>
	/// Moves a cloud at its cloudLayout speed (fraction of scene width per second) and wraps it
	/// over a 1.6-wide loop shifted by -0.3, so offsets stay in [-0.3, 1.3). Cloud 0 at time 1200:
	/// 0.08 + 1.62 = 1.70, wrapped to 0.10, minus 0.3 gives -0.2.
	/// </summary>
	public static float GetCloudOffset(int index, float time)
	{
		float position = cloudLayout[index, 0] + cloudLayout[index, 3] * time;
		return position - (float)Math.Floor((double)(position / 1.6f)) * 1.6f - 0.3f;
	}

	public static float GetLeadCloudOffset(float time)
	{
		return GetCloudOffset(0, time);
	}

	/// <summary>
	/// Vertical flag offset in design units at position t, 0 at the pole and 1 at the tip. The
	/// envelope is 0 at the pole and about 0.98 by t = 0.5, so the pole edge stays still; two
	/// travelling sines give up to 4.2 units, scaled slowly between 0.76 and 1.0 by sway.
	/// </summary>
	public static float GetWaveHeight(float position, float time)
	{
		float envelope = 1f - (float)Math.Exp((double)(-position * 8f));
		float sway = 0.88f + 0.12f * (float)Math.Sin((double)(time * 0.7f));
		return envelope * sway * ((float)Math.Sin(time * 3.8 - position * 6.5) * 3.3f + (float)Math.Sin(time * 2.1 - position * 3.2) * 0.9f);
	}

	/// <summary>
	/// Stretches along x by up to 3.5% of t, with no movement at the pole.
	/// </summary>
	public static float GetWaveX(float position, float time)
	{
		return position + 0.035f * position * (float)Math.Sin((double)(time * 3.1f - position * 5f));
	}

	private static void DrawRegion(Rect area, Texture2D texture, Rect uv)
	{
		Graphics.DrawTexture(area, texture, uv, 0, 0, 0, 0);
	}

	/// <summary>
	/// If neither shader is found, no mesh is built and DrawFlag draws the flat image instead.
	/// </summary>
	private static void CreateFlagMesh()
	{
		Shader shader = Shader.Find("Sprites/Default");
		if (shader == null)
		{
			shader = Shader.Find("Unlit/Transparent");
		}
		if (shader == null)
		{
			return;
		}
		flagMaterial = new Material(shader);
		flagMaterial.mainTexture = flagTexture;
		flagMaterial.hideFlags = HideFlags.HideAndDontSave;
		flagMesh = new Mesh();
		flagMesh.name = "Continuous lobby flag";
		flagMesh.MarkDynamic();
		Vector2[] uvs = new Vector2[flagVertices.Length];
		Color[] colors = new Color[flagVertices.Length];
		// 65 columns of two vertices fill the 130 entries of flagVertices, and 64 quads of two
		// triangles take 384 indices. Even vertices form the top edge (UV yMax), odd ones the
		// bottom (UV y).
		int[] triangles = new int[384];
		for (int i = 0; i <= 64; i++)
		{
			float t = (float)i / 64f;
			uvs[i * 2] = new Vector2(flagUv.x + flagUv.width * t, flagUv.yMax);
			uvs[i * 2 + 1] = new Vector2(flagUv.x + flagUv.width * t, flagUv.y);
			colors[i * 2] = colors[i * 2 + 1] = Color.white;
			if (i != 64)
			{
				int vertex = i * 2;
				int triangle = i * 6;
				triangles[triangle] = vertex;
				triangles[triangle + 1] = vertex + 1;
				triangles[triangle + 2] = vertex + 2;
				triangles[triangle + 3] = vertex + 2;
				triangles[triangle + 4] = vertex + 1;
				triangles[triangle + 5] = vertex + 3;
			}
		}
		// Vertices are assigned before triangles because the mesh rejects indices beyond its
		// vertex count; the positions are still zero here, and DrawFlag sets the real ones.
		flagMesh.vertices = flagVertices;
		flagMesh.uv = uvs;
		flagMesh.colors = colors;
		flagMesh.triangles = triangles;
	}

	private static void DrawFlag(float x, float y, float scale, float time)
	{
		if (flagMesh == null || flagMaterial == null)
		{
			DrawRegion(new Rect(x, y, 53f * scale, 32f * scale), flagTexture, flagUv);
			return;
		}
		// The mesh is drawn only during Repaint; other GUI events return without drawing.
		if (Event.current != null && Event.current.type != EventType.Repaint)
		{
			return;
		}
		for (int i = 0; i <= 64; i++)
		{
			float t = (float)i / 64f;
			float pointX = x + 53f * scale * GetWaveX(t, time);
			float pointY = y + GetWaveHeight(t, time) * scale;
			float envelope = 1f - (float)Math.Exp((double)(-t * 8f));
			// The cloth height swells by up to 5.5% under the same envelope, phase-shifted by 1
			// radian against the vertical wave.
			float height = 32f * (1f + 0.055f * envelope * (float)Math.Sin(time * 3.8 - t * 6.5 + 1.0)) * scale;
			flagVertices[i * 2] = new Vector3(pointX, pointY, 0f);
			flagVertices[i * 2 + 1] = new Vector3(pointX, pointY + height, 0f);
		}
		flagMesh.vertices = flagVertices;
		flagMesh.RecalculateBounds();
		GL.PushMatrix();
		try
		{
			// A pixel matrix with top at 0 matches GUI coordinates, where y grows downward, and
			// GUI.matrix applies any GUI transform; Push and PopMatrix keep the GL state unchanged
			// for later GUI drawing.
			GL.LoadPixelMatrix(0f, (float)Screen.width, (float)Screen.height, 0f);
			GL.modelview = Matrix4x4.identity;
			if (flagMaterial.SetPass(0))
			{
				Graphics.DrawMeshNow(flagMesh, GUI.matrix);
			}
		}
		finally
		{
			GL.PopMatrix();
		}
	}

	public static void DrawScene(Rect area, int offsetX, int offsetY, int scale)
	{
		EnsureInitialized();
		if (sceneTexture == null)
		{
			return;
		}
		// Keeps the texture's aspect at area width and places the image so 74% of its height sits
		// above a horizon at 79% of area's height; offsets are added before multiplying by scale.
		float sceneHeight = area.width * (float)sceneTexture.height / (float)sceneTexture.width;
		float horizon = area.y + area.height * 0.79f;
		Rect rect = new Rect(((float)area.x + (float)offsetX) * (float)scale, (horizon - sceneHeight * 0.74f + (float)offsetY) * (float)scale, area.width * (float)scale, sceneHeight * (float)scale);
		float time = Time.unscaledTime;
		if (animationReady)
		{
			// The sky is 30% larger than the scene and centred on it, so it shows wherever the
			// scene is transparent.
			DrawRegion(new Rect(rect.x - rect.width * 0.15f, rect.y - rect.height * 0.15f, rect.width * 1.3f, rect.height * 1.3f), skyTexture, new Rect(0f, 0f, 1f, 1f));
			for (int i = 0; i < cloudLayout.GetLength(0); i++)
			{
				// Ten layout rows share six shapes; rows 6..9 reuse shapes 0..3.
				int cloud = i % 6;
				float cloudWidth = rect.width * cloudLayout[i, 2];
				DrawRegion(new Rect(rect.x + rect.width * GetCloudOffset(i, time), rect.y + rect.height * cloudLayout[i, 1], cloudWidth, cloudWidth / cloudAspects[cloud]), cloudTexture, cloudRects[cloud]);
			}
		}
		DrawRegion(rect, sceneTexture, new Rect(0f, 0f, 1f, 1f));
		if (!animationReady)
		{
			return;
		}
		// The flag is anchored at pixel (761, 365) of a 1536-wide reference, and the screen size
		// of one reference pixel also serves as the flag's scale.
		float pixel = rect.width / 1536f;
		float flagX = rect.x + 761f * pixel;
		float flagY = rect.y + 365f * pixel;
		DrawFlag(flagX, flagY, pixel, time);
	}

	private static Texture2D sceneTexture;

	private static Texture2D skyTexture;

	private static Texture2D flagTexture;

	private static Texture2D cloudTexture;

	private static Rect flagUv;

	private const int FlagSegments = 64;

	private static Mesh flagMesh;

	private static Material flagMaterial;

	private static bool initialized;

	private static bool animationReady;

	private static readonly Rect[] cloudRects = new Rect[6];

	private static readonly float[] cloudAspects = new float[6];

	private static readonly float[,] cloudLayout = new float[,]
	{
		{ 0.08f, 0.01f, 0.28f, 0.00135f },
		{ 0.65f, 0.04f, 0.25f, 0.00115f },
		{ 1.19f, 0.07f, 0.2f, 0.001f },
		{ 0.38f, 0.18f, 0.23f, 0.00095f },
		{ 0.94f, 0.2f, 0.27f, 0.00105f },
		{ 0.04f, 0.29f, 0.2f, 0.00075f },
		{ 0.62f, 0.31f, 0.22f, 0.00068f },
		{ 1.28f, 0.28f, 0.16f, 0.00062f },
		{ 0.28f, 0.39f, 0.14f, 0.00045f },
		{ 1.02f, 0.38f, 0.16f, 0.0005f }
	};

	private static readonly Vector3[] flagVertices = new Vector3[130];
}
