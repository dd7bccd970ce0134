/// <summary>
/// Draws a wind badge with IMGUI: a frame, an arrow turned to the wind direction, and a strength
/// label below it. The two textures are loaded lazily once, cropped to their opaque pixels as UV
/// rects, and the arrow's rotation pivot is derived from the crop. DrawWindBadge must be called
/// where GUI drawing is allowed. It draws nothing if either texture is missing, and loading is
/// never retried.
/// </summary>
public static class FrameArrowRenderer {
    /// <summary>
    /// Returns null when the file is missing or can't be decoded, destroying the partly made
    /// texture. LoadImage resizes the 2×2 placeholder, and mipmaps are enabled.
    /// </summary>
    private static UnityEngine.Texture2D LoadTexture(string fileName) {
        var path = RemoteContent.GetStreamPath("wind-ui/" + fileName);
        if (!System.IO.File.Exists(path)) {
            return null;
        }
        var texture = new UnityEngine.Texture2D(2, 2, UnityEngine.TextureFormat.RGBA32, true);
        if (!UnityEngine.ImageConversion.LoadImage(texture, System.IO.File.ReadAllBytes(path))) {
            UnityEngine.Object.Destroy(texture);
            return null;
        }
        texture.filterMode = UnityEngine.FilterMode.Trilinear;
        texture.wrapMode = UnityEngine.TextureWrapMode.Clamp;
        return texture;
    }

    /// <summary>
    /// Returns normalized bounds of pixels whose alpha is strictly above the threshold. Example: a
    /// 100×100 texture opaque in columns 10–89 and rows 20–79 gives (0.1, 0.2, 0.8, 0.6).
    /// </summary>
    private static UnityEngine.Rect FindOpaqueBounds(UnityEngine.Texture2D texture, int startX, int startY, int endX, int endY, int alphaThreshold) {
        var pixels = texture.GetPixels32();
        var minX = endX;
        var minY = endY;
        var maxX = startX;
        var maxY = startY;
        for (var row = startY; row < endY; row++) {
            for (var column = startX; column < endX; column++) {
                if (pixels[(row * texture.width) + column].a > alphaThreshold) {
                    minX = System.Math.Min(minX, column);
                    minY = System.Math.Min(minY, row);
                    maxX = System.Math.Max(maxX, column);
                    maxY = System.Math.Max(maxY, row);
                }
            }
        }
        return new UnityEngine.Rect(minX / (float)texture.width, minY / (float)texture.height, (maxX - minX + 1) / (float)texture.width, (maxY - minY + 1) / (float)texture.height);
    }

    private static void EnsureLoaded() {
        if (loaded) {
            return;
        }
        // Set before loading, so a missing file is not looked up again on later frames.
        loaded = true;
        frameTexture = LoadTexture("frame.png");
        arrowTexture = LoadTexture("arrow.png");
        if (frameTexture == null || arrowTexture == null) {
            return;
        }
        frameUv = FindOpaqueBounds(frameTexture, 0, 0, frameTexture.width, frameTexture.height, 64);
        arrowUv = FindOpaqueBounds(arrowTexture, 0, 0, arrowTexture.width, arrowTexture.height, 64);
        arrowPivot = ComputeArrowPivot(arrowUv, arrowTexture.width, arrowTexture.height);
        labelStyle = new UnityEngine.GUIStyle {
            font = FontManager.GetUiFont(false),
            fontStyle = UnityEngine.FontStyle.Bold,
            alignment = UnityEngine.TextAnchor.MiddleCenter,
            padding = new UnityEngine.RectOffset(),
            margin = new UnityEngine.RectOffset(),
            clipping = UnityEngine.TextClipping.Clip,
            wordWrap = false,
            richText = false
        };
        // Apply(true, true) uploads the texture and makes it unreadable, so GetPixels32 in
        // FindOpaqueBounds has to run before this.
        frameTexture.Apply(true, true);
        arrowTexture.Apply(true, true);
    }

    /// <summary>
    /// Scales to 90% while keeping the horizontal center and top edge. Example: (0, 0, 100, 50)
    /// becomes (5, 0, 90, 45).
    /// </summary>
    public static UnityEngine.Rect ShrinkRect(UnityEngine.Rect rect) {
        var width = rect.width * 0.9f;
        var height = rect.height * 0.9f;
        return new UnityEngine.Rect(rect.center.x - (width / 2f), rect.y, width, height);
    }

