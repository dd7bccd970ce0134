/*
 * Maps battle item template ids to four skill codes and uses each code to pick an icon file, a
 * title and a description. It draws skill icons with a generic slot icon as the fallback. It shows
 * the title and description as a message when the player taps and releases on the icon. It also
 * paints a radial cooldown shade from a single 128x128 texture, which is rebuilt only when the
 * whole-number percent changes.
 */
using System;
using UnityEngine;

public static class SkillHud {

    private const int SkillHawk = 1;
    private const int SkillUltron = 2;
    private const int SkillThor = 3;
    private const int SkillLoki = 5;

    private const int ItemThor = 393;
    private const int ItemLoki = 394;
    private const int ItemHawkEyes = 397;
    private const int ItemUltron = 398;

    private static Texture2D cooldownTexture;

    /// <summary>
    /// Returns null for codes without a skill, such as 4, which makes LoadSkillIcon use the slot
    /// image.
    /// </summary>
    public static string GetSkillIconName(int code) {
        switch (code) {
            case SkillLoki: return "loki";
            case SkillThor: return "thor";
            case SkillUltron: return "ultron";
            case SkillHawk: return "hawk";
        }
        return null;
    }

    /// <summary>
    /// Returns -1 for a null item, a missing template or an unmapped id; the draw and tooltip
    /// helpers test for this value.
    /// </summary>
    public static int GetSkillSlot(Item item) {
        if (item == null || item.Template == null)
            return -1;
        int action = item.Template.Id;
        if (action == ItemHawkEyes)
            return SkillHawk;
        if (action == ItemUltron)
            return SkillUltron;
        if (action == ItemLoki)
            return SkillLoki;
        if (action == ItemThor)
            return SkillThor;
        return -1;
    }

    public static string GetSkillTitle(int code) {
        switch (code) {
            case SkillLoki: return "Giả dạng — Loki";
            case SkillThor: return "Sấm sét — Thor";
            case SkillUltron: return "Nhân bản — Ultron";
            case SkillHawk: return "Ngắm bắn — Hawk Eyes";
        }
        return "";
    }

    public static string GetSkillDescription(int code) {
        switch (code) {
            case SkillHawk:
                return "Chọn mục tiêu để tung đòn ngắm bắn đặc biệt. Đạn kỹ năng xuyên địa hình trên đường tới mục tiêu. Hồi sau 3 phát bắn kể từ lần sử dụng trước.";
            case SkillUltron:
                return "Tạo một bản sao hỗ trợ chiến đấu, có lượt bắn riêng và đi theo chủ. Bản sao có 1/4 HP tối đa và 1/4 sát thương cơ bản của chủ. Mở sau 2 phát bắn; sử dụng kết thúc lượt hiện tại.";
            case SkillThor:
                return "Gọi sấm sét xuống nhiều vị trí quanh nhân vật. Điều kiện hiện tại: đã bắn ít nhất 3 phát và tổng số phát là số chẵn (lần đầu ở phát thứ 4).";
            case SkillLoki:
                return "Chọn đối thủ để giả dạng. Sao chép hình dạng, khả năng bay và loại đạn của cải trang mục tiêu; HP được đổi theo mục tiêu. Dùng khi HP còn tối đa 50%. Kỹ năng sau sao chép tuân theo quyền server gửi.";
        }
        return "";
    }

    public static Texture2D LoadSkillIcon(int code) {
        string token = GetSkillIconName(code);
        Texture2D icon = token == null ? null : UiTextures.LoadTexture("res/gui/battle/skills/" + token);
        // ReferenceEquals tests only for a true null, not Unity's overloaded equality, so the slot
        // image is used only when no texture object came back.
        return !ReferenceEquals(icon, null) ? icon : UiTextures.LoadTexture("res/gui/battle/skills/slot");
    }

    public static void DrawSkillIcon(int code, Rect bounds) {
        Texture2D tex = LoadSkillIcon(code);
        if (tex == null)
            return;
        // Point filtering keeps the icon's pixels sharp when ScaleToFit enlarges it.
        tex.filterMode = FilterMode.Point;
        GUI.DrawTexture(bounds, tex, ScaleMode.ScaleToFit, true);
    }

    public static void DrawSkillIconForOwner(Item item, Rect bounds) {
        int code = GetSkillSlot(item);
        if (code >= 0)
            DrawSkillIcon(code, bounds);
    }

    public static bool HandleSkillTooltip(Item item, Rect bounds) {
        int code = GetSkillSlot(item);
        // Reacts only to a release without movement, and only while no dialog is open.
        if (code < 0 || GameMain.ActiveDialog != null || !GameMain.IsPointerReleased || !GameMain.IsPointerStill)
            return false;
        float s = GuiPainter.uiScale;
        // Touch coordinates are multiplied by uiScale so they can be compared with the bounds in
        // GUI space.
        if (!bounds.Contains(new Vector2(GameMain.TouchX * s, GameMain.TouchY * s)))
            return false;
        // The touch is reset before the message opens, and returning true tells the caller the tap
        // was used.
        GameMain.ResetTouchState();
        GameMain.ShowMessage(GetSkillTitle(code) + "\n\n" + GetSkillDescription(code));
        return true;
    }

    /// <summary>
    /// Whole percent currently drawn into cooldownTexture; -1 forces the first build.
    /// </summary>
    private static int cooldownPercent = -1;
    public static bool IsInCooldownSector(float nx, float ny, float percent) {
        // 0.7744 is 0.88 squared, so only a disc of radius 0.88 of the half-size is shaded.
        if (nx * nx + ny * ny > 0.7744f || percent <= 0f)
            return false;
        // Converts the angle, taken from the +ny axis toward +nx, into a 0 to 1 fraction. For
        // example, nx=1, ny=0 gives 0.25 and nx=-1, ny=0 gives 0.75, so each point is shaded once
        // percent passes its fraction.
        return (Mathf.Atan2(nx, ny) / (Mathf.PI * 2f) + 1f) % 1f < percent;
    }

    public static void DrawCooldownRing(Rect bounds, float percent) {
        // Rounds up to whole percent, so 0.371 becomes 38; a value of 0 or below draws nothing.
        int whole = Mathf.Clamp(Mathf.CeilToInt(percent * 100f), 0, 100);
        if (whole == 0)
            return;
        if (cooldownTexture == null) {
            cooldownTexture = new Texture2D(128, 128, TextureFormat.RGBA32, false);
            cooldownTexture.wrapMode = TextureWrapMode.Clamp;
            cooldownTexture.filterMode = FilterMode.Point;
        }
        if (cooldownPercent != whole) {
            // A new Color32 array is all zero, which is transparent, so pixels outside the sector
            // stay clear.
            Color32[] pixels = new Color32[128 * 128];
            for (int y = 0; y < 128; y++)
                for (int x = 0; x < 128; x++)
                    if (IsInCooldownSector((x - 63.5f) / 63.5f, (y - 63.5f) / 63.5f, whole / 100f))
                        pixels[y * 128 + x] = new Color32(0, 3, 10, 195);
            cooldownTexture.SetPixels32(pixels);
            // Uploads the pixels to the texture without generating mipmaps.
            cooldownTexture.Apply(false);
            cooldownPercent = whole;
        }
        GUI.DrawTexture(bounds, cooldownTexture);
    }

}
