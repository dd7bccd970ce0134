/*
 * Keeps at most five short-lived toast messages, each shown for 4.5 seconds. Callers add toasts by
 * colour kind, by trade result code, or by matching known result phrases. DrawToasts prunes
 * expired entries and draws the rest stacked near the screen centre, drifting upward and fading
 * out. Trade-outcome phrases are handed to TradeWindow.Leave instead of being shown here.
 */
using System.Collections.Generic;
using UnityEngine;

public static class NotificationBanner
{
    private sealed class Toast
    {
        public string Text;

        public Color Tint;

        public float ShownAt;
    }

    private const float ToastLifetime = 4.5f;

    private static readonly List<Toast> toasts = new List<Toast>();

    private static GUIStyle toastStyle;

    public static void ShowToastByKind(string text, byte kind)
    {
        Color tint;
        switch (kind)
        {
            case 0:
                // Kind 0 and any unknown kind use black. DrawToasts gives black-tinted toasts a
                // white shadow instead of a black one.
                tint = Color.black;
                break;
            case 1:
                tint = new Color(0.35f, 1f, 0.5f);
                break;
            case 2:
                tint = new Color(1f, 0.22f, 0.18f);
                break;
            case 3:
                tint = Color.yellow;
                break;
            case 4:
                tint = new Color(0.2f, 0.55f, 1f);
                break;
            default:
                tint = Color.black;
                break;
        }
        AddToast(text, tint);
    }

    internal static void ShowTradeResult(int result)
    {
        // 0 means completed, 1 means cancelled and any other value means failed. Both cancelled
        // and failed use the red failure tint.
        string text = ((result == 1) ? "✕ Trao đổi đã bị hủy" : ((result != 0) ? "✕ Trao đổi không hoàn tất" : "✓ Trao đổi thành công"));
        AddToast(text, result != 0);
    }

    public static bool TryShowTradeMessage(string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return false;
        }
        // Matching ignores case, whitespace and trailing '.' or '!'. The trimmed text keeps its
        // original case for display.
        string text = message.Trim().TrimEnd('.', '!');
        string lower = text.ToLowerInvariant();
        if (lower == "giao dịch thành công" || lower == "trao đổi thành công")
        {
            // Trade phrases are routed to TradeWindow.Leave with codes 0, 1 or 2 and report as
            // handled without adding a toast here.
            TradeWindow.Leave(0);
            return true;
        }
        if (lower == "giao dịch bị hủy bỏ" || lower == "trao đổi bị hủy bỏ")
        {
            TradeWindow.Leave(1);
            return true;
        }
        if (lower.StartsWith("giao dịch thất bại") || lower.StartsWith("trao đổi thất bại"))
        {
            TradeWindow.Leave(2);
            return true;
        }
        bool isFailure = lower == "thất bại" || lower == "đính ngọc thất bại" || lower == "đục lỗ thất bại" || lower == "tháo ngọc thất bại" || lower == "nâng cấp thất bại" || lower == "cường hóa thất bại";
        bool isSuccess = lower == "thành công" || lower == "đính ngọc thành công" || lower == "đục lỗ thành công" || lower == "tháo ngọc thành công" || lower == "nâng cấp thành công" || lower == "cường hóa thành công" || lower == "tách vật phẩm thành công";
        // Phrases outside these lists return false so the caller can show them some other way.
        if (!isFailure && !isSuccess)
        {
            return false;
        }
        AddToast(text, isFailure);
        return true;
    }

    internal static void ShowFailureToast(string message)
    {
        AddToast(message, false);
    }

    private static void AddToast(string text, bool isFailure)
    {
        ShowToastByKind(text, (byte)(isFailure ? 2 : 1));
    }

    private static void AddToast(string text, Color tint)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }
        // Expired toasts are pruned first, and then the oldest is dropped if five remain, so the
        // list never exceeds five.
        toasts.RemoveAll((Toast n) => Time.realtimeSinceStartup - n.ShownAt >= 4.5f);
        if (toasts.Count >= 5)
        {
            toasts.RemoveAt(0);
        }
        toasts.Add(new Toast
        {
            Text = text,
            Tint = tint,
            ShownAt = Time.realtimeSinceStartup
        });
    }

    public static void DrawToasts()
    {
        toasts.RemoveAll((Toast n) => Time.realtimeSinceStartup - n.ShownAt >= 4.5f);
        if (toasts.Count == 0)
        {
            return;
        }
        if (toastStyle == null)
        {
            toastStyle = new GUIStyle(GUI.skin.label);
        }
        // The scale comes from the physical screen against 960×540 and is clamped to 0.65..2. The
        // identity matrix below keeps toasts independent of any GUI scaling set elsewhere.
        float scale = Mathf.Clamp(Mathf.Min((float)Screen.width / 960f, (float)Screen.height / 540f), 0.65f, 2f);
        toastStyle.font = FontManager.GetUiFont(false);
        toastStyle.fontSize = Mathf.RoundToInt(18f * scale);
        toastStyle.alignment = TextAnchor.MiddleCenter;
        toastStyle.wordWrap = true;
        toastStyle.richText = false;
        Color color = GUI.color;
        Matrix4x4 matrix = GUI.matrix;
        try
        {
            GUI.matrix = Matrix4x4.identity;
            for (int i = 0; i < toasts.Count; i++)
            {
                Toast toast = toasts[i];
                float age = Time.realtimeSinceStartup - toast.ShownAt;
                // Full opacity until age 3 seconds, then a linear fade. At 3.75 seconds alpha is
                // 0.5, and it reaches 0 at 4.5.
                float alpha = Mathf.Clamp01((4.5f - age) / 1.5f);
                float width = Mathf.Min((float)Screen.width - 24f, 420f * scale);
                // The newest toast sits at 48% of the screen height, and each older one is 34 ×
                // scale higher. All of them rise by 13 × scale per second of age.
                Rect rect = new Rect(((float)Screen.width - width) / 2f, (float)Screen.height * 0.48f - age * 13f * scale - (float)((toasts.Count - 1 - i) * 34) * scale, width, 32f * scale);
                GUI.color = new Color(1f, 1f, 1f, alpha);
                toastStyle.normal.textColor = ((toast.Tint == Color.black) ? new Color(1f, 1f, 1f, 0.85f) : new Color(0f, 0f, 0f, 0.85f));
                // A shadow pass offset by one scale unit is drawn first, and then the text in its
                // tint.
                GUI.Label(new Rect(rect.x + scale, rect.y + scale, rect.width, rect.height), toast.Text, toastStyle);
                toastStyle.normal.textColor = toast.Tint;
                GUI.Label(rect, toast.Text, toastStyle);
            }
        }
        finally
        {
            GUI.color = color;
            GUI.matrix = matrix;
        }
    }
}
