/*
 * Resolves UI textures by path and caches them by normalized path. It tries AssetLoader first
 * (remote content, then Resources); otherwise it decodes image bytes kept in Storage under a
 * SHA-256 key derived from each candidate path. LoadTextureHandle wraps the result in Texture2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class UiTextures
{
	private static readonly Dictionary<string, Texture2D> ObjectTextures = new Dictionary<string, Texture2D>();
	/// <summary>
	/// Backslashes become slashes, and a leading slash and a .png suffix are removed before
	/// hashing. The key is "ui_" plus 64 hex characters.
	/// </summary>
	public static string ComputeTextureKey(string path) { string key = AssetPathMapper.ResolvePrimaryPath(path ?? string.Empty).Replace('\\', '/').TrimStart('/'); if (key.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) key = key.Substring(0, key.Length - 4); using (var sha = SHA256.Create()) { byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key)); StringBuilder builder = new StringBuilder("ui_", 3 + 64); for (int i = 0; i < hash.Length; i++) builder.Append(hash[i].ToString("x2")); return builder.ToString(); } }
	/// <summary>
	/// Misses are not cached, so a texture whose remote group is still downloading is looked up
	/// again on the next call; LoadImage resizes the 2x2 placeholder, which is destroyed if
	/// decoding fails.
	/// </summary>
	public static Texture2D LoadTexture(string path) { if (string.IsNullOrEmpty(path)) return null; path = AssetPathMapper.NormalizePath(path); Texture2D texture; if (ObjectTextures.TryGetValue(path, out texture)) return texture; texture = AssetLoader.Load<Texture2D>(path); if (texture != null) { ObjectTextures[path] = texture; return texture; } sbyte[] data = null; foreach (string candidate in AssetPathMapper.ResolveCandidatePaths(path)) { data = Storage.LoadData(ComputeTextureKey(candidate)); if (data != null && data.Length > 0) break; } if (data == null || data.Length == 0) return null; texture = new Texture2D(2, 2, TextureFormat.RGBA32, false); if (!ImageConversion.LoadImage(texture, SByteConversion.ToBytes(data), false)) { UnityEngine.Object.Destroy(texture); return null; } texture.name = path; texture.wrapMode = TextureWrapMode.Clamp; ObjectTextures[path] = texture; return texture; }
	public static Texture2 LoadTextureHandle(string path) { Texture2D texture = LoadTexture(path); return texture == null ? null : Texture2.FromTexture(texture); }
}
