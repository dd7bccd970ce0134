/*
 * Draws the top-bar currency widgets and icons with immediate-mode GUI from PNG files read off
 * disk, loading them once on first draw. EnsureLoaded fills the shared static textures, icon UV
 * rects and amount style that DrawIcon and DrawCurrencyPill read, so both call it before using
 * them. The pill background is resampled to its exact on-screen pixel size and lightly sharpened
 * by GetSharpenedPanel, which keeps results in a small cache keyed by kind and size. Amounts are
 * shortened by FormatCompact before being fitted into the pill's text area.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class CurrencyUi
{
   /// <summary>
   /// Used only for the grouped whole-number form in FormatCompact; suffixed forms use the
   /// invariant culture.
   /// </summary>
   private static readonly CultureInfo NumberCulture = CultureInfo.GetCultureInfo("vi-VN");
   /// <summary>
   /// Keys are "kind:width:height"; the cache is emptied wholesale once it holds more than 12
   /// entries.
   /// </summary>
   private static readonly Dictionary<string, Texture2D> PanelCache = new Dictionary<string, Texture2D>();
   /// <summary>
   /// UV rects filled by EnsureLoaded: index 0 for the coin in the left half of the icon sheet, 1
   /// for the gem in the right half.
   /// </summary>
   private static readonly Rect[] IconRects = new Rect[2];

   private static Texture2D topBarTexture, iconsTexture, goldPanelTexture, diamondPanelTexture;
   private static GUIStyle amountStyle;
   private static bool loaded;

   /// <summary>
   /// Returns null when the file is missing or fails to decode. keepReadable keeps the CPU pixel
   /// copy, which EnsureLoaded needs in order to scan the icon sheet.
   /// </summary>
   private static Texture2D LoadTexture(string fileName, bool keepReadable)
   {
      string path = RemoteContent.GetStreamPath("currency-ui/" + fileName);
      if (!File.Exists(path)) {
         return null;
      }
      Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
      if (!texture.LoadImage(File.ReadAllBytes(path), !keepReadable)) {
         Object.Destroy(texture);
         return null;
      }
      texture.filterMode = FilterMode.Bilinear;
      texture.wrapMode = TextureWrapMode.Clamp;
      return texture;
   }

   private static void EnsureLoaded()
   {
      if (loaded) {
         return;
      }
      // Set before loading so missing or broken files are not retried on every GUI call; the
      // textures stay null and the draw methods fall back or return false.
      loaded = true;
      topBarTexture = LoadTexture("top-bar.png", false);
      iconsTexture = LoadTexture("icons.png", true);
      goldPanelTexture = LoadPanelTexture("gold-panel.png");
      diamondPanelTexture = LoadPanelTexture("diamond-panel.png");
      if (iconsTexture != null) {
         Color32[] pixels = iconsTexture.GetPixels32();
         int width = iconsTexture.width, height = iconsTexture.height;
         // Finds each icon's opaque bounding box (alpha above 8) within its half of the sheet.
         // GetPixels32 rows start at the bottom, matching UV space, so minY/height is already a
         // bottom-origin UV. Example: a 512-wide sheet gives the gem columns 256 to 511.
         for (int icon = 0; icon < 2; icon++) {
            int left = (icon * width) / 2, right = ((icon + 1) * width) / 2, minX = right, maxX = left, minY = height, maxY = 0;
            for (int y = 0; y < height; y++) {
               for (int x = left; x < right; x++) {
                  if (pixels[y * width + x].a > 8) {
                     minX = Mathf.Min(minX, x);
                     maxX = Mathf.Max(maxX, x);
                     minY = Mathf.Min(minY, y);
                     maxY = Mathf.Max(maxY, y);
                  }
               }
            }
            IconRects[icon] = new Rect((float)minX / width, (float)minY / height, (maxX - minX + 1f) / width, (maxY - minY + 1f) / height);
         }
         // Uploads the texture and drops the CPU copy now that the scan is done.
         iconsTexture.Apply(false, true);
      }
      Font font = FontManager.GetUiFont(false);
      amountStyle = new GUIStyle {
         font = font,
         fontStyle = FontStyle.Normal,
         alignment = TextAnchor.MiddleRight,
         normal = { textColor = new Color(0.97f, 0.95f, 0.9f) },
         padding = new RectOffset(),
         margin = new RectOffset(),
         clipping = TextClipping.Clip,
      };
   }

   /// <summary>
   /// Unlike LoadTexture, keeps the texture readable, because GetSharpenedPanel samples it with
   /// GetPixelBilinear.
   /// </summary>
   private static Texture2D LoadPanelTexture(string fileName)
   {
      string path = RemoteContent.GetStreamPath("currency-ui/" + fileName);
      if (!File.Exists(path)) {
         return null;
      }
      Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
      if (!texture.LoadImage(File.ReadAllBytes(path))) {
         Object.Destroy(texture);
         return null;
      }
      texture.Apply(false, false);
      texture.filterMode = FilterMode.Bilinear;
      texture.wrapMode = TextureWrapMode.Clamp;
      return texture;
   }

   /// <summary>
   /// Builds a width×height copy of the source: each output pixel averages a 4×4 grid of bilinear
   /// samples, then a band in the left third gets an unsharp-mask boost. Sizes below 2 are raised
   /// to 2.
   /// </summary>
   private static Texture2D GetSharpenedPanel(Texture2D source, int kind, int width, int height)
   {
      width = Mathf.Max(2, width);
      height = Mathf.Max(2, height);
      string key = kind + ":" + width + ":" + height;
      if (PanelCache.TryGetValue(key, out Texture2D result)) {
         return result;
      }
      Color[] sampled = new Color[width * height];
      for (int y = 0; y < height; y++) {
         for (int x = 0; x < width; x++) {
            Color sum = Color.clear;
            for (int sy = 0; sy < 4; sy++) {
               for (int sx = 0; sx < 4; sx++) {
                  sum += source.GetPixelBilinear((x + (sx + 0.5f) / 4f) / width, (y + (sy + 0.5f) / 4f) / height);
               }
            }
            sampled[y * width + x] = sum / 16f;
         }
      }

      // Sharpening reads only from sampled, so each boost uses unmodified neighbours. Only x from
      // 5.5% to under 34% of the width and y between 12% and 88% of the height are touched, never
      // within 2 pixels of the edge; e.g. width 100 gives columns 6 to 33.
      Color[] sharpened = (Color[])sampled.Clone();
      for (int y = 2; y < height - 2; y++) {
         for (int x = 2; x < width * 0.34f; x++) {
            if (x >= width * 0.055f && y >= height * 0.12f && y <= height * 0.88f) {
               int index = y * width + x;
               Color center = sampled[index];
               Color average = (sampled[index - 1] + sampled[index + 1] + sampled[index - width] + sampled[index + width]) / 4f;
               // Pushes the pixel away from the mean of its four neighbours by 72%; RGB is clamped
               // to 0..1 and alpha is left as it was.
               Color boosted = center + (center - average) * 0.72f;
               boosted.r = Mathf.Clamp01(boosted.r);
               boosted.g = Mathf.Clamp01(boosted.g);
               boosted.b = Mathf.Clamp01(boosted.b);
               boosted.a = center.a;
               sharpened[index] = boosted;
            }
         }
      }

      result = new Texture2D(width, height, TextureFormat.RGBA32, false);
      result.SetPixels(sharpened);
      result.Apply(false, true);
      // Point filtering because the texture is drawn at its own pixel size.
      result.filterMode = FilterMode.Point;
      result.wrapMode = TextureWrapMode.Clamp;
      // Destroys every cached texture, including ones returned earlier, so callers must draw the
      // result right away rather than keep it.
      if (PanelCache.Count > 12) {
         foreach (Texture2D cached in PanelCache.Values) {
            Object.Destroy(cached);
         }
         PanelCache.Clear();
      }
      PanelCache[key] = result;
      return result;
   }

   /// <summary>
   /// Below 100,000 returns the full number with grouping; at or above it, divides by 1,000,
   /// 1,000,000 or 1,000,000,000 and truncates toward zero to one decimal, dropping a trailing .0.
   /// Example: 1,234,567 / 1,000,000 = 1.234567, ×10 truncated = 12, /10 gives "1.2M"; 150,000
   /// gives "150K"; -2,500,000 gives "-2.5M". Working in decimal keeps the magnitude of
   /// long.MinValue from overflowing.
   /// </summary>
   public static string FormatCompact(long value, bool extended)
   {
      decimal magnitude = decimal.Abs(value), divisor = decimal.One;
      string suffix = "";
      if (magnitude >= 1000000000) {
         divisor = 1000000000;
         suffix = "B";
      } else if (magnitude >= 1000000) {
         divisor = 1000000;
         suffix = "M";
      } else if (magnitude >= 100000) {
         divisor = 1000;
         suffix = "K";
      }
      return divisor == decimal.One ? value.ToString("N0", NumberCulture) : (decimal.Truncate((value / divisor) * 10) / 10).ToString("0.#", CultureInfo.InvariantCulture) + suffix;
   }
   public static string FormatShort(long value) => FormatCompact(value, false);
   /// <summary>
   /// Converts a pixel rect measured from the top-left of the 2172×724 top-bar image into a
   /// bottom-origin UV rect. Example: y 253 and height 218 give v = 1 - 471/724.
   /// </summary>
   private static Rect TopBarUv(float x, float y, float width, float height) => new Rect(x / 2172f, 1f - (y + height) / 724f, width / 2172f, height / 724f);

   /// <summary>
   /// Tries ButtonSkin first; otherwise draws "coin" or "gem" from the icon sheet, or one of four
   /// fixed 197×218 cells of the top bar. Returns false for unknown names or missing textures, so
   /// the caller can draw something else.
   /// </summary>
   public static bool DrawIcon(string name, Rect rect, bool highlighted)
   {
      if (ButtonSkin.DrawButton(name, rect, highlighted)) {
         return true;
      }
      EnsureLoaded();
      Color oldColor = GUI.color;
      try {
         if (highlighted) {
            GUI.color = oldColor * new Color(0.8f, 0.95f, 1f, 1f);
         }
         if (name == "coin" || name == "gem") {
            if (iconsTexture == null) {
               return false;
            }
            Rect uv = IconRects[name == "coin" ? 0 : 1];
            // Keeps the icon's pixel aspect ratio and fits it centred inside rect, limited by
            // whichever side is tighter.
            float aspect = uv.width * iconsTexture.width / (uv.height * iconsTexture.height);
            float drawWidth = Mathf.Min(rect.width, rect.height * aspect), drawHeight = drawWidth / aspect;
            GUI.DrawTextureWithTexCoords(new Rect(rect.center.x - drawWidth / 2f, rect.center.y - drawHeight / 2f, drawWidth, drawHeight), iconsTexture, uv, true);
            return true;
         }
         if (topBarTexture == null) {
            return false;
         }
         float left = name switch {
            "mail" => 1358f,
            "menu" => 1555f,
            "zoom-toggle" => 1752f,
            "settings" => 1949f,
            _ => -1f,
         };
         if (left < 0f) {
            return false;
         }
         GUI.DrawTextureWithTexCoords(rect, topBarTexture, TopBarUv(left, 253f, 197f, 218f), true);
         return true;
      } finally {
         // Runs on every return path, including the early ones, so the highlight tint never leaks
         // to later drawing.
         GUI.color = oldColor;
      }
   }

   /// <summary>
   /// kind 0 draws the gold panel and any other value the diamond one; without the panel file, the
   /// matching slice of the top bar is used instead.
   /// </summary>
   public static void DrawCurrencyPill(Rect rect, int kind, long amount)
   {
      EnsureLoaded();
      Color oldColor = GUI.color;
      try {
         GUI.color = Color.white;
         // Whole-pixel bounds so the sharpened texture maps one texel to one screen pixel.
         rect = new Rect(Mathf.Round(rect.x), Mathf.Round(rect.y), Mathf.Round(rect.width), Mathf.Round(rect.height));
         Texture2D panel = kind == 0 ? goldPanelTexture : diamondPanelTexture;
         if (panel != null) {
            GUI.DrawTexture(rect, GetSharpenedPanel(panel, kind, Mathf.RoundToInt(rect.width), Mathf.RoundToInt(rect.height)), ScaleMode.StretchToFill, true);
         } else if (topBarTexture != null) {
            GUI.DrawTextureWithTexCoords(rect, topBarTexture, kind == 0 ? TopBarUv(23f, 253f, 684f, 218f) : TopBarUv(708f, 253f, 649f, 218f), true);
         }
         string text = FormatShort(amount);
         // Layout is relative to a pill 38 pixels tall; e.g. height 57 gives scale 1.5 and a
         // starting font size of 18.
         float scale = rect.height / 38f;
         Rect textRect = new Rect(Mathf.Round(rect.x + rect.width * 0.34f), Mathf.Round(rect.y + 3f * scale), Mathf.Round(rect.width * 0.58f), Mathf.Round(rect.height - 6f * scale));
         int fontSize = 12;
         amountStyle.fontSize = Mathf.Max(8, Mathf.RoundToInt(fontSize * scale));
         // Shrinks the base size at most twice, from 12 down to 10; text that still does not fit
         // is cut by the style's clipping. The scaled size never drops below 8.
         while (fontSize > 10 && amountStyle.CalcSize(new GUIContent(text)).x > textRect.width) {
            fontSize--;
            amountStyle.fontSize = Mathf.Max(8, Mathf.RoundToInt(fontSize * scale));
         }
         GUI.Label(textRect, text, amountStyle);
      } finally {
         GUI.color = oldColor;
      }
   }
}
