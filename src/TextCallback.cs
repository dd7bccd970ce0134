/// <summary>
/// Callback with one string argument.
/// </summary>
public delegate void TextCallback(string p0);