    /// <summary>
    /// Gives the pivot as a fraction of the cropped arrow, measured from its left and top; 1 −
    /// uv.yMax turns the bottom-up UV y into a top-down offset. Example: uv.x 0.25 and uv.width 0.5
    /// give x = 0.5.
    /// </summary>
    public static UnityEngine.Vector2 ComputeArrowPivot(UnityEngine.Rect uv, float width, float height) {
        return new UnityEngine.Vector2(((0.5f * width) - (uv.x * width)) / (uv.width * width), ((0.5023923f * height) - ((1f - uv.yMax) * height)) / (uv.height * height));
    }

    /// <summary>
    /// Rounds to whole pixels. Example: (0, 0, 100, 100) gives (22, 80, 57, 17).
    /// </summary>
    public static UnityEngine.Rect ComputeLabelRect(UnityEngine.Rect rect) {
        return new UnityEngine.Rect(UnityEngine.Mathf.Round(rect.x + (rect.width * 0.215f)), UnityEngine.Mathf.Round(rect.y + (rect.height * 0.796f)), UnityEngine.Mathf.Round(rect.width * 0.57f), UnityEngine.Mathf.Round(rect.height * 0.166f));
    }

    /// <summary>
    /// Adds 90° to atan2 in degrees. Example: (0, −1) gives 0, so the arrow is not turned, and (1,
    /// 0) gives 90.
    /// </summary>
    public static float ComputeArrowAngle(int x, int y) {
        return (float)((System.Math.Atan2(y, (double)x) * 180.0 / 3.141592653589793) + 90.0);
    }

    public static void DrawWindBadge(UnityEngine.Rect rect, int directionX, int directionY, int strength) {
        EnsureLoaded();
        if (frameTexture == null || arrowTexture == null) {
            return;
        }
        var savedColor = UnityEngine.GUI.color;
        var savedMatrix = UnityEngine.GUI.matrix;
        try {
            rect = ShrinkRect(rect);
            UnityEngine.GUI.color = savedColor;
            UnityEngine.GUI.DrawTextureWithTexCoords(rect, frameTexture, frameUv);
            var center = new UnityEngine.Vector2(rect.x + (rect.width * 0.5f), rect.y + (rect.height * 0.455f));
            var arrowHeight = rect.height * 0.31f;
            // Keeps the cropped arrow's pixel aspect ratio at the chosen height.
            var arrowWidth = (arrowHeight * arrowUv.width * arrowTexture.width) / (arrowUv.height * arrowTexture.height);
            // Positions the rect so the pivot point falls on center, so the rotation below turns
            // the arrow about that point.
            var arrowRect = new UnityEngine.Rect(center.x - (arrowWidth * arrowPivot.x), center.y - (arrowHeight * arrowPivot.y), arrowWidth, arrowHeight);
            UnityEngine.GUIUtility.RotateAroundPivot(ComputeArrowAngle(directionX, directionY), center);
            UnityEngine.GUI.DrawTextureWithTexCoords(arrowRect, arrowTexture, arrowUv);
            // The matrix is restored before the label so the text is not rotated; finally restores
            // it again if drawing throws.
            UnityEngine.GUI.matrix = savedMatrix;
            string label;
            {
                var prefix = "GIÓ ";
                int shownStrength = System.Math.Max(0, strength);
                label = prefix + shownStrength;
            }
            var labelRect = ComputeLabelRect(rect);
            // Starts at 14.2% of the height, at least 9, and shrinks until the text fits within
            // the width minus 2 or reaches 8. Example: a height of 90 starts at 13.
            labelStyle.fontSize = UnityEngine.Mathf.Max(9, UnityEngine.Mathf.RoundToInt(rect.height * 0.142f));
            while (labelStyle.fontSize > 8 && (labelStyle.CalcSize(new UnityEngine.GUIContent(label)).x > labelRect.width - 2f)) {
                labelStyle.fontSize--;
            }
            UnityEngine.GUI.color = savedColor;
            labelStyle.normal.textColor = new UnityEngine.Color(0f, 0f, 0f, 0.95f);
            // A near-black copy one pixel lower acts as a shadow under the light text drawn next.
            UnityEngine.GUI.Label(new UnityEngine.Rect(labelRect.x, labelRect.y + 1f, labelRect.width, labelRect.height), label, labelStyle);
            labelStyle.normal.textColor = new UnityEngine.Color(1f, 0.97f, 0.84f);
            UnityEngine.GUI.Label(labelRect, label, labelStyle);
        } finally {
            UnityEngine.GUI.matrix = savedMatrix;
            UnityEngine.GUI.color = savedColor;
        }
    }

    private static UnityEngine.Texture2D frameTexture;
    private static UnityEngine.Texture2D arrowTexture;
    private static UnityEngine.GUIStyle labelStyle;
    private static UnityEngine.Rect frameUv;
    private static UnityEngine.Rect arrowUv;
    private static UnityEngine.Vector2 arrowPivot;
    private static bool loaded;
}
