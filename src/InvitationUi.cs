/*
 * Draws the invitation-card interface with Unity's immediate-mode GUI, using textures that are
 * loaded from resources or, failing that, generated procedurally. GetInvitationTexture is the
 * single entry point for textures and caches them by name. DrawPanel nine-slices those textures
 * into resizable frames, and buttons, input fields, chips and cards are built on those frames.
 * Label styles come from GetLabelStyle, cached by size, flags and colour, so draw calls can
 * request a style every frame without building a new one after the first request. GetCardHeight
 * repeats the layout arithmetic of the full DrawInvitationCard so a caller can size a card before
 * drawing it, which means the two must change together.
 */
using System.Collections.Generic;
using UnityEngine;
public static class InvitationUi {
    /// <summary>
    /// Looks in the cache first, then for a resource under res/gui/invitations, then falls back to
    /// the procedural generator, so a missing asset still yields a texture. Filter and wrap modes
    /// are set on every new texture before it is cached; clamping keeps bilinear samples at the
    /// borders from wrapping to the opposite side.
    /// </summary>
    public static Texture2D GetInvitationTexture(string name) {
        Texture2D texture;
        if (TextureCache.TryGetValue(name, out texture)) {
            return texture;
        }
        texture = AssetLoader.Load<Texture2D>("res/gui/invitations/" + name);
        if (texture == null) {
            texture = GenerateInvitationTexture(name);
        }
        texture.filterMode = FilterMode.Bilinear;
        texture.wrapMode = TextureWrapMode.Clamp;
        TextureCache[name] = texture;
        return texture;
    }
    /// <summary>
    /// Builds a 256x128 frame from a signed distance to a rectangle centred on the image: negative
    /// inside, zero on the outline, positive outside. The names star and heart go to the icon
    /// generator instead. Card, dialog and avatar get a gold rim, primary gets a blue rim and blue
    /// fill, and any other name gets the default blue-grey look.
    /// </summary>
    public static Texture2D GenerateInvitationTexture(string name) {
        if (name == "star" || name == "heart") {
            return GenerateIconTexture(name);
        }

        Texture2D texture = new Texture2D(256, 128, TextureFormat.RGBA32, false);
        texture.name = "invitation-" + name;
        bool primary = name == "primary";
        bool cardLevel = name == "card" || name == "dialog" || name == "avatar";
        // The avatar bezel keeps only the rim ring: its interior alpha follows the edge term, and
        // pixels more than 2 units inside are cleared further down.
        bool bezel = name == "avatar";
        Color rim = cardLevel ? new Color(1f, 0.88f, 0.58f) : primary ? new Color(0.35f, 0.79f, 1f) : new Color(0.4f, 0.57f, 0.75f);
        Color[] pixels = new Color[256 * 128];
        for (int y = 0; y < 128; y++) {
            for (int x = 0; x < 256; x++) {
                float dx = Mathf.Abs(x - 127.5f);
                float dy = Mathf.Abs(y - 63.5f);
                float distance;
                // Avatar counts as card-level for its gold rim but falls through to the rounded
                // shape. In the chamfer term the half-size is 121x57, and the diagonal cuts off
                // each corner: at dx=121, dy=57 it gives (178-172)*0.707, about 4.2, so that
                // corner point lies outside.
                if (cardLevel && name != "avatar") {
                    // Card and dialog panels use straight, chamfered corners.
                    distance = Mathf.Max(Mathf.Max(dx - 121f, dy - 57f), (dx + dy - 172f) * 0.70710677f);
                } else {
                    // cornerX and cornerY measure how far the pixel lies past the box shrunk by
                    // the radius. The length of their positive parts plus the largest negative
                    // part, minus 12, is the distance to an outline with 12-unit corner radii and
                    // the same 121x57 half-size.
                    float uniformRoundRadius = 12f;
                    float cornerX = dx - (121f - uniformRoundRadius);
                    float cornerY = dy - (57f - uniformRoundRadius);
                    distance = Mathf.Sqrt(Mathf.Max(0f, cornerX) * Mathf.Max(0f, cornerX) + Mathf.Max(0f, cornerY) * Mathf.Max(0f, cornerY)) + Mathf.Min(Mathf.Max(cornerX, cornerY), 0f) - uniformRoundRadius;
                }
                // The gradient runs by row over y/128; SetPixels stores row 0 at the bottom, so
                // the second colour ends up at the top of the texture.
                Color fill = primary ? Color.Lerp(new Color(0.025f, 0.22f, 0.51f), new Color(0.075f, 0.48f, 0.86f), y / 128f) : Color.Lerp(new Color(0.055f, 0.095f, 0.15f), new Color(0.12f, 0.19f, 0.28f), y / 128f);
                // Edge is 1 when the distance is within 0.3 of -0.2 and reaches 0 at 1.3 away. For
                // example, distance -1 gives 1 - (0.8 - 0.3) = 0.5, a half-blended rim.
                float edge = 1f - Mathf.Clamp01(Mathf.Abs(distance + 0.2f) - 0.3f);
                // Soft exterior shadow falloff.
                float shadow = Mathf.Exp(-Mathf.Abs(distance) * 0.65f) * 0.24f;
                Color pixel = Color.Lerp(fill, rim, edge);
                // Everything on or outside the outline takes the rim colour, and only its alpha
                // (edge plus shadow) fades it out. The shadow adds 0.24 alpha at distance 0 and
                // about 0.034 at distance 3.
                if (distance >= 0f) {
                    pixel = rim;
                }
                // Alpha encodes shape: solid button (visible rim accent) with a soft
                // falloff into the outer corners; the fill stays flat.
                pixel.a = distance < 0f ? (bezel ? edge : 0.98f) : Mathf.Clamp01(edge + shadow);
                if (distance < -2f && bezel) {
                    pixel = Color.clear;
                }
                pixels[y * 256 + x] = pixel;
            }
        }
        texture.SetPixels(pixels);
        // Uploads the pixels without generating mipmaps, which matches a texture created with
        // none, and leaves the texture readable.
        texture.Apply(false, false);
        return texture;
    }
    /// <summary>
    /// Draws a 64x64 antialiased star or heart. Each pixel is tested at a 4x4 grid of sample points
    /// and gains one sixteenth (0.0625) alpha for each sample inside the shape. Sample coordinates
    /// are centred and divided by 27.52, so the grid spans about -1.16 to 1.16 and both shapes fit.
    /// Any name other than heart draws the star.
    /// </summary>
    private static Texture2D GenerateIconTexture(string name) {
        Texture2D texture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
        Color[] pixels = new Color[64 * 64];
        // The star has ten vertices, starting straight up at pi/2 and stepping 36 degrees. They
        // alternate between outer radius 0.95 and inner radius 0.44, which gives five points.
        Vector2[] starPoints = new Vector2[10];
        for (int i = 0; i < 10; i++) {
            float angle = 1.5707964f + i * 3.1415927f / 5f;
            float radius = i % 2 == 0 ? 0.95f : 0.44f;
            starPoints[i] = new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
        }
        for (int y = 0; y < 64; y++) {
            for (int x = 0; x < 64; x++) {
                float coverage = 0f;
                for (int sampleY = 0; sampleY < 4; sampleY++) {
                    for (int sampleX = 0; sampleX < 4; sampleX++) {
                        float px = (x + (sampleX + 0.5f) / 4f - 32f) / 27.52f;
                        float py = (y + (sampleY + 0.5f) / 4f - 32f) / 27.52f;
                        bool inside;
                        // The heart is the implicit curve (x²+y²-0.7)³ - x²y³ < 0, with its lobes
                        // toward positive py, which is the top of the texture since rows are
                        // stored bottom-up.
                        if (name == "heart") {
                            float heart = px * px + py * py - 0.7f;
                            inside = heart * heart * heart - px * px * py * py * py < 0f;
                        } else {
                            // Uses an even-odd ray cast: each polygon edge that straddles the
                            // sample's row and crosses to its right flips inside. previous starts
                            // at 9 so that the closing edge from vertex 9 to vertex 0 is included.
                            inside = false;
                            int current = 0;
                            for (int previous = 9; current < 10; previous = current++) {
                                if (starPoints[current].y > py != starPoints[previous].y > py && px < (starPoints[previous].x - starPoints[current].x) * (py - starPoints[current].y) / (starPoints[previous].y - starPoints[current].y) + starPoints[current].x) {
                                    inside = !inside;
                                }
                            }
                        }
                        if (inside) {
                            coverage += 0.0625f;
                        }
                    }
                }
                // Colour depends only on the row: the star runs from orange to pale yellow,
                // anything else from red to pink. Coverage alone carries the shape through alpha.
                Color pixel = name == "star" ? Color.Lerp(new Color(1f, 0.62f, 0.13f), new Color(1f, 0.95f, 0.57f), y / 64f) : Color.Lerp(new Color(0.82f, 0.19f, 0.2f), new Color(1f, 0.59f, 0.49f), y / 64f);
                pixel.a = coverage;
                pixels[y * 64 + x] = pixel;
            }
        }
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }
    /// <summary>
    /// ScaleToFit keeps the texture's aspect ratio inside rect, and alpha blending is on.
    /// </summary>
    public static void DrawInvitationTexture(string name, Rect rect) {
        GUI.DrawTexture(rect, GetInvitationTexture(name), ScaleMode.ScaleToFit, true);
    }
    /// <summary>
    /// Draws a nine-slice panel: the texture's 20-pixel source border maps to a destination border
    /// of 14*scale, capped at half the smaller side of rect so opposite corners never overlap.
    /// Edges and centre stretch to fill the rest. At scale 1 on a 100x40 rect the border is 14 and
    /// the centre piece is 72x12.
    /// </summary>
    public static void DrawPanel(Rect rect, string textureName = "surface", float scale = 1f) {
        Texture2D texture = GetInvitationTexture(textureName);
        float border = Mathf.Min(14f * scale, Mathf.Min(rect.width, rect.height) / 2f);
        float sourceBorder = 20f;
        for (int row = 0; row < 3; row++) {
            for (int column = 0; column < 3; column++) {
                float left = column == 0 ? rect.x : (column == 1 ? rect.x + border : rect.xMax - border);
                float right = column == 0 ? rect.x + border : (column == 1 ? rect.xMax - border : rect.xMax);
                float top = row == 0 ? rect.y : (row == 1 ? rect.y + border : rect.yMax - border);
                float bottom = row == 0 ? rect.y + border : (row == 1 ? rect.yMax - border : rect.yMax);
                // u and v are texture pixels measured from the top. The UV rect flips v with 1 -
                // v1/height because texture coordinates grow upward. On a 128-high texture, row 0
                // (v 0 to 20) samples from 0.84375 to 1.
                float u0 = column == 0 ? 0f : (column == 1 ? sourceBorder : texture.width - sourceBorder);
                float u1 = column == 0 ? sourceBorder : (column == 1 ? texture.width - sourceBorder : texture.width);
                float v0 = row == 0 ? 0f : (row == 1 ? sourceBorder : texture.height - sourceBorder);
                float v1 = row == 0 ? sourceBorder : (row == 1 ? texture.height - sourceBorder : texture.height);
                // Snap shared grid lines in GUI space so nine-slice pieces cannot pick up
                // tiny seams from fractional desktop/window coordinates.
                left = Mathf.Round(left);
                right = Mathf.Round(right);
                top = Mathf.Round(top);
                bottom = Mathf.Round(bottom);
                GUI.DrawTextureWithTexCoords(new Rect(left, top, right - left, bottom - top), texture, new Rect(u0 / texture.width, 1f - v1 / texture.height, (u1 - u0) / texture.width, (v1 - v0) / texture.height), true);
            }
        }
    }
    /// <summary>
    /// Styles are cached by resolved size, a flag word and colour, and the size is at least 9.
    /// Flags pack bold in bit 0, word wrap in bit 1 and the anchor times 4 above those, so bold,
    /// wrapped MiddleCenter (4) is 1+2+16=19. A null colour resolves to TextColor before keying, so
    /// it shares an entry with an explicit TextColor.
    /// </summary>
    public static GUIStyle GetLabelStyle(int fontSize, float scale = 1f, bool bold = false, Color? color = null, bool wordWrap = false, TextAnchor anchor = TextAnchor.UpperLeft) {
        int size = Mathf.Max(9, Mathf.RoundToInt(fontSize * scale));
        int flags = (bold ? 1 : 0) + (wordWrap ? 2 : 0) + (int)anchor * 4;
        StyleKey key = default(StyleKey);
        key.FontSize = size;
        key.StyleFlags = flags;
        key.Color = color.HasValue ? color.Value : TextColor;
        GUIStyle style;
        if (StyleCache.TryGetValue(key, out style)) {
            return style;
        }

        // Starting from GUIStyle.none gives no background or padding. Rich text is off, so markup
        // in the text shows literally.
        style = new GUIStyle(GUIStyle.none);
        style.font = LobbyHud.GetFont(bold);
        style.fontSize = key.FontSize;
        style.normal.textColor = color.HasValue ? color.Value : TextColor;
        style.wordWrap = wordWrap;
        style.richText = false;
        style.alignment = anchor;
        style.clipping = TextClipping.Clip;
        StyleCache[key] = style;
        return style;
    }
    public static void DrawLabel(string text, Rect rect, int fontSize, float scale = 1f, bool bold = false, Color? color = null, bool wordWrap = false, TextAnchor anchor = TextAnchor.UpperLeft) {
        GUI.Label(rect, text, GetLabelStyle(fontSize, scale, bold, color, wordWrap, anchor));
    }
    /// <summary>
    /// Measures height with the wrapped, non-bold style; null text counts as empty and the width is
    /// at least 1.
    /// </summary>
    public static float CalcTextHeight(string text, float width, int fontSize, float scale) {
        return GetLabelStyle(fontSize, scale, false, null, true).CalcHeight(new GUIContent(text ?? ""), Mathf.Max(1f, width));
    }
    public static void DrawTintedButtonPanel(string text, Rect rect, float scale = 1f, bool primary = true, bool enabled = true) {
        DrawPanel(rect, primary && enabled ? "primary" : "surface", scale);
        DrawLabel(text, rect, 14, scale, true, enabled ? TextColor : MutedColor, false, TextAnchor.MiddleCenter);
    }
    /// <summary>
    /// The visuals are drawn first, then an invisible GUI.Button over the same rect handles the
    /// click. GUI.enabled is combined with enabled only for that call and then restored, so a
    /// disabled button reports no click and the setting does not carry over to later controls.
    /// </summary>
    public static bool DrawButton(string text, Rect rect, float scale = 1f, bool primary = true, bool enabled = true) {
        DrawTintedButtonPanel(text, rect, scale, primary, enabled);
        bool wasEnabled = GUI.enabled;
        GUI.enabled = wasEnabled && enabled;
        bool clicked = GUI.Button(rect, GUIContent.none, GUIStyle.none);
        GUI.enabled = wasEnabled;
        return clicked;
    }
    /// <summary>
    /// When a placeholder is given, the string "0" stands for empty in both directions: an incoming
    /// "0" is shown blank, and an empty result draws the placeholder and returns "0". Without a
    /// placeholder the text passes through unchanged.
    /// </summary>
    public static string DrawInputField(string text, Rect rect, int maxLength, float scale = 1f, bool multiline = false, string placeholder = null) {
        DrawPanel(rect, "input", scale);
        // Input styles are cached by font size times 2 plus a multiline bit. At scale 1 the size
        // is 15, giving key 30 for single-line or 31 for multiline. The new GUIStyle copies the
        // label style, so adding 10 and 6 units of padding leaves the cached label style
        // unchanged.
        int cacheKey = Mathf.Max(9, Mathf.RoundToInt(15f * scale)) * 2 + (multiline ? 1 : 0);
        GUIStyle style;
        if (!InputStyleCache.TryGetValue(cacheKey, out style)) {
            style = new GUIStyle(GetLabelStyle(15, scale, false, null, multiline, multiline ? TextAnchor.UpperLeft : TextAnchor.MiddleLeft));
            style.focused.textColor = style.active.textColor = TextColor;
            style.padding = new RectOffset(Mathf.RoundToInt(10f * scale), Mathf.RoundToInt(10f * scale), Mathf.RoundToInt(6f * scale), Mathf.RoundToInt(6f * scale));
            InputStyleCache[cacheKey] = style;
        }
        bool hasPlaceholder = placeholder != null;
        string shown = placeholder != null && text == "0" ? "" : text;
        string result = multiline ? GUI.TextArea(rect, shown, maxLength, style) : GUI.TextField(rect, shown, maxLength, style);
        if (hasPlaceholder && result.Length == 0) {
            DrawLabel(placeholder, new Rect(rect.x + 10f * scale, rect.y + 6f * scale, rect.width - 20f * scale, rect.height - 12f * scale), 13, scale, false, MutedColor, false, TextAnchor.MiddleLeft);
            return "0";
        }
        return result;
    }
    /// <summary>
    /// Draws a flat line in a translucent blue tint, at least 1 unit thick, and restores GUI.color
    /// afterwards.
    /// </summary>
    public static void DrawDivider(Rect rect, float thickness = 1f) {
        Color previousColor = GUI.color;
        GUI.color = new Color(0.45f, 0.65f, 0.82f, 0.28f);
        GUI.DrawTexture(new Rect(rect.x, rect.y, rect.width, Mathf.Max(1f, thickness)), Texture2D.whiteTexture);
        GUI.color = previousColor;
    }
    /// <summary>
    /// Splits the entry text into three strings: a level line, an HP line, and a note made of every
    /// later line joined by spaces. Missing level or HP lines get default text, and a missing note
    /// is empty. The result is stored in Labels and reused while SenderName equals Text; SenderName
    /// is overwritten with Text to record what the cache was built from.
    /// </summary>
    public static string[] GetDetailLines(BellOverlay.BellEntry entry) {
        if (entry.Labels != null && entry.SenderName == entry.Text) { return entry.Labels; }
        entry.SenderName = entry.Text;
        string[] lines = (entry.Text ?? "").Split('\n');
        string levelLine = lines.Length == 0 ? "Cấp không giới hạn" : lines[0], hpLine = lines.Length > 1 ? lines[1] : "HP không giới hạn", noteLine = lines.Length > 2 ? string.Join(" ", lines, 2, lines.Length - 2) : "";
        entry.Labels = new[] { levelLine, hpLine, noteLine };
        return entry.Labels;
    }
    /// <summary>
    /// Built once and stored in Description, so later calls return that string even if the entry's
    /// fields change. A negative MinLevel shows ? instead of the level range, the title is left out
    /// when it equals Detail, and ItemCount uses N0 thousand separators.
    /// </summary>
    private static string GetSummaryLine(BellOverlay.BellEntry entry) {
        if (entry.Description != null) { return entry.Description; }
        string titlePart = entry.Title == entry.Detail ? "" : entry.Title + " · ";
        return entry.Description = "Phòng " + (entry.MinLevel < 0 ? "?" : entry.MinLevel.ToString() + "-" + entry.MaxLevel.ToString()) + " · " + titlePart + entry.Detail + " · " + entry.Category.ToString() + "/" + entry.Sequence.ToString() + " người · Cược " + entry.ItemCount.ToString("N0") + " xu";
    }
    /// <summary>
    /// Mirrors the full layout of DrawInvitationCard. It adds a header of at least 78 (or 38 plus
    /// the summary), chips of at least 28, the note plus an 8 gap when present, then 58 covering
    /// the 8 gap after the chips and the 50-unit footer, with 164 as the floor, all times scale. At
    /// scale 1 with a 16-high summary, short chips and no note: 78 + 28 + 0 + 58 = 164.
    /// </summary>
    public static float GetCardHeight(BellOverlay.BellEntry entry, float width, float scale) {
        string[] details = GetDetailLines(entry);
        float summaryHeight = CalcTextHeight(GetSummaryLine(entry), width - 100f * scale, 12, scale);
        // Chip text width is half the card minus 44 of margins and gap, minus 38 for icon and
        // padding, the same formula DrawInvitationCard uses.
        float chipHeight = Mathf.Max(28f * scale, Mathf.Max(CalcTextHeight(details[0], (width - 44f * scale) / 2f - 38f * scale, 12, scale), CalcTextHeight(details[1], (width - 44f * scale) / 2f - 38f * scale, 12, scale)) + 10f * scale);
        float noteHeight = details[2].Length == 0 ? 0f : CalcTextHeight(details[2], width - 36f * scale, 13, scale) + 8f * scale;
        return Mathf.Max(164f * scale, Mathf.Max(78f * scale, 38f * scale + summaryHeight) + chipHeight + noteHeight + 58f * scale);
    }
    /// <summary>
    /// Returns a 124x32 button inset 16 from the right and 12 from the bottom, so callers can
    /// hit-test the same rect the card draws its button in.
    /// </summary>
    public static Rect GetActionButtonRect(Rect card, float scale) {
        return new Rect(card.xMax - 140f * scale, card.yMax - 44f * scale, 124f * scale, 32f * scale);
    }
    /// <summary>
    /// Draws a card in a compact or full layout. Neither layout handles clicks, because the view
    /// and action buttons are only painted panels. A dismissed, sent or expired entry gets the
    /// plain surface frame instead of the gold chamfered card frame.
    /// </summary>
    public static void DrawInvitationCard(BellOverlay.BellEntry entry, Rect rect, float scale, bool compact = false) {
        DrawPanel(rect, entry.IsDismissed || entry.IsSent || BellOverlay.GetRemainingSeconds(entry) == 0 ? "surface" : "card", scale);
        if (compact) {
            // Compact summary bar: avatar, inviter, room line, preset and a view button.
            DrawHelper.DrawRect(entry.TargetId, entry.Reward, entry.Score, new Rect(rect.x + 8f * scale, rect.y + 8f * scale, 42f * scale, 42f * scale), entry.Priority);
            // Compact labels stop 205*scale short of the right edge to leave room for the view
            // button.
            DrawLabel(entry.Author + " mời vào phòng", new Rect(rect.x + 61f * scale, rect.y + 6f * scale, rect.width - 205f * scale, 19f * scale), 12, scale, true, AccentColor);
            DrawLabel(entry.Detail + " · " + entry.Category.ToString() + "/" + entry.Sequence.ToString() + " · " + BellOverlay.GetRemainingSeconds(entry).ToString() + "s", new Rect(rect.x + 61f * scale, rect.y + 26f * scale, rect.width - 205f * scale, 18f * scale), 11, scale, false, MutedColor);
            // The preset (level band, HP band) on one line.
            string[] cardDetailParts = GetDetailLines(entry);
            DrawLabel(cardDetailParts[0] + " · " + cardDetailParts[1], new Rect(rect.x + 61f * scale, rect.y + 44f * scale, rect.width - 205f * scale, 18f * scale), 11, scale, false, SecondaryAccentColor);
            DrawTintedButtonPanel("Xem lời mời", new Rect(rect.xMax - 133f * scale, rect.y + 20f * scale, 119f * scale, 30f * scale), scale);
            return;
        }
        DrawHelper.DrawRect(entry.TargetId, entry.Reward, entry.Score, new Rect(rect.x + 14f * scale, rect.y + 13f * scale, 54f * scale, 54f * scale), entry.Priority);
        DrawLabel(entry.Author + "  ·  Cấp " + entry.Priority.ToString(), new Rect(rect.x + 80f * scale, rect.y + 12f * scale, rect.width - 96f * scale, 24f * scale), 16, scale, true, AccentColor);
        // GetSummaryLine returns the cached Description, so calling it twice builds the string
        // only once.
        float summaryHeight = CalcTextHeight(GetSummaryLine(entry), rect.width - 100f * scale, 12, scale);
        DrawLabel(GetSummaryLine(entry), new Rect(rect.x + 80f * scale, rect.y + 38f * scale, rect.width - 100f * scale, summaryHeight + 2f * scale), 12, scale, false, TextColor, true);
        float top = rect.y + Mathf.Max(78f * scale, 38f * scale + summaryHeight);
        // The two chips sit side by side: a 16 left margin, 12 gap and 16 right margin make up the
        // 44 subtracted before halving.
        float chipWidth = (rect.width - 44f * scale) / 2f;
        string[] detailParts = GetDetailLines(entry);
        float chipHeight = Mathf.Max(28f * scale, Mathf.Max(CalcTextHeight(detailParts[0], chipWidth - 38f * scale, 12, scale), CalcTextHeight(detailParts[1], chipWidth - 38f * scale, 12, scale)) + 10f * scale);
        for (int index = 0; index < 2; index++) {
            Rect chip = new Rect(rect.x + 16f * scale + index * (chipWidth + 12f * scale), top, chipWidth, chipHeight);
            DrawPanel(chip, "surface", scale);
            DrawInvitationTexture(index == 0 ? "star" : "heart", new Rect(chip.x + 8f * scale, chip.y + 7f * scale, 17f * scale, 17f * scale));
            DrawLabel((index == 0 ? detailParts[0] : detailParts[1]), new Rect(chip.x + 31f * scale, chip.y + 5f * scale, chip.width - 38f * scale, chip.height - 10f * scale), 12, scale, true, index == 0 ? AccentColor : SecondaryAccentColor, true);
        }
        // The note fills the space down to the divider at yMax - 50*scale.
        top += chipHeight + 8f * scale;
        if (detailParts[2].Length > 0) {
            DrawLabel(detailParts[2], new Rect(rect.x + 18f * scale, top, rect.width - 36f * scale, rect.yMax - 50f * scale - top), 13, scale, false, TextColor, true);
        }
        DrawDivider(new Rect(rect.x + 16f * scale, rect.yMax - 50f * scale, rect.width - 32f * scale, 1f), scale);
        // Status text is chosen in order: dismissed, then sent, then expired, then a seconds
        // countdown.
        DrawLabel(entry.IsDismissed ? "Đã có lời mời mới" : entry.IsSent ? "Đã gửi yêu cầu" : BellOverlay.GetRemainingSeconds(entry) == 0 ? "Hết hạn" : "Còn " + BellOverlay.GetRemainingSeconds(entry).ToString() + " giây", new Rect(rect.x + 18f * scale, rect.yMax - 39f * scale, rect.width - 172f * scale, 24f * scale), 12, scale, false, MutedColor, false, TextAnchor.MiddleLeft);
        // The action button is enabled only when the entry is displayable. Otherwise it reads as
        // expired when no time remains, or as a request view.
        DrawTintedButtonPanel(BellOverlay.IsDisplayable(entry) ? "VÀO PHÒNG" : BellOverlay.GetRemainingSeconds(entry) == 0 ? "HẾT HẠN" : "Xem yêu cầu", GetActionButtonRect(rect, scale), scale, true, BellOverlay.IsDisplayable(entry));
        // The progress bar draws a dim full-width track, then an accent fill scaled by the
        // remaining fraction clamped to 0..1, and restores GUI.color at the end.
        Color previousColor = GUI.color;
        GUI.color = new Color(0.15f, 0.3f, 0.43f, 0.6f);
        Rect progress = new Rect(rect.x + 18f * scale, rect.yMax - 8f * scale, rect.width - 36f * scale, 2f * scale);
        GUI.DrawTexture(progress, Texture2D.whiteTexture);
        GUI.color = AccentColor;
        progress.width *= Mathf.Clamp01(BellOverlay.GetRemainingFraction(entry));
        GUI.DrawTexture(progress, Texture2D.whiteTexture);
        GUI.color = previousColor;
    }
    private static readonly Dictionary<StyleKey, GUIStyle> StyleCache = new Dictionary<StyleKey, GUIStyle>();
    private static readonly Dictionary<string, Texture2D> TextureCache = new Dictionary<string, Texture2D>();
    public static readonly Color TextColor = new Color(0.95f, 0.97f, 1f);
    public static readonly Color MutedColor = new Color(0.65f, 0.75f, 0.86f);
    public static readonly Color AccentColor = new Color(1f, 0.86f, 0.52f);
    public static readonly Color SecondaryAccentColor = new Color(0.58f, 0.8f, 1f);
    private static readonly Dictionary<int, GUIStyle> InputStyleCache = new Dictionary<int, GUIStyle>();
    /// <summary>
    /// Key for StyleCache: equality compares all three fields and the hash mixes them, so identical
    /// requests map to one style.
    /// </summary>
    private struct StyleKey : System.IEquatable<StyleKey> {
        public int FontSize;
        public int StyleFlags;
        public Color Color;
        public bool Equals(StyleKey other) {
            return FontSize == other.FontSize && StyleFlags == other.StyleFlags && Color.Equals(other.Color);
        }
        public override bool Equals(object other) {
            return other is StyleKey && Equals((StyleKey)other);
        }
        public override int GetHashCode() {
            return FontSize * 397 ^ StyleFlags ^ Color.GetHashCode();
        }
    }
}
