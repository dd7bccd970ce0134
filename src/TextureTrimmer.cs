/*
 * Copies a texture region and makes its white background, as reached from the corners,
 * transparent, then caches the result. TrimBorder scales the region by uiScale, reads its pixels,
 * flood-fills near-white pixels from the four corners and builds a new RGBA texture. IsNearWhite
 * decides which pixels count. Results are cached by source and region, including null for regions
 * that cannot be trimmed, and the oldest entry is evicted once there are more than 256.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class TextureTrimmer {
	public static Texture2 TrimBorder(Texture2 source, int tileX = 0, int tileY = 0, int tileWidth = 0, int tileHeight = 0) {
		if (source == null || source.Texture == null) return null;
		Texture2D tsource = source.Texture;
		int i = GuiPainter.uiScale;
		int x = tileX * i;
		int y = tileY * i;
		// A tile size of zero means the whole texture. Tile values are in unscaled units and are
		// multiplied by uiScale.
		int w = (tileWidth > 0) ? (tileWidth * i) : tsource.width;
		int h = (tileHeight > 0) ? (tileHeight * i) : tsource.height;
		string key = tsource.GetInstanceID().ToString() + ":" + x + ":" + y + ":" + w + ":" + h;
		Texture2 cached;
		if (Cache.TryGetValue(key, out cached)) return cached;
		cached = null;
		try {
			if (w > 1 && h > 1 && x >= 0 && y >= 0 && x + w <= tsource.width && y + h <= tsource.height) {
				// GetPixels counts rows from the bottom, so the top-based y is flipped. An
				// unreadable texture raises UnityException here, which leaves the result null.
				Color[] pixels = tsource.GetPixels(x, tsource.height - y - h, w, h);
				// Trimming starts only when all four corners are near-white; otherwise null is
				// cached.
				if (IsNearWhite(pixels[0]) && IsNearWhite(pixels[w - 1]) && IsNearWhite(pixels[(h - 1) * w]) && IsNearWhite(pixels[w * h - 1])) {
					Queue<int> queue = new Queue<int>();
					bool[] seen = new bool[w * h];
					queue.Enqueue(0);
					queue.Enqueue(w - 1);
					queue.Enqueue((h - 1) * w);
					queue.Enqueue(w * h - 1);
					// Breadth-first fill over 4-connected neighbours. Non-white pixels are marked
					// seen but stop the spread, so white areas enclosed by the artwork stay
					// opaque.
					while (queue.Count > 0) {
						int idx = queue.Dequeue();
						if (seen[idx]) continue;
						seen[idx] = true;
						if (!IsNearWhite(pixels[idx])) continue;
						pixels[idx].a = 0;
						int col = idx % w;
						if (col > 0) queue.Enqueue(idx - 1);
						if (col < w - 1) queue.Enqueue(idx + 1);
						if (idx >= w) queue.Enqueue(idx - w);
						if (idx < w * (h - 1)) queue.Enqueue(idx + w);
					}
					Texture2D result = new Texture2D(w, h, TextureFormat.RGBA32, false);
					result.filterMode = tsource.filterMode;
					result.wrapMode = TextureWrapMode.Clamp;
					result.SetPixels(pixels);
					result.Apply();
					cached = Texture2.FromTexture(result);
				}
			}
		} catch (UnityException) {
		}
		// Null results are cached too, so a failed region is not read again on each call.
		Cache[key] = cached;
		CacheOrder.Enqueue(key);
		// Keys are queued only on a miss, so the queue holds insertion order and eviction destroys
		// the oldest trimmed texture.
		if (CacheOrder.Count > 256) {
			string oldKey = CacheOrder.Dequeue();
			Texture2 oldValue;
			if (Cache.TryGetValue(oldKey, out oldValue)) {
				Cache.Remove(oldKey);
				if (oldValue != null) {
					UnityEngine.Object.Destroy(oldValue.Texture);
				}
			}
		}
		return cached;
	}
	private static bool IsNearWhite(Color color) {
		// Near-white means almost opaque, every channel above 0.94 and a spread between channels
		// below 0.025. For example, (0.96, 0.95, 0.97) passes, while a pale tint like (1, 0.95,
		// 0.90) does not.
		return color.a > 0.98f && color.r > 0.94f && color.g > 0.94f && color.b > 0.94f && Mathf.Max(color.r, Mathf.Max(color.g, color.b)) - Mathf.Min(color.r, Mathf.Min(color.g, color.b)) < 0.025f;
	}

	private static readonly Dictionary<string, Texture2> Cache = new Dictionary<string, Texture2>();
	private static readonly Queue<string> CacheOrder = new Queue<string>();
}
