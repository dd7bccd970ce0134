/*
 * Rewrites player-facing Vietnamese text so the gem currency ("ngọc", optionally "ngọc tím") reads
 * as "kim cương", and recognises all three names as one currency. Three regexes change counted
 * amounts, the two verbs and "not enough" phrases, then fixed phrases using "lượng" are replaced;
 * mentions followed by level words or Roman numerals are left alone.
 */
using System;
using System.Text.RegularExpressions;

public static class GemTextNormalizer
{
    /// <summary>
    /// The atomic group makes an optional "tím" be consumed whenever present, so the lookahead
    /// cannot be dodged by backtracking; $1 keeps the amount and its spacing.
    /// </summary>
    private static readonly Regex countedGemPattern = new Regex("(\\d[\\d.,]*(?:[KMB])?\\s+)ngọc(?>(?:\\s+tím\\b)?)\\b(?!\\s*(?:cấp\\b|[IVX]+\\b))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex gemVerbPattern = new Regex("\\b(nạp|xin) ngọc\\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex lackingGemPattern = new Regex("\\b(không đủ|thiếu) ngọc(?>(?:\\s+tím\\b)?)\\b(?!\\s+(?:để\\s+)?(?:đính|nhập|ép|gắn|cấp)\\b)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    public static bool IsGemCurrency(string name)
    {
        return string.Equals(name, "Ngọc", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "Ngọc tím", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "Kim cương", StringComparison.OrdinalIgnoreCase);
    }
    public static string ReplaceGemWithDiamond(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        // Text containing neither keyword is returned unchanged without running the regexes.
        if (text.IndexOf("ngọc", StringComparison.OrdinalIgnoreCase) < 0 && text.IndexOf("lượng", StringComparison.OrdinalIgnoreCase) < 0)
        {
            return text;
        }
        text = GemTextNormalizer.countedGemPattern.Replace(text, "$1kim cương");
        text = GemTextNormalizer.gemVerbPattern.Replace(text, "$1 kim cương");
        text = GemTextNormalizer.lackingGemPattern.Replace(text, "$1 kim cương");
        return text.Replace("Mua bằng lượng", "Mua bằng kim cương").Replace("Đại gia lượng", "Đại gia kim cương").Replace("Góp tiền lượng", "Góp kim cương");
    }
}
