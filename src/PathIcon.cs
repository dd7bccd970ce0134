/*
 * Draws an icon texture with two animated strips under its main body. Each strip is sheared so its
 * top stays under the body while its base slides along a looping path. SamplePath gives the base
 * offset for a phase, and PulseValue lifts the body. DrawIcon samples the two strips half a cycle
 * apart, draws them and then the body, and can mirror everything around the icon's x position.
 * GUI.matrix is saved and restored in finally blocks, so shear and mirror do not outlast a call.
 */
using UnityEngine;

static class PathIcon {
    internal const float ArcScale = 20f;
    const float IconHeight = 35.5f;
    const float BaseRowY = 38f;
    const float AnchorY = 40f;

    /// <summary>
    /// The first half slides straight from x=5 to x=-5 at y=0. The second half returns from -5 to 5
    /// along an eased curve that rises to -1.9 at its midpoint. For example, phase 0.25 gives
    /// (0,0), and phase 0.75 gives t=0.5 and w=0.5, so (0,-1.9).
    /// </summary>
    internal static Vector2 SamplePath(float phase) {
        phase = Mathf.Repeat(phase, 1f);
        if (phase < 0.5f) {
            return new Vector2(5f - phase*ArcScale, 0f);
        }
        float t = (phase - 0.5f)*2f;
        float w = t*t*(3f - 2f*t) - t*(1f - t)*(1f - 2f*t);
        float s = Mathf.Sin(t*Mathf.PI);
        return new Vector2(5f*(2f*w - 1f), -1.9f*s*s);
    }

    /// <summary>
    /// Peaks at 0.9 at phases 0.25 and 0.75, and is 0 at phases 0 and 0.5.
    /// </summary>
    internal static float PulseValue(float phase) {
        float s = Mathf.Sin(phase*2f*Mathf.PI);
        return 0.9f*s*s;
    }

    internal static void DrawIcon(Texture2 icon, GuiPainter painter, Vector2 position, bool mirrored, float phase, float scale) {
        float u = GuiPainter.uiScale;
        float h = (position.x + painter.GetOffsetX())*u;
        float i = (position.y + painter.GetOffsetY())*u;
        Matrix4x4 saved = GUI.matrix;
        try {
            if (mirrored) {
                Matrix4x4 flip = Matrix4x4.identity;
                flip.m00 = -1f;
                // Mirrors about x=h, so a point at h+d maps to h-d.
                flip.m03 = 2f*h;
                GUI.matrix = saved*flip;
            }

            float left = h - 22f*u;
            float top = i - AnchorY*u;
            float pulse = PulseValue(phase)*scale;
            // The two strips run half a cycle apart and are shifted 1.5 units apart horizontally.
            Vector2 upperOffset = SamplePath(phase + 0.5f) + new Vector2(0.75f, 0f);
            Vector2 lowerOffset = SamplePath(phase) - new Vector2(0.75f, 0f);
            DrawStrip(icon.Texture, u, left, top, 11f, 10f, pulse, upperOffset*scale);
            DrawStrip(icon.Texture, u, left, top, 23.5f, 11f, pulse, lowerOffset*scale);
            DrawRegion(icon.Texture, u, new Rect(0f, 0f, 44f, IconHeight), left, top - pulse*u, -1f);
        } finally {
            GUI.matrix = saved;
        }
    }

    static void DrawStrip(UnityEngine.Texture2D texture, float scale, float left, float top, float sourceX, float width, float pulse, Vector2 offset) {
        // The sheared part spans from the body's bottom row, lifted by pulse, down to the moved
        // base. Its height is kept at least 0.1 so the shear division stays finite.
        float skewTop = top + (IconHeight - pulse)*scale;
        float baseY = top + (BaseRowY + offset.y)*scale;
        float baseX = left + (sourceX + offset.x)*scale;
        float skewHeight = Mathf.Max(0.1f, baseY - skewTop);
        Matrix4x4 saved = GUI.matrix;
        Matrix4x4 shear = Matrix4x4.identity;
        // The shear is offset.x over the strip height, anchored at skewTop, so the top edge stays
        // put and the bottom shifts by offset.x times scale.
        shear.m01 = offset.x*scale/skewHeight;
        shear.m03 = -shear.m01*skewTop;
        try {
            GUI.matrix = saved*shear;
            Rect upper = new Rect(sourceX, IconHeight, width, 2.5f);
            DrawRegion(texture, scale, upper, left + sourceX*scale, skewTop, skewHeight);
        } finally {
            GUI.matrix = saved;
        }
        DrawRegion(texture, scale, new Rect(sourceX, BaseRowY, width, 2f), baseX, baseY, -1f);
    }

    static void DrawRegion(UnityEngine.Texture2D texture, float scale, Rect source, float x, float y, float height = -1f) {
        // The source rect is multiplied by scale and then divided by the texture size, and v is
        // flipped because texture coordinates count from the bottom. A negative height draws at
        // the source height times scale.
        Rect uv = new Rect(source.x*scale/texture.width, 1f - source.yMax*scale/texture.height, source.width*scale/texture.width, source.height*scale/texture.height);
        Graphics.DrawTexture(
            new Rect(x, y, source.width*scale, height < 0f ? source.height*scale : height),
            texture,
            uv,
            0,
            0,
            0,
            0
        );
    }
}
