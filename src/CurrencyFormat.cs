/// <summary>
/// Forwards a number and a flag to CurrencyUi.FormatCompact and returns its text.
/// </summary>
public static class CurrencyFormat {
    public static string FormatNumber(long n, bool b) {
        return CurrencyUi.FormatCompact(n, b);
    }
}
